/*
 * Code-behind for a WPF user control; its only work is the InitializeComponent call, which creates
 * the elements described in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Cyvatia.Controls.ViewModels;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for AssignmentDevicesControl.xaml
    /// </summary>
    public partial class AssignmentDevicesControl : UserControl
    {
        public AssignmentDevicesControl()
        {
            InitializeComponent();
        }
    }
}
