/*
 * Converts a spreadsheet widget's XML description into a Grid settings object and a list of data
 * bindings. parseComponentProperties reads size, position, column count, alert levels, alert
 * colours, styles and visibility from the component's properties and styles children. It builds
 * one series per column through CreateSeries and CreateAlertRanges, then fills missing range
 * colours through SetDefaultColors and CalculateDefaultColors. parseBindingAsync reads the same
 * component separately, maps each binding name to a property path on that settings object, and
 * stores bindings it cannot map in the injected database context.
 */
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.GridWidget;
using CyleRia.Models.Migration;
using CyleRia.Models.ScoreCardWidget;

namespace CyleRia.Models.SpreadSheetWidget;

/// <summary>
/// Besides the injected context and the constant default-colour list, no state is kept between
/// calls, so one instance can convert any number of components.
/// </summary>
public class Migration
{
    /// <summary>
    /// Default width for every column, kept as a string because CreateSeries parses it with en-US
    /// rules, giving 68.
    /// </summary>
    private const string gridWidth = "68";
    private readonly DatabaseContext _context;

    /// <summary>
    /// Ten colours as decimal strings; every use converts them with Helper.decimalToColor, and
    /// CalculateDefaultColors picks from them by index.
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

    /// <summary>
    /// The Grid is filled in place and then passed to helpers that take a ScoreCard, so those
    /// helpers mutate this same object. Series must exist before the alert, colour and font loops
    /// run, which is why CreateSeries is called before all of them. The parent offsets shift the
    /// component's own x and y into the parent's coordinate space, for example x 10 with parentX
    /// 100 gives 110.
    /// </summary>
    public dynamic parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
    {
        var componentProperties = new Grid();
        var componentEvents = component.Elements("bindings");
        var properties = component.Element("properties")!.Elements("property");
        var styles = component.Elements("styles").Any();
        var width = Helper.parseXMLElement(properties, "int", "width");
        if (width != null) componentProperties.size.width = width;
        var height = Helper.parseXMLElement(properties, "int", "height");
        if (height != null) componentProperties.size.height = height;
        var x = Helper.parseXMLElement(properties, "int", "x");
        if (x != null) componentProperties.position.x = x + parentX;
        var y = Helper.parseXMLElement(properties, "int", "y");
        if (y != null) componentProperties.position.y = y + parentY;
        //headerVisible
        componentProperties.columnHeaders.enabled = false;
        // Header text is not shown from a separate header row by default; only the template branch
        // below turns columnHeaders back on.
        componentProperties.includeHeaderRow = true;
        var headerText = new List<string>();
        int? numberOfColumns;

        // A binding named "data" means the table's content arrives at run time, so columns come
        // from the stored number format; without it a fixed two-column sample is shown instead.
        if (componentEvents
                .Elements("property")
                .Elements("name")
                .Where(ele => ele.Value == "data")
                .Count() == 0)
        {
           
            // Create a Template when there is no data available 
            numberOfColumns = 2;
            // Four sample rows with two cells each, matching numberOfColumns = 2 and the two
            // header labels added below.
            componentProperties.tableData = new List<object>() {
                     new List<object>() {"# 120", "CA"},
                     new List<object>() {"# 45", "FL"},
                     new List<object>() {"# 88", "NY"},
                     new List<object>() {"# 105", "MD"}
                 };
             headerText.Add("A1");
             headerText.Add("B1");

             componentProperties.columnHeaders.enabled = true;
            componentProperties.columnHeaders.source = new List<List<string>> { headerText };
        }
        else
        {
            // Null when the properties have no dataNumberFormat entry or its array is empty, which
            // later yields zero columns and zero series.
            numberOfColumns = GetNumberOfColumns(properties);

            for (int i = 0; i < numberOfColumns; i++) headerText.Add("");
            // In this branch the header source is a single row with one empty cell, whatever the
            // column count is.
            componentProperties.columnHeaders.source = new List<List<string>> { new() { "" } };
        }
       

        // A null column count gives an empty array, so CreateSeries adds no series and every
        // per-series loop below does nothing.
        var columnWidths = new XElement[numberOfColumns ?? 0];
        for (var i = 0; i < columnWidths.Length; i++)
            columnWidths[i] = new XElement("number") { Value = gridWidth };

        // Adds one series per entry of columnWidths, each with alert ranges built from alertLevels
        // or from the default levels 0, 30 and 70.
        CreateSeries(properties, componentProperties, columnWidths);
        componentProperties.enableRowSelection = true;
        componentProperties.allowColumnSorting = false;
        componentProperties.tableEditing.enabled = false;
        var ignoreValueEndBlanks = Helper.parseXMLElement(properties, "bool", "ignoreValueEndBlanks");
        if (ignoreValueEndBlanks != null)
            componentProperties.ignoreEndBlanks.inRows = ignoreValueEndBlanks;
        var ignoreValueEndBlanksCols = Helper.parseXMLElement(properties, "bool", "ignoreEndBlanksInCols");
        if (ignoreValueEndBlanksCols != null)
            componentProperties.ignoreEndBlanks.inColumns = ignoreValueEndBlanksCols;
        //Alerts Enabled => Set default to false
        var alerts = parseSeriesXML(properties, "alertsEnabled", "bool");
        // The boolean values are stored as element names, for example an element named true, so
        // bool.Parse reads Name.LocalName rather than Value. Series beyond the parsed list, and
        // all series when the property is absent, get alerts disabled.
        if (alerts != null)
            for (var i = 0; i < componentProperties.series.Count; i++)
                componentProperties.series[i].alert.enabled = i < alerts.Length && bool.Parse(alerts[i].Name.LocalName);
        else
            for (var i = 0; i < componentProperties.series.Count; i++)
                componentProperties.series[i].alert.enabled = false;
        //Alert Colors
        var bgcolors = parseScoreCardSeries(properties, "alertBGColors", "number");
        // Explicit colours are used only when the series has a colour list at least as long as its
        // range list. The inner j check stops at the range count, which that condition keeps at or
        // below the colour count, so every read of bgcolors[i][j] is in bounds. Otherwise default
        // colours are filled in, and with no alertBGColors property at all every series gets
        // defaults.
        if (bgcolors != null)
            for (var i = 0; i < componentProperties.series.Count; i++)
                if (i < bgcolors.Count &&
                    componentProperties.series[i].alert.range.Count <= bgcolors[i].Count)
                {
                    for (var j = 0; j <= bgcolors[i].Count; j++)
                        if (j < componentProperties.series[i].alert.range.Count)
                        {
                            //Alert
                            componentProperties.series[i].alert.range[j].rangeColor.color[0].color =
                                Helper.decimalToColor(bgcolors[i][j].Value);
                            componentProperties.series[i].alert.range[j].rangeColor.enabled = true;
                        }
                }
                else
                {
                    // A series whose alerts are disabled gets exactly three calculated colours on
                    // its first three ranges. With count 3, CalculateDefaultColors returns
                    // defaultColors entries 0, 6 and 9, since 10 / 2 + 1 = 6.
                    if (!componentProperties.series[i].alert.enabled)
                    {
                        var calculatedColors = CalculateDefaultColors(3);
                        for (var j = 0; j < calculatedColors.Length; j++)
                        {
                            componentProperties.series[i].alert.range[j].rangeColor.color[0].color = calculatedColors[j];
                            componentProperties.series[i].alert.range[j].rangeColor.enabled = true;
                        }
                    }
                    else
                    {
                        // Only this series is recoloured; passing the index limits
                        // SetDefaultColors' loop to one pass.
                        SetDefaultColors(componentProperties, i);
                    }
                }
        else
            SetDefaultColors(componentProperties);

        //Alert Visible
        var alertsVisible = parseScoreCardSeries(properties, "alertBGColorVisible", "bool");
        // Visibility is per range: missing entries, and series with no entry, are switched off. As
        // with alertsEnabled, each flag is read from the element name.
        if (alertsVisible != null)
            for (var i = 0; i < componentProperties.series.Count; i++)
                if (i < alertsVisible.Count)
                    for (var j = 0; j < componentProperties.series[i].alert.range.Count; j++)
                        componentProperties.series[i].alert.range[j].enabled =
                            j < alertsVisible[i].Count && bool.Parse(alertsVisible[i][j].Name.LocalName);
                else
                    for (var j = 0; j < componentProperties.series[i].alert.range.Count; j++)
                        componentProperties.series[i].alert.range[j].enabled = false;

        //Alert FontColors 
        var fontColors = parseScoreCardSeries(properties, "alertTextColors", "number");
        // Font colours are applied only where both a colour and a range exist, so extra colours
        // are ignored and ranges without a colour keep their existing font colour.
        if (fontColors != null)
            for (var i = 0; i < componentProperties.series.Count; i++)
                if (i < fontColors.Count)
                    for (var j = 0; j < fontColors[i].Count && j < componentProperties.series[i].alert.range.Count; j++)
                        componentProperties.series[i].alert.range[j].font.color[0].color =
                            Helper.decimalToColor(fontColors[i][j].Value);
        // One flag drives both grid-line directions and the header-row border together.
        var showGrid = Helper.parseXMLElement(properties, "bool", "showGrid");
        if (showGrid != null)
        {
            componentProperties.tableStyling.gridLines.horizontal.enabled = showGrid;
            componentProperties.tableStyling.gridLines.vertical.enabled = showGrid;
            componentProperties.headerRowStyle.border.enabled = showGrid;
        }

        // These row colours are defaults; the styles block below overrides them when
        // mouseOverColor or selectColor is present.
        componentProperties.selectedRowStyling.fill.color[0].color = "#344B6D";
        componentProperties.hoverRowStyling.fill.color[0].color = "#96A8C3";

        // Each value style falls back to a fixed default when it is missing, so every series
        // receives a full font setting whenever a styles element exists.
        if (styles)
        {
            var stylesElements = component.Element("styles")!.Elements("property");
            var fontSize = Helper.parseXMLStyle(stylesElements, "int", "valueStyleName.fontSize");
            if (fontSize == null) fontSize = 12;
            var fontWeight = Helper.parseXMLStyle(stylesElements, "string", "valueStyleName.fontWeight");
            if (fontWeight == null) fontWeight = "normal";
            var fontColor = Helper.parseXMLStyle(stylesElements, "color", "valueStyleName.color");
            if (fontColor == null) fontColor = "#000000";
            var fontFamily = Helper.parseXMLStyle(stylesElements, "string", "valueStyleName.fontFamily");
            if (fontFamily == null) fontFamily = "Verdana";
            var textDecoration = Helper.parseXMLStyle(stylesElements, "string", "valueStyleName.textDecoration");
            if (textDecoration == null) textDecoration = "none";
            var fontStyle = Helper.parseXMLStyle(stylesElements, "string", "valueStyleName.fontStyle");
            if (fontStyle == null) fontStyle = "normal";
            var horizontalAlign = Helper.parseXMLStyle(stylesElements, "string", "valueStyleName.horizontalAlign");
            if (horizontalAlign == null) horizontalAlign = "center";
            // The single style value is copied into one element per series, so every series ends
            // up with the same font family, and likewise for the arrays below.
            XElement[] fontFamilies = CreateElementArray(componentProperties.series.Count, "string", fontFamily);
            if (fontFamilies != null && fontFamilies.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < fontFamilies.Count())
                        componentProperties.series[i].font.family = fontFamilies[i].Value;
            // Size travels as text and is parsed back with en-US rules before Convert.ToInt32, so
            // a size of 12 becomes "12" and then 12.
            XElement[] fontList = CreateElementArray(componentProperties.series.Count, "number", fontSize.ToString());
            if (fontList != null && fontList.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < fontList.Count())
                        componentProperties.series[i].font.size =
                            Convert.ToInt32(float.Parse(fontList[i].Value, new CultureInfo("en-US")));
            XElement[] horizontalAligns = CreateElementArray(componentProperties.series.Count, "string", horizontalAlign);
            if (horizontalAligns != null && horizontalAligns.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < horizontalAligns.Count())
                        componentProperties.series[i].font.align = horizontalAligns[i].Value;
            // Numeric colour strings are converted through Helper.decimalToColor; any other
            // string, such as the "#000000" default, is stored as given.
            XElement[] fontColors2 = CreateElementArray(componentProperties.series.Count, "string", fontColor.ToString()!);
            if (fontColors2 != null && fontColors2.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < fontColors2.Count())
                        componentProperties.series[i].font.color[0].color = fontColors2[i].Value.IsNumeric()
                            ? Helper.decimalToColor(fontColors2[i].Value)
                            : fontColors2[i].Value;
            XElement[] fontWeights = CreateElementArray(componentProperties.series.Count, "string", fontWeight);
            if (fontWeights != null && fontWeights.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < fontWeights.Count())
                        componentProperties.series[i].font.weight = fontWeights[i].Value;
            XElement[] fontStyles = CreateElementArray(componentProperties.series.Count, "string", fontStyle);
            if (fontStyles != null && fontStyles.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < fontStyles.Count())
                        componentProperties.series[i].font.style = fontStyles[i].Value;

            XElement[] textDecorations = CreateElementArray(componentProperties.series.Count, "string", textDecoration);
            if (textDecorations != null && textDecorations.Any())
                for (var i = 0; i < componentProperties.series.Count; i++)
                    if (i < textDecorations.Count())
                        componentProperties.series[i].font.decoration = textDecorations[i].Value;
            // Applied after the defaults set above, so a styled hover or select colour replaces
            // them.
            var HoverColor = Helper.parseXMLStyle(stylesElements, "color", "mouseOverColor");
            if (HoverColor != null)
                componentProperties.hoverRowStyling.fill.color[0].color = HoverColor;
            var SelectColor = Helper.parseXMLStyle(stylesElements, "color", "selectColor");
            if (SelectColor != null)
                componentProperties.selectedRowStyling.fill.color[0].color = SelectColor;

            var gridColor = Helper.parseXMLStyle(stylesElements, "color", "gridColor");
            if (gridColor != null)
            {
                componentProperties.tableStyling.gridLines.horizontal.border.color[0].color = gridColor;
                componentProperties.tableStyling.gridLines.vertical.border.color[0].color = gridColor;
            }
        }


        // The display key is copied into dynamicVisibility.value, the same path parseBindingAsync
        // uses for a displayKey binding.
        var displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
        if (displayKey != null) componentProperties.dynamicVisibility.value = displayKey;

        return componentProperties;
    }

