namespace XMPP
{
    /// <summary>
    /// Extension namespace
    /// The value to use for the xmlns="" attribute of the extension.
    /// </summary>
    public static class XMLNS
    {
        /// <summary>
        /// Namespaces are compared as exact strings, so each value must match what peers send,
        /// character for character. User Activity.
        /// </summary>
        public const string activity = "http://jabber.org/protocol/activity";

        /// <summary>
        /// Extensible Stanza Addressing
        /// </summary>
        // XEP-0033
        public const string address = "http://jabber.org/protocol/address";

        /// <summary>
        /// Advanced Message Processing
        /// </summary>
        // XEP-0079
        public const string amp = "http://jabber.org/protocol/amp";

        /// <summary>
        /// Error conditions of Advanced Message Processing.
        /// </summary>
        public const string amp_errors = "http://jabber.org/protocol/amp#errors";

        /// <summary>
        /// Bookmarks, kept in private XML storage.
        /// </summary>
        public const string bookmarks = "storage:bookmarks";

        /// <summary>
        /// SOCKS5 Bytestreams
        /// </summary>
        // XEP-0065
        public const string bytestreams = "http://jabber.org/protocol/bytestreams";

        /// <summary>
        /// Entity Capabilities
        /// </summary>
        // XEP-0115
        public const string caps = "http://jabber.org/protocol/caps";

        /// <summary>
        /// Chat States
        /// </summary>
        // XEP-0085
        public const string chatstates = "http://jabber.org/protocol/chatstates";

        /// <summary>
        /// Ad-Hoc Commands
        /// </summary>
        // XEP-0050
        public const string commands = "http://jabber.org/protocol/commands";

        /// <summary>
        /// Stream Compression.
        /// </summary>
        public const string compress = "http://jabber.org/protocol/compress";

        /// <summary>
        /// Service Discovery, queries for identities and features.
        /// </summary>
        public const string disco_info = "http://jabber.org/protocol/disco#info";

        /// <summary>
        /// Service Discovery, queries for items.
        /// </summary>
        public const string disco_items = "http://jabber.org/protocol/disco#items";

        /// <summary>
        /// Feature Negotiation.
        /// </summary>
        public const string feature_neg = "http://jabber.org/protocol/feature-neg";

        /// <summary>
        /// File transfer profile of Stream Initiation.
        /// </summary>
        public const string file_transfer = "http://jabber.org/protocol/si/profile/file-transfer";

        /// <summary>
        /// User Geolocation.
        /// </summary>
        public const string geoloc = "http://jabber.org/protocol/geoloc";

        /// <summary>
        /// Verifying HTTP Requests via XMPP
        /// </summary>
        // XEP-0070
        public const string http_auth = "http://jabber.org/protocol/http-auth";

        /// <summary>
        /// Bidirectional-streams Over Synchronous HTTP (BOSH)
        /// </summary>
        // XEP-0124
        public const string httpbind = "http://jabber.org/protocol/httpbind";

        /// <summary>
        /// In-Band Bytestreams
        /// </summary>
        // XEP-0047
        public const string ibb = "http://jabber.org/protocol/ibb";

        /// <summary>
        /// Default namespace of stanzas between a client and its server.
        /// </summary>
        public const string jabber_client = "jabber:client";

        /// <summary>
        /// Last Activity
        /// </summary>
        // XEP-0012
        public const string jabber_iq_last = "jabber:iq:last";

        /// <summary>
        /// Out of Band Data
        /// </summary>
        // XEP-0066
        public const string jabber_iq_oob = "jabber:iq:oob";

        /// <summary>
        /// Privacy Lists
        /// </summary>
        // XEP-0016
        public const string jabber_iq_privacy = "jabber:iq:privacy";

        /// <summary>
        /// In-Band Registration
        /// </summary>
        // XEP-0077
        public const string jabber_iq_register = "jabber:iq:register";

        /// <summary>
        /// Roster management.
        /// </summary>
        public const string jabber_iq_roster = "jabber:iq:roster";

        /// <summary>
        /// Jabber-RPC.
        /// </summary>
        public const string jabber_iq_rpc = "jabber:iq:rpc";

        /// <summary>
        /// Software Version.
        /// </summary>
        public const string jabber_iq_version = "jabber:iq:version";

        /// <summary>
        /// Default namespace of stanzas between servers.
        /// </summary>
        public const string jabber_server = "jabber:server";

