/*
 * Drives the OpenXml import and export routes with workbook files from the Data folder and checks
 * the JSON they answer. The tests cover an export round trip, the error codes and the controller's
 * static cell-reference helpers. Import posts a file path and returns the raw body, and Sheet
 * picks a worksheet out of the parsed book, so every test reads cells the same way.
 */
using CyleRia.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRia.Tests;

public class OpenXmlTests : IClassFixture<ServerFactory>
{
    private readonly ServerFactory server;

    public OpenXmlTests(ServerFactory server) => this.server = server;

    private async Task<string> Import(string path)
    {
        var response = await server.CreateClient().PostAsync("/api/OpenXml/import/path", new FormUrlEncodedContent(new Dictionary<string, string> { ["excelPath"] = path }));
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Worksheets sit under workbook.worksheets[index].worksheetPart.worksheet, with index counting
    /// from zero in sheet order.
    /// </summary>
    private static JToken Sheet(JObject book, int index) => book["workbook"]["worksheets"][index]["worksheetPart"]["worksheet"];

    [Fact]
    public async Task ImportAnswersCellsStylesNamesAndSharedFormulasPerCell()
    {
        var book = JObject.Parse(await Import(Path.GetFullPath("Data/book.xlsx")));
        Assert.Equal(new[] { "Item", "Price", "Rich text" }, book["sharedStringTablePart"]["sharedStringTable"].ToObject<string[]>());
        Assert.Equal(1, (int)book["workbook"]["workbookView"]["activeTab"]);
        Assert.Equal("Data!$B$2:$B$4", (string)book["workbook"]["definedNames"][0]["refersTo"]);

        var stylesheet = book["workbookStylesPart"]["stylesheet"];
        Assert.True((bool)stylesheet["fonts"][1]["b"]);
        Assert.Equal("FFFFFF00", (string)stylesheet["fills"][2]["fgColor"]["rgb"]);
        Assert.Equal("Thin", (string)stylesheet["borders"][1]["left"]["style"]);
        Assert.Equal("Center", (string)stylesheet["cellXfs"][1]["alignment"]["horizontal"]);

        var data = Sheet(book, 0);
        Assert.Equal("A5:B5", (string)data["mergeCells"][0]);
        Assert.Equal(20.5, (double)data["columns"][0]["width"]);
        Assert.Equal("C3", (string)data["sheetView"]["selection"]["activeCell"]);
        var rows = data["sheetData"]["rows"];
        // Rows and cells are keyed by their one-based index as strings, not by A1 references, so
        // row 1 cell 1 is A1.
        Assert.Equal("SharedString", (string)rows["1"]["cells"]["1"]["t"]);
        Assert.Equal("2.5", (string)rows["2"]["cells"]["2"]["v"]);
        Assert.Equal("SUM(B2:B4)", (string)rows["2"]["cells"]["4"]["f"]);
        // Shared formulas come back written out per cell. Relative references shift with the row,
        // so A2*B2 in row 2 becomes A4*B4 in row 4, while $B$2 stays fixed.
        Assert.Equal("A2*B2+$B$2", (string)rows["2"]["cells"]["3"]["f"]);
        Assert.Equal("A4*B4+$B$2", (string)rows["4"]["cells"]["3"]["f"]);
        // A formula that points to another sheet keeps the sheet-name prefix.
        Assert.Equal("Data!B2*2", (string)Sheet(book, 1)["sheetData"]["rows"]["1"]["cells"]["1"]["f"]);
    }

    [Fact]
    public async Task ExportedWorkbookImportsBackWithTheSameCellsAndStyles()
    {
        string json = await Import(Path.GetFullPath("Data/book.xlsx"));
        string folder = Directory.CreateTempSubdirectory("export").FullName;
        var answer = await server.PostForm("/api/OpenXml/export/excel", ("data", json), ("fileName", "copy"), ("filePath", folder));
        Assert.Equal(200, (int)answer["status"]);

        JObject before = JObject.Parse(json), after = JObject.Parse(await Import(Path.Combine(folder, "copy.xlsx")));
        // The exported file is imported again and compared part by part with DeepEquals, which
        // needs the same structure and values, not just the same text.
        Assert.True(JToken.DeepEquals(Sheet(before, 0)["sheetData"], Sheet(after, 0)["sheetData"]));
        Assert.True(JToken.DeepEquals(Sheet(before, 1)["sheetData"], Sheet(after, 1)["sheetData"]));
        Assert.True(JToken.DeepEquals(Sheet(before, 1)["sheetView"]["selection"], Sheet(after, 1)["sheetView"]["selection"]));
        Assert.True(JToken.DeepEquals(before["sharedStringTablePart"], after["sharedStringTablePart"]));
        Assert.True(JToken.DeepEquals(before["workbook"]["definedNames"], after["workbook"]["definedNames"]));
        foreach (var part in new[] { "fonts", "fills", "borders", "cellXfs", "numFmts" })
        {
            // The part name is the assertion message, so a failure names the stylesheet section
            // that differs.
            Assert.True(JToken.DeepEquals(before["workbookStylesPart"]["stylesheet"][part], after["workbookStylesPart"]["stylesheet"][part]), part);
        }
    }

    [Fact]
    public async Task WorkbookWithoutItsOptionalPartsImportsAndExports()
    {
        // plain.xlsx has no styles, book view, sheet view, dimension or format properties, and its row and cells no references
        string json = await Import(Path.GetFullPath("Data/plain.xlsx"));
        var cells = Sheet(JObject.Parse(json), 0)["sheetData"]["rows"]["1"]["cells"];
        // Even without cell references, the cells are still keyed by position, 1 and 2.
        Assert.Equal(("1", "2"), ((string)cells["1"]["v"], (string)cells["2"]["v"]));

        string folder = Directory.CreateTempSubdirectory("export").FullName;
        var answer = await server.PostForm("/api/OpenXml/export/excel", ("data", json), ("fileName", "plain"), ("filePath", folder));
        Assert.Equal(200, (int)answer["status"]);
        cells = Sheet(JObject.Parse(await Import(Path.Combine(folder, "plain.xlsx"))), 0)["sheetData"]["rows"]["1"]["cells"];
        // After export, each cell carries a reference built from its position, A1 and B1.
        Assert.Equal(("A1", "1", "B1", "2"), ((string)cells["1"]["r"], (string)cells["1"]["v"], (string)cells["2"]["r"], (string)cells["2"]["v"]));
    }

    [Fact]
    public async Task MissingWorkbookAndBrokenJsonAnswerTheirErrorCodes()
    {
        // A path that does not exist answers status 961, and export data that is not valid JSON
        // answers 963.
        Assert.Equal(961, (int)JObject.Parse(await Import("/nowhere/missing.xlsx"))["status"]);
        Assert.Equal(963, (int)(await server.PostForm("/api/OpenXml/export/excel", ("data", "{broken"), ("fileName", "x"), ("filePath", Path.GetTempPath())))["status"]);
    }

    [Fact]
    public void CellReferencesKeepTheirAbsolutePartsAndIndexes()
    {
        var cellRef = OpenXmlController.GetCellRef("$AB12");
        // AB is 1×26+2 = 28. The $ before the column marks it absolute, and the row, with no $,
        // stays relative.
        Assert.Equal((28, true, 12, false), (cellRef.col.index, cellRef.col.isAbsolute, cellRef.row.index, cellRef.row.isAbsolute));
        // Column letters are read without regard to case, so aa is 27.
        Assert.Equal(27, OpenXmlController.GetColumnIndex("aa3"));
        // AAA is 26×26 + 26 + 1 = 703, one past ZZ at 702.
        Assert.Equal(703, OpenXmlController.GetColumnIndex("AAA1"));
        Assert.Equal("$AB$12", OpenXmlController.GetReferenceFromIndex(12, 28, true, true));
        Assert.Equal("Z", OpenXmlController.GetReferenceFromIndex(5, 26, hasRow: false));
        // A negative row gives the #REF! error text instead of a reference.
        Assert.Equal("#REF!", OpenXmlController.GetReferenceFromIndex(-1, 3));
    }
}
