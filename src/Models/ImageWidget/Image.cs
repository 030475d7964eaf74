/*
 * Holds an image element's settings, adding source and appearance options to the inherited Display
 * type.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.ImageWidget
{
    public class Image : Display
    {
        public string imageURL { get; set; } = "";
        public string fileName { get; set; } = "";
        /// <summary>
        /// Unlike the other strings, this starts as null until set.
        /// </summary>
        public string imageSourceFrom { get; set; }
        public bool resizeImage { get; set; }
        public bool blockMouseEvent { get; set; }
        public int imageOpacity { get; set; } = 100;
        public string effects { get; set; } = "none";
    }
}
