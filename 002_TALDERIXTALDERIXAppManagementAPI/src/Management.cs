using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  unsafe public class Management : System.IDisposable
  {
    private void* myInternal = (void*)0;

    public Management()
    {
    }

    private void Destroy() // destructor
    {
      Stop();
    }

    /// <summary>
    /// Shutdown runs on every call, even when no native object is held, so each repeated Stop still
    /// reaches the native layer.
    /// </summary>
    unsafe public void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
      NativeMethods.Shutdown();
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
