/*
 * Opens the client connection to the server and logs in. The steps are a TCP connect, a stream
 * header, STARTTLS when offered, SASL PLAIN, a stream restart, resource binding, and a session
 * request when the features ask for one. During login, replies are read one tag at a time through
 * ReadTag. ReadTag queues any surplus parsed tags in pending, and Receive hands those out first
 * afterwards. Sends are serialized by a semaphore. Every failure path logs a reason, closes the
 * socket and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Util.TcpSocket;
using XMPP.Util;
using XMPP.XML;

namespace XMPP.Core
{
    /// <summary>
    /// The XML stream to the server: login (STARTTLS, which every server but localhost must offer before the password is sent; SASL PLAIN, bind, session), sending and receiving stanzas.
    /// </summary>
    public class XMPPStream
    {
        /// <summary>
        /// Standard XMPP client-to-server port.
        /// </summary>
        const int Port = 5222;
        /// <summary>
        /// ReadTag gives up on a reply once this many milliseconds have passed.
        /// </summary>
        internal const int ReplyTimeoutMilliseconds = 10000;

        /// <summary>The full JID, the bound one after login.</summary>
        public JID jid;

        public TrafficControl trafficControl = new TrafficControl();

        ITcpSocket socket;
        /// <summary>
        /// Replaced by OpenStream at each stream header, since each restart begins a new XML
        /// document.
        /// </summary>
        XmlParser parser = new XmlParser();
        /// <summary>
        /// Tags parsed but not yet consumed by ReadTag; Receive returns them ahead of new data.
        /// </summary>
        readonly Queue<XmlTag> pending = new Queue<XmlTag>();
        /// <summary>
        /// Allows one writer at a time, so concurrent Send calls never interleave their XML on the
        /// socket.
        /// </summary>
        readonly SemaphoreSlim writing = new SemaphoreSlim(1);

        public async Task<bool> Login(JID requested, string password)
        {
            // Any earlier connection is closed and its leftover tags dropped, so no tag from it is
            // read here.
            socket?.Close();
            socket = new TcpSocket();
            pending.Clear();
            string domain = requested.Domainpart;
            if (!await socket.Connect(domain, Port).ConfigureAwait(false))
                return Fail("Cannot reach " + domain + ":" + Port);

            // Features are whatever tag ends the header read; null means no stream:features
            // arrived.
            var features = await OpenStream(domain).ConfigureAwait(false);
            if (features != null && features.Children.Any(x => x.TagName == "starttls"))
            {
                // After proceed, the socket upgrades to TLS and the stream is reopened, which
                // yields a fresh set of features.
                await Send("<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>").ConfigureAwait(false);
                if ((await ReadTag().ConfigureAwait(false))?.TagName != "proceed" || !await socket.Upgrade().ConfigureAwait(false))
                    return Fail("STARTTLS failed");
                features = await OpenStream(domain).ConfigureAwait(false);
            }
            if (features == null)
                return Fail("No stream features");
            // Unencrypted login is accepted only for localhost.
            if (!socket.IsSecure() && domain != "localhost")
                return Fail("No STARTTLS from " + domain + ": the password is not sent unencrypted");

            // SASL PLAIN sends an empty authorization id, NUL, localpart, NUL, password in UTF-8,
            // then Base64; e.g. user a with password b encodes the bytes of "\0a\0b".
            string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + requested.Localpart + "\0" + password));
            await Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + plain + "</auth>").ConfigureAwait(false);
            if ((await ReadTag().ConfigureAwait(false))?.TagName != "success")
                return Fail("Authentication failed for " + requested.BareJID());

            // After SASL success the stream restarts once more; these features decide whether a
            // session is requested below.
            features = await OpenStream(domain).ConfigureAwait(false);
            // The requested resource is escaped as XML text; with none, the bind element is empty.
            string resource = string.IsNullOrEmpty(requested.Resourcepart) ? "" : "<resource>" + SecurityElement.Escape(requested.Resourcepart) + "</resource>";
            await Send("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'>" + resource + "</bind></iq>").ConfigureAwait(false);
            // Follows iq, then bind, then jid in the first reply; a missing link anywhere in the
            // chain gives null.
            var bound = (await ReadTag().ConfigureAwait(false))?.Children.FirstOrDefault(x => x.TagName == "bind")?.Children.FirstOrDefault(x => x.TagName == "jid");
            if (features == null || bound == null || bound.Children.Count == 0)
                return Fail("Resource binding failed");
            // The JID comes from the server's answer and is not required to match the requested
            // resource.
            jid = new JID(bound.Children[0].Content);

            if (features.Children.Any(x => x.TagName == "session"))
            {
                await Send("<iq type='set' id='session'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>").ConfigureAwait(false);
                // The session reply is read and discarded without inspecting it.
                await ReadTag().ConfigureAwait(false);
            }
            XmppLogger.WriteLine("Logged in as " + jid);
            return true;
        }

        public async Task<bool> SendXml(XmlTag tag)
        {
            return await Send(tag.ToString()).ConfigureAwait(false);
        }

        public async Task<bool> Send(string xml)
        {
            // The field is read once, so the null check and the send use the same socket.
            var current = socket;
            if (current == null)
                return false;
            await writing.WaitAsync().ConfigureAwait(false);
            try
            {
                return await current.Send(xml).ConfigureAwait(false);
            }
            finally
            {
                writing.Release();
            }
        }

        /// <summary>The stanzas that arrived (maybe none) or null once the link is closed.</summary>
        public async Task<List<XmlTag>> Receive()
        {
            // Tags queued during login come first, ahead of newly parsed ones.
            var tags = new List<XmlTag>(pending);
            pending.Clear();
            // A null from the socket means the link closed; the queued tags copied above are
            // dropped with it.
            string data = await socket.Receive().ConfigureAwait(false);
            if (data == null)
                return null;
            tags.AddRange(parser.Parse(data));
            return tags;
        }

        public void Close()
        {
            socket?.Close();
        }

        async Task<XmlTag> OpenStream(string domain)
        {
            // A fresh parser for each stream header, since each restart begins a new XML document.
            parser = new XmlParser();
            await Send("<?xml version='1.0'?><stream:stream to='" + domain + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>").ConfigureAwait(false);
            XmlTag tag;
            // Skips every tag before stream:features; null ends the loop when ReadTag times out or
            // the link closes.
            while ((tag = await ReadTag().ConfigureAwait(false)) != null && tag.TagName != "stream:features")
                ;
            return tag;
        }

        async Task<XmlTag> ReadTag()
        {
            // The deadline is compared only after each receive completes, so it bounds the number
            // of receives rather than interrupting one.
            var until = DateTime.UtcNow.AddMilliseconds(ReplyTimeoutMilliseconds);
            while (pending.Count == 0)
            {
                string data = await socket.Receive().ConfigureAwait(false);
                if (data == null || DateTime.UtcNow > until)
                    return null;
                foreach (var tag in parser.Parse(data))
                    pending.Enqueue(tag);
            }
            return pending.Dequeue();
        }

        bool Fail(string reason)
        {
            XmppLogger.WriteLine(reason);
            // Closes the socket so a failed login leaves no connection open.
            socket.Close();
            return false;
        }
    }
}
