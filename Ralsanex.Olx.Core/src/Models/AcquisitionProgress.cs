using System;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Marked serializable so progress can travel inside the serializable AcquisitionEventArgs.
    /// </summary>
    [Serializable]

    /// <summary>
    ///     General definition of a TestAcquisitionProgress
    /// </summary>
    public class AcquisitionProgress
    {
        /// <summary>
        ///     Instantiate an TestAcquisitionProgress object
        /// </summary>
        public AcquisitionProgress()
        {
        }

        /// <summary>
        ///     Total elapsed time since the start of the measurement.
        /// </summary>
        public TimeSpan AcquisitionTimeElapsed { get; set; }

        /// <summary>
        ///     Estimated time remaining for the measurement.
        /// </summary>
        public TimeSpan AcquisitionTimeRemaining { get; set; }

        /// <summary>
        ///     The currently measured wavelength.
        /// </summary>
        public Wavelength? CurrentWavelength { get; set; }

        /// <summary>
        ///     The start of the optimization range.
        /// </summary>
        public Distance? OptimizeRangeStart { get; set; }

        /// <summary>
        ///     The end of the optimization range.
        /// </summary>
        public Distance? OptimizeRangeEnd { get; set; }

        /// <summary>
        ///     Total elapsed time since to get to the optimize phase.
        /// </summary>
        public TimeSpan OptimizeTimeElapsed { get; set; }

        /// <summary>
        ///     Estimated time remaining to get to the optimize phase.
        /// </summary>
        public TimeSpan OptimizeTimeRemaining { get; set; }

        /// <summary>
        ///     Indicates the optimize phase was reached.
        /// </summary>
        public bool OptimizePhaseReached { get; set; }
    }
}
