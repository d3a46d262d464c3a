/*
 * A disposable view model that is given its owner view and a synchronization context, and can run
 * actions on the UI thread.
 */
using System;

namespace Ralsanex.Olx.Core
{
    public interface IViewModel : IDisposable
    {
        IView OwnerView { set; }
        System.Threading.SynchronizationContext SynchronizationContext { set; }

        void RunActionOnUIThread(System.Threading.SendOrPostCallback action);
    }
}
