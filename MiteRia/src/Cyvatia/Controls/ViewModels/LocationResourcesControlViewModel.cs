/*
 * Backs a panel that shows one map marker location and the resources attached to it. Configure
 * must be called first: it stores the location, decides whether the resource list and the edit
 * control are shown, resolves the marker's icon id and sends an analytics event. The view then
 * drives three commands. Each command reports back to the owner through a handler property
 * (ViewClosed, ResourceSelected or EditMarkerEvent), and nothing is raised while that property is
 * null. An image resource is handed to the owner, while any other resource is downloaded through
 * the model and launched with Process.Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Util.MVVM;
using MiteRia.ViewModels.Controls.Interface;

namespace Cyvatia.Controls.ViewModels
{
    using MiteRia.Data;
    using MiteRia.Data.Interface;
    using MiteRia.Model.Interface;
    using MiteRia.NavigationService.Interface;
    using MiteRia.Resources.Interface;
    using System.Diagnostics;
    using Util.Logger;
    using Util.StatusResponse;

    public class LocationResourcesControlViewModel : ViewModelBase, ILocationResourcesControlViewModel
    {
        private ICyvatiaModel _cyvatiaModel;
        private INavigationService _navigationService;
        private IAgencyModel _agencyModel;
        private IMarkerLocation _location;

        private RelayCommand _closeCommand;
        private RelayCommand _resourceSelectedCommand;

        /// <summary>
        /// Assigned by the owner. The setter replaces any earlier handler rather than adding to it,
        /// and ResourceSelected and EditMarkerEvent behave the same way.
        /// </summary>
        private EventHandler<A91EventArgs> _viewClosed;
        public EventHandler<A91EventArgs> ViewClosed
        {
            get
            {
                return _viewClosed;
            }

            set
            {
                _viewClosed = value;
            }
        }

        private event EventHandler<A91EventArgs> _resourceSelected;
        public EventHandler<A91EventArgs> ResourceSelected
        {
            get
            {
                return _resourceSelected;
            }

            set
            {
                _resourceSelected = value;
            }
        }

        /// <summary>
        /// Created on first read and reused after that, so every binding gets the same command
        /// instance. The other commands follow the same pattern.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(CloseCommand_Execute);
                }
                return _closeCommand;
            }
        }
        private void CloseCommand_Execute(object param)
        {
            if (this.ViewClosed != null)
            {
                this.ViewClosed(this, new A91EventArgs());
            }
        }


        private EventHandler<A91EventArgs> _editMarkerEvent;
        public EventHandler<A91EventArgs> EditMarkerEvent
        {
            get
            {
                return _editMarkerEvent;
            }

            set
            {
                _editMarkerEvent = value;
            }
        }
        private RelayCommand _editMarkerCommand;
        public RelayCommand EditMarkerCommand
        {
            get
            {
                if (_editMarkerCommand == null)
                {
                    _editMarkerCommand = new RelayCommand(EditMarkerCommand_Execute);
                }
                return _editMarkerCommand;
            }
        }
        /// <summary>
        /// Passes the current Location so the owner knows which marker to edit.
        /// </summary>
        private void EditMarkerCommand_Execute(object param)
        {
            if (this.EditMarkerEvent != null)
            {
                A91EventArgs eventArgs = new A91EventArgs()
                {
                    MarkerLocation = Location
                };
                EditMarkerEvent(this, eventArgs);
            }
        }


        public RelayCommand ResourceSelectedCommand
        {
            get
            {
                if (_resourceSelectedCommand == null)
                {
                    _resourceSelectedCommand = new RelayCommand(ResourceSelectedCommand_Execute);
                }
                return _resourceSelectedCommand;
            }
        }
        /// <summary>
        /// A null parameter, or one that is not an IResource, is ignored. The extension is
        /// lowercased before the comparison. For example, "PNG" counts as an image and raises
        /// ResourceSelected, while "pdf", or "tif" (which is not in the list), goes to
        /// DownloadAndLaunchResource.
        /// </summary>
        private void ResourceSelectedCommand_Execute(object param)
        {
            if (param != null && param is IResource)
            {
                string extension = ((IResource)param).Extension.ToLower();
                if (extension == "jpg" || extension == "jpeg" || extension == "png" || extension == "gif" || extension == "bmp" || extension == "tiff")
                {
                    if (this.ResourceSelected != null)
                    {
                        A91EventArgs eventArgs = new A91EventArgs()
                        {
                            Resource = (IResource)param
                        };
                        ResourceSelected(this, eventArgs);
                    }
                }
                else
                {
                    // The command returns at once. The download carries on, and its progress shows
                    // through the resource's own Downloading and DownloadPercent properties.
                    DownloadAndLaunchResource((IResource)param);
                }
            }
        }


        /// <summary>
        /// If needed, download and launch the supplied resource.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        private async Task DownloadAndLaunchResource(IResource resource)
        {
            // The Downloading flag keeps a second download of the same resource from starting
            // while one is running, for example after a repeated click.
            if (!resource.Downloading)
            {
                resource.Downloading = true;
                // Progress restarts at 0. The requested file name is the title and the extension
                // joined by a dot and lowercased, so "Site Plan" with "PDF" becomes "site
                // plan.pdf".
                resource.DownloadPercent = 0;

                // GetResource may take time because we have to download the file from the remote server. We do this asynchronously.
                IStatusResponse statusResponse = await _cyvatiaModel.GetResource(resource.Id, string.Concat(resource.Title, ".", resource.Extension).ToLower(),
                    async delegate (double progress) 
                    {
                        // Update the resource download progress value. It will trigger a UX event and update the progress in the UI.
                        resource.DownloadPercent = (progress == 100 ? 0 : progress);
                        // A report of 100 marks completion. The percent goes back to 0 and
                        // Downloading is cleared, so on success this callback is what releases the
                        // guard above.
                        if (progress == 100) { resource.Downloading = false; }
                    }
                );

                // On success, the response message is passed to Process.Start as the downloaded
                // file to launch.
                if (statusResponse.Success)
                {
                    // Show the downloaded resource file in the OS.
                    try
                    {
                        Process.Start(statusResponse.Message);
                    }
                    catch (Exception e)
                    {
                        // A launch failure is only logged. Nothing is reported to the view.
                        A91Logger.Exception("LocationResourcesControlViewModel", "DownloadAndLaunchResource", e.Message);
                    }
                }
                else
                {
                    // On failure, both values are reset here because the callback may never have
                    // reported 100. This lets the resource be tried again.
                    resource.Downloading = false;
                    resource.DownloadPercent = 0;
                }
            }
        }


        public IMarkerLocation Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                OnPropertyChanged("Location");
            }
        }


        private bool _canEditMarkers;
        public bool CanEditMarkers
        {
            get
            {
                return _canEditMarkers;
            }
            set
            {
                _canEditMarkers = value;
                OnPropertyChanged("CanEditMarkers");
            }
        }


        private bool _hasResources;
        public bool HasResources
        {
            get
            {
                return _hasResources;
            }
            set
            {
                _hasResources = value;
                OnPropertyChanged("HasResources");
            }
        }


        public LocationResourcesControlViewModel(ICyvatiaModel cyvatiaModel, IAgencyModel agencyModel, ITranslationModel translationModel)
            : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
            _agencyModel = agencyModel;
        }


        /// <summary>
        /// A null location throws ArgumentNullException before any state changes.
        /// </summary>
        public void Configure(IMarkerLocation location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            Location = location;

            // Returns null when no agency's Id matches the location's Agency. In that case editing
            // stays disabled below.
            IAgency agency = _agencyModel.GetAgencies().FirstOrDefault(x => x.Id == location.Agency);

            // hide the resources if there are none
            HasResources = false;
            if (location.Resources.Count > 0) { HasResources = true; }

            // Don't show the edit control if editing isn't available for this marker.
            CanEditMarkers = false;
            if (agency != null)
            {
                // Editing is allowed only when the agency's capabilities contain "edit_locations".
                CanEditMarkers = agency.Capabilities.FirstOrDefault(y => y.Equals("edit_locations")) != null;
            }

            // Finds the icon tuple whose third item equals the location's icon file name. Its
            // first item is written back as Icon_Id, which the event below reports.
            location.Icon_Id = CreateMarkerControlViewModel.getMarkerIcons(_cyvatiaModel, true).FirstOrDefault(x => x.Item3 == location.Icon_Filename).Item1;
            // Sends a "Map Marker Viewed" event to Mixpanel with the icon id and color, passing
            // the location's agency along with it.
            _cyvatiaModel.SendMixpanelEvent("Map Marker Viewed", new Dictionary<string, object>() {
                {"icon", location.Icon_Id },
                {"color", location.Icon_Color }
            }, location.Agency);
        }
    }
}
