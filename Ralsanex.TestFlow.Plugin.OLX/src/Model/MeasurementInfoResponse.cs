/*
 * Deserializes a JSON reply that carries string "id" and "type" fields.
 */
using Newtonsoft.Json;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	public class MeasurementInfoResponse
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
