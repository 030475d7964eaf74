/*
 * Defines the type name strings that SupportedModels assigns to converted items and compares
 * against when choosing how to parse them. Each name is the shared Prefix plus a suffix, built as
 * compile-time constants.
 */
namespace CyleRia.Models
{
    // The widget type names of a Squirrel project, shared by ProjectMigration and the Xcelsius SupportedModels.
    public static class WidgetTypes
    {
        /// <summary>
        /// Changing the prefix changes every type name written out.
        /// </summary>
        public const string Prefix = "com.galsaria.squirrel.";
        public const string Label = Prefix + "Label";
        public const string Button = Prefix + "Button";
        public const string PushButton = Prefix + "PushButton";
        public const string DropDown = Prefix + "DropDown";
        public const string Slider = Prefix + "Slider";
        public const string Spinner = Prefix + "Spinner";
        public const string Container = Prefix + "Container";
        public const string LabelBasedMenu = Prefix + "LabelBasedMenu";
        public const string CheckBox = Prefix + "CheckBox";
        public const string RadioButton = Prefix + "RadioButton";
        public const string ListBuilder = Prefix + "ListBuilder";
        public const string ScoreCard = Prefix + "ScoreCard";
        public const string Grid = Prefix + "Grid";
        public const string SpreadSheet = Prefix + "SpreadSheet";
        /// <summary>
        /// Suffixes are matched exactly and are not uniform: Image ends in lowercase image, and
        /// PieChart ends in PieChart2.
        /// </summary>
        public const string Image = Prefix + "image";
        public const string Rectangle = Prefix + "Rectangle";
        public const string Line = Prefix + "Line";
        public const string Group = Prefix + "Group";
        public const string PieChart = Prefix + "PieChart2";
        public const string ColumnBarChart = Prefix + "ColumnBarChart";
        public const string LineChart = Prefix + "LineChart";
        public const string AreaChart = Prefix + "AreaChart";
        public const string CombinationChart = Prefix + "CombinationChart";
        /// <summary>
        /// SupportedModels assigns this to any className it does not know.
        /// </summary>
        public const string Nothing = Prefix + "Nothing";
        public const string XMLConnector = Prefix + "XMLConnector";
        /// <summary>
        /// The two XDC types use lowercase hyphenated suffixes, unlike the rest.
        /// </summary>
        public const string XdcQuery = Prefix + "xdc-query";
        public const string XdcCache = Prefix + "xdc-cache";
        public const string CSVConnector = Prefix + "CSVConnector";
    }
}
