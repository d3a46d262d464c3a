/*
 * Reads the current test from the shared TestsSubject on each call rather than keeping it, so a
 * test swapped in by SetTest is seen at once; continuity and polarity members return fixed empty
 * values.
 */
using Ralsanex.Fip.Models.Results;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.ViewModels.Models;

namespace Ralsanex.Fip.ViewModels.ViewModels
{
    /// <summary>
    /// The analysis result of the current test. The probe makes no continuity or polarity analysis,
    /// so those have no value.
    /// </summary>
    public class ResultViewModel
    {
        private readonly TestsSubject _testsSubject;

        public ResultViewModel(TestsSubject testsSubject)
        {
            _testsSubject = testsSubject;
        }

        public string GetContinuity
        {
            get { return string.Empty; }
        }

        public bool IsContinuityPass
        {
            get { return false; }
        }

        public string GetPolarityResults()
        {
            return string.Empty;
        }

        public bool? GetPolarityPassFailResult()
        {
            return null;
        }

        public MeasureResult GetResult()
        {
            var test = _testsSubject.MeasureTest;
            // A result counts only once analysed or loaded from file: a test whose state is just
            // Captured (1) passes neither check and gets null.
            if (test == null || !(test.IsStateSet(FipTestState.Analysed) || test.IsStateSet(FipTestState.FipResultsLoadedFromFile)))
                return null;

            return test.MeasureResult;
        }
    }
}
