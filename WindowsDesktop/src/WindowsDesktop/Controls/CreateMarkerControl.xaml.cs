using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for CreateMarkerControl.xaml
    /// </summary>
    public partial class CreateMarkerControl : UserControl
    {
        public CreateMarkerControl()
        {
            // Nothing runs here besides loading the XAML layout of the control.
            InitializeComponent();
        }
    }
}
