namespace XMPP.Messaging {
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using XMPP.Core;
    using XMPP.Util;

    /// <summary>
    /// Chat session for 1 on 1 communication with a contact
    /// </summary>
    public class ChatSession : IDisposable
    {
        // consumed objects from Client
        XMPPStream stream;
        XMPPClient client;

        /// <summary>
        /// Client generated thread id (send thread id=xxx attribute in message)
        /// </summary>
        public string ThreadId;
        /// <summary>
        /// Contact the communication chat session is with
        /// </summary>
        public string contact;
        /// <summary>
        /// Internal response action handler for this chat session
        /// </summary>
        public ReceiptAction ResponseCallback;
        /// <summary>
        /// Save 'chatstate' received messages in case user is away
        /// </summary>
        private string chat_state;
        private string ChatState
        {
            get { return chat_state; }
        }
        /// <summary>
        /// Is this chat session open
        /// </summary>
        public bool IsOpen = true;

        /// <summary>
        /// A chatsession is based on a thread id of xxxxxxxxxxx that gets sent through with <message type='chat' thread='xxxxxxxxxxx'</message>
        /// </summary>
        /// <param name="client">The consumer service</param>
        /// <param name="stream">The xml network stream</param>
        /// <param name="contact_jid">The bare jid of the contact</param>
        public ChatSession(XMPPClient client, XMPPStream stream, string contact_jid)
        {
            this.stream = stream;
            this.client = client;

            contact = contact_jid;
            // A new id for each session. It is the routing key for incoming messages and is
            // written into every outgoing message, so it must not change while the session is
            // open.
            ThreadId = Utilities.GenerateStanzaId(20);
            ResponseCallback = new ReceiptAction();

            // set default chat states to active
            chat_state = "active";

            // Dispose detaches this handler. Until then, the client's event keeps a reference to
            // this session.
            this.client.ClientReconnect += Reconnect;

            // request for all message tags now containing a thread attribute with this ThreadId
            this.stream.trafficControl.RequestThreadMessages(ThreadId, Handle_Thread_Response);
        }

        private async void Reconnect(object obj)
        {
        }


