/*
 * Code-behind for a WPF user control declared as the view for DirectionsControlViewModel through
 * IViewFor; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using MiteRia.NavigationService.Interface;
using Cyvatia.Controls.ViewModels;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for DirectionsControl.xaml
    /// </summary>
    public partial class DirectionsControl : UserControl, IViewFor<DirectionsControlViewModel>
    {
        public DirectionsControl()
        {
            InitializeComponent();
        }
    }
}
