/*
 * Builds an in-process test host of the app whose SQLite connection string points at a file of its
 * own. It also gives tests a helper that posts form fields and parses the JSON answer.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;

namespace CyleRia.Tests;

// The program as the README starts it, on a database file of its own.
public class ServerFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// A new guid per factory keeps test classes from sharing data.
    /// </summary>
    public readonly string DatabasePath = Path.Combine(Path.GetTempPath(), "squirrel-test-" + Guid.NewGuid() + ".db");

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DatabaseContext", "Data Source=" + DatabasePath);
    }

    public async Task<JObject> PostForm(string url, params (string, string)[] fields)
    {
        var response = await CreateClient().PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
        return JObject.Parse(await response.Content.ReadAsStringAsync());
    }
}