        /// <summary>
        ///     Set a users state for this chat, this can be singular or part of a message To the contact user
        /// </summary>
        /// <param name="chatstate">Any of the 5 possible chat states: active, composing, gone, inactive, paused</param>
         public async Task<bool> SetChatState(string chatstate)
        {
            // chatstate becomes the element name as given, in the chatstates namespace, so it must
            // be one of the five state names. The thread child ties the stanza to this session's
            // ThreadId.
            XML.XmlTag stanza = new Stanza
            {
                StanzaType = StanzaTypes.Message,
                IsClosed = true,
                From = stream.jid.Jid,
                To = contact,
                Type = "chat",
                Attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"id", Utilities.GenerateStanzaId(20)}
                },
                Children = new System.Collections.Generic.List<XML.XmlTag>
                {
                    new XML.XmlTag { TagName = "thread", IsClosed = true, Children = new System.Collections.Generic.List<XML.XmlTag> { new XML.XmlTag { TagType = XML.XmlTagType.Content, Content = ThreadId } } },
                    new XML.XmlTag
                    {
                        TagName = chatstate,
                        IsClosed = true,
                        Namespace = "http://jabber.org/protocol/chatstates"
                    }
                }
            };
            return await stream.SendXml(stanza);
        }

        /// <summary>
        /// Helper function to set chat state to 'Composing'
        /// </summary>
        public async Task<bool> StartComposition()
        {
            return await SetChatState("composing");
        }
        /// <summary>
        /// Helper function to set chat state to 'Paused'
        /// </summary>
        public async Task<bool> EndComposition()
        {
            return await SetChatState("paused");
        }
        /// <summary>
        /// Helper function to set chat state to 'Active'
        /// </summary>
        public async Task<bool> SetUserActive()
        {
            return await SetChatState("active");
        }
        /// <summary>
        /// Helper function to set chat state to 'Inactive'
        /// </summary>
        public async Task<bool> SetUserInactive()
        {
            return await SetChatState("inactive");
        }
        /// <summary>
        /// Helper function to set chat state to 'Gone'
        /// </summary>
        public async Task<bool> SetUserGone()
        {
            return await SetChatState("gone");
        }

        /// <summary>
        /// Send a message to the contact within this Chat Session.
        /// </summary>
        /// <param name="msg">The message to send</param>
        public async Task<bool> SendMessage(string msg)
        {
            XML.XmlTag message = new MessageTag
            {
                IsClosed = true,
                From = stream.jid.Jid,
                To = contact,
                Type = "chat",
                Body = msg,
                Thread = ThreadId
            };
            return await stream.SendXml(message);
        }

        /// <summary>
        /// Send a message to the contact within this Chat Session, together with a chat state.
        /// </summary>
        /// <param name="msg">The message to send</param>
        public async Task<bool> SendMessage(string msg, string chatstates)
        {
            XML.XmlTag message = new MessageTag
            {
                IsClosed = true,
                From = stream.jid.Jid,
                To = contact,
                Type = "chat",
                Body = msg,
                Thread = ThreadId,
                Children = new System.Collections.Generic.List<XML.XmlTag>()
                {
                    new XML.XmlTag
                    {
                        // As in SetChatState, the element name is taken verbatim and must be one
                        // of the five chat states.
                        TagName = chatstates,
                        TagType = XML.XmlTagType.Empty,
                        Namespace = "http://jabber.org/protocol/chatstates"
                    }
                }
            };

            return await stream.SendXml(message);
        }

        public async Task<bool> SendPresence(string show, string status)
        {
            XML.XmlTag presence = new Stanza
            {
                StanzaType = StanzaTypes.Presence,
                From = stream.jid.Jid,
                To = contact,
                Children = new System.Collections.Generic.List<XML.XmlTag>
                {
                    new XML.XmlTag
                    {
                        // show, status and priority "0" are always sent, even when show or status
                        // is null or empty. This presence is addressed only to this contact.
                        TagName = "show",
                        IsClosed = true,
                        Children = new System.Collections.Generic.List<XML.XmlTag>()
                        {
                            new XML.XmlTag()
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = show
                            }
                        }
                    },
                    new XML.XmlTag
                    {
                        TagName = "status",
                        IsClosed = true,
                        Children = new System.Collections.Generic.List<XML.XmlTag>
                        {
                            new XML.XmlTag()
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = status
                            }
                        }
                    },
                    new XML.XmlTag
                    {
                        TagName = "priority",
                        IsClosed = true,
                        Children = new System.Collections.Generic.List<XML.XmlTag>
                        {
                            new XML.XmlTag()
                            {
                                TagType = XML.XmlTagType.Content,
                                Content = "0"
                            }
                        }
                    }
                }
            };
            return await stream.SendXml(presence);
        }

        /// <summary>
        /// The top-level message handle for a thread this chatsession created (message was sent with 'thread' attribute )
        /// </summary>
        /// <param name="result">The resulting XmlTag stanza for this chatsession</param>
        private void Handle_Thread_Response(XML.XmlTag result)
        {
            // Only message stanzas are handled. Anything else on this thread is dropped without
            // reaching ResponseCallback.
            if (result.TagName.Equals("message"))
            {
                // The first child named after one of the five chat states wins. A message without
                // one, such as a plain body, leaves chat_state at its previous value.
                XML.XmlTag chatstate = result.Children.FirstOrDefault(x => ( x.TagName.Equals("active") 
                                                                         || x.TagName.Equals("composing")
                                                                         || x.TagName.Equals("gone")
                                                                         || x.TagName.Equals("inactive")
                                                                         || x.TagName.Equals("paused") ));

                if (chatstate != null)
                {
                    chat_state = chatstate.TagName;
                }
                // Callbacks run for every message on the thread, whether or not it carried a chat
                // state.
                ResponseCallback.DispatchActions(result);
            }
        }

        /// <summary>
        /// Cleaning up this chatsession
        /// </summary>
        public void Dispose()
        {
            // Exceptions are logged, not rethrown. If one step throws, the later ones are skipped
            // and IsOpen can stay true.
            try
            {
                client.ClientReconnect -= Reconnect;
                stream.trafficControl.Release(Handle_Thread_Response);
                // From here on, contact and ThreadId are null, so the send methods must not be
                // used on a disposed session.
                contact = null;
                IsOpen = false;
                ThreadId = null;
            }
            catch (Exception e)
            {
                XmppLogger.Exception("ChatSession.cs", MethodBase.GetCurrentMethod().Name, "Disposing ChatSession: " + e.Message);
            }
        }
    }
}
