/*
 * Calls an action once a set number of taps arrive with no gap of a second or more between them. A
 * one-shot timer, restarted on every tap, clears the count when the gap runs out. A lock guards
 * the count and the timer between tap calls and timer callbacks.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Common
{
  using System;
  using System.Threading;
  using Ralsanex.TestFlow.Utility.Logging;

  public class TapsMonitor
  {
    private const int tapCountResetInterval = 1000; // milliseconds
    private readonly int numberOfTapsRequired;
    private readonly Action callback;
    private Timer timer;
    private int numberOfTaps;
    private object syncRoot = new object();

    public TapsMonitor(int numberOfTapsRequired, Action callback)
    {
      if (callback == null)
      {
        throw new ArgumentNullException("callback");
      }

      this.numberOfTapsRequired = numberOfTapsRequired;
      this.callback = callback;
    }

    public void Tapped()
    {
      lock (this.syncRoot)
      {
        if (this.timer == null)
        {
          this.timer = new Timer(ResetTapsTimer_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        this.numberOfTaps++;
        this.timer.Change(tapCountResetInterval, Timeout.Infinite);

        // With three required taps spaced 0.6 s apart, the third tap fires the callback, which
        // runs inside the lock on the tapping thread.
        if (this.numberOfTaps == this.numberOfTapsRequired)
        {
          this.numberOfTaps = 0;
          this.callback();
        }
      }
    }

    /// <summary>
    /// Disposes the timer so the next tap creates a new one.
    /// </summary>
    private void ResetTapsTimer_Elapsed(object state)
    {
      lock (this.syncRoot)
      {
        this.numberOfTaps = 0;
        this.timer.Dispose();
        this.timer = null;
      }
    }
  }
}
