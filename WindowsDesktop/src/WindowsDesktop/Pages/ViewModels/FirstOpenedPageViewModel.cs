/*
 * Backs the first-run page, where the user enters a device code and then either registers with it
 * or moves on to the login page. Registration saves the trimmed code in device settings before
 * calling the server. On success it saves the returned user id and asks the main window view model
 * to run its initial navigation. On failure it shows the server's message in ErrorMessage. Each
 * command is created on first read and reused afterwards.
 */
using System;
using System.Windows.Input;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Resources.Interface;
using Util.Ioc;
using Util.Logger;
using Util.MVVM;
using Util.StatusResponse;
using WindowsDesktop.Pages.ViewModels.Interface;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Pages.ViewModels
{
    public class FirstOpenedPageViewModel : ViewModelBase, IFirstOpenedPageViewModel
    {
        private IDeviceSettingsModel _deviceSettingsModel;
        private ICyvatiaModel _cyvatiaModel;
        private INavigationService _navigationService;
        private IMainWindowViewModel _mainWindowViewModel;

        private string _deviceCode = "";
        private string _errorMessage = "";

        public FirstOpenedPageViewModel(IDeviceSettingsModel deviceSettingsModel, ICyvatiaModel cyvatiaModel, INavigationService navigationService, IMainWindowViewModel mainWindowViewModel, ITranslationModel translationModel) : base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _cyvatiaModel = cyvatiaModel;
            _navigationService = navigationService;
            _mainWindowViewModel = mainWindowViewModel;
        }

        public string DeviceCode
        {
            get
            {
                return _deviceCode;
            }
            set
            {
                _deviceCode = value;
                OnPropertyChanged("DeviceCode");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        private RelayCommand _registerCommand;
        public ICommand RegisterCommand
        {
            get
            {
                if (_registerCommand == null)
                {
                    // Built once, on first read. Later reads return the same instance.
                    _registerCommand = new RelayCommand(RegisterCommand_Execute);
                }
                return _registerCommand;
            }
        }

        private RelayCommand _loginCommand;
        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                {
                    _loginCommand = new RelayCommand(LoginCommand_Execute);
                }
                return _loginCommand;
            }
        }

        // Stores the device code, registers it and, once the server takes it, goes on to the overview.
        private async void RegisterCommand_Execute(object param)
        {
            // The previous error is cleared first, because the success path never sets
            // ErrorMessage and would otherwise leave an old message on screen.
            ErrorMessage = "";
            // A null code is stored as "" and surrounding spaces are removed, so " AB12 " is
            // stored as "AB12". The code is stored before the server call, and a failed
            // registration does not undo it.
            _deviceSettingsModel.SetDeviceCode((DeviceCode ?? "").Trim());

            IStatusResponse<IRegistration> registration_result = await _cyvatiaModel.Register("", _deviceSettingsModel.GetClientVersion());
            if (registration_result.Success)
            {
                A91Logger.WriteLine("Device code registered");
                // The user id is saved before navigation starts.
                _deviceSettingsModel.SetUserId(registration_result.Result.User_Id);
                _mainWindowViewModel.PerformInitialNavigation();
            }
            else
            {
                // The server's message is shown as it is, and the page stays open so the user can
                // try again.
                ErrorMessage = registration_result.Message;
            }
        }

        private void LoginCommand_Execute(object param)
        {
            // Opens the login page with a view model resolved fresh from the container. No
            // registration is attempted.
            _navigationService.PushPage(Ioc.Container.GetInstance<IUCLoginPageViewModel>());
        }
    }
}
