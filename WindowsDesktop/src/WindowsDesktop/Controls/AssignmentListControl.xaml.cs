using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AssignmentListControl.xaml
    /// </summary>
    public partial class AssignmentListControl : UserControl
    {
        public AssignmentListControl()
        {
            // Only the XAML layout is loaded here; no other logic.
            InitializeComponent();
        }
    }
}
