/*
 * Switches a sidebar between five panels: agency alerts, assignment list, alert details,
 * reassignment and alert events. It keeps one visibility flag per panel and sets all five together
 * in the Make...Visible methods. Initialize builds the child view models from the Ioc container
 * and hands the agencies from IAgencyModel to the alert and assignment lists. The property setters
 * attach this class's handlers to each child's events. Those handlers move between panels, build
 * alert details for selected or received alerts, and pass some child events on to whoever assigned
 * the public handler properties.
 */
namespace MiteRia.ViewModels.Controls
{
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Model.Interface;
    using MiteRia.Resources.Interface;
    using MiteRia.ViewModels.Controls.Interface;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Util.MVVM;

    public class LeftSidebarControlViewModel : ViewModelBase, ILeftSidebarControlViewModel
    {
        #region Private properties

        private IAgencyModel _agencyModel;
        private ICyvatiaModel _a911Model;
        /// <summary>
        /// Only the agency alerts panel starts visible; the other four stay hidden until a
        /// Make...Visible method runs.
        /// </summary>
        private bool _assignmentListVisible = false;
        private bool _agencyAlertsVisible = true;
        private bool _alertDetailsVisible = false;
        private bool _reassignmentControlVisible = false;
        private bool _alertEventsListControlVisible = false;
        private IAgencyAlertsControlViewModel _agencyAlertsControlViewModel;
        private IAssignmentListControlViewModel _assignmentListControlViewModel;
        private IAlertDetailsControlViewModel _alertDetails;
        private IReassignmentControlViewModel _reassignment;
        private IAlertEventsListControlViewModel _alertEventsListControlViewModel;

        #endregion

        #region Notifying public properties

        /// <summary>
        /// Each visibility setter raises a change notification on every assignment, even when the
        /// value is unchanged, so every Make...Visible call notifies all five bindings.
        /// </summary>
        public bool AssignmentListVisible
        {
            get
            {
                return _assignmentListVisible;
            }

            set
            {
                _assignmentListVisible = value;
                OnPropertyChanged("AssignmentListVisible");
            }
        }

        public bool AgencyAlertsVisible
        {
            get
            {
                return _agencyAlertsVisible;
            }

            set
            {
                _agencyAlertsVisible = value;
                OnPropertyChanged("AgencyAlertsVisible");
            }
        }

        public bool AlertDetailsVisible
        {
            get
            {
                return _alertDetailsVisible;
            }

            set
            {
                _alertDetailsVisible = value;
                OnPropertyChanged("AlertDetailsVisible");
            }
        }

        public bool ReassignmentControlVisible
        {
            get
            {
                return _reassignmentControlVisible;
            }

            set
            {
                _reassignmentControlVisible = value;
                OnPropertyChanged("ReassignmentControlVisible");
            }
        }

        public bool AlertEventsListControlVisible
        {
            get
            {
                return _alertEventsListControlVisible;
            }

            set
            {
                _alertEventsListControlVisible = value;
                OnPropertyChanged("AlertEventsListControlVisible");
            }
        }

        /// <summary>
        /// The value must not be null, because the setter subscribes to its events at once.
        /// </summary>
        public IAlertDetailsControlViewModel AlertDetails
        {
            get
            {
                return _alertDetails;
            }

            set
            {
                _alertDetails = value;

                // The directions and maps events are hooked to whatever delegates the two
                // forwarding properties hold at this moment. A handler assigned to those
                // properties later reaches only details models created after that assignment.
                AlertDetails.ViewClosed += AlertDetails_ViewClosed;
                AlertDetails.EditAlertRequest += AlertDetails_EditAlertRequest;
                AlertDetails.DirectionsButtonClicked += AlertDetails_DirectionsButtonPressedEvent;
                AlertDetails.MapsAppButtonClicked += AlertDetails_MapsAppButtonPressedEvent;
                AlertDetails.ReportSelected += AlertDetails_ReportSelected;

                OnPropertyChanged("AlertDetails");
            }
        }

