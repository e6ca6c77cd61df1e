/*
 * Declares the view model for alerts grouped by agency. Configure takes the agency collection,
 * CurrentAgency holds the selected agency, and CurrentAgencyAlerts holds an
 * IAlertsListControlViewModel. Three settable handler slots report alert selection, received
 * alerts and agency selection.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using System;
using System.Collections.ObjectModel;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface
{
    public interface IAgencyAlertsControlViewModel : IViewModelBase
    {
        EventHandler<A91EventArgs> AlertSelectedEvent { get; set; }
        EventHandler<A91EventArgs> AlertReceivedEvent { get; set; }
        EventHandler<A91EventArgs> AgencySelectedEvent { get; set; }
        IAlertsListControlViewModel CurrentAgencyAlerts { get; set; }
        IAgency CurrentAgency { get; set; }
        ObservableCollection<IAgency> Agencies { get; set; }

        void Configure(ObservableCollection<IAgency> agencies);

    }
}
