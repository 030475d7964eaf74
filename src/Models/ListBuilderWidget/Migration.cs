/*
 * Converts one XML component description of a list-builder widget into a ListBuilder object and a
 * list of Binding records. parseComponentProperties reads the component's properties and optional
 * styles, and copies each value it finds onto a new widget; values that are missing leave the
 * widget's defaults. parseBindingAsync maps each binding name to a widget property path and stores
 * names it cannot map as MissedBinding rows through the shared DatabaseContext. It then appends
 * the selection-series bindings, whose series index comes from findSeriesIDInArray.
 * findSeriesIDInArray walks selectionSeries in the same order as parseComponentProperties, so a
 * binding index matches a position in dataInsertion.series.
 */
using Microsoft.EntityFrameworkCore;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Xml.Linq;

namespace CyleRia.Models.ListBuilderWidget
{
    /// <summary>
    /// Holds the DatabaseContext so binding parsing can record names it cannot map; property
    /// parsing does not use the database.
    /// </summary>
    public class Migration
    {
        /// <summary>
        /// Used only by parseBindingAsync, to add and save MissedBinding rows.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context; // Initialize the DbContext in the constructor
        }

        /// <summary>
        /// Builds a ListBuilder from the component's properties element, which must be present.
        /// Coordinates in the XML are relative to the parent, so the parent offset is added to
        /// them: with parentX 100 and x 20, position.x becomes 120.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            ListBuilder widget = new ListBuilder();
            IEnumerable<XElement> properties = component.Element("properties").Elements("property");
            // Checked once here, so the style block further down runs only when a styles element
            // exists.
            var styles = component.Elements("styles").Any();
            // Each Helper.parseXMLElement result is applied only when it is non-null, so a
            // property absent from the XML leaves the widget's default value in place.
            dynamic tmpWidth = Helper.parseXMLElement(properties, "int", "width");
            if (tmpWidth != null)
            {
                widget.size.width = tmpWidth;
            }
            dynamic tmpHeight = Helper.parseXMLElement(properties, "int", "height");
            if (tmpHeight != null)
            {
                widget.size.height = tmpHeight;
            }
            dynamic tmpX = Helper.parseXMLElement(properties, "int", "x");
            if (tmpX != null)
            {
                widget.position.x = parentX + tmpX;
            }
            dynamic tmpY = Helper.parseXMLElement(properties, "int", "y");
            if (tmpY != null)
            {
                widget.position.y = parentY + tmpY;
            }

            dynamic tmpsourceString = Helper.parseXMLElement(properties, "string", "sourceString");
            if (tmpsourceString != null)
            {
                widget.sourceLabel.text = tmpsourceString;
            }

            dynamic tmpdestinationString = Helper.parseXMLElement(properties, "string", "destinationString");
            if (tmpdestinationString != null)
            {
                widget.destinationLabel.text = tmpdestinationString;
            }

            // parseSeriesXML returns null when there is no labels property. Otherwise the whole
            // array is added as one inner list: labels "a" and "b" give rawSource a single entry
            // ["a","b"].
            IEnumerable<XElement> labels = parseSeriesXML(properties, "labels", "string");
            if (labels != null)
            {
                widget.rawSource.Add(labels.Select(label => label.Value).ToList());
            }
            IEnumerable<XElement> selectedItems = parseSeriesXML(properties, "selectedItems", "string");
            if (selectedItems != null)
            {
                widget.rawDestination.Add(selectedItems.Select(selectedItem => selectedItem.Value).ToList());
            }

            // When there are more than one Selection Series then get the following
            IEnumerable<XElement> selectionSeries_object = properties.Where(e => e.Element("name").Value == "selectionSeries").FirstOrDefault()?.Element("value").Element("object").Elements("property");
            // Each child property of the selectionSeries object is one series. Its inner object
            // holds properties with id "key" (the series name) and id "value" (the insertion
            // type).
            if (selectionSeries_object != null)
            {
                // This means there's at least one data inserted
                List<DataInsertionBase> series = new List<DataInsertionBase>();
                // Loop through all the series inserted
                for (int j = 0, max = selectionSeries_object.Count(); j < max; j++)
                {
                    // Since the data has multiple components like src des port etc 
                    IEnumerable<XElement> selectionSeries_components = selectionSeries_object.ElementAt(j).Element("object").Elements("property");
                    // A series without a "key" or "value" entry is still added, with a null name
                    // or insertionType, so positions in the list stay aligned with the XML order.
                    string name = selectionSeries_components.Where(s => s.Attribute("id").Value == "key").FirstOrDefault()?.Value;
                    string insertionType = selectionSeries_components.Where(s => s.Attribute("id").Value == "value").FirstOrDefault()?.Value;
                    series.Add(new DataInsertionBase() { name = name, insertionType = insertionType });
                }
                // Replaces any default series list outright rather than appending to it.
                widget.dataInsertion.series = series;
            }

