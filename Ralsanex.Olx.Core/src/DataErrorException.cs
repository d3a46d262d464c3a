/*
 * Exception carrying a DataErrorCode, with the code's enum name as its message and the code kept
 * through serialization: GetObjectData stores it under the key "ErrorCode" and the protected
 * constructor reads it back as an int.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Ralsanex.Olx.Core
{
    [Serializable]
    public class DataErrorException : Exception
    {
        public DataErrorException(DataErrorCode errorCode)  :this(errorCode, null)
        {
        }

        /// <summary>
        /// E.g. DataErrorCode.Success gives the message "Success".
        /// </summary>
        public DataErrorException(DataErrorCode errorCode, Exception innerException) : base(errorCode.ToString(), innerException)
        {
            ErrorCode = errorCode;
        }

        protected DataErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must use the same key that GetObjectData writes.
            ErrorCode = (DataErrorCode) info.GetInt32("ErrorCode");
        }

        public DataErrorCode ErrorCode { get; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("ErrorCode", ErrorCode);
            base.GetObjectData(info, context);
        }
    }
}
