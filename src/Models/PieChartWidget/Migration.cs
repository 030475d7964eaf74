/*
 * Builds a PieChart object from an XML component description, and turns the component's bindings
 * into a list of Binding records. parseComponentProperties reads the properties element first,
 * including size, position, titles, legend, labels and data defaults. It then applies default
 * styles, which the optional styles element can override. parseBindingAsync maps each binding name
 * to a dotted path inside the PieChart object. Any binding name it cannot map is written to the
 * database context as a MissedBinding. parseSeriesXML is a private helper that pulls the
 * per-series colour values out of the styles list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyleRia.Models.Migration;
using CyleRia.Models;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using CyleRia.Models.Bindings;
using Newtonsoft.Json;

namespace CyleRia.Models.PieChartWidget
{
    public class Migration
    {
        /// <summary>
        /// Database context used only by parseBindingAsync, to store binding names that have no
        /// mapping.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns a PieChart typed as Object. parentX and parentY shift the component's
        /// coordinates by its container's origin, so top-level components can rely on the default
        /// of 0. Each field is overwritten only when its XML value is found, so a missing property
        /// keeps whatever default PieChart starts with.
        /// </summary>
        public Object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            PieChart newObj = new();
            // The component must have a properties child: Element returns null when it is absent,
            // and calling Elements on that null throws NullReferenceException.
            IEnumerable<XElement> properties = component.Element("properties").Elements("property");
            // Recorded up front so that the whole styles block below is skipped when the component
            // has no styles element.
            Boolean hasStyles = component.Elements("styles").Any();

            //Size
            dynamic width = Helper.parseXMLElement(properties, "int", "width");
            if (width != null)
            {
                newObj.size.width = (int)width;
            }
            dynamic height = Helper.parseXMLElement(properties, "int", "height");
            if (height != null)
            {
                newObj.size.height = (int)height;
            }

            //Position
            dynamic x = Helper.parseXMLElement(properties, "int", "x");
            if (x != null)
            {
                // Converts the local x into an absolute one, for example x 40 inside a parent at x
                // 100 gives position.x 140. The addition runs on dynamic values, so no explicit
                // cast is applied here.
                newObj.position.x = x + parentX;
            }
            dynamic y = Helper.parseXMLElement(properties, "int", "y");
            if (y != null)
            {
                newObj.position.y = y + parentY;
            }

            //Other (Generic) 
            dynamic displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null)
            {
                // The displayKey text becomes the value that dynamic visibility checks against;
                // its status half is set only through a displayStatus binding.
                newObj.dynamicVisibility.value = (String)displayKey;
            }
            dynamic showBackground = Helper.parseXMLElement(properties, "bool", "showBackground");
            if (showBackground != null)
            {
                newObj.background.enabled = (Boolean)showBackground;
            }
            dynamic title = Helper.parseXMLElement(properties, "string", "title");
            if (title != null)
            {
                newObj.title.text = (String)title;
            }
            dynamic subTitle = Helper.parseXMLElement(properties, "string", "subtitle");
            if (subTitle != null)
            {
                newObj.subTitle.text = (String)subTitle;
            }
            dynamic showTitles = Helper.parseXMLElement(properties, "int", "showTitles");
            if (showTitles != null)
            {
                // The is-int test keeps a non-int result from reaching the cast. Only the value 1
                // turns titles on, and 0, 2 or anything else turns them off. Title and subtitle
                // are always switched together.
                if (showTitles is int && (int)showTitles == 1)
                {
                    newObj.title.enabled = true;
                    newObj.subTitle.enabled = true;
                }
                else
                {
                    newObj.title.enabled = false;
                    newObj.subTitle.enabled = false;
                }
            }
            dynamic innerRadius = Helper.parseXMLElement(properties, "int", "innerRadius");
            if (innerRadius != null)
            {
                newObj.innerRadius = (int)innerRadius;
            }

            //Legend
            dynamic legendPosition = Helper.parseXMLElement(properties, "string", "legendPosition");
            // The position string is copied as is. Only the four named sides also read an offset,
            // so any other value sets the position but leaves both offsets at their defaults.
            if (legendPosition != null)
            {
                newObj.legend.position = (string)legendPosition;
                // Top and bottom legends lie along the horizontal edge, so only the horizontal
                // shift legendXShift applies to them.
                if ((string)legendPosition == "top")
                {
                    dynamic legendXShift = Helper.parseXMLElement(properties, "decimal", "legendXShift");
                    if (legendXShift != null)
                    {
                        newObj.legend.xOffset = (decimal)legendXShift;
                    }
                }
                else if ((string)legendPosition == "bottom")
                {
                    dynamic legendXShift = Helper.parseXMLElement(properties, "decimal", "legendXShift");
                    if (legendXShift != null)
                    {
                        newObj.legend.xOffset = (decimal)legendXShift;
                    }
                }
                else if ((string)legendPosition == "left")
                {
                    // Left and right legends lie along the vertical edge, so only the vertical
                    // shift legendYShift applies to them.
                    dynamic legendYShift = Helper.parseXMLElement(properties, "decimal", "legendYShift");
                    if (legendYShift != null)
                    {
                        newObj.legend.yOffset = (decimal)legendYShift;
                    }
                }
                else if ((string)legendPosition == "right")
                {
                    dynamic legendYShift = Helper.parseXMLElement(properties, "decimal", "legendYShift");
                    if (legendYShift != null)
                    {
                        newObj.legend.yOffset = (decimal)legendYShift;
                    }
                }
            }

            // Fills the chart with four fixed series, each a one-element list paired with the
            // category label of the same index. The bindings named data and categoryLabels target
            // these same two paths.
            newObj.data.values = new List<List<int>> {
                new List<int> {1234},
                new List<int> {567},
                new List<int> {100},
                new List<int> {50}
            };
            newObj.data.categories = new List<List<string>> {
                new List<string> {"Series Label 1"},
                new List<string> {"Series Label 2"},
                new List<string> {"Series Label 3"},
                new List<string> {"Series Label 4"}
            };

            // showDataLabels may be stored as a bool or as an int. It is first read as a bool, and
            // if that read or cast throws, the catch rereads it as an int.
            try
            {
                dynamic showDataLabels = Helper.parseXMLElement(properties, "bool", "showDataLabels");
                if (showDataLabels != null)
                {
                    newObj.label.enabled = (Boolean)showDataLabels;
                }
                else
                {
                    // Unlike the legend, data labels are off when the property is absent.
                    newObj.label.enabled = false;
                }
            }
            catch (Exception ex)
            {
                dynamic showDataLabels = Helper.parseXMLElement(properties, "int", "showDataLabels");
                if (showDataLabels != null)
                {
                    // In the int form only 1 enables labels, so 0 or any other number leaves them
                    // off.
                    if (showDataLabels is int && (int)showDataLabels == 1)
                    {
                        newObj.label.enabled = true;
                    }
                    else
                    {
                        newObj.label.enabled = false;
                    }
                }
                else
                {
                    newObj.label.enabled = false;
                }
            }

            try
            {
                // The legend is turned on before the read. If the value is absent, or if the bool
                // read throws and the int read then finds nothing, the legend stays visible.
                newObj.legend.enabled = true;
                dynamic showLegend = Helper.parseXMLElement(properties, "bool", "showLegend");
                if (showLegend != null)
                {
                    newObj.legend.enabled = (Boolean)showLegend;
                }
            }
            catch (Exception ex)
            {
                dynamic showLegend = Helper.parseXMLElement(properties, "int", "showLegend");
                if (showLegend != null)
                {
                    // Same int rule as the data labels: only 1 counts as visible.
                    if (showLegend is int && (int)showLegend == 1)
                    {
                        newObj.legend.enabled = true;
                    }
                    else
                    {
                        newObj.legend.enabled = false;
                    }
                }
            }

            dynamic dataLabelPosition = Helper.parseXMLElement(properties, "string", "dataLabelPosition");
            if (dataLabelPosition != null)
            {
                // Only this one position changes the output, by turning on leader ticks. Every
                // other value leaves showTicks at its default.
                if (((String)dataLabelPosition) == "outsideWithLeaderLines")
                {
                    newObj.label.showTicks = true;
                }
            }

            dynamic ignoreValueEndBlanks = Helper.parseXMLElement(properties, "bool", "ignoreValueEndBlanks");
            if (ignoreValueEndBlanks != null)
            {
                newObj.ignoreEndBlanks = (Boolean)ignoreValueEndBlanks;
            }

            //Styles (Look)
            newObj.background.fill.color = new List<Color>{
                new Color("#FFFFFF")
            };
            // These two writes index the first element of the legend's fill and border colour
            // lists, so PieChart must already supply at least one entry in each.
            newObj.legend.fill.color[0].alpha = 1;
            newObj.legend.border.color[0].alpha = 1;
            //Default Styles
            newObj.legend.fill.enabled = false;
            // Legend fill and border start disabled, with fixed colours used only if a style later
            // enables them.
            newObj.legend.fill.color[0].color = "#DFE4EC";
            newObj.legend.border.color[0].color = "#96A8C3";
            newObj.legend.border.enabled = false;
            //Title default style
            newObj.title.font.align = "center";
            newObj.subTitle.font.align = "center";

            if (hasStyles)
            {
                // From here on, values are looked up in the styles element's property list rather
                // than in properties.
                IEnumerable<XElement> styles = component.Element("styles").Elements("property");

                //Background
                dynamic backColor = Helper.parseXMLStyle(styles, "color", "borderStyleName.customColor");
                // The custom background colour is also copied into the legend fill and border.
                // Because the legend-specific fillColor and borderColor styles are read later,
                // they win when both are present.
                if (backColor != null)
                {
                    newObj.background.color[0].color = (string)backColor;
                    newObj.legend.fill.color[0].color = (string)backColor;
                    newObj.legend.border.color[0].color = (string)backColor;
                }
                // The four margin styles map to the background padding on the same side. Each one
                // is applied independently, so a missing side keeps its default padding.
                dynamic backMarginLeft = Helper.parseXMLStyle(styles, "int", "marginLeft");
                if (backMarginLeft != null)
                {
                    newObj.background.padding.left = (int)backMarginLeft;
                }
                dynamic backMarginRight = Helper.parseXMLStyle(styles, "int", "marginRight");
                if (backMarginRight != null)
                {
                    newObj.background.padding.right = (int)backMarginRight;
                }
                dynamic backMarginTop = Helper.parseXMLStyle(styles, "int", "marginTop");
                if (backMarginTop != null)
                {
                    newObj.background.padding.top = (int)backMarginTop;
                }
                dynamic backMarginBottom = Helper.parseXMLStyle(styles, "int", "marginBottom");
                if (backMarginBottom != null)
                {
                    newObj.background.padding.bottom = (int)backMarginBottom;
                }

                //Title
                dynamic title_fontSize = Helper.parseXMLStyle(styles, "int", "titleStyleName.fontSize");
                if (title_fontSize != null)
                {
                    newObj.title.font.size = (int)title_fontSize;
                }
                dynamic title_fontWeight = Helper.parseXMLStyle(styles, "string", "titleStyleName.fontWeight");
                if (title_fontWeight != null)
                {
                    newObj.title.font.weight = (String)title_fontWeight;
                }
                dynamic title_color = Helper.parseXMLStyle(styles, "color", "titleStyleName.color");
                if (title_color != null)
                {
                    newObj.title.font.color[0].color = (String)title_color;
                }
                dynamic title_fontFamily = Helper.parseXMLStyle(styles, "string", "titleStyleName.fontFamily");
                if (title_fontFamily != null)
                {
                    newObj.title.font.family = (String)title_fontFamily;
                }
                dynamic title_textAlign = Helper.parseXMLStyle(styles, "string", "titleStyleName.textAlign");
                if (title_textAlign != null)
                {
                    newObj.title.font.align = (String)title_textAlign;
                }
                dynamic title_textDecoration = Helper.parseXMLStyle(styles, "string", "titleStyleName.textDecoration");
                if (title_textDecoration != null)
                {
                    newObj.title.font.decoration = (String)title_textDecoration;
                }
                dynamic title_fontStyle = Helper.parseXMLStyle(styles, "string", "titleStyleName.fontStyle");
                if (title_fontStyle != null)
                {
                    newObj.title.font.style = (String)title_fontStyle;
                }

                //SubTitle
                dynamic subTitle_fontSize = Helper.parseXMLStyle(styles, "int", "subTitleStyleName.fontSize");
                if (subTitle_fontSize != null)
                {
                    newObj.subTitle.font.size = (int)subTitle_fontSize;
                }
                dynamic subTitle_fontWeight = Helper.parseXMLStyle(styles, "string", "subTitleStyleName.fontWeight");
                if (subTitle_fontWeight != null)
                {
                    newObj.subTitle.font.weight = (String)subTitle_fontWeight;
                }
                dynamic subTitle_color = Helper.parseXMLStyle(styles, "color", "subTitleStyleName.color");
                if (subTitle_color != null)
                {
                    newObj.subTitle.font.color[0].color = (String)subTitle_color;
                }
                dynamic subTitle_fontFamily = Helper.parseXMLStyle(styles, "string", "subTitleStyleName.fontFamily");
                if (subTitle_fontFamily != null)
                {
                    newObj.subTitle.font.family = (String)subTitle_fontFamily;
                }
                dynamic subTitle_textAlign = Helper.parseXMLStyle(styles, "string", "subTitleStyleName.textAlign");
                if (subTitle_textAlign != null)
                {
                    newObj.subTitle.font.align = (String)subTitle_textAlign;
                }
                dynamic subTitle_textDecoration = Helper.parseXMLStyle(styles, "string", "subTitleStyleName.textDecoration");
                if (subTitle_textDecoration != null)
                {
                    newObj.subTitle.font.decoration = (String)subTitle_textDecoration;
                }
                dynamic subTitle_fontStyle = Helper.parseXMLStyle(styles, "string", "subTitleStyleName.fontStyle");
                if (subTitle_fontStyle != null)
                {
                    newObj.subTitle.font.style = (String)subTitle_fontStyle;
                }

                //Label
                dynamic label_fontSize = Helper.parseXMLStyle(styles, "int", "datalabelFontSize");
                if (label_fontSize != null)
                {
                    newObj.label.font.size = (int)label_fontSize;
                }
                dynamic label_color = Helper.parseXMLStyle(styles, "color", "datalabelColors");
                if (label_color != null)
                {
                    newObj.label.font.color[0].color = (String)label_color;
                }
                dynamic label_fontFamily = Helper.parseXMLStyle(styles, "string", "datalabelFontFamily");
                if (label_fontFamily != null)
                {
                    newObj.label.font.family = (String)label_fontFamily;
                }


                //Legend
                dynamic legend_fontSize = Helper.parseXMLStyle(styles, "int", "legendStyleName.fontSize");
                if (legend_fontSize != null)
                {
                    newObj.legend.font.size = (int)legend_fontSize;
                }
                // Setting showFill also forces the fill alpha to 1, whether it enables or disables
                // the fill.
                dynamic legend_showFill = Helper.parseXMLElement(styles, "bool", "legendStyleName.showFill");
                if (legend_showFill != null)
                {
                    newObj.legend.fill.enabled = (Boolean)legend_showFill;
                    newObj.legend.fill.color[0].alpha = 1;
                }
                dynamic legend_fillColor = Helper.parseXMLElement(styles, "color", "legendStyleName.fillColor");
                if (legend_fillColor != null)
                {
                    newObj.legend.fill.color[0].color = (String)legend_fillColor;
                }
                // As with the fill, reading showBorder forces the border alpha to 1.
                dynamic legend_showBorder = Helper.parseXMLElement(styles, "bool", "legendStyleName.showBorder");
                if (legend_showBorder != null)
                {
                    newObj.legend.border.enabled = (Boolean)legend_showBorder;
                    newObj.legend.border.color[0].alpha = 1;
                }
                dynamic legend_borderColor = Helper.parseXMLElement(styles, "color", "legendStyleName.borderColor");
                if (legend_borderColor != null)
                {
                    newObj.legend.border.color[0].color = (String)legend_borderColor;
                }
                dynamic legend_fontWeight = Helper.parseXMLStyle(styles, "string", "legendStyleName.fontWeight");
                if (legend_fontWeight != null)
                {
                    newObj.legend.font.weight = (string)legend_fontWeight;
                }
                dynamic legend_color = Helper.parseXMLStyle(styles, "color", "legendStyleName.color");
                if (legend_color != null)
                {
                    newObj.legend.font.color[0].color = (string)legend_color;
                }
                dynamic legend_fontFamily = Helper.parseXMLStyle(styles, "string", "legendStyleName.fontFamily");
                if (legend_fontFamily != null)
                {
                    newObj.legend.font.family = (string)legend_fontFamily;
                }
                dynamic legend_textDecoration = Helper.parseXMLStyle(styles, "string", "legendStyleName.textDecoration");
                if (legend_textDecoration != null)
                {
                    newObj.legend.font.decoration = (string)legend_textDecoration;
                }
                dynamic legend_fontStyle = Helper.parseXMLStyle(styles, "string", "legendStyleName.fontStyle");
                if (legend_fontStyle != null)
                {
                    newObj.legend.font.style = (string)legend_fontStyle;
                }

                //Colors
                XElement[] colors = parseSeriesXML(styles, "markColors", "number");
                if (colors != null)
                {
                    // Each number is converted to a Color by Helper.decimalToColor and appended in
                    // the same order, so colour i lines up with series i. Existing entries in
                    // data.colors are kept, and the new ones are added after them.
                    for (int i = 0; i < colors.Length; i++)
                    {
                        newObj.data.colors.Add(Helper.decimalToColor(colors[i].Value));

                    }
                }

            }

            return newObj;
        }

        /// <summary>
        /// Returns an empty list when the component has no bindings element. Otherwise it returns
        /// one Binding per property whose name maps to a PieChart path. Unmapped names are saved as
        /// MissedBinding rows while the loop runs.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            var transFormBinding = component
           .Elements("bindings");
            if (transFormBinding.ToArray().Length != 0)
            {
                // Gathers property children across every bindings element, not just the first one.
                var getProperties = transFormBinding
                        .Elements("property");

                var returnArray = new List<Binding>();
                foreach (var property in getProperties)
                {
                    // The shared helper builds the base binding, including its range.
                    // ChartArrayPosition supplies the series index that only markColors uses.
                    var tmpObj = Models.Migration.Helper.InitialBindingProperties(property);
                    int arrayPosition = Models.Migration.Cartesian.ChartArrayPosition(property);
                    tmpObj.type = property.Element("name").Value;
                    // Only bindings with a non-empty range.alpha go through the mapping below. Any
                    // other binding keeps whatever property InitialBindingProperties set, and is
                    // dropped or recorded by the same null check at the end.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // Duplicates are detected against bindings already accepted, by name and
                        // range.alpha together. For example, two markColors bindings with the same
                        // range.alpha keep only the first, even if their array positions differ.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }

                        else
                        {
                            // Maps each legacy property name to the dotted path of the matching
                            // PieChart field. Numeric segments such as .0. address the first
                            // element of a colour list.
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
                                case "subtitle":
                                    tmpObj.property = "subTitle.text";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "data":
                                    tmpObj.property = "data.values";
                                    break;
                                case "categoryLabels":
                                    tmpObj.property = "data.categories";
                                    break;
                                case "titleStyleName.color":
                                    tmpObj.property = "title.font.color.0.color";
                                    break;
                                case "subTitleStyleName.color":
                                    tmpObj.property = "subTitle.font.color.0.color";
                                    break;
                                case "legendStyleName.fillColor":
                                    tmpObj.property = "legend.fill.color.0.color";
                                    break;
                                case "legendStyleName.borderColor":
                                    tmpObj.property = "legend.border.color.0.color";
                                    break;
                                case "markColors":
                                    // The series index makes each mark colour binding target its
                                    // own entry, for example data.colors.2 for the third series.
                                    tmpObj.property = "data.colors." + arrayPosition.ToString();
                                    break;
                                case "legendStyleName.color":
                                    tmpObj.property = "legend.font.color.0.color";
                                    break;
                                case "datalabelColors":
                                    tmpObj.property = "label.font.color.0.color";
                                    break;
                                case "borderStyleName.customColor":
                                    tmpObj.property = "background.color.0.color";
                                    break;
                            }
                        }
                    }
                    // Both mapped and skipped bindings have a non-null property, so only names
                    // that reached no case are recorded as missed. Skipped duplicates are dropped
                    // without a record.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // The component name is this class's namespace,
                        // CyleRia.Models.PieChartWidget, which lets missed names be grouped by
                        // widget type.
                        var result = new MissedBinding
                        {
                            ComponentName = typeof(Migration).Namespace!,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(result);
                        // The context is saved once per missed binding, inside the loop, so each
                        // miss is stored before the next property is processed.
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            return new List<Binding>();
        }
        /// <summary>
        /// Returns the type-named elements of the named style, or null when no element has that
        /// name. Every element in the list needs a name child, because Value is read from it
        /// directly.
        /// </summary>
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            // Looks for the array form first, taking the array children of the first matching
            // element's value.
            var getProperties = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");
            // When the first match exists but its value holds no array, the code falls back to the
            // value elements of every match. A null result, meaning no match, skips this fallback.
            if (getProperties != null && getProperties.Count() == 0)
            {
                getProperties = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
            }
            XElement[] returnPro;
            if (getProperties != null)
            {
                // Prefers values wrapped in property elements, as in value, array, property,
                // number. When none are found it takes type elements directly under the array or
                // value element.
                returnPro = getProperties.Elements("property").Elements(type).ToArray();
                if (returnPro != null && returnPro.Count() == 0)
                {
                    returnPro = getProperties.Elements(type).ToArray();
                }
            }
            else
            {
                returnPro = null;
            }
            return returnPro;
        }
    }
}
