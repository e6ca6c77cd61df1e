/*
 * Holds four values delivered together, UserId, DeviceId, DeviceKey and AuthToken, as bindable
 * properties; each setter stores its value and raises a change notification, and the class has no
 * other logic.
 */
using MiteRia.Data.Interface;

using Util.MVVM;

namespace MiteRia.Data
{
    public class AuthResponse : NotifyBase<AuthResponse>, IAuthResponse
    {
        #region Properties

        private string _userId;
        private int _deviceId;
        private string _deviceKey;
        private string _authToken;

        public string UserId
        {
            get { return _userId; }
            set { _userId = value; OnPropertyChanged("UserId"); }
        }
        public int DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; OnPropertyChanged("DeviceId"); }
        }
        public string DeviceKey
        {
            get { return _deviceKey; }
            set { _deviceKey = value; OnPropertyChanged("DeviceKey"); }
        }
        public string AuthToken
        {
            get { return _authToken; }
            set { _authToken = value; OnPropertyChanged("AuthToken"); }
        }
        #endregion
    }
}
