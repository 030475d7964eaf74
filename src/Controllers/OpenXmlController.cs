/*
 * Converts spreadsheet packages to and from a JSON model built from ss-prefixed classes. The
 * import action copies a workbook from a server path into a temp folder. OpenXmlToDravatoJson then
 * walks its shared strings, stylesheet, workbook view, defined names and sheets, handing each
 * element to an Extract helper that copies its attributes into a model object, and serializes the
 * result with nulls left out. During that walk each sheet owns a shared-formula dictionary that
 * ExtractRow passes to ExtractCell, so later cells can re-base a formula recorded on an earlier
 * cell. The export action deserializes the model and writes an xlsx file again.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations.Schema;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CyleRia.Classes;
using Microsoft.EntityFrameworkCore;

namespace CyleRia.Controllers
{
    /// <summary>
    /// The [controller] token makes the actions resolve under api/OpenXml, for example POST
    /// api/OpenXml/import/path and POST api/OpenXml/export/excel.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class OpenXmlController : SquirrelController
    {
        // --------------------------------------------------------------------------------------------------
        [HttpPost("import/path")]
        public async Task<IActionResult> ImportFromPath()
        {
            // Reads a workbook named by a server-side path and returns its JSON model as the
            // response body; any exception is passed to HandleException with code 961.
            try
            {
                string excelPath;                
                // The body is read as raw text and parsed as a URL-encoded query string, so the
                // caller posts form-style text such as excelPath=... rather than JSON.
                using (StreamReader reader = new StreamReader(Request.Body))
                {
                    var _data = await reader.ReadToEndAsync();
                    var _queryParams = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(_data);
                    // A missing key gives an empty StringValues, which converts to a null string.
                    excelPath = _queryParams["excelPath"];
                }
                // Only the file name is kept, so the copy lands directly inside the new temp
                // folder and the conversion reads that copy rather than the file at excelPath.
                var fileName = Path.GetFileName(excelPath);
                var tempFolder = Shared.generateTempFolder();
                var tempFilePath = Path.Combine(tempFolder, fileName);
                System.IO.File.Copy(excelPath, tempFilePath);
                string dravatoJson = "";
                // FileMode.Open without an access argument opens for read and write, but the
                // converter opens the package read-only, so the copy is not changed.
                using (FileStream fileStream = System.IO.File.Open(tempFilePath, FileMode.Open))
                {
                    dravatoJson = OpenXmlToDravatoJson(fileStream);
                }
                // The recursive delete removes the copied workbook with its folder; the stream is
                // already disposed at this point, so the file is no longer held open.
                System.IO.Directory.Delete(tempFolder, true);
                // Ok with a string returns the JSON text itself as the body.
                return Ok(dravatoJson);
            }
            catch (Exception ex)
            {
                return HandleException(961, ex, true);
            }
        }
        // --------------------------------------------------------------------------------------------------
        public static string OpenXmlToDravatoJson(System.IO.Stream stream)
        {
            // Builds the model root with an empty workbook, an empty shared-string list and an
            // empty stylesheet before the package is opened, so these containers appear in the
            // JSON even for a workbook with no shared-string or styles part. Collections inside
            // them are created only when the matching package element exists, so absent elements
            // stay null and drop out of the JSON.
            var workbookPart = new ssOpenXmlWorkbookPart();
            workbookPart.workbook = new ssOpenXmlWorkbook();
            workbookPart.sharedStringTablePart = new ssOpenXmlSharedStringTablePart();
            workbookPart.sharedStringTablePart.sharedStringTable = new List<string>();
            workbookPart.workbookStylesPart = new ssOpenXmlWorkbookStylesPart();
            workbookPart.workbookStylesPart.stylesheet = new ssOpenXmlStylesheet();

            try
            {
                // Opened read-only (false), so nothing is written back to the stream; the using
                // block closes the package before serialization starts.
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, false))
                {
                    // open shared string table
                    SharedStringTablePart? sharedStringTablePart = document.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    // Items are appended in document order, so a cell whose type is SharedString
                    // and whose value is 3 refers to the fourth string in this list.
                    SharedStringTable? sharedStringTableElement = sharedStringTablePart?.SharedStringTable;
                    if (sharedStringTableElement != null)
                    {
                        foreach (SharedStringItem sharedStringItem in sharedStringTableElement.Elements<SharedStringItem>())
                        {
                            string text = "";
                            Text? textElement = sharedStringItem.GetFirstChild<Text>();
                            // A plain item has a Text child and is taken as it is. A rich-text
                            // item has Run elements instead; their texts are joined and the run
                            // formatting is dropped, so runs "Net " and "total" become "Net
                            // total".
                            if (textElement != null)
                            {
                                text += textElement.Text;
                            }
                            else
                            {
                                foreach (Run runElement in sharedStringItem.Elements<Run>())
                                {
                                    Text? runTextElement = runElement.GetFirstChild<Text>();
                                    if (runTextElement != null)
                                    {
                                        text += runTextElement.Text;
                                    }
                                }
                            }
                            // An item with neither text nor runs still adds an empty string, which
                            // keeps list positions aligned with shared-string indices.
                            workbookPart.sharedStringTablePart.sharedStringTable.Add(text);
                        }
                    }
                    // open styles
                    var stylesPart = document.WorkbookPart.GetPartsOfType<WorkbookStylesPart>().FirstOrDefault();
                    // Each stylesheet collection is copied in document order into a list whose
                    // positions match the zero-based ids used elsewhere, such as fontId and fillId
                    // in cell formats and the s index on rows and cells.
                    var stylesheet = stylesPart?.Stylesheet;
                    if (stylesheet != null)
                    {
                        if (stylesheet.NumberingFormats != null)
                        {
                            // Custom number formats keep their numFmtId, because cell formats
                            // refer to them by that id and not by list position.
                            workbookPart.workbookStylesPart.stylesheet.numFmts = new List<ssOpenXmlNumFmt>();
                            foreach (NumberingFormat numFmt in stylesheet.NumberingFormats.Elements<NumberingFormat>())
                            {
                                ssOpenXmlNumFmt xNumFmt = ExtractNumFmt(numFmt);
                                workbookPart.workbookStylesPart.stylesheet.numFmts.Add(xNumFmt);
                            }
                        }
                        // Fonts, fills and borders are plain lists whose positions are the fontId,
                        // fillId and borderId values read from cell formats.
                        if (stylesheet.Fonts != null)
                        {
                            workbookPart.workbookStylesPart.stylesheet.fonts = new List<ssOpenXmlFont>();
                            foreach (Font font in stylesheet.Fonts.Elements<Font>())
                            {
                                ssOpenXmlFont xFont = ExtractFont(font);
                                workbookPart.workbookStylesPart.stylesheet.fonts.Add(xFont);
                            }
                        }
                        if (stylesheet.Fills != null)
                        {
                            workbookPart.workbookStylesPart.stylesheet.fills = new List<ssOpenXmlFill>();
                            foreach (Fill fill in stylesheet.Fills.Elements<Fill>())
                            {
                                ssOpenXmlFill xFill = ExtractFill(fill);
                                workbookPart.workbookStylesPart.stylesheet.fills.Add(xFill);
                            }
                        }
                        if (stylesheet.Borders != null)
                        {
                            workbookPart.workbookStylesPart.stylesheet.borders = new List<ssOpenXmlBorder>();
                            foreach (Border border in stylesheet.Borders.Elements<Border>())
                            {
                                ssOpenXmlBorder xBorder = ExtractBorder(border);
                                workbookPart.workbookStylesPart.stylesheet.borders.Add(xBorder);
                            }
                        }
                        if (stylesheet.CellStyleFormats != null)
                        {
                            // cellStyleXfs holds the master formats that cellXfs entries point to
                            // through fmtId; both lists use the same extractor.
                            workbookPart.workbookStylesPart.stylesheet.cellStyleXfs = new List<ssOpenXmlCellFormat>();
                            foreach (CellFormat cellFormat in stylesheet.CellStyleFormats.Elements<CellFormat>())
                            {
                                ssOpenXmlCellFormat xCellFormat = ExtractCellFormat(cellFormat);
                                workbookPart.workbookStylesPart.stylesheet.cellStyleXfs.Add(xCellFormat);
                            }
                        }
                        if (stylesheet.CellFormats != null)
                        {
                            // cellXfs is the list that the s attribute of rows and cells indexes,
                            // so its order must be kept.
                            workbookPart.workbookStylesPart.stylesheet.cellXfs = new List<ssOpenXmlCellFormat>();
                            foreach (CellFormat cellFormat in stylesheet.CellFormats.Elements<CellFormat>())
                            {
                                ssOpenXmlCellFormat xCellFormat = ExtractCellFormat(cellFormat);
                                workbookPart.workbookStylesPart.stylesheet.cellXfs.Add(xCellFormat);
                            }
                        }
                        // Named cell styles point into cellStyleXfs through their xfId.
                        if (stylesheet.CellStyles != null)
                        {
                            workbookPart.workbookStylesPart.stylesheet.cellStyles = new List<ssOpenXmlCellStyle>();
                            foreach (CellStyle cellStyle in stylesheet.CellStyles.Elements<CellStyle>())
                            {
                                ssOpenXmlCellStyle xCellStyle = ExtractCellStyle(cellStyle);
                                workbookPart.workbookStylesPart.stylesheet.cellStyles.Add(xCellStyle);
                            }
                        }
                    }

                    WorkbookPart? documentWorkbookPart = document.WorkbookPart;

                    // Only the first workbook view is read, and only its active tab, which export
                    // later uses to mark the selected sheet.
                    var bookViews = documentWorkbookPart.Workbook.GetFirstChild<BookViews>();
                    var workbookView = bookViews?.GetFirstChild<WorkbookView>();
                    if (workbookView != null)
                    {
                        workbookPart.workbook.workbookView = new ssOpenXmlWorkbookView();
                        if (workbookPart.workbook.workbookView.activeTab == null) workbookPart.workbook.workbookView.activeTab = workbookView.ActiveTab?.Value;
                    }

                    var definedNames = documentWorkbookPart.Workbook.DefinedNames;
                    if (definedNames != null)
                    {
                        workbookPart.workbook.definedNames = new List<ssOpenXmlDefinedName>();
                        // Defined names are enumerated as generic children and cast, so the
                        // DefinedNames element is expected to hold only DefinedName children.
                        foreach (var item in definedNames)
                        {
                            DefinedName definedName = (DefinedName)item;
                            ssOpenXmlDefinedName xDefinedName = ExtractDefinedName(definedName);
                            workbookPart.workbook.definedNames.Add(xDefinedName);
                        }
                    }

                    var sheets = documentWorkbookPart.Workbook.GetFirstChild<Sheets>();
                    if (sheets != null)
                    {
                        workbookPart.workbook.worksheets = new List<ssOpenXmlWorkbookSheet>();
                        // Sheets are processed in the order the workbook lists them, which is tab
                        // order; export rebuilds them in this list order and compares list
                        // positions with activeTab.
                        foreach (Sheet sheet in sheets.OfType<Sheet>())
                        {
                            // Shared formula indices are scoped to one worksheet, so the
                            // dictionary is new for each sheet and is passed to every row and cell
                            // of that sheet.
                            var sharedFormulas = new Dictionary<uint, ssOpenXmlSharedFormula>();
                            ssOpenXmlWorkbookSheet xsheet = new ssOpenXmlWorkbookSheet();
                            xsheet.name = sheet.Name;
                            xsheet.sheetId = sheet.SheetId;
                            // The state is left null when the sheet has no state attribute, and
                            // the name of the enum value is stored when it has one.
                            if (xsheet.state == null) xsheet.state = sheet.State?.Value.ToString();
                            // The sheet entry is added before its part is read, so it stays in the
                            // list even when its worksheet element is missing.
                            workbookPart.workbook.worksheets.Add(xsheet);
                            // The relationship id on the sheet leads to its part; the cast
                            // requires that part to be a worksheet.
                            var worksheetPart = (WorksheetPart)documentWorkbookPart.GetPartById(sheet.Id);
                            var worksheet = worksheetPart.Worksheet;
                            if (worksheet != null)
                            {
                                xsheet.worksheetPart = new ssOpenXmlWorksheetPart();
                                var xworksheet = new ssOpenXmlWorksheet();
                                xsheet.worksheetPart.worksheet = xworksheet;

                                var sheetDimension = worksheet.GetFirstChild<SheetDimension>();
                                if (sheetDimension != null)
                                {
                                    xworksheet.sheetDimension = new ssOpenXmlSheetDimension();
                                    // The dimension is kept as reference text, such as A1:F20.
                                    xworksheet.sheetDimension.reference = sheetDimension.Reference;
                                }

                                var sheetViews = worksheet.GetFirstChild<SheetViews>();

                                // Only the first sheet view is converted.
                                var sheetView = sheetViews?.GetFirstChild<SheetView>();
                                if (sheetView != null)
                                {
                                    var xsheetView = ExtractSheetView(sheetView);
                                    xworksheet.sheetView = xsheetView;
                                }

                                var sheetFormatPr = worksheet.GetFirstChild<SheetFormatProperties>();
                                if (sheetFormatPr != null)
                                {
                                    var xsheetFormatPr = ExtractSheetFormatPr(sheetFormatPr);
                                    xworksheet.sheetFormatPr = xsheetFormatPr;
                                }

                                var columns = worksheet.GetFirstChild<Columns>();
                                if (columns != null)
                                {
                                    xworksheet.columns = new List<ssOpenXmlColumn>();
                                    // Each Column element covers a min–max span of columns that
                                    // share width and style; spans are kept as they are, not
                                    // expanded to single columns.
                                    foreach (Column column in columns.OfType<Column>())
                                    {
                                        var xColumn = ExtractColumn(column);
                                        xworksheet.columns.Add(xColumn);
                                    }
                                }

                                var mergeCells = worksheet.GetFirstChild<MergeCells>();
                                if (mergeCells != null)
                                {
                                    xworksheet.mergeCells = new List<string>();
                                    foreach (MergeCell mergeCell in mergeCells.OfType<MergeCell>())
                                    {
                                        // Merged ranges are kept as their reference text, such as
                                        // B2:D2.
                                        xworksheet.mergeCells.Add((string)mergeCell.Reference);
                                    }
                                }

                                var sheetData = worksheet.GetFirstChild<SheetData>();
                                if (sheetData != null)
                                {
                                    xworksheet.sheetData = new ssOpenXmlSheetData();
                                    xworksheet.sheetData.rows = new Dictionary<int, ssOpenXmlRow>();
                                    // Rows are keyed by their 1-based row number, so the map is
                                    // sparse and rows absent from the file have no entry.
                                    foreach (Row row in sheetData.OfType<Row>())
                                    {
                                        var xrow = ExtractRow(row, sharedFormulas);
                                        // When RowIndex is missing, the key is one more than the
                                        // largest key so far, or 1 when the map is empty; after
                                        // rows 1 and 4, an unnumbered row gets 5. Each row number
                                        // must be unique within the sheet because Dictionary.Add
                                        // takes new keys only.
                                        xworksheet.sheetData.rows.Add(row.RowIndex != null ? Convert.ToInt32(row.RowIndex.Value) : xworksheet.sheetData.rows.Keys.DefaultIfEmpty(0).Max() + 1, xrow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is written to the console and the exception is rethrown with its
                // stack trace intact, so the calling action still reports it.
                Console.WriteLine(e.Message);
                throw;
            }
            // NullValueHandling.Ignore leaves every null property out of the JSON, so only
            // attributes found in the file are written; the export side checks these properties
            // for null before using them. MissingMemberHandling affects only deserialization.
            var jsonSettings = new JsonSerializerSettings();
            jsonSettings.NullValueHandling = NullValueHandling.Ignore;
            jsonSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
            return JsonConvert.SerializeObject(workbookPart, jsonSettings);
        }
        // ------------------------------------------------------------------------------------------------
        public static CellRef GetCellRef(string cellReferenceText)
        {
            // Splits an A1-style reference into a column part and a row part, each with an index
            // and a $ flag. The regex takes an optional $ and letters for the column, then an
            // optional $ and digits for the row; "$C5" gives an absolute column 3 and a relative
            // row 5.
            CellRef cellRef = new CellRef();
            cellRef.reference = cellReferenceText;
            Regex regex = new Regex("([$][A-Z]+|[A-Z]{0,})([$][0-9]+|[0-9]{0,})");
            var match = regex.Match(cellReferenceText);
            // This pattern always yields three groups, the whole match plus two captures, so both
            // of these checks pass and col and row objects are always created.
            if (match.Groups.Count >= 1 && match.Groups[1] != null)
            {
                string colRef = match.Groups[1].Value;
                cellRef.col = new CellRefElement();
                if (colRef.StartsWith("$"))
                {
                    colRef = colRef[1..];
                    cellRef.col.isAbsolute = true;
                }
                int colIndex = 0;
                // The letters are read as base 26 with A=1, so "AB" gives 1*26+2 = 28; the >= 'A'
                // test stops at any character below A.
                for (int i = 0; i < colRef.Length && colRef[i] >= 'A'; i++)
                {
                    colIndex = colIndex * 26 + (colRef[i] - 'A' + 1);
                }
                cellRef.col.index = colIndex;
            }
            if (match.Groups.Count >= 2 && match.Groups[2] != null)
            {
                string rowRef = match.Groups[2].Value;
                cellRef.row = new CellRefElement();
                if (rowRef.StartsWith("$"))
                {
                    rowRef = rowRef[1..];
                    cellRef.row.isAbsolute = true;
                }
                cellRef.row.index = int.Parse(rowRef);
            }
            return cellRef;
        }
        // ------------------------------------------------------------------------------------------------
        public static int GetColumnIndex(string cellReference)
        {
            // Returns the 1-based column number of the first run of letters, ignoring case, so
            // "ab12" and "$AB$12" both give 28; text with no letters gives 0.
            Regex regex = new Regex("[A-Za-z]+");
            var match = regex.Match(cellReference);
            int colIndex = 0;
            string colRef = match.Value.ToUpper();
            for (int i = 0; i < colRef.Length && colRef[i] >= 'A'; i++)
            {
                colIndex = colIndex * 26 + (colRef[i] - 'A' + 1);
            }
            return colIndex;
        }
        // ------------------------------------------------------------------------------------------------
        public static int GetRowIndex(string cellReference)
        {
            // Returns the first run of digits as the row number, so "AB12" and "$AB$12" both give
            // 12.
            Regex regex = new Regex("\\d+");
            var match = regex.Match(cellReference);
            return int.Parse(match.Value);
        }
        // ------------------------------------------------------------------------------------------------
        private static string GetExcelColumnName(int columnNumber)
        {
            // Turns a 1-based column number into letters using base 26 with no zero digit. Each
            // pass takes the last letter from (n-1) mod 26 and removes it: 28 gives remainder 1,
            // "B", then (28-1)/26 = 1 gives "A", which makes "AB". 26 gives "Z" and then stops,
            // because (26-25)/26 = 0. Zero or a negative number gives an empty string.
            string columnName = string.Empty;

            while (columnNumber > 0)
            {
                int currentLetterNumber = (columnNumber - 1) % 26;
                // 65 is the character code of A, so remainder 0 maps to A and 25 maps to Z.
                char currentLetter = Convert.ToChar(65 + currentLetterNumber);
                columnName = currentLetter + columnName;
                columnNumber = (columnNumber - currentLetterNumber) / 26;
            }

            return columnName;
        }
        // ------------------------------------------------------------------------------------------------
        public static string GetReferenceFromIndex(int row, int col, bool rowAbsolute = false, bool colAbsolute = false, bool hasRow = true, bool hasCol = true)
        {
            // Builds A1 text from a row and a column number, with optional $ markers and with
            // either part optional. A negative index gives the #REF! error text, which is what a
            // shared-formula reference shifted below zero becomes. Row 5 and column 28 with
            // rowAbsolute give "AB$5"; with hasRow false they give "AB".
            if (row < 0 || col < 0)
            {
                return "#REF!";
            }
            string rowAbs = rowAbsolute ? "$" : "";
            string colAbs = colAbsolute ? "$" : "";
            string rowRef = hasRow ? (rowAbs + row) : "";
            string colRef = hasCol ? (colAbs + GetExcelColumnName(col)) : "";
            return colRef + rowRef;
        }
        // ------------------------------------------------------------------------------------------------
        public static ssOpenXmlColor ExtractColor(Color color)
        {
            // Each attribute is copied only when the color element has it, and absent ones stay
            // null and drop out of the JSON; export writes back only indexed, rgb and theme.
            var xcolor = new ssOpenXmlColor();
            if (xcolor.auto == null) xcolor.auto = color.Auto?.Value;
            if (xcolor.indexed == null) xcolor.indexed = color.Indexed?.Value;
            if (xcolor.rgb == null) xcolor.rgb = color.Rgb?.Value;
            if (xcolor.theme == null) xcolor.theme = color.Theme?.Value;
            if (xcolor.tint == null) xcolor.tint = color.Tint?.Value;
            return xcolor;
        }
        // ------------------------------------------------------------------------------------------------
        public static ssOpenXmlColor ExtractForegroundColor(ForegroundColor color)
        {
            // Performs the same copy as ExtractColor for the pattern foreground color, which is a
            // separate OpenXML type with the same attributes.
            var xcolor = new ssOpenXmlColor();
            if (xcolor.auto == null) xcolor.auto = color.Auto?.Value;
            if (xcolor.indexed == null) xcolor.indexed = color.Indexed?.Value;
            if (xcolor.rgb == null) xcolor.rgb = color.Rgb?.Value;
            if (xcolor.theme == null) xcolor.theme = color.Theme?.Value;
            if (xcolor.tint == null) xcolor.tint = color.Tint?.Value;
            return xcolor;
        }
        // ------------------------------------------------------------------------------------------------
        public static ssOpenXmlColor ExtractBackgroundColor(BackgroundColor color)
        {
            // Performs the same copy for the pattern background color element.
            var xcolor = new ssOpenXmlColor();
            if (xcolor.auto == null) xcolor.auto = color.Auto?.Value;
            if (xcolor.indexed == null) xcolor.indexed = color.Indexed?.Value;
            if (xcolor.rgb == null) xcolor.rgb = color.Rgb?.Value;
            if (xcolor.theme == null) xcolor.theme = color.Theme?.Value;
            if (xcolor.tint == null) xcolor.tint = color.Tint?.Value;
            return xcolor;
        }
        // ------------------------------------------------------------------------------------------------
        public static ssOpenXmlNumFmt ExtractNumFmt(NumberingFormat numFmt)
        {
            // Keeps the id and the format code; export writes both back, and the code only when it
            // is present.
            var xnumFmt = new ssOpenXmlNumFmt();
            xnumFmt.numFmtId = numFmt.NumberFormatId;
            xnumFmt.formatCode = numFmt.FormatCode;
            return xnumFmt;
        }
        /// <summary>
        /// Bold and italic become true whenever their element is present, without reading its val.
        /// An underline element with no val is read as single underline; otherwise the name of its
        /// value is kept. Name and size are copied as given, and the color goes through
        /// ExtractColor.
        /// </summary>
        public static ssOpenXmlFont ExtractFont(Font font)
        {
            var xfont = new ssOpenXmlFont();
            if (xfont.name == null) xfont.name = font.FontName?.Val;
            if (font.FontSize != null) { if (xfont.sz == null) xfont.sz = font.FontSize?.Val; }
            if (font.Bold != null) { xfont.b = true; }
            if (font.Italic != null) { xfont.i = true; };
            if (font.Underline != null) { if (font.Underline.Val == null) { xfont.u = UnderlineValues.Single.ToString(); } else { if (xfont.u == null) xfont.u = font.Underline.Val.ToString(); } }
            if (font.Color != null) xfont.color = ExtractColor(font.Color);
            return xfont;
        }
        /// <summary>
        /// A fill holds either a gradient or a pattern as its first child. A gradient gets type
        /// "Gradient" and its stop colors in order, without stop positions; a pattern keeps its
        /// pattern type name and its two colors. Any other first child, or none, leaves every field
        /// null.
        /// </summary>
        public static ssOpenXmlFill ExtractFill(Fill fill)
        {
            var xfill = new ssOpenXmlFill();
            var firstChild = fill.FirstChild;
            if (firstChild is GradientFill) {
                xfill.type = "Gradient";
                xfill.stops = new List<ssOpenXmlColor>();
                foreach (var item in firstChild.OfType<GradientStop>())
                {
                    var xstop = ExtractColor(item.Color);
                    xfill.stops.Add(xstop);
                }
            }
            else if (firstChild is PatternFill) 
            {
                PatternFill patternFill = (PatternFill)firstChild;
                xfill.type = patternFill.PatternType?.Value.ToString();
                if (patternFill.ForegroundColor != null) xfill.fgColor = ExtractForegroundColor(patternFill.ForegroundColor);
                if (patternFill.BackgroundColor != null) xfill.bgColor = ExtractBackgroundColor(patternFill.BackgroundColor);
            }
            return xfill;
        }
        /// <summary>
        /// Each of the four sides is converted only when it is present, keeping the name of its
        /// style value and its color.
        /// </summary>
        public static ssOpenXmlBorder ExtractBorder(Border border)
        {
            var xborder = new ssOpenXmlBorder();
            if (border.TopBorder != null)
            {
                var xborderStyle = new ssOpenXmlBorderStyle();
                if (xborderStyle.style == null) xborderStyle.style = border.TopBorder.Style?.Value.ToString();
                if (border.TopBorder.Color != null) xborderStyle.color = ExtractColor(border.TopBorder.Color);
                xborder.top = xborderStyle;
            }
            if (border.BottomBorder != null)
            {
                var xborderStyle = new ssOpenXmlBorderStyle();
                if (xborderStyle.style == null) xborderStyle.style = border.BottomBorder.Style?.Value.ToString();
                if (border.BottomBorder.Color != null) xborderStyle.color = ExtractColor(border.BottomBorder.Color);
                xborder.bottom = xborderStyle;
            }
            if (border.LeftBorder != null)
            {
                var xborderStyle = new ssOpenXmlBorderStyle();
                if (xborderStyle.style == null) xborderStyle.style = border.LeftBorder.Style?.Value.ToString();
                if (border.LeftBorder.Color != null) xborderStyle.color = ExtractColor(border.LeftBorder.Color);
                xborder.left = xborderStyle;
            }
            if (border.RightBorder != null)
            {
                var xborderStyle = new ssOpenXmlBorderStyle();
                if (xborderStyle.style == null) xborderStyle.style = border.RightBorder.Style?.Value.ToString();
                if (border.RightBorder.Color != null) xborderStyle.color = ExtractColor(border.RightBorder.Color);
                xborder.right = xborderStyle;
            }
            return xborder;
        }
        /// <summary>
        /// Copies the ids that link this format to the font, fill, border and number-format lists,
        /// the fmtId of its master format, the apply flags and quotePrefix. Alignment keeps only
        /// horizontal, vertical and wrap text, with the enum values stored as names.
        /// </summary>
        public static ssOpenXmlCellFormat ExtractCellFormat(CellFormat cellFormat)
        {
            var xcellFormat = new ssOpenXmlCellFormat();
            if (xcellFormat.fillId == null) xcellFormat.fillId = cellFormat.FillId?.Value;
            if (xcellFormat.fontId == null) xcellFormat.fontId = cellFormat.FontId?.Value;
            if (xcellFormat.borderId == null) xcellFormat.borderId = cellFormat.BorderId?.Value;
            if (xcellFormat.numFmtId == null) xcellFormat.numFmtId = cellFormat.NumberFormatId?.Value;
            if (xcellFormat.fmtId == null) xcellFormat.fmtId = cellFormat.FormatId?.Value;
            if (xcellFormat.applyFill == null) xcellFormat.applyFill = cellFormat.ApplyFill?.Value;
            if (xcellFormat.applyFont == null) xcellFormat.applyFont = cellFormat.ApplyFont?.Value;
            if (xcellFormat.applyBorder == null) xcellFormat.applyBorder = cellFormat.ApplyBorder?.Value;
            if (xcellFormat.applyAlignment == null) xcellFormat.applyAlignment = cellFormat.ApplyAlignment?.Value;
            if (xcellFormat.applyNumberFormat == null) xcellFormat.applyNumberFormat = cellFormat.ApplyNumberFormat?.Value;
            if (xcellFormat.quotePrefix == null) xcellFormat.quotePrefix = cellFormat.QuotePrefix?.Value;
            if (cellFormat.Alignment != null) { var xalignment = new ssOpenXmlAlignment();
                if (xalignment.horizontal == null) xalignment.horizontal = cellFormat.Alignment.Horizontal?.Value.ToString();
                if (xalignment.vertical == null) xalignment.vertical = cellFormat.Alignment.Vertical?.Value.ToString();
                if (xalignment.wrapText == null) xalignment.wrapText = cellFormat.Alignment.WrapText?.Value;
                xcellFormat.alignment = xalignment;
            }
            return xcellFormat;
        }
        /// <summary>
        /// Copies a named style; xfId is its index into cellStyleXfs, and the other attributes stay
        /// null when absent.
        /// </summary>
        public static ssOpenXmlCellStyle ExtractCellStyle(CellStyle cellStyle)
        {
            var xcellStyle = new ssOpenXmlCellStyle();
            if (xcellStyle.name == null) xcellStyle.name = cellStyle.Name?.Value;
            if (xcellStyle.xfId == null) xcellStyle.xfId = cellStyle.FormatId?.Value;
            if (xcellStyle.builtinId == null) xcellStyle.builtinId = cellStyle.BuiltinId?.Value;
            if (xcellStyle.customBuiltin == null) xcellStyle.customBuiltin = cellStyle.CustomBuiltin?.Value;
            if (xcellStyle.hidden == null) xcellStyle.hidden = cellStyle.Hidden?.Value;
            return xcellStyle;
        }
        /// <summary>
        /// refersTo is the element's text, a formula such as a sheet-qualified range; localSheetId
        /// is present only for a name scoped to one sheet and gives that sheet's zero-based
        /// position.
        /// </summary>
        public static ssOpenXmlDefinedName ExtractDefinedName(DefinedName definedName)
        {
            var xdefinedName = new ssOpenXmlDefinedName();
            xdefinedName.name = definedName.Name;
            if (xdefinedName.localSheetId == null) xdefinedName.localSheetId = definedName.LocalSheetId?.Value;
            if (xdefinedName.refersTo == null) xdefinedName.refersTo = definedName.Text;
            return xdefinedName;
        }
        /// <summary>
        /// With a pane, such as frozen rows, the top-left cell is taken from the pane; otherwise it
        /// is taken from the view. Only the first Selection is read: its active cell, each range of
        /// its sqref list, and the index of the active range.
        /// </summary>
        public static ssOpenXmlSheetView ExtractSheetView(SheetView sheetView)
        {
            var xsheetView = new ssOpenXmlSheetView();
            var pane = sheetView.GetFirstChild<Pane>();
            if (pane != null)
            {
                if (xsheetView.topLeftCell == null) xsheetView.topLeftCell = pane.TopLeftCell?.Value;
            }
            else
            {
                if (xsheetView.topLeftCell == null) xsheetView.topLeftCell = sheetView.TopLeftCell?.Value;
            }
            var selection = sheetView.GetFirstChild<Selection>();
            if (selection != null)
            {
                xsheetView.selection = new ssOpenXmlSelection();
                if (xsheetView.selection.activeCell == null) xsheetView.selection.activeCell = selection.ActiveCell?.Value;
                xsheetView.selection.sqRef = new List<string>();
                if (selection.SequenceOfReferences != null)
                {
                    // sqref is a space-separated list in the file, and each range becomes its own
                    // entry here.
                    foreach (var refItem in selection.SequenceOfReferences.OfType<StringValue>())
                    {
                        xsheetView.selection.sqRef.Add(refItem);
                    }
                }
                if (xsheetView.selection.activeCellId == null) xsheetView.selection.activeCellId = selection.ActiveCellId?.Value;
            }
            return xsheetView;
        }
        /// <summary>
        /// DefaultRowHeight is read without a null check, so the element must carry that attribute;
        /// the other three stay null when absent.
        /// </summary>
        public static ssOpenXmlSheetFormatProperties ExtractSheetFormatPr(SheetFormatProperties sheetFormatProperties)
        {
            var xsheetFormatPr = new ssOpenXmlSheetFormatProperties();
            xsheetFormatPr.defaultRowHeight = sheetFormatProperties.DefaultRowHeight.Value;
            if (xsheetFormatPr.baseColumnWidth == null) xsheetFormatPr.baseColumnWidth = sheetFormatProperties.BaseColumnWidth?.Value;
            if (xsheetFormatPr.customHeight == null) xsheetFormatPr.customHeight = sheetFormatProperties.CustomHeight?.Value;
            if (xsheetFormatPr.defaultColumnWidth == null) xsheetFormatPr.defaultColumnWidth = sheetFormatProperties.DefaultColumnWidth?.Value;
            return xsheetFormatPr;
        }
        /// <summary>
        /// Min and Max are read without null checks, so both attributes are required; they bound
        /// the 1-based column span this entry covers.
        /// </summary>
        public static ssOpenXmlColumn ExtractColumn(Column column)
        {
            var xcolumn = new ssOpenXmlColumn();
            xcolumn.max = column.Max.Value;
            xcolumn.min = column.Min.Value;
            if (xcolumn.bestFit == null) xcolumn.bestFit = column.BestFit?.Value;
            if (xcolumn.customWidth == null) xcolumn.customWidth = column.CustomWidth?.Value;
            if (xcolumn.hidden == null) xcolumn.hidden = column.Hidden?.Value;
            if (xcolumn.style == null) xcolumn.style = column.Style?.Value;
            if (xcolumn.width == null) xcolumn.width = column.Width?.Value;
            return xcolumn;
        }
        /// <summary>
        /// Copies the row attributes and then converts each cell with the sheet's shared-formula
        /// dictionary. Cells are handled in document order, so a cell that uses a shared formula
        /// finds its master only when the master came earlier in the sheet.
        /// </summary>
        public static ssOpenXmlRow ExtractRow(Row row, Dictionary<uint, ssOpenXmlSharedFormula> sharedFormulas)
        {
            var xrow = new ssOpenXmlRow();
            if (xrow.customHeight == null) xrow.customHeight = row.CustomHeight?.Value;
            if (xrow.customFormat == null) xrow.customFormat = row.CustomFormat?.Value;
            if (xrow.ht == null) xrow.ht = row.Height?.Value;
            if (xrow.s == null) xrow.s = row.StyleIndex?.Value;
            if (xrow.hidden == null) xrow.hidden = row.Hidden?.Value;
            xrow.spans = new List<string>();
            // spans holds hints such as "1:5"; the list is created even when empty, so every row
            // serializes a spans array.
            if (row.Spans != null)
            {
                foreach (var span in row.Spans.OfType<StringValue>())
                {
                    xrow.spans.Add(span.Value);
                }
            }
            xrow.cells = new Dictionary<int, ssOpenXmlCell>();
            foreach (Cell cell in row.OfType<Cell>())
            {
                var xcell = ExtractCell(cell, sharedFormulas);
                // Cells are keyed by the 1-based column number from their reference, so "C7" gives
                // 3; a cell with no reference takes one more than the largest key so far, and each
                // column number must be unique within the row.
                int colIndex = cell.CellReference != null ? GetColumnIndex(cell.CellReference.Value) : xrow.cells.Keys.DefaultIfEmpty(0).Max() + 1;
                xrow.cells.Add(colIndex, xcell);
            }
            return xrow;
        }
        /// <summary>
        /// Copies the cell's reference, type name, style index, value and formula text, then may
        /// rewrite the formula in two steps before returning the cell.
        /// </summary>
        private static ssOpenXmlCell ExtractCell(Cell cell, Dictionary<uint, ssOpenXmlSharedFormula> sharedFormulas)
        {
            var xcell = new ssOpenXmlCell();
            if (xcell.r == null) xcell.r = cell.CellReference?.Value;
            // The type is stored as the enum member's name, for example SharedString; export
            // parses it back with Enum.Parse, so these names must survive the round trip
            // unchanged.
            if (xcell.t == null) xcell.t = cell.DataType?.Value.ToString();
            if (xcell.si == null) xcell.si = cell.StyleIndex?.Value;
            // For a shared-string cell, v is the index into the shared-string list, not the text.
            if (xcell.v == null) xcell.v = cell.CellValue?.Text;
            if (xcell.f == null) xcell.f = cell.CellFormula?.Text;

            // An explicit formula is parsed with XLParser and rebuilt by joining its token texts.
            // Function tokens lose the _xlfn. and _xludf. prefixes used in the file format, so
            // "_xlfn.XLOOKUP(" becomes "XLOOKUP("; all other tokens are copied unchanged.
            if (xcell.f != null && xcell.f != "")
            {
                var formulaTree = XLParser.ExcelFormulaParser.ParseToTree(xcell.f);
                var formulaTreeTokens = formulaTree.Tokens;
                var tokenFormula = "";
                foreach (var token in formulaTreeTokens)
                {
                    var text = token.Text;
                    var name = token.Terminal.Name;
                    if (name == "UDFToken")
                    {
                        text = text.Replace("_xlfn.", "");
                        text = text.Replace("_xludf.", "");
                    }
                    tokenFormula += text;
                }
                xcell.f = tokenFormula;
            }

            // The formula is read again from the cell, so a master registered below keeps its text
            // as stored in the file, not the prefix-stripped xcell.f.
            string? cellFormula = cell.CellFormula?.Text;
            EnumValue<CellFormulaValues>? cellFormulaType = cell.CellFormula?.FormulaType;
            UInt32Value? cellFormulaSharedIndex = cell.CellFormula?.SharedIndex;
            string? cellReferenceValue = cell.CellReference?.Value;
            // A shared formula is stored once on its master cell, with formula text and a shared
            // index; the other cells of the group have the same index and empty text. The type
            // check compares the string form of the enum value with "shared".
            if (cellFormulaType != null && cellFormulaSharedIndex != null && (string)cellFormulaType == "shared")
            {
                if (cellFormula != null && cellFormula != "")
                {
                    var sharedFormula = new ssOpenXmlSharedFormula()
                    {
                        formula = cellFormula,
                        reference = cellReferenceValue
                    };
                    // Registers the master under its index, with its own reference as the anchor
                    // for later offsets; each index can be registered once per sheet, because Add
                    // takes new keys only.
                    sharedFormulas.Add(cellFormulaSharedIndex, sharedFormula);
                } else
                {
                    // A cell whose master has not been seen yet keeps its empty formula text.
                    if (sharedFormulas.TryGetValue(cellFormulaSharedIndex, out ssOpenXmlSharedFormula sharedFormula))
                    {
                        var refCol = GetColumnIndex(sharedFormula.reference);
                        var refRow = GetRowIndex(sharedFormula.reference);
                        var curCol = GetColumnIndex(cellReferenceValue);
                        var curRow = GetRowIndex(cellReferenceValue);
                        // The offset is the cell's position minus the master's position, so master
                        // D2 and cell D5 give colDiff 0 and rowDiff 3.
                        var colDiff = curCol - refCol;
                        var rowDiff = curRow - refRow;
                        var formulaTree = XLParser.ExcelFormulaParser.ParseToTree(sharedFormula.formula);
                        var formulaTreeTokens = formulaTree.Tokens;
                        var tokenFormula = "";
                        foreach (var token in formulaTreeTokens)
                        {
                            var text = token.Text;
                            var name = token.Terminal.Name;
                            // Only cell-reference tokens are moved; function names, operators,
                            // constants and the other tokens keep their text.
                            if (name == "CellToken")
                            {
                                var cellRef = GetCellRef(text);
                                int tokenRowIndex = 0;
                                bool useTokenRow = false;
                                bool tokenRowAbsolute = false;
                                if (cellRef.row != null)
                                {
                                    useTokenRow = true;
                                    tokenRowIndex = cellRef.row.index;
                                    tokenRowAbsolute = cellRef.row.isAbsolute;
                                    // A relative row moves by rowDiff and an absolute row keeps
                                    // its number, so with rowDiff 3, A2 becomes A5 while A$2 stays
                                    // A$2; columns follow the same rule with colDiff.
                                    if (!tokenRowAbsolute) 
                                        tokenRowIndex += rowDiff;
                                }
                                int tokenColIndex = 0;
                                bool useTokenCol = false;
                                bool tokenColAbsolute = false;
                                if (cellRef.col != null)
                                {
                                    useTokenCol = true;
                                    tokenColIndex = cellRef.col.index;
                                    tokenColAbsolute = cellRef.col.isAbsolute;
                                    if (!tokenColAbsolute) 
                                        tokenColIndex += colDiff;
                                }
                                // Rebuilding with the same $ flags and the same parts gives the
                                // moved reference, so a master formula "A2*$B$1" at D2 becomes
                                // "A5*$B$1" for cell D5.
                                text = GetReferenceFromIndex(tokenRowIndex, tokenColIndex, tokenRowAbsolute, tokenColAbsolute, useTokenRow, useTokenCol);
                            }
                            tokenFormula += text;
                        }
                        // The result is built from the master's stored text, which is not passed
                        // through the prefix stripping used for explicit formulas.
                        xcell.f = tokenFormula;
                    }
                }
            }

            // An inline string supplies the value when the cell had no v, and the type is set to
            // String, so export writes the text into v with type str.
            if (cell.InlineString != null)
            {
                if (xcell.v == null) 
                    xcell.v = cell.InlineString?.Text?.Text;
                xcell.t = CellValues.String.ToString();
            }
            return xcell;
        }
        // ------------------------------------------------------------------------------------------------
        public static SpreadsheetDocument CreateBlankSpreadsheetWorkbook(string filepath)
        {
            // Create a spreadsheet document by supplying the filepath.
            // By default, AutoSave = true, Editable = true, and Type = xlsx.
            SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.
                Create(filepath, SpreadsheetDocumentType.Workbook);

            // Add a WorkbookPart to the document.
            WorkbookPart? workbookPart = spreadsheetDocument.AddWorkbookPart();
            // Builds a minimal workbook: one empty book view, an empty sheet list, an empty
            // shared-string table and a small stylesheet. Each part is saved, and the document is
            // returned still open, so the caller owns it and must close or dispose it.
            workbookPart.Workbook = new Workbook();

            var xbookViews = workbookPart.Workbook.AppendChild(new BookViews());
            var xworkbookView = xbookViews.AppendChild(new WorkbookView());

            // Add Sheets to the Workbook.
            Sheets? sheets = workbookPart.Workbook.
                AppendChild(new Sheets());

            // shared string table
            var sharedStringTablePart = workbookPart.AddNewPart<SharedStringTablePart>();
            sharedStringTablePart.SharedStringTable = new SharedStringTable();

            // style sheet

            var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = new Stylesheet();

            // Fonts
            Fonts fonts = new Fonts();

            // Font 0 is the default body font that cell format 0 refers to.
            fonts.Append(new Font()
            {
                FontSize = new FontSize() { Val = 11 },
                FontName = new FontName() { Val = "Calibri" },
                Color = new Color() { Theme = 1 },
                FontFamilyNumbering = new FontFamilyNumbering() { Val = 2 },
                FontScheme = new FontScheme() { Val = FontSchemeValues.Minor }
            });

            // The count attribute is set from the number of children appended, here 1.
            fonts.Count = (uint)fonts.ChildElements.Count;
            stylesPart.Stylesheet.Fonts = fonts;

            // Fills
            Fills fills = new Fills();

            // Fill ids 0 and 1 are the none and gray125 patterns, which spreadsheet files keep at
            // those two positions.
            fills.Append(new Fill()
            {
                PatternFill = new PatternFill()
                {
                    PatternType = PatternValues.None
                }
            });

            fills.Append(new Fill()
            {
                PatternFill = new PatternFill()
                {
                    PatternType = PatternValues.Gray125
                }
            });

            fills.Count = (uint)fills.ChildElements.Count;
            stylesPart.Stylesheet.Fills = fills;

            // borders

            Borders borders = new Borders();
            // The border, cell-style-format and cell-style collections are created empty.
            stylesPart.Stylesheet.Borders = borders;

            stylesPart.Stylesheet.CellStyleFormats = new CellStyleFormats();

            // cellXfs

            CellFormats cellXfs = new CellFormats();

            // Format 0 links number format 0, font 0, fill 0 and border 0, and cells with no s
            // index use it.
            cellXfs.Append(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 });

            stylesPart.Stylesheet.CellFormats = cellXfs;
            stylesPart.Stylesheet.CellStyles = new CellStyles();

            // Each root element is saved to its part before the document is returned.
            sharedStringTablePart.SharedStringTable.Save();
            stylesPart.Stylesheet.Save();
            workbookPart.Workbook.Save();

            // ----------------
            return spreadsheetDocument;
        }
        // --------------------------------------------------------------------------------------------------
        [HttpPost("export/excel")]
        public async Task<IActionResult> ExportToExcelFromSquirrel()
        {
            // Takes the JSON model produced by OpenXmlToDravatoJson from the form field data and
            // writes an xlsx file named fileName inside the folder filePath on the server. It
            // returns a status message, not the file; any exception is passed to HandleException
            // with code 963.
            try
            {
                string data;
                string fileName;
                string filePath;
                using (StreamReader reader = new StreamReader(Request.Body))
                {
                    // As in the import action, the body is parsed as URL-encoded form text, so the
                    // JSON in data must itself be URL-encoded.
                    var _data = await reader.ReadToEndAsync();
                    var _queryParams = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(_data);
                    data = _queryParams["data"];
                    fileName = _queryParams["fileName"];
                    filePath = _queryParams["filePath"];
                }
                // A name without the .xlsx ending gets it appended, so report becomes report.xlsx;
                // the check is case-sensitive, so report.XLSX becomes report.XLSX.xlsx.
                if (!fileName.EndsWith(".xlsx")) fileName = fileName + ".xlsx";
                fileName = Path.Combine(filePath, fileName);

                // The model must contain the workbook view, the definedNames list, the
                // shared-string list, the stylesheet and the worksheets, because the steps below
                // read them without null checks.
                var sourceWorkbookPart = JsonConvert.DeserializeObject<ssOpenXmlWorkbookPart>(data);

                var spreadsheetDocument = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook);

                var workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Workbook children are appended in the order the schema requires: book views,
                // then sheets, then defined names.
                var xbookViews = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new BookViews());
                var xworkbookView = xbookViews.AppendChild(new WorkbookView());
                // ActiveTab is written only for a non-zero tab, because 0 is the attribute's
                // default.
                if (sourceWorkbookPart.workbook.workbookView.activeTab != 0) xworkbookView.ActiveTab = sourceWorkbookPart.workbook.workbookView.activeTab;

                var sheets = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new Sheets());

                var xdefinedNames = spreadsheetDocument.WorkbookPart.Workbook.AppendChild(new DefinedNames());
                foreach (var definedName in sourceWorkbookPart.workbook.definedNames)
                {
                    var xdefinedName = xdefinedNames.AppendChild(new DefinedName());
                    xdefinedName.Name = definedName.name;
                    xdefinedName.Text = definedName.refersTo;
                    // localSheetId keeps a name scoped to the sheet at that zero-based position.
                    if (definedName.localSheetId != null) xdefinedName.LocalSheetId = definedName.localSheetId;
                }

                // shared string table
                var sharedStringTablePart = workbookPart.AddNewPart<SharedStringTablePart>();
                sharedStringTablePart.SharedStringTable = new SharedStringTable();

                // Strings are written back in list order, so the indices stored in cell values
                // still point to the same text; each one becomes a plain Text item.
                foreach (var sharedString in sourceWorkbookPart.sharedStringTablePart.sharedStringTable)
                {
                    sharedStringTablePart.SharedStringTable.AppendChild(new SharedStringItem(
                            new Text(sharedString)));
                }
                sharedStringTablePart.SharedStringTable.Save();

                // style sheet

                var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = new Stylesheet();

                // Each style collection is written only when the model has a non-empty list, and
                // its count attribute is set from the number of children appended.
                if (sourceWorkbookPart.workbookStylesPart.stylesheet.numFmts != null && sourceWorkbookPart.workbookStylesPart.stylesheet.numFmts.Count > 0)
                {
                    var numberingFormats = new NumberingFormats();
                    foreach (var numberingFormat in sourceWorkbookPart.workbookStylesPart.stylesheet.numFmts)
                    {
                        var xnumberingFormat = new NumberingFormat();
                        xnumberingFormat.NumberFormatId = numberingFormat.numFmtId;
                        if (numberingFormat.formatCode != null) xnumberingFormat.FormatCode = (StringValue)numberingFormat.formatCode;
                        numberingFormats.Append(xnumberingFormat);
                    }
                    numberingFormats.Count = (uint)numberingFormats.ChildElements.Count;
                    stylesPart.Stylesheet.NumberingFormats = numberingFormats;
                }

                // Fonts

                if (sourceWorkbookPart.workbookStylesPart.stylesheet.fonts != null && sourceWorkbookPart.workbookStylesPart.stylesheet.fonts.Count > 0)
                {
                    var fonts = new Fonts();
                    foreach (var font in sourceWorkbookPart.workbookStylesPart.stylesheet.fonts)
                    {
                        var xfont = new Font();

                        if (font.name != null)
                        {
                            xfont.FontName = new FontName();
                            xfont.FontName.Val = (StringValue)font.name;
                        }

                        if (font.sz != null)
                        {
                            xfont.FontSize = new FontSize();
                            xfont.FontSize.Val = font.sz;
                        }

                        if (font.b != null)
                        {
                            xfont.Bold = new Bold();
                            xfont.Bold.Val = font.b;
                        }

                        if (font.i != null)
                        {
                            xfont.Italic = new Italic();
                            xfont.Italic.Val = font.i;
                        }

                        // Any stored underline value is written as a single underline.
                        if (font.u != null)
                        {
                            xfont.Underline = new Underline();
                            xfont.Underline.Val = UnderlineValues.Single;
                        }

                        if (font.color != null)
                        {
                            xfont.Color = new DocumentFormat.OpenXml.Spreadsheet.Color();

                            // Of the color attributes, only indexed, rgb and theme are written
                            // back.
                            if (font.color.indexed != null) xfont.Color.Indexed = font.color.indexed;
                            if (font.color.rgb != null) xfont.Color.Rgb = font.color.rgb;
                            if (font.color.theme != null) xfont.Color.Theme = font.color.theme;
                        }

                        fonts.Append(xfont);
                    }
                    fonts.Count = (uint)fonts.ChildElements.Count;
                    stylesPart.Stylesheet.Fonts = fonts;
                }
                // Fills

                if (sourceWorkbookPart.workbookStylesPart.stylesheet.fills != null && sourceWorkbookPart.workbookStylesPart.stylesheet.fills.Count > 0)
                {
                    var fills = new Fills();
                    foreach (var fill in sourceWorkbookPart.workbookStylesPart.stylesheet.fills)
                    {
                        var xfill = new Fill();
                        // Every fill is written as a pattern fill. The type is parsed as a pattern
                        // name, and a name that does not parse, such as "Gradient" from a gradient
                        // fill, becomes Solid.
                        var xpatternFill = new PatternFill();

                        if (fill.type != null)
                        {
                            xpatternFill.PatternType = Enum.TryParse(fill.type, out PatternValues patternType) ? patternType : PatternValues.Solid;
                        }
                        if (fill.fgColor != null)
                        {
                            xpatternFill.ForegroundColor = new ForegroundColor();
                            if (fill.fgColor.indexed != null) xpatternFill.ForegroundColor.Indexed = fill.fgColor.indexed;
                            if (fill.fgColor.rgb != null) xpatternFill.ForegroundColor.Rgb = fill.fgColor.rgb;
                            if (fill.fgColor.theme != null) xpatternFill.ForegroundColor.Theme = fill.fgColor.theme;
                        }
                        if (fill.bgColor != null)
                        {
                            xpatternFill.BackgroundColor = new BackgroundColor();
                            if (fill.bgColor.indexed != null) xpatternFill.BackgroundColor.Indexed = fill.bgColor.indexed;
                            if (fill.bgColor.rgb != null) xpatternFill.BackgroundColor.Rgb = fill.bgColor.rgb;
                            if (fill.bgColor.theme != null) xpatternFill.BackgroundColor.Theme = fill.bgColor.theme;
                        }
                        xfill.Append(xpatternFill);
                        fills.Append(xfill);
                    }
                    fills.Count = (uint)fills.ChildElements.Count;
                    stylesPart.Stylesheet.Fills = fills;
                }
                // borders

                if (sourceWorkbookPart.workbookStylesPart.stylesheet.borders != null && sourceWorkbookPart.workbookStylesPart.stylesheet.borders.Count > 0)
                {
                    var borders = new Borders();
                    foreach (var border in sourceWorkbookPart.workbookStylesPart.stylesheet.borders)
                    {
                        var xborder = new Border();
                        if (border.top != null)
                        {
                            var xtopBorder = new TopBorder();
                            // Style names are parsed back with Enum.Parse, so they must be
                            // BorderStyleValues member names, such as Thin, as the import writes
                            // them.
                            if (border.top.style != null) xtopBorder.Style = (BorderStyleValues)Enum.Parse(typeof(BorderStyleValues), border.top.style); ;
                            if (border.top.color != null)
                            {
                                var color = border.top.color;
                                xtopBorder.Color = new DocumentFormat.OpenXml.Spreadsheet.Color();
                                if (color.indexed != null) xtopBorder.Color.Indexed = color.indexed;
                                if (color.rgb != null) xtopBorder.Color.Rgb = color.rgb;
                                if (color.theme != null) xtopBorder.Color.Theme = color.theme;
                            }
                            xborder.TopBorder = xtopBorder;
                        }
                        if (border.bottom != null)
                        {
                            var xbottomBorder = new BottomBorder();
                            if (border.bottom.style != null) xbottomBorder.Style = (BorderStyleValues)Enum.Parse(typeof(BorderStyleValues), border.bottom.style); ;
                            if (border.bottom.color != null)
                            {
                                var color = border.bottom.color;
                                xbottomBorder.Color = new DocumentFormat.OpenXml.Spreadsheet.Color();
                                if (color.indexed != null) xbottomBorder.Color.Indexed = color.indexed;
                                if (color.rgb != null) xbottomBorder.Color.Rgb = color.rgb;
                                if (color.theme != null) xbottomBorder.Color.Theme = color.theme;
                            }
                            xborder.BottomBorder = xbottomBorder;
                        }
                        if (border.left != null)
                        {
                            var xleftBorder = new LeftBorder();
                            if (border.left.style != null) xleftBorder.Style = (BorderStyleValues)Enum.Parse(typeof(BorderStyleValues), border.left.style); ;
                            if (border.left.color != null)
                            {
                                var color = border.left.color;
                                xleftBorder.Color = new DocumentFormat.OpenXml.Spreadsheet.Color();
                                if (color.indexed != null) xleftBorder.Color.Indexed = color.indexed;
                                if (color.rgb != null) xleftBorder.Color.Rgb = color.rgb;
                                if (color.theme != null) xleftBorder.Color.Theme = color.theme;
                            }
                            xborder.LeftBorder = xleftBorder;
                        }
                        if (border.right != null)
                        {
                            var xrightBorder = new RightBorder();
                            if (border.right.style != null) xrightBorder.Style = (BorderStyleValues)Enum.Parse(typeof(BorderStyleValues), border.right.style); ;
                            if (border.right.color != null)
                            {
                                var color = border.right.color;
                                xrightBorder.Color = new DocumentFormat.OpenXml.Spreadsheet.Color();
                                if (color.indexed != null) xrightBorder.Color.Indexed = color.indexed;
                                if (color.rgb != null) xrightBorder.Color.Rgb = color.rgb;
                                if (color.theme != null) xrightBorder.Color.Theme = color.theme;
                            }
                            xborder.RightBorder = xrightBorder;
                        }
                        borders.Append(xborder);
                    }
                    borders.Count = (uint)borders.ChildElements.Count;
                    stylesPart.Stylesheet.Borders = borders;
                }

                // cellXfs

                if (sourceWorkbookPart.workbookStylesPart.stylesheet.cellXfs != null && sourceWorkbookPart.workbookStylesPart.stylesheet.cellXfs.Count > 0)
                {
                    var cellXfs = new CellFormats();
                    // Cell formats are written in list order, so the s indexes on rows and cells
                    // keep pointing to the same format.
                    foreach (var cellXf in sourceWorkbookPart.workbookStylesPart.stylesheet.cellXfs)
                    {
                        var cellFormat = new CellFormat();
                        if (cellXf.numFmtId != null) cellFormat.NumberFormatId = (UInt32Value)cellXf.numFmtId;
                        // The braces after this line form a plain block that always runs; it gives
                        // every format zero fill, font, border and master ids, and the lines below
                        // replace these when the model has values.
                        if (cellXf.applyNumberFormat != null) cellFormat.ApplyNumberFormat = cellXf.applyNumberFormat;
                        {
                            cellFormat.FillId = 0;
                            cellFormat.FontId = 0;
                            cellFormat.BorderId = 0;
                            cellFormat.FormatId = 0;
                        }
                        if (cellXf.fillId != null) cellFormat.FillId = (UInt32Value)cellXf.fillId;
                        if (cellXf.fontId != null) cellFormat.FontId = (UInt32Value)cellXf.fontId;
                        if (cellXf.borderId != null) cellFormat.BorderId = (UInt32Value)cellXf.borderId;
                        if (cellXf.fmtId != null) cellFormat.FormatId = (UInt32Value)cellXf.fmtId;
                        if (cellXf.applyFill != null) cellFormat.ApplyFill = cellXf.applyFill;
                        if (cellXf.applyFont != null) cellFormat.ApplyFont = cellXf.applyFont;
                        if (cellXf.applyBorder != null) cellFormat.ApplyBorder = cellXf.applyBorder;
                        if (cellXf.applyAlignment != null) cellFormat.ApplyAlignment = cellXf.applyAlignment;
                        if (cellXf.quotePrefix != null) cellFormat.QuotePrefix = cellXf.quotePrefix;

                        if (cellXf.alignment != null)
                        {
                            cellFormat.Alignment = new Alignment();
                            // Alignment names must match the enum member names written on import,
                            // because Enum.Parse accepts only those names.
                            if (cellXf.alignment.horizontal != null) cellFormat.Alignment.Horizontal = (HorizontalAlignmentValues)Enum.Parse(typeof(HorizontalAlignmentValues), cellXf.alignment.horizontal); ;
                            if (cellXf.alignment.vertical != null) cellFormat.Alignment.Vertical = (VerticalAlignmentValues)Enum.Parse(typeof(VerticalAlignmentValues), cellXf.alignment.vertical); ;
                            // WrapText is null on a new Alignment, so the model's wrapText is
                            // assigned, and it may itself be null.
                            var xwrap = cellFormat.Alignment.WrapText;
                            if (xwrap == null)
                            {
                                var value = cellXf.alignment?.wrapText;
                                cellFormat.Alignment.WrapText = value;
                            }
                        }
                        cellXfs.Append(cellFormat);
                    }
                    cellXfs.Count = (uint)cellXfs.ChildElements.Count;
                    stylesPart.Stylesheet.CellFormats = cellXfs;
                }

                // The stylesheet is saved before the sheets are added.
                stylesPart.Stylesheet.Save();

                foreach (var sourceSheet in sourceWorkbookPart.workbook.worksheets)
                {
                    // Each sheet gets a new worksheet part, and the part's relationship id links
                    // it from the sheet list.
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    worksheetPart.Worksheet = new Worksheet();
                    var sheet = new Sheet()
                    {
                        Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(worksheetPart),
                        SheetId = sourceSheet.sheetId,
                        Name = sourceSheet.name
                    };

                    sheets.Append(sheet);

                    // Worksheet children are appended in schema order: dimension, sheet views,
                    // format properties, columns, then sheet data.
                    var xsheetDimension = worksheetPart.Worksheet.AppendChild(new SheetDimension());
                    xsheetDimension.Reference = sourceSheet.worksheetPart.worksheet.sheetDimension.reference;

                    var xsheetViews = worksheetPart.Worksheet.AppendChild(new SheetViews());
                    var xsheetView = xsheetViews.AppendChild(new SheetView());
                    // Each sheet view refers to workbook view 0, the only one written.
                    xsheetView.WorkbookViewId = 0;
                    var index = (uint)sourceWorkbookPart.workbook.worksheets.IndexOf(sourceSheet);
                    // The sheet whose zero-based position in the list equals the workbook's active
                    // tab is marked as selected.
                    if (sourceWorkbookPart.workbook.workbookView.activeTab == index)
                        xsheetView.TabSelected = true;
                    // A1 is the default top-left cell, so it is left out.
                    if (sourceSheet.worksheetPart.worksheet.sheetView.topLeftCell != "A1")
                        xsheetView.TopLeftCell = sourceSheet.worksheetPart.worksheet.sheetView.topLeftCell;
                    var xselection = xsheetView.AppendChild(new Selection());
                    xselection.ActiveCell = sourceSheet.worksheetPart.worksheet.sheetView.selection.activeCell;
                    xselection.SequenceOfReferences = new ListValue<StringValue>();
                    foreach (var sqref in sourceSheet.worksheetPart.worksheet.sheetView.selection.sqRef)
                    {
                        // Each stored range becomes one entry of the sqref list.
                        xselection.SequenceOfReferences.Items.Add(sqref);
                    }

                    var xsheetFormatProperties = worksheetPart.Worksheet.AppendChild(new SheetFormatProperties());
                    xsheetFormatProperties.DefaultRowHeight = sourceSheet.worksheetPart.worksheet.sheetFormatPr.defaultRowHeight;
                    if (sourceSheet.worksheetPart.worksheet.sheetFormatPr.defaultColumnWidth != null) xsheetFormatProperties.DefaultColumnWidth = sourceSheet.worksheetPart.worksheet.sheetFormatPr.defaultColumnWidth;
                    if (sourceSheet.worksheetPart.worksheet.sheetFormatPr.baseColumnWidth != null) xsheetFormatProperties.BaseColumnWidth = sourceSheet.worksheetPart.worksheet.sheetFormatPr.baseColumnWidth;
                    if (sourceSheet.worksheetPart.worksheet.sheetFormatPr.customHeight != null) xsheetFormatProperties.CustomHeight = sourceSheet.worksheetPart.worksheet.sheetFormatPr.customHeight;

                    // columns must not be null here; an empty list writes no Columns element.
                    if (sourceSheet.worksheetPart.worksheet.columns.Count > 0)
                    {
                        var columns = worksheetPart.Worksheet.AppendChild(new Columns());
                        foreach (var srcColumn in sourceSheet.worksheetPart.worksheet.columns)
                        {
                            var column = new Column();
                            column.Min = srcColumn.min;
                            column.Max = srcColumn.max;
                            if (srcColumn.customWidth != null) column.CustomWidth = srcColumn.customWidth;
                            if (srcColumn.width != null) column.Width = srcColumn.width;
                            if (srcColumn.style != null) column.Style = srcColumn.style;
                            columns.AppendChild(column);
                        }
                    }

                    var sheetData = worksheetPart.Worksheet.AppendChild(new SheetData());

                    foreach (var sourceRow in sourceSheet.worksheetPart.worksheet.sheetData.rows)
                    {
                        // Each row key from the model becomes the row's RowIndex.
                        UInt32 rowIndex = (UInt32)sourceRow.Key;
                        var sourceRowData = sourceRow.Value;
                        var row = new Row();
                        row.RowIndex = rowIndex;
                        if (sourceRowData.customHeight != null) row.CustomHeight = sourceRowData.customHeight;
                        if (sourceRowData.ht != null) row.Height = sourceRowData.ht;
                        if (sourceRowData.s != null) row.StyleIndex = sourceRowData.s;
                        if (sourceRowData.customFormat != null) row.CustomFormat = sourceRowData.customFormat;
                        sheetData.Append(row);
                        foreach (var sourceCell in sourceRowData.cells)
                        {
                            UInt32 columnIndex = Convert.ToUInt32(sourceCell.Key);
                            var sourceCellData = sourceCell.Value;

                            // The reference is first built from the row and column keys, so row 7
                            // and column 3 give C7, and it is then replaced by the stored r when
                            // the model has one.
                            var cell = new Cell() { CellReference = GetReferenceFromIndex((int)rowIndex, (int)columnIndex) };
                            if (sourceCellData.r != null) cell.CellReference = sourceCellData.r;
                            // v is written as given: a shared-string index for type SharedString,
                            // and the number or text for other types.
                            if (sourceCellData.v != null) cell.CellValue = new CellValue(sourceCellData.v);
                            if (sourceCellData.t != null)
                            {
                                // t holds the enum member name written on import, such as
                                // SharedString or String.
                                CellValues cellValueEnumValue = (CellValues)Enum.Parse(typeof(CellValues), sourceCellData.t);
                                cell.DataType = new EnumValue<CellValues>(cellValueEnumValue);
                            }
                            // Formulas are written as the text produced on import, so a cell that
                            // used a shared formula now carries its own moved formula and no
                            // shared index.
                            if (sourceCellData.f != null) cell.CellFormula = new CellFormula(sourceCellData.f);
                            if (sourceCellData.si != null) cell.StyleIndex = sourceCellData.si;

                            row.Append(cell);
                        }
                    }
                }

                // Close writes the package to the file and releases it.
                workbookPart.Workbook.Save();
                spreadsheetDocument.Close();

                // On success, the response is the message built by Shared.ReturnMessage with code
                // 200 and text Done.
                return Json(Shared.ReturnMessage(200, "Done"));
            }
            catch (Exception ex)
            {
                return HandleException(963, ex, false);
            }
        }
        // --------------------------------------------------------------------------------------------------
    }
}
