// Stand-in for the WPF dispatcher (WindowsDesktop.DispatchHelper), for runs without WPF:
// there is no UI thread here, so every action runs on the calling thread.
using System;
using System.Threading;
using Util.Dispatcher;

namespace Stubs
{
	public class DispatchHelper : IDispatchHelper
	{
		public void DispatchUIThread(Action action, object priority = null)
		{
			action();
		}

		public void DispatchUIThreadSync(Action action, object priority = null)
		{
			action();
		}

		public void Delay(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}
}
