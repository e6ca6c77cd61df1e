/*
 * Declares a view model that holds a list of directions for one alert, refreshed through an
 * asynchronous UpdateDirections call, with a ViewClosed handler.
 */
using System;
using System.Collections.Generic;
using MiteRia.Data;
using MiteRia.Data.Interface;
using System.Threading.Tasks;

namespace MiteRia.ViewModels.Controls.Interface {
    /// <summary>
    /// Extends no base interfaces, so INotifyPropertyChanged and IDisposable are not part of this
    /// contract.
    /// </summary>
    public interface IDirectionsControlViewModel {

        // Methods
        void Configure(IAlert alert);
        /// <summary>
        /// Asynchronous; await it before relying on DirectionsList.
        /// </summary>
        Task UpdateDirections();

        // Events
        EventHandler<A91EventArgs> ViewClosed { get; set; }
    
        // Properties
        List<string> DirectionsList { get; set; }
        /// <summary>
        /// The alert can be set through this property or through Configure.
        /// </summary>
        IAlert Alert { get; set; }
    }
}
