/*
 * Declares turning a MeasureCore, tagged with a device name and unique id, into full or brief JSON
 * text, saving it to a file, and reading a JSON file back as an OlmMeasurement.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public interface IOlxJsonConverter
    {
        void SaveJsonToFile(
            string filepath,
            MeasureCore measureCore,
            string deviceName,
            string uniqueId);

        OlmMeasurement OpenToOlmMeasurement(string jsonFilepath);

        string Convert(
            MeasureCore measureCore,
            string deviceName,
            string uniqueId);

        string ConvertToBriefInfo(
            MeasureCore measureCore,
            string deviceName,
            string uniqueId);
    }
}
