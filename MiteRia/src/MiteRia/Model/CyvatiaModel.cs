/*
 * Acts as the app's client-side front to the server API, pairing each remote call with updates to
 * the local agency, device, alert and settings models. Most methods read the device code from
 * deviceSettingsModel, skip the server call when it is empty and return a preset failure,
 * otherwise call apiAccess and write a successful result into the matching local model.
 * GetVolatileData is the central sync: it fetches a snapshot, reconciles agencies, fetches unread
 * alerts concurrently, applies action responses, and then reconciles devices and duty statuses
 * inside a storage callback. It reports progress through a JObject callback and is rerun whenever
 * communicationModel signals an XMPP reconnection.
 */
using MiteRia.Access;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Util.Configuration;
using Util.Extensions;
using Util.Logger;
using Util.StatusResponse;
using Util.Dispatcher;

namespace MiteRia.Model
{
    /// <summary>
    /// The injected models and access objects are kept for the object's lifetime; no method here
    /// replaces them after construction.
    /// </summary>
    public class CyvatiaModel : ICyvatiaModel
    {
        /// <summary>
        /// Default upper bound passed to the server by GetLocations when the caller gives no
        /// max_locations.
        /// </summary>
        public const int DEFAULT_MAX_LOCATIONS = 1000;
        private IApiAccess apiAccess;
        private IDeviceModel deviceModel;
        private IAgencyModel agencyModel;
        private IAlertModel alertModel;
        private ICommunicationModel communicationModel;
        private IStorageAccess storageAccess;
        private IDeviceSettingsModel deviceSettingsModel;
        private IDispatchHelper dispatchHelper;
        private ITranslationModel TM;
        /// <summary>
        /// Built inside the constructor from the settings and agency models rather than injected,
        /// so every analytics event goes through this one instance.
        /// </summary>
        private MixpanelAccess mixpanelAccess;

        //Volatile Data Events
        private event EventHandler<A91EventArgs> _alertFromVolatileDataEvent;
        /// <summary>
        /// The private events are exposed as plain delegate properties, so assigning with =
        /// replaces every existing subscriber, while += on the property reads, combines and writes
        /// back. Raising code below checks for null first, except DeviceFromDutyStatusEvent.
        /// </summary>
        public EventHandler<A91EventArgs> AlertFromVolatileDataEvent { get { return _alertFromVolatileDataEvent; } set { this._alertFromVolatileDataEvent = value; } }
        private event EventHandler<A91EventArgs> _chatVisibilityFromVolatileDataEvent;
        public EventHandler<A91EventArgs> ChatVisibilityFromVolatileDataEvent { get { return _chatVisibilityFromVolatileDataEvent; } set { this._chatVisibilityFromVolatileDataEvent = value; } }
        private event EventHandler<A91EventArgs> _deviceFromDutyStatusEvent;
        public EventHandler<A91EventArgs> DeviceFromDutyStatusEvent { get { return _deviceFromDutyStatusEvent; } set { this._deviceFromDutyStatusEvent = value; } }

        /// <summary>
        /// All dependencies must be non-null here, because communicationModel is used at once and
        /// the others are dereferenced by later calls without checks.
        /// </summary>
        public CyvatiaModel(IApiAccess apiAccess, IDeviceModel deviceModel,
            IAgencyModel agencyModel, IAlertModel alertModel, ICommunicationModel communicationModel,
            IStorageAccess storageAccess, IDeviceSettingsModel deviceSettingsModel,
            IDispatchHelper dispatchHelper, ITranslationModel translationModel)
        {
            this.apiAccess = apiAccess;
            this.deviceModel = deviceModel;
            this.agencyModel = agencyModel;
            this.alertModel = alertModel;
            this.communicationModel = communicationModel;
            this.storageAccess = storageAccess;
            this.deviceSettingsModel = deviceSettingsModel;
            TM = translationModel;
            this.dispatchHelper = dispatchHelper;

            // From this point a reconnection triggers a full GetVolatileData refresh, possibly
            // before the caller has finished its own setup.
            communicationModel.XmppReconnectedEvent += HandleXmppReconnectEvent;


            mixpanelAccess = new MixpanelAccess(deviceSettingsModel, agencyModel);
        }

        /// <summary>
        /// Returns an empty string instead of failing when no storage access was supplied.
        /// </summary>
        public string StorageFilePath
        {
            get
            {
                string path = "";
                if (storageAccess != null)
                {
                    path = storageAccess.StorageFilePath;
                }
                return path;
            }
        }

        private DateTime lastResumedTimestamp = DateTime.MinValue;
        /// <summary>
        /// Holds DateTime.MinValue until a caller sets it; this class only stores the value and
        /// never reads it itself.
        /// </summary>
        public DateTime LastResumedTimestamp
        {
            get
            {
                return lastResumedTimestamp;
            }
            set
            {
                lastResumedTimestamp = value;
            }
        }

