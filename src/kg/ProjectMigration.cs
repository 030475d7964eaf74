using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using CyleRia.Classes;

namespace CyleRia.Classes;

public static partial class ProjectMigration
{
    public static string MigrateProjectState(string dataStore)
    {
        dynamic ds = JObject.Parse(dataStore);

        MigrateProperties(ds);
        MigrateComponents(ds);

        dataStore = ds.ToString(Newtonsoft.Json.Formatting.None);
        return dataStore;
    }
}
