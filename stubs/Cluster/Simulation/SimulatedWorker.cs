// Stand-in for the native client's background workers (see README): a timer thread that calls
// back at the interval given. Not part of the product.
using System;
using System.Threading;

namespace Cluster.Simulation
{
  internal sealed class SimulatedWorker
  {
    readonly Action myWork;
    readonly int myInterval;
    Timer myTimer;
    volatile bool myStopping;

    /// <summary>
    /// Runs theWork every theInterval milliseconds, the first time at once; one run at a time.
    /// </summary>
    internal SimulatedWorker(Action theWork, int theInterval)
    {
      myWork = theWork;
      myInterval = Math.Max(theInterval, 1);
      lock (this)
        myTimer = new Timer(Run, null, 0, Timeout.Infinite);
    }

    void Run(object theState)
    {
      lock (this)
      {
        if (myStopping)
          return;
        myWork();
        if (!myStopping)
          myTimer.Change(myInterval, Timeout.Infinite);
      }
    }

    /// <summary>
    /// No further run starts; one already running ends on its own.
    /// </summary>
    internal void PrepareToStop()
    {
      myStopping = true;
    }

    /// <summary>
    /// Waits for a running call to end; no call follows.
    /// </summary>
    internal void Stop()
    {
      myStopping = true;
      lock (this)
      {
        if (myTimer != null)
        {
          myTimer.Dispose();
          myTimer = null;
        }
      }
    }
  }
}
