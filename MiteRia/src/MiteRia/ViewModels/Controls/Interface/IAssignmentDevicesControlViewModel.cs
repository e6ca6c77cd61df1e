/*
 * Declares a view model that pairs one assignment with its agency and a nested device list view
 * model; it is configured from the assignment.
 */
using System;
using System.ComponentModel;
using MiteRia.Data.Interface;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IAssignmentDevicesControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAssignment assignment);

        // Properties
        IAgency Agency { get; set; }
        IAssignment Assignment { get; set; }
        bool AssignmentVisible { get; }
        /// <summary>
        /// Settable, so the owner can replace the nested device list view model.
        /// </summary>
        IDeviceListControlViewModel DeviceListViewModel { get; set; }
    }
}
