using System;
using System.Collections.Generic;
using System.Text;
using Ralsanex.Olm.Json;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Ralsanex.Olx.Core.Encoding
{
    public static class EncodingExtensions
    {
        #region Methods

        /// <summary>
        /// Compress text to make it smaller.
        /// </summary>
        /// <param name="text">The text to compress.</param>
        /// <returns>An array of bytes representing the text compressed.</returns>
        public static byte[] EncodeToBytes(this string text)
        {
            using (Stream ms = new MemoryStream())
            {
                using (Stream gs = new GZipStream(ms, CompressionLevel.Optimal, true))
                {
                    using (StreamWriter sw = new StreamWriter(gs, System.Text.Encoding.UTF8))
                    {
                        sw.Write(text);
                    }
                }
                return ((MemoryStream) ms).ToArray();
            }
        }

        /// <summary>
        /// This method allows you to encode an object using text that is substituted for property names of an encoded OLM.
        /// </summary>
        /// <param name="jsonStorage"></param>
        /// <param name="encodedJsonNameLookup"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static byte[] EncodeToBytes(this JsonStorage jsonStorage, PropertyNameLookup encodedJsonNameLookup, object obj)
        {
            using (Stream ms = new MemoryStream())
            {
                using (Stream gs = new GZipStream(ms, CompressionLevel.Optimal, true))
                {
                    jsonStorage.Save(gs, obj, obj.GetType(), encodedJsonNameLookup);
                }
                return ((MemoryStream)ms).ToArray();
            }
        }

        public static void EncodeToBytesStream(this JsonStorage jsonStorage, PropertyNameLookup encodedJsonNameLookup, object obj, Stream stream)
        {
            using (Stream gs = new GZipStream(stream, CompressionLevel.Optimal, true))
            {
                jsonStorage.Save(gs, obj, obj.GetType(), encodedJsonNameLookup);
            }
        }

        /// <summary>
        /// This method allows you to read an object from an OLM using not the normal JSON property names, but smaller, custom lookups.
        /// </summary>
        /// <param name="jsonStorage"></param>
        /// <param name="encodedJsonNameLookup"></param>
        /// <param name="bytes"></param>
        /// <param name="objType"></param>
        /// <returns></returns>
        public static object DecodeToObject(this JsonStorage jsonStorage, PropertyNameLookup encodedJsonNameLookup, byte[] bytes, Type objType)
        {
            using (Stream ms = new MemoryStream(bytes, false))
            {
                using (Stream gs = new GZipStream(ms, CompressionMode.Decompress))
                {
                    return jsonStorage.Load(gs, objType, encodedJsonNameLookup);
                }
            }
        }

        public static object DecodeToObject(this JsonStorage jsonStorage, PropertyNameLookup encodedJsonNameLookup, Stream stream, Type objType)
        {
            using (Stream gs = new GZipStream(stream, CompressionMode.Decompress, true))
            {
                return jsonStorage.Load(gs, objType, encodedJsonNameLookup);
            }
        }

        /// <summary>
        /// Converts the bytes supplied into a string and assumes UTF-8 encoding.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string DecodeToString(this byte[] bytes)
        {
            using (Stream ms = new MemoryStream(bytes, false))
            {
                using (Stream sm = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (StreamReader sr = new StreamReader(sm, System.Text.Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        ///     Decodes an array of bytes into an expandable MemoryStream (may use a lot of memory).
        /// </summary>
        /// <param name="bytes">Encoded bytes.</param>
        /// <returns>Bytes without any encoding.</returns>
        public static MemoryStream DecodeToStream(this byte[] bytes)
        {
            using (Stream ms = new MemoryStream(bytes, false))
            {
                using (Stream sm = new GZipStream(ms, CompressionMode.Decompress))
                {
                    MemoryStream msResult = new MemoryStream();

                    sm.CopyTo(msResult);
                    msResult.Position = 0;
                    return msResult;
                }
            }
        }

        /// <summary>
        ///     Returns a SHA-1 hash code of object encoded. Hash codes aren't guaranteed unique, but should be
        ///     good enough for most uses.
        /// </summary>
        /// <param name="jsonStorage"></param>
        /// <param name="obj">Object to compute code for (may be null).</param>
        /// <returns>Hash code of object.</returns>
        /// <remarks>
        ///     This has to compute a full memory copy of the object to do the encode and then compute on it. It's therefore
        ///     quite slow for large objects.
        /// </remarks>
        public static byte[] ComputeHash(JsonStorage jsonStorage, object obj, Type objType, out byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                jsonStorage.Save(ms, obj, objType);
                data = ms.ToArray();
                return SHA1.Create().ComputeHash(data);
            }
        }

        /// <summary>
        ///     Computes the SHA-1 hash of an text and returns it.
        /// </summary>
        /// <param name="data">Text to compute hash for.</param>
        /// <returns>Hash code.</returns>
        /// <remarks>
        ///     This has to compute a full memory copy of the object to do the encode and then compute on it. It's therefore
        ///     quite slow for large objects.
        /// </remarks>
        public static byte[] ComputeHash(this string data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms, new UTF8Encoding(false), 4096, true))
                {
                    sw.Write(data);
                }
                ms.Position = 0;
                return SHA1.Create().ComputeHash(ms);
            }
        }

        public static bool HashEquals(this byte[] hash1, byte[] hash2)
        {
            if (hash1 != null && hash2 != null)
            {
                if (hash1.Length != hash2.Length) return false;
                for (int count = 0; count < hash1.Length; count++)
                    if (hash1[count] != hash2[count]) return false;
                return true;
            }

            if (hash1 == null && hash2 == null) return true;

            return false;
        }
        #endregion
    }
}
