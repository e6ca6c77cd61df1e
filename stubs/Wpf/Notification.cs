// Stand-in for the toast window (WindowsDesktop.NotificationWindow), for runs without WPF:
// it keeps the alerts it is asked to show, in order.
using System.Collections.Generic;
using MiteRia.Abstractions;
using MiteRia.Data.Interface;

namespace Stubs
{
	public class Notification : INotification
	{
		public List<IAlert> Shown { get; } = new List<IAlert>();

		public void ShowAlertNotification(IAlert alert)
		{
			lock (Shown)
				Shown.Add(alert);
		}
	}
}
