using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cyvatia.Controls.ViewModels;
using MiteRia.Abstractions;
using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model;
using MiteRia.Model.Interface;
using MiteRia.NavigationService.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls;
using MiteRia.ViewModels.Controls.Interface;
using SimpleInjector;
using Util.Configuration;
using Util.Dialog;
using Util.Dispatcher;
using Util.Extensions;
using Util.Ioc;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvatia.Tests
{
	// Joins the models of MiteRia as the program does, against the stand-ins of stubs/start.sh. The program's own device
	// (Ioc.Container) is 101, in agency 1; a second device runs in a container of its own and loads no cache.
	public static class Models
	{
		public const string Code101 = "101-ab12cd", Code102 = "102-xy34zw";

		/// <summary>
		/// Lazy caches the task, so the program starts once per test process and every test shares
		/// the same device 101. A failed start stays cached, and every later Program() gets the
		/// same faulted task.
		/// </summary>
		private static readonly Lazy<Task<Container>> _program = new Lazy<Task<Container>>(StartProgram);

		/// <summary>
		/// Runs before any member of Models is used, so it runs before StartProgram and before
		/// Peer.
		/// </summary>
		static Models()
		{
			// Points XDG_CONFIG_HOME at a directory that is new for each run, so configuration
			// written there is never read by a later run.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "cyvatia-tests-" + Guid.NewGuid().ToString("N")));
		}

		/// <summary>
		/// The startup components come first, then the UI services are replaced by singletons from
		/// Stubs. The view models use the default transient lifestyle, so each GetInstance gives a
		/// fresh one that the caller disposes.
		/// </summary>
		public static Container Register(Container container)
		{
			StartupModel.RegisterComponents(container);
			container.RegisterSingleton<IDispatchHelper, Stubs.DispatchHelper>();
			container.RegisterSingleton<IRingtonePlayer, Stubs.RingtonePlayer>();
			container.RegisterSingleton<INotification, Stubs.Notification>();
			container.RegisterSingleton<INavUtil, Stubs.NavUtil>();
			container.Register<IConfirmationDialog, Stubs.ConfirmationDialog>();
			container.Register<ICreateAlertControlViewModel, CreateAlertControlViewModel>();
			container.Register<IDeviceListControlViewModel, DeviceListControlViewModel>();
			container.Register<IAssignmentDevicesControlViewModel, AssignmentDevicesControlViewModel>();
			container.Register<IAssignmentListControlViewModel, AssignmentListControlViewModel>();
			container.Register<IReassignmentControlViewModel, ReassignmentControlViewModel>();
			container.Register<ICreateMarkerControlViewModel, CreateMarkerControlViewModel>();
			container.Register<IAgencySettingsControlViewModel, AgencySettingsControlViewModel>();
			container.Register<ILocationResourcesControlViewModel, LocationResourcesControlViewModel>();
			container.Register<IDirectionsControlViewModel, DirectionsControlViewModel>();
			container.Register<IAgencyChatControlViewModel, AgencyChatControlViewModel>();
			return container;
		}

		// Device 101 started as the program starts: cache loaded, device code registered, volatile data loaded, XMPP connected.
		public static Task<Container> Program()
		{
			return _program.Value;
		}

		private static async Task<Container> StartProgram()
		{
			Register(Ioc.Container);
			var loaded = new TaskCompletionSource<bool>();
			// SetResult, not TrySetResult: if the callback came a second time, it would throw.
			StartupModel.InitializeAllComponents(PlatformType.PC, typeof(Models).Assembly, "1.12.0.0", () => loaded.SetResult(true));
			await loaded.Task;
			Ioc.Container.GetInstance<INotificationCenter>();
			var settings = Ioc.Container.GetInstance<IDeviceSettingsModel>();
			var cyvatia = Ioc.Container.GetInstance<ICyvatiaModel>();
			settings.SetDeviceCode(Code101);
			var complete = new TaskCompletionSource<bool>();
			var connected = new TaskCompletionSource<bool>();
			// Subscribed before authorization starts, so a Connected status raised during it is
			// not missed. TrySetResult tolerates the status reaching Connected more than once.
			Ioc.Container.GetInstance<ICommunicationModel>().XmppConnectionStatusChanged += (s, e) =>
			{
				if (e.XmppConnectionStatus == XMPP.Data.ConnectionStatus.Connected)
					connected.TrySetResult(true);
			};
			Assert.True(await StartupModel.IsDeviceCodeAuthorized(
				async () =>
				{
					var registration = await cyvatia.Register("", settings.GetClientVersion());
					if (registration.Success)
						settings.SetUserId(registration.Result.User_Id);
					return registration.Success;
				},
				data =>
				{
					// Only a true "complete" finishes the wait. The cast throws if the entry is
					// missing or is not a bool.
					if ((bool)data["complete"])
						complete.TrySetResult(true);
					return Task.CompletedTask;
				}));
			// WhenAny returns the delay task when 20 s pass first, which fails the assert.
			Assert.True(await Task.WhenAny(complete.Task, Task.Delay(20000)) == complete.Task);
			Assert.True(await Task.WhenAny(connected.Task, Task.Delay(20000)) == connected.Task);
			// Right after logging in, the client sets its direct-message listener and joins the agency rooms.
			await Task.Delay(2000);
			return Ioc.Container;
		}

		// The next item that matches, passing over others (such as pushes of other tests); fails after 10 s.
		public static T Next<T>(BlockingCollection<T> items, Func<T, bool> match)
		{
			// The deadline is fixed once, and each take waits only for the time left. Items that
			// do not match are taken and dropped.
			var end = DateTime.UtcNow.AddSeconds(10);
			// Clamped to 0 because TryTake throws on a negative timeout other than -1. Past the
			// deadline, it only takes what is already queued.
			while (items.TryTake(out T item, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
			{
				if (match(item))
					return item;
			}
			throw new TimeoutException("Nothing that matches arrived");
		}

		// Another device, the way the program would run on a second PC whose cache holds its own device; it loads no
		// agencies, so it never writes the storage file that it would share with the program's device here.
		public static Container Peer(string deviceCode)
		{
			// A new container gets its own singletons, so nothing is shared with Ioc.Container.
			var container = Register(new Container());
			// The API key must be set before the first call through IApiAccess.
			container.GetInstance<IApiAccess>().SetApiKey((string)ConfigSettings.Instance["DesktopAPIKey"]);
			// Blocks until the translations have loaded.
			container.GetInstance<ITranslationModel>().Initialize().Wait();
			container.GetInstance<IDeviceSettingsModel>().SetDeviceCode(deviceCode);
			// Only a code whose part before the dash parses as an int adds a device. For example,
			// "102-xy34zw" gives device 102, while a null code adds none.
			if (int.TryParse(deviceCode?.GetDeviceId(), out int id))
				container.GetInstance<IDeviceModel>().UpsertDevice(new Device { Id = id });
			return container;
		}
	}
}
