/*
 * Lists the two unit systems for distances: Metric and Imperial.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    public enum DistanceUnitType
    {
        Metric,
        Imperial
    }
}
