/*
 * Code-behind that only loads the control's XAML through InitializeComponent and adds no logic.
 */
using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for LocationResourcesControl.xaml
    /// </summary>
    public partial class LocationResourcesControl : UserControl
    {
        public LocationResourcesControl()
        {
            InitializeComponent();
        }
    }
}
