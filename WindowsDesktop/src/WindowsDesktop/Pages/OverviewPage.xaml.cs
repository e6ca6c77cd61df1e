/*
 * Code-behind for the overview page. It only loads its XAML and declares itself the view for
 * OverviewPageViewModel.
 */
using System.Windows.Controls;
using MiteRia.NavigationService.Interface;
using WindowsDesktop.Pages.ViewModels;

namespace WindowsDesktop.Pages
{
    /// <summary>
    /// Interaction logic for OverviewPage.xaml
    /// </summary>
    public partial class OverviewPage : Page, IViewFor<OverviewPageViewModel>
    {
        public OverviewPage()
        {
            InitializeComponent();
        }
    }
}
