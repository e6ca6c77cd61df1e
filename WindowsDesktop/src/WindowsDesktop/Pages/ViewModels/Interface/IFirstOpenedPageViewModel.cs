/*
 * Contract for a page view model that exposes an editable device code, an error text, and one
 * command each for registering and for logging in.
 */
using System.Windows.Input;
using Util.MVVM.Interface;

namespace WindowsDesktop.Pages.ViewModels.Interface
{
	public interface IFirstOpenedPageViewModel : IViewModelBase
	{
        string DeviceCode { get; set; }
        string ErrorMessage { get; set; }
        ICommand RegisterCommand { get; }
        ICommand LoginCommand { get; }
    }
}