    /// <summary>
    /// Returns exactly elementCount elements, all with the same tag and value, so callers can index
    /// by series number.
    /// </summary>
    private static XElement[] CreateElementArray(int elementCount, string type, string value = "")
    {
        var result = new XElement[elementCount];
        for (var i = 0; i < result.Length; i++) result[i] = new XElement(type) { Value = value };

        return result;
    }

    // The default alert colours of every series, or of the one series given.
    private void SetDefaultColors(ScoreCard propertyList, int? series = null)
    {
        // With series null, series + 1 is also null, so the bound falls back to the series count;
        // with series 2 the loop runs only for i = 2.
        for (var i = series ?? 0; i < (series + 1 ?? propertyList.series.Count); i++)
        {
            var calculatedColors =
                CalculateDefaultColors(propertyList.series[i].alert.range.Count());
            // The last range is left out, so with the usual four ranges only ranges 0 to 2 are
            // recoloured, using defaultColors entries 0, 4 and 5.
            for (var j = 0; j < propertyList.series[i].alert.range.Count - 1; j++)
            {
                propertyList.series[i].alert.range[j].rangeColor.color[0].color = calculatedColors[j];
                propertyList.series[i].alert.range[j].rangeColor.enabled = true;
            }
        }
    }

    /// <summary>
    /// The first colour is always entry 0. When count is 10 or fewer, the last colour is always
    /// entry 9. Middle colours are taken from entry count / (count - 1) + i in integer division.
    /// For count 4 this gives 10 / 3 = 3, so i = 1 and i = 2 take entries 4 and 5, and the result
    /// is entries 0, 4, 5 and 9. When count exceeds 10, middle positions take entries 1 to 9
    /// directly, later ones become #FFFFFF, and nothing is added for the last position, so the
    /// array has count - 1 items.
    /// </summary>
    private string[] CalculateDefaultColors(int count)
    {
        var result = new List<string>();
        // A range count equal to the list size maps one to one, with no index arithmetic.
        if (count == defaultColors.Count)
            for (var i = 0; i < count; i++) result.Add(Helper.decimalToColor(defaultColors[i]));
        else
            for (var i = 0; i < count; i++)
                if (i == 0)
                    result.Add(Helper.decimalToColor(defaultColors[i]));
                else if (i == count - 1)
                {
                    if (i < defaultColors.Count)
                        result.Add(Helper.decimalToColor(defaultColors[defaultColors.Count - 1]));
                }
                else if (defaultColors.Count < count && i < defaultColors.Count)
                    result.Add(Helper.decimalToColor(defaultColors[i]));
                else if (i < defaultColors.Count)
                    result.Add(Helper.decimalToColor(defaultColors[defaultColors.Count / (count - 1) + i]));
                else
                    result.Add("#FFFFFF");

        return result.ToArray();
    }

