/*
 * Turns an XML string into tokens (brackets, slash, equals, question marks, quotes and text runs)
 * by driving an XmlLexiconAnalyzer one character at a time. Read consumes the next token into
 * Value. The peek members compute upcoming tokens from the same scanner using copies of the quote
 * state, so peeking never moves the cursor. Quote state persists across Read calls, so text inside
 * a quoted value runs to the matching quote instead of stopping at spaces or '='. One lookahead
 * token is cached at a time, and each Read discards it.
 */
using System;
using System.Collections.Generic;

namespace XMPP.XML
{
    public class XmlTokenizer : IDisposable
    {
        XmlLexiconAnalyzer scanner;

        /// <summary>
        /// Current token; null before the first Read and after a Read that found no token.
        /// </summary>
        XmlToken token;
        /// <summary>
        /// Cached lookahead result, valid only for the offset held in gen_peek_offset.
        /// </summary>
        XmlToken peek_token;

        /// <summary>
        /// True between an OPEN_QUOTE and its CLOSE_QUOTE, carried across Read calls.
        /// </summary>
        bool in_open_quote;
        /// <summary>
        /// Character that opened the current quoted value; it is consulted only while in_open_quote
        /// is true, so its initial value does not affect results.
        /// </summary>
        char open_quote = '\'';
        /// <summary>
        /// Offset peek_token was generated for; lookahead offsets start at 1, so the 0 set by Read
        /// never matches a cache check.
        /// </summary>
        int gen_peek_offset;

        public XmlTokenizer()
        {
            scanner = new XmlLexiconAnalyzer();
        }

        public XmlTokenizer(string xml)
        {
            scanner = new XmlLexiconAnalyzer(xml);
        }

