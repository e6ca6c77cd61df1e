/*
 * A bindable assignment record whose setters each store a value and raise a change notification.
 * Devices is serialized as a list of IDevice and deserialized into Device objects through a
 * converter. HasDevices is stored on its own and never computed from Devices, so adding or
 * removing devices leaves it unchanged until it is set.
 */
using MiteRia.Data.Interface;
using System.Collections.ObjectModel;

using Util.MVVM;
using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class Assignment : NotifyBase<Assignment>, IAssignment
    {
        #region Properties

        private string _id;
        private int _agency;
        private string _title;
        private string _description;
        private int _locationId;
        private bool _override;
        private ObservableCollection<IDevice> _devices;
        private bool _hasDevices;

        /// <summary>
        /// 16 characters, zero padded ("0000000000000000" is Unassigned)
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }
        public int Agency
        {
            get { return _agency; }
            set { _agency = value; OnPropertyChanged("Agency"); }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }
        public int LocationId
        {
            get { return _locationId; }
            set { _locationId = value; OnPropertyChanged("LocationId"); }
        }
        public bool Override
        {
            get { return _override; }
            set { _override = value; OnPropertyChanged("Override"); }
        }
        /// <summary>
        /// Replacing the collection raises Devices; adding to the existing collection raises only
        /// the collection's own events.
        /// </summary>
        [JsonConverter(typeof(ObservableCollectionTypeConverter<IDevice, Device>))]
        public ObservableCollection<IDevice> Devices
        {
            get { return _devices; }
            set { _devices = value; OnPropertyChanged("Devices"); }
        }
        public bool HasDevices
        {
            get { return _hasDevices; }
            set { _hasDevices = value; OnPropertyChanged("HasDevices"); }
        }
        #endregion
        #region Methods
        public Assignment()
        {
            // Starts with an empty collection, so Devices is not null for a new assignment.
            this.Devices = new ObservableCollection<IDevice>();
        }
        #endregion
    }
}
