/*
 * Turns one XML component element into a LabelBasedMenu model and a list of Binding records.
 * parseComponentProperties reads the "properties" list and, when present, the "styles" list. It
 * shifts the position by the parent origin and fills defaults for values that are absent;
 * parseSeriesXML pulls out the labels array. parseBindingAsync maps each binding name to a dotted
 * path on the model and drops repeats. Unmapped names are logged as MissedBinding rows through the
 * shared DatabaseContext. It then adds selection source and destination bindings, whose index
 * comes from findSeriesIDInArray walking the same selectionSeries list, in the same order, that
 * parseComponentProperties used to build dataInsertion.
 */
using CyleRia.Models;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Globalization;
using System.Xml.Linq;

namespace CyleRia.Models.LabelBasedMenuWidget
{
    public class Migration
    {
        /// <summary>
        /// Only parseBindingAsync uses this context, to store MissedBinding rows; parsing the
        /// properties never touches it.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// parentX and parentY are the origin of the enclosing container and are added to this
        /// component's own x and y. The casts below need them to be non-null when x or y is
        /// present, so a caller must not pass null explicitly.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            LabelBasedMenu componentObj = new LabelBasedMenu();

            var properties = component.Element("properties").Elements("property");
            var className = component.Attribute("className").Value;
            // Guards the whole styles block further down, because Element("styles") would be null
            // without it.
            var hasStyle = component.Elements("styles").Any();

            var width = Helper.parseXMLElement(properties, "int", "width");
            if (width != null)
            {
                componentObj.size.width = width;
            }

            var height = Helper.parseXMLElement(properties, "int", "height");
            if (height != null)
            {
                componentObj.size.height = height;
            }

            var x = Helper.parseXMLElement(properties, "int", "x");
            if (x != null)
            {
                // The parent offset is applied only when x is present. For example, a parent at
                // x=100 and a child x=20 give position.x 120. With no x, the model keeps its
                // default and no offset is applied.
                componentObj.position.x = (int)parentX + x;
            }

            var y = Helper.parseXMLElement(properties, "int", "y");
            if (y != null)
            {
                componentObj.position.y = (int)parentY + y;
            }

            // parseSeriesXML returns null only when no property is named "labels". A labels
            // property with no entries gives an empty array, so no labels are added and the
            // defaults below are not used either.
            XElement[] labels = parseSeriesXML(properties, "labels", "string");

            if (labels != null)
            {
                componentObj.labels.text.AddRange(labels.Select(label => (string)label.Value));
            }
            else
            {
                // These placeholder texts "Label 1" through "Label 5" are used only when the
                // labels property is missing entirely.
                for (int i = 1; i <= 5; i++)
                {
                    componentObj.labels.text.Add("Label " + i);
                }
            }

            // The ?. operators cover only a missing selectionSeries property, which leaves this
            // null. If the property is present, it must contain value/object, or the Element chain
            // throws.
            IEnumerable<XElement> selectorSeriesElement = properties.Where(e => e.Element("name").Value == "selectionSeries")?.FirstOrDefault()?.Element("value").Element("object").Elements("property");

            if (selectorSeriesElement != null)
            {
                List<DataInsertion> dataInsertions = new List<DataInsertion>();
                // The loop index is the entry's position in dataInsertion. findSeriesIDInArray
                // returns the same index for a matching key, which ties selection bindings to this
                // list.
                for (var x1 = 0; x1 < selectorSeriesElement.Count(); x1++)
                {
                    var child = selectorSeriesElement.ElementAt(x1).Element("object").Elements("property");
                    // Each series entry is a small object whose properties are told apart by their
                    // id attribute, "key" and "value". name is null when no key property exists.
                    var name = child.Where(s => s.Attribute("id").Value == "key")?.FirstOrDefault()?.Value;
                    var insertionRule = child.Where(s => s.Attribute("id").Value == "value")?.FirstOrDefault()?.Value;
                    // Normalizes the insertion rule. "filteredRows" and "Filtered Rows" both end
                    // up as "filteredRows" and turn off bySeries. "statusList" is kept unchanged.
                    // Anything else is lowercased, so "Rows" becomes "rows". A value of null
                    // reaches the default branch, where ToLower throws.
                    switch (insertionRule)
                    {
                        case "filteredRows":
                            componentObj.bySeries = false;
                            break;
                        case "Filtered Rows":
                            insertionRule = "filteredRows";
                            componentObj.bySeries = false;
                            break;
                        case "statusList":
                            break;
                        default:
                            insertionRule = insertionRule.ToLower();
                            break;
                    }
                    dataInsertions.Add(new DataInsertion()
                    {
                        name = name,
                        insertionType = insertionRule
                    });
                }
                componentObj.dataInsertion = dataInsertions;
            }

