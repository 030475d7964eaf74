/*
 * Plain data classes that mirror a SpreadsheetML workbook as JSON. A workbook part holds the
 * workbook, the shared strings and the styles. The workbook lists its sheets, each with a
 * worksheet part whose rows and cells sit in integer-keyed dictionaries. Cell formats point at
 * fonts, fills and borders by uint ids. Nullable value types let a field be absent from the JSON.
 * A few properties get defaults, so a sheet that leaves them out still has values: dimension and
 * selection at A1, a row height of 15, and empty column and defined-name lists.
 */
namespace CyleRia.Classes
{
    // The designer's spreadsheet JSON: the parts of an Open XML workbook that OpenXmlController reads and writes.
    public class ssOpenXmlWorkbookPart
    {
        public ssOpenXmlWorkbook workbook { get; set; }
        public ssOpenXmlSharedStringTablePart sharedStringTablePart { get; set; }
        public ssOpenXmlWorkbookStylesPart workbookStylesPart { get; set; }
    }

    public class ssOpenXmlWorkbook
    {
        /// <summary>
        /// These defaults give a workbook read from JSON without these keys a view and an empty
        /// list of defined names instead of nulls.
        /// </summary>
        public ssOpenXmlWorkbookView workbookView { get; set; } = new ssOpenXmlWorkbookView();
        public List<ssOpenXmlDefinedName> definedNames { get; set; } = new List<ssOpenXmlDefinedName>();
        public List<ssOpenXmlWorkbookSheet> worksheets { get; set; }
    }

    public class ssOpenXmlWorkbookView
    {
        /// <summary>
        /// Nullable so that a workbook with no stored tab leaves the attribute out instead of
        /// writing 0.
        /// </summary>
        public uint? activeTab { get; set; }
    }

    public class ssOpenXmlSharedStringTablePart
    {
        /// <summary>
        /// Each entry is one shared string, held as plain text with no runs or formatting.
        /// </summary>
        public List<string> sharedStringTable { get; set; }
    }

    public class ssOpenXmlWorkbookStylesPart
    {
        public ssOpenXmlStylesheet stylesheet { get; set; }
    }

    public class ssOpenXmlStylesheet
    {
        public List<ssOpenXmlNumFmt> numFmts { get; set; }
        public List<ssOpenXmlFont> fonts { get; set; }
        public List<ssOpenXmlFill> fills { get; set; }
        public List<ssOpenXmlBorder> borders { get; set; }
        public List<ssOpenXmlCellFormat> cellStyleXfs { get; set; }
        /// <summary>
        /// In SpreadsheetML, a cell's style index points into cellXfs, and fmtId in a cellXfs entry
        /// points into cellStyleXfs.
        /// </summary>
        public List<ssOpenXmlCellFormat> cellXfs { get; set; }
        public List<ssOpenXmlCellStyle> cellStyles { get; set; }
    }

    public class ssOpenXmlNumFmt
    {
        public uint? numFmtId { get; set; }
        /// <summary>
        /// numFmtId ties this format code to the numFmtId of cell formats; it is an id, not a
        /// position in the list.
        /// </summary>
        public string formatCode { get; set; }
    }

    public class ssOpenXmlFont
    {
        public string name { get; set; }
        public double? sz { get; set; }
        public bool? b { get; set; }
        public bool? i { get; set; }
        public string u { get; set; }
        public ssOpenXmlColor color { get; set; }
    }

    public class ssOpenXmlFill
    {
        public string type { get; set; }
        public List<ssOpenXmlColor> stops { get; set; }
        /// <summary>
        /// Which of stops, fgColor and bgColor matter depends on type, as SpreadsheetML separates
        /// gradient fills from pattern fills.
        /// </summary>
        public ssOpenXmlColor fgColor { get; set; }
        public ssOpenXmlColor bgColor { get; set; }
    }

    public class ssOpenXmlColor
    {
        public bool? auto { get; set; }
        public uint? indexed { get; set; }
        public string rgb { get; set; }
        public uint? theme { get; set; }
        /// <summary>
        /// In SpreadsheetML a color is given by one of auto, indexed, rgb or theme, and tint
        /// lightens or darkens it.
        /// </summary>
        public double? tint { get; set; }
    }

    public class ssOpenXmlBorder
    {
        public ssOpenXmlBorderStyle top { get; set; }
        public ssOpenXmlBorderStyle bottom { get; set; }
        public ssOpenXmlBorderStyle left { get; set; }
        public ssOpenXmlBorderStyle right { get; set; }
    }

    public class ssOpenXmlBorderStyle
    {
        public string style { get; set; }
        public ssOpenXmlColor color { get; set; }
    }

    public class ssOpenXmlCellFormat
    {
        public uint? numFmtId { get; set; }
        public uint? fontId { get; set; }
        public uint? fillId { get; set; }
        public uint? borderId { get; set; }
        /// <summary>
        /// fontId, fillId and borderId are positions in the stylesheet's fonts, fills and borders
        /// lists, counted from zero.
        /// </summary>
        public uint? fmtId { get; set; }
        public bool? applyNumberFormat { get; set; }
        public bool? applyFont { get; set; }
        public bool? applyFill { get; set; }
        public bool? applyBorder { get; set; }
        public bool? applyAlignment { get; set; }
        public bool? quotePrefix { get; set; }
        public ssOpenXmlAlignment alignment { get; set; }
    }

