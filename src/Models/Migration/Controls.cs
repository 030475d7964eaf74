/*
 * Control model that extends Xcelsius with a rotation starting at zero.
 */
namespace CyleRia.Models.Migration
{
    public class Controls : Xcelsius
    {
        public decimal rotation { get; set; } = 0;
    }
}
