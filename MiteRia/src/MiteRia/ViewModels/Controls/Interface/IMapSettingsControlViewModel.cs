/*
 * Declares the map settings view model. It covers the default location, automatic routing, marker
 * size through a slider with a reset command, map style and five marker density flags. Changed
 * settings go through two separate void calls, StoreChangedSettings and ApplyChanges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MiteRia.Data.Interface;
using Util.Extensions;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface IMapSettingsControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void StoreChangedSettings();
        /// <summary>
        /// Void and separate from StoreChangedSettings; the interface fixes no order between the
        /// two.
        /// </summary>
        void ApplyChanges();

        // Properties
        bool UseDefaultLocation { get; set; }
        ICyvatiaCoordinate DefaultLocation { get; set; }
        bool UseAutomaticRouting { get; set; }
        double MarkerSliderValue { get; set; }
        string MarkerSliderText { get; }
        RelayCommand SliderResetCommand { get; }
        RelayCommand ApplyCommand { get; }
        /// <summary>
        /// The current style is one of the entries in MapStyles.
        /// </summary>
        CyvatiaMapStyle CurrentMapStyle { get; set; }
        List<CyvatiaMapStyle> MapStyles { get; }
        double MarkerIconWidth { get; }
        double MarkerIconHeight { get; }
        string MarkerIconMargin { get; }
        double MarkerHeight { get; set; }
        double MarkerWidth { get; set; }
        string MarkerMargin { get; }
        /// <summary>
        /// Five separate bool flags; the interface does not require that only one of them is true.
        /// </summary>
        bool DensityDenseUrban { get; set; }
        bool DensityUrban { get; set; }
        bool DensitySuburban { get; set; }
        bool DensityRural { get; set; }
        bool DensityNoMarkers { get; set; }
    }
}
