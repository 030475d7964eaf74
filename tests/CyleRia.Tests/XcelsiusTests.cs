/*
 * Tests the conversion of an XLF dashboard into a JSON project. A fixture XML file is zipped into
 * a temporary .xlf, its path is posted to the server's open endpoint, and widgets in the returned
 * project are looked up by uuid to check their types, positions, properties, series and bindings.
 * Each converting test calls Convert on its own, so each builds a fresh archive and sends its own
 * request. The tests share only the ServerFactory fixture, whose services also expose the database
 * that records unmapped bindings. The last three tests call Helper directly on hand-built XML
 * fragments to pin down how single values, fills, binding ranges and chain positions are read.
 */
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;
using CyleRia.Models;
using CyleRia.Models.Migration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRia.Tests;

/// <summary>
/// IClassFixture makes xUnit create one ServerFactory for this class and hand that same instance to
/// every test in it.
/// </summary>
public class XcelsiusTests : IClassFixture<ServerFactory>
{
    private readonly ServerFactory server;

    public XcelsiusTests(ServerFactory server) => this.server = server;

    // Data/document.xml packed as an .xlf and converted through POST /api/DRAVATO/open/xlf.
    private async Task<JObject> Convert()
    {
        // CreateTempSubdirectory makes a new directory on each call, so repeated conversions never
        // write over each other's demo.xlf.
        string xlf = Path.Combine(Directory.CreateTempSubdirectory("xlf").FullName, "demo.xlf");
        // The archive is disposed before the post, because a zip opened in Create mode writes its
        // central directory only on dispose; posting while it is still open would hand the server
        // an incomplete file.
        using (var zip = ZipFile.Open(xlf, ZipArchiveMode.Create))
        {
            // The source path is relative to the test's working directory, so Data/document.xml
            // must sit in the test output folder; it is stored at the archive root as
            // document.xml.
            zip.CreateEntryFromFile("Data/document.xml", "document.xml");
        }
        // Only a local file path is sent, not the file's bytes, so the server must be able to read
        // the test's temporary directory.
        var answer = await server.PostForm("/api/DRAVATO/open/xlf", ("path", xlf));
        Assert.Equal(200, (int)answer["status"]);
        // The project comes back as a JSON string inside message, so it is parsed a second time
        // into a JObject.
        return JObject.Parse((string)answer["message"]);
    }

    /// <summary>
    /// Only top-level widgets are searched; children of groups and containers are reached through
    /// their own widgets.items. First throws when no uuid matches, so a missing widget fails the
    /// test with an exception instead of an assertion message.
    /// </summary>
    private static JToken Widget(JObject project, string uuid) => project["widgets"]["items"].First(w => (string)w["uuid"] == uuid);

    /// <summary>
    /// Strips the type namespace prefix so tests compare short names; types without that prefix,
    /// such as "image" or "xdc-query", pass through unchanged.
    /// </summary>
    private static string Type(JObject project, string uuid) => ((string)Widget(project, uuid)["type"]).Replace("com.galsaria.squirrel.", "");

    [Fact]
    public async Task CanvasAndControlsConvertWithTheirTypesPositionsAndBindings()
    {
        var project = await Convert();
        Assert.Equal("canvas-guid", (string)project["uuid"]);
        Assert.Equal(1024, (int)project["properties"]["size"]["width"]);
        Assert.Equal("Arial", (string)project["properties"]["font"]);
        Assert.Equal("Aspect", (string)project["properties"]["colorScheme"]["theme"]);
        // The gradient background keeps both colours in document order, each as an object with its
        // own color field.
        Assert.Equal(new[] { "#FFFFFF", "#0000FF" }, project["properties"]["colorScheme"]["background"]["color"].Select(c => (string)c["color"]));
        Assert.Equal("gradient", (string)project["properties"]["colorScheme"]["background"]["type"]);

        var label = Widget(project, "label1");
        // One tuple comparison checks type, name, text and both coordinates together, and a
        // failure shows every value side by side.
        Assert.Equal(("Label", "label1 name", "Hello", 10, 20), (Type(project, "label1"), (string)label["name"], (string)label["properties"]["text"], (int)label["properties"]["position"]["x"], (int)label["properties"]["position"]["y"]));
        // Single also asserts that the label carries exactly one binding.
        Assert.Equal("dynamicVisibility.value", (string)label["bindings"].Single()["property"]);
        Assert.Equal("Sheet1!$A$1", (string)label["bindings"].Single()["range"]["alpha"]);
        foreach (var (uuid, type) in new[] { ("slider1", "Slider"), ("check1", "CheckBox"), ("radio1", "RadioButton"), ("push1", "PushButton"), ("list1", "ListBuilder"), ("menu1", "LabelBasedMenu"), ("score1", "ScoreCard"), ("grid1", "Grid") })
        {
            Assert.Equal(type, Type(project, uuid));
        }
        Assert.Equal(new[] { "One", "Two" }, Widget(project, "menu1")["properties"]["labels"]["text"].ToObject<string[]>());
        Assert.False((bool)Widget(project, "grid1")["properties"]["tableEditing"]["enabled"]);
        Assert.Equal(new[] { "Region", "Sales" }, Widget(project, "score1")["properties"]["columnHeaders"]["source"][0].ToObject<string[]>());

        Assert.False((bool)Widget(project, "slider2")["properties"]["range"]);
        var push = Widget(project, "push1")["properties"];
        // Checks one value from each of the hover fill, the hover text colour and the border
        // switch of the push button.
        Assert.Equal(("#0000FF", "#00FF00", false), ((string)push["style"]["hoveredButton"]["fill"]["color"][0]["color"], (string)push["style"]["hoveredButton"]["text"][0]["color"], (bool)push["border"]["enabled"]));
        Assert.Equal(7, (int)Widget(project, "menu1")["properties"]["gap"]);
        Assert.Equal("#FFFFFF", (string)Widget(project, "radio1")["properties"]["marker"]["innerDefault"]["fill"]["color"][0]["color"]);
    }

