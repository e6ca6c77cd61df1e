/*
 * Exposes a string as a forward-only character cursor that starts before the first character. Read
 * moves it one step and Value returns the current character. The peek members look ahead without
 * moving it, and they return '~' instead of throwing once past the end.
 */
using System;

namespace XMPP.XML
{
	public class XmlLexiconAnalyzer : IDisposable
    {
        string xmlstring = "";
        /// <summary>
        /// Starts at -1, so the first successful Read lands on position 0.
        /// </summary>
        int index = -1;

        public XmlLexiconAnalyzer()
        {
        }

        public XmlLexiconAnalyzer(string xml)
        {
            xmlstring = xml;
        }

        /// <summary>
        /// At the end it returns false and leaves the cursor on the last character.
        /// </summary>
        public bool Read()
        {
            bool status = false;

            if ((index + 1) < xmlstring.Length)
            {
                index++;

                status = true;
            }

            return status;
        }

        public bool CanPeek()
        {
            bool status = false;
            int rindex = index + 1;
            if ((rindex) < xmlstring.Length)
            {
                status = true;
            }
            return status;
        }

        public bool CanPeekPastWhitespace()
        {
            char character = PeekPastWhitespace;

            return character != '~';
        }

        public bool CanPeekWithOffset(int offset)
        {
            bool status = false;

            if ((index + offset) < xmlstring.Length)
            {
                status = true;
            }

            return status;
        }

        /// <summary>
        /// Offset counts from the cursor: with index 3, offset 1 is position 4 and offset 2 is
        /// position 5.
        /// </summary>
        public char PeekWithOffset(int offset)
        {
            char character = '~';

            if ((index + offset) < xmlstring.Length)
            {
                character = xmlstring[index + offset];
            }

            return character;
        }

        public char Peek
        {
            get
            {
                int rindex = index + 1;

                if (rindex < xmlstring.Length)
                {
                    return xmlstring[rindex];
                }

                return '~';
            }
        }

        public char PeekPastWhitespace
        {
            get
            {
                int i = index + 1;

                // Skips only ' ', not tabs or line breaks.
                for (; i < xmlstring.Length && xmlstring[i] == ' '; i++) ;

                if (i < xmlstring.Length)
                    return xmlstring[i];

                return '~';
            }
        }

        public char Value
        {
            get
            {
                // Valid only after a successful Read; with index -1 this test passes and indexing
                // at -1 would throw.
                if (index < xmlstring.Length)
                {
                    return xmlstring[index];
                }

                return '~';
            }
        }

        public void Dispose()
        {
            // Any exception here is logged instead of propagated.
            try
            {
                xmlstring = null;
                index = -1;
            }
            catch (Exception ex)
            {
                Util.XmppLogger.Exception("XmlLexiconAnalyzer.cs", "Dispose", "Disposing XmlLexiconAnalyzer: " + ex.Message);
            }
        }
    }
}
