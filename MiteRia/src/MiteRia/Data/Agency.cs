/*
 * Agency is a bindable model of one agency: its name, location, ringtone and sound, pagegroups,
 * shift, response words, capabilities, alerts and assignments. Its setters raise property-change
 * notices through NotifyBase so bound views refresh; SelectedRingtone does so only when the value
 * actually changes. Coordinate has no field of its own and is built from and written through
 * Latitude and Longitude. The SendAlerts, CreateMarkers and ChatEnabled flags are read from the
 * Capabilities strings. The constructor gives each collection an empty instance, and Copy builds a
 * new Agency that shares those same collections.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Util.MVVM;
using Util.JSON;
using Util.MVVM.Interface;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class Agency : NotifyBase<Agency>, IAgency
    {
        #region Properties

        private int _id;
        private string _name;
        private float _latitude;
        private float _longitude;
        private string _selectedRingtone;
        private string _sound;
        private List<IPagegroup> _Pagegroups;
        private bool _lockPagegroups;
        private string _shift;
        private bool _lockShift;
        private int _previousShift;
        private List<string> _Response_Vocabulary;
        private int _Default_Pagegroup_Id;
        private List<string> _Capabilities;
        private ObservableCollection<IAlert> _Alerts;
        private ObservableCollection<IAssignment> _Assignments;
        private IAssignment _currentAssignment;
        private bool _overrideSilent;
        /// <summary>
        /// This flag starts true; the other bool fields start false.
        /// </summary>
        private bool _alertsShouldBeVisible = true;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }        
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
        public float Latitude
        {
            get { return _latitude; }
            set 
            { 
                _latitude = value; 
                OnPropertyChanged("Latitude");
                // Coordinate has no backing field, so this notice is the only way bindings on
                // Coordinate learn that the latitude changed.
                OnPropertyChanged("Coordinate");
            }
        }
        public float Longitude
        {
            get { return _longitude; }
            set 
            { 
                _longitude = value;
                OnPropertyChanged("Longitude");
                OnPropertyChanged("Coordinate");
            }
        }
        public ICyvatiaCoordinate Coordinate
        {
            // Each read builds a new coordinate object from the two floats. Editing the returned
            // object leaves this agency unchanged; assign Coordinate to move it.
            get { return new CyvatiaCoordinate() { Latitude = this.Latitude, Longitude = this.Longitude }; }
            set
            {
                if (value != null)
                {
                    // The values are written through the properties, cast to float to match the
                    // backing fields. Each assignment raises its own notice plus one for
                    // Coordinate, so one Coordinate set raises Coordinate twice.
                    this.Latitude = (float)value.Latitude;
                    this.Longitude = (float)value.Longitude;
                }
                else
                {
                    // A null coordinate resets the position to 0, 0 instead of leaving the old
                    // values in place.
                    this.Latitude = 0;
                    this.Longitude = 0;
                }
            }
        }
        public string SelectedRingtone
        {
            get
            {
                // An unset, null or empty ringtone reads as "alert". The fallback is stored on
                // read without raising a notice, so setting "" and then reading returns "alert".
                if (string.IsNullOrEmpty(_selectedRingtone))
                {
                    _selectedRingtone = "alert";
                }
                return _selectedRingtone;
            }
            set
            {
                // Assigning the value already held skips the notice.
                if (value != this._selectedRingtone)
                {
                    _selectedRingtone = value;
                    OnPropertyChanged("SelectedRingtone");
                }
            }
        }
        public string Sound
        {
            get { return _sound; }
            set { _sound = value; OnPropertyChanged("Sound"); }
        }
        /// <summary>
        /// The converter is given the interface type and the Pagegroup class so the interface-typed
        /// list can be rebuilt from JSON; Alerts, Assignments and CurrentAssignment use the same
        /// pattern with their own concrete types.
        /// </summary>
        [JsonConverter(typeof(ListTypeConverter<IPagegroup, Pagegroup>))]
        public List<IPagegroup> Pagegroups
        {
            get { return _Pagegroups; }
            set { _Pagegroups = value; OnPropertyChanged("Pagegroups"); }
        }
        public bool Lock_Pagegroups
        {
            get { return _lockPagegroups; }
            set { _lockPagegroups = value; OnPropertyChanged("Lock_Pagegroups"); }
        }
        public string Shift
        {
            get { return _shift; }
            set { _shift = value; OnPropertyChanged("Shift"); }
        }
        public bool Lock_Shift
        {
            get { return _lockShift; }
            set { _lockShift = value; OnPropertyChanged("Lock_Shift"); }
        }
        public int Previous_Shift
        {
            get { return _previousShift; }
            set { _previousShift = value; OnPropertyChanged("Previous_Shift");}
        }
        /// <summary>
        /// typical responses to an alert
        /// </summary>
        public List<string> Response_Vocabulary
        {
            get { return _Response_Vocabulary; }
            set { _Response_Vocabulary = value; OnPropertyChanged("Response_Vocabulary"); }
        }
        /// <summary>
        /// The default Pagegroup to display alerts on for this agency
        /// </summary>
        public int Default_Pagegroup_Id
        {
            get { return _Default_Pagegroup_Id; }
            set { _Default_Pagegroup_Id = value; OnPropertyChanged("Default_Pagegroup_Id"); }
        }

        /// <summary>
        /// Permissions for this device-agency combination
        /// </summary>
        public List<string> Capabilities
        {
            get { return _Capabilities; }
            // SendAlerts is computed from this list, so replacing the list also raises a notice
            // for it.
            set { _Capabilities = value; OnPropertyChanged("Capabilities"); OnPropertyChanged("SendAlerts"); }
        }
        [JsonConverter(typeof(ObservableCollectionTypeConverter<IAlert, Alert>))]
        public ObservableCollection<IAlert> Alerts
        {
            get { return _Alerts; }
            set
            {
                _Alerts = value;
                OnPropertyChanged("Alerts");
            }
        }
        [JsonConverter(typeof(ObservableCollectionTypeConverter<IAssignment, Assignment>))]
        public ObservableCollection<IAssignment> Assignments
        {
            get { return _Assignments; }
            set
            {
                _Assignments = value;
                OnPropertyChanged("Assignments");
            }
        }        
        [JsonConverter(typeof(InterfaceConverter<IAssignment, Assignment>))]
        public IAssignment CurrentAssignment
        {
            get { return _currentAssignment; }
            set
            {
                _currentAssignment = value;
                OnPropertyChanged("CurrentAssignment");
            }
        }
        public bool SendAlerts
        {
            // This is an exact, case-sensitive match on the string. For example, Capabilities of
            // ["chat"] gives false here, while ChatEnabled gives true.
            get { return this.Capabilities.Contains("create_alerts"); }
        }
        public bool CreateMarkers
        {
            get { return this.Capabilities.Contains("edit_locations"); }
        }
        public bool ChatEnabled
        {
            get { return this.Capabilities.Contains("chat"); }
        }
        public bool AlertsShouldBeVisible
        {
            get { return _alertsShouldBeVisible; }
            set { _alertsShouldBeVisible = value; OnPropertyChanged("AlertsShouldBeVisible"); }
        }
        public bool OverrideSilent
        {
            get { return _overrideSilent; }
            set { _overrideSilent = value; OnPropertyChanged("OverrideSilent"); }
        }
        public ChatNotificationModes ChatNotificationMode
        {
            get { return _chatNotificationMode; }
            set { _chatNotificationMode = value; OnPropertyChanged("ChatNotificationMode"); }
        }
        private ChatNotificationModes _chatNotificationMode;
        #endregion
        #region Methods
        public Agency()
        {
            // Each collection is assigned through its property, so it starts empty rather than
            // null and the capability flags can call Contains on a freshly built agency.
            this.Pagegroups = new List<IPagegroup>();
            this.Response_Vocabulary = new List<string>();
            this.Capabilities = new List<string>();
            this.Alerts = new ObservableCollection<IAlert>();
            this.Assignments = new ObservableCollection<IAssignment>();
        }
        public IAgency Copy()
        {
            // The new agency holds the same Alerts, Assignments, Capabilities, Pagegroups and
            // Response_Vocabulary instances as this one, so adding an alert through either agency
            // shows up in both. The lists the constructor creates are replaced right away by the
            // initializer. SelectedRingtone, CurrentAssignment, AlertsShouldBeVisible,
            // OverrideSilent and ChatNotificationMode are not carried over. On the copy they keep
            // their defaults, so the ringtone reads "alert" and AlertsShouldBeVisible is true.
            return new Agency()
            {
                Id = this.Id,
                Alerts = this.Alerts,
                Assignments = this.Assignments,
                Capabilities = this.Capabilities,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                Lock_Pagegroups = this.Lock_Pagegroups,
                Lock_Shift = this.Lock_Shift,
                Name = this.Name,
                Pagegroups = this.Pagegroups,
                Previous_Shift = this.Previous_Shift,
                Response_Vocabulary = this.Response_Vocabulary,
                Default_Pagegroup_Id = this.Default_Pagegroup_Id,
                Shift = this.Shift,
                Sound = this.Sound
            };
        }
        #endregion
    }
}