    [Fact]
    public async Task TablesConvertWithTheirColumnsAndAlerts()
    {
        var project = await Convert();
        JToken Series(string uuid) => Widget(project, uuid)["properties"]["series"];
        var score = Widget(project, "score1")["properties"];
        // The cell must stay a Float token holding -12, not be turned into a string or an integer.
        Assert.Equal((JTokenType.Float, -12f), (score["tableData"][1][1].Type, (float)score["tableData"][1][1]));
        Assert.Equal("#7D94B5", (string)score["tableStyling"]["gridLines"]["horizontal"]["border"]["color"][0]["color"]);

        // five columns, one alert level group, two alert flags, one column of colours and a single alternating colour
        Assert.Equal(new[] { true, true, false, false, false }, Series("score2").Select(s => (bool)s["alert"]["enabled"]));
        // The colour of the first alert level in the first column.
        Assert.Equal("#0000FF", (string)Series("score2")[0]["alert"]["range"][0]["rangeColor"]["color"][0]["color"]);
        Assert.Equal(new[] { true, true, false }, Series("score2")[0]["alert"]["range"].Select(r => (bool)r["enabled"]));
        Assert.False((bool)Widget(project, "score2")["properties"]["defaultRowStyling"]["alternateRowColour"]["enabled"]);
        // A table with no columns gives an empty series list rather than a missing one;
        // Assert.Empty would throw on null.
        Assert.Empty(Series("score3"));

        // a spreadsheet bound to data takes its columns from the number format, not the template
        Assert.Equal(new[] { true, true, false }, Series("sheet1").Select(s => (bool)s["alert"]["enabled"]));
        Assert.Equal("#0000FF", (string)Series("sheet1")[0]["alert"]["range"][0]["rangeColor"]["color"][0]["color"]);
        Assert.Equal(new[] { true, true, true, false }, Series("sheet1")[0]["alert"]["range"].Select(r => (bool)r["enabled"]));
        Assert.Empty(Series("sheet2"));
        // The grid yields five series.
        Assert.Equal(5, Series("grid2").Count());
    }

    [Fact]
    public async Task ShapesConvertWithBorderAndFill()
    {
        var project = await Convert();
        var rectangle = Widget(project, "rect1")["properties"];
        Assert.Equal(("Rectangle", 50, 40), (Type(project, "rect1"), (int)rectangle["size"]["width"], (int)rectangle["size"]["height"]));
        Assert.Equal("#FF0000", (string)rectangle["border"]["color"][0]["color"]);
        // A rectangle's fill keeps both of its colours, in order.
        Assert.Equal(new[] { "#0000FF", "#00FF00" }, rectangle["fill"]["color"].Select(c => (string)c["color"]));
        Assert.Equal(("image", "Line"), (Type(project, "image1"), Type(project, "hline1")));
        Assert.Equal(200, (int)Widget(project, "hline1")["properties"]["size"]["width"]);
        // The vertical line's length is also checked under size.width, the same key as the
        // horizontal line's.
        Assert.Equal(100, (int)Widget(project, "vline1")["properties"]["size"]["width"]);
        var border = Widget(project, "label2")["properties"]["border"];
        // The label's border covers all edges, is enabled and takes its colour from the document.
        Assert.Equal(("all", true, "#0000FF"), ((string)border["edges"], (bool)border["enabled"], (string)border["color"][0]["color"]));
    }

