using System;
using System.Linq;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// this interface provides additional properties for 
    /// file transfer where not all file information can
    /// be obtained from the file itself, e.g. if file transfer
    /// is only provided a path or some other query component
    /// </summary>
    public interface IShareable
    {
        /// <summary>
        /// generally should be consistent with OpmMeasurement.DateTime 
        /// (but not enforced) to help with comparing results 
        /// </summary>
        DateTime Timestamp { get; set; }

        /// <summary>
        /// OPM test name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// get the file name e.g. "result.rwr"
        /// </summary>
        string File { get; set; }

        /// <summary>
        /// get the PX1 computer file path e.g. "/storage/emulated/OpticalTestResults/WW00123/WW00124_20131110161532561.opm"
        /// </summary>
        string Path { get; set; }

        /// <summary>
        /// file extention 
        /// </summary>
        string FileExtention { get; set; }

        /// <summary>
        /// gets the path of the PX1 folder on the PC based
        /// on the PX1 serial number
        /// </summary>
        /// <param name="serialNumber">PX1 serial number</param>
        /// <returns>path to test results</returns>
        string RemotePath(string serialNumber);
    }
}
