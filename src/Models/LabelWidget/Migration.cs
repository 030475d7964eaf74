/*
 * Turns one XML label component into a Label model and a list of Binding records.
 * parseComponentProperties starts with the fill off and four disabled 4-pixel borders, then
 * applies the component's properties and, when present, its styles. Because the model also has a
 * single border edges/color/thickness summary, the four per-edge settings are collapsed into that
 * summary. parseBindingAsync maps binding names to model paths only for bindings with a non-empty
 * range alpha. It skips repeats and logs unmapped names as MissedBinding rows through the
 * DatabaseContext.
 */
using CyleRia.Models;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyleRia.Models.LabelWidget
{
    public class Migration
    {
        /// <summary>
        /// Only parseBindingAsync uses this context, to store MissedBinding rows.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// parentX and parentY are the container origin. The nullable sums below become null if
        /// either side is null, and the (int) cast then throws, so callers must pass non-null
        /// offsets. For example, x=20 with parentX=100 gives 120.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            Label component_properties = new Label();

            var property = component.Element("properties").Elements("property");

            bool styleExists = component.Elements("styles").Any();

            // The fill stays disabled unless the showFill style is true. A fill color can still be
            // stored while the fill is disabled.
            component_properties.fill.enabled=false;
            var tmpWidth = Helper.parseXMLElement(property, "int", "width");
            if (tmpWidth != null)
            {
                component_properties.size.width = tmpWidth;
            }

            var tmpHeight = Helper.parseXMLElement(property, "int", "height");
            if (tmpHeight != null)
            {
                component_properties.size.height = tmpHeight;
            }

            var tmpX = Helper.parseXMLElement(property, "int", "x");
            if (tmpX != null)
            {
                component_properties.position.x = (int)(tmpX + parentX);
            }

            var tmpY = Helper.parseXMLElement(property, "int", "y");
            if (tmpY != null)
            {
                component_properties.position.y = (int)(tmpY + parentY);
            }

            var tmpText = Helper.parseXMLElement(property, "string", "defaultText");
            if (tmpText != null)
            {
                component_properties.text = tmpText;
            }


            var tmpHTMLEnabled = Helper.parseXMLElement(property, "bool", "htmlEnabled");
            if (tmpHTMLEnabled != null)
            {
                component_properties.htmlEnabled = tmpHTMLEnabled;
            }

            var tmpDefaultTextNumberFormat = Helper.parseXMLElement(property, "string", "defaultTextNumberFormat");
            if (tmpDefaultTextNumberFormat != null)
            {
                component_properties.defaultTextNumberFormat = tmpDefaultTextNumberFormat;
            }

            var tmpVerticalScrollPolicy = Helper.parseXMLElement(property, "string", "verticalScrollPolicy");
            if (tmpVerticalScrollPolicy != null)
            {
                component_properties.verticalScrollOption = tmpVerticalScrollPolicy;
            }

            var tmpHorizontalScrollPolicy = Helper.parseXMLElement(property, "string", "horizontalScrollPolicy");
            if (tmpHorizontalScrollPolicy != null)
            {
                component_properties.horizontalScrollOption = tmpHorizontalScrollPolicy;
            }

            var tmpWordWrap = Helper.parseXMLElement(property, "bool", "wordWrap");
            if (tmpWordWrap != null)
            {
                component_properties.wordWrap = tmpWordWrap;
            }

            // These defaults are what a label without a styles element keeps. Inside the styles
            // block, each edge is set back to the same values when its own style is absent.
            component_properties.border.bottom.enabled = false;
            component_properties.border.left.enabled = false;
            component_properties.border.right.enabled = false;
            component_properties.border.top.enabled = false;
            component_properties.border.bottom.thickness = 4;
            component_properties.border.left.thickness = 4;
            component_properties.border.right.thickness = 4;
            component_properties.border.top.thickness = 4;

            if (styleExists)
            {
                var styles = component.Element("styles").Elements("property");

                var tmpColor = Helper.parseXMLStyle(styles, "color", "color");
                if (tmpColor != null)
                {
                    component_properties.font.color[0].color = tmpColor;
                }

                var tmpFillColor = Helper.parseXMLStyle(styles, "color", "fillColor");
                if (tmpFillColor != null)
                {
                    component_properties.fill.color[0].color = tmpFillColor;
                }

                var showFill = Helper.parseXMLStyle(styles, "bool", "showFill");
                // A true showFill switches the fill to solid and enables it. False or absent
                // leaves it off.
                if (showFill != null && showFill == true)
                {
                    component_properties.fill.type = "solid";
                    component_properties.fill.enabled = true;
                }

                var tmpBorderColorBottom = Helper.parseXMLStyle(styles, "color", "borderColorBottom");
                if (tmpBorderColorBottom != null)
                {
                    component_properties.border.bottom.color[0].color = tmpBorderColorBottom;
                }

                var tmpBorderColorLeft = Helper.parseXMLStyle(styles, "color", "borderColorLeft");
                if (tmpBorderColorLeft != null)
                {
                    component_properties.border.left.color[0].color = tmpBorderColorLeft;
                }

                var tmpBorderColorRight = Helper.parseXMLStyle(styles, "color", "borderColorRight");
                if (tmpBorderColorRight != null)
                {
                    component_properties.border.right.color[0].color = tmpBorderColorRight;
                }

                var tmpBorderColorTop = Helper.parseXMLStyle(styles, "color", "borderColorTop");
                if (tmpBorderColorTop != null)
                {
                    component_properties.border.top.color[0].color = tmpBorderColorTop;
                }

                // An edge is shown only when its showBorder style is present and true; a missing
                // style means hidden.
                var showBottom = Helper.parseXMLStyle(styles, "bool", "showBorderBottom");
                if (showBottom != null)
                {
                    component_properties.border.bottom.enabled = showBottom;
                }
                else
                {
                    component_properties.border.bottom.enabled = false;
                }

                var showLeft = Helper.parseXMLStyle(styles, "bool", "showBorderLeft");
                
                if (showLeft != null)
                {
                    component_properties.border.left.enabled = showLeft;
                }
                else
                {
                    component_properties.border.left.enabled = false;
                }

                var showRight = Helper.parseXMLStyle(styles, "bool", "showBorderRight");

                if (showRight != null)
                {
                    component_properties.border.right.enabled = showRight;
                }
                else
                {
                    component_properties.border.right.enabled = false;
                }

                var showTop = Helper.parseXMLStyle(styles, "bool", "showBorderTop");

                if (showTop != null)
                {
                    component_properties.border.top.enabled = showTop;
                }
                else
                {
                    component_properties.border.top.enabled = false;
                }


                // A missing thickness style falls back to 4, the same default used before the
                // styles block.
                var tmpBorderThicknessBottom = Helper.parseXMLStyle(styles, "int", "borderThicknessBottom");
                if (tmpBorderThicknessBottom != null)
                {
                    component_properties.border.bottom.thickness = tmpBorderThicknessBottom;
                }
                else
                {
                    component_properties.border.bottom.thickness = 4;
                }

                var tmpBorderThicknessLeft = Helper.parseXMLStyle(styles, "int", "borderThicknessLeft");
                if (tmpBorderThicknessLeft != null)
                {
                    component_properties.border.left.thickness = tmpBorderThicknessLeft;
                }
                else
                {
                    component_properties.border.left.thickness = 4;
                }

                var tmpBorderThicknessRight = Helper.parseXMLStyle(styles, "int", "borderThicknessRight");
                if (tmpBorderThicknessRight != null)
                {
                    component_properties.border.right.thickness = tmpBorderThicknessRight;
                }
                else
                {
                    component_properties.border.right.thickness = 4;
                }

                var tmpBorderThicknessTop = Helper.parseXMLStyle(styles, "int", "borderThicknessTop");
                if (tmpBorderThicknessTop != null)
                {
                    component_properties.border.top.thickness = tmpBorderThicknessTop;
                }
                else
                {
                    component_properties.border.top.thickness = 4;
                }

                //Check Border Enabled

                var borders = new[]
                {
                    (
                        edge: "left",
                        enabled: component_properties.border.left.enabled,
                        color: tmpBorderColorLeft, 
                        thickness: component_properties.border.left.thickness
                    ),
                    (
                        edge: "top",
                        enabled: component_properties.border.top.enabled,
                        color: tmpBorderColorTop, 
                        thickness: component_properties.border.top.thickness
                    ),
                    (
                        edge: "right", 
                        enabled: component_properties.border.right.enabled,
                        color: tmpBorderColorRight, 
                        thickness: component_properties.border.right.thickness
                    ),
                    (
                        edge: "bottom", 
                        enabled: component_properties.border.bottom.enabled,
                        color: tmpBorderColorBottom, 
                        thickness: component_properties.border.bottom.thickness
                    ),
                };

                // The borders array lists the edges in the order left, top, right, bottom. It
                // takes its colors from the raw style lookups, so an edge without a color style
                // carries null. This loop counts the enabled edges.
                var counter = 0;
                foreach (var border in borders)
                {
                    if (border.edge != null && border.enabled)
                    {
                        counter++;
                    }
                }
                // With exactly one enabled edge, the summary is named after that edge and uses its
                // color and thickness. For example, only bottom enabled at thickness 2 gives edges
                // "bottom" and thickness 2.
                if (counter == 1)
                {
                    var ele = borders.Where(e => e.enabled).FirstOrDefault();
                    component_properties.border.edges = ele.edge;
                    component_properties.border.color[0].color = ele.color;
                    component_properties.border.thickness = ele.thickness;
                }
                else
                {
                    // With zero or several enabled edges, the summary covers "all" edges using the
                    // first enabled one in left, top, right, bottom order. For example, left off,
                    // top on at 3 and right on at 5 take top's color and thickness 3. With none
                    // enabled it copies left, so enabled is false and the color may be null.
                    var first = counter == 0 ? borders[0] : borders.First(e => e.enabled);
                    component_properties.border.edges = "all";
                    component_properties.border.enabled = first.enabled;
                    component_properties.border.color[0].color = first.color;
                    component_properties.border.thickness = first.thickness;
                }
                
                var tmpFontFamily = Helper.parseXMLStyle(styles, "string", "fontFamily");
                if (tmpFontFamily != null)
                {
                    component_properties.font.family = tmpFontFamily;
                }
                
                var tmpFontSize = Helper.parseXMLStyle(styles, "int", "fontSize");
                if (tmpFontSize != null)
                {
                    component_properties.font.size = tmpFontSize;
                }
                
                var tmpFontStyle = Helper.parseXMLStyle(styles, "string", "fontStyle");
                if (tmpFontStyle != null)
                {
                    component_properties.font.style = tmpFontStyle;
                }
                
                var tmpFontWeight = Helper.parseXMLStyle(styles, "string", "fontWeight");
                if (tmpFontWeight != null)
                {
                    component_properties.font.weight = tmpFontWeight;
                }
                
                var tmpTextDecoration = Helper.parseXMLStyle(styles, "string", "textDecoration");
                if (tmpTextDecoration != null)
                {
                    component_properties.font.decoration = tmpTextDecoration;
                }
                
                // The font block runs only when styles exist. Without styles the model's font
                // defaults remain.
                var tmpTextAlign = Helper.parseXMLStyle(styles, "string", "textAlign");
                if (tmpTextAlign != null)
                {
                    component_properties.font.align = tmpTextAlign;
                }
            }

            //Rotation
            component_properties.rotation = 0;

            //Dynamic Visibility
            var tmpDisplayKey = Helper.parseXMLElement(property, "string", "displayKey");
            // The binding mapping below targets this same model path for the "displayKey" name.
            if (tmpDisplayKey != null)
            {
                component_properties.dynamicVisibility.value = tmpDisplayKey;
            }

            return component_properties;
        }

        /// <summary>
        /// Returns an empty list when no bindings element exists. Each binding is either added with
        /// a model path, dropped as a repeat, or logged as missed when its property stays null.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {

            var properties = component.Elements("bindings");
            if (properties.ToArray().Length > 0)
            {
                var property = component.Element("bindings").Elements("property");

                var returnArray = new List<Binding>();
                foreach (var tmpObj in property)
                {
                    var tmpBindObject = Helper.InitialBindingProperties(tmpObj);
                    tmpBindObject.type = tmpObj.Element("name").Value;


                    // Bindings with a null or empty range.alpha skip both the duplicate check and
                    // the mapping. Their property stays as InitialBindingProperties left it, and
                    // they are logged below if that is null.
                    if (String.IsNullOrEmpty(tmpBindObject.range.alpha) == false)
                    {

                        // A binding with the same name and range.alpha as one already accepted is
                        // marked "skip" and is neither added nor logged.
                        if (returnArray.Any(item => item.type == tmpBindObject.type && item.range.alpha == tmpBindObject.range.alpha))
                        {
                            tmpBindObject.property = "skip";
                        }
                        else
                        {
                            switch (tmpBindObject.type)
                            {
                                case "x":
                                    tmpBindObject.property = "position.x";
                                    break;
                                case "y":
                                    tmpBindObject.property = "position.y";
                                    break;
                                case "height":
                                    tmpBindObject.property = "size.height";
                                    break;
                                case "width":
                                    tmpBindObject.property = "size.width";
                                    break;
                                case "defaultText":
                                    tmpBindObject.property = "text";
                                    break;
                                case "color":
                                    tmpBindObject.property = "font.color.0.color";
                                    break;
                                case "displayStatus":
                                    tmpBindObject.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpBindObject.property = "dynamicVisibility.value";
                                    break;
                                case "fillColor":
                                    tmpBindObject.property = "fill.color.0.color";
                                    break;
                                // All four edge color names map to the single summary color that
                                // parseComponentProperties builds. Differently named edge bindings
                                // are not repeats of each other, so each one is kept.
                                case "borderColorTop":
                                    tmpBindObject.property = "border.color.0.color";
                                    break;
                                case "borderColorBottom":
                                    tmpBindObject.property = "border.color.0.color";
                                    break;
                                case "borderColorLeft":
                                    tmpBindObject.property = "border.color.0.color";
                                    break;
                                case "borderColorRight":
                                    tmpBindObject.property = "border.color.0.color";
                                    break;
                                default:
                                    break;
                            }
                        }

                    }

                    // Only a null property counts as unsupported; "skip" bindings are dropped
                    // without logging.
                    if (!(tmpBindObject.property is null) && tmpBindObject.property != "skip")
                    {
                        returnArray.Add(tmpBindObject);
                    }
                    else
                    {
                        if (tmpBindObject.property is null)
                        {
                            // The namespace string, here CyleRia.Models.LabelWidget, identifies
                            // the widget type in the log.
                            var missedBinding = new MissedBinding
                            {
                                ComponentName = typeof(Migration).Namespace.ToString(),
                                PropertyName = tmpBindObject.type
                            };
                            _context.MissedBindings.Add(missedBinding);
                            // The save is awaited for each missed binding before the loop
                            // continues.
                            await _context.SaveChangesAsync();
                        }
                    }
                }

                return returnArray;
            }
            else
            {
                //Do an empty binding return
                return new List<Binding> { };
            }
        }
    }
}
