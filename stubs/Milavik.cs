// Stand-in for the HMI host's data library: the collector's data types (used here as type
// arguments only) and the layout reading helper.
using System.IO;
using System.Xml;

namespace Milavik.Collecteur
{
    public class Condition { }

    public class VariableDC { }

    public class Evolution { }
}

namespace Milavik.Ihmp.Data
{
    public static class XmlDataTools
    {
        /// <summary>
        /// Returns the attribute's text; a missing attribute is reported on one line of strWr and
        /// gives "".
        /// </summary>
        public static string ReadAttributeTextValue(XmlNode curNode, string name, StringWriter strWr)
        {
            XmlAttribute attribute = curNode.Attributes[name];
            if (attribute == null)
            {
                strWr.WriteLine("Attribute " + name + " missing in node " + curNode.Name);
                return "";
            }
            return attribute.Value;
        }
    }
}
