/*
 * Display model that extends Xcelsius with a rotation starting at zero.
 */
namespace CyleRia.Models.Migration
{
    public class Display : Xcelsius
    {
        public decimal rotation { get; set; } = 0;
    }
}
