/*
 * A report response that adds a download link and its expiry to the base fields.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportResponseWithLink : ReportModelBase
    {
        /// <summary>
        /// Runs after the base constructor, so it also resets OutputFormat from "PDF" to empty.
        /// </summary>
        public ReportResponseWithLink()
        {
            foreach (var propertyInfo in GetType().GetProperties())
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(this, string.Empty);
        }

        /// <summary>
        /// The explicit Include writes a null link even when the serializer settings ignore nulls.
        /// </summary>
        [JsonProperty("link", NullValueHandling = NullValueHandling.Include)]
        public string Link { get; set; }

        [JsonProperty("exp")]
        public string Expiry { get; set; }
    }
}
