/*
 * Data classes that hold a widget's layout and styling with preset defaults: position, size,
 * visibility, corner radius, font, text and value-based alert ranges. Every property declared here
 * starts initialized, so a new object has no null members of its own. WidgetAlert seeds three
 * ranges across 0 to 100. WidgetFill and WidgetFont derive from Fill and Font and change some of
 * their defaults.
 */
using System.Collections.Generic;

namespace CyleRia.Models.Migration
{
    /// <summary>
    /// Each nested object starts as a new instance, so callers can set fields such as position.x
    /// without creating the parent first.
    /// </summary>
    public class Xcelsius
    {
        public Position position { get; set; } = new Position();
        public Size size { get; set; } = new Size();
        public dynamicVisibility dynamicVisibility { get; set; } = new dynamicVisibility();
    }

    public class Position
    {
        public int x { get; set; } = 0;
        public int y { get; set; } = 0;
    }
    public class Size
    {
        public int height { get; set; } = 0;
        public int width { get; set; } = 0;
        public bool lockRatio { get; set; } = false;
    }
    public class dynamicVisibility
    {
        public string status { get; set; } = "";
        public string value { get; set; } = "";
    }
    public class Radius
    {
        public int topLeft { get; set; } = 0;
        public int topRight { get; set; } = 0;
        public int bottomLeft { get; set; } = 0;
        public int bottomRight { get; set; } = 0;
    }
    public class Font
    {
        public string weight { get; set; } = "normal";
        public string style { get; set; } = "normal";
        public string decoration { get; set; } = "none";
        /// <summary>
        /// color is a list that starts with one Color built from #000000; WidgetFont recolors that
        /// first entry in place.
        /// </summary>
        public List<Color> color { get; set; } = new List<Color>() { new Color("#000000") };
        public int size { get; set; } = 13;
        public string family { get; set; } = "Verdana";
        public string align { get; set; } = "left";
        public string verticalAlign { get; set; } = "top";

    }
    public class Text
    {
        public string text { get; set; } = "";
        public Font font { get; set; } = new Font();
    }
    public class WidgetAlert
    {
        public WidgetAlertRange[] range { get; set; }
        public bool enabled { get; set; } = false;
        public bool valuesFromData { get; set; } = false;
        public string style { get; set; } = "manual";
        public string type { get; set; } = "percentage";
        public string[] value { get; set; } = [];
        public string rangeIcon { get; set; } = "";

        /// <summary>
        /// The constructor fills range with three bands, 0-30, 30-70 and 70-100. Each band
        /// overrides the default rangeColor and font with its own fill color and a #f0f0f0 font
        /// color.
        /// </summary>
        public WidgetAlert()
        {
            this.range = [
                new WidgetAlertRange(){from=0,to=30,rangeColor = new WidgetFill(){ color = new List<Color>() { new Color("#000000"){ color = "#42be95" } } },font=new WidgetFont(){ color = new List<Color>{ new Color("#f0f0f0")}}},
                new WidgetAlertRange(){from=30, to=70,rangeColor = new WidgetFill(){ color = new List<Color>() { new Color("#000000"){ color = "#ffde48" } } },font=new WidgetFont(){ color = new List<Color>{ new Color("#f0f0f0") }}},
                new WidgetAlertRange(){from=70, to=100,rangeColor = new WidgetFill(){ color = new List<Color>() { new Color("#000000"){ color = "#ff3131" } } },font=new WidgetFont(){ color = new List<Color>{ new Color("#f0f0f0") }}},
            ];
        }
    }
    public class WidgetAlertRange
    {
        public float from { get; set; }
        public float to { get; set; }
        /// <summary>
        /// Each new range gets its own solid, enabled fill with rotation 0 and one stop, whose
        /// color is set to #ffffff after the constructor's #000000.
        /// </summary>
        public WidgetFill rangeColor { get; set; } = new WidgetFill() { color= new List<Color>() { new Color("#000000") { color = "#ffffff" } }, type ="solid",enabled = true,rotation = 0};
        public WidgetFont font { get; set; } = new WidgetFont();
        public string rangeIcon = "";
        public bool enabled = true;
    }
    public class WidgetFill : Fill
    {
        public int rotation = 0;
        public WidgetFill() : base("#000000", true)
        {

        }
    }
    public class WidgetFont : Font
    {
        /// <summary>
        /// This property hides Font.verticalAlign instead of overriding it, so which one is read
        /// depends on the static type of the reference; both start as top.
        /// </summary>
        public string verticalAlign { get; set; } = "top";
        public WidgetFont() : base()
        {
            // The base constructor has already put one entry in color, so index 0 exists. That
            // entry becomes #333333, and size and family replace Font's 13 and Verdana.
            color[0].color = "#333333";
            size = 15;
            family = "Open Sans";
        }
    }
}
