/*
 * Contract for the logging window: a collection of log message events, checkboxes for app, XMPP
 * and GPS entries, read-only log text, and a copy command.
 */
using System.Collections.ObjectModel;
using Util.Logger;
using Util.MVVM;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
	public interface ILoggingViewModel : IViewModelBase
	{
        ObservableCollection<LogMessageEventArgs> LogMessageEvents { get; set; }
        bool AppInfoChecked { get; set; }
        bool XmppInfoChecked { get; set; }
        bool GpsInfoChecked { get; set; }
        string LogText { get; }
        RelayCommand CopyCommand { get; }
    }
}
