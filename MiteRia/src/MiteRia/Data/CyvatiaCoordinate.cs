/*
 * Holds a map coordinate with optional postal address parts, and every setter raises a property
 * change through NotifyBase. The three numeric fields carry JsonProperty, so Newtonsoft.Json reads
 * and writes them directly even though they are private. The public StandardFloat properties wrap
 * those float fields.
 */
using Util.MVVM;
using MiteRia.Data.Interface;
using Newtonsoft.Json;

namespace MiteRia.Data {
	public class CyvatiaCoordinate : NotifyBase<CyvatiaCoordinate>, ICyvatiaCoordinate {
		[JsonProperty]
		private float _latitude;
		[JsonProperty]
		private float _longitude;
		[JsonProperty]
		private float _accuracy;
		private string _addressLine;
		private string _city;
		private string _state;
		private string _county;
		private string _country;
		private string _countryCode;
		private string _postalCode;


		/// <summary>
		/// Assigns the fields directly, so no property change is raised during construction.
		/// </summary>
		public CyvatiaCoordinate(float latitude, float longitude, float accuracy) {
			this._latitude = latitude;
			this._longitude = longitude;
			this._accuracy = accuracy;
		}

		public CyvatiaCoordinate() {
		}


		#region "ICyvatiaCoordinate Implementation"

		/// <summary>
		/// Returning the float field as StandardFloat, and assigning one back, relies on implicit
		/// conversions between the two types.
		/// </summary>
		public StandardFloat Latitude {
			get {
				return this._latitude;
			}
			set {
				this._latitude = value;
				this.OnPropertyChanged("Latitude");
			}
		}

		public StandardFloat Longitude {
			get {
				return _longitude;
			}
			set {
				this._longitude = value;
				this.OnPropertyChanged("Longitude");
			}
		}

		public StandardFloat Accuracy {
			get {
				return this._accuracy;
			}
			set {
				this._accuracy = value;
				this.OnPropertyChanged("Accuracy");
			}
		}

		public string AddressLine {
			get {
				return _addressLine;
			}
			set {
				this._addressLine = value;
				this.OnPropertyChanged("AddressLine");
			}
		}

		public string City {
			get {
				return _city;
			}
			set {
				this._city = value;
				this.OnPropertyChanged("City");
			}
		}

		public string State {
			get {
				return _state;
			}
			set {
				this._state = value;
				this.OnPropertyChanged("State");
			}
		}

		public string County {
			get {
				return _county;
			}
			set {
				this._county = value;
				this.OnPropertyChanged("County");
			}
		}

		public string Country {
			get {
				return _country;
			}
			set {
				this._country = value;
				this.OnPropertyChanged("Country");
			}
		}

		public string CountryCode {
			get {
				return _countryCode;
			}
			set {
				this._countryCode = value;
				this.OnPropertyChanged("CountryCode");
			}
		}

		public string PostalCode {
			get {
				return _postalCode;
			}
			set {
				this._postalCode = value;
				this.OnPropertyChanged("PostalCode");
			}
		}

		/// <summary>
		/// A point is invalid only at exactly 0,0. Any other pair counts as valid, including
		/// out-of-range degrees.
		/// </summary>
		public bool IsValid() {
			return this.Latitude != 0 || this.Longitude != 0;
		}

		#endregion
	}
}
