/*
 * Declares the store for device identity, credentials and settings. Values are read back through
 * Get, Select or Is methods, and most setters return a bool flag. StoreKeyValuePair,
 * GetValueForKey and DeleteKeyValuePair cover arbitrary string keys. Per-agency settings such as
 * ringtone, chat notification sound and mode, and silent override take an agency id. Six C# events
 * announce changes to debug mode, marker size, default coordinate, call routing, map routing mode
 * and AVL reporting.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.Extensions;
using System;
using System.Collections.Generic;
using Util.MVVM.Interface;

namespace MiteRia.Model.Interface
{
    public interface IDeviceSettingsModel
    {
        /// <summary>
        /// These are event declarations, not the settable handler properties used elsewhere, so
        /// outside code can only add or remove handlers, and only the implementation can raise
        /// them.
        /// </summary>
        event EventHandler<A91EventArgs> DebugModeChangedEvent;
        event EventHandler<A91EventArgs> MarkerSizeChangedEvent;
        event EventHandler<A91EventArgs> DefaultCoordinateChangedEvent;
        event EventHandler<A91EventArgs> AutomaticCallRoutingChangedEvent;
        event EventHandler<A91EventArgs> MapRoutingModeChangedEvent;
        event EventHandler<A91EventArgs> AVLReportingChangedEvent;


        // Device
        int GetDeviceId();
        string GetDeviceCodeStackSuffix();
        bool StoreKeyValuePair(string key, string value);
        bool DeleteKeyValuePair(string key);
        string GetValueForKey(string key);
        string GetDeviceCode();
        bool SetDeviceCode(string value);
        string GetUserId();
        bool SetUserId(string value);
        string GetUserUUID();
        bool SetUserUUID(string userId);
        /// <summary>
        /// GetHardwareId has no matching setter in this interface.
        /// </summary>
        string GetHardwareId();
        string GetUserAuthtoken();
        bool SetUserAuthtoken(string authToken);
        string GetUserEmail();
        bool SetUserEmail(string userEmail);
        string GetClientVersion();
        bool SetClientVersion(string value);
        string GetGCMToken();
        bool SetGCMToken(string token);
        string GetConnectionStatus();
        bool SetConnectionStatus(string status);

        // Device Settings
        bool SetMeasurementSystem(string system);
        string GetMeasurementSystem();
        /// <summary>
        /// The alert duration is written and read back as a TimeSpan.
        /// </summary>
        bool SetAlertDuration(TimeSpan duration);
        TimeSpan SelectAlertDuration();
        bool SetMarkerDensity(string density);
        string SelectMarkerDensity();
        bool SetTheme(string theme);
        string SelectTheme();
        bool SetScreenAwake(bool awake);
        bool SelectScreenAwake();
        bool SetGPSActive(bool active);
        bool SelectGPSActive();
        /// <summary>
        /// The marker size is an int and is paired with MarkerSizeChangedEvent.
        /// </summary>
        bool SetMarkerSize(int size);
        int SelectMarkerSize();

        //Map Controls
        bool SetAutoBrightness(bool auto_brightness);
        bool SelectAutoBrightness();

        //Chat Settings
        bool SetRingtone(int agency_id, string ringtone);
        string SelectRingtone(int agency_id);

        //Advance Settings
        bool SetUseDefaultCoordinate(bool use_coordinate);
        bool SelectUseDefaultCoordinate();
        /// <summary>
        /// The default coordinate and its use flag match the two parameters of
        /// IPositionModel.UpdateDefaultCoordinate.
        /// </summary>
        bool SetDefaultCoordinate(ICyvatiaCoordinate coord);
        ICyvatiaCoordinate SelectDefaultCoordinate();
        bool SetAutomaticCallRouting(bool automatic);
        bool SelectAutomaticCallRouting();
        bool SetDebugMode(bool enabled);
        bool GetDebugMode();
        bool SetDefaultMapStyle(CyvatiaMapStyle style);
        CyvatiaMapStyle SelectDefaultMapStyle();
        bool SetRoutingMode(CyvatiaMapRoutingMode mode);
        CyvatiaMapRoutingMode SelectRoutingMode();
        /// <summary>
        /// AVL reporting is configured as a string address, an int port and an enabled flag, paired
        /// with AVLReportingChangedEvent.
        /// </summary>
        bool SetAvlReportingAddress(string address);
        string SelectAvlReportingAddress();
        bool SetAvlReportingPort(int port);
        int SelectAvlReportingPort();
        bool SetAvlReportingEnabled(bool enabled);
        bool SelectAvlReportingEnabled();
        bool SetGpsScanEnabled(bool enabled);
        bool SelectGpsScanEnabled();
        /// <summary>
        /// The GPS COM port is a string and the baud rate is an int.
        /// </summary>
        bool SetGpsComPort(string comPort);
        string SelectGpsComPort();
        bool SetGpsBaudRate(int baudRate);
        int SelectGpsBaudRate();

        // Main Window Settings
        bool SetResponsesExpanded(bool expanded);
        bool SelectResponsesExpanded();
        /// <summary>
        /// Last-read times are written and read as one Dictionary that maps an int key to a
        /// DateTime.
        /// </summary>
        bool SetChatLastReadDates(Dictionary<int, DateTime> ChatLastReadDates);
        Dictionary<int, DateTime> SelectChatLastReadDates();

        bool SetChatNotificationSound(string sound, int agencyId);
        string SelectChatNotificationSound(int agencyId);
        bool SetChatNotificationMode(ChatNotificationModes mode, int agencyId);
        ChatNotificationModes SelectChatNotificationMode(int agencyId);

        bool SetContinuousRepage(bool continuous_repage);
        bool SelectContinuousRepage();

        /// <summary>
        /// CradlePoint GPS uses an enabled flag, a string port and a URL.
        /// </summary>
        bool SetCradlePointGpsEnabled(bool enabled);
        bool SelectCradlePointGpsEnabled();
        bool SetCradlePointGpsPort(string port);
        string SelectCradlePointGpsPort();
        bool SetCradlePointUrl(string url);
        /// <summary>
        /// Shared storage breaks the pattern: its reader is named IsSharedStorageEnabled and its
        /// setter returns void, so callers get no success flag.
        /// </summary>
        bool IsSharedStorageEnabled();
        void SetSharedStorageEnabled(bool enabled);
        string SelectCradlePointUrl();
        bool SetOverrideSilent(int agency_id, bool silentOverride);
        bool SelectOverrideSilent(int agency_id);
        bool SetEndpointPrefix(string prefixText);
        string GetEndpointPrefix();
        /// <summary>
        /// The same flag can also be read through ICyvatiaModel.GetNAPSGIconsEnabled.
        /// </summary>
        bool SetNAPSGIconsEnabled(bool enabled);
        bool GetNAPSGIconsEnabled();
    }
}
