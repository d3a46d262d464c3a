using System;
using Ralsanex.Olm;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    ///     General definition of a TestAcquisitionEvents.
    /// </summary>
    [Serializable]
    public class AcquisitionEventArgs : EventArgs
    {
        #region Members

        /// <summary>
        ///     The result of the measurement.
        /// </summary>
        private OlmMeasurement measurement;
        /// <summary>
        ///     Some information regarding the measurement.
        /// </summary>
        private OlmMeasurement debugMeasurement;
        /// <summary>
        ///     The progress of the acquisition.
        /// </summary>
        private AcquisitionProgress acquisitionProgress;

        #endregion // Members

        /// <summary>
        ///     Instantiate a TestAcquisitionEventArgs object
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="debugMeasurement"></param>
        /// <param name="acquisitionProgress"></param>
        public AcquisitionEventArgs(OlmMeasurement measurement, OlmMeasurement debugMeasurement, AcquisitionProgress acquisitionProgress)
        {
            // The arguments are stored unchecked, so any of them may be null and consumers should
            // test before use.
            this.measurement = measurement;
            this.debugMeasurement = debugMeasurement;
            this.acquisitionProgress = acquisitionProgress;
        }

        /// <summary>
        ///     The result of the measurement.
        /// </summary>
        public OlmMeasurement Measurement
        {
            get
            {
                return measurement;
            }
        }

        /// <summary>
        ///     Some information regarding the measurement.
        /// </summary>
        public OlmMeasurement DebugMeasurement
        {
            get
            {
                return debugMeasurement;
            }
        }

        /// <summary>
        ///     The progress of the acquisition.
        /// </summary>
        public AcquisitionProgress AcquisitionProgress
        {
            get
            {
                return acquisitionProgress;
            }
        }
    }
}
