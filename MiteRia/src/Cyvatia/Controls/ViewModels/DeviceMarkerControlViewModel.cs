/*
 * Drives one map marker for a device: its position, caption text, visibility, and a set of sizes
 * and margin strings all derived from a single Height. Configure fills the marker from a device,
 * picks the agency, applies the marker size from device settings when it is positive, and makes
 * the marker visible. Width is tied to Height through fixed ratios, so changing Height raises
 * change notices for every size and margin that depends on it. The caption combines the device
 * name with the response action and an alert title looked up through the alert model.
 */
using MiteRia.Access;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Windows;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    /// <summary>
    /// ViewModel used for the DeviceMarkerControl XAML page
    /// </summary>
    public class DeviceMarkerControlViewModel : ViewModelBase, IDeviceMarkerControlViewModel
    {
        public DeviceMarkerControlViewModel(IAlertModel alertModel, IDeviceSettingsModel deviceSettingsModel, ITranslationModel translationModel)
            : base(translationModel)
        {
            _alertModel = alertModel;
            _deviceSettingsModel = deviceSettingsModel;
        }

        #region Constants

        private IAlertModel _alertModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IDevice _device;
        private int _agency = -1;

        #endregion

        #region Public Members

        public int CurrentAlert
        {
            get
            {
                return _currentAlert;
            }
            set
            {
                _currentAlert = value;
                // The title is looked up before the change notice, and setting AlertTitle also
                // raises DeviceText, so the caption refreshes whenever the alert number changes.
                AlertTitle = _alertModel.GetAlertDescription(_currentAlert);
                OnPropertyChanged("CurrentAlert");
            }
        }

        public string ResponseAction
        {
            get
            {
                return _responseAction;
            }
            set
            {
                _responseAction = value;
                OnPropertyChanged("ResponseAction");
                // DeviceText is composed from this value, so its binding is told to refresh too.
                OnPropertyChanged("DeviceText");
            }
        }

        public string AlertTitle
        {
            get
            {
                return _alertTitle;
            }
            set
            {
                _alertTitle = value;
                OnPropertyChanged("AlertTitle");
                OnPropertyChanged("DeviceText");
            }
        }

        public Visibility Visible
        {
            get
            {
                if (_visible)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            set
            {
                // Any value other than Visible, including Hidden, is stored as false and reads
                // back as Collapsed.
                if (value == Visibility.Visible)
                {
                    _visible = true;
                }
                else
                {
                    _visible = false;
                }
                OnPropertyChanged("Visible");
            }
        }

        public double Width
        {
            get
            {
                // Width is never stored; with the default Height of 102 it reads 102 * 2.266 =
                // 231.132.
                return Height * _widthToHeightRatio;
            }
            set
            {
                // Setting Width converts it back to Height, so 231.132 * 0.44131 gives about
                // 102.0; the notices for every dependent size come from the Height setter.
                Height = _heightToWidthRatio * value;
                OnPropertyChanged("Width");
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Every listed property is computed from Height, so each one needs its own notice
                // for bindings to update.
                _height = value;
                OnPropertyChanged("Height");
                OnPropertyChanged("Width");
                OnPropertyChanged("Margin");
                OnPropertyChanged("IconWidth");
                OnPropertyChanged("IconHeight");
                OnPropertyChanged("IconMargin");
                OnPropertyChanged("TextWidth");
                OnPropertyChanged("TextHeight");
                OnPropertyChanged("TextMargin");
            }
        }

        public void SetSampleMode()
        {
            // Setting both fractions to 1 makes Margin offset by the full Width and Height, with
            // right and bottom becoming 0.
            _leftMargin = 1;
            _topMargin = 1;
            OnPropertyChanged("Height");
            OnPropertyChanged("Margin");
            OnPropertyChanged("IconMargin");
            OnPropertyChanged("TextMargin");
            
        }

        /// <summary>
        /// Gets the margin for the UI control, controlling the size and placement of it
        /// </summary>
        public string Margin
        {
            get
            {
                // With Height 102: left = 231.132 * 0.0704 ≈ 16.27, right ≈ 214.86, top = 102 *
                // 0.9362 ≈ 95.49, bottom ≈ 6.51. Each value passes through StandardDouble before
                // concatenation, and every side is written negated.
                var left = (StandardDouble)(Width * _leftMargin);
                var right = (StandardDouble)(Width - left);
                var top = (StandardDouble)(Height * _topMargin);
                var bottom = (StandardDouble)(Height - top);

                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }

        /// <summary>
        /// Sore a copy of the device's coordinate to use
        /// </summary>
        public ICyvatiaCoordinate Coordinate
        {
            get
            {
                // Falls back to an empty coordinate on first read, so bindings get an object
                // rather than null before Device is set.
                if (_coordinate == null)
                {
                    _coordinate = new CyvatiaCoordinate();
                }

                return _coordinate;
            }

            set
            {
                _coordinate = value;
                OnPropertyChanged("Coordinate");
            }
        }

        public bool ShowIcon
        {
            get
            {
                // Reads _device, so Device must be assigned first; unit devices hide the icon.
                if (_device.IsUnit)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public double IconWidth
        {
            get
            {
                // The icon is a square 30% of Height, which is 30.6 at the default 102.
                return Height * 0.30;
            }
        }

        public double IconHeight
        {
            get
            {
                return Height * 0.30;
            }
        }

        /// <summary>
        /// Gets the margin for the UI control, controlling the size and placement of it
        /// </summary>
        public string IconMargin
        {
            get
            {
                // With Height 102: left ≈ 231.132 * 0.0704 * 0.05 ≈ 0.81 and top ≈ 95.49 * 1.35 ≈
                // 128.91, both negated; right and bottom are 0.
                var left = (StandardDouble)(Width * _leftMargin * 0.05);
                var right = (StandardDouble)(0);
                var top = (StandardDouble)(Height * _topMargin * 1.35);
                var bottom = (StandardDouble)(0);

                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }

        public double TextWidth
        {
            get
            {
                // Eleven sixteenths of Width, about 158.90 at the default Height.
                return (Width * 11d) / 16d;
            }
        }

        public double TextHeight
        {
            get
            {
                return Height * 0.40;
            }
        }

        /// <summary>
        /// Gets the margin for the UI control, controlling the size and placement of it
        /// </summary>
        public string TextMargin
        {
            get
            {
                // Unlike the other margins, left has no minus sign: at Height 102 it is 40.8,
                // while top is 95.49 * 1.40 ≈ 133.69, negated.
                var left = (StandardDouble)(Height * 0.40d);
                var right = (StandardDouble)(0);
                var top = (StandardDouble)(Height * _topMargin * 1.40);
                var bottom = (StandardDouble)(0);

                return left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }

        public string DeviceText
        {
            get
            {
                // Yields the device name, a line break, then the response action and alert title
                // joined as "action: title"; requires Device to be set.
                return _device.Name + "\n" + ResponseAction + ": " + AlertTitle;
            }
        }

        public IDevice Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
                // A new coordinate object is built from the device's Latitude and Longitude. The
                // agency, alert and response action are taken from the device's most recent
                // values, and Configure may then override AgencyId.
                Coordinate = new CyvatiaCoordinate() { Latitude = _device.Latitude, Longitude = _device.Longitude };
                AgencyId = _device.MostRecentAgency;
                CurrentAlert = _device.MostRecentAlert;
                ResponseAction = _device.MostRecentActionResponse;
                OnPropertyChanged("Device");
            }
        }

        public int AgencyId
        {
            get
            {
                return _agency;
            }
            set
            {
                _agency = value;
                OnPropertyChanged("AgencyId");
            }
        }
        #endregion

        #region Private Members
        
        /// <summary>
        /// How tall in pixels should the marker be 102 is about an inch long.
        /// </summary>
        private double _height = 102;
        private string _markerColor = "blue";
        private int _currentAlert;
        private string _responseAction;
        private string _alertTitle;
        /// <summary>
        /// Used to store a copy of the coordinate
        /// </summary>
        private ICyvatiaCoordinate _coordinate;
        /// <summary>
        /// Used to draw the map marker on the correct position on the bitmap
        /// </summary>
        private double _topMargin = 0.9362;
        /// <summary>
        /// Used to draw the map marker on the correct position on the bitmap
        /// </summary>
        private double _leftMargin = 0.0704;
        /// <summary>
        /// Ratio of image width to image height
        /// </summary>
        private double _widthToHeightRatio = 2.266;
        /// <summary>
        /// Ratio of image height to image width
        /// </summary>
        private double _heightToWidthRatio = 0.44131;
        /// <summary>
        /// Determines if the marker is visible
        /// </summary>
        private bool _visible;
        /// <summary>
        /// Stores the location of the image icon
        /// </summary>
        private string _imageIcon;

        #endregion

        #region Methods

        /// <summary>
        /// Configures this instance of the view model to display the device icon on the map at given coordinate
        /// </summary>
        public void Configure(IDevice device, int agency = -1)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            Device = device;
            // -1 means no agency was given. In that case the first membership's agency is used,
            // and with no memberships the MostRecentAgency set by the Device setter stays.
            if (agency != -1)
            {
                AgencyId = agency;
            }
            else if(Device.Memberships.Count > 0)
            {
                AgencyId = Device.Memberships[0].Agency;
            }
            // A size of zero or less keeps the current Height, which is 102 unless changed
            // earlier.
            int markerSize = _deviceSettingsModel.SelectMarkerSize();
            if (markerSize > 0)
            {
                Height = markerSize;
            }
            // The marker becomes visible only at the end, after its position, text and size are
            // set.
            Visible = Visibility.Visible;
        }

        #endregion
    }
}
