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
