namespace XMPP.XML
{
    /// <summary>
    /// Type of XML token.
    /// </summary>
    public enum XmlTokenType
    {
        /// <summary>
        /// End of XML token.
        /// </summary>
        EOI = -1,

        /// <summary>
        /// Open brack.
        /// </summary>
        OPEN_BRACKET,

        /// <summary>
        /// Close bracket.
        /// </summary>
        CLOSE_BRACKET,

        /// <summary>
        /// Forward slash.
        /// </summary>
        FORWARD_SLASH,

        /// <summary>
        /// Open quote.
        /// </summary>
        OPEN_QUOTE,

        /// <summary>
        /// Close quote.
        /// </summary>
        CLOSE_QUOTE,

        /// <summary>
        /// Equals.
        /// </summary>
        EQUALS,

        /// <summary>
        /// String.
        /// </summary>
        STRING,

        /// <summary>
        /// Open question mark.
        /// </summary>
        OPEN_QUESTION_MARK,

        /// <summary>
        /// Close question mark.
        /// </summary>
        CLOSE_QUESTION_MARK
    }
}
