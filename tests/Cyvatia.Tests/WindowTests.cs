/*
 * Exercises two desktop view models against the program container that Models.Program builds, with
 * no window on screen. The update test runs the download command under OrderedContext so the
 * download's completion events arrive in order on one thread, as they would from a dispatcher. It
 * records each change to a property whose name ends in "Visible", then checks the order of those
 * changes and the installer file written to the temp folder. The logging test writes tagged lines
 * through the static A91Logger and checks both the filtered LogText and the file behind LocalFile.
 * Until polls for conditions that are met on other threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Access;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using SimpleInjector;
using Util.Logger;
using WindowsDesktop.Windows.ViewModels;
using Xunit;

namespace Cyvatia.Tests
{
	// The view models of WindowsDesktop's windows that load without WPF: the update download and the debug log.
	public class WindowTests
	{
		/// <summary>
		/// Polls every 50 ms for up to ten seconds, then asserts the condition once more, so a
		/// timeout fails the test instead of returning quietly.
		/// </summary>
		private static async Task Until(Func<bool> done)
		{
			var end = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < end)
				await Task.Delay(50);
			Assert.True(done());
		}

		// Runs what is posted to it in order on one thread, as the WPF dispatcher runs the WebClient's events.
		private class OrderedContext : SynchronizationContext
		{
			private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
			/// <summary>
			/// GetConsumingEnumerable blocks while the queue is empty and yields actions in the
			/// order they were added, so posted callbacks run one at a time. The queue is never
			/// completed, so the background thread keeps waiting until the process ends.
			/// </summary>
			public OrderedContext() { new Thread(() => { foreach (Action action in _queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start(); }
			/// <summary>
			/// Only Post is overridden; Send keeps the base SynchronizationContext behaviour and
			/// runs the callback inline on the caller's thread.
			/// </summary>
			public override void Post(SendOrPostCallback callback, object state) { _queue.Add(() => callback(state)); }
		}

		[Fact]
		public async Task UpdateDownloadsTheOfferedInstallerFromItsUrl()
		{
			Container program = await Models.Program();
			IDesktopVersion offered = await program.GetInstance<ICyvatiaModel>().GetCurrentDesktopVersion();
			// The file name matches the one that the assertion on the file's first line expects.
			// Deleting it first means the later read can only see this run's download; File.Delete
			// does not throw when the file is absent.
			string installer = Path.Combine(Path.GetTempPath(), "Cyvatia_Installer_v" + offered.Version + ".msi");
			File.Delete(installer);

			var update = new UpdateAvailableWindowViewModel(offered, program.GetInstance<ITranslationModel>());
			var shown = new ConcurrentQueue<string>();
			// The value is read by reflection when the event fires, so the queue holds each panel
			// switch in the order it happened, e.g. "UpdateOptionVisible=False".
			update.PropertyChanged += (s, e) => { if (e.PropertyName.EndsWith("Visible")) shown.Enqueue(e.PropertyName + "=" + update.GetType().GetProperty(e.PropertyName).GetValue(update)); };
			Assert.True(update.UpdateOptionVisible);
			SynchronizationContext outer = SynchronizationContext.Current;
			// WebClient's event-based calls capture the current context when the operation starts,
			// so the outer context can be restored straight after Execute while the events still
			// go to OrderedContext.
			SynchronizationContext.SetSynchronizationContext(new OrderedContext());
			update.DownloadCommand.Execute(null);
			SynchronizationContext.SetSynchronizationContext(outer);

			await Until(() => update.InstallVisible);
			// The offer panel hides before the progress panel shows, and the progress panel hides
			// before the install panel shows.
			Assert.Equal(new[] { "UpdateOptionVisible=False", "DownloadingVisible=True", "DownloadingVisible=False", "InstallVisible=True" }, shown);
			Assert.Equal(100, update.ProgressValue);
			Assert.Equal(update.ProgressMaximum, update.ProgressValue);
			Assert.EndsWith(" KB/s", update.DownloadSpeedText);
			Assert.StartsWith("Cyvatia installer Cyvatia_Installer_v" + offered.Version + ".msi\n", File.ReadAllText(installer));
			// The size check makes a short body, such as an error page starting with other text,
			// fail along with the header check.
			Assert.True(new FileInfo(installer).Length > 200000);
			File.Delete(installer);
		}

		[Fact]
		public async Task LoggingWritesLinesAndFiltersThemByOrigin()
		{
			Container program = await Models.Program();
			var file = new LocalFile();
			var logging = new LoggingViewModel(file, new Stubs.DispatchHelper(), program.GetInstance<ITranslationModel>());
			try
			{
				// A91Logger is static and shared, so a fresh mark keeps lines from other tests or
				// earlier runs from satisfying these assertions.
				string mark = Guid.NewGuid().ToString("N");
				A91Logger.WriteLine("app " + mark, LogMessageOrigin.App);
				A91Logger.WriteLine("gps " + mark, LogMessageOrigin.GpsReceiver);
				A91Logger.WriteLine("xmpp " + mark, LogMessageOrigin.Xmpp);

				Assert.Contains("[APP]  app " + mark, logging.LogText);
				Assert.Contains("[GPS]  gps " + mark, logging.LogText);
				Assert.Contains("[XMPP]  xmpp " + mark, logging.LogText);

				// The GPS line has already been written and still disappears, so changing a filter
				// rebuilds LogText from the stored lines, not just from new ones.
				logging.GpsInfoChecked = false;
				Assert.Contains("app " + mark, logging.LogText);
				Assert.DoesNotContain("gps " + mark, logging.LogText);
				Assert.Contains("xmpp " + mark, logging.LogText);

				logging.XmppInfoChecked = false;
				logging.AppInfoChecked = false;
				// With all three filters off, a line written now must stay hidden too. Turning GPS
				// back on brings back only the earlier GPS line.
				A91Logger.WriteLine("hidden " + mark, LogMessageOrigin.Xmpp);
				Assert.DoesNotContain(mark, logging.LogText);
				logging.GpsInfoChecked = true;
				Assert.Contains("gps " + mark, logging.LogText);

				// The filters choose what the window shows; the file keeps every line.
				await Until(() => File.Exists(file.Filepath) && File.ReadAllText(file.Filepath).Contains("hidden " + mark));
				// The wait above polls because the file may get the lines after LogText shows
				// them.
				string written = File.ReadAllText(file.Filepath);
				Assert.Contains("[APP]  app " + mark, written);
				Assert.Contains("[GPS]  gps " + mark, written);
				Assert.Contains("[XMPP]  hidden " + mark, written);
			}
			finally
			{
				// Disposing in finally releases the view model even when an assertion above fails.
				logging.Dispose();
			}
		}
	}
}
