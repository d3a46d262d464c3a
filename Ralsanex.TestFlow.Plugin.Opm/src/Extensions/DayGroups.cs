/*
 * Sorts dates into display buckets relative to a clock reading taken once at construction: today,
 * yesterday, each earlier day of the current Sunday-based week, last week, two and three weeks
 * ago, earlier this month, last month and older. The constructor fills a map from bucket key to
 * localized label and builds DayGroup, the labels in newest-to-oldest order. FindGroupName tests a
 * date against the same boundaries in that order and returns the first matching label. Because the
 * reference date is fixed at construction, an instance kept past midnight keeps bucketing against
 * the old day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralsanex.TestFlow.Plugin.Opm.Enumerators;
using Ralsanex.TestFlow.Plugin.Opm.Extensions.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.Resources;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    internal sealed class DayGroups
    {
        /// <summary>
        /// Midnight of the Sunday that starts the current week; every week-based bucket is an
        /// offset of 7, 14 or 21 days back from it.
        /// </summary>
        private readonly DateTime startDateOfWeek;
        /// <summary>
        /// Clock reading fixed at construction; every comparison uses it, not the live time.
        /// </summary>
        private readonly DateTime currentDate;
        private readonly Dictionary<MeasurementGroupName,string> groupNames = new Dictionary<MeasurementGroupName,string>();
        /// <summary>
        /// Bucket labels, newest first; how many weekday entries appear depends on the day of the
        /// week at construction.
        /// </summary>
        public List<string> DayGroup { get; }
        /// <summary>
        /// Uses the real system clock; the other constructor accepts any IDateTimeHelper.
        /// </summary>
        public DayGroups():this(new DateTimeHelper())
        {
            
        }
        public DayGroups(IDateTimeHelper dateTimeHelper)
        {
            DayGroup = new List<string>();
            try
            {
                var cultureInfo = CultureInfo.CurrentUICulture;
                currentDate = dateTimeHelper.GetDateTimeNow();
                var dayOfWeek = currentDate.DayOfWeek;
                // Days since Sunday, from 0 to 6. Since DayOfWeek.Sunday is 0 this equals the
                // weekday number, so Wednesday gives 3 and Saturday gives 6.
                var days = (7 + (dayOfWeek - DayOfWeek.Sunday)) % 7;
                // Steps back that many days from today's midnight: on a Wednesday this is the
                // Sunday three days earlier, and on a Sunday it is today.
                startDateOfWeek = currentDate.Date.AddDays(-1 * days).Date;
                // Every key that FindGroupName can look up must be added here, including the seven
                // weekday keys reached through its Enum.Parse step.
                groupNames.Add(MeasurementGroupName.Today,Resources.Resources.Today);
                groupNames.Add(MeasurementGroupName.Yesterday,Resources.Resources.Yesterday);
                groupNames.Add(MeasurementGroupName.LastWeek,Resources.Resources.LastWeek);
                groupNames.Add(MeasurementGroupName.TwoWeekAgo,Resources.Resources.TwoWeeksAgo);
                groupNames.Add(MeasurementGroupName.ThreeWeekAgo,Resources.Resources.ThreeWeeksAgo);
                groupNames.Add(MeasurementGroupName.EarlierThisMonth,Resources.Resources.EarlierThisMonth);
                groupNames.Add(MeasurementGroupName.LastMonth,Resources.Resources.LastMonth);
                groupNames.Add(MeasurementGroupName.Older,Resources.Resources.Older);
                groupNames.Add(MeasurementGroupName.Monday,Resources.Resources.Monday);
                groupNames.Add(MeasurementGroupName.Tuesday,Resources.Resources.Tuesday);
                groupNames.Add(MeasurementGroupName.Wednesday,Resources.Resources.Wednesday);
                groupNames.Add(MeasurementGroupName.Thursday,Resources.Resources.Thursday);
                groupNames.Add(MeasurementGroupName.Friday,Resources.Resources.Friday);
                groupNames.Add(MeasurementGroupName.Saturday,Resources.Resources.Saturday);
                groupNames.Add(MeasurementGroupName.Sunday,Resources.Resources.Sunday);
                DayGroup.Add(groupNames[MeasurementGroupName.Today]);
                DayGroup.Add(groupNames[MeasurementGroupName.Yesterday]);
                // Adds the weekday names from the week's Sunday up to the day before yesterday,
                // newest first, taken from the current UI culture's day names. Range(0, days-1)
                // stops before yesterday, which has its own label. Example: on a Wednesday days is
                // 3, so offsets 0 and 1 give Sunday and Monday, reversed to Monday, Sunday. On a
                // Monday the range is empty, and on a Sunday the guard skips it.
                if (days > 0) Enumerable.Range(0,days-1).Select(x =>cultureInfo.DateTimeFormat.DayNames[(int)startDateOfWeek.AddDays(x).DayOfWeek]).Reverse().ToList().ForEach(DayGroup.Add);
                DayGroup.Add(groupNames[MeasurementGroupName.LastWeek]);
                DayGroup.Add(groupNames[MeasurementGroupName.TwoWeekAgo]);
                DayGroup.Add(groupNames[MeasurementGroupName.ThreeWeekAgo]);
                DayGroup.Add(groupNames[MeasurementGroupName.EarlierThisMonth]);
                DayGroup.Add(groupNames[MeasurementGroupName.LastMonth]);
                DayGroup.Add(groupNames[MeasurementGroupName.Older]);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string FindGroupName(DateTime date)
        {
            // Any date on or after today, future ones included, counts as today; the checks below
            // run in order and the first match wins.
            if (date.Date >= currentDate.Date)
            {
                return groupNames[MeasurementGroupName.Today];
            }

            // Tested before the week check, so on a Sunday, when the week starts today, Saturday
            // still maps to yesterday.
            if (date.Date == currentDate.AddDays(-1).Date)
            {
                return groupNames[MeasurementGroupName.Yesterday];
            }

            // Only dates from the week's Sunday up to the day before yesterday reach this branch.
            if (date.Date >= startDateOfWeek)
            {
                // DayOfWeek's English member name is parsed into MeasurementGroupName, so that
                // enum needs members spelled the same way. The label returned is the resource
                // string, while DayGroup lists the culture's day names.
                var day = date.Date.DayOfWeek.ToString();
                return groupNames[(MeasurementGroupName) Enum.Parse(typeof(MeasurementGroupName),day)];
            }

            // Week buckets are half-open seven-day spans counting back from startDateOfWeek: last
            // week is [start-7, start), two weeks ago is [start-14, start-7) and three weeks ago
            // is [start-21, start-14).
            if (IsDateLastWeek(date))
            {
                return groupNames[MeasurementGroupName.LastWeek];
            }

            if (IsDateTwoWeekAgo(date))
            {
                return groupNames[MeasurementGroupName.TwoWeekAgo];
            }

            if (IsDateThreeWeekAgo(date))
            {
                return groupNames[MeasurementGroupName.ThreeWeekAgo];
            }

            // Only dates before start-21 get here, so a last-month date that falls inside a week
            // span keeps its week label.
            if (IsDateEarlierThisMonth(date))
            {
                return groupNames[MeasurementGroupName.EarlierThisMonth];
            }

            if (IsDateLastMonth(date))
            {
                return groupNames[MeasurementGroupName.LastMonth];
            }

            return groupNames[MeasurementGroupName.Older];
        }
        /// <summary>
        /// Compares month and year with the month before the current date; AddMonths carries the
        /// year back when the current month is January.
        /// </summary>
        private bool IsDateLastMonth(DateTime date)
        {
            var lastMonth = currentDate.AddMonths(-1);
            return lastMonth.Month == date.Month && lastMonth.Year == date.Year;
        }
        private bool IsDateEarlierThisMonth(DateTime date)
        {
            // Matches dates older than the three-week spans that are still in the current calendar
            // month and year.
            return date.Date < startDateOfWeek.AddDays(-21) && currentDate.Date.Month == date.Date.Month && date.Date.Year == currentDate.Date.Year;
        }
        private bool IsDateThreeWeekAgo(DateTime date)
        {
            return date.Date < startDateOfWeek.AddDays(-14) && date.Date >= startDateOfWeek.AddDays(-21);
        }
        
        private bool IsDateTwoWeekAgo(DateTime date)
        {
            return date.Date < startDateOfWeek.AddDays(-7) && date.Date >= startDateOfWeek.AddDays(-14);
        }

        private bool IsDateLastWeek(DateTime date)
        {
            return date.Date < startDateOfWeek && date.Date >= startDateOfWeek.AddDays(-7);
        }
    }
}
