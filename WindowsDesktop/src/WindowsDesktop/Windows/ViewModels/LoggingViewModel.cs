/*
 * Collects log messages raised by A91Logger into an in-memory list shown as filtered, prefixed
 * text, and appends each one unfiltered to a log file with size-based rotation. The constructor
 * subscribes to the logger event, opens the file asynchronously and then logs a header entry. Each
 * message is handled on the UI thread, where it is added to the list, the list is trimmed to 5000
 * entries, the message is written to disk and LogText change is raised. The three checkbox flags
 * filter only what LogText shows, not what reaches the file, and each flag change raises LogText
 * again.
 */
using MiteRia.Abstractions;
using MiteRia.Resources.Interface;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Util.Configuration;
using Util.Dispatcher;
using Util.Ioc;
using Util.Logger;
using Util.MVVM;
using WindowsDesktop.Windows.ViewModels.Interface;

namespace WindowsDesktop.Windows.ViewModels
{
    public class LoggingViewModel : ViewModelBase, ILoggingViewModel
    {
        private IDispatchHelper _dispatchHelper;

        /// <summary>
        /// Holds the individual characters of Environment.NewLine, so Split breaks on each
        /// character separately; where the newline is \r\n, a \r\n pair leaves an empty piece
        /// between the two characters.
        /// </summary>
        private char[] _seperator = Environment.NewLine.ToArray();
        private string _logText = "";
        private bool _appInfoChecked = true;
        private bool _xmppInfoChecked = true;
        private bool _gpsInfoChecked = true;

        public ObservableCollection<LogMessageEventArgs> LogMessageEvents
        {
            get
            {
                return _logMessageEvents;
            }
            set
            {
                _logMessageEvents = value;
                OnPropertyChanged("LogMessageEvents");
            }
        }
        private ObservableCollection<LogMessageEventArgs> _logMessageEvents;

        public bool AppInfoChecked
        {
            get
            {
                return _appInfoChecked;
            }
            set
            {
                _appInfoChecked = value;
                OnPropertyChanged("AppInfoChecked");
                OnPropertyChanged("LogText");
            }
        }

        public bool XmppInfoChecked
        {
            get
            {
                return _xmppInfoChecked;
            }
            set
            {
                _xmppInfoChecked = value;
                OnPropertyChanged("XmppInfoChecked");
                OnPropertyChanged("LogText");
            }
        }

        public bool GpsInfoChecked
        {
            get
            {
                return _gpsInfoChecked;
            }

            set
            {
                _gpsInfoChecked = value;
                OnPropertyChanged("GpsInfoChecked");
                OnPropertyChanged("LogText");
            }
        }

        public string LogText
        {
            get
            {
                string logText = "";

                int lineCount = 0;
                // The text is rebuilt from every stored event on each read, so a read costs time
                // in proportion to the list size, at most 5000 events.
                for (int i = 0; i < LogMessageEvents.Count(); i++)
                {
                    var currentLog = ConvertLogEventToPlainText(LogMessageEvents[i]);

                    lineCount += currentLog.Split(_seperator).Length;

                    logText += currentLog;
                }

                return logText;
            }
        }

        /// <summary>
        /// Formats one event for display or for the file: events from App, Gps or XmppConnection
        /// produce text only when unfiltered is true or their flag is set, and any other origin
        /// yields an empty string. The file writer passes unfiltered true, so the flags never
        /// affect the file.
        /// </summary>
        private string ConvertLogEventToPlainText(LogMessageEventArgs args, bool unfiltered = false)
        {
            string formattedLogString = "";

            bool append = false;
            string prefix = "";
            switch (args.Origin)
            {
                case LogMessageOrigin.App:
                    {
                        if (unfiltered || AppInfoChecked)
                        {
                            append = true;
                            prefix = "[APP] ";
                        }
                        break;
                    }
                case LogMessageOrigin.Gps:
                    {
                        if (unfiltered || GpsInfoChecked)
                        {
                            append = true;
                            prefix = "[GPS] ";
                        }
                        break;
                    }
                case LogMessageOrigin.XmppConnection:
                    {
                        if (unfiltered || XmppInfoChecked)
                        {
                            append = true;
                            prefix = "[XMPP] ";
                        }
                        break;
                    }
                default:
                    break;
            }

            if (append)
            {
                // Worked example: if Time prints as 10:01:02 and the origin is Gps, the prefix
                // becomes [10:01:02][GPS] followed by two spaces, because the origin prefix
                // already ends in a space before one more is added.
                prefix = "[" + args.Time.ToString() + "]" + prefix + " ";

                string tabbedSpaces = "";
                // A run of spaces as long as the prefix, so continuation lines of a multi-line
                // message line up under the first line's text.
                for (int i = 0; i < prefix.Length; i++)
                {
                    tabbedSpaces += " ";
                }

                // Splitting on each newline character leaves empty pieces that the loop below
                // skips, so blank lines inside a message are dropped.
                var logs = args.Message.Split(_seperator);
                bool firstTimePrint = false;

                foreach (string log in logs)
                {
                    if (!string.IsNullOrEmpty(log))
                    {
                        bool currentlyEOL = false;

                        var IndexOfNewLineReturn_Native = log.LastIndexOf(Environment.NewLine);
                        var IndexOfNewLineReturn_Escaped = log.LastIndexOf("\n");

                        if (IndexOfNewLineReturn_Native > -1 && IndexOfNewLineReturn_Native == log.Length - Environment.NewLine.Length ||
                            IndexOfNewLineReturn_Escaped > -1 && IndexOfNewLineReturn_Escaped == log.Length - "\n".Length)
                        {
                            currentlyEOL = true;
                        }

                        // Only the first non-empty piece gets the timestamped prefix, and later
                        // pieces get the padding instead; e.g. message a\r\nb gives the prefix
                        // plus a, a newline, the padding plus b, and a newline.
                        if (!firstTimePrint)
                        {
                            formattedLogString += prefix + log + (currentlyEOL ? "" : Environment.NewLine);
                            firstTimePrint = true;
                        }
                        else
                        {
                            formattedLogString += tabbedSpaces + log + (currentlyEOL ? "" : Environment.NewLine);
                        }
                    }
                }
            }
            return formattedLogString;
        }

