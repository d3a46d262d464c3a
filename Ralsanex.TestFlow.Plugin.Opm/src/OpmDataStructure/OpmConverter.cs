/*
 * Converts a MeasureCore holding an OPM measurement into the serializable OpmOpticalMeasurement.
 * It fills the header fields, verdict, identification, hardware, fiber data, link results,
 * thresholds and the raw result block. Both public overloads share one path: the private extension
 * methods ToLinkResults and ToLinkThresholds read only Loss measurements, and ToOpmMeasurement
 * wraps the measurement list. During the conversion the thread culture can be switched to an
 * invariant one without group separators, and the finally block puts the previous cultures back.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using Ralsanex.Opm.Core;

    public static class OpmConverter
    {
        public static OpmOpticalMeasurement ToOpticalMeasurement(MeasureCore measureCore)
        {
            // Defaults to the invariant, separator-free culture rather than the thread's own
            // formatting.
            return ToOpticalMeasurement(measureCore, false);
        }

        private static TestVerdict ApplyGlobalVerdict(IOpmMeasurement measurement)
        {
            return measurement.Status;
        }

        public static OpmOpticalMeasurement ToOpticalMeasurement(MeasureCore measureCore, bool useThreadFormatter)
        {
            // Returns null for a missing core, a missing measurement or an empty Measurements
            // array. This guard also makes the later Measurements[0] accesses in the helpers
            // valid.
            if (measureCore == null || measureCore.OpmMeasurement == null || measureCore.OpmMeasurement.Measurements.Length == 0)
            {
                return null;
            }

            IOpmMeasurement opmMeasurement = measureCore.OpmMeasurement;
            var optiMeasurement = new OpmOpticalMeasurement
            {
                JsonVersion = "1.0",
            };

            // Saved before the try so the finally block can restore both cultures even when a step
            // below throws.
            var oldCultureInfo = Thread.CurrentThread.CurrentCulture;
            var oldUiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                CultureInfo cultureInfo;

                if (useThreadFormatter)
                {
                    // The thread culture is left as it is, so the finally block just writes back
                    // the same values.
                    cultureInfo = CultureInfo.CurrentCulture;
                }
                else
                {
                    // InvariantCulture is cloned because its NumberFormat is read-only. With an
                    // empty group separator, 12345.6 formats as "12345.6" instead of "12,345.6".
                    // The thread cultures are set too, so any formatting in the calls below that
                    // uses the current culture picks this up.
                    cultureInfo = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                    cultureInfo.NumberFormat.NumberGroupSeparator = string.Empty;
                    Thread.CurrentThread.CurrentCulture = cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }

                optiMeasurement.TestDateTime = opmMeasurement.DateTime;
                optiMeasurement.MeasurementId = opmMeasurement.Id;
                // When ReportName is empty, the metadata name is written back into measureCore, so
                // the caller's object changes as a side effect.
                if (string.IsNullOrEmpty(measureCore.ReportName))
                {
                    measureCore.ReportName = opmMeasurement.TestMetadata.Name;
                }

                optiMeasurement.MeasurementName = measureCore.ReportName;
                optiMeasurement.TestConfigName = null;
                // Converted to UTC here because the LastChangeDate setter throws for a Local
                // DateTime.
                optiMeasurement.LastChangeDate = opmMeasurement.DateTime.ToUniversalTime();
                optiMeasurement.GlobalVerdict = opmMeasurement.Status == TestVerdict.None
                    ? ConverterCommon.ConvertToVerdict(ApplyGlobalVerdict(opmMeasurement)).ToString()
                    : ConverterCommon.ConvertToVerdict(opmMeasurement.Status).ToString();
                optiMeasurement.Identification = ConverterCommon.CreateIdentification(opmMeasurement);
                optiMeasurement.Identifiers = ConverterCommon.CreateCustomIdentifier(opmMeasurement);
                 // Hardware is always created, even when there is no unit data and UnitA stays
                 // null.
                 optiMeasurement.Hardware = new HardwareInformation();
                if (opmMeasurement.Unit != null)
                {
                    optiMeasurement.Hardware.UnitA = ConverterCommon.CreateUnitInformation(opmMeasurement.Unit);
                }

                if (opmMeasurement.TestMetadata.FiberInformation != null)
                {
                    optiMeasurement.FiberInformation = ConverterCommon.CreateFiberInformation(opmMeasurement);
                }

                optiMeasurement.LinkResults = opmMeasurement.ToLinkResults();
                optiMeasurement.LinkThresholds = opmMeasurement.ToLinkThresholds();
                optiMeasurement.Measurement = ToOpmMeasurement(opmMeasurement);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCultureInfo;
                Thread.CurrentThread.CurrentUICulture = oldUiCulture;
            }

            return optiMeasurement;
        }

        /// <summary>
        /// Returns null unless the first measurement is a Loss measurement. When it is, each Loss
        /// measurement in the array is read, including any that come after a non-Loss entry.
        /// </summary>
        private static LinkResults ToLinkResults(this IOpmMeasurement measurement)
        {
            if (measurement == null || measurement.Measurements[0] == null ||
                measurement.Measurements[0].Type != MeasurementType.Loss)
            {
                return null;
            }

            var linkResults = new LinkResults();
            foreach (Measurement opmMeasurement in measurement.Measurements.Where(opmMeasurement =>
                         opmMeasurement.Type == MeasurementType.Loss))
            {
                // Only readings with a null Kind become results. The loss text loses its unit, so
                // a formatted log value of "-3.25 dB" becomes "-3.25". The query is lazy and runs
                // in the foreach below.
                var results = opmMeasurement.Readings.Where(reading => reading.Kind == null).Select(reading =>
                    new LinkResult()
                    {
                        Wavelength = opmMeasurement.Wavelength.Formatted.Length,
                        Loss = reading.Formatted.Log.Replace("dB", string.Empty).Trim(),
                        LossVerdict = reading.Status.ToString(),
                    });
                foreach (LinkResult result in results)
                {
                    linkResults.Results.Add(result);
                }
            }

            // An empty result set becomes null, so the NullValueHandling.Ignore setting on
            // LinkResults leaves it out of the JSON.
            if (linkResults.Results.Count == 0)
            {
                linkResults = null;
            }

            return linkResults;
        }

        private static LinkThresholds ToLinkThresholds(this IOpmMeasurement measurement)
        {
            if (measurement == null || measurement.Measurements[0] == null ||
                measurement.Measurements[0].Type != MeasurementType.Loss)
            {
                return null;
            }

            var linkThresholds = new LinkThresholds();

            // Any exception inside the loop is swallowed, and the thresholds built up to that
            // point are returned.
            try
            {
                foreach (Measurement opmMeasurement in measurement.Measurements.Where(opmMeasurement =>
                             opmMeasurement.Type == MeasurementType.Loss))
                {
                    // One wavelength entry is created per Loss measurement through
                    // CreateWavelength, even when that measurement has no thresholds.
                    var wavelength = opmMeasurement.Wavelength.Formatted.Length;
                    LinkThresholdsPerWavelength thresholdsPerWavelength =
                        linkThresholds.ThresholdsPerWavelength.CreateWavelength(wavelength);

                    if (opmMeasurement.Thresholds != null)
                    {
                        // Limits are written only when the overall status is Fail or Pass. For any
                        // other status the wavelength entries stay without limits.
                        if (measurement.Status == TestVerdict.Fail || measurement.Status == TestVerdict.Pass)
                        {
                            if (opmMeasurement.Thresholds.Min != null)
                            {
                                thresholdsPerWavelength.MinimumLinkLoss = new LinkLossThreshold
                                {
                                    Applicable = true,
                                    Fail = opmMeasurement.Thresholds.Min.Formatted.Log,
                                };
                            }

                            if (opmMeasurement.Thresholds.Max != null)
                            {
                                thresholdsPerWavelength.MaximumLinkLoss = new LinkLossThreshold
                                {
                                    Applicable = true,
                                    Fail = opmMeasurement.Thresholds.Max.Formatted.Log,
                                };
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return linkThresholds;
        }

        private static OpmResultMeasurement ToOpmMeasurement(IOpmMeasurement measurement)
        {
            // Type is "OPM" whenever the array has entries, and SubType is the first measurement's
            // type name. The nested OpmResultData initializer fills the instance created by the
            // OpmResultMeasurement constructor instead of assigning a new one. ToList copies the
            // array into a new list, but the Measurement objects stay shared.
            var opmResultMeasurement = new OpmResultMeasurement
            {
                Type = measurement.Measurements.Length > 0 ? "OPM" : null,
                SubType = measurement.Measurements[0]?.Type.ToString(),
                OpmResultData =
                {
                    Id = measurement.Id,
                    Schema = measurement.Schema,
                    Warnings = measurement.Warnings?.ToString(),
                    Status = measurement.Status.ToString(),
                    AutoWavelength = measurement.AutoWavelength,
                    Measurements = measurement.Measurements?.ToList(),
                },
            };

            return opmResultMeasurement;
        }
    }
}
