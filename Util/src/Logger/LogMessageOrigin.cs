/*
 * Only three distinct origins exist; every other member is an alias sharing one of their values.
 */
namespace Util.Logger
{
	public enum LogMessageOrigin
	{
		App,
		GpsReceiver,
		Xmpp,
		Application = App,
		CORE = App,
		UI = App,
		UI_MESSAGE = App,
		WAPI = App,
		Gps = GpsReceiver,
		IXTAREN1 = GpsReceiver,
		XMPP = Xmpp,
		XmppConnection = Xmpp,
	}
}
