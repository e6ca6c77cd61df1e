/*
 * Declares the main client operations: registration, login and logout, chat, downloading volatile
 * data, responses, position reports, resources, locations, alerts, agency settings and analytics
 * events. Most members return Task<bool> or a Task of IStatusResponse, so callers read success
 * from the result. PasswordReset, SetUnitProfile and SendMixpanelEvent return void and give no
 * outcome. Three settable handler slots report data derived from volatile data and duty status.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Ingestor.Interface;
using MiteRia.Model.Interface;
using XMPP.Data;
using Util.MVVM;
using Util.StatusResponse;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRia.Model;

namespace MiteRia.Model.Interface
{
    public interface ICyvatiaModel
    {
        string StorageFilePath { get; }
        DateTime LastResumedTimestamp { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> AlertFromVolatileDataEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> ChatVisibilityFromVolatileDataEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> DeviceFromDutyStatusEvent { get; set; }
        // External Actions
        Task<IStatusResponse<IRegistration>> Register(string wns_channel, string client_version = "");
        Task<bool> Unregister();
        Task<IStatusResponse<IAuthResponse>> Authenticate(string username, string password, string hardwareId);
        Task<bool> LogOut();
        Task<IStatusResponse> SendChatMessage(int agency_id,string message);
        Task<IStatusResponse<ObservableCollection<IChatMessage>>> GetChatHistory(int agency_id, string message_id=null);
        /// <summary>
        /// progressCallback is optional; since it takes a JObject and returns a Task, it can do
        /// asynchronous work for each JObject it receives. soundOffAlerts defaults to false.
        /// </summary>
        Task GetVolatileData(Func<Newtonsoft.Json.Linq.JObject,Task> progressCallback=null,bool soundOffAlerts=false);
        Task<bool> ReportResponseAction(int alert, string action);
        Task<bool> MarkAlertRead(int alertId);
        /// <summary>
        /// The two overloads take either raw latitude, longitude and accuracy doubles, or a single
        /// ICyvatiaCoordinate.
        /// </summary>
        Task<bool> ReportPosition(double latitude, double longitude, double accuracy);
        Task<bool> ReportPosition(ICyvatiaCoordinate coordinate);
        /// <summary>
        /// progressCallback is optional and receives a double progress value, the same type as
        /// IResource.DownloadPercent.
        /// </summary>
        Task<IStatusResponse> GetResource(int resource_id, string filename, Func<double,Task> progressCallback=null);
        Task ClearResourceDirectory();
        /// <summary>
        /// The centre and radius are doubles, and at most max_locations entries are requested, 1000
        /// by default.
        /// </summary>
        Task<IStatusResponse<List<IMarkerLocation>>> GetLocations(double center_latitude, double center_longitude, double radius, int max_locations=1000);
        Task<IStatusResponse<IAlert>> SendAlert(IAlert alert);
        Task<IStatusResponse> SaveLocation(IMarkerLocation location);
        Task<bool> SetShift(int agency,string shift);
        Task<bool> SetSound(int agency,string sound);
        Task<IStatusResponse> GetPagegroups(int agency);
        Task<IStatusResponse> SetPagegroup(int agency,int pagegroup,bool member);
        Task<bool> SetAssignment(int agency,string assignment);
        /// <summary>
        /// This overload names an existing assignment id, while CreateNewOverrideAssignments takes
        /// a new assignment name. Both apply to the listed device ids and take a notify_users flag.
        /// </summary>
        Task<bool> OverrideAssignments(int agencyid,string assignmentid,List<int> deviceids,bool notify_users);
        Task<bool> CreateNewOverrideAssignments(int agencyid, string assignmentname, List<int> deviceids, bool notify_users);
        Task<IDesktopVersion> GetCurrentDesktopVersion();
        Task<List<IAlertEvent>> GetAlertEvents(int alert_id);
        Task<IStatusResponse> DeleteChatMessage(IChatMessage message);
        Task<IStatusResponse<int>> GetUserId();
        Task<bool> SetChatNotificationSound(string sound, int agency);
        Task<bool> SetChatNotificationMode(ChatNotificationModes mode, int agency);
        Task<bool> UpdateDeviceDutyStatuses();
        void PasswordReset(string email);
        /// <summary>
        /// icon and lifeSupportLevel default to null.
        /// </summary>
        void SetUnitProfile(string deviceCode, string serviceStatus, string icon = null, string lifeSupportLevel = null);
        Task<bool> SendGoogleAnalyticsEvent(string category, string action, string label);
        void SendMixpanelEvent(string eventTitle, Dictionary<string, object> eventProperties = null, int agencyId = 0);
        bool GetNAPSGIconsEnabled();
    }
}