        /// <summary>
        /// The lookahead cache is cleared first because peek offsets are relative to the scanner
        /// cursor, which this call moves.
        /// </summary>
        public bool Read()
        {
            token = null;
            peek_token = null;
            gen_peek_offset = 0;

            if (scanner.Read())
            {
                bool wstatus = true;
                // Skips spaces, tabs and line breaks, even right after an opening quote, so "' a
                // b'" gives OPEN_QUOTE, STRING "a b", CLOSE_QUOTE. If only whitespace remains, no
                // token is made and Read returns false.
                while (wstatus && (scanner.Value == ' ' || scanner.Value == '\t' || scanner.Value == '\n' || scanner.Value == '\r'))
                {
                    wstatus = scanner.Read();
                }

                if (wstatus)
                {
                    // Punctuation is tested before quote state, so inside quotes one of these
                    // characters still becomes its own token when it is the first non-whitespace
                    // character after the opening quote: "'/x'" gives OPEN_QUOTE, FORWARD_SLASH,
                    // STRING "x", CLOSE_QUOTE.
                    if (scanner.Value == '<')
                    {
                        token = new XmlToken("<", XmlTokenType.OPEN_BRACKET);
                    }
                    else if (scanner.Value == '>')
                    {
                        token = new XmlToken(">", XmlTokenType.CLOSE_BRACKET);
                    }
                    else if (scanner.Value == '/')
                    {
                        token = new XmlToken("/", XmlTokenType.FORWARD_SLASH);
                    }
                    else if (scanner.Value == '=')
                    {
                        token = new XmlToken("=", XmlTokenType.EQUALS);
                    }
                    // : <?xml ... ?>
                    else if (scanner.Value == '?')
                    {
                        // A '?' closes a declaration when the next character after any spaces is
                        // '>', as in "?>" or "? >"; otherwise, as in "<?xml", it opens one.
                        if (scanner.CanPeekPastWhitespace() && scanner.PeekPastWhitespace == '>')
                        {
                            token = new XmlToken("?", XmlTokenType.CLOSE_QUESTION_MARK);
                        }
                        else
                        {
                            token = new XmlToken("?", XmlTokenType.OPEN_QUESTION_MARK);
                        }
                    }
                    else if ((scanner.Value == '\'' || scanner.Value == '"') && (!in_open_quote || scanner.Value == open_quote))
                    {
                        if (!in_open_quote)
                        {
                            in_open_quote = true;
                            open_quote = scanner.Value;

                            token = new XmlToken("\"", XmlTokenType.OPEN_QUOTE);
                        }
                        else if (scanner.Value == open_quote)
                        {
                            in_open_quote = false;

                            token = new XmlToken("\"", XmlTokenType.CLOSE_QUOTE);
                        }
                    }
                    else
                    {
                        // Builds a text run by testing the next character before taking it.
                        // Outside quotes it stops before whitespace, '=', '<', '>' or '/'; inside
                        // quotes it stops only before the opening quote character. So "a=b" gives
                        // STRING "a" with the cursor left on 'a', ready for '=' on the next Read.
                        string value = scanner.Value + "";

                        while (scanner.CanPeek() &&
                            (in_open_quote ? scanner.Peek != open_quote : scanner.Peek != ' ' && scanner.Peek != '\t' && scanner.Peek != '\n' && scanner.Peek != '\r'
                            && scanner.Peek != '=' && scanner.Peek != '<' &&
                            scanner.Peek != '>' && scanner.Peek != '/'))
                        {
                            if (scanner.Read())
                            {
                                value += scanner.Value.ToString();
                            }
                        }

                        token = new XmlToken(value, XmlTokenType.STRING);
                    }
                }
            }

            if (token == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reuses the cached token when it was generated for offset 1; otherwise regenerates it.
        /// </summary>
        private bool GeneratePeekToken()
        {
            if (peek_token != null && gen_peek_offset == 1)
            {
                return true;
            }

            return GeneratePeekToken(1);
        }

        /// <summary>
        /// Produces the token that lies offset tokens ahead of the cursor without moving it,
        /// applying Read's rules to characters reached through PeekWithOffset and keeping only the
        /// last token. current_offset is the scanner offset of the next unscanned character, and
        /// the quote state is copied so quotes met here change only the copies. Example with the
        /// cursor on '&lt;' of "&lt;a b='c'&gt;": offset 1 gives STRING "a", offset 3 gives EQUALS.
        /// </summary>
        private bool GeneratePeekToken(int offset)
        {
            peek_token = null;
            int current_offset = 1;
            bool peek_in_open_quote = in_open_quote;
            char peek_open_quote = open_quote;
            for (int i = 0; i < offset; i++)
            {
                // Cleared on every pass, so running out of input before the requested token leaves
                // it null and the method returns false.
                peek_token = null;
                if (scanner.CanPeek())
                {
                    for (; scanner.CanPeekWithOffset(current_offset) && (scanner.PeekWithOffset(current_offset) == ' ' || scanner.PeekWithOffset(current_offset) == '\t' || scanner.PeekWithOffset(current_offset) == '\n' || scanner.PeekWithOffset(current_offset) == '\r'); current_offset++) ;
                    if (scanner.CanPeekWithOffset(current_offset))
                    {
                        if (scanner.PeekWithOffset(current_offset) == '<')
                        {
                            peek_token = new XmlToken("<", XmlTokenType.OPEN_BRACKET); current_offset++;
                        }
                        else if (scanner.PeekWithOffset(current_offset) == '>')
                        {
                            peek_token = new XmlToken(">", XmlTokenType.CLOSE_BRACKET); current_offset++;
                        }
                        else if (scanner.PeekWithOffset(current_offset) == '/')
                        {
                            peek_token = new XmlToken("/", XmlTokenType.FORWARD_SLASH); current_offset++;
                        }
                        else if (scanner.PeekWithOffset(current_offset) == '=')
                        {
                            peek_token = new XmlToken("=", XmlTokenType.EQUALS); current_offset++;
                        }
                        else if (scanner.PeekWithOffset(current_offset) == '?')
                        {
                            // Looks past spaces, tabs and line breaks for '>' to choose between
                            // CLOSE_QUESTION_MARK and OPEN_QUESTION_MARK; beyond the end
                            // PeekWithOffset returns '~', which selects OPEN.
                            current_offset++;
                            for (; scanner.CanPeekWithOffset(current_offset) && (scanner.PeekWithOffset(current_offset) == ' ' || scanner.PeekWithOffset(current_offset) == '\t' || scanner.PeekWithOffset(current_offset) == '\n' || scanner.PeekWithOffset(current_offset) == '\r'); current_offset++) ;

                            if (scanner.PeekWithOffset(current_offset) == '>')
                            {
                                peek_token = new XmlToken("?", XmlTokenType.CLOSE_QUESTION_MARK); current_offset++;
                            }
                            else
                            {
                                peek_token = new XmlToken("?", XmlTokenType.OPEN_QUESTION_MARK); current_offset++;
                            }
                        }
                        else if ((scanner.PeekWithOffset(current_offset) == '\'' || scanner.PeekWithOffset(current_offset) == '"') && (!peek_in_open_quote || scanner.PeekWithOffset(current_offset) == peek_open_quote))
                        {
                            if (!peek_in_open_quote)
                            {
                                peek_token = new XmlToken("\"", XmlTokenType.OPEN_QUOTE);
                                peek_in_open_quote = true;
                                peek_open_quote = scanner.PeekWithOffset(current_offset);

                                current_offset++;
                            }
                            else if (scanner.PeekWithOffset(current_offset) == peek_open_quote)
                            {
                                peek_token = new XmlToken("\"", XmlTokenType.CLOSE_QUOTE);
                                peek_in_open_quote = false;

                                current_offset++;
                            }
                        }
                        else
                        {
                            // Same text-run rule as Read, testing the character at current_offset
                            // + 1 before taking it; afterwards current_offset moves past the run's
                            // last character, so the next pass starts on the delimiter.
                            string value = scanner.PeekWithOffset(current_offset) + "";
                            while (scanner.CanPeekWithOffset(current_offset + 1) &&
                                (peek_in_open_quote ? scanner.PeekWithOffset(current_offset + 1) != peek_open_quote :
                                scanner.PeekWithOffset(current_offset + 1) != ' ' &&
                                scanner.PeekWithOffset(current_offset + 1) != '\t' &&
                                scanner.PeekWithOffset(current_offset + 1) != '\n' &&
                                scanner.PeekWithOffset(current_offset + 1) != '\r' &&
                                scanner.PeekWithOffset(current_offset + 1) != '=' &&
                                scanner.PeekWithOffset(current_offset + 1) != '<' &&
                                scanner.PeekWithOffset(current_offset + 1) != '>' &&
                                scanner.PeekWithOffset(current_offset + 1) != '/'))
                            {
                                current_offset++;

                                value += scanner.PeekWithOffset(current_offset).ToString();
                            }

                            peek_token = new XmlToken(value, XmlTokenType.STRING);

                            current_offset++;
                        }
                    }
                }
            }
            if (peek_token == null)
            {
                return false;
            }

            gen_peek_offset = offset;

            return true;
        }

        /// <summary>
        /// True when at least one more token follows Value; the token is also left in the cache for
        /// Peek.
        /// </summary>
        public bool CanPeek()
        {
            return GeneratePeekToken();
        }

        /// <summary>
        /// Offset 1 is the token right after Value; an offset of 0 or less returns false because
        /// the generating loop then makes no token.
        /// </summary>
        public bool CanPeekWithOffset(int offset)
        {
            if (peek_token != null && gen_peek_offset == offset)
            {
                return true;
            }

            return GeneratePeekToken(offset);
        }

        /// <summary>
        /// Returns null at end of input. Peeking at another offset replaces the cache, so
        /// alternating between offsets rescans each time.
        /// </summary>
        public XmlToken Peek
        {
            get
            {
                if (CanPeek())
                {
                    return peek_token;
                }

                return null;
            }
        }

        public XmlToken PeekWithOffset(int offset)
        {
            if ((peek_token != null && gen_peek_offset == offset) || CanPeekWithOffset(offset))
            {
                return peek_token;
            }

            return null;
        }

        public XmlToken Value
        {
            get
            {
                return token;
            }
        }

        /// <summary>
        /// Builds a whole token list in one pass over its own scanner, independent of the
        /// tokenizer's cursor and quote state. It splits "&lt;?" into two tokens in one step, reads
        /// each quoted value whole into one STRING (even an empty one), and skips only ' ', so tabs
        /// and line breaks start or join STRING tokens.
        /// </summary>
        private List<XmlToken> Tokenize(string xmlstring)
        {
            List<XmlToken> tokens = new List<XmlToken>();

            using (XmlLexiconAnalyzer scan = new XmlLexiconAnalyzer(xmlstring))
            {
                while (scan.Read())
                {
                    // if '<' : <..., </..., <?...
                    if (scan.Value == '<')
                    {
                        tokens.Add(new XmlToken("<", XmlTokenType.OPEN_BRACKET));
                        if (scan.CanPeek())
                        {
                            // :(tokenize xml declaration) <?...
                            if (scan.Peek == '?')
                            {
                                if (scan.Read())
                                {
                                    tokens.Add(new XmlToken("?", XmlTokenType.OPEN_QUESTION_MARK));
                                }
                            }
                        }
                    }
                    // : >
                    else if (scan.Value == '>')
                    {
                        tokens.Add(new XmlToken(">", XmlTokenType.CLOSE_BRACKET));
                    }
                    // :  ... / ... / ...
                    else if (scan.Value == '/')
                    {
                        tokens.Add(new XmlToken("/", XmlTokenType.FORWARD_SLASH));
                    }
                    // : ... = ...
                    else if (scan.Value == '=')
                    {
                        tokens.Add(new XmlToken("=", XmlTokenType.EQUALS));
                    }
                    // : '...', "..."
                    else if (scan.Value == '\'' || scan.Value == '"')
                    {
                        char quote = scan.Value;

                        tokens.Add(new XmlToken("\"", XmlTokenType.OPEN_QUOTE));

                        string value = "";

                        while (scan.Read() && scan.Value != quote)
                        {
                            value += scan.Value.ToString();
                        }

                        tokens.Add(new XmlToken(value, XmlTokenType.STRING));

                        if (scan.Value == quote)
                        {
                            tokens.Add(new XmlToken("\"", XmlTokenType.CLOSE_QUOTE));
                        }
                    }
                    // :   ... ?> ...
                    else if (scan.Value == '?' && scan.CanPeekPastWhitespace() && scan.PeekPastWhitespace == '>')
                    {
                        tokens.Add(new XmlToken("?", XmlTokenType.CLOSE_QUESTION_MARK));

                        if (scan.Read())
                        {
                            tokens.Add(new XmlToken(">", XmlTokenType.CLOSE_BRACKET));
                        }
                    }
                    // : ...
                    else if (scan.Value != ' ')
                    {
                        string value = scan.Value + "";

                        // Stops before ' ', '=', '<', '>' or '/'; quote characters met here stay
                        // inside the run.
                        while (scan.CanPeek() && scan.Peek != ' ' && scan.Peek != '=' && scan.Peek != '<' && scan.Peek != '>' && scan.Peek != '/')
                        {
                            if (scan.Read())
                            {
                                value += scan.Value.ToString();
                            }
                        }

                        tokens.Add(new XmlToken(value, XmlTokenType.STRING));
                    }
                }
            }

            return tokens;
        }

        /// <summary>
        /// Clears both tokens and disposes the scanner; any exception is logged rather than thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                token = null;
                peek_token = null;
                scanner.Dispose();
            }
            catch (Exception ex)
            {
                Util.XmppLogger.Exception("XmlTokenizer.cs", "Dispose", "Disposing XmlTokenizer: " + ex.Message);
            }
        }
    }
}
