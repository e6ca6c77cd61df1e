/*
 * Tests registration, login, alerts, responses and the update check end to end. SendAlertFrom102
 * raises an alert from a second device container, and the program container must receive the alert
 * and its responses through its notification events. Results are checked against fixed expected
 * values (agency 1, devices 101 and 102), and a changed config setting is restored in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using Newtonsoft.Json.Linq;
using SimpleInjector;
using Util.Configuration;
using Xunit;

namespace Cyvatia.Tests
{
	public class ApiTests
	{
		/// <summary>
		/// Every alert goes to agency 1 with unit 11 and a fixed address, so the receiver can match
		/// it by id; if sending fails, the failure message is shown in the assertion.
		/// </summary>
		private static async Task<IAlert> SendAlertFrom102(string description)
		{
			var sent = await Models.Peer(Models.Code102).GetInstance<ICyvatiaModel>().SendAlert(new Alert
			{
				Agency = 1, Description = description, Address = "1 NW 5th Ave", City = "Portland", State = "OR", UnitsIds = new List<int> { 11 }
			});
			Assert.True(sent.Success, sent.Message);
			return sent.Result;
		}

		[Fact]
		public async Task RegisteredDeviceLoadsAgenciesDevicesAndUnreadAlerts()
		{
			Container program = await Models.Program();
			var storage = program.GetInstance<IStorageAccess>();
			Assert.Equal(new[] { 1 }, storage.AgenciesData().Select(a => a.Id));
			Assert.Equal(new[] { "Responding", "Not Responding", "On Scene" }, storage.AgenciesData()[0].Response_Vocabulary);
			Assert.Equal(new[] { 101, 102 }, storage.DevicesData().Select(d => d.Id).OrderBy(id => id));

			IAlert unread = await SendAlertFrom102("Unread alarm");
			JObject last = null;
			// The callback may be called more than once, so each call's data is cloned and only
			// the last copy is kept for the checks.
			await program.GetInstance<ICyvatiaModel>().GetVolatileData(data => { last = (JObject)data.DeepClone(); return Task.CompletedTask; });
			Assert.True((bool)last["complete"]);
			Assert.True((int)last["unread_messages_count"] >= 1);
			// Every unread message that was counted must also have been fetched, and the new alert
			// must be in storage afterwards.
			Assert.Equal((int)last["unread_messages_count"], (int)last["unread_messages_fetched"]);
			Assert.Equal("Unread alarm", storage.FirstAlertOrDefault(unread.Id).Description);
		}

		[Fact]
		public async Task WrongDeviceCodeIsRefusedAndEmailLoginGivesTheDeviceCode()
		{
			var refused = await Models.Peer("101-zzzzzz").GetInstance<ICyvatiaModel>().Register("", "1.12.0.0");
			Assert.False(refused.Success);
			Assert.Equal("Invalid device code", refused.Message);

			var cyvatia = Models.Peer(null).GetInstance<ICyvatiaModel>();
			var login = await cyvatia.Authenticate("chief@northcounty.example", "Station1!", "");
			Assert.True(login.Success);
			// An email login returns the device id and key, which joined with '-' form the device
			// code.
			Assert.Equal(Models.Code102, login.Result.DeviceId + "-" + login.Result.DeviceKey);
			Assert.Equal("501", login.Result.UserId);
			Assert.False((await cyvatia.Authenticate("chief@northcounty.example", "wrong", "")).Success);
		}

		[Fact]
		public async Task AlertAndResponseFromAnotherDeviceArriveThroughXmpp()
		{
			Container program = await Models.Program();
			var center = program.GetInstance<INotificationCenter>();
			var alerts = new BlockingCollection<IAlert>();
			var responders = new BlockingCollection<IDevice>();
			center.AlertReceivedEvent += (s, e) => alerts.Add(e.Alert);
			center.AlertResponseReceivedEvent += (s, e) => responders.Add(e.Device);

			IAlert sent = await SendAlertFrom102("Structure fire");
			IAlert received = Models.Next(alerts, a => a.Id == sent.Id);
			Assert.Equal("Structure fire", received.Description);
			Assert.Equal("default", received.Ringtone);

			Assert.True(await Models.Peer(Models.Code102).GetInstance<ICyvatiaModel>().ReportResponseAction(sent.Id, "On Scene"));
			// Waits for a response event from the device whose most recent alert is this one.
			Assert.Equal(102, Models.Next(responders, d => d.MostRecentAlert == sent.Id).Id);
			// The received alert object is updated in place with each device's response, keyed by
			// device id.
			Assert.Equal("On Scene", received.AllResponses[102]);
			// A device whose cache does not hold its own device still reports its response.
			Container responder = Models.Peer(Models.Code102);
			// The responding device removes its own entry from its cache before reporting.
			responder.GetInstance<IDeviceModel>().RemoveDevice(102);
			Assert.True(await responder.GetInstance<ICyvatiaModel>().ReportResponseAction(sent.Id, "Responding"));

			List<IAlertEvent> events = await program.GetInstance<ICyvatiaModel>().GetAlertEvents(sent.Id);
			// The alert's event list must hold the first response as an entry of type response.
			Assert.Contains(events, e => e.EventType == "response" && e.ResponderId == 102 && e.Response?.ActionType == "On Scene");
		}

		[Fact]
		public async Task ContinuousRepageDoesNotHoldUpTheAlert()
		{
			Container program = await Models.Program();
			var settings = program.GetInstance<IDeviceSettingsModel>();
			var alerts = new BlockingCollection<IAlert>();
			program.GetInstance<INotificationCenter>().AlertReceivedEvent += (s, e) => alerts.Add(e.Alert);
			// Continuous repage is turned on for the program, yet reporting a response must still
			// succeed; the setting is turned off again in finally.
			settings.SetContinuousRepage(true);
			try
			{
				IAlert sent = await SendAlertFrom102("Repaged until answered");
				Models.Next(alerts, a => a.Id == sent.Id);
				Assert.True(await program.GetInstance<ICyvatiaModel>().ReportResponseAction(sent.Id, "Responding"));
			}
			finally
			{
				settings.SetContinuousRepage(false);
			}
		}

		[Fact]
		public async Task UpdateCheckOffersOnlyANewerVersion()
		{
			Container program = await Models.Program();
			var cyvatia = program.GetInstance<ICyvatiaModel>();
			IDesktopVersion offered = await cyvatia.GetCurrentDesktopVersion();
			Assert.Equal("1.14.0.0", offered.Version);

			object configured = ConfigSettings.Instance["DesktopVersion"];
			ConfigSettings.Instance["DesktopVersion"] = "{ Id: 96, Version: '1.14.0.0' }";
			try
			{
				Assert.Null(await cyvatia.GetCurrentDesktopVersion());
			}
			finally
			{
				ConfigSettings.Instance["DesktopVersion"] = configured;
			}
		}
	}
}
