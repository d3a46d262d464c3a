using Newtonsoft.Json;
using System;

namespace Ralsanex.Opm.Core
{
   /// <summary>
   /// Name is declared again here to attach its JsonProperty, and it hides IShareable.Name.
   /// </summary>
   public interface ITestRecord:IShareable
    {
        /// <summary>
        /// Guid (holds the OpmId)
        /// </summary>        
        [JsonProperty(PropertyName = "Id")]
        string Id { get; set; }

        [JsonProperty(PropertyName = "Name")]
        string Name { get; set; }

        /// <summary>
        /// Date and time the test result was created
        /// </summary>
        [JsonProperty(PropertyName = "DateTime")]
        DateTime DateTime { get; set; }

        [JsonProperty(PropertyName = "TestId")]
        string TestId { get; set; }

        /// <summary>
        /// Status is a string here, while IOpmMeasurement.Status is a TestVerdict.
        /// </summary>
        [JsonProperty(PropertyName = "Status")]
        string Status { get; set; }

        [JsonProperty(PropertyName = "ResultId")]
        string ResultId { get; set; }

        /// <summary>
        /// Test mode (e.g. loss or power)
        /// </summary>
        [JsonProperty(PropertyName = "Mode")]
        MeasurementType Mode { get; set; }
    }
}
