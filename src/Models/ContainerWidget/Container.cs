/*
 * Adds three tab-set properties to Xcelsius, with no logic of its own.
 */
using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.ContainerWidget
{
    public class Container : Xcelsius
    {
        public bool migratedTabset { get; set; }
        public int tabSetLabelWidth { get; set; }
        /// <summary>
        /// Null until assigned, since nothing initializes it here.
        /// </summary>
        public List<string> tabSetLabels { get; set; }

    }
}
