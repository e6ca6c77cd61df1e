namespace XMPP.Data
{
    /// <summary>
    /// Connection Status of the client.
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// Connected status.
        /// </summary>
        Connected,

        /// <summary>
        /// Connecting status.
        /// </summary>
        Connecting,

        /// <summary>
        /// Reconnecting status.
        /// </summary>
        Reconnecting,

        /// <summary>
        /// Delayed status.
        /// </summary>
        Delayed,

        /// <summary>
        /// Disconnected status.
        /// </summary>
        Disconnected,
    }
}
