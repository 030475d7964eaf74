/*
 * Converts one XML line-chart component into a LineChart model and a list of property bindings.
 * parseComponentProperties builds the chart: shared chart fields through Cartesian, series through
 * parseSeries, then alert colours, default colours and number formats through
 * Cartesian.parseAlertsAndCategories. parseSeries and the alert and format readers pull values
 * from the component's properties section and its optional styles section through small XML lookup
 * helpers. parseBindingAsync separately maps each XML binding name to a dotted property path in
 * the chart model, and records names it cannot map through the shared DatabaseContext.
 */
namespace CyleRia.Models.LineChartWidget
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using CyleRia.Models;
    using CyleRia.Models.Bindings;
    using CyleRia.Models.Migration;
    using System.Globalization;

    public class Migration
    {
        /// <summary>
        /// Used only by parseBindingAsync, to store MissedBinding records for bindings it cannot
        /// map.
        /// </summary>
        private readonly DatabaseContext _context;
        /// <summary>
        /// Ten colours stored as decimal strings; CalculateDefaultColors picks from them by index
        /// and converts each one through Helper.decimalToColor.
        /// </summary>
        private readonly List<string> defaultColors = new List<string>() { "65280", "3407616", "6749952", "10092032", "13434368", "16776960",
                "16695040", "16678656", "16662272", "16711680" };
        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Builds the chart in a fixed order: chart-level properties, offset by the parent
        /// position, come first. Series come next, because alerts and categories receive the
        /// finished series list and the xAxis. The component must contain a properties element,
        /// both here and in parseSeries. CalculateDefaultColors is passed as a callback, so
        /// Cartesian decides how many colours to ask for.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            var chart = new LineChart();
            Cartesian.parseChartProperties(chart, chart.title, chart.subTitle, component, parentX, parentY);
            chart.series = parseSeries(component);
            var properties = component.Element("properties").Elements("property");
            Cartesian.parseAlertsAndCategories(chart.series, chart.xAxis, parseAlertColors(properties, "alertColors"), CalculateDefaultColors, parseDataNumberFormats(properties));
            return chart;
        }

        /// <summary>
        /// Spreads the ten default colours over count slots. The first slot takes the first colour
        /// and the last slot takes the last colour. Middle slots take index i plus 10/(count-1),
        /// using integer division. For count 3, diff is 5, giving indices 0, 6 and 9; for count 5,
        /// diff is 2, giving 0, 3, 4, 5 and 9. Count 10 copies all ten in order, and count 0
        /// returns an empty array.
        /// </summary>
        private string[] CalculateDefaultColors(int count)
        {
            List<string> returnValue = new List<string>();

            if (count == defaultColors.Count)
            {
                for (int i = 0; i < count; i++)
                {
                    returnValue.Add(Helper.decimalToColor(defaultColors[i]));
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (i == 0)
                    {
                        returnValue.Add(Helper.decimalToColor(defaultColors[i]));
                    }
                    else if (i == count - 1)
                    {
                        if (i < defaultColors.Count)
                        {
                            returnValue.Add(Helper.decimalToColor(defaultColors[defaultColors.Count - 1]));
                        }
                    }
                    else
                    {
                        // This branch is only reached when count exceeds ten: slots 1 to 9 take
                        // colours in order, while slot ten onward, including the last slot, adds
                        // nothing. The result then holds ten entries rather than count.
                        if (defaultColors.Count < count && i < defaultColors.Count)
                        {
                            returnValue.Add(Helper.decimalToColor(defaultColors[i]));
                        }
                        else
                        {
                            if (i < defaultColors.Count)
                            {
                                // For count 4, diff is 3, so slots 1 and 2 take indices 4 and 5.
                                int diff = (defaultColors.Count) / (count - 1);
                                int position = diff + i;
                                returnValue.Add(Helper.decimalToColor(defaultColors[position]));
                            }
                        }
                    }
                }
            }


            return returnValue.ToArray();
        }

        /// <summary>
        /// Returns one Binding per mapped XML binding, plus an extra stroke-colour binding for each
        /// markColors entry. It returns an empty list when the component has no bindings element.
        /// Each unmapped binding is saved as a MissedBinding with its own SaveChangesAsync call
        /// before the loop moves on.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            if (component.Elements("bindings").ToArray().Length > 0)
            {
                var bindings = component.Elements("bindings").Elements("property");
                var componentBindings = new List<Binding>();
                foreach (XElement binding in bindings)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(binding);
                    tmpObj.type = binding.Element("name").Value;

                    // Only bindings with a non-empty range alpha go through the mapping below;
                    // others keep whatever property Helper.InitialBindingProperties gave them.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // arrayPosition fills the series index in series-scoped paths; for
                        // example, position 2 on a data binding gives series.2.data.
                        int arrayPosition = Cartesian.ChartArrayPosition(binding);

                        // A binding whose type and alpha match one already added is dropped
                        // through continue, so it never reaches the add step below.
                        if (componentBindings.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                            continue;
                        }

                        switch (tmpObj.type)
                        {
                            case "title": tmpObj.property = "title.text"; break;
                            case "subtitle": tmpObj.property = "subTitle.text"; break;
                            case "displayKey": tmpObj.property = "dynamicVisibility.value"; break;
                            case "displayStatus": tmpObj.property = "dynamicVisibility.status"; break;
                            case "yAxisTitle": tmpObj.property = "yAxis.title.text"; break;
                            case "yAxisTitle2": tmpObj.property = "yAxis2.title.text"; break;
                            case "xAxisTitle": tmpObj.property = "xAxis.title.text"; break;
                            case "lineColors": tmpObj.property = $"series.{arrayPosition}.color.0.color"; break;
                            case "markColors":
                                // One mark-colour range drives both marker colours: this extra
                                // binding targets the stroke, and the current one targets the
                                // fill. The extra binding has no type, so the duplicate check
                                // above never matches it.
                                componentBindings.Add(new Binding() { uuid = Guid.NewGuid().ToString(), property = $"series.{arrayPosition}.marker.strokeColor", range = new BindingRange() { alpha = tmpObj.range.alpha } });
                                tmpObj.property = $"series.{arrayPosition}.marker.fillColor";
                                break;
                            case "data": tmpObj.property = $"series.{arrayPosition}.data"; break;
                            case "categoryLabels": tmpObj.property = "xAxis.data"; break;
                            case "xAxisColor": tmpObj.property = "xAxis.axisLine.color.0.color"; break;
                            case "yAxisColor": tmpObj.property = "yAxis.axisLine.color.0.color"; break;
                            case "yAxisColor2": tmpObj.property = "yAxis2.axisLine.color.0.color"; break;
                            case "yMin": tmpObj.property = "yAxis.scale.min"; break;
                            case "yMax": tmpObj.property = "yAxis.scale.max"; break;
                            case "yMin2": tmpObj.property = "yAxis2.scale.min"; break;
                            case "yMax2": tmpObj.property = "yAxis2.scale.max"; break;
                            case "seriesNames": tmpObj.property = $"series.{arrayPosition}.name"; break;
                            case "alertColors":
                                // Alert colour ranges always target series 0; Helper.RangePosition
                                // supplies the range index.
                                int position = Helper.RangePosition(binding);
                                tmpObj.property = $"series.0.alert.range.{position}.rangeColor.color.0.color";
                                break;
                        }
                        // Style colour types are matched in a second switch that shares no case
                        // labels with the first, so at most one switch sets the property.
                        switch (tmpObj.type)
                        {
                            case "titleStyleName.color": tmpObj.property = "title.font.color.0.color"; break;
                            case "subTitleStyleName.color": tmpObj.property = "subTitle.font.color.0.color"; break;
                            case "xAxisTitleStyleName.color": tmpObj.property = "xAxis.title.font.color.0.color"; break;
                            case "xAxisLabelsStyleName.color": tmpObj.property = "xAxis.labels.font.color.0.color"; break;
                            case "yAxisTitleStyleName.color": tmpObj.property = "yAxis.title.font.color.0.color"; break;
                            case "yAxisTitleStyleName2.color": tmpObj.property = "yAxis2.title.font.color.0.color"; break;
                            case "yAxisLabelsStyleName.color": tmpObj.property = "yAxis.labels.font.color.0.color"; break;
                            case "yAxisLabelsStyleName2.color": tmpObj.property = "yAxis2.labels.font.color.0.color"; break;
                            case "borderStyleName.customColor": tmpObj.property = "background.color.0.color"; break;
                            case "legendStyleName.color": tmpObj.property = "legend.font.color.0.color"; break;
                            case "legendStyleName.borderColor": tmpObj.property = "legend.border.color.0.color"; break;
                            case "legendStyleName.fillColor": tmpObj.property = "legend.fill.color.0.color"; break;
                        }

                    }

                    // A binding that still has no property after mapping is logged as missed,
                    // keyed by this namespace and the binding type.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        componentBindings.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        var missedBindings = new MissedBinding()
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(missedBindings);
                        await _context.SaveChangesAsync();
                    }

                }
                return componentBindings;
            }

            return new List<Binding>();
        }

        /// <summary>
        /// Turns thresholds, in the given order, into contiguous bands: N levels give N+1 ranges.
        /// The bands run from lowest to the first level, then between each pair of levels, then
        /// from the last level to highest. For levels 0, 30, 70 with bounds -140 and 140, the bands
        /// are -140..0, 0..30, 30..70 and 70..140. The list must be non-empty because the closing
        /// band reads its last element.
        /// </summary>
        private static WidgetAlertRange[] CreateAlertRanges(List<float> alertLevelGroup, float highest, float lowest)
        {
            List<WidgetAlertRange> arr = new List<WidgetAlertRange>();
            for (int i = 0; i < alertLevelGroup.Count; i++)
            {
                WidgetAlertRange tmp = new WidgetAlertRange();
                if (i == 0)
                {
                    tmp.from = lowest;
                    tmp.to = alertLevelGroup[i];
                }
                else
                {
                    tmp.from = alertLevelGroup[i - 1];
                    tmp.to = alertLevelGroup[i];
                }
                arr.Add(tmp);
            }
            WidgetAlertRange tmpRange = new WidgetAlertRange
            {
                from = alertLevelGroup[alertLevelGroup.Count - 1],
                to = highest
            };
            arr.Add(tmpRange);

            return arr.ToArray();
        }

        /// <summary>
        /// Builds one XYLineSeries per seriesNames entry; with no seriesNames property, the list is
        /// empty. Names, symbol types, axes and alert levels come from the properties section,
        /// while colours, mark size and line weight come from the optional styles section. Numbers
        /// are parsed with en-US culture, so a dot decimal separator is expected whatever the
        /// server locale.
        /// </summary>
        public static List<XYLineSeries> parseSeries(XElement component)
        {
            var xmlProperties = component.Element("properties").Elements("property");
            var stylesExist = component.Elements("styles").Any();
            var alertLevels = parseSeriesXML(xmlProperties, "alertLevels", "string");
            var seriesNames = parseSeriesXML(xmlProperties, "seriesNames", "string");
            var markSymbolTypes = parseSeriesXML(xmlProperties, "markSymbolTypes", "number");
            var axisBySeries = parseSeriesXML(xmlProperties, "axisBySeries", "number");
            XElement[] lineColors = null;
            XElement[] markColors = null;
            XElement[] markSizes = null;
            XElement[] lineWeights = null;

            // Without a styles element these four stay null, which selects the defaults further
            // down.
            if (stylesExist == true)
            {
                var xmlStyles = component.Element("styles").Elements("property");
                lineColors = parseSeriesXML(xmlStyles, "lineColors", "number");
                markColors = parseSeriesXML(xmlStyles, "markColors", "number");
                markSizes = parseSeriesXML(xmlStyles, "markSize", "number");
                lineWeights = parseSeriesXML(xmlStyles, "lineWeights", "number");
            }

            List<XYLineSeries> annotatedSeries = new List<XYLineSeries>();

            if (seriesNames != null)
            {
                for (int i = 0; i < seriesNames.Length; i++)
                {
                    // A series goes on yAxis2 only when its axisBySeries text is exactly
                    // 1.0000000000; a missing entry or any other spelling keeps yAxis.
                    var series = new XYLineSeries
                    {
                        name = seriesNames[i].Value,
                        axis = i < axisBySeries?.Length && axisBySeries[i].Value == "1.0000000000" ? "yAxis2" : "yAxis",
                        type = "line"
                    };

                    // The symbol type is truncated to an int. Values 1, 2 and 3 select circle,
                    // diamond and square, and anything else, including a missing entry, falls back
                    // to circle. Markers are enabled in every case.
                    int type = i < markSymbolTypes?.Length ? (int)decimal.Parse(markSymbolTypes[i].Value, new CultureInfo("en-US")) : 0;

                    switch (type)
                    {
                        case 1:
                            series.marker.enabled = true;
                            series.marker.shape = "circle";
                            break;
                        case 2:
                            series.marker.enabled = true;
                            series.marker.shape = "diamond";
                            break;
                        case 3:
                            series.marker.enabled = true;
                            series.marker.shape = "square";
                            break;
                        default:
                            series.marker.enabled = true;
                            series.marker.shape = "circle";
                            break;
                    }
                    // Only the first four series get a fixed fallback colour, which is used when
                    // styles give no line or mark colours.
                    string defaultHex = "";
                    switch (i)
                    {
                        case 0: defaultHex = "#344B6D"; break;
                        case 1: defaultHex = "#FF6657"; break;
                        case 2: defaultHex = "#7B6F62"; break;
                        case 3: defaultHex = "#0BC1F9"; break;
                    }
                    if (lineColors == null)
                    {
                        series.color[0].color = defaultHex;
                    }
                    else
                    {
                        // When lineColors exists, it must have an entry for every series index.
                        series.color[0].color = Helper.decimalToColor(lineColors[i].Value);
                    }

                    if (markColors == null)
                    {
                        series.marker.fillColor = defaultHex;
                        series.marker.strokeColor = defaultHex;
                    }
                    else
                    {
                        series.marker.fillColor = Helper.decimalToColor(markColors[i].Value);
                        series.marker.strokeColor = series.marker.fillColor;
                    }


                    if (markSizes == null)
                    {
                        series.marker.size = 17;
                    }
                    else
                    {
                        // Only the first markSize value is read, so every series shares one marker
                        // size.
                        series.marker.size = (int)decimal.Parse(markSizes[0].Value, new CultureInfo("en-US"));
                    }

                    // Without lineWeights, lineWidth keeps the value the series was created with.
                    if (lineWeights != null)
                    {
                        series.lineWidth = (int)decimal.Parse(lineWeights[i].Value, new CultureInfo("en-US"));
                    }


                    List<float> alertLevelGroup;
                    if (alertLevels != null)
                    {
                        // The same alertLevels list applies to every series, and each series gets
                        // its own parsed copy.
                        alertLevelGroup = alertLevels.Select(a => float.Parse(a.Value, new CultureInfo("en-US"))).ToList();
                    }
                    else
                    {
                        alertLevelGroup = new List<float> { 0, 30, 70 };
                    }


                    // The outer band bounds mirror twice the last level: with levels 0, 30, 70,
                    // the ranges span -140 to 140.
                    var alertHighestLevel = alertLevelGroup[alertLevelGroup.Count - 1] * 2;
                    var alertLowestLevel = -alertHighestLevel;
                    series.alert.range = CreateAlertRanges(alertLevelGroup, alertHighestLevel, alertLowestLevel);
                    series.alert.valuesFromData = true;

                    annotatedSeries.Add(series);
                }

            }


            return annotatedSeries;
        }

        /// <summary>
        /// Collects the number elements inside the value array of the first property with the given
        /// name. It returns null when no such property exists and an empty list when the property
        /// has no numbers, so callers get two distinct results. Every property needs a name child
        /// for the lookup.
        /// </summary>
        private static List<XElement> parseAlertColors(IEnumerable<XElement> xmlElement, string name)
        {
            var array = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array").Elements("property").Elements("number");
            var elements = new List<XElement>();
            if (array != null)
            {
                foreach (var item in array)
                {
                    elements.Add(item);
                }
            }
            else { return null; }
            return elements;
        }

        /// <summary>
        /// Uses the same lookup for dataNumberFormats, one level deeper. Strings from every inner
        /// array are flattened into a single list in document order, and the result is null when
        /// the property is absent.
        /// </summary>
        private static List<XElement> parseDataNumberFormats(IEnumerable<XElement> xmlElement)
        {
            var array = xmlElement.Where(x => x.Element("name").Value == "dataNumberFormats").FirstOrDefault()?.Element("value").Elements("array").Elements("property").Elements("array").Elements("property").Elements("string");
            var elements = new List<XElement>();
            if (array != null)
            {
                foreach (var item in array)
                {
                    elements.Add(item);
                }
            }
            else { return null; }
            return elements;
        }

        /// <summary>
        /// Reads a named property as an array of elements of the given type, such as number or
        /// string. It accepts the array form value/array, reading property/type children or else
        /// type children directly. It returns null only when no property carries that name.
        /// </summary>
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            var data = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");

            // With no array child, the fallback reads the value elements of every property with
            // that name, not only the first, so a scalar value/number becomes a one-element array.
            if (data != null && data.Count() == 0)
            {
                data = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
            }

            XElement[] builtPropertyValues = null;

            if (data != null)
            {
                builtPropertyValues = data.Elements("property").Elements(type).ToArray();

                if (builtPropertyValues != null && builtPropertyValues.Count() == 0)
                {
                    builtPropertyValues = data.Elements(type).ToArray();
                }
            }
            else
            {
                builtPropertyValues = null;
            }


            return builtPropertyValues;
        }
    }
}
