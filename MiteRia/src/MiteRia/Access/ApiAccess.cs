/*
 * Talks to one HTTP endpoint, the server named in the AccessServer setting, by POSTing form
 * fields. Each request carries an operation name, its own fields, the api_key, and a device id and
 * key when a device code is given. Replies are JSON objects whose result field decides Success and
 * whose data field each public method turns into its own type through Request<T>; the untyped
 * Request keeps only success and message. Network, parsing and reading failures come back as
 * unsuccessful responses carrying a fallback value instead of exceptions. GetResource alone takes
 * another path, streaming a file to disk with progress reports. The HttpClient is shared by all
 * instances, while the api key belongs to each instance.
 */
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Util.Configuration;
using Util.Extensions;
using Util.Logger;
using Util.StatusResponse;

namespace MiteRia.Access
{
    public class ApiAccess : IApiAccess
    {
        /// <summary>
        /// One HttpClient serves all instances and every request, instead of a new client per call.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Holds the key per instance, null until SetApiKey runs; SendRequest drops a null key from
        /// the form.
        /// </summary>
        private string _apiKey;

        public void SetApiKey(string key)
        {
            _apiKey = key;
        }

        private static string Endpoint()
        {
            // The setting is read on each request, so a changed server takes effect on the next
            // call.
            return WithScheme(ConfigSettings.Instance["AccessServer"] as string);
        }

        // A server named in the settings, with https:// when the value has no scheme.
        internal static string WithScheme(string server)
        {
            return server.Contains("://") ? server : "https://" + server;
        }

        public List<KeyValuePair<string, string>> GetAuthorizationParameters(string deviceCode)
        {
            // The api_key is always sent. The device_id and device_key are added only for a
            // non-empty device code, so Authenticate and PasswordReset, which pass null, send the
            // key alone.
            var parameters = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("api_key", _apiKey) };
            if (!string.IsNullOrEmpty(deviceCode))
            {
                Tuple<string, string> device = GetDeviceInformation(deviceCode);
                parameters.Add(new KeyValuePair<string, string>("device_id", device.Item1));
                parameters.Add(new KeyValuePair<string, string>("device_key", device.Item2));
            }
            return parameters;
        }

        public Tuple<string, string> GetDeviceInformation(string deviceCode)
        {
            // Item1 is the id and Item2 the key, both taken from the device code through the
            // GetDeviceId and GetDeviceKey extensions.
            return new Tuple<string, string>(deviceCode.GetDeviceId(), deviceCode.GetDeviceKey());
        }

        public async Task<IStatusResponse<JObject>> SendRequest(string deviceCode, List<KeyValuePair<string, string>> body)
        {
            try
            {
                // Operation fields come first and the authorization pairs after them. Any pair
                // whose value is null, such as an optional field left out or an unset api key, is
                // dropped from the form.
                var content = new FormUrlEncodedContent(body.Concat(GetAuthorizationParameters(deviceCode)).Where(x => x.Value != null));
                HttpResponseMessage response = await _client.PostAsync(Endpoint(), content);
                // The body is parsed as JSON whatever the HTTP status; a non-JSON body throws and
                // lands in the catch below.
                JObject json = JObject.Parse(await response.Content.ReadAsStringAsync());
                // Success requires result to be exactly "success"; the whole reply object is kept
                // as Result.
                return new StatusResponse<JObject>(json, (string)json["result"] == "success", (string)json["message"]);
            }
            catch (Exception e)
            {
                A91Logger.WriteLine("ApiAccess: " + e.Message, LogMessageOrigin.WAPI);
                // Result is null here, so callers have to check Success before reading it.
                return new StatusResponse<JObject>(null, false, e.Message);
            }
        }

