/*
 * Draws the map on a plain canvas, converting coordinates to pixels with an equirectangular
 * approximation around the model's Center. It subscribes to the bound view model's property
 * changes and to both marker collections, and any change redraws everything. Resizing pushes the
 * canvas size into the model. A right click converts the pixel back to a coordinate and hands it
 * to the context menu, which then loads the nearest markers.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MiteRia.Data;
using MiteRia.Data.Interface;
using WindowsDesktop.Controls.ViewModels.Interface;

namespace WindowsDesktop.Controls
{
    /// <summary>
    /// Interaction logic for A91MapControl.xaml: draws the map's markers on a plain canvas from their coordinates.
    /// </summary>
    public partial class A91MapControl : UserControl
    {
        /// <summary>
        /// The model currently subscribed, kept so its handlers can be removed when DataContext
        /// changes.
        /// </summary>
        private IA91MapControlViewModel _model;

        public A91MapControl()
        {
            InitializeComponent();
            DataContextChanged += A91MapControl_DataContextChanged;
        }

        private void A91MapControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old model is unsubscribed first; otherwise its changes would keep redrawing this
            // control.
            if (_model != null)
            {
                _model.PropertyChanged -= Model_PropertyChanged;
                _model.DeviceMarkers.CollectionChanged -= Markers_CollectionChanged;
                _model.LocationMarkers.CollectionChanged -= Markers_CollectionChanged;
            }
            // Any DataContext that is not the map view model gives null, and Draw then leaves the
            // canvas empty.
            _model = DataContext as IA91MapControlViewModel;
            if (_model != null)
            {
                _model.PropertyChanged += Model_PropertyChanged;
                _model.DeviceMarkers.CollectionChanged += Markers_CollectionChanged;
                _model.LocationMarkers.CollectionChanged += Markers_CollectionChanged;
            }
            Draw();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Draw runs on the UI thread whichever thread raised the change, because canvas
            // children can only be changed there.
            Dispatcher.Invoke(Draw);
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.Invoke(Draw);
        }

        private void MapCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_model != null)
            {
                // The model receives the canvas size in pixels for its own use; the redraw below
                // uses ActualWidth and ActualHeight.
                _model.ViewWidth = e.NewSize.Width;
                _model.ViewHeight = e.NewSize.Height;
            }
            Draw();
        }

        private void MapCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_model == null || _model.Center == null)
            {
                return;
            }
            Point p = e.GetPosition(MapCanvas);
            // Inverse of Place: 111320 is meters per degree of latitude, and screen y grows
            // downward, so points below center give smaller latitudes.
            double latitude = (float)_model.Center.Latitude - (p.Y - MapCanvas.ActualHeight / 2) * _model.MetersPerPixel / 111320;
            // Longitude degrees shrink by cos(latitude): at latitude 60, 100 px at 10 m per pixel
            // is 1000 / (111320 × 0.5) ≈ 0.018 degrees.
            double longitude = (float)_model.Center.Longitude + (p.X - MapCanvas.ActualWidth / 2) * _model.MetersPerPixel / (111320 * Math.Cos((float)_model.Center.Latitude * Math.PI / 180));
            _model.ContextMenu.Coordinate = new CyvatiaCoordinate((float)latitude, (float)longitude, 0);
            // The task is not awaited, so the handler returns at once and the nearest markers fill
            // in when the lookup completes.
            var ignored = _model.ContextMenu.UpdateNearestMarkers();
        }

        private void Draw()
        {
            // Children are cleared before the null check, so losing the model or its Center blanks
            // the map.
            MapCanvas.Children.Clear();
            if (_model == null || _model.Center == null)
            {
                return;
            }

            foreach (var marker in _model.LocationMarkers)
            {
                Place(new LocationMarkerControl { DataContext = marker }, marker.Coordinate);
            }
            foreach (var marker in _model.DeviceMarkers)
            {
                Place(new DeviceMarkerControl { DataContext = marker }, marker.Coordinate);
            }
            if (_model.Alert != null)
            {
                Place(new TextBlock { Text = _model.Alert.Description }, _model.Alert.Coordinate);
            }
            // Added last, so the position marker sits above the other markers in the canvas's
            // drawing order.
            Place(new PositionMarkerControl { DataContext = _model.PositionMarker }, _model.PositionMarker.Coordinate);
        }

        /// <summary>
        /// Elements with no coordinate are skipped and never added.
        /// </summary>
        private void Place(UIElement element, ICyvatiaCoordinate coordinate)
        {
            if (coordinate == null)
            {
                return;
            }
            // Center maps to the canvas middle; for example, at latitude 0 and 10 m per pixel,
            // 0.001 degrees east gives 0.001 × 111320 / 10 ≈ 11.1 px right of center.
            double x = MapCanvas.ActualWidth / 2 + ((float)coordinate.Longitude - (float)_model.Center.Longitude) * 111320 * Math.Cos((float)_model.Center.Latitude * Math.PI / 180) / _model.MetersPerPixel;
            // North is up, so a larger latitude subtracts from y.
            double y = MapCanvas.ActualHeight / 2 - ((float)coordinate.Latitude - (float)_model.Center.Latitude) * 111320 / _model.MetersPerPixel;
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            MapCanvas.Children.Add(element);
        }
    }
}
