/*
 * Test verdict serialized by data contract under the name OlxVerdict; every member carries
 * EnumMember with no explicit value, so its member name is what gets serialized.
 */
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models
{
    [DataContract(Name = "OlxVerdict")]
    public enum TestVerdict
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Pass = 1,
        [EnumMember]
        Fail = 2,
        [EnumMember]
        Unknown = 3
    }
}
