/*
 * A map marker record that is read from and written to JSON and notifies on every change. Latitude
 * and Longitude are stored as floats but exposed as StandardFloat, and each of their setters also
 * announces Coordinate. Coordinate is a computed view that is rebuilt from the two values on every
 * read and is left out of JSON. The constructor starts Resources as an empty list, and Equals
 * compares the marker's scalar fields.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;

using Util.MVVM;
using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class MarkerLocation : NotifyBase<MarkerLocation>, IMarkerLocation
    {
        #region Properties

        private int _id;
        private int _agency;
        private string _name;
        private string _description;
        private float _latitude;
        private float _longitude;
        private int _expiration;
        private int _iconId;
        private string _iconColor;
        private string _iconFilename;
        private List<IResource> _resources;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public int Agency
        {
            get { return _agency; }
            set { _agency = value; OnPropertyChanged("Agency"); }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }
        /// <summary>
        /// StandardFloat must convert implicitly to and from float for this getter and setter to
        /// compile; the field itself keeps the plain float.
        /// </summary>
        public StandardFloat Latitude
        {
            get { return _latitude; }
            set
            {
                _latitude = value;
                OnPropertyChanged("Latitude");
                // Coordinate has no field of its own, so a view bound to it only refreshes because
                // the latitude and longitude setters raise its name too.
                OnPropertyChanged("Coordinate");
            }
        }
        public StandardFloat Longitude
        {
            get { return _longitude; }
            set
            {
                _longitude = value;
                OnPropertyChanged("Longitude");
                OnPropertyChanged("Coordinate");
            }
        }
        /// <summary>
        /// Unix time the marker expires, 0 for never
        /// </summary>
        public int Expiration
        {
            get { return _expiration; }
            set { _expiration = value; OnPropertyChanged("Expiration"); }
        }
        /// <summary>
        /// Json.NET ignores this property because it only repackages Latitude and Longitude, which
        /// are serialized themselves.
        /// </summary>
        [JsonIgnore]
        public ICyvatiaCoordinate Coordinate
        {
            // Each read returns a new object, so changing the returned coordinate does not move
            // the marker; assign Coordinate instead.
            get { return new CyvatiaCoordinate() { Latitude = this.Latitude, Longitude = this.Longitude }; }
            set
            {
                // The assignment goes through the Latitude and Longitude setters, so the
                // Coordinate notification is raised twice. A null coordinate resets the marker to
                // 0,0.
                if (value != null)
                {
                    this.Latitude = value.Latitude;
                    this.Longitude = value.Longitude;
                }
                else
                {
                    this.Latitude = 0;
                    this.Longitude = 0;
                }
            }
        }
        public int Icon_Id
        {
            get { return _iconId; }
            set { _iconId = value; OnPropertyChanged("Icon_Id"); }
        }
        public string Icon_Color
        {
            get { return _iconColor; }
            set { _iconColor = value; OnPropertyChanged("Icon_Color"); }
        }
        public string Icon_Filename
        {
            get { return _iconFilename; }
            set { _iconFilename = value; OnPropertyChanged("Icon_Filename"); }
        }
        [JsonConverter(typeof(ListTypeConverter<IResource, Resource>))]
        public List<IResource> Resources
        {
            get { return _resources; }
            set { _resources = value; OnPropertyChanged("Resources"); }
        }
        #endregion
        #region Methods
        public MarkerLocation()
        {
            // Starting with an empty list lets callers add resources without a null check, though
            // a later assignment of null can still replace it.
            this.Resources = new List<IResource>();
        }
        public bool Equals(IMarkerLocation val)
        {
            // Resources and Coordinate are not compared, and coordinates are compared as exact
            // float values, so 45.5 and 45.50001 differ. This method overloads object.Equals
            // rather than overriding it.
            return val != null
                && val.Id == this.Id
                && val.Agency == this.Agency
                && val.Name == this.Name
                && val.Description == this.Description
                && (float)val.Latitude == (float)this.Latitude
                && (float)val.Longitude == (float)this.Longitude
                && val.Expiration == this.Expiration
                && val.Icon_Id == this.Icon_Id
                && val.Icon_Color == this.Icon_Color
                && val.Icon_Filename == this.Icon_Filename;
        }
        #endregion
    }
}
