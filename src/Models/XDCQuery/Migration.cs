/*
 * Converts a widget component's XML into an XDCQueryConnector model and a list of Binding objects.
 * parseComponentProperties reads named properties through Helper.parseXMLElement and picks either
 * connection-manager credentials or inline server, user and password. It builds a Basic auth token
 * and fills queries, parameter orientations, parameter matrices and refresh settings, matching
 * them to queries by position. parseBindingAsync walks the component's binding properties, assigns
 * target property paths to triggerCell and resultItems bindings and drops duplicates. It records
 * binding types it cannot map in the database through the injected DatabaseContext, which only
 * parseBindingAsync uses.
 */
using CyleRia.Models.ConnectionManagerWidget;
using CyleRia.Models.Migration;
using System.Xml.Linq;
using System.Globalization;
using CyleRia.Models.Bindings;
using Microsoft.EntityFrameworkCore;
using System.Text;

namespace CyleRia.Models.XDCQuery
{
    public class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }

        // Parse a component xml (in the widget element) to map the model accordingly
        public object parseComponentProperties(XElement component, ConnectionManager? connectionManager = null)
        {
            XDCQueryConnector model = new XDCQueryConnector();

            IEnumerable<XElement> properties = component.Element("properties").Elements("property");
            bool runOnOpen = component.Elements("styles").Any();

            dynamic useSSL = Helper.parseXMLElement(properties, "bool", "useSSL");
            dynamic server = Helper.parseXMLElement(properties, "string", "server");
            dynamic myUser = Helper.parseXMLElement(properties, "string", "myUser");
            dynamic password = Helper.parseXMLElement(properties, "string", "password");
            dynamic useMobileAuth = Helper.parseXMLElement(properties, "bool", "useMobileAuth");
            dynamic useIBConnection = Helper.parseXMLElement(properties, "bool", "useIBConnection");
            dynamic path = Helper.parseXMLElement(properties, "string", "myXDCPath");
            dynamic onLoad = Helper.parseXMLElement(properties, "bool", "refreshOnLoad");
            dynamic onInterval = Helper.parseXMLElement(properties, "bool", "refreshOnInterval");
            dynamic interval = Helper.parseXMLElement(properties, "int", "refreshIntervalInMS");

            // The connection manager supplies credentials only when useMobileAuth is explicitly
            // false or useIBConnection is explicitly true; absent properties (null) fall through
            // to the inline settings. Without a manager this branch returns the bare model early,
            // with no token, path, queries or refresh settings.
            if ((useMobileAuth != null && !useMobileAuth) || (useIBConnection != null && useIBConnection))
            {
                if (connectionManager == null) return model;
                if (connectionManager.user != null) model.auth.user = connectionManager.user;
                if (connectionManager.pass != null) model.auth.pass = connectionManager.pass;
                if (connectionManager.server != null) model.url = connectionManager.server;
            }
            else
            {
                if (useSSL != null && (bool)useSSL)
                {
                    model.url = "https://" + server;
                }
                else
                {
                    model.url = "http://" + server;
                }

                if (myUser != null)
                {
                    model.auth.user = (string)myUser;
                }

                if (password != null)
                {
                    model.auth.pass = (string)password;
                }
            }

            // The token prefers the XML credentials and falls back to the manager's per value, in
            // either branch, so a user from the XML can pair with a password from the manager.
            string myUserSt = myUser != null ? (string)myUser : connectionManager?.user;
            string passwordSt = password != null ? (string)password : connectionManager?.pass;

            bool hasUserAndPass = (myUserSt != null) && (passwordSt != null);

            if (hasUserAndPass)
            {
                // Example: user "a" and password "b" give "a:b" and the token "Basic YTpi".
                model.auth.token = GenerateToken(myUserSt + ":" + passwordSt);
            }
            else
            {
                model.auth.token = "";
            }
            // Leading backslashes are stripped from the stored path, and the name is the last
            // backslash-separated segment. For example "\\Folder\\Report.xdc" becomes path
            // "Folder\\Report.xdc" with name "Report.xdc". A missing path yields an empty name.
            model.xdc.path = ((string)path ?? "").TrimStart('\\');

            // Split the path into an array
            string[] strArr = ((string)path ?? "").Split('\\');
            model.xdc.name = strArr[strArr.Length - 1];
            model.xdc.id = "-1";

            // Each property inside the mappedRanges array becomes one query, in document order;
            // later loops index queries by that same position.
            XElement[] queries = properties.Where(el => el.Element("name").Value == "mappedRanges").Elements("value").Elements("array").Elements("property").ToArray();

            if (queries != null)
            {
                for (int i = 0; i < queries.Count(); i++)
                {
                    XDCQuery q = new XDCQuery();
                    q.Name = queries[i].Element("string").Value.ToString();
                    q.selected = true;
                    model.xdc.cache.queries.Add(q);
                }
            }

            // Get the row / column values and apply them to the queries
            XElement[]? paramOrientations = properties.Where(x => x.Element("name").Value == "paramOrientation").Elements("value").Elements("array").Elements("property").Elements("string").ToArray();
            // Orientation i applies to query i, so paramOrientation must hold at least as many
            // entries as there are queries or indexing throws. "1" maps to column and any other
            // value to row.
            for (int i = 0; i < queries.Count(); i++)
            {
                if (paramOrientations[i].Value == "1")
                {
                    model.xdc.cache.queries[i].MigratedParameterOrientation = "column";
                }
                else
                {
                    model.xdc.cache.queries[i].MigratedParameterOrientation = "row";
                }
            }

            // Get the parameter values and apply to the queries
            XElement[] componentBindings = component.Elements("bindings").Elements("property").Where(x => x.Element("name").Value == "myItemPropertiesIn").Elements("value").Elements("binding").Elements("endpoint").ToArray();

            // Each endpoint's chain number names the query index its range belongs to. The two
            // arrays line up only if every endpoint has exactly one chain number. The en-US
            // culture makes "2.0" parse as 2 regardless of machine locale. When several endpoints
            // name the same index, the last one wins.
            XElement[]? itemPropertyRepeaters = componentBindings.Elements("chain").Elements("array").Elements("property").Elements("number").ToArray();
            for (int i = 0; i < queries.Count(); i++)
            {
                for (int j = 0; j < componentBindings.Length; j++)
                {
                    if (i == (int)decimal.Parse(itemPropertyRepeaters[j].Value, new CultureInfo("en-US")))
                    {
                        model.xdc.cache.queries[i].MigratedParameterMatrix = componentBindings[j].Element("range").Value;
                    }
                }
            }

            // Check for onLoad, onInterval, and interval
            if (onLoad != null)
            {
                model.refresh.onLoad = (bool)onLoad;
            }

            if (onInterval != null)
            {
                model.refresh.onInterval = (bool)onInterval;
            }

            if (interval != null)
            {
                // The interval is stored in seconds rather than milliseconds. For example, 30000
                // becomes 30.
                model.refresh.interval = decimal.ToInt32(interval / 1000);
            }

            // Determine on-cell-change refresh
            if (component.Elements("bindings").ToArray().Length != 0)
            {
                IEnumerable<XElement> tmp = component.Element("bindings").Elements("property");
                List<Binding> tmpBindings = new List<Binding>();
                foreach (XElement t in tmp)
                {
                    string bindingType = t.Element("name").Value;
                    // Any binding property named triggerCell turns on refresh when a cell changes.
                    if (bindingType == "triggerCell")
                    {
                        model.refresh.onCellChange = true;
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Produces an HTTP Basic authorization value: the UTF-8 bytes of "user:password",
        /// Base64-encoded and prefixed with "Basic ".
        /// </summary>
        public static string GenerateToken(string plainText)
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return "Basic " + Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Returns an empty list when the component has no bindings element. The returned list
        /// contains only bindings mapped to a model property path.
        /// </summary>
        public async Task<List<Binding>> parseBindingAsync(XElement component, ConnectionManager? connectionManager = null)
        {
            IEnumerable<XElement> components = component.Elements("bindings");
            if (components.ToArray().Length != 0)
            {
                IEnumerable<XElement> tmp = components.Elements("property");
                List<Binding> returnArray = new List<Binding>();
                // Only resultItems bindings that are kept advance index, so the nth distinct
                // result binding targets query n. For example, the first targets
                // xdc.cache.queries.0.value.
                int index = 0;
                foreach (XElement t in tmp)
                {
                    Binding tmpObj = Helper.InitialBindingProperties(t);
                    tmpObj.type = t.Element("name").Value;
                    // A binding counts as a duplicate when a binding already kept has the same
                    // type and the same range.alpha; it is marked skip and discarded.
                    if (returnArray.Any(item => item.type == tmpObj.type && item.range.alpha == tmpObj.range.alpha))
                    {
                        tmpObj.property = "skip";
                    }
                    else
                    {
                        // Set the binding correctly
                        switch (tmpObj.type)
                        {
                            case "triggerCell":
                                tmpObj.property = "refresh.cell";
                                break;
                            case "resultItems":
                                tmpObj.property = "xdc.cache.queries." + index++ + ".value";
                                break;
                        }
                    }
                    // A null property means the type is neither triggerCell nor resultItems. Such
                    // bindings are not returned but are logged below as missed.
                    if (tmpObj.property != null && tmpObj.property != "skip") returnArray.Add(tmpObj);
                    if (tmpObj.property == null)
                    {
                        MissedBinding missedTrigger = new MissedBinding()
                        {
                            ComponentName = typeof(Migration).Namespace,
                            PropertyName = tmpObj.type
                        };
                        _context.MissedBindings.Add(missedTrigger);
                        // Changes are saved once per missed binding, so each record is written as
                        // soon as it is found. ComponentName holds this class's namespace string.
                        await _context.SaveChangesAsync();

                    }
                }
                return returnArray;
            }
            return new List<Binding>();
        }
    }
}
