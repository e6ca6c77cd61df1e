/*
 * A plain record of one event on an alert, with no change notification; Response deserializes
 * through a converter into ActionResponse.
 */
using MiteRia.Data.Interface;
using System;

using Util.JSON;
using Newtonsoft.Json;

namespace MiteRia.Data
{
    public class AlertEvent : IAlertEvent
    {
        public int AlertId { get; set; }
        public DateTime Timestamp { get; set; }
        public string EventType { get; set; }
        [JsonConverter(typeof(InterfaceConverter<IActionResponse, ActionResponse>))]
        public IActionResponse Response { get; set; }
        public int ResponderId { get; set; }
    }
}
