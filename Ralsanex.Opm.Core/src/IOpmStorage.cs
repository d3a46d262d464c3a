using System.IO;
using System.Linq;
using static Ralsanex.Opm.Core.OpmJsonStorage.Json;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Storage contract for zipped OPM measurement files; one overload loads from a path, the other
    /// from a stream.
    /// </summary>
    public interface IOpmStorage
    {
        /// <summary>
        /// The shared serializer is exposed so callers can use the same JSON settings as the file
        /// storage.
        /// </summary>
        JsonStorage JsonStorage { get; }
        /// <summary>
        /// equivalent of IOpmStorage.LoadOpmMeasurement() but from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        IOpmMeasurement LoadOpmMeasurement(Stream stream);

        /// <summary>
        /// Load an OPM file
        /// </summary>
        /// <param name="fileName">name of file to load</param>
        /// <returns>OPM measurement object</returns>
        IOpmMeasurement LoadOpmMeasurement(string fileName);

        /// <summary>
        /// read the measurement json from zip stream
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        string LoadMeasurementJson(string fileName);


        /// <summary>
        /// parse json with specific name lookup (e.g. escaped or unescaped)
        /// </summary>
        /// <param name="json"></param>
        /// <param name="nameLookup"></param>
        /// <returns></returns>
        IOpmMeasurement LoadOpmMeasurementFromJson(string json, PropertyNameLookup nameLookup = null);

        /// <summary>
        /// Save an OPM file
        /// </summary> 
        /// <param name="opmMeasurement">OPM measurement object</param>
        /// <param name="fileName">file to which the object is saved</param> 
        void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, string fileName);



        /// <summary>
        /// conditions save to file
        /// </summary>
        /// <param name="opmMeasurement"></param>
        /// <param name="fileName"></param>
        /// <param name="overwrite"></param>
        void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, string fileName, bool overwrite);

        /// <summary>
        /// equivalent of IOpmStorage.SaveOpmMeasurement() but to a stream
        /// </summary>
        /// <param name="opmMeasurement"></param>
        /// <param name="stream"></param>
        void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, Stream stream);
    }
}
