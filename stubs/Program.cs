// Starts the stand-ins of stubs/ with the settings of standins.json.
namespace Squirrel.StandIns;

public static class Program
{
    public static Task Main(string[] args)
    {
        var settings = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("standins.json").AddCommandLine(args).Build();
        return Task.WhenAll(
            Cloud.Create(settings["CloudURL"], settings["TemplateFolder"]).RunAsync(),
            LicenceServer.Create(settings["LicenceServerURL"]).RunAsync());
    }
}
