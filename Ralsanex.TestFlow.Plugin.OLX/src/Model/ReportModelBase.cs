/*
 * Common JSON body of a report request; the constructor gives it a fresh ParametersModel, empty
 * strings and "PDF" as the output format.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ReportModelBase
	{
		public ReportModelBase()
		{
			Parameters = new ParametersModel();
			// GetType returns the runtime type, so for a ReportModel this loop also blanks derived
			// strings such as Author. Only public string properties are touched.
			foreach (PropertyInfo prop in this.GetType().GetProperties())
			{
				if (prop.PropertyType == typeof(string))
				{
					prop.SetValue(this, string.Empty);
				}
			}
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
