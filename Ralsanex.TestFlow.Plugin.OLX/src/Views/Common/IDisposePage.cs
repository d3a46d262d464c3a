/*
 * Internal contract with a single Dispose method; it does not extend IDisposable.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Common
{
    internal interface IDisposePage
    {
        void Dispose();
    }
}
