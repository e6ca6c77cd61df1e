/*
 * Shows a one-button notice on a DialogWindow. Show sets the title and message and swaps the
 * confirm caption only when one is given. It collapses the deny button and blocks in ShowDialog
 * until the window closes.
 */
using System;
using System.Windows;
using Util.Dialog;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// A message with one button, shown on a DialogWindow.
    /// </summary>
    public class MessageDialog : IMessageDialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ConfirmText { get; set; }
        public object Parameter { get; set; }
        public EventHandler ConfirmedEvent { get; set; }

        public void Show()
        {
            DialogWindow window = new DialogWindow();
            window.DialogTitle = Title;
            window.DialogMessage = Message;
            if (!string.IsNullOrEmpty(ConfirmText))
            {
                window.ConfirmButton.Content = ConfirmText;
            }
            // Collapsed rather than hidden, so the deny button takes no space in the layout.
            window.DenyButton.Visibility = Visibility.Collapsed;

            // ConfirmedEvent runs only for a true dialog result; any other way of closing raises
            // nothing.
            if (window.ShowDialog() == true && ConfirmedEvent != null)
            {
                ConfirmedEvent(this, EventArgs.Empty);
            }
        }
    }
}