        /// <summary>
        /// Server Dialback
        /// </summary>
        // XEP-0220
        public const string jabber_server_dialback = "jabber:server:dialback";

        /// <summary>
        /// Direct invitations to multi-user chat rooms.
        /// </summary>
        public const string jabber_x_conference = "jabber:x:conference";

        /// <summary>
        /// Data Forms
        /// </summary>
        // XEP-0004
        public const string jabber_x_data = "jabber:x:data";

        /// <summary>
        /// Out of Band Data attached to messages; the IQ form is jabber_iq_oob.
        /// </summary>
        public const string jabber_x_oob = "jabber:x:oob";

        /// <summary>
        /// User Mood.
        /// </summary>
        public const string mood = "http://jabber.org/protocol/mood";

        /// <summary>
        /// Multi-User Chat
        /// </summary>
        // XEP-0045
        public const string muc = "http://jabber.org/protocol/muc";

        /// <summary>
        /// Multi-User Chat Administration
        /// </summary>
        // XEP-0045
        public const string muc_admin = "http://jabber.org/protocol/muc#admin";

        /// <summary>
        /// Multi-User Chat Ownership
        /// </summary>
        // XEP-0045
        public const string muc_owner = "http://jabber.org/protocol/muc#owner";

        /// <summary>
        /// Request for a unique room name in Multi-User Chat.
        /// </summary>
        public const string muc_unique = "http://jabber.org/protocol/muc#unique";

        /// <summary>
        /// Multi-User Chat User States
        /// </summary>
        // XEP-0045
        public const string muc_user = "http://jabber.org/protocol/muc#user";

        /// <summary>
        /// User Nickname.
        /// </summary>
        public const string nick = "http://jabber.org/protocol/nick";

        /// <summary>
        /// Flexible Offline Message Retrieval.
        /// </summary>
        public const string offline = "http://jabber.org/protocol/offline";

        /// <summary>
        /// Publish-Subscribe.
        /// </summary>
        public const string pubsub = "http://jabber.org/protocol/pubsub";

        /// <summary>
        /// Error conditions of Publish-Subscribe.
        /// </summary>
        public const string pubsub_errors = "http://jabber.org/protocol/pubsub#errors";

        /// <summary>
        /// Publish-Subscribe event notifications.
        /// </summary>
        public const string pubsub_event = "http://jabber.org/protocol/pubsub#event";

        /// <summary>
        /// Publish-Subscribe owner use cases.
        /// </summary>
        public const string pubsub_owner = "http://jabber.org/protocol/pubsub#owner";

        /// <summary>
        /// Remote Controlling Clients.
        /// </summary>
        public const string rc = "http://jabber.org/protocol/rc";

        /// <summary>
        /// Roster Item Exchange.
        /// </summary>
        public const string rosterx = "http://jabber.org/protocol/rosterx";

        /// <summary>
        /// Result Set Management.
        /// </summary>
        public const string rsm = "http://jabber.org/protocol/rsm";

        /// <summary>
        /// Stanza Headers and Internet Metadata.
        /// </summary>
        public const string shim = "http://jabber.org/protocol/shim";

        /// <summary>
        /// Stream Initiation.
        /// </summary>
        public const string si = "http://jabber.org/protocol/si";

        /// <summary>
        /// Publishing Stream Initiation Requests.
        /// </summary>
        public const string sipub = "http://jabber.org/protocol/sipub";

        /// <summary>
        /// SOAP over XMPP.
        /// </summary>
        public const string soap = "http://jabber.org/protocol/soap";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string streams = "http://etherx.jabber.org/streams";

        /// <summary>
        /// User Tune.
        /// </summary>
        public const string tune = "http://jabber.org/protocol/tune";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_bind = "urn:ietf:params:xml:ns:xmpp-bind";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_e2e = "urn:ietf:params:xml:ns:xmpp-e2e";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_sasl = "urn:ietf:params:xml:ns:xmpp-sasl";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_session = "urn:ietf:params:xml:ns:xmpp-session";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_stanzas = "urn:ietf:params:xml:ns:xmpp-stanzas";

        /// <summary>
        /// XMPP Core
        /// </summary>
        public const string xmpp_streams = "urn:ietf:params:xml:ns:xmpp-streams";

        /// <summary>
        /// XMPP Core
        /// Transport Layer Security
        /// </summary>
        public const string xmpp_tls = "urn:ietf:params:xml:ns:xmpp-tls";

