namespace CyleRia.Models
{
    // The widget type names of a Squirrel project, shared by ProjectMigration and the Xcelsius SupportedModels.
    public static class WidgetTypes
    {
        public const string Prefix = "com.galsaria.squirrel.";
        public const string Label = Prefix + "Label";
        public const string Button = Prefix + "Button";
        public const string PushButton = Prefix + "PushButton";
        public const string DropDown = Prefix + "DropDown";
        public const string Slider = Prefix + "Slider";
        public const string Spinner = Prefix + "Spinner";
        public const string Container = Prefix + "Container";
        public const string LabelBasedMenu = Prefix + "LabelBasedMenu";
    }
}
