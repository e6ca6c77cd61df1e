/*
 * Declares alert storage keyed by an int alert id. Upsert returns an IAlert, and deletions and
 * read marks return bool. GetAlert is the only asynchronous member and takes an optional nullable
 * message id.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using System;
using System.Threading.Tasks;

namespace MiteRia.Model.Interface
{
    public interface IAlertModel
    {
        IAlert UpsertAlert(IAlert alert);
        Task<IAlert> GetAlert(int alert_id, long? message_id = null);
        bool DeleteOldAlerts(TimeSpan duration);
        bool DeleteOldAlerts();
        bool DeleteAlert(int alert_id);
        bool DeleteAlertsForAgency(int agency_id);
        string GetAlertDescription(int alert_id);
        bool HasAlertBeenRead(int alert_id);
        bool MarkAlertAsRead(int alert_id);
        bool UpsertResponse(IActionResponse resp, int device_id);
    }
}
