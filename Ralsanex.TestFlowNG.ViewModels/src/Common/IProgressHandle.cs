/*
 * Progress indicator handle with a settable message, closed by Dispose or DisposeAndWait.
 */
using System;

namespace Ralsanex.TestFlowNG.ViewModels.Common
{
    public interface IProgressHandle : IDisposable
    {
        string Message { set; }
        void DisposeAndWait();
    }
}