    public class ssOpenXmlAlignment
    {
        public string horizontal { get; set; }
        public string vertical { get; set; }
        public bool? wrapText { get; set; }
    }

    public class ssOpenXmlCellStyle
    {
        public string name { get; set; }
        public uint? xfId { get; set; }
        public uint? builtinId { get; set; }
        public bool? customBuiltin { get; set; }
        public bool? hidden { get; set; }
    }

    public class ssOpenXmlDefinedName
    {
        public string name { get; set; }
        /// <summary>
        /// localSheetId limits the name to a single sheet; when it is null the name applies to the
        /// whole workbook.
        /// </summary>
        public uint? localSheetId { get; set; }
        public string refersTo { get; set; }
    }

    public class ssOpenXmlWorkbookSheet
    {
        public string name { get; set; }
        public uint? sheetId { get; set; }
        public string state { get; set; }
        public ssOpenXmlWorksheetPart worksheetPart { get; set; }
    }

    public class ssOpenXmlWorksheetPart
    {
        public ssOpenXmlWorksheet worksheet { get; set; }
    }

    public class ssOpenXmlWorksheet
    {
        /// <summary>
        /// Defaults to A1, so a worksheet whose JSON has no dimension still gets a valid reference.
        /// </summary>
        public ssOpenXmlSheetDimension sheetDimension { get; set; } = new ssOpenXmlSheetDimension { reference = "A1" };
        public ssOpenXmlSheetView sheetView { get; set; } = new ssOpenXmlSheetView();
        public ssOpenXmlSheetFormatProperties sheetFormatPr { get; set; } = new ssOpenXmlSheetFormatProperties { defaultRowHeight = 15 };
        /// <summary>
        /// With Newtonsoft's default handling, columns read from JSON are added to this empty list,
        /// so it never starts out null.
        /// </summary>
        public List<ssOpenXmlColumn> columns { get; set; } = new List<ssOpenXmlColumn>();
        /// <summary>
        /// Each entry is one range reference, such as a span from A1 to B2 written with a colon.
        /// </summary>
        public List<string> mergeCells { get; set; }
        public ssOpenXmlSheetData sheetData { get; set; }
    }

    public class ssOpenXmlSheetDimension
    {
        public string reference { get; set; }
    }

    public class ssOpenXmlSheetView
    {
        public string topLeftCell { get; set; }
        /// <summary>
        /// Replace makes Newtonsoft build a new selection from the JSON instead of filling in the
        /// default one. Without it, the reused sqRef list would keep "A1" and append the JSON
        /// values, so ["B2"] would become ["A1", "B2"].
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public ssOpenXmlSelection selection { get; set; } = new ssOpenXmlSelection { activeCell = "A1", sqRef = new List<string> { "A1" } };
    }

    public class ssOpenXmlSelection
    {
        public string activeCell { get; set; }
        public List<string> sqRef { get; set; }
        public uint? activeCellId { get; set; }
    }

    public class ssOpenXmlSheetFormatProperties
    {
        public double? defaultRowHeight { get; set; }
        public double? defaultColumnWidth { get; set; }
        public uint? baseColumnWidth { get; set; }
        public bool? customHeight { get; set; }
    }

    public class ssOpenXmlColumn
    {
        /// <summary>
        /// min and max give the inclusive range of column numbers that this entry covers.
        /// </summary>
        public uint? min { get; set; }
        public uint? max { get; set; }
        public double? width { get; set; }
        public uint? style { get; set; }
        public bool? bestFit { get; set; }
        public bool? customWidth { get; set; }
        public bool? hidden { get; set; }
    }

    public class ssOpenXmlSheetData
    {
        /// <summary>
        /// Keyed by an int, so every property name in the JSON rows object must parse as an
        /// integer.
        /// </summary>
        public Dictionary<int, ssOpenXmlRow> rows { get; set; }
    }

    public class ssOpenXmlRow
    {
        public double? ht { get; set; }
        public uint? s { get; set; }
        public bool? customHeight { get; set; }
        public bool? customFormat { get; set; }
        public bool? hidden { get; set; }
        public List<string> spans { get; set; }
        /// <summary>
        /// Keyed by int like rows, so cell keys in the JSON must also be integers.
        /// </summary>
        public Dictionary<int, ssOpenXmlCell> cells { get; set; }
    }

    public class ssOpenXmlCell
    {
        public string r { get; set; }
        public string t { get; set; }
        public uint? si { get; set; }
        public string v { get; set; }
        public string f { get; set; }
    }

    public class ssOpenXmlSharedFormula
    {
        public string formula { get; set; }
        public string reference { get; set; }
    }

    public class CellRef
    {
        public string reference { get; set; }
        /// <summary>
        /// col and row each pair an index with a flag telling whether that part of the reference is
        /// absolute.
        /// </summary>
        public CellRefElement col { get; set; }
        public CellRefElement row { get; set; }
    }

    public class CellRefElement
    {
        public int index { get; set; }
        public bool isAbsolute { get; set; }
    }
}
