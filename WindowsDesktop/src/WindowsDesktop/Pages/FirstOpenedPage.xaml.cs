/*
 * Code-behind for the first-run page. It only loads its XAML and declares itself the view for
 * FirstOpenedPageViewModel.
 */
using System.Windows.Controls;
using MiteRia.NavigationService.Interface;
using WindowsDesktop.Pages.ViewModels;

namespace WindowsDesktop.Pages
{
    /// <summary>
    /// Interaction logic for FirstOpenedPage.xaml
    /// </summary>
    public partial class FirstOpenedPage : Page, IViewFor<FirstOpenedPageViewModel>
    {
        public FirstOpenedPage()
        {
            InitializeComponent();
        }
    }
}