            dynamic tmpIgnoreEndBlanks = Helper.parseXMLElement(properties, "bool", "ignoreEndBlanks");
            if (tmpIgnoreEndBlanks != null)
            {
                widget.ignoreEndBlanks = tmpIgnoreEndBlanks;
            }

            // Style names are prefixed with sourceTitleStyleName or destinationTitleStyleName and
            // are applied to the source and destination label fonts in the same way.
            if (styles)
            {
                IEnumerable<XElement> styleProperties = component.Element("styles").Elements("property");

                // sourceTitleStyleName
                dynamic fontWeight = Helper.parseXMLStyle(styleProperties, "string", "sourceTitleStyleName.fontWeight");
                if (fontWeight != null) { widget.sourceLabel.font.weight = fontWeight; }
                dynamic fontStyle = Helper.parseXMLStyle(styleProperties, "string", "sourceTitleStyleName.fontStyle");
                if (fontStyle != null) { widget.sourceLabel.font.style = fontStyle; }
                dynamic textDecoration = Helper.parseXMLStyle(styleProperties, "string", "sourceTitleStyleName.textDecoration");
                if (textDecoration != null) { widget.sourceLabel.font.decoration = textDecoration; }
                dynamic color = Helper.parseXMLStyle(styleProperties, "color", "sourceTitleStyleName.color");
                // Only the first entry of the label's color list is overwritten, so the default
                // font must already contain at least one color.
                if (color != null) { widget.sourceLabel.font.color[0].color = color; }
                dynamic fontSize = Helper.parseXMLStyle(styleProperties, "int", "sourceTitleStyleName.fontSize");
                if (fontSize != null) { widget.sourceLabel.font.size = fontSize; }
                dynamic fontFamily = Helper.parseXMLStyle(styleProperties, "string", "sourceTitleStyleName.fontFamily");
                if (fontFamily != null) { widget.sourceLabel.font.family = fontFamily; }

                // destinationTitleStyleName
                dynamic fontWeight1 = Helper.parseXMLStyle(styleProperties, "string", "destinationTitleStyleName.fontWeight");
                if (fontWeight1 != null) { widget.destinationLabel.font.weight = fontWeight1; }
                dynamic fontStyle1 = Helper.parseXMLStyle(styleProperties, "string", "destinationTitleStyleName.fontStyle");
                if (fontStyle1 != null) { widget.destinationLabel.font.style = fontStyle1; }
                dynamic textDecoration1 = Helper.parseXMLStyle(styleProperties, "string", "destinationTitleStyleName.textDecoration");
                if (textDecoration1 != null) { widget.destinationLabel.font.decoration = textDecoration1; }
                dynamic color1 = Helper.parseXMLStyle(styleProperties, "color", "destinationTitleStyleName.color");
                if (color1 != null) { widget.destinationLabel.font.color[0].color = color1; }
                dynamic fontSize1 = Helper.parseXMLStyle(styleProperties, "int", "destinationTitleStyleName.fontSize");
                if (fontSize1 != null) { widget.destinationLabel.font.size = fontSize1; }
                dynamic fontFamily1 = Helper.parseXMLStyle(styleProperties, "string", "destinationTitleStyleName.fontFamily");
                if (fontFamily1 != null) { widget.destinationLabel.font.family = fontFamily1; }
            }

            // Rotation is always reset to 0, whatever the XML holds.
            widget.rotation = 0;

