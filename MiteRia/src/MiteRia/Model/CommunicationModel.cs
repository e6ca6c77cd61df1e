/*
 * Keeps one XMPP connection for this device and relays its traffic to the rest of the app. Connect
 * builds the login identity from the stored device code and opens the client. It then registers a
 * direct-message listener and joins a chat room for each agency id supplied through
 * updateAgencyIds. Incoming room and direct messages, reconnects and status changes become
 * A91EventArgs raised through the public handler properties, with room messages filtered for
 * recent repeats first. All methods share the xmpp client, the connected flag and the chatrooms
 * dictionary, and Disconnect resets them so Connect can create a fresh client.
 */
using System;
using System.Threading.Tasks;
using XMPP;
using XMPP.Data;
using XMPP.XEP.MUC;
using XMPP.XML;
using System.Collections.Generic;
using MiteRia.Model.Interface;
using MiteRia.Data.Interface;
using Util.Extensions;
using Util.Logger;
using System.Linq;
using Util.Configuration;
using MiteRia.Data;
using System.Collections.Concurrent;

namespace MiteRia.Model
{
    public class CommunicationModel : ICommunicationModel
    {
        #region Private Properties

        /// <summary>
        /// Agency ids from the last updateAgencyIds call, in the order received. It is null until
        /// the first call, and until then ListenOnAllRooms joins nothing.
        /// </summary>
        private IEnumerable<int> _agencyIds;
        private XMPPClient xmpp;
        /// <summary>
        /// Joined rooms keyed by agency id. An entry is added before the room is entered, so a key
        /// present here means a join was at least started.
        /// </summary>
        private Dictionary<int, ChatRoomSession> chatrooms;
        private XMPP.Messaging.ChatSession direct_messages;
        /// <summary>
        /// Set only after a successful Connect or a reconnect. Every listen method checks it first,
        /// so nothing is joined while it is false.
        /// </summary>
        private bool connected;

        private event EventHandler<A91EventArgs> _chatroomMessageReceivedEvent;

        /// <summary>
        /// Exposed as a get/set delegate rather than an event, so callers can replace the handler
        /// or combine handlers with += through the getter and setter. Raising it is skipped when
        /// the delegate is null.
        /// </summary>
        public EventHandler<A91EventArgs> ChatroomMessageReceivedEvent
        {
            get { return _chatroomMessageReceivedEvent; }
            set { _chatroomMessageReceivedEvent = value;  }
        }

        private event EventHandler<A91EventArgs> _directMessageReceivedEvent;

        public EventHandler<A91EventArgs> DirectMessageReceivedEvent
        {
            get { return _directMessageReceivedEvent; }
            set { _directMessageReceivedEvent = value; }
        }

        private event EventHandler<A91EventArgs> _xmppConnectionStatusChanged;

        public EventHandler<A91EventArgs> XmppConnectionStatusChanged
        {
            get { return _xmppConnectionStatusChanged; }
            set { _xmppConnectionStatusChanged = value; }
        }

        private event EventHandler<A91EventArgs> _xmppReconnectedEvent;

        public EventHandler<A91EventArgs> XmppReconnectedEvent
        {
            get { return _xmppReconnectedEvent; }
            set { _xmppReconnectedEvent = value; }
        }
        /// <summary>
        /// Time-stamped XML text of room messages already passed on. HandleMessage uses it to drop
        /// repeats within 10 seconds, and it is trimmed to 100 entries.
        /// </summary>
        ConcurrentQueue<Tuple<DateTime, string>> _previouslyReceivedChatroomMessages = new ConcurrentQueue<Tuple<DateTime, string>>();

        private IAlertModel alertModel;
        private IDeviceSettingsModel deviceSettingsModel;
        private IDeviceModel deviceModel;
        #endregion


        #region Public Methods

        public CommunicationModel(IAlertModel alertModel, IDeviceSettingsModel deviceSettingsModel, IDeviceModel deviceModel)
        {
            this.alertModel = alertModel;
            this.deviceSettingsModel = deviceSettingsModel;
            this.deviceModel = deviceModel;

            init();
        }

        private void init()
        {
            chatrooms = new Dictionary<int, ChatRoomSession>();
        }

        public void updateAgencyIds(IEnumerable<IAgency> agencies)
        {
            // The comparison is order-sensitive, so [1,2] after [2,1] counts as a change and
            // triggers a listen pass. On the first call _agencyIds is null, so the pass always
            // runs. ListenToAgency skips rooms already joined, so the pass only adds missing
            // rooms.
            var agencyIds = agencies.Select(a => a.Id).ToList();
            bool unchanged = (_agencyIds != null);
            if(unchanged)
            {
                unchanged = Enumerable.SequenceEqual(agencyIds, _agencyIds);
            }
            _agencyIds = agencyIds;
            if (!unchanged)
            {
                ListenOnAllRooms();
            }
        }

