using System.Xml;

namespace CodemastersReader
{
    /// <summary>
    /// XML helpers of the install managers: add child nodes, write and read attributes.
    /// </summary>
    public static class XmldocumentHelper
    {
        public static XmlNode AddXmlNode(XmlNode parent, string name)
        {
            return parent.AppendChild(parent.OwnerDocument.CreateElement(name));
        }

        /// <summary>
        /// Each public property of attributes becomes an attribute of the new node.
        /// </summary>
        public static XmlNode AddXmlNode(XmlNode parent, string name, object attributes)
        {
            var node = AddXmlNode(parent, name);
            foreach (var property in attributes.GetType().GetProperties())
            {
                SetAttribute(node, property.Name, property.GetValue(attributes).ToString());
            }
            return node;
        }

        public static void SetAttribute(XmlNode node, string name, string value)
        {
            var attribute = node.Attributes[name] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
            attribute.Value = value;
        }

        /// <summary>
        /// Null when the node has no such attribute.
        /// </summary>
        public static string GetAttributeValue(XmlNode node, string name)
        {
            return node.Attributes[name]?.Value;
        }
    }
}
