using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AlertDetailsControl.xaml
    /// </summary>
    public partial class AlertDetailsControl : UserControl
    {
        public AlertDetailsControl()
        {
            // Nothing beyond loading the XAML happens in this code-behind.
            InitializeComponent();
        }
    }
}
