// Stand-in for Windows.Data.Xml.Dom (XmlDocument, XmlElement, IXmlNode, IXmlNodeSelector) over
// System.Xml, and for Windows.Foundation.Collections.PropertySet, which the code fills with
// prefix -> namespace URI pairs for SelectSingleNodeNS. SelectSingleNodeNS also takes the real
// form of that map, a string "xmlns:a='uri1' xmlns:b='uri2'".
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SystemXml = System.Xml;

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// Unlike the Windows PropertySet, which is an observable map that raises MapChanged on every
    /// change, this one is a plain Dictionary and raises no change events.
    /// </summary>
    public sealed class PropertySet : Dictionary<string, object> { }
}

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNodeSelector
    {
        IXmlNode SelectSingleNode(string xpath);
        IXmlNode SelectSingleNodeNS(string xpath, object namespaces);
    }

    public interface IXmlNode : IXmlNodeSelector
    {
        string InnerText { get; }
    }

    public sealed class XmlDocument
    {
        private readonly SystemXml.XmlDocument document = new SystemXml.XmlDocument();

        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }

        public XmlElement DocumentElement
        {
            get { return (XmlElement)XmlNodes.Wrap(document.DocumentElement); }
        }
    }

    public sealed class XmlElement : IXmlNode
    {
        private readonly SystemXml.XmlNode node;
        internal XmlElement(SystemXml.XmlNode node) { this.node = node; }
        public string InnerText { get { return node.InnerText; } }
        public IXmlNode SelectSingleNode(string xpath) { return XmlNodes.Wrap(node.SelectSingleNode(xpath)); }
        public IXmlNode SelectSingleNodeNS(string xpath, object namespaces) { return XmlNodes.Select(node, xpath, namespaces); }
    }

    /// <summary>A selected node that is not an element (attribute, text, ...).</summary>
    internal sealed class XmlNodeView : IXmlNode
    {
        private readonly SystemXml.XmlNode node;
        internal XmlNodeView(SystemXml.XmlNode node) { this.node = node; }
        public string InnerText { get { return node.InnerText; } }
        public IXmlNode SelectSingleNode(string xpath) { return XmlNodes.Wrap(node.SelectSingleNode(xpath)); }
        public IXmlNode SelectSingleNodeNS(string xpath, object namespaces) { return XmlNodes.Select(node, xpath, namespaces); }
    }

    internal static class XmlNodes
    {
        internal static IXmlNode Wrap(SystemXml.XmlNode node)
        {
            if (node == null)
                return null;
            if (node is SystemXml.XmlElement)
                return new XmlElement(node);
            return new XmlNodeView(node);
        }

        internal static IXmlNode Select(SystemXml.XmlNode node, string xpath, object namespaces)
        {
            SystemXml.XmlNamespaceManager manager = new SystemXml.XmlNamespaceManager(node.OwnerDocument.NameTable);
            if (namespaces is IEnumerable<KeyValuePair<string, object>> pairs)
            {
                foreach (KeyValuePair<string, object> pair in pairs)
                    manager.AddNamespace(pair.Key, Convert.ToString(pair.Value));
            }
            else if (namespaces is string declarations)
            {
                foreach (Match m in Regex.Matches(declarations, @"xmlns:([^\s=]+)\s*=\s*(['""])(.*?)\2"))
                    manager.AddNamespace(m.Groups[1].Value, m.Groups[3].Value);
            }
            return Wrap(node.SelectSingleNode(xpath, manager));
        }
    }
}
