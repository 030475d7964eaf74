/*
 * Turns one XML component that describes a slider into a Slider widget, and turns that component's
 * bindings into Binding objects that point at the widget's fields by dotted paths.
 * parseComponentProperties reads geometry, orientation, values and limits from the properties
 * element. Only when a styles element exists does it also read fonts, thumb and track styling, and
 * then it returns the filled widget. parseBindingAsync maps each binding name to a widget path and
 * drops repeated bindings. It records names it cannot map in the MissedBindings table through the
 * injected DatabaseContext. The two methods share nothing but that context and can be called in
 * either order.
 */
using System.Reflection.Metadata;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using static System.Net.Mime.MediaTypeNames;

namespace CyleRia.Models.SliderWidget
{
    /// <summary>
    /// Holds only the database context, which is needed just for logging unmapped binding names;
    /// all parsing state lives in locals.
    /// </summary>
    public class Migration
    {
        /// <summary>
        /// Used only by parseBindingAsync, which adds a MissedBindings row and saves once for each
        /// binding name it could not map.
        /// </summary>
        private readonly DatabaseContext _context;
        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Builds the widget field by field, with each value read from XML and a fallback for when
        /// it is absent. The component needs a properties element and a className attribute,
        /// because both are read directly here. A present x or y is shifted by the parent offset,
        /// so x = 10 with parentX = 100 gives position.x = 110. The result is returned as dynamic.
        /// </summary>
        public dynamic parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            Slider myWidget = new Slider();
            // This one sequence of property elements is reused for every read below, including
            // several style lookups that search properties instead of styles.
            var properties = component.Element("properties").Elements("property");
            // Taken once here, this flag decides whether the whole styling block further down
            // runs. With no styles element, the widget keeps its defaults plus the fixed colours.
            var hasStyles = component.Elements("styles").Any();
            var className = component.Attribute("className").Value;

            // A null result means the property is absent, and the Slider keeps its own default
            // width.
            var width = Helper.parseXMLElement(properties, "int", "width");
            if (width != null)
            {
                myWidget.size.width = width;
            }
            var height = Helper.parseXMLElement(properties, "int", "height");
            if (height != null)
            {
                // Height is raised to a minimum of 55, so 40 becomes 55 and 70 stays 70. The local
                // height keeps the raw value, which the track rounding further down uses.
                myWidget.size.height = height < 55 ? 55 : height;
            }

            var x = Helper.parseXMLElement(properties, "int", "x");
            if (x != null)
            {
                myWidget.position.x = x + parentX;
            }
            var y = Helper.parseXMLElement(properties, "int", "y");
            if (y != null)
            {
                myWidget.position.y = y + parentY;
            }

            // Orientation comes from the class name. Class names not listed here leave the
            // Slider's default orientation in place.
            switch (className)
            {
                case "xcelsius.controls.sliderClasses.HSlider":
                case "xcelsius.controls.sliderClasses.HSlider2":
                case "xcelsius.controls.sliderClasses.DualSlider":
                case "xcelsius.controls.sliderClasses.DualSlider2":
                    myWidget.orientation = "horizontal";
                    break;
                case "xcelsius.controls.sliderClasses.VSlider":
                case "xcelsius.controls.sliderClasses.VSlider2":
                    myWidget.orientation = "vertical";
                    break;
                case "com.infosol.uklabs.BasicSlider":
                    // BasicSlider carries its own orientation property, which is lower-cased, so
                    // "Vertical" becomes "vertical". It defaults to horizontal when absent.
                    var bsOrientation = Helper.parseXMLElement(properties, "string", "orientation");
                    if (bsOrientation != null)
                    {
                        myWidget.orientation = ((string)bsOrientation).ToLower();
                    }
                    else
                    {
                        myWidget.orientation = "horizontal";
                    }
                    break;
            }

