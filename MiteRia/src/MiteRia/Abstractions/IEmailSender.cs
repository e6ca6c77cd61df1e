/*
 * Sends a report email for one alert on a named device, with its events.
 */
using MiteRia.Data.Interface;
using System.Collections.Generic;

namespace MiteRia.Abstractions
{
    public interface IEmailSender
    {
        void SendReportEmail(string device_name, IAlert alert, List<IAlertEvent> alert_events);
    }
}
