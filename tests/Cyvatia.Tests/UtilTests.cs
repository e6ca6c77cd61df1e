/*
 * Exercises Util helpers in isolation: edit tracking in NotifyBase, the configuration reader,
 * string and time extensions, the JSON converters that map interfaces to concrete classes, and
 * TcpSocket against a loopback TcpListener. The nested types are small fixtures for the NotifyBase
 * and converter tests. The TcpSocket tests accept the peer side through the listener, so they can
 * write and read raw bytes and close the connection at chosen points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Util.Configuration;
using Util.Extensions;
using Util.JSON;
using Util.MVVM;
using Xunit;

namespace Cyvatia.Tests
{
	public class UtilTests
	{
		public interface IPart { string Name { get; set; } }

		/// <summary>
		/// Each setter raises a change with its property name, and those names are what
		/// EditedProperties records while the object is in edit mode.
		/// </summary>
		public class Part : NotifyBase<Part>, IPart
		{
			private string _name;
			private int _count;
			public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
			public int Count { get { return _count; } set { _count = value; OnPropertyChanged("Count"); } }
		}

		/// <summary>
		/// The constructor is private, so instances come only from the implicit conversion, as in
		/// Distance = 2.5f.
		/// </summary>
		public class Meters : CustomValueType<Meters, float>
		{
			private Meters(float value) : base(value) { }
			public static implicit operator Meters(float value) { return new Meters(value); }
		}

		public class Holder
		{
			/// <summary>
			/// Each converter is given the interface and the concrete class, so JSON read back into
			/// these properties is built as Part objects.
			/// </summary>
			[JsonConverter(typeof(InterfaceConverter<IPart, Part>))]
			public IPart One { get; set; }
			[JsonConverter(typeof(ListTypeConverter<IPart, Part>))]
			public List<IPart> List { get; set; }
			[JsonConverter(typeof(ObservableCollectionTypeConverter<IPart, Part>))]
			public ObservableCollection<IPart> Collection { get; set; }
			public Meters Distance { get; set; }
		}

		[Fact]
		public void NotifyBaseCancelEditRollsBackAndEndEditKeeps()
		{
			var part = new Part { Name = "a", Count = 1 };
			part.BeginEdit();
			part.Name = "b";
			Assert.True(part.InEditMode);
			// Only the property changed after BeginEdit is listed, not Count.
			Assert.Equal(new List<string> { "Name" }, part.EditedProperties);
			part.CancelEdit();
			Assert.Equal("a", part.Name);
			Assert.False(part.ContainsEdits());

			part.BeginEdit();
			part.Count = 5;
			part.EndEdit();
			Assert.False(part.InEditMode);
			Assert.Equal(5, part.Count);
			// The edit-state members are kept out of the serialized form.
			Assert.DoesNotContain("InEditMode", JsonConvert.SerializeObject(part));
		}

		[Fact]
		public void ConfigSettingsReadsTransformAndAppSettings()
		{
			var config = ConfigSettings.Instance;
			Assert.Equal("localhost", config["XMPPLoginServerName"]);
			// Values come back as objects: Beta as a bool, and DesktopVersion and Stacks as JSON
			// text that is parsed here.
			Assert.True((bool)config["Beta"]);
			Assert.Equal("YOUR_DESKTOP_API_KEY", config["DesktopAPIKey"]);
			Assert.Equal("1.12.0.0", (string)JObject.Parse((string)config["DesktopVersion"])["Version"]);
			Assert.NotNull(JObject.Parse(config["Stacks"] as string).SelectToken("EU.AccessServer"));
			Assert.False(config.IsSandbox());
		}

		[Fact]
		public void ExtensionsSplitDeviceCodeConvertTimeAndMapNames()
		{
			Assert.Equal("12", "12-abESxy".GetDeviceId());
			Assert.Equal("abESxy", "12-abESxy".GetDeviceKey());
			// 1577836800 is 18262 days (50 years with 12 leap days) times 86400 seconds, counted
			// from the Unix epoch.
			Assert.Equal(1577836800, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToUnixTimeStamp());
			// The comparison is made in UTC, so the machine's time zone cannot change the result.
			Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), 1577836800.ToDateTime().ToUniversalTime());
			Assert.Equal(CyvatiaMapRoutingMode.Ground, RouteOptimizationPreferenceConverter.StringToCyvatiaMapRoutingMode(RouteOptimizationPreferenceConverter.ToPlainString(CyvatiaMapRoutingMode.Ground)));
			// Lowercase "aerial" is accepted, and "Roadmap" maps to Road.
			Assert.Equal(CyvatiaMapStyle.Aerial, RouteOptimizationPreferenceConverter.StringToCyvatiaMapStyle("aerial"));
			Assert.Equal(CyvatiaMapStyle.Road, RouteOptimizationPreferenceConverter.StringToCyvatiaMapStyle("Roadmap"));
		}

		[Fact]
		public void JsonConvertersCreateConcreteTypesAndValueTypesStayNumbers()
		{
			var holder = new Holder
			{
				One = new Part { Name = "one" },
				List = new List<IPart> { new Part { Name = "two" } },
				Collection = new ObservableCollection<IPart> { new Part { Name = "three" } },
				Distance = 2.5f
			};
			string json = JsonConvert.SerializeObject(holder);
			// Meters serializes as a bare number, not as an object wrapping its value.
			Assert.Contains("\"Distance\":2.5", json);
			// The clone must come back with Part in all three interface-typed places and with an
			// equal Meters.
			var copy = holder.DeepClone();
			Assert.Equal("one", Assert.IsType<Part>(copy.One).Name);
			Assert.Equal("two", Assert.IsType<Part>(copy.List[0]).Name);
			Assert.Equal("three", Assert.IsType<Part>(copy.Collection[0]).Name);
			Assert.Equal(holder.Distance, copy.Distance);
		}

		[Fact]
		public async Task TcpSocketSendsReceivesAndSeesThePeerClose()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var socket = new Util.TcpSocket.TcpSocket();
			Assert.True(await socket.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
			using (var peer = await listener.AcceptTcpClientAsync())
			{
				Assert.True(await socket.Send("hello"));
				var buffer = new byte[5];
				Assert.Equal(5, await peer.GetStream().ReadAsync(buffer, 0, 5));
				Assert.Equal("hello", Encoding.UTF8.GetString(buffer));

				// With nothing sent yet, Receive returns an empty string. After the peer closes,
				// it returns null and the socket reports itself disconnected.
				Assert.Equal("", await socket.Receive());
				await peer.GetStream().WriteAsync(Encoding.UTF8.GetBytes("$GPGGA\r\n"), 0, 8);
				Assert.Equal("$GPGGA\r\n", await socket.Receive());
			}
			Assert.Null(await socket.Receive());
			Assert.False(socket.IsConnected());
			listener.Stop();
		}

		[Fact]
		public async Task TcpSocketReceivesAgainAfterClosingWithAReadPending()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			var socket = new Util.TcpSocket.TcpSocket();
			Assert.True(await socket.Connect("127.0.0.1", port));
			using (var first = await listener.AcceptTcpClientAsync())
			{
				Assert.Equal("", await socket.Receive());
				// Closing right after an empty receive must leave the socket able to connect again
				// and read the next peer's data.
				socket.Close();
			}
			Assert.True(await socket.Connect("127.0.0.1", port));
			using (var second = await listener.AcceptTcpClientAsync())
			{
				await second.GetStream().WriteAsync(Encoding.UTF8.GetBytes("$GPGGA\r\n"), 0, 8);
				Assert.Equal("$GPGGA\r\n", await socket.Receive());
				Assert.True(socket.IsConnected());
			}
			listener.Stop();
		}

		[Fact]
		public async Task TcpSocketUpgradeFailsAgainstAPeerWithoutTls()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var socket = new Util.TcpSocket.TcpSocket();
			Assert.True(await socket.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
			using (var peer = await listener.AcceptTcpClientAsync())
			{
				// This sends 16 bytes of plain text where a TLS handshake answer is expected; the
				// failed Upgrade also drops the connection.
				await peer.GetStream().WriteAsync(Encoding.ASCII.GetBytes("not tls at all\r\n"), 0, 16);
				Assert.False(await socket.Upgrade());
				Assert.False(socket.IsSecure());
				Assert.False(socket.IsConnected());
			}
			listener.Stop();
		}
	}
}
