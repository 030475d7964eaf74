using System.Collections.Concurrent;
using CyleRia.Models.LineChartWidget;

namespace CyleRia.Models.LineChartWidget;

public partial class Migration
{
    private readonly DatabaseContext _context;
    private readonly List<string> defaultColors = new List<string>() { "65280", "3407616", "6749952", "10092032", "13434368", "16776960",
            "16695040", "16678656", "16662272", "16711680" };
    public Migration(DatabaseContext context)
    {
        _context = context;
    }
}
