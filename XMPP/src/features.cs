namespace XMPP
{
    /// <summary>
    /// Extension name
    /// The value to use for the name="" attribute of the <feature/> element.
    /// </summary>
    public static class Features
    {
        /// <summary>
        /// Advanced Message Processing
        /// </summary>
        // XEP-0079
        public const string amp = "amp";

        /// <summary>
        /// Stream Compression
        /// </summary>
        // XEP-0138
        public const string compression = "compression";

        /// <summary>
        /// Auth feature name, used as the name="" value of &lt;feature/&gt;.
        /// </summary>
        public const string auth = "auth";

        /// <summary>
        /// In-Band Registration
        /// </summary>
        // XEP-0077
        public const string register = "register";

        /// <summary>
        /// urn:ietf:params:xml:ns:xmpp-bind <bind/>
        /// </summary>
        public const string bind = "bind";

        /// <summary>
        /// urn:ietf:params:xml:ns:xmpp-sasl
        /// </summary>
        public const string mechanisms = "mechanisms";

        /// <summary>
        /// Session feature name. It must match the element name exactly, since XML names are
        /// case-sensitive.
        /// </summary>
        public const string session = "session";

        /// <summary>
        /// urn:ietf:params:xml:ns:xmpp-tls
        /// Transport Layer Security <starttls/>
        /// </summary>
        public const string starttls = "starttls";

        /// <summary>
        /// Bidirectional stream feature name. It is a const, so other assemblies copy the value in
        /// at compile time, and a change reaches them only when they are rebuilt.
        /// </summary>
        public const string bidi = "bidi";

        /// <summary>
        /// Server Dialback
        /// </summary>
        // XEP-0220
        public const string dialback = "dialback";

        /// <summary>
        /// Stream Management
        /// </summary>
        // XEP-0198
        public const string sm = "sm";
    }
}
