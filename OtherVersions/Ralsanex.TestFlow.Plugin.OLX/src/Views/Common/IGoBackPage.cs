/*
 * Contract for pages that expose a GoBack action.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Common
{
    public interface IGoBackPage
    {
        void GoBack();
    }
}
