/*
 * Declares a map marker view model for one device. Configure takes the device and an optional
 * agency id. The device's coordinate, the current alert, the response action text and the sizes
 * and margins of the marker, icon and text are exposed for layout. SetSampleMode is a separate
 * call that takes no arguments.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MiteRia.Data.Interface;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IDeviceMarkerControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IDevice device, int agency = -1);
        void SetSampleMode();

        // Properties
        int CurrentAlert { get; set; }
        string ResponseAction { get; set; }
        string AlertTitle { get; set; }
        Visibility Visible { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        string Margin { get; }
        /// <summary>
        /// Settable here, unlike the read-only Coordinate on the alert marker, so a device marker's
        /// position can be changed after Configure.
        /// </summary>
        ICyvatiaCoordinate Coordinate { get; set; }
        bool ShowIcon { get; }
        double IconWidth { get; }
        double IconHeight { get; }
        string IconMargin { get; }
        double TextWidth { get; }
        double TextHeight { get; }
        string TextMargin { get; }
        string DeviceText { get; }
        IDevice Device { get; set; }
        /// <summary>
        /// Also settable on its own; Configure's agency parameter defaults to -1 when it is left
        /// out.
        /// </summary>
        int AgencyId { get; set; }
    }
}
