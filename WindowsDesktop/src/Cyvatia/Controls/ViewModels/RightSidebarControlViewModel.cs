/*
 * Backs a right sidebar that holds two child view models: one for resource details and one for
 * directions. The constructor resolves both from the Ioc container, and each property setter
 * subscribes to its child's events. When a child raises ViewClosed, the matching visibility flag
 * is cleared, and that flag raises a property change for the binding. Resource-selection and
 * edit-marker notifications from the resource child are passed outward through delegate properties
 * that callers assign. ResourceSelectedCommand raises the same ResourceSelected delegate, but from
 * the sidebar itself.
 */
using MiteRia.Data;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.ComponentModel;
using Util.Ioc;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
	public class RightSidebarControlViewModel : ViewModelBase, IRightSidebarControlViewModel
	{
		#region Fields
		bool _resourceDetailVisible;
		bool _directionsVisible;
		RelayCommand _resourceSelectedCommand;
		ILocationResourcesControlViewModel _resourceDetails;
		IDirectionsControlViewModel _directions;
		EventHandler<A91EventArgs> _resourceSelected;
		EventHandler<A91EventArgs> _editMarkerEvent;
		#endregion

		#region Properties

		public bool ResourcesVisible
		{ get { return _resourceDetailVisible; } set { _resourceDetailVisible = value; OnPropertyChanged(nameof(ResourcesVisible)); } }

		public bool DirectionsVisible
		{ get { return _directionsVisible; } set { _directionsVisible = value; OnPropertyChanged(nameof(DirectionsVisible)); } }

		public EventHandler<A91EventArgs> EditMarkerEvent
		{ get { return _editMarkerEvent; } set { _editMarkerEvent = value; } }

		public EventHandler<A91EventArgs> ResourceSelected
		{ get { return _resourceSelected; } set { _resourceSelected = value; } }

		public ILocationResourcesControlViewModel ResourceDetails
		{ get { return _resourceDetails; } set { _resourceDetails = value; _resourceDetails.EditMarkerEvent += ResourceDetails_EditMarker; _resourceDetails.ViewClosed += ResourceDetails_ViewClosed; _resourceDetails.ResourceSelected += ResourceDetails_ResourceSelected; OnPropertyChanged(nameof(ResourceDetails)); } }

		/// <summary>
		/// The command is created on first read and the same instance is returned afterwards.
		/// </summary>
		public RelayCommand ResourceSelectedCommand
		{ get { if (_resourceSelectedCommand == null) { _resourceSelectedCommand = new RelayCommand(ResourceSelectedCommand_Execute); } return _resourceSelectedCommand; } }

		#endregion

		#region Methods

		private void ResourceSelectedCommand_Execute(object param)
		{
			// The sender is the sidebar and the args are new and empty. The relay from the
			// resource child below instead passes the child's own sender and args through
			// unchanged.
			ResourceSelected?.Invoke(this, new A91EventArgs());
		}

		private void ResourceDetails_ViewClosed(object sender, A91EventArgs e)
		{
			ResourcesVisible = false;
		}

		private void ResourceDetails_EditMarker(object sender, A91EventArgs e)
		{
			// Re-raised with the sidebar as sender, while keeping the child's original args.
			EditMarkerEvent?.Invoke(this, e);
		}

		private void ResourceDetails_ResourceSelected(object sender, A91EventArgs e)
		{
			ResourceSelected?.Invoke(sender, e);
		}


		public IDirectionsControlViewModel Directions
		{ get { return _directions; } set { _directions = value; _directions.ViewClosed += Directions_ViewClosed; OnPropertyChanged(nameof(Directions)); } }

		private void Directions_ViewClosed(object sender, A91EventArgs e)
		{
			DirectionsVisible = false;
		}

		public RightSidebarControlViewModel(ITranslationModel translationModel) : base(translationModel)
		{
			ResourceDetails = Util.Ioc.Ioc.Container.GetInstance<ILocationResourcesControlViewModel>();
			Directions = Util.Ioc.Ioc.Container.GetInstance<IDirectionsControlViewModel>();
		}
		#endregion

	}
}
