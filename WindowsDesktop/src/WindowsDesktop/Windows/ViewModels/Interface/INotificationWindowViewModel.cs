/*
 * Contract for a notification window view model, holding title, description, alert id, a read-only
 * width, a height and screen offsets, plus a command run when the notification is selected.
 */
using System.Windows.Input;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
	public interface INotificationWindowViewModel : IViewModelBase
	{
        NotificationWindow NotificationWindow { get; }
        ICommand NotificationSelectedCommand { get; }
        string NotificationTitle { get; set; }
        string NotificationDescription { get; set; }
        int AlertId { get; set; }
        int Width { get; }
        int Height { get; set; }
        int WindowLeftOffset { get; set; }
        int WindowTopOffset { get; set; }

        /// <summary>
        /// The four Configure overloads take a growing prefix of window, title, description and
        /// alert id, so callers pass only the values they have.
        /// </summary>
        void Configure(NotificationWindow window, string title, string description, int alert_id);
        void Configure(NotificationWindow window, string title, string description);
        void Configure(NotificationWindow window, string title);
        void Configure(NotificationWindow window);
    }
}
