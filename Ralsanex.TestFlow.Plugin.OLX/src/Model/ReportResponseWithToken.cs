/*
 * Adds a token to ReportModelBase; the constructor sets every public string property, inherited
 * ones included, to string.Empty, so none starts as null.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ReportResponseWithToken : ReportModelBase
	{
		public ReportResponseWithToken()
		{
			// Initializes all properties of type string to string.Empty
			var properties = GetType().GetProperties().Where(x => x.PropertyType == typeof(string));
			foreach (var property in properties)
			{
				property.SetValue(this, string.Empty);
			}
		}
		[JsonProperty("token")]
		public string Token { get; set; }
	}
}
