/*
 * Backs the main overview page by wiring the left sidebar, map and right sidebar view models
 * together through their events, so that a selection in one (an alert, agency, map marker or
 * resource) reconfigures or reveals another. The constructor only stores dependencies. Initialize
 * must then be called to centre the map on the first agency, hook the connection-status and
 * alert-detail events, log an opening event and start three thread-pool timers that check for
 * updates, refresh volatile data and refresh the user id. LoadStatusCallback drives the loading
 * overlay from JSON progress reports, and the update command opens at most one modal update window
 * on the UI thread.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.ViewModels.Controls.Interface;
using MiteRia.Resources.Interface;
using Util.Configuration;
using Util.Dispatcher;
using Util.Ioc;
using Util.Logger;
using Util.MVVM;
using WindowsDesktop.Controls.ViewModels.Interface;
using WindowsDesktop.Helpers;
using WindowsDesktop.Pages.ViewModels.Interface;
using WindowsDesktop.Windows;
using WindowsDesktop.Windows.ViewModels;
using WindowsDesktop.Windows.ViewModels.Interface;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using XMPP.Data;

namespace WindowsDesktop.Pages.ViewModels
{
    public class OverviewPageViewModel : ViewModelBase , IOverviewPageViewModel
    {
        private IAgencyModel _agencyModel;
        private IRightSidebarControlViewModel _rightSidebar;
        private IResourceImageControlViewModel _imageControl;
        private IMenuBarControlViewModel _menuBarControlViewModel;
        private ICyvatiaModel _cyvatiaModel;
        private IDispatchHelper _dispatchHelper;
        private INotificationCenter _notificationCenter;
        private ITranslationModel _translationModel;


        private object _mapView;

        private bool _rightSidebarVisible = false;
        private bool _downloadResourceVisible = false;
        private bool _imageVisible = false;
        public string _updateVersion = "";
        private double _zoomLevel;
        private ILeftSidebarControlViewModel _leftSidebarControlViewModel;
        private IA91MapControlViewModel _a91MapControlViewModel;
        private bool _updateAvailable = false;
        /// <summary>
        /// Set only when an update check returns a version; the update command does nothing while
        /// this is still null.
        /// </summary>
        private IDesktopVersion _desktopVersion;
        private string _loadMessage = "";
        private ConnectionStatus _xmppConnectionStatus = ConnectionStatus.Disconnected;
        /// <summary>
        /// The loading overlay starts visible with an indeterminate bar on a 0–100 scale until
        /// LoadStatusCallback reports real progress.
        /// </summary>
        private double _loadProgressMaximum = 100;
        private bool _loadProgressIsIndeterminate = true;
        private bool _loadingVisible = true;
        private double _loadProgressValue = 0;


        /// <summary>
        /// The view model for the overview page.
        /// </summary>
        public OverviewPageViewModel(IAgencyModel agencyModel, ICyvatiaModel cyvatiaModel, IDispatchHelper dispatchHelper, IA91MapControlViewModel cyvatiaMapControlViewModel, ILeftSidebarControlViewModel leftSidebarControlViewModel, IRightSidebarControlViewModel rightSidebarControlViewModel, INotificationCenter notificationCenter, ITranslationModel translationModel) : base(translationModel)
        {
            // The base constructor has already run with translationModel, so TM can supply the
            // loading text before any dependency is stored.
            LoadMessage = TM["LOADING"];
            _agencyModel = agencyModel;
            _cyvatiaModel = cyvatiaModel;
            _dispatchHelper = dispatchHelper;
            _notificationCenter = notificationCenter;
            _translationModel = translationModel;

            // Order matters: the RightSidebar setter reads
            // A91MapControlViewModel.LocationMarker_EditMarker, so the map view model must be
            // assigned first or that setter would dereference null.
            A91MapControlViewModel = cyvatiaMapControlViewModel;
            LeftSidebarControlViewModel = leftSidebarControlViewModel;
            RightSidebar = rightSidebarControlViewModel;
        }

        /// <summary>
        /// Initialize the overview page.
        /// </summary>
        public void Initialize()
        {
            // The left sidebar is initialised before agencies are read and before its alert-detail
            // events are subscribed below.
            LeftSidebarControlViewModel.Initialize();
                
            ObservableCollection<IAgency> agencies = _agencyModel.GetAgencies();

            // With an empty agency list, the map's agency and centre are left untouched.
            if (agencies.Count > 0)
            {
                A91MapControlViewModel.Agency = agencies[0];
                A91MapControlViewModel.Center = agencies[0].Coordinate;
            }

            _notificationCenter.XmppConnectionStatusChangedEvent += HandleXmppConnectionStatusChanged;
            LeftSidebarControlViewModel.AlertDetails_DirectionsButtonPressedEvent += AlertDetails_DirectionsButtonClicked;
            LeftSidebarControlViewModel.AlertDetails_MapsAppButtonPressedEvent += AlertDetails_MapsAppButtonClicked;

            _cyvatiaModel.SendMixpanelEvent("ActiveAlert Application Opened", null, Origins.Device);

            // All three timers run their callbacks on thread-pool threads, independently of each
            // other.
            StartPeriodicUpdateCheck();
            StartPeriodicGetVolatileData();
            StartPeriodicGetUserId();
        }
        

        #region Variable getters and setters
        /// <summary>
        /// Each setter in this region stores the value and raises PropertyChanged with a string
        /// that must match the property name exactly, or bindings stop updating.
        /// </summary>
        public object MapView
        {
            get   
            {
                return _mapView;
            }
            set
            {
                _mapView = value;
                OnPropertyChanged("MapView");
            }
        }

        public double ZoomLevel
        {
            get
            {
                return _zoomLevel;
            }
            set
            {
                _zoomLevel = value;
                OnPropertyChanged("ZoomLevel");
            }
        }

        public ILeftSidebarControlViewModel LeftSidebarControlViewModel
        {
            get
            {
                return _leftSidebarControlViewModel;
            }
            set
            {
                _leftSidebarControlViewModel = value;
                // Subscribing in the setter rather than in the constructor means whichever
                // instance is assigned gets the edit, alert-selection and agency-selection
                // handlers.
                _leftSidebarControlViewModel.AlertDetails_EditAlertRequestEvent += AlertDetails_EditAlertRequest;
                _leftSidebarControlViewModel.HandleAlertSelectedEvent += HandleAlertSelected;
                _leftSidebarControlViewModel.HandleAgencySelectedEvent += HandleAgencySelected;
                
                OnPropertyChanged("LeftSidebarControlViewModel");
            }
        }

        public IA91MapControlViewModel A91MapControlViewModel
        {
            get
            {
                return _a91MapControlViewModel;
            }
            set
            {
                _a91MapControlViewModel = value;
                // Marker selections on the map open the location's resources in the right sidebar
                // through Map_LocationMarkerSelected.
                _a91MapControlViewModel.LocationMarkerSelected += Map_LocationMarkerSelected;
                OnPropertyChanged("A91MapControlViewModel");
            }
        }

        public IMenuBarControlViewModel MenuBarControlViewModel
        {
            get
            {
                // Created lazily from the container on first read, and the overview and personnel
                // menu events are wired only at that moment, so later reads return the same wired
                // instance.
                if (_menuBarControlViewModel == null)
                {
                    _menuBarControlViewModel = Ioc.Container.GetInstance<IMenuBarControlViewModel>();
                    _menuBarControlViewModel.OverviewSelectedEvent += HandleOverviewSelected;
                    _menuBarControlViewModel.PersonnelSelectedEvent += HandlePersonnelSelected;
                }

                return _menuBarControlViewModel;
            }
        }
        public IRightSidebarControlViewModel RightSidebar
        {
            get
            {
                return _rightSidebar;
            }
            set
            {
                _rightSidebar = value;
                // These are assignments, not event subscriptions, so they replace any handlers
                // previously set on the sidebar.
                _rightSidebar.ResourceSelected = ResourceDetails_ResourceSelected;
                _rightSidebar.EditMarkerEvent = A91MapControlViewModel.LocationMarker_EditMarker;
                OnPropertyChanged("RightSidebar");
            }
        }
        public System.Windows.Visibility DownloadResourceVisible
        {
            get
            {
                if (_downloadResourceVisible)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            set
            {
                // Any value other than Visible, including Hidden, is stored as false and is read
                // back as Collapsed.
                if (value == System.Windows.Visibility.Visible)
                    _downloadResourceVisible = true;
                else
                    _downloadResourceVisible = false;

                OnPropertyChanged("DownloadResourceVisible");
            }
        }
        public IResourceImageControlViewModel ImageControl
        {
            get
            {
                return _imageControl;
            }
            set
            {
                _imageControl = value;
                // Each newly assigned image viewer is wired so that closing it hides the image
                // area.
                _imageControl.ViewClosed += ImageControl_ViewClosed;
                OnPropertyChanged("ImageControl");
            }
        }
        public bool RightSidebarVisible
        {
            get
            {
                return _rightSidebarVisible;
            }
            set
            {
                _rightSidebarVisible = value;
                OnPropertyChanged("RightSidebarVisible");
            }
        }
        public bool ImageVisible
        {
            get
            {
                return _imageVisible;
            }
            set
            {
                _imageVisible = value;
                OnPropertyChanged("ImageVisible");
            }
        }
        public bool UpdateAvailable
        {
            get
            {
                return _updateAvailable;
            }
            set
            {
                _updateAvailable = value;
                OnPropertyChanged("UpdateAvailable");
            }
        }

        public string UpdateVersion
        {
            get
            {
                return _updateVersion;
            }
            set
            {
                _updateVersion = value;
                OnPropertyChanged("UpdateVersion");
            }
        }

        public ConnectionStatus XmppConnectionStatus
        {
            get
            {
                return _xmppConnectionStatus;
            }
            set
            {
                _xmppConnectionStatus = value;
                OnPropertyChanged("XmppConnectionStatus");
            }
        }

        public string LoadMessage
        {
            get
            {
                return _loadMessage;
            }
            set
            {
                _loadMessage = value;
                OnPropertyChanged("LoadMessage");
            }
        }

        public double LoadProgressMaximum
        {
            get
            {
                return _loadProgressMaximum;
            }
            set
            {
                _loadProgressMaximum = value;
                OnPropertyChanged("LoadProgressMaximum");
            }
        }

        public double LoadProgressValue
        {
            get
            {
                return _loadProgressValue;
            }
            set
            {
                _loadProgressValue = value;
                OnPropertyChanged("LoadProgressValue");
            }
        }

        public bool LoadProgressIsIndeterminate
        {
            get
            {
                return _loadProgressIsIndeterminate;
            }
            set
            {
                _loadProgressIsIndeterminate = value;
                OnPropertyChanged("LoadProgressIsIndeterminate");
            }
        }

        public bool LoadingVisible
        {
            get
            {
                return _loadingVisible;
            }
            set
            {
                _loadingVisible = value;
                OnPropertyChanged("LoadingVisible");
            }
        }

        #endregion

        #region Update methods
        /// <summary>
        /// The timers are kept in fields so they stay referenced, because a System.Threading.Timer
        /// with no remaining reference can be collected and stop firing.
        /// </summary>
        private AutoResetEvent _updateAutoEvent;
        private Timer _updateTimer;
        private Timer _getVolatileDataTimer;
        private Timer _getUserIdTimer;

        private void StartPeriodicUpdateCheck()
        {
            _updateAutoEvent = new AutoResetEvent(false);
            // A due time of 0 runs the first check immediately, then it repeats every 1,800,000 ms
            // (30 × 60 × 1000).
            _updateTimer = new Timer(CheckForUpdate, _updateAutoEvent, 0, 1800000); // 30 minutes
        }

        private void StartPeriodicGetVolatileData()
        {
            // 600 × 1000 = 600,000 ms is used as both due time and period, so the first refresh
            // happens ten minutes after Initialize, not at once.
            int tenMinuteInterval = 600 * 1000;
            _getVolatileDataTimer = new Timer(GetVolatileData, null, tenMinuteInterval, tenMinuteInterval); //10 minutes
        }

        private void GetVolatileData(object stateInfo)
        {
            _cyvatiaModel.GetVolatileData(null, false);
    }

        private void StartPeriodicGetUserId()
        {
            // 24 × 3600 × 1000 = 86,400,000 ms, well inside int range; as with volatile data, the
            // first call waits a full day.
            int oneDayInterval = 24 * 3600 * 1000;
            _getUserIdTimer = new Timer(GetUserId, null, oneDayInterval, oneDayInterval); //one day
        }

        private void GetUserId(object stateInfo)
        {
            _cyvatiaModel.GetUserId();
        }

        private void CheckForUpdate(Object stateInfo)
        {
            A91Logger.WriteLine("Begin periodic update check", LogMessageOrigin.UI);
            // Any exception from the lookup or the casts ends this check without changing state,
            // and the timer simply fires again 30 minutes later.
            try
            {
                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
                // .Result blocks this timer thread until the version lookup completes; a null
                // result leaves all update state as it was.
                IDesktopVersion desktopVersion = _cyvatiaModel.GetCurrentDesktopVersion().Result;
                if (desktopVersion != null)
                {
                    UpdateAvailable = true;
                    // The suffix comes from the Beta config entry: a Version of "2.3" with Beta
                    // true gives "2.3 BETA". The cast throws if the entry is missing or not a
                    // bool.
                    UpdateVersion = desktopVersion.Version + ((bool)ConfigSettings.Instance["Beta"] ? " BETA" : "");
                    _desktopVersion = desktopVersion;
                    // The menu bar is given the same three values so its own update display
                    // matches this page.
                    MenuBarControlViewModel.UpdateAvailable = UpdateAvailable;
                    MenuBarControlViewModel.UpdateVersion = UpdateVersion;
                    MenuBarControlViewModel.DesktopVersion = _desktopVersion;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Relay commands
        private RelayCommand _updateButtonCommand;

        public RelayCommand UpdateButtonCommand
        {
            get
            {
                // The command is created once on first read and reused afterwards.
                if (_updateButtonCommand == null)
                {
                    _updateButtonCommand = new RelayCommand((p) => UpdateButtonCommand_Execute(p));
                }

                return _updateButtonCommand;
            }
        }

        private void UpdateButtonCommand_Execute(object param)
        {
            // Nothing happens until an update check has stored a version.
            if (_desktopVersion != null)
            {
                // Creating windows and scanning Application.Current.Windows must happen on the UI
                // thread, so the work is handed to the dispatch helper.
                _dispatchHelper.DispatchUIThread(new Action(() =>
                {
                    bool createUpdateWindow = true;
                    // Scanning the open windows keeps at most one update window open; a repeated
                    // press while one is showing does nothing.
                    foreach (Window w in Application.Current.Windows)
                    {
                        if (w is UpdateAvailableWindow)
                        {
                            createUpdateWindow = false;
                            break;
                        }
                    }

                    if (createUpdateWindow)
                    {
                        UpdateAvailableWindowViewModel vm = new UpdateAvailableWindowViewModel(_desktopVersion, _translationModel);
                        UpdateAvailableWindow w = new UpdateAvailableWindow() { DataContext = vm };
                        // ShowDialog is modal and blocks the dispatched action until the user
                        // closes the window.
                        w.ShowDialog();
                    }

                }), null);
            }
        }
        #endregion

        #region Callbacks
        public async Task LoadStatusCallback(JObject data)
        {
            // Expects a JSON object with "complete" and "message"; the casts throw if either key
            // is missing or of the wrong type.
            bool complete = (bool)data["complete"];
            LoadMessage = (String)data["message"];

            if (!complete)
            {
                LoadingVisible = true;

                // The count is only compared while loading is incomplete. For example, a count of
                // 40 with 10 fetched gives a determinate bar at 10 of 40, while a count of 0
                // switches to an indeterminate bar and leaves the previous maximum and value
                // alone.
                if ((int)data["unread_messages_count"] > 0)
                {
                    LoadProgressMaximum = (double)data["unread_messages_count"];
                    LoadProgressValue = (double)data["unread_messages_fetched"];
                    LoadProgressIsIndeterminate = false;
                }
                else
                {
                    LoadProgressIsIndeterminate = true;
                }
            }
            else
            {
                // On completion the overlay is hidden, but the progress values keep their last
                // settings.
                LoadingVisible = false;
            }
        }

        private void Map_LocationMarkerSelected(object sender, A91EventArgs e)
        {
            if (e != null && e.MarkerLocation != null) {

                // A fresh location-resources view model is resolved from the container and
                // configured for each marker, replacing whatever details the sidebar showed
                // before.
                RightSidebar.ResourceDetails = Ioc.Container.GetInstance<ILocationResourcesControlViewModel>();

                RightSidebar.ResourceDetails.Configure(e.MarkerLocation);

                RightSidebarVisible = true;
                RightSidebar.ResourcesVisible = true;
            }
        }

        private void AlertDetails_EditAlertRequest(object sender, A91EventArgs e)
        {
            // Each edit request builds a new alert window and view model; ShowDialog blocks until
            // that window closes.
            ICreateAlertWindowViewModel vm = Ioc.Container.GetInstance<ICreateAlertWindowViewModel>();
            vm.Configure(e.Alert);
            CreateAlertWindow w = new CreateAlertWindow() { DataContext = vm };
            w.ShowDialog();
        }

        private void DownloadResourceControl_ViewClosed(object sender, A91EventArgs e)
        {
            // Closing the download view hands the space back to the right sidebar.
            DownloadResourceVisible = Visibility.Collapsed;
            RightSidebarVisible = true;
        }

        private void ImageControl_ViewClosed(object sender, A91EventArgs e)
        {
            ImageVisible = false;
        }

        private void AlertDetails_DirectionsButtonClicked(object sender, A91EventArgs e)
        {
            // Both flags are set so the directions panel shows even if the sidebar was hidden.
            RightSidebarVisible = true;
            RightSidebar.DirectionsVisible = true;
        }

        private void AlertDetails_MapsAppButtonClicked(object sender, A91EventArgs e)
        {
            String mapsUri = "bingmaps:?q=";

            // Coordinates are used only when both are non-zero. For example, 47.61 and -122.33
            // give q=47.61,-122.33 with dots even under locales that use decimal commas, while a
            // zero on either axis falls back to an "address city, state" query.
            if (e.Alert.Latitude != 0 && e.Alert.Longitude != 0)
            {
                mapsUri = mapsUri + e.Alert.Latitude.ToString(CultureInfo.InvariantCulture) + "," + e.Alert.Longitude.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                mapsUri = mapsUri + e.Alert.Address + " " + e.Alert.City + ", " + e.Alert.State;
            }

            UriBuilder uriBuilder = new UriBuilder(mapsUri);

            // The built URI string is used directly as the process file name.
            Process process = new Process();
            process.StartInfo.FileName = uriBuilder.ToString();
            process.Start();

        }

        private void ResourceDetails_ResourceSelected(object sender, A91EventArgs e)
        {
            if (e != null && e.Resource != null)
            {
                // Lowercasing makes the match case-insensitive, so "JPG" matches "jpg". The list
                // has no leading dots, so Extension is expected without one, and any non-image
                // type is ignored here.
                string fileExtension = e.Resource.Extension.ToLower();
                if (fileExtension == "jpg" || fileExtension == "jpeg" || fileExtension == "png" || fileExtension == "gif" || fileExtension == "bmp" || fileExtension == "tiff")
                {
                    // A new image viewer is resolved for each selection; the ImageControl setter
                    // wires its close event before it is configured and shown.
                    ImageControl = Ioc.Container.GetInstance<IResourceImageControlViewModel>();
                    ImageControl.Configure(e.Resource);
                                 
                    ImageVisible = true;
                }

            }
        }

        private void HandleAlertSelected(object sender, A91EventArgs e)
        {
            // An alert selection updates three places together: the map's alert, the left
            // sidebar's detail view and the directions panel.
            A91MapControlViewModel.Alert = e.Alert;
            LeftSidebarControlViewModel.MakeAlertDetailsVisible();
            RightSidebar.Directions.Configure(e.Alert);
        }

        private void HandleAgencySelected(object sender, A91EventArgs e)
        {
            if (e.Agency != null)
            {
                // Unlike the maps-app handler, one non-zero axis is enough here; an agency at
                // exactly 0,0 leaves the map where it is.
                if (e.Agency.Latitude != 0 || e.Agency.Longitude != 0)
                {
                    A91MapControlViewModel.Agency = e.Agency;
                    A91MapControlViewModel.Center = e.Agency.Coordinate;
                }
            }
        }

        private void HandlePersonnelSelected(object sender, A91EventArgs e)
        {
            // Switching to personnel hides the resource list and any open image before the left
            // sidebar shows assignments.
            RightSidebar.ResourcesVisible = false;
            ImageVisible = false;
            LeftSidebarControlViewModel.MakeAssignmentsVisible();
        }

        private void HandleOverviewSelected(object sender, A91EventArgs e)
        {
            // The overview tab resets the same panels as the personnel tab, then shows alerts
            // instead of assignments.
            RightSidebar.ResourcesVisible = false;
            ImageVisible = false;
            LeftSidebarControlViewModel.MakeAlertsVisible();
        }

        private void HandleXmppConnectionStatusChanged(object sender,A91EventArgs e)
        {
            // The notification centre's status is copied into a bindable property so the view can
            // show the connection state.
            XmppConnectionStatus = e.XmppConnectionStatus;
        }
        #endregion
    }
}
