/*
 * Plain data holders describing a web service connector: the connector holds endpoint strings, a
 * refresh setting and a list of methods, and each method's attributes hold lists of input and
 * output entries.
 */
using CyleRia.Models.Migration;

namespace CyleRia.Models.BIWS
{
    public class BIWSConnector
    {
        public string wsdl { get; set; }
        public string webServiceURL { get; set; }
        public string method { get; set; }
        /// <summary>
        /// Nested objects and lists start as empty instances, so they are not null after
        /// construction unless a caller assigns null.
        /// </summary>
        public ConnectionUsage refresh { get; set; } = new();
        public List<Method> methods { get; set; } = new();
    }

    public class Method
    {
        public string name { get; set; }
        public string soapAction { get; set; }
        public Attributes attributes { get; set; } = new();
    }

    public class Attributes
    {
        public bool includeHeader { get; set; }
        public List<InputOutput> input { get; set; } = new();
        public List<InputOutput> output { get; set; } = new();
    }

    public class InputOutput
    {
        public string name { get; set; }
        public string type { get; set; }
        public bool selected { get; set; }
        public string operand { get; set; }
        public string value { get; set; }
    }
}
