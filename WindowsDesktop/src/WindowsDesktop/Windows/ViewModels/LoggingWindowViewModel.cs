/*
 * Collects messages raised by A91Logger, shows them as filtered plain text for the window and the
 * clipboard, and appends each one to a log file. The constructor subscribes to the logger, opens
 * the file, writes an empty string to it, and then logs a header, which comes back through the
 * same handler. Each received message is moved to the UI thread, added to a collection capped at
 * 300 entries, written to disk, and followed by a LogText change notice. The three origin
 * checkboxes decide which messages appear in LogText and in the file. OnDispose removes the
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using MiteRia.Abstractions;
using MiteRia.Resources.Interface;
using Util.Dispatcher;
using Util.Logger;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
	public class LoggingWindowViewModel : ViewModelBase, ILoggingViewModel
	{
		private readonly IDispatchHelper _dispatchHelper;
		/// <summary>
		/// Split with a char array breaks on any one of these characters, so on Windows "\r\n" also
		/// yields an empty piece between '\r' and '\n'.
		/// </summary>
		private char[] _seperator = Environment.NewLine.ToArray();

		private string _logText = "";
		private ObservableCollection<LogMessageEventArgs> _logMessageEvents;
		public ObservableCollection<LogMessageEventArgs> LogMessageEvents
		{
			get { return _logMessageEvents; }
			set
			{
				_logMessageEvents = value;
				OnPropertyChanged("LogMessageEvents");
			}
		}

		public bool AppInfoChecked
		{
			get { return _appInfoChecked; }
			set
			{
				_appInfoChecked = value;
				OnPropertyChanged("AppInfoChecked");
				OnPropertyChanged("LogText");
			}
		}

		public bool XmppInfoChecked
		{
			get { return _xmppInfoChecked; }
			set
			{
				_xmppInfoChecked = value;
				OnPropertyChanged("XmppInfoChecked");
				OnPropertyChanged("LogText");
			}
		}

		public bool GpsInfoChecked
		{
			get { return _gpsInfoChecked; }
			set
			{
				_gpsInfoChecked = value;
				OnPropertyChanged("GpsInfoChecked");
				OnPropertyChanged("LogText");
			}
		}

		/// <summary>
		/// Rebuilt on every read from all stored events, so changing a checkbox refilters the whole
		/// history; events from an unchecked origin add an empty string.
		/// </summary>
		public string LogText
		{
			get
			{
				string returnValue = "";
				int lineCount = 0;

				for (int i = 0; i < LogMessageEvents.Count(); i++)
				{
					string s = ConvertLogEventToPlainText(LogMessageEvents[i]);
					lineCount += s.Split(_seperator).Length;
					returnValue += s;
				}

				return returnValue;
			}
		}

		/// <summary>
		/// Returns "" when the origin's checkbox is off or the origin is none of the three cases.
		/// For time "12:00" and origin Application, the prefix is "[12:00][APP]  " (14 characters),
		/// and continuation lines get 14 spaces so they line up under the first line's text.
		/// </summary>
		private string ConvertLogEventToPlainText(LogMessageEventArgs args)
		{
			string returnValue = "";
			bool shows = false;
			string section = "";

			switch (args.Origin)
			{
				case LogMessageOrigin.Application:
					if (AppInfoChecked)
					{
						shows = true;
						section = "[APP] ";
					}
					break;
				case LogMessageOrigin.Gps:
					if (GpsInfoChecked)
					{
						shows = true;
						section = "[GPS] ";
					}
					break;
				case LogMessageOrigin.Xmpp:
					if (XmppInfoChecked)
					{
						section = "[XMPP] ";
						shows = true;
					}
					break;
			}

			if (shows)
			{
				section = "[" + args.Time + "]" + section + " ";

				string indent = "";
				int c;
				for (c = 0; c < section.Length; c++)
				{
					indent += " ";
				}

				string[] parts = args.Message.Split(_seperator);
				bool firstLine = false;
				foreach (string part in parts)
				{
					// Empty pieces, such as blank lines or the gap inside "\r\n", are skipped, so
					// blank lines inside a message are dropped.
					if (!string.IsNullOrEmpty(part))
					{
						bool endsWithNewLine = false;
						int newLineIndex = part.LastIndexOf(Environment.NewLine);
						int lineFeedIndex = part.LastIndexOf("\n");
						if ((newLineIndex > -1 && newLineIndex == part.Length - Environment.NewLine.Length) ||
							(lineFeedIndex > -1 && lineFeedIndex == part.Length - "\n".Length))
						{
							endsWithNewLine = true;
						}

						if (!firstLine)
						{
							// Only the first non-empty piece gets the time and tag prefix; a
							// newline is added unless the piece already ends with one.
							returnValue += section + part + (endsWithNewLine ? "" : Environment.NewLine);
							firstLine = true;
						}
						else
						{
							returnValue += indent + part + (endsWithNewLine ? "" : Environment.NewLine);
						}
					}
				}
			}
			return returnValue;
		}

		private RelayCommand _copyCommand;
		public RelayCommand CopyCommand
		{
			get
			{
				if (_copyCommand == null)
				{
					_copyCommand = new RelayCommand(CopyCommand_Execute);
				}
				return _copyCommand;
			}
		}

		public void CopyCommand_Execute(object param)
		{
			// The file holds every event written since start-up, while LogText holds at most the
			// last 300 events, so the file is preferred when one exists.
			if (_loggingFile != null)
			{
				System.Windows.Clipboard.SetText(_loggingFile.Read());
			}
			else
			{
				System.Windows.Clipboard.SetText(LogText);
			}
		}

		bool _appInfoChecked = true;
		private bool _xmppInfoChecked = true;
		private bool _gpsInfoChecked = true;
		private IFile _loggingFile;

		/// <summary>
		/// The method is async void, so callers don't wait for the append to finish. Events from an
		/// unchecked origin append an empty string.
		/// </summary>
		private async void WriteLogToDisk(LogMessageEventArgs log)
		{
			if (_loggingFile != null)
			{
				string s = ConvertLogEventToPlainText(log);
				await _loggingFile.AppendAsync(s);
			}
		}

		public LoggingWindowViewModel(IFile file, IDispatchHelper dispatchHelper, ITranslationModel translationModel) : base(translationModel)
		{
			_dispatchHelper = dispatchHelper;
			LogMessageEvents = new ObservableCollection<LogMessageEventArgs>();
			// Subscribing before the header is logged lets the header arrive through
			// HandleLogMessageReceived like any other message.
			A91Logger.LogMessageReceived += HandleLogMessageReceived;

			//Truncate our logging file and add header
			_loggingFile = file;
			_loggingFile.Open("cyvatia.log");
			var task = _loggingFile.WriteAsync("");

			Version currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			string version = (((bool)Util.Configuration.ConfigSettings.Instance["Beta"]) ? "BETA - " : "") + currentVersion.ToString();

			string header = "\n###############################################################" +
								"\n# Begin Logging Cyvatia Debug Information" +
								"\n# Cyvatia for PC" +
								"\n# Version: " + version +
							  "\n###############################################################";



			A91Logger.WriteLine(header, LogMessageOrigin.Application);
		}

		public void HandleLogMessageReceived(object sender, LogMessageEventArgs e)
		{
			// Runs on the UI thread, so the bound collection and the change notice are both
			// updated there.
			_dispatchHelper.DispatchUIThread(
				() =>
				{
					LogMessageEvents.Add(e);
					// Drops the oldest entries first; the disk write below still receives every
					// event.
					while (LogMessageEvents.Count > 300)
					{
						LogMessageEvents.RemoveAt(0);
					}
					WriteLogToDisk(e);
					OnPropertyChanged("LogText");
				}, null);
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// After disposal, the logger no longer calls into this view model.
			A91Logger.LogMessageReceived -= HandleLogMessageReceived;
		}
	}
}
