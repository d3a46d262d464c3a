/*
 * Deserialization target for a page of report templates with their paging counts. The outer and
 * Template properties carry no JsonProperty names, so they bind by property name, which Newtonsoft
 * matches without regard to case.
 */
using System;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class TemplateResponseModel
    {
        public int Top { get; set; }

        public int Skip { get; set; }

        public int Count { get; set; }

        public Template[] Templates { get; set; }

        public class Template
        {
            public string TemplateId { get; set; }

            public string Name { get; set; }

            public DateTime Created { get; set; }

            public DateTime Updated { get; set; }

            public string Type { get; set; }

            public string Category { get; set; }

            public string[] MeasurementType { get; set; }

            public string Language { get; set; }

            public Metadata Metadata { get; set; }
        }

        /// <summary>
        /// All metadata values are kept as strings. Newtonsoft turns a JSON number in
        /// maximumNumberOfItems into its text, so callers must parse it themselves.
        /// </summary>
        public class Metadata
        {
            [JsonProperty("displayName")]
            public string DisplayName { get; set; }

            [JsonProperty("maximumNumberOfItems")]
            public string MaximumNumberOfItems { get; set; }

            [JsonProperty("defaultTemplate")]
            public string DefaultTemplate { get; set; }

            [JsonProperty("subType")]
            public string SubType { get; set; }
        }
    }
}
