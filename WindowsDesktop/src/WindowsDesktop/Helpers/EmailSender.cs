/*
 * Builds a plain-text report with a header (device name, the alert's description, its address line
 * and received time) followed by one line per alert event, then hands it to the system as a
 * mailto: URI with no recipient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using MiteRia.Abstractions;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;

namespace WindowsDesktop.Helpers
{
    // Opens the alert report as a new mail in the default mail program (mailto:).
    public class EmailSender : IEmailSender
    {
        private IDeviceModel _deviceModel;

        public EmailSender(IDeviceModel deviceModel)
        {
            _deviceModel = deviceModel;
        }

        public void SendReportEmail(string device_name, IAlert alert, List<IAlertEvent> alert_events)
        {
            StringBuilder body = new StringBuilder();
            body.AppendLine("Alert report from " + device_name);
            body.AppendLine();
            body.AppendLine(alert.Description);
            body.AppendLine(alert.Address + " " + alert.City + ", " + alert.State);
            body.AppendLine("Received: " + alert.Received.ToString("g"));
            body.AppendLine();

            // A null event list produces a report that contains only the header.
            if (alert_events != null)
            {
                foreach (IAlertEvent alert_event in alert_events)
                {
                    IDevice responder = _deviceModel.GetDevice(alert_event.ResponderId);
                    // If the device model does not find the responder, the raw ResponderId is
                    // written in place of a name.
                    string name = responder != null ? responder.Name : alert_event.ResponderId.ToString();
                    // An event without a Response leaves the last column empty.
                    string response = alert_event.Response != null ? alert_event.Response.ActionType : "";
                    body.AppendLine(alert_event.Timestamp.ToString("G") + "  " + alert_event.EventType + "  " + name + "  " + response);
                }
            }

            string subject = "Alert report: " + alert.Description;
            // Subject and body are escaped with Uri.EscapeDataString, so line breaks, spaces and
            // '&' in the text stay inside their own query values.
            Process.Start("mailto:?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body.ToString()));
        }
    }
}