    /// <summary>
    /// The column count is the number of cells parseXMLRow keeps from the first row of
    /// dataNumberFormat. Cells whose type is neither string nor number are dropped there, so they
    /// are not counted.
    /// </summary>
    private int? GetNumberOfColumns(IEnumerable<XElement> properties)
    {
        XElement[]? result = null;

        var numberFormatData = properties
            .Where(el => el.Element("name")!.Value == "dataNumberFormat")
            .FirstOrDefault();
        if (numberFormatData != null)
        {
            result = numberFormatData
                .Element("value")!
                .Elements("array")
                .Elements("property")
                .ToArray();
        }

        int? numberColumns = null;

        // Only the first row is used; later rows are assumed to have the same width.
        if (result != null && result.Length > 0) numberColumns = parseXMLRow(result[0]).Count;

        return numberColumns;
    }

    /// <summary>
    /// Adds one series per column to the list already held by propertyList, so the series index
    /// matches the column index.
    /// </summary>
    private static void CreateSeries(IEnumerable<XElement> xmlElement, ScoreCard propertyList, XElement[] columnWidths)
    {
        XElement[]? alertLevelElements = null;

        var alertLevelElement = xmlElement.Where(x => x.Element("name")!.Value == "alertLevels")
            .FirstOrDefault();

        if (alertLevelElement != null)
            alertLevelElements = alertLevelElement
                .Element("value")!
                .Elements("array")
                .Elements("property")
                .ToArray();

        for (var i = 0; i < columnWidths.Length; i++)
        {
            List<float> alertLevelGroup = null;

            // Column i uses the i-th alertLevels group when one exists; columns without their own
            // group use the default levels 0, 30 and 70.
            if (alertLevelElements != null && i < alertLevelElements.Length)
                alertLevelGroup = alertLevelElements[i]
                    .Elements("array")
                    .Descendants("number")
                    .Select(a => float.Parse(a.Value, new CultureInfo("en-US")))
                    .ToList();
            else
                alertLevelGroup = new List<float>() { 0f, 30f, 70f };

            // The outer bounds mirror the last level: with the default levels, highest is 70 × 2 =
            // 140 and lowest is -140. The group must be non-empty because its last element is read
            // by index.
            var highest = alertLevelGroup[alertLevelGroup.Count - 1] * 2;
            var lowest = -highest;

            var alertRanges = CreateAlertRanges(alertLevelGroup, highest, lowest);
            var columnProperty = new Series
            {
                columnName = "Column " + i,
                alert = new ScoreCardAlert
                {
                    range = alertRanges
                }
            };
            propertyList.series.Add(columnProperty);
            // Each width is parsed with en-US rules and truncated by the int cast, so "68" gives
            // 68.
            propertyList.series[i].width = (int)float.Parse(columnWidths[i].Value, new CultureInfo("en-US"));
        }
    }


