/*
 * Turns one component's XML element into a CSVConnector settings object and a list of cell
 * bindings. parseComponentProperties reads the component's "properties" children and tries
 * alternative property names in order. When the direct delimiter or millisecond interval is
 * absent, it falls back to helpers that translate an integer delimiter code or a unit-tagged
 * interval. parseBindingAsync walks the binding property elements and maps known names to target
 * property paths. It records each unmapped one as a MissedBinding through the shared database
 * context, which only that method uses.
 */
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;
using System.Xml.Linq;

namespace CyleRia.Models.CSVConnector
{
    public class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }


        // CSVConnector
        //string url
        //string delimiter
        //Migration.ConnectionUsage refresh
        public dynamic parseComponentProperties(XElement component)
        {
            var returnObj = new CSVConnector();

            var properties = component.Element("properties").Elements("property");

            // urlProperty wins; serviceURL is read only when urlProperty yields null, and if both
            // are null the default url is kept.
            var url = Helper.parseXMLElement(properties, "string", "urlProperty") ??
                        Helper.parseXMLElement(properties, "string", "serviceURL");

            if (url != null)
                returnObj.url = url;

            var delimiter = Helper.parseXMLElement(properties, "string", "cellDelimiter")
                            ?? GetCentigonDelimiter(properties);

            if (delimiter != null)
                returnObj.delimeter = delimiter;

            var refreshOnLoad = Helper.parseXMLElement(properties, "bool", "refreshOnLoad");
            if (refreshOnLoad != null)
                returnObj.refresh.onLoad = refreshOnLoad;

            var refreshOnInterval = Helper.parseXMLElement(properties, "bool", "refreshOnInterval") ?? Helper.parseXMLElement(properties, "bool", "useTimer");
            if (refreshOnInterval != null)
                returnObj.refresh.onInterval = refreshOnInterval;

            // The interval is handled in milliseconds and stored in seconds, truncated toward
            // zero: 2500 ms becomes 2.5, then 2.
            var intervalValue = Helper.parseXMLElement(properties, "decimal", "refreshIntervalInMS") ?? GetCentigonIntervalS(properties);
            if (intervalValue != null)
                returnObj.refresh.interval = decimal.ToInt32(intervalValue / 1000);

            // Only the first bindings element is scanned here. The exact name triggerCell turns on
            // onCellChange, but triggerCellValue does not, although parseBindingAsync treats the
            // two alike.
            var bindings = component.Elements("bindings").ToArray();
            if (bindings.Length > 0)
            {
                var bindingProperties = component.Element("bindings").Elements("property");
                foreach (var property in bindingProperties)
                {
                    var name = property.Element("name").Value;
                    if (name == "triggerCell")
                        returnObj.refresh.onCellChange = true;
                }
            }

            return returnObj;
        }

        /// <summary>
        /// Converts intervalType and intervalValue to milliseconds, for example type "m" with value
        /// 5 gives 5 × 60000 = 300000, which the caller stores as 300. Both values must be present,
        /// and an unknown unit returns null.
        /// </summary>
        private decimal? GetCentigonIntervalS(IEnumerable<XElement> properties)
        {
            var type = Helper.parseXMLElement(properties, "string", "intervalType");
            var value = Helper.parseXMLElement(properties, "int", "intervalValue");

            if (value != null && type != null)
            {
                switch (type as string)
                {
                    case "s":
                        return value * 1000;

                    case "m":
                        return value * (1000 * 60);

                    case "h":
                        return value * (1000 * 60 * 60);

                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps an integer delimiter code to a delimiter string. Code 0 gives a comma, 1 a
        /// semicolon and 2 an empty string. Any other code, or a missing value, returns null so the
        /// connector keeps its default.
        /// </summary>
        private string GetCentigonDelimiter(IEnumerable<XElement> properties)
        {
            var value = Helper.parseXMLElement(properties, "int", "delimiter");
            if (value != null && value is int)
            {
                switch ((int)value)
                {
                    case 0:
                        return ",";
                    case 1:
                        return ";";
                    case 2:
                        return "";
                    default:
                        return null;
                }
            }

            return null;
        }

        // Binding
        //string type
        //string range - REF to cell
        //string property - url | refresh.cell | data
        public async Task<List<CyleRia.Models.Bindings.Binding>> parseBindingAsync(XElement component)
        {
            var bindingsElement = component.Elements("bindings");
            if (bindingsElement.ToArray().Length > 0)
            {
                // Elements on the sequence collects property elements from every bindings element,
                // not just the first.
                var bindings = bindingsElement.Elements("property");
                var returnArray = new List<CyleRia.Models.Bindings.Binding>();
                foreach (var binding in bindings)
                {
                    var tmpObj = Helper.InitialBindingProperties(binding);
                    tmpObj.type = binding.Element("name").Value;

                    // A binding without a range column keeps the property that
                    // InitialBindingProperties set and skips the mapping below.
                    if (!string.IsNullOrEmpty(tmpObj.range.alpha))
                    {
                        // A second binding with the same type and cell is marked "skip". It is
                        // then neither returned nor recorded as missed.
                        if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                        {
                            tmpObj.property = "skip";
                        }
                        else
                        {
                            switch (tmpObj.type)
                            {
                                case "triggerCellValue":
                                case "triggerCell":
                                    tmpObj.property = "refresh.cell";
                                    break;

                                case "dataSet":
                                case "csvItems":
                                    tmpObj.property = "data";
                                    break;

                                case "urlProperty":
                                    tmpObj.property = "url";
                                    break;
                            }
                        }
                    }

                    // Three outcomes follow. A mapped property is returned, "skip" is dropped
                    // silently, and null means the name was not recognised.
                    if (tmpObj.property != null && tmpObj.property != "skip")
                    {
                        returnArray.Add(tmpObj);
                    }
                    else if (tmpObj.property == null)
                    {
                        // ComponentName is the namespace string of this class, so every recorded
                        // miss is attributed to the CSV connector.
                        MissedBinding missedBinding = new()
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type,
                        };

                        _context.MissedBindings.Add(missedBinding);
                        // Each missed binding is saved as soon as it is found, so entries added
                        // before a later failure are already stored.
                        await _context.SaveChangesAsync();
                    }

                }
                return returnArray;
            }
            // A component with no bindings element yields an empty list, never null.
            return new List<CyleRia.Models.Bindings.Binding>();
        }


    }
}
