/*
 * Converts between MeasureCore and JSON through an OlxStorage that wraps the Olm storage. Saving
 * and Convert wrap the measurement in a MeasurementInfoModel together with a brief optical
 * summary, the test-record name, source and device metadata, and the device id. ConvertToBriefInfo
 * serializes only the brief summary. Loading first tries the wrapped model and falls back to a
 * bare OlmMeasurement when that parse throws a JsonException.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Kernos;
using Ralsanex.Kernos.Optical;
using Ralsanex.Olm;
using Ralsanex.Olm.Cidm;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.DeviceApi;
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlowMobile.SDK;
using Plugin.BLE.Abstractions.Contracts;
using Newtonsoft.Json;
using Ralsanex.Otdr;
using Easy.MessageHub;

namespace Ralsanex.TestFlow.Plugin.OLX.TestFlow
{
    public class OlxJsonConverter : IOlxJsonConverter
    {
        private readonly Ralsanex.Olx.Core.OlxStorage olxStorage;

        public OlxJsonConverter()
        {
            olxStorage = new Ralsanex.Olx.Core.OlxStorage(new Ralsanex.Olm.OlxStorage());
        }

        public void SaveJsonToFile(string filepath, MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var measurementInfoModel = MeasureCoreToMeasurementInfoModel(measureCore, deviceName, uniqueId);

            olxStorage.JsonStorage.SaveToFile(filepath, measurementInfoModel, true);
        }

        public OlmMeasurement OpenToOlmMeasurement(string jsonFilepath)
        {
            try
            {
                // The as casts give null when the loaded object is of another type, so a model
                // without a Measurement, or with a non-Olm measurement, ends in the final null
                // return.
                var measurementInfoModel = olxStorage.JsonStorage.LoadFromFile(jsonFilepath, typeof(MeasurementInfoModel)) as MeasurementInfoModel;
                if (measurementInfoModel?.Measurement != null)
                {
                    return measurementInfoModel.Measurement as OlmMeasurement;
                }
            }
            catch (JsonException)
            {
                // The file is read a second time as a bare measurement; a JsonException from this
                // second attempt is not caught here.
                return olxStorage.JsonStorage.LoadFromFile(jsonFilepath, typeof(OlmMeasurement)) as OlmMeasurement;
            }

            return null;
        }

        public string Convert(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var measurementInfoModel = MeasureCoreToMeasurementInfoModel(measureCore, deviceName, uniqueId);

            return olxStorage.JsonStorage.SaveToString(measurementInfoModel);
        }

        public string ConvertToBriefInfo(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var measurementInfoModel = MeasureCoreToBriefInfoModel(measureCore, deviceName, uniqueId);

            return olxStorage.JsonStorage.SaveToString(measurementInfoModel);
        }

        /// <summary>
        /// Both TestRecord and OlmMeasurement are read from measureCore, and the metadata always
        /// holds exactly the keys "sourceId" and "deviceName".
        /// </summary>
        private MeasurementInfoModel MeasureCoreToMeasurementInfoModel(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var opticalMeasurement = OlxConverter.ToOpticalMeasurement(measureCore.OlmMeasurement);

            return new MeasurementInfoModel()
            {
                Name = measureCore.TestRecord.Name,
                Brief = opticalMeasurement,
                Measurement = measureCore.OlmMeasurement,
                Metadata = new Dictionary<string, string>()
                {
                    {"sourceId" , measureCore.TestRecord.ResultId },
                    {"deviceName" , deviceName }
                },
                DeviceId = uniqueId
            };
        }

        /// <summary>
        /// Only the brief optical summary is filled in; the device name and id do not appear in
        /// this output.
        /// </summary>
        private BriefInfoModel MeasureCoreToBriefInfoModel(MeasureCore measureCore, string deviceName, string uniqueId)
        {
            var opticalMeasurement = OlxConverter.ToOpticalMeasurement(measureCore.OlmMeasurement);

            return new BriefInfoModel()
            {
                Brief = opticalMeasurement
            };
        }
    }
}
