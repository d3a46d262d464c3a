/*
 * Holds firmware version details as unparsed strings; nothing here checks or compares versions.
 */
namespace Ralsanex.Opm.Core.Model
{
    public sealed class FirmwareInformationModel
    {
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public string SerialNumber { get; set; }
        public string Tags { get; set; }
        public string DisplayVersion { get; set; }
    }
}
