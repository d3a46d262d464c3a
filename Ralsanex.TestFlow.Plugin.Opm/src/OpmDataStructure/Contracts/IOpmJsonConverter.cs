using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts
{
    /// <summary>
    /// Serializes MeasureCore data to JSON and reads it back. The device name and unique id are
    /// written along with the measurement.
    /// </summary>
    public interface IOpmJsonConverter
    {
        /// <summary>
        /// Saves the json to file.
        /// </summary>
        /// <param name="filepath">The filepath.</param>
        void SaveJsonToFile(string filepath, MeasureCore measureCore, string deviceName, string uniqueId);

        /// <summary>
        /// Opens to opm measurement.
        /// </summary>
        /// <param name="jsonFilepath">The json filepath.</param>
        /// <returns></returns>
        OpmMeasurement OpenToOpmMeasurement(string jsonFilepath);

        /// <summary>
        /// Converts the specified measure core.
        /// </summary>
        /// <returns></returns>
        string Convert(MeasureCore measureCore, string deviceName, string uniqueId);

        /// <summary>
        /// Converts the specified measure core.
        /// </summary>
        /// <returns></returns>
        string ConvertToBriefInfo(MeasureCore measureCore, string deviceName, string uniqueId);

        /// <summary>
        /// Converts to local report brief information.
        /// </summary>
        /// <param name="currentMeasure">The current measure.</param>
        /// <returns></returns>
        string ConvertToLocalReportBriefInfo(MeasureCore currentMeasure);
    }
}
