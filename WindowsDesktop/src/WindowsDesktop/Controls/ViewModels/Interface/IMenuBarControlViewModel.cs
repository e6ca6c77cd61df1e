/*
 * Contract for the menu bar view model. It exposes a command for each menu entry, plus delegate
 * properties that callers set to receive personnel and overview selections. It also holds the
 * update notice state, with its version text, button command, desktop version and a debug
 * visibility flag.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using Util.MVVM;
using Util.MVVM.Interface;

namespace WindowsDesktop.Controls.ViewModels.Interface
{
    public interface IMenuBarControlViewModel : IViewModelBase
    {
        EventHandler<A91EventArgs> PersonnelSelectedEvent { get; set; }
        EventHandler<A91EventArgs> OverviewSelectedEvent { get; set; }

        bool DebugVisible { get; set; }
        RelayCommand CreateAlertCommand { get; }
        RelayCommand SettingsCommand { get; }
        RelayCommand ExitCommand { get; }
        RelayCommand OverviewCommand { get; }
        RelayCommand PersonnelCommand { get; }
        RelayCommand DocumentationCommand { get; }
        RelayCommand ForumCommand { get; }
        RelayCommand CyvatiaCommand { get; }
        RelayCommand AboutCommand { get; }
        RelayCommand LoggingCommand { get; }

        bool UpdateAvailable { get; set; }
        string UpdateVersion { get; set; }
        RelayCommand UpdateButtonCommand { get; }

        IDesktopVersion DesktopVersion { get; set; }
    }
}
