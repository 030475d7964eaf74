/*
 * Turns an XML component description into connector settings and binding records.
 * parseComponentProperties reads the component's properties into a new XMLConnector, filling url,
 * refresh flags, interval and ranges, and turns on cell-change refresh when a triggerCell binding
 * is present. parseBindingAsync builds one Binding per bindings property through
 * Helper.InitialBindingProperties and maps its name to a property path. It drops repeats of a type
 * and range already kept, and stores bindings left without a path as MissedBinding rows through
 * the shared DatabaseContext. The two methods do not depend on each other and can be called in
 * either order.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.EntityFrameworkCore;
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyleRia.Models.XMLConnector;

public class Migration
{
    /// <summary>
    /// Only parseBindingAsync uses it, to save a MissedBinding for each binding it cannot map.
    /// </summary>
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }

    public object parseComponentProperties(XElement component)
    {
        XMLConnector tmpObj = new XMLConnector();
        var componentProperties = component.Element("properties").Elements("property");
        // These defaults stand for every component, because size and position are never read from
        // the XML here.
        tmpObj.size.width = 25;
        tmpObj.size.height = 25;
        tmpObj.position.x = 0;
        tmpObj.position.y = 0;
        //url
        var url = CyleRia.Models.Migration.Helper.parseXMLElement(componentProperties, "string", "url");
        if (url != null)
        {
            tmpObj.url = url;
        }

        //url
        var urlProperty = CyleRia.Models.Migration.Helper.parseXMLElement(componentProperties, "string", "urlProperty");
        if (urlProperty != null)
        {
            tmpObj.url = urlProperty;
        }

        //refreshOnLoad
        var refreshOnLoad = CyleRia.Models.Migration.Helper.parseXMLElement(componentProperties, "bool", "refreshOnLoad");
        if (refreshOnLoad != null)
        {
            tmpObj.refresh.onLoad = refreshOnLoad;
        }

        //refreshOnInterval
        var refreshOnInterval = CyleRia.Models.Migration.Helper.parseXMLElement(componentProperties, "bool", "refreshOnInterval");
        if (refreshOnInterval != null)
        {
            tmpObj.refresh.onInterval = refreshOnInterval;
        }

        //refreshIntervalInMS
        var refreshIntervalInMS = CyleRia.Models.Migration.Helper.parseXMLElement(componentProperties, "decimal", "refreshIntervalInMS");
        if (refreshIntervalInMS != null)
        {
            // The XML holds milliseconds and refresh.interval is set in whole seconds. The
            // division keeps the decimal fraction and decimal.ToInt32 then truncates toward zero,
            // so 2500 becomes 2 and 900 becomes 0.
            tmpObj.refresh.interval = decimal.ToInt32(refreshIntervalInMS / 1000);
        }


        //range
        var loadNames_ary_element = componentProperties.Where(x => x.Element("name").Value == "loadNames_ary").FirstOrDefault();
        var loadNames_ary = loadNames_ary_element?.Element("value").Element("array").Elements("property").ToArray();
        if (loadNames_ary != null)
        {
            for (int i = 0; i < loadNames_ary.Count(); i++)
            {
                tmpObj.range.Add(
                    new XMLRange(
                        loadNames_ary[i].Element("string").Value.ToString()
                    )
                );
            }
        }

        //range
        var loadRanges_ary_element = componentProperties.Where(x => x.Element("name").Value == "xmlItemsName").FirstOrDefault();
        var loadRanges_ary = loadRanges_ary_element?.Element("value").Element("array").Elements("property").ToArray();
        if (loadRanges_ary != null)
        {
            for (int i = 0; i < loadRanges_ary.Count(); i++)
            {
                tmpObj.range.Add(
                    new XMLRange(
                        loadRanges_ary[i].Element("array").Element("property").Value.ToString()
                    )
                );
            }
        }

        // Only the first bindings element is scanned here, and a triggerCell property anywhere in
        // it switches on cell-change refresh; all other bindings are left to parseBindingAsync.
        if (component.Elements("bindings").Count() != 0)
        {
            var bindings = component.Element("bindings").Elements("property");

            var arrayRef = new List<Binding>();

            foreach (var el in bindings)
            {
                var propertyName = el.Element("name").Value;
                if (propertyName == "triggerCell")
                {
                    tmpObj.refresh.onCellChange = true;
                }
            }
        }
        return tmpObj;
    }

    /// <summary>
    /// Gathers the property children of every bindings element of the component and returns an
    /// empty list when there is no bindings element.
    /// </summary>
    public async Task<List<Binding>> parseBindingAsync(XElement component)
    {
        System.Collections.Generic.IEnumerable<XElement> bindings = component.Elements("bindings");
        if (bindings.Count() > 0)
        {
            var bind = bindings.Elements("property");
            List<Binding> returnArray = new List<Binding>();
            foreach (var item in bind)
            {
                var tmpObj = CyleRia.Models.Migration.Helper.InitialBindingProperties(item);

                tmpObj.type = item.Element("name").Value;
                //Multiple case support
                if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                {
                    // A binding with the same type and range as one already kept is marked skip,
                    // so it is neither added nor recorded as missed. The check sees only kept
                    // bindings, because skipped ones never enter returnArray.
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        // Maps the binding name to a property path. A name that no case matches,
                        // or a binding with an empty range.alpha that never reaches this switch,
                        // keeps whatever property InitialBindingProperties set.
                        switch (tmpObj.type)
                        {

                            case "triggerCell":
                                tmpObj.property = "refresh.cell";
                                break;
                            case "loadRanges_ary":
                                // Walks the endpoint chain down to the object whose property with
                                // id value holds the range number, inside the property with id
                                // properties.
                                var rangePath = item.Element("value")
                                .Element("binding")
                                .Element("endpoint")
                                .Element("chain")
                                .Elements("array")
                                .First()
                                .Element("property")
                                .Element("object")
                                .Elements("property")
                                .Where(el => el.Attribute("id")?.Value == "properties")
                                .FirstOrDefault()
                                .Element("array")
                                .Element("property")
                                .Element("object")
                                .Elements("property")
                                .Where(el => el.Attribute("id")?.Value == "value")
                                .FirstOrDefault()
                                .Value;
                                // The number is parsed with the invariant culture, so a decimal
                                // point reads the same on every locale, and is then truncated: 2
                                // gives range.2.data and 1.7 gives range.1.data.
                                var rid = decimal.ToInt32(Convert.ToDecimal(rangePath, System.Globalization.CultureInfo.InvariantCulture));
                                tmpObj.property = "range." + rid + ".data";
                                break;
                            case "xmlItems":
                                // Here the range number is the text of the first chain array's
                                // property, converted the same way as above.
                                var rangeID = item.Element("value")
                                .Element("binding")
                                .Element("endpoint")
                                .Element("chain")
                                .Elements("array")
                                .First()
                                .Element("property")
                                .Value;
                                var rid2 = decimal.ToInt32(Convert.ToDecimal(rangeID, System.Globalization.CultureInfo.InvariantCulture));
                                tmpObj.property = "range." + rid2 + ".data";
                                break;
                            default:

                                break;
                        }
                    }
                }

                //Create actual binding
                if (tmpObj.property != null && tmpObj.property != "skip")
                {
                    returnArray.Add(tmpObj);
                }//skip if nothing is found
                else if (tmpObj.property == null)
                {
                    // A binding left without a property is stored as a MissedBinding, named by
                    // this class's namespace and the binding type. It is saved at once, so each
                    // miss costs its own SaveChangesAsync round trip.
                    var missedBinding = new MissedBinding()
                    {
                        ComponentName = typeof(Migration).Namespace,
                        PropertyName = tmpObj.type
                    };

                    _context.MissedBindings.Add(missedBinding);
                    await _context.SaveChangesAsync();
                }
            }
            return returnArray;
        }
        return new List<Binding>();

    }

}
