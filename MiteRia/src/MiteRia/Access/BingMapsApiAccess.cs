/*
 * Calls the Bing Maps REST services to reverse-geocode a coordinate, fetch a driving route as a
 * list of points, and fetch turn-by-turn instruction text. Each public method builds a query URI
 * from the configured server, the caller's key and the coordinates, then passes it to GetResponse,
 * which sends every request through one shared static HttpClient. Results are read only when the
 * JSON statusCode field equals 200. Otherwise, and on any network or parse error, callers get back
 * the unchanged coordinate or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using MiteRia.Data.Interface;
using MiteRia.Data;
using Newtonsoft.Json.Linq;
using System.Net;
using Util.Configuration;
using Util.Logger;

namespace MiteRia.Access
{
    public static class BingMapsApiAccess
    {
        /// <summary>
        /// One client is reused for every request from every method rather than created per call.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        // The Bing Maps server of the settings; https:// when the value has no scheme.
        private static string Server()
        {
            // The setting is read again on each request rather than cached here.
            return ApiAccess.WithScheme(ConfigSettings.Instance["BingMapsServer"] as string);
        }

        /// <summary>
        /// Sends a GET and parses the body as JSON whatever the HTTP status; callers then test the
        /// Bing statusCode field inside that JSON. Any exception, from the request or from parsing
        /// a non-JSON body, is logged and yields an empty object. That object has no statusCode
        /// key, so callers fall through to their default result.
        /// </summary>
        private static async Task<JObject> GetResponse(string uri)
        {
            JObject respObject = JObject.Parse("{}");
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                string body = await response.Content.ReadAsStringAsync();
                respObject = JObject.Parse(body);
            }
            catch (Exception e)
            {
                A91Logger.WriteLine(e.Message);
            }
            return respObject;
        }

        public static async Task<ICyvatiaCoordinate> GetLocationInfo(string credentials, ICyvatiaCoordinate coord)
        {
            // ret is the same object as coord, so the address fields are written into the caller's
            // coordinate as well as returned.
            ICyvatiaCoordinate ret = coord;

            // include=ciso2 asks for the two-letter country code that is read into CountryCode
            // below; the key goes last in the query.
            string uri = Server() + "/REST/V1/Locations/" + coord.Latitude + "," + coord.Longitude + "?include=ciso2&includeNeighborhood=1&key=" + credentials;
            JObject jsonResponse = await GetResponse(uri);

            JToken statusCodeToken;
            if (jsonResponse.TryGetValue("statusCode", out statusCodeToken) && statusCodeToken.Value<int>() == (int)HttpStatusCode.OK)
            {
                /* Status Code 200 = "Response is available" */
                JToken resourceSetToken;
                if (jsonResponse.TryGetValue("resourceSets", out resourceSetToken))
                {
                    JArray resourceSets = resourceSetToken.Value<JArray>();
                    // resourceSets[0].Count() counts the properties of the first set object, so an
                    // empty set object stops here before its resources are indexed.
                    if (resourceSets.Count > 0 && resourceSets[0].Count() > 0)
                    {
                        JArray resources = resourceSets[0]["resources"].Value<JArray>();
                        if (resources.Count > 0)
                        {
                            JObject locationData = resources[0].Value<JObject>();
                            if (locationData["address"] != null)
                            {
                                JObject address = locationData["address"].Value<JObject>();
                                // Each missing address field is stored as an empty string instead
                                // of null. A partial address, such as one with only countryRegion,
                                // therefore still overwrites every field of the coordinate.
                                ret.AddressLine = (address["addressLine"] == null ? "" : address["addressLine"].Value<string>());
                                ret.City = (address["locality"] == null ? "" : address["locality"].Value<string>());
                                ret.State = (address["adminDistrict"] == null ? "" : address["adminDistrict"].Value<string>());
                                ret.County = (address["adminDistrict2"] == null ? "" : address["adminDistrict2"].Value<string>());
                                ret.Country = (address["countryRegion"] == null ? "" : address["countryRegion"].Value<string>());
                                ret.PostalCode = (address["postalCode"] == null ? "" : address["postalCode"].Value<string>());

                                ret.CountryCode = (address["countryRegionIso2"] == null ? "" : address["countryRegionIso2"].Value<string>());
                            }
                            // Logged whenever a first resource exists, even if it had no address
                            // and the fields were left as they came in.
                            A91Logger.WriteLine("Geolocation on " + coord.Latitude + "," + coord.Longitude + ": " + Environment.NewLine + ret.AddressLine + Environment.NewLine + ret.City + ", " + ret.State + ", " + ret.PostalCode + Environment.NewLine + ret.County + Environment.NewLine + ret.Country);
                        }
                    }
                }
            }
            return ret;
        }

        public static async Task<List<ICyvatiaCoordinate>> GetRouteFromBing(string credentials, ICyvatiaCoordinate start, ICyvatiaCoordinate end, RouteOptimizationPreference preferences, bool metric = false)
        {
            List<ICyvatiaCoordinate> directionPoints = new List<ICyvatiaCoordinate>();

            // The coordinates are joined by commas, with wp.0 as the start and wp.1 as the end;
            // the switch below completes the optmz value.
            string uri = Server() + "/REST/V1/Routes/Driving?wp.0=" + start.Latitude + "," + start.Longitude + "&wp.1=" + end.Latitude + "," + end.Longitude + "&optmz=";
            // A preference not matched by any case leaves optmz with an empty value.
            switch (preferences)
            {
                case RouteOptimizationPreference.Distance:
                    uri += "distance";
                    break;
                case RouteOptimizationPreference.Time:
                    uri += "time";
                    break;
                case RouteOptimizationPreference.TimeWithTraffic:
                    uri += "timeWithTraffic";
                    break;
            }
            uri += "&routePathOutput=Points";
            // The trailing ampersand here separates the du parameter appended next. For metric the
            // query continues "...&tl=0.00000000001&du=km&routeAttributes=routePath&key=...".
            uri += "&tl=0.00000000001&";
            if (metric)
            {
                uri += "du=km";
            }
            else
            {
                uri += "du=mi";
            }
            // routeAttributes=routePath asks the service to include the path whose line
            // coordinates are read below.
            uri += "&routeAttributes=routePath";
            uri += "&key=" + credentials;


            JObject jsonResponse = await GetResponse(uri);

            JToken statusCodeToken;
            if (jsonResponse.TryGetValue("statusCode", out statusCodeToken) && statusCodeToken.Value<int>() == (int)HttpStatusCode.OK)
            {
                /* Status Code 200 = "Response is available" */
                JToken resourceSetToken;
                if (jsonResponse.TryGetValue("resourceSets", out resourceSetToken))
                {
                    JArray resourceSets = resourceSetToken.Value<JArray>();
                    if (resourceSets.Count > 0 && resourceSets[0]["resources"].Count() > 0)
                    {
                        // Only the first route of the first resource set is read. Each element is
                        // a [latitude, longitude] pair, so [47.6, -122.3] becomes Latitude 47.6
                        // and Longitude -122.3, each narrowed to float.
                        JArray points = resourceSets[0]["resources"][0]["routePath"]["line"]["coordinates"].Value<JArray>();

                        for (int i = 0; i < points.Count; i++)
                        {
                            directionPoints.Add(new CyvatiaCoordinate
                            {
                                Latitude = (float)points[i][0],
                                Longitude = (float)points[i][1]
                            });
                        }
                    }
                }
            }
            // Empty when the status is not 200 or no resources came back.
            return directionPoints;
        }

        /// <summary>
        /// Builds the same request as GetRouteFromBing, but reads the routeLegs of the first route
        /// instead of its path.
        /// </summary>
        public static async Task<List<string>> GetDirectionsFromBing(string credentials, ICyvatiaCoordinate start, ICyvatiaCoordinate end, RouteOptimizationPreference preferences, bool metric = false)
        {
            List<string> directionList = new List<string>();

            string uri = Server() + "/REST/V1/Routes/Driving?wp.0=" + start.Latitude + "," + start.Longitude + "&wp.1=" + end.Latitude + "," + end.Longitude + "&optmz=";
            switch (preferences)
            {
                case RouteOptimizationPreference.Distance:
                    uri += "distance";
                    break;
                case RouteOptimizationPreference.Time:
                    uri += "time";
                    break;
                case RouteOptimizationPreference.TimeWithTraffic:
                    uri += "timeWithTraffic";
                    break;
            }
            uri += "&routePathOutput=Points";
            uri += "&tl=0.00000000001&";
            if (metric)
            {
                uri += "du=km";
            }
            else
            {
                uri += "du=mi";
            }
            uri += "&routeAttributes=routePath";
            uri += "&key=" + credentials;


            JObject jsonResponse = await GetResponse(uri);

            JToken statusCodeToken;
            if (jsonResponse.TryGetValue("statusCode", out statusCodeToken) && statusCodeToken.Value<int>() == (int)HttpStatusCode.OK)
            {
                /* Status Code 200 = "Response is available" */
                JToken resourceSetToken;
                if (jsonResponse.TryGetValue("resourceSets", out resourceSetToken))
                {
                    JArray resourceSets = resourceSetToken.Value<JArray>();
                    JArray routes = resourceSetToken.Value<JArray>();

                    if (resourceSets.Count > 0 && resourceSets[0]["resources"].Count() > 0)
                    {
                        routes = resourceSetToken.Value<JArray>()[0]["resources"][0]["routeLegs"].Value<JArray>();
                        // Legs are walked in order, and within each leg the itinerary items are
                        // walked in order. The instruction texts therefore come back as one flat
                        // sequence from start to end.
                        for (int i = 0; i < routes.Count; i++)
                        {
                            JArray itineraryItems = routes[i]["itineraryItems"].Value<JArray>();

                            for (int j = 0; j < itineraryItems.Count; j++)
                            {
                                directionList.Add((string)itineraryItems[j]["instruction"]["text"]);
                            }
                        }
                    }
                }
            }
            // Empty under the same conditions as the route points.
            return directionList;
        }

    }
}