    /// <summary>
    /// One range is produced per level, plus a final range above the last level. Levels 0, 30 and
    /// 70 with bounds ±140 give -140..0, 0..30, 30..70 and 70..140, so the list always has one more
    /// range than there are levels.
    /// </summary>
    private static List<ScoreCardAlertRange> CreateAlertRanges
        (List<float> alertLevelGroup, float highest, float lowest)
    {
        var result = new List<ScoreCardAlertRange>();
        for (var i = 0; i < alertLevelGroup.Count; i++)
        {
            var currentAlertRange = new ScoreCardAlertRange();

            if (i == 0)
            {
                currentAlertRange.from = lowest;
                currentAlertRange.to = alertLevelGroup[i];
            }
            else
            {
                currentAlertRange.from = alertLevelGroup[i - 1];
                currentAlertRange.to = alertLevelGroup[i];
            }

            currentAlertRange.rangeColor.enabled = true;

            result.Add(currentAlertRange);
        }

        // This top range is created without the rangeColor.enabled flag set inside the loop; it is
        // also the range SetDefaultColors skips.
        var finalAlertRange = new ScoreCardAlertRange
        {
            from = alertLevelGroup[alertLevelGroup.Count - 1],
            to = highest
        };

        result.Add(finalAlertRange);
        return result;
    }

