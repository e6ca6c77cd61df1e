/*
 * Backs the e-mail login page. The view binds Email, Password, an error text and hint and hover
 * flags, and fires relay commands for focus, mouse, navigation and login. Each command is built on
 * the first read of its property and reused afterwards. Login makes two awaited calls on the
 * Cyvatia model, authenticate and then register, and writes the returned user and device data into
 * the device settings model between them. On success the main window view model performs its
 * initial navigation; on any failure the server's message goes to ErrorMessage.
 */
using System;
using System.Diagnostics;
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
using WindowsDesktop.Windows;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Pages.ViewModels
{
    public class UCLoginPageViewModel : ViewModelBase, IUCLoginPageViewModel
    {
        /// <summary>
        /// Injected collaborators, held for the life of the view model and used only by the
        /// commands.
        /// </summary>
        private IDeviceSettingsModel _deviceSettingsModel;
        private ICyvatiaModel _cyvatiaModel;
        private INavigationService _navigationService;
        private IMainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// Email and password start empty rather than null, so the lost-focus check and the first
        /// authenticate call get a string.
        /// </summary>
        private string _email = "";
        private string _password = "";
        private string _errorMessage = "";
        /// <summary>
        /// The hint shows until the box gets focus, and comes back on losing focus only while Email
        /// is still empty.
        /// </summary>
        private bool _emailHintVisible = true;
        /// <summary>
        /// Hover flag for the device-code button, set by the mouse enter and leave commands below.
        /// </summary>
        private bool _deviceCodeButtonHover = false;

        public UCLoginPageViewModel(IDeviceSettingsModel deviceSettingsModel, ICyvatiaModel cyvatiaModel, INavigationService navigationService, IMainWindowViewModel mainWindowViewModel, ITranslationModel translationModel) : base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _cyvatiaModel = cyvatiaModel;
            _navigationService = navigationService;
            _mainWindowViewModel = mainWindowViewModel;
        }

        #region Properties
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
            }
        }

        // Set by the page's PasswordBox (its password cannot be bound).
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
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

        public bool EmailHintVisible
        {
            get
            {
                return _emailHintVisible;
            }
            set
            {
                _emailHintVisible = value;
                OnPropertyChanged("EmailHintVisible");
            }
        }

        public bool DeviceCodeButtonHover
        {
            get
            {
                return _deviceCodeButtonHover;
            }
            set
            {
                _deviceCodeButtonHover = value;
                OnPropertyChanged("DeviceCodeButtonHover");
            }
        }
        #endregion

        #region Relay commands
        /// <summary>
        /// Each command field stays null until its property is first read, then keeps a single
        /// RelayCommand.
        /// </summary>
        private RelayCommand _returnToDeviceCodeLoginCommand;
        public ICommand ReturnToDeviceCodeLoginCommand
        {
            get
            {
                if (_returnToDeviceCodeLoginCommand == null)
                {
                    // Returns by stepping back in the navigation history, not by navigating to a
                    // named page.
                    _returnToDeviceCodeLoginCommand = new RelayCommand(p => _navigationService.GoBack());
                }
                return _returnToDeviceCodeLoginCommand;
            }
        }

        private RelayCommand _emailBoxGotKeyboardFocusCommand;
        public ICommand EmailBoxGotKeyboardFocusCommand
        {
            get
            {
                if (_emailBoxGotKeyboardFocusCommand == null)
                {
                    _emailBoxGotKeyboardFocusCommand = new RelayCommand(p => EmailHintVisible = false);
                }
                return _emailBoxGotKeyboardFocusCommand;
            }
        }

        private RelayCommand _emailBoxLostKeyboardFocusCommand;
        public ICommand EmailBoxLostKeyboardFocusCommand
        {
            get
            {
                if (_emailBoxLostKeyboardFocusCommand == null)
                {
                    // Typed text keeps the hint hidden; only null or empty Email brings it back.
                    _emailBoxLostKeyboardFocusCommand = new RelayCommand(p => EmailHintVisible = String.IsNullOrEmpty(Email));
                }
                return _emailBoxLostKeyboardFocusCommand;
            }
        }

        private RelayCommand _createUserHyperlinkCommand;
        public ICommand CreateUserHyperlinkCommand
        {
            get
            {
                if (_createUserHyperlinkCommand == null)
                {
                    // Hands the web address to Process.Start so it opens outside the app.
                    _createUserHyperlinkCommand = new RelayCommand(p => Process.Start("https://www.vendor.example"));
                }
                return _createUserHyperlinkCommand;
            }
        }

        private RelayCommand _loginButtonSubmitCommand;
        public ICommand LoginButtonSubmitCommand
        {
            get
            {
                if (_loginButtonSubmitCommand == null)
                {
                    _loginButtonSubmitCommand = new RelayCommand(LoginButtonSubmitCommand_Execute);
                }
                return _loginButtonSubmitCommand;
            }
        }

        private RelayCommand _deviceCodeButtonMouseEnterCommand;
        public ICommand DeviceCodeButtonMouseEnterCommand
        {
            get
            {
                if (_deviceCodeButtonMouseEnterCommand == null)
                {
                    _deviceCodeButtonMouseEnterCommand = new RelayCommand(p => DeviceCodeButtonHover = true);
                }
                return _deviceCodeButtonMouseEnterCommand;
            }
        }

        private RelayCommand _deviceCodeButtonMouseLeaveCommand;
        public ICommand DeviceCodeButtonMouseLeaveCommand
        {
            get
            {
                if (_deviceCodeButtonMouseLeaveCommand == null)
                {
                    _deviceCodeButtonMouseLeaveCommand = new RelayCommand(p => DeviceCodeButtonHover = false);
                }
                return _deviceCodeButtonMouseLeaveCommand;
            }
        }

        private RelayCommand _forgotPasswordCommand;
        public ICommand ForgotPasswordCommand
        {
            get
            {
                if (_forgotPasswordCommand == null)
                {
                    _forgotPasswordCommand = new RelayCommand(ForgotPasswordCommand_Execute);
                }
                return _forgotPasswordCommand;
            }
        }
        #endregion

        // Logs in with e-mail and password, stores the user and the device code the server gives, registers that
        // device code and goes on to the overview.
        private async void LoginButtonSubmitCommand_Execute(object param)
        {
            // Clears the message from an earlier attempt before the new one starts.
            ErrorMessage = "";

            // The hardware id is sent with the credentials; on failure the result's Message is
            // shown and nothing is stored.
            IStatusResponse<IAuthResponse> auth_result = await _cyvatiaModel.Authenticate(Email, Password, _deviceSettingsModel.GetHardwareId());
            if (!auth_result.Success)
            {
                ErrorMessage = auth_result.Message;
                return;
            }

            // These writes happen only after authentication succeeds and stay in place even if
            // registration below fails.
            _deviceSettingsModel.SetUserUUID(auth_result.Result.UserId);
            _deviceSettingsModel.SetUserAuthtoken(auth_result.Result.AuthToken);
            _deviceSettingsModel.SetUserEmail(Email);
            // The device code joins DeviceId and DeviceKey with a hyphen, e.g. id 12 and key ab
            // give "12-ab".
            _deviceSettingsModel.SetDeviceCode(auth_result.Result.DeviceId + "-" + auth_result.Result.DeviceKey);

            // Registration passes an empty first argument and the client version read from the
            // settings.
            IStatusResponse<IRegistration> registration_result = await _cyvatiaModel.Register("", _deviceSettingsModel.GetClientVersion());
            if (registration_result.Success)
            {
                A91Logger.WriteLine("Logged in and registered");
                // The registered user id is stored before the initial navigation starts.
                _deviceSettingsModel.SetUserId(registration_result.Result.User_Id);
                _mainWindowViewModel.PerformInitialNavigation();
            }
            else
            {
                // On a registration failure the user stays on this page and sees the server's
                // message.
                ErrorMessage = registration_result.Message;
            }
        }

        private void ForgotPasswordCommand_Execute(object param)
        {
            // The window's view model comes from the Ioc container, and ShowDialog blocks until
            // the window closes.
            ForgotPasswordWindow w = new ForgotPasswordWindow() { DataContext = Ioc.Container.GetInstance<IForgotPasswordWindowViewModel>() };
            w.ShowDialog();
        }
    }
}
