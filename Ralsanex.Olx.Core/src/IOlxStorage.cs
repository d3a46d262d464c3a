/*
 * Declares loading and saving of OlmMeasurement objects to files and streams, with overloads
 * taking OlxStorage.Options. It also reads a measurement file as raw JSON text and builds a
 * measurement from JSON text. The JsonStorage property exposes a JsonStorage instance.
 */
using System.IO;

namespace Ralsanex.Olx.Core
{
    public interface IOlxStorage
    {

        Olm.Json.JsonStorage JsonStorage { get; }
        Olm.OlmMeasurement LoadOlmMeasurement(Stream stream, Olm.OlxStorage.Options options);
        void SaveOlmMeasurement(Olm.OlmMeasurement olmMeasurement, Stream stream, Olm.OlxStorage.Options options);

        Olm.OlmMeasurement LoadOlmMeasurement(string fileName);
        Olm.OlmMeasurement LoadOlmMeasurement(string fileName, Olm.OlxStorage.Options options);
        Olm.OlmMeasurement LoadOlmMeasurement(Stream stream);
        string LoadMeasurementJson(string fileName);

        /// <summary>
        /// nameLookup is optional and defaults to null when left out.
        /// </summary>
        Olm.OlmMeasurement LoadOlmMeasurementFromJson(string json, Olm.Json.PropertyNameLookup nameLookup = null);

        void SaveOlmMeasurement(Olm.OlmMeasurement olmMeasurement, string fileName);
        /// <summary>
        /// The overwrite flag decides whether an existing file of that name may be replaced.
        /// </summary>
        void SaveOlmMeasurement(Olm.OlmMeasurement olmMeasurement, string fileName, bool overwrite);
        void SaveOlmMeasurement(Olm.OlmMeasurement olmMeasurement, Stream stream);
        void SaveOlmMeasurement(Olm.OlmMeasurement olmMeasurement, string fileName, bool overwrite, Olm.OlxStorage.Options options);
    }
}