        /// <summary>
        /// Message Archiving
        /// </summary>
        // XEP-0136
        public const string xmpp_archive = "urn:xmpp:archive";

        /// <summary>
        /// Attention
        /// </summary>
        // XEP-0224
        public const string xmpp_attention = "urn:xmpp:attention:0";

        /// <summary>
        /// User Avatar, data node.
        /// </summary>
        public const string xmpp_avatar = "urn:xmpp:avatar:data";

        /// <summary>
        /// Blocking Command
        /// </summary>
        // XEP-0191
        public const string xmpp_blocking = "urn:xmpp:blocking";

        /// <summary>
        /// Bits of Binary
        /// </summary>
        // XEP-0231
        public const string xmpp_bob = "urn:xmpp:bob";

        /// <summary>
        /// CAPTCHA Forms
        /// </summary>
        // XEP-0158
        public const string xmpp_captcha = "urn:xmpp:captcha";

        /// <summary>
        /// Delayed Delivery
        /// </summary>
        // XEP-0203
        public const string xmpp_delay = "urn:xmpp:delay";

        /// <summary>
        /// Roster Versioning
        /// </summary>
        // XEP-0237
        public const string xmpp_features_rosterver = "urn:xmpp:features:rosterver";

        /// <summary>
        /// Jingle
        /// </summary>
        // XEP-0166
        public const string xmpp_jingle = "urn:xmpp:jingle:1";

        /// <summary>
        /// Jingle RTP Sessions
        /// </summary>
        // XEP-0167
        public const string xmpp_jingle_apps_rtp = "urn:xmpp:jingle:apps:rtp:1";

        /// <summary>
        /// Jingle transports. The trailing version number is part of the value, so a peer using
        /// another version will not match.
        /// </summary>
        public const string xmpp_jingle_transports_ibb = "urn:xmpp:jingle:transports:ibb:1";

        public const string xmpp_jingle_transports_ice_udp = "urn:xmpp:jingle:transports:ice-udp:1";

        public const string xmpp_jingle_transports_raw_udp = "urn:xmpp:jingle:transports:raw-udp:1";

        public const string xmpp_jingle_transports_s5b = "urn:xmpp:jingle:transports:s5b:1";

        /// <summary>
        /// Language Translation.
        /// </summary>
        public const string xmpp_langtrans = "urn:xmpp:langtrans";

        /// <summary>
        /// Language Translation item list.
        /// </summary>
        public const string xmpp_langtrans_items = "urn:xmpp:langtrans#items";

        /// <summary>
        /// Data Forms Media Element.
        /// </summary>
        public const string xmpp_media_element = "urn:xmpp:media-element";

        /// <summary>
        /// Portable Import/Export Format.
        /// </summary>
        public const string xmpp_pie = "urn:xmpp:pie:0";

        /// <summary>
        /// Ping
        /// </summary>
        // XEP-0199
        public const string xmpp_ping = "urn:xmpp:ping";

        /// <summary>
        /// Message Delivery Receipts
        /// </summary>
        // XEP-0184
        public const string xmpp_receipts = "urn:xmpp:receipts";

        /// <summary>
        /// Stream Management
        /// </summary>
        // XEP-0198
        public const string xmpp_sm = "urn:xmpp:sm:2";

        /// <summary>
        /// Stanza Session Negotiation
        /// </summary>
        // XEP-0155
        public const string xmpp_ssn = "urn:xmpp:ssn";

        /// <summary>
        /// Entity Time
        /// </summary>
        // XEP-0202
        public const string xmpp_time = "urn:xmpp:time";

        /// <summary>
        /// XMPP over BOSH.
        /// </summary>
        public const string xmpp_xbosh = "urn:xmpp:xbosh";

        /// <summary>
        /// Waiting Lists.
        /// </summary>
        public const string waitinglist = "http://jabber.org/protocol/waitinglist";

        /// <summary>
        /// Data Forms Layout.
        /// </summary>
        public const string xdata_layout = "http://jabber.org/protocol/xdata-layout";

        /// <summary>
        /// Data Forms Validation.
        /// </summary>
        public const string xdata_validate = "http://jabber.org/protocol/xdata-validate";

        /// <summary>
        /// XHTML-IM.
        /// </summary>
        public const string xhtml_im = "http://jabber.org/protocol/xhtml-im";
    }
}
