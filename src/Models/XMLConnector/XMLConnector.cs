/*
 * Models an XML connection as a URL plus named ranges whose values are strings, adding these to
 * the inherited Connections fields.
 */
namespace CyleRia.Models.XMLConnector
{
    public class XMLConnector : CyleRia.Models.Migration.Connections
    {
        public string url { get; set; } = "";
        public List<XMLRange> range = new List<XMLRange>();
    }

    public class XMLRange
    {

        public string name { get; set; } = "";
        public List<String> data { get; set; } = new List<String>();
        public XMLRange(string name="")
        {
            this.name = name;   
        }

    }

}
