/*
 * Backs a view that lists the devices which responded to one alert and lets the user sort them by
 * name or by response text. Configure supplies the alert. Each AlertResponseReceivedEvent relayed
 * by the notification center reloads that alert's devices from the device model and swaps them in
 * on the UI thread. The sort command replaces ResponsesSource with a new ordered collection. It
 * also flips two visibility flags so the view offers the sort that is not currently applied.
 */
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Util.Dispatcher;
using Util.MVVM;


namespace MiteRia.ViewModels.Controls
{
    /// <summary>
    /// The module to display the responses on a purticular alert
    /// </summary>
    public class ResponsesControlViewModel : ViewModelBase, ViewModels.Controls.Interface.IResponsesControlViewModel
    {

        private INotificationCenter _notificationCenter;

        private IDispatchHelper _dispatchHelper = null;

        private IDeviceModel _deviceModel = null;

        private Model.Interface.IDeviceSettingsModel _deviceSettingsModel = null;

        /// <summary>
        /// The two flags start opposite, and every sort sets them opposite again, hiding the option
        /// for the order just applied.
        /// </summary>
        bool _sortResponsesByNameVisible = false;

        public bool SortResponsesByNameVisible
        {
            get => _sortResponsesByNameVisible;
            set
            {
                _sortResponsesByNameVisible = value;
                this.OnPropertyChanged(nameof(SortResponsesByNameVisible));
            }
        }

        bool _sortResponsesByResponseVisible = true;

        public bool SortResponsesByResponseVisible
        {
            get => _sortResponsesByResponseVisible;
            set
            {
                _sortResponsesByResponseVisible = value;
                this.OnPropertyChanged(nameof(SortResponsesByResponseVisible));
            }
        }

        IAlert _alert;

        public IAlert Alert
        {
            get => _alert;
            set
            {
                _alert = value;
                this.OnPropertyChanged(nameof(Alert));
            }
        }

        ObservableCollection<IDevice> _responsesSource;


        public ObservableCollection<IDevice> ResponsesSource
        {
            get => _responsesSource;
            set
            {
                _responsesSource = value;
                this.OnPropertyChanged(nameof(ResponsesSource));
            }
        }

        private RelayCommand _sortResponsesCommand;

        public RelayCommand SortResponsesCommand
        {
            get
            {
                if (_sortResponsesCommand == null)
                {
                    // The command is created lazily on first read and then reused.
                    _sortResponsesCommand = new RelayCommand((param) => SortResponsesCommand_Execute(param));
                }
                return _sortResponsesCommand;
            }
        }

        /// <summary>
        /// Any parameter that is not a string, including null, is ignored and nothing changes.
        /// </summary>
        public void SortResponsesCommand_Execute(object param)
        {
            if (param is string)
            {            
                // ToLower makes the match case-insensitive, so "Name" and "NAME" both sort by
                // name.
                switch (((string)param).ToLower())
                {
                    case "name":
                        // A new collection is built rather than sorting in place; the setter then
                        // raises PropertyChanged so the bound view picks up the new order.
                        ResponsesSource = new ObservableCollection<IDevice>(ResponsesSource.OrderBy(i => i.Name));
                        SortResponsesByNameVisible = false;
                        SortResponsesByResponseVisible = true;
                        break;
                    case "response":
                    // Any string other than "name" falls through to the response sort, not just
                    // "response".
                    default:
                        var pairs = new List<KeyValuePair<IDevice, string>>();
                        foreach (IDevice device in ResponsesSource)
                        {
                            // Looks up each device's response in Alert.AllResponses by matching
                            // the device Id to the key.
                            pairs.Add(new KeyValuePair<IDevice, string>(device, Alert.AllResponses.FirstOrDefault(x => device.Id == x.Key).Value));
                        }
                        // Sorts by response text using string.CompareTo. For example, devices A
                        // with "Yes" and B with "No" come out as B, A. List.Sort is not stable, so
                        // devices with equal responses may change relative order.
                        pairs.Sort((pair1, pair2) => pair1.Value.CompareTo(pair2.Value));

                        // An empty collection is assigned first and then filled, so the view sees
                        // the property change followed by one collection change per Add.
                        ResponsesSource = new ObservableCollection<IDevice>();
                        foreach (KeyValuePair<IDevice, string> pair in pairs)
                        {
                            ResponsesSource.Add(pair.Key);
                        }
                        SortResponsesByNameVisible = true;
                        SortResponsesByResponseVisible = false;
                        break;
                }
            }
        }

        public ResponsesControlViewModel(        
            ITranslationModel translationModel,        
            INotificationCenter notificationCenter,
            IDispatchHelper dispatchHelper,
            IDeviceModel deviceModel,
            IDeviceSettingsModel deviceSettingsModel)
            : base(translationModel)
        {
            _notificationCenter = notificationCenter;
            _dispatchHelper = dispatchHelper;
            _deviceModel = deviceModel;
            _deviceSettingsModel = deviceSettingsModel;
            // Requires a non-null notification center. The subscription is never removed here, so
            // the notification center keeps this view model alive.
            _notificationCenter.AlertResponseReceivedEvent += HandleAlertResponseReceivedEvent;
        }

        void HandleAlertResponseReceivedEvent(object sender, Data.A91EventArgs e)
        {
            // Configure must have set Alert before any response event arrives. Every response
            // event, for any alert, reloads the devices of this view model's own alert. The device
            // lookup runs on the raising thread; only the collection swap is dispatched.
            ObservableCollection<IDevice> devices = _deviceModel.GetDevicesOnAlert(Alert.Id);

            _dispatchHelper.DispatchUIThread(() =>
            {
                // A null result from the device model leaves the current list as it is.
                if (devices != null)
                {
                    // Reloading replaces the list in the device model's order, so any sort the
                    // user applied is lost while the two sort flags keep their last values.
                    ResponsesSource = new ObservableCollection<IDevice>(devices);
                }
            });
        }

        /// <summary>
        /// Only stores the alert; the list stays empty until the next response event or until
        /// ResponsesSource is set from outside.
        /// </summary>
        public void Configure(IAlert alert)
        {
            Alert = alert;
        }
    }
}
