/*
 * Maps a firmware version JSON response with camelCase keys onto properties through
 * Newtonsoft.Json, including a nested list of product entries.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Ralsanex.Opm.Core.Model
{
    public sealed class FirmwareVersionResponseModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("displayVersion")]
        public string DisplayVersion { get; set; }

        /// <summary>
        /// Stays null when the "products" key is absent, since no initializer creates the list.
        /// </summary>
        [JsonProperty("products")]
        public List<ProductsInformationModel> ProductsInformation { get; set; }
    }
}
