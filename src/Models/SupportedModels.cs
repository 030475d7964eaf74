/*
 * Converts one Xcelsius component element into a ComponentItem for a Squirrel project. parser
 * looks up the className in a static table to get the widget type and a factory for its Migration.
 * It then calls that migration through run-time binding to fill in properties, bindings and, for
 * groups and containers, child widgets. Which properties overload it calls depends on whether the
 * type is a connector or the class is a TabSet. Each migration is built from the same
 * DatabaseContext this class holds.
 */
using System.Xml.Linq;

namespace CyleRia.Models
{
    // Hands each Xcelsius component to the widget Migration of its className and builds the Squirrel widget from it.
    public class SupportedModels
    {
        /// <summary>
        /// Kept as a constant because parser also compares against it to pass the extra true flag
        /// that only TabSet gets; Panel maps to the same type and migration but takes the
        /// three-argument call.
        /// </summary>
        private const string TabSet = "xcelsius.containers.TabSet";

        /// <summary>
        /// Maps an exact, case-sensitive className to a Squirrel type and a factory that builds a
        /// fresh migration for each component. Several classNames share one pair; for example, the
        /// six built-in sliders and BasicSlider all yield Slider. A className not listed here falls
        /// back to Nothing in parser. Each migration built here must offer the methods parser calls
        /// dynamically, with matching argument counts, or the call fails at run time.
        /// </summary>
        private static readonly Dictionary<string, (string type, Func<DatabaseContext, object> migration)> models = new()
        {
            ["xcelsius.controls.Label"] = (WidgetTypes.Label, context => new LabelWidget.Migration(context)),
            ["xcelsius.controls.PrintButton"] = (WidgetTypes.Button, context => new ButtonWidget.Migration(context)),
            ["xcelsius.controls.URLButton"] = (WidgetTypes.Button, context => new ButtonWidget.Migration(context)),
            ["xcelsius.controls.PushButton"] = (WidgetTypes.PushButton, context => new PushButtonWidget.Migration(context)),
            ["com.infosol.uklabs.BasicButton"] = (WidgetTypes.PushButton, context => new PushButtonWidget.Migration(context)),
            ["xcelsius.controls.CheckBox"] = (WidgetTypes.CheckBox, context => new CheckBoxWidget.Migration(context)),
            ["com.infosol.uklabs.BasicCheckBox"] = (WidgetTypes.CheckBox, context => new CheckBoxWidget.Migration(context)),
            ["xcelsius.controls.RadioButton"] = (WidgetTypes.RadioButton, context => new RadioButtonWidget.Migration(context)),
            ["com.infosol.uklabs.BasicRadioButton"] = (WidgetTypes.RadioButton, context => new RadioButtonWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.HSlider"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.HSlider2"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.VSlider"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.VSlider2"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.DualSlider"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.sliderClasses.DualSlider2"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["com.infosol.uklabs.BasicSlider"] = (WidgetTypes.Slider, context => new SliderWidget.Migration(context)),
            ["xcelsius.controls.ListBuilder"] = (WidgetTypes.ListBuilder, context => new ListBuilderWidget.Migration(context)),
            ["xcelsius.controls.LabelBasedMenu"] = (WidgetTypes.LabelBasedMenu, context => new LabelBasedMenuWidget.Migration(context)),
            ["xcelsius.controls.Scorecard"] = (WidgetTypes.ScoreCard, context => new ScoreCardWidget.Migration(context)),
            ["xcelsius.controls.Grid"] = (WidgetTypes.Grid, context => new GridWidget.Migration(context)),
            ["xcelsius.controls.SpreadsheetTable"] = (WidgetTypes.SpreadSheet, context => new SpreadSheetWidget.Migration(context)),
            ["xcelsius.display.Image"] = (WidgetTypes.Image, context => new ImageWidget.Migration(context)),
            ["xcelsius.display.shapes.Rectangle"] = (WidgetTypes.Rectangle, context => new RectangleWidget.Migration(context)),
            ["xcelsius.display.shapes.HorizontalLineComponent"] = (WidgetTypes.Line, context => new LineWidget.Migration(context)),
            ["xcelsius.display.shapes.VerticalLineComponent"] = (WidgetTypes.Line, context => new LineWidget.Migration(context)),
            ["xcelsius.containers.Group"] = (WidgetTypes.Group, context => new GroupWidget.Migration(context)),
            ["xcelsius.containers.Panel"] = (WidgetTypes.Container, context => new ContainerWidget.Migration(context)),
            [TabSet] = (WidgetTypes.Container, context => new ContainerWidget.Migration(context)),
            ["xcelsius.charts.PieChart"] = (WidgetTypes.PieChart, context => new PieChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.ColumnChart"] = (WidgetTypes.ColumnBarChart, context => new ColumnBarChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.StackedColumnChart"] = (WidgetTypes.ColumnBarChart, context => new ColumnBarChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.BarChart"] = (WidgetTypes.ColumnBarChart, context => new ColumnBarChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.StackedBarChart"] = (WidgetTypes.ColumnBarChart, context => new ColumnBarChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.LineChart"] = (WidgetTypes.LineChart, context => new LineChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.AreaChart"] = (WidgetTypes.AreaChart, context => new AreaChartWidget.Migration(context)),
            ["xcelsius.charts.cartesian.CombinationChart"] = (WidgetTypes.CombinationChart, context => new CombinationChartWidget.Migration(context)),
            ["xcelsius.connections.XMLData"] = (WidgetTypes.XMLConnector, context => new XMLConnector.Migration(context)),
            ["xcelsius.connections.XDCQuery"] = (WidgetTypes.XdcQuery, context => new XDCQuery.Migration(context)),
            ["xcelsius.connections.XDCCache"] = (WidgetTypes.XdcCache, context => new XDCCacheConnector.Migration(context)),
            ["xcelsius.connections.CSVConnector"] = (WidgetTypes.CSVConnector, context => new CSVConnector.Migration(context)),
        };

        /// <summary>
        /// Types whose migrations parse properties from the component alone, without parent
        /// offsets; a new connector type must be added here as well as to the table.
        /// </summary>
        private static readonly string[] connectors = { WidgetTypes.XMLConnector, WidgetTypes.XdcQuery, WidgetTypes.XdcCache, WidgetTypes.CSVConnector };

        private readonly DatabaseContext _context;

        public SupportedModels(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// parentX and parentY are the offsets of the enclosing group, passed on to the properties
        /// parser; connectors are called without them.
        /// </summary>
        public ComponentItem parser(XElement component, int parentX, int parentY)
        {
            // The className attribute is required: Attribute returns null when it is absent, and
            // reading Value then throws.
            string className = component.Attribute("className").Value;
            // Unknown classes are not rejected: they become a Nothing item built by
            // NothingWidget's migration, so the rest of the page still converts.
            var (type, create) = models.TryGetValue(className, out var model) ? model : (WidgetTypes.Nothing, context => new NothingWidget.Migration(context));
            // The factories return object, so the migration is held as dynamic and each call below
            // is bound at run time by method name and argument count.
            dynamic migration = create(_context);

            // Only Group and Container get a ContainerItem, which is what lets the child parsing
            // at the end run.
            ComponentItem item = type == WidgetTypes.Group || type == WidgetTypes.Container ? new ContainerItem() : new ComponentItem();
            item.uuid = component.Attribute("id")?.Value;
            item.name = component.Attribute("displayName")?.Value;
            item.type = type;
            item.objectBrowser = new ObjectBrowser();
            // Exactly one overload is chosen: connectors get the component only, TabSet gets the
            // offsets plus true, and all others get the offsets.
            if (connectors.Contains(type))
                item.properties = migration.parseComponentProperties(component);
            else if (className == TabSet)
                item.properties = migration.parseComponentProperties(component, parentX, parentY, true);
            else
                item.properties = migration.parseComponentProperties(component, parentX, parentY);
            // Groups carry no bindings of their own. The async parse is blocked on so that parser
            // stays synchronous; an exception from it surfaces directly rather than wrapped in an
            // AggregateException.
            if (type != WidgetTypes.Group)
                item.bindings = migration.parseBindingAsync(component).GetAwaiter().GetResult();

            // The group's position is read from the properties just parsed, so properties must be
            // set first; the int casts drop any fraction, so 120.7 becomes 120.
            if (item is ContainerItem container)
            {
                // a group's children stand on the canvas, offset by the group; a container's stand inside it
                container.widgets = type == WidgetTypes.Group
                    ? migration.parseChildComponents(component, (int)item.properties.position.x, (int)item.properties.position.y)
                    : migration.parseChildComponents(component);
            }
            return item;
        }
    }
}
