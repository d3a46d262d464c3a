/*
 * Internal contract for pages that can be disposed through a Dispose call.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Common
{
    internal interface IDisposePage
    {
        void Dispose();
    }
}
