/*
 * Produces a list of text driving directions from the unit's current position to an alert's
 * coordinate, or explanatory messages when either point is missing. Configure stores the alert and
 * then schedules UpdateDirections on the UI thread through the dispatch helper without waiting for
 * it, so DirectionsList fills in later. The route request uses a service token read from
 * configuration in the constructor. CloseCommand reports closing through the ViewClosed callback.
 */
using MiteRia.Access;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Util.Configuration;
using Util.MVVM;
using Util.StatusResponse;

namespace Cyvatia.Controls.ViewModels
{
    /// <summary>
    /// ViewModel used for the DirectionsControl XAML
    /// </summary>
    public class DirectionsControlViewModel : ViewModelBase, IDirectionsControlViewModel
    {
        public DirectionsControlViewModel(IDeviceSettingsModel deviceSettingsModel, Util.Dispatcher.IDispatchHelper dispatchHelper, IPositionModel positionModel, ITranslationModel translationModel)
            : base(translationModel)
        {
            _dispatchHelper = dispatchHelper;

            _positionModel = positionModel;

            // The token is read once here and passed to every directions request.
            _credentials = (string)ConfigSettings.Instance["TabletMapServiceToken"];
        }

        #region Members

        string _credentials = "";
        private Util.Dispatcher.IDispatchHelper _dispatchHelper;
        private MiteRia.Model.Interface.IPositionModel _positionModel;
        private List<string> _directions;
        private IAlert _alert;
        private RelayCommand _closeCommand;
        private EventHandler<A91EventArgs> _viewClosed;

        /// <summary>
        /// Gets the current alert
        /// </summary>
        public IAlert Alert
        {
            get
            {
                return _alert;
            }

            set
            {
                _alert = value;
                OnPropertyChanged("Alert");
                OnPropertyChanged("AlertMarker");
            }
        }

        /// <summary>
        /// Gets or sets the directions list
        /// </summary>
        public List<string> DirectionsList
        {
            get
            {
                return _directions;
            }

            set
            {
                _directions = value;
                OnPropertyChanged("DirectionsList");
            }
        }

        /// <summary>
        /// Try to gather the driving directions for the current alert.
        /// </summary>
        public async Task UpdateDirections()
        {
            // If the position lookup fails, an empty coordinate is used instead, and its validity
            // check decides which message is shown.
            var posResponse = _positionModel.GetCurrentCoordinates();
            ICyvatiaCoordinate curPosition = (posResponse.Success) ? posResponse.Result : new CyvatiaCoordinate();

            // ensure directions should be made for this alert and an Origin/Destination are available
            if (Alert.Coordinate.IsValid())
            {
                // if directions need to be made for this alert and the unit's current position is available
                if (curPosition.IsValid())
                {
                    // The request runs from the current position to the alert coordinate, with
                    // time as the optimization preference; the awaited result replaces
                    // DirectionsList.
                    DirectionsList = await BingMapsApiAccess.GetDirectionsFromBing(_credentials, curPosition, Alert.Coordinate, RouteOptimizationPreference.Time, false);
                }
                // this unit's current position is not available
                else
                {
                    DirectionsList = new List<string>();
                    DirectionsList.Add(TM["NO_POSITION_FOUND"]);
                }
            }
            else
            {
                // With no alert coordinates, this message always comes first, followed by the
                // missing-position message when the unit position is also invalid.
                DirectionsList = new List<string>();
                DirectionsList.Add(TM["NO_ALERT_COORDINATES_FOUND"]);

                // if unit's current position is not available
                if (!curPosition.IsValid())
                {
                    DirectionsList.Add(TM["NO_POSITION_FOUND"]);
                }
            }
        }

        public EventHandler<A91EventArgs> ViewClosed
        {
            get
            {
                return _viewClosed;
            }
            set
            {
                _viewClosed = value;
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(CloseCommand_Execute);
                }

                return _closeCommand;
            }
        }

        private void CloseCommand_Execute(object param)
        {
            // Raised with empty event args, and only when a handler is attached.
            if(ViewClosed != null)
            {
                ViewClosed(this, new A91EventArgs());
            }
        }
        #endregion

        #region Methods

        public void Configure(IAlert alert)
        {
            if (alert == null)
            {
                throw new ArgumentNullException("alert");
            }

            // Alert must be set before the dispatch, because UpdateDirections reads
            // Alert.Coordinate.
            Alert = alert;

            // Configure returns as soon as the work is handed to the UI thread, so callers should
            // watch for DirectionsList changes rather than expect results on return.
            _dispatchHelper.DispatchUIThread(async () =>
            {
                await UpdateDirections();
            });
        }

        #endregion
    }
}
