/*
 * Static helpers that copy data out of an IOpmMeasurement and its TestMetadata into the
 * serializable OPM data-structure types, and that map test verdicts. The methods share no state
 * and can be called in any order, since each one reads only its arguments. Wavelengths are matched
 * as nanometre strings: IsWavelengthPresent passes every stored wavelength through
 * WavelengthFormatter and compares the text with the caller's value.
 */
using System;
using Ralsanex.Opm.Core;

namespace Ralsanex.TestFlow.Plugin.Opm.OpmDataStructure
{
    internal class ConverterCommon
    {
        /// <summary>
        /// When JobInformation is null, the job, company, customer and comment fields keep the
        /// empty strings set by the Identification constructor. The two operator fields are copied
        /// either way.
        /// </summary>
        public static Identification CreateIdentification(IOpmMeasurement measurement)
        {
            Identification identification = new Identification();
            JobInformation info = measurement.TestMetadata.JobInformation;
            if (info != null)
            {
                identification.JobId = info.Id;
                identification.CompanyName = info.Company;
                identification.CustomerName = info.Customer;
                identification.Comment = info.Comment;
            }
            identification.OperatorA = measurement.TestMetadata.Operator;
            identification.OperatorB = measurement.TestMetadata.OperatorB;
            
            return identification;
        }

        /// <summary>
        /// Each custom field becomes one Identifier, in source order, so an empty CustomFields
        /// gives an empty collection. A null CustomFields makes the foreach throw
        /// NullReferenceException.
        /// </summary>
        public static IdentifierCollection CreateCustomIdentifier(IOpmMeasurement measurement)
        {
            IdentifierCollection customIdentifier = new IdentifierCollection();
            foreach (CustomID customId in measurement.TestMetadata.CustomFields)
            {
                Identifier identifier = new Identifier
                {
                    Level = customId.Level,
                    Name = customId.Name,
                    Value = customId.Value,
                };

                customIdentifier.Add(identifier);
            }

            return customIdentifier;
        }

        /// <summary>
        /// Only Pass and Fail map directly. Every other TestVerdict value falls to the default
        /// branch and becomes Verdict.Unknown.
        /// </summary>
        public static Verdict ConvertToVerdict(TestVerdict measureState)
        {
            switch (measureState)
            {
                case TestVerdict.Pass:
                    return Verdict.Pass;

                case TestVerdict.Fail:
                    return Verdict.Fail;

                default:
                    return Verdict.Unknown;
            }
        }

        /// <summary>
        /// Throws if TestMetadata.FiberInformation is null.
        /// </summary>
        public static FiberInformation CreateFiberInformation(IOpmMeasurement measurement)
        {

            return new FiberInformation
            {
                Id = measurement.TestMetadata.FiberInformation.Id,
                ConnectorId = measurement.TestMetadata.FiberInformation.ConnectorId,
                Location = measurement.TestMetadata.FiberInformation.Location,
                LocationB = measurement.TestMetadata.FiberInformation.LocationB,
                LocationDirection = measurement.TestMetadata.FiberInformation.LocationsDirection,
                Type = measurement.TestMetadata.FiberInformation.Type,
            };
        }

        public static UnitInformation CreateUnitInformation(Unit unitInfo)
        {

            return new UnitInformation
            {
                ModelName = unitInfo.ModelName,
                SerialNumber = unitInfo.SerialNumber,
                LastCalibrationDate = unitInfo.LastCalibrationDate,
            };
        }

        /// <summary>
        /// The check is text equality on formatted values, so wavelength must be in
        /// WavelengthFormatter's form: "1310" matches a stored 1.31e-6, but "1310.0" or "1310 nm"
        /// never does. An empty Measurements array returns false.
        /// </summary>
        public static bool IsWavelengthPresent(IOpmMeasurement measurement, string wavelength)
        {
            foreach (var item in measurement.Measurements)
            {
                if (WavelengthFormatter(item.Wavelength.Value.ToString()) == wavelength)
                {
                    return true;
                }
            }

            return false;
        }

        public static string WavelengthFormatter(string wavelengthValue)
        {
            string tempWavelengthValue = string.Empty;
            if (!string.IsNullOrEmpty(wavelengthValue))
            {
                // Converts metres back to nanometres: 1.31e-6 becomes "1310". The product is printed
                // with 15 significant digits so floating-point rounding residue is dropped.
                tempWavelengthValue = (Convert.ToDouble(wavelengthValue) * 1000000000).ToString("G15");
            }

            return tempWavelengthValue;
        }
    }
}
