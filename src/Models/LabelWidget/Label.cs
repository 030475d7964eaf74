using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.LabelWidget
{
    /// <summary>
    /// Each property has an initializer, so a new Label starts fully populated, and the nested
    /// Font, Fill and border objects are fresh instances for each Label rather than shared ones.
    /// </summary>
    public class Label : Controls
    {
        public string text { get; set; } = "Label Text";
        public Font font { get; set; } = new Font();
        public Fill fill { get; set; } = new Fill("#FFFFFF", false);
        public LabelBorder border { get; set; } = new LabelBorder();
        public string defaultTextNumberFormat { get; set; } = "";
        public string verticalScrollOption { get; set; } = "auto";
        public string horizontalScrollOption { get; set; } = "auto";
        public bool wordWrap { get; set; } = false;
        public bool htmlEnabled { get; set; } = false;
        /// <summary>
        /// Typed as object and left null by default, so it can hold any shape and nothing is set
        /// until assigned.
        /// </summary>
        public object textFormatting { get; set; } = null;
    }
    
    /// <summary>
    /// Holds separate BorderBase settings for each side alongside settings for the whole border,
    /// and a new border starts disabled.
    /// </summary>
    public class LabelBorder
    {
        public bool enabled { get; set; } = false;
        public BorderBase left { get; set; } = new BorderBase();
        public BorderBase right { get; set; } = new BorderBase();
        public BorderBase top { get; set; } = new BorderBase();
        public BorderBase bottom { get; set; } = new BorderBase();
        public string edges { get; set; } = "all";
        public Radius radius { get; set; } = new Radius();
        /// <summary>
        /// Starts with one color entry rather than an empty list, though the setter can replace it
        /// with any list, including null.
        /// </summary>
        public List<Color> color { get; set; } = new List<Color> { new Color("#000000") };
        public int thickness { get; set; } = 1;
        public string lineStyle { get; set; } = "solid";
    }
}
