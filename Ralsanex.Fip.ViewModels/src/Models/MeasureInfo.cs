/*
 * Reports, for the current test, whether a measure exists and how far it got, reading the test's
 * state flags on each access rather than storing them.
 */
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Tests;

namespace Ralsanex.Fip.ViewModels.Models
{
    /// <summary>
    /// The connector and the state of the measure of the current test.
    /// </summary>
    public class MeasureInfo : IMeasureInfo
    {
        private readonly TestsSubject _testsSubject;

        public MeasureInfo(TestsSubject testsSubject)
        {
            _testsSubject = testsSubject;
            Connector = new MeasureConnector();
        }

        public MeasureConnector Connector { get; private set; }

        public FipMeasureState MeasureState
        {
            get
            {
                var test = _testsSubject.MeasureTest;
                // No test, or a test neither captured nor loaded from a file, gives None.
                if (test == null || !test.IsStateSet(FipTestState.Captured) && !test.IsStateSet(FipTestState.FipResultsLoadedFromFile))
                    return FipMeasureState.None;

                // Example: Captured without Analysed gives Captured. Captured and Analysed, or a
                // result loaded from a file, gives Analysed.
                return test.IsStateSet(FipTestState.Captured) && !test.IsStateSet(FipTestState.Analysed) ? FipMeasureState.Captured : FipMeasureState.Analysed;
            }
        }
    }
}
