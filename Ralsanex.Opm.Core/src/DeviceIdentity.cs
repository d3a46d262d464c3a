namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// A serializable class used to identify a peripheral device
    /// </summary>
    public class DeviceIdentity
    {
        /// <summary>
        /// The assumed prefix (first three characters) of a PX1 power meter device's name.
        /// </summary>
        public const string PX1_NAME_PREFIX = "PX1";

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdentity"/> class.
        /// </summary>
        /// <param name="uuid">The UUID to identify the peripheral device.</param>
        /// <param name="name">The name of the peripheral device.</param>
        public DeviceIdentity(string uuid, string name)
        {
            // Neither argument is checked; null or empty values are stored as given.
            Uuid = uuid;
            Name = name;
        }

        /// <summary>
        /// Gets or sets the UUID to identify the peripheral device.
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// Gets or sets the name of the peripheral device.
        /// </summary>
        public string Name { get; set; }
    }
}
