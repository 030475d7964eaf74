/*
 * Plain property-bag models holding a drop-down widget's settings: title, default selection, item
 * appearance, interaction flags, data insertion entries and per-state styles. Every
 * reference-typed property declared here is initialized in place, so a new DropDown has a full
 * default configuration with no null sub-objects unless a caller assigns one.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.DropDownWidget
{
	public class DropDown : Controls
	{
		public bool ignoreEndBlanks { get; set; }
		public DropDownTitle title { get; set; } = new DropDownTitle();

		public DefaultSelection defaultSelection { get; set; } = new DefaultSelection();
		public DropDownAppearance labels { get; set; } = new DropDownAppearance();
		public Interaction interaction { get; set; } = new Interaction();

		/// <summary>
		/// Starts with one default entry, so an unconfigured drop-down already carries a single
		/// insertion rule.
		/// </summary>
		public List<DataInsertion> dataInsertion { get; set; } = new List<DataInsertion> { new DataInsertion() };
		public Styles style { get; set; } = new Styles();
	}

	public class DropDownAppearance
	{
		public int rowsToDisplay { get; set; } = 5;
		public decimal alpha { get; set; } = 1;
		public Font font { get; set; } = new Font();
		/// <summary>
		/// Starts as one color built from "#000000", while text below starts empty.
		/// </summary>
		public List<Color> background { get; set; } = new List<Color> { new Color("#000000") };

		public List<string> text { get; set; } = new List<string>();

		public StateColor mouseOver { get; set; } = new StateColor();
		public StateColor selected { get; set; } = new StateColor();
	}

	public class Interaction
	{
		public bool clearDestinationWhenNoSelectedItem { get; set; } = true;
		public bool insertOnDataChange { get; set; } = true;
	}

	public class DropDownTitle : TextLabel
	{
		/// <summary>
		/// Plain string defaulting to "top"; nothing here limits it to a fixed set of values.
		/// </summary>
		public string position { get; set; } = "top";

		public Offset offset { get; set; } = new Offset();
	}
	public class Offset
	{
		public int x { get; set; }
		public int y { get; set; }
	}

	public class Style
	{
		public Fill fill { get; set; } = new Fill("#000000", true);
		public Border border { get; set; } = new Border();
	}

	public class Styles
	{
		/// <summary>
		/// The @ prefix lets the C# keyword default serve as a property name.
		/// </summary>
		public Style @default { get; set; } = new Style();

		public Style hovered { get; set; } = new Style();
		public Style selected { get; set; } = new Style();
		
	}
}
