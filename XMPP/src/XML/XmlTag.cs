/*
 * Holds an XML element tree and writes it back as text, escaping the namespace, attribute values
 * and text content. Subclasses can add attributes at write time by overriding AllAttributes.
 */
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace XMPP.XML
{
    /// <summary>
    /// An XML element (or, with TagType Content, a text node); ToString() gives its XML.
    /// </summary>
    public class XmlTag
    {
        public string TagName { get; set; } = "";

        public string Namespace { get; set; } = "";

        public XmlTagType TagType { get; set; } = XmlTagType.Open;

        public bool IsClosed { get; set; }

        public string Content { get; set; }

        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();

        public List<XmlTag> Children { get; set; } = new List<XmlTag>();

        protected virtual IEnumerable<KeyValuePair<string, string>> AllAttributes()
        {
            return Attributes;
        }

        public override string ToString()
        {
            // A Content node writes only its escaped text, and a null Content writes nothing.
            if (TagType == XmlTagType.Content)
                return SecurityElement.Escape(Content ?? "");

            var xml = new StringBuilder("<" + TagName);
            if (!string.IsNullOrEmpty(Namespace))
                xml.Append(" xmlns='" + SecurityElement.Escape(Namespace) + "'");
            foreach (var attribute in AllAttributes())
                xml.Append(" " + attribute.Key + "='" + SecurityElement.Escape(attribute.Value) + "'");
            // An element with no children is written self-closing, e.g. <ping
            // xmlns='urn:xmpp:ping'/>. An element whose only content is text has a Content child,
            // so it gets an end tag.
            if (Children.Count == 0)
                return xml.Append("/>").ToString();

            xml.Append(">");
            foreach (var child in Children)
                xml.Append(child.ToString());
            return xml.Append("</" + TagName + ">").ToString();
        }
    }
}
