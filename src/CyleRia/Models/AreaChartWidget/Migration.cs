using Microsoft.EntityFrameworkCore;

namespace CyleRia.Models.AreaChartWidget;

public partial class Migration
{
    private readonly DatabaseContext _context;

    public Migration(DatabaseContext context)
    {
        _context = context;
    }
}
