// Stand-in for Plugin.BLE: the devices, services and characteristics the adapter hands out, backed by simulated
// peripherals. Code that simulates an instrument adds a SimulatedPeripheral to SimulatedPeripherals; with none,
// a scan finds nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE.Simulation
{
    /// <summary>The registry of simulated peripherals that a scan can find and a connect can reach.</summary>
    public static class SimulatedPeripherals
    {
        static readonly List<SimulatedPeripheral> peripherals = new List<SimulatedPeripheral>();

        public static IReadOnlyList<SimulatedPeripheral> All
        {
            get { lock (peripherals) return peripherals.ToList(); }
        }

        public static void Add(SimulatedPeripheral peripheral)
        {
            lock (peripherals)
            {
                peripherals.RemoveAll(p => p.Id == peripheral.Id);
                peripherals.Add(peripheral);
            }
        }

        public static void Remove(SimulatedPeripheral peripheral)
        {
            lock (peripherals)
                peripherals.Remove(peripheral);
        }
    }

    /// <summary>A peripheral: its identity, signal, MTU and GATT services. Subclass it or fill it to simulate an instrument.</summary>
    public class SimulatedPeripheral
    {
        readonly List<SimulatedDevice> links = new List<SimulatedDevice>();

        public SimulatedPeripheral(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; set; }
        public int Rssi { get; set; } = -60;
        /// <summary>The largest MTU the peripheral accepts.</summary>
        public int MaxMtu { get; set; } = 247;
        public List<SimulatedService> Services { get; } = new List<SimulatedService>();

        public SimulatedService AddService(Guid id, string name = null)
        {
            var service = new SimulatedService(id, name);
            Services.Add(service);
            return service;
        }

        /// <summary>Called when a central connects.</summary>
        public virtual void OnConnected() { }

        /// <summary>Called when the central disconnects.</summary>
        public virtual void OnDisconnected() { }

        /// <summary>Drops every open link as if the peripheral went out of range.</summary>
        public void DropConnections()
        {
            List<SimulatedDevice> open;
            lock (links)
            {
                open = links.ToList();
                links.Clear();
            }
            foreach (var device in open)
                device.Lose();
        }

        internal void Attach(SimulatedDevice device)
        {
            lock (links)
                links.Add(device);
        }

        internal void Detach(SimulatedDevice device)
        {
            lock (links)
                links.Remove(device);
        }
    }

    public class SimulatedService
    {
        public SimulatedService(Guid id, string name = null)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
        public List<SimulatedCharacteristic> Characteristics { get; } = new List<SimulatedCharacteristic>();

        public SimulatedCharacteristic AddCharacteristic(Guid id, string name = null, Func<byte[]> onRead = null, Func<byte[], bool> onWrite = null, bool canNotify = false)
        {
            var characteristic = new SimulatedCharacteristic(id, name) { OnRead = onRead, OnWrite = onWrite, CanNotify = canNotify };
            Characteristics.Add(characteristic);
            return characteristic;
        }
    }

    /// <summary>
    /// A characteristic of a peripheral: OnRead answers reads, OnWrite takes writes (false = write refused), and Notify
    /// sends a value to every central that started updates on it.
    /// </summary>
    public class SimulatedCharacteristic
    {
        public SimulatedCharacteristic(Guid id, string name = null)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
        public Func<byte[]> OnRead { get; set; }
        public Func<byte[], bool> OnWrite { get; set; }
        public bool CanNotify { get; set; }
        /// <summary>Called when a central starts updates on the characteristic.</summary>
        public Action OnStartUpdates { get; set; }

        internal event Action<byte[]> Notified;

        public void Notify(byte[] value)
        {
            Notified?.Invoke(value);
        }
    }

    internal class SimulatedDevice : IDevice
    {
        readonly SimulatedPeripheral peripheral;
        Adapter adapter;
        List<IService> services;

        public SimulatedDevice(SimulatedPeripheral peripheral)
        {
            this.peripheral = peripheral;
            Id = peripheral.Id;
            Name = peripheral.Name;
            Rssi = peripheral.Rssi;
        }

        public Guid Id { get; }
        public string Name { get; }
        public int Rssi { get; private set; }
        /// <summary>
        /// NativeDevice here is the SimulatedPeripheral itself, whereas Plugin.BLE hands out the
        /// platform's own device object.
        /// </summary>
        public object NativeDevice => peripheral;
        public DeviceState State { get; private set; } = DeviceState.Disconnected;
        /// <summary>
        /// The list stays empty in this stub; Plugin.BLE fills it from the advertisement data
        /// received during a scan.
        /// </summary>
        public IList<AdvertisementRecord> AdvertisementRecords { get; } = new List<AdvertisementRecord>();

        internal void Connect(Adapter owner)
        {
            adapter = owner;
            services = peripheral.Services.Select(s => (IService)new SimulatedDeviceService(this, s)).ToList();
            State = DeviceState.Connected;
            peripheral.Attach(this);
            peripheral.OnConnected();
        }

        internal void Disconnect()
        {
            if (State != DeviceState.Connected)
                return;
            Close();
            peripheral.Detach(this);
            peripheral.OnDisconnected();
        }

        internal void Lose()
        {
            if (State != DeviceState.Connected)
                return;
            Close();
            peripheral.OnDisconnected();
            adapter?.OnConnectionLost(this);
        }

        void Close()
        {
            State = DeviceState.Disconnected;
            foreach (SimulatedDeviceService service in services ?? new List<IService>())
                service.Close();
        }

        internal void EnsureConnected()
        {
            if (State != DeviceState.Connected)
                throw new InvalidOperationException($"Device {Name} is not connected.");
        }

        /// <summary>
        /// The cancellation tokens these calls take are not observed in this stub; the results are
        /// ready at once from the lists built at connect.
        /// </summary>
        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            EnsureConnected();
            return Task.FromResult(services.FirstOrDefault(s => s.Id == id));
        }

        public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected();
            return Task.FromResult<IReadOnlyList<IService>>(services.ToList());
        }

        public Task<int> RequestMtuAsync(int requestValue)
        {
            EnsureConnected();
            return Task.FromResult(Math.Min(requestValue, peripheral.MaxMtu));
        }

        /// <summary>
        /// The requested interval is ignored and the result only says whether the device is
        /// connected; Plugin.BLE asks the platform for the new interval where the platform supports
        /// that.
        /// </summary>
        public bool UpdateConnectionInterval(ConnectionInterval interval)
        {
            return State == DeviceState.Connected;
        }

        /// <summary>
        /// No signal is read here: the value is copied from the peripheral's Rssi setting and the
        /// call always reports success, unlike Plugin.BLE, which reads the signal strength from the
        /// radio.
        /// </summary>
        public Task<bool> UpdateRssiAsync()
        {
            Rssi = peripheral.Rssi;
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            Disconnect();
        }
    }

    internal class SimulatedDeviceService : IService
    {
        readonly List<SimulatedDeviceCharacteristic> characteristics;

        public SimulatedDeviceService(SimulatedDevice device, SimulatedService service)
        {
            Device = device;
            Id = service.Id;
            Name = service.Name;
            characteristics = service.Characteristics.Select(c => new SimulatedDeviceCharacteristic(this, device, c)).ToList();
        }

        public Guid Id { get; }
        public string Name { get; }
        /// <summary>
        /// Every service counts as primary in this stub; Plugin.BLE takes this from the platform's
        /// service.
        /// </summary>
        public bool IsPrimary => true;
        public IDevice Device { get; }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(characteristics.FirstOrDefault(c => c.Id == id));
        }

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(characteristics.ToList<ICharacteristic>());
        }

        internal void Close()
        {
            foreach (var characteristic in characteristics)
                characteristic.StopUpdatesAsync();
        }

        public void Dispose()
        {
        }
    }

    internal class SimulatedDeviceCharacteristic : ICharacteristic
    {
        readonly SimulatedDevice device;
        readonly SimulatedCharacteristic source;
        bool updating;

        public SimulatedDeviceCharacteristic(IService service, SimulatedDevice device, SimulatedCharacteristic source)
        {
            Service = service;
            this.device = device;
            this.source = source;
            WriteType = CharacteristicWriteType.Default;
        }

        public Guid Id => source.Id;
        public string Uuid => source.Id.ToString();
        public string Name => source.Name;
        public byte[] Value { get; private set; } = new byte[0];
        public string StringValue => Value == null ? null : Encoding.UTF8.GetString(Value);

        public CharacteristicPropertyType Properties =>
            (CanRead ? CharacteristicPropertyType.Read : 0) |
            (CanWrite ? CharacteristicPropertyType.Write : 0) |
            (CanUpdate ? CharacteristicPropertyType.Notify : 0);

        public CharacteristicWriteType WriteType { get; set; }
        public bool CanRead => source.OnRead != null;
        public bool CanWrite => source.OnWrite != null;
        public bool CanUpdate => source.CanNotify;
        public IService Service { get; }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        /// <summary>
        /// Characteristics have no descriptors in this stub, so both lookups come back empty (null
        /// or an empty list), while Plugin.BLE discovers descriptors on the device.
        /// </summary>
        public Task<IDescriptor> GetDescriptorAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IDescriptor>(null);
        }

        public Task<IReadOnlyList<IDescriptor>> GetDescriptorsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IReadOnlyList<IDescriptor>>(new List<IDescriptor>());
        }

        public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            if (!CanRead)
                throw new CharacteristicReadException($"Characteristic {Id} does not support read.");
            if (device.State != DeviceState.Connected)
                throw new CharacteristicReadException($"Device {device.Name} is not connected.");
            Value = source.OnRead() ?? new byte[0];
            return Task.FromResult(Value);
        }

        /// <summary>
        /// WriteType and the cancellation token are ignored: the data goes straight to OnWrite,
        /// whose answer is returned, where Plugin.BLE chooses a write with or without response by
        /// WriteType.
        /// </summary>
        public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!CanWrite)
                throw new InvalidOperationException($"Characteristic {Id} does not support write.");
            device.EnsureConnected();
            Value = data;
            return Task.FromResult(source.OnWrite(data));
        }

        public Task StartUpdatesAsync()
        {
            if (!CanUpdate)
                throw new InvalidOperationException($"Characteristic {Id} does not support notify.");
            device.EnsureConnected();
            if (!updating)
            {
                updating = true;
                source.Notified += OnNotified;
                source.OnStartUpdates?.Invoke();
            }
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync()
        {
            if (updating)
            {
                updating = false;
                source.Notified -= OnNotified;
            }
            return Task.CompletedTask;
        }

        void OnNotified(byte[] value)
        {
            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }
    }
}
