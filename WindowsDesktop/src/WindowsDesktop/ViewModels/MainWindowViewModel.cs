/*
 * Runs the main window's startup and forwards window-level input to the rest of the app. The
 * constructor stores its dependencies, subscribes to the notification center and starts Load. Load
 * cleans old resource files, prepares the theme, starts position tracking and then checks for a
 * newer desktop version. The zoom and arrow-key commands pass their string parameter to the
 * notification center as map zoom and pan requests. PerformInitialNavigation is called separately:
 * it checks device authorization while streaming status into the overview page and LoadingPage,
 * then pushes the overview page or the first-opened page.
 */
using System;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using MiteRia.Abstractions;
using MiteRia.Data;
using MiteRia.Notifications.Interface;
using MiteRia.Notifications;
using MiteRia.Model.Interface;
using MiteRia.Data.Interface;
using MiteRia.ViewModels;
using MiteRia.Model;
using MiteRia.NavigationService.Interface;
using MiteRia.Resources.Interface;
using MiteRia.NavigationService;

using Util.Ioc;
using Util.Logger;
using Util.Dispatcher;
using Util.MVVM;
using Util.MVVM.Interface;
using Util.StatusResponse;

using WindowsDesktop.Windows;
using WindowsDesktop.Windows.ViewModels;
using WindowsDesktop.Windows.ViewModels.Interface;
using WindowsDesktop.Pages.ViewModels;
using WindowsDesktop.Pages.ViewModels.Interface;

namespace WindowsDesktop.ViewModels
{
    public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel
    {
        private IDeviceSettingsModel _deviceSettingsModel;
        private IDispatchHelper _dispatchHelper;
        private IRingtonePlayer _ringtonePlayer;
        private IPositionModel _positionModel;
        private ICyvatiaModel _cyvatiaModel;
        private INotificationCenter _notificationCenter;
        private ICommunicationModel _communicationModel;
        private IThemeUtil _themeUtil;
        private IAlertModel _alertModel;
        private INavigationService _navigationService;
        private ITranslationModel _translationModel;
        private IAgencyModel _agencyModel;
        private IChatModel _chatModel;

        /// <summary>
        /// Assigned from outside; the status callback in PerformInitialNavigation writes its
        /// Message and progress, so it must be set before that method runs.
        /// </summary>
        public LoadingPageViewModel LoadingPage { get; set; }

        private RelayCommand _zoomCommand = null;
        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public RelayCommand ZoomCommand
        {
            get
            {
                if (_zoomCommand == null)
                {
                    _zoomCommand = new RelayCommand(ZoomCommand_Execute);
                }
                return _zoomCommand;
            }
        }
        /// <summary>
        /// Only string parameters reach the notification center; null or other types do nothing,
        /// because the pattern match fails.
        /// </summary>
        private void ZoomCommand_Execute(object param)
        {
            if (param is string s)
            {
                _notificationCenter.UserIsZoomingMap(s);
            }
        }

        private RelayCommand _arrowKeyCommand = null;
        public RelayCommand ArrowKeyCommand
        {
            get
            {
                if (_arrowKeyCommand == null)
                {
                    _arrowKeyCommand = new RelayCommand(ArrowKeyCommand_Execute);
                }
                return _arrowKeyCommand;
            }
        }
        /// <summary>
        /// Same rule as zoom: a non-string or null parameter is dropped.
        /// </summary>
        private void ArrowKeyCommand_Execute(object param)
        {
            if (param is string s)
            {
                _notificationCenter.UserIsPanningMap(s);
            }
        }

        private Timer _timer;
        private AutoResetEvent _autoEvent;

        public MainWindowViewModel(
            IDeviceSettingsModel deviceSettingsModel,
            IDispatchHelper dispatchHelper,
            IRingtonePlayer ringtonePlayer,
            IPositionModel positionModel,
            ICyvatiaModel cyvatiaModel,
            INotificationCenter notificationCenter,
            ICommunicationModel communicationModel,
            IThemeUtil themeUtil,
            IAlertModel alertModel,
            INavigationService navigationService,
            ITranslationModel translationModel,
            IAgencyModel agencyModel,
            IChatModel chatModel
            ) : base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _dispatchHelper = dispatchHelper;
            _ringtonePlayer = ringtonePlayer;
            _positionModel = positionModel;
            _cyvatiaModel = cyvatiaModel;
            _notificationCenter = notificationCenter;
            _communicationModel = communicationModel;
            _themeUtil = themeUtil;
            _alertModel = alertModel;
            _navigationService = navigationService;
            _translationModel = translationModel;
            _agencyModel = agencyModel;
            _chatModel = chatModel;

            _notificationCenter.NotificationReceivedEvent += HandleNotificationReceivedEvent;

            // Load is not awaited, so everything before its first incomplete await runs before the
            // constructor returns: resource cleanup, theme preparation and starting position
            // tracking. The update check then finishes later.
            Load();
        }

