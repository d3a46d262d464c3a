/*
 * Public contract for a page that exposes a single parameterless GoBack method.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Common
{
    public interface IGoBackPage
    {
        void GoBack();
    }
}
