/*
 * Backs the application's main menu bar. It exposes visibility flags and a chat label for the
 * view, plus lazily created commands that open windows, launch external links or a mail draft,
 * shut the application down, or invoke navigation callbacks. The constructor reads initial state
 * from the device settings, the configuration and the agency list, and subscribes to chat and
 * notification events. The handlers update the bound properties, and OnDispose removes the same
 * subscriptions. Windows that should exist only once are looked up by exact type among the
 * application's open windows and brought forward instead of being opened twice.
 */
using System;
using MiteRia.Model;
using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using WindowsDesktop.Windows.ViewModels;
using MiteRia.Model.Interface;
using WindowsDesktop.Controls.ViewModels.Interface;
using WindowsDesktop.Windows.ViewModels.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Data.Interface;
using MiteRia.Data;
using System.Collections.ObjectModel;
using Util.Dispatcher;
using Util.MVVM;
using Util.Ioc;
using WindowsDesktop.Windows;
using MiteRia.ViewModels.Controls.Interface;
using MiteRia.Resources.Interface;
using System.Reflection;
using Util.Logger;
using Util.Configuration;
using MiteRia.ViewModels.Controls;

namespace WindowsDesktop.Controls.ViewModels
{
    public class MenuBarControlViewModel : ViewModelBase, IMenuBarControlViewModel
    {
        private event System.EventHandler<A91EventArgs> _personnelSelectedEvent;

        private event System.EventHandler<A91EventArgs> _overviewSelectedEvent;

        /// <summary>
        /// Navigation callbacks set by whoever hosts the menu. The overview and personnel commands
        /// invoke them with empty event args and do nothing while they are null.
        /// </summary>
        public System.EventHandler<A91EventArgs> PersonnelSelectedEvent { get; set; }

        public System.EventHandler<A91EventArgs> OverviewSelectedEvent { get; set; }

        #region Constructors


        IDeviceSettingsModel _deviceSettingsModel;
        IAgencyModel _agencyModel;
        INotificationCenter _notificationCenter;
        IDispatchHelper _dispatchHelper;
        ITranslationModel _translationModel;
        IChatModel _chatModel;
        ILoggingViewModel _loggingViewModel;

        /// <summary>
        /// All dependencies are injected; the translation model is also handed to the base class.
        /// </summary>
        public MenuBarControlViewModel(IDeviceSettingsModel deviceSettingsModel,
            IAgencyModel agencyModel,
            INotificationCenter notificationCenter,
            IDispatchHelper dispatchHelper,
            ITranslationModel translationModel,
            IChatModel chatModel,
            ILoggingViewModel loggingViewModel) :
            base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _agencyModel = agencyModel;
            _notificationCenter = notificationCenter;
            _dispatchHelper = dispatchHelper;
            _translationModel = translationModel;
            _chatModel = chatModel;
            _loggingViewModel = loggingViewModel;

            // Initial visibility comes from the stored debug mode and the "Beta" configuration
            // entry, which must hold a boolean for the cast to succeed.
            DebugVisible = _deviceSettingsModel.GetDebugMode();
            BetaVisible = (bool)ConfigSettings.Instance["Beta"];

            ObservableCollection<IAgency> agencies = _agencyModel.GetAgencies();

            // Subscribing before the loop means that if SetUnreadMessageCount below raises the
            // unread-count event, this view model already receives it.
            _chatModel.UpdateUnreadCountEvent += UpdateUnreadCount;

            // ChatVisible becomes true if at least one agency has chat enabled and otherwise stays
            // false; each such agency also has its unread count refreshed.
            foreach (IAgency agency in agencies)
            {
                if (agency.ChatEnabled)
                {
                    ChatVisible = true;
                    _chatModel.SetUnreadMessageCount(agency.Id);
                }
            }

            // These two subscriptions, together with the chat model one above, are the three that
            // OnDispose removes.
            _notificationCenter.DebugModeChangedEvent += HandleDebugModeChanged;
            _notificationCenter.UpdateChatEnabledEvent += UpdateChatEnabled;
        }


