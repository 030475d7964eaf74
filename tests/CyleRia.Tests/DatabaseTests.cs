/*
 * Runs the app on its own SQLite file and checks two things: the database migration endpoint can
 * be repeated, and the licence-gated routes refuse when there is no serial.
 */
using CyleRia.Classes;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyleRia.Tests;

public class DatabaseTests : IClassFixture<ServerFactory>
{
    private readonly ServerFactory server;

    public DatabaseTests(ServerFactory server) => this.server = server;

    [Fact]
    public async Task DbMigrationAddsThePanelPreferencesOnce()
    {
        var client = server.CreateClient();
        // The second post must not add the preferences again, which the exact list below checks; a
        // duplicate key would make it longer.
        Assert.True((await client.PostAsync("/api/DbMigration", null)).IsSuccessStatusCode);
        Assert.True((await client.PostAsync("/api/DbMigration", null)).IsSuccessStatusCode);

        using var scope = server.Services.CreateScope();
        var keys = scope.ServiceProvider.GetRequiredService<DatabaseContext>().Prefs.Select(p => p.key).OrderBy(k => k).ToList();
        // Keys are sorted so the comparison does not depend on insertion order.
        Assert.Equal(new[] { "canvasPanel", "layoutGridSettings", "objectPanel", "propertiesPanel", "redlineSettings", "spreadsheetPanel" }, keys);
    }

    [Fact]
    public async Task LicenceGatedJobsRefuseWithoutALicence()
    {
        string opened = Shared.generateTempFolder();
        // Gives the routes that take a folder a real one, holding a minimal project.store.
        File.WriteAllText(Path.Combine(opened, "project.store"), "{\"properties\":{},\"widgets\":{\"items\":[]},\"connections\":{\"items\":[]},\"nonUIWidgets\":{\"items\":[]}}");
        var answers = new[]
        {
            await server.PostForm("/api/DRAVATO/asset/path", ("filename", "a.png"), ("assetLocation", opened)),
            await server.PostForm("/api/DRAVATO/convertimages", ("assetLocation", "file://" + opened), ("projectStore", "{}")),
            await server.PostForm("/api/DRAVATO/open/project", ("path", Path.GetFileName(opened)), ("modifyLocalImages", "true")),
            await server.PostForm("/api/Resthook/sample", ("data", "[1]"), ("guid", "g"), ("name", "n")),
        };
        // Each of the four answers must carry status 835 with the message no_serial.
        Assert.All(answers, answer => Assert.Equal((835, "no_serial"), ((int)answer["status"], (string)answer["message"])));
    }
}
