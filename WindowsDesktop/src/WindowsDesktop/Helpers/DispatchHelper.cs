/*
 * Runs actions on the WPF application's dispatcher. DispatchUIThread queues an action and returns,
 * DispatchUIThreadSync blocks until the action has run, and Delay blocks the calling thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Util.Dispatcher;

namespace WindowsDesktop.Helpers
{
    public class DispatchHelper : IDispatchHelper
    {
        public void DispatchUIThread(Action action, object priority = null)
        {
            // A priority argument that is not a DispatcherPriority, including null, falls back to
            // Normal. The synchronous variant falls back to Send instead.
            Application.Current.Dispatcher.BeginInvoke(action, priority is DispatcherPriority p ? p : DispatcherPriority.Normal);
        }

        public void DispatchUIThreadSync(Action action, object priority = null)
        {
            Application.Current.Dispatcher.Invoke(action, priority is DispatcherPriority p ? p : DispatcherPriority.Send);
        }

        public void Delay(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
