/*
 * Passes log text to subscribers of a static event and stores nothing itself; with no subscribers
 * a message is dropped. Exception("Map.cs", "Draw", "boom") sends "Exception in Map.cs.Draw:
 * boom".
 */
using System;

namespace Util.Logger
{
	public class LogMessageEventArgs : EventArgs
	{
		public string Message { get; set; }

		public LogMessageOrigin Origin { get; set; }

		public DateTime Time { get; set; }
	}

	public static class A91Logger
	{
		public static event EventHandler<LogMessageEventArgs> LogMessageReceived;

		public static void WriteLine(string message, LogMessageOrigin origin = LogMessageOrigin.App)
		{
			// The sender is null because the event is static; Time is local time.
			LogMessageReceived?.Invoke(null, new LogMessageEventArgs { Message = message, Origin = origin, Time = DateTime.Now });
		}

		public static void Exception(string sourceFile, string method, string message)
		{
			WriteLine("Exception in " + sourceFile + "." + method + ": " + message);
		}
	}
}
