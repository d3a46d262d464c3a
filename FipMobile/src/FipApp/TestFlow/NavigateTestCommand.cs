using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Ralsanex.Fip.Models.GeoLocation;
using Ralsanex.Fip.Models.Identifications;
using Ralsanex.Fip.Models.Tests;
using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;
using Ralsanex.TestFlowMobile.SDK;

namespace FipApp.TestFlow.TestFlow
{
    /// <summary>
    /// Makes the host's test the current test: it gets the identification built from the host's
    /// identifiers and the location of the device, and a result already saved in its file is shown
    /// again.
    /// </summary>
    public class NavigateTestCommand : ICommand
    {
        private readonly TestsSubject _testsSubject;
        private readonly TestsBinder _testsBinder;
        private readonly IIdentificationRepository _identificationRepository;
        private TestProperties _testProperties;
        private FipIdentification _currentTest;
        private Func<string> _getResultFileName;

        public NavigateTestCommand(TestsSubject testsSubject, TestsBinder testsBinder, IIdentificationRepository identificationRepository)
        {
            _testsSubject = testsSubject;
            _testsBinder = testsBinder;
            _identificationRepository = identificationRepository;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The identification the test after this one starts with.
        /// </summary>
        public FipIdentification NextTest { get; private set; }

        public void Initialize(TestProperties testProperties, FipIdentification currentTest, FipIdentification nextTest, Func<string> getResultFileName)
        {
            _testProperties = testProperties;
            _currentTest = currentTest;
            NextTest = nextTest;
            _getResultFileName = getResultFileName;
        }

        public bool CanExecute(object parameter)
        {
            return _testProperties != null;
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;

            _currentTest.Geolocation = _testsSubject.NewTestInfo.Geolocation;
            var test = new TestFlowTest(_getResultFileName) { Identification = _currentTest };

            var results = _testProperties.Results;
            var resultFile = results?.Files?.LastOrDefault()?.FilePath;
            if (results != null && results.CompletionStatus == CompletionStatus.Completed && File.Exists(resultFile))
            {
                MeasureFile.Load(test, resultFile);
            }

            _testsBinder.ShowLiveVideo();
            _identificationRepository.Identification = _currentTest;
            _testsSubject.SetTest(test);
        }
    }

    public static class TestFlowIdentification
    {
        /// <summary>
        /// The job's identifiers come first, then the test's, so a test identifier wins over a job
        /// identifier of the same name.
        /// </summary>
        public static void SetIdentification(FipIdentification identification, List<KeyValuePair<string, string>> testIdentifiers, List<KeyValuePair<string, string>> jobIdentifiers)
        {
            foreach (var identifier in (jobIdentifiers ?? new List<KeyValuePair<string, string>>()).Concat(testIdentifiers ?? new List<KeyValuePair<string, string>>()))
            {
                identification.SetValue(identifier.Key, identifier.Value);
            }
        }
    }
}
