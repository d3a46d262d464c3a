/*
 * Record of a test that UI bindings can observe: only IsSynchronized and DateTime raise
 * PropertyChanged, and only when their value actually changes. One constructor copies the name,
 * date, status and ids from another ITestRecord and sets the sync flag. The other sets a name and
 * converts an SDK verdict into a TestVerdict. Properties that a constructor doesn't set keep their
 * defaults.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlowMobile.SDK;
using SdkVerdict = Ralsanex.TestFlowMobile.SDK.Verdict;
namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public sealed class TestRecordModel:INotifyPropertyChanged,ITestRecord,IShareable
    {
        public string Id { get; set; }
        public TestVerdict Verdict { get; set; }
        public string ResultId { get; set; }
        public MeasurementType Mode { get; set; }
        private bool isSynchronized;
        public bool IsSynchronized
        {
            get => isSynchronized;
            set
            {
                // Equal values return early, so bindings aren't told about assignments that change
                // nothing.
                if (value == isSynchronized) return;
                isSynchronized = value;
                OnPropertyChanged();
            }
        }
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public string File { get; set; }
        public string Path { get; set; }
        public string FileExtention { get; set; }
        public string RemotePath(string serialNumber)
        {
            return default;
        } 
        private DateTime dateTime;
        public DateTime DateTime
        {
            get => dateTime;
            set
            {
                if (value == dateTime) return;
                dateTime = value;
                OnPropertyChanged();
            }
        }
        public string Status { get; set; }
        public string TestId { get; set; }
        public float? StarRating { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public TestRecordModel(ITestRecord testRecord,bool isSynchronized)
        {
            Name = testRecord.Name;
            // SpecifyKind relabels the converted value as local time without shifting its clock
            // value, so the hour and minute stay as given.
            DateTime = DateTime.SpecifyKind(Convert.ToDateTime(testRecord.DateTime),DateTimeKind.Local);
            Status = testRecord.Status;
            Id = testRecord.Id;
            TestId = testRecord.TestId;
            // PropertyChanged has no subscribers during construction, so these setter calls notify
            // no one.
            IsSynchronized = isSynchronized;
        }
        public TestRecordModel(string name,SdkVerdict verdict)
        {
            Name = name;
            // Inconclusive maps to Undetermined. Any SDK value outside these four leaves Verdict
            // at its default.
            if (verdict == SdkVerdict.Pass)
            {
                Verdict = TestVerdict.Pass;                
            }
            if (verdict == SdkVerdict.Fail)
            {
                Verdict = TestVerdict.Fail;                
            }
            if (verdict == SdkVerdict.Inconclusive)
            {
                Verdict = TestVerdict.Undetermined;                
            }
            if (verdict == SdkVerdict.Unknown)
            {
                Verdict = TestVerdict.Unknown;                
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
