/*
 * Steps of the manual result entry flow, with an additional None member.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Model
{
    public enum ManualResultSteps
    {
        ManualResult,
        Type,
        Wavelength,
        Verdict,
        None
    }
}
