using Ralsanex.Kernos;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    /// <summary>
    /// The unit chosen for showing power values, and its display label.
    /// </summary>
    public interface IDisplayPowerUnitService
    {
        /// <summary>
        /// Gets or sets the current power unit.
        /// </summary>
        /// <value>
        /// The current power unit.
        /// </value>
        Unit CurrentPowerUnit { get; set; }

        /// <summary>
        /// Gets the formatted power unit.
        /// </summary>
        /// <returns></returns>
        string GetFormattedPowerUnit();
    }
}
