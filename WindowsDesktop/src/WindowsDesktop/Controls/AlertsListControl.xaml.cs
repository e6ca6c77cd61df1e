/*
 * Code-behind for a WPF user control that adds no logic of its own beyond loading the visual tree
 * from its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Cyvatia.Controls.ViewModels;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AlertsListControl.xaml
    /// </summary>
    public partial class AlertsListControl : UserControl
    {
        public AlertsListControl()
        {
            InitializeComponent();
        }
    }
}
