/*
 * Adds a string attribute reader for XmlNode and a base class holding the loaded document and its
 * root for the config readers. It also provides a static helper that builds an element with text
 * and attributes and attaches it to a parent.
 */
using System.Collections.Generic;
using System.Xml;

namespace NorreNex.XmlHelper
{
    internal static class XmlEx
    {
        /// <summary>
        /// Returns the attribute value, or an empty string when the name is null or empty, when the
        /// node has no such attribute, or when it has no attribute collection; the catch absorbs
        /// the null dereference in the latter cases.
        /// </summary>
        public static string Attributes(this XmlNode _node, string attrName)
        {
            try
            {
                if (!string.IsNullOrEmpty(attrName))
                {
                    return _node.Attributes[attrName].Value;
                }
            }
            catch { }
            return string.Empty;
        }
    }

    internal class XmlHelper
    {
        protected XmlDocument _xmlDoc;
        protected XmlElement _xmlRoot;

        /// <summary>
        /// 动态创建节点
        /// </summary>
        /// <param name="xmlDoc">xml document</param>
        /// <param name="parentNode">parent node</param>
        /// <param name="name">node name</param>
        /// <param name="value">inner description</param>
        /// <param name="attrs">attribute value</param>
        /// <returns></returns>
        public static XmlNode CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string name, string value, IDictionary<string, string> attrs)
        {
            try
            {
                // Passing null as the namespace URI creates the element without a namespace.
                XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, name, null);
                node.InnerText = value;
                if (attrs != null && attrs.Count > 0)
                {
                    foreach (var item in attrs)
                    {
                        XmlAttribute attr = xmlDoc.CreateAttribute(item.Key);
                        attr.Value = item.Value;
                        node.Attributes.Append(attr);
                    }
                }

                parentNode.AppendChild(node);
                return node;
            }
            catch 
            { }
            return null;
        }
    }
} 
