namespace XMPP
{
    /// <summary>
    /// Presence Type
    /// The value to use for the type="" attribute of the <presence/> element.
    /// </summary>
    public static class PresenceType
    {
        /// <summary>
        /// The recipient can no longer communicate with the sender (e.g., due to an unrecoverable error).
        /// </summary>
        public const string Error = "error";

        /// <summary>
        /// A request by one entity for another entity's current presence; SHOULD NOT be sent by a client.
        /// </summary>
        public const string Probe = "probe";

        /// <summary>
        /// The sender wishes to subscribe to the recipient's presence.
        /// </summary>
        public const string Subscribe = "subscribe";

        /// <summary>
        /// Signals that the entity is either offline or no longer cares to learn about the other entity's network availability.
        /// </summary>
        public const string Unavailable = "unavailable";

        /// <summary>
        /// The sender unsubscribes from the recipient's presence.
        /// </summary>
        public const string Unsubscribe = "unsubscribe";

        /// <summary>
        /// The sender has denied or cancelled the recipient's subscription to their presence.
        /// </summary>
        public const string Unsubscribed = "unsubscribed";
    }
}
