using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace CyleRia.Models
{
  public class MigrationRequest
  {
    public String API { get; set; }
  }

  public class AuthResponse
  {
    public bool valid { get; set; }
    public int version_id { get; set; }
    public string version { get; set; }
    public string status { get; set; }
    public DateTime? expiry { get; set; }
    public LicenseIdentity identity { get; set; }
    public int? install_limit { get; set; }
    public int? install_count { get; set; }
    public string customer_name { get; set; }
    public string customer_email { get; set; }
    public string error { get; set; }
    public string path { get; set; }
    public string serial { get; set; }
    public string url { get; set; }
    public string hasLM { get; set; }
    public LicenseMatrix lm { get; set; } = new LicenseMatrix();
  }

  public class ExportOptions
  {
    public long? date { get; set; } // UTC export datetime stamp
    public int height { get; set; } // height in px
    public int width { get; set; } // width in px
    public string? password { get; set; } // PDF password
    public bool passwordEnabled { get; set; } // PDF password enabled?
  }

  public class ExternalComponent
  {
    public int Idx { get; set; }

    public string Name { get; set; }

    public string Url { get; set; }

    public string Description { get; set; }

    public string Type { get; set; }

    public string Author { get; set; }

    public DateTime Create_dt { get; set; }
  }

  public class ExternalComponentBindings
  {
    public int Idx { get; set; }
    public string Name { get; set; }
    public string Direction { get; set; }
    public int Component_id { get; set; }
  }

  public class ExternalComponentPermissions
  {
    public int Idx { get; set; }
    public int Component_id { get; set; }
    public int Author_id { get; set; }
  }

  public class License
  {
    public string name { get; set; }
    public int id { get; set; }
    public LicenseMatrix permissions { get; set; }
    public DateTime? expiry { get; set; }
    public string version { get; set; }
    public int eula { get; set; }
    public bool doneTutorial { get; set; }
    public LicenseIdentity identity { get; set; }
    public bool addon_developer { get; set; }
  }

  public class OfflineRequest
  {
    public string ResponseCode { get; set; }
  }
  public class LicenseIdentity
  {
    public string Name { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string GravatarColor { get; set; }
    public string Email { get; set; }
    public string Industry { get; set; }
    public string Department { get; set; }
    public string Role { get; set; }
    public string Company { get; set; }
    public string Partner { get; set; }
    public string SKU { get; set; }
  }

  public class MissedBinding
  {
    public int id { get; set; }
    public string ComponentName { get; set; }
    public string PropertyName { get; set; }
  }

  public class Prefs
  {
    [Key]
    public string key { get; set; }

    public string value { get; set; }
  }


  /**
    * The following classes are the Models used for a Squirrel Dashboard. They are not a replacement for the structures included with schema.json
    */

  /** TrendItem fill/background Model
    * Fill type description:
    * - solid -- Only use a single colour, even if multiple colours are available
    * - gradient -- Creates a gradient between multiple colours. The more colours added, the more transitions in the gradient. One colour will be the same as 'solid'
    * - image (or url, link) -- Use a remote url-based image including with this component (not available yet)
    * @return { type, color: [{ ratio, color }], enabled, rotation  }
   */
  public class Fill
  {   // color has to be a list/array
    public Fill(string color = "#000000", bool enabled = true) {
      this.color = new(){ new(color) };
      this.enabled = enabled;
    }
    public string type { get; set; } = "solid";
    public List<Color> color { get; set; } = new List<Color>(){ new Color("#000000") };
    public int rotation { get; set; } = 90;
    public bool enabled { get; set; } = true;
  }

  /** TrendItem Color Model
    * Creates a color drop-down with an alpha and color picker in the blind-config.
    * @param value color hex-code as string "#FFFFFF"
    * @return { ratio, color, alpha }
    * only ratio is truely optional, and this is just for additional colours in a gradient. It is 0.5 by default for two colors, so if you use three colours the ratio gets handled automatically.
    * note that if you use a single colour then the Fill.type is equal to 'solid', and the colour array has one member
    *
   */
  public class Color
  {
    public Color(string color = "#000000") {
        this.color = color;
    }
    public decimal ratio { get; set; }
    public string color { get; set; } = "#000000"; // color hex
    public decimal alpha { get; set;} = Decimal.One;
  }

  /** TrendItem Drop Shadow Model
    * Very simple - either pass some values or you don't (if you don't it will just setup a working model for you)
    * @return { x, y, blur, spread, opacity, color }
    *
    */
  public class DropShadow
  {
    public int x { get; set; } = 0;
    public string color { get; set; } = "#000000";
    public double opacity { get; set; } = 0.5;
    public int y { get; set; } = 2;
    public double blur { get; set; } = 0.4;
    public double spread { get; set; } = 0.02;
  }

  /** TrendItem Border Model
    * creates a border for TrendItems
    * @return { thickness, color, enabled, dash, gap, radius, lineStyle, edges }
    *
   */
  public class Border
  {
    public int thickness { get; set; } = 1;
    public List<Color> color { get; set; } = new List<Color>(){ new Color("#000000") };
    public bool enabled { get; set; } = true;
    public int dash { get; set; } = 0;
    public int gap { get; set; } = 0;
    public Radius radius { get; set; } = new Radius();
    public string lineStyle { get; set; } = "solid";
    public string edges { get; set; } = "all";
  }

  public class Radius
  {
    public int topLeft { get; set; } = 0;
    public int topRight { get; set; } = 0;
    public int bottomLeft { get; set; } = 0;
    public int bottomRight { get; set; } = 0;
  }

  public class TrendItem
  {
    public Fill iconColor { get; set; } = new Fill("#000000", true);
    public Fill backgroundColor { get; set; } = new Fill("#000000", true);
    public Border border { get; set; } = new Border();
    public int corner { get; set; } = 14;
  }

  public class ColorScheme {

    public string theme { get; set; }

    public Fill background { get; set; } = new Fill("#FFFFFF", true);

    public static ColorScheme getFromXML(System.Xml.Linq.XElement canvas)
    {
      var scheme = new ColorScheme();

      scheme.theme = canvas.Element("colorTheme").Value;
      try
      {
        var colorProperties = canvas
        .Element("canvas")
        .Elements("styles")
        .Elements("property");

        var colorArrayWrapper = colorProperties.
        Where(x => x.Element("name").Value == "backgroundGradientColors").
        FirstOrDefault();

        var colorArray = colorArrayWrapper == null ? null : colorArrayWrapper.Element("value").Element("array").Elements().ToArray();

        Color color = new Color("#000000");
        color.color = CyleRia.Models.Migration.Helper.decimalToColor(colorArray[0].Value);

        scheme.background.color = new List<Color>();

        scheme.background.color.Add(color);

        color = new Color("#000000");
        color.color = CyleRia.Models.Migration.Helper.decimalToColor(colorArray[1].Value);

        scheme.background.color.Add(color);
        scheme.background.type = "gradient";

        if(scheme.background.color[0].color == scheme.background.color[1].color)
        {
          scheme.background.type = "solid";
          scheme.background.color.Remove(scheme.background.color[1]);
        }
      } catch (Exception ex)
      {
        return scheme;
      }

      return scheme;
    }


  }


  public class Component
  {
    public int count { get; set; }
    public List<ComponentItem> items { get; set; } = new();
  }

  public class ComponentItem
  {
    public string parentUUID { get; set; }
    public string uuid { get; set; }
    public string type { get; set; }
    public string name { get; set; }

    public ObjectBrowser objectBrowser { get; set; }
    public List<CyleRia.Models.Bindings.Binding> bindings { get; set; } = new();
    public dynamic properties { get; set; }
    public dynamic addon { get; set; }
    public dynamic template { get; set; }
    public dynamic externalFonts { get; set; }
    public bool useVisibilityFunctionality { get; set; }
  }

  public class ContainerItem : ComponentItem
  {
    public dynamic widgets { get; set; }
  }

  public class backwardsComponentItem
  {
    public string origUUID { get; set; }
    public ComponentItem component { get; set; }
  }

  public class backwardsCompatibilityTabsetItem : backwardsComponentItem
  {
    // only applicable for backwards-compatibility of tabsets (version < ver1.0.1).
    public int TabSetIncremental { get; set; } = 1;
  }

  public class ComparatorState
  {
    public int type { get; set; }
    public dynamic status { get; set; }
    public dynamic value { get; set; }
    public bool ignoreCase { get; set; }
  }

  public class WidgetDataInsertionSeries
  {
    public List<WidgetDataInsertionSeriesItem> series = new List<WidgetDataInsertionSeriesItem>();


    public WidgetDataInsertionSeries() { }

    public WidgetDataInsertionSeries(WidgetDataInsertionSeriesItem firstItem)
    {
      series.Add(firstItem);
    }
  }

  public class WidgetDataInsertionSeriesItem
  {
    public string id { get; set; }
    public dynamic sourceData { get; set; }
    public dynamic destinationData { get; set; }


    public WidgetDataInsertionSeriesItem() { }

    public WidgetDataInsertionSeriesItem(string id, dynamic sourceData, dynamic destinationData) {
      this.id = id;
      this.sourceData = sourceData;
      this.destinationData = destinationData;
    }
  }

  public class ObjectBrowser
  {
    public bool visible { get; set; } = true;
    public bool locked { get; set; }
  }
}
