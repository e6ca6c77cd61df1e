namespace Util.Logger
{
	public enum LogMessageOrigin
	{
		App,
		GpsReceiver,
		Xmpp,
	}
}
