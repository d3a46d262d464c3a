/*
 * Describes a measurement file set aside as bad, keeping its name, time, file name, folder and
 * extension, and builds the remote path where it is stored for a given serial number.
 */
using System;
using System.Globalization;


namespace Ralsanex.Olx.Core.Models
{
    public class BadMeasurement : IShareable
    {
        public DateTime Timestamp
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string File
        {
            get;
            set;
        }

        public string Path
        {
            get;
            set;
        }

        public string FileExtention
        {
            get;
            set;
        }

        public BadMeasurement()
        { }

        public BadMeasurement(string name, 
                      DateTime timeStamp, 
                      string fileName, 
                      string path, 
                      string fileExtention)
        {
            Name = name;
            Timestamp = timeStamp;
            File = fileName;
            Path = path;
            FileExtention = fileExtention;
        }

        /// <summary>
        /// Only Name, Timestamp and FileExtention feed the path, while File and Path are not used.
        /// Invariant culture keeps the digits fixed. The result is
        /// serialNumber/BadMeasurements/Name_, then the eight-digit date, an underscore, the
        /// six-digit 24-hour time, a dot and the extension.
        /// </summary>
        public string RemotePath(string serialNumber)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}/BadMeasurements/{2}_{1:yyyyMMdd}_{1:HHmmss}.{3}",
                serialNumber,
                Timestamp,
                Name,
                FileExtention);
        }
    }
}
