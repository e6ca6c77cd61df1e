/*
 * Event arguments that carry a text message and a connection status.
 */
using System;

namespace XMPP.Data
{
    public class XmppEventArgs : EventArgs
    {
        public string Message { get; set; }
        public ConnectionStatus Status { get; set; }
        public XmppEventArgs()
        {

        }
    }
}
