/*
 * A single argument bag shared by the app's events. Each raiser fills only what its event needs,
 * such as a device for a position update or a message and ringtone for a notification, and leaves
 * the other properties at their defaults. Handlers must therefore know which fields their event
 * sets.
 */
using System;
using System.Collections.Generic;
using XMPP.Data;
using XMPP.XEP.MUC;
using XMPP.XML;
using Util.Extensions;
using MiteRia.Data.Interface;

namespace MiteRia.Data {
	public class A91EventArgs : EventArgs {
		public ChatRoomSession MultiUserSession { get; set; }
		public XmlTag XmlTag { get; set; }
		public IChatMessage ChatMessage { get; set; }
		public IAlert Alert { get; set; }
		public IAgency Agency { get; set; }
		public IAssignment Assignment { get; set; }
		public IMarkerLocation MarkerLocation { get; set; }
		public IResource Resource { get; set; }
		public CyvatiaMapStyle MapStyle { get; set; }
		public bool Confirmed { get; set; }
		public object Window { get; set; }
		public IDevice Device { get; set; }
		public List<IDevice> Devices { get; set; }
		public IMembership Membership { get; set; }
		public ICyvatiaCoordinate Coordinate { get; set; }
		public float Bearing { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public Action<object> Callback { get; set; }
		public object Value { get; set; }
		public ConnectionStatus XmppConnectionStatus { get; set; }
		public string Ringtone { get; set; }
	}
}
