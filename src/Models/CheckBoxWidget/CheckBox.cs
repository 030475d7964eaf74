/*
 * Plain data model for a checkbox control: CheckBox gathers its label, colours, border, per-state
 * styles, marker and manual data-insertion settings, each set inline so a new instance starts with
 * a full set of defaults. CheckBoxStyles holds one CheckBoxStyle per visual state plus a shared
 * size, and each CheckBoxStyle builds its Fill and text Color from hex strings in its constructor.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.CheckBoxWidget;

public class CheckBox : Controls
{
    public bool selected { get; set; }
    public CheckboxLabel label { get; set; } = new CheckboxLabel();
    public bool labelClickedEnabled { get; set; } = true;
    public ManualDataInsertion dataInsertion { get; set; } = new ManualDataInsertion();
    public string selectedItem { get; set; } = "unselected";
    public Color checkedColor { get; set; } = new Color("#000000");
    public Color uncheckedColor { get; set; } = new Color("#000000");
    public Border border { get; set; } = new Border();
    public CheckBoxStyles checkBoxStyle { get; set; } = new CheckBoxStyles();
    public CheckBoxMarker marker { get; set; } = new CheckBoxMarker();
}

public class CheckBoxStyles
{
    /// <summary>
    /// Checked and hovered start with the same background while unchecked starts white; all three
    /// start with black text and an enabled fill.
    /// </summary>
    public CheckBoxStyle @checked { get; set; } = new CheckBoxStyle("#000000", "#344B6D", true);
    public CheckBoxStyle @unchecked { get; set; } = new CheckBoxStyle("#000000", "#FFFFFF", true);
    public CheckBoxStyle hovered { get; set; } = new CheckBoxStyle("#000000", "#344B6D", true);
    public int size { get; set; } = 16;
}

public class CheckBoxStyle
{
    public Fill fill { get; set; }
    public Color text { get; set; }
    public Border border { get; set; } = new Border();

    /// <summary>
    /// Arguments go directly into new Fill and Color objects; the border keeps its default
    /// instance.
    /// </summary>
    public CheckBoxStyle(string textColor = "#000000", string bgColor = "#000000", bool enabled = true)
    {
        this.fill = new Fill(bgColor, enabled);
        this.text = new Color(textColor);
    }
}

public class ManualDataInsertion
{
    public List<string> sourceData { get; set; } = new List<string>();
    public string destinationData { get; set; } = "";
}

public class CheckBoxMarker
{
    public string type { get; set; } = "tick";
    /// <summary>
    /// The object initializer runs after the constructor, so this single default colour ends with
    /// color set to "#FFFFFF", not the "#000000" passed in.
    /// </summary>
    public List<Color> color { get; set; } = new List<Color> {
        new Color("#000000") { color = "#FFFFFF" }
    };
}

public class CheckboxLabel : TextLabel
{
    public string placement { get; set; } = "right";
    public decimal xOffset { get; set; }
    public decimal yOffset { get; set; }
}
