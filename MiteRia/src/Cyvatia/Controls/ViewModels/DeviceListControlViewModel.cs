/*
 * Holds the device list shown by a list control, ordered by each device's agency-specific name.
 * Configure takes the devices and an agency id, writes that id onto every device, and replaces the
 * collection with a sorted copy, so bindings see one Devices change. A hold gesture bound to
 * HoldCommand becomes a DeviceHeld callback that carries the held device.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    /// <summary>
    /// ViewModel used for the DeviceListControl XAML
    /// </summary>
    public class DeviceListControlViewModel : ViewModelBase, IDeviceListControlViewModel
    {
        public DeviceListControlViewModel(ITranslationModel translationModel)
            : base(translationModel)
        {

        }

        #region Constants

        private ObservableCollection<IDevice> _devices;
        /// <summary>
        /// Starts at -1 until Configure supplies an agency; SortDevicesByName copies whatever value
        /// is here onto every device.
        /// </summary>
        private int _agencyId = -1;
        private RelayCommand _holdCommand;
        private EventHandler<A91EventArgs> _deviceHeld;

        #endregion

        #region Public Members

        /// <summary>
        /// A list of devices loaded from to plot on the map
        /// </summary>
        public ObservableCollection<IDevice> Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }

        public EventHandler<A91EventArgs> DeviceHeld
        {
            get
            {
                return _deviceHeld;
            }
            set
            {
                _deviceHeld = value;
            }
        }

        public RelayCommand HoldCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding shares one command
                // instance.
                if (_holdCommand == null)
                {
                    _holdCommand = new RelayCommand(HoldCommand_Execute);
                }

                return _holdCommand;
            }
        }

        #endregion

        #region Methods

        private void HoldCommand_Execute(object param)
        {
            // Nothing happens when no handler is attached or the parameter is not an IDevice;
            // otherwise the handler receives this view model as sender.
            if (DeviceHeld != null)
            {
                var device = param as IDevice;
                if (device != null)
                {
                    DeviceHeld(this, new A91EventArgs() { Device = device });
                }
            }
        }

        /// <summary>
        /// Resorts the device list alphabetically
        /// </summary>
        public void SortDevicesByName()
        {
            // Requires Devices to be set, which Configure guarantees. The agency context is
            // written to every device first, so the ordering below reads CurrentMembershipContext
            // only after each device carries AgencyId.
            for (int i = 0; i < Devices.Count(); i++)
            {
                Devices[i].CurrentAgencyContext = AgencyId;
            }

            // Assigning a new sorted collection, rather than moving items in place, goes through
            // the Devices setter and raises a single property change for the whole list.
            Devices = new ObservableCollection<IDevice>(Devices.OrderBy(x => x.CurrentMembershipContext.AgencyDeviceName));
        }

        /// <summary>
        /// The Agency ID used to determine what Membership's MemberName is displayed for each device
        /// </summary>
        public int AgencyId
        {
            get { return _agencyId; }
            set
            {
                _agencyId = value;
                OnPropertyChanged("AgencyId");
            }
        }

        /// <summary>
        /// Configures this instance of the view model to display the given devices
        /// </summary>
        public void Configure(IEnumerable<IDevice> devices, int agency_id)
        {
            if (devices == null)
            {
                throw new ArgumentNullException("devices");
            }

            // AgencyId must be set before sorting, because SortDevicesByName copies it onto the
            // devices.
            AgencyId = agency_id;

            Devices = new ObservableCollection<IDevice>(devices);

            SortDevicesByName();
        }        

        #endregion
    }
}
