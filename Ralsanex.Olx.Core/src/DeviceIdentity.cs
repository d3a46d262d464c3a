/*
 * Mutable record of a device's UUID, name and kind, alongside string constants for device names.
 */
namespace Ralsanex.Olx.Core
{
    public class DeviceIdentity
    {
        public DeviceIdentity(string uuid, string name, DeviceKind kind)
        {
            Uuid = uuid;
            Name = name;
            Kind = kind;
        }
        
        public string Uuid { get; set; }

        public string Name { get; set; }

        public DeviceKind Kind { get; set; }

        public const string Ox1NamePrefix = "OX1";
        public const string SimNamePrefix = "SIM";
        /// <summary>
        /// A name starting with this value also starts with SimNamePrefix.
        /// </summary>
        public const string SimOx1NamePrefix = "SIMOX1";
        public const string Ox1AccessoryName = "OX1";
    }
}
