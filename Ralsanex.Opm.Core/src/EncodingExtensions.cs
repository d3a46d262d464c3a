using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Extensions and helper methods for encoding
    /// </summary>
    public static class EncodingExtensions
    {

        /// <summary>
        /// Deserialize an object from a byte array
        /// </summary>
        /// <typeparam name="T">The type to deserialize to</typeparam>
        /// <param name="data">The byte array</param>
        public static T FromByteArrayToObject<T>(this byte[] data)
        {
            if (data == null)
            {
                return default(T);
            }
            try
            {
                var jsonData = Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<T>(jsonData);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Serializes a 2d array to a single dimension byte array
        /// </summary>
        public static byte[] ConvertToSingleDimensionalByteArray(byte[][] data)
        {
            return data.SelectMany(x => x)
                .ToArray();
        }

        public static byte[] EncodeToByteArray(this string[] data)
        {
            var jsonData = JsonConvert.SerializeObject(new { SupportedTests = data });
            return Encoding.ASCII.GetBytes(jsonData);
        }
    }
}
