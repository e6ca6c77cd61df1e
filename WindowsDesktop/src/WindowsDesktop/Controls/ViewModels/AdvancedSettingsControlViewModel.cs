/*
 * Holds editable copies of the device's AVL reporting and GPS settings for a settings panel. They
 * are loaded from the device settings model in the constructor and written back in ApplyChanges.
 * Numeric fields stay strings so the view can bind raw input; ApplyChanges parses and validates
 * them, sets translated error text, and restores rejected fields from the stored values.
 * Afterwards it rebuilds a GpsConfig from the stored settings and hands it to the GPS receiver.
 */
using System;
using MiteRia.Model.Interface;
using WindowsDesktop.Controls.ViewModels.Interface;
using Util.MVVM;
using MiteRia.Resources.Interface;
using Util.Logger;
using GpsReceiver;
using Util.Ioc;

namespace WindowsDesktop.Controls.ViewModels
{
    public class AdvancedSettingsControlViewModel : ViewModelBase, IAdvancedSettingsControlViewModel
    {
        #region Instance Fields

        /// <summary>
        /// Source and sink for every setting: values are read from it in the constructor and
        /// written back in ApplyChanges.
        /// </summary>
        private IDeviceSettingsModel _deviceSettingsModel;
        /// <summary>
        /// Supplies the translated error messages that ApplyChanges looks up by key.
        /// </summary>
        private ITranslationModel _translationModel;

        private string _address;
        /// <summary>
        /// Kept as text so invalid input can be bound; ApplyChanges saves it only if it parses as
        /// an Int32.
        /// </summary>
        private string _port;
        private bool _avlEnabled;

        /// <summary>
        /// Empty after a successful apply; set to a translated message when the port is not a
        /// number.
        /// </summary>
        private string _avlErrorText;

        private string _gpsComPort;
        /// <summary>
        /// Must parse as an integer and appear in GpsAdapter.BaudRates to be saved.
        /// </summary>
        private string _gpsBaudRate;
        private string _baudRateErrorText;
        private bool _gpsScanEnabled;

        private bool _cradlePointGpsEnabled;
        private string _cradlePointGpsPort;
        private string _cradlePointUrl;

        private bool _sharedStorageEnabled;

        #endregion


        #region Public Properties

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public string Port
        {
            get { return _port; }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        public bool AvlEnabled
        {
            get { return _avlEnabled; }
            set
            {
                _avlEnabled = value;
                OnPropertyChanged("AvlEnabled");
            }
        }

        public string AvlErrorText
        {
            get { return _avlErrorText; }
            set
            {
                _avlErrorText = value;
                OnPropertyChanged("AvlErrorText");
            }
        }

        public string GpsComPort
        {
            get { return _gpsComPort; }
            set
            {
                _gpsComPort = value;
                OnPropertyChanged("GpsComPort");
            }
        }

        public string GpsBaudRate
        {
            get { return _gpsBaudRate; }
            set
            {
                _gpsBaudRate = value;
                OnPropertyChanged("GpsBaudRate");
            }
        }

        public string BaudRateErrorText
        {
            get { return _baudRateErrorText; }
            set
            {
                _baudRateErrorText = value;
                OnPropertyChanged("BaudRateErrorText");
            }
        }

        public bool SharedStorageEnabled
        {
            get
            {
                return _sharedStorageEnabled;
            }
            set
            {
                _sharedStorageEnabled = value;
                OnPropertyChanged("SharedStorageEnabled");
            }
        }

        public bool GpsScanEnabled
        {
            get
            {
                return _gpsScanEnabled;
            }
            set
            {
                _gpsScanEnabled = value;
                OnPropertyChanged("GpsScanEnabled");
            }
        }

        public bool CradlePointGpsEnabled
        {
            get
            {
                return _cradlePointGpsEnabled;
            }
            set
            {
                _cradlePointGpsEnabled = value;
                OnPropertyChanged("CradlePointGpsEnabled");
            }
        }

        public string CradlePointGpsPort
        {
            get
            {
                return _cradlePointGpsPort;
            }
            set
            {
                _cradlePointGpsPort = value;
                OnPropertyChanged("CradlePointGpsPort");
            }
        }

        public string CradlePointUrl
        {
            get
            {
                return _cradlePointUrl;
            }
            set
            {
                _cradlePointUrl = value;
                OnPropertyChanged("CradlePointUrl");
            }
        }
        #endregion

        #region Commands


        /// <summary>
        /// Created on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        private RelayCommand _applyCommand;
        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand(param => this.ApplyCommand_Execute(param));
                }

