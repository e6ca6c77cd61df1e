/*
 * Reads and writes device, user and display preferences as string key/value pairs in the
 * dictionary returned by storageAccess.SettingsData(). Each typed setting is turned into text on
 * write and parsed back on read, and the reader falls back to a fixed default when the key is
 * missing or empty. Per-agency values (ringtone, chat notification mode, silent override) are set
 * on the matching object from AgenciesData() and saved with StoreCacheDataWithCallback. Some
 * setters raise a change event after storing. Boolean encodings differ per key ("true"/"false",
 * "1"/"0", "True"/"False", "y"/"n"), so each setter and its reader must keep the same text form.
 */
using MiteRia.Access.Enum;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using Util.Extensions;
using static MiteRia.Access.Enum.STORAGE_KEYS;

namespace MiteRia.Model
{
    /// <summary>
    /// Holds no cached setting values apart from hardwareId. Every getter reads the settings
    /// dictionary again, so a value stored by a setter is visible to the next read.
    /// </summary>
    public class DeviceSettingsModel : IDeviceSettingsModel
    {
        /// <summary>
        /// All six events carry A91EventArgs. Subscribers must check which fields are filled,
        /// because several raisers pass empty args and expect listeners to re-read the setting.
        /// </summary>
        public event EventHandler<A91EventArgs> DebugModeChangedEvent;
        public event EventHandler<A91EventArgs> MarkerSizeChangedEvent;
        public event EventHandler<A91EventArgs> DefaultCoordinateChangedEvent;
        public event EventHandler<A91EventArgs> AutomaticCallRoutingChangedEvent;
        public event EventHandler<A91EventArgs> MapRoutingModeChangedEvent;
        public event EventHandler<A91EventArgs> AVLReportingChangedEvent;

        private IStorageAccess storageAccess;
        /// <summary>
        /// Stays the empty string when the WMI lookup in the constructor fails, so GetHardwareId
        /// can return "" but not null from this path.
        /// </summary>
        public string hardwareId = "";
        
