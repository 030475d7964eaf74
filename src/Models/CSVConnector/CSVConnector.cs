/*
 * Holds a CSV source's settings as mutable properties, defaulting to a comma delimiter and
 * double-quote character, with a nested list of values.
 */
using System.Collections.Generic;
using CyleRia.Models.Migration;

namespace CyleRia.Models.CSVConnector
{
    public class CSVConnector
    {
        public string url { get; set; } = "";
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public List<List<object>> data { get; set; } = new List<List<object>> { };
        public string delimeter { get; set; } = ",";
        public string quoteChar { get; set; } = "\"";
        public ConnectionUsage refresh { get; set; } = new ConnectionUsage();
    }
}
