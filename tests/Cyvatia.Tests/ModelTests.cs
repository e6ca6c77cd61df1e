using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cyvatia.Controls.ViewModels;
using MiteRia.Abstractions;
using MiteRia.Access;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using SimpleInjector;
using Util.Extensions;
using XMPP;
using XMPP.XEP.MUC;
using XMPP.XML;
using Xunit;

namespace Cyvatia.Tests
{
	public class ModelTests
	{
		[Fact]
		public async Task CacheIsSavedToStorageAndLoadedBack()
		{
			Container program = await Models.Program();
			var alert = program.GetInstance<IAlertModel>().UpsertAlert(new Alert { Id = 77001, Agency = 1, Description = "Kept in storage", Received = DateTime.UtcNow });
			Assert.NotNull(alert);
			// Saving runs asynchronously, so the file is polled for up to 30 seconds.
			program.GetInstance<IStorageAccess>().StoreCacheDataWithCallback(null);
			string path = program.GetInstance<IStorageAccess>().StorageFilePath;
			Assert.True(SpinWait.SpinUntil(() => File.Exists(path) && File.ReadAllText(path).Contains("Kept in storage"), 30000));

			// A new StorageAccess on the same local file must read back everything the program
			// wrote.
			var loaded = new StorageAccess(new LocalFile());
			var done = new ManualResetEventSlim();
			loaded.LoadCacheDataWithCallback(done.Set);
			Assert.True(done.Wait(5000));
			IAgency agency = loaded.AgenciesData().Single(a => a.Id == 1);
			Assert.Contains(agency.Alerts, a => a.Id == 77001 && a.Description == "Kept in storage");
			Assert.Contains(agency.Pagegroups, p => p.Id == 11 && p.Member);
			Assert.Contains(loaded.DevicesData(), d => d.Id == 102 && d.Memberships.Any(m => m.AgencyDeviceName == "Chief 2"));
			Assert.Equal(Models.Code101, loaded.SettingsData()["devicecode"]);

			// Cleared within the ten seconds that keep writes apart, the empty cache still reaches the file.
			loaded.StoreCacheDataWithCallback(null);
			// The pause keeps the clear inside the ten seconds after the store above.
			Thread.Sleep(1000);
			loaded.ClearCacheData();
			Assert.True(SpinWait.SpinUntil(() => loaded.VerifyCacheDataIsCleared().Result, 5000));
		}

		[Fact]
		public async Task DeviceSettingsAreKeptAndSignalledAfterSaving()
		{
			Container program = await Models.Program();
			var settings = program.GetInstance<IDeviceSettingsModel>();
			// Nothing stored yet: the general settings show the unit system that distances use.
			Assert.Equal(GeneralSettingsControlViewModel.SYSTEM.ENGLISH, settings.GetMeasurementSystem());
			settings.SetDefaultMapStyle(CyvatiaMapStyle.Aerial);
			Assert.Equal(CyvatiaMapStyle.Aerial, settings.SelectDefaultMapStyle());

			string seen = null;
			// The handler reads the setting back, so the value must already be saved when the
			// event is raised.
			EventHandler<A91EventArgs> handler = (s, e) => seen = settings.SelectAvlReportingAddress();
			settings.AVLReportingChangedEvent += handler;
			settings.SetAvlReportingAddress("avl.example");
			settings.AVLReportingChangedEvent -= handler;
			Assert.Equal("avl.example", seen);

			int changes = 0;
			// This first change comes before subscribing; setting the same mode again raises
			// nothing, so only the switch to Ground counts.
			settings.SetRoutingMode(CyvatiaMapRoutingMode.Aircraft);
			settings.MapRoutingModeChangedEvent += (s, e) => changes++;
			settings.SetRoutingMode(CyvatiaMapRoutingMode.Aircraft);
			settings.SetRoutingMode(CyvatiaMapRoutingMode.Ground);
			Assert.Equal(1, changes);
			Assert.Equal(CyvatiaMapRoutingMode.Ground, settings.SelectRoutingMode());
		}

		[Fact]
		public async Task AvlReportingEnabledLaterKeepsTryingToConnect()
		{
			Container program = await Models.Program();
			program.GetInstance<IAVLReportingModel>();
			var settings = program.GetInstance<IDeviceSettingsModel>();
			// Binding port 0 and stopping at once yields a free port with nothing listening on it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			settings.SetAvlReportingAddress("127.0.0.1");
			settings.SetAvlReportingPort(port);
			settings.SetAvlReportingEnabled(true);
			try
			{
				// The first attempt finds nothing listening; a later one connects.
				await Task.Delay(1500);
				listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				var consumer = listener.AcceptTcpClientAsync();
				// The model must connect within ten seconds of the listener starting.
				Assert.True(await Task.WhenAny(consumer, Task.Delay(10000)) == consumer);
				consumer.Result.Close();
			}
			finally
			{
				settings.SetAvlReportingEnabled(false);
				listener.Stop();
			}
		}

