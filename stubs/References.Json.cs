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
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                foreach (XmlCDataSection cdata in element.ChildNodes.OfType<XmlCDataSection>().ToList())
                {
                    element.ReplaceChild(doc.CreateTextNode(cdata.Value), cdata);
                }
            }
            // a value split over several CDATA sections becomes one text
            doc.Normalize();
            return JsonConvert.SerializeXmlNode(doc);
        }
    }
}
