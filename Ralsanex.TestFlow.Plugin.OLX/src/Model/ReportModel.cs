/*
 * Extends ReportModelBase with an author and a results array that starts with one null slot.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ReportModel : ReportModelBase
	{
		public ReportModel() : base()
		{
			Results = new string[1];
			foreach (PropertyInfo prop in this.GetType().GetProperties())
			{
				if (prop.PropertyType == typeof(string))
				{
					prop.SetValue(this, string.Empty);
				}
			}
			// Set again because the loop above blanked OutputFormat after the base constructor had
			// set it.
			OutputFormat = "PDF";
		}

		[JsonProperty("author")]
		public string Author { get; set; }

		[JsonProperty("results")]
		public string[] Results { get; set; }
	}
}
