/*
 * A report response that adds a token string to the base fields.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportResponseWithToken : ReportModelBase
    {
        /// <summary>
        /// Runs after the base constructor, so OutputFormat ends empty rather than "PDF".
        /// </summary>
        public ReportResponseWithToken()
        {
            foreach (var propertyInfo in GetType().GetProperties())
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(this, string.Empty);
        }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
