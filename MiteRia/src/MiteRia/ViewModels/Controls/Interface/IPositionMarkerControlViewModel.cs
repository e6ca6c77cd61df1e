/*
 * Declares a view model for a position marker at a coordinate. It exposes the marker diameter, an
 * accuracy diameter, meters per pixel, and the margins and visibility the view uses to draw them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MiteRia.Data.Interface;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IPositionMarkerControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(ICyvatiaCoordinate coordinate);

        // Properties
        ICyvatiaCoordinate Coordinate { get; set; }
        double Diameter { get; set; }
        double AccuracyDiameter { get; set; }
        /// <summary>
        /// Settable, so the map scale can be supplied from outside.
        /// </summary>
        double MetersPerPixel { get; set; }
        string AccuracyMargin { get; }
        /// <summary>
        /// Getter only; the implementation decides whether the accuracy circle shows.
        /// </summary>
        Visibility AccuracyVisible { get; }
        string Margin { get; }
    }
}
