/*
 * A plain JSON record grouping agencies, devices, action responses, unread message ids and an
 * icons flag, with no change notification.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;

using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class VolatileData : IVolatileData
    {
        /// <summary>
        /// Each converter attribute pairs an interface with its concrete class so that these
        /// interface-typed lists can be built from JSON.
        /// </summary>
        [JsonConverter(typeof(ListTypeConverter<IAgency, Agency>))]
        public List<IAgency> Agencies { get; set; }
        [JsonConverter(typeof(ListTypeConverter<IDevice, Device>))]
        public List<IDevice> Devices { get; set; }
        [JsonConverter(typeof(ListTypeConverter<IActionResponse, ActionResponse>))]
        public List<IActionResponse> ActionResponses { get; set; }
        /// <summary>
        /// Message ids of the alerts this device has not read
        /// </summary>
        public List<long> Unread_Messages { get; set; }
        public bool NAPSDIconsEnabled { get; set; }
    }
}
