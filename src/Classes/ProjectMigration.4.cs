using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;

using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http.Extensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        private static bool HasProperty(dynamic obj, string propertyName)
        {
            if (obj == null)
            {
                return false;
            }

            var splited = propertyName.Split(".").ToList();

            if (obj[splited.First()] == null)
            {
                return false;
            }
            else if(splited.Count > 1)
            {
                return HasProperty(obj[splited.First()], RemoveFirstItemAndConcatenate(splited));
            }

            return true;
        }
        private static string RemoveFirstItemAndConcatenate(List<string> items)
        {
            if (items.Count <= 1)
            {
                return "";
            }
            else
            {
                items.RemoveAt(0);
                return string.Join(".", items);
            }
        }
        private static dynamic newWidgetBorderWidth(dynamic border)
        {
            if (border.width == null)
            {
                border.width = new JObject();
                border.width.Add(new JProperty("all", 1));
                border.width.Add(new JProperty("top", 1));
                border.width.Add(new JProperty("bottom", 1));
                border.width.Add(new JProperty("left", 1));
                border.width.Add(new JProperty("right", 1));
            }
            return border;
        }
    }
}
