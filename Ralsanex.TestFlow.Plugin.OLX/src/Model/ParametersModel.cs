/*
 * Settings nested under ReportModelBase's "parameters" key; the report constructors leave these
 * strings null, not empty.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ParametersModel
	{
		[JsonProperty("templateId")]
		public string TemplateId { get; set; }

		[JsonProperty("timeZone")]
		public string TimeZone { get; set; }

		[JsonProperty("distanceUnit")]
		public string DistanceUnit { get; set; }
	}
}
