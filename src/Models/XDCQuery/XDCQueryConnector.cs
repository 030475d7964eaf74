/*
 * Plain data classes that nest a connector's settings: the connector holds auth and an XDC object,
 * whose cache holds the query list, and nested objects and lists start non-null so callers can
 * fill them without creating them first.
 */
using CyleRia.Models.Migration;
using System.Collections.Generic;

namespace CyleRia.Models.XDCQuery
{
    public class XDCQueryConnector : Connections
    {
        /// <summary>
        /// Set at construction, so a new connector already has auth and xdc objects.
        /// </summary>
        public XDCAuth auth = new XDCAuth();
        public string url;
        public XDC xdc = new XDC();
        public bool cacheKeyBursting;
    }

    public class XDCAuth : XDCAuthState
    {
        public string token;
    }

    public class XDC : XDCBase
    {
        public Cache cache = new Cache();
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string path { get; set; } = "";
    }

    public class Cache : CacheBase
    {
        public List<XDCQuery> queries { get; set; } = new List<XDCQuery>();
    }

    public class XDCQuery
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public string Sql { get; set; }
        public int Timeout { get; set; }
        /// <summary>
        /// These two lists are independent; nothing here keeps their lengths or order in step.
        /// </summary>
        public List<object> Parameters { get; set; } = new List<object>();
        public List<object> ParameterBindings { get; set; } = new List<object>();
        public string MigratedParameterMatrix { get; set; } = "";
        public string MigratedParameterOrientation { get; set; } = "";
        public List<string> Variables { get; set; } = new List<string>();
        public bool selected { get; set; }
        public object value { get; set; }
    }

    public class CacheKey
    {
        /// <summary>
        /// Neither property has a default, so both start null.
        /// </summary>
        public string option { get; set; }
        public string text { get; set; }
    }
}
