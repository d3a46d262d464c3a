using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Parameters for a connection attempt. Ssid defaults to an empty string, while NewPsk stays
    /// null unless a key is supplied.
    /// </summary>
    public class WifiConnRequest
    {
        /// <summary>
        /// Gets or sets the SSID of a network to be connected to.
        /// </summary>
        /// <value>
        /// SSID of a network.
        /// </value>
        public string Ssid { get; set; } = String.Empty;

        /// <summary>
        /// Gets or sets WiFi authentication scheme to connect to a network.
        /// </summary>
        /// <value>
        /// WiFi authentication scheme.
        /// </value>
        public WifiAuth Auth { get; set; }

        /// <summary>
        /// Gets or sets the new pre-shared key, if provided, to connect to a secured network.
        /// It is applicable only when connecting to a secured network.
        /// </summary>
        /// <value>
        /// The New pre-shared key.
        /// </value>
        public string NewPsk { get; set; }
    }
}
