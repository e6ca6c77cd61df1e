/*
 * Declares the view model for a list of agencies and their assignments. Configure receives the
 * agency collection, and each assignment is shown through its own
 * IAssignmentDevicesControlViewModel. Selected devices are gathered in Devices_Selected, which
 * ClearDeviceSelection acts on. Agency selection and the request to open reassignment go to
 * listeners through handler properties.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IAssignmentListControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(ObservableCollection<IAgency> agencies);
        void ClearDeviceSelection();

        // Events
        EventHandler<A91EventArgs> AgencySelectedEvent { get; set; }
        EventHandler<A91EventArgs> RequestToNavigateToReassignmentEvent { get; set; }

        // Properties
        ObservableCollection<IAgency> Agencies { get; set; }
        /// <summary>
        /// One child view model per assignment, each with its own nested device list.
        /// </summary>
        ObservableCollection<IAssignmentDevicesControlViewModel> AssignmentDevicesViewModels { get; set; }
        bool AssignmentButtonVisible { get; set; }
        IAgency CurrentAgency { get; set; }
        /// <summary>
        /// Settable ObservableCollection: edits in place raise collection notifications, while
        /// assigning a new instance changes which collection bound views observe.
        /// </summary>
        ObservableCollection<IDevice> Devices_Selected { get; set; }
        RelayCommand NavigateToReassignmentCommand { get; }
    }

}
