/*
 * Declares a view model that shows a resource's image. Configure takes the resource, LoadImage
 * loads the image asynchronously into ImageSource, and progress properties describe the loading
 * state. A close command pairs with the ViewClosed handler.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IResourceImageControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IResource resource);
        /// <summary>
        /// Asynchronous; await it before relying on ImageSource.
        /// </summary>
        Task LoadImage();

        // Events
        EventHandler<Data.A91EventArgs> ViewClosed { get; set; }

        // Properties
        IResource Resource { get; set; }
        RelayCommand CloseCommand { get; }
        BitmapImage ImageSource { get; set; }
        /// <summary>
        /// Progress is exposed as Visibility, an indeterminate flag and a numeric value, all
        /// settable so loading can update them.
        /// </summary>
        Visibility ProgressVisible { get; set; }
        bool ProgressIndeterminate { get; set; }
        double ProgressValue { get; set; }
    }
}
