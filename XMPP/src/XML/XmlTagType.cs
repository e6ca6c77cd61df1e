namespace XMPP.XML
{
    /// <summary>
    /// Type of XML tag.
    /// </summary>
    public enum XmlTagType
    {
        /// <summary>
        /// Type of XML declaration.
        /// </summary>
        Declaration,

        /// <summary>
        /// Type of open XML tag.
        /// </summary>
        Open,

        /// <summary>
        /// Type of close XML tag.
        /// </summary>
        Close,

        /// <summary>
        /// Type of empty XML tag.
        /// </summary>
        Empty,

        /// <summary>
        /// Type of XML content.
        /// </summary>
        Content,

        /// <summary>
        /// Type of XML text (same as Content).
        /// </summary>
        Text = Content,

        /// <summary>
        /// Type of unknow XML.
        /// </summary>
        Unknown,

        /// <summary>
        /// Type of XML tag with children (written like Open).
        /// </summary>
        ContentTag
    }
}
