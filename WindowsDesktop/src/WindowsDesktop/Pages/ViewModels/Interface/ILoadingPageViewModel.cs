/*
 * Contract for the loading page's status message and progress bar, which can switch to
 * indeterminate mode.
 */
using Util.MVVM.Interface;

namespace WindowsDesktop.Pages.ViewModels.Interface
{
	public interface ILoadingPageViewModel : IViewModelBase
	{
        string Message { get; set; }
        double ProgressValue { get; set; }
        double ProgressMaximum { get; set; }
        bool ProgressIsIndeterminate { get; set; }
    }
}
