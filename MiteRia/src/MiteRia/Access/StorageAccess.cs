/*
 * Keeps agencies, devices and settings in memory and persists them as one JSON document through an
 * IFile, copying each write to a backup file name. LoadCacheDataWithCallback reads the primary
 * file, falls back to the backup when no object results, and then replaces the three collections.
 * A timer calls StoreCacheDataWithCallback every 15 seconds, and every load and store path first
 * runs through PrepareWithCallback so the storage file is open. Writes are throttled by
 * _currentlyWriting and by a ten-second gap after the last completed write. Each write serializes
 * deep clones rather than the live data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MiteRia.Data.Interface;
using MiteRia.Data;
using MiteRia.Access.Interface;
using Util.Logger;
using Util.Extensions;
using MiteRia.Abstractions;
using System.Threading;

namespace MiteRia.Access
{
    public class StorageAccess : IStorageAccess
    {
        /// <summary>
        /// Set before a write is queued and cleared when the write finishes or serialization fails.
        /// While it is set, store requests are skipped.
        /// </summary>
        private bool _currentlyWriting = false;
        private Timer _timer;
        /// <summary>
        /// Load and ClearCacheData replace these with new instances. A caller still holding an
        /// instance from AgenciesData or DevicesData keeps the old one.
        /// </summary>
        protected ObservableCollection<IAgency> _agenciesData = new ObservableCollection<IAgency>();
        protected ObservableCollection<IDevice> _devicesData = new ObservableCollection<IDevice>();
        protected Dictionary<String, String> _settingsData = new Dictionary<String, String>();

        IFile _appLocalStateFile;
        /// <summary>
        /// Both names are passed to IFile.Open. The backup name is also the CopyAsync target after
        /// each write, and both files are deleted by DeleteCacheData.
        /// </summary>
        private const string storageFileName = "storage.a91";
        private const string backupStorageFileName = "storage_backup.a91";
        public string StorageFilePath => _appLocalStateFile != null ? _appLocalStateFile.Filepath : "";

        public ObservableCollection<IAgency> AgenciesData()
        {
            return _agenciesData;
        }
        public ObservableCollection<IDevice> DevicesData()
        {
            return _devicesData;
        }
        /// <summary>
        /// Builds a new list on each call from each agency's Alerts, in agency order. Changing the
        /// list does not touch the agencies, but the IAlert objects are shared with them.
        /// </summary>
        public List<IAlert> AlertData()
        {
            var returnList = new List<IAlert>();
            foreach(var agency in _agenciesData)
            {
                returnList.AddRange(agency.Alerts);
            }
            return returnList;
        }
        public Dictionary<String, String> SettingsData()
        {
            return _settingsData;
        }
        /// <summary>
        /// Starts 100 hours in the past so that the first store passes the throttle check.
        /// </summary>
        DateTime _lastCompletedWrite = DateTime.Now.Subtract(new TimeSpan(100,0,0));
        /// <summary>
        /// Example: with the last completed write at t=0, a request at t=8s tests 0 &lt; -2 and is
        /// skipped; a request at t=11s tests 0 &lt; 1 and proceeds.
        /// </summary>
        TimeSpan _minimumTimeBetweenWrites = new TimeSpan(0,0,10);

        /// <summary>
        /// The timer's due time is zero, so store attempts start at once and repeat every 15
        /// seconds on a thread-pool thread. They pass a null callback, and nothing is written while
        /// any of the three collections is empty.
        /// </summary>
        public StorageAccess(IFile file)
        {
            _appLocalStateFile = file;

            TimeSpan period = new TimeSpan(0, 0, 0, 15);
            _timer = new Timer(StoreDataTimerCallback, null, TimeSpan.Zero, period);
        }
        private void StoreDataTimerCallback(Object stateInfo)
        {
            StoreCacheDataWithCallback(null);
        }

        /// <summary>
        /// If the file has no path yet, this opens the primary file on a new task and runs the
        /// callback there after Open completes. Otherwise the callback runs synchronously on the
        /// calling thread, so callers cannot rely on which thread it uses.
        /// </summary>
        public void PrepareWithCallback(Action callback)
        {
            // Ensure IFile is ready for use.
            if (_appLocalStateFile.Filepath == null)
            {
                Task t = new Task(async () =>
                {
                    await _appLocalStateFile.Open(storageFileName);
                    callback?.Invoke();
                });
                t.Start();
            }
            else
            {
                callback?.Invoke();
            }
        } 

        /// <summary>
        /// The lambda is async, so this method can return before the read finishes. callback is the
        /// only completion signal.
        /// </summary>
        public void LoadCacheDataWithCallback(Action callback)
        {
            PrepareWithCallback(async () =>
            {
                // Attempt to read from primary storage
                string jsonData = await ReadDatastore();
                A91Logger.WriteLine($"StorageAccess -> Read {jsonData?.Length ?? 0} characters from storage");
                CyvatiaStorage storage = null;

                try
                {
                    storage = JsonConvert.DeserializeObject<CyvatiaStorage>(jsonData);
                }
                catch (Exception e)
                {
                    A91Logger.WriteLine($"StorageAccess -> DeserializeObject exception:{e.Message}");
                }
                // Read failed. Try again from a different file? It's probably cumulative and something
                // messed up adding a string to an int or something. Scorched earth...
                if(storage == null)
                {
                    A91Logger.WriteLine("StorageAccess -> Failed to read+deserialize. Checking for a backup");
                    try
                    {
                        // Read backup file
                        await _appLocalStateFile.Open(backupStorageFileName);
                        jsonData = await ReadDatastore();
                        // If the backup also fails to parse, it either throws here or yields null.
                        // In both cases storage stays null and the collections are not replaced.
                        storage = JsonConvert.DeserializeObject<CyvatiaStorage>(jsonData);

                        // Re-open with the correct name.
                        await _appLocalStateFile.Open(storageFileName);
                    }
                    catch(Exception e)
                    {
                        A91Logger.WriteLine(e.Message);
                        // The primary file is also reopened here because the failure may have
                        // happened after the backup was opened, and later writes must go to the
                        // primary name.
                        await _appLocalStateFile.Open(storageFileName);
                    }
                }

                // Now that we've hopefully successfully read and deserialized the storage data...
                if (storage != null)
                {
                    // The collections are replaced, not merged, so anything added in memory before
                    // the load finishes is dropped.
                    _agenciesData = storage.Agencies;
                    _devicesData = storage.Devices;
                    _settingsData = storage.Settings;
                }

                // storage may carry null collections. These defaults keep the Count checks and the
                // lookups from throwing.
                if (_agenciesData == null) _agenciesData = new ObservableCollection<IAgency>();
                if (_devicesData == null) _devicesData = new ObservableCollection<IDevice>();
                if (_settingsData == null) _settingsData = new Dictionary<String,String>();

                callback?.Invoke();
            }); 
        }
        /// <summary>
        /// Example: with agencies and settings present but no devices, nothing is stored and
        /// callback receives false.
        /// </summary>
        public void StoreCacheDataWithCallback(Func<bool,bool> callback)
        {
            PrepareWithCallback(() =>
            {
                // The cache may have been cleared while a subscriber is still trying
                // to store to it, so only store when there is data to store.
                if (_agenciesData.Count > 0 && _devicesData.Count > 0 && _settingsData.Count > 0)
                {
                    StoreCacheData_ExecuteWithCallback(callback);
                }
                else
                {
                    callback?.Invoke(false);
                }
            });
        }
        /// <summary>
        /// Skips the emptiness check, which is how ClearCacheData persists empty collections. On
        /// success, callback gets true as soon as the write is queued, before WriteDatastore
        /// finishes. If serialization throws, the flag is reset and callback is not invoked.
        /// </summary>
        public void StoreCacheData_ExecuteWithCallback(Func<bool,bool> callback)
        {
            if (_currentlyWriting == false)
            {
                if (_lastCompletedWrite < DateTime.Now.Subtract(_minimumTimeBetweenWrites))
                {
                    A91Logger.WriteLine("StorageAccess -> Proceeding with write to disk:" + StorageFilePath);
                    _currentlyWriting = true;

                    PrepareWithCallback(() =>
                    {
                        var data = "";
                        try
                        {
                        // Attempt to create a copy of the current data.
                        CyvatiaStorage storage = new CyvatiaStorage
                        {
                            Agencies = new ObservableCollection<IAgency>(),
                            Devices = new ObservableCollection<IDevice>(),
                            Settings = _settingsData.DeepClone()
                        };
                        // Serializing clones means later edits to the live collections cannot
                        // change what this write saves. Each item is cast to Agency or Device to
                        // be cloned, so any other IAgency or IDevice implementation throws
                        // InvalidCastException, which the general catch logs before abandoning the
                        // write.
                        for (int i = 0; i < _agenciesData.Count; i++)
                        {
                            storage.Agencies.Add(((Agency)_agenciesData[i]).DeepClone());
                        }
                        for (int i = 0; i < _devicesData.Count; i++)
                        {
                            storage.Devices.Add(((Device)_devicesData[i]).DeepClone());
                        }

                            data = JsonConvert.SerializeObject(storage);
                        }
                        catch (Newtonsoft.Json.JsonWriterException)
                        {
                            A91Logger.WriteLine("StorageAccess -> IMPORTANT: Somehow invalid JSON may have gotten in the datastore???");
                            _currentlyWriting = false;
                            return;
                        }
                        catch (Exception ex)
                        {
                            A91Logger.WriteLine("StorageAccess -> Error serializing data to disk: " + ex.Message);
                            _currentlyWriting = false;
                            return;
                        }
                        // _lastCompletedWrite advances only here, so the ten-second gap is
                        // measured from the end of the file write and backup copy.
                        WriteDatastore(data, () =>
                        {
                            A91Logger.WriteLine("StorageAccess -> Completed Storing Data");
                            _currentlyWriting = false;
                            _lastCompletedWrite = DateTime.Now;
                        });
                        callback?.Invoke(true);
                    });

                    return;
                }
            }
            A91Logger.WriteLine("StorageAccess -> Skipping writing to disk. Either a write process is in progress or not enough time has elapsed.");
            callback?.Invoke(false);
            return;
        }
        public async Task DeleteCacheData()
        {
            ClearCacheData();
            await _appLocalStateFile.DeleteAsync(storageFileName);
            await _appLocalStateFile.DeleteAsync(backupStorageFileName);
            return;
        }
        
        public void SetSharedStorageEnabled(bool enabled)
        {
            _appLocalStateFile.SetSharedStorageEnabled(enabled);
            Task t = new Task(async () =>
            {
                await _appLocalStateFile.Open(storageFileName);
            });
            t.Start();
        }
        public bool IsSharedStorageEnabled()
        {
            return _appLocalStateFile.IsSharedStorageEnabled();
        }
        /// <summary>
        /// The store below still respects _currentlyWriting, so it is skipped while another write
        /// is running.
        /// </summary>
        public void ClearCacheData()
        {
            _settingsData = new Dictionary<String, String>();
            _agenciesData = new ObservableCollection<IAgency>();
            _devicesData = new ObservableCollection<IDevice>();

            // Cleared data is written at once, however recent the last write was.
            _lastCompletedWrite = DateTime.MinValue;
            StoreCacheData_ExecuteWithCallback(null);
        }
        /// <summary>
        /// Compares the file contents with the JSON of an empty CyvatiaStorage as exact strings.
        /// Any difference in formatting or property order gives false, even for equivalent empty
        /// data, and a failed read's empty string also gives false.
        /// </summary>
        async public Task<bool> VerifyCacheDataIsCleared()
        {
            bool cleared = false;

            CyvatiaStorage emptyStorage = new CyvatiaStorage
            {
                Agencies = new ObservableCollection<IAgency>(),
                Devices = new ObservableCollection<IDevice>(),
                Settings = new Dictionary<String, String>()
            };

            var storageJson = "";
            try
            {
                storageJson = JsonConvert.SerializeObject(emptyStorage);
            }
            catch (Newtonsoft.Json.JsonWriterException)
            {
                A91Logger.WriteLine("StorageAccess -> IMPORTANT: Somehow invalid JSON may have gotten in the datastore???");
            }

            var readJson = await ReadDatastore();
           

            if(storageJson.Equals(readJson))
            {
                cleared = true;
            }

            return cleared;
        }

        // A91 v2 storage access.
        private async Task<string> ReadDatastore()
        {
            // A failed ReadAsync is logged and turned into an empty string, so callers never see
            // the exception.
            string jsonData = "";
            try
            {
                jsonData = await _appLocalStateFile.ReadAsync();
            }
            catch (Exception e)
            {
                A91Logger.Exception("StorageAccess", "ReadDatastore", e.Message);
                jsonData = "";
            };
            return jsonData;
        }
        /// <summary>
        /// Runs on a new task and returns at once. The backup copy is made only after WriteAsync
        /// completes, so it holds the content just written. A failed copy is logged and the
        /// callback still runs.
        /// </summary>
        private void WriteDatastore(string content, Action callback = null)
        {
            Task t = new Task(async () =>
            {
                await _appLocalStateFile.WriteAsync(content);

                try
                {
                    await _appLocalStateFile.CopyAsync(backupStorageFileName);
                }
                catch(Exception e)
                {
                    A91Logger.Exception("StorageAccess", "backup copy attempt exception:", e.Message);
                }
                callback?.Invoke();
            });
            t.Start();
        }
        public IDevice FirstDeviceOrDefault(int id)
        {
            IDevice returnValue = null;
            ObservableCollection<IDevice> dataCollection = DevicesData();
            for (int i = 0; i < dataCollection.Count; i++)
            {
                IDevice currentItem = dataCollection[i];
                if (currentItem.Id == id)
                {
                    returnValue = currentItem;
                    break;
                }
            }
            return returnValue;
        }
        public IAgency FirstAgencyOrDefault(int id)
        {
            IAgency returnValue = null;
            ObservableCollection<IAgency> dataCollection = AgenciesData();
            for (int i = 0; i < dataCollection.Count; i++)
            {
                IAgency currentItem = dataCollection[i];
                if (currentItem.Id == id)
                {
                    returnValue = currentItem;
                    break;
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Searches only the given agency's alerts. Returns null when that agency is missing or has
        /// no alert with the Id.
        /// </summary>
        public IAlert FirstAlertOrDefault(int agency_id, int alert_id)
        {
            // Drill into the agency to retrieve the collection of alerts.
            IAlert returnValue = null;
            IAgency agency = FirstAgencyOrDefault(agency_id);
            if(agency != null)
            {
                for (int i = 0; i < agency.Alerts.Count; i++)
                {
                    IAlert currentItem = agency.Alerts[i];
                    if (currentItem.Id == alert_id)
                    {
                        returnValue = currentItem;
                        break;
                    }
                }
            }

            return returnValue;
        }
        // More consumer-friendly version of the above function which doesn't require an
        // agency ID, since we don't always have an Agency Id to give.
        public IAlert FirstAlertOrDefault(int alert_id)
        {
            // Agencies are searched in collection order, so if two agencies hold the same alert
            // Id, the earlier agency's alert wins. The overload looks agencies up by Id again, so
            // when two agencies share an Id, only the first one's alerts are searched.
            IAlert returnValue = null;
            ObservableCollection<IAgency> dataCollection = AgenciesData();
            for (int i = 0; i < dataCollection.Count; i++)
            {
                IAgency currentAgency = dataCollection[i];
                returnValue = FirstAlertOrDefault(currentAgency.Id, alert_id);
                if(returnValue != null)
                {
                    break;
                }
            }
            return returnValue;
        }
    }
}
