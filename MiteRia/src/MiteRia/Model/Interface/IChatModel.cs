/*
 * Declares per-agency chat state. Fetching history and sending messages are asynchronous, while
 * unread counts are read, set and reset synchronously, and UpdateUnreadCountEvent is a settable
 * handler slot. DeleteChatMessages returns an IStatusResponse that wraps a list of strings.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.StatusResponse;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MiteRia.Model.Interface
{
    public interface IChatModel
    {
        Task<List<IChatMessage>> GetChatHistory(int agency_id);
        Task SendChatMessage(int agency_id, string message);
        ObservableCollection<IChatMessage> GetAllChatMessages();
        int TotalUnreadMessageCount();
        void ResetUnreadMessages(int agencyId);
        void SetUnreadMessageCount(int agencyId);
        int GetUnreadMessageCount(int agencyId);
        EventHandler<A91EventArgs> UpdateUnreadCountEvent { get; set; }
        void Configure();
        Task<IStatusResponse<List<string>>> DeleteChatMessages(List<IChatMessage> messages);
    }
}
