using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for RightSidebarControl.xaml
    /// </summary>
    public partial class RightSidebarControl : UserControl
    {
        public RightSidebarControl()
        {
            // Nothing runs here except loading the XAML layout.
            InitializeComponent();
        }
    }
}
