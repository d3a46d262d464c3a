using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// The job is held by another job manager.
    /// </summary>
    public class JobAlreadyInUseException : Exception
    {
        public JobAlreadyInUseException()
        {
        }

        public JobAlreadyInUseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The element asked for is not (or no longer) in the job.
    /// </summary>
    public class NoEntityFoundException : Exception
    {
        public NoEntityFoundException(string message) : base(message)
        {
        }
    }

    public class ServerPersistencyException : Exception
    {
        public ServerPersistencyException(ServerPersistencyErrorReason errorReason, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorReason = errorReason;
        }

        public ServerPersistencyErrorReason ErrorReason { get; }
    }

    /// <summary>
    /// The server holds the job in a version this application cannot read.
    /// </summary>
    public class InCompatibleVersionException : Exception
    {
        public InCompatibleVersionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The server did not open a session for the user.
    /// </summary>
    public class RegisterSessionException : Exception
    {
        public RegisterSessionException(string message) : base(message)
        {
        }
    }

    public class InvalidInputFormatException : Exception
    {
        public InvalidInputFormatException(string message) : base(message)
        {
        }
    }

    public class InvalidInputNumberLengthException : Exception
    {
        public InvalidInputNumberLengthException(string message) : base(message)
        {
        }
    }

    public class InvalidInputLengthException : Exception
    {
        public InvalidInputLengthException(string message) : base(message)
        {
        }
    }
}
