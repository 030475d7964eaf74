/*
 * Converts one column or bar chart component, read from XML with a className attribute and
 * properties, styles and bindings children, into a ColumnBarChart model and a list of data
 * bindings. parseComponentProperties fills the chart through the shared Cartesian helpers, builds
 * the series with parseSeries, and hands CalculateDefaultColors to Cartesian as a callback that
 * produces alert colors. parseBindingAsync turns each binding into a dotted property path on that
 * model, and swaps the x and y axis targets for bar chart classes. Bindings it cannot map are
 * written to the database context. The two public entry points take the same component element but
 * share no state.
 */
using Newtonsoft.Json;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;
using XLParser;
using static System.Net.Mime.MediaTypeNames;

namespace CyleRia.Models.ColumnBarChartWidget;

/// <summary>
/// Only parseBindingAsync and CalculateDefaultColors use instance state; every other helper is
/// static and works purely on the XML passed in.
/// </summary>
public class Migration
{
    /// <summary>
    /// Used only to record bindings whose type has no mapped property.
    /// </summary>
    private readonly DatabaseContext _context;

    /// <summary>
    /// Ten colors as decimal strings, each converted to a color string by Helper.decimalToColor
    /// when read; CalculateDefaultColors uses the list as is only when exactly ten colors are
    /// requested.
    /// </summary>
    private readonly List<string> defaultColors = new List<string>
    {
        "65280", "3407616", "6749952", "10092032", "13434368", "16776960",
        "16695040", "16678656", "16662272", "16711680"
    };