        // Sends the operation with its fields (name, value, name, value...) and reads the reply's data with read.
        private async Task<IStatusResponse<T>> Request<T>(string deviceCode, Func<JToken, T> read, T failed, string operation, params object[] fields)
        {
            var body = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("operation", operation) };
            // Fields alternate name and value, so they must come in pairs: ("agency_id", 5,
            // "limit", 100) becomes agency_id=5 and limit=100. Values go through ToString, so a
            // bool is sent as True or False. A null value stays null and is later dropped.
            for (int i = 0; i < fields.Length; i += 2)
            {
                body.Add(new KeyValuePair<string, string>((string)fields[i], fields[i + 1]?.ToString()));
            }
            IStatusResponse<JObject> response = await SendRequest(deviceCode, body);
            if (!response.Success)
            {
                // A failed call returns the caller's fallback value with the server's or the
                // exception's message.
                return new StatusResponse<T>(failed, false, response.Message);
            }
            try
            {
                // Only the data field reaches read. A reader that throws, for example by calling
                // ToObject when data is missing, turns the call into a failure with the fallback
                // value.
                return new StatusResponse<T>(read(response.Result["data"]), true, response.Message);
            }
            catch (Exception e)
            {
                A91Logger.WriteLine("ApiAccess: " + operation + ": " + e.Message, LogMessageOrigin.WAPI);
                return new StatusResponse<T>(failed, false, e.Message);
            }
        }

        private async Task<IStatusResponse> Request(string deviceCode, string operation, params object[] fields)
        {
            // The identity reader with a null fallback keeps the data token, which is then
            // discarded so only success and message remain.
            IStatusResponse<JToken> response = await Request<JToken>(deviceCode, data => data, null, operation, fields);
            return new StatusResponse(response.Success, response.Message);
        }

        private static List<TInterface> ReadList<TInterface, TConcrete>(JToken data) where TConcrete : TInterface
        {
            // Deserializes to the concrete type, since the JSON reader cannot build an interface,
            // then exposes the items as the interface.
            return data.ToObject<List<TConcrete>>().Cast<TInterface>().ToList();
        }

        public Task<IStatusResponse<IRegistration>> Register(string deviceCode, string wns_channel, string client_version)
        {
            return Request<IRegistration>(deviceCode, data => data.ToObject<Registration>(), null, "Register", "wns_channel", wns_channel, "client_version", client_version);
        }

        public Task<IStatusResponse> Unregister(string deviceCode)
        {
            return Request(deviceCode, "Unregister");
        }

        public Task<IStatusResponse> LogOut(string deviceCode, string uuid, string hardwareId)
        {
            return Request(deviceCode, "LogOut", "uuid", uuid, "hardware_id", hardwareId);
        }

        public Task<IStatusResponse<IAuthResponse>> Authenticate(string email, string password, string hardwareId)
        {
            return Request<IAuthResponse>(null, data => data.ToObject<AuthResponse>(), null, "Authenticate", "email", email, "password", password, "hardware_id", hardwareId);
        }

        public Task<IStatusResponse<ObservableCollection<IChatMessage>>> GetChatHistory(string deviceCode, int agency_id, string message_id = null, int limit = 100)
        {
            // On failure an empty collection is returned; message_id is left out of the form when
            // null.
            return Request(deviceCode, data => new ObservableCollection<IChatMessage>(ReadList<IChatMessage, ChatMessage>(data)), new ObservableCollection<IChatMessage>(),
                "GetChatHistory", "agency_id", agency_id, "message_id", message_id, "limit", limit);
        }

        public Task<IStatusResponse> SendChatMessage(string deviceCode, int agency_id, string chat_message)
        {
            return Request(deviceCode, "SendChatMessage", "agency_id", agency_id, "chat_message", chat_message);
        }

        public Task<IStatusResponse> SetMembershipSetting(string deviceCode, int agencyId, string option, bool setting)
        {
            return Request(deviceCode, "SetMembershipSetting", "agency_id", agencyId, "option", option, "setting", setting);
        }

        public Task<IStatusResponse<IAlert>> FetchAlert(string deviceCode, long messageId)
        {
            return Request<IAlert>(deviceCode, data => data.ToObject<Alert>(), null, "FetchAlert", "message_id", messageId);
        }

        public Task<IStatusResponse<IAssignment>> GetAssignmentById(string deviceCode, string assignment_id, int agency_id)
        {
            return Request<IAssignment>(deviceCode, data => data.ToObject<Assignment>(), null, "GetAssignmentById", "assignment_id", assignment_id, "agency_id", agency_id);
        }

        public Task<IStatusResponse<IActionResponse>> ResponseAction(string deviceCode, int alertId, string action)
        {
            return Request<IActionResponse>(deviceCode, data => data.ToObject<ActionResponse>(), null, "ResponseAction", "alert_id", alertId, "action", action);
        }

        public Task<IStatusResponse> MarkAlertRead(string deviceCode, int alertId)
        {
            return Request(deviceCode, "MarkAlertRead", "alert_id", alertId);
        }

        public async Task<IStatusResponse> GetResource(string deviceCode, int resource, string filename, Func<double, Task> progressCallback)
        {
            try
            {
                var body = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("operation", "GetResource"),
                    new KeyValuePair<string, string>("resource", resource.ToString())
                };
                // The request is built here instead of through SendRequest because the reply is a
                // file, not JSON.
                var request = new HttpRequestMessage(HttpMethod.Post, Endpoint()) { Content = new FormUrlEncodedContent(body.Concat(GetAuthorizationParameters(deviceCode))) };
                // ResponseHeadersRead returns once the headers arrive, so the file is streamed
                // instead of buffered whole in memory.
                using (HttpResponseMessage response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    // A JSON reply means the server sent an error object instead of the file.
                    if (!response.IsSuccessStatusCode || response.Content.Headers.ContentType?.MediaType == "application/json")
                    {
                        return new StatusResponse(false, "Failed");
                    }
                    // Files go under the user's application data folder in Cyvatia/Resources.
                    // CreateDirectory does nothing if the folder exists, and File.Create below
                    // replaces any file with the same name.
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyvatia", "Resources");
                    Directory.CreateDirectory(folder);
                    string path = Path.Combine(folder, filename);
                    // -1 marks an unknown length, which switches off the per-chunk progress
                    // reports.
                    long total = response.Content.Headers.ContentLength ?? -1;
                    long received = 0;
                    byte[] buffer = new byte[8192];
                    using (Stream source = await response.Content.ReadAsStreamAsync())
                    using (FileStream target = File.Create(path))
                    {
                        int count;
                        while ((count = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, count);
                            received += count;
                            // Progress is a percentage of the announced length: 4096 of 16384
                            // bytes gives 25.
                            if (progressCallback != null && total > 0)
                                await progressCallback(100.0 * received / total);
                        }
                    }
                    // When there is no usable length, a single 100 is reported once the copy ends,
                    // so the caller still sees completion.
                    if (progressCallback != null && total <= 0)
                        await progressCallback(100);
                    // On success, Message carries the local file path instead of text from the
                    // server.
                    return new StatusResponse(true, path);
                }
            }
            catch (Exception e)
            {
                A91Logger.WriteLine("ApiAccess: GetResource: " + e.Message, LogMessageOrigin.WAPI);
                return new StatusResponse(false, e.Message);
            }
        }

        public Task<IStatusResponse> GetPagegroups(string deviceCode, int agency)
        {
            return Request(deviceCode, "GetPagegroups", "agency", agency);
        }

        public Task<IStatusResponse> SetPagegroup(string deviceCode, int pagegroup, int agency, bool member)
        {
            return Request(deviceCode, "SetPagegroup", "pagegroup", pagegroup, "agency", agency, "member", member);
        }

        public Task<IStatusResponse> SetAssignment(string devicecode, int agency, string assignment)
        {
            return Request(devicecode, "SetAssignment", "agency", agency, "assignment", assignment);
        }

        public Task<IStatusResponse> SetShift(string deviceCode, string shift, int agency)
        {
            return Request(deviceCode, "SetShift", "shift", shift, "agency", agency);
        }

        public Task<IStatusResponse> SetSound(string deviceCode, int agency, string sound)
        {
            return Request(deviceCode, "SetSound", "agency", agency, "sound", sound);
        }

        public Task<IStatusResponse<IVolatileData>> GetAllVolatileData(string deviceCode)
        {
            return Request<IVolatileData>(deviceCode, data => data.ToObject<VolatileData>(), null, "GetAllVolatileData");
        }

        public Task<IStatusResponse<IAgency>> GetAgencyDataById(string deviceCode, int agencyId)
        {
            return Request<IAgency>(deviceCode, data => data.ToObject<Agency>(), null, "GetAgencyDataById", "agency_id", agencyId);
        }

        public Task<IStatusResponse<List<IMarkerLocation>>> GetLocations(string deviceCode, StandardFloat north, StandardFloat south, StandardFloat east, StandardFloat west, int max_locations)
        {
            // On failure an empty list is returned, so the result is never null.
            return Request(deviceCode, ReadList<IMarkerLocation, MarkerLocation>, new List<IMarkerLocation>(),
                "GetLocations", "north", north, "south", south, "east", east, "west", west, "max_locations", max_locations);
        }

        public Task<IStatusResponse<List<IMarkerLocation>>> GetLocationsFromRadius(string deviceCode, float center_latitude, float center_longitude, float radius, int max_locations)
        {
            return Request(deviceCode, ReadList<IMarkerLocation, MarkerLocation>, new List<IMarkerLocation>(),
                "GetLocationsFromRadius", "center_latitude", (StandardFloat)center_latitude, "center_longitude", (StandardFloat)center_longitude, "radius", (StandardFloat)radius, "max_locations", max_locations);
        }

        public Task<IStatusResponse> ReportPosition(string deviceCode, StandardFloat latitude, StandardFloat longitude, StandardFloat accuracy, string position_type)
        {
            return Request(deviceCode, "ReportPosition", "latitude", latitude, "longitude", longitude, "accuracy", accuracy, "position_type", position_type);
        }

        public Task<IStatusResponse> DeviceLog(string deviceCode, String log)
        {
            return Request(deviceCode, "DeviceLog", "log", log);
        }

        public Task<IStatusResponse<IAlert>> SendAlert(string deviceCode, IAlert alert)
        {
            // The ?. lets a reply without data give a null alert while Success stays true.
            return Request<IAlert>(deviceCode, data => data?.ToObject<Alert>(), null, "SendAlert", "alert", JsonConvert.SerializeObject(alert));
        }

        public Task<IStatusResponse> SaveLocation(string deviceCode, IMarkerLocation location)
        {
            // The whole marker is serialized to JSON and sent as a single location field.
            return Request(deviceCode, "SaveLocation", "location", JsonConvert.SerializeObject(location));
        }

        public Task<IStatusResponse> OverrideAssignments(string deviceCode, int agency_id, List<int> device_ids, bool notify_users, string assignment_id, string assignment_name)
        {
            // Device ids are joined with commas: [3, 8] is sent as "3,8", and an empty list as an
            // empty string.
            return Request(deviceCode, "OverrideAssignments", "agency_id", agency_id, "device_ids", string.Join(",", device_ids),
                "notify_users", notify_users, "assignment_id", assignment_id, "assignment_name", assignment_name);
        }

        public Task<IStatusResponse<IList<IDesktopVersion>>> GetCurrentDesktopVersion(string deviceCode)
        {
            return Request<IList<IDesktopVersion>>(deviceCode, ReadList<IDesktopVersion, DesktopVersion>, new List<IDesktopVersion>(), "GetCurrentDesktopVersion");
        }

        public Task<IStatusResponse<List<IAlertEvent>>> GetAlertEvents(string deviceCode, int alertId)
        {
            return Request(deviceCode, ReadList<IAlertEvent, AlertEvent>, new List<IAlertEvent>(), "GetAlertEvents", "alert_id", alertId);
        }

        public Task<IStatusResponse> DeleteChatMessage(string deviceCode, int agencyId, string messageId)
        {
            return Request(deviceCode, "DeleteChatMessage", "agency_id", agencyId, "message_id", messageId);
        }

        public Task<IStatusResponse<int>> GetUserId(string deviceCode)
        {
            // Reads data as an integer; 0 is the fallback on failure.
            return Request(deviceCode, data => data.Value<int>(), 0, "GetUserId");
        }

        public Task<IStatusResponse<List<IMembership>>> GetDutyStatuses(string deviceCode)
        {
            return Request(deviceCode, ReadList<IMembership, Membership>, new List<IMembership>(), "GetDutyStatuses");
        }

        /// <summary>
        /// This is async void: the caller cannot await it and gets no result back.
        /// </summary>
        public async void PasswordReset(string email)
        {
            await Request(null, "PasswordReset", "email", email);
        }

        public Task<IStatusResponse> SetUnitProfile(string deviceCode, string serviceStatus, string icon = null, string lifeSupportLevel = null)
        {
            // icon and life_support_level are left out of the form when they are not given.
            return Request(deviceCode, "SetUnitProfile", "service_status", serviceStatus, "icon", icon, "life_support_level", lifeSupportLevel);
        }
    }
}
