// Stand-in for the MSXML2 COM library, which only Windows has: a thin declaration of the DOM
// members the driver's settings and the cash host stand-in call, each handed on to System.Xml.
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMNode
    {
        IXMLDOMNodeList selectNodes(string queryString);
        IXMLDOMNode appendChild(IXMLDOMNode newChild);
        IXMLDOMNode removeChild(IXMLDOMNode childNode);
        DOMDocument ownerDocument { get; }
        string xml { get; }
    }

    public interface IXMLDOMElement : IXMLDOMNode
    {
        object getAttribute(string name);
        void setAttribute(string name, object value);
    }

    public interface IXMLDOMNodeList : IEnumerable
    {
    }

    public interface DOMDocument : IXMLDOMNode
    {
        IXMLDOMElement documentElement { get; }
        IXMLDOMElement createElement(string tagName);
        bool load(object xmlSource);
        bool loadXML(string bstrXML);
        void save(object destination);
    }

    /// <summary>
    /// A node of a System.Xml document; every node answers as an element too, as a COM node
    /// would to a query for the element interface.
    /// </summary>
    public class DOMNode : IXMLDOMElement
    {
        internal readonly XmlNode mk_Node;

        internal DOMNode(XmlNode ak_Node)
        {
            mk_Node = ak_Node;
        }

        internal static DOMNode Wrap(XmlNode ak_Node)
        {
            return ak_Node == null ? null : new DOMNode(ak_Node);
        }

        public IXMLDOMNodeList selectNodes(string queryString)
        {
            List<IXMLDOMNode> k_Nodes = new List<IXMLDOMNode>();
            foreach (XmlNode k_Node in mk_Node.SelectNodes(queryString))
            {
                k_Nodes.Add(Wrap(k_Node));
            }
            return new DOMNodeList(k_Nodes);
        }

        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            return Wrap(mk_Node.AppendChild(((DOMNode)newChild).mk_Node));
        }

        public IXMLDOMNode removeChild(IXMLDOMNode childNode)
        {
            return Wrap(mk_Node.RemoveChild(((DOMNode)childNode).mk_Node));
        }

        public DOMDocument ownerDocument
        {
            get { return mk_Node.OwnerDocument == null ? null : new DOMDocumentClass(mk_Node.OwnerDocument); }
        }

        public string xml
        {
            get { return mk_Node.OuterXml; }
        }

        /// <summary>
        /// Null when the attribute is missing, as MSXML's VT_NULL.
        /// </summary>
        public object getAttribute(string name)
        {
            XmlAttribute k_Attribute = mk_Node.Attributes?[name];
            return k_Attribute?.Value;
        }

        public void setAttribute(string name, object value)
        {
            ((XmlElement)mk_Node).SetAttribute(name, System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class DOMNodeList : IXMLDOMNodeList
    {
        readonly List<IXMLDOMNode> mk_Nodes;

        internal DOMNodeList(List<IXMLDOMNode> ak_Nodes)
        {
            mk_Nodes = ak_Nodes;
        }

        public IEnumerator GetEnumerator()
        {
            return mk_Nodes.GetEnumerator();
        }
    }

    public class DOMDocumentClass : DOMNode, DOMDocument
    {
        public DOMDocumentClass() : this(new XmlDocument())
        {
        }

        internal DOMDocumentClass(XmlDocument ak_Document) : base(ak_Document)
        {
        }

        XmlDocument Document
        {
            get { return (XmlDocument)mk_Node; }
        }

        public IXMLDOMElement documentElement
        {
            get { return Wrap(Document.DocumentElement); }
        }

        public IXMLDOMElement createElement(string tagName)
        {
            return Wrap(Document.CreateElement(tagName));
        }

        /// <summary>
        /// False when the file cannot be read or parsed, as MSXML's load.
        /// </summary>
        public bool load(object xmlSource)
        {
            try
            {
                // A source that is not a path string fails the cast and gives false here, whereas
                // MSXML's load also takes a stream or another document.
                Document.Load((string)xmlSource);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool loadXML(string bstrXML)
        {
            try
            {
                Document.LoadXml(bstrXML);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public void save(object destination)
        {
            // A destination that is not a path string throws an invalid cast here, whereas MSXML's
            // save also takes a stream or another document.
            Document.Save((string)destination);
        }
    }
}
