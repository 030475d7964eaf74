/*
 * Defines the settings model for a button widget. A Button extends Controls with label, style,
 * data-insertion, border, interactivity and flip settings, each created with a default instance.
 * PrintButton adds nothing to Button, and UrlButton adds only a url. ButtonStyleTypes sets default
 * text and fill colors for the default, pressed and hovered states.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ButtonWidget {
    public class Button : Controls {
        /// <summary>
        /// Every nested property starts as a new instance, so a freshly built Button holds no null
        /// settings until a caller assigns one.
        /// </summary>
        public ButtonLabel label { get; set; } = new ButtonLabel();
        public ButtonStyleTypes style { get; set; } = new ButtonStyleTypes();
        public DataInsertion dataInsertion { get; set; } = new DataInsertion();
        public Border border { get; set; } = new Border();
        public dynamicVisibility interactivity { get; set; } = new dynamicVisibility();
        public Flip flip { get; set; } = new Flip();
    }

    public class PrintButton : Button {

    }

    public class UrlButton : Button {

        
        public string url { get; set; } = "";
    }

    public class ButtonLabel : TextLabel {
        public bool formating { get; set; }

        public string verticalAlign { get; set; } = "middle";
        /// <summary>
        /// By default, label padding is on with a value of 5.
        /// </summary>
        public ButtonLabelPadding padding { get; set; } = new ButtonLabelPadding {
            disable = false,
            ValueLabel = 5
        };

        public int lineHeight { get; set; } = 1;
    }

    public class ButtonLabelPadding {
        public bool disable { get; set; }
        public int ValueLabel { get; set; }
    }

    public class Flip {
        public string vertical { get; set; } = "";
        public string horizontal { get; set; } = "";
    }

    public class ButtonStyleTypes {
        /// <summary>
        /// The first argument is the text color and the second the fill color.
        /// </summary>
        public ButtonStyle defaultButton { get; set; } = new ButtonStyle("#000000", "#F7F2F7");
        public ButtonStyle pressedButton { get; set; } = new ButtonStyle("#FFFFFF", "#344B6D");
        public ButtonStyle hoveredButton { get; set; } = new ButtonStyle("#FFFFFF", "#344B6D");
        public string effects { get; set; } = "none";
        public DropShadow dropShadow { get; set; } = new DropShadow();
    }

    public class ButtonStyle {
        public bool enabled { get; set; } = true;

        public Fill fill { get; set; } = new Fill("#000000", true);

        public List<Color> text { get; set; } = new List<Color>() { new Color("#000000") };

        /// <summary>
        /// The constructor replaces both initializers above, so new ButtonStyle() gives black text
        /// on a #FFFFFF fill.
        /// </summary>
        public ButtonStyle(string textColor = "#000000", string buttonColor = "#FFFFFF") {
            text = new List<Color>() { new Color(textColor) };
            fill = new Fill(buttonColor, true);
        }
    }
}
