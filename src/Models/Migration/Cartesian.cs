/*
 * Models a Cartesian chart for migration and fills it from a widget's XML description. The three
 * static helpers write into objects the caller passes in and return nothing, apart from the array
 * index that ChartArrayPosition returns. The helpers do not call one another, so the caller
 * chooses their order. The remaining classes are plain containers whose initializers hold the
 * defaults a chart starts with before any XML is applied.
 */
using System.Xml.Linq;

namespace CyleRia.Models.Migration
{
    public class Cartesian : Charts
    {
        /// <summary>
        /// Starts enabled with a black fill and 10 units of padding on each side, as set in
        /// XYBackground.
        /// </summary>
        public XYBackground background { get; set; } = new XYBackground();

        // Position, size, visibility and titles of a chart, read as the other widget Migrations read them.
        public static void parseChartProperties(Cartesian chart, XYTitle title, XYTitle subTitle, XElement component, int? parentX, int? parentY)
        {
            // Each value below is written only when the helper returns non-null, so a property
            // missing from the XML leaves the existing default untouched.
            var properties = component.Element("properties").Elements("property");
            dynamic width = Helper.parseXMLElement(properties, "int", "width");
            if (width != null) chart.size.width = width;
            dynamic height = Helper.parseXMLElement(properties, "int", "height");
            if (height != null) chart.size.height = height;
            dynamic x = Helper.parseXMLElement(properties, "int", "x");
            // Coordinates in the XML are relative to the parent, so the parent offset is added to
            // get the chart's position.
            if (x != null) chart.position.x = x + parentX;
            dynamic y = Helper.parseXMLElement(properties, "int", "y");
            if (y != null) chart.position.y = y + parentY;
            dynamic displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null) chart.dynamicVisibility.value = displayKey;
            dynamic titleText = Helper.parseXMLElement(properties, "string", "title");
            if (titleText != null) title.text = titleText;
            dynamic subTitleText = Helper.parseXMLElement(properties, "string", "subtitle");
            if (subTitleText != null) subTitle.text = subTitleText;
            dynamic showTitles = Helper.parseXMLElement(properties, "int", "showTitles");
            // A single flag drives both titles: a value of 1 enables title and subtitle, and any
            // other integer disables both.
            if (showTitles != null) title.enabled = subTitle.enabled = showTitles == 1;
        }

        // Each series' alert colours, the chart's own or else the default palette, and a category per data number format.
        public static void parseAlertsAndCategories(List<XYLineSeries> series, XYCategoryAxis xAxis, List<XElement> alertColors, Func<int, string[]> defaultColors, List<XElement> dataNumberFormats)
        {
            foreach (var item in series)
            {
                // The chart's own alert colours, converted from decimal, are shared by every
                // series. The default palette is used only when that list is null or empty, and it
                // is asked for as many colours as this series has ranges.
                string[] colors = alertColors != null && alertColors.Count > 0 ? alertColors.Select(color => Helper.decimalToColor(color.Value)).ToArray() : defaultColors(item.alert.range.Length);
                // Stops at the shorter of the two arrays. With 2 colours and 3 ranges, the third
                // range keeps its existing colour. Each range's colour list needs at least one
                // entry, because only index 0 is written.
                for (int i = 0; i < colors.Length && i < item.alert.range.Length; i++)
                {
                    item.alert.range[i].rangeColor.color[0].color = colors[i];
                }
            }
            // Only the count of number formats is used, not their content. Three formats add the
            // categories ["1"], ["2"] and ["3"], each as a one-element string array, and a null or
            // empty list adds none.
            for (int i = 1; dataNumberFormats != null && i <= dataNumberFormats.Count; i++)
            {
                xAxis.data.Add(new[] { i.ToString() });
            }
        }

