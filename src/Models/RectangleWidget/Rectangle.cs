/*
 * Declares Rectangle as a Shapes subclass that adds no members.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.RectangleWidget {
	public class Rectangle : Shapes {
		public Rectangle() {}
	}
}
