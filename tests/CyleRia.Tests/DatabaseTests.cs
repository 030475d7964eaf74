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
        Assert.True((await client.PostAsync("/api/DbMigration", null)).IsSuccessStatusCode);
        Assert.True((await client.PostAsync("/api/DbMigration", null)).IsSuccessStatusCode);

        using var scope = server.Services.CreateScope();
        var keys = scope.ServiceProvider.GetRequiredService<DatabaseContext>().Prefs.Select(p => p.key).OrderBy(k => k).ToList();
        Assert.Equal(new[] { "canvasPanel", "layoutGridSettings", "objectPanel", "propertiesPanel", "redlineSettings", "spreadsheetPanel" }, keys);
    }

    [Fact]
    public async Task ResthookSampleWithoutLicenceIsRefused()
    {
        var answer = await server.PostForm("/api/Resthook/sample", ("data", "[1]"), ("guid", "g"), ("name", "n"));
        Assert.Equal(835, (int)answer["status"]);
        Assert.Equal("no_serial", (string)answer["message"]);
    }
}
