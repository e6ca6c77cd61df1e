/*
 * A notifying data record that pairs an id, an alert number and an originator with a list of
 * external links. Each property setter stores its backing field and then calls OnPropertyChanged
 * with that property's own name. The ExternalLinks list is typed by interface and is read from
 * JSON through a converter.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;

using Util.MVVM;
using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class ExternalData : NotifyBase<ExternalData>, IExternalData
    {
        #region Properties

        private int _id;
        private int _alert;
        private int _originatorId;
        private string _originatorName;
        private List<IExternalLink> _externalLinks;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public int Alert
        {
            get { return _alert; }
            set { _alert = value; OnPropertyChanged("Alert"); }
        }
        public int Originator_Id
        {
            get { return _originatorId; }
            set { _originatorId = value; OnPropertyChanged("Originator_Id"); }
        }
        public string Originator_Name
        {
            get { return _originatorName; }
            set { _originatorName = value; OnPropertyChanged("Originator_Name"); }
        }
        /// <summary>
        /// Json.NET cannot create an interface-typed element on its own, so this attribute pairs
        /// IExternalLink with the concrete ExternalLink class for the list.
        /// </summary>
        [JsonConverter(typeof(ListTypeConverter<IExternalLink, ExternalLink>))]
        public List<IExternalLink> ExternalLinks
        {
            get { return _externalLinks; }
            set { _externalLinks = value; OnPropertyChanged("ExternalLinks"); }
        }
        #endregion
    }
}
