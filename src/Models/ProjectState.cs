/*
 * Holds a migrated canvas's metadata and builds it from an XML canvas element. getMetaData reads
 * the root attributes and font, records the source tool and version in MigrationStatus, and maps
 * an optional backgroundImage style to a file-based BackgroundImage. Nested property objects are
 * created by initializers, so fields can be set without null checks, while widgets, connections
 * and bindings start empty here. The Webi classes are plain data holders with string defaults.
 */
using CyleRia.Models.Bindings;
using System.Xml.Linq;

namespace CyleRia.Models{
    public class ProjectState
    {
        public string type { get; set; } = "com.galsaria.squirrel.Canvas";
        public string uuid { get; set; }
        public string name { get; set; }
        public ProjectStateProperties properties { get; set; } = new();
        public List<Binding> bindings { get; set; } = new();
        public MigrationStatus migration { get; set; } = new MigrationStatus();
        public Component widgets { get; set; } = new();
        public Component nonUIWidgets { get; set; } = new();
        public Component connections { get; set; } = new();

        /// <summary>
        /// Requires guid, height and width attributes and a font child with fontName: a missing one
        /// makes .Value throw a NullReferenceException, and a non-integer size makes int.Parse
        /// throw. createdBy and version are optional and fall back to an empty string.
        /// </summary>
        public static ProjectState getMetaData(XElement canvas)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            ProjectState state = new ProjectState();
            state.uuid = canvas.Attribute("guid").Value;
            state.migration.xcelsius = canvas.Attribute("createdBy") != null ? canvas.Attribute("createdBy").Value : "";
            state.migration.version = canvas.Attribute("version") != null ? canvas.Attribute("version").Value : "";
            state.migration.complete = false;
            state.properties.size.height = int.Parse(canvas.Attribute("height").Value);
            state.properties.size.width = int.Parse(canvas.Attribute("width").Value);
            state.properties.font = canvas.Element("font").Attribute("fontName").Value;


            
            // Takes the first value of a style property named backgroundImage under a nested
            // canvas element. The ?. yields null when there is no nested canvas or no match, but a
            // property without a name child throws.
            var backgroundImage = canvas.Element("canvas")?.Elements("styles")
                    .Elements("property")
                    .Where(x => x.Element("name").Value == "backgroundImage")
                    .Elements("value")
                    .FirstOrDefault()?.Value;

            // Null and empty values both leave the default BackgroundImage in place, so its
            // enabled flag stays false.
            if(backgroundImage != null && backgroundImage != "")
            {
                var directoryPath = Path.GetDirectoryName(backgroundImage);
                var fileName = Path.GetFileName(backgroundImage);

                // The id joins the first '/'-separated piece of the last '\\'-separated folder
                // name to the file name, so a directory part "x\\y" and file "z.png" give
                // "y-z.png".
                var classifier = directoryPath.Split("\\");
                var parentFolder = classifier[classifier.Length - 1].Split("/");

                var id = parentFolder[0] + "-" + fileName;
                state.properties.backgroundImage.imageSourceFrom = "file";
                state.properties.backgroundImage.fileName = id;
                state.properties.backgroundImage.enabled = true;
                // Vertical repetition has to be turned off explicitly because the class default is
                // true.
                state.properties.backgroundImage.repeatImageVertically = false;
                state.properties.backgroundImage.resizeImage = true;
                state.properties.backgroundImage.imageURL = "";
            }
            return state;
        }

        public static bool checkForTabSet(XElement canvas)
        {
            var backgroundImage = canvas.Element("canvas")?.Elements("styles")
                    .Elements("property")
                    .Where(x => x.Element("name").Value == "backgroundImage")
                    .Elements("value")
                    .FirstOrDefault()?.Value;
            return false;
        }
    }


    /// <summary>
    /// Background display settings whose defaults place the image top-left at opacity 1 with
    /// vertical repetition on.
    /// </summary>
    public class BackgroundImage
    {
        public bool enabled { get; set; }
        public string imageSourceFrom { get; set; }
        public string imageURL { get; set; }
        public string fileName { get; set; }
        public bool resizeImage { get; set; }
        public bool repeatImageHorizontally { get; set; }
        public int imageOpacity { get; set; } = 1;
        public string imagePosition { get; set; } = "top-left";
        public bool repeatImageVertically { get; set; } = true;

    }




    public class ProjectStateProperties
    {
        public CyleRia.Models.Migration.Size size { get; set; } = new CyleRia.Models.Migration.Size();
        public string font { get; set; } = "Verdana";
        public ColorScheme colorScheme { get; set; } = new ColorScheme();
        public BackgroundImage backgroundImage = new BackgroundImage();
    }
    public class MigrationStatus
    {
        public bool complete { get; set; }
        public string xcelsius { get; set; }
        public string version { get; set; }

    }

    /// <summary>
    /// Axis, min and max are stored as strings, defaulting to "0", "1" and "-1".
    /// </summary>
    public class WebiCustomFeedItem
    {
        public string id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string axis { get; set; } = "0";
        public string type { get; set; } = null;
        public string min { get; set; } = "1";
        public string max { get; set; } = "-1";
        public string orientatin { get; set; } = "vertical";
    }

    public class WebiCustomFeed
    {
        public List<WebiCustomFeedItem> feeds { get; set; } = new List<WebiCustomFeedItem>();
    }

    public class WebiParams
    {
        public string name { get; set; }
        public string type { get; set; }
        public string orientatin { get; set; } = "vertical";
    }
}
