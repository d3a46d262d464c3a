/*
 * Holds the current distance unit, sets it from a TestFlow handle, and formats it as text.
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
