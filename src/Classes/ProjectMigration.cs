using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Classes;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleRia.Models;


namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {       
        private static void MigrateComponents(dynamic json)
        {

            dynamic widgets = json.SelectToken("widgets.items").ToObject<List<ContainerItem>>();  //Convert JSON to Widget Object


            //loop through all widgets

            List<ComponentItem> newWidgets = new List<ComponentItem>();
            List<ComponentItem> nonUIWidgets = new List<ComponentItem>();
            List<backwardsComponentItem> backwardsWidgets = new List<backwardsComponentItem>();
            List<backwardsCompatibilityTabsetItem> backwardsTabsets = new List<backwardsCompatibilityTabsetItem>();

            Component WidgetsObj = new Component ();
            
            GroupComponentsByType(widgets, newWidgets, nonUIWidgets, WidgetsObj);



            int CounterID = 1; //this is to ensure unique ids

            GlobalPosition currentPositions = new GlobalPosition();
            currentPositions.x = 0;
            currentPositions.y = 0;
            currentPositions.parentWasOldGroup = false;

            foreach (ComponentItem widget in WidgetsObj.items)
            {
                CounterID =  ProcessBackwardsCompatibilityWidgets(backwardsWidgets,  backwardsTabsets,  CounterID,  widget, currentPositions );
            }


            JArray _backwardsWidgets = JArray.FromObject(WidgetsObj.items.ToArray());
            AddComponentsToCollection(json, _backwardsWidgets, "widgets");

            AddBackwardsCompatComponentsToCollection(json, backwardsWidgets);
            AddBackwardsTabsetToCollection(json, backwardsTabsets);

            JArray _connections = JArray.FromObject(newWidgets.ToArray());
            AddComponentsToCollection(json, _connections, "connections");


            dynamic connections = json.SelectToken("connections.items").ToObject<List<ComponentItem>>();

            //check connections
            foreach (dynamic connection in connections)
            {
                ProcessBackwardsCompatibilityConnections(connection);
            }

            UpdateConnectionsCollection(json, connections);


            JArray _nonUIWidgets = JArray.FromObject(nonUIWidgets.ToArray());
            AddComponentsToCollection(json, _nonUIWidgets, "nonUIWidgets");

            dynamic functions = json.SelectToken("nonUIWidgets.items").ToObject<List<ComponentItem>>();

            foreach (dynamic item in functions)
            {
                ProcessBackwardsCompatibilityNonUIWidgets(item);

            }

            UpdateFunctionCollection(json, functions);

        }

        private static int ProcessBackwardsCompatibilityWidgets(List<backwardsComponentItem> backwardsWidgets, List<backwardsCompatibilityTabsetItem> backwardsTabsets, int CounterID, ComponentItem widget, GlobalPosition currentPositions)
        {
            dynamic properties = widget.properties;
            if (properties is JObject)
            {
                MigratePieChart2Properties(widget);
                switch (widget.type)
                {
                    case WidgetTypes.Button:
                    case WidgetTypes.PushButton:
                        if (properties.dataInsertion is JObject) ButtonDataInsertionToArray(widget);
                        break;
                    case WidgetTypes.DropDown:
                        if (HasProperty(properties, "title.position") && (bool?)iterateObj(properties, "title.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacyDropdownLabel(properties));
                        break;
                    case WidgetTypes.Slider:
                        if (HasProperty(properties, "endVals") && (bool?)iterateObj(properties, "endVals.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacySliderEndValue(properties));
                        break;
                    case WidgetTypes.Spinner:
                        if (HasProperty(properties, "label.placement") && (bool?)iterateObj(properties, "label.enabled") == true)
                            QueueLegacyLabel(backwardsWidgets, widget, ProcessLegacySpinnerLabel(properties));
                        break;
                }
                if (properties.border is JObject) newWidgetBorderWidth(properties.border);
                if (properties.background is JObject && properties.background.megaPadding == null) newWidgetPadding(properties.background, 10);
                MigrateValidationStatus(widget);

                if ((bool?)iterateObj(properties, "migratedTabset") == true)
                {
                    properties.migratedTabset = false;
                    backwardsTabsets.Add(new backwardsCompatibilityTabsetItem
                    {
                        origUUID = widget.uuid,
                        TabSetIncremental = CounterID,
                        component = TabsetMenu(widget, CounterID)
                    });
                    CounterID++;
                }
            }
            if (widget is ContainerItem container && container.widgets is Component children)
            {
                foreach (ComponentItem child in children.items)
                {
                    CounterID = ProcessBackwardsCompatibilityWidgets(backwardsWidgets, backwardsTabsets, CounterID, child, currentPositions);
                }
            }
            return CounterID;
        }

        // The label that an old widget drew itself becomes a Label widget placed after it.
        private static void QueueLegacyLabel(List<backwardsComponentItem> backwardsWidgets, ComponentItem widget, Models.LabelWidget.Label label)
        {
            backwardsWidgets.Add(new backwardsComponentItem
            {
                origUUID = widget.uuid,
                component = NewComponent(widget.parentUUID, WidgetTypes.Label, widget.name + " Label", label)
            });
        }

        private static ComponentItem NewComponent(string parentUUID, string type, string name, object properties)
        {
            return new ComponentItem
            {
                parentUUID = parentUUID,
                uuid = Guid.NewGuid().ToString(),
                type = type,
                name = name,
                objectBrowser = new ObjectBrowser(),
                properties = JObject.FromObject(properties)
            };
        }

        // The tab bar of a migrated Xcelsius tab set: it inserts the chosen tab's position into the cell its pages' visibility is bound to.
        private static ComponentItem TabsetMenu(ComponentItem container, int tabSetIncremental)
        {
            var menu = new Models.LabelBasedMenuWidget.LabelBasedMenu { orientation = "horizontal" };
            menu.labels.text = container.properties.tabSetLabels?.ToObject<List<string>>() ?? new List<string>();
            menu.size.width = (int?)container.properties.tabSetLabelWidth ?? 0;
            menu.size.height = 30;
            var binding = new CyleRia.Models.Bindings.Binding { property = "dataInsertion.0.destination", uuid = Guid.NewGuid().ToString() };
            binding.range.alpha = $"Tab546162536574!$A${tabSetIncremental}";
            var item = NewComponent(container.uuid, WidgetTypes.LabelBasedMenu, container.name + " Tabs", menu);
            item.bindings.Add(binding);
            return item;
        }

        private static void MigrateValidationStatus(ComponentItem item)
        {
            // validationStatus { type, status, value, ignoreCase } becomes a list of conditions
            if (HasProperty(item.properties, "validationStatus"))
            {
                CompoundGenericPropertyChanges(item, "validationStatus");
            }
        }

        private static void ProcessBackwardsCompatibilityConnections(dynamic connection)
        {
            MigrateValidationStatus(connection);
        }

        private static void ProcessBackwardsCompatibilityNonUIWidgets(dynamic item)
        {
            MigrateValidationStatus(item);
        }

        private static void UpdateConnectionsCollection(dynamic json, List<ComponentItem> connections)
        {
            ((JArray)json.SelectToken("connections.items")).ReplaceAll(connections.Select(connection => JToken.FromObject(connection)));
        }

        private static void UpdateFunctionCollection(dynamic json, List<ComponentItem> nonUIWidgets)
        {

            JArray _functions = (JArray)json.SelectToken("nonUIWidgets.items");
            _functions.RemoveAll();

            foreach (ComponentItem obj in nonUIWidgets)
            {
                _functions.Add(JToken.FromObject(obj));
            }



        }

    }
}
