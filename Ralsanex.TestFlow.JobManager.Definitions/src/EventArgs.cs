/*
 * Event argument types that carry a value, an exception, a changed entity, or the outcome of a
 * file upload, file download or job download. Each type sets its properties once in the
 * constructor and exposes them without setters.
 */
using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Generic carrier type. It differs from its base System.EventArgs only by arity, so the plain
    /// name EventArgs still refers to the framework type.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>
    /// The constraint limits T to exception types, and InnerException holds the exception object
    /// that was passed in.
    /// </summary>
    public class ExceptionEventArgs<T> : EventArgs where T : Exception
    {
        public ExceptionEventArgs(T innerException)
        {
            InnerException = innerException;
        }

        public T InnerException { get; }
    }

    /// <summary>
    /// A job element that was added or changed.
    /// </summary>
    public class JobEntityChangeEventArg<T> : EventArgs
    {
        public JobEntityChangeEventArg(T changeEntity)
        {
            ChangeEntity = changeEntity;
        }

        public T ChangeEntity { get; }
    }

    /// <summary>
    /// The outcome of a file upload: the file, and the exception when the upload failed.
    /// </summary>
    public class FileUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are stored exactly as given, including null.
        /// </summary>
        public FileUploadEventArgs(IAttachmentFile file, Exception exception)
        {
            File = file;
            Exception = exception;
        }

        public IAttachmentFile File { get; }

        public Exception Exception { get; }
    }

    public class TestAttachmentFileUploadEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps a FileUploadEventArgs instead of copying its fields, so a handler reads the file
        /// and the exception through that object.
        /// </summary>
        public TestAttachmentFileUploadEventArgs(FileUploadEventArgs fileUploadEventArgs)
        {
            FileUploadEventArgs = fileUploadEventArgs;
        }

        public FileUploadEventArgs FileUploadEventArgs { get; }
    }

    public class ResultFileUploadEventArgs : EventArgs
    {
        public ResultFileUploadEventArgs(IResultFile resultFile, Exception exception)
        {
            ResultFile = resultFile;
            Exception = exception;
        }

        public IResultFile ResultFile { get; }

        public Exception Exception { get; }
    }

    public class FileDownloadEventArgs : EventArgs
    {
        /// <summary>
        /// The flag and the exception are independent arguments.
        /// </summary>
        public FileDownloadEventArgs(bool isFileDownloaded, Exception exception)
        {
            IsFileDownloaded = isFileDownloaded;
            Exception = exception;
        }

        public bool IsFileDownloaded { get; }

        public Exception Exception { get; }
    }

    public class JobDownloadCompletedEventArgs : EventArgs
    {
        public JobDownloadCompletedEventArgs(IJob job)
        {
            Job = job;
        }

        public IJob Job { get; }
    }
}
