/*
 * Handles the roster and presence side of an XMPP session on top of an XMPPStream. The constructor
 * registers two handlers with the stream's traffic control: one for roster IQs (jabber:iq:roster)
 * and one for presence stanzas. Prepare then fetches the roster and announces presence. Outgoing
 * requests use random 20-character stanza ids whose reply handler is registered before the stanza
 * is sent. Incoming pushes and presence updates change the shared Roster list, which the
 * roster-editing methods also read. Close disposes the chat sessions this object created and then
 * sends an unavailable presence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Sockets;
using XMPP;
using XMPP.XML;
using XMPP.Core;
using XMPP.Util;

namespace XMPP.Messaging
{
    public class IM : IDisposable
    {
        /// <summary>
        /// The local copy of the server roster. The initial roster reply, server pushes and
        /// incoming presence all write into it.
        /// </summary>
        Roster Client_Roster;
        XMPPStream stream;
        XMPPClient client;
        /// <summary>
        /// Sessions handed out by CreateChatSession, kept so that Close can dispose each one.
        /// </summary>
        List<ChatSession> chatSessions;
        /// <summary>
        /// Handlers are registered here, before Prepare sends anything, so roster pushes and
        /// presence that arrive during setup already have a handler.
        /// </summary>
        public IM(XMPPClient client, XMPPStream core)
        {
            stream = core;
            this.client = client;
            Client_Roster = new Roster();
            chatSessions = new List<ChatSession>();
            core.trafficControl.RequestNamespace("jabber:iq:roster", Handle_Jabber_IQ_Roster);
            core.trafficControl.RequestTagName(StanzaTypes.Presence, handlePresence);
        }

        /// <summary>
        /// Call once the stream is ready: the roster is requested first and the initial presence is
        /// sent after it.
        /// </summary>
        public async Task Prepare()
        {
             await ManageRoster();
        }

        public Roster Roster
        {
            get { return Client_Roster; }
        }

        async Task ManageRoster()
        {
            await RequestRoster(); 
            await SendPresence();
        }
        /// <summary>
        /// Sends a roster get and fills Client_Roster from the matching result. The returned flag
        /// is set when the send succeeds or when the reply handler has already run. The method does
        /// not wait for the reply.
        /// </summary>
        async Task<bool> RequestRoster()
        { 
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            // Registered before the send so that a reply arriving right after SendXml already
            // finds its handler.
            stream.trafficControl.RequestStanza(id, delegate(XmlTag iq_result)
            {
                // Only an iq of type "result" with this request's id is accepted. Replies of type
                // "error" or with another id are ignored.
                if (iq_result != null && iq_result.TagName.Equals(StanzaTypes.IQ) && iq_result.Attributes.ContainsKey("id") && iq_result.Attributes["id"].Equals(id) && iq_result.Attributes.ContainsKey("type") && iq_result.Attributes["type"].Equals("result"))
                {
                    iq_result = iq_result.Children.FirstOrDefault(x => x.TagName.Equals("query") && x.Namespace.Equals("jabber:iq:roster"));
                    if (iq_result != null)
                    {
                        foreach (XmlTag item in iq_result.Children)
                        {
                            // Items that lack a jid or a subscription attribute are skipped. A
                            // missing name becomes an empty string.
                            if (item.TagName.Equals("item") && item.Attributes.ContainsKey("jid") && item.Attributes.ContainsKey("subscription"))
                            {
                                RosterContact contact = new RosterContact(item.Attributes["jid"],
                                    item.Attributes.ContainsKey("name") ? item.Attributes["name"] : "",
                                    item.Attributes["subscription"]);
                                contact.Group.AddRange(Groups(item));
                                Client_Roster.Add(contact);
                            }
                        }
                        success = true;
                    }
                }
            });
            // Builds <iq type="get"><query xmlns="jabber:iq:roster"/></iq>, carrying the stream's
            // own JID as from.
            Stanza iq_request = new Stanza()
            {
                StanzaType=StanzaTypes.IQ,
                From = stream.jid.ToString(),
                Id = id,
                Type="get",
                IsClosed=true,
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        TagType=XmlTagType.Empty
                    }
                }
            };
            if (await stream.SendXml(iq_request))
            {
                success = true;
            }
            return success;
        }
        public async Task<bool> SendPresence()
        {
            return await SendPresence(null, null);
        }
        /// <summary>
        /// Wraps a single status text in a list and passes priority -127, the value that
        /// SendPresence treats as "no priority".
        /// </summary>
        public async Task<bool> SendPresence(string show, string status)
        {
            return await SendPresence(-127, show, status == null ? null : new List<string>() { status });
        }

        /// <summary>
        /// Builds and sends a presence with optional priority, show and status children. With no
        /// usable data the presence is sent as an empty tag.
        /// </summary>
        public async Task<bool> SendPresence(int priority, string show, List<string> status)
        {
            // Empty only when priority is -127 or lower and there is no show and no status. For
            // example, SendPresence(null, null) gives -127/null/null, so a bare <presence/> is
            // sent. Priority -5 with nothing else gives a content tag with no children.
            bool empty = priority < -126 && string.IsNullOrEmpty(show) && (status == null || status.Count < 1);
            XmlTag presence = new XmlTag()
            {
                TagName = StanzaTypes.Presence,
                TagType = empty ? XmlTagType.Empty : XmlTagType.ContentTag
            };
            if (!empty)
            { // non empty
                // Negative priorities are never written. Only 0 and above produce a <priority>
                // child, formatted with ToString.
                if (priority >= 0)
                {
                    presence.Children.Add(new XmlTag()
                    {
                        TagName = "priority",
                        IsClosed = true,
                        Children = new List<XmlTag>() { new XmlTag() { TagType = XmlTagType.Content, Content = priority.ToString() } }
                    });
                }
                if (!string.IsNullOrEmpty(show))
                {
                    presence.Children.Add(new XmlTag()
                    {
                        TagName = "show",
                        IsClosed = true,
                        Children = new List<XmlTag>() { new XmlTag() { TagType = XmlTagType.Content, Content = show } }
                    });
                }
                // Each string becomes its own <status> element, in list order.
                if (status != null)
                {
                    foreach (string item in status)
                    {
                        presence.Children.Add(new XmlTag()
                        {
                            TagName = "status",
                            IsClosed = true,
                            Children = new List<XmlTag>() { new XmlTag() { TagType = XmlTagType.Content, Content = item } }
                        });
                    }
                }
            }
            return await stream.SendXml(presence);
        }

        public async Task<bool> SendUnavailablePresence()
        {
            return await SendUnavailablePresence(null);
        }
        /// <summary>
        /// Sends presence type="unavailable". A non-empty status adds a &lt;status&gt; child;
        /// otherwise the tag is sent empty.
        /// </summary>
        public async Task<bool> SendUnavailablePresence(string status)
        {
            XmlTag presence = new XmlTag()
            {
                TagName = StanzaTypes.Presence,
                TagType = string.IsNullOrEmpty(status) ? XmlTagType.Empty : XmlTagType.ContentTag,
                Attributes = new Dictionary<string, string>() { { "type", "unavailable" } },
                IsClosed = true
            };
            if (!string.IsNullOrEmpty(status))
            {
                presence.Children.Add(new XmlTag()
                {
                    TagName = "status",
                    IsClosed = true,
                    Children = new List<XmlTag>() { new XmlTag() { TagType = XmlTagType.Content, Content = status } }
                });
            }
            return await stream.SendXml(presence);
        }

        /// <summary>
        /// Each call creates a new session, even for a JID that already has one. All of them are
        /// disposed by Close.
        /// </summary>
        public ChatSession CreateChatSession(string jid)
        {
            ChatSession session = new ChatSession(client, stream, jid);
            chatSessions.Add(session);
            return session;
        }


        /// <summary>
        /// Adds or updates one roster item with the given jid and name. It waits for the server
        /// reply for at most XMPPStream.ReplyTimeoutMilliseconds. Returns true only when a matching
        /// result arrives in time; a failed send or a timeout gives false.
        /// </summary>
        public async Task<bool> AddToRoster(string jid, string name)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on
            // whatever thread invokes the reply handler.
            var replied = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                // Success requires an empty iq of type "result" addressed to this stream's full
                // JID. Every reply, matching or not, completes the wait.
                if (result.TagName.Equals(StanzaTypes.IQ) && result.Attributes.ContainsKey("to") && result.Attributes["to"].Equals(stream.jid.ToString()) && result.Attributes.ContainsKey("type") && result.Attributes["type"].Equals("result") && result.TagType == XmlTagType.Empty)
                {
                    success = true;
                }
                replied.TrySetResult(success);
            });
            // The wait starts only after a successful send. If SendXml returns false, success is
            // still false and is returned at once.
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,
                From = stream.jid.ToString(),
                Id = id,
                Type = "set",
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        IsClosed = true,
                        Children = new List<XmlTag>()
                        {
                            new XmlTag()
                            {
                                TagName = "item",
                                TagType=XmlTagType.Empty,
                                Attributes = new Dictionary<string, string>(){ { "jid", jid }, { "name", name } }
                            }
                        }
                    }
                }
            }))
                await Task.WhenAny(replied.Task, Task.Delay(XMPPStream.ReplyTimeoutMilliseconds));
            return success;
        }

        // The <group> elements of a roster item, and its groups read back from them.
        static List<XmlTag> GroupTags(IEnumerable<string> groups)
        {
            return groups.Select(g => new XmlTag() { TagName = "group", IsClosed = true, Children = new List<XmlTag>() { new XmlTag() { TagType = XmlTagType.Content, Content = g } } }).ToList();
        }

        static IEnumerable<string> Groups(XmlTag item)
        {
            // Group tags with no child content are skipped, and only the first child's content is
            // read as the group name.
            return item.Children.Where(x => x.TagName.Equals("group") && x.Children.Count > 0).Select(x => x.Children[0].Content);
        }

        /// <summary>
        /// Adds a group to the contact's group list and sends the whole item, including every
        /// group, as a roster set. The result reflects whether the send succeeded, and the reply is
        /// not awaited.
        /// </summary>
        public async Task<bool> AddGroupToRosterItem(RosterContact contact, string resourcepart, string group)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            // This is the contact's own list, not a copy, so the local contact gains the group
            // before the server answers, even if the send then fails.
            List<string> groups = contact.Group;
            if (!groups.Contains(group)) { groups.Add(group); } // only add group if not already part of this
            // The handler may only set success to true. Once the method has returned, it no longer
            // changes the returned value.
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                if (result.TagName.Equals(StanzaTypes.IQ) && result.Attributes.ContainsKey("to") && result.Attributes["to"].Equals(stream.jid.ToString()) && result.Attributes.ContainsKey("type") && result.Attributes["type"].Equals("result") && result.TagType == XmlTagType.Empty)
                {
                    success = true;
                }
            });
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,
                Id = id,
                Type = "set",
                IsClosed=true,
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        IsClosed=true,
                        Children = new List<XmlTag>()
                        {
                            new XmlTag()
                            {
                                // A non-null resourcepart is appended to the bare JID. For
                                // example, "a@b" with "phone" gives jid "a@b/phone".
                                TagName = "item",
                                Attributes = new Dictionary<string, string>(){ { "jid", contact.BareJID + (resourcepart!=null? "/"+resourcepart : "") }, { "name", contact.Handle } },
                                IsClosed = true,
                                Children = GroupTags(groups)
                            }
                        }
                    }
                }
            })) { success = true; }

            return success;
        }
        /// <summary>
        /// The mirror of AddGroupToRosterItem. It removes the group from the contact's own list and
        /// then sends the item with the groups that remain.
        /// </summary>
        public async Task<bool> DeleteGroupFromRosterItem(RosterContact contact, string resourcepart, string group)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            List<string> groups = contact.Group;
            // Removing a group the contact does not have leaves the list unchanged, but the set is
            // still sent.
            if (groups.Contains(group)) { groups.Remove(group); } // only remove group if part of this
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                if (result.TagName.Equals(StanzaTypes.IQ) && result.Attributes.ContainsKey("to") && result.Attributes["to"].Equals(stream.jid.ToString()) && result.Attributes.ContainsKey("type") && result.Attributes["type"].Equals("result") && result.TagType == XmlTagType.Empty)
                {
                    success = true;
                }
            });
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,
                Id = id,
                Type = "set",
                IsClosed = true,
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        IsClosed=true,
                        Children = new List<XmlTag>()
                        {
                            new XmlTag()
                            {
                                TagName = "item",
                                Attributes = new Dictionary<string, string>(){ { "jid", contact.BareJID + (resourcepart!=null? "/"+resourcepart : "") }, { "name", contact.Handle } },
                                IsClosed = true,
                                Children = GroupTags(groups)
                            }
                        }
                    }
                }
            })) { success = true; }

            return success;
        }

        /// <summary>
        /// Clears the item's name by sending an empty name attribute through
        /// UpdateHandleForRosterItem.
        /// </summary>
        public async Task<bool> DeleteHandleForRosterItem(RosterContact contact, string resourcepart)
        {
            return await UpdateHandleForRosterItem(contact, resourcepart, "");
        }
        /// <summary>
        /// Sends a roster set that renames the item to handle while keeping its current groups. The
        /// local contact's Handle is not changed here; only a later server push would update
        /// Client_Roster.
        /// </summary>
        public async Task<bool> UpdateHandleForRosterItem(RosterContact contact, string resourcepart, string handle)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                if (result.TagName.Equals(StanzaTypes.IQ) && result.Attributes.ContainsKey("to") && result.Attributes["to"].Equals(stream.jid.ToString()) && result.Attributes.ContainsKey("type") && result.Attributes["type"].Equals("result") && result.TagType == XmlTagType.Empty)
                {
                    success = true;
                }
            });
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,
                Id = id,
                Type = "set",
                IsClosed=true,
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        IsClosed=true,
                        Children = new List<XmlTag>()
                        {
                            new XmlTag()
                            {
                                TagName = "item",
                                Attributes = new Dictionary<string, string>(){ { "jid", contact.BareJID + (resourcepart!=null? "/"+resourcepart : "") }, { "name", handle } },
                                IsClosed = true,
                                Children = GroupTags(contact.Group)
                            }
                        }
                    }
                }
            })) { success = true; }
            return success;
        }
        /// <summary>
        /// Asks the server to remove the contact by sending subscription="remove" for its bare JID.
        /// The local roster entry stays until a matching push reaches Handle_Jabber_IQ_Roster.
        /// </summary>
        public async Task<bool> DeleteRosterItem(RosterContact contact)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                if (result.TagName.Equals(StanzaTypes.IQ) && result.Attributes.ContainsKey("to") && result.Attributes["to"].Equals(stream.jid.ToString()) && result.Attributes.ContainsKey("type") && result.Attributes["type"].Equals("result") && result.TagType == XmlTagType.Empty)
                {
                    success = true;
                }
            });
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.IQ,
                From = stream.jid.ToString(),
                Id = id,
                Type = "set",
                IsClosed=true,
                Children = new List<XmlTag>()
                {
                    new XmlTag()
                    {
                        TagName="query",
                        Namespace="jabber:iq:roster",
                        IsClosed=true,
                        Children = new List<XmlTag>()
                        {
                            new XmlTag()
                            {
                                TagName = "item",
                                TagType=XmlTagType.Empty,
                                Attributes = new Dictionary<string, string>(){ { "jid", contact.BareJID }, { "subscription", SubscriptionType.Remove } }
                            }
                        }
                    }
                }
            })) { success = true; }
            return success;
        }

        /// <summary>
        /// Sends a presence type="subscribe" to the contact's bare JID. The return value is only
        /// the send result.
        /// </summary>
        public async Task<bool> Subscribe(RosterContact contact)
        {
            bool success = false;
            string id = Utilities.GenerateStanzaId(20);
            // Registers an id handler that does nothing with the reply.
            stream.trafficControl.RequestStanza(id, delegate(XmlTag result)
            {
                
            });
            if (await stream.SendXml(new Stanza()
            {
                StanzaType = StanzaTypes.Presence,
                Id = id,
                To = contact.BareJID,
                Type = "subscribe",
                TagType = XmlTagType.Empty
            })) { success = true; }
            return success;
        }

        /// <summary>
        /// Presence handler registered in the constructor. It only looks at presences whose to
        /// attribute equals this stream's full or bare JID; others, including those without a to,
        /// are ignored.
        /// </summary>
        void handlePresence(XmlTag result)
        {
            if (result.TagName.Equals(StanzaTypes.Presence) && result.Attributes.ContainsKey("to")) // handle to part of the presence message
            {
                if (result.Attributes["to"].Equals(stream.jid.Jid) || result.Attributes["to"].Equals(stream.jid.BareJID()))
                {
                    if (result.Attributes.ContainsKey("type")) // handle type of the presence message
                    {
                        switch (result.Attributes["type"])
                        {
                            // A probe is answered with the Roster's own ShowStatus and, if it is
                            // set, StatusMessage. The send is blocked on with Wait until it
                            // completes.
                            case "probe":
                                {
                                    string id = Utilities.GenerateStanzaId(20);
                                    Stanza presence = new Stanza()
                                    {
                                        StanzaType = StanzaTypes.Presence,
                                        From = stream.jid.Jid,
                                        Id = id,
                                        IsClosed = true,
                                        Children = new List<XmlTag>()
                                        {
                                            new XmlTag()
                                            { 
                                                TagName = "show",
                                                IsClosed = true,
                                                Children = new List<XmlTag>()
                                                {
                                                    new XmlTag()
                                                    {
                                                        TagType = XmlTagType.Content,
                                                        Content = this.Roster.ShowStatus
                                                    }
                                                }
                                            }
                                        }
                                    };
                                    if (!string.IsNullOrEmpty(this.Roster.StatusMessage))
                                    {
                                        presence.Children.Add(new XmlTag()
                                        {
                                            TagName = "status",
                                            IsClosed = true,
                                            Children = new List<XmlTag>()
                                            {
                                                new XmlTag()
                                                {
                                                    TagType = XmlTagType.Content,
                                                    Content = this.Roster.StatusMessage
                                                }
                                            }
                                        });
                                    }
                                    stream.SendXml(presence).Wait();
                                    break;
                                }
                            // An unavailable presence marks the sender as "xa" (ExtendedAway)
                            // rather than removing it, and only if the sender is in the roster.
                            case "unavailable":
                                {
                                    string from;
                                    if (result.Attributes.TryGetValue("from", out from))
                                    {
                                        this.Roster.SetShowStatus(from, ShowStates.ExtendedAway);
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else
                        if (result.Attributes.ContainsKey("from")) // handle from part of the presence message
                        {
                            if (!result.Attributes["from"].Equals(stream.jid.Jid)) // not a self presence message
                            {
                                // Updates apply only when the sender's bare JID matches a roster
                                // entry. The full sender JID is passed on, so the contact's
                                // setters receive the resource as well.
                                JID fromJID = new JID(result.Attributes["from"]);
                                // find the parent if exsisting roster contact
                                if (this.Roster.IndexOf(this.Roster.FirstOrDefault(x => x.BareJID.Equals(fromJID.BareJID()))) > -1)
                                {
                                    // Only the first <status> and the first <show> child are used.
                                    XmlTag status = result.Children.FirstOrDefault(x => x.TagName.Equals("status"));
                                    XmlTag show = result.Children.FirstOrDefault(x => x.TagName.Equals("show"));
                                    if (status != null && status.Children.Count > 0)
                                    {
                                        this.Roster.SetStatusMessage(fromJID.Jid, status.Children[0].Content);
                                    }
                                    if (show != null && show.Children.Count > 0)
                                    {
                                        this.Roster.SetShowStatus(fromJID.Jid, show.Children[0].Content);
                                    }
                                }
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Handler for IQs carrying the jabber:iq:roster namespace. Result IQs are accepted
        /// silently. For set pushes, the item is either answered with a subscribe presence or used
        /// to replace or remove the matching roster entry. Any other request with an id gets a
        /// result or error reply.
        /// </summary>
        void Handle_Jabber_IQ_Roster(XmlTag result)
        {
            bool success = false;
            // An iq without a to attribute counts as addressed to us. A type attribute is required
            // to decide how to handle it.
            if ((!result.Attributes.ContainsKey("to") || result.Attributes["to"].Equals(stream.jid.ToString())) && result.Attributes.ContainsKey("type")) // to the right person (no 'to' is for me) and has a type ( request, response or set )
            {
                if (result.Children.FirstOrDefault(x => x.TagName.Equals("query") && x.Namespace.Equals("jabber:iq:roster")) != null)
                {
                    string id = result.Attributes.ContainsKey("id") ? result.Attributes["id"] : "";
                    string type = result.Attributes["type"];
                    string from = result.Attributes.ContainsKey("from") ? result.Attributes["from"] : null;
                    // From here on, result refers to the query element, not the iq.
                    result = result.Children.FirstOrDefault(x => x.Namespace.Equals("jabber:iq:roster")); // grab the query child ( everything else is boring )
                    if (result != null)
                    {
                        if (type.Equals("result"))
                        {
                            // either response to our roster request ( contains all roster contacts ) version 2.0 or roster version update ( no roster contacts ) version 2.2
                            // need to double check everything is okay, so lets just give it a thumbs up
                            success = true;
                            // Returning here also skips the reply at the end, so result IQs are
                            // never answered.
                            return;
                        }
                        else
                        { // single roster update or remove
                            result = result.Children.FirstOrDefault(x => x.TagName.Equals("item")); // grab the item child
                            if (result != null)
                            {
                                // An item with ask="subscribe" triggers a subscribe presence sent
                                // to the push's from address and reusing its id. That address may
                                // be null when the push has no from.
                                if (result.Attributes.ContainsKey("ask") && result.Attributes["ask"].Equals("subscribe"))
                                {
                                    stream.SendXml(new Stanza()
                                    {
                                        StanzaType = StanzaTypes.Presence,
                                        Id = id,
                                        To = from,
                                        Type = "subscribe"
                                    });
                                    success = true;
                                }
                                else
                                { // roster update/delete or from the right person
                                    // Pushes are only applied when they come from no one or from
                                    // our own bare JID, and only when the item has a jid.
                                    if ((string.IsNullOrEmpty(from) || from.Equals(stream.jid.BareJID())) && result.Attributes.ContainsKey("jid")) // no from means its for me
                                    { // setting or removing
                                        RosterContact contact = new RosterContact(result.Attributes["jid"],
                                            result.Attributes.ContainsKey("name") ? result.Attributes["name"] : "",
                                            result.Attributes.ContainsKey("subscription") ? result.Attributes["subscription"] : "");
                                        contact.Group.AddRange(Groups(result));
                                        // A set that is not a removal replaces any entry with the
                                        // same bare JID, so a contact is never listed twice. For
                                        // example, a push for a@b drops the old a@b entry and then
                                        // appends the new one at the end.
                                        if (type.Equals("set") && contact.Subscription != SubscriptionType.Remove)
                                        {
                                            int index = Client_Roster.IndexOf(Client_Roster.FirstOrDefault(y => y.BareJID.Equals(contact.BareJID)));
                                            if (index > -1)
                                            {
                                                Client_Roster.RemoveAt(index);
                                            }
                                            Client_Roster.Add(contact);
                                            success = true;
                                        }
                                        else if (type.Equals("set") && contact.Subscription == SubscriptionType.Remove)
                                        {
                                            // A removal push deletes the entry if present. A push
                                            // for a contact that is not in the roster still counts
                                            // as success.
                                            int index = Client_Roster.IndexOf(Client_Roster.FirstOrDefault(y => y.BareJID.Equals(contact.BareJID)));
                                            if (index > -1)
                                            {
                                                Client_Roster.RemoveAt(index);
                                            }
                                            success = true;
                                        }
                                    }
                                }
                            }
                        }
                        // A request with an id gets an iq reply: "result" if the push was applied,
                        // otherwise "error". For example, a get with an item leaves success false
                        // and is answered with an error.
                        if (!string.IsNullOrEmpty(id))
                        {
                            stream.SendXml(new Stanza()
                            {
                                StanzaType = StanzaTypes.IQ,
                                From = stream.jid.ToString(),
                                Id = id,
                                Type = success ? "result" : "error"
                            });
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Any exception from disposing sessions or sending the unavailable presence is logged and
        /// swallowed. A failure partway stops the remaining steps.
        /// </summary>
        public void Close()
        {
            try
            {
                // close chat sessions
                foreach (ChatSession session in chatSessions)
                {
                    session.Dispose();
                }
                // send unavailable presence
                SendUnavailablePresence().Wait();
            }
            catch (Exception e)
            {
                XmppLogger.Exception("IM.cs", "Close", "Disposing IM: " + e.Message);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
    /// <summary>
    /// Values for the presence &lt;show&gt; element, as sent and stored by Roster.ShowStatus.
    /// </summary>
    public static class ShowStates
    {
        static public string Away = "away";
        static public string Chat = "chat";
        static public string DoNotDisturb = "dnd";
        static public string ExtendedAway = "xa";
    }
    /// <summary>
    /// Values of the roster item subscription attribute. Remove is the value sent and checked when
    /// items are deleted.
    /// </summary>
    public static class SubscriptionType
    {
        static public string None = "none";
        static public string To = "to";
        static public string From = "from";
        static public string Both = "both";
        static public string Remove = "remove";
    }
    /// <summary>
    /// A list of RosterContact plus the client's own show state and status message. A string
    /// indexer looks up contacts by bare JID.
    /// </summary>
    public class Roster : IList<RosterContact>
    {
        /// <summary>
        /// Backing field for ShowStatus. The constructor sets it to "chat".
        /// </summary>
        string _ShowStatus;
        public string StatusMessage;
        List<RosterContact> contacts;
        public string Version;
        public Roster()
        {
            contacts = new List<RosterContact>();
            Version = "";
            ShowStatus = ShowStates.Chat;
            StatusMessage = "";
        }

        public string ShowStatus
        {
            get { return _ShowStatus; }
            set
            {
                // Only the four ShowStates values are accepted. Any other value, including null,
                // is silently ignored and the old value kept.
                if (new string[] { ShowStates.Away, ShowStates.Chat, ShowStates.DoNotDisturb, ShowStates.ExtendedAway }.Contains(value))
                {
                    _ShowStatus = value;
                }
            }
        }

        /// <summary>
        /// Finds the contact by bare JID and forwards the full jid and status to it. Unknown JIDs
        /// are ignored.
        /// </summary>
        public void SetShowStatus(string jid, string status)
        {
            if (this[jid] != null)
            {
                this[jid].SetShowStatus(jid, status);
            }
        }

        /// <summary>
        /// Returns an empty string when no contact matches the jid's bare part.
        /// </summary>
        public string GetShowStatus(string jid)
        {
            string result = "";
            if (this[jid] != null)
            {
                result = this[jid].GetShowStatus(jid);
            }
            return result;
        }

        public void SetStatusMessage(string jid, string status)
        {
            if (this[jid] != null)
            {
                this[jid].SetStatusMessage(jid, status);
            }
        }

        public string GetStatusMessage(string jid)
        {
            string result = "";
            if (this[jid] != null)
            {
                result = this[jid].GetStatusMessage(jid);
            }
            return result;
        }

        #region IList<RosterContact> Members

        public int IndexOf(RosterContact item)
        {
            return contacts.IndexOf(item);
        }

        public void Insert(int index, RosterContact item)
        {
            contacts.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            contacts.RemoveAt(index);
        }

        public RosterContact this[int index]
        {
            get { return contacts[index]; }
            set { contacts[index] = value; }
        }

        /// <summary>
        /// Matching compares bare JIDs. For example, "a@b/phone" finds the entry whose BareJID is
        /// "a@b". Returns null when nothing matches.
        /// </summary>
        public RosterContact this[string jid]
        {
            get
            {
                JID jId = new JID(jid);
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].BareJID.Equals(jId.BareJID()))
                    {
                        return this[i];
                    }
                }
                return null;
            }
            // Every entry whose bare JID equals the value's is replaced. When none match, nothing
            // is added.
            set
            {
                for (int i = 0; i < Count; i++)
                {
                    if (this[i].BareJID.Equals(value.BareJID))
                    {
                        this[i] = value;
                    }
                }
            }
        }

        #endregion

        #region ICollection<RosterContact> Members

        public void Add(RosterContact item)
        {
            contacts.Add(item);
        }

        public void Clear()
        {
            contacts.Clear();
        }

        public bool Contains(RosterContact item)
        {
            return contacts.Contains(item);
        }

        public void CopyTo(RosterContact[] array, int arrayIndex)
        {
            contacts.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return contacts.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(RosterContact item)
        {
            return contacts.Remove(item);
        }
        #endregion

        #region IEnumerable<RosterContact> Members

        public IEnumerator<RosterContact> GetEnumerator()
        {
            return contacts.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return contacts.GetEnumerator();
        }

        #endregion
    }
}
