/*
 * Shows the devices whose membership in an agency points at one assignment, through a child device
 * list view model. Setting Assignment, which Configure does before resolving Agency from the
 * agency model, runs LoadDevices. LoadDevices scans every device, keeps those whose first
 * membership for the assignment's agency names this assignment, and configures the child list,
 * creating it from the container on first use. Assignment-change notifications update the child
 * list incrementally on the UI thread, while duty-status notifications trigger a full reload.
 * AssignmentVisible follows the child list's device count, and both subscriptions are removed in
 * OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Dispatcher;
using Util.Ioc;
using Util.Logger;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class AssignmentDevicesControlViewModel : ViewModelBase, IAssignmentDevicesControlViewModel
    {
        private IDeviceModel _deviceModel;
        private IAgencyModel _agencyModel;

        private INotificationCenter _notificationCenter;
        private IDispatchHelper _dispatchHelper;

        private IAgency _agency;
        private IAssignment _assignment;
        private IDeviceListControlViewModel _deviceListViewModel;


        public IAgency Agency
        {
            get
            {

                return _agency;
            }
            set
            {
                _agency = value;
                OnPropertyChanged("Agency");
            }
        }

        public IAssignment Assignment
        {
            get { return _assignment; }
            set
            {
                _assignment = value;
                // Every set reloads the devices before notifying, and the load reads the
                // assignment's Agency and Id.
                LoadDevices();
                OnPropertyChanged("Assignment");
            }
        }

        public IDeviceListControlViewModel DeviceListViewModel
        {
            get
            {
                return _deviceListViewModel;
            }
            set
            {
                _deviceListViewModel = value;
                OnPropertyChanged("DeviceListViewModel");
            }
        }

        public Boolean AssignmentVisible
        {
            get
            {
                // True when at least one device is listed; this reads the child list that
                // LoadDevices creates.
                return DeviceListViewModel.Devices.Count() > 0;
            }
        }


        public AssignmentDevicesControlViewModel(INotificationCenter notificationCenter, IAgencyModel agencyModel, IDeviceModel deviceModel, IDispatchHelper dispatchHelper, ITranslationModel translationModel)
            : base(translationModel)
        {
            _notificationCenter = notificationCenter;
            _deviceModel = deviceModel;
            _agencyModel = agencyModel;
            _dispatchHelper = dispatchHelper;     

            _notificationCenter.DeviceAssignmentChangeEvent += HandleDeviceChange;
            _notificationCenter.DeviceDutyStatusChangeEvent += HandleDeviceStatusChanges;
        }

        public void Configure(IAssignment assignment)
        {
            if (assignment == null)
            {
                // Rejected up front because the Assignment setter's load dereferences the
                // assignment.
                throw new ArgumentNullException("assignment");
            }

            Assignment = assignment;
            // Agency is resolved after the load has already run; LoadDevices uses only
            // Assignment.Agency.
            Agency = _agencyModel.GetAgency(Assignment.Agency);
        }
        private void HandleDeviceChange(object sender, A91EventArgs e)
        {
            // Changes for other agencies, and any change before Configure, are ignored.
            if (Assignment != null && e.Membership != null && e.Membership.Agency == Assignment.Agency)
            {
                UpdateDevices(e.Membership);
            }
        }

        private void HandleDeviceStatusChanges(object sender, A91EventArgs e)
        {
            // Any duty status change triggers a full rescan, with no filtering by agency.
            LoadDevices();
        }

        private void UpdateDevices(IMembership membership)
        {
            // The child's Devices collection is bound, so it is changed only on the UI thread.
            _dispatchHelper.DispatchUIThread(() =>
            {

                if (Assignment != null)
                {
                    IDevice device = DeviceListViewModel.Devices.FirstOrDefault(x => x.Id == membership.Device);

                    // When a device moves from assignment A to B, A's view model removes it here
                    // and B's adds it in the branch above.
                    if (membership.Assignment.Equals(Assignment.Id))
                    {
                        if (device == null)
                        {
                            // The full device is fetched from the model, since the membership only
                            // carries its Id.
                            device = _deviceModel.GetDevice(membership.Device);
                            DeviceListViewModel.Devices.Add(device);
                            // Re-sorted after the append so the list stays in name order.
                            DeviceListViewModel.SortDevicesByName();

                            OnPropertyChanged("AssignmentVisible");
                        }
                    }
                    else
                    {
                        if (device != null)
                        {
                            DeviceListViewModel.Devices.Remove(device);
                            OnPropertyChanged("AssignmentVisible");
                        }
                    }
                }
            });
        }

        private async Task LoadDevices()
        {
            var allDevices = _deviceModel.GetAllDevices();
            List<IDevice> assignmentDevices = new List<IDevice>();

            for (var x = 0; x < allDevices.Count(); x++)
            {
                // Only the first membership found for the assignment's agency counts.
                var membership = allDevices[x].Memberships.FirstOrDefault(y => y.Agency == Assignment.Agency);

                if (membership != null && membership.Assignment.Equals(Assignment.Id))
                {
                    assignmentDevices.Add(allDevices[x]);
                }
            }

            if (DeviceListViewModel == null)
            {
                // Created once and reused; later loads only reconfigure it with the new device
                // list.
                DeviceListViewModel = Ioc.Container.GetInstance<IDeviceListControlViewModel>();
            }
            DeviceListViewModel.Configure(assignmentDevices, Assignment.Agency);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            _notificationCenter.DeviceAssignmentChangeEvent -= HandleDeviceChange;
            _notificationCenter.DeviceDutyStatusChangeEvent -= HandleDeviceStatusChanges;
        }
    }
}
