/*
 * Measurement lifecycle stages; the values are powers of two and no member is 0.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum MeasurementState
    {
        Idle = 1,
        Starting = 2,
        Acquiring = 4,
        Stopping = 8,
        Completed = 16
    }
}
