using Newtonsoft.Json.Linq;
using CyleRia.Models;
using CyleRia.Models.Migration;

namespace CyleRia.Classes
{
    public static partial class ProjectMigration
    {
        private static void MigrateProperties(dynamic json)
        {
            var properties = json.SelectToken("properties");

            if (properties == null)
            {
                // Create default tokens for the new properties
                CyleRia.Models.BackgroundImage backToken = new();
                CyleRia.Models.Migration.Size sizeToken = new();
                CyleRia.Models.ColorScheme colorToken = new();

                JToken backgroundImage = JToken.FromObject(backToken);
                JToken size = JToken.FromObject(sizeToken);
                JToken colorScheme = JToken.FromObject(colorToken);

                json.properties = new JObject();

                // Add background image
                json.properties.backgroundImage = backgroundImage;

                // Add size setting (width, height, size)
                json.properties.size = size;

                // Add colorscheme
                json.properties.colorScheme = colorScheme;

                // Copy colorscheme values
                string theme = (string)json.SelectToken("colorScheme.theme");
                json.properties.colorScheme.theme = theme;

                string backgroundType = (string)json.SelectToken("colorScheme.background.type");
                json.properties.colorScheme.background.type = backgroundType;

                string backgroundColor = (string)json.SelectToken("colorScheme.background.color[0].color");
                if (backgroundColor != null)
                {
                    json.properties.colorScheme.background.color.Add(backgroundColor);
                }

                int rotation = (int?)json.SelectToken("colorScheme.background.rotation") ?? colorToken.background.rotation;
                json.properties.colorScheme.background.rotation = rotation;

                // Copy size values
                string width = (string)json.SelectToken("width");
                string height = (string)json.SelectToken("height");

                json.properties.size.width = width;
                json.properties.size.height = height;

                // Add font
                string font = (string)json.SelectToken("font");
                json.properties.font = font;

                JObject export = new JObject();

                export.Add("name", "");
                export.Add("voidColor", "");
                export.Add("voidPosition", "");
                export.Add("options", "");

                json.properties.export = export;

                // Remove old settings
                json.Property("width").Remove();

                json.Property("height").Remove();

                json.Property("colorScheme").Remove();

                json.Property("font").Remove();

                json.properties.onDemand = false;

                json.properties.deleteOnHide = false;

                json.properties.spinnerWhenShown = false;

                return;
            }

            if (properties.onDemand == null)
            {
                properties.onDemand = false;
            }
        }
    }
}
