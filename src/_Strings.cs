using System;
using System.Xml;

namespace _m
{
    public class _Strings
    {
        public static string NL()
        {
            return Environment.NewLine;
        }

        // "" when the xml holds no <item> element (an empty result), else the xml unchanged
        public static string MakeEmptyXml(string xml)
        {
            XmlNodeList items = XmlHelper.NodeList(xml ?? "", "//item");
            if (items == null || items.Count == 0)
            {
                return "";
            }
            return xml;
        }
    }
}
