/*
 * Records one device's action on an alert and raises property change notifications through
 * NotifyBase. Time is stored only as Unix seconds. TimeStamp converts to and from that value on
 * each read and write, so UnixTimeStamp is its single backing store.
 */
using System;
using MiteRia.Data.Interface;
using Util.Extensions;
using Util.MVVM;

namespace MiteRia.Data {
	public class ActionResponse : NotifyBase<ActionResponse>, IActionResponse {
		private string _actionType;
		private int _alertId;
		private int _unixTimeStamp;
		private DateTime _timeStamp;
		private int _deviceId;

		#region "IActionResponse Implementation"

		public string ActionType {
			get {
				return _actionType;
			}
			set {
				_actionType = value;
				this.OnPropertyChanged("ActionType");
			}
		}

		public int AlertId {
			get {
				return _alertId;
			}
			set {
				_alertId = value;
				this.OnPropertyChanged("AlertId");
			}
		}

		public int UnixTimeStamp {
			get {
				return _unixTimeStamp;
			}
			set {
				_unixTimeStamp = value;
				this.OnPropertyChanged("UnixTimeStamp");
				// TimeStamp has no field of its own, so its listeners are notified here whenever
				// the Unix value changes.
				this.OnPropertyChanged("TimeStamp");
			}
		}

		public DateTime TimeStamp {
			get {
				return UnixTimeStamp.ToDateTime();
			}
			set {
				// Setting TimeStamp goes through the UnixTimeStamp setter, so both change
				// notifications fire.
				UnixTimeStamp = value.ToUnixTimeStamp();
			}
		}

		public int DeviceId {
			get {
				return _deviceId;
			}
			set {
				_deviceId = value;
				this.OnPropertyChanged("DeviceId");
			}
		}

		#endregion
	}
}
