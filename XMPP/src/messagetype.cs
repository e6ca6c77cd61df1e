namespace XMPP
{
    /// <summary>
    /// Message Type
    /// The value to use for the type="" attribute of the <message/> element.
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// A private one-to-one text chat session message.
        /// </summary>
        public const string Chat = "chat";

        /// <summary>
        /// An error message returned in reply to a previous message received from another entity.
        /// </summary>
        public const string Error = "error";

        /// <summary>
        /// A public or semi-public message sent within the context of a multi-user chat room.
        /// </summary>
        public const string Groupchat = "groupchat";

        /// <summary>
        /// A news headline or similar public or semi-public message.
        /// </summary>
        public const string Headline = "headline";

        /// <summary>
        /// An independent notification message.
        /// </summary>
        public const string Normal = "normal";
    }
}
