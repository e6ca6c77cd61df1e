using System;
using System.Collections.Generic;
using System.Linq;
using XMPP.Util;
using XMPP.XML;

namespace XMPP.Core
{
    /// <summary>
    /// Routes each incoming stanza to every handler whose request matches it.
    /// </summary>
    public class TrafficControl
    {
        /// <summary>
        /// A route with Once set is removed after the first stanza it matches.
        /// </summary>
        class Route
        {
            public Func<XmlTag, bool> Match;
            public Action<XmlTag> Handler;
            public bool Once;
        }

        readonly List<Route> routes = new List<Route>();

        /// <summary>The next stanza with this id (once).</summary>
        public void RequestStanza(string id, Action<XmlTag> handler)
        {
            // Stanzas without an id yield null, which never equals a non-null id.
            Add(x => Attribute(x, "id") == id, handler, true);
        }

        /// <summary>Every stanza from this bare JID or one of its full JIDs.</summary>
        public void RequestStanzaFrom(string bareJid, Action<XmlTag> handler)
        {
            Add(x => new JID(Attribute(x, "from")).BareJID() == bareJid, handler, false);
        }

        /// <summary>Every stanza with a child in this namespace.</summary>
        public void RequestNamespace(string ns, Action<XmlTag> handler)
        {
            Add(x => x.Children.Any(c => c.Namespace == ns), handler, false);
        }

        public void RequestTagName(string name, Action<XmlTag> handler)
        {
            Add(x => x.TagName == name, handler, false);
        }

        public void RequestThreadMessages(string thread, Action<XmlTag> handler)
        {
            Add(x => x.TagName == StanzaTypes.Message && x.Children.Any(c => c.TagName == "thread" && c.Children.Any(t => t.Content == thread)), handler, false);
        }

        /// <summary>Drops every request of this handler.</summary>
        public void Release(Action<XmlTag> handler)
        {
            // Delegate equality compares target and method, so pass the same delegate that was
            // registered.
            lock (routes)
                routes.RemoveAll(r => r.Handler == handler);
        }

        /// <summary>Hands the stanza to the matching handlers; false when none matched.</summary>
        public bool Dispatch(XmlTag stanza)
        {
            List<Route> matched;
            lock (routes)
            {
                // Matching and removing once-routes happen under one lock, so a once-route fires
                // for only one stanza even when Dispatch runs concurrently.
                matched = routes.Where(r => r.Match(stanza)).ToList();
                routes.RemoveAll(r => r.Once && matched.Contains(r));
            }
            // Handlers run on the copied list outside the lock, so a handler may add or release
            // routes without changing this loop.
            foreach (var route in matched)
            {
                try
                {
                    route.Handler(stanza);
                }
                catch (Exception ex)
                {
                    // A failing handler is logged and does not stop the others.
                    XmppLogger.Exception("TrafficControl.cs", "Dispatch", ex.ToString());
                }
            }
            return matched.Count > 0;
        }

        void Add(Func<XmlTag, bool> match, Action<XmlTag> handler, bool once)
        {
            lock (routes)
                routes.Add(new Route { Match = match, Handler = handler, Once = once });
        }

        static string Attribute(XmlTag tag, string name)
        {
            string value;
            return tag.Attributes.TryGetValue(name, out value) ? value : null;
        }
    }
}
