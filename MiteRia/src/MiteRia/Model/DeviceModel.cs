/*
 * Reads and updates the device list and related alert data held by storageAccess. Lookups read the
 * stored objects directly. Every change to those objects or to the device collection is handed to
 * dispatchHelper.DispatchUIThread, except RemoveDevice, which uses DispatchUIThreadSync and
 * rechecks its target inside. This installation's own device id comes from the device code in
 * deviceSettingsModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using Util.Extensions;
using MiteRia.Access.Interface;
using System.Linq;
using Util.Dispatcher;

namespace MiteRia.Model
{
    public class DeviceModel : IDeviceModel
	{		
        private IAlertModel alertModel;
        private IStorageAccess storageAccess;
        private IDeviceSettingsModel deviceSettingsModel;
		private IDispatchHelper dispatchHelper;

        public DeviceModel(
            IAlertModel alertModel,
            IStorageAccess storageAccess,
            IDeviceSettingsModel deviceSettingsModel,
			IDispatchHelper dispatchHelper)
		{
            this.alertModel = alertModel;
            this.storageAccess = storageAccess;
            this.deviceSettingsModel = deviceSettingsModel;
			this.dispatchHelper = dispatchHelper;
		}

        public bool UpdateDeviceResponse(int alert_id, string response)
        {
            // Returns true when the alert is not found. Returns false only when the alert exists
            // but this installation's device is not stored.
            var alert = this.storageAccess.FirstAlertOrDefault(alert_id);
            if(alert != null)
            {
                var device = this.GetCurrentDevice();
                if(device == null)
                {
                    return false;
                }
                this.dispatchHelper.DispatchUIThread(() =>
                {
                    device.MostRecentAlert = alert_id;
                    device.MostRecentAgency = alert.Agency;
                    device.MostRecentActionResponse = response;
                    // The time is read when the delegate runs on the UI thread, not when the
                    // method is called.
                    device.MostRecentResponseTime = System.DateTime.UtcNow;
                });
            }
            return true;
        }

        public bool UpsertDevices(List<IDevice> devices)
        {
            // Each incoming device either replaces the stored device with the same Id at its
            // position or is appended. Because index is declared inside the loop, each queued
            // delegate captures its own position. For example, stored ids [3,5] with input [5,8]
            // replace position 1 and append 8.
            var devices_data = this.storageAccess.DevicesData();
            foreach(var device in devices)
            {
                int index = -1;
                for(var i = 0; i < devices_data.Count; ++i)
                {
                    var existing_device = devices_data[i];
                    if(existing_device.Id == device.Id)
                    {
                        index = i;
                        break;
                    }
                }
                if(index>-1)
                {
					this.dispatchHelper.DispatchUIThread(delegate 
					{
						devices_data[index] = device;
					});
                    
                } else
                {
					this.dispatchHelper.DispatchUIThread(delegate
					{
						devices_data.Add(device);
					});
                    
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false only when the device is not found. Otherwise resp is written into its most
        /// recent alert's AllResponses under the device id. The stored entry then takes resp along
        /// with the device's last alert, agency and response time, or the device is added when no
        /// stored entry is found.
        /// </summary>
        public bool SetDeviceResponse(int device_id, string resp)
        {
            var device = this.GetDevice(device_id);
            if(device == null)
            {
                return false;
            }
            var alert = this.storageAccess.FirstAlertOrDefault(device.MostRecentAlert);
            if(alert != null)
            {
                this.dispatchHelper.DispatchUIThread(delegate
                {
                    alert.AllResponses[device.Id] = resp;
                });
            }

            var existing_device = this.storageAccess.FirstDeviceOrDefault(device_id);
            if(existing_device != null)
            {
                this.dispatchHelper.DispatchUIThread(delegate
                {
                    existing_device.MostRecentAlert = device.MostRecentAlert;
                    existing_device.MostRecentAgency = device.MostRecentAgency;
                    existing_device.MostRecentActionResponse = resp;
                    existing_device.MostRecentResponseTime = device.MostRecentResponseTime;
                });
            } else
            {
                this.dispatchHelper.DispatchUIThread(delegate
                {
                    this.storageAccess.DevicesData().Add(device);
                });
            }
            return true;
        }

        public bool UpsertDevice(IDevice device)
        {
            // Uses the same replace-or-append rule as UpsertDevices for a single device and always
            // returns true.
            var devices_data = this.storageAccess.DevicesData();
            int index = -1;
            for (var i = 0; i < devices_data.Count; ++i)
            {
                var existing_device = devices_data[i];
                if (existing_device.Id == device.Id)
                {
                    index = i;
                    break;
                }
            }
            if (index > -1)
            {
                this.dispatchHelper.DispatchUIThread(delegate
                {
                    devices_data[index] = device;
                });

            }
            else
            {
                this.dispatchHelper.DispatchUIThread(delegate
                {
                    devices_data.Add(device);
                });

            }
            return true;
        }

        public IDevice GetStoredDevice(int device_id)
        {
            return this.storageAccess.FirstDeviceOrDefault(device_id);
        }

        public IDevice GetCurrentDevice()
        {
            IDevice device = null;
            // The device code gives a textual id that must parse as an integer. For example, "42"
            // looks up device 42, while a non-numeric id returns null without a lookup.
            var deviceId = this.deviceSettingsModel.GetDeviceCode().GetDeviceId();
            int parsedDeviceId = -1;
            if (int.TryParse(deviceId, out parsedDeviceId))
            {
                device = this.GetStoredDevice(parsedDeviceId);
            }
            return device;
        }

        public IDevice GetDevice(int device_id)
        {
            return this.storageAccess.FirstDeviceOrDefault(device_id);
        }

        // Return an observable collection of devices that have responded to an alert
        public ObservableCollection<IDevice> GetDevicesOnAlert(int alert_id)
        {
            // Returns null when the alert does not exist. Returns an empty collection when the
            // alert exists but no stored device appears among its AllResponses keys, so callers
            // can tell the two cases apart.
            ObservableCollection<IDevice> devices = null;
            var alert = this.storageAccess.FirstAlertOrDefault(alert_id);
            if(alert != null)
            {
                var devices_data = this.storageAccess.DevicesData();
                devices = new ObservableCollection<IDevice>();
                for(var i=0; i<devices_data.Count; ++i)
                {
                    var device = devices_data[i];
                    if(alert.AllResponses.Keys.Contains(device.Id))
                    {
                        devices.Add(device);
                    }
                }
            }
            return devices;
        }

        // Get all devices in an agency
        public ObservableCollection<IDevice> GetDevicesInAgency(int agency_id)
        {
            // Builds a new collection of the devices holding any membership for the agency. It is
            // filled once here.
            var retVal = new ObservableCollection<IDevice> { };
            var devicesData = storageAccess.DevicesData();
            for (var i=0; i < devicesData.Count; ++i)
            {
                var device = devicesData[i];
                        
                var membership = device.Memberships.FirstOrDefault(x => x.Agency == agency_id);
                if (membership != null)
                {
                    retVal.Add(device);
                }
            }
            return retVal;
        }

        // Get all devices
        public ObservableCollection<IDevice> GetAllDevices()
        {
            // Unlike GetDevicesInAgency, no new collection is built here.
            return this.storageAccess.DevicesData();
        }

        public bool UpdateDeviceAssignment(int agency_id, int device_id, string assignment_id)
        {
            var d = this.storageAccess.FirstDeviceOrDefault(device_id);
            // Returns false when the device or its membership for the agency is missing. Otherwise
            // the assignment is set and AssignmentOverride is flagged true on the UI thread.
            var membership = d?.Memberships.FirstOrDefault(x => x.Agency == agency_id);
            if (membership == null)
            {
                return false;
            }
			this.dispatchHelper.DispatchUIThread(delegate
			{
				membership.Assignment = assignment_id;
				membership.AssignmentOverride = true;
			});
            return true;
        }

        public bool RemoveDevice(int deviceId)
        {
            var retVal = false;
            var devices_data =  this.storageAccess.DevicesData();
            var device = devices_data.Where(x => x.Id == deviceId).FirstOrDefault();
            // With no id match, device is null and IndexOf yields -1. Inside the synchronous UI
            // call, the count and id are checked again, because the list may have changed between
            // this lookup and the delegate running. If it has changed, nothing is removed. The
            // method returns true whether or not a device was found.
            var index = devices_data.IndexOf(device);
            if(index > -1)
            {
				this.dispatchHelper.DispatchUIThreadSync(delegate 
                { 
					if (devices_data.Count > index && devices_data[index].Id == deviceId)
					{
						devices_data.RemoveAt(index);
					}
				});
                retVal = true;
            } else
            {
                retVal = true;
            }
            return retVal;
        }
  
    }
}
