using System;
using Ralsanex.Opm.Core.Utilities;
using Newtonsoft.Json;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// OPM Measurement data (measurment results) communication
    /// and storage interface.
    /// 
    /// N.B. All changes should be backwards compatible to preserve
    /// integrety of data and maintain ability for different components
    /// to exchange OpmMeasurements.
    /// </summary>
    public interface IOpmMeasurement
    {
        /// <summary>
        /// specifies the OPM base schema to which this OPM file conforms
        /// -- this wll inform the App how to deserialise the OPM file
        /// </summary>
        string Schema { get; set; }

        /// <summary>
        /// Guid
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// test date and time (if DateTime is not Unspecified then
        /// a time-zone offset will also be saved)
        /// </summary>
        DateTime DateTime { get; set; }

        /// <summary>
        /// dBm or dB
        /// </summary>
        Unit Unit { get; set; }

        /// <summary>
        /// test verdict
        /// </summary>
        [JsonProperty("Status", NullValueHandling = NullValueHandling.Ignore)]
        TestVerdict Status { get; set; }

        /// <summary>
        /// measurement list
        /// </summary>
        Measurement[] Measurements { get; set; }

        /// <summary>
        /// specifies whether sample wavelength should match source wavelength
        /// </summary>
        bool AutoWavelength { get; set; }

        /// <summary>
        /// test metadata (e.g. test standard, serial numbers)
        /// </summary>
        [JsonProperty("TestMetadata", NullValueHandling = NullValueHandling.Ignore)]
        TestMetadata TestMetadata { get; set; }

        /// <summary>
        /// geo-position
        /// </summary>
        [JsonProperty("GeoPosition", NullValueHandling = NullValueHandling.Ignore)]
        GeoPosition GeoPosition { get; set; }

        /// <summary>
        /// non "show stopping" error conditions affecting the test results
        /// see ResultWarning
        /// </summary>
        [JsonProperty("Warnings", NullValueHandling = NullValueHandling.Ignore)]
        string[] Warnings { get; set; }

        /// <summary>
        /// test limit details
        /// </summary>
        [JsonProperty("MpoDetails", NullValueHandling = NullValueHandling.Ignore)]
        MpoDetail MpoDetails { get; set; }
    }
}
