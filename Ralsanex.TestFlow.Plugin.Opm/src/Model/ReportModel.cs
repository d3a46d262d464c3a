/*
 * A report request that adds an author and a results array to the base fields.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public class ReportModel : ReportModelBase
    {
        /// <summary>
        /// The base constructor has already blanked every string. This loop blanks them again and
        /// wipes OutputFormat, so "PDF" has to be set once more afterwards. Results keeps one null
        /// slot, which serializes as [null].
        /// </summary>
        public ReportModel()
        {
            Results = new string[1];
            foreach (var propertyInfo in GetType().GetProperties())
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(this, string.Empty);
            OutputFormat = "PDF";
        }

        [JsonProperty("author")]
        public string Author { get; set; }

        [JsonProperty("results")]
        public string[] Results { get; set; }
    }
}
