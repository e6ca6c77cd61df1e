/*
 * Drives one map marker. Configure takes a marker location, copies its latitude and longitude into
 * Coordinate, applies the stored marker size as Height and makes the marker visible. Every size
 * and margin the view binds to is computed from Height, so the Height setter raises change
 * notifications for all of them. Selecting the marker raises LocationSelected with the location
 * and toggles the popout, while the edit command raises EditMarkerSelected instead. Properties
 * that read the location assume it has already been set, since they dereference it without a null
 * check.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    using Util.Dispatcher;
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Model.Interface;
    using Util.Ioc;
    using System.Linq.Expressions;
    using MiteRia.ViewModels.Controls.Interface;
    using MiteRia.Resources.Interface;
    using System.Windows.Interop;
    using System.ComponentModel.Design;
    using System.Windows.Controls;

    public class LocationMarkerControlViewModel : ViewModelBase, ILocationMarkerControlViewModel
    {
        private IDispatchHelper _dispatchHelper;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IIconModel _iconModel;
        private IAgencyModel _agencyModel;

        private ICyvatiaCoordinate _coordinate;
        private IMarkerLocation _markerLocation;
        private bool _visible = false;
        private bool _popoutVisible = false;

        /// <summary>
        /// Default height until Configure applies a positive stored marker size; every other
        /// dimension scales from it.
        /// </summary>
        private double _height = 89;
        /// <summary>
        /// Width is Height times this ratio, and setting Width stores a Height of the width times
        /// the next ratio. The two are near reciprocals: a Width of 72 gives a Height of about
        /// 89.0, which maps back to a Width of about 72.0.
        /// </summary>
        private double _widthToHeightRatio = 0.809;
        private double _heightToWidthRatio = 1.2361;
        private double _leftMargin = 0.4933;
        private double _topMargin = 0.8125;
        private string _imageIcon = "icon-cyvatia.png";

        /// <summary>
        /// Exposed as a plain delegate property rather than an event, so assigning replaces any
        /// existing handler, and += works through a get followed by a set.
        /// </summary>
        private event EventHandler<A91EventArgs> _locationSelected;
        public EventHandler<A91EventArgs> LocationSelected
        {
            get {
                return _locationSelected;
            }
            set {
                _locationSelected = value;
            }
        }

        private event EventHandler<A91EventArgs> _editMarkerSelected;
        public EventHandler<A91EventArgs> EditMarkerSelected
        {
            get
            {
                return _editMarkerSelected;
            }
            set
            {
                _editMarkerSelected = value;
            }
        }

        private BitmapImage _iconSource;
        private BitmapImage _resourceSource;

        private RelayCommand _selectedCommand;
        public RelayCommand SelectedCommand
        {
            get
            {
                if (_selectedCommand == null)
                {
                    _selectedCommand = new RelayCommand(param => SelectedCommand_Execute(param), param => SelectedCommand_CanExecute(param));
                }
                return _selectedCommand;
            }
        }
        private void SelectedCommand_Execute(Object param)
        {
            this.SelectThisMarker();
        }

        private RelayCommand _editMarkerCommand;
        public RelayCommand EditMarkerCommand
        {
            get
            {
                if (_editMarkerCommand == null)
                {
                    _editMarkerCommand = new RelayCommand(param => EditMarkerCommand_Execute(param));
                }
                return _editMarkerCommand;
            }
        }
        private bool _canEditMarker;

        private void EditMarkerCommand_Execute(Object param)
        {
            if (this.EditMarkerSelected != null)
            {
                this.EditMarkerSelected.Invoke(this, new A91EventArgs()
                {
                    MarkerLocation = this.MarkerLocation
                });
            }
        }

        /// <summary>
        /// Notifies any listener first, then toggles the popout: Collapsed becomes Visible and
        /// Visible becomes Collapsed, so a second selection hides it again.
        /// </summary>
        public void SelectThisMarker()
        {
            if (this.LocationSelected != null)
            {
                A91EventArgs e = new A91EventArgs()
                {
                    MarkerLocation = this.MarkerLocation
                };

                this.LocationSelected(this, e);
            }

            if (this.PopoutVisible == System.Windows.Visibility.Collapsed)
                this.PopoutVisible = System.Windows.Visibility.Visible;
            else
                this.PopoutVisible = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Selection is disabled only when the name and the description are both null or empty.
        /// MarkerLocation must already be set.
        /// </summary>
        public bool SelectedCommand_CanExecute(Object param)
        {
            if (string.IsNullOrEmpty(_markerLocation.Name) && string.IsNullOrEmpty(_markerLocation.Description))
                return false;
            return true;
        }

        public bool CanEditMarker {
            get {
                return _canEditMarker;
            }
            set {
                _canEditMarker = value;
                OnPropertyChanged("CanEditMarker");
            }
        }

        /// <summary>
        /// A null name stays null. Names longer than 30 characters are cut to 30 and given "...",
        /// so a 35-character name becomes 33 characters.
        /// </summary>
        public string PopoutText
        {
            get {
                string result = _markerLocation.Name;
                if (result != null && result.Length > 30)
                    result = result.Substring(0, 30) + "...";
                return result;
            }
        }

        /// <summary>
        /// Visible when the location lists at least one resource.
        /// </summary>
        public System.Windows.Visibility ResourceVisible
        {
            get
            {
                if (_markerLocation.Resources.Count > 0)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility Visible
        {
            get
            {
                if (_visible)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            set
            {
                if (value == System.Windows.Visibility.Visible)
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
        
        public System.Windows.Visibility PopoutVisible
        {
            get {
                if (_popoutVisible)
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            set {
                if (value == System.Windows.Visibility.Visible)
                {
                    _popoutVisible = true;
                }
                else
                {
                    _popoutVisible = false;
                }
                OnPropertyChanged("PopoutVisible");
            }
        }

        /// <summary>
        /// Scales the resource badge from 72 by 18 at the default height of 89; for example, a
        /// Height of 178 gives 144 by 36.
        /// </summary>
        public double ResourceWidth
        {
            get {
                return 72.0 * (this.Height / 89.0);
            }
        }
        
        public double ResourceHeight
        {
            get {
                return 18.0 * (this.Height / 89.0);
            }
        }

        /// <summary>
        /// Each part is prefixed with a minus sign, giving a negative Thickness in left, top,
        /// right, bottom order. At Height 89 the values are 36, 133.5, 36 and 0.
        /// </summary>
        public string ResourceMargin
        {
            get {
                StandardDouble left = (StandardDouble)(this.ResourceWidth / 2);
                StandardDouble right = (StandardDouble)(this.ResourceWidth - left);
                StandardDouble top = (StandardDouble)(this.Height * 1.5);
                StandardDouble bottom = (StandardDouble)0;
                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }
        
        /// <summary>
        /// Twice the marker width, with a floor of 100. Height 89 gives a Width of about 72.0 and a
        /// popout width of about 144.0, while Height 50 gives 80.9, which is raised to 100, so
        /// PopoutHeight becomes about 33.3.
        /// </summary>
        public double PopoutWidth
        {
            get {
                double result = this.Width * 2;
                if (result < 100)
                    result = 100;
                return result;
            }
        }
        
        public double PopoutHeight
        {
            get {
                return this.PopoutWidth / 3;
            }
        }
        
        public string PopoutMargin
        {
            get {
                StandardDouble left = (StandardDouble)(this.PopoutWidth);
                StandardDouble right = (StandardDouble)0;
                StandardDouble top = (StandardDouble)(this.Height);
                StandardDouble bottom = (StandardDouble)0;
                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }
        
        /// <summary>
        /// The icon is square at 37 percent of Height, about 32.9 at the default of 89.
        /// </summary>
        public double IconWidth
        {
            get {
                return (this.Height * 0.37);
            }
        }
        
        public double IconHeight
        {
            get {
                return (this.Height * 0.37);
            }
        }
        
        /// <summary>
        /// The top offset is Height times _topMargin times 1.2, which is about 86.8 at Height 89.
        /// The left offset is 47 percent of the icon width, and the right offset takes the rest.
        /// </summary>
        public string IconMargin
        {
            get {
                StandardDouble left = (StandardDouble)(this.IconWidth * 0.47);
                StandardDouble right = (StandardDouble)(this.IconWidth - left);
                StandardDouble top = (StandardDouble)(this.Height * _topMargin * 1.2);
                StandardDouble bottom = (StandardDouble)(0);
                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }
        
        /// <summary>
        /// Derived from _height, so it has no backing field. The setter stores a new Height, which
        /// in turn announces Width along with every other derived size.
        /// </summary>
        public double Width
        {
            get {
                return this._height * _widthToHeightRatio;
            }
            set {
                this.Height = _heightToWidthRatio * value;
                this.OnPropertyChanged("Width");
            }
        }
        
        public double Height
        {
            get {
                return this._height;
            }
            // None of the properties derived from Height has a setter, so each one must be
            // announced here. A new derived property needs a line added, or bound views will keep
            // its old value.
            set {
                this._height = value;
                this.OnPropertyChanged("Height");
                this.OnPropertyChanged("Width");
                this.OnPropertyChanged("Margin");
                this.OnPropertyChanged("IconWidth");
                this.OnPropertyChanged("IconHeight");
                this.OnPropertyChanged("IconMargin");
                this.OnPropertyChanged("ResourceWidth");
                this.OnPropertyChanged("ResourceHeight");
                this.OnPropertyChanged("ResourceMargin");
                this.OnPropertyChanged("PopoutHeight");
                this.OnPropertyChanged("PopoutWidth");
                this.OnPropertyChanged("PopoutMargin");
            }
        }
        
        /// <summary>
        /// The left and top parts are the fractions _leftMargin and _topMargin of Width and Height,
        /// and right and bottom take the remainders. At Height 89 they are about 35.5, 72.3, 36.5
        /// and 16.7.
        /// </summary>
        public string Margin {
            get {
                StandardDouble left = (StandardDouble)(this.Width * _leftMargin);
                StandardDouble right = (StandardDouble)(this.Width - left);
                StandardDouble top = (StandardDouble)(this.Height * _topMargin);
                StandardDouble bottom = (StandardDouble)(this.Height - top);
                return "-" + left + ",-" + top + ",-" + right + ",-" + bottom;
            }
        }

        /// <summary>
        /// Built once from the URI string that the icon model returns, then cached, so later reads
        /// never call the icon model again.
        /// </summary>
        public BitmapImage ResourceSource
        {
            get {
                if (this._resourceSource == null)
                {
                    this._resourceSource = new BitmapImage(new Uri(_iconModel.GetAssetPath("pin-accessory.png", "location", "pack://application:,,,/MiteRiaNet4;component/Images/")));
                }
                return this._resourceSource;
            }
        }

        /// <summary>
        /// Never returns null: a blank coordinate is created on the first read if none has been
        /// set.
        /// </summary>
        public ICyvatiaCoordinate Coordinate
        {
            get
            {
                if (this._coordinate == null)
                {
                    this._coordinate = new CyvatiaCoordinate();
                }
                return this._coordinate;
            }
            set {
                this._coordinate = value;
                this.OnPropertyChanged("Coordinate");
            }
        }
        
        public IMarkerLocation MarkerLocation
        {
            get {
                return this._markerLocation;
            }
            // The value must not be null, because its latitude and longitude are read straight
            // away to build a new Coordinate object.
            set {
                this._markerLocation = value;
                this.Coordinate = new CyvatiaCoordinate()
                {
                    Latitude = this._markerLocation.Latitude,
                    Longitude = this._markerLocation.Longitude
                };
                this.OnPropertyChanged("MarkerLocation");
                // Also announces ResourceVisible and PopoutText, since both read the location.
                this.OnPropertyChanged("ResourceVisible");
                this.OnPropertyChanged("PopoutText");
            }
        }

        public LocationMarkerControlViewModel(IDispatchHelper dispatchHelper, IDeviceSettingsModel deviceSettingsModel, IIconModel iconModel, IAgencyModel agencyModel, ITranslationModel translationModel) : base(translationModel)
        {
            this._dispatchHelper = dispatchHelper;
            this._deviceSettingsModel = deviceSettingsModel;
            this._iconModel = iconModel;
            this._agencyModel = agencyModel;
        }
        
        /// <summary>
        /// A null location throws ArgumentNullException before any state changes. A stored marker
        /// size of zero or less keeps the current Height (89 by default), and the marker is made
        /// visible only after the location and size are set.
        /// </summary>
        public async Task Configure(IMarkerLocation location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }
            this.MarkerLocation = location;

            int marker_size = _deviceSettingsModel.SelectMarkerSize();
            if (marker_size > 0)
            {
                this.Height = marker_size;
            }
            
            this.Visible = System.Windows.Visibility.Visible;
        }
    }
}
