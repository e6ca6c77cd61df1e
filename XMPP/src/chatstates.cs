namespace XMPP
{
    /// <summary>
    /// Chat States
    /// </summary>
    public static class ChatStates
    {
        /// <summary>
        /// http://jabber.org/protocol/chatstates
        /// </summary>
        public const string Active = "active";

        /// <summary>
        /// http://jabber.org/protocol/chatstates
        /// </summary>
        public const string Composing = "composing";

        /// <summary>
        /// http://jabber.org/protocol/chatstates
        /// </summary>
        public const string Paused = "paused";

        /// <summary>
        /// http://jabber.org/protocol/chatstates
        /// </summary>
        public const string Inactive = "inactive";

        /// <summary>
        /// http://jabber.org/protocol/chatstates
        /// </summary>
        public const string Gone = "gone";
    }
}
