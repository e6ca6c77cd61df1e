/*
 * Lets a user compose a new alert or edit an existing one, pick a sending agency and its page
 * groups, and send it through the alert model. Configure must run first: it wraps the given alert
 * in an EditableAlert, loads the agencies and assigns Agencies, whose setter chooses
 * CurrentAgency, whose setter sets up the page group selection. The page group checkbox command
 * keeps the "Everyone" group (Id 0) and the specific groups mutually exclusive. Send checks for a
 * real agency, asks for confirmation when Everyone is selected, fills the alert's agency, unit ids
 * and coordinate, awaits the send, and then raises ControlClosed or shows the error.
 */
using System;
using System.Linq;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using Util.Ioc;
using Util.MVVM;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Util.Logger;
using Newtonsoft.Json;
using MiteRia.ViewModels.Controls.Interface;
using MiteRia.Resources.Interface;
using Util.Dispatcher;
using Util.Configuration;
using Util.Dialog;
using Util.StatusResponse;
using System.Threading.Tasks;
using System.Globalization;
using MiteRia.Access;

namespace Cyvatia.Controls.ViewModels
{
    public class CreateAlertControlViewModel : ViewModelBase, ICreateAlertControlViewModel
    {
        #region Private Variables

        /// <summary>
        /// Supplies SendAlert, which HandleSendAlertEvent awaits.
        /// </summary>
        private ICyvatiaModel _cyvatiaModel;
        /// <summary>
        /// Supplies the agency list read in Configure.
        /// </summary>
        private IAgencyModel _agencyModel;
        /// <summary>
        /// Every dialog is shown through this helper on the UI thread.
        /// </summary>
        private IDispatchHelper _dispatchHelper;

        private string _sendButtonText;

        private ObservableCollection<IAgency> _agencies;
        private IAgency _currentAgency;
        private IAlert _alert;
        private bool _expandedOptionsVisible;
        private bool _previousPagegroupVisible;
        private bool _previousPagegroupChecked;

        private RelayCommand _expandCommand;
        private RelayCommand _pagegroupCheckboxCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _sendCommand;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores dependencies and sets the initial send button caption; nothing is loaded
        /// until Configure is called.
        /// </summary>
        public CreateAlertControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, ITranslationModel translationModel, IDispatchHelper dispatchHelper) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _agencyModel = agencyModel;
            _dispatchHelper = dispatchHelper;

