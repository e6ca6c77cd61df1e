/*
 * Keeps a text buffer across calls and turns each whole top-level element in it into an XmlTag
 * tree, with attribute values and text decoded from XML entities. Parse drives the loop, and
 * ReadElement walks the buffer from the shared pos field, recursing into children. ReadElement
 * returns null whenever the input runs out, and Parse then keeps the rest of the buffer for the
 * next call. A top-level stream:stream opening tag is returned alone, without waiting for its end
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace XMPP.XML
{
    /// <summary>
    /// Cuts the text received from the server into top-level XmlTags: the unclosed stream header, each stanza, the stream end.
    /// Text that does not yet hold a whole element is kept until the next Parse.
    /// </summary>
    public class XmlParser
    {
        string buffer = "";
        /// <summary>
        /// Cursor into buffer, shared by ReadElement and its recursive calls; it is only meaningful
        /// during one Parse.
        /// </summary>
        int pos;

        public List<XmlTag> Parse(string data)
        {
            buffer += data;
            var tags = new List<XmlTag>();
            while (true)
            {
                int start = buffer.IndexOf('<');
                if (start < 0)
                {
                    // Text with no '<' left in it is discarded.
                    buffer = "";
                    break;
                }
                pos = start;
                XmlTag tag = ReadElement(true);
                if (tag == null)
                {
                    // An incomplete element is kept from its '<' and read again from the start on
                    // the next call, so none of it is consumed.
                    buffer = buffer.Substring(start);
                    break;
                }
                tags.Add(tag);
                buffer = buffer.Substring(pos);
            }
            return tags;
        }

        // Reads the markup at pos (and, for an open element, all up to its end tag); null when the buffer ends first.
        XmlTag ReadElement(bool top)
        {
            int p = pos + 1;
            if (p >= buffer.Length)
                return null;
            // Declarations and comments ('<?'…'>' or '<!'…'>') are skipped to the first '>' and
            // returned as a Declaration tag, which Parse adds to its list.
            if (buffer[p] == '?' || buffer[p] == '!')
            {
                int end = buffer.IndexOf('>', p);
                if (end < 0)
                    return null;
                pos = end + 1;
                return new XmlTag { TagType = XmlTagType.Declaration };
            }
            bool closing = buffer[p] == '/';
            if (closing)
                p++;
            var tag = new XmlTag { TagName = ReadName(ref p) };
            while (true)
            {
                SkipSpace(ref p);
                if (p >= buffer.Length)
                    return null;
                if (buffer[p] == '>')
                {
                    p++;
                    break;
                }
                if (buffer[p] == '/')
                {
                    if (p + 1 >= buffer.Length)
                        return null;
                    // The character after '/' is passed over as the '>' of a self-closing tag,
                    // e.g. for '<ping/>' pos ends just past '>'.
                    pos = p + 2;
                    tag.TagType = XmlTagType.Empty;
                    return tag;
                }
                string name = ReadName(ref p);
                SkipSpace(ref p);
                p++; // '='
                SkipSpace(ref p);
                if (p >= buffer.Length)
                    return null;
                // The value ends at the next occurrence of its own opening quote character, so
                // single and double quotes both work, e.g. a='x' gives x.
                int close = buffer.IndexOf(buffer[p], p + 1);
                if (close < 0)
                    return null;
                string value = Decode(buffer.Substring(p + 1, close - p - 1));
                p = close + 1;
                if (name == "xmlns")
                    tag.Namespace = value;
                else
                    tag.Attributes[name] = value;
            }
            pos = p;
            if (closing)
            {
                tag.TagType = XmlTagType.Close;
                return tag;
            }
            // Only a top-level stream header is returned while still open; a nested element with
            // that name is read up to its end tag.
            if (top && tag.TagName == "stream:stream")
                return tag;
            while (true)
            {
                int lt = buffer.IndexOf('<', pos);
                if (lt < 0)
                    return null;
                // Text between child elements becomes a Content child, kept in document order.
                if (lt > pos)
                    tag.Children.Add(new XmlTag { TagType = XmlTagType.Content, Content = Decode(buffer.Substring(pos, lt - pos)) });
                pos = lt;
                XmlTag child = ReadElement(false);
                if (child == null)
                    return null;
                // The first close tag met at this level ends the element and sets IsClosed.
                if (child.TagType == XmlTagType.Close)
                {
                    tag.IsClosed = true;
                    return tag;
                }
                tag.Children.Add(child);
            }
        }

        string ReadName(ref int p)
        {
            int start = p;
            while (p < buffer.Length && !char.IsWhiteSpace(buffer[p]) && buffer[p] != '=' && buffer[p] != '>' && buffer[p] != '/')
                p++;
            return buffer.Substring(start, p - start);
        }

        void SkipSpace(ref int p)
        {
            while (p < buffer.Length && char.IsWhiteSpace(buffer[p]))
                p++;
        }

        static string Decode(string text)
        {
            // Decodes numeric references (decimal &#65; or hex &#x41; both give 'A') and the five
            // named entities; any other named entity is left as written.
            return Regex.Replace(text, "&(#x?)?([0-9A-Za-z]+);", m =>
                m.Groups[1].Value.Length > 0 ? char.ConvertFromUtf32(Convert.ToInt32(m.Groups[2].Value, m.Groups[1].Value == "#x" ? 16 : 10)) :
                m.Groups[2].Value switch { "lt" => "<", "gt" => ">", "amp" => "&", "apos" => "'", "quot" => "\"", _ => m.Value });
        }
    }
}
