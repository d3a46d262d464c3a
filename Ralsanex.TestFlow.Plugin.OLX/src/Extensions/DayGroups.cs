/*
 * Sorts dates into recency buckets for grouping measurements: today, yesterday, each earlier day
 * of the current week, then the three previous weeks, earlier this month, last month and older.
 * The constructor reads the clock once and fixes the week start from the current culture's first
 * day of week, so a long-lived instance keeps classifying against that moment. DayGroup lists the
 * bucket labels in display order, newest first. FindGroupName returns the label for one date by
 * testing the buckets in that same order, so the first matching bucket wins.
 */
using Ralsanex.TestFlow.Plugin.OLX.Common;
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public partial class DayGroups
    {
        /// <summary>
        /// Midnight of the first day of the current week; every weekly bucket is measured back from
        /// this in 7-day steps.
        /// </summary>
        private DateTime startDateOfWeek;
        /// <summary>
        /// Clock reading taken at construction; the Today and Yesterday checks compare against its
        /// date part.
        /// </summary>
        private DateTime currentdate;
        private Dictionary<MeasurementGroupName, string> groupNames;
        public List<string> DayGroup { get; }

        public DayGroups()
            :this (new DateTimeHelper())
        {
        }

        /// <summary>
        /// The week start comes from CurrentCulture, while the weekday labels added to DayGroup
        /// come from CurrentUICulture.
        /// </summary>
        public DayGroups(IDateTimeHelper dateTimeHelper)
        {
            groupNames = new Dictionary<MeasurementGroupName, string>();
            DayGroup = new List<string>();
            var cultureInfo = CultureInfo.CurrentUICulture;
            currentdate = dateTimeHelper.GetDateTimeNow();
            var dayIndex = (int)currentdate.DayOfWeek;
            var firstDayOfWeek = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Adding 7 before the modulo keeps the result in 0..6 when today's index is below the
            // first day's index. With Sunday today (0) and Monday first (1), (7 + (0 - 1)) % 7 =
            // 6, so the week began six days ago.
            int daysSinceStartOfWeek = (7 + (dayIndex - firstDayOfWeek)) % 7;
            startDateOfWeek = currentdate.Date.AddDays(-daysSinceStartOfWeek).Date;
            groupNames.Add(MeasurementGroupName.Today, Resources.Resources.Today);
            groupNames.Add(MeasurementGroupName.Yesterday, Resources.Resources.Yesterday);
            groupNames.Add(MeasurementGroupName.LastWeek, Resources.Resources.LastWeek);
            groupNames.Add(MeasurementGroupName.TwoWeekAgo, Resources.Resources.TwoWeeksAgo);
            groupNames.Add(MeasurementGroupName.ThreeWeekAgo, Resources.Resources.ThreeWeeksAgo);
            groupNames.Add(MeasurementGroupName.EarlierThisMonth, Resources.Resources.EarlierThisMonth);
            groupNames.Add(MeasurementGroupName.LastMonth, Resources.Resources.LastMonth);
            groupNames.Add(MeasurementGroupName.Older, Resources.Resources.Older);
            DayGroup.Add(groupNames[MeasurementGroupName.Today]);
            DayGroup.Add(groupNames[MeasurementGroupName.Yesterday]);
            // When today is the first day of the week, no weekday labels are added, and the guard
            // keeps Enumerable.Range from receiving a count of -1, which it rejects. With
            // daysSinceStartOfWeek = 1, yesterday is the week start and Range(0, 0) adds nothing.
            if (daysSinceStartOfWeek > 0)
            {
                // Days from week start up to the day before yesterday, newest first. Today
                // Thursday, Monday first: daysSinceStartOfWeek = 3, so "Tuesday", "Monday".
                Enumerable.Range(0, daysSinceStartOfWeek - 1).Select(x => cultureInfo.DateTimeFormat.DayNames[(int)startDateOfWeek.AddDays(x).DayOfWeek])
                .Reverse().ToList().ForEach(DayGroup.Add);
            }

            DayGroup.Add(groupNames[MeasurementGroupName.LastWeek]);
            DayGroup.Add(groupNames[MeasurementGroupName.TwoWeekAgo]);
            DayGroup.Add(groupNames[MeasurementGroupName.ThreeWeekAgo]);
            DayGroup.Add(groupNames[MeasurementGroupName.EarlierThisMonth]);
            DayGroup.Add(groupNames[MeasurementGroupName.LastMonth]);
            DayGroup.Add(groupNames[MeasurementGroupName.Older]);
        }

        /// <summary>
        /// Any date on or after today, including future dates, falls into Today.
        /// </summary>
        public string FindGroupName(DateTime date)
        {
            if (date.Date >= currentdate.Date)
            {
                return groupNames[MeasurementGroupName.Today];
            }
            else if (date.Date == currentdate.Date.AddDays(-1))
            {
                return groupNames[MeasurementGroupName.Yesterday];
            }
            else if (date.Date >= startDateOfWeek)
            {
                // Returns the DayOfWeek enum name rather than a name from the culture's
                // DateTimeFormat.
                return date.Date.DayOfWeek.ToString();
            }
            // Week buckets are tested before the month buckets, so a date 10 days back is Last
            // week even if it also lies in the current or previous month.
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
        /// AddMonths clamps the day, so on 31 March the reference date is 28 or 29 February. Only
        /// month and year are compared, so any February date of that year matches.
        /// </summary>
        private bool IsDateLastMonth(DateTime date)
        {
            DateTime lastMonthDate = currentdate.AddMonths(-1);
            return lastMonthDate.Month == date.Month && lastMonthDate.Year == date.Year;
        }

        private bool IsDateEarlierThisMonth(DateTime date)
        {
            // Only dates older than the three weekly buckets can count as earlier this month,
            // because newer dates were already claimed by the checks above.
            if(date.Date < startDateOfWeek.AddDays(-21)) 
                return currentdate.Date.Month == date.Date.Month && date.Date.Year == currentdate.Date.Year;
            return false;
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
