/*
 * A bindable device record: setters store values and raise change notifications, including for the
 * computed properties that depend on them. Times are stored as int Unix timestamps with DateTime
 * views over them, and Coordinate is a view over Latitude and Longitude. CurrentAgencyContext
 * picks which entry of Memberships CurrentMembershipContext returns. Equals compares Id only. Copy
 * makes a new device with a new Memberships collection that holds the same membership objects.
 * IsExpired compares the position expiry with the current UTC time.
 */
using MiteRia.Data.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Util.MVVM;
using Util.JSON;
using Util.Extensions;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class Device : NotifyBase<Device>, IDevice
    {
        #region Properties

        private int _id;
        private string _name;
        private string _mostRecentActionResponse;
        private int _mostRecentAlert;
        private int _mostRecentResponseUnixTimeStamp;
        private int _mostRecentAgency;
        private int _currentAgencyContext;
        private float _latitude;
        private float _longitude;
        private int _positionUnixTimeStamp;
        /// <summary>
        /// Starts at 0, so a new device counts as expired until an expiry is set.
        /// </summary>
        private int _positionExpirationUnixTimeStamp;
        private ObservableCollection<IMembership> _memberships;
        private string _currentIconColor;
        private string _currentDeviceName;
        private string _currentIconFileName;
        private bool _selected;
        /// <summary>
        /// A concrete Unit rather than an interface; IsUnit is computed from it.
        /// </summary>
        private Unit _unit;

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
        public string MostRecentActionResponse
        {
            get { return _mostRecentActionResponse; }
            set { _mostRecentActionResponse = value; OnPropertyChanged("MostRecentActionResponse"); }
        }
        public int MostRecentAlert
        {
            get { return _mostRecentAlert; }
            set { _mostRecentAlert = value; OnPropertyChanged("MostRecentAlert"); }
        }
        public int MostRecentResponse_UnixTimeStamp
        {
            get { return _mostRecentResponseUnixTimeStamp; }
            set
            {
                _mostRecentResponseUnixTimeStamp = value;
                OnPropertyChanged("MostRecentResponse_UnixTimeStamp");
                // MostRecentResponseTime is computed from this value, so it is notified too.
                OnPropertyChanged("MostRecentResponseTime");
            }
        }
        public DateTime MostRecentResponseTime
        {
            // Unlike Alert.Received, no ToUniversalTime is applied; the result is whatever
            // ToDateTime returns.
            get { return this.MostRecentResponse_UnixTimeStamp.ToDateTime(); }
            set { this.MostRecentResponse_UnixTimeStamp = value.ToUnixTimeStamp(); }
        }
        public int MostRecentAgency
        {
            get { return _mostRecentAgency; }
            set { _mostRecentAgency = value; OnPropertyChanged("MostRecentAgency"); }
        }
        public int CurrentAgencyContext
        {
            get { return _currentAgencyContext; }
            set
            {
                _currentAgencyContext = value;
                OnPropertyChanged("CurrentAgencyContext");
                // CurrentMembershipContext depends on this id, so it is notified too.
                OnPropertyChanged("CurrentMembershipContext");
            }
        }
        [JsonIgnore]
        public ICyvatiaCoordinate Coordinate
        {
            // A new object on every read; changing it does not move the device.
            get { return new CyvatiaCoordinate() { Latitude = this.Latitude, Longitude = this.Longitude }; }
            set
            {
                // A null coordinate is stored as 0,0.
                if (value != null)
                {
                    this.Latitude = (float)value.Latitude;
                    this.Longitude = (float)value.Longitude;
                }
                else
                {
                    this.Latitude = 0;
                    this.Longitude = 0;
                }
            }
        }
        public float Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged("Latitude");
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
        public int Position_UnixTimeStamp
        {
            get { return _positionUnixTimeStamp; }
            set
            {
                _positionUnixTimeStamp = value;
                OnPropertyChanged("Position_UnixTimeStamp");
                // PositionTime is computed from this value.
                OnPropertyChanged("PositionTime");
            }
        }
        public DateTime PositionTime
        {
            get { return this.Position_UnixTimeStamp.ToDateTime(); }
            set { this.Position_UnixTimeStamp = value.ToUnixTimeStamp(); }
        }
        public int PositionExpiration_UnixTimeStamp
        {
            get { return _positionExpirationUnixTimeStamp; }
            set
            {
                _positionExpirationUnixTimeStamp = value;
                OnPropertyChanged("PositionExpiration_UnixTimeStamp");
                // PositionExpiration is computed from this value.
                OnPropertyChanged("PositionExpiration");
            }
        }
        public DateTime PositionExpiration
        {
            get { return this.PositionExpiration_UnixTimeStamp.ToDateTime(); }
            set { this.PositionExpiration_UnixTimeStamp = value.ToUnixTimeStamp(); }
        }
        [JsonConverter(typeof(ObservableCollectionTypeConverter<IMembership, Membership>))]
        public ObservableCollection<IMembership> Memberships
        {
            get { return _memberships; }
            set
            {
                _memberships = value;
                OnPropertyChanged("Memberships");
                // Only replacing the collection notifies CurrentMembershipContext; adding or
                // removing memberships in the existing collection does not.
                OnPropertyChanged("CurrentMembershipContext");
            }
        }
        /// <summary>
        /// The membership of this device in the agency CurrentAgencyContext
        /// </summary>
        [JsonIgnore]
        public IMembership CurrentMembershipContext
        {
            // Null when no membership matches; with duplicates, the first one in the collection
            // wins.
            get { return this.Memberships.FirstOrDefault(x => x.Agency == this.CurrentAgencyContext); }
        }
        public string CurrentIconColor
        {
            get { return _currentIconColor; }
            set { _currentIconColor = value; OnPropertyChanged("CurrentIconColor"); }
        }
        public string CurrentDeviceName
        {
            get { return _currentDeviceName; }
            set { _currentDeviceName = value; OnPropertyChanged("CurrentDeviceName"); }
        }
        public string CurrentIconFileName
        {
            get { return _currentIconFileName; }
            set { _currentIconFileName = value; OnPropertyChanged("CurrentIconFileName"); }
        }
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; OnPropertyChanged("Selected"); }
        }
        public Unit Unit
        {
            get { return _unit; }
            set
            {
                _unit = value;
                OnPropertyChanged("Unit");
                // IsUnit is computed from Unit, so it is notified too.
                OnPropertyChanged("IsUnit");
            }
        }
        public bool IsUnit
        {
            get { return this.Unit != null; }
        }
        #endregion
        #region Methods
        public Device()
        {
            // Starts empty so CurrentMembershipContext and GetMembership can search a new device.
            this.Memberships = new ObservableCollection<IMembership>();
        }
        public bool IsExpired()
        {
            // A strict comparison: an expiry equal to the current timestamp is not yet expired,
            // and a fresh device with expiry 0 is expired.
            return this.PositionExpiration_UnixTimeStamp < DateTime.UtcNow.ToUnixTimeStamp();
        }
        public bool Equals(IDevice d)
        {
            // Only the Id is compared; two devices with Id 7 are equal even if names, positions or
            // memberships differ, and null gives false.
            return d != null && d.Id == this.Id;
        }
        public IDevice Copy()
        {
            // Memberships gets a new collection holding the same membership objects, so adding to
            // the copy's list leaves the original alone but editing a membership affects both;
            // Unit is the same reference.
            return new Device()
            {
                Id = this.Id,
                Name = this.Name,
                MostRecentActionResponse = this.MostRecentActionResponse,
                MostRecentAlert = this.MostRecentAlert,
                MostRecentResponse_UnixTimeStamp = this.MostRecentResponse_UnixTimeStamp,
                MostRecentAgency = this.MostRecentAgency,
                CurrentAgencyContext = this.CurrentAgencyContext,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                Position_UnixTimeStamp = this.Position_UnixTimeStamp,
                PositionExpiration_UnixTimeStamp = this.PositionExpiration_UnixTimeStamp,
                Memberships = new ObservableCollection<IMembership>(this.Memberships),
                CurrentIconColor = this.CurrentIconColor,
                CurrentDeviceName = this.CurrentDeviceName,
                CurrentIconFileName = this.CurrentIconFileName,
                Selected = this.Selected,
                Unit = this.Unit
            };
        }
        /// <summary>
        /// The membership of this device in the given agency
        /// </summary>
        public IMembership GetMembership(int agencyId)
        {
            // The same lookup as CurrentMembershipContext, for an agency id given by the caller;
            // null when the device has no membership there.
            return this.Memberships.FirstOrDefault(x => x.Agency == agencyId);
        }
        #endregion
    }
}
