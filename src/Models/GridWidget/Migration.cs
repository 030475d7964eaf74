/*
 * Converts an XML grid component into a Grid model with one column series per data column, alert
 * ranges for each column, uniform font styling and mapped bindings. parseComponentProperties
 * drives the work. GetNumberOfColumns counts columns from the first row of the dataNumberFormats
 * property and falls back to five columns with sample data. CreateSeries then builds a fixed-width
 * series for each column, and the styles section copies a single value of each font setting onto
 * every series. parseBindingAsync uses the same column count to fan one font-color binding out
 * into one binding per column, and saves binding types it cannot map as MissedBinding rows through
 * the DatabaseContext. The color helpers pick range colors by position from a fixed ten-entry
 * palette.
 */
using Microsoft.EntityFrameworkCore;
using Irony;
using Irony.Parsing;
using System.Globalization;
using System.Xml.Linq;
using System.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.GridWidget
{
    public class Migration
    {
        /// <summary>
        /// Width given to every generated column. It is kept as text because CreateSeries parses it
        /// back the same way it would parse a width read from XML.
        /// </summary>
        private const string gridWidth = "68";
        private readonly DatabaseContext _context;
        /// <summary>
        /// Ten colors stored as decimal strings and converted with Helper.decimalToColor;
        /// CalculateDefaultColors picks from them by index, so their order matters.
        /// </summary>
        private readonly List<string> defaultColors = new()
        {
            "65280",
            "3407616",
            "6749952",
            "10092032",
            "13434368",
            "16776960",
            "16695040",
            "16678656",
            "16662272",
            "16711680"
        };

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            var scoreCard = new Grid();

            var properties = component.Element("properties")
                                      .Elements("property");

            // Checked up front so the whole style section can be skipped when the component has no
            // styles element.
            var hasStyles = component.Elements("styles").Any();

            dynamic columnWidth = Helper.parseXMLElement(properties, "int", "width");
            if (columnWidth != null)
            {
                scoreCard.size.width = columnWidth;
            }

            dynamic columnHeight = Helper.parseXMLElement(properties, "int", "height");
            if (columnHeight != null)
            {
                scoreCard.size.height = columnHeight;
            }

            dynamic componentX = Helper.parseXMLElement(properties, "int", "x");
            if (componentX != null)
            {
                scoreCard.position.x = componentX + parentX;
            }

            dynamic componentY = Helper.parseXMLElement(properties, "int", "y");
            if (componentY != null)
            {
                // Same offset rule as x: the parent's y is added to make the position absolute.
                scoreCard.position.y = componentY + parentY;
            }

            scoreCard.columnHeaders.enabled = true;
            scoreCard.includeHeaderRow = false;

            // Null when dataNumberFormats is absent or empty. Otherwise it is the number of string
            // or number cells in that property's first row, and it becomes the column count.
            dynamic columnWidths = GetNumberOfColumns(properties);
            
            if (columnWidths == null)
            {
                // With no format data the grid falls back to five columns and a sample table: a
                // blank first row, then rows that count by one, two and three.
                columnWidths = 5;
                scoreCard.tableData = new List<dynamic>()
                {
                    new List<dynamic>() 
                            { 
                                "",
                                "",
                                "",
                                "",
                                ""
                            },
                            new List<dynamic>() 
                            { 
                                1,
                                2,
                                3,
                                4,
                                5
                            },
                            new List<dynamic>() 
                            { 
                                2,
                                4,
                                6,
                                8,
                                10
                            },
                            new List<dynamic>() 
                            { 
                                3,
                                6,
                                9,
                                12,
                                15
                            }
                };              
            }            
            
            // One XML number element per column, each holding gridWidth, lets CreateSeries parse
            // widths the same way whatever their source; with five columns every column gets width
            // 68.
            XElement[] columnWidthsValue = new XElement[columnWidths];

            for (int i = 0; i < columnWidthsValue.Length; i++)
            {
                columnWidthsValue[i] = new XElement("number")
                {
                    Value = gridWidth,
                };
            }

            // Series must exist before the loops below, because the alert, font and width settings
            // all iterate over scoreCard.series.
            CreateSeries(properties, scoreCard, columnWidthsValue);

            //Set the background color of the header row to white.
            scoreCard.headerRowStyle.fill.color[0].color = "#FFFFFF";
            scoreCard.headerRowStyle.font.weight = "normal";
            scoreCard.enableRowSelection = false;
            scoreCard.allowColumnSorting = false;

            dynamic columnEditing = Helper.parseXMLElement(properties, "bool", "enabled");
            // The table stays editable unless an enabled property is present and false.
            scoreCard.tableEditing.enabled = columnEditing != null ? (bool)columnEditing : true;

            // The ranges built by CreateSeries are kept, but alerts start switched off on every
            // column.
            for (int i = 0; i < scoreCard.series.Count; i++)
            {
                scoreCard.series[i].alert.enabled = false;
            }

            // parse xml styles, it's not reading from property.

            if (hasStyles)
            {

                var stylesProperties = component.Element("styles")
                                      .Elements("property");

                // Each style is read once and replaced by the default beside it when missing; that
                // single value is then copied to every column below.
                dynamic stylesFontSize = Helper.parseXMLStyle(stylesProperties, "int", "valueStyleName.fontSize");
                if (stylesFontSize == null)
                {
                    stylesFontSize = 12;
                }

                dynamic stylesFontWeight = Helper.parseXMLStyle(stylesProperties, "string", "valueStyleName.fontWeight");
                if (stylesFontWeight == null)
                {
                    //sets to default normal.
                    stylesFontWeight = "normal";
                }

                dynamic stylesFontColor = Helper.parseXMLStyle(stylesProperties, "color", "valueStyleName.color");
                if (stylesFontColor == null)
                {
                    //sets to black.
                    stylesFontColor = "#000000";
                }


                dynamic stylesFontFamily = Helper.parseXMLStyle(stylesProperties, "string", "valueStyleName.fontFamily");
                if (stylesFontFamily == null)
                {
                    //sets to default Verdana
                    stylesFontFamily = "Verdana";
                }

                dynamic stylesfontDecoration = Helper.parseXMLStyle(stylesProperties, "string", "valueStyleName.textDecoration");
                if (stylesfontDecoration == null)
                {
                    //sets to default none
                    stylesfontDecoration = "none";
                }

                dynamic stylesFontStyle = Helper.parseXMLStyle(stylesProperties, "string", "valueStyleName.fontStyle");
                if (stylesFontStyle == null)
                {
                    //sets to default normal
                    stylesFontStyle = "normal";
                }

                dynamic stylesFontAlign = Helper.parseXMLStyle(stylesProperties, "string", "valueStyleName.horizontalAlign");
                if (stylesFontAlign == null)
                {
                    //sets to default center
                    stylesFontAlign = "center";
                }


                // CreateElementArray returns exactly series.Count elements, so each of these loops
                // writes the same value into every series and the index check never skips one.
                XElement[] fontFamilies = CreateElementArray(scoreCard.series.Count, "string", stylesFontFamily);

                if (fontFamilies != null && fontFamilies.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontFamilies.Count())
                        {
                            scoreCard.series[j].font.family = fontFamilies[j].Value;
                        }
                    }
                }

                XElement[] fontSizes = CreateElementArray(scoreCard.series.Count, "number", stylesFontSize.ToString());

                if (fontSizes != null && fontSizes.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontSizes.Count())
                        {
                            // The size goes through float parsing and Convert.ToInt32, which
                            // rounds to the nearest integer with ties going to even, so 12.5
                            // becomes 12 and 13.5 becomes 14.
                            scoreCard.series[j].font.size = Convert.ToInt32(float.Parse(fontSizes[j].Value, new CultureInfo("en-US")));
                        }
                    }
                }

                XElement[] fontAligns = CreateElementArray(scoreCard.series.Count, "string", stylesFontAlign);

                if (fontAligns != null && fontAligns.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontAligns.Count())
                        {
                            scoreCard.series[j].font.align = fontAligns[j].Value;
                        }
                    }
                }


                XElement[] fontColors = CreateElementArray(scoreCard.series.Count, "string", stylesFontColor.ToString());

                if (fontColors != null && fontColors.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontColors.Count())
                        {
                            // Numeric values are treated as decimal color numbers and converted;
                            // any other text is stored unchanged.
                            scoreCard.series[j].font.color[0].color = Helper.IsNumeric(fontColors[j].Value)? Helper.decimalToColor(fontColors[j].Value): fontColors[j].Value;
                        }
                    }
                }

                XElement[] fontWeights = CreateElementArray(scoreCard.series.Count, "string", stylesFontWeight);

                if (fontWeights != null && fontWeights.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontWeights.Count())
                        {
                            scoreCard.series[j].font.weight = fontWeights[j].Value;
                        }
                    }
                }



                XElement[] fontStyles = CreateElementArray(scoreCard.series.Count, "string", stylesFontStyle);

                if (fontStyles != null && fontStyles.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontStyles.Count())
                        {
                            scoreCard.series[j].font.style = fontStyles[j].Value;
                        }
                    }
                }

                XElement[] fontDecorations = CreateElementArray(scoreCard.series.Count, "string", stylesfontDecoration);

                if (fontDecorations != null && fontDecorations.Any())
                {

                    for (int j = 0; j < scoreCard.series.Count; j++)
                    {
                        if (j < fontDecorations.Count())
                        {
                            scoreCard.series[j].font.decoration = fontDecorations[j].Value;
                        }
                    }
                }


            }

            //Check and set dynamicVisibility values
            dynamic cellVisibility = Helper.parseXMLElement(properties, "string", "displayKey");
            // The displayKey property, when present, becomes the grid's visibility key; otherwise
            // the Grid's default is kept.
            if (cellVisibility != null)
            {
                scoreCard.dynamicVisibility.value = cellVisibility;
            }

            return scoreCard;
        }

        /// <summary>
        /// Builds elementCount elements named by type, each holding the same value; a count of zero
        /// gives an empty array.
        /// </summary>
        private static XElement[] CreateElementArray(int elementCount, string type, string value = "")
        {
            XElement[] columnWidthsValue = new XElement[elementCount];

            for (int i = 0; i < columnWidthsValue.Length; i++)
            {
                columnWidthsValue[i] = new XElement(type)
                {
                    Value = value,
                };
            }

            return columnWidthsValue;
        }

        // applies default colors to alert ranges that were created when profile has the rule "Equal to one value"
        private void SetDefaultColors(Models.ScoreCardWidget.ScoreCard propertyList)
        {

            // Asks for one color per alert range in each series, then sets and enables color on
            // every range except the last, which keeps its existing color settings.
            for (int seriesIndex = 0; seriesIndex < propertyList.series.Count; seriesIndex++)
            {
                var ranges = CalculateDefaultColors(propertyList.series[seriesIndex].alert.range.Count());
                for (int rangeIndex = 0; rangeIndex < propertyList.series[seriesIndex].alert.range.Count - 1; rangeIndex++)
                {
                    propertyList.series[seriesIndex].alert.range[rangeIndex].rangeColor.color[0].color = ranges[rangeIndex];
                    propertyList.series[seriesIndex].alert.range[rangeIndex].rangeColor.enabled = true;
                }
            }
        }

        /// <summary>
        /// Maps a range count onto the palette. A count of ten uses the palette in order. For
        /// smaller counts the first index takes the first color, the last index takes the last
        /// color, and each middle index x takes the color at x plus ten divided by (count - 1),
        /// using integer division. For four ranges that divisor gives 10 / 3 = 3, so the picks are
        /// indices 0, 4, 5 and 9.
        /// </summary>
        private string[] CalculateDefaultColors(int count)
        {
            var rangeColors = new List<string>();
            if (count == defaultColors.Count)
            {
                for (var x = 0; x < count; x++)
                {
                    rangeColors.Add(Helper.decimalToColor(defaultColors[x]));
                }
            }
            else
            {
                for (var x = 0; x < count; x++)
                {
                    if (x == 0)
                    {
                        rangeColors.Add(Helper.decimalToColor(defaultColors[x]));// get first color
                    }
                    else if (x == count - 1)
                    {
                        if (x < defaultColors.Count)
                        {
                            rangeColors.Add(Helper.decimalToColor(defaultColors[defaultColors.Count - 1]));
                        }// get last color
                    }// else check between index: check and get color
                    else if (defaultColors.Count < count && x < defaultColors.Count)
                    {
                        // Reached only when count exceeds ten. Middle indices below ten take their
                        // own palette color and later ones become white, while the final index
                        // adds nothing because it lies past the palette, so the array holds count
                        // - 1 colors; SetDefaultColors reads only that many.
                        rangeColors.Add(Helper.decimalToColor(defaultColors[x]));
                    }
                    else if (x < defaultColors.Count)
                    {
                        int min = defaultColors.Count / (count - 1);
                        int distance = min + x;
                        rangeColors.Add(Helper.decimalToColor(defaultColors[distance]));
                    }
                    else
                    {
                        //if x greater than count of defaultColors, put in white
                        rangeColors.Add("#FFFFFF");
                    }
                }
            }
            return rangeColors.ToArray();
        }

        // returns array of column widths to parse 'inner' properties
        private int? GetNumberOfColumns(IEnumerable<XElement> properties)
        {
            // The column count comes from the dataNumberFormats property, whose value holds an
            // array of row properties; only the first row is measured.
            var DataGroup = properties.Where(el => el.Element("name")
                                                     .Value == "dataNumberFormats")
                                              .FirstOrDefault()?
                                              .Element("value")
                                              .Elements("array")
                                              .Elements("property")
                                              .ToArray();
            int? numberOfRows = null;
            if (DataGroup != null && DataGroup.Length > 0)
            {
                // parseXMLRow drops cells that are neither strings nor numbers, so such cells do
                // not count as columns.
                numberOfRows = parseXMLRow(DataGroup[0]).Count;
            }
            return numberOfRows;
        }

        private static void CreateSeries(IEnumerable<XElement> xmlElement, Models.ScoreCardWidget.ScoreCard propertyList, XElement[] columnWidths)
        {
            // alertLevels holds one array property per column. Columns beyond its length, or all
            // columns when it is absent, get the default thresholds 0, 30 and 70.
            var alertGroups = xmlElement.Where(x => x.Element("name").Value == "alertLevels").FirstOrDefault()?.Element("value").Elements("array").Elements("property").ToArray();
            List<string> labels = new();
            for (int columnIndex = 0; columnIndex < columnWidths.Length; columnIndex++)
            {
                List<float> alertLevelGroup = null;

                if (alertGroups != null && columnIndex < alertGroups.Length)
                {
                    // Every string descendant of the column's group is a threshold, parsed with US
                    // formatting in document order; the last one sets the outer bounds below.
                    alertLevelGroup = alertGroups[columnIndex].Descendants("string").Select(a => float.Parse(a.Value, new CultureInfo("en-US"))).ToList();
                }
                else
                {
                    alertLevelGroup = new() { 0, 30, 70 };
                }

                // The outer bounds mirror twice the last threshold. The defaults give -140 and
                // 140, and so ranges -140 to 0, 0 to 30, 30 to 70 and 70 to 140.
                float highest = alertLevelGroup[alertLevelGroup.Count - 1] * 2;
                float lowest = -highest;

                var alertRanges = CreateAlertRanges(alertLevelGroup, highest, lowest);

                // Columns are named by zero-based index: Column 0, Column 1 and so on.
                Models.ScoreCardWidget.Series tmpObj = new()
                {
                    columnName = "Column " + columnIndex,
                    alert = new Models.ScoreCardWidget.ScoreCardAlert()
                    {
                        range = alertRanges
                    }
                };
                propertyList.series.Add(tmpObj);
                // Indexing with columnIndex reaches the series just added only when series held no
                // entries before this call. The width is parsed and truncated, so 68.9 becomes 68.
                propertyList.series[columnIndex].width = (int)float.Parse(columnWidths[columnIndex].Value, new CultureInfo("en-US"));

                labels.Add("");
            }
            // One empty label per column, wrapped as a single header row.
            propertyList.columnHeaders.source = new List<List<string>>() { labels };
        }

        /// <summary>
        /// Turns n thresholds into n + 1 contiguous ranges. The first range starts at lowest, each
        /// later range starts where the previous one ended, and a closing range runs from the last
        /// threshold to highest.
        /// </summary>
        private static List<Models.ScoreCardWidget.ScoreCardAlertRange> CreateAlertRanges(List<float> alertLevelGroup, float highest, float lowest)
        {
            List<Models.ScoreCardWidget.ScoreCardAlertRange> alertRanges = new();

            for (int alertIndex = 0; alertIndex < alertLevelGroup.Count; alertIndex++)
            {
                Models.ScoreCardWidget.ScoreCardAlertRange scta = new();
                if (alertIndex == 0)
                {
                    scta.from = lowest;
                    scta.to = alertLevelGroup[alertIndex];
                }
                else
                {
                    scta.from = alertLevelGroup[alertIndex - 1];
                    scta.to = alertLevelGroup[alertIndex];
                }
                // Only the threshold-bounded ranges are enabled here; the closing range keeps the
                // default value of rangeColor.enabled.
                scta.rangeColor.enabled = true;

                alertRanges.Add(scta);
            }

            Models.ScoreCardWidget.ScoreCardAlertRange alrR = new()
            {
                from = alertLevelGroup[alertLevelGroup.Count - 1],
                to = highest
            };
            alertRanges.Add(alrR);

            return alertRanges;
        }

        /// <summary>
        /// Returns one list per nested array inside the named property's value, or null when no
        /// property has that name. For "bool" it collects every descendant of the inner properties,
        /// and for "number" only the number elements.
        /// </summary>
        private static List<List<XElement>> parseScoreCardSeries(IEnumerable<XElement> xmlElement, string name, string type)
        {
            var nestedGroup = xmlElement.Where(x => x.Element("name")
                                                      .Value == name)
                                               .FirstOrDefault()?
                                               .Element("value")
                                               .Elements("array")
                                               .Elements("property")
                                               .Elements("array");

            var values = new List<List<XElement>>();
            if (nestedGroup != null)
            {

                foreach (var group in nestedGroup)
                {
                    List<XElement> groupValue = new();
                    IEnumerable<XElement> elements = null;
                    switch (type)
                    {
                        case "bool":
                            elements = group.Elements("property").Descendants();
                            break;
                        case "number":
                            elements = group.Elements("property").Descendants("number");
                            break;
                    }

                    foreach (var elm in elements)
                    {
                        groupValue.Add(elm);
                    }

                    values.Add(groupValue);
                }
            }
            else
            {
                return null;
            }
            return values;

        }

        /// <summary>
        /// Reads a flat array of typed values for the named property, or null when no property has
        /// that name.
        /// </summary>
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            var group = xmlElement.Where(x => x.Element("name")
                                               .Value == name)
                                        .FirstOrDefault()?
                                        .Element("value")
                                        .Elements("array");

            // When the property exists but its value holds no array, the lookup falls back to the
            // value elements of every property with that name, so an unwrapped value can still be
            // read.
            if (group != null && group.Count() == 0)
            {
                group = xmlElement.Where(x => x.Element("name")
                                               .Value == name).Elements("value");

            }

            XElement[] values = null;
            if (group != null)
            {
                if (type != "bool")
                {
                    // Values are first sought inside property wrappers; when none are found, they
                    // are taken directly from the group's children of the requested type.
                    values = group.Elements("property").Elements(type).ToArray();
                    if (values != null && values.Count() == 0)
                    {
                        values = group.Elements(type).ToArray();
                    }
                }
                else
                {
                    // For "bool", every descendant of the property wrappers is returned, whatever
                    // its element name.
                    values = group.Elements("property").Descendants().ToArray();
                }
            }
            else
            {
                values = null;
            }
            return values;
        }


        //parseTableData
        private List<object> parseXMLRow(XElement xmlElement)
        {
            // Each property under the row's array is one cell.
            var xmlColumns = xmlElement.Elements("array")
                                       .Elements("property")
                                       .ToArray();

            int length = xmlColumns.Count();
            List<object> parsedValue = new();
            for (int i = 0; i < length; i++)
            {
                // A cell's type is the local name of its first descendant, such as string or
                // number; a cell with no child element makes First throw.
                string xmlType = xmlColumns[i].Descendants().Select(e => e.Name).First().LocalName;
                switch (xmlType)
                {
                    case "string":
                        parsedValue.Add(xmlColumns[i].Value);
                        continue;
                    case "number":
                        // Only digits and a decimal point are accepted. "2.5" becomes a float,
                        // while "-1" or "1,000" fail the parse and are stored as raw text after
                        // the switch.
                        bool result = float.TryParse(xmlColumns[i].Value, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out var num);
                        if (result)
                        {
                            parsedValue.Add(num);
                            continue;
                        }
                        break;
                    // Cells of any other type are skipped, so a row holding "A", 2.5, "-1" and a
                    // bool yields three values.
                    default:
                        continue;
                }

                parsedValue.Add(xmlColumns[i].Value);

            }

            return parsedValue;
        }
        /// <summary>
        /// Maps each binding to a grid property path. Only the first binding per type and range is
        /// kept, and types with no mapping are saved as MissedBinding rows one at a time.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            // These properties are used only to count columns for the font color case.
            var properties = component.Element("properties")
                                      .Elements("property");

            var bindings = component.Elements("bindings");
            if (bindings.ToArray().Length != 0)
            {
                var binding_property = bindings.Elements("property");

                var returnArray = new List<Binding>();

                foreach (var bProp in binding_property)
                {
                    var tmpObj = Helper.InitialBindingProperties(bProp);

                    tmpObj.type = bProp.Element("name").Value;

                    if (!String.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // The column count is recomputed for every binding that has a range, but
                        // it is used only in the font color case.
                        var number_of_rows = GetNumberOfColumns(properties);

                        if (returnArray.Any(item => item.type == (tmpObj.type) && item.range.alpha == (tmpObj.range.alpha)))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch (tmpObj.type)
                            {
                                case "data":
                                    tmpObj.property = "tableData";
                                    break;
                                case "valueStyleName.color":
                                    if (number_of_rows == null)
                                    {
                                        number_of_rows = 5;
                                    }
                                    // One binding per column is added with a fresh uuid and the
                                    // same range, targeting that column's first font color; with
                                    // no format data, five are created. This case gives the
                                    // original binding no property, so it is then kept or logged
                                    // according to the property it already had.
                                    for (int i = 0; i < number_of_rows; i++)
                                    {
                                        returnArray.Add(new Binding()
                                        {
                                            uuid = Guid.NewGuid().ToString(),
                                            property = $"series.{i}.font.color.0.color",
                                            range = new BindingRange()
                                            {
                                                alpha = tmpObj.range.alpha
                                            }
                                        });
                                    }
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;

                            }
                        }
                    }

                    // Bindings marked skip are dropped without a trace; only a binding whose
                    // property is still null is logged.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // ComponentName is this class's namespace, CyleRia.Models.GridWidget,
                        // which sets these rows apart from those the container parser writes under
                        // its own namespace.
                        var missedBinding = new MissedBinding { ComponentName = typeof(Migration).Namespace, PropertyName = tmpObj.type };
                        _context.MissedBindings.Add(missedBinding);
                        await _context.SaveChangesAsync();
                    }
                }

                return returnArray;
            }
            // Without a bindings element an empty list is returned and nothing is saved.
            return new List<Binding>();
        }
    }
}
