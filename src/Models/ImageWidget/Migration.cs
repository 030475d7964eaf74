/*
 * Converts one XML component element into an Image widget model and the list of its property
 * bindings. parseComponentProperties reads the component's property children through
 * Helper.parseXMLElement and copies each value it finds onto a new Image, shifting x and y by the
 * parent's offsets. parseBindingAsync maps bindings with a non-empty alpha range onto model
 * property paths and drops repeats. It stores each binding left without a property as a
 * MissedBinding row through the shared DatabaseContext, saving after each one.
 */
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ImageWidget;

public class Migration
{
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }
    
    /// <summary>
    /// A missing properties element makes the call throw. Absent properties leave the Image
    /// defaults in place. For example, x of 10 with parentX 50 gives position.x 60.
    /// </summary>
    public dynamic parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0)
    {
        var imageComponent = new Image();

        var properties = component.Element("properties")!.Elements("property");
        var className = component.Attribute("className")!.Value;

        // x 
        var rawX = Helper.parseXMLElement(properties, "int", "x");
        if (rawX != null)
        {
            imageComponent.position.x = rawX + parentX; 
        }

        // y
        var rawY = Helper.parseXMLElement(properties, "int", "y");
        if (rawY != null)
        {
            imageComponent.position.y = rawY + parentY; 
        }

        // width
        var rawWidth = Helper.parseXMLElement(properties, "int", "width");
        if (rawWidth != null)
        {
           imageComponent.size.width = rawWidth;
        }
        
        // height 
        var rawHeight = Helper.parseXMLElement(properties, "int", "height");
        if (rawHeight != null)
        {
            imageComponent.size.height = rawHeight;
        }
        
        // blockMouseEvents
        var blockMouseEvents = Helper.parseXMLElement(properties, "bool", "blockMouseEvents");
        if (blockMouseEvents != null)
        {
                imageComponent.blockMouseEvent = blockMouseEvents;
        }

        // These two flags are set on every image, whatever the XML holds.
        imageComponent.resizeImage = true;

        var source = Helper.parseXMLElement(properties, "string", "source");

        if (source != null)
        {
            // Takes the last backslash-separated segment of the directory, keeps its part before
            // the first '/', and joins it to the file name with a hyphen; a directory part of
            // media\123 with file pic.png gives 123-pic.png.
            var directoryName = System.IO.Path.GetDirectoryName(source);
            var fileName = (string) System.IO.Path.GetFileName(source);
            var origId = (string[]) directoryName.Split("\\");
            var origArr = origId[origId.Length - 1].Split("/");
            imageComponent.fileName = origArr[0] + "-" + fileName;
        } 
        
        // alpha - imageOpacity
        var alpha = Helper.parseXMLElement(properties, "decimal", "alpha");
        if (alpha != null)
        {
           // Alpha is a fraction scaled to a whole percentage, so 0.5 becomes 50.
           imageComponent.imageOpacity = Convert.ToInt32(alpha * 100);
        }
        
        // intro style - effects
        var effects = Helper.parseXMLElement(properties, "string", "introStyle");
        if (effects != null)
        {
            imageComponent.effects = effects;
        } 
        
        // displayKey - dynamicVisibility
        var dynamicVisibility = Helper.parseXMLElement(properties, "string", "displayKey");
        if (dynamicVisibility != null)
        {
            imageComponent.dynamicVisibility.value = dynamicVisibility;
        }
        
        imageComponent.imageSourceFrom = "file";

        return imageComponent;
    }
    
    /// <summary>
    /// Returns an empty list when the component has no bindings element.
    /// </summary>
    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {     
        var rawBinding = component.Elements("bindings");
        
        if (rawBinding!.ToArray().Length != 0)
        {
            var property = rawBinding!.Elements("property");
            var returnArray = new List<Binding>();
            foreach (var item in property)
            {
                var tmpObj = Helper.InitialBindingProperties(item);
                tmpObj.type = item.Element("name")!.Value;

                // Only bindings with an alpha range are mapped here; others keep whatever property
                // Helper.InitialBindingProperties gave them.
                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    // Check if the alpha property has been set multiple times
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        // A later binding with the same type and alpha is marked so it is dropped
                        // below without being recorded as missed.
                        tmpObj.property = "skip";
                    } else
                    {
                        // Types outside these six cases keep their initial property value.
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
                            case "displayStatus":
                                tmpObj.property = "dynamicVisibility.status";
                                break;
                            case "displayKey":
                                tmpObj.property = "dynamicVisibility.value";
                                break;
                        }
                    }
                } 
   
                // Bindings marked skip fall through both branches and are discarded.
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }
                else if (tmpObj.property == null)
                {
                    MissedBinding missedBinding = new()
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type
                    };
                    _context.MissedBindings.Add(missedBinding);
                    // Saves once per missed binding, so a component with several unmapped bindings
                    // makes several database round trips.
                    await _context.SaveChangesAsync();
                }
            }

            return returnArray;
        }

        return new List<Binding>();
    }
}
