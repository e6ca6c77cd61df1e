/*
 * Backs a general-settings panel. The constructor reads each stored setting from the device
 * settings model into bindable properties, turning stored values such as alert timespans,
 * measurement system names and service status codes into translated display strings. It also
 * starts a one-second timer that refreshes the connection status on the UI thread. Most edits stay
 * in the view model until ApplyChanges, reached through ApplyCommand, maps the selected display
 * strings back to stored values, writes them out and then updates the unit profile. Other commands
 * toggle debug mode at once, switch between showing and editing the device code, and unregister or
 * log out, ending or restarting the process on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

using Util.MVVM;
using Util.Dispatcher;
using Util.Ioc;

namespace Cyvatia.Controls.ViewModels
{
    using MiteRia.Abstractions;
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Model.Interface;
    using MiteRia.Resources.Interface;
    using MiteRia.ViewModels.Controls.Interface;
    using System.Diagnostics.Eventing.Reader;
    using System.Threading.Tasks;
    using Util.Dialog;

    public class GeneralSettingsControlViewModel : ViewModelBase, IGeneralSettingsControlViewModel
    {
        /// <summary>
        /// Stored values for the measurement system: UpdateMeasurement writes one of these, and
        /// SetMeasurementOptions compares the stored value against ENGLISH.
        /// </summary>
        public class SYSTEM
        {
            public static string METRIC = "metric";
            public static string ENGLISH = "english";
        }

        /// <summary>
        /// Fixed spans that alert durations are stored as. SetAlertDurationOptions matches a stored
        /// span against them by equality and UpdateAlertDuration maps a selection back to one, so
        /// both methods must stay in step with this set.
        /// </summary>
        private static TimeSpan _oneDay = new TimeSpan(1, 0, 0, 0);
        private static TimeSpan _threeDays = new TimeSpan(3, 0, 0, 0);
        private static TimeSpan _oneWeek = new TimeSpan(7, 0, 0, 0);
        private static TimeSpan _twoWeeks = new TimeSpan(14, 0, 0, 0);
        private static TimeSpan _oneMonth = new TimeSpan(30, 0, 0, 0);

        private IThemeUtil _themeUtil;
        private IDevice _currentDevice;
        private IDeviceSettingsModel _deviceSettingsModel;
        private ICyvatiaModel _cyvatiaModel;
        private IDispatchHelper _dispatchHelper;
        
        /// <summary>
        /// Held in a field so the running timer stays referenced for the life of the view model; it
        /// is created in StartConnectionTimer.
        /// </summary>
        private Timer _connectionTimer;
        private AutoResetEvent _autoEvent;

        private string _userUUID;
        private string _hardwareId;

        private bool _hiddenCodeVisible = true;
        private string _deviceCode = "123456-ABCD";
        private string _userEmail = "";
        private bool _debugModeEnabled;
        private bool _continuousRepageEnabled;
        private bool _loggedInAsUser;

        private bool _unregisterVisible;
        private string _connectionStatus = "...";
        /// <summary>
        /// Holds an internal status code (in_service, out_of_service or out_of_service_available)
        /// rather than a translated label; SelectedServiceStatus converts between the two in both
        /// directions.
        /// </summary>
        private string _selectedServiceStatus;
        private List<string> _alertDurations;
        private string _selectedAlertDuration;
        private List<string> _measurements;
        private string _selectedMeasurement;
        private string _currentTheme = "Dark";
        private bool _keepResponseListOpen;
        /// <summary>
        /// Order matters here: _currentDevice must be set before ServiceStatusEnabled is announced,
        /// and the option lists must exist before their selected entries index into them. The timer
        /// starts before the remaining settings are loaded, and its first callback fires at once on
        /// a pool thread.
        /// </summary>
        public GeneralSettingsControlViewModel(ICyvatiaModel cyvatiaModel, IThemeUtil themeUtil, IDeviceModel deviceModel, IDeviceSettingsModel deviceSettingsModel, IDispatchHelper dispatchHelper, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _themeUtil = themeUtil;
            _currentDevice = deviceModel.GetCurrentDevice();
            // Announced here because ServiceStatusEnabled has no setter; it depends only on
            // _currentDevice, which is assigned only in this constructor.
            OnPropertyChanged("ServiceStatusEnabled");
            _deviceSettingsModel = deviceSettingsModel;
            _dispatchHelper = dispatchHelper;



            DeviceCode = _deviceSettingsModel.GetDeviceCode();
            
            StartConnectionTimer();
            SetAlertDurationOptions();
            SetMeasurementOptions();

            // A unit device supplies its stored status code. Otherwise the field gets the first
            // translated label, which the getter, matching only the two out-of-service codes, also
            // shows as index 0.
            _selectedServiceStatus = (_currentDevice != null && _currentDevice.IsUnit) ? _currentDevice.Unit.ServiceStatus : ServiceStatuses[0];
            CurrentTheme = _deviceSettingsModel.SelectTheme();

            DebugModeEnabled = _deviceSettingsModel.GetDebugMode();
            ContinuousRepageEnabled = _deviceSettingsModel.SelectContinuousRepage();
            UserEmail = _deviceSettingsModel.GetUserEmail();
            _userUUID = _deviceSettingsModel.GetUserUUID();
            // A user counts as logged in when the stored UUID is both non-null and non-empty.
            LoggedInAsUser = (_userUUID != null && _userUUID != "");
            
            _hardwareId = _deviceSettingsModel.GetHardwareId();

            // Unregister is offered only when a device code is already stored; otherwise
            // UnregisterVisible keeps its false default.
            if (!string.IsNullOrEmpty(_deviceSettingsModel.GetDeviceCode()))
            {
                UnregisterVisible = true;
            }
        }
        
        public string DeviceCode
        {
            get {
                return this._deviceCode;
            }
            set {
                _deviceCode = value;
                OnPropertyChanged("DeviceCode");
            }
        }
        
        public string UserEmail
        {
            get {
                return this._userEmail;
            }
            set {
                _userEmail = value;
                OnPropertyChanged("UserEmail");
            }
        }
        
        /// <summary>
        /// The setter also announces DebugModeText, whose label is derived from the same field.
        /// </summary>
        private bool DebugModeEnabled
        {
            get {
                return _debugModeEnabled;
            }
            set {
                _debugModeEnabled = value;
                OnPropertyChanged("DebugModeEnabled");
                OnPropertyChanged("DebugModeText");
            }
        }
        
        public bool LoggedInAsUser
        {
            get {
                return _loggedInAsUser;
            }
            set {
                _loggedInAsUser = value;
                OnPropertyChanged("LoggedInAsUser");
            }
        }
        
        public List<string> AlertDuration
        {
            get {
                return new List<string> { TM["1_DAY"], TM["3_DAYS"], TM["1_MONTH"], TM["1_WEEK"], TM["2_WEEKS"], TM["1_MONTH"] };
            }
        }

        public List<string> MeasurementSystem
        {
            get {
                return new List<string> { TM["ENGLISH"], TM["METRIC"] };
            }
        }

        public List<string> MarkerDensity
        {
            get
            {
                return new List<string> { TM["DENSE_URBAN"], TM["URBAN"], TM["SUBURBAN"], TM["RURAL"], TM["NO_MARKERS"] };
            }
        }

        /// <summary>
        /// Label for the debug toggle, naming the action a click would take: enable when debug mode
        /// is off, disable when it is on.
        /// </summary>
        public string DebugModeText
        {
            get
            {
                if (!_debugModeEnabled)
                    return TM["ENABLE_DEBUG_MODE"];
                else
                    return TM["DISABLE_DEBUG_MODE"];
            }
        }
        
        /// <summary>
        /// HiddenCodeVisible and EditCodeVisible are one flag seen two ways, so the setter raises
        /// change notifications for both and bound views switch together.
        /// </summary>
        public bool HiddenCodeVisible
        {
            get {
                return _hiddenCodeVisible;
            }
            set {
                _hiddenCodeVisible = value;
                OnPropertyChanged("EditCodeVisible");
                OnPropertyChanged("HiddenCodeVisible");
            }

        }
        
        /// <summary>
        /// Setting this writes the negation through HiddenCodeVisible, so EditCodeVisible = true
        /// stores false there and both notifications fire.
        /// </summary>
        public bool EditCodeVisible
        {
            get {
                return !HiddenCodeVisible;
            }
            set {
                HiddenCodeVisible = !value;
            }

        }
        
        public bool UnregisterVisible
        {
            get {
                return _unregisterVisible;
            }
            set {
                _unregisterVisible = value;
                OnPropertyChanged("UnregisterVisible");
            }
        }
        
        public string ConnectionStatus
        {
            get {
                return _connectionStatus;
            }
            set {
                _connectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }

        }

        /// <summary>
        /// True only when there is a current device and it is a unit. This gates both the status
        /// picker and the unit-profile update in ApplyChanges.
        /// </summary>
        public bool ServiceStatusEnabled
        {
            get {
                return (_currentDevice != null && _currentDevice.IsUnit);
            }
        }
        
        /// <summary>
        /// The order defines the index mapping used by SelectedServiceStatus: 0 is in service, 1 is
        /// out of service, and 2 is out of service but available.
        /// </summary>
        public List<string> ServiceStatuses
        {
            get {
                return new List<string> { TM["IN_SERVICE"], TM["OUT_OF_SERVICE"], TM["OUT_OF_SERVICE_AVAILABLE"] };
            }
        }

        /// <summary>
        /// The getter maps the stored code to its label index. Any other value, including a label
        /// or null, falls through to index 0; for example, out_of_service_available gives index 2
        /// and the OUT_OF_SERVICE_AVAILABLE translation.
        /// </summary>
        public string SelectedServiceStatus
        {
            get {
                int selected_i = 0;
                switch (_selectedServiceStatus)
                {
                    case "out_of_service":
                        selected_i = 1;
                        break;
                    case "out_of_service_available":
                        selected_i = 2;
                        break;
                }
                return this.ServiceStatuses[selected_i];
            }
            set {
                // Looks up the position of the chosen label. A string not in the list gives -1,
                // matches no case and leaves the stored code unchanged, though the change
                // notification still fires.
                switch (ServiceStatuses.IndexOf(value))
                {
                    case 0:
                        _selectedServiceStatus = "in_service";
                        break;
                    case 1:
                        _selectedServiceStatus = "out_of_service";
                        break;
                    case 2:
                        _selectedServiceStatus = "out_of_service_available";
                        break;
                }

                OnPropertyChanged("SelectedServiceStatus");
            }
        }
        
        public List<string> AlertDurations
        {
            get {
                return _alertDurations;
            }
            set {
                _alertDurations = value;
                OnPropertyChanged("AlertDurations");
            }
        }

        public string SelectedAlertDuration
        {
            get {
                return _selectedAlertDuration;
            }
            set {
                _selectedAlertDuration = value;
                OnPropertyChanged("SelectedAlertDuration");
            }
        }

        public List<string> Measurements
        {
            get {
                return _measurements;
            }
            set {
                _measurements = value;
                OnPropertyChanged("Measurements");
            }
        }
        
        public string SelectedMeasurement
        {
            get {
                return _selectedMeasurement;
            }
            set {
                _selectedMeasurement = value;
                OnPropertyChanged("SelectedMeasurement");
            }
        }

        /// <summary>
        /// Fetched from the theme utility on every read.
        /// </summary>
        public List<string> ThemeNames
        {
            get {
                return _themeUtil.GetSupportedThemes();
            }
        }
        
        public string CurrentTheme
        {
            get {
                return _currentTheme;
            }
            set {
                _currentTheme = value;
                OnPropertyChanged("CurrentTheme");
            }
        }

        public bool KeepResponseListOpen
        {
            get {
                return _keepResponseListOpen;
            }
            set {
                _keepResponseListOpen = value;
                OnPropertyChanged("KeepResponseListOpen");
            }
        }
        
        public bool ContinuousRepageEnabled
        {
            get {
                return _continuousRepageEnabled;
            }
            set {
                _continuousRepageEnabled = value;
                OnPropertyChanged("ContinuousRepageEnabled");
            }
        }

        private RelayCommand _debugModeCommand;
        /// <summary>
        /// Each command is created lazily on first access and then reused, so bindings always see
        /// the same instance.
        /// </summary>
        public RelayCommand DebugModeCommand
        {
            get
            {
                if (_debugModeCommand == null)
                {
                    _debugModeCommand = new RelayCommand(param => DebugModeCommand_Execute(param));
                }
                return _debugModeCommand;
            }
        }
        /// <summary>
        /// Unlike the other settings, debug mode is saved as soon as it is toggled rather than
        /// waiting for ApplyChanges.
        /// </summary>
        private void DebugModeCommand_Execute(Object param)
        {
            DebugModeEnabled = !DebugModeEnabled;
            _deviceSettingsModel.SetDebugMode(DebugModeEnabled);
        }

        private RelayCommand _editDeviceCodeCommand;
        public RelayCommand EditDeviceCodeCommand
        {
            get
            {
                if (_editDeviceCodeCommand == null)
                {
                    _editDeviceCodeCommand = new RelayCommand(param => EditDeviceCodeCommand_Execute(param));
                }
                return _editDeviceCodeCommand;
            }
        }
        private void EditDeviceCodeCommand_Execute(Object param)
        {
            // Switches to edit mode. The typed code is saved only by ApplyChanges, and only while
            // EditCodeVisible is still true.
            EditCodeVisible = true;
        }

        private RelayCommand _unregisterCommand;
        public RelayCommand UnregisterCommand
        {
            get
            {
                if (_unregisterCommand == null)
                {
                    _unregisterCommand = new RelayCommand(param => UnregisterCommand_Execute(param));
                }
                return _unregisterCommand;
            }
        }
        /// <summary>
        /// Declared async void so the command can await the model. A false result changes nothing;
        /// on success the WPF application is shut down.
        /// </summary>
        private async void UnregisterCommand_Execute(Object param)
        {
            var result = await _cyvatiaModel.Unregister();
            if (result) {
                HiddenCodeVisible = true;
                System.Windows.Application.Current.Shutdown();
            }
        }

        private RelayCommand _cancelEditCommand;
        public RelayCommand CancelEditCommand
        {
            get
            {
                if (_cancelEditCommand == null)
                {
                    _cancelEditCommand = new RelayCommand(param => CancelEditCommand_Execute(param));
                }
                return _cancelEditCommand;
            }
        }
        private void CancelEditCommand_Execute(Object param)
        {
            // Leaving edit mode makes ApplyChanges skip saving DeviceCode, because EditCodeVisible
            // is then false.
            HiddenCodeVisible = true;
        }

        private RelayCommand _applyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(param => ApplyCommand_Execute(param));
                }
                return _applyCommand;
            }
        }
        private async void ApplyCommand_Execute(Object param)
        {
            await ApplyChanges();
        }

        private RelayCommand _logOutCommand;
        public RelayCommand LogOutCommand
        {
            get
            {
                if (_logOutCommand == null)
                {
                    _logOutCommand = new RelayCommand(param => LogOutCommand_Execute(param));
                }
                return _logOutCommand;
            }
        }
        /// <summary>
        /// Asks for confirmation first. The log-out itself runs in HandleConfirmedLogOutEvent when
        /// the dialog raises ConfirmedEvent, and the dialog is shown through the dispatcher so it
        /// opens on the UI thread.
        /// </summary>
        private void LogOutCommand_Execute(Object param)
        {
            IConfirmationDialog dialog = Ioc.Container.GetInstance<IConfirmationDialog>();
            dialog.Title = TM["log-out-header"];
            dialog.Message = TM["LOG_OUT_WARNING"];
            dialog.ConfirmedEvent += HandleConfirmedLogOutEvent;
            this._dispatchHelper.DispatchUIThread(() => dialog.Show());
        }
        /// <summary>
        /// On a successful log-out, a new instance is started through the Windows Forms restart
        /// call and the current process is then killed so it does not keep running alongside the
        /// new one. A false result leaves the app as it is.
        /// </summary>
        private async void HandleConfirmedLogOutEvent(object sender, EventArgs e)
        {
            var result = await _cyvatiaModel.LogOut();
            if (result)
            {
                System.Windows.Forms.Application.Restart();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

        }

        /// <summary>
        /// Maps a translated label back to a timespan by comparing it against the current
        /// translations. An unmatched or null label falls back to one month: the 3_DAYS translation
        /// gives three days, while an empty string gives thirty days.
        /// </summary>
        private void UpdateAlertDuration(string duration)
        {
            TimeSpan timespan = _oneMonth;
            if (duration == TM["1_DAY"])
                timespan = _oneDay;
            else if (duration == TM["3_DAYS"])
                timespan = _threeDays;
            else if (duration == TM["1_WEEK"])
                timespan = _oneWeek;
            else if (duration == TM["2_WEEKS"])
                timespan = _twoWeeks;
            else if (duration == TM["1_MONTH"])
                timespan = _oneMonth;
            _deviceSettingsModel.SetAlertDuration(timespan);
        }
        private void UpdateContinuousRepage(bool value)
        {
            _deviceSettingsModel.SetContinuousRepage(value);
        }
        /// <summary>
        /// Theme resources are prepared only when the settings model reports that the theme was
        /// stored, that is, when its SetTheme returns true.
        /// </summary>
        private async Task SetTheme(string theme)
        {
            if (_deviceSettingsModel.SetTheme(theme))
            {
                await _themeUtil.PrepareThemeResources(theme);
            }
        }
        /// <summary>
        /// Any label other than the translated METRIC string, including null, is saved as english.
        /// </summary>
        private void UpdateMeasurement(string value)
        {
            string measurment = GeneralSettingsControlViewModel.SYSTEM.ENGLISH;
            if (value == TM["ENGLISH"])
                measurment = GeneralSettingsControlViewModel.SYSTEM.ENGLISH;
            else if (value == TM["METRIC"])
                measurment = GeneralSettingsControlViewModel.SYSTEM.METRIC;
            _deviceSettingsModel.SetMeasurementSystem(measurment);
        }

        // Initilaizing Options

        public void SetMeasurementOptions()
        {
            // Rebuilt from the current translations. The order here fixes English at index 0 and
            // Metric at index 1.
            Measurements = new List<string> { TM["ENGLISH"], TM["METRIC"] };
            string currentSystem = _deviceSettingsModel.GetMeasurementSystem();
            // Any stored value other than english, including null, selects Metric.
            if (currentSystem == GeneralSettingsControlViewModel.SYSTEM.ENGLISH)
                SelectedMeasurement = this.Measurements[0];
            else
                SelectedMeasurement = this.Measurements[1];
        }

        public void SetAlertDurationOptions()
        {
            // The branches below rely on this index order, from 0 for one day through 4 for one
            // month.
            AlertDurations = new List<string> { TM["1_DAY"], TM["3_DAYS"], TM["1_WEEK"], TM["2_WEEKS"], TM["1_MONTH"] };
            TimeSpan timespan = _deviceSettingsModel.SelectAlertDuration();
            // A stored span that matches none of the fixed spans, such as two days, selects the
            // one-month entry at index 4.
            if (timespan.Equals(_oneDay))
                SelectedAlertDuration = this.AlertDurations[0];
            else if (timespan.Equals(_threeDays))
                SelectedAlertDuration = this.AlertDurations[1];
            else if (timespan.Equals(_oneWeek))
                SelectedAlertDuration = this.AlertDurations[2];
            else if (timespan.Equals(_twoWeeks))
                SelectedAlertDuration = this.AlertDurations[3];
            else
                SelectedAlertDuration = this.AlertDurations[4];
        }

        // Polling
        public void StartConnectionTimer()
        {
            // Reads the status once synchronously so the property has a value before the first
            // tick.
            ConnectionStatus = _deviceSettingsModel.GetConnectionStatus();

            // Create a timer that invokes ConnectionTimer_Tick() right away,
            // and every second thereafter.
            _connectionTimer = new Timer(new TimerCallback(ConnectionTimer_Tick), _autoEvent, 0, 1000);
        }

        /// <summary>
        /// The timer runs this callback on a thread-pool thread, so the status is read and assigned
        /// inside a UI-thread dispatch.
        /// </summary>
        [DebuggerStepThrough]
        private void ConnectionTimer_Tick(Object stateInfo)
        {
            // Exceptions raised while dispatching are caught and ignored, so a single failed tick
            // does not stop later ticks.
            try
            {
                AutoResetEvent autoEvent = (AutoResetEvent)stateInfo;
                this._dispatchHelper.DispatchUIThread(() =>
                {
                    this.ConnectionStatus = _deviceSettingsModel.GetConnectionStatus();
                });
            }
            catch (System.Exception)
            {
                
            }
        }
        
        /// <summary>
        /// Writes every pending selection in a fixed order. The theme step is awaited, so its
        /// resources are prepared before the device code and unit profile are handled.
        /// </summary>
        public async Task ApplyChanges() 
        {
            this.UpdateAlertDuration(SelectedAlertDuration);
            this.UpdateMeasurement(SelectedMeasurement);
            this.UpdateContinuousRepage(ContinuousRepageEnabled);
            await SetTheme(CurrentTheme);
            // The device code is saved only while the edit view is open, so a code typed and then
            // cancelled is not stored.
            if (EditCodeVisible) _deviceSettingsModel.SetDeviceCode(DeviceCode);

            if (ServiceStatusEnabled)
            {
                // Reads the device code back from the settings model after the optional save
                // above, so the profile uses whatever the model now holds. The internal status
                // code, not its label, is sent.
                _cyvatiaModel.SetUnitProfile(this._deviceSettingsModel.GetDeviceCode(), this._selectedServiceStatus, null, null);
            }
        }
    }
}
