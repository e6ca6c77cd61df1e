/*
 * Declares the general settings view model. It exposes connection status, option lists with their
 * current selections for alert duration, measurement and theme, and device-code and debug
 * controls. Changes are applied through ApplyCommand or the asynchronous ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IGeneralSettingsControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {
        string ConnectionStatus { get; set; }
        /// <summary>
        /// Getter only; the implementation decides whether the service status control is enabled.
        /// </summary>
        bool ServiceStatusEnabled { get; }
        List<string> ServiceStatuses { get; }
        /// <summary>
        /// The option lists and their selections are strings, so a selected value matches its list
        /// entry by text.
        /// </summary>
        List<string> AlertDurations { get; set; }
        string SelectedAlertDuration { get; set; }
        string DeviceCode { get; set; }
        List<string> Measurements { get; set; }
        string SelectedMeasurement { get; set; }
        string DebugModeText { get; }
        bool HiddenCodeVisible { get; set; }
        bool EditCodeVisible { get; set; }
        bool UnregisterVisible { get; set; }
        List<string> ThemeNames { get; }
        string CurrentTheme { get; set; }
        bool LoggedInAsUser { get; set; }
        RelayCommand ApplyCommand { get; }
        RelayCommand CancelEditCommand { get; }
        RelayCommand DebugModeCommand { get; }
        RelayCommand EditDeviceCodeCommand { get; }
        RelayCommand UnregisterCommand { get; }

        /// <summary>
        /// Both option setters are public, so an owner can rebuild these lists outside
        /// construction.
        /// </summary>
        void SetMeasurementOptions();
        void SetAlertDurationOptions();
        /// <summary>
        /// Returns void, so whatever timing it starts runs without the caller awaiting it.
        /// </summary>
        void StartConnectionTimer();
        /// <summary>
        /// Asynchronous, unlike the void ApplyChanges in the map settings; awaiting it lets the
        /// caller see completion and any exception.
        /// </summary>
        Task ApplyChanges();
    }
}