        /// <summary>
        /// Runs the refresh with default arguments, so progress is not reported and fetched alerts
        /// are flagged as coming from the volatile data call rather than raised as events. Because
        /// the handler is async void, the raiser returns at the first await and cannot observe
        /// completion.
        /// </summary>
        private async void HandleXmppReconnectEvent(object sender, A91EventArgs e)
        {
            await GetVolatileData();
        }

        /// <summary>
        /// Without a stored device code the server is not contacted and the preset failure response
        /// with a null result is returned.
        /// </summary>
        public async Task<IStatusResponse<IRegistration>> Register(string wns_channel, string client_version = "")
        {
            IStatusResponse<IRegistration> resp = new StatusResponse<IRegistration>(null, false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.Register(devicecode, wns_channel, client_version);
            }
            return resp;
        }

        /// <summary>
        /// When a device code exists the local cache is deleted after the server call whatever its
        /// outcome; with no device code nothing happens and false is returned.
        /// </summary>
        public async Task<bool> Unregister()
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.Unregister(devicecode);

                // Runs even if resp.Success is false, so a failed unregistration still clears
                // cached data.
                await storageAccess.DeleteCacheData();
            }
            return resp.Success;
        }

        /// <summary>
        /// Needs no device code; the server response replaces the preset failure object as is.
        /// </summary>
        public async Task<IStatusResponse<IAuthResponse>> Authenticate(string username, string password, string hardwareId)
        {
            IStatusResponse<IAuthResponse> resp = new StatusResponse<IAuthResponse>(null, false, "Failed");
            resp = await apiAccess.Authenticate(username, password, hardwareId);
            return resp;
        }

        /// <summary>
        /// Unlike most methods this one does not check the device code before calling the server,
        /// and the logout analytics event is sent regardless of success.
        /// </summary>
        public async Task<bool> LogOut()
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();

            string userUUID = deviceSettingsModel.GetUserUUID();
            string hardwareId = deviceSettingsModel.GetHardwareId();


            resp = await apiAccess.LogOut(devicecode, userUUID, hardwareId);

            SendMixpanelEvent("logout_client");

            if (resp.Success)
            {
                // Cached data is kept when the server rejects the logout, so the app can still
                // show local state.
                await storageAccess.DeleteCacheData();
            }

            return resp.Success;
        }

        /// <summary>
        /// The agency id and text go to the server unchanged; no local chat state is updated here.
        /// </summary>
        public async Task<IStatusResponse> SendChatMessage(int agency_id, string message)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.SendChatMessage(devicecode, agency_id, message);
            }

            return resp;
        }

        /// <summary>
        /// Asks the server for up to 100 messages, starting from message_id when given, and
        /// replaces each message's Device with the local device having the same id so callers get
        /// the locally known device object.
        /// </summary>
        public async Task<IStatusResponse<ObservableCollection<IChatMessage>>> GetChatHistory(int agency_id, string message_id = null)
        {
            IStatusResponse<ObservableCollection<IChatMessage>> resp = new StatusResponse<ObservableCollection<IChatMessage>>(new ObservableCollection<IChatMessage>(), false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();

            resp = await apiAccess.GetChatHistory(devicecode, agency_id, message_id, 100);
            // This loop relies on resp.Result being a collection even on failure; the preset empty
            // collection is overwritten by whatever apiAccess returns.
            foreach (var message in resp.Result)
            {
                message.Device = deviceModel.GetDevice(message.Device.Id);
            }

            return resp;
        }

        /// <summary>
        /// The server result is returned directly; the preset failure object is not used.
        /// </summary>
        public async Task<IStatusResponse> DeleteChatMessage(IChatMessage message)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();

            return await apiAccess.DeleteChatMessage(devicecode, message.Agency, message.MessageId);
        }

        /// <summary>
        /// On success the numeric user id is saved as a string in device settings, so later reads
        /// come from settings rather than the server.
        /// </summary>
        public async Task<IStatusResponse<int>> GetUserId()
        {
            IStatusResponse<int> resp = new StatusResponse<int>(0, false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.GetUserId(devicecode);
                if (resp.Success)
                {
                    deviceSettingsModel.SetUserId(resp.Result.ToString());
                }
            }
            return resp;
        }

        /// <summary>
        /// Progress is reported as one shared JObject that is mutated and passed to
        /// progressCallback after each step; callers must read it during the call rather than keep
        /// it. The callback's Task is not awaited. When soundOffAlerts is true, each stored alert
        /// is raised through AlertFromVolatileDataEvent instead of being flagged.
        /// </summary>
        public async Task GetVolatileData(Func<JObject, Task> progressCallback = null, bool soundOffAlerts = false)
        {
            A91Logger.WriteLine("GETTING ALL VOLATILE DATA");
            var progressData = new JObject();
            progressData["complete"] = false;
            var currentProgressMessage = TM["LOADING_RETRIEVING_DATA"];
            progressData["message"] = TM["LOADING_RETRIEVING_DATA"];
            // Counters start at -1 to mean not known yet; they move to 0 only after the server
            // answers successfully.
            progressData["agencies_stored"] = -1;
            progressData["agencies_count"] = -1;
            progressData["unread_messages_fetched"] = -1;
            progressData["unread_messages_count"] = -1;
            if (progressCallback != null)
            {
                progressCallback(progressData);
            }

            // Turns true if any received agency has chat enabled, and is raised once after all
            // agencies are processed.
            bool ChatEnabled = false;

            string device_code = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(device_code))
            {
                // One request returns agencies, unread message ids, action responses, devices and
                // the icon flag used by the remaining steps.
                var resp = await apiAccess.GetAllVolatileData(device_code);
                A91Logger.WriteLine("RECEIVED ALL VOLATILE DATA");
                if (resp.Success)
                {
                    progressData["message"] = TM["LOADING_RECEIVED_DATA"];
                    // Counts are set before any storing so the progress text can show totals, e.g.
                    // "... 0 OF 3" for three agencies.
                    progressData["agencies_count"] = resp.Result.Agencies.Count;
                    progressData["agencies_stored"] = 0;
                    progressData["unread_messages_count"] = resp.Result.Unread_Messages.Count;
                    progressData["unread_messages_fetched"] = 0;
                    if (progressCallback != null)
                    {
                        progressCallback(progressData);
                    }

                    A91Logger.WriteLine("Received volatile data from Cyvatia. " + resp.Result.Agencies.Count + " agencies and "
                        + resp.Result.Unread_Messages.Count + " unread messages found.");
                    // An agency that fails to upsert is only logged; it does not stop the loop and
                    // does not advance agencies_stored, so with 3 agencies and one failure the
                    // last message reads "... 2 OF 3".
                    foreach (var agency in resp.Result.Agencies)
                    {
                        if (!agencyModel.UpsertAgency(agency))
                        {
                            A91Logger.WriteLine("######################################################################");
                            A91Logger.WriteLine("####    Failed to upsert agency: " + agency.Id);
                            A91Logger.WriteLine("######################################################################");
                        }
                        else
                        {
                            // The JToken is cast to int, incremented and stored back, since
                            // JObject values cannot be incremented in place.
                            progressData["agencies_stored"] = (int)progressData["agencies_stored"] + 1;
                            progressData["message"] = TM["LOADING_STORED_AGENCY"] + " "
                                + progressData["agencies_stored"] + " " + TM["OF"] + " "
                                + progressData["agencies_count"];
                            if (progressCallback != null)
                            {
                                progressCallback(progressData);
                            }
                        }
                        // Checked whether or not the upsert succeeded, so chat visibility follows
                        // the server's data.
                        if (agency.ChatEnabled)
                        {
                            ChatEnabled = true;
                        }
                    }
                    // Ids are copied into their own list first, so the removal loop works from
                    // that list rather than indexing the agency collection it may be shrinking.
                    var existingAgencies = agencyModel.GetAgencies();
                    var existingIds = new List<int>();
                    for (int i = 0; i < existingAgencies.Count(); i++)
                    {
                        existingIds.Add(existingAgencies[i].Id);
                    }
                    // Any local agency whose id is absent from the server list is removed; an
                    // empty server list therefore removes every local agency.
                    for (int i = 0; i < existingIds.Count(); i++)
                    {
                        if (resp.Result.Agencies.FirstOrDefault(x => x.Id == existingIds[i]) == null)
                        {
                            agencyModel.RemoveAgency(existingIds[i]);
                        }
                    }

                    // Raised with the combined flag even when no agency has chat enabled, so
                    // listeners can hide chat.
                    if (ChatVisibilityFromVolatileDataEvent != null)
                    {
                        ChatVisibilityFromVolatileDataEvent(this, new A91EventArgs() { Value = ChatEnabled });
                    }

                    progressData["message"] = TM["LOADING_FETCHING_UNREAD_ALERTS"];
                    if (progressCallback != null)
                    {
                        progressCallback(progressData);
                    }
                    // All fetches are started at once before anything is awaited, so they run
                    // concurrently instead of one after another.
                    List<Task<IStatusResponse<IAlert>>> fetchTasks = new List<Task<IStatusResponse<IAlert>>>();
                    foreach (var id in resp.Result.Unread_Messages)
                    {
                        Task<IStatusResponse<IAlert>> fetchTask = apiAccess.FetchAlert(device_code, id);
                        fetchTasks.Add(fetchTask);
                    }
                    // Polls the fetch list in a loop on a pool thread until every task has
                    // completed, handling each one as soon as it finishes regardless of start
                    // order.
                    await Task.Run(async () =>
                    {
                        List<Task<IStatusResponse<IAlert>>> completedTasks = new List<Task<IStatusResponse<IAlert>>>();
                        // Tasks still running are left in the list and checked again on the next
                        // pass; the loop ends only when every fetch has completed.
                        while (fetchTasks.Count > 0)
                        {
                            foreach (var fetchTask in fetchTasks)
                            {
                                // Result is read only after IsCompleted, so this access does not
                                // block.
                                if (fetchTask.IsCompleted && fetchTask.Result.Success)
                                {
                                    // When alerts are not being sounded, each one is flagged so
                                    // later handling can tell it came from this bulk fetch.
                                    if (!soundOffAlerts)
                                    {
                                        fetchTask.Result.Result.ReceivedFromGetAllVolatileData = true; //flag alert as being received from getAllVolatileData
                                    }
                                    if (alertModel.UpsertAlert(fetchTask.Result.Result) != null)
                                    {
                                        progressData["unread_messages_fetched"] = (int)progressData["unread_messages_fetched"] + 1;
                                        progressData["message"] = "Received " + progressData["unread_messages_fetched"] + " of " + progressData["unread_messages_count"];
                                        if (progressCallback != null)
                                        {
                                            progressCallback(progressData);
                                        }
                                        // The event is raised only for alerts that upserted
                                        // successfully, and only when sounding is requested.
                                        if (soundOffAlerts && AlertFromVolatileDataEvent != null)
                                        {
                                            AlertFromVolatileDataEvent(this, new A91EventArgs() { Alert = fetchTask.Result.Result });
                                        }
                                    }
                                    completedTasks.Add(fetchTask);
                                }
                                else if (fetchTask.IsCompleted && !fetchTask.Result.Success)
                                {
                                    // A failed fetch is dropped without retry; it still counts as
                                    // done so the loop can end.
                                    completedTasks.Add(fetchTask);
                                }
                            }
                            // Removal is deferred until after the foreach, because a List cannot
                            // be changed while it is being enumerated.
                            fetchTasks.RemoveAll(x => completedTasks.Contains(x));
                            completedTasks.Clear();
                        }
                        // Runs only after all alerts are stored, so GetAlert can find alerts
                        // fetched above; responses for alerts not held locally are skipped.
                        foreach (IActionResponse alert_response in resp.Result.ActionResponses)
                        {
                            IAlert alert = await alertModel.GetAlert(alert_response.AlertId);
                            if (alert != null)
                            {
                                // Keyed by responding device id, so a later response from the same
                                // device overwrites the earlier action and time.
                                alert.AllResponses[alert_response.DeviceId] = alert_response.ActionType;
                                alert.AllResponseTimes[alert_response.DeviceId] = alert_response.UnixTimeStamp.ToDateTime();
                            }
                        }
                    });
                    // Device reconciliation and the final progress report run inside the storage
                    // callback, so they happen when storageAccess invokes it rather than at this
                    // line. The call is not awaited, and the icon setting below may be stored
                    // before the callback runs.
                    storageAccess.StoreCacheDataWithCallback((callback) =>
                    {
                        progressData["message"] = TM["LOADING_STARTING_CYVATIA"];
                        progressData["complete"] = true;
                        if (progressCallback != null)
                        {
                            progressCallback(progressData);
                        }
                        deviceModel.UpsertDevices(resp.Result.Devices);
                        var existingDevices = deviceModel.GetAllDevices();
                        // Walks backwards so that, if the device collection is live, removing the
                        // current entry does not shift the entries still to be checked.
                        for (int i = existingDevices.Count - 1; i >= 0; i--)
                        {
                            IDevice existingDevice = existingDevices[i];
                            if (resp.Result.Devices.FirstOrDefault(recieved => recieved.Id == existingDevice.Id) == null)
                            {
                                deviceModel.RemoveDevice(existingDevice.Id);
                            }
                        }
                        // Started without awaiting, so the callback returns true before duty
                        // statuses are fetched and applied.
                        UpdateDeviceDutyStatuses();
                        return true;
                    });

                    // This stored flag is what GetNAPSGIconsEnabled later returns.
                    deviceSettingsModel.SetNAPSGIconsEnabled(resp.Result.NAPSDIconsEnabled);
                }
                else
                {
                    // On a failed request "complete" stays false and nothing local is changed.
                    progressData["message"] = TM["LOADING_DATA_FAILED"];
                    if (progressCallback != null)
                    {
                        progressCallback(progressData);
                    }

                }
            }
            else
            {
                // A missing device code ends the process at once, marked complete so progress
                // listeners can stop waiting.
                progressData["complete"] = true;
                progressData["message"] = TM["LOADING_DEVICE_ID_FAILED"];
                if (progressCallback != null)
                {
                    progressCallback(progressData);
                }
            }
        }





        #region Report To Server
        /// <summary>
        /// Rejects negative alert ids and empty actions without calling the server. On success the
        /// action is applied both to the device's response in deviceModel and to the alert's
        /// responses, keyed by this device's id.
        /// </summary>
        public async Task<bool> ReportResponseAction(int alert, string action)
        {
            bool success = false;
            if (alert > -1 && !String.IsNullOrEmpty(action))
            {
                string devicecode = deviceSettingsModel.GetDeviceCode();
                // Read before the server call so the local response can be recorded against this
                // device.
                int device_id = deviceSettingsModel.GetDeviceId();
                if (!String.IsNullOrEmpty(devicecode))
                {
                    var resp = await apiAccess.ResponseAction(devicecode, alert, action);
                    if (resp.Success)
                    {
                        success = true;
                        deviceModel.UpdateDeviceResponse(alert, action);
                        alertModel.UpsertResponse(resp.Result, device_id);
                    }
                    else
                    {
                        A91Logger.WriteLine("Unable to report response action: " + resp.Message);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Only informs the server; no local alert state is changed here, and negative ids return
        /// false without a call.
        /// </summary>
        public async Task<bool> MarkAlertRead(int alertId)
        {
            bool success = false;
            if (alertId > -1)
            {
                string devicecode = deviceSettingsModel.GetDeviceCode();
                if (!String.IsNullOrEmpty(devicecode))
                {
                    IStatusResponse resp = await apiAccess.MarkAlertRead(devicecode, alertId);
                    if (resp.Success)
                    {
                        success = true;
                    }
                    else
                    {
                        A91Logger.WriteLine("Unable to mark messages read for alert: " + resp.Message);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// The coordinates are narrowed to float for the API. The source is "static" when settings
        /// say to use the default coordinate and "foreground" otherwise.
        /// </summary>
        public async Task<bool> ReportPosition(double latitude, double longitude, double accuracy)
        {
            bool success = false;
            A91Logger.WriteLine("Reporting position (" + latitude + "," + longitude + ") with accuracy " + accuracy);
            string devicecode = deviceSettingsModel.GetDeviceCode();
            string source = "foreground";
            if (deviceSettingsModel.SelectUseDefaultCoordinate())
            {
                source = "static";
            }
            if (!String.IsNullOrEmpty(devicecode))
            {
                var resp = await apiAccess.ReportPosition(devicecode, (float)latitude, (float)longitude, (float)accuracy, source);
                success = resp.Success;
            }
            return success;
        }

        /// <summary>
        /// A null coordinate returns false without a server call; otherwise the values are narrowed
        /// to float here and again by the overload it calls.
        /// </summary>
        public async Task<bool> ReportPosition(ICyvatiaCoordinate coordinate)
        {
            if (coordinate == null)
            {
                return false;
            }
            return await ReportPosition(
                (float)coordinate.Latitude,
                (float)coordinate.Longitude,
                (float)coordinate.Accuracy
            );
        }

        /// <summary>
        /// The progress callback is passed through to apiAccess unchanged.
        /// </summary>
        public async Task<IStatusResponse> GetResource(int resource_id, string filename, Func<double, Task> progressCallback = null)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.GetResource(devicecode, resource_id, filename, progressCallback);
            }
            return resp;
        }

        public async Task ClearResourceDirectory()
        {

        }

        /// <summary>
        /// Turns a center point and radius into a bounding box and asks the server for up to
        /// max_locations locations inside it. The radius is divided by 1000 against an earth radius
        /// in kilometres, so it is treated as metres.
        /// </summary>
        public async Task<IStatusResponse<List<IMarkerLocation>>> GetLocations(double center_latitude, double center_longitude, double radius, int max_locations = DEFAULT_MAX_LOCATIONS)
        {
            IStatusResponse<List<IMarkerLocation>> resp = new StatusResponse<List<IMarkerLocation>>(new List<IMarkerLocation>(), false, "Failed");

            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                double toRadians = Math.PI / 180;
                double R = 6372; // Radius of earth in Kilometers
                // Walking the diagonal at 45 degrees, D times cos(45 degrees) is about the radius
                // itself, so the box edges sit about one radius north and south of the center.
                double D = 1.414 * radius / 1000;//Distance and root(2) to give boxed edges
                double centerLatitudeRadians = toRadians * center_latitude;
                // Bearing 45 degrees gives the northern latitude and 135 degrees the southern one,
                // using the spherical destination-point formula. Example: center latitude 0 and
                // radius 1000 give D = 1.414 km, so lat_TL is about asin(sin(1.414/6372) *
                // 0.7071), roughly 0.00899 degrees, and lat_BL about -0.00899.
                double brng = Math.PI / 4;
                double lat_TL = Math.Asin(Math.Sin(centerLatitudeRadians) * Math.Cos(D / R) + Math.Cos(centerLatitudeRadians) * Math.Sin(D / R) * Math.Cos(brng));
                lat_TL = lat_TL * 180 / Math.PI;
                brng = 3 * Math.PI / 4;
                double lat_BL = Math.Asin(Math.Sin(centerLatitudeRadians) * Math.Cos(D / R) + Math.Cos(centerLatitudeRadians) * Math.Sin(D / R) * Math.Cos(brng));
                lat_BL = lat_BL * 180 / Math.PI;

                // Longitudes use a flat approximation: the radius divided by 111320 times the
                // cosine of the latitude. At latitude 0 with radius 1000 the offset is
                // 1000/111320, about 0.00898 degrees, giving the west and east edges.
                double lon_TL = center_longitude - (radius / (111320 * Math.Cos(toRadians * center_latitude)));
                double lon_BR = center_longitude + (radius / (111320 * Math.Cos(toRadians * center_latitude)));

                // Arguments go in the order north, south, east, west, as the API call expects
                // them.
                resp = await apiAccess.GetLocations(devicecode, (float)lat_TL, (float)lat_BL, (float)lon_BR, (float)lon_TL, max_locations);
            }
            return resp;
        }

        public async Task<IStatusResponse<IAlert>> SendAlert(IAlert alert)
        {
            IStatusResponse<IAlert> resp = new StatusResponse<IAlert>(null, false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.SendAlert(devicecode, alert);
                if (resp.Success)
                {
                    //response was sent, but don't get excited until the alert is returned.
                    A91Logger.WriteLine("Alert: " + alert.Id + " was sent successfully. Waiting to receive alert back from server...");
                }
            }
            return resp;
        }

        /// <summary>
        /// Sends the location to the server without storing it locally.
        /// </summary>
        public async Task<IStatusResponse> SaveLocation(IMarkerLocation location)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.SaveLocation(devicecode, location);
            }
            return resp;
        }

        /// <summary>
        /// The local agency shift changes only after the server accepts it, keeping local state
        /// from running ahead of the server.
        /// </summary>
        public async Task<bool> SetShift(int agency, string shift)
        {
            bool success = false;
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                IStatusResponse resp = await apiAccess.SetShift(devicecode, shift, agency);
                if (resp.Success)
                {
                    success = true;
                    agencyModel.UpdateAgencyShift(agency, shift);
                }
            }
            return success;
        }

        /// <summary>
        /// Unlike SetShift, no local model is updated after a successful call.
        /// </summary>
        public async Task<bool> SetSound(int agency, string sound)
        {
            bool success = false;
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                IStatusResponse resp = await apiAccess.SetSound(devicecode, agency, sound);
                if (resp.Success)
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Returns an empty list on a missing device code or a failed request, never null from
        /// those paths.
        /// </summary>
        public async Task<List<IAlertEvent>> GetAlertEvents(int alert_id)
        {
            List<IAlertEvent> events = new List<IAlertEvent>();
            IStatusResponse<List<IAlertEvent>> resp = new StatusResponse<List<IAlertEvent>>(null, false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                resp = await apiAccess.GetAlertEvents(devicecode, alert_id);
                if (resp.Success)
                {
                    events = resp.Result;
                    foreach (var ev in events)
                    {
                        // Each event is stamped with the requested alert id so it can be tied to
                        // its alert locally.
                        ev.AlertId = alert_id;
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Returns the server's response as is on both success and failure; only the log lines
        /// differ, and no local model is changed here.
        /// </summary>
        public async Task<IStatusResponse> GetPagegroups(int agency)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                A91Logger.WriteLine("Getting pagegroups with cyvatia servers");
                IStatusResponse resp2 = await apiAccess.GetPagegroups(devicecode, agency);
                if (resp2.Success)
                {
                    resp = resp2;
                    A91Logger.WriteLine("Updating pagegroups in local database");
                }
                else
                {
                    resp = resp2;
                    A91Logger.WriteLine("Failed to get pagegroups with cyvatia servers");
                }
            }
            return resp;
        }

        /// <summary>
        /// On server success the result stays the preset failure unless the local pagegroup exists
        /// with a positive id and its upsert succeeds. A pagegroup unknown locally therefore
        /// returns "Failed" even though the server accepted the change.
        /// </summary>
        public async Task<IStatusResponse> SetPagegroup(int agency, int pagegroup, bool member)
        {
            IStatusResponse resp = new StatusResponse(false, "Failed");
            string devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                A91Logger.WriteLine("Setting pagegroup " + pagegroup + " with cyvatia servers");
                IStatusResponse resp2 = await apiAccess.SetPagegroup(devicecode, pagegroup, agency, member);
                if (resp2.Success)
                {
                    A91Logger.WriteLine("Successfully added pagegroup " + pagegroup + " with cyvatia servers");
                    A91Logger.WriteLine("Updating pagegroup " + pagegroup + " in local database");
                    IPagegroup pagegroupObj = agencyModel.GetPagegroup(pagegroup, agency);
                    // Ids of zero or below are treated as not stored locally and are skipped.
                    if (pagegroupObj != null && pagegroupObj.Id > 0)
                    {
                        pagegroupObj.Member = member;
                        if (agencyModel.UpsertPagegroup(pagegroupObj, agency))
                        {
                            resp.Success = true;
                            resp.Message = "Success";
                        }
                        else
                        {
                            // The server's message is reused here because the upsert gives no
                            // message of its own.
                            resp.Success = false;
                            resp.Message = resp2.Message;
                        }
                    }
                }
                else
                {
                    // The server's failure response is returned unchanged so callers see its
                    // message.
                    resp = resp2;
                    A91Logger.WriteLine("Failed to add pagegroup " + pagegroup + " with cyvatia servers");
                }
            }
            return resp;
        }

        /// <summary>
        /// Returns true only when the server call, the local assignment update and the assignment
        /// report all succeed.
        /// </summary>
        public async Task<bool> SetAssignment(int agency, string assignment)
        {
            bool success = false;
            string devicecode = deviceSettingsModel.GetDeviceCode();

            if (!String.IsNullOrEmpty(devicecode))
            {
                A91Logger.WriteLine("Setting assignment " + assignment + " on agency " + agency + " with cyvatia servers");
                IStatusResponse resp2 = await apiAccess.SetAssignment(devicecode, agency, assignment);
                if (resp2.Success)
                {
                    A91Logger.WriteLine("Successfully set assignment " + assignment + " on agency " + agency + " with cyvatia servers");
                    A91Logger.WriteLine("Updating assignment " + assignment + " on agency " + agency + " in local database");
                    int currentDeviceId = -1;
                    // The numeric device id comes from the device code through the GetDeviceId
                    // extension; if it does not parse, nothing local changes and false is
                    // returned.
                    if (Int32.TryParse(devicecode.GetDeviceId(), out currentDeviceId))
                    {
                        if (deviceModel.UpdateDeviceAssignment(agency, currentDeviceId, assignment))
                        {
                            success = await communicationModel.ReportAssignment(agency, assignment);//this call sends an availability update
                        }
                    }
                }
                else
                {
                    A91Logger.WriteLine("Failed to set assignment " + assignment + " on agency " + agency + " with cyvatia servers");
                }
            }
            return success;
        }

        /// <summary>
        /// Returns true when the server accepts the override and at least one listed device is
        /// updated locally.
        /// </summary>
        public async Task<bool> OverrideAssignments(int agencyid, string assignmentid, List<int> deviceids, bool notify_users)
        {
            bool success = false;

            string devicecode = deviceSettingsModel.GetDeviceCode();

            if (!String.IsNullOrEmpty(devicecode))
            {
                A91Logger.WriteLine("Overriding assignments " + assignmentid + " on agency " + agencyid + " for devices " + String.Join(",", deviceids));
                IStatusResponse resp2 = await apiAccess.OverrideAssignments(devicecode, agencyid, deviceids, notify_users, assignmentid, null);
                if (resp2.Success)
                {
                    A91Logger.WriteLine("Successfully assigned " + assignmentid + " on agency " + agencyid + " to devices " + String.Join(",", deviceids));
                    A91Logger.WriteLine("Updating assignments in the local database");
                    for (int i = 0; i < deviceids.Count; i++)
                    {
                        // The update call comes before || so it runs for every device; written the
                        // other way round, short-circuiting would skip later devices once one had
                        // succeeded.
                        success = (deviceModel.UpdateDeviceAssignment(agencyid, deviceids[i], assignmentid) || success);
                    }
                }
                else
                {
                    A91Logger.WriteLine("Failed to override assignments " + assignmentid + " on agency " + agencyid + " on devices " + String.Join(",", deviceids));
                }
            }

            return success;
        }

        /// <summary>
        /// Passes the new name with a null assignment id, the reverse of OverrideAssignments, and
        /// makes no local device updates. It returns true only on server success with a non-empty
        /// device list.
        /// </summary>
        public async Task<bool> CreateNewOverrideAssignments(int agencyid, string assignmentname, List<int> deviceids, bool notify_users)
        {
            bool success = false;

            string devicecode = deviceSettingsModel.GetDeviceCode();

            if (!String.IsNullOrEmpty(devicecode))
            {
                A91Logger.WriteLine("Creating a new overriden assignment " + assignmentname + " on agency " + agencyid + " for devices " + String.Join(",", deviceids));
                IStatusResponse resp2 = await apiAccess.OverrideAssignments(devicecode, agencyid, deviceids, notify_users, null, assignmentname);
                if (resp2.Success)
                {
                    A91Logger.WriteLine("Successfully assigned " + assignmentname + " on agency " + agencyid + " for devices " + String.Join(",", deviceids));
                    A91Logger.WriteLine("Updating assignments in local database");
                    for (int i = 0; i < deviceids.Count; i++)
                    {
                        success = true;
                    }
                }
                else
                {
                    A91Logger.WriteLine("Failed to override assignments" + assignmentname + " on agency " + agencyid + "on devices " + String.Join(",", deviceids));
                }
            }

            return success;
        }

        /// <summary>
        /// Stored only in local settings; no server call is made, so the task completes
        /// synchronously.
        /// </summary>
        public async Task<bool> SetChatNotificationSound(string sound, int agency)
        {
            return deviceSettingsModel.SetChatNotificationSound(sound, agency);
        }

        /// <summary>
        /// Writes the new mode locally first, then tells the server, and restores the previous mode
        /// if the server call fails so local and server settings stay matched.
        /// </summary>
        public async Task<bool> SetChatNotificationMode(ChatNotificationModes newMode, int agency)
        {
            // Captured before the change because it is the value restored on failure.
            ChatNotificationModes prevMode = deviceSettingsModel.SelectChatNotificationMode(agency);
            bool success = false;
            if (deviceSettingsModel.SetChatNotificationMode(newMode, agency))
            {
                // The server receives true only for the CLOSED mode; every other mode sends false.
                bool isClosed = newMode == (ChatNotificationModes.CLOSED);
                var devicecode = deviceSettingsModel.GetDeviceCode();
                IStatusResponse resp = await apiAccess.SetMembershipSetting(devicecode, agency, "chat_enabled", isClosed);

                if (resp.Success)
                {
                    success = true;
                }
                else
                {
                    deviceSettingsModel.SetChatNotificationMode(prevMode, agency); //revert the setting
                }
            }

            return success;
        }

        /// <summary>
        /// Returns a newer desktop version for this channel, or null when none is newer or the
        /// lookup fails. The channel is BETA when the "Beta" config setting is true, otherwise
        /// PROD, and the first server entry with that tag is used.
        /// </summary>
        public async Task<IDesktopVersion> GetCurrentDesktopVersion()
        {
            IDesktopVersion desktopVersion = null;
            var devicecode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(devicecode))
            {
                var resp = await apiAccess.GetCurrentDesktopVersion(devicecode);
                if (resp.Success)
                {
                    string tag = "PROD";
                    if ((bool)ConfigSettings.Instance["Beta"])//if beta, go beta
                    {
                        tag = "BETA";
                    }

                    foreach (IDesktopVersion version in resp.Result)
                    {
                        if (version.Tag.Equals(tag))
                        {
                            desktopVersion = version;
                            break;
                        }
                    }

                    if (desktopVersion != null)
                    {
                        IDesktopVersion activeVersion = JsonConvert.DeserializeObject<MiteRia.Data.DesktopVersion>((string)ConfigSettings.Instance["DesktopVersion"]);
                        // Returns a version only when its Id is greater than the installed one,
                        // e.g. server 12 over installed 10. Installed 12 or higher, a missing
                        // config value or an installed Id of 0 all give null.
                        if (activeVersion == null || activeVersion.Id == 0 || desktopVersion.Id <= activeVersion.Id)
                        {
                            desktopVersion = null;
                        }
                    }

                }
                else
                {
                    A91Logger.WriteLine("Failed to retrieve current desktop version from cyvatia servers.");
                }
            }

            return desktopVersion;
        }

        /// <summary>
        /// Updates OnDuty on the stored devices' memberships from the server, matching each
        /// membership by its agency and device pair. Memberships missing from the server list keep
        /// their current value.
        /// </summary>
        public async Task<bool> UpdateDeviceDutyStatuses()
        {
            ObservableCollection<IDevice> devices = storageAccess.DevicesData();
            string devicecode = deviceSettingsModel.GetDeviceCode();
            var resp = await apiAccess.GetDutyStatuses(devicecode);
            if (resp.Success)
            {
                List<IMembership> memberships = resp.Result;
                foreach (var device in devices)
                {
                    foreach (IMembership m in device.Memberships)
                    {
                        var updatedMembership = memberships.Find(x => (x.Agency == m.Agency && x.Device == m.Device));
                        if (updatedMembership != null)
                        {
                            // Assigns only when the value differs, so unchanged memberships are
                            // not written.
                            if (m.OnDuty != updatedMembership.OnDuty)
                            {
                                m.OnDuty = updatedMembership.OnDuty;
                            }
                        }

                    }
                }
                // Raised once after all devices are processed, with empty event arguments;
                // listeners have to re-read device data to see the changes.
                DeviceFromDutyStatusEvent(this, new A91EventArgs() { });
                return true;
            }
            return false;
        }
        #endregion
        #region Report To A911 Website
        /// <summary>
        /// Any return value from apiAccess is discarded and the call is not awaited, so callers
        /// cannot tell whether the request succeeded.
        /// </summary>
        public void PasswordReset(string email)
        {
            apiAccess.PasswordReset(email);
        }

        /// <summary>
        /// The device code is taken from the caller, not from settings, and the result is discarded
        /// as in PasswordReset.
        /// </summary>
        public void SetUnitProfile(string deviceCode, string serviceStatus, string icon = null, string lifeSupportLevel = null)
        {
            apiAccess.SetUnitProfile(deviceCode, serviceStatus, icon, lifeSupportLevel);
        }
        #endregion

        /// <summary>
        /// An agencyId of 0 is the default when the event is not tied to an agency.
        /// </summary>
        public void SendMixpanelEvent(string eventTitle, Dictionary<string, object> eventProperties = null, int agencyId = 0)
        {
            mixpanelAccess.SendEvent(eventTitle, eventProperties, agencyId);
        }

        /// <summary>
        /// Always returns true without sending anything.
        /// </summary>
        public async Task<bool> SendGoogleAnalyticsEvent(string category, string action, string label)
        {
            return true;
        }

        /// <summary>
        /// Returns the flag that GetVolatileData last stored from the server.
        /// </summary>
        public bool GetNAPSGIconsEnabled()
        {
            return deviceSettingsModel.GetNAPSGIconsEnabled();
        }


        /// <summary>
        /// Starts a refresh with alerts sounded through AlertFromVolatileDataEvent and does not
        /// wait for it to finish.
        /// </summary>
        private void HandleXmppReconnect(object sender, A91EventArgs e)
        {
            GetVolatileData(null, true);
        }
    }
}
