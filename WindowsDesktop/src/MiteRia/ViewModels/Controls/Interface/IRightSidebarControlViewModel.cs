/*
 * Contract for the right sidebar view model: visibility flags for its two child panels, delegate
 * properties for resource selection and marker editing, and the two child view models.
 */
using System;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface
{
	public interface IRightSidebarControlViewModel : IViewModelBase
	{
        bool ResourcesVisible { get; set; }
        bool DirectionsVisible { get; set; }
		EventHandler<MiteRia.Data.A91EventArgs> ResourceSelected{get;set;}
        EventHandler<MiteRia.Data.A91EventArgs> EditMarkerEvent { get; set; }
        RelayCommand ResourceSelectedCommand { get; }

        ILocationResourcesControlViewModel ResourceDetails { get; set; }
        IDirectionsControlViewModel Directions { get; set; }
    }
}
