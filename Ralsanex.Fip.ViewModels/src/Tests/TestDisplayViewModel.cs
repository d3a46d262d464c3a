/*
 * Exposes the image and verdict of whichever test the tests subject currently holds as its measure
 * test, and hides both until that test is captured or its results are loaded from file. On each
 * TestChanged event it moves its PropertyChanged handler from the old test to the new one and
 * raises notices for both properties. After that, any change to the test's state raises them
 * again.
 */
using System.ComponentModel;
using Ralsanex.Fip.Models.Measures;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.Tests
{
    /// <summary>
    /// The captured image of the current test and its verdict, for the measure view.
    /// </summary>
    public class TestDisplayViewModel : NotifierObject
    {
        public static readonly string PropertyCurrentImage = nameof(CurrentImage);
        public static readonly string PropertyVerdict = nameof(Verdict);

        private readonly TestsSubject _testsSubject;
        private FipTest _test;

        public TestDisplayViewModel(TestsSubject testsSubject)
        {
            _testsSubject = testsSubject;
            _testsSubject.TestChanged += (sender, args) => ChangeTest();
            // Called once here so the first test is picked up without waiting for an event.
            ChangeTest();
        }

        public bool AreTestResultAvailable
        {
            get { return _test != null && (_test.IsStateSet(FipTestState.Captured) || _test.IsStateSet(FipTestState.FipResultsLoadedFromFile)); }
        }

        public string CurrentImage
        {
            get { return AreTestResultAvailable ? _test.ImagePath : null; }
        }

        public Verdict Verdict
        {
            get { return AreTestResultAvailable ? _test.Result : Verdict.NoVerdict; }
        }

        private void ChangeTest()
        {
            // Detaching first stops a replaced test from still triggering refreshes.
            if (_test != null)
                _test.PropertyChanged -= TestOnPropertyChanged;

            _test = _testsSubject.MeasureTest;

            if (_test != null)
                _test.PropertyChanged += TestOnPropertyChanged;

            Refresh();
        }

        private void TestOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FipTest.PropertyState)
                Refresh();
        }

        private void Refresh()
        {
            OnPropertyChanged(PropertyCurrentImage);
            OnPropertyChanged(PropertyVerdict);
        }
    }
}
