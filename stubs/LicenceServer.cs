// Stand-in for the licence server (ApplicationStore) that the offline activation page calls:
// it refuses every request with an error string and never answers a serial or an activation.
namespace Squirrel.StandIns;

public static class LicenceServer
{
    public const string Refusal = "error: the licence server stand-in refuses every request";

    public static WebApplication Create(string url)
    {
        var app = WebApplication.Create();
        app.Urls.Add(url);
        app.MapGet("/api/ApplicationStore/offline", () => Refusal);
        app.MapPost("/api/ApplicationStore/offline", () => Refusal);
        return app;
    }
}
