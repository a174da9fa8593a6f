using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Debug
{
  /// <summary>
  /// One debug request; its native request data is released on Dispose.
  /// </summary>
  unsafe public class AsyncResult : System.IDisposable
  {
    internal void* myRequestData = null;

    public void Dispose()
    {
      if (myRequestData != (void*)0)
      {
        Module1.delete(myRequestData);
        myRequestData = (void*)0;
      }
    }
  }
}
