/*
 * Declares an empty model class with no fields, members or behavior.
 */
namespace CyleRia.Models
{
    public class LicenseMatrix
    {
    }
}