    /// <summary>
    /// Returns one inner list per series, taken from value/array/property/array, or null when no
    /// property has the given name. The ?. after FirstOrDefault makes the whole chain null in that
    /// case.
    /// </summary>
    private static List<List<XElement>>? parseScoreCardSeries
        (IEnumerable<XElement> xmlElement, string name, string type)
    {
        var properties = xmlElement
            .Where(x => x.Element("name")!.Value == name)
            .FirstOrDefault()?
            .Element("value")!
            .Elements("array")
            .Elements("property")
            .Elements("array");

        if (properties != null)
        {
            List<List<XElement>> listArray = new List<List<XElement>>();
            foreach (var item in properties)
            {
                var itemList = new List<XElement>();
                IEnumerable<XElement> values = null;
                // Only "bool" and "number" are handled. Any other type leaves values null, and the
                // foreach below needs it set.
                switch (type)
                {
                    case "bool":
                        // Booleans are collected as all descendants of each property, because each
                        // flag is an element whose name is the value.
                        values = item
                            .Elements("property")
                            .Descendants();
                        break;
                    case "number":
                        values = item
                            .Elements("property")
                            .Descendants("number");
                        break;
                }

                foreach (var val in values)
                {
                    itemList.Add(val);
                }

                listArray.Add(itemList);
            }
            return listArray;
        }

        return null;
    }

