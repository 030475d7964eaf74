/*
 * Settings models for data connections: placement and size, the triggers that refresh a
 * connection, an id and name pair, user and password credentials, and a list of cache keys with a
 * selected one. Most members start with a default value, so a new instance needs no further setup.
 */
namespace CyleRia.Models.Migration{
    public class Connections{
        public Position position {get;set;} = new Position();
        public Size size {get;set;} = new Size();
        /// <summary>
        /// A new instance refreshes on load only, with the interval and cell-change triggers off.
        /// </summary>
        public ConnectionUsage refresh {get;set;} = new ConnectionUsage();
    }
    public class ConnectionUsage{
        public bool onInterval {get;set;} = false;
        public bool onCellChange {get;set;} = false;
        public bool onLoad {get;set;} = true;
        /// <summary>
        /// The default of 10 goes with onInterval, which itself starts as false.
        /// </summary>
        public int interval {get;set;} = 10;
        public string cell {get;set;} = "";
    }
    public class XDCBase
    {
        public string id { get; set; } = "none";
        public string name { get; set; } = "None";
    }
    public class XDCAuthState
    {
        /// <summary>
        /// The credentials are plain nullable fields rather than properties, and both start as
        /// null.
        /// </summary>
        public string? user;
        public string? pass;
    }
    public class CacheBase
    {
        public List<string> cacheKeys { get; set; } = new List<string>();
        /// <summary>
        /// This starts as "none" while cacheKeys starts empty, so this class does not tie the
        /// selection to a listed key.
        /// </summary>
        public string selectedCacheKey { get; set; } = "none";
    }
}
