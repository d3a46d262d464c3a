using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Passed in as an EventArg when reporting that a remote device is connected either
    /// sucessfully or not.
    /// </summary>
    public class RemoteDevicePropertiesChangedConnectionStateEventArgs : EventArgs
    {
        /// <summary>
        /// Parses the <see cref="eventRawDetails"/> and creates an
        /// instance of <see cref="RemoteDevicePropertiesChangedConnectionStateEventArgs"/>
        /// </summary>
        /// <param name="eventRawDetails"></param>
        public RemoteDevicePropertiesChangedConnectionStateEventArgs(string eventRawDetails)
        {
            // Both parsers dereference eventRawDetails without a null check, so passing null
            // throws.
            IsConnected = ParseConnectionStateText(eventRawDetails);
            RemoteDeviceName = ParseEventDetailsToFindRemoteDeviceName(eventRawDetails);
        }

        public bool IsConnected { get; private set; }

        public string RemoteDeviceName { get; private set; }

        private bool ParseConnectionStateText(string eventRawDetails)
        {
            // Case-insensitive substring test. Any "true" anywhere in the text counts as
            // connected, including inside the device name.
            return eventRawDetails.ToLowerInvariant().Contains("true");
        }

        private string ParseEventDetailsToFindRemoteDeviceName(string eventRawDetails)
        {
            var remoteDeviceName = string.Empty;

            var namePropertyIdentifierText = "Name:";

            // The name is the text between "Name:" and the next " LEType". Any leading space stays
            // in it.
            if(eventRawDetails.Contains(namePropertyIdentifierText))
            {
                int startIndex = eventRawDetails.IndexOf(namePropertyIdentifierText) + namePropertyIdentifierText.Length;
                // When " LEType" does not follow, IndexOf returns -1, the length becomes negative,
                // and Substring throws.
                int endIndex = eventRawDetails.IndexOf(" LEType", startIndex);

                remoteDeviceName = eventRawDetails.Substring(startIndex, endIndex - startIndex);
            }
            return remoteDeviceName;
        }
    }
}
