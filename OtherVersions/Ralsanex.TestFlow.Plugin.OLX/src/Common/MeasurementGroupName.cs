/*
 * Labels for grouping measurements by age, from relative periods such as today or last month to
 * individual weekdays.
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
        Older,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
