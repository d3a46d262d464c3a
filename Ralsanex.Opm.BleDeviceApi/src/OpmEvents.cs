/*
 * Defines the message types published over an Easy.MessageHub hub, plus a disposable wrapper that
 * ties the life of a hub subscription to a using block or an owner. Empty base classes group
 * related messages by family.
 */
using Easy.MessageHub;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;

namespace Ralsanex.Opm.BleDeviceApi
{
    public class LocationEnableChanged
    {
        public bool IsEnabled { get; private set; }

        public LocationEnableChanged(bool isEnabled)
            => IsEnabled = isEnabled;
    }

    /// <summary>
    /// This class describes measureCore available for display.
    /// The measurement steps precedes this message.
    /// </summary>
    public sealed class MeasureCoreAvailable
    {
        /// <summary>
        /// The setter is internal, so only this assembly can fill in the measurement core before
        /// publishing.
        /// </summary>
        public Core.MeasureCore MeasurementCore { get; internal set; }
    }

    public static class MessageHubExtensions
    {
        /// <summary>
        /// Both extension methods subscribe at once, and the returned object must be disposed to
        /// stop delivery.
        /// </summary>
        public static MessageHubSubscription<T> CreateSubscription<T>(this IMessageHub msgHub, Action<T> action)
            => new MessageHubSubscription<T>(msgHub, action);

        public static MessageHubSubscription<T> CreateSubscription<T>(this IMessageHub msgHub, Action<T> action, TimeSpan throttleBy)
            => new MessageHubSubscription<T>(msgHub, action, throttleBy);
    }

    public sealed class MessageHubSubscription<T> : IDisposable
    {
        private readonly IMessageHub msgHub;
        /// <summary>
        /// Token returned by the hub's Subscribe; Dispose hands it back to Unsubscribe, which is
        /// the only way this object removes the handler.
        /// </summary>
        private readonly Guid guid;

        public MessageHubSubscription(IMessageHub msgHub, Action<T> action)
        {
            this.msgHub = msgHub;
            guid = msgHub.Subscribe(action);
        }

        public MessageHubSubscription(IMessageHub msgHub, Action<T> action, TimeSpan throttleBy)
        {
            this.msgHub = msgHub;
            // Passes throttleBy to the hub, which limits how often the handler is invoked for this
            // subscription.
            guid = msgHub.Subscribe(action, throttleBy);
        }

        public void Dispose()
            => msgHub.Unsubscribe(guid);
    }

    /// <summary>
    /// These three carry the plugin's device through OpmBleDeviceEvent and can only be created
    /// inside this assembly.
    /// </summary>
    internal sealed class OpmBleDeviceConnected : OpmBleDeviceEvent
    { }

    internal sealed class OpmBleDeviceConnectionLost : OpmBleDeviceEvent
    { }

    internal sealed class OpmBleDeviceDisconnected : OpmBleDeviceEvent
    { }

    public abstract class OpmBleDeviceEvent
    {
        public IDevice Device { get; set; }
    }

    public class OpmBleEvent
    { }

    public sealed class OpmBleStatusChanged : OpmBleEvent
    {
        public BleStatus BleStatus { get; set; }
    }

    public sealed class OpmCharacteristicNotified
    {
        public byte[] Data { get; set; }
        public ICharacteristic Characteristic { get; set; }
    }

    public class OpmDeviceConnectionCompleted : OpmDeviceEvent
    {
        /// <summary>
        /// Reports the outcome of a connection attempt together with the device it concerned.
        /// </summary>
        public bool Connected { get; set; }

        public IOpmDevice OpmDevice { get; set; }
    }

    public sealed class OpmDeviceConnectionStarted : OpmDeviceEvent
    { }

    public class OpmDeviceEvent
    { }

    public sealed class OpmDeviceSessionClosed : OpmDeviceEvent
    { }

    public sealed class OpmDeviceSessionOpened : OpmDeviceEvent
    { }

    public class OpmScanEvent
    { }

    public sealed class OpmScanStarted : OpmScanEvent
    { }

    public sealed class OpmScanStopped : OpmScanEvent
    {
        public bool DisplayNoDeviceFoundAlert { get; set; }
    }

    public sealed class ResultDownloadFailed
    {
        public string ResultName { get; set; }
        public string ResultId { get; set; }
    }

    public sealed class ResultIdsAvailable
    {
        public List<string> ResultIds { get; set; }
    }
}
