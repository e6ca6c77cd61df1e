using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AgencySettingsControl.xaml
    /// </summary>
    public partial class AgencySettingsControl : UserControl
    {
        public AgencySettingsControl()
        {
            // Code-behind only loads the XAML layout; no logic lives here.
            InitializeComponent();
        }
    }
}
