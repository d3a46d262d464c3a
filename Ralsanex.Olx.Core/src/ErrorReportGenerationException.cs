/*
 * Exceptions for error report generation; CopyDbContentException derives from the base, so
 * catching the base also catches it, and it has only the default message and no inner exception.
 */
using System;

namespace Ralsanex.Olx.Core
{
    public class ErrorReportGenerationException : Exception
    {
        public ErrorReportGenerationException()
        {
        }

        public ErrorReportGenerationException(string message) : base(message)
        {
        }

        public ErrorReportGenerationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class CopyDbContentException : ErrorReportGenerationException
    {
        public CopyDbContentException()
        {
        }
    }
}
