/*
 * Common report fields mapped to JSON, with a constructor that leaves no public string property
 * null.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class  ReportModelBase
    {
        /// <summary>
        /// GetType() gives the runtime type, so in a derived class this loop also empties the
        /// derived string properties. Parameters is not a string and keeps its new ParametersModel,
        /// whose own strings stay null. OutputFormat is then set to "PDF".
        /// </summary>
        public ReportModelBase()
        {
            Parameters = new ParametersModel();
            foreach (var propertyInfo in GetType().GetProperties())
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(this, string.Empty);
            OutputFormat = "PDF";
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("outputFormat")]
        public string OutputFormat { get; set; }

        [JsonProperty("parameters")]
        public ParametersModel Parameters { get; set; }

        [JsonProperty("reportId")]
        public string ReportId { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("updated")]
        public string Updated { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
