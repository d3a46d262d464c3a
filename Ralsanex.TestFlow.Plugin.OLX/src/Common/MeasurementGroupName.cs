/*
 * Buckets for grouping measurements by age, from today back to older.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Common
{
    public enum MeasurementGroupName
    {
        Today,
        Yesterday,
        LastWeek,
        TwoWeekAgo,
        ThreeWeekAgo,
        EarlierThisMonth,
        LastMonth,
        Older
    }
}
