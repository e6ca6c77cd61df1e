/*
 * Code-behind for a WPF user control; the constructor just builds the visual tree declared in the
 * paired markup.
 */
using System.Windows;
using System.Windows.Controls;
using Cyvatia.Controls.ViewModels;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AgencyAlertsControl.xaml
    /// </summary>
    public partial class AgencyAlertsControl : UserControl
    {
        public AgencyAlertsControl()
        {
            InitializeComponent();
        }
    }
}