		[Fact]
		public async Task DeviceUpdatesWithoutTheDeviceOrMembershipFail()
		{
			Container program = await Models.Program();
			var devices = program.GetInstance<IDeviceModel>();
			// Device 999 is unknown, and device 101 has no membership in agency 2.
			Assert.False(devices.SetDeviceResponse(999, "Responding"));
			Assert.False(devices.UpdateDeviceAssignment(1, 999, "0000000000000002"));
			Assert.False(devices.UpdateDeviceAssignment(2, 101, "0000000000000002"));

			program.GetInstance<IAlertModel>().UpsertAlert(new Alert { Id = 77004, Agency = 1, Description = "Answered elsewhere", Received = DateTime.UtcNow });
			var settings = program.GetInstance<IDeviceSettingsModel>();
			// With the code of a device that is not stored, the own response cannot be recorded;
			// the real code is restored.
			settings.SetDeviceCode("999-zzzzzz");
			try
			{
				Assert.False(devices.UpdateDeviceResponse(77004, "Responding"));
			}
			finally
			{
				settings.SetDeviceCode(Models.Code101);
			}
		}

		[Fact]
		public async Task OldAlertsAreDeletedAfterTheAlertDuration()
		{
			Container program = await Models.Program();
			var alerts = program.GetInstance<IAlertModel>();
			// With a one-day duration, the alert from two days ago is deleted and the one from two
			// hours ago stays.
			program.GetInstance<IDeviceSettingsModel>().SetAlertDuration(TimeSpan.FromDays(1));
			alerts.UpsertAlert(new Alert { Id = 77002, Agency = 1, Description = "Yesterday's", Received = DateTime.UtcNow.AddDays(-2) });
			alerts.UpsertAlert(new Alert { Id = 77003, Agency = 1, Description = "Today's", Received = DateTime.UtcNow.AddHours(-2) });
			Assert.True(alerts.DeleteOldAlerts());
			var storage = program.GetInstance<IStorageAccess>();
			Assert.Null(storage.FirstAlertOrDefault(77002));
			Assert.NotNull(storage.FirstAlertOrDefault(77003));
			program.GetInstance<IDeviceSettingsModel>().SetAlertDuration(TimeSpan.FromDays(30));
		}

		/// <summary>
		/// Runs posted callbacks inline and collects what they throw, so exceptions from async void
		/// handlers become visible to the test.
		/// </summary>
		private class CatchingContext : SynchronizationContext
		{
			public readonly ConcurrentQueue<Exception> Thrown = new ConcurrentQueue<Exception>();
			public override void Post(SendOrPostCallback callback, object state) { try { callback(state); } catch (Exception ex) { Thrown.Enqueue(ex); } }
		}

