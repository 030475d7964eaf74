/*
 * Converts one push-button component, given as XML with a properties list and optional styles and
 * bindings sections, into a PushButton model and a list of Binding objects.
 * parseComponentProperties starts from fixed defaults and overwrites them in order: geometry and
 * label from properties, then colors for one specific class name, then style values. Later steps
 * win over earlier ones. parseBindingAsync maps each bound source name to a dot path into the
 * PushButton model. Through the injected DatabaseContext, it records and saves every binding it
 * cannot map as a MissedBinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using static CyleRia.Models.Migration.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ICSharpCode.SharpZipLib.Zip;
using System.IO.Compression;

namespace CyleRia.Models.PushButtonWidget
{
    public class Migration
    {

        /// <summary>
        /// Used only by parseBindingAsync, to store unmapped bindings; parseComponentProperties
        /// never touches the database.
        /// </summary>
        private readonly DatabaseContext _context;
        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns a PushButton typed as object. parentX and parentY are offsets that turn a
        /// child's x/y into absolute coordinates; for example x=10 inside a parent at 100 gives
        /// position.x=110. A null offset makes the sum null.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            var returnArray = new PushButton();

            // These defaults hold unless the styles section later overrides the radius, through
            // perfectlyRounded or cornerRadius.
            returnArray.label.font.align = "center";
            returnArray.border.radius.topRight = 2;
            returnArray.border.radius.bottomLeft = 2;


            // Assumes a properties element exists; without one, Element returns null and the
            // Elements call throws.
            IEnumerable<XElement> node = component
                .Element("properties")
                .Elements("property");

            // Throws if the component has no className attribute, because Attribute returns null
            // before .Value is read.
            var className = component.Attribute("className").Value;

            var hasStyles = component.Elements("styles").Any();


            // Each property is applied only when present, so a missing one keeps the PushButton's
            // own default.
            var width = Helper.parseXMLElement(node, "int", "width");
            if (width != null)
            {
                returnArray.size.width = width;
            }

            var height = Helper.parseXMLElement(node, "int", "height");
            if (height != null)
            {
                returnArray.size.height = height;
            }

            var x = Helper.parseXMLElement(node, "int", "x");
            if (x != null)
            {
                returnArray.position.x = x + parentX;
            }

            var y = Helper.parseXMLElement(node, "int", "y");
            if (y != null)
            {
                returnArray.position.y = y + parentY;
            }

            // The bool showTitle is preferred, with the int labelEnabled as a fallback.
            // Convert.ToInt32 maps true to 1, so either form gives enabled only for true or 1; 0
            // or false disables the label.
            var labelEnabled = Helper.parseXMLElement(node, "bool", "showTitle") ?? Helper.parseXMLElement(node, "int", "labelEnabled");

            if (labelEnabled != null)
            {
                returnArray.label.enabled = Convert.ToInt32(labelEnabled) == 1;
            }
            else
            {
                returnArray.label.enabled = true;
            }

            // label is preferred over title; with neither, the text falls back to "Push Button".
            var label = Helper.parseXMLElement(node, "string", "label") ?? Helper.parseXMLElement(node, "string", "title");

            if (label != null)
            {
                returnArray.label.text = label;
            }
            else
            {
                returnArray.label.text = "Push Button";
            }

            // One backgroundEnabled value drives the fill switch of all three states: default,
            // pressed and hovered.
            var pushbuttonEnabled = Helper.parseXMLElement(node, "bool", "backgroundEnabled");

            if (pushbuttonEnabled != null)
            {
                returnArray.style.defaultButton.fill.enabled = pushbuttonEnabled;
            }

            if (pushbuttonEnabled != null)
            {
                returnArray.style.pressedButton.fill.enabled = pushbuttonEnabled;
            }

            if (pushbuttonEnabled != null)
            {
                returnArray.style.hoveredButton.fill.enabled = pushbuttonEnabled;
            }

            // All three state opacities read the same "alpha" property, so each state's first fill
            // color gets the same alpha.
            var upopacity = Helper.parseXMLElement(node, "decimal", "alpha");

            if (upopacity != null)
            {
                returnArray.style.defaultButton.fill.color[0].alpha = upopacity;
            }

            var downopacity = Helper.parseXMLElement(node, "decimal", "alpha");

            if (downopacity != null)
            {
                returnArray.style.pressedButton.fill.color[0].alpha = downopacity;
            }

            var overopacity = Helper.parseXMLElement(node, "decimal", "alpha");

            if (overopacity != null)
            {
                returnArray.style.hoveredButton.fill.color[0].alpha = overopacity;
            }

            // outlineColor is kept in scope because the cornerRadius branch below checks whether
            // it was given.
            var outlineColor = Helper.parseXMLElement(node, "color", "borderColor");

            if (outlineColor != null)
            {
                returnArray.border.color[0].color = outlineColor;
            }

            // SpecificClasses

            if (className == "com.infosol.uklabs.BasicButton")
            {
                // For this class name the three state fill and text colors are fixed here. This
                // runs before the styles section, so any custom colors found there replace these
                // values.
                returnArray.style.defaultButton.fill.color[0].color = "#1ABC9C";
                returnArray.label.font.color[0].color = "#FFFFFF";
                returnArray.style.defaultButton.text[0].color = "#FFFFFF";

                returnArray.style.pressedButton.fill.color[0].color = "#16A085";
                returnArray.style.pressedButton.text[0].color = "#DFE4ED";

                returnArray.style.hoveredButton.fill.color[0].color = "#2BCDAD";
                returnArray.style.hoveredButton.text[0].color = "#FFFFFF";
            }


            // Everything in this block reads from the styles element and runs only when the
            // component has one.
            if (hasStyles)
            {
                IEnumerable<XElement> styleNode = component
                        .Element("styles")
                        .Elements("property");

                // perfectlyRounded takes precedence over cornerRadius: when it is true, the
                // cornerRadius branch below is skipped.
                var perfectlyRounded = Helper.parseXMLStyle(styleNode, "bool", "perfectlyRounded");

                if (perfectlyRounded != null && perfectlyRounded == true)
                {
                    // A radius of half the height makes the ends fully round; height 40 gives 20
                    // on every corner. If no height was parsed, the radius is null.
                    var borderRadiusValue = height / 2;

                    returnArray.border.radius.topLeft = borderRadiusValue;
                    returnArray.border.radius.topRight = borderRadiusValue;
                    returnArray.border.radius.bottomLeft = borderRadiusValue;
                    returnArray.border.radius.bottomRight = borderRadiusValue;

                }


                var showBorder = Helper.parseXMLStyle(styleNode, "bool", "showBorder");

                if (showBorder != null)
                {
                    returnArray.border.enabled = showBorder;
                }

                // cornerRadius is read from the style properties, and all four corners get the
                // same value, replacing the 2-pixel defaults set above.
                var borderRadiusValueParsed = Helper.parseXMLElement(styleNode, "int", "cornerRadius");
                if (borderRadiusValueParsed != null && (perfectlyRounded == null || perfectlyRounded == false))
                {
                    // With a corner radius but no borderColor property, the border color is made
                    // fully transparent. The rounded shape then shows without a visible outline.
                    if (outlineColor == null)
                    {
                        returnArray.border.color[0].alpha = 0;
                    }

                    returnArray.border.radius.topLeft = borderRadiusValueParsed;
                    returnArray.border.radius.topRight = borderRadiusValueParsed;
                    returnArray.border.radius.bottomLeft = borderRadiusValueParsed;
                    returnArray.border.radius.bottomRight = borderRadiusValueParsed;
                }




                var borderThickness = Helper.parseXMLStyle(styleNode, "int", "borderThickness");

                if (borderThickness != null)
                {
                    returnArray.border.thickness = borderThickness;
                }

                // Each style below is looked up under two names, the first taking priority, e.g.
                // fontWeight before titleFontWeight.
                var titleFontWeight = Helper.parseXMLStyle(styleNode, "string", "fontWeight") ?? Helper.parseXMLStyle(styleNode, "string", "titleFontWeight");

                if (titleFontWeight != null)
                {
                    returnArray.label.font.weight = titleFontWeight;
                }

                var titleFontStyle = Helper.parseXMLStyle(styleNode, "string", "fontStyle") ?? Helper.parseXMLStyle(styleNode, "string", "titleFontStyle");

                if (titleFontStyle != null)
                {
                    returnArray.label.font.style = titleFontStyle;
                }

                var titleDecoration = Helper.parseXMLStyle(styleNode, "string", "textDecoration");

                if (titleDecoration != null)
                {
                    returnArray.label.font.decoration = titleDecoration;
                }

                // Colors are taken from the styles section first, with the matching key in the
                // properties list as the fallback. They are applied only inside this block, so a
                // component without styles never reads the fallback keys.
                var defaultColor = Helper.parseXMLStyle(styleNode, "color", "upStyleName.customColor") ?? Helper.parseXMLStyle(node, "color", "defaultColor");

                if (defaultColor != null)
                {
                    returnArray.style.defaultButton.fill.color[0].color = defaultColor;
                }

                var pressedColor = Helper.parseXMLStyle(styleNode, "color", "downStyleName.customColor") ?? Helper.parseXMLStyle(node, "color", "pressedColor");

                if (pressedColor != null)
                {
                    returnArray.style.pressedButton.fill.color[0].color = pressedColor;
                }

                var overColor = Helper.parseXMLStyle(styleNode, "color", "overStyleName.customColor") ?? Helper.parseXMLStyle(node, "color", "overColor");

                if (overColor != null)
                {
                    returnArray.style.hoveredButton.fill.color[0].color = overColor;
                }

                // The key "color" here is the label's font color, not a fill color.
                var titleFontColor = Helper.parseXMLStyle(styleNode, "color", "color") ?? Helper.parseXMLStyle(node, "color", "titleFontColor");

                if (titleFontColor != null)
                {
                    returnArray.label.font.color[0].color = titleFontColor;
                }

                // Rollover and selected text colors go to the hovered and pressed text entries,
                // not to the label's base font color.
                var titleOverColor = Helper.parseXMLStyle(styleNode, "color", "textRollOverColor") ?? Helper.parseXMLStyle(node, "color", "titleOverColor");

                if (titleOverColor != null)
                {
                    returnArray.style.hoveredButton.text[0].color = titleOverColor;
                }

                var titlePressedColor = Helper.parseXMLStyle(styleNode, "color", "textSelectedColor") ?? Helper.parseXMLStyle(node, "color", "titlePressedColor");

                if (titlePressedColor != null)
                {
                    returnArray.style.pressedButton.text[0].color = titlePressedColor;
                }

                // fontSize is preferred over titleFontSize, matching the two-name lookups used for
                // weight, style and family.
                var titleFontSize = Helper.parseXMLStyle(styleNode, "int", "fontSize") ?? Helper.parseXMLStyle(styleNode, "int", "titleFontSize");

                if (titleFontSize != null)
                {
                    returnArray.label.font.size = titleFontSize;
                }

                var titleFontFamily = Helper.parseXMLStyle(styleNode, "string", "fontFamily") ?? Helper.parseXMLStyle(styleNode, "string", "titleFontFamily");

                if (titleFontFamily != null)
                {
                    returnArray.label.font.family = titleFontFamily;
                }

            }

            // Rotation is always reset to 0, whatever the source holds.
            returnArray.rotation = 0;


            // Parse visibilityBinding
            var displayKey = Helper.parseXMLElement(node, "string", "displayKey");

            // displayKey becomes the visibility value; the matching displayStatus exists only as a
            // binding target in parseBindingAsync.
            if (displayKey != null)
            {
                returnArray.dynamicVisibility.value = displayKey;
            }

            return returnArray;
        }






        /// <summary>
        /// Mapped targets use the same dot-path form as the model fields. A numeric segment stands
        /// for an array index, so label.font.color.0.color addresses label.font.color[0].color.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            // With no bindings element, an empty list is returned and nothing is written to the
            // database.
            var bindNode = component.Elements("bindings");
            if (bindNode.ToArray().Length != 0)
            {
                IEnumerable<XElement> node = bindNode.Elements("property");
                var returnArray = new List<Binding>();
                foreach (var item in node)
                {
                    // The Binding's type is the source property name, and it is the key for both
                    // the duplicate check and the switch below.
                    Binding tmpObj = Helper.InitialBindingProperties(item);
                    tmpObj.type = item.Element("name").Value;
                    // A target path is assigned here only when range.alpha is non-empty; otherwise
                    // property keeps whatever InitialBindingProperties set.
                    if (!String.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A second binding with the same type and range.alpha as one already
                        // accepted is marked "skip". It is neither returned nor recorded as
                        // missed, so only the first of such duplicates survives.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            // Several source names share one target; for example layoutX and x
                            // both map to position.x. A name not listed leaves property unassigned
                            // and falls through to the missed-binding path.
                            switch (tmpObj.type)
                            {
                                case "layoutX":
                                case "x":
                                    tmpObj.property = "position.x";
                                    break;
                                case "layoutY":
                                case "y":
                                    tmpObj.property = "position.y";
                                    break;
                                case "layoutH":
                                case "height":
                                    tmpObj.property = "size.height";
                                    break;
                                case "layoutW":
                                case "width":
                                    tmpObj.property = "size.width";
                                    break;
                                case "label":
                                case "title":
                                    tmpObj.property = "label.text";
                                    break;
                                case "color":
                                case "titleFontColor":
                                    // color and titleFontColor both map to the label font color,
                                    // the same pair parseComponentProperties reads.
                                    tmpObj.property = "label.font.color.0.color";
                                    break;
                                case "upStyleName.customColor":
                                case "defaultColor":
                                    tmpObj.property = "style.defaultButton.fill.color.0.color";
                                    break;
                                case "pressedColor":
                                case "downStyleName.customColor":
                                    tmpObj.property = "style.pressedButton.fill.color.0.color";
                                    break;
                                case "textSelectedColor":
                                case "titlePressedColor":
                                    tmpObj.property = "style.pressedButton.text.0.color";
                                    break;
                                case "overColor":
                                    tmpObj.property = "style.hoveredButton.fill.color.0.color";
                                    break;
                                case "titleOverColor":
                                    tmpObj.property = "style.hoveredButton.text.0.color";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "sourceData":
                                    tmpObj.property = "dataInsertion.sourceData";
                                    break;
                                case "insertIn":
                                case "destination":
                                    tmpObj.property = "dataInsertion.destinationData";
                                    break;
                            }
                        }
                    }
                    // Three outcomes follow: a mapped binding is returned, a "skip" is silently
                    // dropped, and a null property is logged as missed.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // ComponentName is the namespace name of this class, so all missed
                        // bindings logged here share one component name.
                        var missedBinding = new MissedBinding()
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(missedBinding);
                        // Changes are saved once per missed binding inside the loop, so a
                        // component with several unmapped bindings causes several database round
                        // trips.
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            else
            {
                // Returned when there is no bindings element at all; a bindings element with no
                // property children reaches the branch above and also yields an empty list.
                return new List<Binding>();
            }
        }


    }
}
