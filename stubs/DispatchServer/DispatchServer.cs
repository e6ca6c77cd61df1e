// Stand-in for the dispatch server (windows_api.php), the Bing Maps REST services and Mixpanel, for local runs and tests.
// It keeps agencies, devices, users, alerts, responses, assignments, chat, marker locations, resources and desktop
// versions in memory, seeded from seed.json, answers the client's form POSTs from that state, and pushes over XMPP
// what the real server pushes (alert "message:" lines to a device's JID, "response:" and "assignment:" lines to agency rooms).
// Usage: mono DispatchServer.exe <seed.json> <http port> <xmpp domain> <xmpp password of the "dispatcher" account>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DispatchServer
{
	public class Program
	{
		private static readonly CultureInfo En = CultureInfo.InvariantCulture;
		private readonly object _lock = new object();
		private readonly JObject _state;
		private readonly Pusher _pusher;
		private readonly JArray _alerts = new JArray(), _responses = new JArray(), _events = new JArray(), _chat = new JArray(), _analytics = new JArray();
		private int _nextAlertId = 1000, _nextMessageId = 5000, _nextChatId = 100, _nextLocationId = 900;
		private long _nextAssignmentId = 100;

		public static void Main(string[] args)
		{
			var program = new Program(JObject.Parse(File.ReadAllText(args[0])), new Pusher(args[2], args[3]));
			program._pusher.Start(program.Agencies().Select(a => (int)a["Id"]));
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[1] + "/");
			listener.Start();
			Console.WriteLine("Dispatch stand-in listening on port " + args[1]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				Task.Run(() => program.Serve(context));
			}
		}

		public Program(JObject state, Pusher pusher)
		{
			_state = state;
			_pusher = pusher;
		}

		private IEnumerable<JObject> Agencies() { return _state["Agencies"].Children<JObject>(); }
		private IEnumerable<JObject> Devices() { return _state["Devices"].Children<JObject>(); }
		private static int Now() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
		private static IEnumerable<JObject> Memberships(JObject device) { return device["Memberships"].Children<JObject>(); }
		private static JObject Membership(JObject device, int agency) { return Memberships(device).FirstOrDefault(m => (int)m["Agency"] == agency); }
		private JObject Agency(int id) { return Agencies().FirstOrDefault(a => (int)a["Id"] == id); }
		private JObject Device(int id) { return Devices().FirstOrDefault(d => (int)d["Id"] == id); }

		private void Serve(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			try
			{
				if (path.EndsWith("windows_api.php"))
				{
					var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
					lock (_lock)
					{
						object reply = Api(form);
						if (reply is byte[] file)
							Write(context, file, "application/octet-stream");
						else
							Write(context, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)), "application/json");
					}
				}
				else if (path.StartsWith("/REST/V1/Locations/", StringComparison.OrdinalIgnoreCase))
					Json(context, ReverseGeocode(path.Substring(19).Split(',')));
				else if (path.StartsWith("/REST/V1/Routes/Driving", StringComparison.OrdinalIgnoreCase))
					Json(context, Route(context.Request.QueryString));
				else if (path == "/import")
				{
					// Every posted event is stored without checking any project token or
					// credentials, and the reply is always code 200 with status OK. Mixpanel's
					// import endpoint requires authentication. Stored events can be read back as
					// one array from /events.
					lock (_lock)
						foreach (JToken e in JArray.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()))
							_analytics.Add(e);
					Json(context, new JObject { ["code"] = 200, ["status"] = "OK" });
				}
				else if (path == "/events")
					lock (_lock)
						Json(context, _analytics);
				else if (path.StartsWith("/installer/"))
					Write(context, Encoding.UTF8.GetBytes("Cyvatia installer " + Path.GetFileName(path) + "\n" + new string('#', 200000)), "application/octet-stream");
				else
				{
					context.Response.StatusCode = 404;
					context.Response.Close();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(path + ": " + e);
				context.Response.StatusCode = 500;
				context.Response.Close();
			}
		}

		private static void Json(HttpListenerContext context, JToken json)
		{
			Write(context, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json");
		}

		private static void Write(HttpListenerContext context, byte[] body, string type)
		{
			context.Response.KeepAlive = false;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private static JObject Reply(bool success, string message, JToken data = null)
		{
			return new JObject { ["result"] = success ? "success" : "error", ["message"] = message, ["data"] = data };
		}

		private object Api(System.Collections.Specialized.NameValueCollection form)
		{
			string operation = form["operation"];
			if (form["api_key"] != (string)_state["ApiKey"])
				return Reply(false, "Invalid API key");
			if (operation == "Authenticate")
			{
				JObject user = _state["Users"].Children<JObject>().FirstOrDefault(u => (string)u["Email"] == form["email"] && (string)u["Password"] == form["password"]);
				if (user == null)
					return Reply(false, "Invalid e-mail or password");
				JObject owner = Device((int)user["DeviceId"]);
				return Reply(true, "Authenticated", new JObject { ["UserId"] = user["UserId"], ["DeviceId"] = owner["Id"], ["DeviceKey"] = owner["Key"], ["AuthToken"] = Guid.NewGuid().ToString("N") });
			}
			if (operation == "PasswordReset")
			{
				_events.Add(new JObject { ["EventType"] = "password_reset", ["Email"] = form["email"], ["Timestamp"] = Now() });
				return Reply(true, "Password reset sent");
			}
			JObject device = Devices().FirstOrDefault(d => (string)d["Id"] == form["device_id"] && (string)d["Key"] == form["device_key"]);
			if (device == null)
				return Reply(false, "Invalid device code");
			int deviceId = (int)device["Id"];
			int agencyId = int.TryParse(form["agency_id"] ?? form["agency"], out int a) ? a : 0;
			JObject membership = Membership(device, agencyId);

			switch (operation)
			{
				case "Register":
					device["Registered"] = true;
					device["ClientVersion"] = form["client_version"];
					return Reply(true, "Registered", new JObject
					{
						["Valid"] = true, ["Device_Id"] = deviceId.ToString(), ["User_Id"] = UserId(deviceId).ToString(), ["Version"] = form["client_version"],
						["Platform"] = "windows", ["Agencies"] = new JArray(AgenciesOf(device)), ["Unread_Messages"] = Unread(device)
					});
				case "Unregister":
					device["Registered"] = false;
					return Reply(true, "Unregistered");
				case "LogOut":
					device["Registered"] = false;
					return Reply(true, "Logged out");
				case "GetAllVolatileData":
					var agencies = AgenciesOf(device).ToList();
					var ids = agencies.Select(x => (int)x["Id"]).ToList();
					return Reply(true, "", new JObject
					{
						["Agencies"] = new JArray(agencies),
						["Devices"] = new JArray(Devices().Where(d => Memberships(d).Any(m => ids.Contains((int)m["Agency"]))).Select(DeviceView)),
						["ActionResponses"] = new JArray(_responses.Where(r => ids.Contains((int)r["Agency"]))),
						["Unread_Messages"] = Unread(device),
						["NAPSDIconsEnabled"] = false
					});
				case "GetAgencyDataById":
					return membership == null ? Reply(false, "Not a member") : Reply(true, "", AgencyView(Agency(agencyId), membership));
				case "GetDutyStatuses":
					var mine = Memberships(device).Select(m => (int)m["Agency"]).ToList();
					return Reply(true, "", new JArray(Devices().SelectMany(Memberships).Where(m => mine.Contains((int)m["Agency"]))
						.Select(m => new JObject { ["Agency"] = m["Agency"], ["Device"] = m.Parent.Parent.Parent["Id"], ["OnDuty"] = m["OnDuty"] })));
				case "GetUserId":
					return Reply(true, "", UserId(deviceId));
				case "FetchAlert":
					JObject fetched = _alerts.Children<JObject>().LastOrDefault(x => (string)x["MessageId"] == form["message_id"]);
					if (fetched == null || Membership(device, (int)fetched["Agency"]) == null)
						return Reply(false, "Alert not found");
					return Reply(true, "", AlertView(fetched));
				case "SendAlert":
					return SendAlert(device, JObject.Parse(form["alert"]));
				case "ResponseAction":
					JObject alert = _alerts.Children<JObject>().LastOrDefault(x => (string)x["Id"] == form["alert_id"]);
					if (alert == null || Membership(device, (int)alert["Agency"]) == null)
						return Reply(false, "Alert not found");
					var response = new JObject { ["AlertId"] = alert["Id"], ["Agency"] = alert["Agency"], ["DeviceId"] = deviceId, ["ActionType"] = form["action"], ["UnixTimeStamp"] = Now() };
					_responses.Add(response);
					AddEvent(alert, deviceId, "response", response);
					_pusher.ToRoom((int)alert["Agency"], "response:" + deviceId + ":" + form["action"] + ":" + alert["Id"] + ":" + alert["Agency"]);
					return Reply(true, "Response recorded", response);
				case "MarkAlertRead":
					JObject read = _alerts.Children<JObject>().LastOrDefault(x => (string)x["Id"] == form["alert_id"]);
					if (read == null)
						return Reply(false, "Alert not found");
					((JArray)read["Unread"]).Where(x => (int)x == deviceId).ToList().ForEach(x => x.Remove());
					AddEvent(read, deviceId, "read", null);
					return Reply(true, "Marked read");
				case "GetAlertEvents":
					return Reply(true, "", new JArray(_events.Where(e => (string)e["AlertId"] == form["alert_id"])));
				case "ReportPosition":
					device["Latitude"] = double.Parse(form["latitude"], En);
					device["Longitude"] = double.Parse(form["longitude"], En);
					device["PositionType"] = form["position_type"];
					device["Position_UnixTimeStamp"] = Now();
					foreach (JObject m in Memberships(device))
						_pusher.ToRoom((int)m["Agency"], "response:" + deviceId + ":position:" + form["latitude"] + "," + form["longitude"] + "," + form["accuracy"] + ":" + (Now() + 300));
					return Reply(true, "Position kept");
				case "GetCurrentDesktopVersion":
					return Reply(true, "", _state["DesktopVersions"]);
				case "GetChatHistory":
					if (membership == null)
						return Reply(false, "Not a member");
					long before = long.TryParse(form["message_id"], out long b) ? b : long.MaxValue;
					return Reply(true, "", new JArray(_chat.Where(c => (int)c["Agency"] == agencyId && (long)c["MessageId"] < before)
						.OrderByDescending(c => (long)c["MessageId"]).Take(int.Parse(form["limit"] ?? "100"))
						.Select(c => new JObject { ["MessageId"] = c["MessageId"].ToString(), ["Agency"] = c["Agency"], ["Message"] = c["Message"], ["Received"] = c["Received"], ["Source"] = c["Source"], ["Device"] = DeviceView(Device((int)c["Device"])) })));
				case "SendChatMessage":
					if (membership == null || !Capable(agencyId, "chat"))
						return Reply(false, "Chat is not enabled");
					int chatId = ++_nextChatId;
					_chat.Add(new JObject { ["MessageId"] = chatId, ["Agency"] = agencyId, ["Device"] = deviceId, ["Message"] = form["chat_message"], ["Received"] = DateTime.UtcNow, ["Source"] = "via Windows ms_pc" });
					return Reply(true, chatId.ToString());
				case "DeleteChatMessage":
					JToken chat = _chat.FirstOrDefault(c => (string)c["MessageId"] == form["message_id"] && (int)c["Agency"] == agencyId);
					if (chat == null || ((int)chat["Device"] != deviceId && !Capable(agencyId, "edit_chat")))
						return Reply(false, "Message not found");
					chat.Remove();
					return Reply(true, form["message_id"]);
				case "GetAssignmentById":
					JObject assignment = Agency(agencyId)?["Assignments"].Children<JObject>().FirstOrDefault(x => (string)x["Id"] == form["assignment_id"]);
					return assignment == null ? Reply(false, "Assignment not found") : Reply(true, "", AssignmentView(assignment));
				case "OverrideAssignments":
					return OverrideAssignments(agencyId, form);
				case "SetAssignment":
					if (membership == null || Agency(agencyId)["Assignments"].All(x => (string)x["Id"] != form["assignment"]))
						return Reply(false, "Assignment not found");
					membership["Assignment"] = form["assignment"];
					membership["AssignmentOverride"] = false;
					return Reply(true, "Assignment set");
				case "GetLocations":
					double north = double.Parse(form["north"], En), south = double.Parse(form["south"], En), east = double.Parse(form["east"], En), west = double.Parse(form["west"], En);
					var agenciesOfDevice = Memberships(device).Select(m => (int)m["Agency"]).ToList();
					return Reply(true, "", new JArray(_state["Locations"].Where(l => agenciesOfDevice.Contains((int)l["Agency"])
						&& (double)l["Latitude"] <= north && (double)l["Latitude"] >= south && (double)l["Longitude"] <= east && (double)l["Longitude"] >= west)
						.Take(int.Parse(form["max_locations"]))));
				case "SaveLocation":
					JObject location = JObject.Parse(form["location"]);
					if (Membership(device, (int)location["Agency"]) == null || !Capable((int)location["Agency"], "edit_locations"))
						return Reply(false, "Not allowed to edit locations");
					if ((int)location["Id"] == 0)
						location["Id"] = ++_nextLocationId;
					_state["Locations"].Where(l => (int)l["Id"] == (int)location["Id"]).ToList().ForEach(l => l.Remove());
					((JArray)_state["Locations"]).Add(new JObject(location.Properties().Where(p => p.Name != "Coordinate")));
					return Reply(true, location["Id"].ToString());
				case "GetResource":
					JToken resource = _state["Resources"].FirstOrDefault(r => (string)r["Id"] == form["resource"]);
					return resource == null ? (object)Reply(false, "Resource not found") : Encoding.UTF8.GetBytes((string)resource["Content"]);
				case "GetPagegroups":
					return membership == null ? Reply(false, "Not a member") : Reply(true, "", AgencyView(Agency(agencyId), membership)["Pagegroups"]);
				case "SetPagegroup":
					if (membership == null || Agency(agencyId)["Pagegroups"].All(p => (string)p["Id"] != form["pagegroup"]))
						return Reply(false, "Pagegroup not found");
					var groups = (JArray)membership["Pagegroups"];
					groups.Where(p => (string)p == form["pagegroup"]).ToList().ForEach(p => p.Remove());
					if (bool.Parse(form["member"]))
						groups.Add(int.Parse(form["pagegroup"]));
					return Reply(true, "Pagegroup kept");
				case "SetShift":
				case "SetSound":
					if (membership == null)
						return Reply(false, "Not a member");
					membership[operation.Substring(3)] = form[operation.Substring(3).ToLower()];
					return Reply(true, operation.Substring(3) + " kept");
				case "SetMembershipSetting":
					if (membership == null)
						return Reply(false, "Not a member");
					membership[form["option"]] = bool.Parse(form["setting"]);
					return Reply(true, "Setting kept");
				case "SetUnitProfile":
					device["Unit"] = new JObject { ["ServiceStatus"] = form["service_status"], ["Icon"] = form["icon"] ?? (string)device["Unit"]?["Icon"] };
					return Reply(true, "Unit profile kept");
				default:
					return Reply(false, "Unknown operation " + operation);
			}
		}

		private int UserId(int deviceId)
		{
			JToken user = _state["Users"].FirstOrDefault(u => (int)u["DeviceId"] == deviceId);
			return user == null ? 0 : int.Parse((string)user["UserId"]);
		}

		private bool Capable(int agencyId, string capability)
		{
			return Agency(agencyId)["Capabilities"].Any(c => (string)c == capability);
		}

		private JArray Unread(JObject device)
		{
			int id = (int)device["Id"];
			return new JArray(_alerts.Where(x => x["Unread"].Any(u => (int)u == id)).Select(x => x["MessageId"]));
		}

		private IEnumerable<JObject> AgenciesOf(JObject device)
		{
			return Memberships(device).Select(m => AgencyView(Agency((int)m["Agency"]), m));
		}

		// The agency as one device sees it: its pagegroups marked by membership, its shift and sound, its current assignment.
		private JObject AgencyView(JObject agency, JObject membership)
		{
			var view = (JObject)agency.DeepClone();
			var groups = membership["Pagegroups"].Select(p => (int)p).ToList();
			foreach (JObject group in view["Pagegroups"])
				group["Member"] = groups.Contains((int)group["Id"]);
			view["Shift"] = membership["Shift"];
			view["Sound"] = membership["Sound"];
			view["Assignments"] = new JArray(agency["Assignments"].Children<JObject>().Select(AssignmentView));
			view["CurrentAssignment"] = view["Assignments"].FirstOrDefault(x => (string)x["Id"] == (string)membership["Assignment"]);
			return view;
		}

		private JObject AssignmentView(JObject assignment)
		{
			var view = (JObject)assignment.DeepClone();
			var devices = Devices().Where(d => Memberships(d).Any(m => (int)m["Agency"] == (int)assignment["Agency"] && (string)m["Assignment"] == (string)assignment["Id"])).Select(DeviceView).ToList();
			view["Devices"] = new JArray(devices);
			view["HasDevices"] = devices.Count > 0;
			return view;
		}

		private JObject DeviceView(JObject device)
		{
			var view = new JObject(device.Properties().Where(p => p.Name != "Key" && p.Name != "Memberships"));
			view["Memberships"] = new JArray(Memberships(device).Select(m => new JObject(m.Properties().Where(p => p.Name != "Pagegroups")) { ["Device"] = device["Id"] }));
			return view;
		}

		private JObject AlertView(JObject alert)
		{
			var view = new JObject(alert.Properties().Where(p => p.Name != "Unread"));
			var responses = _responses.Where(r => (string)r["AlertId"] == (string)alert["Id"]).ToList();
			view["AllResponses"] = new JObject(responses.GroupBy(r => (string)r["DeviceId"]).Select(g => new JProperty(g.Key, g.Last()["ActionType"])));
			view["AllResponseTimes"] = new JObject(responses.GroupBy(r => (string)r["DeviceId"]).Select(g => new JProperty(g.Key, DateTimeOffset.FromUnixTimeSeconds((int)g.Last()["UnixTimeStamp"]).UtcDateTime)));
			return view;
		}

		private void AddEvent(JObject alert, int deviceId, string type, JObject response)
		{
			_events.Add(new JObject { ["AlertId"] = alert["Id"], ["Timestamp"] = DateTime.UtcNow, ["EventType"] = type, ["Response"] = response, ["ResponderId"] = deviceId });
		}

		private JObject SendAlert(JObject sender, JObject alert)
		{
			int agencyId = (int)alert["Agency"];
			if (Membership(sender, agencyId) == null || !Capable(agencyId, "create_alerts"))
				return Reply(false, "Not allowed to send alerts for this agency");
			JObject previous = (int?)alert["Id"] > 0 ? _alerts.Children<JObject>().LastOrDefault(x => (int)x["Id"] == (int)alert["Id"]) : null;
			var groups = (alert["UnitsIds"] as JArray)?.Select(x => (int)x).ToList() ?? new List<int>();
			if (groups.SequenceEqual(new[] { -1 }) && previous != null)
				groups = previous["UnitsIds"].Select(x => (int)x).ToList();
			var recipients = Devices().Where(d => Membership(d, agencyId) is JObject m && (groups.Contains(0) || m["Pagegroups"].Any(p => groups.Contains((int)p)))).ToList();
			if (recipients.Count == 0)
				return Reply(false, "No devices in the selected pagegroups");

			int now = Now();
			var kept = new JObject(alert.Properties().Where(p => p.Name != "Coordinate" && p.Name != "Response" && p.Name != "AllResponses" && p.Name != "AllResponseTimes"));
			kept["Id"] = previous != null ? (int)previous["Id"] : ++_nextAlertId;
			kept["MessageId"] = ++_nextMessageId;
			kept["UnitsIds"] = new JArray(groups);
			kept["Timestamp"] = now;
			kept["Received"] = DateTime.UtcNow;
			kept["Source"] = Membership(sender, agencyId)["AgencyDeviceName"];
			kept["Unread"] = new JArray(recipients.Select(d => d["Id"]));
			_alerts.Add(kept);
			AddEvent(kept, (int)sender["Id"], previous != null ? "updated" : "sent", null);
			string text = new string(((string)kept["Description"] ?? "").Where(c => c != ':').ToArray());
			foreach (JObject device in recipients)
				_pusher.ToDevice((int)device["Id"], "message:" + kept["MessageId"] + ":" + kept["Id"] + ":" + (string)Membership(device, agencyId)["Sound"] + ".mp3:" + text);
			return Reply(true, "Alert sent", AlertView(kept));
		}

		private JObject OverrideAssignments(int agencyId, System.Collections.Specialized.NameValueCollection form)
		{
			JObject agency = Agency(agencyId);
			if (agency == null || !Capable(agencyId, "override_assignments"))
				return Reply(false, "Not allowed to override assignments");
			string assignmentId = form["assignment_id"];
			if (string.IsNullOrEmpty(assignmentId))
			{
				assignmentId = (++_nextAssignmentId).ToString().PadLeft(16, '0');
				((JArray)agency["Assignments"]).Add(new JObject { ["Id"] = assignmentId, ["Agency"] = agencyId, ["Title"] = form["assignment_name"], ["Description"] = "", ["LocationId"] = 0, ["Override"] = true });
			}
			else if (agency["Assignments"].All(x => (string)x["Id"] != assignmentId))
				return Reply(false, "Assignment not found");
			foreach (string id in form["device_ids"].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				JObject membership = Device(int.Parse(id)) is JObject d ? Membership(d, agencyId) : null;
				if (membership == null)
					continue;
				membership["Assignment"] = assignmentId;
				membership["AssignmentOverride"] = true;
				_pusher.ToRoom(agencyId, "assignment:" + id + ":" + assignmentId + ":" + agencyId);
			}
			return Reply(true, assignmentId);
		}

		private JObject ReverseGeocode(string[] point)
		{
			double lat = double.Parse(point[0], En), lon = double.Parse(point[1], En);
			// The address returned is that of the nearest seeded gazetteer entry, however far away
			// it lies, and no key parameter is checked. Bing Maps requires a key and geocodes the
			// point itself. With an empty gazetteer, First throws and the request gets a 500.
			JObject nearest = _state["Gazetteer"].Children<JObject>().OrderBy(p => Distance(lat, lon, (double)p["Latitude"], (double)p["Longitude"])).First();
			var address = new JObject(nearest.Properties().Where(p => p.Name != "Latitude" && p.Name != "Longitude"));
			return new JObject { ["statusCode"] = 200, ["resourceSets"] = new JArray(new JObject { ["resources"] = new JArray(new JObject { ["address"] = address }) }) };
		}

		// A driving route along the grid: first north or south to the destination's latitude, then east or west to it.
		private static JObject Route(System.Collections.Specialized.NameValueCollection query)
		{
			double[] start = query["wp.0"].Split(',').Select(x => double.Parse(x, En)).ToArray();
			double[] end = query["wp.1"].Split(',').Select(x => double.Parse(x, En)).ToArray();
			bool miles = query["du"] == "mi";
			// Both legs are great-circle distances, not distances along roads, and the key query
			// parameter is ignored. Bing Maps requires a key, follows the road network and also
			// reports a travel duration for each leg; this leg carries only travelDistance.
			double corner = Distance(start[0], start[1], end[0], start[1]), rest = Distance(end[0], start[1], end[0], end[1]);
			string unit = miles ? " mi" : " km";
			Func<double, string> length = km => (miles ? km / 1.609344 : km).ToString("0.0", En) + unit;
			string first = end[0] >= start[0] ? "north" : "south", second = end[1] >= start[1] ? "east" : "west";
			bool right = (first == "north") == (second == "east");
			var items = new JArray(
				new JObject { ["instruction"] = new JObject { ["text"] = "Head " + first + " for " + length(corner) } },
				new JObject { ["instruction"] = new JObject { ["text"] = "Turn " + (right ? "right" : "left") + " and head " + second + " for " + length(rest) } },
				new JObject { ["instruction"] = new JObject { ["text"] = "Arrive at your destination after " + length(corner + rest) } });
			var leg = new JObject { ["travelDistance"] = miles ? (corner + rest) / 1.609344 : corner + rest, ["itineraryItems"] = items };
			var path = new JArray(new JArray(start[0], start[1]), new JArray(end[0], start[1]), new JArray(end[0], end[1]));
			// The route path is always returned here. Bing Maps includes routePath only when the
			// request asks for it through routeAttributes.
			var resource = new JObject { ["routeLegs"] = new JArray(leg), ["routePath"] = new JObject { ["line"] = new JObject { ["coordinates"] = path } } };
			return new JObject { ["statusCode"] = 200, ["resourceSets"] = new JArray(new JObject { ["resources"] = new JArray(resource) }) };
		}

		// Great-circle distance in kilometres.
		private static double Distance(double lat1, double lon1, double lat2, double lon2)
		{
			double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLon = (lon2 - lon1) * r;
			double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return 6371 * 2 * Math.Asin(Math.Sqrt(h));
		}
	}
}
