/*
 * Exception carrying a message, an error code and an optional job id, without a job name.
 */
using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class TestFlowUploadException : Exception
    {
        public string ExceptionMessage { get; }

        public ErrorResponseCodes ErrorCode { get; }

        public Guid JobId { get; }

        /// <summary>
        /// Stores the message in ExceptionMessage; the base Exception constructor is given no
        /// message.
        /// </summary>
        public TestFlowUploadException(string message, ErrorResponseCodes errorCode, Guid jobId)
        {
            this.ExceptionMessage = message;
            this.ErrorCode = errorCode;
            this.JobId = jobId;
        }

        /// <summary>
        /// Chains to the three-argument constructor with Guid.Empty as the job id.
        /// </summary>
        public TestFlowUploadException(string message, ErrorResponseCodes errorCode) : this(message, errorCode, Guid.Empty)
        {
            this.ExceptionMessage = message;
            this.ErrorCode = errorCode;
            this.JobId = Guid.Empty;
        }
    }
}