            dynamic displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null)
            {
                // displayKey sets the visibility value here; the displayStatus binding in
                // parseBindingAsync targets the matching status field.
                widget.dynamicVisibility.value = displayKey;
            }

            return widget;
        }

        /// <summary>
        /// Returns the typed value elements of the first property called name, or null when there
        /// is none. Two layouts are handled: values inside value/array, or directly inside value.
        /// Inside the chosen container, values are read from property/type first and, when that
        /// finds nothing, from type children directly.
        /// </summary>
        private static XElement[] parseSeriesXML(IEnumerable<XElement> xmlElement, string name, string type)
        {
            IEnumerable<XElement> chainArray = xmlElement.Where(x => x.Element("name").Value == name).FirstOrDefault()?.Element("value").Elements("array");
            if (chainArray != null && chainArray.Count() == 0)
            {
                // Fallback for when value holds no array element: it uses the value elements of
                // every property with this name, not only the first.
                chainArray = xmlElement.Where(x => x.Element("name").Value == name).Elements("value");
            }
            XElement[] typeValues = null;
            if (chainArray != null)
            {
                typeValues = chainArray.Elements("property").Elements(type).ToArray();
                if (typeValues != null && typeValues.Count() == 0)
                {
                    typeValues = chainArray.Elements(type).ToArray();
                }
            }
            else { typeValues = null; }

            return typeValues;
        }

        /// <summary>
        /// Returns an empty list when the component has no bindings element. Otherwise each binding
        /// becomes a Binding whose property field names the widget path it drives.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            if (component.Elements("bindings").ToArray().Length < 1)
            {
                return new List<Binding>();
            }
            IEnumerable<XElement> bindings = component.Element("bindings").Elements("property");
            List<Binding> returnArray = new List<Binding>();
            foreach (XElement binding in bindings)
            {
                var tmpObj = Helper.InitialBindingProperties(binding);
                tmpObj.type = binding.Element("name").Value;
                // A binding with the same type and range.alpha as one already kept is marked
                // "skip". It is then neither returned nor recorded as missed, so only the first of
                // such duplicates survives.
                if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                {
                    tmpObj.property = "skip";
                }
                else
                {
                    // The target paths match the fields filled in parseComponentProperties, for
                    // example sourceString to sourceLabel.text. Names with no case leave property
                    // as it was set by Helper.InitialBindingProperties.
                    switch (tmpObj.type)
                    {

                        case "sourceString":
                            tmpObj.property = "sourceLabel.text";
                            break;

                        case "destinationString":
                            tmpObj.property = "destinationLabel.text";
                            break;

                        case "labels":
                            tmpObj.property = "rawSource";
                            break;

                        case "selectedItems":
                            tmpObj.property = "rawDestination";
                            break;

                        case "displayStatus":
                            tmpObj.property = "dynamicVisibility.status";
                            break;

                        case "displayKey":
                            tmpObj.property = "dynamicVisibility.value";
                            break;

                        default:
                            break;
                    }
                }
                // Create a list for the list widget widgets.
                // When there is the missing properties which needs to taken care of
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }
                else if (tmpObj.property == null)
                {
                    // Missing binding in this conversion
                    var tmp = new MissedBinding
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type,
                    };
                    // Each unmapped name is saved at once, with one SaveChangesAsync per miss.
                    // ComponentName is the namespace string, so every row from this class carries
                    // the same component name.
                    _context.MissedBindings.Add(tmp);
                    await _context.SaveChangesAsync();
                }
            }
            // For Selection Series
            IEnumerable<XElement> series = bindings.Where(x => x.Element("name").Value == "selectionDes" || x.Element("name").Value == "selectionSrc");
            foreach (XElement item in series)
            {
                var tmp = Helper.InitialBindingProperties(item);
                int index = findSeriesIDInArray(component, item);
                string position;
                if (item.Element("name").Value == "selectionDes")
                {
                    position = "destination";
                }
                else
                {
                    position = "source";
                }
                // For example, a selectionSrc binding whose key matches the second series gets
                // "dataInsertion.series.1.source".
                tmp.property = $"dataInsertion.series.{index}.{position}";
                returnArray.Add(tmp);
            }
            return returnArray;
        }
        /// <summary>
        /// Follows the binding's endpoint chain to the first array entry, then to its "properties"
        /// entry and that entry's "value" property, to get a series key. It returns the position of
        /// the first series whose "key" equals it, or 0 when no series matches or there is no
        /// selectionSeries. An unmatched binding therefore points at series 0.
        /// </summary>
        private int findSeriesIDInArray(XElement component, XElement SrcOrDes)
        {
            var key = SrcOrDes.Element("value").Element("binding").Element("endpoint").Element("chain").Element("array").Elements("property").FirstOrDefault()?.Element("object")?.Elements("property").Where(x => x.Attribute("id").Value == "properties")?.FirstOrDefault()?.Element("array").Element("property").Element("object").Elements("property").Where(child2 => child2.Attribute("id").Value == "value").FirstOrDefault()?.Value;
            IEnumerable<XElement> properties = component.Element("properties").Elements("property");
            var selectionSeries_object = properties.Where(Ssx => Ssx.Element("name").Value == "selectionSeries").FirstOrDefault()?.Element("value").Element("object").Elements("property");
            int index = 0;
            if (selectionSeries_object != null)
            {
                // Walks the series in the same order as the loop in parseComponentProperties, so
                // the index found here matches the list stored in widget.dataInsertion.series.
                for (int j = 0; j < selectionSeries_object.Count(); j++)
                {
                    IEnumerable<XElement> selectionSeries_components = selectionSeries_object.ElementAt(j).Element("object").Elements("property");
                    string name = selectionSeries_components.Where(s => s.Attribute("id").Value == "key").FirstOrDefault()?.Value;
                    if (name == key)
                    {
                        index = j;
                        break;
                    }
                }
            }
            return index;
        }
    }
}
