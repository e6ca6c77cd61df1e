using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for MapSettingsControl.xaml
    /// </summary>
    public partial class MapSettingsControl : UserControl
    {
        public MapSettingsControl()
        {
            // Code-behind only loads the XAML layout; it has no further logic.
            InitializeComponent();
        }
    }
}
