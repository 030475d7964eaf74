/*
 * Entity Framework Core context for the Auth, Prefs and MissedBindings tables; the chart
 * migrations record their MissedBinding rows through it.
 */
using Microsoft.EntityFrameworkCore;
using CyleRia.Models;

namespace CyleRia
{
    public class DatabaseContext : DbContext
    {
        public DatabaseContext(DbContextOptions<DatabaseContext> options) : base(options) { }

        public DbSet<Auth> Auth { get; set; }
        public DbSet<Prefs> Prefs { get; set; }
        public DbSet<MissedBinding> MissedBindings { get; set; }
    }
}