        /// <summary>
        /// Follows a fixed path of nested XML to the numeric "value" property and returns it as an
        /// index. If any step is missing or the final value is empty, it returns -1 instead.
        /// </summary>
        public static int ChartArrayPosition(XElement binding)
        {
            //structure bindings.array.property(id==properties).array.property(id==value).value
            string? value = binding.Element("value")?
                        .Element("binding")?
                        .Element("endpoint")?
                        .Element("chain")?
                        .Elements("array")?
                        .FirstOrDefault()?.Element("property")?
                        .Element("object")?
                        .Elements("property")
                        .FirstOrDefault(el => el.Attribute("id")?.Value == "properties")?
                        .Element("array")?
                        .Element("property")?
                        .Element("object")?
                        .Elements("property")
                        .FirstOrDefault(el => el.Attribute("id")?.Value == "value")?
                        .Value;
            if (!string.IsNullOrEmpty(value))
            {
                // Parsing with en-US rules makes the dot the decimal separator whatever the
                // machine's culture. The cast to int then truncates, so "2.7" becomes 2. Text that
                // is not numeric throws rather than returning -1.
                return (int)Convert.ToDecimal(value, new System.Globalization.CultureInfo("en-US"));
            }
            return -1;
        }
    }
    public class XYBackground
    {
        public bool enabled { get; set; } = true;
        public List<Color> color { get; set; } = new List<Color> { new Color("#000000") };
        public Border border { get; set; } = new Border();
        public int paddingLeft { get; set; } = 10;
        public int paddingRight { get; set; } = 10;
        public int paddingTop { get; set; } = 10;
        public int paddingBottom { get; set; } = 10;
    }
    public class XYSeries
    {
        public string name { get; set; } = "Series";
        /// <summary>
        /// Declared as a public field rather than a property, so any code that reflects over
        /// properties alone will not see it.
        /// </summary>
        public List<Object> data = new List<Object>();
        public string? type { get; set; }
    }
    public class XYValueAxis
    {
        public XYTitle title { get; set; } = new XYTitle();
        public XYLabel labels { get; set; } = new XYLabel();
        public XYAxisLine axisLine { get; set; } = new XYAxisLine();
        public XYScale scale { get; set; } = new XYScale();
        public bool enabled { get; set; } = true;
    }
    public class XYTitle : Text
    {
        /// <summary>
        /// A field that parseChartProperties sets from the showTitles flag.
        /// </summary>
        public bool enabled = true;
    }
    public class XYLabel
    {
        public bool enabled { get; set; } = true;
        public Font font { get; set; } = new Font
        {
            size = 10,
            color = new List<Color> { new Color("#000000") { color = "#333333" } }
        };
    }
    public class XYAxisLine
    {
        public bool enabled { get; set; } = true;
        public List<Color> color { get; set; } = new List<Color> { new Color("#000000") { color = "#333333" } };
        public int weight { get; set; } = 1;
        public bool majorTicks { get; set; } = false;
        public bool minorTicks { get; set; } = false;
    }
    public class XYScale
    {
        public int min { get; set; } = 0;
        public string type { get; set; } = "Auto";
        /// <summary>
        /// The default scale runs from 0 to 500 with the "Auto" type.
        /// </summary>
        public int max { get; set; } = 500;
    }
    public class XYCategoryAxis
    {
        public string type { get; set; } = "string";
        /// <summary>
        /// parseAlertsAndCategories appends one-element string arrays here, one for each data
        /// number format.
        /// </summary>
        public List<object> data { get; set; } = new List<object>();
        public XYTitle title { get; set; } = new XYTitle();
        public XYLabel labels { get; set; } = new XYLabel();
        public XYAxisLine axisLine { get; set; } = new XYAxisLine();
    }
    public class XYLineSeries : XYSeries
    {
        public Marker marker { get; set; } = new Marker();
        public int lineWidth { get; set; } = 2;
        public List<Color> color { get; set; } = new List<Color> { new Color("#000000") };
        public Tooltip tooltip { get; set; } = new Tooltip();
        /// <summary>
        /// Ties the series to the value axis under the name "yAxis".
        /// </summary>
        public string axis { get; set; } = "yAxis";
        /// <summary>
        /// parseAlertsAndCategories writes colours into the first colour entry of each range in
        /// this alert.
        /// </summary>
        public WidgetAlert alert { get; set; } = new WidgetAlert();
    }
    public class Tooltip
    {
        public bool categoryAxis { get; set; } = true;
        public bool valueAxis { get; set; } = true;
        public bool series { get; set; } = true;
        public bool advnacedStyling { get; set; } = false;
        public bool fullBar { get; set; } = false;
        public Text text { get; set; } = new Text();
        public int style { get; set; } = 1;
        public Fill fill { get; set; } = new Fill("#FFFFFF", true);
        public Border border { get; set; } = new Border();
    }
    public class Marker
    {
        /// <summary>
        /// Markers are hidden unless a caller enables them.
        /// </summary>
        public bool enabled { get; set; } = false;
        public string shape { get; set; } = "circle";
        public int size { get; set; } = 17;
        public int strokeWidth { get; set; } = 2;
        public string fillColor { get; set; } = "#000000";
        public string strokeColor { get; set; } = "#000000";
    }
    public class XYCursor
    {
        public bool enabled { get; set; } = true;
        public string behavior { get; set; } = "";
        public bool zoom { get; set; } = false;
    }
    public class XYLegend
    {
        public bool enabled { get; set; } = false;
        public string position { get; set; } = "right";
        public decimal xOffset { get; set; } = 0;
        public decimal yOffset { get; set; } = 0;
        public Font font { get; set; } = new Font();
        public Fill fill { get; set; } = new Fill("#000000", true);
        public Border border { get; set; } = new Border();
        public string shape { get; set; } = "circle";
    }
    public class XYGrid
    {
        public bool enabled { get; set; } = false;
        public List<Color>? color { get; set; }
    }
    public class XYGridLines
    {
        public XYGrid vertical { get; set; } = new XYGrid { enabled = false };
        /// <summary>
        /// Horizontal lines start on in opaque #cccccc, while vertical lines start off and carry no
        /// colour list.
        /// </summary>
        public XYGrid horizontal { get; set; } = new XYGrid { enabled = true, color = new List<Color> { new Color("#000000") { color = "#cccccc", alpha = 1 } } };
    }
    public class RangeSlider
    {
        /// <summary>
        /// The slider starts off. When it is enabled, its defaults act on the x axis only and show
        /// no preview.
        /// </summary>
        public bool enabled { get; set; } = false;
        public bool xAxis { get; set; } = true;
        public bool yAxis { get; set; } = false;
        public bool preview { get; set; } = false;
    }
}