    public Migration(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Builds the chart model for one component; parentX and parentY are passed straight to
    /// Cartesian.parseChartProperties, and the result is returned as object.
    /// </summary>
    public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
    {
        string className = component.Attribute("className").Value;
        // For example, className "xcelsius.charts.cartesian.StackedBarChart" gives stacked true
        // and orientation "horizontal", while a stacked column class gives stacked true and
        // "vertical".
        var chart = new ColumnBarChart { stacked = className.Contains("Stacked"), orientation = IsBar(className) ? "horizontal" : "vertical" };
        Cartesian.parseChartProperties(chart, chart.title, chart.subTitle, component, parentX, parentY);
        chart.series = parseSeries(component);
        // parseSeries returns an empty list when the component has no seriesNames, and a
        // placeholder series keeps the chart from having no series at all.
        if (chart.series.Count == 0)
        {
            AddDummySeries(chart, "Series 1", "#344B6D");
        }
        var properties = component.Element("properties").Elements("property");
        // Series and alert settings must exist before this call, because the alert data is applied
        // to chart.series; alert colors and number formats arrive as null when their properties
        // are absent.
        Cartesian.parseAlertsAndCategories(chart.series, chart.xAxis, parseAlertColors(properties, "alertColors"), CalculateDefaultColors, parseDataNumberFormats(properties));
        return chart;
    }



    /// <summary>
    /// Adds one placeholder column series on the primary axis with five fixed data points (the last
    /// one empty) and the same lineWidth of 17 that parseSeries uses by default.
    /// </summary>
    private static void AddDummySeries(ColumnBarChart propertyList, string seriesName, string color)
    {
        propertyList.series.Add(new XYLineSeries
        {
            axis = "yAxis",
            name = seriesName,
            type = "column",
            data = new List<object> { new int[] { 2 }, new int[] { 1 }, new int[] { 2 }, new int[] { 4 }, new int[0] },
            lineWidth = 17,
            color = new List<Color> { new Color("#000000") { color = color } },
            alert = new WidgetAlert()
        });
    }

    /// <summary>
    /// Matches only these two exact class names, so any other class that contains "Bar" is still
    /// treated as vertical.
    /// </summary>
    private static bool IsBar(string componentType)
    {
        if(componentType=="xcelsius.charts.cartesian.BarChart" || componentType== "xcelsius.charts.cartesian.StackedBarChart")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the bindings that map to a known model property path; duplicates are dropped, and
    /// unknown types are saved as MissedBinding rows, one database save per unknown binding.
    /// </summary>
    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {
        
        var bindingElement = component.Elements("bindings");
        
        // Without a bindings element, the method returns an empty list and never touches the
        // database.
        if (bindingElement.ToArray().Length != 0)
        {
            var bindingProperties = bindingElement.Elements("property");

            string componentType = component.Attribute("className").Value;
            var returnArray = new List<CyleRia.Models.Bindings.Binding>();

            foreach (var item in bindingProperties)
            {
                var tmpObj = Helper.InitialBindingProperties(item);
                tmpObj.type = item.Element("name").Value;

                // Only bindings with a non-empty range alpha get a property path here; for the
                // rest, the property stays as Helper.InitialBindingProperties left it.
                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    // The position from the binding element is used only for the per-series paths,
                    // so a data binding at position 2 becomes "series.2.data".
                    var index = Cartesian.ChartArrayPosition(item);

                    // Checks only bindings already accepted, so the first binding for a given type
                    // and alpha wins and later repeats are marked "skip".
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        tmpObj.property = "skip";
                    }
                    else
                    {


                        switch (tmpObj.type)
                        {
                            case "title":
                                tmpObj.property = "title.text";
                                break;
                            case "subtitle":
                                tmpObj.property = "subTitle.text";
                                break;
                            case "displayStatus":
                                tmpObj.property = "dynamicVisibility.status";
                                break;
                            case "displayKey":
                                tmpObj.property = "dynamicVisibility.value";
                                break;
                            case "data":

                                tmpObj.property = "series." + index + ".data";

                                break;
                            case "categoryLabels":
                                tmpObj.property = "xAxis.data";
                                break;
                            case "yAxisTitle":
                                //check if it is bar
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "xAxis.title.text";
                                }
                                else
                                {
                                    tmpObj.property = "yAxis.title.text";
                                }
                                break;
                            case "xAxisTitle":
                                //check if it is bar
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "yAxis.title.text";
                                }
                                else
                                {
                                    tmpObj.property = "xAxis.title.text";
                                }
                                break;
                            // Secondary-axis properties are not swapped for bar charts; both the x
                            // and y variants always target yAxis2.
                            case "xAxisTitle2":
                            case "yAxisTitle2":
                                tmpObj.property = "yAxis2.title.text";
                                break;
                            case "titleStyleName.color":
                                tmpObj.property = "title.font.color.0.color";
                                break;
                            case "subTitleStyleName.color":
                                tmpObj.property = "subTitle.font.color.0.color";
                                break;
                            case "xAxisTitleStyleName.color":
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "yAxis.title.font.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "xAxis.title.font.color.0.color";
                                }
                                break;
                            case "xAxisLabelsStyleName.color":
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "yAxis.labels.font.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "xAxis.labels.font.color.0.color";
                                }
                                break;
                            case "legendStyleName.fillColor":
                                tmpObj.property = "legend.fill.color.0.color";
                                break;
                            case "legendStyleName.borderColor":
                                tmpObj.property = "legend.border.color.0.color";
                                break;
                            case "yAxisColor":
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "xAxis.axisLine.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "yAxis.axisLine.color.0.color";
                                }
                                break;
                            case "xAxisColor":

                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "yAxis.axisLine.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "xAxis.axisLine.color.0.color";
                                }
                                break;
                            case "xMin":
                            case "yMin":