        public void Disconnect()
        {
            // Clearing the flag first stops the listen methods from joining rooms on the client
            // being closed. Handlers are detached before the dictionary is replaced, so the old
            // sessions no longer feed HandleMessage.
            connected = false;
            foreach(var room in chatrooms)
            {
                room.Value.ResponseCallback -= HandleMessage;
            }
            chatrooms = new Dictionary<int, ChatRoomSession>();
            xmpp.Close();
            xmpp = null;
        }

        public XMPP.Data.ConnectionStatus GetXmppConnectionStatus()
        {
            // Needs a client, so it must be called after Connect created one and before Disconnect
            // clears it.
            return xmpp.GetConnectionStatus();
        }

        public async Task Connect()
        {
            var device_code = this.deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(device_code))
            {
                var device_id = device_code.GetDeviceId();
                var key = device_code.GetDeviceKey();

                // Because of the xmpp == null test, a second Connect reuses the existing client.
                // If the model is already connected, the listeners below run again, but only
                // missing rooms are joined.
                if (!String.IsNullOrEmpty(device_id) && !String.IsNullOrEmpty(key) && xmpp == null)
                {
                    var r = new Random();
                    // Four independent digits from 0 to 9 form the resource suffix. For example,
                    // digits 0, 3, 7, 2 with device id 15 give the JID device15@<server>/15-0372.
                    var rnd = r.Next(0, 10).ToString() + r.Next(0, 10).ToString() + r.Next(0, 10).ToString() + r.Next(0, 10).ToString();
                    var jid = "device" + device_id + "@" + ConfigSettings.Instance["XMPPLoginServerName"]?.ToString() + "/" + device_id + "-" + rnd;

                    A91Logger.WriteLine("XMPP: Connecting with JID (" + jid + ")");
                    // The password is the configured prefix followed by the device key. A null
                    // setting adds nothing, because string concatenation treats null as empty.
                    xmpp = new XMPPClient(jid, ConfigSettings.Instance["XMPPPasswordPrefix"]?.ToString() + key);
                    xmpp.LogMessageEvent += XmppClient_LogMessageReceived;
                    xmpp.ReconnectedEvent += HandleReconnectedEvent;
                    xmpp.ConnectionStatusChanged += HandleConnectionStatusChanged;
                    try
                    {
                        if (await xmpp.Connect())
                        {
                            A91Logger.WriteLine("XMPP: Connected successfully");
                            connected = true;
                        }
                        else
                        {
                            A91Logger.WriteLine("XMPP: Failed to connect");
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        A91Logger.WriteLine("Unable to connect over XMPP " + ex.Message);
                        connected = false;
                    }
                }

                // Listeners are registered only when connected is true: direct messages first,
                // then one room per stored agency id.
                if(connected)
                {
                    ListenToDirectMessages();
                    await ListenOnAllRooms();
                }
            }
        }

        private void XmppClient_LogMessageReceived(object sender, XmppEventArgs e)
        {
            if (e != null)
            {
                A91Logger.WriteLine(e.Message, LogMessageOrigin.XMPP);
            }
        }

        public async Task<bool> ReportAssignment(int agency, string assignment)
        {
            var result = false;
            var device_code = this.deviceSettingsModel.GetDeviceCode();
            if(!String.IsNullOrEmpty(device_code))
            {
                device_code = device_code.GetDeviceId();
                if(!String.IsNullOrEmpty(device_code))
                {
                    if (chatrooms.ContainsKey(agency))
                    {
                        // Sends "assignment:<device id>:<assignment>:via Windows ms_pc (direct)"
                        // to the agency room. Returns false without sending when the device id is
                        // empty or that agency's room is not in the dictionary.
                        await chatrooms[agency].SendMessageToAll("assignment:" + device_code + ":" + assignment + ":via Windows " + returnDeviceType() + " (direct)");
                        result = true;
                    }
                }
            }
            return result;
        }

        public async Task<bool> SendChatMessage(int agency, string message, string messageId)
        {
            var result = false;

            var device_code = this.deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(device_code))
            {
                device_code = device_code.GetDeviceId();
                if (!String.IsNullOrEmpty(device_code))
                {
                    if (chatrooms.ContainsKey(agency))
                    {
                        // Only the free text is percent-encoded with Uri.EscapeDataString, so a
                        // colon in it becomes %3A and cannot split the colon-separated fields.
                        await chatrooms[agency].SendMessageToAll("chat:" + device_code + ":agency:" + agency.ToString() + ":" + System.Uri.EscapeDataString(message) + ":" + messageId + ":via Windows " + returnDeviceType() + " (direct)");
                        result = true;
                    }
                }
            }

            return result;
        }

        private string returnDeviceType()
        {
            return "ms" + "_pc";
        }

        public async Task ListenOnAllRooms()
        {
            if (connected)
            {
                A91Logger.WriteLine("XMPP: Connecting to all agency chat rooms");
                if (_agencyIds != null)
                {
                    foreach (int id in _agencyIds)
                    {
                        await ListenToAgency(id);
                    }
                }
            }
        }

