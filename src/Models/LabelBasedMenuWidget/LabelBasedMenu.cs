/*
 * Plain settings classes for a label-based menu control, holding only properties with default
 * values and no behaviour. LabelBasedMenu owns one Labels instance, and that instance's three
 * MenuStyle entries, border and padding each start as a separate new object, so two menus never
 * share them by default.
 */
using CyleRia.Models.Migration;
using System.Collections.Generic;

namespace CyleRia.Models.LabelBasedMenuWidget
{
    public class LabelBasedMenu : Controls
    {
        public Labels labels { get; set; } = new();

        public bool ignoreEndBlanks { get; set; } = true;

        public string orientation { get; set; } = "vertical";

        /// <summary>
        /// Starts with one default-constructed entry rather than an empty list.
        /// </summary>
        public List<DataInsertion> dataInsertion { get; set; } = new() { new() };

        public int gap { get; set; }

        public int activeSeriesIndex { get; set; }

        public DefaultSelection defaultSelection { get; set; } = new();

        public bool bySeries { get; set; } = true;

        public dynamicVisibility interactivity { get; set; } = new();

    }

    public class Labels
    {
        public string capitalisation { get; set; } = "";

        public int alpha { get; set; } = 1;

        public Font font { get; set; } = new();

        public List<string> text { get; set; } = new();

        /// <summary>
        /// Each of the three styles passes black text on a white fill, which matches the
        /// constructor's own parameter defaults.
        /// </summary>
        public MenuStyle defaultStyle { get; set; } = new("#000000", "#FFFFFF");

        public MenuStyle selectedStyle { get; set; } = new("#000000", "#FFFFFF");

        public MenuStyle hoverStyle { get; set; } = new("#000000", "#FFFFFF");

        public LabelBasedMenuBorder border { get; set; } = new();

        public LabelBasedMenuPadding padding { get; set; } = new();
    }

    public class LabelBasedMenuPadding
    {
        public bool disable { get; set; }

        public int ValueLabel { get; set; }
    }

    public class LabelBasedMenuBorder : Border
    {
        public string edges { get; set; } = "all";
        public int dash { get; set; }

        public int gap { get; set; }
    }

    public class MenuStyle
    {
        public bool enabled { get; set; } = true;

        public Fill fill { get; set; } = new Fill("#000000", true);

        public List<Color> text { get; set; } = new List<Color>() { new Color("#000000") };

        /// <summary>
        /// The constructor replaces both property initializers, so fill takes buttonColor instead
        /// of the initializer's black, and text ends up as a one-item list of textColor.
        /// </summary>
        public MenuStyle(string textColor = "#000000", string buttonColor = "#FFFFFF")
        {
            this.text = new List<Color>() { new Color(textColor) };
            this.fill = new Fill(buttonColor, true);
        }
    }

}
