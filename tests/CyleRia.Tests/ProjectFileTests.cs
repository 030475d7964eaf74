/*
 * Exercises the project file routes end to end. The tests cover saving, opening by path and by
 * upload, reading the opened data and project, closing temp folders, migrating an older project,
 * autosave crash recovery and asset uploads. Save posts a fixed empty-sheet data payload, with the
 * given project JSON, into this test's own folder. OpenOldProject saves Data/old-project.store and
 * opens it, answering the folder it was unpacked into. Later calls take that folder or its name,
 * so an open must come first.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyleRia.Tests;

public class ProjectFileTests : IClassFixture<ServerFactory>
{
    /// <summary>
    /// Holds two images whose source is file: the project background and one image inside a
    /// container. The count of 2 below checks exactly this.
    /// </summary>
    private const string ImageProject = "{\"properties\":{\"backgroundImage\":{\"imageSourceFrom\":\"file\"}},\"widgets\":{\"items\":[{\"type\":\"com.galsaria.squirrel.Container\",\"widgets\":{\"items\":[{\"type\":\"com.galsaria.squirrel.image\",\"properties\":{\"imageSourceFrom\":\"file\"}}]}}]}}";
    private readonly ServerFactory server;
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test writes into a fresh temp
    /// folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("dravato").FullName;

    public ProjectFileTests(ServerFactory server) => this.server = server;

    private Task<JObject> Save(string action, string project, string fileName) =>
        server.PostForm("/api/DRAVATO/" + action, ("data", "{\"sheets\":[]}"), ("project", project), ("fileName", fileName),
            ("filePath", folder), ("temp", ""), ("dravatoVersion", "1.0.0"), ("images", "[]"));

    private async Task<string> OpenOldProject()
    {
        await Save("save", File.ReadAllText("Data/old-project.store"), "old");
        // The message of the open answer is the path of the folder the project was unpacked into.
        return (string)(await server.PostForm("/api/DRAVATO/open/path", ("path", Path.Combine(folder, "old.dravato"))))["message"];
    }

    [Fact]
    public async Task SavedFileOpensByPathAndByUploadCountingLocalImages()
    {
        // save is given a bare name and writes images.dravato, while saveAs is given the full file
        // name.
        Assert.Equal(200, (int)(await Save("save", ImageProject, "images"))["status"]);
        Assert.Equal(200, (int)(await Save("saveAs", ImageProject, "copy.dravato"))["status"]);

        var byPath = await server.PostForm("/api/DRAVATO/open/path", ("path", Path.Combine(folder, "images.dravato")));
        Assert.Equal(200, (int)byPath["status"]);
        Assert.Equal(2, (int)byPath["count"]);
        Assert.EndsWith(".tmp", (string)byPath["message"]);
        Assert.True(File.Exists(Path.Combine((string)byPath["message"], "data.store")));

        // The upload's file name carries a directory part, and it must still open with status 200.
        var upload = new MultipartFormDataContent { { new ByteArrayContent(File.ReadAllBytes(Path.Combine(folder, "copy.dravato"))), "file", "Documents/copy.dravato" } };
        var byUpload = JObject.Parse(await (await server.CreateClient().PostAsync("/api/DRAVATO/open/file", upload)).Content.ReadAsStringAsync());
        Assert.Equal(200, (int)byUpload["status"]);
        Assert.Equal(2, (int)byUpload["count"]);
    }

    [Fact]
    public async Task OnlyDravatoFilesOpenAndOnlyTempFoldersClose()
    {
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "x");
        // Status 991 answers both a file that is not a project file and a complete call on a
        // folder that is not a temp folder; the folder must survive the second call.
        Assert.Equal(991, (int)(await server.PostForm("/api/DRAVATO/open/path", ("path", Path.Combine(folder, "notes.txt"))))["status"]);
        Assert.Equal(991, (int)(await server.PostForm("/api/DRAVATO/open/complete", ("path", folder)))["status"]);
        Assert.True(Directory.Exists(folder));
    }

    [Fact]
    public async Task OpenedProjectAnswersItsDataAndProjectAndCloses()
    {
        string opened = await OpenOldProject();
        string name = Path.GetFileName(opened);

        var data = await server.PostForm("/api/DRAVATO/open/data", ("path", name));
        // The data part comes back exactly as Save wrote it.
        Assert.Equal("{\"sheets\":[]}", (string)data["message"]);
        var project = await server.PostForm("/api/DRAVATO/open/project", ("path", name), ("modifyLocalImages", "false"));
        Assert.Equal(200, (int)project["status"]);

        Assert.Equal(200, (int)(await server.PostForm("/api/DRAVATO/open/complete", ("path", opened)))["status"]);
        Assert.False(Directory.Exists(opened));
    }

    [Fact]
    public async Task OlderProjectIsMigratedToTheCurrentShape()
    {
        string name = Path.GetFileName(await OpenOldProject());
        var project = JObject.Parse((string)(await server.PostForm("/api/DRAVATO/open/project", ("path", name), ("modifyLocalImages", "false")))["message"]);
        var widgets = (JArray)project["widgets"]["items"];
        JToken Widget(string uuid) => widgets.First(w => (string)w["uuid"] == uuid);

        // a project saved before `properties` existed gets its root values moved into them
        Assert.Equal((1024, 768), ((int)project["properties"]["size"]["width"], (int)project["properties"]["size"]["height"]));
        Assert.Equal("Dark", (string)project["properties"]["colorScheme"]["theme"]);
        Assert.Equal(90, (int)project["properties"]["colorScheme"]["background"]["rotation"]);
        Assert.Equal("Verdana", (string)project["properties"]["font"]);
        // The root width must be gone once it has moved into properties, not left behind as a
        // copy.
        Assert.Null(project["width"]);

        // labels the old widgets drew themselves now stand after them, and the old ones are switched off
        Assert.Equal(new[] { "pie", "button", "dropdown", "Label", "slider", "Label", "tabs" }, widgets.Select(w => (string)w["uuid"] is "pie" or "button" or "dropdown" or "slider" or "tabs" ? (string)w["uuid"] : ((string)w["type"]).Split('.').Last()));
        Assert.Equal("Pick", (string)widgets[3]["properties"]["text"]);
        // The dropdown's own title is turned off, and the label placed after it carries the text
        // Pick.
        Assert.False((bool)Widget("dropdown")["properties"]["title"]["enabled"]);
        Assert.Equal(116, (int)Widget("dropdown")["properties"]["position"]["x"]);
        Assert.Equal("End", (string)widgets[5]["properties"]["text"]);

        Assert.Equal(7, (int)Widget("pie")["properties"]["background"]["megaPadding"]["left"]);
        Assert.Equal("#FF0000", (string)Widget("pie")["properties"]["data"]["colors"][0]["color"]);
        Assert.Equal("B1", (string)Widget("button")["properties"]["dataInsertionSeries"]["series"][0]["destinationData"]);
        Assert.Equal("dataInsertionSeries.series.0.sourceData", (string)Widget("button")["bindings"][0]["property"]);
        Assert.Equal(1, (int)Widget("button")["properties"]["border"]["width"]["all"]);
        Assert.Equal("ok", (string)Widget("dropdown")["properties"]["validationStatus"]["conditions"][0]["status"]);

        // the tab set gets a tab bar first and each page a visibility binding to the bar's cell
        var pages = (JArray)Widget("tabs")["widgets"]["items"];
        // The first page is the added tab bar, whose labels are One and Two and whose first
        // binding holds the tab cell.
        Assert.Equal(new[] { "One", "Two" }, pages[0]["properties"]["labels"]["text"].ToObject<string[]>());
        Assert.Equal("Tab546162536574!$A$1", (string)pages[0]["bindings"][0]["range"]["alpha"]);
        // Each later page is shown for its own value of the tab cell, 1 for the first and 2 for
        // the second. Its last binding points to that cell.
        Assert.Equal(new[] { 1, 2 }, pages.Skip(1).Select(p => (int)p["properties"]["dynamicVisibility"]["value"]));
        Assert.All(pages.Skip(1), p => Assert.Equal("Tab546162536574!$A$1", (string)p["bindings"].Last()["range"]["alpha"]));
        var spinnerPage = (JArray)pages[1]["widgets"]["items"];
        Assert.Equal("Spin", (string)spinnerPage[1]["properties"]["text"]);
        // The expected x is written as the sum 150 + 80 + 10, that is 240.
        Assert.Equal(150 + 80 + 10, (int)spinnerPage[1]["properties"]["position"]["x"]);

        Assert.Equal("connector", (string)project["connections"]["items"].Single()["uuid"]);
        Assert.Equal("mover", (string)project["nonUIWidgets"]["items"].Single()["uuid"]);
    }

    [Fact]
    public async Task CrashedAutosaveIsListedReopenedAndCleared()
    {
        var client = server.CreateClient();
        string guid = Guid.NewGuid().ToString();
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["data"] = "{}", ["project"] = ImageProject, ["guid"] = guid, ["name"] = "Demo", ["dravatoVersion"] = "1", ["temp"] = "", ["images"] = "[]" });
        Assert.Contains("200", await (await client.PutAsync("/api/DRAVATO/autosave", form)).Content.ReadAsStringAsync());
        Assert.Contains("200", await (await client.PutAsync($"/api/DRAVATO/autosave/{guid}/CRASH", null)).Content.ReadAsStringAsync());

        var crashed = JArray.Parse(await client.GetStringAsync("/api/DRAVATO/autosave/crashed"));
        // The crashed list pairs each guid with a value that starts with CRASHED and then the
        // project name.
        Assert.Contains(crashed, c => (string)c["key"] == guid && ((string)c["value"]).StartsWith("CRASHED;Demo;"));
        var reopened = await server.PostForm("/api/DRAVATO/open/autosave", ("guid", guid));
        Assert.True(File.Exists(Path.Combine((string)reopened["message"], "project.store")));

        // An unknown guid answers 934 for DONE and 935 for CRASH; a known guid with the
        // unrecognised state LOST answers 932.
        Assert.Contains("\"status\":934", await (await client.PutAsync("/api/DRAVATO/autosave/unknown/DONE", null)).Content.ReadAsStringAsync());
        Assert.Contains("\"status\":935", await (await client.PutAsync("/api/DRAVATO/autosave/unknown/CRASH", null)).Content.ReadAsStringAsync());
        Assert.Contains("\"status\":932", await (await client.PutAsync($"/api/DRAVATO/autosave/{guid}/LOST", null)).Content.ReadAsStringAsync());

        // Clearing removes every crashed autosave, so the list comes back empty.
        await client.DeleteAsync("/api/DRAVATO/autosave/clear");
        Assert.Empty(JArray.Parse(await client.GetStringAsync("/api/DRAVATO/autosave/crashed")));
    }

    [Fact]
    public async Task AssetUploadCopiesTheImageAndCompleteRemovesTheFolder()
    {
        string image = Path.Combine(folder, "picture.png");
        File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
        // An empty temp asks for a new asset folder. The test turns the answered message into an
        // absolute path by prefixing /.
        var uploaded = await server.PostForm("/api/DRAVATO/asset/upload", ("componentUUID", "img1"), ("path", image), ("temp", ""));
        string assetFolder = "/" + (string)uploaded["message"];
        // The image is copied under assets and named by the component uuid plus the source
        // extension.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(assetFolder, "assets", "img1.png")));

        // a new image for the same component replaces the old one
        File.WriteAllBytes(image, new byte[] { 1, 2 });
        // Passing the folder back as temp reuses it, and the file for img1 is overwritten.
        Assert.Equal(200, (int)(await server.PostForm("/api/DRAVATO/asset/upload", ("componentUUID", "img1"), ("path", image), ("temp", assetFolder)))["status"]);
        Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(assetFolder, "assets", "img1.png")));

        Assert.Equal(200, (int)(await server.PostForm("/api/DRAVATO/asset/complete", ("temp", assetFolder)))["status"]);
        Assert.False(Directory.Exists(assetFolder));
    }
}
