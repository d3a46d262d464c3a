using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    #pragma warning disable CS8618
    /// <summary>
    /// Defines the result data when requesting report generation
    /// </summary>
    #nullable enable
    public class ReportResponseModel : ReportModel
    {
        /// <summary>
        /// Constructor allowing user to specify number of results<br/>
        /// initializes all string-type properties to empty string
        /// </summary>
        /// <param name="resultCount">Number of items that need to be added to Results collection</param>
        public ReportResponseModel(int resultCount) : base(1)
        {            
            Parameters = new Parameters();
            Results = new string[resultCount];

            // Runs again so that the string properties added in this class also start empty. Name
            // returns to empty rather than null.
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                if (prop.PropertyType == typeof(string))
                {
                    prop.SetValue(this, string.Empty);
                }
            }
        }

        /// <summary>
        /// User account ID
        /// </summary>
        [JsonProperty("accountId")]
        public string? AccountId { get; set; }

        /// <summary>
        /// ID of the report
        /// </summary>
        [JsonProperty("reportId")]
        public string? ReportId { get; set; }

        /// <summary>
        /// Timestamp of request receipt time
        /// </summary>
        [JsonProperty("created")]
        public string? Created { get; set; }

        /// <summary>
        /// Timestamp of request completion
        /// </summary>
        [JsonProperty("updated")]
        public string? Updated { get; set; }

        /// <summary>
        /// Current status of the report generation system
        /// </summary>
        /// <remarks>Refer to Getting Status for status value definitions.</remarks>
        [JsonProperty("status")]
        public string? Status { get; set; }

    }

    #nullable disable
    #pragma warning restore CS8618
}
