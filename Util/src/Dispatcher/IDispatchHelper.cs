/*
 * Contract for running actions on the UI thread, either async or sync, plus a millisecond delay.
 */
using System;

namespace Util.Dispatcher
{
	public interface IDispatchHelper
	{
		void DispatchUIThread(Action action, object priority = null);

		void DispatchUIThreadSync(Action action, object priority = null);

		void Delay(int milliseconds);
	}
}
