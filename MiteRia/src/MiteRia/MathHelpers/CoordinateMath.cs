/*
 * Provides great-circle helpers on a spherical Earth for map distances, bearings, destination
 * points and map scale. Base distances come out in statute miles. The unit-taking overloads
 * multiply by 1609.34 to give meters when units is "metric" in any case, and keep miles otherwise.
 * HumanReadableDistance expects that same pairing, reading metric values as meters and all others
 * as miles. Coordinate overloads cast through float before reaching the double versions.
 */
using System;
using MiteRia.Data;
using MiteRia.Data.Interface;
using System.Collections.Generic;

namespace MiteRia.MathHelpers {
	public class CoordinateMath {
		/// <summary>
		/// Uses the spherical law of cosines. The clamp keeps Acos in its domain when rounding
		/// pushes the value slightly past ±1, which would otherwise give NaN. The angle in degrees
		/// times 60 gives nautical miles, and 1.15078230828 converts those to statute miles, so one
		/// degree is about 69.05 miles.
		/// </summary>
		public static double Distance(double lat1, double lon1, double lat2, double lon2) {
			double theta = lon2 - lon1;
			double rlat1 = lat1 * (Math.PI / 180);
			double rlat2 = lat2 * (Math.PI / 180);
			double rtheta = theta * (Math.PI / 180);
			double dist = Math.Sin(rlat1) * Math.Sin(rlat2) + Math.Cos(rlat1) * Math.Cos(rlat2) * Math.Cos(rtheta);
			if(dist > 1) {
				dist = 1;
			} else if(dist < -1) {
				dist = -1;
			}
			return Math.Acos(dist) * (180.0 / Math.PI) * 60 * 1.15078230828;
		}

		public static double Distance(ICyvatiaCoordinate start, ICyvatiaCoordinate stop) {
			return Distance(start, stop, "English");
		}

		public static double Distance(ICyvatiaCoordinate start, ICyvatiaCoordinate stop, string units) {
			// A null endpoint yields 0 rather than throwing.
			if(start == null || stop == null) {
				return 0;
			}
			return Distance((float)start.Latitude, (float)start.Longitude, (float)stop.Latitude, (float)stop.Longitude, units);
		}

		public static double Distance(double lat1, double lon1, double lat2, double lon2, string units) {
			double miles = Distance(lat1, lon1, lat2, lon2);
			// A null units string throws a NullReferenceException from ToLower.
			if(units.ToLower().Equals("metric")) {
				return miles * 1609.34;
			}
			return miles;
		}

		public static double KilometersToMiles(double km) {
			return km / 1.60934;
		}

		public static double MilesToKilometers(double mi) {
			return mi * 1.60934;
		}

		public static double MilesToNauticalMiles(double miles) {
			double k = 0.868976242;
			return miles * k;
		}

		public static double RadiansToDegrees(double radians) {
			return (180.0 / Math.PI) * radians;
		}

		public static double DegreesToRadians(double degrees) {
			return (Math.PI / 180.0) * degrees;
		}

		/// <returns>Bearing expressed in whole degrees, range -180 to 180, with 0 being North</returns>
		public static int InitialBearingFromStart(ICyvatiaCoordinate start, ICyvatiaCoordinate stop) {
			// Atan2 yields -180 to 180 degrees. The cast truncates toward zero, then adding 360
			// and taking modulo 360 returns 0 to 359. For example, -45.7 becomes -45 and then 315.
			double rLat1 = DegreesToRadians((float)start.Latitude);
			double rLon1 = DegreesToRadians((float)start.Longitude);
			double rLat2 = DegreesToRadians((float)stop.Latitude);
			double rLon2 = DegreesToRadians((float)stop.Longitude);

			var d = Math.Sin(rLon2 - rLon1) * Math.Cos(rLat2);
			var x = Math.Cos(rLat1) * Math.Sin(rLat2) - Math.Sin(rLat1) * Math.Cos(rLat2)* Math.Cos(rLon2 - rLon1);

			return ((int)RadiansToDegrees(Math.Atan2(d, x)) + 360) % 360;
		}

		/// <summary>
		/// Sums consecutive legs, so fewer than two points gives 0. A leg with a null point adds 0.
		/// </summary>
		public static double Distance(List<ICyvatiaCoordinate> points, string units) {
			double distance = 0;
			for(int i = 0; i < points.Count - 1; i++) {
				distance += Distance(points[i], points[i + 1], units);
			}
			return distance;
		}