            // With no orientation property, the menu defaults to "horizontal".
            var orientation = Helper.parseXMLElement(properties, "string", "orientation");
            if (orientation != null)
            {
                componentObj.orientation = orientation;
            }
            else
            {
                componentObj.orientation = "horizontal";
            }

            var selectedType = Helper.parseXMLElement(properties, "string", "selectedType");
            if (selectedType != null)
            {
                // Only the exact string "Position" is lowercased; any other selectedType is stored
                // unchanged.
                if (selectedType == "Position") selectedType = "position";
                componentObj.defaultSelection.type = selectedType;
            }

            var selectedItemOrIndex = Helper.parseXMLElement(properties, "string", "selectedItemOrIndex");
            if (selectedItemOrIndex != null)
            {
                componentObj.defaultSelection.selectedItem = selectedItemOrIndex;
            }

            var ignoreEndBlanks = Helper.parseXMLElement(properties, "bool", "ignoreEndBlanks");
            if (ignoreEndBlanks != null)
            {
                componentObj.ignoreEndBlanks = ignoreEndBlanks;
            }

            // These base fill colors are set before the styles block so that the customColor
            // styles read further down can override them.
            componentObj.labels.defaultStyle.fill.color[0].color = "#ECECEC";
            componentObj.labels.selectedStyle.fill.color[0].color = "#344B6D";
            componentObj.labels.hoverStyle.fill.color[0].color = "#CED8E3";

            // One alpha value is applied to all three fill states and to the border color. The
            // font color does not get it.
            var alpha = Helper.parseXMLElement(properties, "int", "alpha");
            if (alpha != null)
            {
                componentObj.labels.selectedStyle.fill.color[0].alpha = alpha;
                componentObj.labels.defaultStyle.fill.color[0].alpha = alpha;
                componentObj.labels.hoverStyle.fill.color[0].alpha = alpha;
                componentObj.labels.border.color[0].alpha = alpha;
            }

            if (hasStyle)
            {
                var styles = component.Element("styles").Elements("property");

                // The font and text color lookups use parseXMLStyle with dotted style keys. The
                // gap and customColor lookups further down use parseXMLElement against the same
                // styles list instead.
                var fontWeight = Helper.parseXMLStyle(styles, "string", "itemStyleName.labelStyleName.fontWeight");
                if (fontWeight != null)
                {
                    componentObj.labels.font.weight = fontWeight;
                }

                var fontStyle = Helper.parseXMLStyle(styles, "string", "itemStyleName.labelStyleName.fontStyle");
                if (fontStyle != null)
                {
                    componentObj.labels.font.style = fontStyle;
                }

                var textDecoration = Helper.parseXMLStyle(styles, "string", "itemStyleName.labelStyleName.textDecoration");
                if (textDecoration != null)
                {
                    componentObj.labels.font.decoration = textDecoration;
                }

                var fontColor = Helper.parseXMLStyle(styles, "color", "itemStyleName.color");
                if (fontColor != null)
                {
                    componentObj.labels.font.color[0].color = fontColor;
                }

                var hoverColor = Helper.parseXMLStyle(styles, "color", "itemStyleName.textRollOverColor");
                if (hoverColor != null)
                {
                    componentObj.labels.hoverStyle.text[0].color = hoverColor;
                }

                var selectedColor = Helper.parseXMLStyle(styles, "color", "itemStyleName.textSelectedColor");
                if (selectedColor != null)
                {
                    componentObj.labels.selectedStyle.text[0].color = selectedColor;
                }

                var fontSize = Helper.parseXMLStyle(styles, "int", "itemStyleName.labelStyleName.fontSize");
                if (fontSize != null)
                {
                    componentObj.labels.font.size = fontSize;
                }

                var fontFamily = Helper.parseXMLStyle(styles, "string", "itemStyleName.labelStyleName.fontFamily");
                if (fontFamily != null)
                {
                    componentObj.labels.font.family = fontFamily;
                }

                var horizontalGap = Helper.parseXMLElement(styles, "int", "horizontalGap");
                var verticalGap = Helper.parseXMLElement(styles, "int", "verticalGap");
                // horizontalGap wins unless it is null or zero, in which case verticalGap is used.
                // For example, horizontal 0 and vertical 8 give 8, while horizontal 5 and vertical
                // 8 give 5. When both are absent the gap is null and the model default stays.
                var gap = horizontalGap == null || horizontalGap == 0 ? verticalGap : horizontalGap;
                if (gap != null)
                {
                    componentObj.gap = gap;
                }

                // A present value replaces the #ECECEC default set above. The two lookups after it
                // do the same for the selected and hover fills.
                var upStyle2Color = Helper.parseXMLElement(styles, "color", "titleStyleName.upStyleName.customColor");
                if (upStyle2Color != null)
                {
                    componentObj.labels.defaultStyle.fill.color[0].color = upStyle2Color;
                }

                var selectedStyleColor = Helper.parseXMLElement(styles, "color", "titleStyleName.selectedStyleName.customColor");
                if (selectedStyleColor != null)
                {
                    componentObj.labels.selectedStyle.fill.color[0].color = selectedStyleColor;
                }

                var overStyleColor = Helper.parseXMLElement(styles, "color", "titleStyleName.overStyleName.customColor");
                if (overStyleColor != null)
                {
                    componentObj.labels.hoverStyle.fill.color[0].color = overStyleColor;
                }
            }

