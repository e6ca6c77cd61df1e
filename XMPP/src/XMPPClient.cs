/*
 * Keeps one XMPP account online. Connect logs in once, then a background loop reads stanzas, pings
 * when the server is quiet, marks the link Delayed or drops it when pings go unanswered, and logs
 * in again with growing waits. Incoming stanzas go first to the stream's routing; then 1:1
 * messages go to the direct-message listener, and iq get/set requests that nothing handled get a
 * service-unavailable error. Close sets the flag the loops check and ends the stream. Status
 * events are raised only when the status actually changes.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using XMPP.Core;
using XMPP.Data;
using XMPP.Messaging;
using XMPP.Util;
using XMPP.XEP.MUC;
using XMPP.XML;

namespace XMPP
{
    /// <summary>
    /// Logs in to the server of the JID's domain, keeps the link alive (XEP-0199 ping) and logs in again by itself
    /// when the link drops or the first login fails.
    /// </summary>
    public class XMPPClient
    {
        /// <summary>
        /// Keep-alive timing: ping after 60 s without any stanza, report Delayed 10 s after an
        /// unanswered ping, and drop the link 30 s after it.
        /// </summary>
        static readonly TimeSpan PingAfter = TimeSpan.FromSeconds(60);
        static readonly TimeSpan DelayedAfter = TimeSpan.FromSeconds(10);
        static readonly TimeSpan DropAfter = TimeSpan.FromSeconds(30);

        readonly JID requested;
        readonly string password;
        readonly XMPPStream stream = new XMPPStream();
        readonly IM im;
        /// <summary>
        /// Bare JIDs of rooms opened through CreateChatRoomSession; messages from them are kept
        /// away from the direct-message listener. Locked because Dispatch reads it from the
        /// background loop.
        /// </summary>
        readonly List<string> rooms = new List<string>();
        Action<object> directMessageListener;
        ConnectionStatus status = ConnectionStatus.Disconnected;
        /// <summary>
        /// Set by Close and read by Run and ReadLoop so they stop reading and reconnecting.
        /// </summary>
        bool closed;

        public event EventHandler<XmppEventArgs> LogMessageEvent;
        public event EventHandler<XmppEventArgs> ConnectionStatusChanged;
        public event EventHandler ReconnectedEvent;
        /// <summary>Raised after a new login, before ReconnectedEvent; sessions rejoin here.</summary>
        public event Action<object> ClientReconnect;

        public XMPPClient(string jid, string password)
        {
            requested = new JID(jid);
            this.password = password;
            stream.jid = requested;
            im = new IM(this, stream);
            // XmppLogger is static, so each client forwards every library log line, including
            // those caused by other clients, to its own LogMessageEvent.
            XmppLogger.LogMessageEvent += (sender, e) => LogMessageEvent?.Invoke(this, e);
        }

        /// <summary>True once logged in; otherwise the client keeps trying in the background (see ReconnectedEvent).</summary>
        public async Task<bool> Connect()
        {
            closed = false;
            SetStatus(ConnectionStatus.Connecting);
            bool loggedIn = await Login().ConfigureAwait(false);
            SetStatus(loggedIn ? ConnectionStatus.Connected : ConnectionStatus.Reconnecting);
            // The loop starts whether or not the first login worked; with loggedIn false it begins
            // with a retry wait.
            _ = Task.Run(() => Run(loggedIn));
            return loggedIn;
        }

        public void Close()
        {
            closed = true;
            // Sends unavailable presence and the stream end only while linked, waiting at most one
            // second so Close cannot hang on a dead connection.
            if (status == ConnectionStatus.Connected || status == ConnectionStatus.Delayed)
                Task.Run(() => stream.Send("<presence type='unavailable'/></stream:stream>")).Wait(1000);
            stream.Close();
            SetStatus(ConnectionStatus.Disconnected);
        }

        public ConnectionStatus GetConnectionStatus()
        {
            return status;
        }

        public ChatRoomSession CreateChatRoomSession(string roomJid)
        {
            lock (rooms)
                rooms.Add(roomJid);
            return new ChatRoomSession(this, stream, roomJid);
        }

        public ChatSession CreateChatSession(string jid)
        {
            return im.CreateChatSession(jid);
        }

        /// <summary>The listener gets the message XmlTag of every 1:1 message (not groupchat, error or from a room).</summary>
        public void SetDirectMessageListener(Action<object> listener)
        {
            directMessageListener = listener;
        }

        async Task<bool> Login()
        {
            try
            {
                if (!await stream.Login(requested, password).ConfigureAwait(false))
                    return false;
                await im.Prepare().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                XmppLogger.Exception("XMPPClient.cs", "Login", ex.Message);
                return false;
            }
        }

        async Task Run(bool loggedIn)
        {
            int attempt = 0;
            while (!closed)
            {
                if (loggedIn)
                {
                    await ReadLoop().ConfigureAwait(false);
                    if (closed)
                        break;
                    XmppLogger.WriteLine("Link to the server lost");
                    SetStatus(ConnectionStatus.Reconnecting);
                    attempt = 0;
                }
                // The wait doubles and is capped at 60 seconds: attempt 0 waits 1 s, attempt 5
                // waits 32 s, and attempt 6 and later wait 60 s. attempt is reset to 0 after each
                // lost link.
                await Task.Delay(TimeSpan.FromSeconds(Math.Min(60, 1 << Math.Min(attempt++, 6)))).ConfigureAwait(false);
                if (closed)
                    break;
                loggedIn = await Login().ConfigureAwait(false);
                if (loggedIn && !closed)
                {
                    SetStatus(ConnectionStatus.Connected);
                    ClientReconnect?.Invoke(this);
                    ReconnectedEvent?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        async Task ReadLoop()
        {
            DateTime lastReceived = DateTime.UtcNow, lastPing = lastReceived;
            while (!closed)
            {
                var tags = await stream.Receive().ConfigureAwait(false);
                // A null from Receive means the stream ended; returning lets Run start
                // reconnecting.
                if (tags == null)
                    return;
                var now = DateTime.UtcNow;
                if (tags.Count > 0)
                {
                    lastReceived = now;
                    if (status == ConnectionStatus.Delayed)
                        SetStatus(ConnectionStatus.Connected);
                }
                foreach (var tag in tags)
                    Dispatch(tag);

                // A ping is pending while lastPing > lastReceived. Example: after 61 s of silence
                // a ping is sent; with no reply, status becomes Delayed after 10 s more and the
                // stream is closed after 30 s. Any received stanza moves lastReceived past
                // lastPing and clears the pending ping.
                if (lastPing <= lastReceived && now - lastReceived > PingAfter)
                {
                    lastPing = now;
                    await stream.Send("<iq type='get' id='" + Utilities.GenerateStanzaId(20) + "' to='" + requested.Domainpart + "'><ping xmlns='urn:xmpp:ping'/></iq>").ConfigureAwait(false);
                }
                else if (lastPing > lastReceived && now - lastPing > DropAfter)
                {
                    stream.Close();
                    return;
                }
                else if (lastPing > lastReceived && now - lastPing > DelayedAfter && status == ConnectionStatus.Connected)
                    SetStatus(ConnectionStatus.Delayed);
            }
        }

        void Dispatch(XmlTag tag)
        {
            // The routing result is kept so that an iq a registered handler has taken does not
            // also get an error reply.
            bool routed = stream.trafficControl.Dispatch(tag);
            string type, from, id;
            tag.Attributes.TryGetValue("type", out type);
            tag.Attributes.TryGetValue("from", out from);
            tag.Attributes.TryGetValue("id", out id);
            bool fromRoom;
            // Compared by bare JID, so any occupant of a room (room@host/nick) counts as coming
            // from the room.
            lock (rooms)
                fromRoom = rooms.Contains(new JID(from).BareJID());

            if (tag.TagName == StanzaTypes.Message && type != "groupchat" && type != "error" && !fromRoom)
                directMessageListener?.Invoke(tag);
            else if (tag.TagName == StanzaTypes.IQ && (type == "get" || type == "set") && !routed)
                _ = stream.Send("<iq type='error' id='" + SecurityElement.Escape(id) + "' to='" + SecurityElement.Escape(from) + "'><error type='cancel'><service-unavailable xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
        }

        void SetStatus(ConnectionStatus newStatus)
        {
            if (status == newStatus)
                return;
            status = newStatus;
            ConnectionStatusChanged?.Invoke(this, new XmppEventArgs { Status = newStatus, Message = newStatus.ToString() });
        }
    }
}
