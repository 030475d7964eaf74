/*
 * Plain data model for a pie chart widget. Property initializers give every nested object a
 * default, such as a white background fill and colour and 10-unit padding on each side, so a newly
 * created PieChart is complete before any migration code fills it.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.PieChartWidget
{
    public class PieChart : Charts
    {
        public PieBackground background { get; set; } = new PieBackground();
        public XYTitle title { get; set; } = new XYTitle();
        public XYTitle subTitle { get; set; } = new XYTitle();
        public int innerRadius { get; set; }
        public bool ignoreEndBlanks { get; set; }
        public XYLegend legend { get; set; } = new XYLegend();
        public PieData data { get; set; } = new PieData();
        public PieLabel label { get; set; } = new PieLabel();
    }

    public class PieBackground
    {
        public bool enabled { get; set; } = true;
        public List<Color> color { get; set; } = new List<Color> { new Color("#FFFFFF") };
        public Fill fill { get; set; } = new Fill("#FFFFFF", true);
        public PiePadding padding { get; set; } = new PiePadding();
    }

    public class PiePadding
    {
        public int top { get; set; } = 10;
        public int bottom { get; set; } = 10;
        public int left { get; set; } = 10;
        public int right { get; set; } = 10;
    }

    /// <summary>
    /// values and categories each start as an empty list of lists, and colors as an empty flat
    /// list.
    /// </summary>
    public class PieData
    {
        public List<List<int>> values { get; set; } = new List<List<int>>();
        public List<List<string>> categories { get; set; } = new List<List<string>>();
        public List<string> colors { get; set; } = new List<string>();
    }

    /// <summary>
    /// Labels and their ticks start disabled, because bool properties default to false.
    /// </summary>
    public class PieLabel
    {
        public bool enabled { get; set; }
        public bool showTicks { get; set; }
        public Font font { get; set; } = new Font();
    }
}
