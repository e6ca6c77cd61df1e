/*
 * State and commands for the map's right-click menu. A91MapControl sets Coordinate from the click
 * point and calls UpdateNearestMarkers, which asks the model for locations near it and replaces
 * NearestMarkers. Each command does one of three things: raises one of the handler properties with
 * an A91EventArgs carrying the coordinate, alert or marker; calls the notification center; or
 * opens the create-alert dialog on the UI thread. Derived values such as the marker count, ruler
 * text and style flags have no fields and are notified from their source setters. Each command is
 * created on first access and cached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using Util.Dispatcher;
using Util.Extensions;
using Util.Ioc;
using Util.MVVM;
using WindowsDesktop.Controls.ViewModels.Interface;
using WindowsDesktop.Windows;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Controls.ViewModels
{
    /// <summary>
    /// View model of the map's context menu (right click on the map).
    /// </summary>
    public class A91MapContextMenuControlViewModel : ViewModelBase, IA91MapContextMenuControlViewModel
    {
        /// <summary>
        /// Injected services: the model answers location lookups, the notification center handles
        /// new locations and map type, and the dispatch helper reaches the UI thread.
        /// </summary>
        private ICyvatiaModel _cyvatiaModel;
        private INotificationCenter _notificationCenter;
        private IDispatchHelper _dispatchHelper;

        private IAlert _alert;
        private ICyvatiaCoordinate _coordinate;
        private bool _createAlertsVisible;
        private bool _editAlertsVisible;
        private bool _nearestMarkersVisible;
        /// <summary>
        /// Starts empty, not null, so the count reads 0 before the first lookup.
        /// </summary>
        private ObservableCollection<IMarkerLocation> _nearestMarkers = new ObservableCollection<IMarkerLocation>();
        private bool _loadingNearestMarkers;
        private bool _editLocationsVisible;
        private bool _inRulerMode;
        private CyvatiaMapStyle _mapStyle;

        public A91MapContextMenuControlViewModel(ICyvatiaModel cyvatiaModel, INotificationCenter notificationCenter, IDispatchHelper dispatchHelper, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _notificationCenter = notificationCenter;
            _dispatchHelper = dispatchHelper;
        }

        #region Events
        /// <summary>
        /// These are settable delegate properties, not C# events: assigning one replaces any
        /// earlier handler instead of adding to it.
        /// </summary>
        public EventHandler<A91EventArgs> ZoomIn { get; set; }
        public EventHandler<A91EventArgs> ZoomOut { get; set; }
        public EventHandler<A91EventArgs> LocationMarkerSelected { get; set; }
        public EventHandler<A91EventArgs> RulerSelected { get; set; }
        public EventHandler<A91EventArgs> RemoveTargetSelected { get; set; }
        public EventHandler<A91EventArgs> CoordinateSelected { get; set; }
        #endregion

        #region Properties
        public IAlert Alert
        {
            get { return _alert; }
            // Setters here notify on every assignment, even when the value is unchanged.
            set { _alert = value; OnPropertyChanged("Alert"); }
        }

        public ICyvatiaCoordinate Coordinate
        {
            get { return _coordinate; }
            set { _coordinate = value; OnPropertyChanged("Coordinate"); }
        }

        public bool CreateAlertsVisible
        {
            get { return _createAlertsVisible; }
            set { _createAlertsVisible = value; OnPropertyChanged("CreateAlertsVisible"); }
        }

        public bool EditAlertsVisible
        {
            get { return _editAlertsVisible; }
            set { _editAlertsVisible = value; OnPropertyChanged("EditAlertsVisible"); }
        }

        public bool NearestMarkersVisible
        {
            get { return _nearestMarkersVisible; }
            set { _nearestMarkersVisible = value; OnPropertyChanged("NearestMarkersVisible"); }
        }

        public ObservableCollection<IMarkerLocation> NearestMarkers
        {
            get { return _nearestMarkers; }
            set
            {
                _nearestMarkers = value;
                OnPropertyChanged("NearestMarkers");
                // NearestMarkersCount has no field, so this is its only notification: replacing
                // the collection updates the count, but adding to the existing collection does
                // not.
                OnPropertyChanged("NearestMarkersCount");
            }
        }

        public int NearestMarkersCount
        {
            // A null collection counts as 0.
            get { return NearestMarkers == null ? 0 : NearestMarkers.Count; }
        }

        public bool LoadingNearestMarkers
        {
            get { return _loadingNearestMarkers; }
            set { _loadingNearestMarkers = value; OnPropertyChanged("LoadingNearestMarkers"); }
        }

        public bool EditLocationsVisible
        {
            get { return _editLocationsVisible; }
            set { _editLocationsVisible = value; OnPropertyChanged("EditLocationsVisible"); }
        }

        public bool InRulerMode
        {
            get { return _inRulerMode; }
            set
            {
                _inRulerMode = value;
                OnPropertyChanged("InRulerMode");
                // RulerButtonText depends on InRulerMode, so it is re-notified with it.
                OnPropertyChanged("RulerButtonText");
            }
        }

        public string RulerButtonText
        {
            // Both texts come from the translation model, so the label follows the current
            // language.
            get { return InRulerMode ? TM["RULER_OFF"] : TM["RULER"]; }
        }

        public CyvatiaMapStyle MapStyle
        {
            get { return _mapStyle; }
            set
            {
                _mapStyle = value;
                OnPropertyChanged("MapStyle");
                // Each selection flag is derived from MapStyle, so all three are re-notified
                // together, and at most one of them is true.
                OnPropertyChanged("AerialSelected");
                OnPropertyChanged("AerialWithRoadsSelected");
                OnPropertyChanged("RoadSelected");
            }
        }

        public bool AerialSelected
        {
            get { return MapStyle == CyvatiaMapStyle.Aerial; }
        }

        public bool AerialWithRoadsSelected
        {
            get { return MapStyle == CyvatiaMapStyle.AerialWithRoads; }
        }

        public bool RoadSelected
        {
            get { return MapStyle == CyvatiaMapStyle.Road; }
        }
        #endregion

        #region Commands
        private RelayCommand _zoomCommand;
        public RelayCommand ZoomCommand
        {
            get
            {
                if (_zoomCommand == null)
                {
                    _zoomCommand = new RelayCommand(p =>
                    {
                        // Only the parameter "out", in any letter case, zooms out; "in", null or
                        // any other value zooms in. For example, "OUT" zooms out and "Out2" zooms
                        // in.
                        if ("out".Equals(p as string, StringComparison.OrdinalIgnoreCase))
                            ZoomOut?.Invoke(this, new A91EventArgs { Coordinate = Coordinate });
                        else
                            ZoomIn?.Invoke(this, new A91EventArgs { Coordinate = Coordinate });
                    });
                }
                return _zoomCommand;
            }
        }

        private RelayCommand _createAlertCommand;
        public RelayCommand CreateAlertCommand
        {
            get
            {
                if (_createAlertCommand == null)
                {
                    // Creates a new alert at the clicked point, so Coordinate must be set before
                    // this runs because its Latitude and Longitude are read.
                    _createAlertCommand = new RelayCommand(p => ShowCreateAlertWindow(new Alert { Latitude = Coordinate.Latitude, Longitude = Coordinate.Longitude }));
                }
                return _createAlertCommand;
            }
        }

        private RelayCommand _editAlertCommand;
        public RelayCommand EditAlertCommand
        {
            get
            {
                if (_editAlertCommand == null)
                {
                    // Editing opens the same dialog, passing the alert currently held in Alert.
                    _editAlertCommand = new RelayCommand(p => ShowCreateAlertWindow(Alert));
                }
                return _editAlertCommand;
            }
        }

        private RelayCommand _markerSelectedCommand;
        public RelayCommand MarkerSelectedCommand
        {
            get
            {
                if (_markerSelectedCommand == null)
                {
                    // A parameter that is not an IMarkerLocation is sent as a null MarkerLocation.
                    _markerSelectedCommand = new RelayCommand(p => LocationMarkerSelected?.Invoke(this, new A91EventArgs { MarkerLocation = p as IMarkerLocation }));
                }
                return _markerSelectedCommand;
            }
        }

        private RelayCommand _createMarkerCommand;
        public RelayCommand CreateMarkerCommand
        {
            get
            {
                if (_createMarkerCommand == null)
                {
                    // The parameter is ignored; creating the location is left to the notification
                    // center.
                    _createMarkerCommand = new RelayCommand(p => _notificationCenter.CreateNewLocation());
                }
                return _createMarkerCommand;
            }
        }

        private RelayCommand _rulerCommand;
        public RelayCommand RulerCommand
        {
            get
            {
                if (_rulerCommand == null)
                {
                    _rulerCommand = new RelayCommand(p =>
                    {
                        // The mode is toggled first, so handlers receive the new state in Value.
                        InRulerMode = !InRulerMode;
                        RulerSelected?.Invoke(this, new A91EventArgs { Coordinate = Coordinate, Value = InRulerMode });
                    });
                }
                return _rulerCommand;
            }
        }

        private RelayCommand _toggleMapCommand;
        public RelayCommand ToggleMapCommand
        {
            get
            {
                if (_toggleMapCommand == null)
                {
                    _toggleMapCommand = new RelayCommand(p =>
                    {
                        // The parameter must name a CyvatiaMapStyle member, for example "Road";
                        // null or an unknown name does nothing. MapStyle is not changed here.
                        if (Enum.TryParse(p as string, out CyvatiaMapStyle style))
                            _notificationCenter.ChangeMapType(style);
                    });
                }
                return _toggleMapCommand;
            }
        }

        private RelayCommand _removeTargetCommand;
        public RelayCommand RemoveTargetCommand
        {
            get
            {
                if (_removeTargetCommand == null)
                {
                    // Handlers receive the current Alert, which may be null.
                    _removeTargetCommand = new RelayCommand(p => RemoveTargetSelected?.Invoke(this, new A91EventArgs { Alert = Alert }));
                }
                return _removeTargetCommand;
            }
        }

        private RelayCommand _coordinateCommand;
        public RelayCommand CoordinateCommand
        {
            get
            {
                if (_coordinateCommand == null)
                {
                    // Sends the stored click coordinate without any conversion.
                    _coordinateCommand = new RelayCommand(p => CoordinateSelected?.Invoke(this, new A91EventArgs { Coordinate = Coordinate }));
                }
                return _coordinateCommand;
            }
        }
        #endregion

        /// <summary>
        /// Loads the location markers nearest to the clicked coordinate.
        /// </summary>
        public async Task UpdateNearestMarkers()
        {
            // Without a coordinate nothing is loaded and the loading flag is left unchanged.
            if (Coordinate == null)
            {
                return;
            }

            // Raised before the await, so the menu can show loading while the lookup runs.
            LoadingNearestMarkers = true;
            // The coordinate is narrowed to float for the call; the fixed arguments 500 and 5 are
            // passed unchanged.
            var response = await _cyvatiaModel.GetLocations((float)Coordinate.Latitude, (float)Coordinate.Longitude, 500, 5);
            // A failed response yields an empty list instead of keeping the old markers. Assigning
            // a new collection also notifies the count.
            NearestMarkers = new ObservableCollection<IMarkerLocation>(response.Success ? response.Result : Enumerable.Empty<IMarkerLocation>());
            // The list is shown only when at least one marker came back.
            NearestMarkersVisible = NearestMarkersCount > 0;
            LoadingNearestMarkers = false;
        }

        /// <summary>
        /// Runs on the UI thread because the dialog window has to be created there.
        /// </summary>
        private void ShowCreateAlertWindow(IAlert alert)
        {
            _dispatchHelper.DispatchUIThread(() =>
            {
                // The view model is transient, so each dialog gets a new one, which Configure
                // loads with the alert.
                ICreateAlertWindowViewModel vm = Ioc.Container.GetInstance<ICreateAlertWindowViewModel>();
                vm.Configure(alert);
                CreateAlertWindow w = new CreateAlertWindow() { DataContext = vm };
                // ShowDialog is modal and returns only when the dialog closes.
                w.ShowDialog();
            });
        }
    }
}