    [Fact]
    public async Task ChartsConvertWithTitlesAndSeries()
    {
        var project = await Convert();
        var pie = Widget(project, "pie1")["properties"];
        Assert.Equal(("PieChart2", "Pie", true), (Type(project, "pie1"), (string)pie["title"]["text"], (bool)pie["title"]["enabled"]));
        // Legend offsets are read as decimals, giving 0 and 12.
        Assert.Equal((0m, 12m), ((decimal)pie["legend"]["xOffset"], (decimal)pie["legend"]["yOffset"]));

        var column = Widget(project, "column1")["properties"];
        Assert.Equal(("ColumnBarChart", "Columns", "vertical"), (Type(project, "column1"), (string)column["title"]["text"], (string)column["orientation"]));
        Assert.Equal(new[] { "North", "South" }, column["series"].Select(s => (string)s["name"]));
        Assert.Equal(new[] { "yAxis", "yAxis2" }, column["series"].Select(s => (string)s["axis"]));
        // The from value of each alert range, followed by the last range's to, gives the
        // breakpoints -40, 10, 20 and 40; four numbers mean three ranges.
        Assert.Equal(new float[] { -40, 10, 20, 40 }, column["series"][0]["alert"]["range"].Select(r => (float)r["from"]).Append((float)column["series"][0]["alert"]["range"].Last()["to"]));

        Assert.Equal(("LineChart", "line"), (Type(project, "line1"), (string)Widget(project, "line1")["properties"]["series"][0]["type"]));
        Assert.Equal(("AreaChart", "area"), (Type(project, "area1"), (string)Widget(project, "area1")["properties"]["series"][0]["type"]));
        // SelectMany flattens the line widths of line1's series and then area1's, so the order of
        // both widgets and series matters.
        Assert.Equal(new[] { 2, 5, 3, 6 }, new[] { "line1", "area1" }.SelectMany(uuid => Widget(project, uuid)["properties"]["series"].Select(s => (int)s["lineWidth"])));
        var combination = Widget(project, "combo1")["properties"];
        Assert.Equal(("CombinationChart", "Combo"), (Type(project, "combo1"), (string)combination["title"]["text"]));
        Assert.Equal(new[] { "column", "line" }, combination["series"].Select(s => (string)s["type"]));
        // The combination chart keeps four x-axis categories.
        Assert.Equal(4, combination["xAxis"]["data"].Count());
        // the second series' alert handler has no alertEnable or alertLevels: off, with the default levels
        Assert.Equal((false, 70f), ((bool)combination["series"][1]["alert"]["enabled"], (float)combination["series"][1]["alert"]["range"].Last()["from"]));
        // Binding targets are dot paths with numeric indices into the series, range and colour
        // arrays, so a shifted index here means a binding lands on the wrong element.
        Assert.Equal(new[] { "title.text", "series.1.marker.fillColor", "series.1.alert.range.2.rangeColor.color.0.color" }, Widget(project, "combo1")["bindings"].Select(b => (string)b["property"]));
        // charts with series names alone
        Assert.All(new[] { "line2", "area2", "column2", "combo2" }, uuid => Assert.Equal("yAxis", (string)Widget(project, uuid)["properties"]["series"].Single()["axis"]));
        // A chart far down the canvas keeps its y of 1000.
        Assert.Equal(1000, (int)Widget(project, "area1")["properties"]["position"]["y"]);
    }

    [Fact]
    public async Task GroupChildrenAreOffsetAndContainersKeepTheirPages()
    {
        var project = await Convert();
        var group = Widget(project, "group1");
        Assert.Equal("Group", Type(project, "group1"));
        Assert.Equal(3, (int)group["widgets"]["count"]);
        var label = group["widgets"]["items"][0];
        // The child's stored position is expected to already include the group's offset, giving
        // 410 and 520.
        Assert.Equal((410, 520), ((int)label["properties"]["position"]["x"], (int)label["properties"]["position"]["y"]));

        var tabs = Widget(project, "tabs1");
        Assert.Equal("Container", Type(project, "tabs1"));
        // A tab set becomes a Container flagged as migrated, and its tab labels are kept in order.
        Assert.True((bool)tabs["properties"]["migratedTabset"]);
        Assert.Equal(new[] { "First", "Second" }, tabs["properties"]["tabSetLabels"].ToObject<string[]>());
        // Single asserts that the tab container holds exactly one panel.
        var panel = tabs["widgets"]["items"].Single();
        Assert.Equal(("panel1", 30), ((string)panel["uuid"], (int)panel["properties"]["position"]["y"]));
        // The panel's own child keeps an x of 5.
        Assert.Equal(5, (int)panel["widgets"]["items"].Single()["properties"]["position"]["x"]);
    }

