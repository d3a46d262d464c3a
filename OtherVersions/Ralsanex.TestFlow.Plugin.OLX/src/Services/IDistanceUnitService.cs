/*
 * Holds the current distance unit, which can be set from a TestFlow handle and formatted as a
 * string.
 */
using Ralsanex.Kernos;
using Ralsanex.TestFlowMobile.SDK;

namespace Ralsanex.TestFlow.Plugin.OLX.Services
{
    public interface IDistanceUnitService
    {
        Unit CurrentUnit { get; set; }

        void SetCurrentUnitFromTfm(ITestFlowHandle handle);

        string GetFormattedUnit();
    }
}
