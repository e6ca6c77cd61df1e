/*
 * Contract for the update-available window: download, install and cancel commands, download speed
 * text and progress values, and visibility flags for the update option, downloading and install
 * states.
 */
using System.Windows;
using System.Windows.Input;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
	public interface IUpdateAvailableWindowViewModel : IViewModelBase
	{
        ICommand InstallCommand { get; }
        ICommand CancelCommand { get; }
        string DownloadSpeedText { get; set; }
        double ProgressValue { get; set; }
        double ProgressMaximum { get; set; }
        ICommand DownloadCommand { get; }
        bool UpdateOptionVisible { get; set; }
        bool DownloadingVisible { get; set; }
        bool InstallVisible { get; set; }
    }
}
