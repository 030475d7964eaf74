/*
 * Data model for a push button whose label, style, data insertion and border start as fresh
 * defaults; the style holds default, pressed and hovered button states plus effects and a drop
 * shadow.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.PushButtonWidget;

public class PushButton : Controls
{
	public TextLabel label { get; set; } = new TextLabel();
	public PushButtonStyle style { get; set; } = new PushButtonStyle();
	public DataInsertion dataInsertion { get; set; } = new DataInsertion();
	public Border border { get; set; } = new Border();
}


public class PushButtonStyle
{
	public ButtonStyle defaultButton {get; set;} = new ButtonStyle("#000000", "#FFFFFF");
	 	
	public ButtonStyle pressedButton {get; set;} = new ButtonStyle("#FFFFFF", "#344B6D");
	public ButtonStyle hoveredButton {get; set;} = new ButtonStyle("#FFFFFF", "#344B6D");
	public string effects {get; set;} = "none";
	public DropShadow dropShadow {get; set;} = new DropShadow();
}


public class ButtonStyle
{
	public bool enabled {get; set;} = true;
	public Fill fill {get; set;} = new Fill("#000000");
	public List<Color> text {get; set;} = new List<Color>{new ("#000000")};

	/// <summary>
	/// Text color comes before fill color, and the constructor overwrites the initializers above,
	/// so a no-argument instance gets a white fill, not black.
	/// </summary>
	public ButtonStyle(string textColor = "#000000", string buttonColor = "#FFFFFF")
	{
		text = new List<Color>{new (textColor)};
		fill = new Fill(buttonColor);
	}

}
