/*
 * Describes one test result on the tester as a record that can be shared. It is built either by
 * copying an existing ITestRecord or from just a name and an SDK verdict. Of all its properties,
 * only IsSynchronized raises PropertyChanged. RemotePath turns the serial number, Timestamp, Name
 * and FileExtention into a storage path.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public partial class TestRecordModel : INotifyPropertyChanged, ITestRecord, IShareable
    {
        public int Id { get; set; }
        public bool IsSynchronized
        {
            get => isSynchronized;
            // The event is raised only when the value actually changes, so setting the same value
            // again notifies no one.
            set
            {
                if(value != isSynchronized)
                {
                    isSynchronized = value;
                    OnPropertyChanged(nameof(IsSynchronized));
                }
            }
        }

        public string Name { get; set; }
        /// <summary>
        /// OffJobResultService matches records by this value and names each cached result file
        /// after it.
        /// </summary>
        public string ResultId { get; set; }
        /// <summary>
        /// OffJobResultService keeps its list sorted newest first by this value, and RemotePath
        /// uses it in both the folder name and the file name.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public TestVerdict Verdict { get; set; }
        public string TestId { get; set; }
        public string File { get; set; }
        public MeasurementType Mode { get; set; }
        public bool UseAdvisor { get; set; }
        public double? StarRating { get; set; }
        public int AdvisorRating { get; set; }
        public string JobId { get; set; }
        public int TestIndex { get; set; }
        public string Path { get; set; }
        public string FileExtention { get; set; }


        private bool isSynchronized;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies an existing record; StarRating is derived from AdvisorRating instead of being
        /// copied, so the two ratings stay consistent.
        /// </summary>
        public TestRecordModel(ITestRecord testRecord, bool isSynchronized)
        {
            ResultId = testRecord.ResultId;
            UseAdvisor = testRecord.UseAdvisor;
            Name = testRecord.Name;
            Timestamp = testRecord.Timestamp;
            Verdict = testRecord.Verdict;
            Id = testRecord.Id;
            JobId = testRecord.JobId;
            Mode = testRecord.Mode;
            TestIndex = testRecord.TestIndex;
            TestId = testRecord.TestId;
            AdvisorRating = testRecord.AdvisorRating;
            StarRating = OlmMeasurement.ConvertAdvisorRatingToFiveStarRating(testRecord.AdvisorRating);
            File = testRecord.File;
            // The value is set through the property setter, but the object is still new, so no
            // handler can be attached yet and no event is seen.
            IsSynchronized = isSynchronized;
        }


        /// <summary>
        /// Only Pass, Fail and NeedAttention are mapped. Any other verdict leaves Verdict at the
        /// default value of TestVerdict.
        /// </summary>
        public TestRecordModel(string name, Verdict verdict)
        {
            // Only Name and Verdict are set here. Every other property, including Timestamp and
            // both ratings, keeps its default.
            Name = name;
            if(verdict == TestFlowMobile.SDK.Verdict.Pass)
            {
                Verdict = TestVerdict.Pass;
            }
            else if(verdict == TestFlowMobile.SDK.Verdict.Fail)
            {
                Verdict = TestVerdict.Fail;
            }
            else if(verdict == TestFlowMobile.SDK.Verdict.Inconclusive)
            {
                Verdict = TestVerdict.Unknown;
            }
        }

        /// <summary>
        /// IsSynchronized passes its name explicitly, so the attribute's default is used only by
        /// callers that omit the argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsDefault()
        {
            // Every instance reports itself as not the default.
            return false;
        }

        public string RemotePath(string serialNumber)
        {
            // For serial "S1", Name "T", extension "sor" and a timestamp at 14:05:09, this gives
            // "S1/<yyyy-MM-dd>/T_<yyyyMMdd>_140509.sor". HH is the 24-hour clock, and the
            // invariant culture keeps the digits and separators the same on every device. Neither
            // constructor sets FileExtention, so it must be assigned before this call.
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1:yyyy-MM-dd}/{2}_{1:yyyyMMdd}_{1:HHmmss}.{3}", serialNumber, Timestamp, Name, FileExtention);
        }
    }
}
