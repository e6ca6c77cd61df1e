/*
 * Declares a per-agency chat view model. AgencyId is read-only while CurrentAgency is settable,
 * ChatMessages is the bound list, and LoadMessages fetches messages asynchronously.
 * HandleChatMessageReceivedEvent has the EventHandler signature, so it can be attached to a chat
 * event slot.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using Util.MVVM;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System;
using Util.MVVM.Interface;

namespace MiteRia.ViewModels.Controls.Interface
{
    public interface IAgencyChatControlViewModel : IViewModelBase
    {
        int AgencyId { get;}
        IAgency CurrentAgency { get; set; }
        ObservableCollection<IChatMessage> ChatMessages { get; set; }
        Task<List<IChatMessage>> LoadMessages();
        void HandleChatMessageReceivedEvent(object sender, A91EventArgs e);
        RelayCommand SendCommand { get; }
        EventHandler<A91EventArgs> CurrentAgencyChanged { get; set; }
        void Configure(IChatMessage chatMessage);
    }
}
