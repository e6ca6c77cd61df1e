/*
 * Declares the XMPP connection layer. Connect and the listen calls are asynchronous, Disconnect is
 * not, and the connection status is read as an XMPP.Data ConnectionStatus. Four settable handler
 * slots carry room messages, direct messages, status changes and reconnection.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using XMPP.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiteRia.Model.Interface
{
    public interface ICommunicationModel
    {
        EventHandler<A91EventArgs> ChatroomMessageReceivedEvent { get; set; }
        EventHandler<A91EventArgs> DirectMessageReceivedEvent { get; set; }
        EventHandler<A91EventArgs> XmppConnectionStatusChanged { get; set; }
        EventHandler<A91EventArgs> XmppReconnectedEvent { get; set; }
        void updateAgencyIds(IEnumerable<IAgency> agencies);
        Task Connect();
        void Disconnect();
        ConnectionStatus GetXmppConnectionStatus();
        Task<bool> ReportAssignment(int agency, string assignment);
        Task<bool> SendChatMessage(int agency, string message, string messageId);
        Task ListenOnAllRooms();
        Task ListenToAgency(int id);
        void ListenToDirectMessages();
        /// <summary>
        /// Both handlers take a plain object, so the caller must supply whatever type the
        /// implementation casts to.
        /// </summary>
        void HandleDirectMessages(object inval);
        void HandleMessage(object inval);
    }
}
