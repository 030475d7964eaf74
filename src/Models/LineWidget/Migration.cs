/*
 * Turns a line component's XML into a Line object and turns its bindings into Binding entries.
 * parseComponentProperties copies position, weight, colour and visibility key, then uses the
 * component's className to decide whether the line is stored as drawn or as a 90-degree rotation
 * with width and height exchanged. parseBindingAsync applies the same exchange when it maps width
 * and height bindings to property paths, so converted properties and bound ones land on the same
 * fields. Bindings that cannot be mapped are written to the MissedBindings table through the
 * shared database context.
 */
using Irony.Parsing;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Xml.Linq;

namespace CyleRia.Models.LineWidget
{
    public class Migration
    {
        /// <summary>
        /// Only parseBindingAsync uses it, to store bindings that could not be mapped.
        /// </summary>
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Builds a Line from the component's properties children. Each value is applied only when
        /// Helper.parseXMLElement returns non-null, so absent properties keep the Line defaults.
        /// The Line is returned typed as object.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            var obj = new Line();

            XElement? widgetPropList = component.Element("properties");

            IEnumerable<XElement>? properties = widgetPropList.Elements("property");

            // Read before any parsing; a component without a className attribute throws here,
            // because Value is read from a null attribute.
            var className = component.Attribute("className").Value;

            dynamic xProp = Helper.parseXMLElement(properties, "int", "x");
            if (xProp != null)
            {
                // Adds the parent's offset, so x 10 inside a parent at parentX 40 becomes 50.
                obj.position.x = xProp + parentX;
            }

            dynamic yProp = Helper.parseXMLElement(properties, "int", "y");
            if (yProp != null)
            {
                obj.position.y = yProp + parentY;
            }

            dynamic weightProp = Helper.parseXMLElement(properties, "int", "weight");
            if (weightProp != null)
            {
                obj.weight = weightProp;
            }

            dynamic colorProp = Helper.parseXMLElement(properties, "color", "color");
            if (colorProp != null)
            {
                // Writes into the first entry of the Line's colour list, so that list must already
                // hold at least one entry.
                obj.color[0].color = colorProp;
            }

            switch (className)
            {
                // Horizontal lines keep their orientation: width defaults to 100 when absent and
                // rotation is 0.
                case "xcelsius.display.shapes.HorizontalLineComponent":
                    obj.size.width = 100;
                    dynamic WidthProp = Helper.parseXMLElement(properties, "int", "width");
                    if (WidthProp != null)
                    {
                        obj.size.width = WidthProp;
                    }

                    dynamic yProp2 = Helper.parseXMLElement(properties, "int", "height");
                    if (yProp2 != null)
                    {
                        obj.size.height = yProp2;
                    }

                    obj.rotation = 0;
                    break;
                // Vertical lines are stored rotated by 90 degrees, so the XML height becomes
                // size.width and the XML width becomes size.height; for example width 2 and height
                // 150 give size.width 150, size.height 2, rotation 90.
                case "xcelsius.display.shapes.VerticalLineComponent":
                    obj.size.width = 100;
                    dynamic heightProp = Helper.parseXMLElement(properties, "int", "height");
                    if (heightProp != null)
                    {
                        obj.size.width = heightProp;
                    }

                    dynamic widthProp = Helper.parseXMLElement(properties, "int", "width");
                    if (widthProp != null)
                    {
                        obj.size.height = widthProp;
                    }

                    obj.rotation = 90;
                    break;
                // Any other class name leaves size and rotation at the Line defaults.
                default:
                    break;
            }

            dynamic displayKeyProp = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKeyProp != null)
            {
                obj.dynamicVisibility.value = displayKeyProp;
            }

            return obj;
        }

        /// <summary>
        /// Turns each property under the component's bindings element into a Binding, and returns
        /// an empty list when there is no bindings element. Each entry is handled in document
        /// order, and a miss is saved before the next entry is read.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component)
        {
            IEnumerable<XElement>? bindingPropList = component.Elements("bindings");

            if (bindingPropList.ToArray().Length != 0)
            {

                //assign bindingType into binding object
                IEnumerable<XElement>? bindingProperties = bindingPropList.Elements("property");
                List<Binding> returnArray = new();
                foreach (XElement? prop in bindingProperties)
                {
                    var tmpObj = Helper.InitialBindingProperties(prop);

                    //print type name into value 
                    var typeElement = prop.Element("name");
                    tmpObj.type = typeElement.Value;

                    // Only bindings with a non-empty range.alpha get a property path here; the
                    // rest keep whatever property InitialBindingProperties set.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        var className = component.Attribute("className").Value;
                        // A second binding with the same type and range as one already kept is
                        // marked skip, so it is neither returned nor recorded as missed.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha) == true)
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch ((string)tmpObj.type)
                            {
                                case "x":
                                    tmpObj.property = "position.x";
                                    break;
                                case "y":
                                    tmpObj.property = "position.y";
                                    break;
                                // Mirrors the swap in parseComponentProperties: any class other
                                // than the horizontal one sends height to size.width and width to
                                // size.height.
                                case "height":

                                    if (className == "xcelsius.display.shapes.HorizontalLineComponent")
                                    {
                                        tmpObj.property = "size.height";
                                    }
                                    else
                                    {
                                        tmpObj.property = "size.width";
                                    }
                                    break;
                                case "width":
                                    if (className == "xcelsius.display.shapes.HorizontalLineComponent")
                                    {
                                        tmpObj.property = "size.width";
                                    }
                                    else
                                    {
                                        tmpObj.property = "size.height";
                                    }
                                    break;
                                case "weight":
                                    tmpObj.property = "weight";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                case "color":
                                    tmpObj.property = "color.0.color";
                                    break;
                                default:

                                    break;
                            }
                        }
                    }

                    // Mapped bindings are returned, skip marks are dropped silently, and a
                    // property that is still null becomes a MissedBinding.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        var missing = new MissedBinding
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };

                        // Saves once per missed binding inside the loop, tagged with this class's
                        // namespace as the component name.
                        _context.MissedBindings.Add(missing);
                        await _context.SaveChangesAsync();
                    }
                }
                return returnArray;
            }
            return new List<Binding>();
        }
    }
}
