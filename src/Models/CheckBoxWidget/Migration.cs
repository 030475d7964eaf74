/*
 * Converts an XML description of a check box component into a CheckBox model, and turns the
 * component's bindings into Binding records. parseComponentProperties starts from fixed defaults,
 * then reads the "properties" element and, when present, the "styles" element. Later assignments
 * overwrite earlier ones, so the order of the blocks decides which source wins. parseBindingAsync
 * maps each binding name to a dotted property path on the model and drops repeats. It stores names
 * it cannot map as MissedBinding rows through the DatabaseContext held by the instance. The
 * unqualified helpers parseXMLElement, parseXMLStyle and InitialBindingProperties come from the
 * static import of Helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using static CyleRia.Models.Migration.Helper;

namespace CyleRia.Models.CheckBoxWidget
{
    public class Migration
    {
        /// <summary>
        /// Used only by parseBindingAsync, to add and save MissedBinding rows;
        /// parseComponentProperties never touches it.
        /// </summary>
        private readonly DatabaseContext _context;
        public Migration(DatabaseContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Precondition: the component needs a "properties" child and a "className" attribute, or
        /// the first lines throw. parentX and parentY default to 0, but an explicit null makes the
        /// (int) casts below throw whenever x or y is present.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            CheckBox checkBox = new CheckBox();
            var properties = component.Element("properties").Elements("property");
            var className = component.Attribute("className").Value;

            // Height feeds the single size value of the check box style; no width is read here.
            var height = parseXMLElement(properties, "int", "height");
            if (height != null)
                checkBox.checkBoxStyle.size = (int)height;

            // Positions are relative to the parent, so x = 5 inside a parent at parentX = 100
            // gives position.x = 105.
            var x = parseXMLElement(properties, "int", "x");
            if (x != null)
                checkBox.position.x = (int)parentX + (int)x;

            var y = parseXMLElement(properties, "int", "y");
            if (y != null)
                checkBox.position.y = (int)parentY + (int)y;

            // The outer border corners and the rotation are always forced to 0, whatever the XML
            // says.
            checkBox.border.radius.topLeft = 0;
            checkBox.border.radius.topRight = 0;
            checkBox.border.radius.bottomLeft = 0;
            checkBox.border.radius.bottomRight = 0;

            checkBox.rotation = 0;

            var borderAlpha = parseXMLElement(properties, "decimal", "borderAlpha");
            var borderColor = parseXMLElement(properties, "color", "borderColor");
            // The Color object is built even when no borderColor exists, but it is assigned only
            // when borderColor is non-null. A borderAlpha given without a borderColor therefore
            // has no effect.
            Color tmpcolor = new Color("#000000");
            tmpcolor.color = borderColor;
            if (borderAlpha != null)
                tmpcolor.alpha = borderAlpha;
            List<Color> tmpBorderColors = new List<Color>() { tmpcolor };
            if (borderColor != null)
                checkBox.border.color = tmpBorderColors;


            var borderEnabled = parseXMLElement(properties, "bool", "borderEnabled");
            if (borderEnabled != null)
                checkBox.border.enabled = borderEnabled;

            // The boolean is stored as the string "selected" or "unselected"; when the property is
            // absent, selectedItem keeps the model's default.
            var selected = parseXMLElement(properties, "bool", "selected");
            if (selected != null)
            {
                if (selected == true)
                {
                    checkBox.selectedItem = "selected";
                }
                else
                {
                    checkBox.selectedItem = "unselected";
                }
            }

            var labelClickEnabled = parseXMLElement(properties, "bool", "labelClickEnabled");
            if (labelClickEnabled != null)
                checkBox.labelClickedEnabled = labelClickEnabled;

            // The "Check Box" fallback text applies only to the BasicCheckBox class name; other
            // classes without a label keep the model's default text.
            var label = parseXMLElement(properties, "string", "label");
            if (label != null)
            { checkBox.label.text = label; }
            else
            { if (label == null && className == "com.infosol.uklabs.BasicCheckBox")
                checkBox.label.text = "Check Box"; }

            // showTitle is consulted only when showLabel is absent, so showLabel wins when both
            // exist.
            var showLabel = parseXMLElement(properties, "bool", "showLabel") ?? parseXMLElement(properties, "bool", "showTitle");
            if (showLabel != null)
                checkBox.label.enabled = showLabel;

            var labelPlacement = parseXMLElement(properties, "string", "labelPlacement");
            if (labelPlacement != null)
                checkBox.label.placement = labelPlacement;

            var labelXOffset = parseXMLElement(properties, "int", "labelXOffset");
            if (labelXOffset != null)
                checkBox.label.xOffset = labelXOffset;

            var labelYOffset = parseXMLElement(properties, "int", "labelYOffset");
            if (labelYOffset != null)
                checkBox.label.yOffset = labelYOffset;

            var displayKey = parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null)
                checkBox.dynamicVisibility.value = displayKey;

            // Takes the first property named "sourceData" and reads the child elements of its
            // value/array. The lookup throws if any property lacks a "name" element, or if the
            // matched property has no value/array.
            var sourceData = properties
                .Where(xel => xel.Element("name").Value == "sourceData")
                .FirstOrDefault()?.Element("value").Element("array")
                .Elements().ToArray();
            // Only the first two array entries are used and extras are ignored. An array with
            // fewer than two entries makes the indexing throw. With no sourceData property, the
            // pair defaults to "0" and "1".
            if (sourceData != null)
            {
                checkBox.dataInsertion.sourceData.Add(sourceData[0].Value.ToString());
                checkBox.dataInsertion.sourceData.Add(sourceData[1].Value.ToString());
            }
            else
            {
                checkBox.dataInsertion.sourceData.Add("0");
                checkBox.dataInsertion.sourceData.Add("1");
            }

            checkBox.rotation = 0;

            // These defaults are set before any style parsing so that style values further down
            // can override them.
            var hasStyles = component.Elements("styles").Any();
            checkBox.checkedColor.color = "#344B6D";
            checkBox.uncheckedColor.color = "#FFFFFF";
            checkBox.label.font.family = "Verdana";
            // Records whether the styles ask for a border. It is read only by the BasicCheckBox
            // preset below, to pick black borders when no borderColor was given.
            bool labelXel = false;

            if (hasStyles)
            {
                var style = component.Element("styles").Elements("property");

                var showBorder = parseXMLStyle(style, "bool", "showBorder");
                if (showBorder != null)
                {
                    if (showBorder == true)
                    {
                        labelXel = true;
                    }
                }
            }

            // Preset for the BasicCheckBox class. It runs before the property colors and the
            // styles block, so both can still override its colors, font size and radius. The
            // indexing on color[0] assumes each state's color lists already hold an entry.
            if (className == "com.infosol.uklabs.BasicCheckBox")
            {
                checkBox.label.font.size = 18;
                SetRadius(checkBox, 1);
                checkBox.checkBoxStyle.@checked.border.enabled = true;
                checkBox.checkBoxStyle.@checked.text.color = "#999999";
                checkBox.checkBoxStyle.@unchecked.border.enabled = true;
                checkBox.checkBoxStyle.@unchecked.text.color = "#777777";
                checkBox.checkBoxStyle.hovered.border.enabled = true;
                checkBox.checkBoxStyle.hovered.text.color = "#AAAAAA";
                checkBox.checkBoxStyle.@checked.fill.color[0].color = "#16A085";
                checkBox.checkBoxStyle.@unchecked.fill.color[0].color = "#1ABC9C";
                checkBox.checkBoxStyle.hovered.fill.color[0].color = "#2BCDAD";
                // Border color precedence: an explicit borderColor, then black when the styles
                // enabled showBorder, otherwise each state's own fill color.
                if (borderColor != null)
                {
                    checkBox.checkBoxStyle.@checked.border.color[0].color = borderColor;
                    checkBox.checkBoxStyle.@unchecked.border.color[0].color = borderColor;
                    checkBox.checkBoxStyle.hovered.border.color[0].color = borderColor;
                }
                else
                {
                    if (labelXel == true)
                    {
                        checkBox.checkBoxStyle.@checked.border.color[0].color = "#000000";
                        checkBox.checkBoxStyle.@unchecked.border.color[0].color = "#000000";
                        checkBox.checkBoxStyle.hovered.border.color[0].color = "#000000";
                    }
                    else
                    {
                        checkBox.checkBoxStyle.@checked.border.color[0].color = "#16A085";
                        checkBox.checkBoxStyle.@unchecked.border.color[0].color = "#1ABC9C";
                        checkBox.checkBoxStyle.hovered.border.color[0].color = "#2BCDAD";
                    }
                }
            }

            // These colors are read from the properties collection, not from the styles, and they
            // run after the preset, so they replace its text and fill colors.
            var titleFontColor = parseXMLStyle(properties, "color", "titleFontColor");
            if (titleFontColor != null)
                checkBox.checkBoxStyle.@unchecked.text.color = titleFontColor;

            var titlePressedColor = parseXMLStyle(properties, "color", "titlePressedColor");
            if (titlePressedColor != null)
                checkBox.checkBoxStyle.@checked.text.color = titlePressedColor;

            var titleOverColor = parseXMLStyle(properties, "color", "titleOverColor");
            if (titleOverColor != null)
                checkBox.checkBoxStyle.hovered.text.color = titleOverColor;

            var defaultColor = parseXMLStyle(properties, "color", "defaultColor");
            if (defaultColor != null)
                checkBox.checkBoxStyle.@unchecked.fill.color[0].color = defaultColor;

            var pressedColor = parseXMLStyle(properties, "color", "pressedColor");
            if (pressedColor != null)
                checkBox.checkBoxStyle.@checked.fill.color[0].color = pressedColor;

            var overColor = parseXMLStyle(properties, "color", "overColor");
            if (overColor != null)
                checkBox.checkBoxStyle.hovered.fill.color[0].color = overColor;

            var markColor = parseXMLStyle(properties, "color", "markColor");
            if (markColor != null)
                checkBox.marker.color[0].color = markColor;

            // The styles block runs last, so its values override both the preset and the property
            // colors above. For example, a style "color" replaces titleFontColor on all three text
            // states.
            if (hasStyles)
            {
                var style = component.Element("styles").Elements("property");

                // Backwards compatibility for color on lower versions. Removing this compatibility may break projects.
                var color = parseXMLStyle(style, "color", "color");
                if (color != null)
                {
                    checkBox.checkBoxStyle.@unchecked.text.color = color;
                    checkBox.checkBoxStyle.@checked.text.color = color;
                    checkBox.checkBoxStyle.hovered.text.color = color;
                }

                // Each font setting falls back to its "title"-prefixed name only when the plain
                // name is missing.
                var family = parseXMLStyle(style, "string", "fontFamily") ?? parseXMLStyle(style, "string", "titleFontFamily");
                if (family != null)
                    checkBox.label.font.family = family;

                var size = parseXMLStyle(style, "int", "fontSize") ?? parseXMLStyle(style, "int", "titleFontSize");
                if (size != null)
                    checkBox.label.font.size = size;

                var fontStyle = parseXMLStyle(style, "string", "fontStyle") ?? parseXMLStyle(style, "string", "titleFontStyle");
                if (fontStyle != null)
                    checkBox.label.font.style = fontStyle;

                var fontWeight = parseXMLStyle(style, "string", "fontWeight") ?? parseXMLStyle(style, "string", "titleFontWeight");
                if (fontWeight != null)
                    checkBox.label.font.weight = fontWeight;

                var textDecoration = parseXMLStyle(style, "string", "textDecoration");
                if (textDecoration != null)
                    checkBox.label.font.decoration = textDecoration;

                // Backwards compatibility for selectedDownStyleName and selectedUpStyleName on lower versions. Removing this compatibility may break projects.
                var customSelectedDownStyleNameColor = parseXMLStyle(style, "color", "selectedDownStyleName.customColor");
                if (customSelectedDownStyleNameColor != null)
                    checkBox.uncheckedColor.color = customSelectedDownStyleNameColor;

                var customSelectedUpStyleNameColor = parseXMLStyle(style, "color", "selectedUpStyleName.customColor");
                if (customSelectedUpStyleNameColor != null)
                    checkBox.checkedColor.color = customSelectedUpStyleNameColor;

                var selectedDownStyleNameCustomColor = parseXMLStyle(style, "color", "selectedDownStyleName.customColor");
                if (selectedDownStyleNameCustomColor != null)
                    checkBox.checkBoxStyle.@checked.fill.color[0].color = selectedDownStyleNameCustomColor;

                var customUpStyleNameColor = parseXMLStyle(style, "color", "selectedUpStyleName.customColor");
                if (customUpStyleNameColor != null)
                    checkBox.checkBoxStyle.hovered.fill.color[0].color = customUpStyleNameColor;

                // Runs after the earlier defaultColor read, so upStyleName.customColor wins for
                // the unchecked fill when both are present.
                var upStyleNameCustomColor = parseXMLStyle(style, "color", "upStyleName.customColor");
                if (upStyleNameCustomColor != null)
                    checkBox.checkBoxStyle.@unchecked.fill.color[0].color = upStyleNameCustomColor;

                var showBackground = parseXMLStyle(style, "bool", "showBackground");
                if (showBackground != null)
                {
                    checkBox.checkBoxStyle.@checked.fill.enabled = showBackground;
                    checkBox.checkBoxStyle.hovered.fill.enabled = showBackground;
                    checkBox.checkBoxStyle.@unchecked.fill.enabled = showBackground;
                }

                // Re-reads showBorder to set the border flag on all three states. A false value
                // here turns off the borders the BasicCheckBox preset enabled.
                var showBorder2 = parseXMLStyle(style, "bool", "showBorder");
                if (showBorder2 != null)
                {
                    checkBox.checkBoxStyle.@checked.border.enabled = showBorder2;
                    checkBox.checkBoxStyle.hovered.border.enabled = showBorder2;
                    checkBox.checkBoxStyle.@unchecked.border.enabled = showBorder2;
                }

                // The stored value is scaled down by ten and rounded with Math.Round's default
                // to-even rule. For example, 25 gives 2.5 and then 2, and 35 gives 3.5 and then 4.
                var cornerRadius = parseXMLStyle(style, "int", "cornerRadius");
                if (cornerRadius != null)
                {
                    double tmpRadius = (double)cornerRadius / 10.0;
                    int radius = (int)Math.Round(tmpRadius);
                    SetRadius(checkBox, radius);
                }

                // Checked after cornerRadius, so perfectlyRounded = true replaces any computed
                // radius with 10.
                var perfectlyRound = parseXMLStyle(style, "bool", "perfectlyRounded");
                if (perfectlyRound != null)
                {
                    if (perfectlyRound == true)
                    {
                        SetRadius(checkBox, 10);
                    }
                }

                var markType = parseXMLStyle(style, "string", "markType");
                if (markType != null)
                    checkBox.marker.type = markType;

                // Thickness is read with parseXMLElement from the styles collection and copied to
                // all three states.
                var borderThickness = parseXMLElement(style, "int", "borderThickness");
                if (borderThickness != null)
                {
                    checkBox.checkBoxStyle.@checked.border.thickness = (int)borderThickness;
                    checkBox.checkBoxStyle.@unchecked.border.thickness = (int)borderThickness;
                    checkBox.checkBoxStyle.hovered.border.thickness = (int)borderThickness;
                }
                
            }
            return checkBox;
        }

        /// <summary>
        /// Sets all four corners of the checked and unchecked border styles only; the hovered
        /// style's radius is left as it was.
        /// </summary>
        private void SetRadius(CheckBox propertyList, int radius)
        {
            propertyList.checkBoxStyle.@checked.border.radius.topLeft = radius;
            propertyList.checkBoxStyle.@checked.border.radius.topRight = radius;
            propertyList.checkBoxStyle.@checked.border.radius.bottomLeft = radius;
            propertyList.checkBoxStyle.@checked.border.radius.bottomRight = radius;
            propertyList.checkBoxStyle.@unchecked.border.radius.topLeft = radius;
            propertyList.checkBoxStyle.@unchecked.border.radius.topRight = radius;
            propertyList.checkBoxStyle.@unchecked.border.radius.bottomLeft = radius;
            propertyList.checkBoxStyle.@unchecked.border.radius.bottomRight = radius;
        }

        /// <summary>
        /// Returns an empty list when the component has no "bindings" element. Otherwise it
        /// collects the "property" children of every bindings element, in document order.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var binding = component.Elements("bindings");
            if (binding.ToArray().Length != 0)
            {
                var properties = binding.Elements("property");
                List<Binding> returnArray = new List<Binding>();
                foreach (var bind in properties)
                {
                    // InitialBindingProperties builds the base Binding from the element. The type
                    // is then overwritten with the binding's "name" text, which drives the mapping
                    // below.
                    Binding tmpObj = InitialBindingProperties(bind);
                    tmpObj.type = bind.Element("name").Value;

                    // Mapping happens only when range.alpha is non-empty. Otherwise property keeps
                    // whatever InitialBindingProperties set, and a null property sends the binding
                    // to the missed list.
                    if (!String.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A binding is a repeat when an already accepted binding has the same type
                        // and range.alpha. A second "x" with the same alpha is marked "skip" and
                        // dropped without being recorded as missed.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            // Several source names share one target path, for example "title" and
                            // "label" both map to label.text. A name not listed here leaves
                            // property null.
                            switch (tmpObj.type)
                            {
                                case "x":
                                    tmpObj.property = "position.x"; break;
                                case "y":
                                    tmpObj.property = "position.y"; break;
                                case "height":
                                    tmpObj.property = "size.height"; break;
                                case "width":
                                    tmpObj.property = "size.width"; break;
                                case "title":
                                case "label":
                                    tmpObj.property = "label.text"; break;
                                case "borderColor":
                                    tmpObj.property = "border.color.0.color"; break;
                                case "pressedColor":
                                case "selectedDownStyleName.customColor":
                                    tmpObj.property = "checkBoxStyle.checked.fill.color.0.color"; break;
                                case "overColor":
                                case "overStyleName.customColor":
                                    tmpObj.property = "checkBoxStyle.hovered.fill.color.0.color"; break;
                                case "defaultColor":
                                case "upStyleName.customColor":
                                    tmpObj.property = "checkBoxStyle.unchecked.fill.color.0.color"; break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status"; break;
                                case "sourceData":
                                    tmpObj.property = "dataInsertion.sourceData"; break;
                                case "insertIn":
                                case "destination":
                                    tmpObj.property = "dataInsertion.destinationData"; break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value"; break;
                                case "color":
                                case "titleFontColor":
                                    tmpObj.property = "checkBoxStyle.unchecked.text.color"; break;
                                case "titlePressedColor":
                                    tmpObj.property = "checkBoxStyle.checked.text.color"; break;
                                case "titleOverColor":
                                    tmpObj.property = "checkBoxStyle.hovered.text.color"; break;
                                case "markColor":
                                    tmpObj.property = "marker.color.0.color"; break;
                                case "itemSelected":
                                    tmpObj.property = "selectedItem"; break;
                            }
                        }
                    }

                    // Only bindings with a real path are returned. "skip" entries are discarded
                    // silently, and null ones are logged as missed.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // ComponentName is this class's namespace string, so every missed binding
                        // from this file carries the same component name.
                        var missedBinding = new MissedBinding 
                        { 
                            ComponentName = typeof(Migration).Namespace, 
                            PropertyName = tmpObj.type 
                        };
                        _context.MissedBindings.Add(missedBinding);
                        // Saves once per missed binding, awaited inside the loop, so each row is
                        // written before the next binding is processed.
                        await _context.SaveChangesAsync();
                    }
                }

                return returnArray;

            }
            return new List<Binding>();
        }
    }
}
