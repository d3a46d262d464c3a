using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    /// <summary>
    /// A JSON enum class to store verdict
    /// </summary>
    [DataContract(Name = "OpmVerdict")]
    public enum Verdict
    {
        /// <summary>
        /// The unknown
        /// </summary>
        [EnumMember()]
        Unknown = 0,

        /// <summary>
        /// The pass
        /// </summary>
        [EnumMember()]
        Pass = 2,

        /// <summary>
        /// The fail
        /// </summary>
        [EnumMember()]
        Fail = 4,
    }
}
