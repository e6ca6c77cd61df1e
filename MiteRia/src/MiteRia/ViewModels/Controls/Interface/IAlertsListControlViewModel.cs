/*
 * Declares the view model behind an agency's alert list. Configure takes the agency, Alerts is the
 * collection the view binds to, and selection and deletion arrive through commands.
 */
using System;
using System.Collections.ObjectModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;

namespace MiteRia.ViewModels.Controls.Interface {
    /// <summary>
    /// Unlike most interfaces beside it, this one does not extend IViewModelBase,
    /// INotifyPropertyChanged or IDisposable.
    /// </summary>
    public interface IAlertsListControlViewModel {

        // Methods
        void Configure(IAgency agency);

        // Events
        EventHandler<A91EventArgs> AlertReceivedEvent { get; set; }
        EventHandler<A91EventArgs> AlertSelectedEvent { get; set; }

        // Properties
        IAgency Agency { get; set; }
        RelayCommand AlertSelectedCommand { get; }
        /// <summary>
        /// Getter only, so callers can change the collection's contents but cannot swap the
        /// instance the view is bound to.
        /// </summary>
        ObservableCollection<IAlert> Alerts { get; }
        RelayCommand DeleteCommand { get; }
    }

}
