/*
 * Adds a link and an expiry to ReportModelBase; the constructor sets every public string property,
 * inherited ones included, to string.Empty.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ReportResponseWithLink : ReportModelBase
	{
		public ReportResponseWithLink()
		{
			// Initializes all properties of type string to string.Empty
			var properties = GetType().GetProperties().Where(x => x.PropertyType == typeof(string));
			foreach (var property in properties)
			{
				property.SetValue(this, string.Empty);
			}
		}
		[JsonProperty("link", NullValueHandling = NullValueHandling.Include)]
		public string Link { get; set; }

		[JsonProperty("exp")]
		public string Expiry { get; set; }
	}
}
