/*
 * Backs a details view for one alert: it shows the alert's fields, the agency's list of response
 * choices, and counts of devices responding and watching. Configure sets Alert, and that setter
 * drives everything else. It loads the agency, marks the alert read, recomputes the counts and
 * raises change notifications for every derived property. The response buttons send the chosen
 * vocabulary entry to the model. Each incoming response notification recomputes the counts for
 * whichever alert is currently set. Other actions, such as close, edit, report, directions and
 * maps, are passed to subscribers of the public handlers with the current alert attached.
 */
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using Util.Ioc;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class AlertDetailsControlViewModel : ViewModelBase, IAlertDetailsControlViewModel
    {
        private ICyvatiaModel _cyvatiaModel;
        private IAgencyModel _agencyModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IDeviceModel _deviceModel;
        private INotificationCenter _notificationCenter;

        private RelayCommand _directionsButtonClickedCommand;
        private RelayCommand _mapsAppButtonClickedCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _responseCommand;
        private RelayCommand _expandResponsesCommand;
        private RelayCommand _editCommand;
        private RelayCommand _reportCommand;

        private bool _editVisible;
        private MiteRia.Data.Interface.IAlert _alert;
        private MiteRia.Data.Interface.IAgency _agency;
        /// <summary>
        /// Replaced on every read of AgencyResponses, so it only holds the most recently built
        /// list.
        /// </summary>
        private ObservableCollection<AgencyResponse> _agencyResponses = new ObservableCollection<AgencyResponse>();
        /// <summary>
        /// Cached by UpdateRespondingCounts and read by RespondingCount, which only reflects them
        /// after that method raises its change notification.
        /// </summary>
        private int _respondedCount;
        private int _watchingCount;
        private bool _responsesExpanded;

        private IResponsesControlViewModel _responsesControlViewModel;

        public EventHandler<MiteRia.Data.A91EventArgs> ViewClosed { get; set; }
        public EventHandler<MiteRia.Data.A91EventArgs> EditAlertRequest { get; set; }
        public EventHandler<MiteRia.Data.A91EventArgs> DirectionsButtonClicked { get; set; }
        public EventHandler<MiteRia.Data.A91EventArgs> MapsAppButtonClicked { get; set; }
        public EventHandler<MiteRia.Data.A91EventArgs> ReportSelected { get; set; }

        public AlertDetailsControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, IDeviceSettingsModel deviceSettingsModel, IDeviceModel deviceModel, INotificationCenter notificationCenter, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _agencyModel = agencyModel;
            _deviceSettingsModel = deviceSettingsModel;
            _deviceModel = deviceModel;
            _notificationCenter = notificationCenter;

            // Subscribed for the lifetime of this object and removed in OnDispose, so responses
            // arriving for any alert trigger a recount of the current one.
            _notificationCenter.AlertResponseReceivedEvent += HandleResponseEvent;

            ResponsesControlViewModel = Ioc.Container.GetInstance<IResponsesControlViewModel>();

            // Going through the property setter writes the loaded value straight back to the
            // device settings and raises both expand notifications.
            ResponsesExpanded = _deviceSettingsModel.SelectResponsesExpanded();
        }

        public IResponsesControlViewModel ResponsesControlViewModel
        {
            get
            {
                return _responsesControlViewModel;
            }
            set
            {
                _responsesControlViewModel = value;
                OnPropertyChanged("ResponsesControlViewModel");
            }
        }

        public bool ResponsesExpanded
        {
            get
            {
                return _responsesExpanded;
            }
            set
            {
                _responsesExpanded = value;
                // Persists the choice, so the next instance constructed starts with the same
                // expanded or collapsed state.
                _deviceSettingsModel.SetResponsesExpanded(value);
                OnPropertyChanged("ResponsesExpanded");
                // ResponsesCollapsed is computed from the same field and has no setter, so it must
                // be notified here whenever the expanded flag changes.
                OnPropertyChanged("ResponsesCollapsed");
            }
        }

        public bool ResponsesCollapsed
        {
            get
            {
                return !_responsesExpanded;
            }
        }

        public RelayCommand ExpandResponsesCommand
        {
            get
            {
                if (_expandResponsesCommand == null)
                {
                    _expandResponsesCommand = new RelayCommand(ExpandResponsesCommand_Execute);
                }
                return _expandResponsesCommand;
            }
        }

        private void ExpandResponsesCommand_Execute(object param)
        {
            // Toggles the state, so one command serves both expanding and collapsing.
            ResponsesExpanded = !ResponsesExpanded;
        }

        private void HandleResponseEvent(object sender, MiteRia.Data.A91EventArgs e)
        {
            // The event arguments are ignored. The counts are rebuilt from the model for the alert
            // currently shown. The returned task is not awaited.
            UpdateRespondingCounts();
        }

        public RelayCommand EditCommand
        {
            get
            {
                // Commands are created lazily on first access and then reused, so bindings always
                // see the same instance.
                if (_editCommand == null)
                {
                    _editCommand = new RelayCommand(EditCommand_Execute);
                }
                return _editCommand;
            }
        }

        private void EditCommand_Execute(object parameter)
        {
            // Raised only when something has subscribed; the arguments carry the alert currently
            // shown.
            if (EditAlertRequest != null)
            {
                EditAlertRequest(this, new MiteRia.Data.A91EventArgs() { Alert = Alert });
            }
        }

        public RelayCommand ResponseCommand
        {
            get
            {
                if (_responseCommand == null)
                {
                    _responseCommand = new RelayCommand(ResponseCommand_Execute);
                }
                return _responseCommand;
            }
        }

        public RelayCommand ReportCommand
        {
            get
            {
                if (_reportCommand == null)
                {
                    _reportCommand = new RelayCommand(ReportCommand_Execute);
                }
                return _reportCommand;
            }
        }

        private void ReportCommand_Execute(object param)
        {
            if (ReportSelected != null)
            {
                ReportSelected(this, new MiteRia.Data.A91EventArgs { Alert = Alert });
            }
        }

        private void ResponseCommand_Execute(object param)
        {
            // The parameter must be a string holding the index into the agency's response
            // vocabulary, the same form AgencyResponses gives each entry. For example "2" sends
            // the third vocabulary entry. Non-string or non-numeric parameters do nothing.
            if (param is string)
            {
                int index = -1;
                if (int.TryParse((string)param, out index))
                {
                    _cyvatiaModel.ReportResponseAction(Alert.Id, Agency.Response_Vocabulary[index]);
                }
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(CloseCommand_Execute);
                }
                return _closeCommand;
            }
        }

        private void CloseCommand_Execute(object param)
        {
            if (ViewClosed != null)
            {
                // Unlike the other handlers, close sends arguments without an alert attached.
                ViewClosed(this, new MiteRia.Data.A91EventArgs());
            }
        }

        public RelayCommand DirectionsButtonClickedCommand
        {
            get
            {
                if (_directionsButtonClickedCommand == null)
                {
                    _directionsButtonClickedCommand = new RelayCommand(DirectionsButtonClickedCommand_Execute);
                }
                return _directionsButtonClickedCommand;
            }
        }

        public RelayCommand MapsAppButtonClickedCommand
        {
            get
            {
                if (_mapsAppButtonClickedCommand == null)
                {
                    _mapsAppButtonClickedCommand = new RelayCommand(MapsAppButtonClickedCommand_Execute);
                }
                return _mapsAppButtonClickedCommand;
            }
        }

        private void DirectionsButtonClickedCommand_Execute(object param)
        {
            if (DirectionsButtonClicked != null)
            {
                DirectionsButtonClicked(this, new MiteRia.Data.A91EventArgs { Alert = Alert });
            }
        }

        private void MapsAppButtonClickedCommand_Execute(object param)
        {
            if (MapsAppButtonClicked != null)
            {
                MapsAppButtonClicked(this, new MiteRia.Data.A91EventArgs { Alert = Alert });
            }
        }

        public MiteRia.Data.Interface.IAlert Alert
        {
            get { return _alert; }
            set
            {
                _alert = value;

                // Alert must be non-null here. Its Agency value is used to look up the agency, and
                // the Agency setter then sets EditVisible from it.
                Agency = _agencyModel.GetAgency(_alert.Agency);
                // Not awaited, so the setter carries on once the recount reaches its first await.
                // Counts and notifications may arrive after Alert has already been set.
                UpdateRespondingCounts();
                MarkAlertRead();
                // Marks the local object read as well as asking the model to record it, so the
                // view sees the change without waiting for the model call.
                _alert.Read = true;

                // Every property computed from Alert or Agency is notified because none of them
                // stores its own value.
                OnPropertyChanged("AgencyResponses");
                OnPropertyChanged("AgencyResponsesRow1");
                OnPropertyChanged("AgencyResponsesRow2");
                OnPropertyChanged("Alert");
                OnPropertyChanged("CityState");
                OnPropertyChanged("LatitudeLongitude");
                OnPropertyChanged("Coordinate");
                OnPropertyChanged("Received");
                OnPropertyChanged("PlaceVisible");
                OnPropertyChanged("PriorityVisible");
                OnPropertyChanged("UnitsVisible");
                OnPropertyChanged("MapCodeVisible");
                OnPropertyChanged("CadCodeVisible");
                OnPropertyChanged("CrossStreetVisible");
                OnPropertyChanged("SourceVisible");
            }
        }

        public MiteRia.Data.Interface.IAgency Agency
        {
            get { return _agency; }
            set
            {
                _agency = value;
                EditVisible = _agency.SendAlerts;
                OnPropertyChanged("Agency");
            }
        }

        public string CityState
        {
            get
            {
                return Alert.City + ", " + Alert.State;
            }
        }

        public string LatitudeLongitude
        {
            get
            {
                // Uses default number formatting joined by a bare comma, such as "12.5,-3.25".
                return Alert.Latitude.ToString() + "," + Alert.Longitude.ToString();
            }
        }

        public ObservableCollection<AgencyResponse> AgencyResponses
        {
            get
            {
                // The list is rebuilt from the agency vocabulary on every read, so it always
                // reflects the current agency, alert and device. Callers that read it several
                // times pay for several rebuilds.
                ObservableCollection<AgencyResponse> collection = new ObservableCollection<AgencyResponse>();

                // A missing agency or vocabulary gives an empty list rather than an error, so the
                // response buttons simply do not appear.
                if (Agency == null || Agency.Response_Vocabulary == null)
                {
                    _agencyResponses = collection;
                }
                else
                {
                    for (int i = 0; i < Agency.Response_Vocabulary.Count; i++)
                    {
                        string vocabEntry = Agency.Response_Vocabulary[i];

                        MiteRia.Data.Interface.IDevice device = _deviceModel.GetCurrentDevice();

                        bool selected = false;
                        // An entry is marked selected only when the current device has a response
                        // in the alert and that response text equals this entry exactly. At most
                        // one entry is selected unless the vocabulary repeats a word.
                        if (Alert.AllResponses.ContainsKey(device.Id) && Alert.AllResponses[device.Id].Equals(vocabEntry))
                        {
                            selected = true;
                        }

                        // The first argument is the entry's position as a string, the form
                        // ResponseCommand_Execute parses back into an index.
                        AgencyResponse response = new AgencyResponse(i.ToString(), vocabEntry, selected);
                        collection.Add(response);
                    }

                    _agencyResponses = collection;
                }

                return _agencyResponses;
            }
            // The assigned value is discarded; assigning only asks the view to read the rebuilt
            // list again.
            set
            {
                OnPropertyChanged("AgencyResponses");
            }
        }

        public ObservableCollection<AgencyResponse> AgencyResponsesRow1
        {
            get
            {
                // Up to five entries fit in one row. Beyond that they are split, with the smaller
                // half first. For example, 7 entries give row 1 = 7 / 2 = 3 entries.
                int row1Count = AgencyResponses.Count;
                if (AgencyResponses.Count > 5)
                {
                    row1Count = AgencyResponses.Count / 2;
                }

                return new ObservableCollection<AgencyResponse>(AgencyResponses.Skip(0).Take(row1Count));
            }
            set
            {
                OnPropertyChanged("AgencyResponsesRow1");
            }
        }

        public ObservableCollection<AgencyResponse> AgencyResponsesRow2
        {
            get
            {
                // Mirrors the row 1 split. With five or fewer entries it skips them all and takes
                // none, giving an empty row. With 7 it starts at index 3 and takes the remaining
                // 4.
                int startIndex = AgencyResponses.Count;
                int row2Count = 0;
                if (AgencyResponses.Count > 5)
                {
                    startIndex = AgencyResponses.Count / 2;
                    row2Count = AgencyResponses.Count - startIndex;
                }
                return new ObservableCollection<AgencyResponse>(AgencyResponses.Skip(startIndex).Take(row2Count));
            }
            set
            {
                OnPropertyChanged("AgencyResponsesRow2");
            }
        }

        public string RespondingCount
        {
            get
            {
                // Both labels are translated. A missing translation yields an empty label instead
                // of throwing. With 3 responses and 2 watchers it reads like "3 RESPONSES (2
                // WATCHING)" in the translated words.
                return _respondedCount.ToString() + " " + TM["RESPONSES"]?.ToString() + " (" + _watchingCount.ToString() + " " + TM["WATCHING"]?.ToString() + ")";
            }
        }

        public string Received
        {
            get
            {
                DateTime date = Alert.Received;
                // .NET treats a time of unspecified kind as UTC here, so the received time is
                // assumed to be UTC before it is shown in local time on a 24-hour clock.
                date = date.ToLocalTime();

                return date.ToString("MMM dd, yyyy, HH:mm:ss");
            }
        }

        public Visibility PlaceVisible
        {
            get
            {
                // Each of these visibility properties collapses its row when the field is null or
                // empty. They read Alert directly, so they are only valid after Configure.
                if (!string.IsNullOrEmpty(Alert.Place))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility PriorityVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.Priority))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility UnitsVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.Units))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility MapCodeVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.Map_Code))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility CadCodeVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.CAD_Code))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility CrossStreetVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.Cross_Street))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility SourceVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(Alert.Source))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public bool EditVisible
        {
            get
            {
                return _editVisible;
            }
            set
            {
                _editVisible = value;
                OnPropertyChanged("EditVisible");
            }
        }

        /// <summary>
        /// Entry point for showing an alert. The null check comes first because the Alert setter
        /// dereferences the alert at once.
        /// </summary>
        public void Configure(MiteRia.Data.Interface.IAlert alert)
        {
            if (alert == null)
            {
                throw new ArgumentNullException("alert");
            }

            Alert = alert;

            // Set after Alert so the child view model gets the same alert that the counts were
            // just computed for.
            ResponsesControlViewModel.Alert = alert;
        }

        public async Task FetchAgencyDataAndUpdateAgencyById(int agency_id)
        {
            // After the agency data has been refreshed, the vocabulary lists are re-notified so
            // the getters rebuild them from the agency data.
            await _agencyModel.FetchAgencyDataAndUpdateAgencyById(agency_id);
            OnPropertyChanged("AgencyResponses");
            OnPropertyChanged("AgencyResponsesRow1");
            OnPropertyChanged("AgencyResponsesRow2");
        }

        private async Task UpdateRespondingCounts()
        {
            // Lists the devices that have responded to this alert. It is copied into the responses
            // control below.
            ObservableCollection<MiteRia.Data.Interface.IDevice> devices = _deviceModel.GetDevicesOnAlert(Alert.Id);

            // The device code is expected as two dash-separated parts whose first part is this
            // device's numeric id. For example "42-ab" gives id 42. Any other shape skips the
            // automatic watch.
            string[] deviceCodeParts = _deviceSettingsModel.GetDeviceCode().Split('-');
            if (deviceCodeParts.Length == 2)
            {
                int device_id = -1;

                if (int.TryParse(deviceCodeParts[0], out device_id))
                {
                    // If this device is not yet among the alert's devices, opening the alert
                    // registers it as watching. It waits for that report before counting.
                    if (devices.FirstOrDefault(x => x.Id == device_id) == null)
                    {
                        // we do not have a response for our phone so lets send a watch
                        await _cyvatiaModel.ReportResponseAction(Alert.Id, "watch");
                    }
                }
            }

            // A new collection is assigned, so the responses control gets a fresh list rather than
            // a shared reference to the model's collection.
            ResponsesControlViewModel.ResponsesSource = new ObservableCollection<MiteRia.Data.Interface.IDevice>(devices);
            // Counts come from the alert's response map, not from the device list. Any response
            // other than the exact text "watch" counts as responding; for example the values
            // {"enroute", "watch", "watch"} give 1 responding and 2 watching.
            _respondedCount = Alert.AllResponses.Values.Where(x => !x.Equals("watch")).Count();
            _watchingCount = Alert.AllResponses.Values.Where(x => x.Equals("watch")).Count();
            OnPropertyChanged("RespondingCount");

            // A new response can change which vocabulary entry shows as selected for this device,
            // so the button rows are rebuilt too.
            OnPropertyChanged("AgencyResponses");
            OnPropertyChanged("AgencyResponsesRow1");
            OnPropertyChanged("AgencyResponsesRow2");
        }

        private async Task MarkAlertRead()
        {
            await _cyvatiaModel.MarkAlertRead(Alert.Id);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribes so the notification center stops calling into a disposed view model and
            // stops keeping a reference to it.
            _notificationCenter.AlertResponseReceivedEvent -= HandleResponseEvent;
        }
    }
}
