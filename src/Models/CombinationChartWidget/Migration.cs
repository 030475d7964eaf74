/*
 * Turns an XML component description into a CombinationChart and its bindings. parseSeries makes
 * one series per name, typed as line or column from seriesTypes. It sets colors, markers and
 * widths by type and builds alert ranges with automatic or given colors. It also pads the chart's
 * category data with numbered placeholders. parseBindingAsync maps binding names to chart paths.
 * The markColors path depends on the series type, and alert color bindings find their range index
 * through GetRange. Unmapped names are saved as MissedBinding rows. The private parsers read
 * values written in several XML shapes: by name element, by id attribute, inside arrays or
 * directly.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.CombinationChartWidget;

public class Migration
{
    #region private fields.....
    private readonly DatabaseContext _context;
    /// <summary>
    /// Ten colors held as decimal number text, turned into colors by Helper.decimalToColor in
    /// CalculateDefaultColors.
    /// </summary>
    private readonly List<string> defaultColors = new List<string>
    {
        "65280", "3407616", "6749952", "10092032", "13434368", "16776960", "16695040", "16678656", "16662272", "16711680"
    };
    #endregion

    #region Constructor...
    public Migration(DatabaseContext context)
    {
        _context = context;
    }
    #endregion

	/// <summary>
	/// Chart-wide properties are parsed first. parseSeries then gets the chart itself, because it
	/// extends chart.xAxis.data starting from its current count.
	/// </summary>
	public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
	{
		var chart = new CombinationChart();
		Cartesian.parseChartProperties(chart, chart.title, chart.subTitle, component, parentX, parentY);
		chart.series = parseSeries(component, chart);
		return chart;
	}


	public async Task<List<Binding>> parseBindingAsync(XElement component)
	{
		IEnumerable<XElement> xmlElementBindings = component.Elements("bindings");
		// Without a bindings element the result is empty and the database is not touched.
		if (xmlElementBindings.ToArray().Length == 0)
			return new List<Binding>();

		IEnumerable<XElement> xmlElementBinding = xmlElementBindings.Elements("property");
		IEnumerable<XElement> xmlElement = component.Element("properties")!.Elements("property");

		// seriesTypes is read up front so that markColors bindings can tell line series from
		// column series. The component must have a properties element.
		XElement[] seriesTypes = Migration.parseSeriesXML(xmlElement, "seriesTypes", "number");
		List<Binding> returnArray = new List<Binding>();
		
		foreach (var bindings in xmlElementBinding)
		{
			Binding tmpObj = Helper.InitialBindingProperties(bindings);

			tmpObj.type = bindings.Element("name")!.Value;

            if (!string.IsNullOrEmpty(tmpObj.range.alpha))
            {
                // The position is the series index used in paths, for example "series.2.data".
                int arrayPosition = Cartesian.ChartArrayPosition(bindings);
                //Skip duplicated Series Bindings
                if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                {
                    // A binding with the same type and range as one already kept is marked "skip",
                    // so it is neither returned nor recorded as missed.
                    tmpObj.property = "skip";
                }
                else
                {

                    // Each known name maps to a dotted chart path, where ".0." is the first entry
                    // of a color list. Names not listed fall to the default case and leave
                    // property unset.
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
                            tmpObj.property = $"series.{arrayPosition}.data";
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
                            // This matches parseSeries: on a line series markColors colors the
                            // marker fill, and on a column series it colors the series itself.
                            string charType = GetChartType(arrayPosition, seriesTypes);
                            if (charType == "line")
                            {
                                tmpObj.property = $"series.{arrayPosition}.marker.fillColor";
                            }
                            else
                            {
                                tmpObj.property = $"series.{arrayPosition}.color.0.color";
                            }

                            break;
                        case "borderStyleName.customColor":
                            tmpObj.property = "background.color.0.color";
                            break;
                        case "seriesNames":
                            tmpObj.property = $"series.{arrayPosition}.name";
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
                        case "lineColors":
                            tmpObj.property = $"series.{arrayPosition}.color.0.color";
                            break;
                        case "alertHandlerObjects":
                            var range = GetRange(bindings);
                            if (range == -1)
                            {
                                tmpObj.property = "skip";
                                break;
                            }

                            // For series 1 and range 2 this gives
                            // "series.1.alert.range.2.rangeColor.color.0.color".
                            var property = $"series.{arrayPosition}.alert.range.{range}.rangeColor.color.0.color";
                            // An earlier binding that differs in range or path sets this path and
                            // the loop moves on. The first one that matches both keeps the path
                            // and turns this binding into a skip, so each range color is bound
                            // only once.
                            for (int j = 0; j < returnArray.Count; j++)
                            {
                                if (returnArray[j].range.alpha != tmpObj.range.alpha ||
                                    returnArray[j].property != property)
                                {
                                    tmpObj.property = property;
                                    continue;
                                }
                                returnArray[j].property = property;
                                tmpObj.property = "skip";
                                break;
                            }

                            break;
                        // Unknown names leave property as it was; when that is null, the binding
                        // is recorded as missed below.
                        default:
                            break;

                    }
                }
            }
			
			if (tmpObj.property != null && tmpObj.property != "skip")
			{
				returnArray.Add(tmpObj);
			}
			else if (tmpObj.property == null) 
			{
				// The namespace of this class and the binding type identify the missed binding,
				// and the row is saved at once.
				_context.MissedBindings.Add(new MissedBinding
				{
					ComponentName = typeof(Migration).Namespace, PropertyName = tmpObj.type
				});
				await _context.SaveChangesAsync();
			}

		}
		return returnArray;
	}

	private int GetRange(XElement binding)
	{

		// The value, binding, endpoint and chain elements are required, so a missing one throws.
		// The query looks in the chain for a property with id "value" and text "colors", then
		// keeps the chain ancestors of the first match.
		var idEl = binding.Element("value")!
			.Element("binding")!
			.Element("endpoint")!
			.Element("chain")!
			.Elements("array")
			.Elements("property")
			.Elements("object")
			.Elements("property")
			.Where(el => el.Attribute("id")?.Value == "properties")
			.Elements("array")
			.Elements("property")
			.Elements("object")
			.Elements("property")
			.Where(ele => ele.Attribute("id").Value == "value" && ele.Value == "colors")
			.Select(x => x.Ancestors("chain"))
			.FirstOrDefault();
		// From that chain, the array entry with id "2" is read, and the first property text with
		// id "value" inside its properties is the range index.
		var value = idEl
			?.Elements("array")
			.Elements("property")
			.Where(x => x.Attribute("id").Value == "2")
			.Elements("object")
			.Elements("property")
			.Where(el => el.Attribute("id")?.Value == "properties")
			.Elements("array")
			.Elements("property")
			.Elements("object")
			.Elements("property")
			.Where(ele => ele.Attribute("id").Value == "value")
			.Select(e => e.Value).FirstOrDefault();
		if (!string.IsNullOrEmpty(value))
		{
			// Parsed with en-US rules, so "3.0000000000" gives 3. When nothing is found, -1 tells
			// the caller to skip the binding.
			return decimal.ToInt32(Convert.ToDecimal(value, new CultureInfo("en-US")));
		}

		return -1;
	}

    private static string GetChartType(int arrayPosition, XElement[] seriesTypes)
    {
	    // A value of 0 means column and any other value means line. seriesTypes must hold an entry
	    // at arrayPosition.
	    return (int) Convert.ToDecimal(seriesTypes[arrayPosition].Value, new CultureInfo("en-US")) == 0 ? "column" : "line";
    }

    //YXLine Series
    public List<XYLineSeries> parseSeries(XElement component, CombinationChart propertList)
	{
		// seriesTypes is read at index i with no null or length check, so it must hold one entry
		// per series name. axisBySeries, lineColors, markColors and lineWeights are also indexed
		// by i when present.
		IEnumerable<XElement> xmlElement = component.Element("properties")!.Elements("property");
		bool isStyle = component.Elements("styles").Any();

		XElement[]? lineColors = null, markColors = null, lineWeights = null, columnMarkSize = null, lineMarkSize = null;
		XElement[] seriesNames = parseSeriesXML(xmlElement, "seriesNames", "string"),
			markSymbolTypes = parseSeriesXML(xmlElement, "markSymbolTypes", "number"),
			axisBySeries = parseSeriesXML(xmlElement, "axisBySeries", "number"),
			seriesTypes = parseSeriesXML(xmlElement, "seriesTypes", "number");

		if (isStyle)
		{
			IEnumerable<XElement> xmlElementStyles = component.Element("styles")!.Elements("property");

			//Series Style
			lineColors = parseSeriesXML(xmlElementStyles, "lineColors", "number");
			markColors = parseSeriesXML(xmlElementStyles, "markColors", "number");
			lineWeights = parseSeriesXML(xmlElementStyles, "lineWeights", "number");
			columnMarkSize = parseSeriesXML(xmlElementStyles, "columnMarkSize", "number");
			lineMarkSize = parseSeriesXML(xmlElementStyles, "lineMarkSize", "number");
		}

		List<XYLineSeries> returnArray = new List<XYLineSeries>();
		if (seriesNames is not null)
		{
			for (int i = 0; i < seriesNames.Length; i++)
			{
				//Series Alert
				IEnumerable<XElement> alertHandlers = parseAlertHandlers(xmlElement, i);
				// The handler's properties are matched by their id attribute. alertLevels,
				// alertEnable, useAutoColors and alertColors are each read from this series' own
				// handler.
				XElement[]? alertLevels = parseAlertXML(alertHandlers, "alertLevels", "number");
				// Only a first element written exactly as <false /> turns the flag off, and a
				// missing setting (null) also gives false. <true /> gives true.
				bool alertEnable = !(parseAlertXML(alertHandlers, "alertEnable", "bool")?[0].ToString().Equals("<false />") ?? true);
				bool autoColors = !(parseAlertXML(alertHandlers, "useAutoColors", "bool")?[0].ToString().Equals("<false />") ?? true);

				var propertyObj = new XYLineSeries();
				propertyObj.name = seriesNames[i].Value;
				
				if (axisBySeries is not null)
					propertyObj.axis = axisBySeries[i].Value == "1.0000000000" ? "yAxis2" : "yAxis";
				else
					propertyObj.axis = "yAxis";

				// Only the exact text "1.0000000000" makes a line series; every other value makes
				// a column.
				propertyObj.type = seriesTypes[i].Value == "1.0000000000" ? "line" : "column";

				//Marker Shape
				int markSymbol = i < markSymbolTypes?.Length ? (int) decimal.Parse(markSymbolTypes[i].Value, new CultureInfo("en-US")) : 0;
				// The symbol was read with a bounds check, so a missing entry counts as 0. 1 gives
				// a circle, 2 a diamond, 3 a square, and any other value a circle; the marker is
				// enabled in each case.
				switch (markSymbol)
				{
					case 1:
						propertyObj.marker.enabled = true; 
						propertyObj.marker.shape = "circle"; 
						break;
					case 2:
						propertyObj.marker.enabled = true; 
						propertyObj.marker.shape = "diamond"; 
						break;
					case 3:
						propertyObj.marker.enabled = true; 
						propertyObj.marker.shape = "square"; 
						break;
					default: 
						propertyObj.marker.enabled = true; 
						propertyObj.marker.shape = "circle"; 
						break;
				}

				//Calculate default color
				string chartDefaultColor = "";
				// Only the first four series get a default color; from the fifth on, it stays
				// empty.
				switch (i)
				{
					case 0:
						chartDefaultColor = "#344B6D";
						break;
					case 1:
						chartDefaultColor = "#FF6657";
						break;
					case 2:
						chartDefaultColor = "#7B6F62";
						break;
					case 3:
						chartDefaultColor = "#0BC1F9";
						break;
				}

				if (propertyObj.type == "line")
				{
					if (lineColors is null)
					{
						propertyObj.color[0].color = chartDefaultColor;
					}
					else
					{
						propertyObj.color[0].color = Helper.decimalToColor(lineColors[i].Value);
					}
				}
				else
				{
					// When alerts are on, a column's base color is white, so the colors of its
					// alert ranges show instead.
					if (!alertEnable)
					{
						if (markColors is null)
						{
							propertyObj.color[0].color = chartDefaultColor;
						}
						else
						{
							propertyObj.color[0].color = Helper.decimalToColor(markColors[i].Value);
						}
					}
					else
					{
						propertyObj.color[0].color = "#FFFFFF";
					}
				}

				// Marker colors are set only for line series; with alerts on they are white.
				if (propertyObj.type == "line")
				{
					if (!alertEnable)
					{
						if (markColors is null)
						{
							propertyObj.marker.fillColor = chartDefaultColor;
                            propertyObj.marker.strokeColor = chartDefaultColor;
						}
						else
						{
							propertyObj.marker.fillColor = Helper.decimalToColor(markColors[i].Value);
                            propertyObj.marker.strokeColor = propertyObj.marker.fillColor;
                        }
						
					}
					else
					{
						propertyObj.marker.fillColor = "#FFFFFF";
						propertyObj.marker.strokeColor = "#FFFFFF";
					}
				}
				
				if (propertyObj.type == "line")
				{
					// Lines default to a width of 2. Columns take columnMarkSize's first entry for
					// every series, or 17.
					propertyObj.lineWidth = lineWeights == null ? 2 : (int)decimal.Parse(lineWeights[i].Value, new CultureInfo("en-US"));
					
				}
				else
				{
					propertyObj.lineWidth = columnMarkSize == null ? 17 : (int)decimal.Parse(columnMarkSize[0].Value, new CultureInfo("en-US"));
				}

				//Migrate alert ranges
				List<float> levels;
				if (alertLevels != null)
				{
					levels = alertLevels.Select(a => float.Parse(a.Value, new CultureInfo("en-US"))).ToList();
				}
				else
				{
					levels = new List<float> { 0, 30, 70 };
				}
				// Without alertLevels the levels are 0, 30 and 70. The outer bounds are twice the
				// last level and its negative, so 70 gives 140 and -140. An empty alertLevels
				// array gives an empty list, and levels[^1] then throws.
				float bigNumber = levels[^1] * 2;
				float lowerBigNumber = -bigNumber;
				
				//Alert Migration
				propertyObj.alert.range = Helper.CreateAlertRanges(levels, bigNumber, lowerBigNumber);
				
				propertyObj.alert.enabled = alertEnable;

				// valuesFromData is set true for every series, whether or not alerts are enabled.
				propertyObj.alert.valuesFromData = true;

				if (autoColors)
				{
					// The loop follows the returned array, which can be shorter than the list of
					// ranges (see CalculateDefaultColors).
					string[] defaultColors = CalculateDefaultColors(propertyObj.alert.range.Count());
					for (int ii = 0; ii < defaultColors.Count(); ii++)
					{
						propertyObj.alert.range[ii].rangeColor.color[0].color = defaultColors[ii];
					}
				}
				else
				{
					// Colors are assigned by position, so there must be at least as many ranges as
					// alertColors entries.
					XElement[] alertColors = parseAlertXML(alertHandlers, "alertColors", "number");
					if (alertColors is not null)
					{
						for (int ii = 0; ii < alertColors.Count(); ii++)
						{
							propertyObj.alert.range[ii].rangeColor.color[0].color =
								Helper.decimalToColor(alertColors[ii].Value);
						}
					}
				}

				//Save datanumberformats if exists	
				IEnumerable<XElement> numDataNumberFormats = parseDataNumberFormats(xmlElement, i);
				// The count of this series' dataNumberFormats entries is used, or 4 when there is
				// no dataNumberFormats property. A property without entries for this series gives
				// 0.
				int numFormats;
				if (numDataNumberFormats != null)
				{
					numFormats = numDataNumberFormats.Count();
				}
				else
				{
					numFormats = 4;
				}

                // Pads the category data up to numFormats with "1", "2" and so on: from an empty
                // list, 4 adds "1" to "4", and a list already that long is left alone. Since this
                // runs once per series, the largest count decides the final length.
                for (int ii = propertList.xAxis.data.Count + 1; ii < numFormats + 1; ii++)
                {
	                propertList.xAxis.data.Add(new[] { ii.ToString() });
                }

                returnArray.Add(propertyObj);

            }

        }

        return returnArray;
	}

    private static List<XElement>? parseDataNumberFormats(IEnumerable<XElement> xmlElement, int seriesNumber)
    {
        // Every property must have a name element, or the lookup throws. The array entry whose id
        // attribute equals seriesNumber holds the series' format strings.
        IEnumerable<XElement>? getVal = xmlElement.FirstOrDefault(x => x.Element("name")!.Value == "dataNumberFormats")
	        ?.Element("value")!
	        .Elements("array")
	        .Elements("property")
	        .Where(p => (int) p.Attribute("id")! == seriesNumber)
	        .Elements("array")
	        .Elements("property")
	        .Elements("string");


        List<XElement> returnVal = new List<XElement>();
        if (getVal != null)
        {
            foreach (var val in getVal)
            {
                returnVal.Add(val);
            }
        }
        else
        {
            // null only when there is no dataNumberFormats property; a property without entries
            // for the series gives an empty list.
            return null;
        }

        return returnVal;
	}
	
	//Set alert ranges if is using auto colors
	private string[] CalculateDefaultColors(int count)
	{
		// With exactly ten ranges, all ten colors are used in order. Otherwise the first range
		// gets color 0 and the last gets color 9. Between them, i plus ten divided by (count - 1)
		// in integer math is used: four ranges get colors 0, 4, 5 and 9, and three get 0, 6 and 9.
		// Above ten, only ten entries come back, so twelve ranges get colors 0 to 9 and the last
		// two are left out.
		List<string> returnList = new List<string>();
		if (count == defaultColors.Count)
		{
			for (int i = 0; i < count; i++)
			{
				returnList.Add(Helper.decimalToColor(defaultColors[i]));
			}
		}
		else
		{
			for (int i = 0; i < count; i++)
			{
				if (i == 0)
				{
					returnList.Add(Helper.decimalToColor(defaultColors[i]));
				}
				else if (i == count - 1)
				{
					if (i < defaultColors.Count)
						returnList.Add(Helper.decimalToColor(defaultColors[defaultColors.Count - 1]));
				}
				else if (defaultColors.Count < count)
				{
					if (i < defaultColors.Count)
						returnList.Add(Helper.decimalToColor(defaultColors[i]));
				}
				else
				{
					if (i < defaultColors.Count)
					{
						int target = ((defaultColors.Count / (count - 1)) + i);
						returnList.Add(Helper.decimalToColor(defaultColors[target]));
					}
				}
			}
		}
		return returnList.ToArray();
	}

	//Parses <array> that reside in <properties> with "alertEnable" || "alertLevels" || "alertColors" || "useAutoColors"
	private static XElement[]? parseAlertXML(IEnumerable<XElement> xmlElement, string name, string type = "number")
	{
		// Properties are matched by their id attribute here, not by a name element as in
		// parseSeriesXML.
		IEnumerable<XElement>? getVal = xmlElement
			.Where(p => (string) p.Attribute("id")! == name)
			.Elements("array");

		bool isTrue = false;

		// With no array, the descendants of the matching properties are used instead. A first
		// descendant that is exactly <false /> or <true /> makes them come back as they are, as a
		// bool setting.
		if (getVal != null && getVal.Count() == 0)
		{
			getVal = xmlElement.Where(x => x.Attribute("id")!.Value == name)
				.Descendants();

			if (getVal.Any())
			{
				String str = getVal.ToArray()[0].ToString();
				isTrue = str.Equals("<false />") || str.Equals("<true />");
			}
		}


		if (!isTrue)
		{
			XElement[]? returnValArray = null;
			// Number items under array/property are tried first, then string items, then type
			// elements directly under the array. The type argument only matters in that last step.
			if (getVal.Any())
			{
				returnValArray = getVal.Elements("property")
					.Elements("number")
					.ToArray();

				if (returnValArray != null && returnValArray.Count() == 0)
				{
					returnValArray = getVal.Elements("property")
						.Elements("string")
						.ToArray();
				}

				if (returnValArray != null && returnValArray.Count() == 0)
				{
					returnValArray = getVal.Elements(type)
						.ToArray();
				}
			}
			else
			{
				returnValArray = null;
			}
			// null when no matching property with values was found, which callers treat as a
			// missing setting.
			return returnValArray;
		}

		return getVal.ToArray();
	}

    //parse <array>'s that reside in <properties> with name "seriesNames" || "markSymbolTypes"
    private static XElement[]? parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
    {
        // Same lookup as the area chart migration: the first property with a matching name
        // element, its value's arrays, or the value elements themselves when those have no array.
        IEnumerable<XElement>? getVal = xmlElement
            .FirstOrDefault(x => x.Element("name")!.Value == name)
            ?.Element("value")!
            .Elements("array");

        if (getVal != null && getVal.Count() == 0)
        {
			getVal = xmlElement.Where(x => x.Element("name")!.Value == name)
				.Elements("value");
        }

        XElement[]? returnValArray = null;
        if (getVal != null)
        {
            returnValArray = getVal.Elements("property")
                .Elements(type)
                .ToArray();

            if (returnValArray != null && returnValArray.Count() == 0)
            {
                returnValArray = getVal.Elements(type)
                    .ToArray();
            }
		}
        else
        {
            returnValArray = null;
        }

        return returnValArray;
    }

    //Stores the "alertHandlers" node, each series will have different Handler with its own alerts
    private static IEnumerable<XElement>? parseAlertHandlers(IEnumerable<XElement> xmlElement, int id)
	{
		// Picks, from the alertHandlers object, the entry whose id equals the series index and
		// returns the properties of its object. An id that is not an integer makes int.Parse
		// throw, and a missing alertHandlers property gives an empty sequence.
		var getVal = xmlElement
			.FirstOrDefault(x => x.Element("name")!.Value == "alertHandlers")
			?.Element("value")!
			.Elements("object")
			.Elements("property")
			.Where(x => int.Parse(x.Attribute("id")!.Value) == id)
			.Elements("object")
			.Elements("property");

		return getVal ?? Enumerable.Empty<XElement>();
	}
}