        public IAgencyAlertsControlViewModel AgencyAlertsControlViewModel
        {
            get
            {
                return _agencyAlertsControlViewModel;
            }

            set
            {
                _agencyAlertsControlViewModel = value;

                // Selected and received alerts both go through HandleAlertSegue and differ only in
                // the source label. Agency selection is passed on to HandleAgencySelectedEvent.
                AgencyAlertsControlViewModel.AlertSelectedEvent += HandleAlertSelected;
                AgencyAlertsControlViewModel.AlertReceivedEvent += HandleAlertReceived;
                AgencyAlertsControlViewModel.AgencySelectedEvent += HandleAgencySelected;

                OnPropertyChanged("AgencyAlertsControlViewModel");
            }
        }

        public IAssignmentListControlViewModel AssignmentListControlViewModel
        {
            get
            {
                return _assignmentListControlViewModel;
            }

            set
            {
                _assignmentListControlViewModel = value;

                // Plain assignment replaces any handler already on AgencySelectedEvent rather than
                // adding to it.
                AssignmentListControlViewModel.AgencySelectedEvent = HandleAgencySelected;
                AssignmentListControlViewModel.RequestToNavigateToReassignmentEvent += HandleNavigateToReassignment;

                OnPropertyChanged("AssignmentListControlViewModel");
            }
        }

        public IReassignmentControlViewModel ReassignmentControlViewModel
        {
            get
            {
                return _reassignment;
            }

            set
            {
                // The previous instance is detached first so a replaced reassignment view model
                // can no longer trigger the return to the assignment list. The new value is
                // subscribed straight away and must be non-null.
                if (_reassignment != null)
                {
                    _reassignment.ReassignmentCompleteEvent -= HandleReassignmentCompleteEvent;
                }
                _reassignment = value;
                _reassignment.ReassignmentCompleteEvent += HandleReassignmentCompleteEvent;

                OnPropertyChanged("ReassignmentControlViewModel");
            }
        }

        public IAlertEventsListControlViewModel AlertEventsListControlViewModel
        {
            get
            {
                return _alertEventsListControlViewModel;
            }

            set
            {
                _alertEventsListControlViewModel = value;
                // Assignment replaces any existing ViewClosed handler; closing the events list
                // goes back to the alert details panel.
                AlertEventsListControlViewModel.ViewClosed = AlertEventsListControl_ViewClosed;
                OnPropertyChanged("AlertEventsListControlViewModel");
            }
        }

        #endregion

        #region ILeftSidebarControlViewModel constructors + methods

        /// <summary>
        /// Only the two models are stored here, and the child view models stay null until
        /// Initialize runs.
        /// </summary>
        public LeftSidebarControlViewModel(
            IAgencyModel agencyModel,
            ICyvatiaModel a911Model,
            ITranslationModel translationModel
        ) : base(translationModel)
        {
            _agencyModel = agencyModel;
            _a911Model = a911Model;
        }

        /// <summary>
        /// Must run before any handler in this class fires, because they all dereference the child
        /// view models created here. Each child goes through its property setter before Configure,
        /// so its events are wired by the time it is configured.
        /// </summary>
        public void Initialize()
        {
            ObservableCollection<IAgency> agencies = _agencyModel.GetAgencies();

            AgencyAlertsControlViewModel = Util.Ioc.Ioc.Container.GetInstance<IAgencyAlertsControlViewModel>();
            AgencyAlertsControlViewModel.Configure(agencies);

            AssignmentListControlViewModel = Util.Ioc.Ioc.Container.GetInstance<IAssignmentListControlViewModel>();
            AssignmentListControlViewModel.Configure(agencies);

            ReassignmentControlViewModel = Util.Ioc.Ioc.Container.GetInstance<IReassignmentControlViewModel>();
            AlertEventsListControlViewModel = Util.Ioc.Ioc.Container.GetInstance<IAlertEventsListControlViewModel>();
        }

