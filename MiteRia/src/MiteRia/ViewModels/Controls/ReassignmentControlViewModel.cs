/*
 * Moves a chosen set of devices in one agency onto an existing assignment or onto a new, named
 * one. Configure sets the agency first: that builds a title-sorted assignment list, with a "Create
 * New Assignment" entry when the agency allows overrides. It then sets the devices and passes them
 * to the device list child. AssignCommand opens a confirmation dialog, and either answer runs
 * OverrideAssignments with the matching notify flag. That method calls ICyvatiaModel, deselects
 * the devices, navigates back and raises ReassignmentCompleteEvent. CancelCommand raises the same
 * event without calling the model.
 */
namespace MiteRia.ViewModels.Controls
{
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Model.Interface;
    using MiteRia.NavigationService.Interface;
    using MiteRia.Resources.Interface;
    using MiteRia.ViewModels.Controls.Interface;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Util.Dialog;
    using Util.Dispatcher;
    using Util.Ioc;
    using Util.MVVM;

    public class ReassignmentControlViewModel : ViewModelBase, IReassignmentControlViewModel
    {
        #region Notifying public properties

        private IDispatchHelper _dispatchHelper;
        private ICyvatiaModel _cyvatiaModel;
        private INavigationService _navigationService;
        private event EventHandler<A91EventArgs> _reassignmentCompleteEvent;
        /// <summary>
        /// The backing delegate is exposed as a property, so subscribers add and remove handlers
        /// with += and -= on its value. Each raise is guarded by a null check.
        /// </summary>
        public EventHandler<A91EventArgs> ReassignmentCompleteEvent
        {
            get
            {
                return _reassignmentCompleteEvent;
            }

            set
            {
                _reassignmentCompleteEvent = value;
            }
        }

        private IAgency _agency;
        /// <summary>
        /// A non-null agency rebuilds Assignments sorted by title and selects index 0. With no
        /// assignments and no override capability, Assignments[0] throws. Assigning null leaves the
        /// previous Assignments and selection in place.
        /// </summary>
        public IAgency Agency
        {
            get
            {
                return _agency;
            }
            set
            {
                _agency = value;
                if (_agency != null)
                {
                    Assignments = new ObservableCollection<IAssignment>(
                        Agency.Assignments.OrderBy(x => x.Title)
                    );

                    // The capability check looks for an entry equal to "override_assignments".
                    // When one is found, a placeholder with Id "0" is inserted first and selected,
                    // which shows the new-name field.
                    if (_agency.Capabilities.FirstOrDefault(x => x.Equals("override_assignments")) != null)
                    {
                        Assignments.Insert(0, new Assignment()
                        {
                            Description = "Create New Assignment",
                            Id = "0",
                            Title = "Create New Assignment"
                        });
                        CurrentAssignment = Assignments[0];
                    }
                    else
                    {
                        CurrentAssignment = Assignments[0];
                    }
                }

                

                OnPropertyChanged("Agency");
            }
        }

