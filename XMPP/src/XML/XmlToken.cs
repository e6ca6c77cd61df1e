/*
 * Holds one lexical unit produced by the tokenizer: its text and an XmlTokenType tag, both
 * settable after construction.
 */
using System;



namespace XMPP.XML
{
    public class XmlToken
    {
        string value;

        XmlTokenType type;

        /// <summary>
        /// A default token is empty text tagged EOI.
        /// </summary>
        public XmlToken()
        {
            value = "";

            type = XmlTokenType.EOI;
        }

        public XmlToken(string text, XmlTokenType kind)
        {
            value = text;

            type = kind;
        }

        public string Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
            }
        }

        public XmlTokenType Type
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }
    }
}
