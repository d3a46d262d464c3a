namespace Ralsanex.Fip.Models.Fip
{
    /// <summary>
    /// A detected probe. Two descriptors of the same probe are equal, so a new detection of a listed
    /// probe is recognised.
    /// </summary>
    public class FipDescriptor
    {
        public static readonly string PropertyName = nameof(Name);
        public static readonly string PropertySerialNumber = nameof(SerialNumber);

        public FipDescriptor(string name, string serialNumber)
        {
            Name = name;
            SerialNumber = serialNumber;
        }

        public string Name { get; private set; }

        public string SerialNumber { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is FipDescriptor other && other.Name == Name && other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            return (Name + "/" + SerialNumber).GetHashCode();
        }
    }
}
