/*
 * Plain settings model for a text input widget, built on Controls, with every nested object
 * created up front so none starts null.
 */
using CyleRia.Models.Migration;
using System.ComponentModel.DataAnnotations;

namespace CyleRia.Models.TextInputWidget
{
    public class TextInput : Controls
    {
        public bool insertOnLoad { get; set; }
        public bool displayAsPassword { get; set; }
        public TextLabel defaultText { get; set; } = new TextLabel();
        /// <summary>
        /// Defaults to true, unlike the other flags here, which start false.
        /// </summary>
        public bool treatAsText { get; set; } = true; 
        public LimitText limitText { get; set; } = new LimitText();
        public string destination { get; set; } = "";
        public Border border { get; set; } = new Border();
        public Fill fill { get; set; } = new Fill("#000000", true);
        public TextLabel label { get; set; } = new TextLabel();
        public string placeholder { get; set; } = "Enter Text";
    }

    public class LimitText {
    public bool enabled { get; set; }
    /// <summary>
    /// Held as a string with no default, so it starts null while restrictChars starts empty.
    /// </summary>
    public string maxChars { get; set; }
    public string restrictChars { get; set; }  = "";
    }


}
