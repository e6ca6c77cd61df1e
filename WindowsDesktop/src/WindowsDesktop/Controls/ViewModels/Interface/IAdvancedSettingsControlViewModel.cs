/*
 * Declares what a settings view model exposes: server Address and Port, AvlEnabled with its error
 * text, the GPS COM port and baud rate with their error text, shared storage, GPS scan, the
 * CradlePoint GPS port and URL, plus ApplyCommand and ApplyChanges.
 */
using Util.MVVM;
using Util.MVVM.Interface;

namespace WindowsDesktop.Controls.ViewModels.Interface
{
    public interface IAdvancedSettingsControlViewModel : IViewModelBase
    {
        string Address { get; set; }
        string Port { get; set; }
        bool AvlEnabled { get; set; }
        string AvlErrorText { get; set; }
        string GpsComPort { get; set; }
        string GpsBaudRate { get; set; }
        string BaudRateErrorText { get; set; }
        bool SharedStorageEnabled { get; set; }
        bool GpsScanEnabled { get; set; }
        bool CradlePointGpsEnabled { get; set; }
        string CradlePointGpsPort { get; set; }
        string CradlePointUrl { get; set; }
        RelayCommand ApplyCommand { get; }

        void ApplyChanges();
    }
}