        private RelayCommand _copyCommand;
        public RelayCommand CopyCommand
        {
            get
            {
                if (_copyCommand == null) _copyCommand = new RelayCommand(CopyCommand_Execute);

                return _copyCommand;
            }
        }

        /// <summary>
        /// Prefers the full file contents, which were written unfiltered, and falls back to the
        /// filtered LogText only when no file object was supplied. Any exception from reading or
        /// from the clipboard is swallowed, so the command never throws into the UI.
        /// </summary>
        public void CopyCommand_Execute(object param)
        {
            try
            {
                if (_loggingFile != null)
                {
                    Clipboard.SetText(_loggingFile.Read());
                }
                else
                {
                    Clipboard.SetText(LogText);
                }
            }
            catch (Exception)
            {

            }
        }

        IFile _loggingFile;

        /// <summary>
        /// Counts messages written to disk, and rotation is checked only when this count is a
        /// multiple of 100.
        /// </summary>
        long index;

        public LoggingViewModel(IFile file, IDispatchHelper dispatchHelper, ITranslationModel translationModel) : base(translationModel)
        {
            _dispatchHelper = dispatchHelper;

            LogMessageEvents = new ObservableCollection<LogMessageEventArgs>();
            A91Logger.LogMessageReceived += HandleLogMessageReceived;

            _loggingFile = file;
            // StartLogs is async void, so the constructor returns before the file has opened and
            // before the header is logged.
            StartLogs();
        }

        public async void StartLogs()
        {
            // The header is logged through A91Logger only after Open completes, so it comes back
            // through HandleLogMessageReceived like any other message and is written to the file
            // from there.
            await _loggingFile.Open("cyvatia.log");
            
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            String computedVersion = (bool)ConfigSettings.Instance["Beta"] ? "BETA - " + version.ToString() : version.ToString();

            A91Logger.WriteLine("\r\n###############################################################\r\n# Begin Logging Cyvatia Debug Information"
                        + "\r\n# Cyvatia for PC\r\n# Version: " + computedVersion
                        + "\r\n# logs: " + _loggingFile.Filepath
                        + "\r\n###############################################################", LogMessageOrigin.App);
        }

#pragma warning disable VSTHRD100
        /// <summary>
        /// Runs fire-and-forget from the UI-thread handler: the counter is incremented before the
        /// await, rotation is checked after the append finishes, and any error is discarded.
        /// </summary>
        private async void WriteLogToDisk(LogMessageEventArgs log)
        {
            try
            {
                if (_loggingFile != null)
                {
                    index++;

                    var newString = ConvertLogEventToPlainText(log, true);
                    await _loggingFile.AppendAsync(newString);

                    LogRotation(index);
                }
            }
            catch (Exception)
            {

            }
        }

        private async void LogRotation(long index)
        {
            try
            {
                // The size is checked only on every hundredth write; e.g. write 300 with Size
                // returning 2,500,000 rotates, while write 301 does not check.
                if (index % 100 == 0 && _loggingFile.Size() > 2000000)
                {
                    // Whole seconds since the Unix epoch in UTC, rounded, which becomes part of
                    // the copy's file name.
                    string timeStamp = Math.Round(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();

                    // The current file is copied out under the timestamped name and then emptied,
                    // so the open log restarts at zero length.
                    await _loggingFile.CopyAsync("cyvatia-" + timeStamp + ".log");
                    await _loggingFile.WriteAsync("");

                    // Rotated copies are matched by name and sorted as strings, which orders them
                    // by timestamp as long as the second counts have the same number of digits,
                    // making First the oldest.
                    var files = _loggingFile.GetFiles()
                        .Where(x => x.Contains(".log") && x.Contains("cyvatia-"))
                        .OrderBy(x => x)
                        .ToArray();

                    // One copy is deleted per rotation, so eleven copies are brought back to ten.
                    if (files.Length > 10)
                    {
                        await _loggingFile.DeleteAsync(files.First());
                    }
                }
            } 
            catch(Exception)
            {
                //No place to log this 
            }
        }

        public void HandleLogMessageReceived(object sender, LogMessageEventArgs e)
        {
            // Dispatches onto the UI thread, so the bound collection, the write counter and the
            // change notification are all handled there.
            _dispatchHelper.DispatchUIThread(() =>
            {
                LogMessageEvents.Add(e);

                // Drops the oldest entries first to keep at most 5000 in memory; the file keeps
                // everything written since the last rotation.
                while (LogMessageEvents.Count > 5000)
                {
                    LogMessageEvents.RemoveAt(0);
                }

                WriteLogToDisk(e);

                OnPropertyChanged("LogText");
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribes from the static event so the logger no longer calls into this instance
            // after disposal.
            A91Logger.LogMessageReceived -= HandleLogMessageReceived;
        }
    }
}
