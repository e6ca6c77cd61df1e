/*
 * Declares cached storage of agencies, devices, alerts and settings, with load, store, clear and
 * lookup operations. Loading and storing report completion through callbacks rather than returned
 * tasks.
 */
using MiteRia.Data.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MiteRia.Access.Interface
{
    public interface IStorageAccess
    {
        string StorageFilePath { get; }
        Task DeleteCacheData();
        ObservableCollection<IAgency> AgenciesData();
        ObservableCollection<IDevice> DevicesData();
        List<IAlert> AlertData();
        Dictionary<String, String> SettingsData();
        void LoadCacheDataWithCallback(Action callback);
        /// <summary>
        /// In StorageAccess the argument is true once a write has been started and false when it is
        /// skipped. The returned bool is not read.
        /// </summary>
        void StoreCacheDataWithCallback(Func<bool,bool> callback);
        void ClearCacheData();
        bool IsSharedStorageEnabled();
        void SetSharedStorageEnabled(bool enabled);
        Task<bool> VerifyCacheDataIsCleared();
        IDevice FirstDeviceOrDefault(int id);
        IAgency FirstAgencyOrDefault(int id);
        IAlert FirstAlertOrDefault(int agency_id, int alert_id);
        IAlert FirstAlertOrDefault(int alert_id);
    }
}
