/*
 * Two-choice dialog contract whose texts, Parameter and Confirmed or Denied handlers are settable
 * properties, with Show to display it.
 */
using System;

namespace Util.Dialog
{
	public interface IConfirmationDialog
	{
		string Title { get; set; }

		string Message { get; set; }

		string ConfirmText { get; set; }

		string DenyText { get; set; }

		object Parameter { get; set; }

		EventHandler ConfirmedEvent { get; set; }

		EventHandler DeniedEvent { get; set; }

		void Show();
	}
}
