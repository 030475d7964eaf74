using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace CyleRia.Models.CombinationChartWidget
{
    public partial class Migration
    {
        #region private fields.....
        private readonly DatabaseContext _context;
        private readonly List<string> defaultColors = new List<string>
        {
            "65280", "3407616", "6749952", "10092032", "13434368", "16776960", "16695040", "16678656", "16662272", "16711680"
        };
        #endregion

        #region Constructor...
        public Migration(DatabaseContext context)
        {
            _context = context;
        }
        #endregion
    }
}
