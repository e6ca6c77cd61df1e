/*
 * Declares device storage keyed by an int device id. Writes return bool flags, and reads return a
 * single IDevice or an ObservableCollection filtered by alert or agency.
 */
using MiteRia.Data.Interface;
using Util.MVVM;
using Util.StatusResponse;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MiteRia.Model.Interface
{
    public interface IDeviceModel
    {
        /// <summary>
        /// UpdateDeviceResponse is keyed by alert id, while SetDeviceResponse is keyed by device
        /// id.
        /// </summary>
        bool UpdateDeviceResponse(int alert_id, string response);
        bool UpsertDevices(List<IDevice> devices);
        bool SetDeviceResponse(int device_id, string resp);
        bool UpsertDevice(IDevice device);
        IDevice GetDevice(int device_id);
        IDevice GetCurrentDevice();
        ObservableCollection<IDevice> GetDevicesOnAlert(int alert_id);
        ObservableCollection<IDevice> GetDevicesInAgency(int agency_id);
        ObservableCollection<IDevice> GetAllDevices();
        bool UpdateDeviceAssignment(int agency_id, int device_id, string assignment_id);
        bool RemoveDevice(int device_id);
    }
}
