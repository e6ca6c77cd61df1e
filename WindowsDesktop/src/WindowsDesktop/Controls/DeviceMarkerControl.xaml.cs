using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for DeviceMarkerControl.xaml
    /// </summary>
    public partial class DeviceMarkerControl : UserControl
    {
        public DeviceMarkerControl()
        {
            // Only loads the XAML; the marker holds no code-behind logic.
            InitializeComponent();
        }
    }
}
