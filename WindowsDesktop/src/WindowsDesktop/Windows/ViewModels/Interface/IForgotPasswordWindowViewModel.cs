/*
 * Contract for the forgot-password window: the email text box content and a confirm button
 * command.
 */
using System;
using System.Windows.Input;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
    public interface IForgotPasswordWindowViewModel : IViewModelBase
    {
        String EmailTextBoxText { get; set; }
        ICommand ConfirmButtonClickCommand { get; }
    }
}