        private List<IDevice> _devices;
        public List<IDevice> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                _devices = value;
                OnPropertyChanged("Devices");
            }
        }

        private IAssignment _currentAssignment;
        public IAssignment CurrentAssignment
        {
            get
            {
                return _currentAssignment;
            }
            set
            {
                _currentAssignment = value;

                // Id "0" marks the placeholder. Choosing it shows the name field, and any other
                // choice hides the field and clears the typed name. A null assignment throws here.
                if (_currentAssignment.Id.Equals("0"))
                {
                    NewAssignmentNameVisible = true;
                } else
                {
                    NewAssignmentNameVisible = false;
                    NewAssignmentName = "";
                }

                OnPropertyChanged("CurrentAssignment");
            }
        }

        private ObservableCollection<IAssignment> _assignments;
        public ObservableCollection<IAssignment> Assignments
        {
            get
            {
                return _assignments;
            }
            set
            {
                _assignments = value;
                OnPropertyChanged("Assignments");
            }
        }

        private IDeviceListControlViewModel _deviceListControlViewModel;
        public IDeviceListControlViewModel DeviceListControlViewModel
        {
            get
            {
                return _deviceListControlViewModel;
            }
            set
            {
                _deviceListControlViewModel = value;
                OnPropertyChanged("DeviceListControlViewModel");
            }
        }

        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                if (_cancelCommand == null) _cancelCommand = new RelayCommand(this.CancelCommand_Execute);
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Cancelling only raises the completion event with empty args: no model call, no
        /// navigation and no deselection.
        /// </summary>
        public void CancelCommand_Execute(object param)
        {
            if (ReassignmentCompleteEvent != null)
            {
                ReassignmentCompleteEvent(this, new A91EventArgs());
            }
        }

        private RelayCommand _assignCommand;
        public RelayCommand AssignCommand
        {
            get
            {
                if (_assignCommand == null) _assignCommand = new RelayCommand(this.AssignCommand_Execute);
                return _assignCommand;
            }
        }

        /// <summary>
        /// Dialog texts are translation keys looked up through TM. Both answer handlers are
        /// attached before Show, which is dispatched to the UI thread.
        /// </summary>
        public void AssignCommand_Execute(object param)
        {
            var dialog = Ioc.Container.GetInstance<IConfirmationDialog>();

            dialog.Title = TM["NOTIFY_ASSIGNMENT"];
            dialog.Message = TM["REASSIGNMENT_MESSAGE"];
            dialog.ConfirmText = TM["NOTIFY"];
            dialog.DenyText = TM["DO_NOT_NOTIFY"];

            dialog.ConfirmedEvent += HandleConfirmedNotifyEvent;
            dialog.DeniedEvent += HandleDeniedNotifyEvent;


            _dispatchHelper.DispatchUIThread(() =>
            {
                dialog.Show();
            });
        }

        private bool _newAssignmentNameVisible = false;
        public bool NewAssignmentNameVisible
        {
            get
            {
                return _newAssignmentNameVisible;

            }
            set
            {
                _newAssignmentNameVisible = value;
                OnPropertyChanged("NewAssignmentNameVisible");
            }
        }

        private string _newAssignmentName;
        public string NewAssignmentName
        {
            get
            {
                return _newAssignmentName;

            }
            set
            {
                _newAssignmentName = value;
                OnPropertyChanged("NewAssignmentName");
            }
        }
        #endregion

        #region IReassignmentControlViewModel constructors + methods


        public ReassignmentControlViewModel(
            IDispatchHelper dispatchHelper,
            ICyvatiaModel cyvatiaModel,
            INavigationService navigationService,
            IDeviceListControlViewModel deviceListControlViewModel,
            ITranslationModel translationModel
        ) : base(translationModel)
        {
            _dispatchHelper = dispatchHelper;
            _cyvatiaModel = cyvatiaModel;
            _navigationService = navigationService;
            DeviceListControlViewModel = deviceListControlViewModel;
        }

        /// <summary>
        /// Agency must be set first and be non-null, because the device list is configured with
        /// Agency.Id.
        /// </summary>
        public void Configure(IAgency agency, List<IDevice> devices)
        {
            Agency = agency;
            Devices = devices;
            DeviceListControlViewModel.Configure(Devices, Agency.Id);
        }

        /// <summary>
        /// Both dialog answers end in OverrideAssignments; only the notify flag differs.
        /// </summary>
        private async void HandleConfirmedNotifyEvent(object sender, EventArgs e)
        {
            await OverrideAssignments(true);
        }

        private async void HandleDeniedNotifyEvent(object sender, EventArgs e)
        {
            await OverrideAssignments(false);
        }

        private async Task OverrideAssignments(bool notify)
        {
            var id = CurrentAssignment.Id;
            // The placeholder is recognised by both Id "0" and its title. It creates a new
            // assignment from NewAssignmentName, while any other choice overrides onto the
            // existing id. In both cases only device ids are sent; devices with Ids "a" and "b"
            // become the list ["a", "b"].
            if (CurrentAssignment.Id.Equals("0") && CurrentAssignment.Title.Equals("Create New Assignment"))
            {
                id = "";
                await _cyvatiaModel.CreateNewOverrideAssignments(
                                Agency.Id,
                                NewAssignmentName,
                                Devices.Select(x => x.Id).ToList(),
                                notify
                            );
            } 
            else
            {
                await _cyvatiaModel.OverrideAssignments(
                                Agency.Id,
                                id,
                                Devices.Select(x => x.Id).ToList(),
                                notify
                            );
            }
            
            // These steps run only after the model call completes. Devices are deselected and the
            // name cleared before navigating back, and the completion event comes last so the
            // subscriber's return to the assignment list follows the save.
            foreach (var d in Devices)
            {
                d.Selected = false;
            }
            NewAssignmentName = "";

            _navigationService.MobileGoBack();

            if (ReassignmentCompleteEvent != null)
            {
                ReassignmentCompleteEvent(this, new A91EventArgs());
            }
        }
        #endregion
    }
}
