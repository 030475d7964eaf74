using DocumentFormat.OpenXml.Presentation;
using Irony;
using Irony.Parsing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleRia.Classes;
using System.Dynamic;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        private static object newWidgetPadding(dynamic parent, int value)
        {
            parent.megaPadding = new JObject();
            parent.megaPadding.Add(new JProperty("all", value));
            parent.megaPadding.Add(new JProperty("top", value));
            parent.megaPadding.Add(new JProperty("bottom", value));
            parent.megaPadding.Add(new JProperty("left", value));
            parent.megaPadding.Add(new JProperty("right", value));

            return parent;
        }
        private static dynamic iterateObj(dynamic obj, string propertyName)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                var x = propertyName.Split(".").ToList();

                if ((obj[x.First()] == null))
                {
                    return null;
                }
                else
                {
                    if (x.Count > 1)
                    {
                        return iterateObj(obj[x.First()], RemoveFirstItemAndConcatenate(x));
                    }
                    else
                    {
                        return obj[x.First()];
                    }

                }
            }

            return obj;

        }
    }
}
