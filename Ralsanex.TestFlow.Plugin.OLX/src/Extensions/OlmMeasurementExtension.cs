/*
 * Maps an OLM measurement to a MeasurementType by testing type names in a fixed order and
 * returning the first match. A null measurement, or one matching none of the three names, gives
 * Unknown. The name Fault Finder maps to FaultMapper.
 */
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public static class OlmMeasurementExtension
    {
        public static MeasurementType GetMeasurementType(this OlmMeasurement olmMeasurement)
        {
            if (olmMeasurement != null)
            {
                if (olmMeasurement.IsMeasurementType("Fiber Ranger"))
                {
                    return MeasurementType.FiberRanger;
                }
                else if (olmMeasurement.IsMeasurementType("Fault Finder"))
                {
                    return MeasurementType.FaultMapper;
                }
                else if (olmMeasurement.IsMeasurementType("Link Mapper"))
                {
                    return MeasurementType.LinkMapper;
                }
            }

            return MeasurementType.Unknown;
        }
    }
}
