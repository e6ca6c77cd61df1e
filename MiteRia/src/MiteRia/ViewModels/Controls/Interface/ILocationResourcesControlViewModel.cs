/*
 * Declares a view model listing the resources of one marker location. It is configured with the
 * location, and commands for editing the marker, closing and choosing a resource feed the matching
 * handler properties.
 */
using System;
using System.ComponentModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface ILocationResourcesControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IMarkerLocation location);

        // Events
        EventHandler<A91EventArgs> EditMarkerEvent { get; set; }
        /// <summary>
        /// The handlers are settable delegate properties, so an owner can assign or replace them.
        /// </summary>
        EventHandler<A91EventArgs> ViewClosed { get; set; }
        EventHandler<A91EventArgs> ResourceSelected { get; set; }

        // Properties
        RelayCommand EditMarkerCommand { get; }
        RelayCommand CloseCommand { get; }
        RelayCommand ResourceSelectedCommand { get; }
        /// <summary>
        /// Settable, so whether markers can be edited is supplied by the owner.
        /// </summary>
        bool CanEditMarkers { get; set; }
        IMarkerLocation Location { get; set; }
    }
}
