/*
 * Declares a view model for the devices of one agency. Configure takes any IEnumerable of devices
 * plus the agency id, and the devices are exposed as an ObservableCollection for binding. A hold
 * command and the DeviceHeld handler report a held device, and SortDevicesByName can be called
 * from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {
    public interface IDeviceListControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IEnumerable<IDevice> devices, int agency_id);
        /// <summary>
        /// Called from outside, so an owner can trigger this ordering after Configure or after
        /// Devices changes.
        /// </summary>
        void SortDevicesByName();

        // Events
        EventHandler<A91EventArgs> DeviceHeld { get; set; }

        // Properties
        int AgencyId { get; set; }
        RelayCommand HoldCommand { get; }
        /// <summary>
        /// Settable, so the list can be replaced by a new collection; views bound to the old
        /// instance see nothing until PropertyChanged is raised for it.
        /// </summary>
        ObservableCollection<IDevice> Devices { get; set; }
    }
}
