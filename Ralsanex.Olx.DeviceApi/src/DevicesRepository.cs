/*
 * Keeps a list of DeviceInformation in memory and mirrors it to Devices.json in the host's cache
 * directory. The constructor starts loading the file at once and keeps the task in Initialization.
 * Each public method awaits that task, then takes a single-slot semaphore, so only one operation
 * touches the list or the file at a time. Save and delete replace the entry by uuid and rewrite
 * the whole file. Exceptions inside each operation go to Trace and are swallowed, so callers get
 * null or a skipped write instead of an error.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    internal class DevicesRepository : IDevicesRepository
    {
        private readonly IOlxDeviceFactory _olxDeviceFactory;

        /// <summary>
        /// Load failures are traced inside LoadAsyncInternal, so this task does not fault from them
        /// and leaves the list empty.
        /// </summary>
        public Task Initialization { get; }
        /// <summary>
        /// Initial and maximum count of 1, so it works as an async mutex around the list and the
        /// file.
        /// </summary>
        private readonly SemaphoreSlim _devicesLock = new SemaphoreSlim(1, 1);
        private readonly string _repoFilePath;
        /// <summary>
        /// Order matters: saves append, so later entries are the more recently saved ones.
        /// </summary>
        private List<DeviceInformation> _deviceInfos;

        public DevicesRepository(IOlxDeviceFactory olxDeviceFactory, IHostEnvironment hostEnv)
        {
            _olxDeviceFactory = olxDeviceFactory;
            _repoFilePath = Path.Combine(hostEnv.CacheFilesDirectory, "Devices.json");
            // Loading starts here without being awaited; every public method awaits Initialization
            // before it uses the list.
            Initialization = LoadAsyncInternal();
        }

        public async Task SaveAsync(DeviceInformation deviceInfo)
        {
            await Initialization;

            await _devicesLock.WaitAsync();

            try
            {
                // Any entry with the same uuid is removed first and this one is appended, so the
                // saved device moves to the end of the list.
                ReplaceByUuidInternal(deviceInfo.Uuid, deviceInfo);
                await SaveAsyncInternal();
            }
            catch (Exception ex)
            {
                // The in-memory change made above stays even if writing the file failed.
                Trace.WriteLine(ex.ToString()); 
            }
            finally
            {
                _devicesLock.Release();
            }
        }

        public async Task<DeviceInformation> GetByUuidAsync(string uuid)
        {
            await Initialization;

            await _devicesLock.WaitAsync();

            DeviceInformation deviceInfo = null;

            try
            {
                // Returns the cached instance itself, so changes made to it change the in-memory
                // list until the next save writes them out.
                deviceInfo = GetByUuidInternal(uuid);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString()); 
            }
            finally
            {
                _devicesLock.Release();
            }

            return deviceInfo;
        }

        public async Task DeleteByUuidAsync(string uuid)
        {
            await Initialization;

            await _devicesLock.WaitAsync();

            try
            {
                // Null removes without adding; an unknown uuid leaves the list unchanged, but the
                // file is still rewritten.
                ReplaceByUuidInternal(uuid, null);
                await SaveAsyncInternal();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString()); 
            }
            finally
            {
                _devicesLock.Release();
            }
        }

        public async Task<IOlxDevice> GetLastConnectedOlxDeviceAsync()
        {
            await Initialization;

            await _devicesLock.WaitAsync();

            IOlxDevice olxDevice = null;

            try
            {
                // Takes the last entry in list order that has a timestamp, not the one with the
                // greatest timestamp; because saves append, that is the most recently saved device
                // that has a connection time.
                var lastDevConnected = _deviceInfos.LastOrDefault(i => i.LastConnectionTimestamp.HasValue);

                if (lastDevConnected != null)
                {
                    // The factory returns null for a kind it has no case for, and null is then
                    // returned to the caller.
                    olxDevice = _olxDeviceFactory.CreateOlxDevice(lastDevConnected);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString()); 
            }
            finally
            {
                _devicesLock.Release();
            }

            return olxDevice;
        }

        private async Task LoadAsyncInternal()
        {
            try
            {
                // Set before reading, so the list is empty and not null when the file is missing
                // or unreadable.
                _deviceInfos = new List<DeviceInformation>();

                if (File.Exists(_repoFilePath))
                {
                    using (var reader = File.OpenText(_repoFilePath))
                    {
                        var content = await reader.ReadToEndAsync();

                        // A file holding JSON null gives an empty list; malformed JSON throws, is
                        // traced below, and leaves the empty list.
                        _deviceInfos = JsonConvert.DeserializeObject<List<DeviceInformation>>(content) ?? new List<DeviceInformation>();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString()); 
            }
        }

        private async Task SaveAsyncInternal()
        {
            // Creates the cache directory if needed; File.CreateText then truncates the file and
            // the whole list is written again.
            Directory.CreateDirectory(Path.GetDirectoryName(_repoFilePath));

            using (var writer = File.CreateText(_repoFilePath))
            {
                var content = JsonConvert.SerializeObject(_deviceInfos, Formatting.None);

                await writer.WriteAsync(content);
            }
        }

        private DeviceInformation GetByUuidInternal(string uuid)
        {
            // Ordinal string equality on the uuid; only the first match is returned.
            return _deviceInfos.FirstOrDefault(i => i.Uuid == uuid);
        }

        /// <summary>
        /// Shared by save and delete: removes the first entry with the uuid, if any, then appends
        /// deviceInfo unless it is null.
        /// </summary>
        private void ReplaceByUuidInternal(string uuid, DeviceInformation deviceInfo)
        {
            var existDevInfo = GetByUuidInternal(uuid);

            if (existDevInfo != null)
            {
                _deviceInfos.Remove(existDevInfo);
            }

            if (deviceInfo != null)
            {
                _deviceInfos.Add(deviceInfo);
            }
        }
    }
}