        #endregion

        #region Instance Fields

        private bool _debugVisible;
        private bool _betaVisible;

        private bool _chatVisible;

        private bool _updateAvailable;
        /// <summary>
        /// Public field backing UpdateVersion; writing it directly skips the change notification.
        /// </summary>
        public string _updateVersion = "";

        /// <summary>
        /// Stays null until set from outside, and UpdateButtonCommand does nothing while it is
        /// null.
        /// </summary>
        private IDesktopVersion _desktopVersion;

        private int _unreadMessageCount;
        /// <summary>
        /// Shown until UnreadMessageCount is first set; from then on that setter rebuilds it from
        /// the translated chat label.
        /// </summary>
        private string _chatLabel = "Chat";

        #endregion

        #region Public Properties

        /// <summary>
        /// Each bound property below raises its change notification on every set, even when the
        /// value is unchanged.
        /// </summary>
        public bool DebugVisible
        {
            get { return _debugVisible; }
            set
            {
                _debugVisible = value;

                OnPropertyChanged("DebugVisible");
            }
        }

        public bool BetaVisible
        {
            get { return _betaVisible; }
            set
            {
                _betaVisible = value;

                OnPropertyChanged("BetaVisible");
            }
        }

        public bool ChatVisible
        {
            get { return _chatVisible; }
            set
            {
                _chatVisible = value;

                OnPropertyChanged("ChatVisible");
            }
        }

        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
            set
            {
                _updateAvailable = value;

                OnPropertyChanged("UpdateAvailable");
            }
        }

        public string UpdateVersion
        {
            get { return _updateVersion; }
            set
            {
                _updateVersion = value;
                OnPropertyChanged("UpdateVersion");
            }
        }

        public IDesktopVersion DesktopVersion
        {
            get { return _desktopVersion; }
            set
            {
                _desktopVersion = value;

                OnPropertyChanged("DesktopVersion");
            }
        }

        /// <summary>
        /// The setter also rewrites ChatLabel: a count of 0 gives the plain translated label, and a
        /// count of 3 gives that label followed by " (3)". ChatLabel's notification fires before
        /// this property's own.
        /// </summary>
        public int UnreadMessageCount
        {
            get
            {
                return _unreadMessageCount;
            }

            set
            {
                _unreadMessageCount = value;

                if (_unreadMessageCount == 0)
                {
                    ChatLabel = TM["ACTION_CHAT"].ToString();
                }
                else
                {
                    ChatLabel = TM["ACTION_CHAT"] + " (" + _unreadMessageCount + ")";
                }

                OnPropertyChanged("UnreadMessageCount");
            }
        }

        public string ChatLabel
        {
            get
            {
                return _chatLabel;
            }
            set
            {
                _chatLabel = value;

                OnPropertyChanged("ChatLabel");
            }
        }
        #endregion

        #region RelayCommands

        /// <summary>
        /// Every command below follows the same pattern: it is created on first access and cached,
        /// so each binding sees a single instance.
        /// </summary>
        private RelayCommand _updateButtonCommand;
        public RelayCommand UpdateButtonCommand
        {
            get
            {
                if (_updateButtonCommand == null)
                {
                    _updateButtonCommand = new RelayCommand(
                        param => this.UpdateButtonCommand_Execute(param));
                }

                return _updateButtonCommand;
            }
        }

        private RelayCommand _createAlertCommand;
        /// <summary>
        /// Can execute only while some agency has SendAlerts set; with no agencies it stays
        /// disabled.
        /// </summary>
        public RelayCommand CreateAlertCommand
        {
            get
            {
                if (_createAlertCommand == null)
                {
                    _createAlertCommand = new RelayCommand(
                        param => this.CreateAlertCommand_Execute(param),
                        param => this.CreateAlertCommand_CanExecute(param));
                }

                return _createAlertCommand;
            }
        }

        private RelayCommand _settingsCommand;
        public RelayCommand SettingsCommand
        {
            get
            {
                if (_settingsCommand == null)
                {
                    _settingsCommand = new RelayCommand(
                        param => this.SettingsCommand_Execute(param));
                }

                return _settingsCommand;
            }
        }

        private RelayCommand _exitCommand;
        public RelayCommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new RelayCommand(
                        param => this.ExitCommand_Execute(param));
                }

                return _exitCommand;
            }
        }

        private RelayCommand _overviewCommand;
        public RelayCommand OverviewCommand
        {
            get
            {
                if (_overviewCommand == null)
                {
                    _overviewCommand = new RelayCommand(
                        param => this.OverviewCommand_Execute(param));
                }

                return _overviewCommand;
            }
        }

        private RelayCommand _personnelCommand;
        public RelayCommand PersonnelCommand
        {
            get
            {
                if (_personnelCommand == null)
                {
                    _personnelCommand = new RelayCommand(
                        param => this.PersonnelCommand_Execute(param));
                }

                return _personnelCommand;
            }
        }

        private RelayCommand _documentationCommand;
        public RelayCommand DocumentationCommand
        {
            get
            {
                if (_documentationCommand == null)
                {
                    _documentationCommand = new RelayCommand(
                        param => this.DocumentationCommand_Execute(param));
                }

                return _documentationCommand;
            }
        }

        private RelayCommand _forumCommand;
        public RelayCommand ForumCommand
        {
            get
            {
                if (_forumCommand == null)
                {
                    _forumCommand = new RelayCommand(
                        param => this.ForumCommand_Execute(param));
                }

                return _forumCommand;
            }
        }

        private RelayCommand _cyvatiaCommand;
        public RelayCommand CyvatiaCommand
        {
            get
            {
                if (_cyvatiaCommand == null)
                {
                    _cyvatiaCommand = new RelayCommand(
                        param => this.CyvatiaCommand_Execute(param));
                }

                return _cyvatiaCommand;
            }
        }

        private RelayCommand _aboutCommand;
        public RelayCommand AboutCommand
        {
            get
            {
                if (_aboutCommand == null)
                {
                    _aboutCommand = new RelayCommand(
                        param => this.AboutCommand_Execute(param));
                }

                return _aboutCommand;
            }
        }


        private RelayCommand _loggingCommand;
        public RelayCommand LoggingCommand
        {
            get
            {
                if (_loggingCommand == null)
                {
                    _loggingCommand = new RelayCommand(
                        param => this.LoggingCommand_Execute(param));
                }

                return _loggingCommand;
            }
        }


        private RelayCommand _chatCommand;
        public RelayCommand ChatCommand
        {
            get
            {
                if (_chatCommand == null)
                {
                    _chatCommand = new RelayCommand(
                        param => this.ChatCommand_Execute(param));
                }

                return _chatCommand;
            }
        }


        private RelayCommand _betaFeedbackCommand;
        public RelayCommand BetaFeedbackCommand
        {
            get
            {
                if (_betaFeedbackCommand == null)
                {
                    _betaFeedbackCommand = new RelayCommand(
                        param => this.BetaFeedbackCommand_Execute(param));
                }

                return _betaFeedbackCommand;
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Composes a mail draft through the system's mailto handler. The subject and a body
        /// carrying the assembly version, prefixed "BETA - " when the Beta configuration flag is
        /// set, are escaped with Uri.EscapeDataString so spaces and line breaks survive inside the
        /// URI.
        /// </summary>
        private void BetaFeedbackCommand_Execute(object parameter)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            string subject = "BETA USER FEEDBACK: Cyvatia PC App";

            string message = "\n\n\n============================================\n";
            message += "PC App Version " + ((bool)ConfigSettings.Instance["Beta"] ? "BETA - " : "") + version;
            message += "\n============================================\n";

            Process process = new Process
            {
                StartInfo =
                {
                    FileName = "mailto:windowsbeta@vendor.example?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(message)
                }
            };

            process.Start();
        }

        /// <summary>
        /// The window work is posted to the UI thread. A new chat window gets a view model resolved
        /// from the container each time it is opened, while an already open one is restored and
        /// activated.
        /// </summary>
        private void ChatCommand_Execute(object parameter)
        {
            _dispatchHelper.DispatchUIThread(() =>
            {
                if (!IsWindowOpen(typeof(ChatWindow)))
                {
                    IAgencyChatControlViewModel agencyChatControlModel = Ioc.Container.GetInstance<IAgencyChatControlViewModel>();

                    ChatWindow chatWindow = new ChatWindow()
                    {
                        DataContext = agencyChatControlModel
                    };

                    chatWindow.Show();
                }
                else
                {
                    BringWindowToFront(typeof(ChatWindow));
                }
            });
        }

        /// <summary>
        /// Unlike chat, every logging window opened here is given the same injected logging view
        /// model instance.
        /// </summary>
        private void LoggingCommand_Execute(object parameter)
        {
            _dispatchHelper.DispatchUIThread(() =>
            {
                if (!IsWindowOpen(typeof(LoggingWindow)))
                {
                    LoggingWindow loggingWindow = new LoggingWindow()
                    {
                        DataContext = _loggingViewModel
                    };

                    loggingWindow.Show();
                }
                else
                {
                    BringWindowToFront(typeof(LoggingWindow));
                }
            });
        }


        /// <summary>
        /// Each opening starts from a new empty Alert passed to Configure. The window is modal, so
        /// ShowDialog blocks until it closes.
        /// </summary>
        private void CreateAlertCommand_Execute(object parameter)
        {
            _dispatchHelper.DispatchUIThread(() =>
            {
                if (!IsWindowOpen(typeof(CreateAlertWindow)))
                {
                    IAlert alert = new Alert();

                    ICreateAlertWindowViewModel createAlertWindowModel = Ioc.Container.GetInstance<ICreateAlertWindowViewModel>();
                    createAlertWindowModel.Configure(alert);

                    CreateAlertWindow createAlertWindow = new CreateAlertWindow()
                    {
                        DataContext = createAlertWindowModel
                    };

                    createAlertWindow.ShowDialog();
                }
                else
                {
                    BringWindowToFront(typeof(CreateAlertWindow));
                }
            });
        }

        /// <summary>
        /// Stops at the first agency with SendAlerts set; the agency list is fetched again on every
        /// evaluation.
        /// </summary>
        private bool CreateAlertCommand_CanExecute(object parameter)
        {
            ObservableCollection<IAgency> agencies = _agencyModel.GetAgencies();

            bool sendAlerts = false;

            foreach (IAgency agency in agencies)
            {
                if (agency.SendAlerts)
                {
                    sendAlerts = true;
                    break;
                }
            }

            return sendAlerts;
        }

        /// <summary>
        /// Opens a modal settings window with a container-resolved view model; unlike the chat and
        /// logging commands, no open-window check is made here.
        /// </summary>
        private void SettingsCommand_Execute(object parameter)
        {
            ISettingsWindowViewModel settingsWindowModel = Ioc.Container.GetInstance<ISettingsWindowViewModel>();

            SettingsWindow settingsWindow = new SettingsWindow()
            {
                DataContext = settingsWindowModel
            };

            settingsWindow.ShowDialog();
        }

        private void ExitCommand_Execute(object parameter)
        {
            // Ends the whole WPF application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Forwards to the host through the OverviewSelectedEvent callback; the command parameter
        /// is ignored.
        /// </summary>
        private void OverviewCommand_Execute(object parameter)
        {
            if (OverviewSelectedEvent != null)
            {
                A91EventArgs e = new A91EventArgs();

                OverviewSelectedEvent(this, e);
            }
        }

        /// <summary>
        /// Same pattern as the overview command, for the personnel view.
        /// </summary>
        private void PersonnelCommand_Execute(object parameter)
        {
            if (PersonnelSelectedEvent != null)
            {
                A91EventArgs e = new A91EventArgs();

                PersonnelSelectedEvent(this, e);
            }
        }

        /// <summary>
        /// Opens the address with the shell's default handler; this and the next two commands
        /// differ only in the address.
        /// </summary>
        private void DocumentationCommand_Execute(object parameter)
        {
            Process.Start("http://wiki.vendor.example");
        }

        private void ForumCommand_Execute(object parameter)
        {
            Process.Start("http://community.vendor.example");
        }

        private void CyvatiaCommand_Execute(object parameter)
        {
            Process.Start("https://www.vendor.example");
        }

        /// <summary>
        /// Builds its view model directly rather than resolving it from the container.
        /// </summary>
        private void AboutCommand_Execute(object parameter)
        {
            AboutWindowViewModel aboutWindowModel = new AboutWindowViewModel(_translationModel);

            AboutWindow aboutWindow = new AboutWindow()
            {
                DataContext = aboutWindowModel
            };

            aboutWindow.ShowDialog();
        }


        /// <summary>
        /// Does nothing without a DesktopVersion. If an update window is already open, nothing
        /// happens either; unlike chat and logging, it is not brought to the front.
        /// </summary>
        private void UpdateButtonCommand_Execute(object param)
        {
            if (DesktopVersion != null)
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    if (!IsWindowOpen(typeof(UpdateAvailableWindow)))
                    {
                        UpdateAvailableWindowViewModel updateWindowModel = new UpdateAvailableWindowViewModel(DesktopVersion,_translationModel);

                        UpdateAvailableWindow updateWindow = new UpdateAvailableWindow()
                        {
                            DataContext = updateWindowModel
                        };

                        updateWindow.ShowDialog();
                    }
                });
            }
        }

        /// <summary>
        /// Compares exact runtime types, so a window of a type derived from windowType does not
        /// count as open. Callers run it inside DispatchUIThread, where the application's window
        /// collection can be read.
        /// </summary>
        private bool IsWindowOpen(Type windowType)
        {
            bool found = false;

            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType().Equals(windowType))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Acts only on the first window of the exact type. A minimized one is set back to Normal
        /// before Activate so that it becomes visible.
        /// </summary>
        private void BringWindowToFront(Type windowType)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType().Equals(windowType))
                {
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    window.Activate();
                    break;
                }
            }
        }


        #endregion

        #region Notification Handlers

        /// <summary>
        /// Payloads of any other type are ignored, leaving the flag unchanged.
        /// </summary>
        public void HandleDebugModeChanged(Object sender, A91EventArgs e)
        {
            if (e.Value is bool)
            {
                DebugVisible = (bool)e.Value;
            }
        }

        /// <summary>
        /// Lets a change to agency chat settings show or hide the chat entry after startup;
        /// non-boolean payloads are ignored.
        /// </summary>
        public void UpdateChatEnabled(object sender, A91EventArgs e)
        {
            if (e.Value is bool)
            {
                ChatVisible = (bool)e.Value;
            }
        }

        /// <summary>
        /// The count is applied on the UI thread because its setter also updates ChatLabel, and
        /// both raise property changes for the view.
        /// </summary>
        public void UpdateUnreadCount(object sender, A91EventArgs e)
        {
            if (e.Value is int)
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    UnreadMessageCount = (int)e.Value;
                });
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Removes the three subscriptions made in the constructor; without this, the models'
        /// events would keep references to this view model after it is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            _notificationCenter.DebugModeChangedEvent -= HandleDebugModeChanged;
            _notificationCenter.UpdateChatEnabledEvent -= UpdateChatEnabled;
            _chatModel.UpdateUnreadCountEvent -= UpdateUnreadCount;
        }

        #endregion
    }
}
