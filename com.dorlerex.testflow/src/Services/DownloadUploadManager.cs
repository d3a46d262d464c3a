/*
 * Allows downloads and uploads only while the synchronization service reports online mode, and
 * logs a debug line when it refuses.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Utility.Network;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
   class DownloadUploadManager 
   {
      public bool CanDownloadUploadProceed()
      {
         bool canProceed = SynchronizationService.Instance.Online;
         if (!canProceed)
            Log.LogDebug(this, $"Can not proceed download upload: TestFlowInOnlineMode: {SynchronizationService.Instance.Online}");
         return canProceed;
      }
   }
}
