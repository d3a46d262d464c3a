/*
 * Defines the JSON body with name, templateName and parameters. The constructor creates an empty
 * ParametersModel and sets every public string property to string.Empty, so a new instance holds
 * no null strings.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class ReportModelForToken
	{
		public ReportModelForToken()
		{
			Parameters = new ParametersModel();
			// Initializes all properties of type string to string.Empty
			var properties = GetType().GetProperties().Where(x => x.PropertyType == typeof(string));
			foreach (var property in properties)
			{
				property.SetValue(this, string.Empty);
			}
		}

		[JsonProperty("name")] 
		public string Name { get; set; }

		[JsonProperty("templateName")]
		public string TemplateName { get; set; }

		[JsonProperty("parameters")]
		public ParametersModel Parameters { get; set; }
	}
}
