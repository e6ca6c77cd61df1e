/*
 * Declares the view model for the left sidebar, which hosts the assignment list, agency alerts and
 * alert details panels, each with a bool visibility flag. Make...Visible methods switch between
 * these panels and the reassignment and alert events panels. Handler properties pass alert and
 * agency selection and the alert details requests up to the owner. Initialize is a separate call
 * from construction.
 */
using System;
using System.ComponentModel;
using MiteRia.Data;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface ILeftSidebarControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void MakeReassignmentVisible();
        void MakeAssignmentsVisible();
        void MakeAlertsVisible();
        void MakeAlertDetailsVisible();
        void MakeAlertEventsVisible();
        /// <summary>
        /// Initialize is declared apart from construction, so the owner controls when it runs.
        /// </summary>
        void Initialize();
        
        // Events
        EventHandler<A91EventArgs> HandleAlertSelectedEvent { get; set; }
        /// <summary>
        /// The AlertDetails_ prefixed handlers carry the same names as requests on
        /// IAlertDetailsControlViewModel, letting an owner listen at the sidebar level.
        /// </summary>
        EventHandler<A91EventArgs> AlertDetails_EditAlertRequestEvent { get; set; }
        EventHandler<A91EventArgs> AlertDetails_DirectionsButtonPressedEvent { get; set; }
        EventHandler<A91EventArgs> AlertDetails_MapsAppButtonPressedEvent { get; set; }
        EventHandler<A91EventArgs> HandleAgencySelectedEvent { get; set; }

        // Properties
        bool AssignmentListVisible { get; set; }
        /// <summary>
        /// These visibility flags are plain bools, not WPF Visibility.
        /// </summary>
        bool AgencyAlertsVisible { get; set; }
        bool AlertDetailsVisible { get; set; }
        bool AlertEventsListControlVisible { get; set; }

        IAlertDetailsControlViewModel AlertDetails { get; set; }
        IAgencyAlertsControlViewModel AgencyAlertsControlViewModel { get; set; }
        /// <summary>
        /// The child view models are settable, so the owner can supply or replace them.
        /// </summary>
        IAssignmentListControlViewModel AssignmentListControlViewModel { get; set; }
    }
}
