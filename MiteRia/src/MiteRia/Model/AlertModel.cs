using MiteRia.Access.Interface;
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using System;
using Util.StatusResponse;
using Util.Dispatcher;
using Util.Logger;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiteRia.Model
{
    public class AlertModel : IAlertModel
    {
        private IApiAccess apiAccess;
        private IStorageAccess storageAccess;
        private IDeviceSettingsModel deviceSettingsModel;
        private IDispatchHelper _dispatchHelper;

        public AlertModel(IApiAccess api, IStorageAccess storageAccess, IDeviceSettingsModel deviceSettingsModel,
            IDispatchHelper dispatchHelper)
        {
            this.apiAccess = api;
            this.storageAccess = storageAccess;
            this.deviceSettingsModel = deviceSettingsModel;
            _dispatchHelper = dispatchHelper;
        }

        public IAlert UpsertAlert(IAlert alert)
        {
            var local_alert = storageAccess.FirstAlertOrDefault(alert.Agency, alert.Id);
            if(local_alert != null)
            {
                local_alert.Address = alert.Address;

                local_alert.Agency = alert.Agency;

                local_alert.Body = alert.Body;

                local_alert.CAD_Code = alert.CAD_Code;

                local_alert.Charset = alert.Charset;

                local_alert.City = alert.City;

                local_alert.Coordinate = alert.Coordinate;

                local_alert.Cross_Street = alert.Cross_Street;

                local_alert.Description = alert.Description;

                local_alert.Details = alert.Details;

                local_alert.External_Data = alert.External_Data;

                local_alert.Map_Code = alert.Map_Code;

                local_alert.Place = alert.Place;

                local_alert.Priority = alert.Priority;

                local_alert.Received = alert.Received;

                local_alert.ReceivedFromGetAllVolatileData = alert.ReceivedFromGetAllVolatileData;

                local_alert.State = alert.State;

                local_alert.Source = alert.Source;

                local_alert.Unit = alert.Unit;

                local_alert.Units = alert.Units;

                local_alert.UnitsIds = alert.UnitsIds;

                local_alert.Non_Emergency = alert.Non_Emergency;

                storageAccess.StoreCacheDataWithCallback(null);

                return local_alert;
            }
            var alert_agency = storageAccess.FirstAgencyOrDefault(alert.Agency);
            if(alert_agency != null)
            {
                _dispatchHelper.DispatchUIThread(() =>
                        {
                            alert_agency.Alerts.Insert(0, alert);
                        });
            }
            return alert;
        }

        public async Task<IAlert> GetAlert(int alert_id, long? message_id = null)
        {
            var alert = storageAccess.FirstAlertOrDefault(alert_id);

            

            if (alert != null && alert.AllResponses == null)
                alert.AllResponses = new Dictionary<int, string>();

            if (alert != null && alert.AllResponseTimes == null)
                alert.AllResponseTimes = new Dictionary<int, DateTime>();
            

            if(message_id != null)
            {
                var device_code = deviceSettingsModel.GetDeviceCode();
                if(!string.IsNullOrEmpty(device_code))
                {

                    IStatusResponse<IAlert> response = await apiAccess.FetchAlert(device_code, message_id.Value);
                    if(response.Success)
                    {
                        alert = UpsertAlert(response.Result);
                    }
                }
            }
            return alert;
        }

        /// <summary>
        /// Delete alerts where received time is greater than duration
        /// </summary>
        /// <param name="duration"></param>
        /// <returns></returns>
        public bool DeleteOldAlerts(TimeSpan duration)
        {
            DateTime now = DateTime.UtcNow;

            DateTime durationCutoff = now.Subtract(duration);

            ObservableCollection<IAgency> AgenciesData = storageAccess.AgenciesData();
            for(int i = 0; i < AgenciesData.Count; i++)
            {
                var alert_agency = AgenciesData[i];

                List<IAlert> alertsToRemove = new List<IAlert>();

                for (int j = 0; j < alert_agency.Alerts.Count; j++)
                    if (alert_agency.Alerts[j].Received < durationCutoff)
                        alertsToRemove.Add(alert_agency.Alerts[j]);

                _dispatchHelper.DispatchUIThread(() =>
                        {
                            for (int k = 0; k < alertsToRemove.Count; k++)
                                alert_agency.Alerts.Remove(alertsToRemove[k]);
                        });

            }

            return true;
        }

        /// <summary>
        /// Delete alerts where received time is greater than duration determined from stored settings, "Alert Duration"
        /// </summary>
        /// <returns></returns>
        public bool DeleteOldAlerts()
        {
            var duration = deviceSettingsModel.SelectAlertDuration();

            return DeleteOldAlerts(duration);
        }

        public bool DeleteAlert(int alert_id)
        {
            ObservableCollection<IAgency> AgenciesData = storageAccess.AgenciesData();
            for(int i = 0; i < AgenciesData.Count; i++)
            {
                var alert_agency = AgenciesData[i];

                var alert = storageAccess.FirstAlertOrDefault(alert_agency.Id, alert_id);
                if(alert != null)
                {
                    _dispatchHelper.DispatchUIThread(() =>
                       {
                           alert_agency.Alerts.Remove(alert);
                       });
                    break;
                }
            }

            return true;
        }

        public string GetAlertDescription(int alert_id)
        {
            var descriptionString = "";
            var alert = storageAccess.FirstAlertOrDefault(alert_id);
            if (alert != null)
                descriptionString = alert.Description;

            return descriptionString;

        }

        public bool HasAlertBeenRead(int alert_id)
        {
            var read = false;
            var alert = storageAccess.FirstAlertOrDefault(alert_id);
            if (alert != null)
                read = alert.Read;

            return read;
        }

        public bool MarkAlertAsRead(int alert_id)
        {
            var alert = storageAccess.FirstAlertOrDefault(alert_id);
            if (alert != null)
                alert.Read = true;

            return true;
        }

        public bool UpsertResponse(IActionResponse resp, int device_id)
        {
            var alert = storageAccess.FirstAlertOrDefault(resp.AlertId);
            if(alert != null)
            {
                alert.Response = resp;
                alert.AllResponseTimes[(device_id)] = DateTime.UtcNow;
                alert.AllResponses[device_id] = resp.ActionType;
            }

            return true;
        }

        public bool DeleteAlertsForAgency(int agency_id)
        {
            A91Logger.WriteLine("Deleting all local alerts for agency " + agency_id, LogMessageOrigin.CORE);

            
            var the_agency = storageAccess.FirstAgencyOrDefault(agency_id);
            if(the_agency != null)
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    the_agency.Alerts.Clear();
                });
            }

            return true;
        }


    }
}
