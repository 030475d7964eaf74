/*
 * Option models for text and value labels, state colors, data insertion and default selection.
 * Each derived class adds a single flag or list to its base class, and every color list starts
 * with one entry.
 */
namespace CyleRia.Models.Migration
{
    public class TextLabel : Text
    {
        public bool enabled { get; set; } = true;
    }
    public class ValueLabel
    {
        public decimal value { get; set; } = 0;
        public Font font { get; set; } = new Font();
        public bool enabled { get; set; } = true;
    }
    public class StateColorBase
    {
        /// <summary>
        /// This is a list rather than a single color, so more entries can follow the initial
        /// #000000 one.
        /// </summary>
        public List<Color> text { get; set; } = new List<Color> { new Color("#000000") };
    }
    public class StateColor : StateColorBase
    {
        public List<Color> background { get; set; } = new List<Color> { new Color("#000000") };
    }
    public class DataInsertionBase
    {
        /// <summary>
        /// Source and destination start as null, while insertionType and name begin with fixed
        /// defaults.
        /// </summary>
        public string? source { get; set; }
        public string? destinaton { get; set; }
        public string insertionType { get; set; } = "position";
        public string name { get; set; } = "Series 1";
    }
    public class DataInsertion : DataInsertionBase
    {
        public bool updateOnDataChange { get; set; } = true;
    }
    public class DefaultSelection
    {
        public string type { get; set; } = "label";
        public string selectedItem { get; set; } = "Label 1";
        /// <summary>
        /// Unlike type and selectedItem, this starts as null.
        /// </summary>
        public string? insertSelectedItem { get; set; }
    }
}
