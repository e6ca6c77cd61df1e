using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for ResourceImageControl.xaml
    /// </summary>
    public partial class ResourceImageControl : UserControl
    {
        public ResourceImageControl()
        {
            // Only loads the XAML; no code-behind behaviour for this control.
            InitializeComponent();
        }
    }
}
