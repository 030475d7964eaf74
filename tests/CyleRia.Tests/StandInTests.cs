/*
 * Starts the Cloud and LicenceServer apps for the test class and checks the template download and
 * the offline activation page against them. StandInsFixture starts both before the first test and
 * stops them after the last. The app under test, built by ServerFactory, calls them over HTTP.
 */
using System.Net;
using System.Text.RegularExpressions;
using CyleRia.Classes;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Squirrel.StandIns;
using Xunit;

namespace CyleRia.Tests;

// The cloud and licence server stand-ins, started on the addresses the settings give them.
public class StandInsFixture : IAsyncLifetime
{
    public readonly string TemplateFolder = Directory.CreateTempSubdirectory("templates").FullName;
    private WebApplication cloud, licenceServer;

    public async Task InitializeAsync()
    {
        cloud = Cloud.Create("http://localhost:5010", TemplateFolder);
        licenceServer = LicenceServer.Create("http://localhost:5009");
        await cloud.StartAsync();
        await licenceServer.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await cloud.StopAsync();
        await licenceServer.StopAsync();
    }
}

public class StandInTests : IClassFixture<ServerFactory>, IClassFixture<StandInsFixture>
{
    private readonly ServerFactory server;
    private readonly StandInsFixture standIns;

    public StandInTests(ServerFactory server, StandInsFixture standIns) => (this.server, this.standIns) = (server, standIns);

    [Fact]
    public async Task TemplateIsDownloadedFromTheCloud()
    {
        // The template is stored without an extension, because Cloud looks it up by the bare name
        // given in the route.
        File.WriteAllBytes(Path.Combine(standIns.TemplateFolder, "starter"), new byte[] { 80, 75, 3, 4 });
        var client = server.CreateClient();

        var answer = JObject.Parse(await client.GetStringAsync("/api/DRAVATO/download/starter"));
        Assert.Equal(200, (int)answer["status"]);
        // The download is saved under a template folder with the .dravato extension added.
        Assert.EndsWith(Path.Combine("GalsaRia", "Squirrel", "template", "starter.dravato"), (string)answer["message"]);
        Assert.Equal(new byte[] { 80, 75, 3, 4 }, File.ReadAllBytes((string)answer["message"]));

        // A name that Cloud does not have answers 911.
        Assert.Equal(911, (int)JObject.Parse(await client.GetStringAsync("/api/DRAVATO/download/unknown"))["status"]);
    }

    /// <summary>
    /// Returns the first capture group of the pattern, HTML-decoded; when nothing matches, the
    /// group value is an empty string.
    /// </summary>
    private static string Field(string page, string pattern) => WebUtility.HtmlDecode(Regex.Match(page, pattern).Groups[1].Value);

    [Fact]
    public async Task OfflineActivationShowsTheRefusalAndMakesARequestCode()
    {
        var client = server.CreateClient();
        string page = await client.GetStringAsync("/OfflineActivation");
        Assert.Contains(LicenceServer.Refusal, page);
        // The page's antiforgery token has to be posted back with each form.
        string token = Field(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"");

        async Task<string> Post(string serial, string responseCode) => await (await client.PostAsync("/OfflineActivation", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["__RequestVerificationToken"] = token, ["Serial"] = serial, ["ResponseCode"] = responseCode
        }))).Content.ReadAsStringAsync();

        // Posting a serial with no response code answers a page that holds a request code.
        string requestCode = Field(await Post("SERIAL-42", ""), "<textarea id=\"requestCode\" name=\"RequestCode\" readonly>([^<]*)</textarea>");
        // The request code decrypts, with the key given here, to JSON naming the posted serial and
        // hasLM true.
        var request = JObject.Parse(Shared.Decrypt(requestCode, "new_serial_number"));
        Assert.Equal(("SERIAL-42", "true"), ((string)request["serial"], (string)request["hasLM"]));

        // Posting a response code without a serial shows the licence server's refusal on the page.
        Assert.Contains(LicenceServer.Refusal, await Post("", "RESPONSE"));
    }

}
