/*
 * Describes an error report by name, timestamp, file, path and extension, with DataMember names
 * for serialized output. RemotePath builds a storage key of the form
 * serial/yyyy-MM-dd/name_yyyyMMdd_HHmmss.extension from these values.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ralsanex.Olx.Core.Models
{
    public class ErrorReport : IShareable
    {
        /// <summary>
        /// Parameterless constructor for creating an instance before its properties are assigned.
        /// </summary>
        public ErrorReport()
        {
        }
        public ErrorReport(string name, DateTime timeStamp, string fileName, string path, string fileExtention)
        {
            this.Name = name;
            this.Timestamp = timeStamp;
            this.File = fileName;
            this.Path = path;
            this.FileExtention = fileExtention;
        }

        [DataMember(Name = "timestamp", Order = 0)]
        public DateTime Timestamp { get; set; }
        [DataMember(Name = "name", Order = 1)]
        public string Name { get; set; }
        [DataMember(Name = "file", Order = 2)]
        public string File { get; set; }
        [DataMember(Name = "path", Order = 3)]
        public string Path { get; set; }
        [DataMember(Name = "extention", Order = 4)]
        public string FileExtention { get; set; }


        public string RemotePath(string serialNumber)
        {
            // The format inserts the dot before the extension, so an extension stored as ".txt"
            // ends up with two dots; InvariantCulture keeps the date digits fixed regardless of UI
            // culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1:yyyy-MM-dd}/{2}_{1:yyyyMMdd}_{1:HHmmss}.{3}", serialNumber, this.Timestamp, this.Name, this.FileExtention);
        }

    }
}
