/*
 * Declares the contract for a view model that shows one alert's details together with its agency.
 * A caller passes the alert in through Configure and can load the agency asynchronously from a
 * numeric id. Button presses, edit and report requests and closing reach listeners through handler
 * properties. The view binds to the commands and to Visibility values for the alert's optional
 * fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;
using System.Threading.Tasks;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IAlertDetailsControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAlert alert);
        /// <summary>
        /// Returns a Task, so a caller that needs what it changes should await it first; the
        /// interface sets no range on the id.
        /// </summary>
        Task FetchAgencyDataAndUpdateAgencyById(int agency_id);

        // Events
        EventHandler<A91EventArgs> DirectionsButtonClicked { get; set; }
        /// <summary>
        /// These are settable delegate properties, not C# events, so any holder of the interface
        /// can assign, combine with +=, replace or clear the handler.
        /// </summary>
        EventHandler<A91EventArgs> EditAlertRequest { get; set; }
        EventHandler<A91EventArgs> MapsAppButtonClicked { get; set; }
        EventHandler<A91EventArgs> ReportSelected { get; set; }
        EventHandler<A91EventArgs> ViewClosed { get; set; }

        // Properties
        IAlert Alert { get; set; }
        IAgency Agency { get; set; }
        string CityState { get; }
        RelayCommand CloseCommand { get; }
        RelayCommand DirectionsButtonClickedCommand { get; }
        RelayCommand EditCommand { get; }
        bool EditVisible { get; set; }
        RelayCommand ExpandResponsesCommand { get; }
        string LatitudeLongitude { get; }
        RelayCommand MapsAppButtonClickedCommand { get; }
        /// <summary>
        /// Optional fields are exposed as WPF Visibility rather than bool, so the view can bind
        /// them straight to an element's Visibility.
        /// </summary>
        Visibility CadCodeVisible { get; }
        Visibility CrossStreetVisible { get; }
        Visibility MapCodeVisible { get; }
        Visibility PlaceVisible { get; }
        Visibility PriorityVisible { get; }
        Visibility SourceVisible { get; }
        Visibility UnitsVisible { get; }
        string Received { get; }
        RelayCommand ResponseCommand { get; }
        string RespondingCount { get; }
        /// <summary>
        /// ResponsesCollapsed has only a getter while ResponsesExpanded is settable, so only the
        /// latter can be written through this interface.
        /// </summary>
        bool ResponsesCollapsed { get; }
        bool ResponsesExpanded { get; set; }
    }
}
