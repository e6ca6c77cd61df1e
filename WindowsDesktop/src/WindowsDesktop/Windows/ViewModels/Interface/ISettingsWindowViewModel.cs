/*
 * Contract for the settings window, exposing general, map and agency settings child view models
 * and a WindowClosed call for when the window closes.
 */
using MiteRia.ViewModels.Controls.Interface;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
    public interface ISettingsWindowViewModel : IViewModelBase
    {
        IGeneralSettingsControlViewModel GeneralSettingsViewModel { get; }
        IMapSettingsControlViewModel MapSettingsViewModel { get; }
        IAgencySettingsControlViewModel AgencySettingsViewModel { get; }

        void WindowClosed();
    }
}
