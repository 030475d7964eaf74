/*
 * Converts an XML description of a rectangle component into a Rectangle model and a list of
 * property bindings. parseComponentProperties reads size, position, border, visibility key and
 * fill from the component's properties element, offsetting the position by the parent's
 * coordinates. parseBindingAsync walks the bindings element and maps each binding name to a dotted
 * property path on that model. Duplicate bindings are dropped, and names with no mapping are saved
 * through the database context as MissedBinding records.
 */
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Xml.Linq;

namespace CyleRia.Models.RectangleWidget
{
    public class Migration
    {
        /// <summary>
        /// Used only by parseBindingAsync, to store bindings that could not be mapped.
        /// </summary>
        private readonly DatabaseContext _context;
        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        //component 
        public dynamic parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            Rectangle returnArray = new Rectangle();

            // The component must have a properties element; otherwise Element returns null and
            // this call throws.
            var properties = component.Element("properties").Elements("property");

            dynamic width = Helper.parseXMLElement(properties, "int", "width");
            if (width != null) returnArray.size.width = width;

            dynamic height = Helper.parseXMLElement(properties, "int", "height");
            if (height != null) returnArray.size.height = height;

            dynamic x = Helper.parseXMLElement(properties, "int", "x");
            // Coordinates become absolute by adding the parent offset, e.g. x 10 inside a parent
            // at 100 gives 110.
            if (x != null) returnArray.position.x = x + parentX;

            dynamic y = Helper.parseXMLElement(properties, "int", "y");
            if (y != null) returnArray.position.y = y + parentY;

            dynamic borderThickness = Helper.parseXMLElement(properties, "int", "borderThickness");

            //Border Radius
            if (borderThickness != null) returnArray.border.thickness = borderThickness;
            // Radius and rotation are fixed to zero whatever the XML contains.
            returnArray.border.radius.topLeft = 0;
            returnArray.border.radius.topRight = 0;
            returnArray.border.radius.bottomLeft = 0;
            returnArray.border.radius.bottomRight = 0;

            returnArray.rotation = 0m;

            dynamic borderAlpha = Helper.parseXMLElement(properties, "decimal", "borderAlpha");
            dynamic borderColor = Helper.parseXMLElement(properties, "color", "borderColor");
            dynamic borderRatio = Helper.parseXMLElement(properties, "decimal", "borderRatio");
            // The border always gets exactly one color entry, which the binding path
            // border.color.0.color targets. Missing values fall back to alpha 1, black and ratio
            // 0.
            returnArray.border.color = new List<Color>
            {
                new Color("#000000")
                {
                    alpha = borderAlpha ?? 1,
                    color =  borderColor ?? "#000000",
                    ratio =  borderRatio ?? 0
                }
            };

            dynamic borderEnabled = Helper.parseXMLElement(properties, "bool", "borderEnabled");
            if (borderEnabled != null) returnArray.border.enabled = borderEnabled;

            dynamic displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
            if (displayKey != null) returnArray.dynamicVisibility.value = displayKey;

            // The helper receives the model's current fill and its result replaces it.
            returnArray.fill = Helper.parseXMLFillArray(properties, returnArray.fill);

            return returnArray;
        }

        public async Task<List<Binding>>  parseBindingAsync(XElement component)
        {
            var bindings = component.Elements("bindings");
            // Without a bindings element the component yields an empty list and nothing is written
            // to the database.
            if (bindings.ToArray().Length != 0)
            {
                var properties = bindings.Elements("property");
                var returnArray = new List<Binding>();

                foreach (var property in properties)
                {
                    var tmpObj = Helper.InitialBindingProperties(property);
                    tmpObj.type = property.Element("name").Value;
                    // Only bindings with a non-empty range alpha are mapped here; others keep the
                    // property InitialBindingProperties gave them.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A second binding with the same type and alpha as one already accepted is
                        // marked skip, so it is neither returned nor recorded as missed.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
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
                                case "colors":
                                    tmpObj.property = Helper.parseColorBinding(component, property);
                                    break;
                                case "borderColor":
                                    tmpObj.property = "border.color.0.color";
                                    break;
                                case "displayStatus":
                                    tmpObj.property = "dynamicVisibility.status";
                                    break;
                                case "displayKey":
                                    tmpObj.property = "dynamicVisibility.value";
                                    break;
                                // Unknown names leave property null, which sends them to the
                                // missed-binding branch below.
                                default:
                                    break;
                            }
                        }
                    }
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // ComponentName is this class's namespace string, identifying the
                        // rectangle widget as the source.
                        MissedBinding missedBinding = new()
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(missedBinding);
                        // Each missed binding is saved immediately, so one component can trigger
                        // several database round trips.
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
}
