/*
 * Keeps one shared, observable record of result-file upload progress: the latest progress event
 * arguments and a flag telling whether an upload is running. Both setters go through
 * ChangeProperty instead of assigning the field directly.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions.EventArguments;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Services
{
    public class ResultFileUploadProgressService : NotifierObject
    {
        public static ResultFileUploadProgressService Instance { get; }

        private JobResultFileUploadProgressEventArgs uploadProgressData;

        public JobResultFileUploadProgressEventArgs UploadProgressData
        {
            get { return uploadProgressData; }
            set { ChangeProperty(nameof(UploadProgressData), value, ref uploadProgressData); }
        }

        private bool isUploadInprogress;

        public bool IsUploadInprogress
        {
            get { return isUploadInprogress; }
            set { ChangeProperty(nameof(IsUploadInprogress), value, ref isUploadInprogress); }
        }

        /// <summary>
        /// The static constructor creates the only instance before first use, and the private
        /// constructor prevents any other instance.
        /// </summary>
        static ResultFileUploadProgressService()
        {
            Instance = new ResultFileUploadProgressService();
        }

        private ResultFileUploadProgressService()
        {
            this.IsUploadInprogress = false;
        }
    }
}
