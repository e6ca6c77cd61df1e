using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for PositionMarkerControl.xaml
    /// </summary>
    public partial class PositionMarkerControl : UserControl
    {
        public PositionMarkerControl()
        {
            // Code-behind only loads the XAML; nothing else runs here.
            InitializeComponent();
        }
    }
}
