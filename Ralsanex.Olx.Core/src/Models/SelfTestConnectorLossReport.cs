using System;
using Ralsanex.Kernos;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// The report generated after an connector loss self test
    /// </summary>
    public class SelfTestConnectorLossReport
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelfTestConnectorLossReport"/> class.
        /// </summary>
        public SelfTestConnectorLossReport()
        {
            // NaN loss and a star rating of -1 mean nothing has been measured yet. The wavelength
            // defaults to 1550.
            Loss = (Loss)double.NaN;
            // The property is nullable, but the constructor starts it at -1 rather than null, so
            // check for both.
            StarRatingPercentage = -1;
            Wavelength = (Wavelength)1550.0;
            // Both messages start empty rather than null, so callers can read them without a null
            // check.
            ErrorMessage = String.Empty;
            DiagnosticMessage = String.Empty;


        }

        /// <summary>
        /// Gets or sets the measured loss.
        /// </summary>
        /// <value>
        /// The measured loss.
        /// </value>
        public Loss Loss { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether last test passed or failed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if last test passed; otherwise, <c>false</c>.
        /// </value>
        public MeasureState TestStatus { get; set; }

        /// <summary>
        /// Gets or sets the star rating percentage.
        /// </summary>
        /// <value>
        /// The star rating percentage.
        /// </value>
        public int? StarRatingPercentage { get; set; }

        /// <summary>
        /// Gets or sets the reflectance of the connection.
        /// </summary>
        /// <value>
        /// The reflectance of the connection.
        /// </value>
        public Reflectance Reflectance { get; set; }

        /// <summary>
        /// Gets or sets the wavelength.
        /// </summary>
        /// <value>
        /// The wavelength.
        /// </value>
        public Wavelength Wavelength { get; set; }

        /// <summary>
        /// Gets or sets the error message for a failed connector loss self test.
        /// </summary>
        /// <value>
        /// The error message for a failed connector loss self test.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the diagnostic message for a failed connector loss self test.
        /// </summary>
        /// <value>
        /// The diagnostic message for a failed connector loss self test.
        /// </value>
        public string DiagnosticMessage { get; set; }

        /// <summary>
        /// Gets or sets the locally saved report that was generated after the self test.
        /// </summary>
        /// <value>
        /// The saved report.
        /// </value>
        public byte[] SavedReport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether live fiber was detected during the connector loss self test.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [live fiber detected]; otherwise, <c>false</c>.
        /// </value>
        public bool LiveFiberDetected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether fail status.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [fail status]; otherwise, <c>false</c>.
        /// </value>
        public bool FailStatus { get; set; }
    }
}
