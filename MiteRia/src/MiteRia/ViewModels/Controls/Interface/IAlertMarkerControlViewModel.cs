/*
 * Declares a map marker view model for one alert, configured with that alert. It exposes the
 * alert's coordinate and the sizes and margins of the marker, its icon and its text, so the view
 * can place them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MiteRia.Data.Interface;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IAlertMarkerControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAlert alert);

        // Properties
        IAlert Alert { get; set; }
        ICyvatiaCoordinate Coordinate { get; }
        double Height { get; set; }
        double IconHeight { get; }
        double IconWidth { get; }
        /// <summary>
        /// Margins are strings, which WPF converts to Thickness when they are bound to a Margin.
        /// </summary>
        string IconMargin { get; }
        string Margin { get; }
        double TextHeight { get; }
        string TextMargin { get; }
        double TextWidth { get; }
        double Width { get; set; }
        Visibility Visible { get; set; }
    }
}
