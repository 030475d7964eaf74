/*
 * Reads an XDC cache connection component and its bindings into the shapes the Squirrel project
 * uses. parseComponentProperties builds an XDCCacheConnector. Its URL and credentials come either
 * from a supplied connection manager or from the component's own server, SSL, user and password
 * properties, followed by the XDC path and name, the mapped cache ranges in document order, and
 * refresh settings. parseBindingAsync turns each binding into a Binding whose property path points
 * into that object; resultItems bindings address caches by their index in the list built earlier.
 * Bindings it cannot map are stored as MissedBinding rows through the shared DatabaseContext.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using RestSharp;
using CyleRia.Models.Bindings;
using System.Web;
using DocumentFormat.OpenXml.Spreadsheet;
using CyleRia.Models.ConnectionManagerWidget;
using static CyleRia.Models.XDCCacheConnector.XDCCacheConnector;

namespace CyleRia.Models.XDCCacheConnector
{
    public class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// connectionManager is optional; SupportedModels.parser calls this with the component
        /// alone, so there it is null.
        /// </summary>
        public object parseComponentProperties(XElement component, CyleRia.Models.ConnectionManagerWidget.ConnectionManager connectionManager = null)
        {
            var returnObj = new CyleRia.Models.XDCCacheConnector.XDCCacheConnector { };

            var allElements = component.Element("properties").Elements("property");
            bool hasStyles = component.Elements("styles").Any();
            dynamic useSSL = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "bool", "useSSL");
            dynamic server = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "string", "server");
            dynamic username = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "string", "myUser");
            dynamic password = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "string", "password");
            dynamic isMobile = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "bool", "useMobileAuth");
            dynamic useIBConnection = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "bool", "useIBConnection");
            dynamic xdcPath = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "string", "myXDCPath");
            dynamic refreshOnLoad = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "bool", "refreshOnLoad");
            dynamic refreshOnInterval = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "bool", "refreshOnInterval");
            dynamic refreshIntervalInMS = CyleRia.Models.Migration.Helper.parseXMLElement(allElements, "int", "refreshIntervalInMS");
            // The connection manager supplies the connection when the component explicitly turns
            // mobile auth off or turns IB connection on; when both flags are absent, the
            // component's own server settings are used.
            if ((isMobile != null && !isMobile) || (useIBConnection != null && useIBConnection))
            {
                if (connectionManager == null)
                {
                    // With no manager, the object returns with only its defaults: path, caches and
                    // refresh settings below are not filled in.
                    return returnObj;
                }
                if (connectionManager.user != null)
                {
                    returnObj.auth.user = connectionManager.user;
                }
                if (connectionManager.pass != null)
                {
                    returnObj.auth.pass = connectionManager.pass;
                }

                if (connectionManager.server != null)
                {
                    returnObj.url = connectionManager.server;
                }
            }
            else
            {
                if ((useSSL != null))
                {
                    returnObj.url = (useSSL ? "https://" : "http://") + server;
                }
                else
                {
                    // With SSL absent, the URL uses plain http.
                    returnObj.url = "http://" + server;
                }
                if ((username != null))
                {
                    returnObj.auth.user = username;
                }
                if ((password != null))
                {
                    returnObj.auth.pass = password;
                }
            }

            // Leading backslashes are dropped and a missing path becomes empty; \Sales\Q1.xdc
            // gives the path Sales\Q1.xdc, and its last segment, Q1.xdc, becomes the name.
            returnObj.xdc.path = ((string)xdcPath ?? "").TrimStart('\\');
            var splitArr = returnObj.xdc.path.Split('\\');
            // settting default values for XDC
            returnObj.xdc.name = splitArr[splitArr.Length - 1];
            returnObj.xdc.id = "-1";
            // Get cacheList from property with attribute"name" == "mappedRanges".
            var cacheList = allElements
                                     .Where(el => el.Element("name").Value == "mappedRanges")
                                     .FirstOrDefault()
                                     ?.Element("value")
                                     ?.Element("array")
                                     ?.Elements("property").ToArray();
            // Each array entry's string becomes one selected cache, in document order; resultItems
            // bindings refer to an entry by its index here, so the order must not change.
            if (cacheList != null)
            {
                for (int i = 0; i < cacheList.ToArray().Count(); i++)
                {
                    XDCCacheList obj = new XDCCacheList();
                    obj.Name = cacheList[i].Element("string").Value.ToString();
                    obj.selected = true;
                    returnObj.xdc.cache.caches.Add(obj);
                }
            }

            if ((refreshOnLoad != null))
            {
                returnObj.refresh.onLoad = refreshOnLoad;
            }
            if ((refreshOnInterval != null))
            {
                returnObj.refresh.onInterval = refreshOnInterval;
            }
            if ((refreshIntervalInMS != null))
            {
                // Converts milliseconds to whole seconds, dropping any remainder: 30000 gives 30
                // and 1500 gives 1.
                returnObj.refresh.interval = decimal.ToInt32(refreshIntervalInMS / 1000);
            }

            // Any binding named triggerCell turns on refresh on cell change, whatever its range;
            // the cell itself is mapped by parseBindingAsync.
            var style = component.Elements("bindings").ToArray();
            if (style.Length != 0)
            {
                var properties = component.Element("bindings").Elements("property");
                var bindingArray = new List<Binding>();
                foreach (var item in properties)
                {
                    var name = item.Element("name").Value;
                    if (name == "triggerCell")
                    {
                        returnObj.refresh.onCellChange = true;
                    }
                }

            }

            return returnObj;
        }

        /// <summary>
        /// connectionManager is not used when reading bindings.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component, CyleRia.Models.ConnectionManagerWidget.ConnectionManager connectionManager = null)
        {
            var style = component.Elements("bindings");
            if (style.ToArray().Length != 0)
            {
                // Collects the property children of every bindings element, not only the first.
                var properties = style.Elements("property");
                var returnArray = new List<Binding>();
                foreach (var item in properties)
                {
                    var tmpObj = CyleRia.Models.Migration.Helper.InitialBindingProperties(item);
                    tmpObj.type = item.Element("name").Value;

                    // Only bindings with a range alpha go through the mapping below.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A binding with the same type and range as one already accepted is marked
                        // skip and dropped silently, without a MissedBinding record.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {

                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch (tmpObj.type)
                            {
                                case "triggerCell":
                                    tmpObj.property = $"refresh.cell";
                                    break;
                                case "resultItems":
                                    // The first number in the endpoint chain is the cache index,
                                    // truncated to int; a chain value of 2 gives
                                    // xdc.cache.caches.2.value, the entry at index 2 of the caches
                                    // list. Any missing element on this path throws.
                                    string chainValue = item.Element("value").Element("binding").Element("endpoint").Element("chain").Element("array").Element("property").Element("number").Value;
                                    var cache_id = (int)Convert.ToDecimal(chainValue);
                                    tmpObj.property = $"xdc.cache.caches." + cache_id + ".value";
                                    break;
                            }
                        }
                    }


                    // Bindings of any other type, or without an alpha, keep whatever property
                    // InitialBindingProperties gave them; a null property is recorded as missed
                    // rather than returned.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        var missedBinding = new MissedBinding { ComponentName = typeof(Migration).Namespace, PropertyName = tmpObj.type };
                        _context.MissedBindings.Add(missedBinding);
                        // Saves once for each missed binding, and awaits the save before the next
                        // binding is read.
                        await _context.SaveChangesAsync();
                        // could not parse this binding
                    }
                }
                return returnArray;
            }
            else
            {
                // A component with no bindings element yields an empty list, never null.
                return new List<Binding>();
            }
        }



    }
}
