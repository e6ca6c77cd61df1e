/*
 * A plain JSON record of a device registration result, with no change notification.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;

using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class Registration : IRegistration
    {
        public bool Valid { get; set; }
        public string Device_Id { get; set; }
        public string User_Id { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        /// <summary>
        /// The converter pairs IAgency with the concrete Agency class so that this interface-typed
        /// list can be created from JSON.
        /// </summary>
        [JsonConverter(typeof(ListTypeConverter<IAgency, Agency>))]
        public List<IAgency> Agencies { get; set; }
        public List<long> Unread_Messages { get; set; }
    }
}
