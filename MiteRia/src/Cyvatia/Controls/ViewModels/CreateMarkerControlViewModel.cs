/*
 * Drives the dialog that creates a new map marker or edits an existing one. Configure must run
 * first: it sets MarkerLocation (a new one when none is given) and begins its edit, chooses the
 * create or edit button, narrows Agencies to those allowed to create markers, and preselects an
 * agency, an icon and a default colour. The create command checks the name and agency, copies the
 * agency and icon onto the marker, and saves it through the model. Success commits the edit and
 * raises ControlClosed; failure shows the server message. Cancel rolls the edit back and raises
 * ControlClosed as well.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Logger;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class CreateMarkerControlViewModel : ViewModelBase, ICreateMarkerControlViewModel
    {
        #region Private Variables

        // Icon id (as the dispatch server keeps it), name, file name under Images/Markers/Markers/Location/.
        private static readonly List<Tuple<int, string, string>> _markerIcons = new List<Tuple<int, string, string>>
        {
            Tuple.Create(1, "Pin", "pin"),
            Tuple.Create(2, "Fire", "pin-fire"),
            Tuple.Create(3, "Hydrant", "pin-hydrant"),
            Tuple.Create(4, "Hazard", "pin-hazard"),
            Tuple.Create(5, "Accessory", "pin-accessory"),
        };
        /// <summary>
        /// NAPSG icons use ids from 101 upward and sit in their own list, so they can be offered or
        /// withheld as a group.
        /// </summary>
        private static readonly List<Tuple<int, string, string>> _napsgIcons = new List<Tuple<int, string, string>>
        {
            Tuple.Create(101, "Hydrant (NAPSG)", "napsg-hydrant"),
            Tuple.Create(102, "Hazardous materials (NAPSG)", "napsg-hazmat"),
            Tuple.Create(103, "Staging area (NAPSG)", "napsg-staging"),
        };

        private ICyvatiaModel _cyvatiaModel;
        private IAgencyModel _agencyModel;
        private IColorModel _colorModel;

        private ObservableCollection<IAgency> _agencies;
        private IAgency _currentAgency;
        private IMarkerLocation _markerLocation;
        private Tuple<int, string, string> _currentIcon;
        /// <summary>
        /// The create button shows by default; Configure switches it off for an existing marker.
        /// </summary>
        private bool _createMarkerButtonVisible = true;
        private bool _editMarkerButtonVisible;
        private bool _nameValid = true;
        private string _errorMessage = "";

        private RelayCommand _cancelCommand;
        private RelayCommand _createCommand;

        #endregion

        #region Constructors

        public CreateMarkerControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, IColorModel colorModel, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _agencyModel = agencyModel;
            _colorModel = colorModel;
        }

        #endregion

        #region Interface Requirements

        // The NAPSG icons are offered when the agency data enables them; allIcons gives every icon (to look one up).
        public static List<Tuple<int, string, string>> getMarkerIcons(ICyvatiaModel cyvatiaModel, bool allIcons)
        {
            if (allIcons || cyvatiaModel.GetNAPSGIconsEnabled())
            {
                // A fresh list is returned each time, so callers cannot change the static tables.
                // With NAPSG icons included, it holds the five pins followed by the three NAPSG
                // icons, eight in all.
                return _markerIcons.Concat(_napsgIcons).ToList();
            }
            return _markerIcons.ToList();
        }

        public EventHandler<A91EventArgs> ControlClosed { get; set; }

        public bool CreateMarkerButtonVisible
        {
            get { return _createMarkerButtonVisible; }
            set
            {
                _createMarkerButtonVisible = value;
                OnPropertyChanged("CreateMarkerButtonVisible");
            }
        }

        public bool EditMarkerButtonVisible
        {
            get { return _editMarkerButtonVisible; }
            set
            {
                _editMarkerButtonVisible = value;
                OnPropertyChanged("EditMarkerButtonVisible");
            }
        }

        public bool NameValid
        {
            get { return _nameValid; }
            set
            {
                _nameValid = value;
                OnPropertyChanged("NameValid");
                // NameValidStyle depends on NameValid, so its change is announced too.
                OnPropertyChanged("NameValidStyle");
            }
        }

        public string NameValidStyle
        {
            // Returns the key of the style the name box uses for the valid or invalid state.
            get { return NameValid ? "markerNameBox" : "markerNameBoxInvalid"; }
        }

        public ObservableCollection<IAgency> Agencies
        {
            get { return _agencies; }
            set
            {
                _agencies = value;
                OnPropertyChanged("Agencies");
                OnPropertyChanged("AgenciesComboBoxEnabled");
            }
        }

        public bool AgenciesComboBoxEnabled
        {
            // The agency choice is enabled only when there is more than one agency to pick from.
            get { return Agencies.Count > 1; }
        }

        public IAgency CurrentAgency
        {
            get { return _currentAgency; }
            set
            {
                _currentAgency = value;
                OnPropertyChanged("CurrentAgency");
            }
        }

        public bool ErrorMessageVisible
        {
            // Visible exactly when there is a non-empty error message.
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("ErrorMessageVisible");
            }
        }

        public IMarkerLocation MarkerLocation
        {
            get { return _markerLocation; }
            set
            {
                _markerLocation = value;
                OnPropertyChanged("MarkerLocation");
            }
        }

        public List<string> MarkerColors
        {
            // Colour names are lower-cased, which matches the lower-case default that Configure
            // sets.
            get { return _colorModel.ColorList.Select(x => x.ToLower()).ToList(); }
        }

        public List<Tuple<int, string, string>> MarkerIcons
        {
            // Returns only the icons currently offered, so NAPSG icons appear only when enabled.
            get { return getMarkerIcons(_cyvatiaModel, false); }
        }

        public Tuple<int, string, string> CurrentIcon
        {
            get { return _currentIcon; }
            set
            {
                _currentIcon = value;
                OnPropertyChanged("CurrentIcon");
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand((param) => CancelCommand_Execute(param));
                }

                return _cancelCommand;
            }
        }

        private void CancelCommand_Execute(object param)
        {
            // Reverts the marker to the values it had when Configure began the edit.
            MarkerLocation.CancelEdit();
            if (ControlClosed != null)
            {
                // The command parameter is passed on as Window in the event args.
                ControlClosed(this, new A91EventArgs { Window = param });
            }
        }

        public RelayCommand CreateCommand
        {
            get
            {
                if (_createCommand == null)
                {
                    _createCommand = new RelayCommand((param) => CreateCommand_Execute(param));
                }

                return _createCommand;
            }
        }

        private async void CreateCommand_Execute(object param)
        {
            // NameValid is set first, so the name box marks an empty or whitespace-only name as
            // invalid even when the agency check fails.
            NameValid = !string.IsNullOrWhiteSpace(MarkerLocation.Name);
            if (CurrentAgency == null)
            {
                // Without an agency nothing is saved; the message text is looked up through TM.
                ErrorMessage = TM["PLEASE_SELECT_AN_AGENCY"];
            }
            else if (NameValid)
            {
                // Only the icon's id (Item1) and file name (Item3) are stored on the marker; its
                // display name stays in the table.
                MarkerLocation.Agency = CurrentAgency.Id;
                MarkerLocation.Icon_Id = CurrentIcon.Item1;
                MarkerLocation.Icon_Filename = CurrentIcon.Item3;
                await SaveLocation(MarkerLocation);
            }
        }

        #endregion

        #region Exposed Methods

        public void Configure(IMarkerLocation newmarker = null)
        {
            MarkerLocation = newmarker ?? new MarkerLocation();
            MarkerLocation.BeginEdit();
            // An Id above zero marks an existing marker, which gets the edit button; 0 means a new
            // one.
            EditMarkerButtonVisible = MarkerLocation.Id > 0;
            CreateMarkerButtonVisible = !EditMarkerButtonVisible;
            // A new marker (Agency 0) may go to any agency with CreateMarkers. An existing marker
            // with Agency 7 leaves only agency 7 in the list, and only if that agency may create
            // markers.
            Agencies = new ObservableCollection<IAgency>(_agencyModel.GetAgencies().Where(x => x.CreateMarkers && (MarkerLocation.Agency == 0 || x.Id == MarkerLocation.Agency)));
            // Picks the first allowed agency. With none, CurrentAgency is null, and creating shows
            // the select-agency message.
            CurrentAgency = Agencies.FirstOrDefault();
            // The file name is looked up among all icons, so an existing marker keeps a NAPSG icon
            // even when NAPSG icons are not offered. No match falls back to the first offered
            // icon, the plain pin.
            CurrentIcon = getMarkerIcons(_cyvatiaModel, true).FirstOrDefault(x => x.Item3 == MarkerLocation.Icon_Filename) ?? MarkerIcons[0];
            // A marker without a colour starts as red.
            MarkerLocation.Icon_Color = MarkerLocation.Icon_Color ?? "red";
        }

        public async Task SaveLocation(IMarkerLocation location)
        {
            var response = await _cyvatiaModel.SaveLocation(location);
            if (response.Success)
            {
                // Commits the marker edit and closes the control, this time with no window in the
                // event args.
                location.EndEdit();
                if (ControlClosed != null)
                {
                    ControlClosed(this, new A91EventArgs());
                }
            }
            else
            {
                A91Logger.WriteLine(response.Message);
                // The server's message is shown in the dialog, which stays open for another try.
                ErrorMessage = response.Message;
            }
        }

        #endregion
    }
}
