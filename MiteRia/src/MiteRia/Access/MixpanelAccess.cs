/*
 * Sends one analytics event per call to Mixpanel without blocking the caller. SendEvent reads the
 * device id on the calling thread and then runs Send on the thread pool, never awaiting it. Send
 * merges built-in properties with the caller's, wraps them in a one-element JSON array, and posts
 * it with Basic credentials to the server's /import endpoint. Rejections and exceptions are only
 * logged, so the caller never learns whether an event arrived.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Util.Configuration;
using Util.Extensions;
using Util.Logger;

namespace MiteRia.Access
{
    // Sends analytics events to Mixpanel's /import endpoint. Server from config "MixpanelServer",
    // credentials from config "Mixpanel" {RegionPrefix, ServiceUser, ServiceKey, ProjectId}.
    public class MixpanelAccess
    {
        /// <summary>
        /// Static, so every instance shares one client and its connection pool.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        private IDeviceSettingsModel _deviceSettingsModel;
        private IAgencyModel _agencyModel;

        public MixpanelAccess(IDeviceSettingsModel deviceSettingsModel, IAgencyModel agencyModel)
        {
            _deviceSettingsModel = deviceSettingsModel;
            _agencyModel = agencyModel;
        }

        public void SendEvent(string title, Dictionary<string, object> properties, int agencyId)
        {
            // Read before the hand-off so the settings model is queried on the caller's thread;
            // the properties dictionary, however, is read later on the worker.
            int deviceId = _deviceSettingsModel.GetDeviceId();
            // The task is not awaited; Send catches its own exceptions, so none go unobserved.
            Task.Run(() => Send(title, properties, agencyId, deviceId));
        }

        private async Task Send(string title, Dictionary<string, object> properties, int agencyId, int deviceId)
        {
            try
            {
                string server = ConfigSettings.Instance["MixpanelServer"] as string;
                // Parsed before the server check, so a missing or unparsable Mixpanel setting
                // throws into the catch below even when no server is set.
                JObject settings = JObject.Parse(ConfigSettings.Instance["Mixpanel"] as string);
                if (string.IsNullOrEmpty(server))
                {
                    A91Logger.WriteLine("MixpanelAccess -> No MixpanelServer configured, event not sent: " + title);
                    return;
                }
                server = ApiAccess.WithScheme(server);

                // A deviceId of 0 or less gives an empty distinct_id. The random $insert_id, 32
                // hex digits, lets Mixpanel drop duplicates if the same event is sent twice.
                JObject eventProperties = new JObject
                {
                    ["distinct_id"] = deviceId > 0 ? deviceId.ToString() : "",
                    ["time"] = DateTime.UtcNow.ToUnixTimeStamp(),
                    ["$insert_id"] = Guid.NewGuid().ToString("N"),
                    ["Agency Id"] = agencyId
                };
                // The agency name is added only when the model knows the agency.
                IAgency agency = _agencyModel.GetAgency(agencyId);
                if (agency != null)
                {
                    eventProperties["Agency Name"] = agency.Name;
                }
                if (properties != null)
                {
                    // Caller properties are applied after the built-in ones, so a caller key such
                    // as "time" or "Agency Id" replaces the built-in value.
                    foreach (KeyValuePair<string, object> property in properties)
                    {
                        // Null values become JSON null explicitly, since JToken.FromObject does
                        // not take null.
                        eventProperties[property.Key] = property.Value == null ? JValue.CreateNull() : JToken.FromObject(property.Value);
                    }
                }
                // /import takes an array of events; each request here sends exactly one.
                JArray events = new JArray
                {
                    new JObject
                    {
                        ["event"] = title,
                        ["properties"] = eventProperties
                    }
                };

                string url = server.TrimEnd('/') + "/import?strict=1&project_id=" + Uri.EscapeDataString((string)settings["ProjectId"] ?? "");
                // HTTP Basic form: base64 of "user:key" in UTF-8.
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)settings["ServiceUser"] + ":" + (string)settings["ServiceKey"]));

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(events.ToString(Formatting.None), Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);

                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode)
                {
                    // The body is read only on failure, to put Mixpanel's error text in the log
                    // with the status code.
                    string body = await response.Content.ReadAsStringAsync();
                    A91Logger.WriteLine($"MixpanelAccess -> Event '{title}' rejected: {(int)response.StatusCode} {body}");
                }
            }
            catch (Exception e)
            {
                // Logged under the name SendEvent, the public entry point, not Send.
                A91Logger.Exception("MixpanelAccess", "SendEvent", e.Message);
            }
        }
    }
}
