using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Passed in as an EventArg when reporting that a remote device is paired either
    /// sucessfully or not.
    /// </summary>
    public class RemoteDevicePairingStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The address is the 12 characters taken from index 3 of the raw event text.
        /// </summary>
        private const int StartIndexForBD_ADDR = 3;
        private const int BD_ADDR_Length = 12;
        private const string PairingStatusOK = "OK";

        /// <summary>
        /// Parses the <see cref="eventRawDetails"/> and creates an
        /// instance of <see cref="RemoteDevicePairingStatusChangedEventArgs"/> 
        /// </summary>
        /// <param name="eventRawDetails"></param>
        public RemoteDevicePairingStatusChangedEventArgs(string eventRawDetails)
        {
            RemoteDeviceAddress = ParseEventDetailsToFindRemoteDeviceAddress(eventRawDetails);
        }

        /// <summary>
        /// Device Address of the Remote Bluetooth Device
        /// </summary>
        public string RemoteDeviceAddress { get; private set; }

        /// <summary>
        /// Returns an empty string for null or empty input, and also when the text does not contain
        /// "OK".
        /// </summary>
        private string ParseEventDetailsToFindRemoteDeviceAddress(string eventRawDetails)
        {
            var remoteDeviceAddress = string.Empty;

            if (string.IsNullOrEmpty(eventRawDetails))
            {
                return remoteDeviceAddress;
            }

            // The "OK" check is a plain substring test, not tied to a position. Text shorter than
            // 15 characters that still contains "OK" makes Substring throw.
            if (eventRawDetails.Contains(PairingStatusOK))
            {
                remoteDeviceAddress = eventRawDetails.Substring(StartIndexForBD_ADDR, BD_ADDR_Length);
            }

            return remoteDeviceAddress;
        }
    }
}
