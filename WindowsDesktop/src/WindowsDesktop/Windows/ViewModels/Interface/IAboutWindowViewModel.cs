/*
 * Contract for the about window: editable license text and a read-only version string.
 */
using System;
using System.ComponentModel;
using Util.MVVM.Interface;

namespace WindowsDesktop.Windows.ViewModels.Interface
{
    public interface IAboutWindowViewModel : IViewModelBase
    {
        string License { get; set; }
        string Version { get; }
    }
}
