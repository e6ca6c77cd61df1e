/*
 * Declares an IDisposable receiver with six settable handler slots, one for each incoming kind of
 * message. Its two methods have the (object, A91EventArgs) signature, so they can be attached
 * directly as handlers for chatroom messages and direct messages.
 */
using MiteRia.Data;
using MiteRia.Model;
using Util.MVVM;
using System;

namespace MiteRia.Ingestor.Interface
{
    public interface IXMPPIngestor : IDisposable
    {
        EventHandler<MiteRia.Data.A91EventArgs> AlertReceivedEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> PositionUpdateReceivedEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> AlertResponseReceivedEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> DeviceAssignmentChangeEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> ChatMessageReceivedEvent { get; set; }
        EventHandler<MiteRia.Data.A91EventArgs> NotificationReceivedEvent { get; set; }
        void HandleChatroomMessage(object sender, Data.A91EventArgs e);
        void HandleDirectMessage(object sender, Data.A91EventArgs e);
    }
}
