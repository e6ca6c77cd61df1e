/*
 * Checks MiteRia view models against the shared program container of device 101. Several tests
 * also use a separate peer container for device 102 that connects on its own. Each test configures
 * a view model and runs a command. It then waits for a closed signal, a saving flag or a pushed
 * event gathered in a BlockingCollection, and finally reads the server back. Server state is
 * shared across tests, so texts are made unique and changed agency settings are restored.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.ViewModels.Controls.Interface;
using SimpleInjector;
using Xunit;

namespace Cyvatia.Tests
{
	// The view models of MiteRia resolved from the program's container, driven through their commands as the views do.
	public class ViewModelTests
	{
		/// <summary>
		/// Appends six hex digits of a new GUID, so a search through pushes and stored data finds
		/// this run's item and not one left by an earlier run.
		/// </summary>
		private static string Run(string text)
		{
			return text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
		}

		[Fact]
		public async Task AlertCreatedInTheViewModelReachesTheOtherDevice()
		{
			Container program = await Models.Program();
			Container peer = Models.Peer(Models.Code102);
			var received = new BlockingCollection<IAlert>();
			// Subscribed before Connect, so no alert that arrives once the connection is up can be
			// missed.
			peer.GetInstance<INotificationCenter>().AlertReceivedEvent += (s, e) => received.Add(e.Alert);
			await peer.GetInstance<ICommunicationModel>().Connect();

			var closed = new ManualResetEventSlim();
			using (var vm = program.GetInstance<ICreateAlertControlViewModel>())
			{
				// ControlClosed signals that sending finished; if it never fires, ErrorMessage
				// becomes the failure text.
				vm.ControlClosed += (s, e) => closed.Set();
				vm.Configure();
				string description = Run("Brush fire");
				vm.Alert.Description = description;
				// Pagegroup 12 of the current agency is the only one selected.
				vm.CurrentAgency.Pagegroups.Single(p => p.Id == 12).Selected = true;
				vm.SendCommand.Execute(null);
				Assert.True(closed.Wait(10000), vm.ErrorMessage);
				Assert.Equal(1, Models.Next(received, a => a.Description == description).Agency);
			}
			peer.GetInstance<ICommunicationModel>().Disconnect();
		}

		[Fact]
		public async Task ReassignmentFromTheViewModelIsPushedToTheRoom()
		{
			Container program = await Models.Program();
			var changes = new BlockingCollection<IMembership>();
			program.GetInstance<INotificationCenter>().DeviceAssignmentChangeEvent += (s, e) => changes.Add(e.Membership);
			// This is the current assignment of device 102 in agency 1. A different one can then
			// be picked, so a real change is pushed.
			string current = program.GetInstance<IDeviceModel>().GetDevice(102).Memberships.Single(m => m.Agency == 1).Assignment;

			// Opening Personnel reloads the duty statuses; the device held there is handed on to the reassignment.
			A91EventArgs picked = null;
			using (var personnel = program.GetInstance<IAssignmentListControlViewModel>())
			{
				personnel.Configure(new ObservableCollection<IAgency> { program.GetInstance<IAgencyModel>().GetAgency(1) });
				Assert.True(await program.GetInstance<ICyvatiaModel>().UpdateDeviceDutyStatuses());
				IDeviceListControlViewModel list = personnel.AssignmentDevicesViewModels.Select(a => a.DeviceListViewModel).Single(l => l.Devices.Any(d => d.Id == 102));
				list.HoldCommand.Execute(list.Devices.Single(d => d.Id == 102));
				// Subscribed before the navigate command so the event it raises is captured;
				// picked outlives the disposed personnel view model.
				personnel.RequestToNavigateToReassignmentEvent += (s, e) => picked = e;
				personnel.NavigateToReassignmentCommand.Execute(null);
			}

			using (var vm = program.GetInstance<IReassignmentControlViewModel>())
			{
				vm.Configure(picked.Agency, picked.Devices);
				vm.CurrentAssignment = vm.Assignments.First(a => a.Id != "0" && a.Id != current);
				vm.AssignCommand.Execute(null);
				// Matches on the device and the new assignment id, passing over other membership
				// changes.
				Models.Next(changes, m => m.Device == 102 && m.Assignment == vm.CurrentAssignment.Id);
			}
		}

		[Fact]
		public async Task PersonnelRebuiltReleasesItsOldAssignmentViewModels()
		{
			Container program = await Models.Program();
			var center = program.GetInstance<INotificationCenter>();
			using (var personnel = program.GetInstance<IAssignmentListControlViewModel>())
			{
				personnel.Configure(new ObservableCollection<IAgency> { program.GetInstance<IAgencyModel>().GetAgency(1) });
				var old = personnel.AssignmentDevicesViewModels.Cast<object>().ToList();
				personnel.ClearDeviceSelection();
				// After the rebuild, no handler on DeviceDutyStatusChangeEvent may belong to a
				// view model from before, so the old ones must have unsubscribed.
				Assert.DoesNotContain(center.DeviceDutyStatusChangeEvent.GetInvocationList(), d => old.Contains(d.Target));
			}
		}

		[Fact]
		public async Task MarkerSavedFromTheViewModelComesBackFromGetLocations()
		{
			Container program = await Models.Program();
			var closed = new ManualResetEventSlim();
			string name = Run("Water tender");
			using (var vm = program.GetInstance<ICreateMarkerControlViewModel>())
			{
				vm.ControlClosed += (s, e) => closed.Set();
				vm.Configure(new MarkerLocation { Latitude = 45.6100f, Longitude = -122.5900f });
				// Every colour offered has its map image among the resources that the marker's converter loads.
				var images = new ResourceSet(typeof(MarkerLocation).Assembly.GetManifestResourceStream("MiteRiaNet4.g.resources")).Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
				Assert.All(vm.MarkerColors, c => Assert.Contains(program.GetInstance<IColorModel>().GetAssetPath(c, "location", "images/markers/markers/").ToLower(), images));
				vm.MarkerLocation.Name = name;
				// Icon tuples hold the id in Item1 and the name in Item3.
				vm.CurrentIcon = vm.MarkerIcons.Single(i => i.Item3 == "pin-hydrant");
				vm.CreateCommand.Execute(null);
				Assert.True(closed.Wait(10000), vm.ErrorMessage);
			}
			var near = await program.GetInstance<ICyvatiaModel>().GetLocations(45.6100, -122.5900, 500);
			// The test sets no icon id or colour directly, yet the stored marker must carry id 3
			// for the hydrant pin and the colour red.
			Assert.Contains(near.Result, l => l.Name == name && l.Agency == 1 && l.Icon_Id == 3 && l.Icon_Color == "red");
		}

		[Fact]
		public async Task MarkerWithANapsgIconKeepsItWhenEditedWithTheNapsgIconsOff()
		{
			Container program = await Models.Program();
			// Precondition: NAPSG icons are off for the program.
			Assert.False(program.GetInstance<ICyvatiaModel>().GetNAPSGIconsEnabled());
			using (var vm = program.GetInstance<ICreateMarkerControlViewModel>())
			{
				vm.Configure(new MarkerLocation { Id = 203, Agency = 1, Name = "Staging", Latitude = 45.5200f, Longitude = -122.6700f, Icon_Id = 103, Icon_Filename = "napsg-staging", Icon_Color = "green" });
				// The marker's own NAPSG icon id stays the current icon.
				Assert.Equal(103, vm.CurrentIcon.Item1);
			}
		}

		[Fact]
		public async Task AgencySettingsAppliedInTheViewModelAreKeptOnTheServer()
		{
			Container program = await Models.Program();
			var cyvatia = program.GetInstance<ICyvatiaModel>();
			try
			{
				var vm = program.GetInstance<IAgencySettingsControlViewModel>();
				IAgency agency = vm.Agencies.Single(a => a.Id == 1);
				agency.Shift = "night";
				agency.Sound = "bell";
				vm.ApplyCommand.Execute(null);
				// Execute returns before the save completes, so the test waits up to 10 s for
				// SavingInProgress to clear.
				Assert.True(SpinWait.SpinUntil(() => !vm.SavingInProgress, 10000));
				vm.CancelEditModeOnAgencies();
				// Read back from the server with device 101's code, not from the edited object.
				var kept = await program.GetInstance<IApiAccess>().GetAgencyDataById(Models.Code101, 1);
				Assert.Equal("night", kept.Result.Shift);
				Assert.Equal("bell", kept.Result.Sound);
			}
			finally
			{
				// Restores the agency's values, so later tests and runs start from day and
				// default.
				await cyvatia.SetShift(1, "day");
				await cyvatia.SetSound(1, "default");
			}
		}

		[Fact]
		public async Task AgencySettingsThatTheServerRefusesAreNotKept()
		{
			Container program = await Models.Program();
			var settings = program.GetInstance<IDeviceSettingsModel>();
			var vm = program.GetInstance<IAgencySettingsControlViewModel>();
			IAgency agency = vm.Agencies.Single(a => a.Id == 1);
			string shift = agency.Shift;
			try
			{
				// The server counts this device in agency 2 only, so it refuses the shift of agency 1.
				settings.SetDeviceCode("103-mn56pq");
				// Toggles the shift, so the edit always differs from the current value.
				agency.Shift = shift == "night" ? "day" : "night";
				vm.ApplyCommand.Execute(null);
				Assert.True(SpinWait.SpinUntil(() => !vm.SavingInProgress, 10000));
			}
			finally
			{
				// Restored before CancelEditModeOnAgencies, so the rest of the tests run as device
				// 101 again.
				settings.SetDeviceCode(Models.Code101);
			}
			vm.CancelEditModeOnAgencies();
			// The refused edit is rolled back to the shift held before.
			Assert.Equal(shift, agency.Shift);
		}

		[Fact]
		public async Task ChatMessageReachesAChatWindowWithoutChatAgencies()
		{
			// Device 102 on a second PC that has loaded no agency with chat: the chat window has no current agency.
			Container peer = Models.Peer(Models.Code102);
			await peer.GetInstance<ICommunicationModel>().Connect();
			var vm = peer.GetInstance<IAgencyChatControlViewModel>();
			Assert.Null(vm.CurrentAgency);
			var message = new ChatMessage { Agency = 1, Device = new Device { Id = 101 }, Message = "Engine 1: in service", MessageId = "4712" };
			// Raises the event directly with a null sender. The test passes if the chat view model
			// takes a message for agency 1 while it has no current agency, without throwing.
			peer.GetInstance<INotificationCenter>().ChatMessageReceivedEvent(null, new A91EventArgs { ChatMessage = message });
			peer.GetInstance<ICommunicationModel>().Disconnect();
		}
	}
}
