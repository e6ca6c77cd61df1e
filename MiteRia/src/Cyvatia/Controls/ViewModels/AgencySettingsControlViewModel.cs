/*
 * Backs the agency settings window, where every agency is put into edit mode as soon as the view
 * model is built. Pagegroup membership is sent to the server the moment its checkbox changes, and
 * it is flipped back if the server refuses. Shift, sound and chat notification mode wait for
 * Apply, which sends only the edited ones per agency and commits the edit when the server accepted
 * all of them. Ringtone and override-silent are stored through the device settings model at every
 * apply. SavingInProgress is raised around each save, and disposing cancels whatever edit is still
 * open, so unapplied changes are dropped.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRia.Abstractions;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Logger;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class AgencySettingsControlViewModel : ViewModelBase, IAgencySettingsControlViewModel
    {
        #region Private Variables

        private ICyvatiaModel _cyvatiaModel;
        private IAlertModel _alertModel;
        private IDeviceSettingsModel _deviceSettingsModel;
        private IRingtonePlayer _ringtonePlayer;

        private ObservableCollection<IAgency> _agencies;
        private IDevice _currentDevice;
        /// <summary>
        /// True while a server save is running; the view sees it through SavingInProgress.
        /// </summary>
        private bool _savingInProgress;

        private RelayCommand _pagegroupCheckboxCommand;
        private RelayCommand _applyCommand;
        private RelayCommand _clearAlertsCommand;
        private RelayCommand _playCommand;

        #endregion

        #region Constructors

        public AgencySettingsControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, IAlertModel alertModel, IDeviceModel deviceModel, IDeviceSettingsModel deviceSettingsModel, IRingtonePlayer ringtonePlayer, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _alertModel = alertModel;
            _deviceSettingsModel = deviceSettingsModel;
            _ringtonePlayer = ringtonePlayer;

            CurrentDevice = deviceModel.GetCurrentDevice();
            // The setter also raises DutyStatusEnabled, which is computed from this list.
            Agencies = agencyModel.GetAgencies();
            // The settings are edited on the agencies themselves until they are applied or the window is closed.
            foreach (IAgency agency in Agencies)
            {
                agency.BeginEdit();
            }
        }

        #endregion

        #region Interface Requirements

        public ObservableCollection<IAgency> Agencies
        {
            get { return _agencies; }
            set
            {
                _agencies = value;
                OnPropertyChanged("Agencies");
                OnPropertyChanged("DutyStatusEnabled");
            }
        }

        public IDevice CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                _currentDevice = value;
                OnPropertyChanged("CurrentDevice");
            }
        }

        public bool SavingInProgress
        {
            get { return _savingInProgress; }
            set
            {
                _savingInProgress = value;
                OnPropertyChanged("SavingInProgress");
            }
        }

        // The sounds the ringtone player knows: the alert sound, the chat bells and silence.
        public List<string> Ringtones
        {
            get { return new List<string> { "alert", "bell", "alertbell", "silent" }; }
        }

        public bool DutyStatusEnabled
        {
            // True while at least one agency has Lock_Shift off; an empty list gives false.
            get { return Agencies.Any(x => !x.Lock_Shift); }
        }

        public List<string> DutyStatusOptions
        {
            get { return new List<string> { "day", "night" }; }
        }

        public RelayCommand PagegroupCheckboxCommand
        {
            get
            {
                if (_pagegroupCheckboxCommand == null)
                {
                    // The command is created on first read and reused, so bindings always see the
                    // same instance.
                    _pagegroupCheckboxCommand = new RelayCommand((param) => PagegroupCheckboxCommand_Execute(param));
                }

                return _pagegroupCheckboxCommand;
            }
        }

        // The checkbox has already changed Member; the change is kept on the server at once.
        private async void PagegroupCheckboxCommand_Execute(object param)
        {
            var pagegroup = param as IPagegroup;
            // The agency is found by which one lists this pagegroup. If none does, nothing is sent
            // and SavingInProgress is left untouched.
            IAgency agency = Agencies.FirstOrDefault(x => x.Pagegroups != null && x.Pagegroups.Contains(pagegroup));
            if (agency != null)
            {
                SavingInProgress = true;
                var response = await _cyvatiaModel.SetPagegroup(agency.Id, pagegroup.Id, pagegroup.Member);
                if (!response.Success)
                {
                    A91Logger.WriteLine(response.Message);
                    // The server refused, so Member is flipped back to the value it held before
                    // the click.
                    pagegroup.Member = !pagegroup.Member;
                }
                SavingInProgress = false;
            }
        }

        public RelayCommand ApplyCommand
        {
            get
            {
                if (_applyCommand == null)
                {
                    _applyCommand = new RelayCommand((param) => ApplyCommand_Execute(param));
                }

                return _applyCommand;
            }
        }

        /// <summary>
        /// This is async void, so the command returns before the saves finish; SavingInProgress
        /// tells the view when they are done.
        /// </summary>
        private async void ApplyCommand_Execute(object param)
        {
            SavingInProgress = true;
            // ToList copies the list, so the loop is not disturbed if Agencies changes during an
            // await. Agencies are saved one after another, not in parallel.
            foreach (IAgency agency in Agencies.ToList())
            {
                await ApplyChanges(agency);
            }
            SavingInProgress = false;
        }

        public RelayCommand ClearAlertsCommand
        {
            get
            {
                if (_clearAlertsCommand == null)
                {
                    _clearAlertsCommand = new RelayCommand((param) => ClearAlertsCommand_Execute(param));
                }

                return _clearAlertsCommand;
            }
        }

        private void ClearAlertsCommand_Execute(object param)
        {
            // Only an agency parameter is acted on; anything else is ignored.
            if (param is IAgency)
            {
                _alertModel.DeleteAlertsForAgency(((IAgency)param).Id);
            }
        }

        public RelayCommand PlayCommand
        {
            get
            {
                if (_playCommand == null)
                {
                    _playCommand = new RelayCommand((param) => PlayCommand_Execute(param));
                }

                return _playCommand;
            }
        }

        private void PlayCommand_Execute(object param)
        {
            if (param is IAgency)
            {
                // Plays the agency's currently selected ringtone, even one not yet applied, and
                // passes its OverrideSilent value along.
                _ringtonePlayer.PlayRingtone(((IAgency)param).SelectedRingtone, ((IAgency)param).OverrideSilent);
            }
        }

        /// <summary>
        /// Applies a single agency with the same SavingInProgress bracketing that ApplyCommand
        /// uses.
        /// </summary>
        public async void AgencyApplyChanges(IAgency ag)
        {
            SavingInProgress = true;
            await ApplyChanges(ag);
            SavingInProgress = false;
        }

        /// <summary>
        /// Reverts every agency to its state at the last BeginEdit, which is either construction or
        /// the last fully kept apply.
        /// </summary>
        public void CancelEditModeOnAgencies()
        {
            foreach (IAgency agency in Agencies)
            {
                agency.CancelEdit();
            }
        }

        #endregion

        #region Private Methods

        // An edit that the server does not keep stays open, so that closing the window cancels it.
        private async Task ApplyChanges(IAgency ag)
        {
            bool kept = true;
            // Each server call runs only for a property the edit has touched. Because &= does not
            // short-circuit, a refused shift still lets sound and chat mode be sent, and kept ends
            // false if any call returned false.
            if (ag.EditedProperties.Contains("Shift"))
            {
                kept &= await _cyvatiaModel.SetShift(ag.Id, ag.Shift);
            }
            if (ag.EditedProperties.Contains("Sound"))
            {
                kept &= await _cyvatiaModel.SetSound(ag.Id, ag.Sound);
            }
            if (ag.EditedProperties.Contains("ChatNotificationMode"))
            {
                kept &= await _cyvatiaModel.SetChatNotificationMode(ag.ChatNotificationMode, ag.Id);
            }
            // Ringtone and override-silent are stored on every apply, whether they were edited or
            // not and whatever the server answered.
            _deviceSettingsModel.SetRingtone(ag.Id, ag.SelectedRingtone);
            _deviceSettingsModel.SetOverrideSilent(ag.Id, ag.OverrideSilent);
            if (!kept)
            {
                A91Logger.WriteLine("The server did not keep the settings of agency " + ag.Id);
                return;
            }
            // EndEdit commits the changes and BeginEdit opens a fresh edit, so a later cancel only
            // reverts to these applied values.
            ag.EndEdit();
            ag.BeginEdit();
        }

        #endregion

        #region Dispose Methods

        protected override void OnDispose()
        {
            // Edits that were not applied by now are rolled back before the base disposal runs.
            CancelEditModeOnAgencies();
            base.OnDispose();
        }

        #endregion
    }
}
