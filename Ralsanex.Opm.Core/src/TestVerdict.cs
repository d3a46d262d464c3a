/*
 * Test verdict enum, named OpmVerdict for data-contract serialisation.
 */
using System.Runtime.Serialization;

namespace Ralsanex.Opm.Core
{
    [DataContract(Name = "OpmVerdict")]
    public enum TestVerdict
    {
        None, Pass, Fail, Unknown, Undetermined
    }
}
