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

    unsafe public ManagementErrorCode GetClusterConfig(UInt32 theServerName, GatewayClusterConfig theConfig)
    {
      // The server writes the configuration it holds into theConfig.
      int error = NativeMethods.GatewayClusterGetClusterConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The server keeps the configuration; its status reports the ConfigVersion from then on.
    /// </summary>
    unsafe public ManagementErrorCode SetClusterConfig(UInt32 theServerName, GatewayClusterConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterSetClusterConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode GetServerConfig(UInt32 theServerName, GatewayServerConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterGetServerConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfig(UInt32 theServerName, GatewayServerConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterSetServerConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Returns Pending with the cookie once the request is accepted; SetServerConfigEnd waits for
    /// it.
    /// </summary>
    unsafe public ManagementErrorCode SetServerConfigBegin(UInt32 theServerName, GatewayServerConfig theConfig, out UInt64 theCookie)
    {
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterSetServerConfigBegin((GatewayClusterInternal*)myInternal, theServerName, theConfig, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Adds the disks in slots of the given type, in slot order; None adds every disk of the
    /// server, in a slot or not.
    /// </summary>
    unsafe public ManagementErrorCode GetDiskSlots(UInt32 theServerName, DiskSlotType theSlotType, System.Collections.Generic.List<DiskInfo> theDisks)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      System.Collections.Generic.List<Cluster.Simulation.SimulatedDisk> disks = new System.Collections.Generic.List<Cluster.Simulation.SimulatedDisk>();
      int error = NativeMethods.GatewayClusterGetDisks((GatewayClusterInternal*)myInternal, theServerName, slotType, disks);
      CLRHelper.ToDiskInfo(disks, theDisks);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Every disk the server holds; those in no slot have slot 0.
    /// </summary>
    public ManagementErrorCode GetUnusedDisks(UInt32 theServerName, System.Collections.Generic.List<DiskInfo> theDisks)
    {
      return GetDiskSlots(theServerName, DiskSlotType.None, theDisks);
    }

    /// <summary>
    /// Puts the disk of the given host, bus, target and LUN into the slot, emptied, with the given
    /// prefix range.
    /// </summary>
    unsafe public ManagementErrorCode InitializeDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterInitializeDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterInitializeDiskBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeDiskOfflineBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeDiskOnlineBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Only an online node is taken offline.
    /// </summary>
    unsafe public ManagementErrorCode TakeNodeOfflineBegin(UInt32 theServerName, bool theDrain, bool theForce, out UInt64 theCookie)
    {
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeNodeOfflineBegin((GatewayClusterInternal*)myInternal, theServerName, (theDrain == true) ? (byte)1 : (byte)0, (theForce == true) ? (byte)1 : (byte)0, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnlineBegin(UInt32 theServerName, out UInt64 theCookie)
    {
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeNodeOnlineBegin((GatewayClusterInternal*)myInternal, theServerName, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Deletes what the log of the given target and type holds from before theDate.
    /// </summary>
    unsafe public ManagementErrorCode DeleteLogBegin(UInt32 theServerName, LogTarget theLogTarget, LogType theLogType, DateTime theDate, out UInt64 theCookie)
    {
      // The native layer counts milliseconds since midnight, 1 January 1970 UTC.
      UInt64 time = (UInt64)(theDate.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterDeleteLogBegin((GatewayClusterInternal*)myInternal, theServerName, CLRHelper.ToLogTarget(theLogTarget), CLRHelper.ToLogType(theLogType), time, &cookie);
      theCookie = cookie;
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