        /// <summary>
        /// Shows a popup only when the notification has both a message and a ringtone; otherwise it
        /// is ignored. WPF windows must be built on the UI thread, so the whole block is dispatched
        /// there.
        /// </summary>
        private void HandleNotificationReceivedEvent(object sender, A91EventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Message) && !String.IsNullOrEmpty(e.Ringtone))
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    NotificationWindow w = new NotificationWindow();
                    // The view model comes from the container and is configured with its window
                    // before becoming the DataContext.
                    INotificationWindowViewModel m = Ioc.Container.GetInstance<INotificationWindowViewModel>();
                    m.Configure(w);
                    m.NotificationTitle = "Notification";
                    m.NotificationDescription = e.Message;
                    w.DataContext = m;

                    w.Show();
                    // The ringtone starts only after the popup is shown.
                    _ringtonePlayer.PlayRingtone(e.Ringtone);
                });
            }
        }

        private async Task Load()
        {
            A91Logger.WriteLine("Deleting outdated resources");
            DeleteOldResources();
            A91Logger.WriteLine("Resources cleaned");

            A91Logger.WriteLine("Preparing theme resources");
            // The theme chosen in device settings decides which theme resources are prepared.
            _themeUtil.PrepareThemeResources(_deviceSettingsModel.SelectTheme());

            A91Logger.WriteLine("Begin listening for coordinates");
            _positionModel.GetCurrentCoordinates();

            await CheckForUpdate();
        }

        /// <summary>
        /// Deletes top-level files in the Resources folder under roaming application data that were
        /// created more than three days ago. Example: running at noon, a file created three days
        /// earlier at 11:00 is before the cutoff and deleted, while one created at 13:00 is kept.
        /// </summary>
        private void DeleteOldResources()
        {
            // CreateDirectory does nothing if the folder exists, so these calls guarantee GetFiles
            // has a folder to list.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Cyvatia");
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Cyvatia\\Resources");

            string[] directory_contents = System.IO.Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Cyvatia\\Resources");
            for (int i = 0; i < directory_contents.Length; i++)
            {
                try
                {
                    DateTime creation_time = System.IO.File.GetCreationTime(directory_contents[i]);
                    if (creation_time < DateTime.Now.Subtract(new TimeSpan(3, 0, 0, 0)))
                    {
                        System.IO.File.Delete(directory_contents[i]);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one file is logged and the loop goes on with the next.
                    A91Logger.Exception("MainWindowViewModel.cs", "DeleteOldResources", ex.Message);
                }
            }
        }

        /// <summary>
        /// A null version means no dialog. Otherwise the UI thread checks the open windows and
        /// shows an update window only if none is open. ShowDialog blocks until the user closes it.
        /// </summary>
        private async Task CheckForUpdate()
        {
            try
            {
                IDesktopVersion desktop_version = await _cyvatiaModel.GetCurrentDesktopVersion();
                if (desktop_version != null)
                {
                    _dispatchHelper.DispatchUIThread(() =>
                    {
                        bool update_window_open = false;
                        foreach (Window w in App.Current.Windows)
                        {
                            if (w is UpdateAvailableWindow)
                            {
                                update_window_open = true;
                                break;
                            }
                        }
                        if (!update_window_open)
                        {
                            UpdateAvailableWindowViewModel m = new UpdateAvailableWindowViewModel(desktop_version, _translationModel);
                            UpdateAvailableWindow uw = new UpdateAvailableWindow();
                            uw.DataContext = m;
                            uw.ShowDialog();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. It passes StartupModel a registration
        /// callback, which returns whether registration succeeded, and a status callback that
        /// receives progress as a JObject.
        /// </summary>
        public async void PerformInitialNavigation()
        {
            IOverviewPageViewModel overview_page = Ioc.Container.GetInstance<IOverviewPageViewModel>();
 
            if (await StartupModel.IsDeviceCodeAuthorized(
                async () =>
                {
                    // Registers with an empty first argument and this client's version, and stores
                    // the returned user id only on success.
                    string client_version = _deviceSettingsModel.GetClientVersion();
                    IStatusResponse<IRegistration> registration_result = await _cyvatiaModel.Register("", client_version);
                    if (registration_result.Success)
                    {
                        _deviceSettingsModel.SetUserId(registration_result.Result.User_Id);
                    }
                    return registration_result.Success;
                },
                async (JObject data) =>
                {
                    overview_page.LoadStatusCallback(data);
                    LoadingPage.Message = (string)data["message"];
                    
                    // The progress bar switches to determinate only when there are unread
                    // messages. Example: count 12 and fetched 5 give maximum 12 and value 5. With
                    // a count of zero the loading page's progress settings are left alone.
                    if ((Int32)data["unread_messages_count"] > 0)
                    {
                        LoadingPage.ProgressMaximum = (Int32)data["unread_messages_count"];
                        LoadingPage.ProgressValue = (Int32)data["unread_messages_fetched"];
                        LoadingPage.ProgressIsIndeterminate = false;
                    }

                    A91Logger.WriteLine(data.ToString());
                }))
            {
                // The overview instance that received the status callbacks is the one initialized
                // and shown.
                overview_page.Initialize();
                _navigationService.PushDesktopPage(overview_page);
            }
            else
            {
                A91Logger.WriteLine("Not registered");

                // When the device is not authorized, the user is sent to the first-opened page
                // instead.
                IFirstOpenedPageViewModel gettingStartedPageViewModel = Ioc.Container.GetInstance<IFirstOpenedPageViewModel>();
                _navigationService.PushPage(gettingStartedPageViewModel);
                A91Logger.WriteLine("Navigating to FirstOpenedPage");
            }
        }
    }
}
