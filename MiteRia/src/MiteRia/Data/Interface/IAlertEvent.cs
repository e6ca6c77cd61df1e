/*
 * Describes one timestamped event on an alert, with its type, a response and a responder id.
 */
using System;

namespace MiteRia.Data.Interface
{
    public interface IAlertEvent
    {
        Int32 AlertId { get; set; }
        DateTime Timestamp { get; set; }
        String EventType { get; set; }
        IActionResponse Response { get; set; }
        Int32 ResponderId { get; set; }
    }
}
