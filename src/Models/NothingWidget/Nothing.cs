using CyleRia.Models.Bindings;
using CyleRia.Models.Migration;

namespace CyleRia.Models.NothingWidget
{
    /// <summary>
    /// This class is used to identify the nothing widgets
    /// in the existing file and converts them to their 
    /// respective component
    /// </summary> 
    /// \ingroup Cyleria
    public class Nothing : Xcelsius
    {
        public string originalType { get; set; }
    }
}
