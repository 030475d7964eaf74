/*
 * Data classes nest a connector's URL, auth state and XDC object, whose Cache holds a list of
 * named cache entries with row and column counts, a selection flag and a string value.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.XDCCacheConnector;

public class XDCCacheConnector : Connections
{
    public string url;
    public XDCAuthState auth = new XDCAuthState();
    public XDC xdc = new XDC();
}

public class XDC : XDCBase
{
    public string path { get; set; } = "";
    public Cache cache = new Cache();
}

public class Cache : CacheBase
{
    public List<XDCCacheList> caches { get; set; } = new List<XDCCacheList>();
}

public class XDCCacheList
{
    public string Name { get; set; } = "";
    public int Rows { get; set; }
    public int Columns { get; set; }
    /// <summary>
    /// Each new entry starts with a MaxRows of 2048 unless it is assigned.
    /// </summary>
    public int MaxRows { get; set; } = 2048;
    public bool selected { get; set; }
    public string value { get; set; } = "";
}
