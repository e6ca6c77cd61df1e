/*
 * Manages one client's membership in a multi-user chat room over an existing XMPP stream. The
 * constructors register two handlers on the stream's traffic control. One handles muc#user
 * namespace stanzas and keeps RoomOccupants up to date. The other handles stanzas from the room
 * address, sets Subject and passes messages to the two ReceiptAction callbacks. EnterChatRoom sets
 * Nickname and EnteredRoom, so the calls that address this occupant by nickname depend on it
 * having run; the Restrict and Allow methods choose the history element it sends. Reconnect
 * rejoins after a client reconnect, and Dispose undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using XMPP.Core;
using XMPP.Util;
using XMPP.XML;

namespace XMPP.XEP.MUC
{
    
    /// <summary>
    /// Holds per-room state shared between the sending methods and the two stanza handlers: the
    /// nickname chosen on entry, the subject taken from subject-only messages, and the occupant
    /// list.
    /// </summary>
    public class ChatRoomSession : IDisposable
    {
        XMPPStream stream;

        /// <summary>
        /// Last room subject, taken from a groupchat message that has a subject but no body; starts
        /// empty and has no public reader.
        /// </summary>
        string Subject = "";

        XMPPClient client;

        /// <summary>
        /// Set true only by a successful EnterChatRoom and set false by ExitChatRoom; Reconnect
        /// reads it to decide whether to rejoin.
        /// </summary>
        public bool EnteredRoom = false;

        /// <summary>
        /// When non-empty, EnterChatRoom wraps it in a password element inside the join presence;
        /// the four-argument constructor sets it.
        /// </summary>
        public string Password = null;

        /// <summary>
        /// Bare room address: compared with the bare part of sender JIDs in the occupant handler,
        /// and suffixed with "/" plus a nickname to address an occupant.
        /// </summary>
        string chatroom_jid;

        public string Chatroom_JID
        {
            get { return chatroom_jid; }
        }

        /// <summary>
        /// Occupant nickname used in presences to the room; null until EnterChatRoom chooses one,
        /// and changed by UpdateRoomNickname only after the room accepts the new one.
        /// </summary>
        string Nickname;

        public string Availability;

        /// <summary>
        /// Last status text sent by ChangeAvailabilityStatus.
        /// </summary>
        public string StatusMessage;

        /// <summary>
        /// Receives a Tuple of this session and the stanza for each groupchat message from the
        /// room, subject changes included.
        /// </summary>
        public ReceiptAction ResponseCallback;

        /// <summary>
        /// Receives the bare stanza of each message of type chat routed to this session, which is
        /// how private messages from occupants arrive.
        /// </summary>
        public ReceiptAction PrivateMessage_ResponseCallback;

        /// <summary>
        /// Entries are matched by nickname: the presence handler replaces an entry with the same
        /// Name, renames one on status 303 and removes one on other unavailable presences.
        /// </summary>
        public List<MucUser> RoomOccupants;

        // 0 : chars          history_max_chars         (Recommended limit is 20KB, 1024*20 = 20480)
        // 1 : stanzas        history_max_stanzas       
        // 2 : seconds        history_seconds           (Fetch History for the last 'n' number of Seconds)
        // 3 : "since"        history_since
        int restrict_initial_history = -1;
        /// <summary>
        /// Only the field that matches the current restrict_initial_history code is read when
        /// joining; the others keep whatever they last held.
        /// </summary>
        int history_max_chars;
        int history_max_stanzas;
        int history_seconds;
        /// <summary>
        /// Null makes mode 3 fall back to one minute before the join.
        /// </summary>
        DateTime? history_since;

        /// <summary>
        /// Registering both handlers here routes room traffic to this session from creation until
        /// Dispose, even before EnterChatRoom is called.
        /// </summary>
        public ChatRoomSession(XMPPClient client, XMPPStream stream, string chatroom)
        {
            this.stream = stream;
            this.client = client;

            this.chatroom_jid = chatroom;

            // Starts empty and fills only from presence handled after construction.
            RoomOccupants = new List<MucUser>();

            this.client.ClientReconnect += Reconnect;

            
            // The callbacks are created before the handlers are registered, so a dispatch from an
            // early stanza never finds them null.
            ResponseCallback = new ReceiptAction();
            PrivateMessage_ResponseCallback = new ReceiptAction();

            // Request Namespace MUC User
            this.stream.trafficControl.RequestNamespace("http://jabber.org/protocol/muc#user", Handle_MUC_User_Namespace);
            // Request Stanzas from chatroom JID
            this.stream.trafficControl.RequestStanzaFrom(chatroom_jid, Handle_Message_Stanzas);
        }

        /// <summary>
        /// Same as the other constructor, but also stores the room password that EnterChatRoom
        /// sends.
        /// </summary>
        public ChatRoomSession(XMPPClient client, XMPPStream stream, string chatroom, string password)
        {
            this.stream = stream;
            this.client = client;
            this.Password = password;

            this.chatroom_jid = chatroom;

            RoomOccupants = new List<MucUser>();

            this.client.ClientReconnect += Reconnect;


            ResponseCallback = new ReceiptAction();
            PrivateMessage_ResponseCallback = new ReceiptAction();

            // Request Namespace MUC User
            this.stream.trafficControl.RequestNamespace("http://jabber.org/protocol/muc#user", Handle_MUC_User_Namespace);
            // Request Stanzas from chatroom JID
            this.stream.trafficControl.RequestStanzaFrom(chatroom_jid, Handle_Message_Stanzas);
        }

        /// <summary>
        /// async void because it is an event handler, so its exceptions do not reach any caller. It
        /// rejoins only a room that was entered and asks for just the last 5 seconds of history,
        /// overwriting any history mode chosen earlier.
        /// </summary>
        private async void Reconnect(object obj)
        {
            if (!EnteredRoom)
                return;
            RestrictHistorySeconds(5);
            await EnterChatRoom();
        }

        /// <summary>
        /// Selects mode 0; for example, RestrictHistoryChars(20480) makes the next join carry
        /// history maxchars='20480'.
        /// </summary>
        public void RestrictHistoryChars(int chars)
        {
            restrict_initial_history = 0;
            history_max_chars = chars;
        }

        /// <summary>
        /// Mode 0 with zero characters, so the join requests maxchars='0'.
        /// </summary>
        public void RestrictAllHistory()
        {
            restrict_initial_history = 0;
            history_max_chars = 0;
        }

        /// <summary>
        /// Selects mode 1; for example, 10 produces history maxstanzas='10'.
        /// </summary>
        public void RestrictHistoryStanzas(int stanzas)
        {
            restrict_initial_history = 1;
            history_max_stanzas = stanzas;
        }

        /// <summary>
        /// Selects mode 2; for example, 300 produces history seconds='300'.
        /// </summary>
        public void RestrictHistorySeconds(int secs)
        {
            restrict_initial_history = 2;
            history_seconds = secs;
        }

        /// <summary>
        /// Selects mode 3; the date is sent as UTC in the since attribute.
        /// </summary>
        public void RestrictHistorySince(DateTime since)
        {
            restrict_initial_history = 3;
            this.history_since = since;
        }

        /// <summary>
        /// Selects mode -1, under which EnterChatRoom adds no history element at all.
        /// </summary>
        public void AllowHistory()
        {
            restrict_initial_history = -1;
        }

        /// <summary>
        /// Builds a presence to room/nickname carrying a muc x element. It returns true only when
        /// SendXml reports success and RoomAccepts sees a non-error answer with the same id before
        /// the reply timeout.
        /// </summary>
        public async Task<bool> EnterChatRoom()
        {
            bool entered = false;

            // The nickname is the stream's resource part, or 8 generated characters when the JID
            // has none; any nickname set earlier by UpdateRoomNickname is overwritten here.
            if (!string.IsNullOrEmpty(stream.jid.Resourcepart))
                Nickname = stream.jid.Resourcepart;
            else
                Nickname = Utilities.GenerateStanzaId(8);

            XmlTag x = new XmlTag();
            x.TagName = "x";
            x.Namespace = "http://jabber.org/protocol/muc";

            // Add password tag if we have one
            if (!string.IsNullOrEmpty(Password))
            {
                // With a password, x gets a password child that wraps a content node holding the
                // password text.
                x.IsClosed = true;
                x.Children = new List<XmlTag>() { new XmlTag()
            {
                TagName = "password",
                IsClosed = true,
                Children = new List<XmlTag>() { new XmlTag()
                    {
                        TagType = XmlTagType.Content,
                        Content = Password
                    }
                }
            } };
            }
            else
                x.TagType = XmlTagType.Empty;

            // Allow Setting
            if (this.restrict_initial_history > -1)
            {
                // Any history mode forces x to an open tag, overriding the Empty type set when
                // there is no password, so the history child is written inside it.
                x.TagType = XmlTagType.Open;

                x.IsClosed = true;

                switch (this.restrict_initial_history)
                {
                    case 0:
                        x.Children.Add(new XmlTag()
                        {
                            TagName = "history",
                            TagType = XmlTagType.Empty,
                            Attributes = new Dictionary<string, string>() { { "maxchars", this.history_max_chars.ToString() } }
                        });
                        break;
                    case 1:
                        x.Children.Add(new XmlTag()
                        {
                            TagName = "history",
                            TagType = XmlTagType.Empty,
                            Attributes = new Dictionary<string, string>() { { "maxstanzas", this.history_max_stanzas.ToString() } }
                        });
                        break;
                    case 2:
                        x.Children.Add(new XmlTag()
                        {
                            TagName = "history",
                            TagType = XmlTagType.Empty,
                            Attributes = new Dictionary<string, string>() { { "seconds", this.history_seconds.ToString() } }
                        });
                        break;
                    case 3:
                        {
                            // With no date given, since becomes one minute before now. The value
                            // is stored in the field, so a later join reuses that same moment.
                            if (!this.history_since.HasValue)
                                this.history_since = DateTime.Now - new TimeSpan(0, 0, 60);

                            // Local time is converted to UTC and formatted with the invariant
                            // culture; for example, a local 14:30:00 at UTC+2 is written as
                            // 12:30:00Z.
                            x.Children.Add(new XmlTag()
                            {
                                TagName = "history",
                                TagType = XmlTagType.Empty,
                                Attributes = new Dictionary<string, string>() { { "since", this.history_since.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) } }
                            });
                            break;
                        }
                    default:
                        break;
                }
            }

            // The presence and the RoomAccepts waiter share this id, and the waiter is started
            // before SendXml, so an answer that arrives during the send is still caught.
            string id = Utilities.GenerateStanzaId(20);
            Task<bool> joined = RoomAccepts(id);

            var enter = await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Presence,

                IsClosed = true,

                From = stream.jid.Jid,

                To = chatroom_jid + "/" + Nickname,

                Id = id,

                Children = new List<XmlTag>() { x }

            });

            // joined is awaited only if the send succeeded; after a failed send the waiter is left
            // to run out on its own timeout.
            if (enter && await joined)
            {
                entered = true;
                this.EnteredRoom = entered;
            }

            return entered;
        }

        /// <summary>
        /// Sends an empty presence to room/newnick; a null or empty nick sends nothing. Nickname
        /// changes only if the room answers that id without an error within the timeout, so a
        /// refused nickname leaves the old one in place.
        /// </summary>
        public async Task UpdateRoomNickname(string nick)
        {
            if (!string.IsNullOrEmpty(nick))
            {
                var id = Utilities.GenerateStanzaId(20);
                Task<bool> renamed = RoomAccepts(id);

                var set_nickname = await stream.SendXml(new Stanza()
                {
                    StanzaType = StanzaTypes.Presence,
                    TagType = XmlTagType.Empty,
                    From = stream.jid.Jid,
                    Id = id,
                    To = chatroom_jid + "/" + nick,
                });
                if (set_nickname && await renamed)
                    Nickname = nick;
            }
        }

        // The room answers a presence with our own presence, or an error (wrong password, nickname taken), under the
        // same id: true when it answers without an error. Called before the presence is sent.
        private async Task<bool> RoomAccepts(string id)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline inside
            // the stanza handler that sets the result.
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Any stanza with this id counts as the answer: one without type='error' sets true,
            // one with it sets false, and TrySetResult ignores later stanzas with the same id.
            stream.trafficControl.RequestStanza(id, payload => answer.TrySetResult(!(payload.Attributes.ContainsKey("type") && payload.Attributes["type"].Equals("error"))));
            // WhenAny races the answer against the reply timeout, and the result is false when the
            // delay finishes first. Reading Result does not block, because that task has already
            // completed.
            return await Task.WhenAny(answer.Task, Task.Delay(XMPPStream.ReplyTimeoutMilliseconds)) == answer.Task && answer.Task.Result;
        }

        /// <summary>
        /// Asks the room, with a disco#info query on node x-roomuser-item, for the nickname
        /// reserved for this user. The method returns once the query is sent, and the answer
        /// arrives later through callback.
        /// </summary>
        public async Task RequestReservedRoomNickname(Action<string> callback)
        {
            string nickname = null;

            var id = Utilities.GenerateStanzaId(20);


            // The handler for the reply id passes the identity name only when the reply is an IQ
            // result, addressed to this full or bare JID, that holds a matching query with a text
            // identity; otherwise it passes null.
            stream.trafficControl.RequestStanza(id, (payload) =>
            {
                if (payload.TagName.Equals(StanzaTypes.IQ) && payload.Attributes.ContainsKey("to"))
                {
                    if (payload.Attributes["to"].Equals(stream.jid.Jid) || payload.Attributes["to"].Equals(stream.jid.BareJID()))
                    {
                        if (payload.Attributes.ContainsKey("type") && payload.Attributes["type"].Equals("result"))
                        {
                            var query = payload.Children.FirstOrDefault(x => x.TagName.Equals("query") && x.Namespace.Equals("http://jabber.org/protocol/disco#info") && x.Attributes.ContainsKey("node") && x.Attributes["node"].Equals("x-roomuser-item"));

                            if (query != null)
                            {
                                // An empty query tag has no identity to read, so nickname stays
                                // null.
                                if (query.TagType != XmlTagType.Empty)
                                {
                                    var identity = query.Children.FirstOrDefault(x =>
                                    x.TagName.Equals("identity") &&
                                    x.Attributes.ContainsKey("type") &&
                                    x.Attributes["type"].Equals("text") &&
                                    x.Attributes.ContainsKey("name"));

                                    if (identity != null)
                                    {
                                        nickname = identity.Attributes["name"];
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs for every stanza delivered to this handler, whatever its type, so an error
                // reply reaches the callback as null.
                callback.Invoke(nickname);
            });

            // Sent after the handler is registered, so the reply to this id already has a handler
            // to reach.
            await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,

                IsClosed = true,

                From = stream.jid.Jid,

                Id = id,

                To = chatroom_jid,

                Type = "get",

                Children = new List<XmlTag>()
                {
                    {new XmlTag() {
                        TagName = "query",
                        TagType = XmlTagType.Empty,
                        Attributes = new Dictionary<string, string>() {{ "node", "x-roomuser-item" } },
                        Namespace = "http://jabber.org/protocol/disco#info"
                    } }
                }

            });
        }

        /// <summary>
        /// Sends a presence with show 'xa' and the given status text to this occupant's room
        /// address. Null or empty text sends nothing and leaves StatusMessage unchanged, and no
        /// reply is awaited.
        /// </summary>
        public async Task ChangeAvailabilityStatus(string statusmessage)
        {
            if (!string.IsNullOrEmpty(statusmessage))
            {
                this.StatusMessage = statusmessage;

                //<presence to='coven@chat.shakespeare.lit/Thunder'> 
                //  <show>xa</show>
                //  <status>gone to the coconut farm</status> 
                //</presence>

                await stream.SendXml(new Stanza()
                {
                    StanzaType = StanzaTypes.Presence,
                    IsClosed = true,
                    From = stream.jid.Jid,
                    To = chatroom_jid + "/" + Nickname,
                    Children = new List<XmlTag>()
                    {
                        {new XmlTag { TagName = "show", IsClosed = true,Children= new List<XmlTag>() { new XmlTag () {TagType = XmlTagType.Content, Content = "xa" } } } },
                        {new XmlTag { TagName = "status", IsClosed = true, Children= new List<XmlTag>() { new XmlTag () {TagType = XmlTagType.Content, Content = this.StatusMessage } } } }
                    }
                });
            }
        }

        /// <summary>
        /// The invitation goes to the room itself, and its muc#user invite element names the user
        /// to be invited along with a reason element; no answer is awaited.
        /// </summary>
        public async Task InviteUserToChatroom(string user, string reason = "Invitation")
        {
            var id = Utilities.GenerateStanzaId(20);

            await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Message,
                IsClosed = true,
                From = stream.jid.Jid,
                Id = id,
                To = chatroom_jid,
                Children = new List<XmlTag>()
                    {
                        {new XmlTag
                        { TagName = "x",
                            IsClosed = true,
                            Namespace = "http://jabber.org/protocol/muc#user",
                            Children= new List<XmlTag>() { 
                                new XmlTag () {
                                    TagName = "invite",
                                    IsClosed = true,
                                    Attributes = new Dictionary<string, string>() { { "to", user } },
                                    Children = new List<XmlTag>() { new XmlTag() {TagName = "reason", IsClosed = true, Children = new List<XmlTag>() {
                                        new XmlTag() { TagType = XmlTagType.Content, Content = reason }
                                    }}}
                                }
                            }
                        } }
                    }
            });
        }
        
        /// <summary>
        /// Sends a groupchat body to the bare room address and returns after the send, without
        /// waiting for any reply.
        /// </summary>
        public async Task SendMessageToAll(string message)
        {
            //<message from='kingclaudius@shakespeare.lit/throne' 
            //    id='lh2bs617'
            //      to='coven@chat.shakespeare.lit'
            //          type='groupchat'>
            //  <body>Verily, full of isolation and heresy is Arianism</body>
            //</message>

            var message_id = Utilities.GenerateStanzaId(20);

            // Registers a handler that ignores any stanza carrying this message id.
            this.stream.trafficControl.RequestStanza(message_id, (payload) => { });

            await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Message,
                IsClosed = true,
                Id = message_id,
                From = stream.jid.Jid,
                To = chatroom_jid,
                Type = "groupchat",
                Children = new List<XmlTag>()
                {
                    {new XmlTag { TagName = "body", IsClosed = true,Children= new List<XmlTag>() { new XmlTag () {TagType = XmlTagType.Content, Content = message } } } },
                }
            });
        }

        /// <summary>
        /// Sends a private message to one occupant, addressed as room/recipient where recipient is
        /// a nickname, with type chat and no thread element.
        /// </summary>
        public async Task SendPrivateMessage(string recipient, string message)
        {

            //<message from='crone1@shakespeare.lit/desktop' to='coven@chat.shakespeare.lit/firstwitch' type='chat' xml:lang='en'>
            //  <thread>e0ffe42b28561960c6b12b944a092794b9683a38</thread>
            //  <body>Hail to thee</body>
            //</message>

            var id = Utilities.GenerateStanzaId(20);

            // As in SendMessageToAll, a stanza carrying this id is handed to a handler that does
            // nothing.
            this.stream.trafficControl.RequestStanza(id, (payload) => { });

            await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Message,
                IsClosed = true,
                From = stream.jid.Jid,
                Id = id,
                To = chatroom_jid + "/" + recipient,
                Type = "chat",
                Children = new List<XmlTag>()
                {
                    {new XmlTag { TagName = "body", IsClosed = true,Children= new List<XmlTag>() { new XmlTag () {TagType = XmlTagType.Content, Content = message } } } },
                }
            });
        }

        /// <summary>
        /// Sends an unavailable presence to this occupant's room address. EnteredRoom is cleared
        /// even if the send fails, which also stops Reconnect from rejoining; the handlers stay
        /// registered until Dispose.
        /// </summary>
        public async Task ExitChatRoom()
        {
            await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Presence,
                From = stream.jid.Jid,
                To = chatroom_jid + "/" + Nickname,
                Type = "unavailable"
            });
            EnteredRoom = false;
        }

        /// <summary>
        /// Only message stanzas are examined, split by type into groupchat and chat; messages of
        /// any other type, and all other stanza kinds, are dropped.
        /// </summary>
        public void Handle_Message_Stanzas(XmlTag payload)
        {
            if (payload.TagName.Equals(StanzaTypes.Message))
            {
                //<message from='coven@chat.shakespeare.lit/secondwitch'
                //   to='crone1@shakespeare.lit/desktop'
                //   type='groupchat'>
                //<subject>I'll give thee a wind.</subject>
                //</message>
                if (payload.Attributes.ContainsKey("type") && payload.Attributes["type"].Equals("groupchat"))
                {
                    // A groupchat message with a subject and no body is a subject change. A
                    // subject element with content replaces Subject, while an empty subject
                    // element leaves the old value.
                    var has_subject = payload.Children.FirstOrDefault(x => x.TagName.Equals("subject"));
                    if (has_subject != null)
                    {
                        var has_body = payload.Children.FirstOrDefault(x => x.TagName.Equals("body"));
                        if (has_body == null)
                        {
                            var get_subject = has_subject.Children.FirstOrDefault(x => x.TagType == XmlTagType.Content);
                            if (get_subject != null)
                            {
                                Subject = get_subject.Content;
                            }
                        }
                    }

                    // Dispatched for every groupchat message, subject change or not, together with
                    // this session so that one callback can tell rooms apart.
                    ResponseCallback.DispatchActions(new Tuple<ChatRoomSession, XmlTag>(this, payload));
                }
                else if (payload.Attributes.ContainsKey("type") && payload.Attributes["type"].Equals("chat"))
                {
                    // Private messages are dispatched as the raw stanza, without the session.
                    PrivateMessage_ResponseCallback.DispatchActions(payload);
                }
            }
        }

        /// <summary>
        /// A stanza is used only if it is addressed to this client's full or bare JID and comes
        /// from a valid JID whose bare part is the room and which has a resource, taken as the
        /// occupant's nickname. No type means an available presence, and type unavailable means a
        /// departure or a nickname change.
        /// </summary>
        public void Handle_MUC_User_Namespace(XmlTag payload)
        {
            if (payload != null)
            {
                if (payload.Attributes.ContainsKey("to"))
                {
                    if (payload.Attributes["to"].Equals(stream.jid.Jid) || payload.Attributes["to"].Equals(stream.jid.BareJID()))
                    {
                        if (payload.Attributes.ContainsKey("from") && !string.IsNullOrEmpty(payload.Attributes["from"]))
                        {
                            JID jid = new JID(payload.Attributes["from"]);
                            if (jid.IsValid && jid.BareJID().Equals(this.chatroom_jid))
                            {
                                if (!string.IsNullOrEmpty(jid.Resourcepart))
                                {
                                    var error = payload.Children.FirstOrDefault(x => x.TagName.Equals("error"));
                                    // An absent type is read as available; any type other than
                                    // unavailable falls through without touching the occupant
                                    // list.
                                    var type = payload.Attributes.ContainsKey("type") ? payload.Attributes["type"] : null;
                                    if (type == null)
                                    {
                                        // payload is reassigned step by step, first to the
                                        // muc#user x child and then to its item, so the lines that
                                        // follow work on the inner element.
                                        payload = payload.Children.FirstOrDefault(x => x.TagName.Equals("x") && x.Namespace.Equals("http://jabber.org/protocol/muc#user"));
                                        if (payload != null)
                                        {
                                            if (payload.TagType != XmlTagType.Empty)
                                            {
                                                var status_110 = payload.Children.FirstOrDefault(x => x.TagName.Equals("status") && x.Attributes.ContainsKey("code") && x.Attributes["code"].Equals("110"));
                                                var status_210 = payload.Children.FirstOrDefault(x => x.TagName.Equals("status") && x.Attributes.ContainsKey("code") && x.Attributes["code"].Equals("210"));
                                                var status_170 = payload.Children.FirstOrDefault(x => x.TagName.Equals("status") && x.Attributes.ContainsKey("code") && x.Attributes["code"].Equals("170"));

                                                payload = payload.Children.FirstOrDefault(x => x.TagName.Equals("item"));
                                                // A presence carrying status 210 is skipped and adds
                                                // no occupant.
                                                if (status_210 == null)
                                                {
                                                    if (payload != null)
                                                    {
                                                        // An item without both affiliation and role is
                                                        // ignored; Jid is filled only when the item carries
                                                        // a jid attribute.
                                                        if (payload.Attributes.ContainsKey("affiliation") && payload.Attributes.ContainsKey("role"))
                                                        {
                                                            MucUser occupant = new MucUser()
                                                            {
                                                                Name = jid.Resourcepart,
                                                                Affiliation = payload.Attributes["affiliation"],
                                                                Role = payload.Attributes["role"],
                                                                Jid = payload.Attributes.ContainsKey("jid") ? payload.Attributes["jid"] : null
                                                            };

                                                            // Upsert by nickname: for example, a second presence
                                                            // from room/alice with role moderator replaces the
                                                            // existing alice entry instead of adding a
                                                            // duplicate.
                                                            int replace_index = -1;

                                                            for (int i = 0; i < this.RoomOccupants.Count; i++)
                                                            {
                                                                if (this.RoomOccupants[i] != null && occupant.Name.Equals(this.RoomOccupants[i].Name))
                                                                {
                                                                    replace_index = i;
                                                                    break;
                                                                }
                                                            }

                                                            if (replace_index > -1)
                                                            {
                                                                this.RoomOccupants[replace_index] = occupant;
                                                            }
                                                            else
                                                                this.RoomOccupants.Add(occupant);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (type.Equals("unavailable"))
                                        {
                                            //<x xmlns='http://jabber.org/protocol/muc#user'>
                                            //    <status code='303'/>
                                            //    <item nick='thirdwitch'/>
                                            //</x>

                                            payload = payload.Children.FirstOrDefault(x => x.TagName.Equals("x"));
                                            if (payload != null)
                                            {
                                                // Status 303 marks a nickname change: the entry
                                                // under the old nickname, which is the sender's
                                                // resource, takes the item's nick and, when present,
                                                // its role, and keeps its affiliation and jid.
                                                if (payload.Children.FirstOrDefault(x => x.TagName.Equals("status") && x.Attributes.ContainsKey("code") && x.Attributes["code"].Equals("303")) != null)
                                                {
                                                    payload = payload.Children.FirstOrDefault(x => x.TagName.Equals("item") && x.Attributes.ContainsKey("nick") && !string.IsNullOrEmpty(x.Attributes["nick"]));
                                                    if (payload != null)
                                                    {
                                                        for (int i = 0; i < this.RoomOccupants.Count; i++)
                                                        {
                                                            MucUser occupant = this.RoomOccupants[i];
                                                            if (occupant.Name.Equals(jid.Resourcepart))
                                                            {
                                                                occupant.Name = payload.Attributes["nick"];
                                                                if (payload.Attributes.ContainsKey("role") && !string.IsNullOrEmpty(payload.Attributes["role"]))
                                                                {
                                                                    occupant.Role = payload.Attributes["role"];
                                                                }
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Any other unavailable presence with an x child
                                                    // means the occupant left: the first entry with that
                                                    // nickname is removed, and nothing happens if none
                                                    // matches.
                                                    try
                                                    {
                                                        MucUser occupant = null;

                                                        for (int i = 0; i < this.RoomOccupants.Count; i++)
                                                        {
                                                            MucUser mucUser = this.RoomOccupants[i];
                                                            if (mucUser.Name.Equals(jid.Resourcepart))
                                                            {
                                                                occupant = mucUser;
                                                                break;
                                                            }
                                                        }

                                                        if (occupant != null)
                                                        {
                                                            this.RoomOccupants.Remove(occupant);
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        // An exception during removal is logged by its
                                                        // message and not rethrown, so it does not escape
                                                        // the handler.
                                                        XmppLogger.Exception("ChatRoomSession.cs", "Handle_MUC_User_Namespace", ex.Message);
                                                    }
                                                }
                                            }

                                            if (error != null)
                                            {
                                                if (error.Attributes.ContainsKey("type") && error.Attributes["type"].Equals("cancel"))
                                                {
                                                    var not_acceptable = error.Children.FirstOrDefault(x => x.TagName.Equals("not-acceptable") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                    if (not_acceptable == null)
                                                    {
                                                        var conflict = error.Children.FirstOrDefault(x => x.TagName.Equals("conflict") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                        if (conflict == null)
                                                        {
                                                            var error_type_cancel = error.Children.FirstOrDefault(x => x.TagName.Equals("item-not-found") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                        }
                                                    }
                                                }
                                                else if (error.Attributes.ContainsKey("type") && error.Attributes["type"].Equals("auth"))
                                                {
                                                    var not_authorized = error.Children.FirstOrDefault(x => x.TagName.Equals("not-authorized") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                    if (not_authorized == null)
                                                    {
                                                        var registration_required = error.Children.FirstOrDefault(x => x.TagName.Equals("registration-required") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                        if (registration_required == null)
                                                        {
                                                            var forbidden = error.Children.FirstOrDefault(x => x.TagName.Equals("forbidden") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                        }
                                                    }
                                                }
                                                else if (error.Attributes.ContainsKey("type") && error.Attributes["type"].Equals("wait"))
                                                {
                                                    var service_unavailable = error.Children.FirstOrDefault(x => x.TagName.Equals("service-unavailable") && x.Namespace.Equals("urn:ietf:params:xml:ns:xmpp-stanzas"));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the reconnect subscription and both handler registrations made by the
        /// constructor. It sends no unavailable presence, so ExitChatRoom is needed first to
        /// actually leave the room.
        /// </summary>
        public void Dispose()
        {
            client.ClientReconnect -= Reconnect;
            stream.trafficControl.Release(Handle_MUC_User_Namespace);
            stream.trafficControl.Release(Handle_Message_Stanzas);
        }
    }

    /// <summary>
    /// One room occupant as seen in presence: Name is the nickname from the sender resource,
    /// Affiliation and Role come from the muc#user item, and Jid holds the item's jid attribute, or
    /// null when there is none.
    /// </summary>
    public class MucUser
    {
        public string Name;
        public string Affiliation;
        public string Role;
        public string Jid;
    }

}
