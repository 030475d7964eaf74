/*
 * Shape model: a display item with a border and a fill. Border adds a radius to the thickness,
 * color list, enabled flag and line style it inherits from BorderBase.
 */
namespace CyleRia.Models.Migration
{
    public class Shapes : Display
    {
        public Border border { get; set; } = new Border();
        public Fill fill { get; set; } = new Fill("#FFFFFF", false);
    }
    public class Border : BorderBase
    {
        public Radius radius { get; set; } = new Radius();
    }
    public class BorderBase
    {
        public int thickness { get; set; } = 1;
        public List<Color> color { get; set; } = new List<Color> { new Color("#000000") };
        public bool enabled { get; set; } = true;
        public string lineStyle { get; set; } = "solid";
    }
}
