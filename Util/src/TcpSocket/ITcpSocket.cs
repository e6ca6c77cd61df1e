/*
 * Async TCP client contract covering connect, send, receive, Upgrade and close, plus connection
 * and security checks.
 */
using System.Threading.Tasks;

namespace Util.TcpSocket
{
	public interface ITcpSocket
	{
		Task<bool> Connect(string hostname, int portnumber);

		Task<bool> Send(string data);

		Task<string> Receive();

		Task<bool> Upgrade();

		bool IsConnected();

		void Close();

		bool IsSecure();
	}
}
