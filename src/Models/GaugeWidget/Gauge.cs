/*
 * Plain data model for a gauge widget's settings, built only from settable properties with
 * defaults. Every nested object and list is created by its initializer, so a new Gauge already
 * holds a full configuration tree without further setup. Gauge extends Controls and groups the
 * label, marker, scale, alert, chart and series classes declared below.
 */
using CyleRia.Models.Migration;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CyleRia.Models.GaugeWidget
{
    /// <summary>
    /// minLimit starts at 0 and maxLimit at 100, the same range as the GaugeScale default of min 0
    /// and max 100.
    /// </summary>
    public class Gauge : Controls
    {
        public int minLimit { get; set; }
        public int titlePadding { get; set; }

        public string dataLabelIndex { get; set; }

        public Border border { get; set; } = new Border();

        public GaugeTextLabel dataLabel { get; set; } = new GaugeTextLabel();
        public GaugeStyle dataLabelStyle { get; set; } = new GaugeStyle();
        public GaugeTextLabel axisLabel { get; set; } = new GaugeTextLabel();
        public GaugeStyle axisLabelStyle { get; set; } = new GaugeStyle();

        public GaugeMarker axisLine { get; set; } = new GaugeMarker();

        public GaugeMarker scaleMarker { get; set; } = new GaugeMarker();
        public string gaugeStyle { get; set; } = "full";
        public GaugeChart chart { get; set; } = new GaugeChart();
        /// <summary>
        /// indicatorSeries starts with one needle entry named "Series 1", while series starts
        /// empty.
        /// </summary>
        public List<GaugeIndicatorSeries> indicatorSeries { get; set; } = new List<GaugeIndicatorSeries>() { new GaugeIndicatorSeries() };
        /// <summary>
        /// The title gets a Font from the Migration namespace, aligned center and top, in place of
        /// its default font.
        /// </summary>
        public GaugeTextLabel title { get; set; } = new GaugeTextLabel() { font = new Models.Migration.Font() { align = "center", verticalAlign = "top" } };
        public int maxLimit { get; set; } = 100;
        public GaugeScale scale { get; set; } = new GaugeScale();
        public GaugeAlert alert { get; set; } = new GaugeAlert();
        public List<GaugeSeries> series { get; set; } = new List<GaugeSeries>();
    }
    public class GaugeSeries
    {

        public WidgetAlert alert { get; set; } = new WidgetAlert();
    }

    /// <summary>
    /// Alerts are enabled by default with three bands. Each band has a float value and a one-entry
    /// color list with alpha 1 and ratio 0.
    /// </summary>
    public class GaugeAlert
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// The object initializer runs after the Color constructor, so the color property ends up
        /// holding the hex given in the braces.
        /// </summary>
        public GaugeAlertColor low { get; set; } = new GaugeAlertColor() { value = 0.33f, color = new List<Color> { new Color("#000000") { color = "#ff3131", alpha = 1, ratio = 0 } } };
        public GaugeAlertColor med { get; set; } = new GaugeAlertColor() { value = 0.66f, color = new List<Color> { new Color("#000000") { color = "#ffde48", alpha = 1, ratio = 0 } } };
        public GaugeAlertColor high { get; set; } = new GaugeAlertColor() { value = 0.33f, color = new List<Color> { new Color("#000000") { color = "#42be95", alpha = 1, ratio = 0 } } };
    }
    /// <summary>
    /// color has no initializer, so it is null until it is assigned.
    /// </summary>
    public class GaugeAlertColor
    {
        public float value { get; set; }
        public List<Color> color { get; set; }
    }

    public class GaugeTextLabel : TextLabel
    {
        public string capitalisation { get; set; } = "sentence";
    }

    /// <summary>
    /// Scale type defaults to "manual", with min 0 and max 100.
    /// </summary>
    public class GaugeScale
    {
        public string type { get; set; } = "manual";
        public int min { get; set; }
        public int max { get; set; } = 100;
    }
    public class GaugeStyle
    {
        public string position { get; set; } = "outside";
        public string alignment { get; set; } = "center";
        public int padding { get; set; }
        public int decimalPlaces { get; set; }
    }

    /// <summary>
    /// value defaults to 0. Both fills are built by Fill("#000000", true), and the center diameter
    /// defaults to 7.
    /// </summary>
    public class GaugeIndicatorSeries
    {
        public int value { get; set; }
        public string name { get; set; } = "Series 1";
        public string type { get; set; } = "needle";
        public Fill indicatorFill { get; set; } = new Fill("#000000", true);
        public GaugeBorder indicatorBorder { get; set; } = new GaugeBorder();
        public GaugeBorder centerBorder { get; set; } = new GaugeBorder();
        public int centerDiameter { get; set; } = 7;
        public Fill centerFill { get; set; } = new Fill("#000000", true);
    }

    /// <summary>
    /// Adds dash and gap, both 0 by default, and edges set to "all" on top of Border.
    /// </summary>
    public class GaugeBorder : Border
    {
        public int dash { get; set; }
        public int gap { get; set; }
        public string edges { get; set; } = "all";
    }

    public class GaugeMarker
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// axisLine and scaleMarker each get their own instance of this fill, because initializers
        /// run once per object. The fill is a solid type with a single color.
        /// </summary>
        public Fill fill { get; set; } = new Fill("#000000", true) { type = "solid", color = new List<Color>() { new Color("#000000") { color = "#999999", alpha = 1 } } };
        public int weight { get; set; } = 2;


    }
    /// <summary>
    /// The default endAngle minus startAngle is 50 − (−230) = 280. strokeWidth defaults to 1 and
    /// strokeRadius to 0.
    /// </summary>
    public class GaugeChart
    {
        public int startAngle { get; set; } = -230;
        public int endAngle { get; set; } = 50;
        public int strokeWidth { get; set; } = 1;
        public int strokeRadius { get; set; }
    }
}