            // limitsEnabled is first read as a bool, and an absent value disables the min/max
            // labels. If that read throws for any reason, the catch reads it again as an int.
            try
            {
                var limitsEnabled = Helper.parseXMLElement(properties, "bool", "limitsEnabled");
                if (limitsEnabled != null)
                {
                    myWidget.minMax.enabled = limitsEnabled;
                }
                else
                {
                    myWidget.minMax.enabled = false;
                }
            }
            catch (Exception)
            {
                // In the int form, only 1 enables the limits. A value of 0, any other number or an
                // absent value disables them.
                var limitsEnabled = Helper.parseXMLElement(properties, "int", "limitsEnabled");
                switch (limitsEnabled)
                {
                    case 0:
                        myWidget.minMax.enabled = false;
                        break;
                    case 1:
                        myWidget.minMax.enabled = true;
                        break;
                    default:
                        myWidget.minMax.enabled = false;
                        break;
                }
            }

            // The int valueEnabled is read first, with the bool showLabels as the fallback.
            // Convert.ToInt32 turns true into 1 and false into 0, and a value absent under both
            // names counts as 1.
            var valueEnabled = Helper.parseXMLElement(properties, "int", "valueEnabled")
                ?? Helper.parseXMLElement(properties, "bool", "showLabels");
            
            var ValueEnabled = Convert.ToInt32(valueEnabled == null ? 1 : valueEnabled);
            // Only 0 disables the end values. For example, 1, 2 or a missing value all enable
            // them.
            switch(ValueEnabled)
            {
                case 0:
                    myWidget.endVals.enabled = false;
                    break;
                case 1:
                    myWidget.endVals.enabled = true;
                    break;
                default:
                    myWidget.endVals.enabled = true;
                    break;
            }

            // Dual sliders switch to range mode. value1 starts at 20 and lowValue replaces it when
            // present. value2 is set only from highValue, otherwise the Slider default stays.
            if(className == "xcelsius.controls.sliderClasses.DualSlider" || className == "xcelsius.controls.sliderClasses.DualSlider2")
            {
                myWidget.range = true;
                myWidget.value1 = 20;

                var lowValue = Helper.parseXMLElement(properties, "int", "lowValue");
                if (lowValue != null)
                {
                    myWidget.value1 = lowValue;
                }

                var highValue = Helper.parseXMLElement(properties, "int", "highValue");
                if (highValue != null)
                {
                    myWidget.value2 = highValue;
                }
            }
            else if(className == "com.infosol.uklabs.BasicSlider")
            {
                // BasicSlider uses value1 with a default of 25. It becomes a range only when
                // doubleSlider is true, and then value2 defaults to 75.
                var value1 = Helper.parseXMLElement(properties, "int", "value1");
                if (value1 != null)
                {
                    myWidget.value1 = value1;
                }
                else
                {
                    myWidget.value1 = 25;
                }

                var doubleSlider = Helper.parseXMLElement(properties, "bool", "doubleSlider");
                // The null test runs first, so an absent doubleSlider is never used as a bool.
                if (doubleSlider != null && doubleSlider)
                {
                    myWidget.range = true;
                    var value2 = Helper.parseXMLElement(properties, "int", "value2");
                    if(value2 != null)
                    {
                        myWidget.value2 = value2;
                    }
                    else
                    {
                        myWidget.value2 = 75;
                    }
                }
            }
            else
            {
                // Every other class is a single-value slider whose only value comes from value.
                var value = Helper.parseXMLElement(properties, "int", "value");
                if (value != null)
                {
                    myWidget.value1 = value;
                }
            }

            // Limits default to 0 and 100 and the step defaults to 1. Nothing here checks that min
            // is below max or that the values lie between them.
            var minimum = Helper.parseXMLElement(properties, "int", "minimum");
            if (minimum != null)
            {
                myWidget.min = minimum;
            }
            else
            {
                myWidget.min = 0;
            }

            var maximum = Helper.parseXMLElement(properties, "int", "maximum");
            if (maximum != null)
            {
                myWidget.max = maximum;
            }
            else
            {
                myWidget.max = 100;
            }

            var roundTo = Helper.parseXMLElement(properties, "int", "roundTo");
            if (roundTo != null)
            {
                myWidget.step.rawVal = roundTo;
            }
            else
            {
                myWidget.step.rawVal = 1;
            }