        /// <summary>
        /// The request is ignored unless both the agency and the device list are present. Otherwise
        /// the reassignment panel is configured before it becomes visible.
        /// </summary>
        private void HandleNavigateToReassignment(object sender, A91EventArgs e)
        {
            if (e.Agency != null && e.Devices != null)
            {
                ReassignmentControlViewModel.Configure(e.Agency, e.Devices);
                MakeReassignmentVisible();
            }
        }

        /// <summary>
        /// Raised on both a finished reassignment and a cancel: the device selection is cleared and
        /// the assignment list comes back.
        /// </summary>
        private void HandleReassignmentCompleteEvent(object sender, A91EventArgs e)
        {
            AssignmentListControlViewModel.ClearDeviceSelection();
            MakeAssignmentsVisible();
        }

        /// <summary>
        /// Every Make...Visible method writes all five flags, so exactly one panel is visible after
        /// each call.
        /// </summary>
        public void MakeReassignmentVisible()
        {
            AssignmentListVisible = false;
            AgencyAlertsVisible = false;
            AlertDetailsVisible = false;
            ReassignmentControlVisible = true;
            AlertEventsListControlVisible = false;
        }

        public void MakeAssignmentsVisible()
        {
            AssignmentListVisible = true;
            AgencyAlertsVisible = false;
            AlertDetailsVisible = false;
            ReassignmentControlVisible = false;
            AlertEventsListControlVisible = false;
            // Device duty statuses are refreshed each time the assignment list is shown, for
            // example straight after a reassignment completes.
            _a911Model.UpdateDeviceDutyStatuses();
        }

        public void MakeAlertsVisible()
        {
            AssignmentListVisible = false;
            AgencyAlertsVisible = true;
            AlertDetailsVisible = false;
            ReassignmentControlVisible = false;
            AlertEventsListControlVisible = false;
        }

        public void MakeAlertDetailsVisible()
        {
            AssignmentListVisible = false;
            AgencyAlertsVisible = false;
            AlertDetailsVisible = true;
            ReassignmentControlVisible = false;
            AlertEventsListControlVisible = false;
        }

        public void MakeAlertEventsVisible()
        {
            AssignmentListVisible = false;
            AgencyAlertsVisible = false;
            AlertDetailsVisible = false;
            ReassignmentControlVisible = false;
            AlertEventsListControlVisible = true;
        }

        private void HandleAlertSelected(object sender, A91EventArgs e)
        {
            HandleAlertSegue(sender, e, "alerts_list");
        }

        private void HandleAlertReceived(object sender, A91EventArgs e)
        {
            HandleAlertSegue(sender, e, "automatic");
        }

        /// <summary>
        /// Each alert gets a new details view model. Assigning it through AlertDetails wires its
        /// events, and the events list is configured with the same alert. No panel visibility
        /// changes here. The outer HandleAlertSelectedEvent listener is told about both selected
        /// and received alerts before agency data is fetched.
        /// </summary>
        private void HandleAlertSegue(object sender, A91EventArgs e, string segueSource)
        {
            var model = Util.Ioc.Ioc.Container.GetInstance<IAlertDetailsControlViewModel>();

            model.Configure(e.Alert);

            AlertDetails = model;

            AlertEventsListControlViewModel.Configure(e.Alert);

            if (HandleAlertSelectedEvent != null)
            {
                HandleAlertSelectedEvent(this, e);
            }

            model.FetchAgencyDataAndUpdateAgencyById(e.Alert.Agency);

            // Analytics properties carry the alert id and how the alert was reached. A received
            // alert, for example, sends Source "automatic", and one picked from the list sends
            // "alerts_list".
            var props = new Dictionary<string, object>
            {
                {"Alert Id", e.Alert.Id},
                {"Source", segueSource}
            };

            _a911Model.SendMixpanelEvent(
                "ActiveAlert Alert Viewed",
                props,
                e.Alert.Agency
            );
        }

        private void HandleDirectionsSelected(object sender, A91EventArgs e)
        {
            if (AlertDetails_DirectionsButtonPressedEvent != null)
            {
                AlertDetails_DirectionsButtonPressedEvent(sender, e);
            }
        }