            // Rotation is always reset to 0, whatever the source holds.
            componentObj.rotation = 0;

            var displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null)
            {
                // The binding mapping below targets this same model path for the "displayKey"
                // name.
                componentObj.dynamicVisibility.value = displayKey;
            }

            return componentObj;
        }

        //Parse Data Series
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            // Takes the first property with the given name and uses the array children of its
            // value. If that value has no array, it falls back to the value elements of every
            // property with that name. The result is null exactly when no property has that name;
            // a match without a value element throws.
            var SeriesParent = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");
            if (SeriesParent != null && SeriesParent.Count() == 0)
                SeriesParent = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");

            XElement[] elements;

            if (SeriesParent != null)
            {
                // Collects typed elements wrapped in property elements first, for example
                // array/property/string. If there are none, it takes typed elements that sit
                // directly under the parent.
                elements = SeriesParent.Elements("property").Elements(type).ToArray();
                if (elements != null && elements.Count() == 0)
                    elements = SeriesParent.Elements(type).ToArray();
            }
            else
            {
                elements = null;
            }

            return elements;
        }

        /// <summary>
        /// Returns an empty list when the component has no bindings element. Otherwise it runs two
        /// passes over the same binding properties: a mapping pass, then a pass for selection
        /// source and destination.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            if (component.Elements("bindings").ToArray().Length != 0)
            {
                IEnumerable<XElement> bindings = component.Element("bindings").Elements("property");

                List<Binding> returnArray = new List<Binding>();
                foreach (XElement el in bindings)
                {
                    // tmpObj.property starts as InitialBindingProperties leaves it. A name with no
                    // case in the switch below keeps that value.
                    Binding tmpObj = Helper.InitialBindingProperties(el);
                    tmpObj.type = el.Element("name").Value;

                    // A binding whose name and range.alpha both match one already accepted is
                    // marked "skip". It is then neither added nor logged as missed. Only entries
                    // already in returnArray are compared.
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        switch (tmpObj.type)
                        {
                            case "selectedItemOrIndex":
                                tmpObj.property = "defaultSelection.selectedItem";
                                break;
                            case "titleStyleName.upStyleName.customColor":
                                tmpObj.property = "labels.defaultStyle.fill.color.0.color";
                                break;
                            case "titleStyleName.selectedStyleName.customColor":
                                tmpObj.property = "labels.selectedStyle.fill.color.0.color";
                                break;
                            case "titleStyleName.overStyleName.customColor":
                                tmpObj.property = "labels.hoverStyle.fill.color.0.color";
                                break;
                            case "itemStyleName.color":
                                tmpObj.property = "labels.font.color.0.color";
                                break;
                            case "itemStyleName.textRollOverColor":
                                tmpObj.property = "labels.hoverStyle.text.0.color";
                                break;
                            // Both this name and itemStyleName.textRollOverColor drive the hover
                            // text color.
                            case "itemStyleName.overStyleName.customColor":
                                tmpObj.property = "labels.hoverStyle.text.0.color";
                                break;
                            case "itemStyleName.textSelectedColor":
                                tmpObj.property = "labels.selectedStyle.text.0.color";
                                break;
                            case "labels":
                                tmpObj.property = "labels.text";
                                break;
                            case "displayStatus":
                                tmpObj.property = "dynamicVisibility.status";
                                break;
                            case "displayKey":
                                tmpObj.property = "dynamicVisibility.value";
                                break;
                        }
                    }

                    // Only a null property counts as unsupported and gets logged. A "skip" binding
                    // is dropped silently.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // This Ssx property is not implemented inside UIkonnect. We will log the event.
                        MissedBinding mb = new MissedBinding();
                        // The namespace string, here CyleRia.Models.LabelBasedMenuWidget,
                        // identifies the widget type in the log.
                        mb.ComponentName = typeof(Migration).Namespace;
                        mb.PropertyName = tmpObj.type;
                        _context.MissedBindings.Add(mb);

                        // The save is awaited for each missed binding before the next binding is
                        // processed.
                        await _context.SaveChangesAsync();
                    }
                }

                // Parse selectionDes separated from selctionSeries Property
                IEnumerable<XElement> selectionDes = bindings.Where(x => x.Element("name").Value == "selectionDes" || x.Element("name").Value == "selectionSrc");

                // These bindings are added without the duplicate check. A selectionDes binding
                // whose key matches series index 2 gets the property
                // "dataInsertion.2.destination", and a selectionSrc binding gets "source" instead.
                foreach (XElement el in selectionDes)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(el);
                    var seriesID = findSeriesIDInArray(component, el);
                    var SrcOrDes = el.Element("name").Value == "selectionDes" ? "destination" : "source";
                    tmpObj.property = "dataInsertion." + seriesID + "." + SrcOrDes;

                    returnArray.Add(tmpObj);
                }

                return returnArray;
            }

            return new List<Binding>();
        }

        /// <summary>
        /// Returns the index within selectionSeries that a selection binding refers to, and 0 when
        /// nothing matches. For BasicRadioButton components the index is read directly as a number
        /// from the binding chain. For other components a key is dug out of the chain and matched
        /// against the series keys.
        /// </summary>
        private int findSeriesIDInArray(XElement component, XElement SrcOrDes)
        {
            var className = component.Attribute("className").Value;
            if (className == "com.infosol.uklabs.BasicRadioButton")
            {
                var value = SrcOrDes.Element("value").Element("binding").Element("endpoint").Element("chain").Element("array").Elements("property").Elements("number").FirstOrDefault().Value;
                float number;
                // Only digits and a decimal point are accepted, parsed with en-US rules. So "2.0"
                // gives 2, "2.7" truncates to 2, and a failed parse such as "-1" leaves number at
                // 0, which gives index 0.
                bool isNum = float.TryParse(value, NumberStyles.AllowDecimalPoint, new CultureInfo("en-US"), out number);
                return (int)number;
            }
            // e is null when any ?.-guarded step along the chain is missing. A series entry
            // without a key also has a null key, so it would then match.
            var e = SrcOrDes.Element("value").Element("binding").Element("endpoint").Element("chain").Element("array").Elements("property").FirstOrDefault()?.Element("object")?.Elements("property").Where(x => x.Attribute("id").Value == "properties").FirstOrDefault()?.Element("array").Element("property").Element("object").Elements("property").Where(child2 => child2.Attribute("id").Value == "value").FirstOrDefault()?.Value;

            var properties = component.Element("properties").Elements("property");
            var selectorSeriesElement = properties.Where(Ssx => Ssx.Element("name").Value == "selectionSeries")?.FirstOrDefault()?.Element("value").Element("object").Elements("property");

            // The default of 0 means an unmatched key, or a component without selectionSeries,
            // maps to the first series entry.
            var seriesID = 0;
            if (selectorSeriesElement != null)
            {
                for (var x = 0; x < selectorSeriesElement.Count(); x++)
                {
                    var child = selectorSeriesElement.ElementAt(x).Element("object").Elements("property");
                    var key = child.Where(s => s.Attribute("id").Value == "key")?.FirstOrDefault()?.Value;
                    if (key == e)
                    {
                        seriesID = x;
                        break;
                    }
                }
            }
            return seriesID;
        }
    }
}
