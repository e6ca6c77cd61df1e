/*
 * Holds the state a loading page binds to: a status message plus a progress bar's value, maximum
 * and indeterminate flag. Each setter raises a property change under the property's own name. The
 * constructor fills the message from the translation lookup TM. Progress starts indeterminate, at
 * 0, over a range of 0 to 100.
 */
using MiteRia.Resources.Interface;
using Util.MVVM;
using WindowsDesktop.Pages.ViewModels.Interface;

namespace WindowsDesktop.Pages.ViewModels
{
    public class LoadingPageViewModel : ViewModelBase, ILoadingPageViewModel
    {
        private string _message;
        private double _progressValue = 0;
        private double _progressMaximum = 100;
        /// <summary>
        /// Starts true, so a bar bound to it shows no fixed position until whoever reports progress
        /// sets it false.
        /// </summary>
        private bool _progressIsIndeterminate = true;

        public LoadingPageViewModel(ITranslationModel translationModel) : base(translationModel)
        {
            Message = TM["LOADING_STARTING_CYVATIA"];
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // The change is raised even when the new value equals the old one.
                _message = value;
                OnPropertyChanged("Message");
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

        public double ProgressMaximum
        {
            get
            {
                return _progressMaximum;
            }
            set
            {
                _progressMaximum = value;
                OnPropertyChanged("ProgressMaximum");
            }
        }

        public bool ProgressIsIndeterminate
        {
            get
            {
                return _progressIsIndeterminate;
            }
            set
            {
                _progressIsIndeterminate = value;
                OnPropertyChanged("ProgressIsIndeterminate");
            }
        }
    }
}