        private void HandleMapsAppSelected(object sender, A91EventArgs e)
        {
            if (AlertDetails_MapsAppButtonPressedEvent != null)
            {
                AlertDetails_MapsAppButtonPressedEvent(sender, e);
            }
        }

        /// <summary>
        /// The event is raised again with this view model as sender instead of the child that
        /// raised it.
        /// </summary>
        private void HandleAgencySelected(object sender, A91EventArgs e)
        {
            if (HandleAgencySelectedEvent != null)
            {
                HandleAgencySelectedEvent(this, e);
            }
        }

        /// <summary>
        /// Edit requests from the details panel go out with this view model as sender.
        /// </summary>
        private void AlertDetails_EditAlertRequest(object sender, A91EventArgs e)
        {
            if (AlertDetails_EditAlertRequestEvent != null)
            {
                AlertDetails_EditAlertRequestEvent(this, e);
            }
        }
        #endregion

        #region ILeftSidebarControlViewModel events
        /// <summary>
        /// These handler properties are plain delegate properties, not C# events, so assigning one
        /// replaces any earlier handler. A caller needing several handlers must combine the
        /// delegates itself.
        /// </summary>
        private System.EventHandler<A91EventArgs> _handleAlertSelectedEvent;
        public System.EventHandler<A91EventArgs> HandleAlertSelectedEvent
        {
            get
            {
                return _handleAlertSelectedEvent;
            }

            set
            {
                _handleAlertSelectedEvent = value;
            }
        }

        private System.EventHandler<A91EventArgs> _handleAlertReceivedEvent;
        public System.EventHandler<A91EventArgs> HandleAlertReceivedEvent
        {
            get
            {
                return _handleAlertReceivedEvent;
            }

            set
            {
                _handleAlertReceivedEvent = value;
            }
        }

        private System.EventHandler<A91EventArgs> _handleAgencySelectedEvent;
        public System.EventHandler<A91EventArgs> HandleAgencySelectedEvent
        {
            get
            {
                return _handleAgencySelectedEvent;
            }

            set
            {
                _handleAgencySelectedEvent = value;
            }
        }

        private System.EventHandler<A91EventArgs> _alertDetails_EditAlertRequestEvent;
        public System.EventHandler<A91EventArgs> AlertDetails_EditAlertRequestEvent
        {
            get
            {
                return _alertDetails_EditAlertRequestEvent;
            }

            set
            {
                _alertDetails_EditAlertRequestEvent = value;
            }
        }

        private System.EventHandler<A91EventArgs> _alertDetails_DirectionsButtonPressedEvent;
        public System.EventHandler<A91EventArgs> AlertDetails_DirectionsButtonPressedEvent
        {
            get
            {
                return _alertDetails_DirectionsButtonPressedEvent;
            }

            set
            {
                _alertDetails_DirectionsButtonPressedEvent = value;
            }
        }

        private System.EventHandler<A91EventArgs> _alertDetails_MapsAppButtonPressedEvent;
        public System.EventHandler<A91EventArgs> AlertDetails_MapsAppButtonPressedEvent
        {
            get
            {
                return _alertDetails_MapsAppButtonPressedEvent;
            }

            set
            {
                _alertDetails_MapsAppButtonPressedEvent = value;
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Closing alert details returns to the agency alerts list.
        /// </summary>
        private void AlertDetails_ViewClosed(object sender, A91EventArgs e)
        {
            MakeAlertsVisible();
        }

        /// <summary>
        /// Closing the events list returns to the alert details of the same alert.
        /// </summary>
        private void AlertEventsListControl_ViewClosed(object sender, A91EventArgs e)
        {
            MakeAlertDetailsVisible();
        }

        /// <summary>
        /// Events are loaded into the list before its panel is shown.
        /// </summary>
        private void AlertDetails_ReportSelected(object sender, A91EventArgs e)
        {
            AlertEventsListControlViewModel.PopulateEvents();
            MakeAlertEventsVisible();
        }
        #endregion
    }
}
