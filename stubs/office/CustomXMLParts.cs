// Stand-in for the Office shared interop assembly (office.dll): the custom XML parts a document
// stores, each an XML document held in memory and searched by XPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Office.Core
{
    public interface CustomXMLParts : IEnumerable
    {
        int Count { get; }
        CustomXMLPart Add(string XML = "", object SchemaCollection = null);
    }

    public interface CustomXMLPart
    {
        string Id { get; }
        string XML { get; }
        bool BuiltIn { get; }
        CustomXMLNode DocumentElement { get; }
        CustomXMLPrefixMappings NamespaceManager { get; }
        CustomXMLNode SelectSingleNode(string XPath);
        void Delete();
    }

    public interface CustomXMLNode
    {
        string XML { get; }
        string Text { get; set; }
        string NodeValue { get; set; }
        void ReplaceChildSubtree(string XML, CustomXMLNode OldNode);
        void Delete();
    }

    public interface CustomXMLPrefixMappings
    {
        void AddNamespace(string Prefix, string NamespaceURI);
        string LookupPrefix(string NamespaceURI);
    }

    /// <summary>
    /// Holds only the parts added through Add, whereas an Office document's collection also lists
    /// its built-in parts, such as the core document properties.
    /// </summary>
    public class CustomXMLPartsClass : CustomXMLParts
    {
        private readonly List<CustomXMLPartClass> _parts = new List<CustomXMLPartClass>();

        public int Count { get { return _parts.Count; } }

        /// <summary>
        /// The default empty XML makes LoadXml throw here, whereas Office adds an empty part that
        /// can be loaded later; SchemaCollection is ignored rather than used to validate the part.
        /// </summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            var part = new CustomXMLPartClass(this, XML);
            _parts.Add(part);
            return part;
        }

        internal void Remove(CustomXMLPartClass part)
        {
            _parts.Remove(part);
        }

        public IEnumerator GetEnumerator()
        {
            return _parts.ToArray().GetEnumerator();
        }
    }

    public class CustomXMLPartClass : CustomXMLPart
    {
        private readonly CustomXMLPartsClass _owner;
        private readonly XmlDocument _document = new XmlDocument();
        private readonly CustomXMLPrefixMappingsClass _namespaces;

        internal CustomXMLPartClass(CustomXMLPartsClass owner, string xml)
        {
            _owner = owner;
            _document.LoadXml(xml);
            _namespaces = new CustomXMLPrefixMappingsClass(_document.NameTable);
            _namespaces.AddDeclared(_document);
            Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        public string Id { get; }
        public string XML { get { return _document.OuterXml; } }

        /// <summary>Parts the add-ins store are never Office's own (built-in) parts.</summary>
        public bool BuiltIn { get { return false; } }

        public CustomXMLNode DocumentElement { get { return new CustomXMLNodeClass(_document.DocumentElement); } }
        public CustomXMLPrefixMappings NamespaceManager { get { return _namespaces; } }

        public CustomXMLNode SelectSingleNode(string XPath)
        {
            var node = _document.SelectSingleNode(XPath, _namespaces.Manager);
            return node == null ? null : new CustomXMLNodeClass(node);
        }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }

    public class CustomXMLNodeClass : CustomXMLNode
    {
        private readonly XmlNode _node;

        internal CustomXMLNodeClass(XmlNode node)
        {
            _node = node;
        }

        public string XML { get { return _node.OuterXml; } }

        public string Text
        {
            get { return _node.InnerText; }
            set { _node.InnerText = value; }
        }

        /// <summary>The value of an attribute or text node (null for an element, as in the DOM).</summary>
        public string NodeValue
        {
            get { return _node.Value; }
            set { _node.Value = value; }
        }

        /// <summary>Puts the XML in place of the child node OldNode.</summary>
        public void ReplaceChildSubtree(string XML, CustomXMLNode OldNode)
        {
            var fragment = _node.OwnerDocument.CreateDocumentFragment();
            fragment.InnerXml = XML;
            _node.ReplaceChild(fragment, ((CustomXMLNodeClass)OldNode)._node);
        }

        public void Delete()
        {
            if (_node is XmlAttribute)
                ((XmlAttribute)_node).OwnerElement.Attributes.Remove((XmlAttribute)_node);
            else
                _node.ParentNode.RemoveChild(_node);
        }
    }

    public class CustomXMLPrefixMappingsClass : CustomXMLPrefixMappings
    {
        internal CustomXMLPrefixMappingsClass(XmlNameTable names)
        {
            Manager = new XmlNamespaceManager(names);
        }

        internal XmlNamespaceManager Manager { get; }

        /// <summary>
        /// As Office does when it loads a part: every namespace the part declares is mapped, under
        /// its own prefix, or under "ns0", "ns1", ... when it is declared as a default namespace.
        /// </summary>
        internal void AddDeclared(XmlDocument document)
        {
            int generated = 0;
            foreach (XmlElement element in document.GetElementsByTagName("*"))
            {
                foreach (XmlAttribute declaration in element.Attributes)
                {
                    string uri = declaration.Value;
                    if (declaration.NamespaceURI != "http://www.w3.org/2000/xmlns/" || string.IsNullOrEmpty(uri) || Manager.LookupPrefix(uri) != null) continue;
                    Manager.AddNamespace(declaration.Prefix == "xmlns" ? declaration.LocalName : "ns" + generated++, uri);
                }
            }
        }

        public void AddNamespace(string Prefix, string NamespaceURI)
        {
            Manager.AddNamespace(Prefix, NamespaceURI);
        }

        /// <summary>The prefix mapped to the namespace, or "" when none is.</summary>
        public string LookupPrefix(string NamespaceURI)
        {
            return Manager.LookupPrefix(NamespaceURI) ?? string.Empty;
        }
    }
}
