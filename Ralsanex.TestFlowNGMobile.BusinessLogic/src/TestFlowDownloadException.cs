/*
 * Exception carrying a message, an error code, an optional job id and a settable job name.
 */
using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class TestFlowDownloadException : Exception
    {
        public string ExceptionMessage { get; }

        public ErrorResponseCodes ErrorCode { get; }

        public string JobName { get; set; }

        public Guid JobId { get; }

        public TestFlowDownloadException (string message, ErrorResponseCodes errorCode, Guid jobId )
        {
            // The message goes only to ExceptionMessage; the base Exception receives none.
            this.ExceptionMessage = message;
            this.ErrorCode = errorCode;
            this.JobId = jobId;
            JobName= string.Empty;
        }

        /// <summary>
        /// Omitting the job id gives Guid.Empty.
        /// </summary>
        public TestFlowDownloadException(string message, ErrorResponseCodes errorCode): this(message , errorCode, Guid.Empty)
        {}

    }
}
