/*
 * Forwards loading and saving of measurements to the Ralsanex.Olm.OlxStorage instance passed to
 * the constructor. Only saving to a file with overwrite set adds behavior: the measurement is
 * written to a temp file next to the target and then moved over it. The three-argument file
 * overload picks zipped, Json3 and protected as its default options.
 */
using System.IO;
using Ralsanex.Olm;
using Ralsanex.Olm.Json;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// Injectable wrapper over Ralsanex.Olm.OlxStorage.
    /// </summary>
    public class OlxStorage : IOlxStorage
    {
        private readonly Ralsanex.Olm.OlxStorage olxStorage;

        public OlxStorage(Ralsanex.Olm.OlxStorage olxStorage)
        {
            this.olxStorage = olxStorage;
        }

        /// <summary>
        /// Exposes the wrapped storage's JsonStorage directly.
        /// </summary>
        public JsonStorage JsonStorage => olxStorage.JsonStorage;

        public OlmMeasurement LoadOlmMeasurement(Stream stream, Ralsanex.Olm.OlxStorage.Options options)
        {
            return olxStorage.LoadOlmMeasurement(stream, options);
        }

        public OlmMeasurement LoadOlmMeasurement(string fileName)
        {
            return olxStorage.LoadOlmMeasurement(fileName);
        }

        public OlmMeasurement LoadOlmMeasurement(string fileName, Ralsanex.Olm.OlxStorage.Options options)
        {
            return olxStorage.LoadOlmMeasurement(fileName, options);
        }

        public OlmMeasurement LoadOlmMeasurement(Stream stream)
        {
            return olxStorage.LoadOlmMeasurement(stream);
        }

        public string LoadMeasurementJson(string fileName)
        {
            return olxStorage.LoadMeasurementJson(fileName);
        }

        public OlmMeasurement LoadOlmMeasurementFromJson(string json, PropertyNameLookup nameLookup = null)
        {
            return olxStorage.LoadOlmMeasurementFromJson(json, nameLookup);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, Stream stream,
            Ralsanex.Olm.OlxStorage.Options options)
        {
            olxStorage.SaveOlmMeasurement(olmMeasurement, stream, options);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, string fileName)
        {
            olxStorage.SaveOlmMeasurement(olmMeasurement, fileName);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, string fileName, bool overwrite)
        {
            // These defaults differ from the two-argument overload, which passes no options and
            // leaves the choice to the wrapped storage.
            SaveOlmMeasurement(olmMeasurement, fileName, overwrite,
                Ralsanex.Olm.OlxStorage.Options.ZipContent | Ralsanex.Olm.OlxStorage.Options.Json3 |
                Ralsanex.Olm.OlxStorage.Options.Protected);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, Stream stream)
        {
            olxStorage.SaveOlmMeasurement(olmMeasurement, stream);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, string fileName, bool overwrite,
            Ralsanex.Olm.OlxStorage.Options options)
        {
            // If we shall overwrite the file, store the measurement in a temp file before replacing the existing file.
            // This is to ensure that we never leave a destroyed file behind in case something goes wrong during saving.
            if (overwrite)
            {
                // E.g. "run.olx" is written first as "run.olx.tmp" in the same folder, so the move
                // stays on one volume.
                var tempFileName = fileName + ".tmp";
                try 
                {
                    olxStorage.SaveOlmMeasurement(olmMeasurement, tempFileName, overwrite, options);
                    // The temp file takes the target's place in one move, without deleting the
                    // target first.
                    File.Move(tempFileName, fileName, true);
                }
                finally 
                {
                    // After a successful move the temp file is gone and File.Delete does nothing,
                    // since it does not throw for a missing file; after a failure it removes the
                    // partial temp file.
                    File.Delete(tempFileName);
                }
            }
            else 
            {
                // Without overwrite the measurement is saved straight to the target, with no temp
                // file.
                olxStorage.SaveOlmMeasurement(olmMeasurement, fileName, overwrite, options);
            }
        }
    }
}
