/*
 * One-button counterpart of IConfirmationDialog, with no deny text and no denied handler.
 */
using System;

namespace Util.Dialog
{
	public interface IMessageDialog
	{
		string Title { get; set; }

		string Message { get; set; }

		string ConfirmText { get; set; }

		object Parameter { get; set; }

		EventHandler ConfirmedEvent { get; set; }

		void Show();
	}
}
