/*
 * Declares a view model for a list of events tied to one alert. The alert is set through Configure
 * or the Alert property, PopulateEvents is an asynchronous step, and a ViewClosed handler reports
 * closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;
using MiteRia.Data;
using System.Threading.Tasks;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IAlertEventsListControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        Task PopulateEvents();
        void Configure(IAlert alert);

        // Events
        EventHandler<A91EventArgs> ViewClosed { get; set; }

        // Properties
        IAlert Alert { get; set; }
        /// <summary>
        /// A plain List rather than an ObservableCollection, so changes made inside it raise no
        /// collection notifications; only assigning a new list can be signalled, through
        /// PropertyChanged.
        /// </summary>
        List<IAlertEvent> AlertEvents { get; set; }
    }
}
