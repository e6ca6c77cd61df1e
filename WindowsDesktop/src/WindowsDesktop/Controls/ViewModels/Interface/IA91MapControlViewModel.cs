using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Extensions;
using Util.MVVM.Interface;

namespace WindowsDesktop.Controls.ViewModels.Interface
{
    public interface IA91MapControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Event fired when a location marker on the map is selected
        /// </summary>
        EventHandler<A91EventArgs> LocationMarkerSelected { get; set; }

        /// <summary>
        /// The agency whose devices are shown
        /// </summary>
        IAgency Agency { get; set; }

        /// <summary>
        /// The center of the map view
        /// </summary>
        ICyvatiaCoordinate Center { get; set; }

        /// <summary>
        /// The alert shown on the map
        /// </summary>
        IAlert Alert { get; set; }

        double ZoomLevel { get; set; }
        double ViewWidth { get; set; }
        double ViewHeight { get; set; }
        /// <summary>
        /// Has no setter, so bindings can only read it.
        /// </summary>
        double MetersPerPixel { get; }
        CyvatiaMapStyle MapStyle { get; set; }

        /// <summary>
        /// Observable so the view follows added and removed markers. The getters return the live
        /// collections.
        /// </summary>
        ObservableCollection<IDeviceMarkerControlViewModel> DeviceMarkers { get; }
        ObservableCollection<ILocationMarkerControlViewModel> LocationMarkers { get; }
        IPositionMarkerControlViewModel PositionMarker { get; }
        IA91MapContextMenuControlViewModel ContextMenu { get; }

        void LocationMarker_EditMarker(object sender, A91EventArgs e);
        /// <summary>
        /// Returns a Task, so unless it is awaited, the marker collections may still change after
        /// the call returns.
        /// </summary>
        Task UpdateMarkers();
    }
}
