// Stand-in for the Squirrel cloud (Shared.getCloudURL): it only serves template .dravato files,
// GET /api/file/template/{name} answering the bytes of the file of that name in its template folder.
namespace Squirrel.StandIns;

public static class Cloud
{
    public static WebApplication Create(string url, string templateFolder)
    {
        var app = WebApplication.Create();
        app.Urls.Add(url);
        app.MapGet("/api/file/template/{name}", (string name) =>
        {
            string file = Path.Combine(templateFolder, Path.GetFileName(name));
            return File.Exists(file) ? Results.File(Path.GetFullPath(file), "application/octet-stream") : Results.NotFound();
        });
        return app;
    }
}
