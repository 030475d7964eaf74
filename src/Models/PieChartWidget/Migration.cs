using CyleRia.Models;

namespace CyleRia.Models.PieChartWidget
{
    public partial class Migration
    {
        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }
    }
}
