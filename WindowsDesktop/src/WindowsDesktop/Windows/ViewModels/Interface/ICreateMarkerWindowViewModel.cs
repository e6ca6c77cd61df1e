/*
 * Contract for the create-marker window, exposing its child control view model and a Configure
 * call taking the window and an optional marker that defaults to null.
 */
using System.Windows;
using MiteRia.Data.Interface;
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
    public interface ICreateMarkerWindowViewModel : IViewModelBase
    {
        ICreateMarkerControlViewModel CreateMarkerViewModel { get; }
        void Configure(Window window, IMarkerLocation newmarker = null);
    }
}
