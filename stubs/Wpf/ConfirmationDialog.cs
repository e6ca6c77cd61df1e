// Stand-in for the confirmation dialog (WindowsDesktop.Windows.DialogWindow), for runs without WPF:
// showing it is the user pressing the confirm button at once.
using System;
using Util.Dialog;

namespace Stubs
{
	public class ConfirmationDialog : IConfirmationDialog
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public string ConfirmText { get; set; }
		public string DenyText { get; set; }
		public object Parameter { get; set; }
		public EventHandler ConfirmedEvent { get; set; }
		public EventHandler DeniedEvent { get; set; }

		public void Show()
		{
			ConfirmedEvent?.Invoke(this, EventArgs.Empty);
		}
	}
}
