using System.Windows;

namespace WindowsDesktop.Windows
{
    /// <summary>
    /// Interaction logic for NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Callers set an INotificationWindowViewModel, configured with this window, as its
        /// DataContext.
        /// </summary>
        public NotificationWindow()
        {
            InitializeComponent();
        }
    }
}
