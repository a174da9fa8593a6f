// Stand-in for the cluster's servers (see README): a request that a node carries out shortly
// after it is accepted. Not part of the product.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Cluster.Simulation
{
  internal sealed class SimulatedRequest
  {
    /// <summary>
    /// How long a node takes to carry out a request.
    /// </summary>
    internal const int Duration = 200;

    static readonly Dictionary<ulong, SimulatedRequest> ourRequests = new Dictionary<ulong, SimulatedRequest>();
    static ulong ourLastCookie;

    readonly ManualResetEventSlim myDone = new ManualResetEventSlim(false);
    int myError;

    /// <summary>
    /// Records the request and returns its cookie; theNode runs theWork (under its lock) after
    /// Duration milliseconds, and again after each Duration while theWork returns Pending (a
    /// request carried out in steps); its last result is what End returns.
    /// </summary>
    internal static ulong Begin(SimulatedNode theNode, Func<int> theWork)
    {
      SimulatedRequest request = new SimulatedRequest();
      ulong cookie;
      lock (ourRequests)
      {
        cookie = ++ourLastCookie;
        ourRequests[cookie] = request;
      }
      request.Run(theNode, theWork);
      return cookie;
    }

    void Run(SimulatedNode theNode, Func<int> theWork)
    {
      Task.Delay(Duration).ContinueWith(theTask =>
      {
        lock (theNode)
          myError = theWork();
        if (myError == (int)TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.Pending)
          Run(theNode, theWork);
        else
          myDone.Set();
      });
    }

    /// <summary>
    /// Waits up to theTimeout for the request: Pending while it runs, otherwise its result (the
    /// request is then forgotten); NotFound for a cookie that names none.
    /// </summary>
    internal static int End(ulong theCookie, uint theTimeout)
    {
      SimulatedRequest request;
      lock (ourRequests)
      {
        if (!ourRequests.TryGetValue(theCookie, out request))
          return (int)TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.NotFound;
      }
      if (!request.myDone.Wait(TimeSpan.FromMilliseconds(theTimeout)))
        return (int)TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.Pending;
      Forget(theCookie);
      return request.myError;
    }

    /// <summary>
    /// Drops the request; its work still runs, but nobody asks for the result.
    /// </summary>
    internal static void Forget(ulong theCookie)
    {
      lock (ourRequests)
        ourRequests.Remove(theCookie);
    }
  }
}
