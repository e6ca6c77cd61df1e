/*
 * Holds the latest coordinate and bearing for a device, raises update delegates to subscribers,
 * and reports the coordinate through the Cyvatia model when it is worth sending. Subclasses supply
 * CheckLocationCallback. GetCurrentCoordinates calls it whenever neither a known position nor a
 * default coordinate is in use. PostCoordinateUpdate always notifies subscribers first, then sends
 * a report only for a default coordinate or an accurate fix that has moved or gone stale.
 * UpdateDefaultCoordinate can replace the coordinate with a configured one and post it straight
 * away.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.MathHelpers;
using MiteRia.Model.Interface;
using Util.Configuration;
using Util.Dispatcher;
using Util.StatusResponse;
using System;
using System.Threading.Tasks;

namespace MiteRia.Model.Abstractions
{
    public abstract class PositionModelBase : IPositionModel
    {
        #region Public Events

        private EventHandler<A91EventArgs> _positionUpdateEvent;
        /// <summary>
        /// Exposed as a settable delegate property rather than an event, so subscribers attach by
        /// reassigning with +, and invoking it runs every combined handler in order.
        /// </summary>
        public EventHandler<A91EventArgs> PositionUpdateEvent
        {
            get
            {
                return _positionUpdateEvent;
            }
            set
            {
                _positionUpdateEvent = value;
            }
        }

        private EventHandler<A91EventArgs> _bearingUpdateEvent;
        public EventHandler<A91EventArgs> BearingUpdateEvent
        {
            get
            {
                return _bearingUpdateEvent;
            }
            set
            {
                _bearingUpdateEvent = value;
            }
        }

        #endregion

        #region Protected Members

        protected bool _killDispatcher;
        protected bool _knownPosition;
        protected ICyvatiaCoordinate _coordinate;
        protected float _bearing;
        /// <summary>
        /// Starts as an empty CyvatiaCoordinate from the constructor, so the first distance check
        /// in PostCoordinateUpdate always has something to compare against.
        /// </summary>
        protected ICyvatiaCoordinate _lastReportedCoordinate;
        protected float _lastReportedBearing;
        /// <summary>
        /// Left at DateTime.MinValue until the first successful report, so the first fix with
        /// accuracy of 100 or less always passes the five-minute rule.
        /// </summary>
        protected DateTime _reportTime;
        protected bool _usingDefaultCoordinates;
        protected ICyvatiaModel _cyvatiaModel;

        #endregion

        #region Public Constructor

        public PositionModelBase(ICyvatiaModel cyvatiaModel)
        {
            _killDispatcher = false;
            _knownPosition = false;
            _lastReportedCoordinate = new CyvatiaCoordinate();
            _cyvatiaModel = cyvatiaModel;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// The optional parameters let it be called bare, as GetCurrentCoordinates does, or wired
        /// as a (sender, e) callback.
        /// </summary>
        public abstract void CheckLocationCallback(object sender = null, object e = null);

        #endregion

        #region Public Methods

        public IStatusResponse<ICyvatiaCoordinate> GetCurrentCoordinates()
        {

            // Without a known position or a default, it starts a location check and returns the
            // current, possibly null, coordinate marked failed. The check's result only shows up
            // on a later call.
            if (!_knownPosition && !_usingDefaultCoordinates)
            {
                CheckLocationCallback();
                return new StatusResponse<ICyvatiaCoordinate>(_coordinate, false, "Failed");
            }
            else
            {
                // A null coordinate is replaced by an empty CyvatiaCoordinate, so a successful
                // response never carries null.
                return new StatusResponse<ICyvatiaCoordinate>(_coordinate != null ? _coordinate : new CyvatiaCoordinate(), true, "Success");
            }
        }

        public async Task SendGoogleAnalyticsEvent(string category, string action, string label)
        {
            await _cyvatiaModel.SendGoogleAnalyticsEvent(category, action, label);
        }

        public async void PostCoordinateUpdate()
        {
            SendGoogleAnalyticsEvent("gps_post", "post_update", "");
            // Subscribers get the coordinate even when it is null or will not be reported.
            if (PositionUpdateEvent != null)
            {
                PositionUpdateEvent(this, new A91EventArgs()
                {
                    Coordinate = _coordinate
                });
            }

            if (_coordinate != null)
            {
                // A default coordinate always reports. Otherwise accuracy must be 100 or less,
                // plus either a move of over 50 metric units or a last report older than five
                // minutes. For example, accuracy 80, moved 30, reported six minutes ago: it
                // reports. Accuracy 150 never reports.
                if (_usingDefaultCoordinates ||
                    (_coordinate.Accuracy <= 100 &&
                    (MiteRia.MathHelpers.CoordinateMath.Distance(_coordinate, _lastReportedCoordinate, "metric") > 50 ||
                    _reportTime < DateTime.UtcNow.Subtract(new System.TimeSpan(0, 5, 0)))))
                {
                    // The last-reported coordinate and time change only when the report succeeds,
                    // so a failed report is retried on the next qualifying update.
                    if (await _cyvatiaModel.ReportPosition(_coordinate))
                    {
                        SendGoogleAnalyticsEvent("gps_post", "post_update_reported", "");
                        _lastReportedCoordinate = _coordinate;
                        _reportTime = DateTime.UtcNow;
                    }
                }
            }
        }

        public void PostBearingUpdate()
        {
            // Fires only for a change of at least 1 and only when a subscriber exists. Without
            // subscribers, _lastReportedBearing stays put.
            if (BearingUpdateEvent != null && Math.Abs(_bearing - _lastReportedBearing) >= 1)
            {
                BearingUpdateEvent(this, new A91EventArgs()
                {
                    Bearing = _bearing
                });
                _lastReportedBearing = _bearing;
            }
        }

        public void UpdateDefaultCoordinate(bool useDefaultCoordinate, ICyvatiaCoordinate defaultCoordinate)
        {
            _usingDefaultCoordinates = useDefaultCoordinate;
            // Turning the default off only clears the flag. The last coordinate stays, and nothing
            // is posted.
            if (useDefaultCoordinate)
            {
                _coordinate = defaultCoordinate;
                PostCoordinateUpdate();
            }
        }
        #endregion
    }
}
