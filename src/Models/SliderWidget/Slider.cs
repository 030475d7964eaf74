/*
 * Defines a slider widget's settings as plain classes whose property initializers give every new
 * Slider a full default setup: a 0 to 100 scale, a second value of 80, horizontal orientation, a
 * step of 5, and nested bar, handle and label-font objects. There is no logic or validation;
 * values are only stored.
 */
using CyleRia.Models.Migration;
using System.Collections.Generic;

namespace CyleRia.Models.SliderWidget
{
	public class Slider: Controls
	{
		public int value1 { get; set; }
		/// <summary>
		/// Defaults to 80 while value1 starts at 0, both inside the default min and max, but
		/// nothing here keeps either value within those bounds.
		/// </summary>
		public int value2 { get; set; } = 80;
		public bool range { get; set; }
		public string orientation { get; set; } = "horizontal";
		public Step step { get; set; } = new Step();
		public int min { get; set; }
		public int max { get; set; } = 100;
		public Bar bar { get; set; } = new Bar();
		/// <summary>
		/// minMax and endVals each get their own SliderValues instance, so changing one's font
		/// leaves the other unchanged.
		/// </summary>
		public SliderValues minMax { get; set; } = new SliderValues();
		public SliderValues endVals { get; set; } = new SliderValues();
		public Handle handle { get; set; } = new Handle();
        public bool enabled = true;

	}


	public class SliderValues
	{
		public bool enabled { get; set; } = true;
		public SliderFont font { get; set; } = new SliderFont();
    }


	public class SliderFont: Font
	{
		public int size { get; set; } = 15;
		public string family { get; set; } = "Open Sans";
		/// <summary>
		/// The initializer runs per instance, so each SliderFont gets its own one-entry list, not a
		/// list shared with other fonts.
		/// </summary>
		public List<Color> color { get; set; } = new List<Color> { new Color("#000000") { color = "#333333" } };
		public string verticalAlign { get; set; } = "top";
    }

	public class Bar
	{
		public int thickness { get; set; } = 5;
		public int radius { get; set; } = 5;
		public SliderColor color { get; set; } = new SliderColor();
        public Fill fill { get; set; } = new Fill("#000000", true) { color = new List<Color> { new Color("#000000") { color = "#333333" } }, rotation = 0 };
        public Border border { get; set; } = new Border() { enabled = false, color = new List<Color> { new Color("#000000") { color = "#333333" } } };
    }

	public class SliderColor
	{
		public string type { get; set; } = "solid";
		public List<Color> color { get; set; } = new List<Color> { new Color("#000000") { color = "#EEEEEE" } };
    }

	public class Step
	{
		public bool enabled { get; set; } = true;
		public int value { get; set; } = 5;
		public string type { get; set; } = "size";
        /// <summary>
        /// Starts equal to value, but nothing here keeps the two in step.
        /// </summary>
        public int rawVal { get; set; } = 5;
    }



    public class Handle
    {
        public int size { get; set; } = 19;
        public Fill fill { get; set; } = new Fill("#000000", true) { color = new List<Color> { new Color("#000000") { color = "#FFFFFF" } }, rotation = 0 };
	    /// <summary>
	    /// Unlike the bar's border, which is off by default, the handle's border is on, with
	    /// thickness 2.
	    /// </summary>
	    public Border border { get; set; } = new Border() { thickness = 2, enabled = true, color = new List<Color> { new Color("#000000") { color = "#333333" } } };
        public int radius { get; set; } = 11;
    }
}
