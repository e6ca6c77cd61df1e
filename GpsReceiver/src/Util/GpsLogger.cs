/*
 * Static relay for log text. WriteLine raises LogMessageEvent with a null sender and the text in
 * Message, and does nothing when no handler is attached. Assigning the property replaces all
 * handlers.
 */
using GpsReceiver.Data;
using System;

namespace GpsReceiver.Util
{
    public static class GpsLogger
    {
        public static EventHandler<GpsReceiverEventArgs> LogMessageEvent
        { 
            get {
                return _logMessageEvent; 
            }
            set 
            { 
                _logMessageEvent = value; 
            }
        }
        private static event EventHandler<GpsReceiverEventArgs> _logMessageEvent;

        public static void WriteLine(string line)
        {
            if (LogMessageEvent != null)
                LogMessageEvent(null, new GpsReceiverEventArgs { Message = line });
        }
    }
}