    [Fact]
    public async Task ConnectorsUnknownComponentsAndUnmappedBindingsAreKept()
    {
        var project = await Convert();
        Assert.Equal(("XMLConnector", "http://localhost/data.xml"), (Type(project, "xml1"), (string)Widget(project, "xml1")["properties"]["url"]));
        var query = Widget(project, "query1");
        Assert.Equal(("xdc-query", "http://localhost", "sales.xdc"), (Type(project, "query1"), (string)query["properties"]["url"], (string)query["properties"]["xdc"]["name"]));
        // Property paths of the query's bindings are checked in exact order, including the indices
        // of both cached query values.
        Assert.Equal(new[] { "refresh.cell", "xdc.cache.queries.0.value", "xdc.cache.queries.1.value" }, query["bindings"].Select(b => (string)b["property"]));
        // The expected order puts range.2 before range.1, so the bindings are not re-sorted by
        // index.
        Assert.Equal(new[] { "range.2.data", "range.1.data" }, Widget(project, "xml1")["bindings"].Select(b => (string)b["property"]));
        // connectors with a server alone
        Assert.Equal(("xdc-query", "", "xdc-cache", ""), (Type(project, "query2"), (string)Widget(project, "query2")["properties"]["xdc"]["name"], Type(project, "cache1"), (string)Widget(project, "cache1")["properties"]["xdc"]["name"]));
        Assert.Equal(("CSVConnector", "http://localhost/data.csv"), (Type(project, "csv1"), (string)Widget(project, "csv1")["properties"]["url"]));

        // A component type with no mapping becomes "Nothing" and keeps its source type name in
        // originalType.
        Assert.Equal("Nothing", Type(project, "odd1"));
        Assert.Equal("xcelsius.controls.FishEyePicture", (string)Widget(project, "odd1")["properties"]["originalType"]);

        // DatabaseContext is resolved from a new scope, and the using declaration disposes that
        // scope when the test ends.
        using var scope = server.Services.CreateScope();
        // A label property with no mapping must be recorded as a missed binding against the label
        // widget type.
        Assert.Contains(scope.ServiceProvider.GetRequiredService<DatabaseContext>().MissedBindings, m => m.ComponentName == "CyleRia.Models.LabelWidget" && m.PropertyName == "mysteryProperty");
    }

