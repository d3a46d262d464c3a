/*
 * A report request that carries a name, a template name and parameters, built with empty strings
 * instead of nulls. Unlike ReportModelBase, it has no output format, ids or status.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportModelForToken
    {
        public ReportModelForToken()
        {
            Parameters = new ParametersModel();
            foreach (var propertyInfo in GetType().GetProperties())
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(this, string.Empty);
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("templateName")]
        public string TemplateName { get; set; }

        [JsonProperty("parameters")]
        public ParametersModel Parameters { get; set; }
    }
}
