using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Debug
{
  unsafe public class DebugManagement : System.IDisposable
	{
    void* myInternal = null;

    public DebugManagement()
    {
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