    [Fact]
    public async Task NumbersReadTheSameUnderACommaDecimalCulture()
    {
        // the request runs under the test's culture, as the server runs under the machine's
        server.Server.PreserveExecutionContext = true;
        var culture = CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator, so values such as 8.0000000000 would be
        // misread if parsing followed the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var project = await Convert();
            // The same binding paths as under the invariant culture, including their indices.
            Assert.Equal(new[] { "title.text", "series.1.marker.fillColor", "series.1.alert.range.2.rangeColor.color.0.color" }, Widget(project, "combo1")["bindings"].Select(b => (string)b["property"]));
            Assert.Equal(new[] { "range.2.data", "range.1.data" }, Widget(project, "xml1")["bindings"].Select(b => (string)b["property"]));
        }
        finally
        {
            // The culture is restored in finally so that later tests on this thread do not run
            // under de-DE.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task UnreadableXlfAnswersAnErrorCode()
    {
        string notZip = Path.Combine(Directory.CreateTempSubdirectory("xlf").FullName, "broken.xlf");
        // Plain text saved with an .xlf name, so opening it as a zip fails.
        File.WriteAllText(notZip, "not a zip");
        // The endpoint answers the unreadable archive with status 989 rather than throwing.
        Assert.Equal(989, (int)(await server.PostForm("/api/DRAVATO/open/xlf", ("path", notZip)))["status"]);
    }

    /// <summary>
    /// The fragments are wrapped in a root element because XElement.Parse needs exactly one root;
    /// only the direct property children are returned.
    /// </summary>
    private static IEnumerable<XElement> Properties(string xml) => XElement.Parse("<properties>" + xml + "</properties>").Elements("property");

    [Fact]
    public void HelperReadsNumbersBooleansAndColours()
    {
        var properties = Properties("<property><name>x</name><value>12.7000000000</value></property><property><name>on</name><value><true/></value></property>"
            + "<property><name>below</name><value>-5.0000000000</value></property><property><name>flag</name><value><number>0</number></value></property><property><name>tint</name><value>65280</value></property><property><name>odd</name><value>wide</value></property>");
        // int truncates rather than rounds: 12.7000000000 gives 12, not 13, while decimal keeps
        // 12.7.
        Assert.Equal(12, Helper.parseXMLElement(properties, "int", "x"));
        Assert.Equal(12.7m, Helper.parseXMLElement(properties, "decimal", "x"));
        Assert.Equal(-5, Helper.parseXMLElement(properties, "int", "below"));
        // A value that is not a number reads as 0 for int, not null.
        Assert.Equal(0, Helper.parseXMLElement(properties, "int", "odd"));
        Assert.True(Helper.parseXMLElement(properties, "bool", "on"));
        // A number element holding 0 reads as false.
        Assert.False(Helper.parseXMLElement(properties, "bool", "flag"));
        // The stored number 65280 is expected to read as the colour #00FF00.
        Assert.Equal("#00FF00", Helper.parseXMLElement(properties, "color", "tint"));
        // A property name that is not present gives null, unlike an unreadable value, which gives
        // 0.
        Assert.Null(Helper.parseXMLElement(properties, "int", "missing"));
        Assert.Equal("#FF0000", Helper.decimalToColor("Red"));
        // A colour name that is not recognised falls back to black.
        Assert.Equal("#000000", Helper.decimalToColor("NoSuchColour"));
    }

    [Fact]
    public void HelperReadsSolidAndGradientFills()
    {
        // A solidIndex of 0 disables a fill even when the fill passed in starts enabled.
        var solid = (Fill)Helper.parseXMLFillArray(Properties("<property><name>solidIndex</name><value>0.0000000000</value></property>"), new Fill("#FFFFFF", true));
        Assert.False(solid.enabled);
        // A fill type with no colours array still gives an enabled fill of that type.
        var noColours = (Fill)Helper.parseXMLFillArray(Properties("<property><name>fillType</name><value>solid</value></property>"), new Fill());
        Assert.Equal(("solid", true), (noColours.type, noColours.enabled));
        // Two numeric colours, 255 and 16777215, are expected as #0000FF and #FFFFFF, and a stored
        // rotation of 10 as 100.
        var gradient = (Fill)Helper.parseXMLFillArray(Properties("<property><name>fillType</name><value>radial</value></property><property><name>colors</name><value><array><property id=\"0\"><number>255</number></property><property id=\"1\"><number>16777215</number></property></array></value></property><property><name>gradientRotation</name><value>10</value></property>"), new Fill());
        Assert.Equal(("radial", true, 100), (gradient.type, gradient.enabled, gradient.rotation));
        Assert.Equal(new[] { "#0000FF", "#FFFFFF" }, gradient.color.Select(c => c.color));
    }

    [Fact]
    public void HelperReadsBindingRangesAndPositions()
    {
        // The endpoint id becomes the binding's uuid, its displayname the range's alpha text, and
        // the value nested inside the chain is the binding's position.
        var binding = XElement.Parse("<property><name>labels</name><value><binding><endpoint id=\"e1\" displayname=\"Sheet1!$A$1:$A$4\"><chain><array><property><object><property id=\"properties\"><array><property><object><property id=\"value\"><value>8.0000000000</value></property></object></property></array></property></object></property></array></chain></endpoint></binding></value></property>");
        var parsed = Helper.InitialBindingProperties(binding);
        Assert.Equal(("e1", "Sheet1!$A$1:$A$4"), (parsed.uuid, parsed.range.alpha));
        // The position 8.0000000000 comes back as the integer 8.
        Assert.Equal(8, Helper.RangePosition(binding));
        // a chain without an array, without a properties child, or without a value child has no position
        foreach (var chain in new[] { "", "<array><property><object/></property></array>", "<array><property><object><property id=\"properties\"><array><property><object/></property></array></property></object></property></array>" })
        {
            // Each of the three incomplete chains gives -1, the result for no position.
            Assert.Equal(-1, Helper.RangePosition(XElement.Parse("<property><value><binding><endpoint id=\"e3\" displayname=\"Sheet1!$A$1\"><chain>" + chain + "</chain></endpoint></binding></value></property>")));
        }
        // An empty displayname leaves the uuid null, even though the endpoint has an id.
        Assert.Null(Helper.InitialBindingProperties(XElement.Parse("<property><value><binding><endpoint id=\"e2\" displayname=\"\"/></binding></value></property>")).uuid);
    }
}
