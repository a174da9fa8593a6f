using System;
using System.Net;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Storage
{
  /// <summary>
  /// Owns one native cluster worker, created by StorageManagement.AddCluster and released through
  /// RemoveCluster or Dispose; Stop may run more than once.
  /// </summary>
  unsafe public class StorageCluster : System.IDisposable
  {
    ObjectStoreNodeStatusDelegate myServerStatusCallback = null;
    System.Net.IPAddress myClusterAddress;
    int myStatusInterval;
    ServerStatus myServerStatus;
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    public IPAddress ClusterAddress { get { return myClusterAddress; } }

    unsafe public ManagementErrorCode Abort(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Slots are 1-based for callers and 0-based natively: slot 1 is sent as 0, and slot 0 wraps
      // to 65535.
      int error = NativeMethods.StorageClusterAbort((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetClusterConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      // Waits up to the timeout for the request named by the cookie; all ...End methods here make
      // this same call.
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode DeleteLogEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RemoveDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.StorageClusterRemoveDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RemoveDiskEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode CheckDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theFixErrors, bool theFullSectorScan)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Each flag goes to the native layer as a byte, 1 for true and 0 for false.
      int error = NativeMethods.StorageClusterCheckDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (theFixErrors == true) ? (byte)1 : (byte)0, (theFullSectorScan == true) ? (byte)1 : (byte)0);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode IdentifyDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theState)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int state = (theState == true) ? 1 : 0;
      int error = NativeMethods.StorageClusterIdentifyDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (byte)state);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOffline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.StorageClusterTakeDiskOffline((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.StorageClusterTakeDiskOnline((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RetireDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.StorageClusterRetireDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RetireDiskEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnline(UInt32 theServerName)
    {
      int error = NativeMethods.StorageClusterTakeNodeOnline((StorageClusterInternal*)myInternal, theServerName);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Returns Pending with the cookie once the request is accepted; TakeNodeOnlineEnd waits for it.
    /// </summary>
    unsafe public ManagementErrorCode TakeNodeOnlineBegin(UInt32 theServerName, out UInt64 theCookie)
    {
      UInt64 cookie;
      int error = NativeMethods.StorageClusterTakeNodeOnlineBegin((StorageClusterInternal*)myInternal, theServerName, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.StorageClusterEndRequest((StorageClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    internal StorageCluster()
    {
      // The status object and its fixed-size arrays (256, 256, 256 and 16 entries) are allocated
      // once; OnServerStatus passes this same object on every update.
      myServerStatus = new ServerStatus();
      myServerStatus.Node = new NodeStatus();
      myServerStatus.DiskStorageServiceTime = new UInt32[256];
      myServerStatus.Replication = new ReplicationStatus();
      myServerStatus.ReplicationDirectoryScanning = new bool[256];
      myServerStatus.DiskStatus = new byte[256];
      myServerStatus.StorageOperations = new UInt64[16];
    }

    unsafe internal void Start(IPAddress theClusterAddress, ObjectStoreNodeStatusDelegate theServerStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myClusterAddress = theClusterAddress;
      myServerStatusCallback = theServerStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      // The worker calls OnServerStatus for every node of the cluster each interval.
      myInternal = NativeMethods.StorageClusterCreate((uint)CLRHelper.ToServerName(theClusterAddress), OnServerStatus, theStatusIntervalInMilliseconds);
    }

    unsafe internal void PrepareToStop()
    {
      // Only asks the worker to stop; the native object stays allocated until Stop.
      if (myInternal != (void*)0)
        NativeMethods.BackgroundWorkerPrepareToStop((Common.BackgroundWorker*)myInternal);
    }

    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        // The worker is stopped before its memory is deleted; the pointer is then cleared so a
        // repeat Stop does nothing.
        NativeMethods.BackgroundWorkerStop((Common.BackgroundWorker*)myInternal);

        NativeMethods.Delete(myInternal);

        myInternal = (void*)0;
      }
    }

    unsafe internal void OnServerStatus(uint theServerName, Common.ServerStatus* theStatus)
    {
      // No conversion is done without a callback. Every callback receives the same myServerStatus
      // instance, so a receiver that keeps it may see it change with later updates.
      if (myServerStatusCallback != null)
      {
        CLRHelper.ToServerStatus(theStatus, ref myServerStatus);
        long serverAddress = CLRHelper.ToIPAddress(theServerName);
        myServerStatusCallback(theServerName, serverAddress, myServerStatus);
      }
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

  unsafe public class StorageManagement : System.IDisposable
  {
    /// <summary>
    /// Copied into each cluster by AddCluster; until Start runs they are null and 0.
    /// </summary>
    ObjectStoreNodeStatusDelegate myServerStatusCallback = null;
    int myStatusInterval;
    void* myInternal = null;

    public StorageManagement()
    {

    }

    unsafe void Destroy() // destructor
    {
    }

    /// <summary>
    /// Only stores the callback and interval for clusters added afterwards; clusters already added
    /// keep the values they were given.
    /// </summary>
    unsafe public ManagementErrorCode Start(ObjectStoreNodeStatusDelegate theServerStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myServerStatusCallback = theServerStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      return ManagementErrorCode.None;
    }

    /// <summary>
    /// Does not stop any cluster; each must be removed with RemoveCluster.
    /// </summary>
    unsafe public void Stop()
    {
    }

    public StorageCluster AddCluster(IPAddress theClusterAddress)
    {
      // The cluster takes the callback and interval current at this moment, so Start should come
      // first.
      StorageCluster cluster = new StorageCluster();
      cluster.Start(theClusterAddress, myServerStatusCallback, myStatusInterval);
      return cluster;
    }

    public void PrepareRemoveCluster(StorageCluster theCluster)
    {
      // First half of a two-step removal: the worker is told to stop, and RemoveCluster later
      // stops and frees it.
      theCluster.PrepareToStop();
    }

    public void RemoveCluster(StorageCluster theCluster)
    {
      // Dispose calls Stop again, which does nothing because the pointer is already cleared.
      theCluster.Stop();
      if (theCluster != null)
        theCluster.Dispose();
    }

    protected virtual new void Dispose(bool theDisposing)
    {
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
