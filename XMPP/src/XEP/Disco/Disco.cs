using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XMPP.Core;
using XMPP.Util;

namespace XMPP.XEP.Disco
{
    /// <summary>
    ///     Service Discovery implementation
    /// </summary>
    /// <see cref="https://xmpp.org/extensions/xep-0030.html" />
    public class Disco : IDisposable
    {
        private XMPPStream stream;

        public Disco(XMPPStream stream)
        {
            this.stream = stream;
            // Both handlers are released in Dispose using the same method groups, so those
            // handlers must stay unchanged.
            this.stream.trafficControl.RequestNamespace("http://jabber.org/protocol/disco#info", Handle_Disco_Info_Namespace);
            this.stream.trafficControl.RequestNamespace("http://jabber.org/protocol/disco#items", Handle_Disco_Items_Namespace);
        }

        /// <summary>
        ///     XEP-0030 §3.1 -> See Service Discovery recommendations on http://www.xmpp.org/extensions/xep-0030.html#outgoing<br/>
        ///     Ask a service for its Info,<br/>
        ///     you should get back a number of Identity tags and Feature tags
        /// </summary>
        public async Task QueryEntityInfo(string entity, Action<XML.XmlTag> callback)
        {
            // The random id pairs the response with this callback.
            string id = Utilities.GenerateStanzaId(20);

            // we have to request stanza before sending otherwise we get response too quickly
            stream.trafficControl.RequestStanza(id, delegate(XML.XmlTag payload)
            {
                // The callback receives the whole response stanza, not just the query child.
                callback.Invoke(payload);
            });

            XML.XmlTag stanza = new Stanza
            {
                StanzaType = StanzaTypes.IQ,
                Type = "get",
                To = entity,
                From = stream.jid.Jid,
                Id = id,
                Children = new List<XML.XmlTag>()
                {
                    new XML.XmlTag
                    {
                        TagName = "query",
                        Namespace = "http://jabber.org/protocol/disco#info",
                        TagType = XML.XmlTagType.Empty
                    }
                }
            };
            await stream.SendXml(stanza);
        }

        /// <summary>
        ///     XEP-0030 §3.2 -> See Service Discovery recommendations on http://www.xmpp.org/extensions/xep-0030.html#outgoing<br />
        ///     Ask a service for its Services and items,<br />
        ///     you should get back a number of Item tags with no children
        /// </summary>
        public async Task QueryEntityItems(string entity, Action<XML.XmlTag> callback)
        {
            string id = Utilities.GenerateStanzaId(20);

            // we have to request stanza before sending otherwise we get response too quickly
            stream.trafficControl.RequestStanza(id, delegate(XML.XmlTag payload)
            {
                callback.Invoke(payload);
            });

            XML.XmlTag stanza = new Stanza
            {
                StanzaType = StanzaTypes.IQ,
                IsClosed = true,
                Type = "get",
                To = entity,
                From = stream.jid.Jid,
                Id = id,
                Children = new List<XML.XmlTag>()
                {
                    new XML.XmlTag
                    {
                        TagName = "query",
                        TagType = XML.XmlTagType.Empty,
                        Namespace = "http://jabber.org/protocol/disco#items"
                    }
                }
            };
            await stream.SendXml(stanza);
        }

        /// <summary>
        ///     XEP-0030 §3.4 -> See Service Discovery recommendations on http://www.xmpp.org/extensions/xep-0030.html#outgoing
        ///     Ask a service for its Items within a node,<br/>
        ///     you should get back a number of Item tags which can have Children
        /// </summary>
        public async Task QueryItemForNodes(string entity, Action<XML.XmlTag> callback)
        {
            // Sends the same disco#items query as QueryEntityItems. No node attribute is added.
            await QueryEntityItems(entity, callback);
        }

        /// <summary>
        ///     <b>Disco#Items</b><br/>
        ///     Our Top-Level response handler for Disc#Items.<br/>
        ///     If no call back has been registered for the exact stanza ID it will arrive to this function.
        /// </summary>
        /// <param name="result">The resulting XmlTag stanza from disc#items</param>
        private void Handle_Disco_Items_Namespace(XML.XmlTag result)
        {
            if (result.TagName.Equals(StanzaTypes.IQ))
            {
                // Only iq stanzas addressed to our full or bare JID are handled. Anything else is
                // dropped.
                if (result.Attributes.ContainsKey("to") && (result.Attributes["to"].Equals(stream.jid.Jid) || result.Attributes["to"].Equals(stream.jid.BareJID())))
                {
                    if (result.Attributes.ContainsKey("type"))
                    {
                        switch (result.Attributes["type"])
                        {
                            case "get":
                                // this is a disco#items request from the server towards the client
                                // since the client shouldn't be owning any items we ignore this request
                                break;

                            // Results and errors with a registered stanza id go to their
                            // RequestStanza callbacks, so nothing is done here.
                            case "result":
                                break;

                            case "error":
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     <b>Disco#Info</b><br/>
        ///     Our Top-Level response handler for Disc#Info.<br />
        ///     If no call back has been registered for the exact stanza ID it will arrive to this function.
        /// </summary>
        /// <param name="result">The resulting XmlTag stanza from disc#info</param>
        private void Handle_Disco_Info_Namespace(XML.XmlTag result)
        {
            if (result.TagName.Equals(StanzaTypes.IQ))
            {
                if (result.Attributes.ContainsKey("to") && (result.Attributes["to"].Equals(stream.jid.Jid) || result.Attributes["to"].Equals(stream.jid.BareJID())))
                {
                    if (result.Attributes.ContainsKey("type"))
                    {
                        switch (result.Attributes["type"])
                        {
                            case "get":
                                
                                // A reply is only possible when the request names its sender,
                                // since that becomes the reply's "to".
                                if (result.Attributes.ContainsKey("from"))
                                {
                                    // The reply is sent synchronously, and the handler blocks
                                    // until SendXml completes.
                                    stream.SendXml(new Stanza
                                    {
                                        StanzaType = StanzaTypes.IQ,
                                        From = stream.jid.Jid,
                                        To = result.Attributes["from"],
                                        Type = "result",
                                        Id = result.Attributes.ContainsKey("id") ? result.Attributes["id"] : Utilities.GenerateStanzaId(20),
                                        Children = new List<XML.XmlTag>()
                                        {
                                            new XML.XmlTag
                                            {
                                                TagName = "query",
                                                Namespace = "http://jabber.org/protocol/disco#info",
                                                IsClosed = true,
                                                Children = new List<XML.XmlTag>()
                                                {
                                                    new XML.XmlTag
                                                    {
                                                        // Advertises one client identity and no feature
                                                        // elements.
                                                        TagName = "identity",
                                                        TagType = XML.XmlTagType.Empty,
                                                        Attributes = new Dictionary<string, string>
                                                        {
                                                            {"category", "client"},
                                                            {"type", "multi-platform"},
                                                            {"name", "WinXMPP"}
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }).Wait();
                                }
                                break;

                            case "result":
                                break;

                            case "error":
                                break;
                        }
                    }
                }
            }
        }

       public void Dispose()
        {
            // The stream must still be set, because this releases the handlers registered in the
            // constructor.
            stream.trafficControl.Release(Handle_Disco_Info_Namespace);
            stream.trafficControl.Release(Handle_Disco_Items_Namespace);
        }
    }
}
