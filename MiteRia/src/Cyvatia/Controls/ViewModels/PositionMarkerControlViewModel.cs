/*
 * Tracks the position shown by the map's position marker and sizes its accuracy circle. The
 * constructor subscribes to the notification center's GPS updates, each non-null update replaces
 * Coordinate, and OnDispose removes that subscription. The circle's pixel diameter is the
 * coordinate's Accuracy divided by MetersPerPixel and is recomputed when either value changes. The
 * circle stays collapsed until a diameter has been set once.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Notifications.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Windows;

namespace Cyvatia.Controls.ViewModels
{
    /// <summary>
    /// ViewModel for marker control.
    /// </summary>
    public class PositionMarkerControlViewModel : Util.MVVM.ViewModelBase, IPositionMarkerControlViewModel
    {
        private IPositionModel _positionModel;
        private INotificationCenter _notificationCenter;
        private ICyvatiaCoordinate _coordinate;
        private double _diameter = 20;
        private double _accuracyDiameter = 0;
        /// <summary>
        /// Once any accuracy diameter has been set this stays true, and the circle is never
        /// collapsed again.
        /// </summary>
        private bool _accuracySet = false;

        private double _metersPerPixel;
        public double MetersPerPixel
        {
            get
            {
                return _metersPerPixel;
            }
            set
            {
                _metersPerPixel = value;
                // Recomputes the circle for the new scale. For example, an Accuracy of 30 at 2
                // meters per pixel gives a diameter of 15.
                AccuracyDiameter = (float)Coordinate.Accuracy / _metersPerPixel;
                OnPropertyChanged("MetersPerPixel");
            }
        }

        public double Diameter
        {
            get
            {
                return _diameter;
            }
            set
            {
                _diameter = value;
                OnPropertyChanged("Diameter");
                OnPropertyChanged("Margin");
            }
        }
        /// <summary>
        /// The negative of half the diameter, so a diameter of 15 gives "-7.5".
        /// </summary>
        public string AccuracyMargin
        {
            get
            {
                return "-" + (AccuracyDiameter / 2).ToString();
            }
        }
        public double AccuracyDiameter
        {
            get
            {
                return _accuracyDiameter;
            }
            set
            {
                _accuracyDiameter = value;
                _accuracySet = true;
                OnPropertyChanged("AccuracyDiameter");
                OnPropertyChanged("AccuracyMargin");
                OnPropertyChanged("AccuracyVisible");
            }
        }
        public Visibility AccuracyVisible
        {
            get
            {
                if (_accuracySet == true)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public string Margin
        {
            get
            {
                // The negative of the full diameter, so the default diameter of 20 gives "-20".
                return "-" + Diameter;
            }
        }

        public ICyvatiaCoordinate Coordinate
        {
            get
            {
                // Created on first read, so MetersPerPixel can read Accuracy before any coordinate
                // has been configured.
                if (_coordinate == null)             
                {
                    _coordinate = new CyvatiaCoordinate();
                }
                return _coordinate;
            }
            set
            {
                _coordinate = value;
                OnPropertyChanged("Coordinate");
                // The circle is recomputed only once a positive scale is known, so a new
                // coordinate never divides by a zero scale.
                if (_metersPerPixel > 0)
                {
                    AccuracyDiameter = (float)Coordinate.Accuracy / _metersPerPixel;
                }
            }
        }

        public PositionMarkerControlViewModel(IPositionModel positionModel, INotificationCenter notificationCenter, ITranslationModel translationModel) : base(translationModel)
        {
            _positionModel = positionModel;
            _notificationCenter = notificationCenter;

            _notificationCenter.GpsPositionUpdateEvent += HandlePositionChange;
        }
        
        /// <summary>
        /// A null coordinate throws. Later GPS updates replace whatever is configured here.
        /// </summary>
        public void Configure(ICyvatiaCoordinate coordinate)
        {
            if (coordinate == null)
            {
                throw new ArgumentNullException("coordinate");
            }

            Coordinate = coordinate;
        }


        private void HandlePositionChange(object sender, A91EventArgs e)
        {
            // Updates without a coordinate are ignored, and the last known position is kept.
            if (e.Coordinate != null)
            {
                Coordinate = e.Coordinate;
            }
        }


        protected override void OnDispose()
        {
            base.OnDispose();

            // Removing the handler stops the notification center from calling this view model
            // after disposal and from keeping a reference to it.
            _notificationCenter.GpsPositionUpdateEvent -= HandlePositionChange;
        }
    }
}
