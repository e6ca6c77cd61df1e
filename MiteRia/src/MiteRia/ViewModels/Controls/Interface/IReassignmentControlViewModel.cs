/*
 * Declares the view model for reassigning devices. Configure takes an agency and a list of
 * devices, the user picks an assignment from Assignments, and ReassignmentCompleteEvent reports
 * the end of the process. A nested device list view model shows the devices.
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
    
    public interface IReassignmentControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAgency agency, List<IDevice> devices);

        // Events
        EventHandler<A91EventArgs> ReassignmentCompleteEvent { get; set; }

        // Properties
        IAgency Agency { get; set; }
        /// <summary>
        /// A plain List, so changes inside it raise no collection notifications.
        /// </summary>
        List<IDevice> Devices { get; set; }
        ObservableCollection<IAssignment> Assignments { get; set; }
        IAssignment CurrentAssignment { get; set; }
        RelayCommand AssignCommand { get; }
        RelayCommand CancelCommand { get; }
        /// <summary>
        /// Settable nested view model, so the owner can replace it.
        /// </summary>
        IDeviceListControlViewModel DeviceListControlViewModel { get; set; }
    }
}
