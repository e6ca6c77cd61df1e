/*
 * Declares the view model for composing or editing an alert. Configure takes an optional alert
 * that defaults to null, CancelEdit abandons an edit, and ControlClosed tells the owner that the
 * control has closed. The view binds to the agency choice, the expandable options, the
 * previous-pagegroup checkbox and the send command.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface {

    public interface ICreateAlertControlViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable {

        // Methods
        void Configure(IAlert editAlert = null);
        /// <summary>
        /// CancelEdit is a plain call, separate from CancelCommand, so code can cancel without
        /// going through the command.
        /// </summary>
        void CancelEdit();

        // Events
        EventHandler<A91EventArgs> ControlClosed { get; set; }

        // Properties
        ObservableCollection<IAgency> Agencies { get; set; }
        /// <summary>
        /// Getter only; the implementation decides whether the agency combo box can be used, and
        /// callers cannot set it.
        /// </summary>
        bool AgenciesComboBoxEnabled { get; }
        IAlert Alert { get; set; }
        RelayCommand CancelCommand { get; }
        RelayCommand ExpandCommand { get; }
        /// <summary>
        /// ExpandedOptionsCollapsed has only a getter beside the settable ExpandedOptionsVisible,
        /// so only the latter can be written through this interface.
        /// </summary>
        bool ExpandedOptionsCollapsed { get; }
        bool ExpandedOptionsVisible { get; set; }
        RelayCommand PagegroupCheckboxCommand { get; }
        bool PreviousPagegroupChecked { get; set; }
        bool PreviousPagegroupVisible { get; set; }
        RelayCommand SendCommand { get; }
        /// <summary>
        /// The send button label and the error message are settable strings, so the view model can
        /// change text the view shows.
        /// </summary>
        string SendButtonText { get; set; }
        string ErrorMessage { get; set; }
        IAgency CurrentAgency { get; set; }
    }
}
