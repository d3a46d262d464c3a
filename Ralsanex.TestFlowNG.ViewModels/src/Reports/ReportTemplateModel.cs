using System;
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlowNG.ViewModels.Reports
{
    #pragma warning disable CS8618
    #nullable enable
    /// <summary>
    /// Template business data model
    /// </summary>
    public class ReportModel
    {
        /// <summary>
        /// Constructor allowing user to specify number of results<br/>
        /// initializes all string-type properties to empty string
        /// </summary>
        /// <param name="resultCount">Number of items that need to be added to Results collection; defaults to 1 if not specified</param>
        public ReportModel(int resultCount = 1) : this(null, resultCount)
        {
        }

        /// <summary>
        /// Constructor allowing user to specify output file name and number of results<br/>
        /// initializes all string-type properties to empty string
        /// </summary>
        /// <param name="reportFileName">Report file name; if not specified, API will use default file name</param>
        /// <param name="resultCount">Number of items that need to be added to Results collection; defaults to 1 if not specified</param>
        public ReportModel(string? reportFileName, int resultCount = 1)
        {
            // Results gets resultCount null slots, to be filled with result IDs. A negative count
            // throws OverflowException.
            Parameters = new Parameters();
            Results = new string[resultCount];
            Metadata = new ReportMetadata();

            // Reflection also resets settable string properties of derived classes to empty. Name
            // and OutputFormat are then set after the loop.
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                if (prop.PropertyType == typeof(string))
                {
                    prop.SetValue(this, string.Empty);
                }
            }
            // Always PDF here; callers may change it afterwards.
            OutputFormat = "PDF";
            // A null file name is kept as null so that the API applies its default name.
            Name = reportFileName;
        }

        /// <summary>
        /// Name of the generated file
        /// </summary>
        [JsonProperty("name")] //N.B. this is an optional property
        public string? Name { get; set; }

        /// <summary>
        /// Output format of the file
        /// </summary>
        [JsonProperty("outputFormat")]
        public string OutputFormat { get; set; }

        /// <summary>
        /// The IDs of TFS results for which we want to generate a PDF
        /// </summary>
        [JsonProperty("results")]
        public string[] Results { get; set; }

        /// <summary>
        /// Additional parameters                
        /// </summary>
        [JsonProperty("parameters")]
        public Parameters? Parameters { get; set; }

        /// <summary>
        /// Created empty; JobId starts null unless set.
        /// </summary>
        [JsonProperty("metadata")]
        public ReportMetadata? Metadata { get; set; }

    }

    public class Parameters
    {
        /// <summary>
        /// The ID of the template
        /// </summary>
        [JsonProperty("templateId")] //N.B. this is an optional property
        public string? TemplateId { get; set; }

        /// <summary>
        /// The time zone to be used as the basis for timestamps in the PDF file                
        /// </summary>
        [JsonProperty("timeZone")]
        public string? TimeZone { get; set; }

        /// <summary>
        /// The measurement unit for measurements that use a distance (e.g., length) used in the PDF file
        /// </summary>
        [JsonProperty("distanceUnit")]
        public string? DistanceUnit { get; set; }

        /// <summary>
        /// The language-country pair to be used in the PDF file
        /// </summary>
        [JsonProperty ("locale")]
        public string? Locale { get; set; }

        
       
    }

   

    /// <summary>
    /// JobId is null until a caller sets it.
    /// </summary>
    public class ReportMetadata
    {
       

        /// <summary>
        /// Please specify the job ID OR leave ""
        /// </summary>
        [JsonProperty("jobId")]
        public string? JobId { get; set; }

    }
    #nullable disable
    #pragma warning restore CS8618
}
