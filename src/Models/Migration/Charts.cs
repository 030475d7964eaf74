/*
 * Chart model that adds nothing to the members it inherits from Xcelsius.
 */
namespace CyleRia.Models.Migration
{
    public class Charts : Xcelsius { }
}
