using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyleRia.Models;
using System.Web;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        private static void MigratePieChart2Properties(ComponentItem item)
        {
            if (item == null || item.type != "com.galsaria.squirrel.PieChart2" || item.properties == null)
                return;

            var background = item.properties.background;
            if (background != null && background.megaPadding == null && background.padding != null)
            {
                int topMargin = background.padding.top ?? 10;
                int bottomMargin = background.padding.bottom ?? 10;
                int leftMargin = background.padding.left ?? 10;
                int rightMargin = background.padding.right ?? 10;

                var margins = new JObject
                {
                    { "all", topMargin },
                    { "top", topMargin },
                    { "bottom", bottomMargin },
                    { "left", leftMargin },
                    { "right", rightMargin }
                };

                background.megaPadding = margins;
            }

            var colors = item.properties.data?.colors;
            if (colors is JArray colorArray)
            {
                for (int i = 0; i < colorArray.Count; i++)
                {
                    if (colorArray[i] != null && colorArray[i].Type == JTokenType.String)
                    {
                        var colorObj = new JObject
                        {
                            { "color", colorArray[i].ToString() },
                            { "alpha", 1 },
                            { "ratio", 0 }
                        };
                        colorArray[i] = colorObj;
                    }
                }
            }
        }
    }
}
