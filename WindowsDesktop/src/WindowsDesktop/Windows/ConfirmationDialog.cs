/*
 * Wraps a DialogWindow as a two-way question. Show copies the title and message onto a new window
 * and replaces a button caption only when a text is given. It then blocks in ShowDialog and raises
 * ConfirmedEvent on a true result, otherwise DeniedEvent.
 */
using System;
using Util.Dialog;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// A question with a confirm and a deny button, shown on a DialogWindow; closing the window denies.
    /// </summary>
    public class ConfirmationDialog : IConfirmationDialog
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ConfirmText { get; set; }
        public string DenyText { get; set; }
        /// <summary>
        /// Parameter is not read by Show.
        /// </summary>
        public object Parameter { get; set; }
        public EventHandler ConfirmedEvent { get; set; }
        public EventHandler DeniedEvent { get; set; }

        public void Show()
        {
            DialogWindow window = new DialogWindow();
            window.DialogTitle = Title;
            window.DialogMessage = Message;
            // A null or empty text keeps the window's default caption.
            if (!string.IsNullOrEmpty(ConfirmText))
            {
                window.ConfirmButton.Content = ConfirmText;
            }
            if (!string.IsNullOrEmpty(DenyText))
            {
                window.DenyButton.Content = DenyText;
            }

            // Both a false and a null dialog result take the deny branch.
            if (window.ShowDialog() == true)
            {
                ConfirmedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DeniedEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
