/*
 * Contract for the create-alert window: a window title, the create-alert child control view model,
 * and Configure taking an optional alert.
 */
using MiteRia.Data.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
	public interface ICreateAlertWindowViewModel : IViewModelBase
	{
        string WindowTitle { get; set; }
        ICreateAlertControlViewModel CreateAlertControlViewModel { get; set; }
        void Configure(IAlert editAlert = null);
    }
}
