/*
 * Code-behind for a WPF user control whose constructor only builds the element tree from its
 * markup and attaches no event handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Cyvatia.Controls.ViewModels;
using MiteRia.NavigationService.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for CreateAlertControl.xaml
    /// </summary>
    public partial class CreateAlertControl : UserControl
    {        
        public CreateAlertControl()
        {
            InitializeComponent();
        }
    }
}
