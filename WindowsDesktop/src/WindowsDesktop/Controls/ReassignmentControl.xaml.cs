using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ReassignmentControl.xaml
    /// </summary>
    public partial class ReassignmentControl : UserControl
    {
        public ReassignmentControl()
        {
            // Nothing beyond loading the XAML layout happens in this code-behind.
            InitializeComponent();
        }
    }
}
