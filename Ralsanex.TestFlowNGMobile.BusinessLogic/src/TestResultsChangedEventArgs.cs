/*
 * Event arguments reporting a test's id, its completion status and, optionally, its verdict.
 */
using System;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class TestResultsChangedEventArgs: EventArgs
    {
        public Guid TestIdentifier { get; }

        /// <summary>
        /// Set only through the three-argument constructor.
        /// </summary>
        public TestVerdict TestVerdict { get; }

        public CompletionStatus TestStatus { get; }

        /// <summary>
        /// This form leaves TestVerdict at its type's default value.
        /// </summary>
        public TestResultsChangedEventArgs(Guid testId, CompletionStatus status)
        {
            this.TestIdentifier = testId;
            this.TestStatus = status;
        }

        /// <summary>
        /// Fills all three properties.
        /// </summary>
        public TestResultsChangedEventArgs(Guid testId, TestVerdict testVerdict, CompletionStatus status)
        {
            this.TestIdentifier = testId;
            this.TestVerdict = testVerdict;
            this.TestStatus = status;
        }
    }
}