                return _applyCommand;
            }
        }

        #endregion

        #region Private Methods

        private void ApplyCommand_Execute(object param)
        {
            ApplyChanges();
        }

        #endregion
    

        #region Public Methods
        /// <summary>
        /// Clears both error texts first so messages from an earlier attempt do not linger. The AVL
        /// settings and the GPS baud rate, COM port and scan flag are saved only when the port
        /// parses and the baud rate both parses and is supported. The remaining GPS-source flag,
        /// port, URL and the shared storage flag are saved whatever the outcome.
        /// </summary>
        public void ApplyChanges()
        {
            AvlErrorText = "";
            BaudRateErrorText = "";

            int avlPort = -1;
            int gpsBaudRate = -1;

            string supportedBaudRates = "";

            bool newValueSupported = false;

            // The port is checked first. When it fails, the baud rate is never examined, so only
            // AvlErrorText is shown even if the baud rate is also bad.
            if (Int32.TryParse(Port, out avlPort))
            {
                if (Int32.TryParse(GpsBaudRate, out gpsBaudRate))
                {
                    // A parsed rate that is absent from the supported list is rejected just like
                    // text that is not a number.
                    if (Array.IndexOf(GpsAdapter.BaudRates, gpsBaudRate) != -1)
                    {
                        newValueSupported = true;
                    }
                    else
                    {
                        // Builds a space-separated list of the supported rates, ending in a
                        // trailing space, for the log line only; the user sees the translated
                        // message instead.
                        for (int count = 0; count < GpsAdapter.BaudRates.Length; count++)
                        {
                            supportedBaudRates += GpsAdapter.BaudRates[count].ToString() + " ";
                        }


                        A91Logger.WriteLine("Supported baud rates: " + supportedBaudRates);

                        BaudRateErrorText = _translationModel.TranslationDictionary["BAUD_RATE_NOT_SUPPORTED"];

                        // Puts the stored rate back into the field so the view shows the rate that
                        // is actually in effect.
                        GpsBaudRate = _deviceSettingsModel.SelectGpsBaudRate().ToString();
                    }
                }
                else
                {
                    BaudRateErrorText = _translationModel.TranslationDictionary["BAUD_RATE_MUST_BE_INTEGER"];

                    GpsBaudRate = _deviceSettingsModel.SelectGpsBaudRate().ToString();
                }

                // Reached only when the port parsed. A rejected baud rate also blocks the AVL
                // address, port and enabled flag, so a partly valid form saves none of them.
                if (newValueSupported == true)
                {
                    _deviceSettingsModel.SetAvlReportingAddress(Address);
                    _deviceSettingsModel.SetAvlReportingPort(avlPort);
                    _deviceSettingsModel.SetAvlReportingEnabled(AvlEnabled);

                    _deviceSettingsModel.SetGpsBaudRate(gpsBaudRate);
                    _deviceSettingsModel.SetGpsComPort(GpsComPort);
                    _deviceSettingsModel.SetGpsScanEnabled(GpsScanEnabled);
                }
            }
            else
            {
                // The field is reset to the stored port; for example, typing "80a" shows the error
                // and brings back the previous value.
                AvlErrorText = _translationModel.TranslationDictionary["PORT_MUST_BE_NUMBER"];
                Port = _deviceSettingsModel.SelectAvlReportingPort().ToString();
            }

            // These settings are written even when validation failed above, because they sit
            // outside both checks.
            _deviceSettingsModel.SetCradlePointGpsEnabled(CradlePointGpsEnabled);
            _deviceSettingsModel.SetCradlePointGpsPort(CradlePointGpsPort);
            _deviceSettingsModel.SetCradlePointUrl(CradlePointUrl);
            _deviceSettingsModel.SetSharedStorageEnabled(SharedStorageEnabled);

            // Built from the model rather than from the properties, so it carries the values
            // actually stored. After a rejected baud rate it holds the previous rate, not the
            // typed one.
            GpsConfig gpsConfig = new GpsConfig()
            {
                AutoScan = _deviceSettingsModel.SelectGpsScanEnabled(),
                BaudRate = _deviceSettingsModel.SelectGpsBaudRate(),
                ComPort = _deviceSettingsModel.SelectGpsComPort(),
                CradlePointEnabled = _deviceSettingsModel.SelectCradlePointGpsEnabled(),
                CradlePointPort = _deviceSettingsModel.SelectCradlePointGpsPort(),
                CradlePointURL = _deviceSettingsModel.SelectCradlePointUrl()
            };

            // Runs after every apply, valid or not, so the receiver is handed the stored settings
            // each time.
            GpsReceiver.GpsReceiver.GetInstance(gpsConfig).SetGpsConfig(gpsConfig);
        }


        #endregion
        #region Constructors

        /// <summary>
        /// Fills every property from the stored settings through the setters, which raise change
        /// notifications; the base class also receives the translation model.
        /// </summary>
        public AdvancedSettingsControlViewModel(IDeviceSettingsModel deviceSettingsModel, ITranslationModel translationModel)
            : base(translationModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _translationModel = translationModel;

            Address = _deviceSettingsModel.SelectAvlReportingAddress();
            Port = _deviceSettingsModel.SelectAvlReportingPort().ToString();
            AvlEnabled = _deviceSettingsModel.SelectAvlReportingEnabled();
            GpsScanEnabled = _deviceSettingsModel.SelectGpsScanEnabled();
            GpsComPort = _deviceSettingsModel.SelectGpsComPort();
            GpsBaudRate = _deviceSettingsModel.SelectGpsBaudRate().ToString();
            CradlePointGpsEnabled = _deviceSettingsModel.SelectCradlePointGpsEnabled();
            CradlePointGpsPort = _deviceSettingsModel.SelectCradlePointGpsPort();
            CradlePointUrl = _deviceSettingsModel.SelectCradlePointUrl().ToString();
            SharedStorageEnabled = _deviceSettingsModel.IsSharedStorageEnabled();
        }

        #endregion

    }
}
