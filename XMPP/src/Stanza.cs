/*
 * Gives a top-level XMPP element its routing fields as plain properties, which are merged into the
 * attributes only when XML is written. StanzaTypes holds the three tag names such a stanza takes.
 */
using System.Collections.Generic;
using XMPP.XML;

namespace XMPP
{
    /// <summary>
    /// A top-level XMPP element (iq, message, presence); From/To/Id/Type are written as attributes.
    /// </summary>
    public class Stanza : XmlTag
    {
        public string StanzaType
        {
            get { return TagName; }
            set { TagName = value; }
        }

        public string From { get; set; }

        public string To { get; set; }

        public string Id { get; set; }

        public string Type { get; set; }

        protected override IEnumerable<KeyValuePair<string, string>> AllAttributes()
        {
            // Works on a copy, so writing never changes Attributes; a non-null property overrides
            // an attribute with the same key, e.g. Attributes["to"] = "a" with To = "b" writes
            // to='b'.
            var attributes = new Dictionary<string, string>(Attributes);
            if (From != null) attributes["from"] = From;
            if (To != null) attributes["to"] = To;
            if (Id != null) attributes["id"] = Id;
            if (Type != null) attributes["type"] = Type;
            return attributes;
        }
    }

    public static class StanzaTypes
    {
        public const string IQ = "iq";
        public const string Message = "message";
        public const string Presence = "presence";
    }
}
