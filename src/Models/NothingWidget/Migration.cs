/*
 * Turns one XML component into a placeholder widget and its bindings during migration.
 * parseComponentProperties reads the className, size and position from the component's property
 * elements and adds the parent offsets to x and y. parseBindingAsync walks the binding properties,
 * maps known names to widget property paths, drops repeats of a type and range, and writes each
 * binding left without a property to the database through the injected context. The two methods
 * share only that context and need no call order.
 */
using System.Xml.Linq;
using System.IO.Compression;
using CyleRia.Models.Migration;
using Newtonsoft.Json;
using CyleRia.Models.Bindings;
using CyleRia.Models;
using Microsoft.EntityFrameworkCore;

namespace CyleRia.Models.NothingWidget
{
    public class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        // This method is called to parse the size and position of a component
        public object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
        {
            // The component needs a properties element and a className attribute, or these lookups
            // throw.
            var widgetProperties = component.Element("properties").Elements("property");
            var returnObject = new NothingWidget.Nothing();
            returnObject.originalType = component.Attribute("className").Value;

            // Only values the helper returns as non-null overwrite the defaults of the new Nothing
            // instance.
            dynamic width = CyleRia.Models.Migration.Helper.parseXMLElement(widgetProperties, "int", "width");
            if (width != null) { returnObject.size.width = width; }

            dynamic height = CyleRia.Models.Migration.Helper.parseXMLElement(widgetProperties, "int", "height");
            if (height != null) { returnObject.size.height = height; }

            dynamic x = CyleRia.Models.Migration.Helper.parseXMLElement(widgetProperties, "int", "x");
            // Child coordinates become absolute: x 10 with parentX 40 gives 50; a null parentX
            // makes the sum null.
            if (x != null) { returnObject.position.x = x + parentX; }

            dynamic y = CyleRia.Models.Migration.Helper.parseXMLElement(widgetProperties, "int", "y");
            if (y != null) { returnObject.position.y = y + parentY; }


            return returnObject;
        }

        // This method is called to parse the bindings of a component
        public async Task<List<Bindings.Binding>> parseBindingAsync(XElement component)
        {
            var xmlBindings = component.Elements("bindings");

            // Without bindings an empty list is returned
            if (xmlBindings.ToArray().Length == 0)
            {
                return new List<Bindings.Binding>();
            }

            // Collects property children from every bindings element, not just the first.
            var xmlBindingArray = xmlBindings.Elements("property");
            var returnArray = new List<Bindings.Binding>();

            foreach (var item in xmlBindingArray)
            {
                // Defining the binding
                var tmpObj = CyleRia.Models.Migration.Helper.InitialBindingProperties(item);
                tmpObj.type = item.Element("name").Value;
                // Making sure only to generate one per type and range

                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    // A repeat of the same type and range alpha is marked skip, so two width
                    // bindings on one alpha keep only the first.
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        // The skip marker keeps a repeat out of both the result and the
                        // missed-binding log.
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        // Other names leave property as InitialBindingProperties set it; if that
                        // is null, the binding is logged below.
                        switch (tmpObj.type)
                        {
                            case "x": tmpObj.property = "position.x"; break;
                            case "y": tmpObj.property = "position.y"; break;
                            case "height": tmpObj.property = "size.height"; break;
                            case "width": tmpObj.property = "size.width"; break;
                            case "displayKey": tmpObj.property = "dynamicVisibility.value"; break;
                        }
                    }
                }



                // Logging posible future bindings that aren't mapped yet
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }
                else if (tmpObj.property == null)
                {
                    // The namespace name, not the class name, is stored as the component name.
                    var missedBinding = new MissedBinding
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type,
                    };
                    _context.MissedBindings.Add(missedBinding);
                    // Saves once per missed binding inside the loop, so bindings are processed
                    // strictly one after another.
                    await _context.SaveChangesAsync();
                }
            }
            return returnArray;
        }
    }
}