            // Fixed Values:
            myWidget.bar.color.color[0].color = "#EEEEEE";
            // These fixed BasicSlider colours are set before the styles block, so style values
            // such as thumbColor, thumbBorderColor or trackColor can still replace them.
            if (className == "com.infosol.uklabs.BasicSlider")
            {
                myWidget.handle.fill.color[0].color = "#1ABC9C";
                myWidget.handle.border.color[0].color = "#1ABC9C";
                myWidget.bar.fill.color[0].color = "#EEEEEE";
            }

            if (hasStyles)
            {
                // Every style read below is guarded by hasStyles, so nothing here runs for
                // components without a styles element.
                var styles = component.Element("styles").Elements("property");

                var valuePosition = Helper.parseXMLStyle(styles, "string", "valuePosition");
                if (valuePosition != null)
                {
                    myWidget.endVals.font.align = valuePosition;
                }
                // Each font setting for the value text prefers the valueStyleName key and falls
                // back to the matching title key.
                var valueFontFamily = Helper.parseXMLStyle(styles, "string", "valueStyleName.fontFamily")
                    ?? Helper.parseXMLStyle(styles, "string", "titleFontFamily");
                if (valueFontFamily != null)
                {
                    myWidget.endVals.font.family = valueFontFamily;
                }
                var valueFontSize = Helper.parseXMLStyle(styles, "int", "valueStyleName.fontSize")
                    ?? Helper.parseXMLStyle(styles, "int", "titleFontSize");
                if (valueFontSize != null)
                {
                    myWidget.endVals.font.size = valueFontSize;
                }
                var valueFontStyle = Helper.parseXMLStyle(styles, "string", "valueStyleName.fontStyle")
                    ?? Helper.parseXMLStyle(styles, "string", "titleFontStyle");
                if (valueFontStyle != null)
                {
                    myWidget.endVals.font.style = valueFontStyle;
                }
                var valueFontWeight = Helper.parseXMLStyle(styles, "string", "valueStyleName.fontWeight")
                    ?? Helper.parseXMLStyle(styles, "string", "titleFontWeight");
                if (valueFontWeight != null)
                {
                    myWidget.endVals.font.weight = valueFontWeight;
                }
                var valueTextDecoration = Helper.parseXMLStyle(styles, "string", "valueStyleName.textDecoration");
                if (valueTextDecoration != null)
                {
                    myWidget.endVals.font.decoration = valueTextDecoration;
                }
                // The fallback for colour looks up titleFontColor in properties, not in styles.
                var valueFontColor = Helper.parseXMLStyle(styles, "color", "valueStyleName.color")
                    ?? Helper.parseXMLStyle(properties, "color", "titleFontColor");
                if (valueFontColor != null)
                {
                    myWidget.endVals.font.color[0].color = valueFontColor;
                }

                // The min/max label font reads only limitsStyleName keys and has no fallback.
                var limitsFontFamily = Helper.parseXMLStyle(styles, "string", "limitsStyleName.fontFamily");
                if (limitsFontFamily != null)
                {
                    myWidget.minMax.font.family = limitsFontFamily;
                }
                var limitsFontSize = Helper.parseXMLStyle(styles, "int", "limitsStyleName.fontSize");
                if (limitsFontSize != null)
                {
                    myWidget.minMax.font.size = limitsFontSize;
                }
                var limitsFontStyle = Helper.parseXMLStyle(styles, "string", "limitsStyleName.fontStyle");
                if (limitsFontStyle != null)
                {
                    myWidget.minMax.font.style = limitsFontStyle;
                }
                var limitsFontWeight = Helper.parseXMLStyle(styles, "string", "limitsStyleName.fontWeight");
                if (limitsFontWeight != null)
                {
                    myWidget.minMax.font.weight = limitsFontWeight;
                }
                var limitsTextDecoration = Helper.parseXMLStyle(styles, "string", "limitsStyleName.textDecoration");
                if (limitsTextDecoration != null)
                {
                    myWidget.minMax.font.decoration = limitsTextDecoration;
                }
                var limitsFontColor = Helper.parseXMLStyle(styles, "color", "limitsStyleName.color");
                if (limitsFontColor != null)
                {
                    myWidget.minMax.font.color[0].color = limitsFontColor;
                }

                // The thumb border is switched off unless thumbShowBorder is present, and then it
                // takes that value.
                var thumbShowBorder = Helper.parseXMLStyle(styles, "bool", "thumbShowBorder");
                if (thumbShowBorder != null)
                {
                    myWidget.handle.border.enabled = thumbShowBorder;
                }
                else
                {
                    myWidget.handle.border.enabled = false;
                }
                // The thumb border colour is looked up in properties, not in styles.
                var thumbBorderColor = Helper.parseXMLStyle(properties, "color", "thumbBorderColor");
                if (thumbBorderColor != null)
                {
                    myWidget.handle.border.color[0].color = thumbBorderColor;
                }
                var thumbBorderThickness = Helper.parseXMLStyle(styles, "int", "thumbBorderThickness");
                if (thumbBorderThickness != null)
                {
                    myWidget.handle.border.thickness = thumbBorderThickness;
                }
                // The thumb colour fills the handle. For every class except BasicSlider it also
                // replaces the border colour, so it overrides a thumbBorderColor set just above.
                var thumbColor = Helper.parseXMLStyle(styles, "color", "thumbStyleName.customColor")
                    ?? Helper.parseXMLStyle(properties, "color", "thumbColor");
                if (thumbColor != null)
                {
                    myWidget.handle.fill.color[0].color = thumbColor;
                    if(className != "com.infosol.uklabs.BasicSlider")
                    myWidget.handle.border.color[0].color = thumbColor;
                }
                // The corner radius is read only when thumbPerfectlyRounded is present and false.
                // When it is absent or true, the handle radius is left unchanged.
                var thumbPerfectlyRounded = Helper.parseXMLStyle(styles, "bool", "thumbPerfectlyRounded");
                if (thumbPerfectlyRounded != null)
                {
                    if(thumbPerfectlyRounded == false)
                    {
                        var thumbCornerRadius = Helper.parseXMLStyle(styles, "int", "thumbCornerRadius");
                        if (thumbCornerRadius != null)
                        {
                            myWidget.handle.radius = thumbCornerRadius;
                        }
                    }
                }

                // As with the thumb, the track border is off unless trackShowBorder is given.
                var trackShowBorder = Helper.parseXMLStyle(styles, "bool", "trackShowBorder");
                if (trackShowBorder != null)
                {
                    myWidget.bar.border.enabled = trackShowBorder;
                }
                else
                {
                    myWidget.bar.border.enabled = false;
                }
                var trackBorderThickness = Helper.parseXMLStyle(styles, "int", "trackBorderThickness");
                if (trackBorderThickness != null)
                {
                    myWidget.bar.border.thickness = trackBorderThickness;
                }
                // A perfectly rounded track uses half the raw height read earlier, before the 55
                // minimum. A height of 60 gives a radius of 30, and a height of 40 gives 20.
                var trackPerfectlyRounded = Helper.parseXMLStyle(styles, "bool", "trackPerfectlyRounded");
                if (trackPerfectlyRounded != null)
                {
                    if (trackPerfectlyRounded == true)
                    {
                        dynamic height2 = height / 2;
                        myWidget.bar.radius = height2;
                        myWidget.bar.border.radius.topLeft = height2;
                        myWidget.bar.border.radius.topRight = height2;
                        myWidget.bar.border.radius.bottomLeft = height2;
                        myWidget.bar.border.radius.bottomRight = height2;
                    }
                }
                // This is read after the rounded case, so an explicit trackCornerRadius replaces
                // the half-height radius on the bar and on all four border corners.
                var trackCornerRadius = Helper.parseXMLStyle(styles, "int", "trackCornerRadius");
                if (trackCornerRadius != null)
                {
                    myWidget.bar.radius = trackCornerRadius;
                    myWidget.bar.border.radius.topLeft = trackCornerRadius;
                    myWidget.bar.border.radius.topRight = trackCornerRadius;
                    myWidget.bar.border.radius.bottomLeft = trackCornerRadius;
                    myWidget.bar.border.radius.bottomRight = trackCornerRadius;
                }
                // The track border colour is looked up in properties, not in styles.
                var trackBorderColor = Helper.parseXMLStyle(properties, "color", "trackBorderColor");
                if (trackBorderColor != null)
                {
                    myWidget.bar.border.color[0].color = trackBorderColor;
                }
                // The track colour replaces both the fill and the bar colour, overriding the fixed
                // "#EEEEEE".
                var trackColor = Helper.parseXMLStyle(styles, "color", "gutterStyleName.customColor")
                    ?? Helper.parseXMLStyle(properties, "color", "trackColor");
                if (trackColor != null)
                {
                    myWidget.bar.fill.color[0].color = trackColor;
                    myWidget.bar.color.color[0].color = trackColor;
                }
            }

