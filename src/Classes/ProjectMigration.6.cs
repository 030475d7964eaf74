using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleRia.Models;
using CyleRia.Models.Bindings;

namespace CyleRia.Classes;

public static partial class ProjectMigration
{
    #region Update Components


    private static void AddComponentsToCollection(
        dynamic json,
        JArray uia,
        string collectionName,
        bool clearArray = true) // collectionName is widgets, functions, or connections
    {
        JArray compArray = (JArray)json.SelectToken(collectionName + ".items");
        if (collectionName == "widgets" && clearArray)
        {
            compArray.RemoveAll();
        }
        foreach (var wa in uia)
        {
            compArray.Add(wa);
        }
        json[collectionName].count = compArray.Count;
    }

    private static void AddBackwardsCompatComponentsToCollection(
        dynamic json,
        List<backwardsComponentItem> compArr)
    {
        for (int i = 0; i < compArr.Count; i++)
        {
            UpdateWidegtCollection(json, compArr[i]);
        }
    }

    private static void UpdateWidegtCollection(dynamic json, backwardsComponentItem compArr)
    {
        JArray compArray = (JArray)json.SelectToken("widgets.items");
        if (compArray != null)
        {
            for (int i = 0; i < compArray.Count; i++)
            {
                if (compArray[i]["uuid"].ToString() == compArr.origUUID)
                {
                    compArray.Insert(i + 1, JToken.FromObject(compArr.component));
                }
                else
                {
                    UpdateWidegtCollection(compArray[i], compArr);
                }
            }
        }
    }

    private static void UpdateTabset(dynamic json, backwardsCompatibilityTabsetItem backwardsCompatibilityTabsetItem)
    {
        JArray compArray = (JArray)json.SelectToken("widgets.items");
        if (compArray != null)
        {
            for (int i = 0; i < compArray.Count; i++)
            {
                if (compArray[i]["uuid"].ToString() == backwardsCompatibilityTabsetItem.origUUID)
                {
                    JArray newcompArray = (JArray)compArray[i].SelectToken("widgets.items");
                    for (int j = 0; j < newcompArray.Count; j++)
                    {
                        var visBinding = new Binding()
                        {
                            property = "dynamicVisibility.status",
                            uuid = Guid.NewGuid().ToString(),
                        };
                        visBinding.range.alpha = $"Tab546162536574!$A${backwardsCompatibilityTabsetItem.TabSetIncremental}";

                        newcompArray[j]["properties"]["dynamicVisibility"]["value"] = j + 1;
                        JArray newCBarr = (JArray)newcompArray[j].SelectToken("bindings");
                        newCBarr.Add(JToken.FromObject(visBinding));
                    }
                    newcompArray.AddFirst(JToken.FromObject(backwardsCompatibilityTabsetItem.component));
                    return;
                }
                else
                {
                    UpdateTabset(compArray[i], backwardsCompatibilityTabsetItem);
                }
            }
        }
    }
    private static void AddBackwardsTabsetToCollection(
        dynamic json,
        List<backwardsCompatibilityTabsetItem> compArr)
    {
        for (int i = 0; i < compArr.Count; i++)
        {
            UpdateTabset(json, compArr[i]);
        }
    }

    private static void GroupComponentsByType(List<ContainerItem> widgets, List<ComponentItem> connections, List<ComponentItem> functions, Component uiWidgets)
    {
        foreach (var cont in widgets)
        {
            var comp = JsonConvert.DeserializeObject<ComponentItem>(JsonConvert.SerializeObject(cont));
            switch (cont.type)
            {
                case "com.galsaria.squirrel.DataMover": functions.Add(comp); break;
                case "com.galsaria.squirrel.xdc-cache":
                case "com.galsaria.squirrel.biws":
                case "com.galsaria.squirrel.XMLConnector":
                case "com.galsaria.squirrel.xdc-query": connections.Add(comp); break;
                default:
                    if (cont.widgets == null)
                    {
                        uiWidgets.items.Add(comp);
                    }
                    else
                    {
                        uiWidgets.count += Shared.TotalWidgetCount(cont);
                        var compNoWidgets = JsonConvert.DeserializeObject<ContainerItem>(JsonConvert.SerializeObject(cont));
                        compNoWidgets.widgets = new Component();
                        List<ContainerItem> subCont = cont.widgets.items.ToObject<List<ContainerItem>>();
                        GroupComponentsByType(subCont, connections, functions, compNoWidgets.widgets);
                        uiWidgets.items.Add(compNoWidgets);
                    }
                    break;
            }
        }
    }
    #endregion
}
