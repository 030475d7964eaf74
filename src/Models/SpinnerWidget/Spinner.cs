/*
 * Holds the settings for a spinner control: label, value text, numeric limits, border and fill.
 * Each nested settings object starts as a default instance, so none is null when first read.
 */
namespace CyleRia.Models.SpinnerWidget;

public class Spinner: Migration.Controls
{
    public bool hideArrows { get; set; }
    
    public SpinnerLabel label { get; set; } = new SpinnerLabel();
    public Migration.ValueLabel value { get; set; } = new Migration.ValueLabel();
    
    public limits limits { get; set; } = new limits();
    
    /// <summary>
    /// The default border has one black color entry.
    /// </summary>
    public SpinnerBorder border { get; set; } = new SpinnerBorder()
    {
        color = new (){new Color("#000000"){color = "#000000"}}
    };
    
    public Fill fill { get; set; } = new Fill("#FFFFFF", true);
}

public class SpinnerLabel : Migration.TextLabel
{
    /// <summary>
    /// The label sits to the right unless changed.
    /// </summary>
    public string placement { get; set; } = "right";
    
    public decimal xOffset { get; set; }
    public decimal yOffset { get; set; } 
}

public class SpinnerBorder : Border
{
    public int dash { get; set; } 
    public int gap { get; set; }
    
    public string edges { get; set; } = "all";
}

public class limits
{
    public bool enabled { get; set; }
    
    public int min { get; set; }
    /// <summary>
    /// The default range is 0 to 100, and limits start disabled.
    /// </summary>
    public int max { get; set; } = 100;
}
