/*
 * Turns an XML component description into an AreaChart and its bindings. parseComponentProperties
 * lets Cartesian.parseChartProperties fill the shared chart fields, then builds the series with
 * parseSeries. parseBindingAsync maps each binding name to a property path in the chart. It drops
 * duplicates and saves each unmapped name as a MissedBinding row through the database context.
 * parseSeriesXML finds a named property's values, whether they are written inside an array or
 * directly under the value.
 */
using System.Xml.Linq;
using Newtonsoft.Json;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.AreaChartWidget;

public class Migration{
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// parentX and parentY default to 0 and are passed on unchanged to
    /// Cartesian.parseChartProperties.
    /// </summary>
    public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0){
        var chart = new AreaChart();
        Cartesian.parseChartProperties(chart, chart.title, chart.subTitle, component, parentX, parentY);
        chart.series = parseSeries(component);
        return chart;
    }

    public async Task<List<Binding>> parseBindingAsync(XElement component){

        var bindings = component.Elements("bindings");
        // A component without a bindings element returns an empty list and writes nothing to the
        // database.
        if(bindings.ToArray().Length > 0){
            var array = bindings.Elements("property");
            var returnArray = new List<Binding>();

            foreach(var property in array){
                // Helper.InitialBindingProperties builds the binding, including its range; the
                // name element must exist, or reading its Value throws.
                Binding tmpObj = Helper.InitialBindingProperties(property);
                tmpObj.type = property.Element("name").Value;
                // A path is only chosen when range.alpha is set. Otherwise property keeps the
                // value InitialBindingProperties gave it.
                if(!string.IsNullOrEmpty(tmpObj.range.alpha)){
                    // The position becomes the series index in paths: a "data" binding at position
                    // 2 gets "series.2.data".
                    int arrayPosition = Cartesian.ChartArrayPosition(property);

                    // Only bindings already kept in returnArray are compared. A repeat of the same
                    // type and range is marked "skip", which keeps it out of both the result and
                    // the MissedBindings table.
                    if(returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha)){
                        tmpObj.property = "skip";
                    }else{
                        // Each known name maps to a dotted path in the chart object, where ".0."
                        // selects the first entry of a color list. Names not listed leave property
                        // unset and are recorded as missed.
                        switch(tmpObj.type){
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
                                tmpObj.property = "series." + (arrayPosition).ToString() + ".data";
                            break;
                            case "categoryLabels":
                                tmpObj.property = "xAxis.data";
                            break;
                            case "yAxisTitle":
                                tmpObj.property = "yAxis.title.text";
                            break;
                            case "xAxisTitle":
                                tmpObj.property = "xAxis.title.text";
                            break;
                            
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
                                tmpObj.property = "xAxis.title.font.color.0.color";
                            break;
                            case "xAxisLabelsStyleName.color":
                                tmpObj.property = "xAxis.labels.font.color.0.color";
                            break;
                            case "legendStyleName.fillColor":
                                tmpObj.property = "legend.fill.color.0.color";
                            break;
                            case "legendStyleName.borderColor":
                                tmpObj.property = "legend.border.color.0.color";
                            break;
                            case "yAxisColor":
                                tmpObj.property = "yAxis.axisLine.color.0.color";
                            break;
                            case "xAxisColor":
                                tmpObj.property = "xAxis.axisLine.color.0.color";
                            break;
                            case "yMin":
                                tmpObj.property = "yAxis.scale.min";
                            break;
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
                                tmpObj.property = "yAxis.title.font.color.0.color";
                            break;
                            case "yAxisLabelsStyleName.color":
                                tmpObj.property = "yAxis.labels.font.color.0.color";
                            break;
                            case "legendStyleName.color":
                                tmpObj.property = "legend.font.color.0.color";
                            break;
                            case "markColors":
                                tmpObj.property = "series." + (arrayPosition).ToString() + ".color.0.color";
                            break;
                            case "borderStyleName.customColor":
                                tmpObj.property = "background.color.0.color";
                            break;

                            case "seriesNames":
                                tmpObj.property = "series." + (arrayPosition).ToString() + ".name";
                            break;
                            case "yAxisTitleStyleName2.color":
                                tmpObj.property = "yAxis2.title.font.color.0.color";
                            break;
                            case "yAxisLabelsStyleName2.color":
                                tmpObj.property = "yAxis2.labels.font.color.0.color";
                            break;
                            case "yAxisColor2":
                                tmpObj.property = "yAxis2.axisLine.color.0.color";
                            break;
                        }
                    }
                }
                // Ready to input into database - missing binding to database
                if(tmpObj.property != null && tmpObj.property != "skip"){
                    // Bindings marked "skip" fall through both branches and are dropped without a
                    // trace.
                    returnArray.Add(tmpObj);
                }else if(tmpObj.property == null){
                    // The component name stored is this class's namespace, and the property name
                    // is the binding's type.
                    MissedBinding missObj;
                    missObj = new MissedBinding();
                    missObj.ComponentName = typeof(Migration).Namespace;
                    missObj.PropertyName = tmpObj.type;
                    _context.MissedBindings.Add(missObj);
                    // Saved once per missed binding, so each one is written as soon as it is
                    // found, before the loop moves on.
                    await _context.SaveChangesAsync();
                }
            }
            return returnArray;
        }else{
            return new List<Bindings.Binding>();
        }
    }

    public static List<XYLineSeries> parseSeries(XElement component){
        // The component must have a properties element, or Element returns null and the call
        // throws.
        var properties = component.Element("properties").Elements("property");
        var isStyle = component.Elements("styles").Any();

        // 01 Main properties
        XElement[] seriesNames = parseSeriesXML(properties, "seriesNames", "string");
        // markSymbolTypes, lineColors, markColors and lineWeights are read at index i without a
        // length check, so when present they need one entry per series name. markSize uses only
        // its first entry, for every series.
        XElement[] markSymbolTypes = parseSeriesXML(properties, "markSymbolTypes", "number");
        XElement[] axisBySeries = parseSeriesXML(properties, "axisBySeries", "number");
        
        // 02 Styling
        XElement[] lineColors = null;
        // These stay null when the component has no styles element, and the defaults further down
        // then apply.
        XElement[] markColors = null;
        XElement[] markSize = null;
        XElement[] lineWeights = null;
        if(isStyle){
            var style = component.Element("styles").Elements("property");
            lineColors = parseSeriesXML(style, "lineColors", "number");
            markColors = parseSeriesXML(style, "markColors", "number");
            markSize = parseSeriesXML(style, "markSize", "number");
            lineWeights = parseSeriesXML(style, "lineWeights", "number");
        }


        var returnArray = new List<XYLineSeries>();
        // Series names drive the loop. With no seriesNames property the chart gets an empty series
        // list.
        if(seriesNames != null){
            // The axis test compares text, so only the exact string "1.0000000000" puts a series
            // on yAxis2, and an index past the end of axisBySeries keeps yAxis.
            for(int i = 0; i < seriesNames.Length; i++){
                // Start point
                XYLineSeries tmpObj = new XYLineSeries{
                    name = seriesNames[i].Value,
                    axis = (i < axisBySeries?.Length && axisBySeries[i].Value == "1.0000000000" ? "yAxis2" : "yAxis"),
                    type = "area"
                };

                // Market Shape
                if(markSymbolTypes != null){
                    // Parsed with en-US rules so the stored "1.0000000000" form reads the same
                    // under any server culture, then cut to an int. 1 gives a circle, 2 and 3 a
                    // square, and any other value a circle; the marker is enabled in each case.
                    switch((int)decimal.Parse(markSymbolTypes[i].Value, new System.Globalization.CultureInfo("en-US"))){
                        case 1:
                            tmpObj.marker.enabled = true;
                            tmpObj.marker.shape = "circle";
                            break;
                        case 2:
                            tmpObj.marker.enabled = true;
                            tmpObj.marker.shape = "square";
                            break;
                        case 3:
                            tmpObj.marker.enabled = true;
                            tmpObj.marker.shape = "square";
                            break;
                        default:
                            tmpObj.marker.enabled = true;
                            tmpObj.marker.shape = "circle";
                            break;
                    }
                }

                // Get first part of default colors 
                string color = "";
                // Only the first four series get a default color; from the fifth on, color stays
                // an empty string.
                switch(i){
                    case 0:
                        color = "#344B6D";
                        break;
                    case 1:
                        color = "#FF6657";
                        break;
                    case 2:
                        color = "#7B6F62";
                        break;
                    case 3:
                        color = "#0BC1F9";
                        break;
                }

                // Set colors for each of the series
                if(lineColors == null){
                    // With no lineColors, the default color is used; otherwise
                    // Helper.decimalToColor turns the stored number text into the color.
                    tmpObj.color[0].color = color;
                }else{
                    tmpObj.color[0].color = Helper.decimalToColor(lineColors[i].Value);
                }
                if(markColors == null){
                    tmpObj.marker.fillColor = color;
                    tmpObj.marker.strokeColor = color;
                }else{
                    tmpObj.marker.fillColor = Helper.decimalToColor(markColors[i].Value);
                    // The stroke always takes the fill color, so a marker has a single color.
                    tmpObj.marker.strokeColor = tmpObj.marker.fillColor;
                }

                
                if(markSize != null){
                    tmpObj.marker.size =
                    (int)decimal.Parse(markSize[0].Value, new System.Globalization.CultureInfo("en-US"));
                }else{
                    // 17 is the marker size when no markSize style is given.
                    tmpObj.marker.size = 17;
                }

                // Without lineWeights, lineWidth keeps whatever XYLineSeries starts with.
                if(lineWeights != null){
                    tmpObj.lineWidth = (int)decimal.Parse(lineWeights[i].Value, new System.Globalization.CultureInfo("en-US"));
                }
                returnArray.Add(tmpObj);
            }
        }
        return returnArray;
    }


    private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type){
        // The first property whose name matches is used. Every property must have a name element,
        // or the lookup throws.
        var meta = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");
        // A value with no array child falls back to the value elements of all properties with that
        // name.
        if(meta != null && meta.Count() == 0){
            meta = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
        }
        XElement[] tmpObj = null;
        if(meta != null){
            // Items wrapped as array/property/type are taken first. When there are none, type
            // elements directly under the value are used. Example:
            // <array><property><string>A</string></property></array> gives the string element
            // holding A.
            tmpObj = meta.Elements("property").Elements(type).ToArray();
            if(tmpObj != null &&tmpObj.Count() == 0){
                tmpObj = meta.Elements(type).ToArray();
            }
        }else{
            tmpObj = null;
        }
        return tmpObj;

    }
}
