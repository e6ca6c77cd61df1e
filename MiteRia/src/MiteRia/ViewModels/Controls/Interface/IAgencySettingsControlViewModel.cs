/*
 * Declares the view model for agency settings: agencies, the current device, ringtones and duty
 * options for binding. It has four RelayCommands, for the pagegroup checkbox, apply, clearing
 * alerts and play. AgencyApplyChanges saves one agency and CancelEditModeOnAgencies leaves edit
 * mode, and SavingInProgress is settable.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface
{
    public interface IAgencySettingsControlViewModel : IViewModelBase
    {
        ObservableCollection<IAgency> Agencies { get; set; }
        IDevice CurrentDevice { get; set; }
        bool SavingInProgress { get; set; }
        List<string> Ringtones { get; }

        // Duty settings
        bool DutyStatusEnabled { get; }
        List<string> DutyStatusOptions { get; }

        RelayCommand PagegroupCheckboxCommand { get; }
        RelayCommand ApplyCommand { get; }
        RelayCommand ClearAlertsCommand { get; }
        RelayCommand PlayCommand { get; }

        void AgencyApplyChanges(IAgency ag);
        void CancelEditModeOnAgencies();

    }
}
