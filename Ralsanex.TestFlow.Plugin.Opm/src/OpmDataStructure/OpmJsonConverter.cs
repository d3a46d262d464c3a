/*
 * Turns a MeasureCore into JSON text or a JSON file, and reads an OPM measurement back from such a
 * file. Every write first builds a summary with OpmConverter.ToOpticalMeasurement, using its
 * default invariant-culture formatting, then hands a model to the storage's JsonStorage for
 * serialization. The full model pairs that summary with the raw measurement and some metadata, and
 * that raw measurement is what OpenToOpmMeasurement pulls back out.
 */
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Newtonsoft.Json.Linq;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    using System;
    using System.Collections.Generic;
    using Ralsanex.Opm.Core;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure.Contracts;

    public class OpmJsonConverter : IOpmJsonConverter
    {
        /// <summary>
        /// The only dependency: every serialize and load call goes through its JsonStorage.
        /// </summary>
        private readonly IOpmStorage opmStorage;

        public OpmJsonConverter(IOpmStorage opmStorage)
        {
            this.opmStorage = opmStorage;
        }

        public void SaveJsonToFile(string filepath, MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var measurementInfoModel = this.MeasureCoreToMeasurementInfoModel(measureCore, deviceName, uniqueId);
            this.opmStorage.JsonStorage.SaveToFile(filepath, measurementInfoModel, true);
        }

        /// <summary>
        /// Builds the same wrapper model as SaveJsonToFile, but returns the JSON as a string
        /// instead of writing a file.
        /// </summary>
        public string Convert(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var measurementInfoModel = this.MeasureCoreToMeasurementInfoModel(measureCore, deviceName, uniqueId);
            return this.opmStorage.JsonStorage.SaveToString(measurementInfoModel);
        }

        /// <summary>
        /// Tries the wrapped MeasurementInfoModel first, then falls back to a bare OpmMeasurement
        /// file.
        /// </summary>
        public OpmMeasurement OpenToOpmMeasurement(string jsonFilepath)
        {
            try
            {
                if (this.opmStorage.JsonStorage.LoadFromFile(jsonFilepath, typeof(MeasurementInfoModel)) is MeasurementInfoModel model && model.Measurement != null)
                {
                    if (model.Measurement is OpmMeasurement opm)
                    {
                        return opm;
                    }

                    // Json.NET leaves an object-typed property as a JObject, so it is converted
                    // here into the concrete type.
                    if (model.Measurement is JObject rawOpm)
                    {
                        opm = rawOpm.ToObject<OpmMeasurement>();
                        if (opm != null)
                        {
                            return opm;
                        }
                    }
                }
                else
                {
                    // Reached when the wrapper load gave no MeasurementInfoModel or one with a
                    // null Measurement. The file is then read again as a bare OpmMeasurement, and
                    // any other result type comes back as null.
                    var rawOpm = this.opmStorage.JsonStorage.LoadFromFile(jsonFilepath, typeof(OpmMeasurement));
                    return rawOpm as OpmMeasurement;
                }
            }
            catch (JsonException) // Not a WMOCM JSON wrapping
            {
                    // This second load sits outside the try, so a JsonException raised by it goes
                    // on to the caller.
                    var rawOpm = this.opmStorage.JsonStorage.LoadFromFile(jsonFilepath, typeof(OpmMeasurement));
                    return rawOpm as OpmMeasurement;
            }
            
            // Reached when the wrapper loaded but its measurement was neither an OpmMeasurement
            // nor convertible to one.
            return null;
        }

        /// <summary>
        /// The brief holds only the summary, so it is null when ToOpticalMeasurement finds no
        /// measurement.
        /// </summary>
        public string ConvertToBriefInfo(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var briefInfoModel = MeasureCoreToBriefInfoModel(measureCore);
            return this.opmStorage.JsonStorage.SaveToString(briefInfoModel);
        }

        /// <summary>
        /// Name is read after ToOpticalMeasurement, which may have filled an empty ReportName from
        /// the metadata.
        /// </summary>
        private MeasurementInfoModel MeasureCoreToMeasurementInfoModel(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            // The summary may be null, in which case Brief is null while the raw measurement is
            // still stored. The Metadata block reads TestRecord.Id, so TestRecord must be set on
            // the MeasureCore.
            var opticalMeasurement = OpmConverter.ToOpticalMeasurement(measureCore);
            var measurement = new MeasurementInfoModel()
            {
                Name = measureCore.ReportName,
                Brief = opticalMeasurement,
                Measurement = measureCore.OpmMeasurement,
                Metadata = new Dictionary<string, string>()
                {
                    ["sourceId"] = measureCore.TestRecord.Id,
                    ["deviceName"] = deviceName,
                },
                DeviceId = uniqueId,
            };
            return measurement;
        }

        private static BriefInfoModel MeasureCoreToBriefInfoModel(MeasureCore measureCore)
        {
            // Uses the same default formatting as the full model, so briefs and full files format
            // numbers the same way.
            var opticalMeasurement = OpmConverter.ToOpticalMeasurement(measureCore);
            var briefInfo = new BriefInfoModel()
            {
                Brief = opticalMeasurement,
            };
            return briefInfo;
        }

        public string ConvertToLocalReportBriefInfo(MeasureCore currentMeasure)
        {
            // The summary is serialized directly, not wrapped in BriefInfoModel, so this JSON has
            // no Brief property around it.
            var briefInfoModel = this.MeasureCoreToLocalReportBriefInfoModel(currentMeasure);
            return this.opmStorage.JsonStorage.SaveToString(briefInfoModel);
        }

        private OpmOpticalMeasurement MeasureCoreToLocalReportBriefInfoModel(MeasureCore measureCore)
        {
            return OpmConverter.ToOpticalMeasurement(measureCore);
        }
    }
}
