/*
 * Lists the assignments of a chosen agency, each wrapped in an assignment-devices view model, and
 * collects devices the user holds for reassignment. Setting CurrentAgency clears the selection,
 * which rebuilds the assignment view models, and then raises AgencySelectedEvent.
 * Assignment-change and default-coordinate notifications also rebuild. A rebuild fetches the
 * agency's assignments, clears each device's Selected flag, configures a new child per assignment,
 * disposes the previous children, and sorts the new ones by title with one assignment of a fixed
 * Id moved to the end. Holding a device toggles it in Devices_Selected only when the agency has
 * the "override_assignments" capability. The navigate command prunes unflagged devices and raises
 * a reassignment request carrying the selection and the current agency.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Ioc;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class AssignmentListControlViewModel : ViewModelBase, IAssignmentListControlViewModel
    {
        /// <summary>
        /// Holds the devices toggled by holding them; each device's Selected flag mirrors
        /// membership here.
        /// </summary>
        private ObservableCollection<IDevice> _devices_selected = new ObservableCollection<IDevice>();

        private IAgencyModel _agencyModel;
        private INavigationService _navigationService;
        private INotificationCenter _notificationCenter;

        private RelayCommand _navigateToReassignmentCommand;

        private IAgency _currentAgency;
        private ObservableCollection<IAgency> _agencies;
        private Boolean _assignmentButtonVisible;
        /// <summary>
        /// Replaced wholesale on every rebuild, never edited in place.
        /// </summary>
        private ObservableCollection<IAssignmentDevicesControlViewModel> _assignmentDevicesViewModels;

        private event EventHandler<A91EventArgs> _agencySelectedEvent;
        private event EventHandler<A91EventArgs> _requestToNavigateToReassignmentEvent;

        public EventHandler<A91EventArgs> AgencySelectedEvent
        {
            get
            {
                return _agencySelectedEvent;
            }
            set
            {
                _agencySelectedEvent = value;
            }
        }

        public EventHandler<A91EventArgs> RequestToNavigateToReassignmentEvent
        {
            get
            {
                return _requestToNavigateToReassignmentEvent;
            }
            set
            {
                _requestToNavigateToReassignmentEvent = value;
            }
        }

        public IAgency CurrentAgency
        {
            get
            {
                return _currentAgency;
            }
            set
            {
                _currentAgency = value;

                // The selection is cleared and the assignments rebuilt for the new agency before
                // AgencySelectedEvent fires, so handlers already see the new list.
                ClearDeviceSelection();

                if (AgencySelectedEvent != null)
                {
                    AgencySelectedEvent(this, new A91EventArgs() { Agency = _currentAgency });
                }

                OnPropertyChanged("CurrentAgency");
            }
        }

        public Boolean AssignmentButtonVisible
        {
            get { return _assignmentButtonVisible; }
            set
            {
                _assignmentButtonVisible = value;
                OnPropertyChanged("AssignmentButtonVisible");
            }
        }

        public ObservableCollection<IDevice> Devices_Selected
        {
            get { return _devices_selected; }
            set
            {
                _devices_selected = value;
                OnPropertyChanged("Devices_Selected");
            }
        }

        public RelayCommand NavigateToReassignmentCommand
        {
            get
            {
                if (_navigateToReassignmentCommand == null)
                {
                    _navigateToReassignmentCommand = new RelayCommand(NavigateToReassignmentCommand_Execute);
                }

                return _navigateToReassignmentCommand;
            }
        }

        private void NavigateToReassignmentCommand_Execute(object param)
        {
            // With no subscriber, nothing happens, including the pruning step.
            if (RequestToNavigateToReassignmentEvent != null)
            {
                // Devices whose Selected flag was cleared elsewhere are dropped, so only
                // still-flagged devices are sent.
                RemoveUnselectedDevices();

                // ToList passes a snapshot, so later changes to the selection do not reach the
                // receiver.
                RequestToNavigateToReassignmentEvent(this, new A91EventArgs() { Devices = Devices_Selected.ToList(), Agency = CurrentAgency });
            }
        }

        public void ClearDeviceSelection()
        {
            // The button is hidden with the selection; the rebuild in UpdateAssignments clears
            // Selected on the devices of the freshly fetched assignments.
            Devices_Selected.Clear();
            AssignmentButtonVisible = false;
            UpdateAssignments();
        }

        private void RemoveUnselectedDevices()
        {
            // Removals are collected first and applied afterwards, because changing an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            List<IDevice> deletables = new List<IDevice>();

            foreach (var device in Devices_Selected)
            {
                if (!device.Selected)
                {
                    deletables.Add(device);
                }
            }

            foreach (var d in deletables)
            {
                Devices_Selected.Remove(d);
            }
        }

        public ObservableCollection<IAssignmentDevicesControlViewModel> AssignmentDevicesViewModels
        {
            get
            {
                return _assignmentDevicesViewModels;
            }
            set
            {
                _assignmentDevicesViewModels = value;

                // Each child's DeviceListViewModel must already exist, which its Configure ensures
                // through LoadDevices.
                foreach (IAssignmentDevicesControlViewModel viewModel in _assignmentDevicesViewModels)
                {
                    viewModel.DeviceListViewModel.DeviceHeld += DeviceListControl_DeviceHeld;
                }

                OnPropertyChanged("AssignmentDevicesViewModels");
            }
        }

        private void DeviceListControl_DeviceHeld(Object sender, A91EventArgs e)
        {
            // Without this capability a hold leaves the selection unchanged and only clears the
            // device's Selected flag.
            var permission = _currentAgency.Capabilities.FirstOrDefault(x => x.Equals("override_assignments"));

            if (permission != null)
            {
                if (e.Device != null)
                {
                    // Membership is checked by Id; e.g. holding unselected device 7 adds it and
                    // shows the button, and holding it again removes it and, with nothing else
                    // selected, hides the button.
                    var device = Devices_Selected.FirstOrDefault(x => x.Id == e.Device.Id);

                    if (device != null)
                    {
                        Devices_Selected.Remove(e.Device);
                        e.Device.Selected = false;
                    }
                    else
                    {
                        Devices_Selected.Add(e.Device);
                        e.Device.Selected = true;
                    }
                }

                // The button is shown exactly when at least one device is selected.
                if (Devices_Selected.Count > 0)
                {
                    AssignmentButtonVisible = true;
                }
                else
                {
                    AssignmentButtonVisible = false;
                }
            }
            else
            {
                e.Device.Selected = false;
            }
        }

        private void HandleDeviceAssignmentChangeEvent(object sender, A91EventArgs e)
        {
            UpdateAssignments();
        }

        private void HandleDefaultLocationChangeEvent(object sender, A91EventArgs e)
        {
            UpdateAssignments();
        }

        public ObservableCollection<IAgency> Agencies
        {
            get
            {
                return _agencies;
            }
            set
            {
                _agencies = value;

                // The first agency becomes current only if none was chosen yet, and that set
                // triggers the first rebuild; a later agency list keeps the existing current
                // agency.
                if (_currentAgency == null && _agencies.Count() > 0)
                {
                    CurrentAgency = _agencies[0];
                }

                OnPropertyChanged("Agencies");
            }
        }
        public AssignmentListControlViewModel(IAgencyModel agencyModel, INavigationService navigationService, INotificationCenter notificationCenter, ITranslationModel translationModel)
            : base(translationModel)
        {
            _agencyModel = agencyModel;
            _navigationService = navigationService;
            _notificationCenter = notificationCenter;
            // Set through the property so bindings get a change notification.
            AssignmentButtonVisible = false;

            _notificationCenter.DeviceAssignmentChangeEvent += HandleDeviceAssignmentChangeEvent;
            _notificationCenter.DefaultCoordinateChangedEvent += HandleDefaultLocationChangeEvent;

        }

        public void Configure(ObservableCollection<IAgency> agencies)
        {
            Agencies = agencies;
        }

        private ObservableCollection<IAssignmentDevicesControlViewModel> SortAssignments(IEnumerable<IAssignmentDevicesControlViewModel> assignments)
        {
            // The assignment with the fixed Id below is moved to the end after sorting by title;
            // e.g. titles Beta, Alpha and that one titled Aardvark give Alpha, Beta, Aardvark.
            assignments = assignments.OrderBy(x => x.Assignment.Title);
            IAssignmentDevicesControlViewModel unassigned = assignments.FirstOrDefault(x => x.Assignment.Id == "0000000000000000");

            ObservableCollection<IAssignmentDevicesControlViewModel> listed = new ObservableCollection<IAssignmentDevicesControlViewModel>(assignments.ToList());

            if (unassigned != null)
            {
                // It is appended only if the removal succeeded, so it cannot appear twice.
                if (listed.Remove(unassigned))
                {
                    listed.Add(unassigned);
                }
            }

            return listed;
        }

        private void UpdateAssignments()
        {
            // Without a current agency nothing is rebuilt.
            if (_currentAgency != null)
            {
                var assignments = _agencyModel.GetAgencysAssignments(_currentAgency.Id);

                List<IAssignmentDevicesControlViewModel> models = new List<IAssignmentDevicesControlViewModel>();

                foreach (IAssignment assignment in assignments)
                {
                    foreach (IDevice device in assignment.Devices)
                    {
                        // Selection flags on the fetched devices are reset on every rebuild.
                        device.Selected = false;
                    }

                    // A new child is resolved from the container per assignment, and its Configure
                    // loads that assignment's devices.
                    IAssignmentDevicesControlViewModel viewModel = Ioc.Container.GetInstance<IAssignmentDevicesControlViewModel>();
                    viewModel.Configure(assignment);
                    models.Add(viewModel);
                }

                // The previous children are disposed only after the new ones are built, which
                // removes their notification subscriptions.
                if (_assignmentDevicesViewModels != null)
                {
                    foreach (IAssignmentDevicesControlViewModel viewModel in _assignmentDevicesViewModels)
                    {
                        viewModel.Dispose();
                    }
                }

                // The setter hooks DeviceHeld on each new child and raises the change
                // notification.
                AssignmentDevicesViewModels = SortAssignments(models);
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // The notification subscriptions made in the constructor are removed here.
            _notificationCenter.DeviceAssignmentChangeEvent -= HandleDeviceAssignmentChangeEvent;
            _notificationCenter.DefaultCoordinateChangedEvent -= HandleDefaultLocationChangeEvent;
        }
    }
}
