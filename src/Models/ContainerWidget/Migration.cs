/*
 * Builds the container model for one XML component and its bindings, and parses its nested child
 * components. parseComponentProperties reads size, position, visibility key and tab-set settings
 * from the component's property list, adding the parent's coordinates to the position.
 * parseBindingAsync maps each binding onto a container property path and saves any binding it
 * cannot map as a MissedBinding through the shared DatabaseContext. parseChildComponents hands
 * each child element to SupportedModels, which gets the same context, and derives a page count
 * from how many children it found.
 */
using System.Globalization;
using System.Xml.Linq;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ContainerWidget;

public class Migration
{
    /// <summary>
    /// Database context used to record unmapped bindings; it is also passed to SupportedModels when
    /// child components are parsed.
    /// </summary>
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }
    public Object parseComponentProperties(XElement component, int? parentX = 0, int? parentY = 0, bool tabSet = false)
    {
        var container = new Container();
        var properties = component.Element("properties").Elements("property");
        // The flag is written only when true, so a false argument leaves the Container's own
        // default in place.
        if (tabSet)
        {
            container.migratedTabset = tabSet;
        }

        //Container Properties
        dynamic width = Helper.parseXMLElement(properties, "int", "width");
        if (width != null)
        {
            container.size.width = width;
        }

        dynamic height = Helper.parseXMLElement(properties, "int", "height");
        if (height != null)
        {
            container.size.height = height;
        }

        dynamic x = Helper.parseXMLElement(properties, "int", "x");
        if (x != null)
        {
            // The parent's offset is added to make the position absolute: with x 10 and parentX
            // 200 the container lands at 210.
            container.position.x = x + parentX;
        }

        dynamic y = Helper.parseXMLElement(properties, "int", "y");
        if (y != null)
        {
            container.position.y = y + parentY;
        }

        dynamic displayKey = Helper.parseXMLElement(properties, "string", "displayKey");
        if (displayKey != null)
        {
            container.dynamicVisibility.value = displayKey;
        }

        // A tab set stores its tab widths as an array of numbers under the tabWidths property.
        // When that property is missing, tabWidthArray stays null and no total is computed.
        var tabWidths = properties.Where(el => el.Element("name").Value == "tabWidths").FirstOrDefault();
        var tabWidthArray = tabWidths?.Element("value").Element("array").Elements().ToArray();

        int combinedWidth = 0;

        if (tabWidthArray != null && tabWidthArray.Count() > 0)
        {
            foreach (var tabWidth in tabWidthArray)
            {
                // Each width is parsed with US formatting, truncated to an integer and padded by
                // one, so widths 80.5 and 100 give 81 + 101 = 182.
                combinedWidth = combinedWidth + (int)decimal.Parse(tabWidth.Value, new CultureInfo("en-US")) + 1;
            }

            container.tabSetLabelWidth = combinedWidth;
        }

        var tabLabels = properties.Where(el => el.Element("name").Value == "tabLabels").FirstOrDefault();
        var tabLabelArray = tabLabels?.Element("value").Element("array").Elements().ToArray();

        if (tabLabelArray != null && tabLabelArray.Count() > 0)
        {
            // The list is created only when at least one label exists, so a component without
            // labels keeps the Container's default tabSetLabels.
            container.tabSetLabels = new List<string>();
            foreach (var tabLabel in tabLabelArray)
            {
                string value = tabLabel.Value.ToString();

                container.tabSetLabels.Add(value);
            }
        }


        return container;
    }

    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {

        var bindings = component.Elements("bindings");

        // Without a bindings element the method returns an empty list and writes nothing to the
        // database.
        if (bindings.ToArray().Length != 0)
        {
            var properties = bindings.Elements("property");
            List<Binding> returnArray = new List<Binding>();
            foreach (var property in properties)
            {
                Binding tmpObj = Helper.InitialBindingProperties(property);
                tmpObj.type = property.Element("name").Value;
                // A binding whose range has no alpha value is not mapped here, so it is kept only
                // if InitialBindingProperties already gave it a property.
                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    //check to see if a previous binding exists with the same type and range
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        // Only the first binding for a given type and range is kept; later
                        // duplicates are marked so they are dropped below without being logged.
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        // Any type other than these four leaves property unset, which sends the
                        // binding to the missed-binding log.
                        switch (tmpObj.type)
                        {
                            case "x":
                                tmpObj.property = "position.x";
                                break;
                            case "y":
                                tmpObj.property = "position.y";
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
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }
                else if(tmpObj.property == null){
                    // Handle missed bindings
                    var missedBinding = new MissedBinding{
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type
                    };
                    // Each missed binding is saved at once, one database round trip per unmapped
                    // binding, and is tagged with this class's namespace as the component name.
                    _context.MissedBindings.Add(missedBinding);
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

    public object parseChildComponents(XElement component)
    {
        var itemList = new Component();
        var components = component.Elements("component");
        var supportModel = new SupportedModels(_context);

        foreach (var comp in components)
        {
            // Children are parsed with zero offsets, so no parent position is added to theirs.
            ComponentItem item = supportModel.parser(comp, 0, 0);
            itemList.items.Add(item);
        }

        //Calculate Page Count
        if (itemList.items.Count == 0)
        {
            //If there are no components then there are no pages
            itemList.count += itemList.items.Count;
        }
        else
        {
            //If there are children then the count is 1 plus the number of chartlets available for containers and tabsets.
            itemList.count += itemList.items.Count + 1;
        }


        // The page count is added to the Component's starting value. No children add nothing, and
        // three children add four: one per child plus one.
        return itemList;
    }
}
