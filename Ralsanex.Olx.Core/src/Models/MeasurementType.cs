/*
 * Measurement modes; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum MeasurementType
    {
        Unknown = 0,
        FiberRanger = 1,
        FaultMapper = 2,
        LinkMapper = 3,
        Advisor = 4,
        Otdr = 5

    }
}
