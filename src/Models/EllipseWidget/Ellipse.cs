/*
 * Defines an ellipse type that adds no members to its Migration.Shapes base.
 */
namespace CyleRia.Models.EllipseWidget
{
    public class Ellipse: Migration.Shapes
    {
        /// <summary>
        /// The empty body means only the base class's parameterless constructor runs.
        /// </summary>
        public Ellipse()
        {
        }
    }

}
