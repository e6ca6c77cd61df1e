/*
 * Code-behind for the left sidebar user control, declared through IViewFor as the view of
 * LeftSidebarControlViewModel; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using MiteRia.NavigationService.Interface;
using Cyvatia.Controls.ViewModels;
using MiteRia.ViewModels.Controls;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for LeftSidebarControl.xaml
    /// </summary>
    public partial class LeftSidebarControl : UserControl, IViewFor<LeftSidebarControlViewModel>
    {
        public LeftSidebarControl()
        {
            InitializeComponent();
        }
    }
}
