/*
 * Top-level application modes; RealTime is 0 and so is the default.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum MainState
    {
        RealTime,
        OlxMeasurement,
        PowerChecker,
        Source
    }
}
