/*
 * Declares a map marker view model for a marker location. Configure is asynchronous and takes the
 * location. Selection runs through SelectedCommand, its can-execute check and SelectThisMarker,
 * and results go to the LocationSelected and EditMarkerSelected handlers. Sizes and margins are
 * exposed for the marker, icon, popout and resource image.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using MiteRia.Data.Interface;
using Util.MVVM;

namespace MiteRia.ViewModels.Controls.Interface {
    /// <summary>
    /// Extends no base interfaces, so change notification and disposal are not part of this
    /// contract.
    /// </summary>
    public interface ILocationMarkerControlViewModel {

        // Methods
        void SelectThisMarker();
        /// <summary>
        /// Its object parameter matches the shape of an ICommand.CanExecute argument.
        /// </summary>
        bool SelectedCommand_CanExecute(object param);
        /// <summary>
        /// Returns a Task, unlike the synchronous Configure on the other marker view models, so
        /// callers should await it.
        /// </summary>
        Task Configure(IMarkerLocation location);
        
        // Events
        EventHandler<Data.A91EventArgs> LocationSelected { get; set; }
        /// <summary>
        /// Data.A91EventArgs resolves through the enclosing MiteRia namespace to MiteRia.Data,
        /// since this file has no using for it.
        /// </summary>
        EventHandler<Data.A91EventArgs> EditMarkerSelected { get; set; }

        // Properties
        bool CanEditMarker { get; set; }
        RelayCommand SelectedCommand { get; }
        string PopoutText { get; }
        Visibility ResourceVisible { get; }
        Visibility Visible { get; set; }
        Visibility PopoutVisible { get; set; }
        double ResourceWidth { get; }
        double ResourceHeight { get; }
        string ResourceMargin { get; }
        double PopoutWidth { get; }
        double PopoutHeight { get; }
        string PopoutMargin { get; }
        double IconWidth { get; }
        double IconHeight { get; }
        string IconMargin { get; }
        double Width { get; set; }
        double Height { get; set; }
        string Margin { get; }
        /// <summary>
        /// A read-only WPF BitmapImage for the resource picture.
        /// </summary>
        BitmapImage ResourceSource { get; }
        ICyvatiaCoordinate Coordinate { get; set; }
        IMarkerLocation MarkerLocation { get; set; }
    }
}
