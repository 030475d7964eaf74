/*
 * Hosts the controllers and Razor Pages over a SQLite DatabaseContext and publishes the
 * configuration through Shared. Before serving, it creates the database and its schema when they
 * do not exist yet.
 */
using Microsoft.EntityFrameworkCore;
using CyleRia;
using CyleRia.Classes;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddRazorPages();
builder.Services.AddDbContext<DatabaseContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("DatabaseContext")));

var app = builder.Build();
Shared.configuration = app.Configuration;
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<DatabaseContext>().Database.EnsureCreated();
}
app.MapControllers();
app.MapRazorPages();
app.Run();

public partial class Program { }