		[Fact]
		public async Task RoomAndDirectLinesBecomeNotificationCenterEvents()
		{
			Container program = await Models.Program();
			var center = program.GetInstance<INotificationCenter>();
			var events = new BlockingCollection<string>();
			center.AlertResponseReceivedEvent += (s, e) => events.Add("response " + e.Device.Id + " " + e.Device.MostRecentActionResponse);
			center.PositionUpdateReceivedEvent += (s, e) => events.Add("position " + e.Device.Id + " " + e.Device.Latitude.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			center.ChatMessageReceivedEvent += (s, e) => events.Add("chat " + e.ChatMessage.Device.Id + " " + e.ChatMessage.Message + " " + e.ChatMessage.MessageId);
			center.DeviceAssignmentChangeEvent += (s, e) => events.Add("assignment " + e.Membership.Device + " " + e.Membership.Assignment);
			center.NotificationReceivedEvent += (s, e) => events.Add("notification " + e.Message + " " + e.Ringtone);

			var peer = new XMPPClient("device102@localhost/102-lines", "YOUR_XMPP_PASSWORD_PREFIX" + Models.Code102.GetDeviceKey());
			Assert.True(await peer.Connect());
			ChatRoomSession room = peer.CreateChatRoomSession("1@conference.localhost");
			room.RestrictAllHistory();
			Assert.True(await room.EnterChatRoom());
			// The second field is the device and the third its response, as the expected event
			// shows.
			await room.SendMessageToAll("response:102:On Scene:99999:1");
			Models.Next(events, e => e == "response 102 On Scene");
			// Lines shorter than their kind are passed over; an exception from the handler would end the program's run.
			var catching = new CatchingContext();
			SynchronizationContext outer = SynchronizationContext.Current;
			// Set before the lines are handled, so faults posted from the handlers land in this
			// context; the outer one is restored after.
			SynchronizationContext.SetSynchronizationContext(catching);
			foreach (string line in new[] { "response:102", "response:102:position", "response:102:CU-ACK:99999", "popup", "assignment:102", "chat:102:agency:1" })
				program.GetInstance<ICommunicationModel>().HandleMessage(Tuple.Create(room, new XmlParser().Parse("<message type='groupchat'><body>" + line + "</body></message>")[0]));
			SynchronizationContext.SetSynchronizationContext(outer);
			Assert.Empty(catching.Thrown);
			// A timestamp five minutes ahead is accepted, and so is a line without a timestamp.
			await room.SendMessageToAll("response:102:position:45.52,-122.66,12:" + (DateTime.UtcNow.ToUnixTimeStamp() + 300));
			Models.Next(events, e => e == "position 102 45.52");
			await room.SendMessageToAll("response:102:position:45.53,-122.66,12");
			Models.Next(events, e => e == "position 102 45.53");
			var culture = CultureInfo.DefaultThreadCurrentCulture;
			// Under de-DE the decimal separator is a comma, yet "12.5" must still parse.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
			try
			{
				await room.SendMessageToAll("response:102:position:45.54,-122.66,12.5");
				Models.Next(events, e => e == "position 102 45.54");
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = culture;
			}
			// %20 is decoded to spaces and 4711 becomes the message id; the trailing field is not
			// part of the event.
			await room.SendMessageToAll("chat:102:agency:1:hello%20engine%201:4711:via test");
			Models.Next(events, e => e == "chat 102 hello engine 1 4711");
			// A chat from a device that is not stored here rings the chat bell too.
			var played = ((Stubs.RingtonePlayer)program.GetInstance<IRingtonePlayer>()).Played;
			// Only ringtones played after this count is taken are checked.
			int rung = played.Count;
			program.GetInstance<IDeviceSettingsModel>().SetChatNotificationSound("bell", 1);
			await room.SendMessageToAll("chat:999:agency:1:new%20member:4712:via test");
			Assert.True(SpinWait.SpinUntil(() => { lock (played) return played.Skip(rung).Contains("bell"); }, 10000));
			program.GetInstance<IDeviceSettingsModel>().SetChatNotificationSound("silent", 1);
			await room.SendMessageToAll("assignment:102:2:1");
			// Assignment 2 arrives as a 16-digit zero-padded id.
			Models.Next(events, e => e == "assignment 102 0000000000000002");

			var direct = peer.CreateChatSession("device101@localhost");
			// A message line without text raises no matching notification; the next one names the
			// ringtone without ".mp3".
			await direct.SendMessage("message:0:0:bell.mp3");
			await direct.SendMessage("message:0:0:bell.mp3:Station meeting at 7");
			Models.Next(events, e => e == "notification Station meeting at 7 bell");
			// A colon inside the text is kept as part of the message.
			await direct.SendMessage("message:0:0:bell.mp3:Drill: hose lays");
			Models.Next(events, e => e == "notification Drill: hose lays bell");
			peer.Close();
		}

		[Fact]
		public async Task PositionModelPostsCoordinatesFromNmea()
		{
			Container program = await Models.Program();
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var settings = program.GetInstance<IDeviceSettingsModel>();
			settings.SetCradlePointGpsEnabled(true);
			settings.SetCradlePointUrl("127.0.0.1");
			settings.SetCradlePointGpsPort(((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			var posted = new BlockingCollection<ICyvatiaCoordinate>();
			program.GetInstance<IPositionModel>().PositionUpdateEvent += (s, e) => posted.Add(e.Coordinate);
			// The GPS configuration is built from the device settings.
			GpsTests.Apply(new GpsReceiver.GpsConfig
			{
				AutoScan = settings.SelectGpsScanEnabled(),
				BaudRate = settings.SelectGpsBaudRate(),
				ComPort = settings.SelectGpsComPort(),
				CradlePointEnabled = settings.SelectCradlePointGpsEnabled(),
				CradlePointPort = settings.SelectCradlePointGpsPort(),
				CradlePointURL = settings.SelectCradlePointUrl()
			});

			using (var router = await listener.AcceptTcpClientAsync())
			{
				byte[] line = Encoding.ASCII.GetBytes(GpsTests.Nmea(GpsTests.Munich));
				await router.GetStream().WriteAsync(line, 0, line.Length);
				Assert.True(posted.TryTake(out var coordinate, 5000));
				Assert.Equal(48.1173, coordinate.Latitude, 3);
				Assert.Equal(11.5167, coordinate.Longitude, 3);
				Assert.True(program.GetInstance<IPositionModel>().GetCurrentCoordinates().Success);
			}
			listener.Stop();
			settings.SetCradlePointGpsEnabled(false);
		}
	}
}
