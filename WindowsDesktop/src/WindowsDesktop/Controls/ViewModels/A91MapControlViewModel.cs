/*
 * Keeps the map's view state (center, zoom, view size, style and alert) and rebuilds the device
 * and location markers when it changes. Setting Center or ZoomLevel reloads location markers
 * within a radius taken from MetersPerPixel and the view size. Setting Agency, or receiving a
 * position update for a device in that agency, rebuilds device markers. Input comes from context
 * menu events and from notification center events, and the notification center subscriptions are
 * removed in OnDispose. Marker collections change only inside actions dispatched to the UI thread,
 * and a request counter lets only the newest location load fill LocationMarkers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Dispatcher;
using Util.Extensions;
using Util.Ioc;
using Util.Logger;
using Util.MVVM;
using WindowsDesktop.Controls.ViewModels.Interface;
using WindowsDesktop.Windows;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Controls.ViewModels
{
    /// <summary>
    /// View model of the map: keeps the view (center, zoom, style) and the markers inside it.
    /// </summary>
    public class A91MapControlViewModel : ViewModelBase, IA91MapControlViewModel
    {
        private ICyvatiaModel _cyvatiaModel;
        private IDeviceModel _deviceModel;
        private IPositionModel _positionModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private INotificationCenter _notificationCenter;
        private IDispatchHelper _dispatchHelper;

        /// <summary>
        /// View state behind the public properties. Zoom starts at 14 and the view at 1024 by 768
        /// until ViewWidth and ViewHeight are set.
        /// </summary>
        private IAgency _agency;
        private ICyvatiaCoordinate _center;
        private IAlert _alert;
        private double _zoomLevel = 14;
        private double _viewWidth = 1024;
        private double _viewHeight = 768;
        private CyvatiaMapStyle _mapStyle;
        private IPositionMarkerControlViewModel _positionMarker;
        private IA91MapContextMenuControlViewModel _contextMenu;
        private ObservableCollection<IDeviceMarkerControlViewModel> _deviceMarkers = new ObservableCollection<IDeviceMarkerControlViewModel>();
        private ObservableCollection<ILocationMarkerControlViewModel> _locationMarkers = new ObservableCollection<ILocationMarkerControlViewModel>();
        /// <summary>
        /// Number of the latest location load. Only Interlocked.Increment raises it, and the
        /// UI-thread rebuild compares against it to drop results from older loads.
        /// </summary>
        private int _locationRequest;

        public A91MapControlViewModel(ICyvatiaModel cyvatiaModel, IDeviceModel deviceModel, IPositionModel positionModel, IDeviceSettingsModel deviceSettingsModel, INotificationCenter notificationCenter, IDispatchHelper dispatchHelper, IA91MapContextMenuControlViewModel contextMenu, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _deviceModel = deviceModel;
            _positionModel = positionModel;
            _deviceSettingsModel = deviceSettingsModel;
            _notificationCenter = notificationCenter;
            _dispatchHelper = dispatchHelper;
            // The default style from device settings is written straight into the field, so no
            // change notification is raised during construction.
            _mapStyle = _deviceSettingsModel.SelectDefaultMapStyle();

            _contextMenu = contextMenu;
            // Context menu commands go through this view model's own setters, so they take the
            // same path as notification-driven changes: choosing a coordinate recenters the map
            // and reloads location markers, and removing the target clears Alert.
            _contextMenu.ZoomIn += (s, e) => Zoom("in");
            _contextMenu.ZoomOut += (s, e) => Zoom("out");
            _contextMenu.LocationMarkerSelected += ContextMenu_LocationMarkerSelected;
            _contextMenu.CoordinateSelected += (s, e) => Center = e.Coordinate;
            _contextMenu.RemoveTargetSelected += (s, e) => Alert = null;

            // Each notification center subscription made here is removed in OnDispose, in the same
            // order.
            _notificationCenter.UserZoomMapEvent += HandleUserZoomMap;
            _notificationCenter.UserPanMapEvent += HandleUserPanMap;
            _notificationCenter.MapTypeChangeEvent += HandleMapTypeChange;
            _notificationCenter.MarkerSizeChangedEvent += HandleMarkerSizeChanged;
            _notificationCenter.AlertContextChangeEvent += HandleAlertContextChange;
            _notificationCenter.CreateNewLocationEvent += HandleCreateNewLocation;
            _notificationCenter.PositionUpdateReceivedEvent += HandlePositionUpdateReceived;
        }

        #region Properties
        private event EventHandler<A91EventArgs> _locationMarkerSelected;
        /// <summary>
        /// This is exposed as a settable delegate rather than an event. Both marker selection paths
        /// below invoke whatever is stored here, with this view model as sender.
        /// </summary>
        public EventHandler<A91EventArgs> LocationMarkerSelected
        {
            get { return _locationMarkerSelected; }
            set { _locationMarkerSelected = value; }
        }

        public IAgency Agency
        {
            get { return _agency; }
            set
            {
                _agency = value;
                // The edit-locations entry shows only when the agency's Capabilities contain
                // "edit_locations", and create-alerts follows SendAlerts. Both are hidden when the
                // agency is null.
                _contextMenu.EditLocationsVisible = _agency != null && _agency.Capabilities != null && _agency.Capabilities.Contains("edit_locations");
                _contextMenu.CreateAlertsVisible = _agency != null && _agency.SendAlerts;
                OnPropertyChanged("Agency");
                // Rebuilds device markers for the new agency. Setting null leaves the existing
                // device markers in place, because UpdateDeviceMarkers returns early.
                UpdateDeviceMarkers();
            }
        }

        public ICyvatiaCoordinate Center
        {
            get { return _center; }
            set
            {
                _center = value;
                OnPropertyChanged("Center");
                // MetersPerPixel depends on the latitude of Center, so its change is announced as
                // well.
                OnPropertyChanged("MetersPerPixel");
                // The reload starts without being awaited, so the setter returns before the
                // markers change. A null Center skips the reload.
                var ignored = UpdateLocationMarkers();
            }
        }

        public IAlert Alert
        {
            get { return _alert; }
            set
            {
                _alert = value;
                _contextMenu.Alert = value;
                // Alert editing in the context menu is offered only while an alert is set.
                _contextMenu.EditAlertsVisible = value != null;
                OnPropertyChanged("Alert");
            }
        }

        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                // The value is clamped to 1..20, so zooming in at 20 stays at 20 and 0.5 becomes
                // 1.
                _zoomLevel = Math.Max(1, Math.Min(20, value));
                OnPropertyChanged("ZoomLevel");
                // Each zoom step halves or doubles MetersPerPixel, which also changes the radius
                // of the next location search.
                OnPropertyChanged("MetersPerPixel");
                var ignored = UpdateLocationMarkers();
            }
        }

        public double ViewWidth
        {
            get { return _viewWidth; }
            set { _viewWidth = value; OnPropertyChanged("ViewWidth"); }
        }

        public double ViewHeight
        {
            get { return _viewHeight; }
            set { _viewHeight = value; OnPropertyChanged("ViewHeight"); }
        }

        /// <summary>
        /// Ground resolution at the center for the zoom level (Bing Maps tile system)
        /// </summary>
        public double MetersPerPixel
        {
            get
            {
                // A null Center counts as latitude 0.
                double latitude = Center == null ? 0 : (float)Center.Latitude;
                // At latitude 0 and zoom 14 this gives 156543.04 / 2^14 ≈ 9.55. At latitude 60 the
                // cosine is 0.5, so the result is ≈ 4.78.
                return 156543.04 * Math.Cos(latitude * Math.PI / 180) / Math.Pow(2, ZoomLevel);
            }
        }

        public CyvatiaMapStyle MapStyle
        {
            get { return _mapStyle; }
            set
            {
                _mapStyle = value;
                _contextMenu.MapStyle = value;
                OnPropertyChanged("MapStyle");
            }
        }

        public ObservableCollection<IDeviceMarkerControlViewModel> DeviceMarkers
        {
            get { return _deviceMarkers; }
        }

        public ObservableCollection<ILocationMarkerControlViewModel> LocationMarkers
        {
            get { return _locationMarkers; }
        }

        public IPositionMarkerControlViewModel PositionMarker
        {
            get
            {
                if (_positionMarker == null)
                {
                    // The marker is created and configured on the first read only. If the current
                    // position is unavailable at that moment, the marker stays unconfigured and
                    // later reads return that same instance.
                    _positionMarker = Ioc.Container.GetInstance<IPositionMarkerControlViewModel>();
                    var position = _positionModel.GetCurrentCoordinates();
                    if (position.Success && position.Result != null)
                    {
                        _positionMarker.Configure(position.Result);
                    }
                }
                return _positionMarker;
            }
        }

        public IA91MapContextMenuControlViewModel ContextMenu
        {
            get { return _contextMenu; }
        }
        #endregion

        #region Markers
        /// <summary>
        /// The device rebuild is queued to the UI thread without waiting, and then the location
        /// load is awaited. The returned task can therefore finish before the device markers are
        /// rebuilt.
        /// </summary>
        public async Task UpdateMarkers()
        {
            UpdateDeviceMarkers();
            await UpdateLocationMarkers();
        }

        private void UpdateDeviceMarkers()
        {
            if (Agency == null)
            {
                return;
            }

            // Devices at exactly 0,0 are left out, while a device at latitude 0 and longitude 12
            // still gets a marker. The query runs on the calling thread, and only the collection
            // change is dispatched.
            List<IDevice> devices = _deviceModel.GetDevicesInAgency(Agency.Id).Where(d => d.Latitude != 0 || d.Longitude != 0).ToList();
            _dispatchHelper.DispatchUIThread(() =>
            {
                // The whole collection is rebuilt, so each call replaces every device marker with
                // a new instance from the container.
                DeviceMarkers.Clear();
                foreach (IDevice device in devices)
                {
                    IDeviceMarkerControlViewModel marker = Ioc.Container.GetInstance<IDeviceMarkerControlViewModel>();
                    marker.Configure(device, Agency.Id);
                    DeviceMarkers.Add(marker);
                }
            });
        }

        private async Task UpdateLocationMarkers()
        {
            if (Center == null)
            {
                return;
            }

            // The radius reaches from the center to the edge of the larger view side. At latitude
            // 0, zoom 14 and a 1024 by 768 view, that is 9.55 × 1024 / 2 ≈ 4890.
            double radius = MetersPerPixel * Math.Max(ViewWidth, ViewHeight) / 2;
            // The number is taken before the await, so a later call always holds a higher number
            // even if its response arrives first.
            int request = Interlocked.Increment(ref _locationRequest);
            var response = await _cyvatiaModel.GetLocations((float)Center.Latitude, (float)Center.Longitude, radius);
            // On failure the message is logged and the markers from the previous load stay on the
            // map.
            if (!response.Success)
            {
                A91Logger.WriteLine("Map locations not loaded: " + response.Message);
                return;
            }

            _dispatchHelper.DispatchUIThread(async () =>
            {
                // only the latest request rebuilds the markers; an older one stops where a newer one began
                if (request != _locationRequest)
                {
                    return;
                }
                LocationMarkers.Clear();
                foreach (IMarkerLocation location in response.Result)
                {
                    // This is checked again for each item because Configure is awaited below, and
                    // a newer rebuild can run on the UI thread during that await.
                    if (request != _locationRequest)
                    {
                        return;
                    }
                    ILocationMarkerControlViewModel marker = Ioc.Container.GetInstance<ILocationMarkerControlViewModel>();
                    // Selection and edit requests from each marker route back to
                    // LocationMarker_Selected and LocationMarker_EditMarker.
                    marker.LocationSelected = LocationMarker_Selected;
                    marker.EditMarkerSelected = LocationMarker_EditMarker;
                    // The marker is added before its Configure completes, so it is already in the
                    // collection while it is being set up.
                    LocationMarkers.Add(marker);
                    await marker.Configure(location);
                }
            });
        }

        private void LocationMarker_Selected(object sender, A91EventArgs e)
        {
            // The event is raised again with this view model as sender, so listeners receive the
            // map rather than the individual marker.
            LocationMarkerSelected?.Invoke(this, e);
        }

        private void ContextMenu_LocationMarkerSelected(object sender, A91EventArgs e)
        {
            LocationMarkerSelected?.Invoke(this, e);
        }

        public void LocationMarker_EditMarker(object sender, A91EventArgs e)
        {
            // Null args or a null MarkerLocation are ignored. Otherwise the editor opens for that
            // location.
            if (e != null && e.MarkerLocation != null)
            {
                ShowCreateMarkerWindow(e.MarkerLocation);
            }
        }

        private void ShowCreateMarkerWindow(IMarkerLocation location)
        {
            // The window is created and shown on the UI thread.
            _dispatchHelper.DispatchUIThread(() =>
            {
                CreateMarkerWindow w = new CreateMarkerWindow();
                ICreateMarkerWindowViewModel vm = Ioc.Container.GetInstance<ICreateMarkerWindowViewModel>();
                vm.Configure(w, location);
                w.DataContext = vm;
                // ShowDialog blocks until the window closes, so the reload on the next line picks
                // up any location saved in it.
                w.ShowDialog();
                var ignored = UpdateLocationMarkers();
            });
        }
        #endregion

        #region Notification handlers
        private void Zoom(string direction)
        {
            // A case-insensitive "in" or "out" moves the zoom by one step within the 1..20 clamp.
            // Any other text, or null, changes nothing.
            if (String.Equals(direction, "in", StringComparison.OrdinalIgnoreCase))
            {
                ZoomLevel = ZoomLevel + 1;
            }
            else if (String.Equals(direction, "out", StringComparison.OrdinalIgnoreCase))
            {
                ZoomLevel = ZoomLevel - 1;
            }
        }

        private void HandleUserZoomMap(object sender, A91EventArgs e)
        {
            // A Value that is not a string becomes null here and is ignored by Zoom.
            Zoom(e.Value as string);
        }

        private void HandleUserPanMap(object sender, A91EventArgs e)
        {
            if (Center == null)
            {
                return;
            }

            // a quarter of the view per step
            double latitudeStep = MetersPerPixel * ViewHeight / 4 / 111320;
            // Longitude uses the view width and is divided by the cosine of the latitude, so at
            // latitude 60 the step is twice as large as at latitude 0. For example, at latitude 0,
            // zoom 14 and height 768, the latitude step is 9.55 × 768 / 4 / 111320 ≈ 0.0165.
            double longitudeStep = MetersPerPixel * ViewWidth / 4 / (111320 * Math.Cos((float)Center.Latitude * Math.PI / 180));
            float latitude = Center.Latitude;
            float longitude = Center.Longitude;
            // The direction is matched case-insensitively. A Value that is not a string, or an
            // unknown direction, returns without moving the map.
            switch ((e.Value as string ?? "").ToLower())
            {
                case "up": latitude += (float)latitudeStep; break;
                case "down": latitude -= (float)latitudeStep; break;
                case "left": longitude -= (float)longitudeStep; break;
                case "right": longitude += (float)longitudeStep; break;
                default: return;
            }
            // The new coordinate goes through the Center setter, which reloads location markers.
            Center = new CyvatiaCoordinate(latitude, longitude, 0);
        }

        private void HandleMapTypeChange(object sender, A91EventArgs e)
        {
            // The change goes through the setter, which also updates the context menu's MapStyle.
            MapStyle = e.MapStyle;
        }

        private void HandleMarkerSizeChanged(object sender, A91EventArgs e)
        {
            // Only a positive int Value is applied. It sets Height on the markers that exist at
            // that moment.
            if (e.Value is int size && size > 0)
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    foreach (IDeviceMarkerControlViewModel marker in DeviceMarkers)
                    {
                        marker.Height = size;
                    }
                    foreach (ILocationMarkerControlViewModel marker in LocationMarkers)
                    {
                        marker.Height = size;
                    }
                });
            }
        }

        private void HandleAlertContextChange(object sender, A91EventArgs e)
        {
            // The change goes through the setter, so the context menu's alert state follows it.
            Alert = e.Alert;
        }

        private void HandleCreateNewLocation(object sender, A91EventArgs e)
        {
            // The context menu's coordinate takes precedence over the map center. If neither is
            // set, nothing opens.
            ICyvatiaCoordinate at = ContextMenu.Coordinate ?? Center;
            if (at == null)
            {
                return;
            }
            // With no agency set, the new location's Agency is 0.
            ShowCreateMarkerWindow(new MarkerLocation { Latitude = at.Latitude, Longitude = at.Longitude, Agency = Agency == null ? 0 : Agency.Id });
        }

        private void HandlePositionUpdateReceived(object sender, A91EventArgs e)
        {
            // Device markers are rebuilt only when the device has a membership in the current
            // agency. Updates with no device, or for other agencies, are ignored.
            if (e.Device != null && Agency != null && e.Device.Memberships.Any(m => m.Agency == Agency.Id))
            {
                UpdateDeviceMarkers();
            }
        }
        #endregion

        protected override void OnDispose()
        {
            base.OnDispose();

            _notificationCenter.UserZoomMapEvent -= HandleUserZoomMap;
            _notificationCenter.UserPanMapEvent -= HandleUserPanMap;
            _notificationCenter.MapTypeChangeEvent -= HandleMapTypeChange;
            _notificationCenter.MarkerSizeChangedEvent -= HandleMarkerSizeChanged;
            _notificationCenter.AlertContextChangeEvent -= HandleAlertContextChange;
            _notificationCenter.CreateNewLocationEvent -= HandleCreateNewLocation;
            _notificationCenter.PositionUpdateReceivedEvent -= HandlePositionUpdateReceived;
        }
    }
}
