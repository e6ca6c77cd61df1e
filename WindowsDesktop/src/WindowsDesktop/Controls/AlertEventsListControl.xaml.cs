/*
 * Code-behind that only loads the control's XAML through InitializeComponent and adds no logic.
 */
using System.Windows.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AlertEventsListControl.xaml
    /// </summary>
    public partial class AlertEventsListControl : UserControl
    {
        public AlertEventsListControl()
        {
            InitializeComponent();
        }
    }
}
