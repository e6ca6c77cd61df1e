/*
 * Holds the map settings form: map style, routing mode, marker density, default location,
 * automatic call routing and marker size. The constructor fills every field from the device
 * settings model. Nothing is written back until ApplyChanges runs, either through ApplyCommand or
 * by a direct call. ApplyChanges stores each value, tells the notification center the map style,
 * and hands the stored default coordinate to the position model. Density and routing mode are kept
 * as one boolean flag per choice and are turned into a single stored value in a fixed order. The
 * marker size slider also drives the height, width and icon margin of a preview marker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using MiteRia.Data;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM;
using MiteRia.Data.Interface;
using MiteRia.Resources.Interface;
using Util.Extensions;

namespace Cyvatia.Controls.ViewModels
{
    public class MapSettingsControlViewModel : ViewModelBase, IMapSettingsControlViewModel
    {
        private IDeviceSettingsModel _deviceSettingsModel;
        private IPositionModel _positionModel;
        private INotificationCenter _notificationCenter;

        /// <summary>
        /// AerialWithRoads is only the starting value; the constructor replaces it with the stored
        /// style.
        /// </summary>
        private CyvatiaMapStyle _currentMapStyle = CyvatiaMapStyle.AerialWithRoads;

        /// <summary>
        /// The constructor sets exactly one density flag. ApplyChanges checks them in the order
        /// dense urban, urban, suburban, rural, no markers, so when several are true the first one
        /// wins.
        /// </summary>
        private bool _densityDenseUrban;
        public bool DensityDenseUrban
        {
            get
            {
                return _densityDenseUrban;
            }
            set
            {
                _densityDenseUrban = value;
                OnPropertyChanged("DensityDenseUrban");
            }
        }
        private bool _densityUrban;
        public bool DensityUrban
        {
            get
            {
                return _densityUrban;
            }
            set
            {
                _densityUrban = value;
                OnPropertyChanged("DensityUrban");
            }
        }
        private bool _densitySuburban;
        public bool DensitySuburban
        {
            get
            {
                return _densitySuburban;
            }
            set
            {
                _densitySuburban = value;
                OnPropertyChanged("DensitySuburban");
            }
        }
        private bool _densityRural;
        public bool DensityRural
        {
            get
            {
                return _densityRural;
            }
            set
            {
                _densityRural = value;
                OnPropertyChanged("DensityRural");
            }
        }
        private bool _densityNoMarkers;
        public bool DensityNoMarkers
        {
            get
            {
                return _densityNoMarkers;
            }
            set
            {
                _densityNoMarkers = value;
                OnPropertyChanged("DensityNoMarkers");
            }
        }

        /// <summary>
        /// The ground and aircraft flags mirror the stored routing mode. If the stored mode is
        /// neither, both stay false and ApplyChanges leaves the routing mode as it was.
        /// </summary>
        private bool _routingModeGround;
        public bool RoutingModeGround
        {
            get
            {
                return _routingModeGround;
            }
            set
            {
                _routingModeGround = value;
                OnPropertyChanged("RoutingModeGround");
            }
        }

        private bool _routingModeAircraft;
        public bool RoutingModeAircraft
        {
            get
            {
                return _routingModeAircraft;
            }
            set
            {
                _routingModeAircraft = value;
                OnPropertyChanged("RoutingModeAircraft");
            }
        }

        /// <summary>
        /// Builds a new list of the three offered styles on every read.
        /// </summary>
        public List<CyvatiaMapStyle> MapStyles
        {
            get
            {
                return new List<CyvatiaMapStyle>()
                {
                    CyvatiaMapStyle.AerialWithRoads,
                    CyvatiaMapStyle.Road,
                    CyvatiaMapStyle.Terrain
                };
            }
        }
        /// <summary>
        /// Change notification is raised only when the value actually differs.
        /// </summary>
        public CyvatiaMapStyle CurrentMapStyle
        {
            get
            {
                return _currentMapStyle;
            }
            set
            {
                if (_currentMapStyle != value)
                {
                    _currentMapStyle = value;
                    OnPropertyChanged("CurrentMapStyle");
                }
            }
        }

        /// <summary>
        /// Read from settings only to set the routing flags. ApplyChanges saves the routing mode
        /// from those flags, not from this property.
        /// </summary>
        private CyvatiaMapRoutingMode _currentMapRoutingMode;
        public CyvatiaMapRoutingMode CurrentMapRoutingMode
        {
            get
            {
                return _currentMapRoutingMode;
            }
            set
            {
                if (_currentMapRoutingMode != value)
                {
                    _currentMapRoutingMode = value;
                    OnPropertyChanged("CurrentMapRoutingMode");
                }
            }
        }

        private bool _useDefaultLocation;
        public bool UseDefaultLocation
        {
            get
            {
                return _useDefaultLocation;
            }
            set
            {
                _useDefaultLocation = value;
                OnPropertyChanged("UseDefaultLocation");
            }
        }

        private ICyvatiaCoordinate _defaultLocation;
        public ICyvatiaCoordinate DefaultLocation
        {
            get
            {
                return _defaultLocation;
            }
            set
            {
                _defaultLocation = value;
                OnPropertyChanged("DefaultLocation");
            }
        }

        private bool _useAutomaticRouting = true;
        public bool UseAutomaticRouting
        {
            get { return _useAutomaticRouting; }
            set
            {
                _useAutomaticRouting = value;
                OnPropertyChanged("UseAutomaticRouting");
            }
        }

        /// <summary>
        /// Keep the text as typed, so partial entries such as "-" or "12." stay in the box even
        /// though they do not parse yet.
        /// </summary>
        private string latitudeString = "";
        private string longitudeString = "";

        /// <summary>
        /// The regex allows an optional sign, digits and at most one period. Any other input is
        /// dropped and the box keeps its previous text. Accepted text always replaces
        /// latitudeString, but the coordinate changes only when the text parses as a float under
        /// en-US rules. For example, "-33.87" sets the latitude to -33.87, while "", "-" or "." are
        /// kept as text and leave the coordinate alone.
        /// </summary>
        public string DefaultLatitude
        {
            get { return latitudeString; }
            set
            {
                //Allows periods, negative signs, and numbers, all other values are ignored
                if (Regex.IsMatch(value, @"^[+-]?([0-9]*[.])?[0-9]*$"))
                {
                    latitudeString = value;
                    float x = 0;
                    if (float.TryParse(value, NumberStyles.Any, new CultureInfo("en-US"), out x))
                    {
                        _defaultLocation.Latitude = (StandardFloat)x;
                        OnPropertyChanged("DefaultLocation");
                    }
                }
            }
        }
        /// <summary>
        /// Follows the same rules as DefaultLatitude, applied to the longitude.
        /// </summary>
        public string DefaultLongitude
        {
            get { return longitudeString; }
            set
            {
                if (Regex.IsMatch(value, @"^[+-]?([0-9]*[.])?[0-9]*$"))
                {
                    longitudeString = value;
                    float x = 0;
                    if (float.TryParse(value, NumberStyles.Any, new CultureInfo("en-US"), out x))
                    {
                        _defaultLocation.Longitude = (StandardFloat)x;
                        OnPropertyChanged("DefaultLocation");
                    }
                }
            }
        }

        private RelayCommand _applyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(ApplyCommand_Execute);
                }
                return _applyCommand;
            }
        }
        private void ApplyCommand_Execute(object param)
        {
            ApplyChanges();
        }

        /// <summary>
        /// The slider value is the marker height. Every set copies it into MarkerHeight, which
        /// refreshes the preview's derived sizes.
        /// </summary>
        private double _markerSliderValue = 100;
        public double MarkerSliderValue
        {
            get
            {
                return _markerSliderValue;
            }
            set
            {
                _markerSliderValue = value;
                MarkerHeight = _markerSliderValue;
                OnPropertyChanged("MarkerSliderValue");
                OnPropertyChanged("MarkerSliderText");
            }
        }
        /// <summary>
        /// Rounded to a whole number, so 70.6 shows as "71".
        /// </summary>
        public string MarkerSliderText
        {
            get
            {
                return MarkerSliderValue.ToString("N0");
            }
        }

        private RelayCommand _sliderResetCommand;
        public RelayCommand SliderResetCommand
        {
            get
            {
                if (_sliderResetCommand == null)
                {
                    _sliderResetCommand = new RelayCommand(SliderResetCommand_Execute);
                }
                return _sliderResetCommand;
            }
        }
        /// <summary>
        /// Resets to 70, not to the field's starting value of 100. The constructor overwrites that
        /// starting value with the stored size in any case.
        /// </summary>
        private void SliderResetCommand_Execute(object param)
        {
            this.MarkerSliderValue = 70;
        }

        private double _height = 96;
        /// <summary>
        /// Fixed preview aspect: width equals height times 2.0604167, so the starting height of 96
        /// gives a width of about 197.8.
        /// </summary>
        private double _widthToHeightRatio = 2.0604167;
        public double MarkerWidth
        {
            get
            {
                return MarkerHeight * _widthToHeightRatio;
            }
            set
            {
                // A width is turned back into a height with 0.48534, which is about 1/2.0604167.
                // The width itself is never stored.
                MarkerHeight = _heightToWidthRatio * value;
                OnPropertyChanged("MarkerWidth");
            }
        }
        public double MarkerHeight
        {
            get
            {
                return _height;
            }
            // Every size-dependent property is derived from the height, so each one is notified
            // here too.
            set
            {
                _height = value;
                OnPropertyChanged("MarkerHeight");
                OnPropertyChanged("MarkerWidth");
                OnPropertyChanged("MarkerMargin");
                OnPropertyChanged("MarkerIconWidth");
                OnPropertyChanged("MarkerIconHeight");
                OnPropertyChanged("MarkerIconMargin");
            }
        }
        private double _heightToWidthRatio = 0.48534;
        public string MarkerMargin
        {
            get
            {
                return "0";
            }
        }

        /// <summary>
        /// The icon is a square whose side is 30% of the marker height, so a height of 100 gives a
        /// 30 by 30 icon.
        /// </summary>
        public double MarkerIconWidth
        {
            get
            {
                return MarkerHeight * 0.3;
            }
        }
        public double MarkerIconHeight
        {
            get
            {
                return MarkerHeight * 0.3;
            }
        }
        public string MarkerIconMargin
        {
            get
            {
                // The icon sits 5% of the marker width from the left and 17% of the height from
                // the top; right and bottom take what remains. For a height of 100: the width is
                // about 206.04 and the icon is 30. That gives left about 10.30, right about
                // 165.74, top 17 and bottom 53, returned in the order left,top,right,bottom.
                StandardDouble left = (StandardDouble)(MarkerWidth * 0.05);
                StandardDouble right = (StandardDouble)(MarkerWidth - MarkerIconWidth - (double)left);

                StandardDouble top = (StandardDouble)(MarkerHeight * 0.17);
                StandardDouble bottom = (StandardDouble)(MarkerHeight - MarkerIconHeight - (double)top);

                return left + "," + top + "," + right + "," + bottom;
            }
        }

        public MapSettingsControlViewModel(IDeviceSettingsModel deviceSettingsModel, INotificationCenter notificationCenter, ITranslationModel translationModel, IPositionModel positionModel) : base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _notificationCenter = notificationCenter;
            _positionModel = positionModel;

            CurrentMapStyle = _deviceSettingsModel.SelectDefaultMapStyle();

            CurrentMapRoutingMode = _deviceSettingsModel.SelectRoutingMode();

            if(CurrentMapRoutingMode == CyvatiaMapRoutingMode.Ground)
            {
                RoutingModeGround = true;
            } else if(CurrentMapRoutingMode == CyvatiaMapRoutingMode.Aircraft)
            {
                RoutingModeAircraft = true;
            }

            UseDefaultLocation = _deviceSettingsModel.SelectUseDefaultCoordinate();
            DefaultLocation = _deviceSettingsModel.SelectDefaultCoordinate();

            // The text boxes are seeded directly rather than through DefaultLatitude and
            // DefaultLongitude. This skips the regex check and does not write the coordinate back.
            latitudeString = DefaultLocation.Latitude.ToString();
            longitudeString = DefaultLocation.Longitude.ToString();

            UseAutomaticRouting = _deviceSettingsModel.SelectAutomaticCallRouting();

            // Select marker density. This is so error correcting, I wish we could just let the server sort it out, but that's actually the bulk of this code.
            switch (_deviceSettingsModel.SelectMarkerDensity())
            {
                case "Dense Urban":
                    DensityDenseUrban = true;
                    break;
                case "Urban":
                    DensityUrban = true;
                    break;
                case "Suburban":
                    DensitySuburban = true;
                    break;
                case "Rural":
                    DensityRural = true;
                    break;
                // Both stored spellings select no markers, and so does any unknown or null value.
                // ApplyChanges always stores this choice as "No Markers".
                case "None":
                case "No Markers":
                default:
                    DensityNoMarkers = true;
                    break;

            }

            // Goes through the MarkerSliderValue setter so the preview height follows the stored
            // size.
            MarkerSliderValue = _deviceSettingsModel.SelectMarkerSize();
        }

        /// <summary>
        /// Truncates the slider value to an int and writes it only when it differs from the stored
        /// size. For example, 70.8 becomes 70 and nothing is written if 70 is already stored.
        /// </summary>
        private void UpdateMarkerSize()
        {
            int selectedMarkerSize = _deviceSettingsModel.SelectMarkerSize();
            if ((int)MarkerSliderValue != selectedMarkerSize)
            {
                _deviceSettingsModel.SetMarkerSize((int)MarkerSliderValue);
            }
        }

        /// <summary>
        /// Saves only the marker size. Every other setting is saved only by ApplyChanges.
        /// </summary>
        public void StoreChangedSettings()
        {
            UpdateMarkerSize();
        }

        public void ApplyChanges()
        {
            // Stores the style and also passes it to the notification center's ChangeMapType.
            _deviceSettingsModel.SetDefaultMapStyle(CurrentMapStyle);
            _notificationCenter.ChangeMapType(CurrentMapStyle);

            _deviceSettingsModel.SetUseDefaultCoordinate(UseDefaultLocation);
            _deviceSettingsModel.SetDefaultCoordinate(DefaultLocation);
            _deviceSettingsModel.SetAutomaticCallRouting(UseAutomaticRouting);

            // Only the first true flag in this order is stored. If no flag is true, the stored
            // density is left unchanged.
            if (DensityDenseUrban) _deviceSettingsModel.SetMarkerDensity("Dense Urban");
            else if (DensityUrban) _deviceSettingsModel.SetMarkerDensity("Urban");
            else if (DensitySuburban) _deviceSettingsModel.SetMarkerDensity("Suburban");
            else if (DensityRural) _deviceSettingsModel.SetMarkerDensity("Rural");
            else if (DensityNoMarkers) _deviceSettingsModel.SetMarkerDensity("No Markers");

            UpdateMarkerSize();

            // Routing mode setting
            if(RoutingModeGround)
            {
                _deviceSettingsModel.SetRoutingMode(CyvatiaMapRoutingMode.Ground);
            }
            else if(RoutingModeAircraft)
            {
                _deviceSettingsModel.SetRoutingMode(CyvatiaMapRoutingMode.Aircraft);
            }

            // Both values are read back from the device settings model after being stored, so the
            // position model receives what was actually saved.
            _positionModel.UpdateDefaultCoordinate(_deviceSettingsModel.SelectUseDefaultCoordinate(), _deviceSettingsModel.SelectDefaultCoordinate());
        }
    }
}
