using System;
using Ralsanex.Fip.Models.GeoLocation;
using Ralsanex.Fip.Models.Tests;

namespace Ralsanex.Fip.ViewModels.Models
{
    /// <summary>
    /// What a test about to be created gets from the device: its location.
    /// </summary>
    public class NewTestInfo
    {
        public GeoLocationModel Geolocation { get; private set; }

        public void SetGeolocation(GeoLocationModel geolocation)
        {
            Geolocation = geolocation;
        }
    }

    /// <summary>
    /// The test being measured; TestChanged tells when another one takes its place.
    /// </summary>
    public class TestsSubject
    {
        public TestsSubject()
        {
            NewTestInfo = new NewTestInfo();
        }

        public event EventHandler TestChanged;

        public FipTest CurrentModification { get; private set; }

        public FipTest MeasureTest
        {
            get { return CurrentModification; }
        }

        public NewTestInfo NewTestInfo { get; private set; }

        public void SetTest(FipTest test)
        {
            CurrentModification = test;
            TestChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Moves the display between the live video and the measure of the current test.
    /// </summary>
    public class TestsBinder
    {
        private readonly TestsSubject _testsSubject;
        private readonly SampleSubject _sampleSubject;

        public TestsBinder(TestsSubject testsSubject, SampleSubject sampleSubject)
        {
            _testsSubject = testsSubject;
            _sampleSubject = sampleSubject;
        }

        public bool CanShowLastMeasurement
        {
            get
            {
                var test = _testsSubject.MeasureTest;
                return test != null && (test.IsStateSet(FipTestState.Captured) || test.IsStateSet(FipTestState.FipResultsLoadedFromFile));
            }
        }

        public void ShowLastMeasurement()
        {
            if (CanShowLastMeasurement && _sampleSubject.State == SampleState.LiveVideo)
                _sampleSubject.State = SampleState.Measure;
        }

        public void ShowLiveVideo()
        {
            if (_sampleSubject.State == SampleState.Measure)
                _sampleSubject.State = SampleState.LiveVideo;
        }
    }
}