    /// <summary>
    /// Reads a flat, one-per-series array. When the named property exists but has no array child,
    /// it falls back to the value element itself, so both a wrapped and an unwrapped layout are
    /// accepted.
    /// </summary>
    private static XElement[]? parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
    {
        var properties = xmlElement
            .Where(x => x.Element("name")!.Value == name)
            .FirstOrDefault()?
            .Element("value")!
            .Elements("array");

        // The fallback runs only when the name was found and the array list is empty; a missing
        // name keeps properties null and the method returns null.
        if (properties != null && properties.Count() == 0)
        {
            properties = xmlElement
                .Where(x => x.Element("name")!.Value == name)
                .Elements("value");
        }
        XElement[]? result = null;
        if (properties != null)
        {
            // For typed values, property-wrapped elements are tried first and then direct children
            // of the given type. Booleans take all property descendants, matching how
            // parseScoreCardSeries reads flags.
            if (type != "bool")
            {
                result = properties
                       .Elements("property")
                       .Elements(type)
                       .ToArray();

                if (result != null && result.Count() == 0)
                {
                    result = properties.Elements(type).ToArray();
                }
            }

            else
                result = properties
                    .Elements("property")
                    .Descendants()
                    .ToArray();
        }
        else
        {
            result = null;
        }

        return result;
    }

    /// <summary>
    /// Each cell's type is the name of its first descendant, so each property needs at least one
    /// child element. Cells of any type other than string or number are skipped, which can make the
    /// row shorter than the property count.
    /// </summary>
    private List<object> parseXMLRow(XElement xmlElement)
    {
        var properties = xmlElement
            .Elements("array")
            .Elements("property")
            .ToArray();

        var returnDataTable = new List<object>();

        var numberOfColumns = properties.Count();

        for (var i = 0; i < numberOfColumns; i++)
        {
            var type = properties[i].Descendants().Select(e => e.Name).First().LocalName;
            switch (type)
            {
                case "string":
                    returnDataTable.Add(properties[i].Value);
                    break;
                case "number":
                    // Only a decimal point is allowed, so "3.5" becomes 3.5f, while "-2" or
                    // "1,000" fails and is kept as the original string.
                    var parseResult = float.TryParse(
                        properties[i].Value,
                        NumberStyles.AllowDecimalPoint,
                        new CultureInfo("en-US"),
                        out var number);
                    if (parseResult)
                        returnDataTable.Add(number);
                    else
                        returnDataTable.Add(properties[i].Value);
                    break;
            }
        }

        return returnDataTable;
    }

