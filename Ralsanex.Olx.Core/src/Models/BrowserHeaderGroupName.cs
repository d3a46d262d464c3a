/*
 * Date buckets for grouping browser entries, from Today to Older; the weekday names run backwards
 * from Thursday.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum BrowserHeaderGroupName
    {
        Today,
        Yesterday,

        Thursday,
        Wednesday,
        Tuesday,
        Monday,
        Sunday,
        LastWeek,
        TwoWeeksAgo,
        ThreeWeeksAgo,
        LastMonth,
        Older
    }
}
