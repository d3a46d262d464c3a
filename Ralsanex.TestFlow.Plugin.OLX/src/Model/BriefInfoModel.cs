/*
 * Wraps one untyped "brief" JSON value, which Json.NET serializes without type-name metadata.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
	[KnownType(typeof(Olm.OlmMeasurement))]
	public class BriefInfoModel
	{
		[JsonProperty("brief", TypeNameHandling = TypeNameHandling.None)]
		public object Brief { get; set; }
	}
}
