/*
 * Contract for the login page view model. It exposes commands for login submit, the
 * forgot-password and create-user links, email box focus changes, device-code button hover, and
 * returning to device-code login.
 */
using System.Windows.Input;
using Util.MVVM.Interface;

namespace WindowsDesktop.Pages.ViewModels.Interface
{
	public interface IUCLoginPageViewModel : IViewModelBase
	{
        ICommand ReturnToDeviceCodeLoginCommand { get; }
        ICommand EmailBoxGotKeyboardFocusCommand { get; }
        ICommand EmailBoxLostKeyboardFocusCommand { get; }
        ICommand CreateUserHyperlinkCommand { get; }
        ICommand LoginButtonSubmitCommand { get; }
        ICommand DeviceCodeButtonMouseEnterCommand { get; }
        ICommand DeviceCodeButtonMouseLeaveCommand { get; }
        ICommand ForgotPasswordCommand { get; }
    }
}