                                tmpObj.property = "yAxis.scale.min";
                                /* In UI we created xAxis in order to make setting properties easier.
                                 *However those properties are still defined as yAxis in the datasource. Thats why when X is defined for CyleRia yAxis datasource property is modified*/
                                break;
                            case "xMax":
                            case "yMax":
                                tmpObj.property = "yAxis.scale.max";
                                break;
                            case "yMin2":
                                tmpObj.property = "yAxis2.scale.min";
                                break;
                            case "yMax2":
                                tmpObj.property = "yAxis2.scale.max";
                                break;
                            case "yAxisTitleStyleName.color":
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "xAxis.title.font.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "yAxis.title.font.color.0.color";
                                }
                                break;
                            case "yAxisLabelsStyleName.color":
                                if (IsBar(componentType))
                                {
                                    tmpObj.property = "xAxis.labels.font.color.0.color";
                                }
                                else
                                {
                                    tmpObj.property = "yAxis.labels.font.color.0.color";
                                }
                                break;
                            case "legendStyleName.color":
                                tmpObj.property = "legend.font.color.0.color";
                                break;
                            case "markColors":

                                tmpObj.property = "series." + index + ".color.0.color";

                                break;
                            case "borderStyleName.customColor":
                                tmpObj.property = "background.color.0.color";
                                break;
                            case "seriesNames":
                                tmpObj.property = "series." + index + ".name";
                                break;
                            case "xAxisTitleStyleName2.color":
                            case "yAxisTitleStyleName2.color":
                                tmpObj.property = "yAxis2.title.font.color.0.color";
                                break;
                            case "xAxisLabelsStyleName2.color":
                            case "yAxisLabelsStyleName2.color":
                                tmpObj.property = "yAxis2.labels.font.color.0.color";
                                break;
                            case "xAxisColor2":
                            case "yAxisColor2":
                                tmpObj.property = "yAxis2.axisLine.color.0.color";
                                break;
                            default:
                                break;
                        }
                    }
                }



                // Three outcomes: a mapped path is kept, "skip" is dropped silently, and null
                // means no case matched and the binding is logged instead.
                if (tmpObj.property != null && tmpObj.property != "skip") //skip is for binding for repeating properties in bindings for example <binding  alpha="AG" range="1Data!$B$3" field="xAxisTitleStyleName.color">
              
                {
                    returnArray.Add(tmpObj);
                }
                else if (tmpObj.property == null)
                {
                    // The component name recorded is this class's namespace, which groups missed
                    // bindings by widget type.
                    var missedBinding = new MissedBinding
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type,
                    };

                    // Awaited inside the loop, so each unknown binding is saved before the next
                    // binding is processed.
                    _context.MissedBindings.Add(missedBinding);
                    await _context.SaveChangesAsync();
                }
            }
            return returnArray;
        }
        else
        {
            return new List<Binding>();
        }
    }
    /// <summary>
    /// Collects the string elements nested two arrays deep under the dataNumberFormats property
    /// value; returns null when that property is missing and an empty list when it has no strings.
    /// </summary>
    private static List<XElement> parseDataNumberFormats(IEnumerable<XElement> xmlElement)
    {
        var locale = xmlElement.Where(x => x.Element("name").Value == "dataNumberFormats").FirstOrDefault()?.
                            Element("value").
                            Elements("array").
                            Elements("property").
                            Elements("array").
                            Elements("property").
                            Elements("string");

        var formats = new List<XElement>();
        if (locale != null)
        {
            foreach (XElement item in locale)
            {
                formats.Add((XElement)item);
            }
        }
        else
        {
            return null;
        }
        return formats;
    }

    /// <summary>
    /// Builds one column series per entry in seriesNames, taking axis, colors, width and alert
    /// ranges from the properties and optional styles children.
    /// </summary>
    public static List<XYLineSeries> parseSeries(XElement component)
    {
        var parseOutputElements = component.Element("properties").Elements("property");
        // Style arrays stay null when there is no styles element, and each null array selects the
        // fixed defaults below.
        var stylesExist = component.Elements("styles").Any();
        var alertLevels = parseSeriesXML(parseOutputElements, "alertLevels", "string");
        var seriesNames = parseSeriesXML(parseOutputElements, "seriesNames", "string");
        var seriesAxis = parseSeriesXML(parseOutputElements, "axisBySeries", "number");
        XElement[] lineColors = null;
        XElement[] markColors = null;
        XElement[] markSize = null;

        if (stylesExist)
        {
            var parseStylingElements = component.Element("styles").Elements("property");
            lineColors = parseSeriesXML(parseStylingElements, "lineColors", "number");
            markColors = parseSeriesXML(parseStylingElements, "markColors", "number");
            markSize = parseSeriesXML(parseStylingElements, "markSize", "number");
        }
        var returnArray = new List<XYLineSeries>();
        if (seriesNames != null)
        {
            for (int i = 0; i < seriesNames.Length; i++)
            {
                // A series goes to the secondary axis only when axisBySeries has an entry at its
                // index whose text is exactly "1.0000000000"; a missing array or a shorter one
                // leaves it on yAxis.
                var tmpSeriesObj = new XYLineSeries
                {
                    name = seriesNames[i].Value,
                    axis = i < seriesAxis?.Length && seriesAxis[i].Value == "1.0000000000" ? "yAxis2" : "yAxis",
                    type = "column"
                };

                tmpSeriesObj.marker.enabled = true;


                string defaultColor = "";
                // Only the first four series get a default hex color; from the fifth on, the
                // default is an empty string.
                switch (i)
                {
                    case 0:
                        defaultColor = "#344B6D";
                        break;
                    case 1:
                        defaultColor = "#FF6657";
                        break;
                    case 2:
                        defaultColor = "#7B6F62";
                        break;
                    case 3:
                        defaultColor = "#0BC1F9";
                        break;
                    default:

                        break;
                }

                if (lineColors == null)
                {

                    tmpSeriesObj.color[0].color = defaultColor;

                }
                else
                {
                    tmpSeriesObj.color[0].color = Helper.decimalToColor(lineColors[i].Value);
                }
                // When mark colors are present they also replace the line color set above, so the
                // mark color decides the series color.
                if (markColors == null)
                {
                    tmpSeriesObj.marker.fillColor = defaultColor;
                    tmpSeriesObj.marker.strokeColor = defaultColor;
                }
                else
                {
                    tmpSeriesObj.marker.fillColor = Helper.decimalToColor(markColors[i].Value);
                    tmpSeriesObj.color[0].color = tmpSeriesObj.marker.fillColor;
                    tmpSeriesObj.marker.strokeColor = tmpSeriesObj.marker.fillColor;
                }

                if (markSize == null)
                {
                    tmpSeriesObj.lineWidth = 17;
                }
                else
                {
                    // Every series takes its width from the first markSize entry, parsed in en-US
                    // format and truncated, so "12.5" gives 12.
                    tmpSeriesObj.lineWidth = (int)decimal.Parse(markSize[0].Value, CultureInfo.CreateSpecificCulture("en-US"));
                }



                List<Single> alertLevelsList;
                if (alertLevels != null)
                {
                    alertLevelsList = alertLevels.Select(level => Single.Parse(level.Value, CultureInfo.CreateSpecificCulture("en-US"))).ToList();

                }
                else
                {
                    // Without alertLevels the levels 0, 30 and 70 are used, which gives max 140
                    // and min -140 below.
                    alertLevelsList = new List<Single> { 0, 30, 70 };
                }


                // The range runs symmetrically to twice the last level, so levels 10 and 50 give
                // max 100 and min -100.
                Single max = alertLevelsList[alertLevelsList.Count - 1] * 2;
                Single min = -max;


                tmpSeriesObj.alert.range = Helper.CreateAlertRanges(alertLevelsList, max, min);
                tmpSeriesObj.alert.valuesFromData = true;



                returnArray.Add(tmpSeriesObj);
            }
        }

        return returnArray;
    }

    /// <summary>
    /// Returns the elements of the given type inside the named property's value, or null when no
    /// property has that name.
    /// </summary>
    private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
    {
        var parseSeriesXML = xmlElement.
                                    Where(x => x.Element("name").Value == name).
                                    FirstOrDefault()?.
                                    Element("value").
                                    Elements("array");
        if(parseSeriesXML != null)
        {
            // A property with a single value has no array wrapper, so the value elements of every
            // property with that name are used instead.
            if (parseSeriesXML.Count() == 0)//if array is not defined, value does not have a array tag. Just property
            {
                parseSeriesXML = xmlElement.
                                        Where(x => x.Element("name").Value == name).Elements("value");
            }
        }

        XElement[] parsedSeriesElements = null;


        if (parseSeriesXML != null)
        {
            parsedSeriesElements = parseSeriesXML.
                                    Elements("property").
                                    Elements(type).
                                    ToArray();
            if (parsedSeriesElements != null)
            {
                // When no property wrappers yield elements, the type elements that sit directly
                // under the array or value are taken, so both nested and flat layouts are read.
                if (parsedSeriesElements.Count() == 0)
                {
                    parsedSeriesElements = parseSeriesXML.
                                           Elements(type).
                                           ToArray();
                }
            }

        }
        else
        {
            parsedSeriesElements = null;
        }


        return parsedSeriesElements;


    }
    /// <summary>
    /// Returns the number elements inside the named property's value array, null when the property
    /// is missing, and an empty list when the array has no numbers.
    /// </summary>
    private static List<XElement> parseAlertColors(IEnumerable<XElement> xmlElement, string name)
    {

        var parseSeriesXML = xmlElement.
                                    Where(x => x.Element("name").Value == name).
                                    FirstOrDefault()?.
                                    Element("value").
                                    Elements("array").Elements("property").Elements("number");

        var colors = new List<XElement>();
        if (parseSeriesXML != null)
        {
            foreach (XElement item in parseSeriesXML)
            {
                colors.Add((XElement)item);

            }
        }
        else
        {
            return null;
        }


        return colors;
    }

    /// <summary>
    /// Produces color strings for alert bands from the ten default colors: the first entry always
    /// starts the list, and the last default color is used for the final entry when it can be
    /// placed.
    /// </summary>
    private string[] CalculateDefaultColors(int count)
    {
        var returnArray = new List<string>();
        //when the count matches the default colors count, the default colors are used as they are.
        //for others, we should iterate from first to last color using uniform pattern
        if (count == this.defaultColors.Count)
        {
            for (int i = 0; i < count; i++)
            {
                returnArray.Add(Helper.decimalToColor(this.defaultColors[i]));
            }

        }
        else
        {
            // For example, count 5: index 0 takes default 0, indices 1 to 3 take defaults 3, 4 and
            // 5, and index 4 takes default 9.
            for (int i = 0; i < count; i++)
            {
                if (i == 0)
                {
                    returnArray.Add(Helper.decimalToColor(this.defaultColors[i]));
                }
                else if (i == count - 1)  // check last value
                {
                    if (i < this.defaultColors.Count)
                    {
                        returnArray.Add(Helper.decimalToColor(this.defaultColors[this.defaultColors.Count - 1]));
                    }

                }
                else
                {
                    // When more colors are asked for than there are defaults, middle positions
                    // take the default at the same index and add nothing once they pass the end of
                    // the list.
                    if (this.defaultColors.Count < count) //if defualt color count is smaller than used properties
                    {
                        if (i < this.defaultColors.Count)
                        {
                            returnArray.Add(Helper.decimalToColor(this.defaultColors[i]));
                        }
                    }
                    else
                    {
                        if (i < this.defaultColors.Count)
                        {
                            // The offset is the integer quotient of ten by count minus one, so
                            // count 3 gives 10/2 = 5, and index 1 takes default 6.
                            var index = (this.defaultColors.Count / (count - 1)) + i;

                            returnArray.Add(Helper.decimalToColor(this.defaultColors[index]));
                        }
                    }

                }
            }
        }

        return returnArray.ToArray();
    }
}
