/*
 * Extends Display with a stroke weight and a list of colors for a line.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.LineWidget
{
    public class Line : Display
    {
        public int weight { get; set; } = 2;
        /// <summary>
        /// A new Line starts with one #000000 color rather than an empty list.
        /// </summary>
        public List<Color> color { get; set; } = new List<Color>() { new Color("#000000") };
    }
}
