/*
 * Integration tests against a local XMPP server, plus offline tests of the XML parser and
 * tokenizer. Client builds an XMPPClient for a seeded device account. Stream logs an XMPPStream in
 * directly and starts a receive loop that records every stanza before dispatching it, so a test
 * can wait on raw stanzas with Seen while Disco or IM handlers on the same stream still run. The
 * network tests cover login, refusing plain authentication, direct messages, iq answers, roster
 * pushes, group-chat rooms and rejoining after a dropped link. The last four tests feed literal
 * strings to XmlParser and XmlTokenizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using XMPP;
using XMPP.Core;
using XMPP.Data;
using XMPP.Messaging;
using XMPP.XEP.Disco;
using XMPP.XEP.MUC;
using XMPP.XML;
using Xunit;

namespace Cyvatia.Tests
{
	// Runs against the local Prosody of stubs/start.sh (an account for each seeded device, password prefix + device key).
	public class XmppTests
	{
		/// <summary>
		/// Client and Stream read this with Keys[device], so a device number not listed here throws
		/// KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<int, string> Keys = new Dictionary<int, string> { { 101, "ab12cd" }, { 102, "xy34zw" }, { 103, "mn56pq" } };

		static XMPPClient Client(int device, string resource = null, string key = null)
		{
			// Unless a resource is given, it is the device number plus a random suffix below
			// 10000, so two clients of one device normally get separate sessions. Tests pass a
			// fixed resource when they want a nickname collision or a session takeover. The key
			// parameter replaces the device's own key to test a wrong password.
			return new XMPPClient("device" + device + "@localhost/" + (resource ?? device + "-" + new Random().Next(10000)), "YOUR_XMPP_PASSWORD_PREFIX" + (key ?? Keys[device]));
		}

		// A stream of the client's own classes, fed the way XMPPClient feeds its own; every stanza it gets is kept in seen.
		static async Task<XMPPStream> Stream(int device, List<XmlTag> seen)
		{
			var stream = new XMPPStream();
			Assert.True(await stream.Login(new JID("device" + device + "@localhost/" + device + "-stream"), "YOUR_XMPP_PASSWORD_PREFIX" + Keys[device]));
			// The loop runs detached and ends when Receive returns null. Each tag is added under
			// the lock before it is dispatched, so Seen can match a stanza even after a handler
			// has consumed it.
			_ = Task.Run(async () =>
			{
				for (List<XmlTag> tags; (tags = await stream.Receive()) != null;)
					foreach (var tag in tags)
					{
						lock (seen) seen.Add(tag);
						// Dispatching through trafficControl lets handlers bound to this stream,
						// such as Disco and IM, receive the stanza.
						stream.trafficControl.Dispatch(tag);
					}
			});
			return stream;
		}

		static bool Seen(List<XmlTag> seen, Func<XmlTag, bool> match)
		{
			// Takes the same lock as the receive loop. SpinUntil returns false after 5000 ms
			// without a match.
			return SpinWait.SpinUntil(() => { lock (seen) return seen.Any(match); }, 5000);
		}

		static string Body(XmlTag message)
		{
			// Returns the text of the first body child, or null when there is no body or the body
			// holds no text node; presence stanzas therefore yield null.
			return message.Children.FirstOrDefault(x => x.TagName == "body")?.Children.FirstOrDefault(x => x.TagType == XmlTagType.Text)?.Content;
		}

		[Fact]
		public async Task XmppLogsInAndRejectsAWrongPassword()
		{
			var client = Client(101);
			var statuses = new List<ConnectionStatus>();
			client.ConnectionStatusChanged += (s, e) => statuses.Add(e.Status);
			Assert.True(await client.Connect());
			Assert.Equal(ConnectionStatus.Connected, client.GetConnectionStatus());
			// Exactly two status changes are expected, Connecting then Connected, with nothing in
			// between.
			Assert.Equal(new[] { ConnectionStatus.Connecting, ConnectionStatus.Connected }, statuses.ToArray());
			client.Close();

			var wrong = Client(101, key: "WRONG");
			// A rejected password makes Connect return false rather than throw.
			Assert.False(await wrong.Connect());
			Assert.NotEqual(ConnectionStatus.Connected, wrong.GetConnectionStatus());
			wrong.Close();
		}

		[Fact]
		public async Task XmppSendsNoPasswordToAServerWithoutStartTls()
		{
			// The fake server uses a second loopback address on the standard client port, and the
			// JID's domain below points the login there.
			var listener = new TcpListener(IPAddress.Parse("127.0.0.2"), 5222);
			listener.Start();
			var login = new XMPPStream().Login(new JID("device101@127.0.0.2/101-plain"), "secret");
			// The features offer PLAIN but carry no starttls element, so the client has no way to
			// encrypt before authenticating.
			var features = Encoding.UTF8.GetBytes("<?xml version='1.0'?><stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' from='127.0.0.2' version='1.0'><stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mechanism>PLAIN</mechanism></mechanisms></stream:features>");
			string received = "";
			using (var server = await listener.AcceptTcpClientAsync())
			{
				var link = server.GetStream();
				var buffer = new byte[4096];
				// Reads until an "<auth" element shows up or the client closes (ReadAsync returns
				// 0). The features are sent once the data seen so far ends with the client's
				// opening stream tag.
				for (int count; !received.Contains("<auth") && (count = await link.ReadAsync(buffer, 0, buffer.Length)) > 0;)
				{
					received += Encoding.UTF8.GetString(buffer, 0, count);
					if (received.EndsWith("version='1.0'>"))
						await link.WriteAsync(features, 0, features.Length);
				}
			}
			listener.Stop();
			// Login must fail, and the assertion after it checks that no authentication element
			// was ever sent.
			Assert.False(await login);
			Assert.DoesNotContain("<auth", received);
		}

		[Fact]
		public async Task XmppDirectMessageReachesTheListener()
		{
			var sender = Client(101);
			var receiver = Client(102);
			var received = new List<string>();
			// The listener receives the message as an object, which is cast back to XmlTag to read
			// its body.
			receiver.SetDirectMessageListener(m => received.Add(Body((XmlTag)m)));
			Assert.True(await receiver.Connect());
			Assert.True(await sender.Connect());
			// The body holds an apostrophe, angle brackets and an ampersand, so it arrives
			// unchanged only if sending escapes it and receiving decodes it.
			Assert.True(await sender.CreateChatSession("device102@localhost").SendMessage("message:0:0:alert.mp3:it's <new> & urgent"));
			Assert.True(SpinWait.SpinUntil(() => received.Contains("message:0:0:alert.mp3:it's <new> & urgent"), 5000));
			sender.Close();
			receiver.Close();
		}

		[Fact]
		public async Task XmppAnswersARequestWithItsId()
		{
			var seen = new List<XmlTag>();
			var asker = await Stream(103, seen);
			var answerer = await Stream(102, new List<XmlTag>());
			// Constructing Disco on the answering stream is enough for it to answer disco#info
			// requests; the instance itself is not kept.
			new Disco(answerer);
			// This client registers no handler for the made-up namespace used below, so that
			// request must come back as an error.
			var client = Client(101, "101-asked");
			Assert.True(await client.Connect());

			// The ids are escaped in the request and compared in decoded form, so the reply must
			// carry the id back intact through escaping on both sides.
			await asker.Send("<iq type='get' id='info&apos;1' to='device102@localhost/102-stream'><query xmlns='http://jabber.org/protocol/disco#info'/></iq>");
			Assert.True(Seen(seen, x => x.TagName == "iq" && x.Attributes["id"] == "info'1" && x.Attributes["type"] == "result"));
			await asker.Send("<iq type='get' id='it&apos;s &lt;2&gt;' to='device101@localhost/101-asked'><query xmlns='urn:example:unknown'/></iq>");
			Assert.True(Seen(seen, x => x.TagName == "iq" && x.Attributes["id"] == "it's <2>" && x.Attributes["type"] == "error"));
			client.Close();
			asker.Close();
			answerer.Close();
		}

		[Fact]
		public async Task XmppRosterChangesComeBackFromTheServer()
		{
			const string jid = "device102@localhost";
			var seen = new List<XmlTag>();
			var stream = await Stream(103, seen);
			var im = new IM(null, stream);
			await im.Prepare();
			// Takes the current entry, applies the change, then waits until the roster holds a
			// non-null entry that differs from the one taken, i.e. the server's push has been
			// applied.
			async Task<RosterContact> Pushed(Func<Task<bool>> change)
			{
				var before = im.Roster[jid];
				Assert.True(await change());
				Assert.True(SpinWait.SpinUntil(() => im.Roster[jid] != null && im.Roster[jid] != before, 5000));
				return im.Roster[jid];
			}

			Assert.Equal("Engine 2", (await Pushed(() => im.AddToRoster(jid, "Engine 2"))).Handle);
			await Pushed(() => im.AddGroupToRosterItem(im.Roster[jid], null, "Station 1"));
			// Groups are sorted before comparing because the server's push may list them in any
			// order.
			Assert.Equal(new[] { "Station 1", "Station 2" }, (await Pushed(() => im.AddGroupToRosterItem(im.Roster[jid], null, "Station 2"))).Group.OrderBy(g => g));
			// Removing one group must leave the other in place.
			Assert.Equal(new[] { "Station 2" }, (await Pushed(() => im.DeleteGroupFromRosterItem(im.Roster[jid], null, "Station 1"))).Group);

			Assert.True(await im.DeleteRosterItem(im.Roster[jid]));
			Assert.True(await im.SendUnavailablePresence());
			// The server answers in order: once our own unavailable presence is back, the removal has been handled.
			Assert.True(Seen(seen, x => x.TagName == "presence" && x.Attributes.TryGetValue("type", out var type) && type == "unavailable" && x.Attributes.TryGetValue("from", out var from) && from == stream.jid.Jid));
			// The indexer returns null for a contact that is not on the roster.
			Assert.Null(im.Roster[jid]);
			stream.Close();
		}

		[Fact]
		public async Task XmppRoomMembersSeeEachOthersLines()
		{
			// A random room name keeps repeated runs out of each other's rooms.
			var room = new Random().Next(100000, 999999) + "@conference.localhost";
			// The second client's fixed resource is its room nickname, which the twin below
			// reuses.
			var clients = new[] { Client(101), Client(102, "102-room") };
			var lines = new[] { new List<string>(), new List<string>() };
			var sessions = new List<ChatRoomSession>();
			for (int i = 0; i < 2; i++)
			{
				Assert.True(await clients[i].Connect());
				var session = clients[i].CreateChatRoomSession(room);
				var seen = lines[i];
				// Callbacks arrive as a tuple of session and stanza. Only stanzas with a body are
				// recorded, under a lock because callbacks come from other threads.
				session.ResponseCallback += m => { var body = Body(((Tuple<ChatRoomSession, XmlTag>)m).Item2); if (body != null) lock (seen) seen.Add(body); };
				Assert.True(await session.EnterChatRoom());
				sessions.Add(session);
			}
			// The rooms keep no history: a line reaches only those whose joining the server has already seen.
			Assert.True(SpinWait.SpinUntil(() => sessions.All(s => s.RoomOccupants.Count == 2), 5000));
			await sessions[0].SendMessageToAll("response:1:CU-ACK:9407767:38");
			await sessions[1].SendMessageToAll("chat:2:agency:38:hello%20all:7:via Windows ms_pc (direct)");
			foreach (var seen in lines)
				Assert.True(SpinWait.SpinUntil(() => { lock (seen) return seen.Contains("response:1:CU-ACK:9407767:38") && seen.Contains("chat:2:agency:38:hello%20all:7:via Windows ms_pc (direct)"); }, 5000));

			// The room turns away a member whose nickname (its resource) is taken.
			var twin = Client(103, "102-room");
			// The twin belongs to another device, so its login succeeds; only entering the room
			// must fail.
			Assert.True(await twin.Connect());
			Assert.False(await twin.CreateChatRoomSession(room).EnterChatRoom());
			twin.Close();

			// A renamed member keeps its new nickname when it changes its status.
			string renamedFrom = null;
			// The "from" of a group-chat line is the room JID, a slash and the sender's nickname.
			sessions[1].ResponseCallback += m => { var tag = ((Tuple<ChatRoomSession, XmlTag>)m).Item2; if (Body(tag) == "renamed") renamedFrom = tag.Attributes["from"]; };
			await sessions[0].UpdateRoomNickname("Engine-1");
			// Changing the status after the rename must not bring back the old nickname.
			await sessions[0].ChangeAvailabilityStatus("on scene");
			await sessions[0].SendMessageToAll("renamed");
			Assert.True(SpinWait.SpinUntil(() => renamedFrom != null, 5000));
			Assert.Equal(room + "/Engine-1", renamedFrom);
			foreach (var client in clients)
				client.Close();
		}

		[Fact]
		public async Task XmppLogsInAgainAfterTheServerDropsTheLink()
		{
			// The fixed resource lets the second login below take over this session.
			var client = Client(103, "103-drop");
			var reconnected = new ManualResetEventSlim();
			client.ReconnectedEvent += (s, e) => reconnected.Set();
			Assert.True(await client.Connect());
			// Of three rooms, one is left and one session disposed before the drop: only the third is entered again.
			var number = new Random().Next(100000, 999999);
			// All three rooms share one random number so that this run's rooms are unique.
			var rooms = new[] { "kept", "left", "disposed" }.Select(name => client.CreateChatRoomSession(name + number + "@conference.localhost")).ToArray();
			foreach (var room in rooms)
				Assert.True(await room.EnterChatRoom());
			await rooms[1].ExitChatRoom();
			Assert.True(SpinWait.SpinUntil(() => rooms[1].RoomOccupants.Count == 0, 5000));
			bool heardByDisposed = false;
			// The handler is attached before Dispose, so any line delivered to the disposed
			// session would set the flag.
			rooms[2].ResponseCallback += m => heardByDisposed |= Body(((Tuple<ChatRoomSession, XmlTag>)m).Item2) == "line";
			rooms[2].Dispose();
			// A new session for the disposed room's JID, not entered through EnterChatRoom, sends
			// the line and must hear it while the disposed session stays silent.
			var watch = client.CreateChatRoomSession(rooms[2].Chatroom_JID);
			var heard = new ManualResetEventSlim();
			watch.ResponseCallback += m => { if (Body(((Tuple<ChatRoomSession, XmlTag>)m).Item2) == "line") heard.Set(); };
			await watch.SendMessageToAll("line");
			Assert.True(heard.Wait(5000));
			Assert.False(heardByDisposed);

			// A second login with the same resource makes Prosody close the first session.
			var intruder = Client(103, "103-drop");
			Assert.True(await intruder.Connect());
			intruder.Close();

			// Reconnecting may take longer than a single request, hence the ten-second wait.
			Assert.True(reconnected.Wait(10000));
			Assert.Equal(ConnectionStatus.Connected, client.GetConnectionStatus());
			// The joins went out before this line, so the rooms' answers to them are in once it comes back.
			var echoed = new ManualResetEventSlim();
			rooms[0].ResponseCallback += m => { if (Body(((Tuple<ChatRoomSession, XmlTag>)m).Item2) == "after the drop") echoed.Set(); };
			await rooms[0].SendMessageToAll("after the drop");
			Assert.True(echoed.Wait(5000));
			// Neither the room that was left nor the watching session was entered again after the
			// reconnect.
			Assert.Empty(rooms[1].RoomOccupants);
			Assert.Empty(watch.RoomOccupants);
			client.Close();
		}

		[Fact]
		public void XmppParserJoinsAStreamSplitAcrossReads()
		{
			var parser = new XmlParser();
			var first = parser.Parse("<?xml version='1.0'?><stream:stream xmlns='jabber:client' from='localhost' version='1.0'><stream:features><mechanisms xmlns='urn:ietf:params:xml:ns:xmpp-sasl'><mecha");
			// The open stream header comes back as the last tag even though it is never closed,
			// while the cut-off "<mecha" is held back.
			Assert.Equal("stream:stream", first.Last().TagName);
			// The next chunk completes the held text, so exactly one tag, the finished features
			// element, comes back.
			var features = parser.Parse("nism>PLAIN</mechanism></mechanisms></stream:features>").Single();
			var mechanisms = features.Children.Single();
			Assert.Equal("urn:ietf:params:xml:ns:xmpp-sasl", mechanisms.Namespace);
			Assert.Equal("PLAIN", mechanisms.Children.Single().Children.Single().Content);
		}

		[Fact]
		public void XmppParserCutsSeveralStanzasOutOfOneRead()
		{
			// The whitespace between stanzas is skipped, and the unfinished presence at the end is
			// held back rather than returned.
			var tags = new XmlParser().Parse("<iq type='result' id='a1'/> <message from=\"r@x/n\" type='groupchat'><body>b</body><x xmlns='muc'/></message><presence><sh");
			Assert.Equal(new[] { "iq", "message" }, tags.Select(x => x.TagName));
			Assert.Equal(XmlTagType.Empty, tags[0].TagType);
			Assert.Equal("a1", tags[0].Attributes["id"]);
			Assert.Equal("r@x/n", tags[1].Attributes["from"]);
			Assert.Equal(new[] { "body", "x" }, tags[1].Children.Select(x => x.TagName));
		}

		[Fact]
		public void XmppParserDecodesAndWriterEscapesText()
		{
			var message = new XmlParser().Parse("<message to='a&amp;b'><body>it&apos;s &lt;ok&gt; &amp; &#233;&#x20AC; &quot;x&quot;</body></message>").Single();
			Assert.Equal("a&b", message.Attributes["to"]);
			Assert.Equal("it's <ok> & é€ \"x\"", Body(message));
			// Writing escapes the special characters again and uses single-quoted attributes, but
			// leaves the decoded é and € as literal characters, not numeric references.
			Assert.Equal("<message to='a&amp;b'><body>it&apos;s &lt;ok&gt; &amp; é€ &quot;x&quot;</body></message>", message.ToString());
		}

		[Fact]
		public void XmppTokenizerPeeksTheTokensItReads()
		{
			// A tab and a newline separate the attributes, and the single-quoted value contains
			// double quotes.
			var tokenizer = new XmlTokenizer("<item\tjid='\"q\" x'\nname=\"a b\"/>");
			var tokens = new List<string>();
			// The value peeked before each Read must equal the token that Read then produces.
			for (string peeked = tokenizer.Peek?.Value; tokenizer.Read(); peeked = tokenizer.Peek?.Value)
			{
				tokens.Add(tokenizer.Value.Value);
				Assert.Equal(peeked, tokenizer.Value.Value);
				if (tokenizer.Value.Value == "name")
					Assert.Equal("a b", tokenizer.PeekWithOffset(3).Value);
			}
			// Both quote kinds come back as a "\"" token, and a value keeps any quote characters
			// that differ from its delimiter.
			Assert.Equal(new[] { "<", "item", "jid", "=", "\"", "\"q\" x", "\"", "name", "=", "\"", "a b", "\"", "/", ">" }, tokens);
			// "<a/>" has four tokens, so peeking five ahead goes past the end and returns null.
			Assert.Null(new XmlTokenizer("<a/>").PeekWithOffset(5));
		}
	}
}
