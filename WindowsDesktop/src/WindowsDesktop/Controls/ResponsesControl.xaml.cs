using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ResponsesControl.xaml
    /// </summary>
    public partial class ResponsesControl : UserControl
    {
        public ResponsesControl()
        {
            // Code-behind only loads the XAML layout of the control.
            InitializeComponent();
        }
    }
}
