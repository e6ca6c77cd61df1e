/*
 * Displays one image resource, with a progress indicator while it loads. Configure, or setting
 * Resource directly, resets the progress display and starts LoadImage. LoadImage fetches the file
 * through the model, reports progress to HandleDownloadProgress, and on success builds a
 * BitmapImage from the path in the response. The indicator starts indeterminate, becomes
 * determinate on the first progress report, and collapses when loading ends, whether it succeeded
 * or not. Closing is reported through the ViewClosed handler property.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using MiteRia.ViewModels.Controls.Interface;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Util.Logger;
using Util.MVVM;

namespace Cyvatia.Controls.ViewModels
{
    public class ResourceImageControlViewModel : ViewModelBase, IResourceImageControlViewModel
    {
        private ICyvatiaModel _cyvatiaModel;

        private bool _progressVisible;
        private bool _progressIndeterminate = true;
        private double _progressValue;

        private RelayCommand _closeCommand;

        #region ViewModelProperties
        private System.Windows.Media.Imaging.BitmapImage _imageSource;
        private IResource _resource;
        
        /// <summary>
        /// Assigned by the owner. The setter replaces rather than adds, and CloseCommand raises it
        /// with empty event args.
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


        public bool ProgressIndeterminate
        {
            get
            {
                return _progressIndeterminate;
            }
            set
            {
                _progressIndeterminate = value;
                OnPropertyChanged("ProgressIndeterminate");
            }
        }

        public IResource Resource
        {
            get
            {
                return _resource;
            }
            // Every assignment restarts loading, even for the same resource. LoadImage is not
            // awaited, so the setter returns while the download is still running, and Resource is
            // notified after that.
            set
            {
                _resource = value;

                // Clear out any properties from previously loaded resources.
                ProgressIndeterminate = true;
                ProgressValue = 0;
                ProgressVisible = Visibility.Visible;
                LoadImage();
                OnPropertyChanged("Resource");
            }
        }

        #endregion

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
                A91EventArgs eventArgs = new A91EventArgs();
                this.ViewClosed(this, eventArgs);
            }
        }


        public System.Windows.Media.Imaging.BitmapImage ImageSource
        {
            get
            {
                // Creates an empty image on first read so bindings never see null before a load
                // completes.
                if (_imageSource == null)
                {
                    _imageSource = new System.Windows.Media.Imaging.BitmapImage();
                }
                return _imageSource;
            }
            set
            {
                _imageSource = value;
                OnPropertyChanged("ImageSource");
            }
        }


        public Visibility ProgressVisible
        {
            get
            {
                if (_progressVisible)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            set
            {
                // Only Visible maps to true. Hidden and Collapsed both read back as Collapsed.
                if (value == Visibility.Visible)
                {
                    _progressVisible = true;
                }
                else
                {
                    _progressVisible = false;
                }
                OnPropertyChanged("ProgressVisible");
            }
        }
        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        public ResourceImageControlViewModel(ICyvatiaModel cyvatiaModel, ITranslationModel translationModel) : base(translationModel)
        {
            _cyvatiaModel = cyvatiaModel;
        }


        /// <summary>
        /// A null resource throws before any loading starts.
        /// </summary>
        public void Configure(IResource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            Resource = resource;
        }


        /// <summary>
        /// Indicate that we are loading the image for this resource.
        /// </summary>
        /// <returns></returns>
        public async Task LoadImage()
        {
            ProgressVisible = Visibility.Visible;
            try
            {
                // The file name is the title and extension joined by a dot and lowercased, so
                // "Map" with "PNG" gives "map.png".
                var statusResponse = await _cyvatiaModel.GetResource(Resource.Id, (Resource.Title + "." + Resource.Extension).ToLower(), HandleDownloadProgress);

                if (statusResponse.Success)
                {
                    // The response message becomes a Uri for the bitmap. On a failed response the
                    // previous image stays in place, and an exception such as a bad Uri is logged
                    // by the catch below.
                    ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(statusResponse.Message));
                }
            }
            catch (Exception e)
            {
                A91Logger.Exception("ResourceImageControlViewModel", "LoadImage", e.Message);
            }
            // Reached after success, failure or a logged exception, so the indicator never stays
            // up once loading has ended.
            ProgressVisible = Visibility.Collapsed;
        }


        /// <summary>
        /// The first report switches the bar to determinate. A report of 100 resets the value to 0
        /// and collapses the bar.
        /// </summary>
        private async Task HandleDownloadProgress(double progress)
        {
            ProgressIndeterminate = false;
            ProgressValue = (progress == 100 ? 0 : progress);

            if (progress == 100)
            {
                ProgressVisible = Visibility.Collapsed;
            }
        }
    }
}
