/*
 * Keeps device records in memory and mirrors them to Devices.json in the host's cache directory.
 * The file is read once, starting in the constructor; every public method first awaits that load
 * and then takes a single semaphore, so reads and writes do not overlap. Saves and deletes replace
 * the record with the same UUID and rewrite the whole file. Failures go to Trace and are
 * swallowed, so callers see null or a silent failure rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralsanex.Opm.Core;
using Ralsanex.Opm.Core.Host;
using Newtonsoft.Json;

namespace Ralsanex.Opm.BleDeviceApi
{
    internal class DevicesRepository : IDevicesRepository, IAsyncInitialization
    {
        /// <summary>
        /// Guards deviceInfos and the file; held around each public operation, including the file
        /// write.
        /// </summary>
        private readonly SemaphoreSlim sessionLock = new SemaphoreSlim(1, 1);

        private readonly IOpmDeviceFactory opmDeviceFactory;
        private readonly string repoFilePath;

        /// <summary>
        /// In-memory copy of the file; set to an empty list before loading, so it stays non-null
        /// even if reading or parsing fails.
        /// </summary>
        private List<DeviceInformation> deviceInfos;

        /// <summary>
        /// Load task started by the constructor; public methods await it so they never read the
        /// list before the file has been loaded.
        /// </summary>
        public Task Initialization { get; }

        public DevicesRepository(
            IOpmDeviceFactory opmDeviceFactory,
            IHostEnvironment hostEnv)
        {
            this.opmDeviceFactory = opmDeviceFactory;
            repoFilePath = Path.Combine(hostEnv.CacheFilesDirectory, "Devices.json");

            // load initial
            Initialization = LoadAsyncInternal();
        }

        public async Task SaveAsync(DeviceInformation deviceInfo)
        {
            await Initialization;
            await sessionLock.WaitAsync();
            try
            {
                // The record is removed and re-added, so a saved device moves to the end of the
                // list, which GetLastConnectedOpmDeviceAsync treats as most recent.
                ReplaceByUuidInternal(deviceInfo.Uuid, deviceInfo);
                await SaveAsyncInternal();
            }
            catch (Exception e)
            {
                // A failed write is only traced; the in-memory list has already changed, so it can
                // differ from the file until the next successful save.
                Trace.WriteLine(e.ToString());
            }
            finally
            {
                sessionLock.Release();
            }
        }

        public async Task<DeviceInformation> GetByUuidAsync(string uuid)
        {
            await Initialization;
            await sessionLock.WaitAsync();
            DeviceInformation deviceInfo = null;

            try
            {
                deviceInfo = GetByUuidInternal(uuid);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            finally
            {
                sessionLock.Release();
            }

            return deviceInfo;
        }

        public async Task DeleteByUuidAsync(string uuid)
        {
            await Initialization;
            await sessionLock.WaitAsync();
            try
            {
                // A null replacement removes the record without adding one; an unknown UUID leaves
                // the list unchanged, but the file is still rewritten.
                ReplaceByUuidInternal(uuid, null);
                await SaveAsyncInternal();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            finally
            {
                sessionLock.Release();
            }
        }

        public async Task<IOpmDevice> GetLastConnectedOpmDeviceAsync()
        {
            await Initialization;
            await sessionLock.WaitAsync();
            IOpmDevice opmDevice = null;

            try
            {
                // Takes the last record in list order that has a timestamp, not the largest
                // timestamp; because saves append, with records A(t1), B(none), C(t2) saved in
                // that order, C is chosen.
                var lastConnectedDevice = deviceInfos.LastOrDefault(i => i.LastConnectionTimestamp.HasValue);
                if (lastConnectedDevice != null)
                {
                    opmDevice = opmDeviceFactory.CreateOpmDevice(lastConnectedDevice);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
            finally
            {
                sessionLock.Release();
            }

            return opmDevice;
        }

        private async Task LoadAsyncInternal()
        {
            try
            {
                deviceInfos = new List<DeviceInformation>();

                if (File.Exists(repoFilePath))
                {
                    using (var fileStream = File.OpenText(repoFilePath))
                    {
                        var json = await fileStream.ReadToEndAsync();
                        // A file holding the JSON literal null deserializes to null, so it falls
                        // back to an empty list.
                        deviceInfos = JsonConvert.DeserializeObject<List<DeviceInformation>>(json) ?? new List<DeviceInformation>();
                    }
                }
            }
            catch (Exception e)
            {
                // A read or parse failure leaves an empty list, so the repository starts empty
                // instead of faulting its Initialization task.
                Trace.WriteLine(e.ToString());
            }
        }

        private async Task SaveAsyncInternal()
        {
            // Path.GetDirectoryName gives null for a root path, which becomes an
            // InvalidOperationException here; CreateDirectory does nothing if the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(repoFilePath) ?? throw new InvalidOperationException());

            // File.CreateText truncates any existing file, so each save rewrites the whole list as
            // compact JSON.
            using (StreamWriter writer = File.CreateText(repoFilePath))
            {
                var json = JsonConvert.SerializeObject(deviceInfos, Formatting.None);
                await writer.WriteAsync(json);
            }
        }

        private DeviceInformation GetByUuidInternal(string uuid)
        {
            // UUIDs are compared with ordinal, case-sensitive string equality, and the first match
            // wins.
            return deviceInfos.FirstOrDefault(i => i.Uuid == uuid);
        }

        /// <summary>
        /// Keeps one record per UUID as long as records are only added here: the old one is removed
        /// before the new one is appended.
        /// </summary>
        private void ReplaceByUuidInternal(string uuid, DeviceInformation deviceInfo)
        {
            // remove old
            var oldDeviceInfo = GetByUuidInternal(uuid);
            if (oldDeviceInfo != null)
            {
                deviceInfos.Remove(oldDeviceInfo);
            }

            // add new
            if (deviceInfo != null)
            {
                deviceInfos.Add(deviceInfo);
            }
        }
    }
}