        public DeviceSettingsModel(IStorageAccess storageAccess)
        {
            this.storageAccess = storageAccess;
            try
            {
                // Binds to the single Win32_OperatingSystem instance and reads its SerialNumber
                // property as the hardware id. The three catches swallow the failures WMI access
                // can raise, so the model can still be built on hosts where the query is
                // unavailable.
                ManagementObject wmi = new ManagementObject("Win32_OperatingSystem=@");
                hardwareId = (string)wmi["SerialNumber"];
            }
            catch (NotImplementedException)
            {
            }
            catch (ManagementException)
            {
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
        }

        /// <summary>
        /// Parses the id taken from the stored device code by the GetDeviceId extension. Any
        /// non-numeric result gives -1.
        /// </summary>
        public int GetDeviceId()
        {
            int result = -1;
            // int.TryParse sets result to 0 on failure, so the reset below is what makes the
            // failure value -1 rather than 0.
            if (!int.TryParse(GetDeviceCode().GetDeviceId(), out result))
                result = -1;
            return result;
        }

        /// <summary>
        /// Inserts or overwrites the key in the dictionary returned by SettingsData. It returns
        /// true on every path, so callers cannot detect a failed write through the result.
        /// </summary>
        public bool StoreKeyValuePair(string key, string value)
        {
            Dictionary<string, string> data = storageAccess.SettingsData();
            if (data.ContainsKey(key))
            {
                data[key] = value;
            }
            else
            {
                data.Add(key, value);
            }
            return true;
        }

        /// <summary>
        /// A missing key is a no-op, and the method still returns true.
        /// </summary>
        public bool DeleteKeyValuePair(string key)
        {
            Dictionary<string, string> data = storageAccess.SettingsData();
            if (data.ContainsKey(key))
            {
                data.Remove(key);
            }
            return true;
        }

        /// <summary>
        /// Returns null for a missing key, which is why most Select methods below check
        /// IsNullOrEmpty before applying their default.
        /// </summary>
        public string GetValueForKey(string key)
        {
            Dictionary<string, string> data = storageAccess.SettingsData();

            string result = null;
            data.TryGetValue(key, out result);
            return result;
        }

        public string GetDeviceCode()
        {
            return GetValueForKey(STORAGE_KEYS.DEVICE_CODE);
        }

        /// <summary>
        /// Returns the last two characters of the device key only when the key is exactly six
        /// characters long. For example, a key "ABCD12" yields "12", while a key of length 5 or 7
        /// yields "".
        /// </summary>
        public string GetDeviceCodeStackSuffix()
        {
            string result = "";
            
            // Get the stack suffix from the maps device key
            string deviceKey = GetDeviceCode().GetDeviceKey();
            if (deviceKey.Length == 6)
                result = deviceKey.Substring(4, 2);
            
            return result;
        }
        
        public bool SetDeviceCode(string value)
        {
            return StoreKeyValuePair(STORAGE_KEYS.DEVICE_CODE, value);
        }

        public string GetUserId()
        {
            return GetValueForKey(STORAGE_KEYS.USER_ID);
        }

        public bool SetUserId(string value)
        {
            return StoreKeyValuePair(STORAGE_KEYS.USER_ID, value);
        }

        public bool SetUserUUID(string userId)
        {
            return StoreKeyValuePair(STORAGE_KEYS.USER_UUID, userId);
        }

        public string GetUserUUID()
        {
            return GetValueForKey(STORAGE_KEYS.USER_UUID);
        }

        /// <summary>
        /// Gives the serial number captured once in the constructor. It is never refreshed.
        /// </summary>
        public string GetHardwareId()
        {
            return hardwareId;
        }

        public string GetUserAuthtoken()
        {
            return GetValueForKey(STORAGE_KEYS.AUTH_TOKEN);
        }

        public bool SetUserAuthtoken(string authToken)
        {
            return StoreKeyValuePair(STORAGE_KEYS.AUTH_TOKEN, authToken);
        }

        public string GetUserEmail()
        {
            return GetValueForKey(STORAGE_KEYS.USER_EMAIL);
        }

        public bool SetUserEmail(string userEmail)
        {
            return StoreKeyValuePair(STORAGE_KEYS.USER_EMAIL, userEmail);
        }

        public string GetClientVersion()
        {
            return GetValueForKey(STORAGE_KEYS.CLIENT_VERSION);
        }

        public bool SetClientVersion(string value)
        {
            return StoreKeyValuePair(STORAGE_KEYS.CLIENT_VERSION, value);
        }

        public string GetGCMToken()
        {
            return GetValueForKey(STORAGE_KEYS.GCM_TOKEN);
        }

        public bool SetGCMToken(string token)
        {
            return StoreKeyValuePair(STORAGE_KEYS.GCM_TOKEN, token);
        }

        /// <summary>
        /// A missing or empty status reads as "Disconnected".
        /// </summary>
        public string GetConnectionStatus()
        {
            var status = GetValueForKey(STORAGE_KEYS.CONNECTION_STATUS);
            if (string.IsNullOrEmpty(status))
                status = "Disconnected";
            return status;
        }

        public bool SetConnectionStatus(string status)
        {
            return StoreKeyValuePair(STORAGE_KEYS.CONNECTION_STATUS, status);
        }

        public bool SetMeasurementSystem(string system)
        {
            return StoreKeyValuePair(STORAGE_KEYS.MEASUREMENT_SYSTEM, system);
        }

        public string GetMeasurementSystem()
        {
            var measurementSystem = GetValueForKey(STORAGE_KEYS.MEASUREMENT_SYSTEM);
            if (string.IsNullOrEmpty(measurementSystem))
                measurementSystem = "english";
            return measurementSystem;
        }

        /// <summary>
        /// Stores the total seconds as text. SelectAlertDuration parses it with int.TryParse, so
        /// only whole-second values read back. A 90 second span stores "90" and reads back as 90
        /// seconds, while 1.5 seconds stores "1.5", fails to parse and reads as the 30-day default.
        /// </summary>
        public bool SetAlertDuration(TimeSpan duration)
        {
            return StoreKeyValuePair(ALERT_DURATION, duration.TotalSeconds.ToString());
        }

        public TimeSpan SelectAlertDuration()
        {
            // This 30-day span is returned whenever no whole number of seconds is stored.
            TimeSpan result = new TimeSpan(30, 0, 0, 0);
            string value = GetValueForKey(ALERT_DURATION);
            int seconds = -1;
            if (int.TryParse(value, out seconds))
            {
                result = new TimeSpan(0, 0, seconds);
            }
            return result;
        }

        public bool SetMarkerDensity(string density)
        {
            return StoreKeyValuePair(MARKER_DENSITY, density);
        }

        public string SelectMarkerDensity()
        {
            var markerDensity = GetValueForKey(MARKER_DENSITY);
            if (string.IsNullOrEmpty(markerDensity))
                markerDensity = "Urban";
            return markerDensity;
        }

        public bool SetTheme(string theme)
        {
            return StoreKeyValuePair(THEME, theme);
        }

        public string SelectTheme()
        {
            var theme = GetValueForKey(THEME);
            if (string.IsNullOrEmpty(theme))
                theme = "Cyvatia (Default)";
            return theme;
        }

        /// <summary>
        /// Raises DefaultCoordinateChangedEvent with empty args, unlike SetDefaultCoordinate, which
        /// fills Coordinate and Value.
        /// </summary>
        public bool SetUseDefaultCoordinate(bool use_coordinate)
        {
            var value = use_coordinate ? "true" : "false";
            var res = StoreKeyValuePair(USE_DEFAULT_COORDINATES, value);
            DefaultCoordinateChangedEvent?.Invoke(this, new A91EventArgs());
            return res;
        }

        public bool SelectUseDefaultCoordinate()
        {
            var useDefaultCoordinate = GetValueForKey(USE_DEFAULT_COORDINATES);
            // Only the exact text "true" enables it. A missing key reads as false.
            return useDefaultCoordinate != null && useDefaultCoordinate.Equals("true");
        }

        public bool SetDefaultCoordinate(ICyvatiaCoordinate coord)
        {
            // Stored as "latitude,longitude", for example "52.5,13.4". The reader requires exactly
            // two comma-separated parts.
            var value = coord.Latitude + "," + coord.Longitude;
            var res = StoreKeyValuePair(STORAGE_KEYS.DEFAULT_COORDINATE, value);
            DefaultCoordinateChangedEvent?.Invoke(this, new A91EventArgs { Coordinate = coord, Value = coord });
            return res;
        }

        public ICyvatiaCoordinate SelectDefaultCoordinate()
        {
            // A fresh CyvatiaCoordinate is returned when the key is missing or the text does not
            // split into two floats parseable under en-US rules.
            ICyvatiaCoordinate coord = new CyvatiaCoordinate();
            var rawCoord = GetValueForKey(DEFAULT_COORDINATE);
            if (!string.IsNullOrEmpty(rawCoord))
            {
                var coordParts = rawCoord.Split(',');
                if (coordParts.Length == 2
                    && float.TryParse(coordParts[0], NumberStyles.Any, new CultureInfo("en-US"), out float fLat)
                    && float.TryParse(coordParts[1], NumberStyles.Any, new CultureInfo("en-US"), out float fLong))
                {
                    // Coordinates read from storage are given a fixed Accuracy of 0.1.
                    coord = new CyvatiaCoordinate { Latitude = fLat, Longitude = fLong, Accuracy = 0.1f };
                }
            }
            return coord;
        }

        public bool SetAutomaticCallRouting(bool automatic)
        {
            var value = automatic ? "true" : "false";
            var res = StoreKeyValuePair(AUTOMATIC_ROUTING, value);
            AutomaticCallRoutingChangedEvent?.Invoke(this, new A91EventArgs { Value = automatic });
            return res;
        }

        public bool SelectAutomaticCallRouting()
        {
            var automaticCallRouting = GetValueForKey(AUTOMATIC_ROUTING);
            // Defaults to enabled: a missing key reads as true, but any stored text other than
            // "true" reads as false.
            return automaticCallRouting == null || automaticCallRouting.Equals("true");
        }

        public bool SetScreenAwake(bool awake)
        {
            var value = awake ? "1" : "0";
            return StoreKeyValuePair(SCREEN_AWAKE, value);
        }

        public bool SelectScreenAwake()
        {
            // Stored as "1"/"0". Missing or empty reads as false, and any text other than "1"
            // reads as false.
            var value = GetValueForKey(SCREEN_AWAKE);
            var awake = false;
            if (!string.IsNullOrEmpty(value))
            {
                awake = value.Equals("1");
            }
            return awake;
        }

        public bool SetGPSActive(bool active)
        {
            var value = active ? "1" : "0";
            return StoreKeyValuePair(GPS_ACTIVE, value);
        }

        public bool SelectGPSActive()
        {
            var value = GetValueForKey(GPS_ACTIVE);
            // Unlike screen awake, GPS defaults to active when nothing is stored. Only "1" keeps
            // it active once a value exists.
            var active = true;
            if (!string.IsNullOrEmpty(value))
            {
                active = value.Equals("1");
            }
            return active;
        }

        public bool SetMarkerSize(int size)
        {
            var value = "" + size;
            var res = StoreKeyValuePair(MARKER_SIZE, value);
            // The event carries the new size as Value.
            MarkerSizeChangedEvent?.Invoke(this, new A91EventArgs { Value = size });
            return res;
        }

        public int SelectMarkerSize()
        {
            // The default 70 applies only when the key is missing or empty. A stored non-numeric
            // value yields 0, because int.TryParse zeroes its out argument on failure.
            var markerSize = 70;
            var value = GetValueForKey(MARKER_SIZE);
            if (!string.IsNullOrEmpty(value))
            {
                int.TryParse(value, out markerSize);
            }
            return markerSize;
        }

        public bool SetAutoBrightness(bool auto_brightness)
        {
            var value = auto_brightness ? "1" : "0";
            return StoreKeyValuePair(AUTO_BRIGHTNESS, value);
        }

        /// <summary>
        /// Stored as "1"/"0", and missing reads as false.
        /// </summary>
        public bool SelectAutoBrightness()
        {
            bool value = false;
            var rawValue = GetValueForKey(AUTO_BRIGHTNESS);
            if (!string.IsNullOrEmpty(rawValue))
            {
                value = rawValue.Equals("1");
            }
            return value;
        }

        public bool SetRingtone(int agency_id, string ringtone)
        {
            // We not settings the ringtone with the storagemodel as it operates on the sound filename
            // whereas the admin provides a some text representing the filenames.
            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            // The agency object is changed in place. The cache is then saved below even when no
            // agency matched, and true is returned in both cases.
            if (agency != null)
            {
                agency.SelectedRingtone = ringtone;
            }
            storageAccess.StoreCacheDataWithCallback(null);
            return true;
        }

        public string SelectRingtone(int agency_id)
        {
            // "alert" is returned only when no agency matches. A matching agency returns its
            // SelectedRingtone as is, even if that is null.
            string ringtone = "alert";
            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            if (agency != null)
            {
                ringtone = agency.SelectedRingtone;
            }
            return ringtone;
        }

        public bool SetDebugMode(bool enabled)
        {
            // bool.ToString() writes "True" or "False", which is why GetDebugMode compares against
            // the capitalised "True".
            var res = StoreKeyValuePair(DEBUG_MODE, enabled.ToString());
            DebugModeChangedEvent?.Invoke(this, new A91EventArgs { Value = enabled });
            return res;
        }

        public bool GetDebugMode()
        {
            var value = GetValueForKey(DEBUG_MODE);
            return !string.IsNullOrEmpty(value) && value.Equals("True");
        }

        public bool SetDefaultMapStyle(CyvatiaMapStyle style)
        {
            // Map style goes through the same converter as routing mode. A missing value reads
            // back as "Road" before conversion.
            var value = RouteOptimizationPreferenceConverter.ToPlainString(style);
            return StoreKeyValuePair(STORAGE_KEYS.MAP_STYLE, value);
        }

        public CyvatiaMapStyle SelectDefaultMapStyle()
        {
            var value = GetValueForKey(STORAGE_KEYS.MAP_STYLE);
            if (string.IsNullOrEmpty(value))
                value = "Road";
            return RouteOptimizationPreferenceConverter.StringToCyvatiaMapStyle(value);
        }

        public bool SetRoutingMode(CyvatiaMapRoutingMode mode)
        {
            // The previous text is read before storing so the event below fires only when the
            // stored text actually changes. Setting the same mode twice raises it once.
            var prev = GetValueForKey(MAP_ROUTING_MODE);
            var value = RouteOptimizationPreferenceConverter.ToPlainString(mode);
            bool res = StoreKeyValuePair(MAP_ROUTING_MODE, value);
            if (MapRoutingModeChangedEvent != null && value != prev)
            {
                MapRoutingModeChangedEvent(this, new A91EventArgs { Value = mode });
            }
            return res;
        }

        public CyvatiaMapRoutingMode SelectRoutingMode()
        {
            var value = GetValueForKey(MAP_ROUTING_MODE);
            // A missing mode reads as "ground" before conversion to CyvatiaMapRoutingMode.
            if (string.IsNullOrEmpty(value)) value = "ground";
            return RouteOptimizationPreferenceConverter.StringToCyvatiaMapRoutingMode(value);
        }

        public bool SetAvlReportingAddress(string address)
        {
            bool stored = StoreKeyValuePair(AVL_REPORTING_ADDRESS, address);
            // The address, port and enabled setters all raise AVLReportingChangedEvent with empty
            // args on every call, changed or not. Listeners must re-read all three values through
            // the Select methods.
            if (AVLReportingChangedEvent != null)
            {
                AVLReportingChangedEvent(this, new A91EventArgs());
            }
            return stored;
        }

        public string SelectAvlReportingAddress()
        {
            var address = GetValueForKey(AVL_REPORTING_ADDRESS);
            // Defaults to "localhost" when nothing is stored.
            if (string.IsNullOrEmpty(address)) address = "localhost";
            return address;
        }

        public bool SetAvlReportingPort(int port)
        {
            bool stored = StoreKeyValuePair(AVL_REPORTING_PORT, port.ToString());
            if (AVLReportingChangedEvent != null)
            {
                AVLReportingChangedEvent(this, new A91EventArgs());
            }
            return stored;
        }
        
        public int SelectAvlReportingPort()
        {
            var port = GetValueForKey(AVL_REPORTING_PORT);
            // The empty check supplies "8080" before parsing. A stored non-numeric port therefore
            // parses to 0, not 8080.
            if (string.IsNullOrEmpty(port)) port = "8080";
            int p = 8080;
            int.TryParse(port, out p);
            return p;
        }

        public bool SetAvlReportingEnabled(bool enabled)
        {
            // Written as "True"/"False" via bool.ToString(), matching the case-sensitive "True"
            // check in SelectAvlReportingEnabled.
            bool stored = StoreKeyValuePair(AVL_REPORTING_ENABLED, enabled.ToString());
            if (AVLReportingChangedEvent != null)
            {
                AVLReportingChangedEvent(this, new A91EventArgs { });
            }
            return stored;
        }

        public bool SelectAvlReportingEnabled()
        {
            var value = GetValueForKey(AVL_REPORTING_ENABLED);
            // Missing, empty or "False" all read as disabled.
            return !string.IsNullOrEmpty(value) && value.Equals("True");
        }

        public bool SetGpsScanEnabled(bool enabled)
        {
            string value = enabled ? "true" : "false";
            // Stored as lowercase "true"/"false" to match SelectGpsScanEnabled.
            return StoreKeyValuePair(STORAGE_KEYS.GPS_SCAN_ENABLED, value);
        }

        public void SetSharedStorageEnabled(bool enabled)
        {
            // Shared storage mode is passed straight through to storageAccess and is not kept in
            // the settings dictionary.
            storageAccess.SetSharedStorageEnabled(enabled);
        }

        public bool IsSharedStorageEnabled()
        {
            return storageAccess.IsSharedStorageEnabled();
        }

        public bool SelectGpsScanEnabled()
        {
            var value = GetValueForKey(STORAGE_KEYS.GPS_SCAN_ENABLED);
            // A missing value reads as enabled. Any stored text other than "true" reads as
            // disabled.
            if (string.IsNullOrEmpty(value)) value = "true";
            return value.Equals("true");
        }

        /// <summary>
        /// Set the GPS COM port.
        /// </summary>
        /// <param name="comPort">The COM port to use for GPS.</param>
        /// <returns>True if the value was stored successfully, false otherwise.</returns>
        public bool SetGpsComPort(string comPort)
        {
            return StoreKeyValuePair(GPS_COM_PORT, comPort);
        }

        /// <summary>
        /// Select the GPS COM port.
        /// </summary>
        /// <returns>The currently configured COM port for GPS.</returns>
        public string SelectGpsComPort()
        {
            var comPort = GetValueForKey(GPS_COM_PORT);
            // Defaults to "COM1" when nothing is stored.
            if (string.IsNullOrEmpty(comPort)) comPort = "COM1";
            return comPort;
        }

        /// <summary>
        /// Set the GPS COM port baud rate.
        /// </summary>
        /// <param name="baudRate">The baud rate for the GPS COM port.</param>
        /// <returns>True if the value was stored successfully, false otherwise.</returns>
        public bool SetGpsBaudRate(int baudRate)
        {
            return StoreKeyValuePair(GPS_BAUD_RATE, baudRate.ToString());
        }

        /// <summary>
        /// Select the GPS COM port baud rate.
        /// </summary>
        /// <returns>The currently configured baud rate for the GPS COM port.</returns>
        public int SelectGpsBaudRate()
        {
            // 9600 is used only when the key is missing or empty. Non-numeric stored text yields
            // 0, because int.TryParse overwrites baudRate on failure.
            var baudRate = 9600;
            var value = GetValueForKey(GPS_BAUD_RATE);
            if (!string.IsNullOrEmpty(value))
            {
                int.TryParse(value, out baudRate);
            }
            return baudRate;
        }

        public bool SetResponsesExpanded(bool expanded)
        {
            return StoreKeyValuePair(STORAGE_KEYS.RESPONSES_EXPANDED, expanded.ToString());
        }

        public bool SelectResponsesExpanded()
        {
            bool expanded = false;
            var value = GetValueForKey(STORAGE_KEYS.RESPONSES_EXPANDED);
            if (!string.IsNullOrEmpty(value))
            {
                // bool.TryParse accepts "True"/"true" regardless of case and leaves expanded false
                // if parsing fails.
                bool.TryParse(value, out expanded);
            }

            return expanded;
        }

        public bool SetChatLastReadDates(Dictionary<int, DateTime> ChatLastReadDates)
        {
            // Serialised as "id=timestamp" pairs joined by ";", for example two chats 3 and 7 give
            // "3=<timestamp>;7=<timestamp>". An empty dictionary stores "".
            var value = string.Join(";", ChatLastReadDates.Select(x => x.Key.ToString() + "=" + x.Value.ToUnixTimeStamp()));
            return StoreKeyValuePair(CHAT_LAST_READ_DATES, value);
        }

        public Dictionary<int, DateTime> SelectChatLastReadDates()
        {
            var chatLastReadDates = new Dictionary<int, DateTime>();
            var value = GetValueForKey(CHAT_LAST_READ_DATES);
            if (!string.IsNullOrEmpty(value))
            {
                // Fragments that do not split into exactly two parts are dropped. int.Parse throws
                // on non-numeric ids or timestamps, and ToDictionary throws if the same id appears
                // twice. Timestamps are read back as 32-bit int before ToDateTime converts them.
                chatLastReadDates = value.Split(';')
                    .Select(part => part.Split('='))
                    .Where(part => part.Length == 2)
                    .ToDictionary(sp => int.Parse(sp[0]), sp => int.Parse(sp[1]).ToDateTime());
            }

            return chatLastReadDates;
        }

        /// <summary>
        /// Unlike SetRingtone and SetOverrideSilent, this saves the cache and returns true only
        /// when the agency exists. An unknown agency id gives false with nothing saved.
        /// </summary>
        public bool SetChatNotificationMode(ChatNotificationModes mode, int agency_id)
        {
            bool res = false;
            
            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            if (agency != null)
            {
                agency.ChatNotificationMode = mode;
                storageAccess.StoreCacheDataWithCallback(null);
                res = true;
            }

            return res;
        }

        public ChatNotificationModes SelectChatNotificationMode(int agency_id)
        {
            // NULL is returned for an unknown agency. For a known agency, NULL triggers the
            // fallback below.
            var mode = ChatNotificationModes.NULL;

            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            if (agency != null)
            {
                mode = agency.ChatNotificationMode;
                if (mode == ChatNotificationModes.NULL)
                {
                    // If we see a NULL chat notification mode, we'll derive the notification mode from
                    // the notification sound.
                    mode = ChatNotificationModes.NONE;
                    var sound = SelectChatNotificationSound(agency_id);
                    // Sound to mode mapping: "bell" gives OPEN, "alertbell" gives CLOSED, and
                    // "silent" or any other text gives NONE. A missing sound defaults to "silent",
                    // so it also yields NONE.
                    switch (sound)
                    {
                        case "bell":
                            mode = ChatNotificationModes.OPEN;
                            break;
                        case "alertbell":
                            mode = ChatNotificationModes.CLOSED;
                            break;
                        case "silent":
                            mode = ChatNotificationModes.NONE;
                            break;
                    }
                }
            }

            return mode;
        }

        public bool SetChatNotificationSound(string sound, int agency)
        {
            // Each agency gets its own key: the prefix followed by the agency id in decimal, so
            // agency 12 uses the prefix plus "12".
            string key = CHAT_NOTIFICATION_SOUND_PREFIX + agency;
            string value = sound;
            return StoreKeyValuePair(key, value);
        }

        public string SelectChatNotificationSound(int agency)
        {
            string key = CHAT_NOTIFICATION_SOUND_PREFIX + agency;
            string value = GetValueForKey(key);
            // A missing sound reads as "silent", which SelectChatNotificationMode maps to NONE.
            if (string.IsNullOrEmpty(value))
                value = "silent";
            return value;
        }

        public bool SetContinuousRepage(bool continuous_repage)
        {
            var value = continuous_repage ? "1" : "0";
            return StoreKeyValuePair(CONTINUOUS_REPAGE, value);
        }

        public bool SelectContinuousRepage()
        {
            // Stored as "1"/"0". Missing or empty reads as false.
            var result = false;
            var value = GetValueForKey(CONTINUOUS_REPAGE);
            if (!string.IsNullOrEmpty(value))
            {
                result = value.Equals("1");
            }
            return result;
        }

        public bool SetCradlePointGpsEnabled(bool enabled)
        {
            var value = enabled ? "true" : "false";
            return StoreKeyValuePair(STORAGE_KEYS.CRADLEPOINT_GPS_ENABLED, value);
        }
        
        public bool SelectCradlePointGpsEnabled()
        {
            var value = GetValueForKey(STORAGE_KEYS.CRADLEPOINT_GPS_ENABLED);
            // A missing value is replaced with "false", so the feature is off unless "true" was
            // stored.
            if (string.IsNullOrEmpty(value)) value = "false";
            return value.Equals("true");
        }

        public bool SetCradlePointGpsPort(string port)
        {
            return StoreKeyValuePair(STORAGE_KEYS.CRADLEPOINT_GPS_PORT, port);
        }
        
        public string SelectCradlePointGpsPort()
        {
            var port = GetValueForKey(CRADLEPOINT_GPS_PORT);
            // Returned as text, unlike SelectAvlReportingPort, and defaults to "8080".
            if (string.IsNullOrEmpty(port)) port = "8080";
            return port;
        }

        public bool SetCradlePointUrl(string url)
        {
            return StoreKeyValuePair(CRADLEPOINT_GPS_URL, url);
        }

        public string SelectCradlePointUrl()
        {
            var url = GetValueForKey(CRADLEPOINT_GPS_URL);
            // Defaults to "localhost" when no URL is stored.
            if (string.IsNullOrEmpty(url)) url = "localhost";
            return url;
        }

        public bool SetEndpointPrefix(string prefixText)
        {
            return StoreKeyValuePair(ENDPOINT_PREFIX, prefixText);
        }
        
        public string GetEndpointPrefix()
        {
            string prefixText = GetValueForKey(ENDPOINT_PREFIX);
            // Normalises a missing key (null) to "", so callers always receive a non-null prefix.
            if (String.IsNullOrEmpty(prefixText))
                prefixText = "";
            return prefixText;
        }

        public bool SetNAPSGIconsEnabled(bool enabled)
        {
            // Activate NAPSG icons mappings
            var value = enabled ? "y" : "n";
            var res = StoreKeyValuePair(NAPSG_ICONS_ENABLED, value);
            return res;
        }
        public bool GetNAPSGIconsEnabled()
        {
            string napsgModeString = GetValueForKey(NAPSG_ICONS_ENABLED);
            if (String.IsNullOrEmpty(napsgModeString))
                napsgModeString = "n";
            
            return napsgModeString.Equals("y");
        }

        public bool SetOverrideSilent(int agency_id, bool silentOverride)
        {
            // As with SetRingtone, the cache is saved and true is returned even when no agency
            // matches the id.
            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            if (agency != null)
            {
                agency.OverrideSilent = silentOverride;
            }
            storageAccess.StoreCacheDataWithCallback(null);
            return true;
        }

        public bool SelectOverrideSilent(int agency_id)
        {
            // An unknown agency id reads as no override.
            var overrideSilent = false;
            var agency = storageAccess.AgenciesData().FirstOrDefault(x => x.Id == agency_id);
            if (agency != null)
            {
                overrideSilent = agency.OverrideSilent;
            }
            return overrideSilent;
        }
    }
}
