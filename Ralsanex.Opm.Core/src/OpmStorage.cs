using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Ralsanex.Kernos;
using static Ralsanex.Opm.Core.OpmJsonStorage.Json;

namespace Ralsanex.Opm.Core
{
   /// <summary>
    /// OPM Store (load/save OPM files naming convention )
    /// </summary>
    public class OpmStorage : IOpmStorage
    {
        /// <summary>
        /// Shared by every load and save so measurements are always read and written with the same
        /// JSON conventions.
        /// </summary>
        private readonly JsonStorage jsonStorage;

        /// <summary>
        /// Name of the single zip entry that holds the measurement; load fails with
        /// InvalidDataFormatException if it is absent, so changing it breaks reading existing
        /// files.
        /// </summary>
        private const string OPM_MEASUREMENT_ENTRY_NAME = "OpmMeasurement.json";

        /// <summary>
        /// constructor
        /// </summary>
        public OpmStorage()
        {
            this.jsonStorage = new JsonStorage();
        }

        /// <summary>
        /// gets the metadata instance
        /// </summary>
        public JsonStorage JsonStorage
        {
            get { return this.jsonStorage; }
        }

        /// <summary>
        /// Turns a corrupt or non-zip input into InvalidDataFormatException while rethrowing every
        /// other exception unchanged. The type is matched on its full name, on the exception itself or through
        /// GetBaseException, so a wrapped InvalidDataException is also caught.
        /// </summary>
        private static void TranslateInvalidFormatInvalidDataFormatException(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex.GetType().FullName == "System.IO.InvalidDataException" || ex.GetBaseException().GetType().FullName == "System.IO.InvalidDataException")
                {
                    throw new InvalidDataFormatException(null, ex);
                }
                else
                {
                    // A bare throw keeps the original stack trace for exceptions that are not
                    // format errors.
                    throw;
                }
            }
        }

        /// <summary>
        /// equivalent of IOpmStorage.LoadOpmMeasurement() but from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public IOpmMeasurement LoadOpmMeasurement(Stream stream)
        {
            IOpmMeasurement result = null;

            TranslateInvalidFormatInvalidDataFormatException(
               () =>
               {
                   // leaveOpen is true, so the caller keeps ownership of the stream and must
                   // dispose it.
                   using (ZipArchive zipArchive
                       = new ZipArchive(stream, ZipArchiveMode.Read, true))
                   {
                       ZipArchiveEntry entry = zipArchive.GetEntry(OPM_MEASUREMENT_ENTRY_NAME);
                       if (entry == null)
                       {
                           throw new InvalidDataFormatException();
                       }

                       using (Stream stream2 = entry.Open())
                       {

                           // Deserialises into the concrete OpmMeasurement type, because the
                           // interface cannot be instantiated.
                           result = (IOpmMeasurement)jsonStorage
                               .Load(stream2, typeof(OpmMeasurement));
                       }
                   }
               }
            );

            return result;
        }

        /// <summary>
        /// equivalent of IOpmStorage.LoadOpmMeasurement()
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public IOpmMeasurement LoadOpmMeasurement(string fileName)
        {
            // FileShare.Read lets other readers open the file while it is being loaded.
            using (Stream stream 
                = new FileStream(
                fileName,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read))
            {
                return LoadOpmMeasurement(stream);
            }
        }

        /// <summary>
        /// read the measurement json from zip stream
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string LoadMeasurementJson(string fileName)
        {
            using (Stream stream 
                = new FileStream(
                fileName,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read))
            {
                string json = default(string);
                TranslateInvalidFormatInvalidDataFormatException(
               () =>
               {
                   // leaveOpen is true here too; the outer using disposes the file stream after
                   // the archive is closed.
                   using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                   {
                       ZipArchiveEntry entry = zipArchive.GetEntry(OPM_MEASUREMENT_ENTRY_NAME);
                       if (entry == null)
                       {
                           throw new InvalidDataFormatException();
                       }

                       using (Stream stream2 = entry.Open())
                       {
                           // Reads with StreamReader's default encoding detection, so the raw
                           // entry text is returned without being parsed.
                           using (StreamReader reader = new StreamReader(stream2))
                           {
                               json = reader.ReadToEnd();
                           }
                       }
                   }
               }
            );

                return json;
            }
        }

        /// <summary>
        /// parse json with specific name lookup (e.g. escaped or unescaped)
        /// </summary>
        /// <param name="json"></param>
        /// <param name="nameLookup"></param>
        /// <returns></returns>
        public IOpmMeasurement LoadOpmMeasurementFromJson(string json, PropertyNameLookup nameLookup = null)
        {
            return (IOpmMeasurement)jsonStorage.Load(json, typeof(OpmMeasurement), nameLookup);
        }

        /// <summary>
        /// equivalent of IOpmStorage.SaveOpmMeasurement() but to a stream
        /// </summary>
        /// <param name="opmMeasurement"></param>
        /// <param name="stream"></param>
        public void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, Stream stream)
        {
            // The archive has to be disposed before the stream is complete, because the zip
            // central directory is written on dispose. leaveOpen is true, so the caller still owns
            // the stream.
            using (ZipArchive zipArchive 
                = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                using (Stream entryStream 
                    = zipArchive.CreateEntry(OPM_MEASUREMENT_ENTRY_NAME, CompressionLevel.Optimal).Open())
                {
                    jsonStorage.Save(entryStream, opmMeasurement, typeof(IOpmMeasurement));
                }
            }
        }

        /// <summary>
        /// Save (overwrite not allowed)
        /// </summary>
        /// <param name="opmMeasurement"></param>
        /// <param name="fileName"></param>
        public void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, string fileName)
        {
            SaveOpmMeasurement(opmMeasurement, fileName, false);
        }

        /// <summary>
        /// Specific save (allows overwrite)
        /// </summary>
        /// <param name="opmMeasurement"></param>
        /// <param name="fileName"></param>
        /// <param name="overwrite"></param>
        public void SaveOpmMeasurement(IOpmMeasurement opmMeasurement, string fileName, bool overwrite)
        {
            // When overwriting, the new file is written to "<fileName>.tmp" first, so a failed
            // serialisation leaves the existing file untouched.
            if (overwrite)
            {
                string tmpFile = fileName + ".tmp";
                try
                {
                    using (FileStream stream
                        = new FileStream(
                        tmpFile,
                        FileMode.Create,
                        FileAccess.ReadWrite,
                        FileShare.None))
                    {
                        SaveOpmMeasurement(opmMeasurement, stream);
                        // Flush(true) forces the data to disk before the original file is deleted.
                        stream.Flush(true);
                    }
                    
                    // The temp file takes the target's place in one move, without deleting the
                    // target first.
                    File.Move(tmpFile, fileName, true);

                }
                finally
                {
                    // Removes a leftover temp file after any failure; after a successful move the
                    // temp file no longer exists and the delete does nothing.
                    File.Delete(tmpFile);
                }
            }
            else
            {
                // FileMode.CreateNew throws IOException if the file already exists, which enforces
                // the no-overwrite rule.
                using (FileStream stream
                    = new FileStream(
                    fileName,
                    FileMode.CreateNew,
                    FileAccess.ReadWrite,
                    FileShare.None))
                {
                    SaveOpmMeasurement(opmMeasurement, stream);
                    stream.Flush(true);
                }
            }
        }
    }
}
