/*
 * Tests the GPS receiver from the outside. One test serves NMEA lines over a local TCP listener
 * that the receiver is given as its CradlePoint source. Another watches the static GpsLogger when
 * no serial port is named, and the rest call the parser and the accuracy math directly. Fixes and
 * log lines go into blocking collections, so the test thread can wait for them with timeouts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GpsReceiver;
using GpsReceiver.Data;
using GpsReceiver.Data.Nmea;
using GpsReceiver.Struct;
using GpsReceiver.Util;
using Xunit;

namespace Cyvatia.Tests
{
	public class GpsTests
	{
		/// <summary>
		/// 4807.038 N is 48 degrees plus 7.038/60, about 48.1173; 01131.000 E is 11 plus 31/60,
		/// about 11.5167, which are the values the cradle test expects.
		/// </summary>
		internal const string Munich = "GNGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,";

		// Applies GPS settings the way the Advanced settings screen does.
		internal static GpsReceiver.GpsReceiver Apply(GpsConfig config)
		{
			var receiver = GpsReceiver.GpsReceiver.GetInstance(config);
			receiver.SetGpsConfig(config);
			return receiver;
		}

		/// <summary>
		/// The checksum is the XOR of every character between $ and *, written as two uppercase hex
		/// digits, and CR LF ends the line.
		/// </summary>
		internal static string Nmea(string body)
		{
			int sum = 0;
			foreach (char c in body)
				sum ^= c;
			return "$" + body + "*" + sum.ToString("X2") + "\r\n";
		}

		[Fact]
		public async Task CradlePointLinesBecomeFilteredCoordinates()
		{
			// Port 0 lets the system pick a free port, which the receiver is then given as a
			// string.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var fixes = new BlockingCollection<GpsReceiverEventArgs>();
			var receiver = Apply(new GpsConfig
			{
				AutoScan = false,
				BaudRate = 9600,
				ComPort = "COM99",
				CradlePointEnabled = true,
				CradlePointURL = "127.0.0.1",
				CradlePointPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString()
			});
			receiver.GpsCoordinateChanged += (sender, e) => fixes.Add(e);

			using (var router = await listener.AcceptTcpClientAsync())
			{
				var stream = router.GetStream();
				// Inserting a 0 after * makes the checksum three digits long, so this line fails
				// its check; the next line is valid but reports fix quality 0.
				string bad = Nmea("GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,").Replace("*", "*0");
				string noFix = Nmea("GPGGA,123519,4807.038,N,01131.000,E,0,00,,,M,,M,,");
				byte[] rejected = Encoding.ASCII.GetBytes(bad + noFix);
				await stream.WriteAsync(rejected, 0, rejected.Length);
				// Neither line may raise a coordinate within 2.5 s.
				Assert.False(fixes.TryTake(out _, 2500));

				// The leading "7," is a fragment before the $, and the receiver has to skip it to
				// read the sentence that follows.
				byte[] good = Encoding.ASCII.GetBytes("7," + Nmea(Munich));
				await stream.WriteAsync(good, 0, good.Length);
				Assert.True(fixes.TryTake(out var fix, 5000));
				Assert.Equal(48.1173, fix.Latitude, 3);
				Assert.Equal(11.5167, fix.Longitude, 3);
			}
			listener.Stop();
		}

		[Fact]
		public void SerialPortWithoutANameIsReportedAsNotFound()
		{
			var log = new BlockingCollection<string>();
			EventHandler<GpsReceiverEventArgs> logged = (sender, e) => log.Add(e.Message);
			GpsLogger.LogMessageEvent += logged;
			try
			{
				Apply(new GpsConfig { AutoScan = false, BaudRate = 9600, ComPort = "" });
				Models.Next(log, m => m.EndsWith("on port ..."));
				Models.Next(log, m => m.Contains("Failed to find an external GPS"));
			}
			finally
			{
				// The event is static, so the handler is removed even on failure; otherwise it
				// would keep collecting messages from later tests.
				GpsLogger.LogMessageEvent -= logged;
			}
		}

		[Fact]
		public void AccuracyScalesTheLongitudeSpreadByLatitude()
		{
			var now = DateTime.Now;
			var northSouth = new List<GpsCoordinate> { new GpsCoordinate { Latitude = 60.000, Longitude = 11.0, Collected = now }, new GpsCoordinate { Latitude = 60.001, Longitude = 11.0, Collected = now } };
			var eastWest = new List<GpsCoordinate> { new GpsCoordinate { Latitude = 60.0, Longitude = 11.000, Collected = now }, new GpsCoordinate { Latitude = 60.0, Longitude = 11.001, Collected = now } };
			// At latitude 60 a degree of longitude spans cos 60 = 0.5 of a degree of latitude, so
			// the same 0.001 spread east-west gives half the north-south value.
			Assert.Equal(0.5, AccuracyMath.GetAccuracy(eastWest, 8) / AccuracyMath.GetAccuracy(northSouth, 8), 3);
		}

		[Fact]
		public void ParserReadsGgaAndGsaAndRejectsBrokenLines()
		{
			// TrimEnd leaves the CR in place. S and W make both coordinates negative, and quality
			// 2 maps to DGPS.
			var gga = Assert.IsType<GGA>(NmeaParser.ParseSentence(Nmea("GPGGA,123519,4807.038,S,01131.000,W,2,08,0.9,545.4,M,46.9,M,,").TrimEnd('\n')));
			Assert.Equal(-48.1173, gga.Latitude, 4);
			Assert.Equal(-11.5167, gga.Longitude, 4);
			Assert.Equal(FixQuality.DGPS, gga.Quality);
			Assert.Equal(8, gga.Satallites);
			Assert.Equal(545.4, gga.Altitude);

			var empty = Assert.IsType<GGA>(NmeaParser.ParseSentence(Nmea("GLGGA,,,,,,0,00,,,M,,M,,")));
			Assert.True(double.IsNaN(empty.Latitude) && double.IsNaN(empty.Longitude));

			var gsa = Assert.IsType<GSA>(NmeaParser.ParseSentence(Nmea("GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1")));
			Assert.True(gsa.AutoSelection);
			Assert.Equal(FixType.Fix3D, gsa.Fix);
			// The list 04,05,,09,12,,,24 holds five non-empty entries; empty slots are not
			// counted.
			Assert.Equal(5, gsa.SatallitesUsedForFix);
			Assert.Equal(1.3, gsa.HorizontalDilution);

			// The parser returns null for a wrong checksum, for a line cut off before any
			// checksum, for an RMC sentence, and for letters inside numeric fields even when the
			// checksum is correct.
			Assert.Null(NmeaParser.ParseSentence("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*00"));
			Assert.Null(NmeaParser.ParseSentence("$GPGGA,123519,4807.0"));
			Assert.Null(NmeaParser.ParseSentence(Nmea("GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W")));
			Assert.Null(NmeaParser.ParseSentence(Nmea("GPGGA,12x519,48o7.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,")));
		}
	}
}
