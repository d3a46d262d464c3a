/*
 * Labels for bucketing measurements by age: relative periods from today through older, plus the
 * seven weekday names.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Enumerators
{
    enum MeasurementGroupName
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
