using System;
using System.Net;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway
{
  /// <summary>
  /// Holds one native object for a GatewayCluster, which stops and disposes it in its own Stop.
  /// </summary>
  unsafe public class PolicyManagement : System.IDisposable
  {
    GatewayCluster myCluster;
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    internal PolicyManagement()
    {
    }

    unsafe internal void Start(GatewayCluster theCluster)
    {
      myCluster = theCluster;
      myInternal = NativeMethods.PolicyManagementCreate((uint)CLRHelper.ToServerName(theCluster.ClusterAddress));
    }

    /// <summary>
    /// The pointer is cleared after deleting, so a second Stop, as reached through Dispose, does
    /// nothing.
    /// </summary>
    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Destroy();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }

  unsafe public class DomainManagement : System.IDisposable
  {
    GatewayCluster myCluster;
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    public ManagementErrorCode GetISCSITarget(System.Guid theTargetId, out GatewayISCSITargetDetailed theTarget)
    {
      theTarget = null;
      return ManagementErrorCode.None;
    }

    internal DomainManagement()
    {
    }

    unsafe internal void Start(GatewayCluster theCluster)
    {
      myCluster = theCluster;
      myInternal = NativeMethods.DomainManagementCreate((uint)CLRHelper.ToServerName(theCluster.ClusterAddress));
    }

    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Destroy();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Owns a native cluster worker plus lazily created policy and domain managers; Stop releases all
  /// of them and may run more than once.
  /// </summary>
  unsafe public class GatewayCluster : System.IDisposable
  {
    GatewayStatusDelegate myStatusCallback = null;
    System.Net.IPAddress myClusterAddress;
    int myStatusInterval;
    GatewayServerStatus myStatus;
    PolicyManagement myPolicyManagement;
    DomainManagement myDomainManagement;
    /// <summary>
    /// Non-null only while the native worker exists; Stop resets it so later calls skip the native
    /// release.
    /// </summary>
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    public IPAddress ClusterAddress { get { return myClusterAddress; } }

    /// <summary>
    /// The result is the same 32-bit server name that the disk and node methods take.
    /// </summary>
    unsafe public UInt32 GetPreferedServerName()
    {
      return NativeMethods.GatewayClusterGetPreferedServerName((GatewayClusterInternal*)myInternal);
    }

    /// <summary>
    /// Created and started on first use, then reused until Stop clears it; the next call after that
    /// builds a new one.
    /// </summary>
    public PolicyManagement GetPolicyManagement()
    {
      if (myPolicyManagement == null)
      {
        myPolicyManagement = new PolicyManagement();
        myPolicyManagement.Start(this);
      }
      return myPolicyManagement;
    }

    public DomainManagement GetDomainManagement()
    {
      if (myDomainManagement == null)
      {
        myDomainManagement = new DomainManagement();
        myDomainManagement.Start(this);
      }
      return myDomainManagement;
    }

    unsafe public ManagementErrorCode SetClusterConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      // Waits up to the timeout for the request identified by the cookie; every ...End method in
      // this class makes this same call.
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeOnline(UInt32 theServerName)
    {
      int error = NativeMethods.GatewayClusterTakeOnline((GatewayClusterInternal*)myInternal, theServerName);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode DeleteLogEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode Abort(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Callers number slots from 1 and the native layer from 0, so slot 3 is sent as 2; slot 0
      // wraps to 65535 in the cast.
      int error = NativeMethods.GatewayClusterAbort((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode IdentifyDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theState)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // The native layer takes flags as bytes: 1 for true, 0 for false.
      int state = (theState == true) ? 1 : 0;
      int error = NativeMethods.GatewayClusterIdentifyDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (byte)state);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RemoveDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterRemoveDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode CheckDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theFixErrors, bool theFullSectorScan)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterCheckDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (theFixErrors == true) ? (byte)1 : (byte)0, (theFullSectorScan == true) ? (byte)1 : (byte)0);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOffline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterTakeDiskOffline((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterTakeDiskOnline((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    internal GatewayCluster()
    {
      // Built once here; OnStatus passes this same object, by reference, on every update.
      myStatus = new GatewayServerStatus();
      myStatus.Node = new NodeStatus();
      myStatus.CacheStatistics = new GatewayCacheStatistics();
      myDomainManagement = null;
      myPolicyManagement = null;
    }

    unsafe internal void Start(IPAddress theClusterAddress, GatewayStatusDelegate theStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myClusterAddress = theClusterAddress;
      myStatusCallback = theStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      // The worker calls OnStatus for every node of the cluster each interval.
      myInternal = NativeMethods.GatewayClusterCreate((uint)CLRHelper.ToServerName(theClusterAddress), OnStatus, theStatusIntervalInMilliseconds);
    }

    unsafe internal void PrepareToStop()
    {
      // Only signals the worker to stop; nothing is freed until Stop.
      if (myInternal != (void*)0)
        NativeMethods.BackgroundWorkerPrepareToStop((Common.BackgroundWorker*)myInternal);
    }

    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        // The worker is stopped first so it is no longer running when its memory is deleted.
        NativeMethods.BackgroundWorkerStop((Common.BackgroundWorker*)myInternal);

        NativeMethods.Delete(myInternal);

        myInternal = (void*)0;
      }

      if (myPolicyManagement != null)
      {
        // Stop followed by Dispose is harmless: Dispose reaches Stop again through Destroy, which
        // finds the pointer already cleared.
        myPolicyManagement.Stop();
        if (myPolicyManagement is System.IDisposable)
          ((System.IDisposable)myPolicyManagement).Dispose();
        myPolicyManagement = null;
      }

      if (myDomainManagement != null)
      {
        myDomainManagement.Stop();
        if (myDomainManagement is System.IDisposable)
          ((System.IDisposable)myDomainManagement).Dispose();
        myDomainManagement = null;
      }
    }

    unsafe internal void OnStatus(uint theServerName, GatewayCommon.GatewayServerStatus* theStatus)
    {
      // No conversion happens without a callback. Every callback receives the same myStatus
      // instance, so a receiver that keeps it may see it change with later updates.
      if (myStatusCallback != null)
      {
        CLRHelper.ToServerStatus(theStatus, ref myStatus);
        long serverAddress = CLRHelper.ToIPAddress(theServerName);
        myStatusCallback(theServerName, serverAddress, myStatus);
      }
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      // Only the disposing path releases anything; Dispose(false) does nothing.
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