    /// <summary>
    /// Returns one parsed row per property of the named array, or null when no property has that
    /// name.
    /// </summary>
    private List<object> parseDisplayData(IEnumerable<XElement> xmlElement, string elementName)
    {
        var returnDataTable = new List<object>();
        var properties = xmlElement
            .Where(x => x.Element("name")!.Value == elementName)
            .FirstOrDefault()?
            .Element("value")!
            .Elements("array")
            .Elements("property")
            .ToArray();

        if (properties != null)
            for (var i = 0; i < properties.Count(); i++)
                returnDataTable.Add(parseXMLRow(properties[i]));
        else
            return null;

        return returnDataTable;
    }

    /// <summary>
    /// Each binding keeps whatever Helper.InitialBindingProperties produced, plus a type taken from
    /// its name and a target property path on the Grid built by parseComponentProperties. The
    /// method returns an empty list when the component has no bindings element.
    /// </summary>
    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {
        Binding tmpObj;

        var properties = component.Element("properties")!.Elements("property");
        var componentEvents = component.Elements("bindings");
        var eventsArray = componentEvents.ToArray();

        if (eventsArray.Length != 0)
        {
            var componentEventsData = componentEvents.Elements("property");

            var returnArray = new List<Binding>();

            foreach (var binding in componentEventsData)
            {
                // The range and any preset property come from the helper; only bindings with a
                // non-empty alpha range are mapped below.
                tmpObj = Helper.InitialBindingProperties(binding);
                tmpObj.type = binding.Element("name")!.Value;

                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    var numberOfColumns = GetNumberOfColumns(properties);

                    // Skip duplicates
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        // A binding with the same type and alpha range as one already returned is
                        // dropped. The continue skips both adding it and recording it as missed.
                        tmpObj.property = "skip";
                        continue;
                    }

                    // Binding types not listed here leave property as the helper set it. If that
                    // is null, the binding is recorded as missed below.
                    switch (tmpObj.type)
                    {
                        case "data":
                            tmpObj.property = "tableData";
                            break;
                        // One grid-colour source drives both line directions. The vertical copy
                        // gets a new uuid and the same alpha range, and it is added before the
                        // horizontal binding.
                        case "gridColor":
                            tmpObj.property = "tableStyling.gridLines.horizontal.border.color.0.color";
                            returnArray.Add(new Binding()
                                {
                                    uuid = Guid.NewGuid().ToString(),
                                    property = "tableStyling.gridLines.vertical.border.color.0.color",
                                    range = new BindingRange
                                    {
                                        alpha = tmpObj.range.alpha
                                    }
                                }
                            );
                            break;
                        case "mouseOverColor":
                            tmpObj.property = "hoverRowStyling.fill.color.0.color";
                            break;
                        case "selectColor":
                            tmpObj.property = "selectedRowStyling.fill.color.0.color";
                            break;
                        case "displayKey":
                            tmpObj.property = "dynamicVisibility.value";
                            break;
                        case "displayStatus":
                            tmpObj.property = "dynamicVisibility.status";
                            break;
                    }
                }
                // Only a binding left with no property path is logged. Its component name is the
                // namespace of this class, and the property name is the binding type.
                if (tmpObj.property != null && tmpObj.property != "skip") returnArray.Add(tmpObj);
                else if (tmpObj.property == null)
                {
                    MissedBinding missedBindings = new()
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type
                    };
                    _context.MissedBindings.Add(missedBindings);
                    // Each missed binding is saved immediately, so there is one save per miss
                    // rather than one per component.
                    await _context.SaveChangesAsync();
                }
            }

            return returnArray;
        }

        // An empty list, not null, so callers can iterate without a check.
        return new List<Binding>();
    }
}
