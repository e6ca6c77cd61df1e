/*
 * Declares the client's server API: device registration and login, chat, alerts and responses,
 * page groups, shifts, assignments, locations, position reports, logs and desktop versions. Apart
 * from SetApiKey, Authenticate and PasswordReset, every member takes the device code as its first
 * argument. Most requests are asynchronous and return an IStatusResponse, which is generic when
 * the call yields data. GetAuthorizationParameters and GetDeviceInformation instead return their
 * values directly and synchronously, while SetApiKey and PasswordReset return nothing.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Util.StatusResponse;

namespace MiteRia.Access.Interface
{
    public interface IApiAccess
    {
        void SetApiKey(string key);
        /// <summary>
        /// The body is a list of pairs rather than a dictionary, so it keeps order and can repeat a
        /// key. The reply comes back as a raw JObject.
        /// </summary>
        Task<IStatusResponse<JObject>> SendRequest(string deviceCode, List<KeyValuePair<string, string>> body);
        Task<IStatusResponse<IRegistration>> Register(string deviceCode, string wns_channel, string client_version);
        Task<IStatusResponse> Unregister(string deviceCode);
        Task<IStatusResponse> LogOut(string deviceCode, string uuid, string hardwareId);
        Task<IStatusResponse<IAuthResponse>> Authenticate(string email, string password, string hardwareId);
        /// <summary>
        /// message_id is optional, null by default, and limit defaults to 100.
        /// </summary>
        Task<IStatusResponse<ObservableCollection<IChatMessage>>> GetChatHistory(string deviceCode, int agency_id, string message_id = null, int limit = 100);
        Task<IStatusResponse> SendChatMessage(string deviceCode, int agency_id, string chat_message);
        Task<IStatusResponse> SetMembershipSetting(string deviceCode, int agencyId, string option, bool setting);
        Task<IStatusResponse<IAlert>> FetchAlert(string deviceCode, long messageId);
        Task<IStatusResponse<IAssignment>> GetAssignmentById(string deviceCode, string assignment_id, int agency_id);
        Task<IStatusResponse<IActionResponse>> ResponseAction(string deviceCode, int alertId, string action);
        Task<IStatusResponse> MarkAlertRead(string deviceCode, int alertId);
        /// <summary>
        /// progressCallback takes a double and returns a Task, which lets an implementation await
        /// each progress report.
        /// </summary>
        Task<IStatusResponse> GetResource(string deviceCode, int resource, string filename, Func<double, Task> progressCallback);
        Task<IStatusResponse> GetPagegroups(string deviceCode, int agency);
        Task<IStatusResponse> SetPagegroup(string deviceCode, int pagegroup, int agency, bool member);
        Task<IStatusResponse> SetAssignment(string devicecode, int agency, string assignment);
        Task<IStatusResponse> SetShift(string deviceCode, string shift, int agency);
        Task<IStatusResponse> SetSound(string deviceCode, int agency, string sound);
        Task<IStatusResponse<IVolatileData>> GetAllVolatileData(string deviceCode);
        Task<IStatusResponse<IAgency>> GetAgencyDataById(string deviceCode, int agencyId);
        /// <summary>
        /// GetLocations takes a bounding box as StandardFloat values, while GetLocationsFromRadius
        /// takes a centre and radius as plain float. Both take a max_locations count.
        /// </summary>
        Task<IStatusResponse<List<IMarkerLocation>>> GetLocations(string deviceCode, StandardFloat north, StandardFloat south, StandardFloat east, StandardFloat west, int max_locations);
        Task<IStatusResponse<List<IMarkerLocation>>> GetLocationsFromRadius(string deviceCode, float center_latitude, float center_longitude, float radius, int max_locations);
        Task<IStatusResponse> ReportPosition(string deviceCode, StandardFloat latitude, StandardFloat longitude, StandardFloat accuracy, string position_type);
        Task<IStatusResponse> DeviceLog(string deviceCode, String log);
        Task<IStatusResponse<IAlert>> SendAlert(string deviceCode, IAlert alert);
        Task<IStatusResponse> SaveLocation(string deviceCode, IMarkerLocation location);
        Task<IStatusResponse> OverrideAssignments(string deviceCode, int agency_id, List<int> device_ids, bool notify_users, string assignment_id, string assignment_name);
        Task<IStatusResponse<IList<IDesktopVersion>>> GetCurrentDesktopVersion(string deviceCode);
        List<KeyValuePair<string, string>> GetAuthorizationParameters(string deviceCode);
        Tuple<string, string> GetDeviceInformation(string deviceCode);
        Task<IStatusResponse<List<IAlertEvent>>> GetAlertEvents(string deviceCode, int alertId);
        Task<IStatusResponse> DeleteChatMessage(string deviceCode, int agencyId, string messageId);
        Task<IStatusResponse<int>> GetUserId(string deviceCode);
        Task<IStatusResponse<List<IMembership>>> GetDutyStatuses(string deviceCode);
        /// <summary>
        /// PasswordReset is void, so callers get no result and nothing to await.
        /// </summary>
        void PasswordReset(string email);
        /// <summary>
        /// icon and lifeSupportLevel are optional and default to null.
        /// </summary>
        Task<IStatusResponse> SetUnitProfile(string deviceCode, string serviceStatus, string icon = null, string lifeSupportLevel = null);
    }
}
