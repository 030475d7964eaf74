using CyleRia.Models.Migration;
using CyleRia.Models.Transput;

namespace CyleRia.Models.RectangleWidget {
	public class Rectangle : Shapes {
		public Rectangle() {}
	}
}
