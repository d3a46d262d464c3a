/*
 * Sorts dates into localized relative labels: Today, Yesterday, weekday names for the rest of this
 * week, three past weeks, earlier this month, last month and older. The constructor reads the
 * clock once through IDateTimeHelper and works out the current week's start from the culture's
 * first day of week. It then fills a label lookup and the ordered DayGroup list. FindGroupName
 * compares a date against that fixed snapshot and tests the buckets from newest to oldest, so the
 * first match wins. Labels stay relative to the moment of construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralsanex.TestFlow.Plugin.OLX.Common;
using Ralsanex.TestFlow.Plugin.OLX.Resources;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
	public sealed class DayGroups
	{
		/// <summary>
		/// Maps each group key to its localized label; every FindGroupName result is read from
		/// here.
		/// </summary>
		private readonly Dictionary<MeasurementGroupName, string> groupNames;
		/// <summary>
		/// Midnight on the culture's first day of the current week; every week bucket boundary is
		/// an offset from it.
		/// </summary>
		private DateTime startDateOfWeek;
		/// <summary>
		/// Snapshot of now, taken once in the constructor and never refreshed by later calls.
		/// </summary>
		private DateTime currentdate;

		public List<string> DayGroup { get; }

		public DayGroups() : this(new DateTimeHelper())
		{
		}

		public DayGroups(IDateTimeHelper dateTimeHelper)
		{

			groupNames = new Dictionary<MeasurementGroupName, string>();
			DayGroup = new List<string>();
			try
			{
				// Weekday names come from the UI culture, while the week start below comes from
				// CurrentCulture, and the two cultures can differ.
				var cultureInfo = CultureInfo.CurrentUICulture;
				currentdate = dateTimeHelper.GetDateTimeNow();
				var dayIndex = (int)currentdate.DayOfWeek;
				var firstDayOfWeek = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
				// Adding 7 before the modulo keeps the result in the range 0 to 6 when today's
				// index is below the first day; for example, Sunday (0) with Monday (1) as the
				// first day gives (7 + (0 - 1)) % 7 = 6.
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
				groupNames.Add(MeasurementGroupName.Monday, Resources.Resources.Monday);
				groupNames.Add(MeasurementGroupName.Tuesday, Resources.Resources.Tuesday);
				groupNames.Add(MeasurementGroupName.Wednesday, Resources.Resources.Wednesday);
				groupNames.Add(MeasurementGroupName.Thursday, Resources.Resources.Thursday);
				groupNames.Add(MeasurementGroupName.Friday, Resources.Resources.Friday);
				groupNames.Add(MeasurementGroupName.Saturday, Resources.Resources.Saturday);
				groupNames.Add(MeasurementGroupName.Sunday, Resources.Resources.Sunday);
				DayGroup.Add(groupNames[MeasurementGroupName.Today]);
				DayGroup.Add(groupNames[MeasurementGroupName.Yesterday]);
				// Skipped when today is the first day of the week; with a value of 1 the range is
				// empty because the week's first day is then yesterday.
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
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public string FindGroupName(DateTime date)
		{
			// Dates on or after today, future ones included, fall under Today.
			if (date.Date >= currentdate.Date.Date)
			{
				return groupNames[MeasurementGroupName.Today];
			}

			if (date.Date == currentdate.Date.AddDays(-1).Date)
			{
				return groupNames[MeasurementGroupName.Yesterday];
			}

			// Here the label comes from the Resources weekday strings, found by parsing the
			// DayOfWeek enum name into MeasurementGroupName, whereas the DayGroup list above uses
			// the culture's DayNames.
			if (date.Date >= startDateOfWeek)
			{
				var dayOfWeek = date.Date.DayOfWeek.ToString();
				var measurementGroup = (MeasurementGroupName)Enum.Parse(typeof(MeasurementGroupName), dayOfWeek);
				return groupNames[measurementGroup];
			}

			// Week buckets count back from startDateOfWeek in half-open seven-day spans: last week
			// is [start-7, start), two weeks ago is [start-14, start-7) and three weeks ago is
			// [start-21, start-14).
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

			// Only reached for dates before start-21; such a date that is still in the current
			// month and year counts as earlier this month.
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

		private bool IsDateLastMonth(DateTime date)
		{
			// AddMonths(-1) handles the turn of the year, so a January snapshot matches December
			// of the previous year.
			var temp = currentdate.AddMonths(-1);
			return temp.Month == date.Month && temp.Year == date.Year;
		}

		private bool IsDateEarlierThisMonth(DateTime date)
		{
			if (date.Date < startDateOfWeek.AddDays(-21))
			{
				if (currentdate.Date.Month == date.Date.Month)
				{
					return date.Date.Year == currentdate.Date.Year;
				}
			}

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
