/*
 * A notifying record for one external link: URL, alternate URL, type, title, device id and icon.
 * Every setter writes its field and then calls OnPropertyChanged with the matching property name.
 */
using MiteRia.Data.Interface;

using Util.MVVM;

namespace MiteRia.Data
{
    /// <summary>
    /// ExternalData's JsonConverter attribute names this class as the concrete type behind each
    /// IExternalLink in its list. Under Json.NET's default naming, renaming a property here changes
    /// the JSON key it binds to.
    /// </summary>
    public class ExternalLink : NotifyBase<ExternalLink>, IExternalLink
    {
        #region Properties

        private string _url;
        private string _type;
        private string _title;
        private int _deviceId;
        private string _icon;
        private string _alternateUrl;

        public string Url
        {
            get { return _url; }
            set { _url = value; OnPropertyChanged("Url"); }
        }
        public string Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        public int Device_Id
        {
            get { return _deviceId; }
            set { _deviceId = value; OnPropertyChanged("Device_Id"); }
        }
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged("Icon"); }
        }
        public string AlternateUrl
        {
            get { return _alternateUrl; }
            set { _alternateUrl = value; OnPropertyChanged("AlternateUrl"); }
        }
        #endregion
    }
}
