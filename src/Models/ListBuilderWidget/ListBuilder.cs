/*
 * Holds the settings model for a list-builder widget: two direction labels, the source and
 * destination items as untyped objects and as nested string lists, two display flags, and nested
 * data-insertion and structure settings. Every list and nested object is given a default instance,
 * so a new widget can be filled in piece by piece.
 */
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using Microsoft.EntityFrameworkCore;

namespace CyleRia.Models.ListBuilderWidget
{
    public class ListBuilder : Controls
    {
        public DirectionLabel sourceLabel { get; set; } = new DirectionLabel();
        public DirectionLabel destinationLabel { get; set; } = new DirectionLabel();
        public List<object> source { get; set; } = new List<object>();
        public List<object> destination { get; set; } = new List<object>();
        /// <summary>
        /// This nested string list is separate from source; nothing in this class keeps the two in
        /// step.
        /// </summary>
        public List<List<string>> rawSource { get; set; } = new List<List<string>>();
        public List<List<string>> rawDestination { get; set; } = new List<List<string>>();
        public bool ignoreEndBlanks { get; set; }
        public bool showFilters { get; set; }
        public DataInsertion dataInsertion { get; set; } = new DataInsertion();
        public Structure structure { get; set; } = new Structure();
    }
    public class DirectionLabel : TextLabel
    {
        public string capitalisation { get; set; } = "sentence";
    }
    public class DataInsertion
    {
        public int activeSeriesIndex { get; set; }
        /// <summary>
        /// Starts with one default series, so an activeSeriesIndex of 0 points at an existing entry
        /// on a new instance.
        /// </summary>
        public List<CyleRia.Models.Migration.DataInsertionBase> series { get; set; } = new List<CyleRia.Models.Migration.DataInsertionBase>() { new CyleRia.Models.Migration.DataInsertionBase() };
        public bool enabled { get; set; } = true;
    }
    public class Structure
    {
        public bool showHeader { get; set; } = true;
        public bool showSearch { get; set; }
    }
}
