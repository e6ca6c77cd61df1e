// Part of the dispatch-server stand-in: the server's own XMPP account ("dispatcher"), which pushes alert lines to
// device JIDs and response/assignment lines to the agency rooms, through the project's XMPP client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using XMPP;
using XMPP.XEP.MUC;

namespace DispatchServer
{
	public class Pusher
	{
		private readonly string _domain;
		private readonly XMPPClient _client;
		private readonly ConcurrentDictionary<int, ChatRoomSession> _rooms = new ConcurrentDictionary<int, ChatRoomSession>();

		public Pusher(string domain, string password)
		{
			_domain = domain;
			_client = new XMPPClient("dispatcher@" + domain + "/dispatch", password);
		}

		public void Start(IEnumerable<int> agencies)
		{
			if (!_client.Connect().Result)
				throw new InvalidOperationException("The dispatcher account could not log in to " + _domain);
			foreach (int agency in agencies)
			{
				ChatRoomSession room = _client.CreateChatRoomSession(agency + "@conference." + _domain);
				room.EnterChatRoom().Wait();
				_rooms[agency] = room;
			}
		}

		public void ToDevice(int deviceId, string body)
		{
			_client.CreateChatSession("device" + deviceId + "@" + _domain).SendMessage(body);
		}

		public void ToRoom(int agencyId, string body)
		{
			if (_rooms.TryGetValue(agencyId, out ChatRoomSession room))
				room.SendMessageToAll(body);
		}
	}
}
