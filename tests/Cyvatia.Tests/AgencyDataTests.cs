/*
 * Checks the program's data features end to end. One container is the program under test, and
 * Models.Peer with a device code gives a second container acting on the same data, so a change
 * made through one must show up in the other. Events are copied into BlockingCollections and
 * picked out with Models.Next. Tests that change shared settings restore them in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Access;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using Newtonsoft.Json.Linq;
using SimpleInjector;
using Xunit;

namespace Cyvatia.Tests
{
	public class AgencyDataTests
	{
		[Fact]
		public async Task ChatReachesTheOtherDeviceAndHistoryPagesBack()
		{
			Container program = await Models.Program();
			var chat = program.GetInstance<IChatModel>();
			Container peer = Models.Peer(Models.Code102);
			var peerLink = peer.GetInstance<ICommunicationModel>();
			await peerLink.Connect();
			// Two passes over the agency rooms that overlap (an agency update during a reconnect) join the room once.
			await Task.WhenAll(peerLink.ListenToAgency(1), peerLink.ListenToAgency(1));

			// A per-run suffix tells this run's messages apart from those left in the shared
			// history by earlier runs.
			string run = " (" + Guid.NewGuid().ToString("N").Substring(0, 6) + ")";
			var arrived = new BlockingCollection<IChatMessage>();
			// NewItems is null for removals and resets, hence the empty fallback.
			chat.GetAllChatMessages().CollectionChanged += (s, e) => { foreach (IChatMessage m in e.NewItems ?? new IChatMessage[0]) arrived.Add(m); };
			await peer.GetInstance<IChatModel>().SendChatMessage(1, "Engine 1: return to quarters" + run);
			await peer.GetInstance<IChatModel>().SendChatMessage(1, "Engine 1: fuel up first" + run);
			// The two messages may arrive in either order, so both are taken first and then picked
			// out by their text.
			var both = new[] { Models.Next(arrived, m => m.Message?.EndsWith(run) == true), Models.Next(arrived, m => m.Message?.EndsWith(run) == true) };
			IChatMessage first = both.Single(m => m.Message == "Engine 1: return to quarters" + run);
			IChatMessage second = both.Single(m => m.Message == "Engine 1: fuel up first" + run);
			Assert.Equal(102, first.Device.Id);
			// Message ids are numeric strings, and the later message must have the larger id.
			Assert.True(int.Parse(second.MessageId) > int.Parse(first.MessageId));
			peerLink.Disconnect();

			var cyvatia = program.GetInstance<ICyvatiaModel>();
			// History paged back from the second message's id must hold the first message and must
			// not include the second one.
			var older = await cyvatia.GetChatHistory(1, second.MessageId);
			Assert.Contains(older.Result, m => m.MessageId == first.MessageId && m.Message == first.Message);
			Assert.DoesNotContain(older.Result, m => m.MessageId == second.MessageId);

			// A local message without a MessageId is placed first in the list during the delete,
			// so the delete runs with an id-less entry present; it is taken out again afterwards.
			var withoutId = new ChatMessage { Agency = 1, Message = "Not sent yet" + run, Received = DateTime.Now };
			chat.GetAllChatMessages().Insert(0, withoutId);
			var deleted = await chat.DeleteChatMessages(new List<IChatMessage> { first });
			Assert.Equal(new[] { first.MessageId }, deleted.Result);
			Assert.DoesNotContain(chat.GetAllChatMessages(), m => m.MessageId == first.MessageId);
			chat.GetAllChatMessages().Remove(withoutId);
			Assert.DoesNotContain((await cyvatia.GetChatHistory(1)).Result, m => m.MessageId == first.MessageId);
		}

		[Fact]
		public async Task NewAssignmentReachesTheOtherDevice()
		{
			Container program = await Models.Program();
			var changes = new BlockingCollection<IMembership>();
			program.GetInstance<INotificationCenter>().DeviceAssignmentChangeEvent += (s, e) => changes.Add(e.Membership);

			Assert.True(await Models.Peer(Models.Code102).GetInstance<ICyvatiaModel>().CreateNewOverrideAssignments(1, "Rehab sector", new List<int> { 102 }, true));
			IAgency agency = program.GetInstance<IAgencyModel>().GetAgency(1);
			// Waits for the change event for device 102 whose assignment id matches the new "Rehab
			// sector" assignment in the program's copy of agency 1.
			IMembership moved = Models.Next(changes, m => m.Device == 102 && agency.Assignments.Any(a => a.Id == m.Assignment && a.Title == "Rehab sector"));
			Assert.True(moved.AssignmentOverride);
		}

		[Fact]
		public async Task MarkersComeBackFromTheirBoxOnly()
		{
			Container program = await Models.Program();
			var cyvatia = program.GetInstance<ICyvatiaModel>();
			var saved = await cyvatia.SaveLocation(new MarkerLocation { Agency = 1, Name = "Tender staging", Latitude = 45.5312f, Longitude = -122.6523f, Icon_Filename = "pin-accessory", Icon_Color = "blue" });
			Assert.True(saved.Success);

			// The two centres are roughly 2 km apart; with radius 500, each search must return
			// only the marker near its own centre.
			var near = await cyvatia.GetLocations(45.5310, -122.6520, 500);
			Assert.Contains(near.Result, l => l.Name == "Tender staging" && l.Icon_Color == "blue");
			Assert.DoesNotContain(near.Result, l => l.Name == "Hydrant 1");
			var elsewhere = await cyvatia.GetLocations(45.5240, -122.6750, 500);
			Assert.Contains(elsewhere.Result, l => l.Name == "Hydrant 1" && l.Resources.Any(r => r.Id == 301));
			Assert.DoesNotContain(elsewhere.Result, l => l.Name == "Tender staging");
		}

		[Fact]
		public async Task ResourceDownloadsWithProgress()
		{
			Container program = await Models.Program();
			var progress = new List<double>();
			var download = await program.GetInstance<ICyvatiaModel>().GetResource(301, "hydrant map.txt", p => { progress.Add(p); return Task.CompletedTask; });
			Assert.True(download.Success);
			// The last progress report must be 100, so progress is reported in percent.
			Assert.Equal(100, progress.Last());
			// On success, Message carries the path of the saved file.
			Assert.EndsWith(Path.Combine("Cyvatia", "Resources", "hydrant map.txt"), download.Message);
			Assert.StartsWith("Hydrant 1: NW 5th and Oak", File.ReadAllText(download.Message));
			// An unknown resource id gives a failed result instead of throwing.
			Assert.False((await program.GetInstance<ICyvatiaModel>().GetResource(399, "missing.txt")).Success);
		}

		[Fact]
		public async Task PagegroupAndShiftChangesAreKept()
		{
			Container program = await Models.Program();
			var cyvatia = program.GetInstance<ICyvatiaModel>();
			Assert.True((await cyvatia.SetPagegroup(1, 12, false)).Success);
			Assert.True(await cyvatia.SetShift(1, "night"));
			Assert.True((await cyvatia.GetPagegroups(1)).Success);
			try
			{
				// Reads agency 1 back through IApiAccess instead of the model, so the check is
				// made on what was stored.
				var kept = await program.GetInstance<IApiAccess>().GetAgencyDataById(Models.Code101, 1);
				Assert.False(kept.Result.Pagegroups.Single(p => p.Id == 12).Member);
				// Pagegroup 11 was not touched and must still show membership.
				Assert.True(kept.Result.Pagegroups.Single(p => p.Id == 11).Member);
				Assert.Equal("night", kept.Result.Shift);
			}
			finally
			{
				// Restores membership and shift so other tests see the starting values.
				await cyvatia.SetPagegroup(1, 12, true);
				await cyvatia.SetShift(1, "day");
			}
		}

		[Fact]
		public async Task MapsFindTheNearestAddressAndDirections()
		{
			var near = await BingMapsApiAccess.GetLocationInfo("key", new CyvatiaCoordinate(45.5250f, -122.6740f, 10));
			Assert.Equal("1 NW 5th Ave", near.AddressLine);
			Assert.Equal("Portland", near.City);
			Assert.Equal("97209", near.PostalCode);

			var steps = await BingMapsApiAccess.GetDirectionsFromBing("key", new CyvatiaCoordinate(45.50f, -122.70f, 10), new CyvatiaCoordinate(45.52f, -122.65f, 10), RouteOptimizationPreference.Time, true);
			Assert.Equal(3, steps.Count);
			Assert.StartsWith("Head north for 2.2 km", steps[0]);
			Assert.StartsWith("Turn right and head east", steps[1]);
		}

		[Fact]
		public async Task LoggingOutIsReportedToAnalytics()
		{
			Assert.True(await Models.Peer("103-mn56pq").GetInstance<ICyvatiaModel>().LogOut());
			// The analytics event may arrive later, so the test polls the events endpoint for up
			// to 10 seconds for a logout_client event with distinct_id 103.
			Assert.True(SpinWait.SpinUntil(() =>
			{
				var events = JArray.Parse(new WebClient().DownloadString("http://127.0.0.1:8765/events"));
				return events.Any(e => (string)e["event"] == "logout_client" && (string)e["properties"]["distinct_id"] == "103");
			}, 10000));
		}
	}
}
