using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for DeviceListControl.xaml
    /// </summary>
    public partial class DeviceListControl : UserControl
    {
        public DeviceListControl()
        {
            // Code-behind only loads the XAML layout; no logic lives here.
            InitializeComponent();
        }
    }
}
