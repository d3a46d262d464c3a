using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Path is the location on the instrument, while RemotePath builds a location keyed by serial
    /// number.
    /// </summary>
    public interface IShareable
    {

        DateTime Timestamp { get; set; }
        String Name { get; set; }

        String File { get; set; }

        /// <summary>
        /// This is the PathName on the OX1, containing the drive, folder, and filename.
        /// </summary>
        String Path { get; set; }
        /// <summary>
        /// The member name is spelled as written, and implementers must match it.
        /// </summary>
        String FileExtention { get; set; }

        String RemotePath(String serialNumber);
    }

}
