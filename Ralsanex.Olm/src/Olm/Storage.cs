/*
 * Writes an OLM measurement as JSON, optionally gzipped and optionally marked read-only, and reads
 * it back from files or streams. Every load runs through OpenContent, which peeks at the first two
 * bytes to choose between plain and gzipped content, then hands the stream to JsonStorage.
 * OlmStorage wraps the load and wraps the result in OlmData, optionally dropping the link
 * elements.
 */
using System;
using System.IO;
using System.IO.Compression;
using Ralsanex.Olm.Json;

namespace Ralsanex.Olm
{
    /// <summary>
    /// Loads and saves OLM measurements in the OLX file format: the measurement's JSON, gzipped when ZipContent is set.
    /// Loading recognises zipped and plain content by itself.
    /// </summary>
    public class OlxStorage
    {
        /// <summary>
        /// Flag values are powers of two, so callers combine them with | and the code tests each
        /// one with &amp;.
        /// </summary>
        [Flags]
        public enum Options
        {
            None = 0,
            /// <summary>The content is gzipped.</summary>
            ZipContent = 1,
            /// <summary>The content is JSON (the only format written).</summary>
            Json3 = 2,
            /// <summary>The file is written read-only.</summary>
            Protected = 4
        }

        /// <summary>
        /// Used by every overload that takes no Options, so those saves are gzipped unless a caller
        /// passes other flags.
        /// </summary>
        public const Options DefaultOptions = Options.ZipContent | Options.Json3;

        public OlxStorage()
        {
            JsonStorage = new JsonStorage();
        }

        public JsonStorage JsonStorage { get; }

        public OlmMeasurement LoadOlmMeasurement(Stream stream)
        {
            return LoadOlmMeasurement(stream, DefaultOptions);
        }

        public OlmMeasurement LoadOlmMeasurement(Stream stream, Options options)
        {
            // The options are not consulted here: OpenContent decides from the content itself, so
            // zipped and plain files load through the same call.
            return (OlmMeasurement)JsonStorage.Load(OpenContent(stream), typeof(OlmMeasurement));
        }

        public OlmMeasurement LoadOlmMeasurement(string fileName)
        {
            return LoadOlmMeasurement(fileName, DefaultOptions);
        }

        public OlmMeasurement LoadOlmMeasurement(string fileName, Options options)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return LoadOlmMeasurement(stream, options);
            }
        }

        /// <summary>The JSON text of a measurement file.</summary>
        public string LoadMeasurementJson(string fileName)
        {
            // Disposing the reader also disposes the content stream; the outer using then closes
            // the file.
            using (var stream = File.OpenRead(fileName))
            using (var reader = new StreamReader(OpenContent(stream)))
            {
                return reader.ReadToEnd();
            }
        }

        public OlmMeasurement LoadOlmMeasurementFromJson(string json, PropertyNameLookup nameLookup)
        {
            return (OlmMeasurement)JsonStorage.Load(json, typeof(OlmMeasurement), nameLookup);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, Stream stream)
        {
            SaveOlmMeasurement(olmMeasurement, stream, DefaultOptions);
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, Stream stream, Options options)
        {
            // Json3 is not checked; JSON is written whatever the flags say.
            if ((options & Options.ZipContent) == Options.ZipContent)
            {
                // leaveOpen is true so the caller's stream survives; disposing the GZipStream
                // writes the gzip trailer before the method returns.
                using (var zip = new GZipStream(stream, CompressionLevel.Optimal, true))
                {
                    JsonStorage.Save(zip, olmMeasurement, typeof(OlmMeasurement));
                }
            }
            else
            {
                JsonStorage.Save(stream, olmMeasurement, typeof(OlmMeasurement));
            }
        }

        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, string fileName)
        {
            // overwrite is false, so saving over an existing file throws.
            SaveOlmMeasurement(olmMeasurement, fileName, false, DefaultOptions);
        }

        /// <summary>Without overwrite, an existing file is an error.</summary>
        public void SaveOlmMeasurement(OlmMeasurement olmMeasurement, string fileName, bool overwrite, Options options)
        {
            if (overwrite && File.Exists(fileName))
            {
                // Clears a read-only flag left by an earlier Protected save; without this,
                // FileMode.Create could not open the file.
                File.SetAttributes(fileName, FileAttributes.Normal);
            }
            // CreateNew throws IOException if the file exists, which enforces the no-overwrite
            // rule.
            using (var stream = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                SaveOlmMeasurement(olmMeasurement, stream, options);
            }
            if ((options & Options.Protected) == Options.Protected)
            {
                // Set only after the stream is closed, because the file must stay writable while
                // the content is written.
                File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.ReadOnly);
            }
        }

        /// <summary>The content of a stream, unzipped when it starts with the gzip signature.</summary>
        internal static Stream OpenContent(Stream stream)
        {
            // A non-seekable stream is copied whole into memory so its position can be reset after
            // the peek.
            var buffered = stream.CanSeek ? stream : Copy(stream);
            var start = buffered.Position;
            // On an empty or one-byte stream, ReadByte returns -1, which never matches the
            // signature, so the content is treated as plain.
            var first = buffered.ReadByte();
            var second = buffered.ReadByte();
            // Rewinds so the two peeked bytes are read again by the decompressor or the JSON
            // reader.
            buffered.Position = start;
            // Bytes 0x1f 0x8b start every gzip stream. leaveOpen keeps the underlying stream open
            // when the GZipStream is disposed.
            return first == 0x1f && second == 0x8b ? new GZipStream(buffered, CompressionMode.Decompress, true) : buffered;
        }

        private static Stream Copy(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            memory.Position = 0;
            return memory;
        }
    }

    /// <summary>
    /// Loads OLM files (the OLX file format) into OlmData.
    /// </summary>
    public static class OlmStorage
    {
        /// <summary>How much of a file to read.</summary>
        public enum PartialMode
        {
            Full = 0,
            /// <summary>The measurement without its link elements.</summary>
            WithoutLinkElements = 1
        }

        public static OlmData Load(string fileName)
        {
            return Load(fileName, PartialMode.Full);
        }

        public static OlmData Load(Stream stream)
        {
            return Load(stream, PartialMode.Full);
        }

        public static OlmData Load(string fileName, PartialMode partialMode)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return Load(stream, partialMode);
            }
        }

        public static OlmData Load(Stream stream, PartialMode partialMode)
        {
            // Reads through the default options; the whole file is parsed even for a partial load.
            var measurement = new OlxStorage().LoadOlmMeasurement(stream);
            if (partialMode == PartialMode.WithoutLinkElements && measurement != null)
            {
                // The link elements are parsed and then replaced by an empty collection, so
                // callers get a non-null, empty list.
                measurement.LinkElements = new LinkElementCollection();
            }
            return new OlmData { Measurement = measurement };
        }
    }
}