		public static string HumanReadableDistance(List<ICyvatiaCoordinate> points, string units) {
			return HumanReadableDistance(Distance(points, units), units);
		}

		/// <summary>
		/// Metric input is read as meters and printed in meters below 500 m, otherwise in
		/// kilometers. Other units are read as miles and printed in feet below half a mile, so 0.2
		/// mi becomes 1,056.00 ft in an en-US culture.
		/// </summary>
		public static string HumanReadableDistance(double distance, string units) {
			if(units.ToLower().Equals("metric")) {
				distance /= 1000;
				if(distance < 0.5) {
					return (distance * 1000).ToString("N") + " m";
				}
				return distance.ToString("N") + " km";
			}

			if(distance < 0.5) {
				return (distance * 5280).ToString("N") + " ft";
			}
			return distance.ToString("N") + " mi";
		}

		public static string HumanReadableDistance(double lat1, double lon1, double lat2, double lon2, string units) {
			return HumanReadableDistance(Distance(lat1, lon1, lat2, lon2, units), units);
		}

		public static string HumanReadableDistance(ICyvatiaCoordinate start, ICyvatiaCoordinate stop, string units) {
			return HumanReadableDistance((float)start.Latitude, (float)start.Longitude, (float)stop.Latitude, (float)stop.Longitude, units);
		}

		//the distance should be in miles
		//bearing is in degrees (0-360)
		public static Tuple<double, double> EndPoint(double latitude, double longitude, double bearing, double distance) {
			// Computes the destination point on a sphere of radius 3959 miles, where distance / d
			// is the angular distance in radians. The final checks fold latitude back into ±90 and
			// wrap longitude into ±180, so 190 becomes -170.
			double a = latitude * Math.PI / 180;
			double b = longitude * Math.PI / 180;
			double f = bearing * Math.PI / 180;
			double d = 3959; //earth radius in miles
			double lat = Math.Asin(Math.Sin(a) * Math.Cos(distance / d) + Math.Cos(a) * Math.Sin(distance / d) * Math.Cos(f));
			double lon = b + Math.Atan2(Math.Sin(f) * Math.Sin(distance / d) * Math.Cos(a), Math.Cos(distance / d) - Math.Sin(a) * Math.Sin(lat));
			lat = lat * 180 / Math.PI;
			lon = lon * 180 / Math.PI;
			if(lat > 90) {
				lat = 180 - lat;
			} else if(lat < -90) {
				lat = -180 - lat;
			}
			if(lon > 180) {
				lon = lon - 360;
			} else if(lon < -180) {
				lon = lon + 360;
			}
			return new Tuple<double, double>(lat, lon);
		}

		/// <summary>
		/// The base value shrinks with the cosine of latitude and halves with each zoom level. At
		/// the equator, zoom 1 gives 78271.52 and zoom 2 gives 39135.76.
		/// </summary>
		public static double MetersPerPixel(double latitude, double zoomLevel) {
			// convert to radians
			return Math.Abs(156543.04 * Math.Cos((Math.PI / 180) * latitude) / (Math.Pow(2, zoomLevel)));
		}

		/// <summary>
		/// Averages the points as 3-D unit vectors and converts the mean back to latitude and
		/// longitude, so points on either side of the 180° meridian centre near it rather than near
		/// 0°. A single point is returned as the same instance. An empty list divides zero by zero,
		/// which gives NaN coordinates.
		/// </summary>
		public static ICyvatiaCoordinate GetCentralCoordinate(IList<ICyvatiaCoordinate> coords) {
			if(coords.Count == 1) {
				return coords[0];
			}

			double x = 0, y = 0, z = 0;

			foreach(ICyvatiaCoordinate coord in coords) {
				var latitude = ((float)coord.Latitude) * Math.PI / 180;
				var longitude = ((float)coord.Longitude) * Math.PI / 180;

				x += Math.Cos(latitude) * Math.Cos(longitude);
				y += Math.Cos(latitude) * Math.Sin(longitude);
				z += Math.Sin(latitude);
			}

			int total = coords.Count;

			x = x / total;
			y = y / total;
			z = z / total;

			var centralLongitude = Math.Atan2(y, x);
			var centralSquareRoot = Math.Sqrt(x * x + y * y);
			var centralLatitude = Math.Atan2(z, centralSquareRoot);

			return new CyvatiaCoordinate {
				Latitude = (float)(centralLatitude * 180 / Math.PI),
				Longitude = (float)(centralLongitude * 180 / Math.PI)
			};
		}
	}
}
