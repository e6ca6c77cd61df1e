/*
 * Contract for the main window view model, exposing the concrete loading page, zoom and arrow-key
 * commands, and a call that performs the initial navigation.
 */
using WindowsDesktop.Pages.ViewModels;
using Util.MVVM;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
    public interface IMainWindowViewModel : IViewModelBase
    {
        LoadingPageViewModel LoadingPage { get; set; }
        RelayCommand ZoomCommand { get; }
        RelayCommand ArrowKeyCommand { get; }

        void PerformInitialNavigation();
    }
}
