/*
 * Passes log lines to whatever handler is attached to LogMessageEvent; when none is attached,
 * lines are dropped.
 */
using System;
using XMPP.Data;

namespace XMPP.Util
{
    public static class XmppLogger
    {
        public static EventHandler<XmppEventArgs> LogMessageEvent
        {
            get
            {
                return _logMessageEvent;
            }
            set
            {
                _logMessageEvent = value;
            }
        }
        private static event EventHandler<XmppEventArgs> _logMessageEvent;

        public static void WriteLine(string line)
        {
            if (LogMessageEvent != null)
                LogMessageEvent(null, new XmppEventArgs { Message = line });
        }

        /// <summary>
        /// Formats the line as "file method: message", e.g. "XMPPClient.cs Login: timeout".
        /// </summary>
        public static void Exception(string file, string method, string message)
        {
            WriteLine(file + " " + method + ": " + message);
        }
    }
}
