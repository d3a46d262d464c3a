/*
 * Checks two OLX plug-in rules with fixed inputs: a clock stuck at one instant feeds the day-group
 * lookup, whose names are compared under an English culture, and pairs of verdict and completion
 * status are mapped to a job verdict.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Extensions;
using Ralsanex.TestFlow.Plugin.OLX.TestFlow;
using Ralsanex.TestFlowMobile.SDK;
using Xunit;
using Texts = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources;

namespace TestFlowMobile.Tests.OlxPlugin
{
    /// <summary>The rules the OLX jobs rest on: date groups of the measurement list and job verdicts.</summary>
    public class OlxRulesTests
    {
        /// <summary>
        /// Gives DayGroups one fixed instant, so each date case falls in the same group on every
        /// run.
        /// </summary>
        private class FixedNow : IDateTimeHelper
        {
            public DateTime GetDateTimeNow() => new DateTime(2026, 12, 31, 15, 0, 0);
        }

        [Theory]
        [InlineData("2026-12-31", "Today")]
        [InlineData("2027-01-02", "Today")]
        [InlineData("2026-12-30", "Yesterday")]
        [InlineData("2026-12-28", "Monday")]
        [InlineData("2026-12-26", "LastWeek")]
        [InlineData("2026-12-19", "TwoWeeksAgo")]
        [InlineData("2026-12-06", "ThreeWeeksAgo")]
        [InlineData("2026-12-05", "EarlierThisMonth")]
        [InlineData("2026-11-30", "LastMonth")]
        [InlineData("2026-10-31", "Older")]
        public void Measurements_are_grouped_by_how_long_ago_they_were_taken(string date, string group)
        {
            var culture = CultureInfo.CurrentCulture;
            // Day names and resource texts come out in English only under this culture; the one in
            // force is put back in the finally block so later tests keep it.
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                // Thursday 31 December; the week starts on Sunday 27.
                var groups = new DayGroups(new FixedNow());
                // Monday is a day name, not a resource key, so it is expected as written; for
                // example, 2026-12-28 is the Monday of the current week.
                var expected = group == "Monday" ? "Monday" : Texts.ResourceManager.GetString(group);

                Assert.Equal(expected, groups.FindGroupName(DateTime.Parse(date, CultureInfo.InvariantCulture)));
                // The list opens with today and yesterday, then the weekdays back to Sunday 27,
                // then last week.
                Assert.Equal(new[] { Texts.Today, Texts.Yesterday, "Tuesday", "Monday", "Sunday", Texts.LastWeek }, groups.DayGroup.GetRange(0, 6));
            }
            finally
            {
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// Only a completed test keeps Pass or Fail; Inconclusive, or Pass on a test not done,
        /// becomes Unknown.
        /// </summary>
        [Theory]
        [InlineData(Verdict.Pass, CompletionStatus.Completed, TestVerdict.Pass)]
        [InlineData(Verdict.Fail, CompletionStatus.Completed, TestVerdict.Fail)]
        [InlineData(Verdict.Inconclusive, CompletionStatus.Completed, TestVerdict.Unknown)]
        [InlineData(Verdict.Pass, CompletionStatus.NotDone, TestVerdict.Unknown)]
        public void Job_test_verdict_counts_only_for_a_completed_test(Verdict verdict, CompletionStatus status, TestVerdict expected)
        {
            Assert.Equal(expected, new TestVerdictConverter().ConvertTestVerdict(verdict, status));
        }
    }
}