        public async Task ListenToAgency(int id)
        {
            if(connected)
            {
                if(!chatrooms.ContainsKey(id))
                {
                    A91Logger.WriteLine("XMPP: Connecting to chat room for agency " + id.ToString());
                    var domain = "conference." + ConfigSettings.Instance["XMPPLoginServerName"]?.ToString();
                    // The room address is the agency id at the conference subdomain of the login
                    // server, so agency 7 gives 7@conference.<server>.
                    var chatroom = xmpp.CreateChatRoomSession(id.ToString() + "@" + domain);
                    // Adding the entry before the await marks the id as taken, so an overlapping
                    // call for the same agency skips it. The message callback is attached only
                    // after entering completes.
                    chatrooms.Add(id, chatroom);
                    await chatroom.EnterChatRoom();
                    chatroom.ResponseCallback += HandleMessage;
                }
            }
        }

        public void ListenToDirectMessages()
        {
            if (connected)
            {
                A91Logger.WriteLine("XMPP: Listening for direct messages");
                xmpp.SetDirectMessageListener(HandleDirectMessages);
            }
        }

        public async void HandleReconnectedEvent(object sender, EventArgs e)
        {
            // Clearing the dictionary makes ListenOnAllRooms enter every agency room again on the
            // new session. Rooms are joined before the direct-message listener is set, and
            // subscribers are notified last.
            A91Logger.WriteLine("We are handling a reconnect to XMPP");
            this.connected = true;
            this.chatrooms.Clear();
            await ListenOnAllRooms();
            ListenToDirectMessages();

            if (XmppReconnectedEvent != null)
            {
                this.XmppReconnectedEvent(this, new A91EventArgs());
            }
        }

        public void HandleDirectMessages(object inval)
        {
            // A payload that is not an XmlTag raises no event.
            if(inval is XmlTag)
            {
                if (DirectMessageReceivedEvent != null)
                {
                    this.DirectMessageReceivedEvent(this, new A91EventArgs() { XmlTag = (XmlTag)inval });
                }
            }
        }

        // Recieve incoming chat message
        public void HandleMessage(object inval)
        {
            // Expects a Tuple of the room session and the message tag. A message whose first
            // grandchild's content starts with "chat" is always passed on. Any other message is
            // dropped when its XML text matches an entry recorded less than 10 seconds ago. For
            // example, a non-chat message arriving twice 4 seconds apart is raised once, while a
            // repeat 12 seconds later is raised again.
            var tooOld = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 10));
            var isChat = false;
            if (((Tuple<ChatRoomSession, XmlTag>)inval).Item2.Children.Count > 0 && ((Tuple<ChatRoomSession, XmlTag>)inval).Item2.Children[0].Children.Count > 0 && ((Tuple<ChatRoomSession, XmlTag>)inval).Item2.Children[0].Children[0].Content.IndexOf("chat") == 0)
            {
                isChat = true;
            }
            if (isChat || _previouslyReceivedChatroomMessages.FirstOrDefault(x => x.Item2.Equals(((Tuple<ChatRoomSession, XmlTag>)inval).Item2.ToString()) && x.Item1 > tooOld) == null)
            {
                var messageEntry = new Tuple<DateTime, string>(DateTime.UtcNow, ((Tuple<ChatRoomSession, XmlTag>)inval).Item2.ToString());
                _previouslyReceivedChatroomMessages.Enqueue(messageEntry);
                if (inval is Tuple<ChatRoomSession, XmlTag>)
                {
                    if (ChatroomMessageReceivedEvent != null)
                    {
                        ChatroomMessageReceivedEvent(this, new A91EventArgs() { MultiUserSession = ((Tuple<ChatRoomSession, XmlTag>)inval).Item1, XmlTag = ((Tuple<ChatRoomSession, XmlTag>)inval).Item2 });
                    }
                }
            }
            else
            {
                A91Logger.WriteLine("Received dupe!!!!!!!!!!!!!!!!!!!!!!!!!");
            }
            Tuple<DateTime, string> item = null;
            // Drops the oldest entries until at most 100 remain, whether or not they are older
            // than 10 seconds.
            while (_previouslyReceivedChatroomMessages.Count > 100)
            {
                _previouslyReceivedChatroomMessages.TryDequeue(out item);
            }
        }

        #endregion

        public void HandleConnectionStatusChanged(object sender, XmppEventArgs e)
        {
            // The status text is stored in device settings before subscribers hear of it. The
            // client's sender is forwarded rather than this model.
            deviceSettingsModel.SetConnectionStatus(e.Status.ToString());
            if(this.XmppConnectionStatusChanged != null)
            {
                this.XmppConnectionStatusChanged(sender, new A91EventArgs() { XmppConnectionStatus = e.Status });
            }
        }
    }
}