            // displayKey is read from properties whether or not styles exist, and it fills the
            // dynamic visibility value.
            var displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null)
            {
                myWidget.dynamicVisibility.value = displayKey;
            }

            return myWidget;
        }

        /// <summary>
        /// Returns the bindings that could be mapped, in document order. For every binding,
        /// Helper.InitialBindingProperties builds the object and the name element supplies the
        /// type, so each property needs a name element. Mapping happens only when range.alpha is
        /// not empty. Otherwise the property keeps what InitialBindingProperties gave it.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var bindings = component.Elements("bindings");
            // Any bindings element counts. Its property children from all such elements are taken
            // together below.
            if (bindings.ToArray().Length != 0)
            {
                var properties = bindings.Elements("property");
                var returnArray = new List<Binding>();

                foreach (var property in properties)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(property);
                    tmpObj.type = property.Element("name").Value;

                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A binding is a repeat when one with the same type and alpha range has
                        // already been added, and it is marked "skip". For example, a second "x"
                        // binding to the same range is dropped. Only bindings in returnArray are
                        // compared.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            // Each source name is mapped to a dotted path into the Slider, and
                            // several names share one target, such as value, value1 and lowValue
                            // all going to value1. In the paths, ".0." selects the first entry of
                            // a colour list. Names not listed leave the property as it was.
                            switch (tmpObj.type)
                            {
                                case "x":
                                    tmpObj.property = "position.x";
                                    break;
                                case "y":
                                    tmpObj.property = "position.y";
                                    break;
                                case "height":
                                    tmpObj.property = "size.height";
                                    break;
                                case "width":
                                    tmpObj.property = "size.width";
                                    break;
                                case "title":
                                    tmpObj.property = "title.text";
                                    break;
                                case "value1":
                                case "value":
                                case "lowValue":
                                    tmpObj.property = "value1";
                                    break;
                                case "value2":
                                case "highValue":
                                    tmpObj.property = "value2";
                                    break;
                                case "minimum":
                                    tmpObj.property = "min";
                                    break;
                                case "maximum":
                                    tmpObj.property = "max";
                                    break;
                                case "roundTo":
                                    tmpObj.property = "step.rawVal";
                                    break;
                                case "titleFontColor":
                                case "valueStyleName.color":
                                    tmpObj.property = "endVals.font.color.0.color";
                                    break;
                                case "limitsStyleName.color":
                                    tmpObj.property = "minMax.font.color.0.color";
                                    break;
                                case "thumbColor":
                                case "thumbStyleName.customColor":
                                    tmpObj.property = "handle.fill.color.0.color";
                                    break;
                                case "thumbBorderColor":
                                    tmpObj.property = "handle.border.color.0.color";
                                    break;
                                case "trackBorderColor":
                                    tmpObj.property = "bar.border.color.0.color";
                                    break;
                                case "trackColor":
                                case "gutterStyleName.customColor":
                                    tmpObj.property = "bar.fill.color.0.color";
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
                    // Mapped bindings are kept, and bindings marked "skip" are dropped without a
                    // trace. Only a null property is logged as missed.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // The component name recorded is the namespace string of Migration,
                        // "CyleRia.Models.SliderWidget", and the missed property is the binding's
                        // type.
                        var MissedB = new MissedBinding
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(MissedB);
                        // Saving happens once per missed binding, so rows written earlier stay
                        // stored even if a later iteration throws.
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            else
            {
                // With no bindings element, the caller gets an empty list and nothing is written
                // to the database.
                return new List<Binding>();
            }
        }
    }
}
