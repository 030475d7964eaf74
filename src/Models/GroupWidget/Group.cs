/*
 * Group adds nothing to Xcelsius; every member it has is inherited.
 */
using System.Text.RegularExpressions;
using CyleRia.Models.Migration;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
namespace CyleRia.Models.GroupWidget
{
    public class Group : Xcelsius //Migration.Xcelsius
    {
    }
}
