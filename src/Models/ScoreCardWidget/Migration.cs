/*
 * Converts a scorecard component's XML into a ScoreCard object and its data bindings.
 * parseComponentProperties reads the flat properties first, then builds the series list either
 * from the displayData table or from columnWidths through CreateSeries. Only after that does it
 * overlay alert flags, alert values, range colours, text colours and, when a styles section
 * exists, fonts and fills, because those later steps loop over propertyList.series. The private
 * helpers share one lookup: find the property whose name child matches, then walk its
 * value/array/property children. parseBindingAsync maps ranged bindings to dotted property paths
 * and logs unmapped ones through the database context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ScoreCardWidget
{
    public class Migration
    {
        private readonly DatabaseContext _context;
        /// <summary>
        /// Ten colour values held as decimal strings and turned into colour strings by
        /// Helper.decimalToColor. CalculateDefaultColors picks entries by position, and the first
        /// range gets the first entry whenever at least one colour is requested.
        /// </summary>
        private readonly List<string> defaultColors = new List<string> { "65280",     "3407616",     "6749952",     "10092032",
            "13434368",    "16776960",    "16695040",    "16678656",
            "16662272",    "16711680" };
        
        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Builds a ScoreCard from the component's properties and optional styles children. Flat
        /// values are applied only when present. Series are built before any alert, colour or
        /// column style step, because those loops run over propertyList.series and do nothing when
        /// it is empty.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            var propertyList = new ScoreCard();
            var xmlElement = component.Element("properties").Elements("property");
            // The styles element is optional. When it is missing, the whole style block below is
            // skipped and the style defaults stay in place.
            bool includesStyles = component.Elements("styles").Any();
            //size
            dynamic width = Helper.parseXMLElement(xmlElement, "int", "width");
            if (width != null)
            {
                propertyList.size.width = (int)width;
            }

            dynamic height = Helper.parseXMLElement(xmlElement, "int", "height");
            if (height != null)
            {
                propertyList.size.height = (int)height;
            }

            // Position
            dynamic posX = Helper.parseXMLElement(xmlElement, "int", "x");
            if (posX != null)
            {
                // Offsets by the parent position, so x 5 inside a parent at 100 gives 105.
                propertyList.position.x = posX + parentX;
            }

            dynamic posY = Helper.parseXMLElement(xmlElement, "int", "y");
            if (posY != null)
            {
                propertyList.position.y = posY + parentY;
            }

            // Title
            dynamic label = Helper.parseXMLElement(xmlElement, "string", "title");
            if (label != null)
            {
                propertyList.label.text = (string)label;
            }

            dynamic titleVisible = Helper.parseXMLElement(xmlElement, "int", "titleEnabled");
            if (titleVisible != null)
            {
                // Only an int value of 1 turns the title on. A 0, or a value of another type,
                // turns it off, and an absent property leaves the default.
                if (titleVisible is int && ((int)titleVisible == 1))
                {
                    propertyList.label.enabled = true;
                }
                else
                {
                    propertyList.label.enabled = false;
                }
            }

            //Column header
            dynamic headerVisible = Helper.parseXMLElement(xmlElement, "int", "showHeaders");
            if (headerVisible != null)
            {
                if (headerVisible is int && ((int)headerVisible == 1))
                {
                    propertyList.columnHeaders.enabled = true;
                }
                else
                {
                    propertyList.columnHeaders.enabled = false;
                }
            }

            //AllowColumnSorting
            dynamic sortableColumns = Helper.parseXMLElement(xmlElement, "bool", "sortableColumns");
            if (sortableColumns != null)
            {
                propertyList.allowColumnSorting = sortableColumns;
            }

            dynamic selectableRows = Helper.parseXMLElement(xmlElement, "bool", "UserInputSelectableValue");
            if (selectableRows != null)
            {
                propertyList.enableRowSelection = selectableRows;
            }

            dynamic ignoreEndBlankRows = Helper.parseXMLElement(xmlElement, "bool", "ignoreEndBlanks");
            if (ignoreEndBlankRows != null)
            {
                // ignoreEndBlanks fills inRows, while the separate ignoreEndBlanksInCols property
                // fills inColumns.
                propertyList.ignoreEndBlanks.inRows = ignoreEndBlankRows;
            }

            dynamic endingBlankCols = Helper.parseXMLElement(xmlElement, "bool", "ignoreEndBlanksInCols");
            if (endingBlankCols != null)
            {
                propertyList.ignoreEndBlanks.inColumns = endingBlankCols;
            }

            // Read before the data branch, because CreateSeries uses its length as the column
            // count and its values as column widths.
            XElement[] columnWidths = parseSeriesXML(xmlElement, "columnWidths", "number");
            // hasConfigurableData
            dynamic isFakeData = Helper.parseXMLElement(xmlElement, "bool", "isFakeData");
            // isFakeData true and an absent isFakeData take the same path, building headers, table
            // data and series from displayData. Only an explicit false builds series from
            // columnWidths instead.
            if (isFakeData != null)
            {
                if (isFakeData == true)
                {
                    //fakeData And SingleValue
                    propertyList.columnHeaders.source = parseColumnHeader(xmlElement);
                    propertyList.tableData = parseDisplayData(xmlElement, "displayData");
                    propertyList.series = parseSeries(xmlElement);
                }
                else
                {
                    CreateSeries(xmlElement, propertyList, columnWidths);
                }
            }
            else
            {
                //Static
                propertyList.columnHeaders.source = parseColumnHeader(xmlElement);
                propertyList.tableData = parseDisplayData(xmlElement, "displayData");
                propertyList.series = parseSeries(xmlElement);
            }

            //Alerts
            XElement[] alertsEnabled = parseSeriesXML(xmlElement, "alertsEnabled", "bool");
            // An absent alertsEnabled leaves every series with alerts off. Otherwise, series past
            // the end of the array are also off.
            if (alertsEnabled != null)
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    // Each flag is stored as an element name, so an element named true gives true.
                    // Convert.ToBoolean accepts true or false in any letter case and throws on any
                    // other name.
                    propertyList.series[i].alert.enabled = i < alertsEnabled.Length && Convert.ToBoolean(alertsEnabled[i].Name.LocalName);
                }
            }
            else
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    propertyList.series[i].alert.enabled = false;
                }
            }

            //firstRowIsHeader
            dynamic firstRowIsHeader = Helper.parseXMLElement(xmlElement, "bool", "firstRowIsHeader");
            if (firstRowIsHeader != null)
            {
                // Runs after showHeaders, so when present it overrides that value. A first row
                // used as header turns column headers off and includeHeaderRow on; false does the
                // reverse.
                propertyList.columnHeaders.enabled = !firstRowIsHeader;
                propertyList.includeHeaderRow = firstRowIsHeader;
            }

            //AlertTran
            List<object> tmp = parseDisplayData(xmlElement, "alertData");
            // Row i of alertData is appended to series i's alert values. Series without a matching
            // row, or every series when the property is absent, keep their values unchanged.
            if (tmp != null)
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    if (i < tmp.Count)
                    {
                        var dataValues = tmp[i] as List<object>;

                        for (int j = 0; j < dataValues.Count; j++)
                        {
                            propertyList.series[i].alert.value.Add(dataValues[j]);
                        }
                    }
                }
            }

            //Text wrapping
            dynamic textWrapping = Helper.parseXMLElement(xmlElement, "bool", "wrapText");
            if (textWrapping != null)
            {
                propertyList.textWrapping = textWrapping;
            }

            //Row colors
            List<List<XElement>> tmpList = parseScoreCardSeries(xmlElement, "alertBGColors", "number");
            // Range background colours come per series from alertBGColors; when the property is
            // absent, every series falls back to SetDefaultColors.
            if (tmpList != null)
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    // Colours from the XML are used only when a series has at least as many
                    // colours as alert ranges. Extra colours past the last range are ignored by
                    // the index check below.
                    if (i < tmpList.Count && propertyList.series[i].alert.range.Count <= tmpList[i].Count)
                    {
                        for (int j = 0; j <= tmpList[i].Count; j++)
                        {
                            if (j < propertyList.series[i].alert.range.Count)
                            {
                                // Colours arrive as decimal numbers and are converted by
                                // Helper.decimalToColor; setting one also enables that range's
                                // colour.
                                propertyList.series[i].alert.range[j].rangeColor.color[0].color = Helper.decimalToColor(tmpList[i][j].Value);
                                propertyList.series[i].alert.range[j].rangeColor.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        // Without enough colours, a series with alerts off gets three defaults on
                        // its first three ranges. A series with alerts on gets a default set sized
                        // to its ranges.
                        if (propertyList.series[i].alert.enabled == false)
                        {
                            // CalculateDefaultColors(3) returns entries 0, 6 and 9 of
                            // defaultColors; the middle index is 10 / 2 + 1.
                            var defaultBackgroundColors = CalculateDefaultColors(3);
                            for (int j = 0; j < defaultBackgroundColors.Length; j++)
                            {
                                propertyList.series[i].alert.range[j].rangeColor.color[0].color = defaultBackgroundColors[j];
                                propertyList.series[i].alert.range[j].rangeColor.enabled = true;
                            }
                        }
                        else
                        {
                            SetDefaultColors(propertyList, i);
                        }
                    }
                }
            }
            else
            {
                SetDefaultColors(propertyList);
            }

            //Enable Colors
            List<List<XElement>> colorVisible = parseScoreCardSeries(xmlElement, "alertBGColorVisible", "bool");
            // Per-range visibility. Series with an entry get each range's enabled flag from
            // element names, with missing positions set to false. Series past the list get all
            // ranges disabled, and an absent property changes nothing.
            if (colorVisible != null)
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    if (i < colorVisible.Count)
                    {
                        for (int j = 0; j < propertyList.series[i].alert.range.Count; j++)
                        {
                            propertyList.series[i].alert.range[j].enabled = j < colorVisible[i].Count && Convert.ToBoolean(colorVisible[i][j].Name.LocalName);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < propertyList.series[i].alert.range.Count; j++)
                        {
                            propertyList.series[i].alert.range[j].enabled = false;
                        }
                    }
                }
            }

            //Text colors
            List<List<XElement>> textColor = parseScoreCardSeries(xmlElement, "alertTextColors", "number");
            // Sets the text colour of each alert range; colours beyond a series' range count, and
            // series beyond the list, are ignored.
            if (textColor != null)
            {
                for (int i = 0; i < propertyList.series.Count; i++)
                {
                    if (i < textColor.Count)
                    {
                        for (int j = 0; j < textColor[i].Count; j++)
                        {
                            if (j < propertyList.series[i].alert.range.Count)
                            {
                                propertyList.series[i].alert.range[j].font.color[0].color = Helper.decimalToColor(textColor[i][j].Value);
                            }
                        }
                    }
                }
            }


            // Style values are read with Helper.parseXMLStyle on the styles element. Column style
            // arrays use the same parseSeriesXML lookup as the properties section.
            if (includesStyles)
            {
                var styleProperty = component.Element("styles").Elements("property");

                // Table Styling
                //vGridLines
                dynamic vGridLines = Helper.parseXMLStyle(styleProperty, "bool", "verticalGridLines");
                if (vGridLines != null)
                {
                    propertyList.tableStyling.gridLines.vertical.enabled = vGridLines;
                }

                //hGridLines
                dynamic hGridLines = Helper.parseXMLStyle(styleProperty, "bool", "horizontalGridLines");
                if (hGridLines != null)
                {
                    propertyList.tableStyling.gridLines.horizontal.enabled = hGridLines;
                }

                // Title Styling
                //TitlefontSize
                dynamic titleFontSize = Helper.parseXMLStyle(styleProperty, "int", "titleStyleName.fontSize");
                if (titleFontSize != null)
                {
                    // Each style value is applied only when present, so every title and header
                    // font field otherwise keeps its ScoreCard default.
                    propertyList.label.font.size = (int)titleFontSize;
                }

                //TitleFontWeight
                dynamic titleFontWeight = Helper.parseXMLStyle(styleProperty, "string", "titleStyleName.fontWeight");
                if (titleFontWeight != null)
                {
                    propertyList.label.font.weight = (string)titleFontWeight;
                }

                //TitleColor
                dynamic titleColor = Helper.parseXMLStyle(styleProperty, "color", "titleStyleName.color");
                if (titleColor != null)
                {
                    propertyList.label.font.color[0].color = (string)titleColor;
                }

                //TitleFontFamily
                dynamic titleFontFamily = Helper.parseXMLStyle(styleProperty, "string", "titleStyleName.fontFamily");
                if (titleFontFamily != null)
                {
                    propertyList.label.font.family = (string)titleFontFamily;
                }

                //TitleTextDecoration
                dynamic titleTextDecoration = Helper.parseXMLStyle(styleProperty, "string", "titleStyleName.textDecoration");
                if (titleTextDecoration != null)
                {
                    propertyList.label.font.decoration = (string)titleTextDecoration;
                }

                //TitleFontStyle
                dynamic titleFontStyle = Helper.parseXMLStyle(styleProperty, "string", "titleStyleName.fontStyle");
                if (titleFontStyle != null)
                {
                    propertyList.label.font.style = (string)titleFontStyle;
                }

                //TitleXOffset
                dynamic titleXOffset = Helper.parseXMLStyle(styleProperty, "int", "titleXOffset");
                if (titleXOffset != null)
                {
                    propertyList.label.xOffset = (int)titleXOffset;
                }

                //TitleYOffset
                dynamic titleYOffset = Helper.parseXMLStyle(styleProperty, "int", "titleYOffset");
                if (titleYOffset != null)
                {
                    propertyList.label.yOffset = (int)titleYOffset;
                }

                //TitlePosition
                dynamic titlePosition = Helper.parseXMLStyle(styleProperty, "string", "titlePosition");
                if (titlePosition != null)
                {
                    propertyList.label.placement = (string)titlePosition;
                }

                //Header Styling

                //headerFontSize
                dynamic headerFontSize = Helper.parseXMLStyle(styleProperty, "int", "headerStyleName.fontSize");
                if (headerFontSize != null)
                {
                    propertyList.headerRowStyle.font.size = (int)headerFontSize;
                }

                //headerFontWeight
                dynamic headerFontWeight = Helper.parseXMLStyle(styleProperty, "string", "headerStyleName.fontWeight");
                if (headerFontWeight != null)
                {
                    propertyList.headerRowStyle.font.weight = (string)headerFontWeight;
                }

                //headerColor
                dynamic headerColor = Helper.parseXMLStyle(styleProperty, "color", "headerStyleName.color");
                if (headerColor != null)
                {
                    propertyList.headerRowStyle.font.color[0].color = (string)headerColor;
                }

                //headerFontFamily
                dynamic headerFontFamily = Helper.parseXMLStyle(styleProperty, "string", "headerStyleName.fontFamily");
                if (headerFontFamily != null)
                {
                    propertyList.headerRowStyle.font.family = (string)headerFontFamily;
                }

                //headerTextDecoration
                dynamic headerTextDecoration = Helper.parseXMLStyle(styleProperty, "string", "headerStyleName.textDecoration");
                if (headerTextDecoration != null)
                {
                    propertyList.headerRowStyle.font.decoration = (string)headerTextDecoration;
                }

                //headerFontStyle
                dynamic headerFontStyle = Helper.parseXMLStyle(styleProperty, "string", "headerStyleName.fontStyle");
                if (headerFontStyle != null)
                {
                    propertyList.headerRowStyle.font.style = (string)headerFontStyle;
                }

                //headerTextAlign
                dynamic headerTextAlign = Helper.parseXMLStyle(styleProperty, "string", "headerTextAlign");
                if (headerTextAlign != null)
                {
                    propertyList.headerRowStyle.font.align = (string)headerTextAlign;
                }

                //Column Styling

                XElement[] columnFontFamily = parseSeriesXML(styleProperty, "columnFontFamily", "string");
                // Column style arrays are applied by position: entry i styles series i, and series
                // beyond the array keep their defaults.
                if (columnFontFamily != null && columnFontFamily.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnFontFamily.Count())
                        {
                            propertyList.series[i].font.family = columnFontFamily[i].Value;
                        }
                    }
                }

                XElement[] columnFontSize = parseSeriesXML(styleProperty, "columnFontSize", "number");
                if (columnFontSize != null && columnFontSize.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnFontSize.Count())
                        {
                            // Sizes are parsed as en-US floats and rounded to the nearest int by
                            // Convert.ToInt32, with halves going to the even neighbour, so 12.5
                            // gives 12 and 13.5 gives 14.
                            propertyList.series[i].font.size = Convert.ToInt32(float.Parse(columnFontSize[i].Value, new System.Globalization.CultureInfo("en-US")));
                        }
                    }
                }

                XElement[] columnTextAlign = parseSeriesXML(styleProperty, "columnTextAlign", "string");
                if (columnTextAlign != null && columnTextAlign.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnTextAlign.Count())
                        {
                            propertyList.series[i].font.align = columnTextAlign[i].Value;
                        }
                    }
                }

                XElement[] columnColor = parseSeriesXML(styleProperty, "columnColor", "number");
                if (columnColor != null && columnColor.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnColor.Count())
                        {
                            propertyList.series[i].font.color[0].color = Helper.decimalToColor(columnColor[i].Value);
                        }
                    }
                }

                XElement[] columnFontWeight = parseSeriesXML(styleProperty, "columnFontWeight", "string");
                if (columnFontWeight != null && columnFontWeight.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnFontWeight.Count())
                        {
                            propertyList.series[i].font.weight = columnFontWeight[i].Value;
                        }
                    }
                }

                XElement[] columnFontStyle = parseSeriesXML(styleProperty, "columnFontStyle", "string");
                if (columnFontStyle != null && columnFontStyle.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnFontStyle.Count())
                        {
                            propertyList.series[i].font.style = columnFontStyle[i].Value;
                        }
                    }
                }

                XElement[] columnTextDecoration = parseSeriesXML(styleProperty, "columnTextDecoration", "string");
                if (columnTextDecoration != null && columnTextDecoration.Any())
                {
                    for (int i = 0; i < propertyList.series.Count; i++)
                    {
                        if (i < columnTextDecoration.Count())
                        {
                            propertyList.series[i].font.decoration = columnTextDecoration[i].Value;
                        }
                    }
                }


                //Border Color
                dynamic borderColor = Helper.parseXMLStyle(styleProperty, "color", "borderColor");
                if (borderColor != null)
                {
                    propertyList.border.color[0].color = (string)borderColor;
                }

                //header row color
                dynamic headerColorBG = Helper.parseXMLStyle(styleProperty, "color", "headerUpStyleName.customColor");
                if (headerColorBG != null)
                {
                    propertyList.headerRowStyle.fill.color[0].color = (string)headerColorBG;
                }

                //selectedRow Background Color
                dynamic selectionColor = Helper.parseXMLStyle(styleProperty, "color", "selectionColor");
                if (selectionColor != null)
                {
                    propertyList.selectedRowStyling.fill.color[0].color = (string)selectionColor;
                }

                // Needs at least two entries. Entry 0 fills ordinary rows, and entry 1 fills
                // alternate rows and switches alternation on; an absent or one-entry array leaves
                // rows unchanged.
                XElement[] alternateColors = parseSeriesXML(styleProperty, "alternatingItemColors", "number");
                if (alternateColors?.Length > 1)
                {
                    propertyList.defaultRowStyling.alternateRowColour.enabled = true;
                    propertyList.defaultRowStyling.alternateRowColour.fill.color[0].color = Helper.decimalToColor(alternateColors[1].Value);
                    propertyList.defaultRowStyling.fill.color[0].color = Helper.decimalToColor(alternateColors[0].Value);
                }

                //Hover Color
                dynamic hoverColor = Helper.parseXMLStyle(styleProperty, "color", "rollOverColor");
                if (hoverColor != null)
                {
                    propertyList.hoverRowStyling.fill.color[0].color = (string)hoverColor;
                }

                //Hover Font Color
                dynamic hoverFontColor = Helper.parseXMLStyle(styleProperty, "color", "textRollOverColor");
                if (hoverFontColor != null)
                {
                    propertyList.hoverRowStyling.font.color[0].color = (string)hoverFontColor;
                }

                //selected Font Color
                dynamic selectedFontColor = Helper.parseXMLStyle(styleProperty, "color", "textSelectedColor");
                if (selectedFontColor != null)
                {
                    propertyList.selectedRowStyling.font.color[0].color = (string)selectedFontColor;
                }

                //Vertical grid line color
                dynamic verticalGridLineColor = Helper.parseXMLStyle(styleProperty, "color", "verticalGridLineColor");
                if (verticalGridLineColor != null)
                {
                    propertyList.tableStyling.gridLines.vertical.border.color[0].color = (string)verticalGridLineColor;
                }

                //Horizontal grid line color
                dynamic horizontalGridLineColor = Helper.parseXMLStyle(styleProperty, "color", "horizontalGridLineColor");
                if (horizontalGridLineColor != null)
                {
                    propertyList.tableStyling.gridLines.horizontal.border.color[0].color = (string)horizontalGridLineColor;
                }
            }
            //Configurable DataSource
            dynamic displayKey = Helper.parseXMLElement(xmlElement, "string", "displayKey");
            // Read outside the styles block, so the visibility key is applied whether or not
            // styles exist.
            if (displayKey != null)
            {
                propertyList.dynamicVisibility.value = (string)displayKey;
            }

            return propertyList;
        }

        // The default alert colours of every series, or of the one series given.
        private void SetDefaultColors(ScoreCard propertyList, int? series = null)
        {
            // With series null, the loop covers every series: series + 1 is then null and the ??
            // picks the series count. With series 2, it covers only index 2.
            for (var i = series ?? 0; i < (series + 1 ?? propertyList.series.Count); i++)
            {
                var defaultBackgroundColors = CalculateDefaultColors(propertyList.series[i].alert.range.Count());
                // Stops one short of the range count, so the last range keeps its existing colour;
                // with 4 ranges, entries 0, 4 and 5 of defaultColors go to ranges 0 to 2.
                for (var j = 0; j < propertyList.series[i].alert.range.Count() - 1; j++)
                {
                    propertyList.series[i].alert.range[j].rangeColor.color[0].color = defaultBackgroundColors[j];
                    propertyList.series[i].alert.range[j].rangeColor.enabled = true;
                }
            }
        }

        /// <summary>
        /// Spreads count colours over defaultColors. The first result is entry 0, the last is the
        /// final entry when its position lies inside the list, and middle results are picked
        /// between them.
        /// </summary>
        private string[] CalculateDefaultColors(int count)
        {
            var list = new List<string>();
            // Exactly ten requested colours map one to one onto the ten entries.
            if (count == defaultColors.Count)
            {
                for (int j = 0; j < count; j++)
                {
                    list.Add(Helper.decimalToColor(defaultColors[j]));
                }
            }

            else
            {
                for (var i = 0; i < count; i++)
                {
                    if (i == 0)
                    {
                        list.Add(Helper.decimalToColor(defaultColors[i]));
                    }
                    else if (i == count - 1)
                    {
                        if (i < defaultColors.Count)
                        {
                            list.Add(Helper.decimalToColor(defaultColors[defaultColors.Count - 1]));
                        }
                    }
                    else
                    {
                        // For more than ten colours, middle positions under 10 copy the entry at
                        // the same index and later ones become white. The final position is 10 or
                        // more and adds nothing, so count 12 returns 11 colours.
                        if (defaultColors.Count < count && i < defaultColors.Count)
                        {
                            list.Add(Helper.decimalToColor(defaultColors[i]));
                        }
                        else if (i < defaultColors.Count)
                        {
                            // For 3 to 9 colours, the index is 10 / (count - 1) in integer
                            // division plus i, which stays inside the list. For example, count 5
                            // gives 10 / 4 + 1 = 3, then 4 and 5.
                            var temp = defaultColors.Count / (count - 1) + i;
                            list.Add(Helper.decimalToColor(defaultColors[temp]));
                        }
                        else
                        {
                            list.Add("#FFFFFF");
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds one series per columnWidths entry, named Column 0, Column 1 and so on. Each
        /// series gets alert ranges from its alertLevels group or from a default set.
        /// </summary>
        private static void CreateSeries(IEnumerable<XElement> xmlElement, ScoreCard propertyList, XElement[] columnWidths)
        {
            //Alert Levels
            XElement[] alertLevel = xmlElement.Where(x => x.Element("name").Value == "alertLevels")
                ?.FirstOrDefault()?.Element("value")
                .Elements("array")
                .Elements("property")
                .ToArray();

            // A null columnWidths makes the comparison with a null length false, so no series are
            // created.
            for (int i = 0; i < columnWidths?.Length; i++)
            {
                List<float> alertLevelGroup = null;
                if ((alertLevel != null) && i < alertLevel.Length)
                {
                    alertLevelGroup = alertLevel[i].Elements("array")
                                .Descendants("number")
                                .Select(a => float.Parse(a.Value, new System.Globalization.CultureInfo("en-US")))
                                .ToList();
                }
                else
                {
                    // Columns without their own alertLevels group use levels 0, 30 and 70.
                    alertLevelGroup = new List<float>() { 0, 30, 70 };
                }


                // The outer bounds are plus and minus twice the last level, so levels 0, 30, 70
                // give -140 and 140. Each level group needs at least one number for this index.
                var highest = alertLevelGroup[alertLevelGroup.Count - 1] * 2;
                var lowest = -highest;

                List<ScoreCardAlertRange> rangeList = CreateAlertRanges(alertLevelGroup, highest, lowest);

                Series columnAlert = new Series
                {
                    columnName = "Column " + i,
                    alert = new ScoreCardAlert
                    {
                        range = rangeList,
                    }
                };
                propertyList.series.Add(columnAlert);

                // The width is parsed as an en-US float and truncated by the int cast, so 120.7
                // becomes 120.
                propertyList.series[i].width = (int)float.Parse(columnWidths[i].Value, new System.Globalization.CultureInfo("en-US"));
            }

            // In this path tableData stays at its default, and the header source becomes one row
            // holding an empty string.
            propertyList.columnHeaders.source = new List<List<string>>()
            {
                new List<string>(){ "" }
            };
        }

        /// <summary>
        /// Uses the first displayData row as the only header row, turning each cell into a string.
        /// Expects displayData to exist with at least one row.
        /// </summary>
        List<List<string>> parseColumnHeader(IEnumerable<XElement> xmlElement)
        {
            var colHeaders = new List<List<string>> { new List<string>() };

            XElement[] displayData = xmlElement.Where(x => x.Element("name").Value == "displayData")
                ?.FirstOrDefault()?.Element("value")
                .Elements("array")
                .Elements("property")
                .ToArray();

            var cols = parseXMLRow(displayData[0]);
            var colCount = cols.Count();

            for (var i = 0; i < colCount; i++)
            {
                colHeaders[0].Add(cols[i].ToString());
            }
            return colHeaders;
        }

        /// <summary>
        /// Builds one series per cell of the first displayData row, named by that cell. Each series
        /// gets alert ranges from the matching alertLevels group or from the fallback table below.
        /// </summary>
        List<Series> parseSeries(IEnumerable<XElement> xmlElement)
        {

            var seriesList = new List<Series>();

            XElement[] displayData = xmlElement.Where(x => x.Element("name").Value == "displayData")
                ?.FirstOrDefault()?.Element("value")
                .Elements("array")
                .Elements("property")
                .ToArray();

            var cols = parseXMLRow(displayData[0]);
            var colCount = cols.Count();

            XElement[] alertLevel = xmlElement.Where(x => x.Element("name").Value == "alertLevels")
                ?.FirstOrDefault()?.Element("value")
                .Elements("array")
                .Elements("property")
                .ToArray();

            // Fallback level groups for columns without alertLevels, picked by column index modulo
            // 4.
            List<List<float>> dummyData = new List<List<float>>()
            {
                new List<float>(){ 0, 30, 70, 100 },
                new List<float>(){ 0, 30, 70, 100 },
                new List<float>(){ 0, 900, 1500, 2000 },
                new List<float>(){ 0, 30, 70, 100 },
            };

            for (var i = 0; i < colCount; i++)
            {
                List<float> alertLevelGroup = null;
                if (alertLevel != null && i < alertLevel.Length)
                {
                    alertLevelGroup = alertLevel[i].Elements("array")
                .Descendants("number")
                .Select(a => float.Parse(a.Value, new System.Globalization.CultureInfo("en-US")))
                .ToList();
                }
                else
                {
                    // Column 2 takes 0, 900, 1500, 2000, giving bounds of -4000 and 4000 and five
                    // ranges; column 5 wraps around to the second group.
                    alertLevelGroup = dummyData[i % dummyData.Count].Select(a => a).ToList();
                }

                var highest = alertLevelGroup[alertLevelGroup.Count - 1] * 2;
                var lowest = -highest;

                List<ScoreCardAlertRange> rangeList = CreateAlertRanges(alertLevelGroup, highest, lowest);

                // The header cell must be a string cell; a cell that parsed as a number is a boxed
                // float and cannot be cast to string.
                Series columnAlert = new Series
                {
                    columnName = (string)cols[i],
                    alert = new ScoreCardAlert
                    {
                        range = rangeList,
                    }
                };
                seriesList.Add(columnAlert);
            }
            return seriesList;
        }

        /// <summary>
        /// Turns n ascending levels into n + 1 ranges: lowest up to the first level, each level up
        /// to the next, and the last level up to highest. With levels 0, 30, 70 and bounds of 140,
        /// that gives -140..0, 0..30, 30..70 and 70..140.
        /// </summary>
        private static List<ScoreCardAlertRange> CreateAlertRanges(List<float> alertLevelGroup, float highest, float lowest)
        {
            var rangeList = new List<ScoreCardAlertRange>();
            for (var j = 0; j < alertLevelGroup.Count; j++)
            {
                ScoreCardAlertRange range1 = new ScoreCardAlertRange();

                if (j == 0)
                {
                    range1.from = lowest;
                    range1.to = (float)alertLevelGroup[j];
                }
                else
                {
                    range1.from = (float)alertLevelGroup[j - 1];
                    range1.to = (float)alertLevelGroup[j];
                }
                // Only ranges built in the loop get their colour enabled here; the closing range
                // keeps the ScoreCardAlertRange default.
                range1.rangeColor.enabled = true;
                rangeList.Add(range1);
            }

            var range = new ScoreCardAlertRange()
            {
                from = alertLevelGroup[alertLevelGroup.Count - 1],
                to = highest
            };

            rangeList.Add(range);
            return rangeList;
        }

        /// <summary>
        /// Returns one list per inner array of the named property, or null when the property is
        /// absent. Callers here pass only bool or number as the type.
        /// </summary>
        private static List<List<XElement>> parseScoreCardSeries(IEnumerable<XElement> xmlElement, string name, string type )
        {
            var list = xmlElement.Where(x => (x.Element("name").Value == name))
                ?.FirstOrDefault()?.Element("value")
                .Elements("array").Elements("property").Elements("array");
            var parsedSeriesList = new List<List<XElement>>();

            if (list != null)
            {
                foreach (var e in list)
                {
                    List<XElement> parsedSeries = new List<XElement>();

                    IEnumerable<XElement> tmp = null;
                    // bool keeps every descendant because each flag is an element name; number
                    // keeps only number elements.
                    switch (type)
                    {
                        case "bool":
                            tmp = e.Elements("property").Descendants();
                            break;
                        case "number":
                            tmp = e.Elements("property").Descendants("number");
                            break;
                    }

                    foreach (var p in tmp)
                    {
                        parsedSeries.Add(p);
                    }
                    parsedSeriesList.Add(parsedSeries);
                }
            }
            else
            {
                return null;
            }

            return parsedSeriesList;
        }

        /// <summary>
        /// Finds the named property and accepts several layouts: value/array/property/type or
        /// value/array/type and, when value has no array child, value/property/type or type
        /// directly under value. For bool it returns every descendant of the property elements
        /// instead. It returns null when the property is absent.
        /// </summary>
        static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            var value = xmlElement.Where(x => x.Element("name").Value == name)?.FirstOrDefault()?.Element("value")
                .Elements("array");

            if (value != null && value.Count() == 0)
            {
                value = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
            }

            XElement[] result = null;
            if (value != null)
            {
                if (type != "bool")
                {
                    result = value.Elements("property").Elements(type).ToArray();
                    if (result != null && result.Count() == 0)
                    {
                        result = value.Elements(type).ToArray();
                    }
                }

                else
                {
                    result = value.Elements("property").Descendants().ToArray();
                }
            }
            else
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns one parsed row per value/array/property child of the named property, or null
        /// when the property is absent. Serves both displayData and alertData.
        /// </summary>
        private List<object> parseDisplayData(IEnumerable<XElement> xmlElement, string elementName)
        {
            var dataList = new List<object>();

            XElement[] displayData = xmlElement.Where(x => x.Element("name").Value == elementName)
                ?.FirstOrDefault()?.Element("value")
                .Elements("array")
                .Elements("property")
                .ToArray();

            if (displayData != null)
            {
                for (var i = 0; i < displayData.Count(); i++)
                {
                    dataList.Add(parseXMLRow(displayData[i]));
                }
            }
            else
            {
                return null;
            }

            return dataList;
        }

        /// <summary>
        /// Reads the cells of one row from array/property, and the first descendant's element name
        /// gives the cell type. Cells whose first descendant is neither string nor number are left
        /// out, which shifts later cells to lower indices.
        /// </summary>
        List<object> parseXMLRow(XElement xmlElement)
        {
            var tableElements = xmlElement.Elements("array").Elements("property").ToArray();
            var tmpList = new List<object>();
            var length = tableElements.Count();

            for (var i = 0; i < length; i++)
            {
                // A cell with no descendant elements makes First throw.
                var types = tableElements[i].Descendants().Select(e => e.Name).First().LocalName;
                switch (types)
                {
                    case "string":
                        tmpList.Add(tableElements[i].Value);
                        break;
                    case "number":
                        float number;
                        // Numbers are parsed with en-US rules, so 1.5 reads as one and a half
                        // under any machine culture; text that fails to parse is kept as the raw
                        // string.
                        bool result = float.TryParse(tableElements[i].Value, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("en-US"), out number);

                        if (result == true)
                        {
                            tmpList.Add(number);
                        }
                        else 
                        {
                            tmpList.Add(tableElements[i].Value);
                        }
                        break;
                }
            }

            return tmpList;
        }

        /// <summary>
        /// Maps each ranged binding under the bindings element to a ScoreCard property path, taking
        /// series and range indices from Cartesian.ChartArrayPosition and Helper.RangePosition on
        /// the binding element. Returns an empty list when there is no bindings element.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var bindings = component.Elements("bindings");
            if (bindings.ToArray().Length > 0)
            {
                var values = bindings.Elements("property");
                var finalList = new List<Binding>();
                foreach (var x in values)
                {
                    var tmpObj = Helper.InitialBindingProperties(x);
                    tmpObj.type = x.Element("name").Value;

                    //Range Handling
                    if(!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // Compared only against bindings already kept, so the first of several
                        // identical type and range pairs wins and the rest are dropped without
                        // being logged.
                        if(finalList.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch(tmpObj.type)
                            {
                                case "title":
                                    tmpObj.property = "label.text";
                                    break;
                                case "titleStyleName.color":
                                    tmpObj.property = "label.font.color.0.color";
                                    break;
                                case "displayData":
                                    tmpObj.property = "tableData";
                                    break;
                                case "alertData":
                                    // alertData bindings target the alert values of one series,
                                    // picked by ChartArrayPosition.
                                    tmpObj.property = "series." + Cartesian.ChartArrayPosition(x) + ".alert.value";
                                    break;
                                case "headerUpStyleName.customColor":
                                    tmpObj.property = "headerRowStyle.fill.color.0.color";
                                    break;
                                case "alternatingItemColors":
                                    var rowPosition = CyleRia.Models.Migration.Cartesian.ChartArrayPosition(x);
                                    // Only positions 0 and 1 map; any other position leaves
                                    // property null, so the binding is recorded as missed.
                                    if(rowPosition == 0)
                                    {
                                        tmpObj.property = "defaultRowStyling.fill.color.0.color";
                                    }
                                    else if(rowPosition == 1)
                                    {
                                        tmpObj.property = "defaultRowStyling.alternateRowColour.fill.color.0.color";
                                    }
                                    break;
                                case "horizontalGridLineColor":
                                    tmpObj.property = "tableStyling.gridLines.horizontal.border.color.0.color";
                                    break;
                                case "verticalGridLineColor":
                                    tmpObj.property = "tableStyling.gridLines.vertical.border.color.0.color";
                                    break;
                                case "borderColor":
                                    tmpObj.property = "border.color.0.color";
                                    break;
                                case "textRollOverColor":
                                    tmpObj.property = "hoverRowStyling.font.color.0.color";
                                    break;
                                case "textSelectedColor":
                                    tmpObj.property = "selectedRowStyling.font.color.0.color";
                                    break;
                                case "columnHeaders":
                                    tmpObj.property = "columnHeaders.source";
                                    break;
                                case "headerStyleName.color":
                                    tmpObj.property = "headerRowStyle.font.color.0.color";
                                    break;
                                case "alertBGColors":
                                    // Range colour and range text colour paths carry both a series
                                    // index and a range index, such as
                                    // series.1.alert.range.2.rangeColor.color.0.color.
                                    tmpObj.property = "series." + Cartesian.ChartArrayPosition(x) + ".alert.range." + Helper.RangePosition(x) + ".rangeColor.color.0.color";
                                    break;
                                case "alertTextColors":
                                    tmpObj.property = "series." + Cartesian.ChartArrayPosition(x) + ".alert.range." + Helper.RangePosition(x) + ".font.color.0.color";
                                    break;
                                case "columnColor":
                                    tmpObj.property = "series." + Cartesian.ChartArrayPosition(x) + ".font.color.0.color";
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

                    
                  // Unknown types, and unranged bindings whose property InitialBindingProperties
                  // left null, are logged as MissedBinding rows. Each row is saved before the next
                  // binding is read.
                  if (tmpObj.property != null && tmpObj.property != "skip") {
                    finalList.Add(tmpObj);
                  }
                  else if (tmpObj.property == null) {
                    MissedBinding MB = new MissedBinding {
                      ComponentName = typeof(Migration).Namespace,
                      PropertyName = tmpObj.type,
                    };
                    _context.MissedBindings.Add(MB);

                    await _context.SaveChangesAsync();
                  }

                }
                return finalList;
            }
            return new List<Binding>();


        }
    }


}
