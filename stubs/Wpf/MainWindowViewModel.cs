// Stand-in for the main window's view model (WindowsDesktop.ViewModels.MainWindowViewModel), for runs without
// WPF: it counts the times it is asked to navigate to the first page (the overview once a device is registered).
using Util.MVVM;
using WindowsDesktop.Pages.ViewModels;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace Stubs
{
	public class MainWindowViewModel : IMainWindowViewModel
	{
		public int Navigations;

		public LoadingPageViewModel LoadingPage { get; set; }
		public RelayCommand ZoomCommand { get; }
		public RelayCommand ArrowKeyCommand { get; }

		public void PerformInitialNavigation()
		{
			Navigations++;
		}
	}
}
