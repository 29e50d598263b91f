// Replacement for the outside References.Json library: XML to JSON text through Newtonsoft.Json.
using System.Linq;
using System.Xml;
using Newtonsoft.Json;

namespace References
{
    public class Json
    {
        // CDATA sections are read as plain text values; text that is not XML throws as XmlDocument.LoadXml does
        public static string XmlToJSON(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            foreach (XmlNode cdata in doc.SelectNodes("//text()").Cast<XmlNode>().ToList())
            {
                if (cdata is XmlCDataSection)
                {
                    cdata.ParentNode.ReplaceChild(doc.CreateTextNode(cdata.Value), cdata);
                }
            }
            return JsonConvert.SerializeXmlNode(doc);
        }
    }
}
