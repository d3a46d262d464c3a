/*
 * Maps an OlmMeasurement to a MeasurementType by testing three type names in order, Fiber Ranger,
 * Fault Finder and Link Mapper, so the first match wins. A null measurement, or one that matches
 * none of them, gives MeasurementType.None.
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
                    return MeasurementType.OtdrFiberRanger;
                }
                else if (olmMeasurement.IsMeasurementType("Fault Finder"))
                {
                    return MeasurementType.OpmFaultFinder;
                }
                else if (olmMeasurement.IsMeasurementType("Link Mapper"))
                {
                    return MeasurementType.OnuLinkMapper;
                }   
            }

            return MeasurementType.None;
        }
    }
}
