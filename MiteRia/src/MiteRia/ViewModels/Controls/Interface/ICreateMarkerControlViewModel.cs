/*
 * Declares the view model for creating or editing a map marker location. Configure takes an
 * optional marker that defaults to null. SaveLocation stores a location asynchronously and
 * ControlClosed reports closing. The view binds to the name check, the agency choice and the lists
 * of marker colors and icons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface ICreateMarkerControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {
        
        // Methods
        Task SaveLocation(IMarkerLocation location);
        /// <summary>
        /// The marker parameter defaults to null, so Configure can be called with no argument.
        /// </summary>
        void Configure(IMarkerLocation newmarker = null);

        // Events
        EventHandler<A91EventArgs> ControlClosed { get; set; }

        // Properties
        bool CreateMarkerButtonVisible { get; set; }
        bool EditMarkerButtonVisible { get; set; }
        bool NameValid { get; set; }
        /// <summary>
        /// The style is exposed as a read-only string, separate from the settable NameValid flag.
        /// </summary>
        string NameValidStyle { get; }
        ObservableCollection<IAgency> Agencies { get; set; }
        bool AgenciesComboBoxEnabled { get; }
        IAgency CurrentAgency { get; set; }
        RelayCommand CancelCommand { get; }
        RelayCommand CreateCommand { get; }
        bool ErrorMessageVisible { get; }
        string ErrorMessage { get; set; }
        IMarkerLocation MarkerLocation { get; set; }
        List<string> MarkerColors { get; }
        /// <summary>
        /// Each icon is a Tuple&lt;int, string, string&gt;, and Tuple compares by value through
        /// Equals, so a CurrentIcon with equal items matches a list entry even when it is a
        /// different instance.
        /// </summary>
        List<Tuple<int, string, string>> MarkerIcons { get; }
        Tuple<int, string, string> CurrentIcon { get; set; }
    }
}