            _sendButtonText = TM["SEND"];
        }

        #endregion

        #region Interface Requirements

        private event EventHandler<A91EventArgs> _controlClosed;
        /// <summary>
        /// Exposed as a delegate property rather than an event, so assigning it replaces any
        /// handler already set instead of adding to it.
        /// </summary>
        public EventHandler<A91EventArgs> ControlClosed
        {
            get { return _controlClosed; }
            set { _controlClosed = value; }
        }

        public ObservableCollection<IAgency> Agencies
        {
            get { return _agencies; }
            // With exactly one agency it is chosen automatically; with none or several a new
            // placeholder Agency is used, and its Id is then set to -1 so SendCommand_Execute asks
            // the user to choose.
            set
            {
                _agencies = value;
                OnPropertyChanged("Agencies");
                OnPropertyChanged("AgenciesComboBoxEnabled");

                if (_agencies.Count == 1)
                {
                    CurrentAgency = _agencies[0];
                }
                else
                {
                    CurrentAgency = new Agency();
                    CurrentAgency.Id = -1;
                }
            }
        }

        public bool AgenciesComboBoxEnabled
        {
            // The combo box is only useful with more than one agency, because a single agency is
            // already selected by the Agencies setter.
            get { return Agencies.Count > 1; }
        }

        public IAgency CurrentAgency
        {
            get { return _currentAgency; }
            set
            {
                _currentAgency = value;

                // Sorts the groups by title, then moves an existing Id 0 group to the front or
                // inserts a new unselected "Everyone" group there, so Everyone is always the first
                // entry.
                if (_currentAgency != null && _currentAgency.Pagegroups != null && _currentAgency.Id != 0)
                {
                    _currentAgency.Pagegroups = _currentAgency.Pagegroups.OrderBy(x => x.Title).ToList();
                    IPagegroup everyone = _currentAgency.Pagegroups.FirstOrDefault(x => x.Id == 0);
                    if (everyone != null)
                    {
                        _currentAgency.Pagegroups.Remove(everyone);
                        _currentAgency.Pagegroups.Insert(0, everyone);
                    }
                    else
                    {
                        _currentAgency.Pagegroups.Insert(0, new Pagegroup { Id = 0, Title = "Everyone", Member = true, Selected = false });
                    }
                }

                // Alert must be assigned before this setter runs. For an existing alert (Id above
                // 0) the "previous page groups" option starts checked and no group is selected;
                // for a new alert only the agency's default group is selected and the previous
                // option is hidden.
                if (Alert != null && Alert.Id > 0)
                {
                    PreviousPagegroupChecked = true;
                    for (int i = 0; i < _currentAgency.Pagegroups.Count; i++)
                    {
                        _currentAgency.Pagegroups[i].Selected = false;
                    }
                }
                else
                {
                    for (int i = 0; i < _currentAgency.Pagegroups.Count; i++)
                    {
                        if (_currentAgency.Pagegroups[i].Id == _currentAgency.Default_Pagegroup_Id)
                        { _currentAgency.Pagegroups[i].Selected = true; }
                        else
                        { _currentAgency.Pagegroups[i].Selected = false; }
                    }

                    PreviousPagegroupVisible = false;
                }

                OnPropertyChanged("CurrentAgency");
            }
        }

        public IAlert Alert
        {
            get { return _alert; }
            // Any edit open on the previous alert is cancelled before it is replaced. An edit is
            // only begun for an alert with a non-zero Id, so CancelEdit and EndEdit later act on
            // that copy; a value that does not derive from NotifyBase<Alert> makes the cast throw.
            set
            {
                if (_alert != null)
                {
                    ((NotifyBase<Alert>)_alert).CancelEdit();
                }

                _alert = value;

                if (_alert != null && _alert.Id != 0)
                {
                    ((NotifyBase<Alert>)_alert).BeginEdit();
                }

                OnPropertyChanged("Alert");
            }
        }

        public bool ExpandedOptionsVisible
        {
            get { return _expandedOptionsVisible; }
            set
            {
                _expandedOptionsVisible = value;
                OnPropertyChanged("ExpandedOptionsVisible");
                OnPropertyChanged("ExpandedOptionsCollapsed");
            }
        }

        public bool PreviousPagegroupVisible
        {
            get { return _previousPagegroupVisible; }
            set
            {
                _previousPagegroupVisible = value;
                OnPropertyChanged("PreviousPagegroupVisible");
            }
        }

        public bool PreviousPagegroupChecked
        {
            get { return _previousPagegroupChecked; }
            set
            {
                _previousPagegroupChecked = value;
                OnPropertyChanged("PreviousPagegroupChecked");
            }
        }

        public bool ExpandedOptionsCollapsed
        {
            // The inverse of ExpandedOptionsVisible; that setter raises the change notification
            // for both properties.
            get { return !ExpandedOptionsVisible; }
        }

        /// <summary>
        /// Like the other commands, created on first access and then cached, so bindings always
        /// receive the same instance.
        /// </summary>
        public RelayCommand ExpandCommand
        {
            get
            {
                if (_expandCommand == null)
                {
                    _expandCommand = new RelayCommand((param) => ExpandCommand_Execute(param));
                }

                return _expandCommand;
            }
        }

        private void ExpandCommand_Execute(object param)
        {
            this.ExpandedOptionsVisible = !ExpandedOptionsVisible;
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand((param) => CancelCommand_Execute(param));
                }

                return _cancelCommand;
            }
        }

        /// <summary>
        /// param is passed on as the Window in the event args so the handler knows which window to
        /// close; nothing happens when no handler is set.
        /// </summary>
        private void CancelCommand_Execute(object param)
        {
            if (ControlClosed != null)
            {
                A91EventArgs myArgs = new A91EventArgs { Window = param };
                ControlClosed(this, myArgs);
            }
        }

        public RelayCommand SendCommand
        {
            get
            {
                if (_sendCommand == null)
                {
                    _sendCommand = new RelayCommand((param) => SendCommand_Execute(param), (param) => SendCommand_CanExecute(param));
                }

                return _sendCommand;
            }
        }

        private void SendCommand_Execute(object param)
        {
            // Ids of 0 or below, including the -1 placeholder, mean no agency was chosen, so a
            // message dialog appears instead of sending.
            if (CurrentAgency.Id > 0)
            {
                ConfirmSendAlertTask(param);
            }
            else
            {
                RequireAgencySelection();
            }
        }

        /// <summary>
        /// Sending is allowed whenever an alert is present; agency and page group checks happen
        /// only when the command runs.
        /// </summary>
        private bool SendCommand_CanExecute(object param)
        {
            bool retVal = true;
            if (Alert == null)
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Reads Place as "latitude,longitude" in en-US number format. For example "40.5,-74.25"
        /// gives 40.5 and -74.25, while "40,5,-74" splits into three parts and keeps the 0,0
        /// default, as does text where either half fails to parse.
        /// </summary>
        private ICyvatiaCoordinate CoordinateFromPlace(IAlert alert)
        {
            ICyvatiaCoordinate retVal = new CyvatiaCoordinate { Latitude = 0f, Longitude = 0f };
            if (!string.IsNullOrEmpty(alert.Place))
            {
                string[] splitPlace = alert.Place.Split(new char[] { ',' });
                if (splitPlace.Length == 2)
                {
                    float lat = 0.0f;
                    float lon = 0.0f;
                    if (float.TryParse(splitPlace[0], NumberStyles.Any, new CultureInfo("en-US"), out lat) && float.TryParse(splitPlace[1], NumberStyles.Any, new CultureInfo("en-US"), out lon))
                    {
                        retVal.Latitude = lat;
                        retVal.Longitude = lon;
                    }
                }
            }

            return retVal;
        }

        private void RequireAgencySelection()
        {
            IMessageDialog agencySelectionRequiredDialog = Ioc.Container.GetInstance<IMessageDialog>();
            agencySelectionRequiredDialog.Title = TM["AGENCY_SELECTION_REQUIRED"];
            agencySelectionRequiredDialog.Message = TM["PLEASE_SELECT_AN_AGENCY"];

            _dispatchHelper.DispatchUIThread(() =>
            {
                agencySelectionRequiredDialog.Show();
            });
        }

        /// <summary>
        /// The confirmation dialog only appears when the Everyone group (Id 0) is selected; its
        /// confirmation runs the same send path that is called directly when any other set of
        /// groups is chosen.
        /// </summary>
        private void ConfirmSendAlertTask(object window)
        {
            IPagegroup pagegroup = CurrentAgency.Pagegroups.FirstOrDefault(x => x.Id == 0 && x.Selected == true);

            if (pagegroup != null)
            {
                IConfirmationDialog confirmationDialog = Ioc.Container.GetInstance<IConfirmationDialog>();
                confirmationDialog.Title = TM["ALERT_EVERYONE_CONFIRMATION_TITLE"];
                confirmationDialog.Message = TM["CONFIRM_ALERT_EVERYONE"];
                confirmationDialog.Parameter = new A91EventArgs { Agency = CurrentAgency, Window = window };
                confirmationDialog.ConfirmedEvent += (sender, e) => HandleSendAlertEvent(window, e);
                _dispatchHelper.DispatchUIThread(() =>
                {
                    confirmationDialog.Show();
                });
            }
            else
            {
                HandleSendAlertEvent(window, new A91EventArgs());
            }
        }

        /// <summary>
        /// Async void, so callers never wait on it; the send button is disabled and relabelled
        /// while the request is in flight and is restored after both success and failure.
        /// </summary>
        private async void HandleSendAlertEvent(object window, EventArgs e)
        {
            Alert.Agency = CurrentAgency.Id;

            // For an existing alert with "previous page groups" checked, the single unit id -1 is
            // sent instead of the checked group ids; otherwise every selected group id is sent,
            // including 0 when Everyone is selected.
            if (Alert.Id > 0 && PreviousPagegroupChecked == true)
            {
                Alert.UnitsIds = new List<int> { -1 };
            }
            else
            {
                Alert.UnitsIds = CurrentAgency.Pagegroups.Where(x => x.Selected == true).Select(x => x.Id).ToList();
            }

            ICyvatiaCoordinate coordinate = CoordinateFromPlace(Alert);
            // The coordinate parsed from Place is applied only when both latitude and longitude
            // are non-zero; otherwise the alert keeps the coordinate it already had.
            if (((float)coordinate.Latitude) != 0 && ((float)coordinate.Longitude) != 0)
            {
                Alert.Coordinate = coordinate;
            }

            SendButtonEnabled = false;
            SendButtonText = TM["CREATE_ALERT_SENDING"];
            var response = await _cyvatiaModel.SendAlert(Alert);

            // On success the edit is committed with EndEdit before ControlClosed is raised; on
            // failure the message is logged and shown through ErrorMessage while the control stays
            // open.
            if (response.Success)
            {
                ((NotifyBase<Alert>)Alert).EndEdit();

                if (ControlClosed != null)
                {
                    A91EventArgs myArgs = new A91EventArgs { Window = window };
                    ControlClosed(this, myArgs);
                }
            }
            else
            {
                A91Logger.WriteLine(response.Message);

                this.ErrorMessage = response.Message;
            }
            SendButtonEnabled = true;
            SendButtonText = TM["SEND"];
        }

        public RelayCommand PagegroupCheckboxCommand
        {
            get
            {
                if (_pagegroupCheckboxCommand == null)
                {
                    _pagegroupCheckboxCommand = new RelayCommand((param) => PagegroupCheckboxCommand_Execute(param));
                }

                return _pagegroupCheckboxCommand;
            }
        }

        /// <summary>
        /// A page group argument means that group's checkbox was toggled and its Selected value is
        /// read as already changed. Checking Everyone clears every other group; checking another
        /// group clears Everyone; either check also clears "previous page groups". Unchecking
        /// Everyone selects every other group.
        /// </summary>
        private void PagegroupCheckboxCommand_Execute(object param)
        {
            if (param is IPagegroup)
            {
                var checkbox = param as IPagegroup;

                // Example with groups Everyone, A and B where Everyone is selected: checking A
                // reaches the loop below, which deselects Everyone, leaving only A selected.
                if (checkbox.Selected == true)
                {
                    this.PreviousPagegroupChecked = false;
                    if (checkbox.Id == 0)
                    {
                        for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                        {
                            if (CurrentAgency.Pagegroups[i].Id != 0 && CurrentAgency.Pagegroups[i].Selected == true)
                            {
                                CurrentAgency.Pagegroups[i].Selected = false;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                        {
                            if (CurrentAgency.Pagegroups[i].Id == 0 && CurrentAgency.Pagegroups[i].Selected == true)
                            {
                                CurrentAgency.Pagegroups[i].Selected = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (checkbox.Id == 0)
                    {
                        for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                        {
                            if (CurrentAgency.Pagegroups[i].Id != 0 && CurrentAgency.Pagegroups[i].Selected == false)
                            {
                                CurrentAgency.Pagegroups[i].Selected = true;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                        {
                            if (CurrentAgency.Pagegroups[i].Id == 0 && CurrentAgency.Pagegroups[i].Selected == true)
                            {
                                CurrentAgency.Pagegroups[i].Selected = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Any other argument comes from the "previous page groups" checkbox: when it is
                // checked every group is deselected, and when it is unchecked every group except
                // Everyone is selected.
                if (this.PreviousPagegroupChecked)
                {
                    for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                    {
                        CurrentAgency.Pagegroups[i].Selected = false;
                    }
                }
                else
                {
                    for (int i = 0; i < CurrentAgency.Pagegroups.Count; i++)
                    {
                        if (CurrentAgency.Pagegroups[i].Id != 0)
                        {
                            CurrentAgency.Pagegroups[i].Selected = true;
                        }
                    }
                }
            }
        }

        public string SendButtonText
        {
            get { return _sendButtonText; }
            set
            {
                _sendButtonText = value;
                OnPropertyChanged("SendButtonText");
            }
        }

        /// <summary>
        /// Starts true so the send button is usable before any send has run.
        /// </summary>
        private bool _sendButtonEnabled = true;
        public bool SendButtonEnabled
        {
            get { return _sendButtonEnabled; }
            set
            {
                _sendButtonEnabled = value;
                OnPropertyChanged("SendButtonEnabled");
            }
        }

        /// <summary>
        /// Starts empty and is only set when a send fails.
        /// </summary>
        private string _errorMessage = "";

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Runs when either coordinate is non-zero and fills only the Place, Address, City, State
        /// and Details fields that are still empty, using the result of the map lookup, so text the
        /// user already has is kept.
        /// </summary>
        private async Task PopulateLocationInfo()
        {
            if (((float)Alert.Coordinate.Latitude) != 0 || ((float)Alert.Coordinate.Longitude) != 0)
            {
                var locationCoordinate = await BingMapsApiAccess.GetLocationInfo((string)ConfigSettings.Instance["TabletMapServiceToken"], Alert.Coordinate);

                if (string.IsNullOrEmpty(Alert.Place))
                {
                    Alert.Place = locationCoordinate.Latitude + "," + locationCoordinate.Longitude;
                }
                if (string.IsNullOrEmpty(Alert.Address))
                {
                    Alert.Address = locationCoordinate.AddressLine;
                }
                if (string.IsNullOrEmpty(Alert.City))
                {
                    Alert.City = locationCoordinate.City;
                }
                if (string.IsNullOrEmpty(Alert.State))
                {
                    Alert.State = locationCoordinate.State;
                }
                if (string.IsNullOrEmpty(Alert.Details))
                {
                    // Builds Details line by line: the address line, then city, state and postal
                    // code, then county and country, each on its own line. With City "X", State
                    // "Y" and PostalCode "Z" the second line reads "X, Y,Z"; empty parts and their
                    // separators are left out.
                    Alert.Details = locationCoordinate.AddressLine + Environment.NewLine;
                    Alert.Details += string.IsNullOrEmpty(locationCoordinate.City) ? "" : locationCoordinate.City;

                    if (!string.IsNullOrEmpty(locationCoordinate.City) && !string.IsNullOrEmpty(locationCoordinate.State))
                    {
                        Alert.Details += ", ";
                    }

                    Alert.Details += string.IsNullOrEmpty(locationCoordinate.State) ? "" : locationCoordinate.State;

                    if (!string.IsNullOrEmpty(locationCoordinate.PostalCode))
                    {
                        if (!string.IsNullOrEmpty(locationCoordinate.City) || !string.IsNullOrEmpty(locationCoordinate.State))
                        {
                            Alert.Details += ",";
                        }
                    }

                    Alert.Details += string.IsNullOrEmpty(locationCoordinate.PostalCode) ? "" : locationCoordinate.PostalCode;

                    // The line break after city, state and postal code is added only when at least
                    // one of them is present, so no blank line is left when all three are empty.
                    if (!string.IsNullOrEmpty(locationCoordinate.City) || !string.IsNullOrEmpty(locationCoordinate.State) || !string.IsNullOrEmpty(locationCoordinate.PostalCode))
                    {
                        Alert.Details += Environment.NewLine;
                    }

                    Alert.Details += string.IsNullOrEmpty(locationCoordinate.County) ? "" : locationCoordinate.County + Environment.NewLine;
                    Alert.Details += string.IsNullOrEmpty(locationCoordinate.Country) ? "" : locationCoordinate.Country + Environment.NewLine;
                }
            }
        }
        #endregion

        #region Exposed Methods
        /// <summary>
        /// Must be called before the control is used. With no alert a blank one is created; an
        /// alert with Id 0 is copied and its location details filled in; any other Id is treated as
        /// an edit of an existing alert, with the previous page groups option shown and checked.
        /// </summary>
        public void Configure(IAlert editAlert = null)
        {
            if (editAlert == null)
                Alert = new EditableAlert();
            else if (editAlert.Id == 0)
            {
                Alert = new EditableAlert(editAlert);

                // The lookup is started without being awaited, so Configure continues and the
                // fields fill in once the lookup completes.
                PopulateLocationInfo();
            }
            else
            {
                // These flags are set before Alert is assigned so that the later CurrentAgency
                // setter sees an existing alert.
                PreviousPagegroupVisible = true;
                PreviousPagegroupChecked = true;
                Alert = new EditableAlert(editAlert);
            }

            ObservableCollection<IAgency> sendingAgencies = _agencyModel.GetAgencies();

            // An alert that already belongs to an agency can only be sent from that agency, so the
            // list is narrowed to it and the button caption changes to the update text.
            if (Alert != null && Alert.Agency > 0)
            {
                sendingAgencies = new ObservableCollection<IAgency>(sendingAgencies.Where(x => x.Id == Alert.Agency));
                SendButtonText = TM["UPDATE"];
            }

            // Clears all earlier selections on each agency's groups and makes sure every agency
            // has an Everyone group, so the CurrentAgency setter starts from a known state.
            for (int i = 0; i < sendingAgencies.Count; i++)
            {
                IList<IPagegroup> selectedPagegroups = sendingAgencies[i].Pagegroups.Where(x => x.Selected == true).ToList();
                for (int j = 0; j < selectedPagegroups.Count; j++)
                {
                    selectedPagegroups[j].Selected = false;
                }

                if (sendingAgencies[i].Pagegroups.FirstOrDefault(x => x.Id == 0) == null)
                {
                    sendingAgencies[i].Pagegroups.Insert(0, new Pagegroup { Id = 0, Title = "Everyone", Member = true, Selected = false });
                }
            }

            // Only agencies allowed to send alerts are kept; assigning Agencies here triggers the
            // choice of CurrentAgency. If filtering leaves no agency, the placeholder with Id -1
            // is used.
            Agencies = new ObservableCollection<IAgency>(sendingAgencies.Where(x => x.SendAlerts == true).ToList());
        }

        /// <summary>
        /// Discards unsaved changes only while an edit is open, so calling it again, or after a
        /// successful send, does nothing.
        /// </summary>
        public void CancelEdit()
        {
            if (Alert != null && ((NotifyBase<Alert>)Alert).InEditMode)
            {
                ((NotifyBase<Alert>)Alert).CancelEdit();
            }
        }
        #endregion
        #region Dispose Methods
        /// <summary>
        /// Pending edits are cancelled before base disposal runs.
        /// </summary>
        protected override void OnDispose()
        {
            this.CancelEdit();

            base.OnDispose();
        }
        #endregion

        /// <summary>
        /// Alert copy used for composing and editing. Once constructed from a source alert, it
        /// zeroes its latitude and longitude whenever an address-related property changes.
        /// </summary>
        private class EditableAlert : Alert
        {
            /// <summary>
            /// Stays false for the parameterless constructor, so a blank alert never has its
            /// coordinates reset.
            /// </summary>
            private bool _listeningForAddressChanges;

            public EditableAlert()
                : base()
            {
            }

            /// <summary>
            /// Every value is copied while listening is still off, so setting Address, City and the
            /// other fields here does not clear the copied latitude and longitude; listening starts
            /// only after the copy.
            /// </summary>
            public EditableAlert(IAlert copySource)
            {
                this.Id = copySource.Id;
                this.MessageId = copySource.MessageId;
                this.Agency = copySource.Agency;
                this.Description = copySource.Description;
                this.Address = copySource.Address;
                this.City = copySource.City;
                this.State = copySource.State;
                this.Cross_Street = copySource.Cross_Street;
                this.CAD_Code = copySource.CAD_Code;
                this.Map_Code = copySource.Map_Code;
                this.Units = copySource.Units;
                this.UnitsIds = copySource.UnitsIds;
                this.Details = copySource.Details;
                this.Place = copySource.Place;
                this.Priority = copySource.Priority;
                this.Unit = copySource.Unit;
                this.Timestamp = copySource.Timestamp;
                this.Source = copySource.Source;
                this.Body = copySource.Body;
                this.TriggerRingtone = copySource.TriggerRingtone;
                this.Ringtone = copySource.Ringtone;
                this.Charset = copySource.Charset;
                this.Read = copySource.Read;
                this.External_Data = copySource.External_Data;
                this.Response = copySource.Response;
                this.AllResponses = copySource.AllResponses;
                this.AllResponseTimes = copySource.AllResponseTimes;
                this.ReceivedFromGetAllVolatileData = copySource.ReceivedFromGetAllVolatileData;
                this.Non_Emergency = copySource.Non_Emergency;

                this.Latitude = copySource.Latitude;
                this.Longitude = copySource.Longitude;

                _listeningForAddressChanges = true;
            }


            /// <summary>
            /// The base notification is raised first. After that, a change to Address, Unit, City,
            /// State or Cross_Street zeroes the stored coordinates so they do not stay attached to
            /// the changed address text.
            /// </summary>
            protected override void OnPropertyChanged(string propertyName)
            {
                base.OnPropertyChanged(propertyName);

                if (_listeningForAddressChanges)
                {
                    if (propertyName == "Address" || propertyName == "Unit" || propertyName == "City" || propertyName == "State" || propertyName == "Cross_Street")
                    {
                        this.Latitude = 0.0f;
                        this.Longitude = 0.0f;
                    }
                }
            }
        }
    }
}
