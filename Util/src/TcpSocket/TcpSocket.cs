/*
 * Wraps a TcpClient as a UTF-8 text connection that can be upgraded to TLS. Connect opens the
 * socket, and Send writes and flushes. Receive polls, waiting at most ReceiveWaitMilliseconds.
 * Upgrade swaps the stream for an SslStream that authenticates against the hostname given to
 * Connect. Any exception closes the connection, and _closed then keeps IsConnected false until the
 * next successful Connect.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Util.TcpSocket
{
	public class TcpSocket : ITcpSocket
	{
		private const int ReceiveWaitMilliseconds = 100;

		private TcpClient _client;
		private Stream _stream;
		private SslStream _sslStream;
		private string _hostname;
		private readonly byte[] _buffer = new byte[8192];
		private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
		/// <summary>
		/// A read that has not finished is kept here across Receive calls, so its bytes are not
		/// lost.
		/// </summary>
		private Task<int> _pendingRead;
		private bool _closed;

		public async Task<bool> Connect(string hostname, int portnumber)
		{
			try
			{
				_hostname = hostname;
				_client = new TcpClient();
				await _client.ConnectAsync(hostname, portnumber);
				_stream = _client.GetStream();
				_pendingRead = null;
				_closed = false;
				return true;
			}
			catch (Exception)
			{
				Close();
				return false;
			}
		}

		public async Task<bool> Send(string data)
		{
			if (!IsConnected())
				return false;
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(data);
				await _stream.WriteAsync(bytes, 0, bytes.Length);
				await _stream.FlushAsync();
				return true;
			}
			catch (Exception)
			{
				Close();
				return false;
			}
		}

		// Returns the text that arrives within a short wait, "" when nothing is waiting, and null once the peer has closed.
		public async Task<string> Receive()
		{
			if (!IsConnected())
				return null;
			try
			{
				if (_pendingRead == null)
					_pendingRead = _stream.ReadAsync(_buffer, 0, _buffer.Length);
				// If nothing arrives within 100 ms, the read stays pending and the next Receive
				// awaits the same task.
				if (await Task.WhenAny(_pendingRead, Task.Delay(ReceiveWaitMilliseconds)) != _pendingRead)
					return "";
				int count = await _pendingRead;
				_pendingRead = null;
				if (count == 0)
				{
					Close();
					return null;
				}
				// The shared decoder holds back a UTF-8 sequence split across reads and completes
				// the character on the next call.
				char[] chars = new char[_decoder.GetCharCount(_buffer, 0, count)];
				_decoder.GetChars(_buffer, 0, count, chars, 0);
				return new string(chars);
			}
			catch (Exception)
			{
				Close();
				return null;
			}
		}

		public async Task<bool> Upgrade()
		{
			// While a read is outstanding on the plain stream, it could consume handshake bytes,
			// so an upgrade is refused.
			if (!IsConnected() || _pendingRead != null)
				return false;
			try
			{
				// With leaveInnerStreamOpen false, disposing the SslStream in Close also disposes
				// the network stream under it.
				_sslStream = new SslStream(_stream, false);
				await _sslStream.AuthenticateAsClientAsync(_hostname);
				_stream = _sslStream;
				return true;
			}
			catch (Exception)
			{
				_sslStream = null;
				Close();
				return false;
			}
		}

		public bool IsConnected()
		{
			return !_closed && _client != null && _client.Connected;
		}

		public void Close()
		{
			_closed = true;
			_stream?.Dispose();
			_client?.Close();
		}

		public bool IsSecure()
		{
			return _sslStream != null && _sslStream.IsAuthenticated;
		}
	}
}
