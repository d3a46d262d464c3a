using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ralsanex.Kernos.Optical
{
    /// <summary>
    /// A named identifier the user attaches to a measurement (fibre id, location...).
    /// </summary>
    [DataContract]
    public class CustomID
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public int Level { get; set; }
    }

    public class CustomIDCollection : Collection<CustomID>
    {
    }

    /// <summary>
    /// The definition of an identifier offered to the user.
    /// </summary>
    [DataContract]
    public class CustomIDConfiguration
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Level { get; set; }
    }

    /// <summary>
    /// The job a measurement was made for.
    /// </summary>
    [DataContract]
    public class JobInformation
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string CustomerName { get; set; }
    }
}

namespace Ralsanex.Kernos.Threshold
{
    /// <summary>
    /// One threshold: its fail limit and whether it is checked at all.
    /// </summary>
    [DataContract]
    public class ThresholdValue
    {
        public ThresholdValue()
        {
        }

        public ThresholdValue(double fail, bool applicable = true)
        {
            Fail = fail;
            Applicable = applicable;
        }

        [DataMember]
        public bool Applicable { get; set; }

        [DataMember]
        public double Fail { get; set; }
    }
}
