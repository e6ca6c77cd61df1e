/*
 * A bindable alert record: each setter stores its value and raises a change notification through
 * NotifyBase, even when the new value equals the old one. Coordinate, Received and
 * ReceivedMilitary have no fields of their own. They are computed from Latitude, Longitude and
 * Timestamp, and those setters also raise notifications for the computed names so bindings
 * refresh. Newtonsoft serializes the stored properties, skips Coordinate, and maps the
 * interface-typed members to concrete classes through converters. The constructor creates only the
 * two response dictionaries; the lists start as null.
 */
using MiteRia.Data.Interface;
using System;
using System.Collections.Generic;

using Util.MVVM;
using Util.JSON;
using Util.Extensions;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class Alert : NotifyBase<Alert>, IAlert
    {
        #region Properties

        private int _id;
        private int _messageId;
        private int _agency;
        private string _description;
        private string _address;
        private string _city;
        private string _state;
        private string _crossStreet;
        private string _cadCode;
        private string _mapCode;
        private string _units;
        /// <summary>
        /// Not created by the constructor, so it stays null until assigned or deserialized.
        /// </summary>
        private List<int> _unitsIds;
        private string _details;
        private string _place;
        private string _priority;
        private string _unit;
        /// <summary>
        /// Stored as float; Coordinate's setter narrows incoming values, keeping about seven
        /// significant digits.
        /// </summary>
        private float _latitude;
        private float _longitude;
        private int _timestamp;
        private string _source;
        private string _body;
        private bool _triggerRingtone;
        private string _ringtone;
        private string _charset;
        private bool _read;
        /// <summary>
        /// Null until assigned or deserialized, like _unitsIds.
        /// </summary>
        private List<IExternalData> _externalData;
        private IActionResponse _response;
        private Dictionary<int, string> _allResponses;
        private Dictionary<int, DateTime> _allResponseTimes;
        private bool _receivedFromGetAllVolatileData;
        private bool _nonEmergency;

        public int Id
        {
            get { return _id; }
            // Raised on every set, with no equality check, so assigning the same value still
            // updates bindings.
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public int MessageId
        {
            get { return _messageId; }
            set { _messageId = value; OnPropertyChanged("MessageId"); }
        }
        public int Agency
        {
            get { return _agency; }
            set { _agency = value; OnPropertyChanged("Agency"); }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }
        public string Address
        {
            get { return _address; }
            set { _address = value; OnPropertyChanged("Address"); }
        }
        public string City
        {
            get { return _city; }
            set { _city = value; OnPropertyChanged("City"); }
        }
        public string State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged("State"); }
        }
        public string Cross_Street
        {
            get { return _crossStreet; }
            set { _crossStreet = value; OnPropertyChanged("Cross_Street"); }
        }
        public string CAD_Code
        {
            get { return _cadCode; }
            set { _cadCode = value; OnPropertyChanged("CAD_Code"); }
        }
        public string Map_Code
        {
            get { return _mapCode; }
            set { _mapCode = value; OnPropertyChanged("Map_Code"); }
        }
        public string Units
        {
            get { return _units; }
            set { _units = value; OnPropertyChanged("Units"); }
        }
        public List<int> UnitsIds
        {
            get { return _unitsIds; }
            set { _unitsIds = value; OnPropertyChanged("UnitsIds"); }
        }
        public string Details
        {
            get { return _details; }
            set { _details = value; OnPropertyChanged("Details"); }
        }
        public string Place
        {
            get { return _place; }
            set { _place = value; OnPropertyChanged("Place"); }
        }
        public string Priority
        {
            get { return _priority; }
            set { _priority = value; OnPropertyChanged("Priority"); }
        }
        public string Unit
        {
            get { return _unit; }
            set { _unit = value; OnPropertyChanged("Unit"); }
        }
        // Declared after the address fields: CancelEdit restores in this order, and an edited address clears the position.
        public float Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged("Latitude");
                // Coordinate is computed from this field, so its binding is told as well.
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
        [JsonIgnore]
        public ICyvatiaCoordinate Coordinate
        {
            // A new object on every read, so changing the returned coordinate does not change the
            // alert; compare coordinates by value, not by reference.
            get { return new CyvatiaCoordinate() { Latitude = this.Latitude, Longitude = this.Longitude }; }
            set
            {
                // A null coordinate is stored as 0,0, which cannot be told apart from a real
                // position at 0,0.
                if (value != null)
                {
                    // Latitude is set before Longitude, so between the two sets Coordinate pairs
                    // the new latitude with the old longitude, and Coordinate is reported changed
                    // twice.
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
        /// <summary>
        /// Unix time the alert was received
        /// </summary>
        public int Timestamp
        {
            get { return _timestamp; }
            set
            {
                _timestamp = value;
                OnPropertyChanged("Timestamp");
                // Both Received and ReceivedMilitary come from Timestamp, so both are notified
                // here.
                OnPropertyChanged("Received");
                OnPropertyChanged("ReceivedMilitary");
            }
        }
        /// <summary>
        /// Timestamp as a UTC DateTime
        /// </summary>
        public DateTime Received
        {
            // Setting Received goes through Timestamp, so it keeps only as much precision as the
            // int holds.
            get { return this.Timestamp.ToDateTime().ToUniversalTime(); }
            set { this.Timestamp = value.ToUnixTimeStamp(); }
        }
        public string ReceivedMilitary
        {
            // 24-hour clock in the machine's local time zone, for example "14:05".
            get { return this.Received.ToLocalTime().ToString("HH:mm"); }
        }
        public string Source
        {
            get { return _source; }
            set { _source = value; OnPropertyChanged("Source"); }
        }
        public string Body
        {
            get { return _body; }
            set { _body = value; OnPropertyChanged("Body"); }
        }
        public bool TriggerRingtone
        {
            get { return _triggerRingtone; }
            set { _triggerRingtone = value; OnPropertyChanged("TriggerRingtone"); }
        }
        public string Ringtone
        {
            get { return _ringtone; }
            set { _ringtone = value; OnPropertyChanged("Ringtone"); }
        }
        public string Charset
        {
            get { return _charset; }
            set { _charset = value; OnPropertyChanged("Charset"); }
        }
        public bool Read
        {
            get { return _read; }
            set { _read = value; OnPropertyChanged("Read"); }
        }
        /// <summary>
        /// Deserializes each list item as ExternalData, the concrete class behind IExternalData.
        /// </summary>
        [JsonConverter(typeof(ListTypeConverter<IExternalData, ExternalData>))]
        public List<IExternalData> External_Data
        {
            get { return _externalData; }
            set { _externalData = value; OnPropertyChanged("External_Data"); }
        }
        /// <summary>
        /// Deserializes the response as ActionResponse.
        /// </summary>
        [JsonConverter(typeof(InterfaceConverter<IActionResponse, ActionResponse>))]
        public IActionResponse Response
        {
            get { return _response; }
            set { _response = value; OnPropertyChanged("Response"); }
        }
        /// <summary>
        /// Latest response of each device, by device id
        /// </summary>
        public Dictionary<int, string> AllResponses
        {
            get { return _allResponses; }
            set { _allResponses = value; OnPropertyChanged("AllResponses"); }
        }
        /// <summary>
        /// A dictionary separate from AllResponses; nothing in this class keeps their keys in step.
        /// </summary>
        public Dictionary<int, DateTime> AllResponseTimes
        {
            get { return _allResponseTimes; }
            set { _allResponseTimes = value; OnPropertyChanged("AllResponseTimes"); }
        }
        public bool ReceivedFromGetAllVolatileData
        {
            get { return _receivedFromGetAllVolatileData; }
            set { _receivedFromGetAllVolatileData = value; OnPropertyChanged("ReceivedFromGetAllVolatileData"); }
        }
        public bool Non_Emergency
        {
            get { return _nonEmergency; }
            set { _nonEmergency = value; OnPropertyChanged("Non_Emergency"); }
        }
        #endregion
        #region Methods
        /// <summary>
        /// The two dictionaries start empty, so a new alert can be filled without null checks;
        /// UnitsIds, External_Data and Response are not set here.
        /// </summary>
        public Alert()
        {
            this.AllResponses = new Dictionary<int, string>();
            this.AllResponseTimes = new Dictionary<int, DateTime>();
        }
        #endregion
    }
}
