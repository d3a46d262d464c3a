/*
 * Describes one product entry inside a firmware version response, bound to camelCase JSON keys
 * through JsonProperty attributes, with several members left untyped.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

namespace Ralsanex.Opm.Core.Model
{
    public sealed class ProductsInformationModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Typed as object, so Newtonsoft.Json stores whatever token the JSON holds here, such as a
        /// JObject or a plain string, instead of a fixed type.
        /// </summary>
        [JsonProperty("targetSoftware")]
        public object TargetSoftware { get; set; }

        [JsonProperty("uniqueName")]
        public string UniqueName { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("displayVersion")]
        public string DisplayVersion { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("repositoryPath")]
        public string RepositoryPath { get; set; }

        [JsonProperty("artifactType")]
        public string ArtifactType { get; set; }

        /// <summary>
        /// Same untyped handling as TargetSoftware.
        /// </summary>
        [JsonProperty("proprietaryData")]
        public object ProprietaryData { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// Elements are untyped objects left as parsed JSON, and the list stays null when the key
        /// is missing.
        /// </summary>
        [JsonProperty("dependencies")]
        public List<object> Dependencies { get; set; }

        [JsonProperty("cookies")]
        public List<object> Cookies { get; set; }
    }
}
