using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Debug
{
  unsafe public class DebugManagement : System.IDisposable
	{
    void* myInternal = null;

    public DebugManagement()
    {
    }

    /// <summary>
    /// Connects to the cluster of the given multicast address for debug requests.
    /// </summary>
    unsafe public ManagementErrorCode Start(System.Net.IPAddress theClusterAddress)
    {
      Common.IPAddress address = new Common.IPAddress((uint)CLRHelper.ToServerName(theClusterAddress));
      DebugManagementInternal* debug = (DebugManagementInternal*)Module1.@new((ulong)sizeof(DebugManagementInternal));
      TALDERIXAppManagementErrorCode error = Module1.DebugManagementInitialize(debug, &address);
      if (error != TALDERIXAppManagementErrorCode.None)
      {
        Module1.delete(debug);
        return CLRHelper.ToError(error);
      }
      myInternal = debug;
      return ManagementErrorCode.None;
    }

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    unsafe public void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }

    }

    unsafe public void ForgetRequest(AsyncResult theAsyncResult)
    {
      // Requires myInternal to be set, since it is read as a long; the native side drops the
      // request before the result object is disposed.
      if (theAsyncResult.myRequestData != (void*)0)
        NativeMethods.ForgetRequest(*(long*)myInternal, (Common.RequestData*)theAsyncResult.myRequestData);

      if (theAsyncResult is System.IDisposable)
        ((System.IDisposable)theAsyncResult).Dispose();
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Stop();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
