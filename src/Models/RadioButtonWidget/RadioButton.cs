/*
 * Holds the settings for a radio button widget as plain classes with default values. RadioButton
 * is the root and nests label styling per state, marker sizes and state styles, and selection
 * options. Every reference property starts with a new object or list, so a fresh instance has no
 * null branches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyleRia.Models.Migration;

namespace CyleRia.Models.RadioButtonWidget
{
    public class RadioButton : Controls
    {

        public int activeSeriesIndex { get; set; }

        public Labels labels { get; set; } = new Labels();

        public bool ignoreEndBlanks { get; set; } = true;
        public string orientation { get; set; } = "vertical";
        public int gap { get; set; } = 10;

        /// <summary>
        /// Starts with one default entry, not an empty list.
        /// </summary>
        public List<DataInsertion> dataInsertion { get; set; } = new() { new DataInsertion() };

        public RadioButtonMarker marker { get; set; } = new RadioButtonMarker();

        public DefaultSelection defaultSelection { get; set; } = new DefaultSelection();

        public bool bySeries { get; set; } = true;


        public dynamicVisibility interactivity { get; set; } = new dynamicVisibility();

    }

    public class Labels
    {
        public string capitalisation { get; set; } = "";

        public int alpha { get; set; } = 1;


        public Font font { get; set; } = new Font();

        public Font fontOver { get; set; } = new Font();

        public Font fontSelected { get; set; } = new Font();

        public List<string> text { get; set; } = new List<string>();

        public StateColor mouseOver { get; set; } = new StateColor();

        public StateColor selected { get; set; } = new StateColor();

        public StateColorBase disabled { get; set; } = new StateColorBase();

    }

    public class RadioButtonMarker
    {
        public int outerSize { get; set; } = 16;

        public int innerSize { get; set; } = 16;

        public StateMarker outerDefault { get; set; } = new StateMarker();

        public StateMarker outerSelected { get; set; } = new StateMarker();

        public StateMarkerBase innerDefault { get; set; } = new StateMarkerBase();

    }

    /// <summary>
    /// Adds a stroke and its thickness to the fill inherited from StateMarkerBase.
    /// </summary>
    public class StateMarker : StateMarkerBase
    {
        public Fill stroke { get; set; } = new Fill("#000000", true);

        public int thickness { get; set; } = 1;


    }
    public class StateMarkerBase
    {

        /// <summary>
        /// Object initializers run after the constructors, so this replaces whatever color list
        /// Fill's constructor set with a single Color whose color ends as "#FFFFFF".
        /// </summary>
        public Fill fill { get; set; } = new Fill("#000000", true) { color = new List<Color>() { new Color("#000000") { color = "#FFFFFF" } } };

    }

}
