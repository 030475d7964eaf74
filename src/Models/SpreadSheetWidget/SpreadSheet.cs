/*
 * Declares a spreadsheet type that only inherits Grid and adds no members of its own.
 */
namespace CyleRia.Models.SpreadSheetWidget
{
    public class SpreadSheet : GridWidget.Grid
    {
        public SpreadSheet() : base() { }
    }
}
