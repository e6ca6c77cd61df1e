/*
 * Drives a small notification window: Configure stores the window, title, description and alert
 * id, and starts a background task that closes the window on the UI thread after 15 seconds.
 * WindowLeftOffset and WindowTopOffset give a position 10 units inside the right and bottom edges
 * of the work area. Selecting the notification looks up the alert when the id is not negative,
 * passes it to the notification center, brings the main window forward and closes the
 * notification.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using System;
using System.Windows;
using System.Windows.Input;
using Util.Dispatcher;
using Util.Logger;
using Util.Ioc;
using Util.MVVM;
using System.Threading.Tasks;
using System.Threading;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class NotificationWindowViewModel : ViewModelBase, INotificationWindowViewModel
    {
        INotificationCenter _notificationCenter;
        IAlertModel _alertModel;
        IDispatchHelper _dispatchHelper;

        private string _notificationTitle;
        private string _notificationDescription;
        private int _alertId;
        /// <summary>
        /// Set by Configure; both the timed close and the selection command close this window, so
        /// Configure must run first.
        /// </summary>
        private NotificationWindow _notificationWindow;
        private int _width = 300;
        private int _height = 100;

        public NotificationWindow NotificationWindow
        {
            get
            {
                return _notificationWindow;
            }
        }

        #region Commands and Bindings

        private RelayCommand _notificationSelectedCommand;
        public ICommand NotificationSelectedCommand
        {
            get
            {
                if (_notificationSelectedCommand == null) _notificationSelectedCommand = new RelayCommand(NotificationSelected_Execute);

                return _notificationSelectedCommand;
            }
        }
        public string NotificationTitle
        {
            get { return _notificationTitle; }
            set
            {
                _notificationTitle = value;
                OnPropertyChanged("NotificationTitle");
            }
        }
        public string NotificationDescription
        {
            get { return _notificationDescription; }
            set
            {
                _notificationDescription = value;
                OnPropertyChanged("NotificationDescription");
            }
        }
        public int AlertId
        {
            get { return _alertId; }
            set
            {
                _alertId = value;
                OnPropertyChanged("AlertId");
            }
        }

        /// <summary>
        /// Fixed at 300 with no setter, so the left offset changes only when the work area does.
        /// </summary>
        public int Width
        {
            get
            {
                return _width;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
            // Also raises WindowTopOffset, because that position is computed from the height.
            set
            {
                _height = value;
                OnPropertyChanged("Height");
                OnPropertyChanged("WindowTopOffset");
            }
        }

        public int WindowLeftOffset
        {
            get
            {
                // Work area width minus window width minus a 10 margin; e.g. a 1920 wide work area
                // gives 1920 - 300 - 10 = 1610. The setter discards any value, so the position
                // always comes from the work area.
                return Convert.ToInt32(SystemParameters.WorkArea.Width) - _width - 10;
            }
            set
            {
            }
        }

        public int WindowTopOffset
        {
            get
            {
                // With the default height 100 and a work area 1040 high, this gives 1040 - 100 -
                // 10 = 930.
                return Convert.ToInt32(SystemParameters.WorkArea.Height) - _height - 10;
            }
            set
            { }
        }

        #endregion

        //Used to build a new notification (text only for now)
        public NotificationWindowViewModel(INotificationCenter notificationCenter, IAlertModel alertModel, ITranslationModel translationModel, IDispatchHelper dispatchHelper) : base(translationModel)
        {
            _notificationCenter = notificationCenter;
            _alertModel = alertModel;
            _dispatchHelper = dispatchHelper;
        }

        #region Public Methods
        //Primary
        public void Configure(NotificationWindow window, string title, string description, int alert_id)
        {
            if (window == null) throw new ArgumentNullException("NotificationWindow window; window is not allowed to be null");

            _notificationWindow = window;
            NotificationTitle = title;
            NotificationDescription = description;
            AlertId = alert_id;

            //Close the current Notification Window predictaibly - 
            var task = Task.Factory.StartNew(() =>
            {
                // Thread.Sleep blocks a thread pool thread for 15 seconds; the close is then
                // dispatched because a window may only be closed on its own UI thread.
                Thread.Sleep(15000);
                _dispatchHelper.DispatchUIThread(() =>
                {
                    // Any exception from Close is discarded, so the timed close never fails
                    // outward.
                    try
                    {
                        _notificationWindow.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            });
        }

        //Secondary
        public void Configure(NotificationWindow window, string title, string description)
        {
            // -1 marks a notification with no alert; NotificationSelected_Execute skips the alert
            // lookup for any negative id.
            Configure(window, title, description, -1);
        }

        //Tertiary
        public void Configure(NotificationWindow window, string title)
        {
            Configure(window, title, "");
        }

        //Used to rebuild a notification window from existing data (want defaults)
        public void Configure(NotificationWindow window)
        {
            // Falls through the chain with the fixed title Alert!, an empty description and alert
            // id -1.
            Configure(window, "Alert!");
        }

        #endregion

        #region Command Implementations

        public void NotificationSelected_Execute(object param)
        {
            MiteRia.Data.Interface.IAlert alert;

            A91Logger.WriteLine("Notification Selected; AlertId=" + this.AlertId, LogMessageOrigin.App);

            // Ids of 0 and above are looked up, while the -1 set by the shorter Configure
            // overloads is not.
            if (this.AlertId > -1)
            {
                // Result blocks the calling thread until GetAlert finishes.
                alert = _alertModel.GetAlert(this.AlertId).Result;
                if (alert != null)
                {
                    _notificationCenter.AlertNotificationSelected(alert);
                }
            }

            // Only the first MainWindow found is raised; setting Topmost on and then off lifts it
            // above other windows without leaving it pinned there.
            foreach (Window wnd in Application.Current.Windows)
            {
                if (wnd is MainWindow)
                {
                    wnd.Topmost = true;
                    wnd.BringIntoView();
                    wnd.Focus();
                    wnd.Topmost = false;
                    break;
                }
            }

            // Invoke runs the close on the application dispatcher's thread and waits for it to
            // finish.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _notificationWindow.Close();
            });
        }

        #endregion
    }
}
