using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.Extensions;
using Util.MVVM;
using Util.MVVM.Interface;

namespace WindowsDesktop.Controls.ViewModels.Interface
{
	/// <summary>
	/// The handlers below are settable delegate properties, not events. Assigning one replaces any
	/// previous handler instead of adding to it.
	/// </summary>
	public interface IA91MapContextMenuControlViewModel : IViewModelBase
	{
        /// <summary>
        /// Event fired when ZOOM_IN is clicked
        /// </summary>
		EventHandler<A91EventArgs> ZoomIn{get;set;}

        /// <summary>
        /// Event fired when ZOOM_OUT is clicked
        /// </summary>
        EventHandler<A91EventArgs> ZoomOut { get; set; }

        /// <summary>
        /// Event fired when LOCATION_MARKER_SELECTED is clicked
        /// </summary>
        EventHandler<A91EventArgs> LocationMarkerSelected { get; set; }

        /// <summary>
        /// Event fired when RULER_SELECTED is clicked
        /// </summary>
        EventHandler<A91EventArgs> RulerSelected { get; set; }

        /// <summary>
        /// Event fired when REMOVE_TARGET_SELECTED is clicked
        /// </summary>
        EventHandler<A91EventArgs> RemoveTargetSelected { get; set; }

        /// <summary>
        /// Event fired when COORDINATE_SELECTED is clicked
        /// </summary>
        EventHandler<A91EventArgs> CoordinateSelected { get; set; }

        /// <summary>
        /// The alert considered to be clicked.  May or may not have details.
        /// </summary>
        IAlert Alert{get;set;}

        ICyvatiaCoordinate Coordinate {get;set;}

        /// <summary>
        /// If true, will display create alert option
        /// </summary>
        bool CreateAlertsVisible { get; set; }

        /// <summary>
        /// If true, will display edit alert option
        /// </summary>
        bool EditAlertsVisible { get; set; }

        /// <summary>
        /// If true, will display the nearest markers
        /// </summary>
        bool NearestMarkersVisible { get; set; }

        /// <summary>
        /// Actual collection of locations near click
        /// </summary>
        ObservableCollection<IMarkerLocation> NearestMarkers { get; set; }

        /// <summary>
        /// The number of Nearest Markers that are visible
        /// </summary>
        int NearestMarkersCount { get; }

        /// <summary>
        /// Indicates if the nearest markers are being loaded
        /// </summary>
        bool LoadingNearestMarkers { get; set; }

        /// <summary>
        /// If true, will display edit locations option
        /// </summary>
        bool EditLocationsVisible { get; set; }

        /// <summary>
        /// Indicates if this menu is in ruler mode
        /// </summary>
        bool InRulerMode { get; set; }

        /// <summary>
        /// Text for ruler display in menu
        /// </summary>
        string RulerButtonText { get; }

        /// <summary>
        /// Dictates the current map style
        /// </summary>
        CyvatiaMapStyle MapStyle { get; set; }

        /// <summary>
        /// Indicates if the aerial map style is selected
        /// </summary>
        bool AerialSelected { get; }

        /// <summary>
        /// Indicates if the aerial-with-roads map style is selected
        /// </summary>
        bool AerialWithRoadsSelected { get; }

        /// <summary>
        /// Indicates if the road map style is selected
        /// </summary>
        bool RoadSelected { get; }

        /// <summary>
        /// The commands are get-only, so views can bind to them but cannot replace them through
        /// this interface.
        /// </summary>
        RelayCommand ZoomCommand { get; }
        RelayCommand CreateAlertCommand { get; }
        RelayCommand EditAlertCommand { get; }
        RelayCommand MarkerSelectedCommand { get; }
        RelayCommand CreateMarkerCommand { get; }
        RelayCommand RulerCommand { get; }
        RelayCommand ToggleMapCommand { get; }
        RelayCommand RemoveTargetCommand { get; }
        RelayCommand CoordinateCommand { get; }

        /// <summary>
        /// Returns a Task, so callers that read NearestMarkers or NearestMarkersCount afterwards
        /// should await it. LoadingNearestMarkers is documented as marking the load in progress.
        /// </summary>
        Task UpdateNearestMarkers();
    }
}
