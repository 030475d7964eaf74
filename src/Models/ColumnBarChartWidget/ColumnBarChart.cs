/*
 * Holds the settings of a column or bar chart as a property bag extending Cartesian, creating
 * every nested settings object up front so a new instance never starts with a null sub-object.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ColumnBarChartWidget
{
    public class ColumnBarChart : Cartesian
    {

        public bool stacked { get; set; }
        public bool ignoreEndBlanks { get; set; }
        public XYTitle title { get; set; } = new XYTitle();
        public XYTitle subTitle { get; set; } = new XYTitle();
        public XYCategoryAxis xAxis { get; set; } = new XYCategoryAxis();
        public List<XYLineSeries> series { get; set; } = new List<XYLineSeries>();

        /// <summary>
        /// The primary value axis starts enabled and the secondary one disabled, each with its own
        /// empty title object.
        /// </summary>
        public XYValueAxis yAxis { get; set; } = new XYValueAxis() { title = new XYTitle(), enabled=true };
        public XYValueAxis yAxis2 { get; set; } = new XYValueAxis() { title = new XYTitle(), enabled = false };

        public XYCursor cursor { get; set; } = new XYCursor();
        public XYLegend legend { get; set; } = new XYLegend();
        public XYGridLines gridLines { get; set; } =new XYGridLines();
        public RangeSlider rangeSlider { get; set; } = new RangeSlider();
        /// <summary>
        /// Starts as "vertical"; the value is not checked here.
        /// </summary>
        public string orientation { get; set; } = "vertical";
    }
}
