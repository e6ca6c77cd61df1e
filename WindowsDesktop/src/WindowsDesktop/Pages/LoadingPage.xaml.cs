/*
 * Code-behind for the loading page. It only loads its XAML and declares itself the view for
 * LoadingPageViewModel.
 */
using System.Windows.Controls;
using MiteRia.NavigationService.Interface;
using WindowsDesktop.Pages.ViewModels;

namespace WindowsDesktop.Pages
{
    /// <summary>
    /// Interaction logic for LoadingPage.xaml
    /// </summary>
    public partial class LoadingPage : Page, IViewFor<LoadingPageViewModel>
    {
        public LoadingPage()
        {
            InitializeComponent();
        }
    }
}
