/*
 * Converts one exported button component element into a button model and its list of data
 * bindings. parseComponentProperties reads the component's className, its properties element and,
 * if present, its styles element, and fills a PrintButton or UrlButton through dynamic member
 * access. parseBindingAsync maps each binding property name to a dotted path into that same model.
 * Binding names it cannot map are written to the database context passed to the constructor, so
 * the context must stay usable while bindings are parsed.
 */
using System.Xml.Linq;
using CyleRia.Models.Migration;
using CyleRia.Models.Bindings;

namespace CyleRia.Models.ButtonWidget; 

public class Migration {
    /// <summary>
    /// Used only by parseBindingAsync, to store and save the binding names that could not be
    /// mapped.
    /// </summary>
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }

    /// <summary>
    /// parentX and parentY are the container's offsets and default to 0. A missing className
    /// attribute or properties element throws rather than returning null.
    /// </summary>
    public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0) {
        string className = component.Attribute("className").Value;
        IEnumerable<XElement> properties = component.Element("properties").Elements("property");
        bool hasStyles = component.Elements("styles").Any();

        // Declared dynamic so the two button types can share one chain of assignments; member
        // names are checked only at run time.
        dynamic button;
        if (className == "xcelsius.controls.PrintButton") {
            button = new PrintButton();
        } else {
            button = new UrlButton();
        }
        button.label.font.align = "center";

        // Only URL buttons take a url, and one without a url property gets a fixed default
        // address.
        if (button is UrlButton) {
            dynamic? url = Helper.parseXMLElement(properties, "string", "url");
            button.url = url ?? "http://www.widgets.example/";
        }

        dynamic? width = Helper.parseXMLElement(properties, "int", "width");
        if (width != null) {
            button.size.width = width;
        }

        dynamic? height = Helper.parseXMLElement(properties, "int", "height");
        if (height != null) {
            button.size.height = height;
        }

        // The stored position is absolute: for example x=10 inside a parent at parentX=100 gives
        // position.x 110.
        dynamic? x = Helper.parseXMLElement(properties, "int", "x");
        if (x != null) {
            button.position.x = x + parentX;
        }

        dynamic? y = Helper.parseXMLElement(properties, "int", "y");
        if (y != null) {
            button.position.y = y + parentY;
        }

        // The showTitle property is true by default in XLF
        dynamic? visible = Helper.parseXMLElement(properties, "bool", "showTitle") ?? Helper.parseXMLElement(properties, "int", "labelEnabled");
        if (visible != null) {
            button.label.enabled = Convert.ToInt32(visible) == 1;
        } else {
            button.label.enabled = true;
        }

        // Falls back to title, then to "Print", and this holds for URL buttons as well as print
        // buttons.
        dynamic? label = Helper.parseXMLElement(properties, "string", "label") ?? Helper.parseXMLElement(properties, "string", "title");
        if (label != null) {
            button.label.text = label;
        } else {
            button.label.text = "Print";
        }

        // One property sets the default, pressed and hovered states together, and the same goes
        // for alpha below, since the source keeps a single value for all three.
        dynamic? backgroundEnabled = Helper.parseXMLElement(properties, "bool", "backgroundEnabled");
        if (backgroundEnabled != null) {
            button.style.defaultButton.fill.enabled = backgroundEnabled;
            button.style.pressedButton.fill.enabled = backgroundEnabled;
            button.style.hoveredButton.fill.enabled = backgroundEnabled;
        }

        dynamic? alpha = Helper.parseXMLElement(properties, "decimal", "alpha");
        if (alpha != null) {
            button.style.defaultButton.fill.color[0].alpha = alpha;
            button.style.pressedButton.fill.color[0].alpha = alpha;
            button.style.hoveredButton.fill.color[0].alpha = alpha;
        }

        // Styles
        if (hasStyles) {
            // Only the first styles element is read; hasStyles has already confirmed that one
            // exists.
            IEnumerable<XElement> styles = component.Element("styles").Elements("property");
            
            dynamic? fontWeight = Helper.parseXMLStyle(styles, "string", "fontWeight");
            if (fontWeight != null) {
                button.label.font.weight = fontWeight;
            }

            dynamic? fontStyle = Helper.parseXMLStyle(styles, "string", "fontStyle");
            if (fontStyle != null) {
                button.label.font.style = fontStyle;
            }

            dynamic? textDecoration = Helper.parseXMLStyle(styles, "string", "textDecoration");
            if (textDecoration != null) {
                button.label.font.decoration = textDecoration;
            }

            // The up, down and over style colours fill the default, pressed and hovered states,
            // and each goes into the first fill colour entry.
            dynamic? upStyleNameColour = Helper.parseXMLStyle(styles, "color", "upStyleName.customColor");
            if (upStyleNameColour != null) {
                button.style.defaultButton.fill.color[0].color = upStyleNameColour;
            }

            dynamic? downStyleNameColour = Helper.parseXMLStyle(styles, "color", "downStyleName.customColor");
            if (downStyleNameColour != null) {
                button.style.pressedButton.fill.color[0].color = downStyleNameColour;
            }

            dynamic? overStyleNameColour = Helper.parseXMLStyle(styles, "color", "overStyleName.customColor");
            if (overStyleNameColour != null) {
                button.style.hoveredButton.fill.color[0].color = overStyleNameColour;
            }

            dynamic? color = Helper.parseXMLStyle(styles, "color", "color");
            if (color != null) {
                button.label.font.color[0].color = color;
            }

            dynamic? textRollOverColor = Helper.parseXMLStyle(styles, "color", "textRollOverColor");
            if (textRollOverColor != null) {
                button.style.hoveredButton.text[0].color = textRollOverColor;
            }

            dynamic? textSelectedColor = Helper.parseXMLStyle(styles, "color", "textSelectedColor");
            if (textSelectedColor != null) {
                button.style.pressedButton.text[0].color = textSelectedColor;
            }

            dynamic? fontSize = Helper.parseXMLStyle(styles, "int", "fontSize");
            if (fontSize != null) {
                button.label.font.size = fontSize;
            }

            dynamic? fontFamily = Helper.parseXMLStyle(styles, "string", "fontFamily");
            if (fontFamily != null) {
                button.label.font.family = fontFamily;
            }
        }

        // Rotation is always reset to 0 and is never read from the source.
        button.rotation = 0;

        dynamic? displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
        if (displayKey != null) {
            button.dynamicVisibility.value = displayKey;
        }


        return button;
    }

    /// <summary>
    /// Gathers property elements from every bindings element of the component. A component without
    /// bindings gets an empty list and no database work.
    /// </summary>
    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {
        var bindings = component.Elements("bindings");
        if (bindings.ToArray().Length > 0)
        {
            var properties = bindings.Elements("property");
            var returnArray = new List<Binding>();
            foreach (var property in properties)
            {
                Binding tmpObj = Helper.InitialBindingProperties(property);
                // A property element without a name child throws here.
                tmpObj.type = property.Element("name").Value;
                // The name is mapped to a model path only when the binding has a non-empty range
                // alpha; otherwise property keeps whatever InitialBindingProperties set.
                if (tmpObj.range.alpha != null && tmpObj.range.alpha != "")
                {
                    // The check runs only against bindings already accepted. For example, two
                    // label bindings with alpha "A1" give label.text for the first, while the
                    // second is marked skip and dropped.
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        // Names without a case here, such as width and height, leave property
                        // null, and that null is what the missed-binding branch below detects.
                        switch (tmpObj.type)
                        {
                            case "x":
                                tmpObj.property = "position.x";
                                break;
                            case "y":
                                tmpObj.property = "position.y";
                                break;
                            case "label":
                                tmpObj.property = "label.text";
                                break;
                            case "url":
                                tmpObj.property = "url";
                                break;
                            case "color":
                                tmpObj.property = "label.font.color.0.color";
                                break;
                            case "upStyleName.customColor":
                                tmpObj.property = "style.defaultButton.fill.color.0.color";
                                break;
                            case "downStyleName.customColor":
                                tmpObj.property = "style.pressedButton.fill.color.0.color";
                                break;
                            case "textSelectedColor":
                                tmpObj.property = "style.pressedButton.text.0.color";
                                break;
                            case "overStyleName.customColor":
                                tmpObj.property = "style.hoveredButton.fill.color.0.color";
                                break;
                            case "textRollOverColor":
                                tmpObj.property = "style.hoveredButton.text.0.color";
                                break;
                            case "displayStatus":
                                tmpObj.property = "dynamicVisibility.status";
                                break;
                            case "displayKey":
                                tmpObj.property = "dynamicVisibility.value";
                                break;
                        }
                    }
                }
                // Skipped duplicates are neither returned nor recorded as missed.
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }
                else if (tmpObj.property == null)
                {
                    // Each missed binding is saved at once, so a component with several unmapped
                    // names makes one SaveChangesAsync call per name. The component name recorded
                    // is this class's namespace, not the component's className.
                    MissedBinding missedBinding = new MissedBinding();
                    missedBinding.ComponentName = typeof(Migration).Namespace;
                    missedBinding.PropertyName = tmpObj.type;
                    _context.MissedBindings.Add(missedBinding);
                    await _context.SaveChangesAsync();
                }
            }
            return returnArray;
        }
        else
        {
            return new List<Binding>();
        }
    }
}
