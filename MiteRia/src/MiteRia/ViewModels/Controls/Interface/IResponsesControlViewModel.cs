/*
 * Declares a view model for an alert's responses. It is configured with the alert, exposes the
 * responding devices as an ObservableCollection, and switches sorting through
 * SortResponsesCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {
    public interface IResponsesControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAlert alert);

        // Properties
        bool SortResponsesByNameVisible { get; set; }
        bool SortResponsesByResponseVisible { get; set; }
        IAlert Alert { get; set; }
        /// <summary>
        /// Settable, so a sort can install a newly ordered collection; edits in place raise
        /// collection notifications instead.
        /// </summary>
        ObservableCollection<IDevice> ResponsesSource { get; set; }
        RelayCommand SortResponsesCommand { get; }
    }
}
