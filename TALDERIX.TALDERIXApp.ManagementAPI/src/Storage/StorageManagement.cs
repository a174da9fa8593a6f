/*
 * Wraps a native storage cluster object. StorageManagement keeps a status callback and interval,
 * and each StorageCluster that AddCluster creates passes them to the native create call. After
 * that the native worker reports every node through OnServerStatus. StorageCluster turns public
 * disk, node, configuration and log arguments into native ones, and native error codes back into
 * ManagementErrorCode. Slots go down one lower than the caller gives them, and long operations
 * come as a Begin call that gives a cookie and an End call that waits on it. PrepareRemoveCluster
 * may come before RemoveCluster, which stops the worker and frees the native object.
 */
using System;
using System.Net;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Storage
{
  /// <summary>
  /// One storage cluster, reached by its multicast address. StorageManagement.AddCluster creates
  /// and starts it.
  /// </summary>
  unsafe public class StorageCluster : System.IDisposable
  {
    /// <summary>
    /// OnServerStatus does nothing while this is null.
    /// </summary>
    ObjectStoreNodeStatusDelegate myServerStatusCallback = null;
    System.Net.IPAddress myClusterAddress;
    int myStatusInterval;
    /// <summary>
    /// The single status object that OnServerStatus fills and hands to the callback for every node.
    /// </summary>
    ServerStatus myServerStatus;
    /// <summary>
    /// Native cluster object, which PrepareToStop and Stop also treat as a background worker. It is
    /// null before Start and after Stop.
    /// </summary>
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    public IPAddress ClusterAddress { get { return myClusterAddress; } }

    unsafe public ManagementErrorCode Abort(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Slots count from 1 for the caller and from 0 in the native layer, so slot 3 goes down as
      // 2. Slot 0 wraps to 65535 in this cast unless overflow checking is on.
      int error = NativeMethods.StorageClusterAbort((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetClusterConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      // Every End method here makes this same native EndRequest call, waiting up to
      // theTimeoutMilliseconds for the request that theCookie names. So only the cookie decides
      // what is waited for.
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
      // Both options go down as bytes, 1 for true and 0 for false, next to the slot lowered by
      // one.
      int error = NativeMethods.StorageClusterCheckDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (theFixErrors == true) ? (byte)1 : (byte)0, (theFullSectorScan == true) ? (byte)1 : (byte)0);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode IdentifyDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theState)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int state = (theState == true) ? 1 : 0;
      // The native call takes the state as a byte: true becomes 1 and false becomes 0.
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
      // Retiring uses the same slot conversion as the other disk calls; RetireDiskBegin and
      // RetireDiskEnd split it into a request and a wait.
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
      // Brings the node online in a single call; TakeNodeOnlineBegin and TakeNodeOnlineEnd split
      // the same step into a request and a wait.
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

    unsafe public ManagementErrorCode GetClusterConfig(UInt32 theServerName, ObjectStoreClusterConfig theConfig)
    {
      // The server writes the configuration it holds into theConfig.
      int error = NativeMethods.StorageClusterGetClusterConfig((StorageClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The server keeps the configuration; its status reports the ClusterConfigVersion from then
    /// on.
    /// </summary>
    unsafe public ManagementErrorCode SetClusterConfig(UInt32 theServerName, ObjectStoreClusterConfig theConfig)
    {
      int error = NativeMethods.StorageClusterSetClusterConfig((StorageClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode GetServerConfig(UInt32 theServerName, ObjectStoreServerConfig theConfig)
    {
      // The server writes its own configuration into theConfig, as in GetClusterConfig.
      int error = NativeMethods.StorageClusterGetServerConfig((StorageClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfig(UInt32 theServerName, ObjectStoreServerConfig theConfig)
    {
      int error = NativeMethods.StorageClusterSetServerConfig((StorageClusterInternal*)myInternal, theServerName, theConfig);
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
      int error = NativeMethods.StorageClusterGetDisks((StorageClusterInternal*)myInternal, theServerName, slotType, disks);
      // ToDiskInfo converts the native disks and adds them to theDisks. It runs even when the call
      // failed, adding whatever came back.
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

    unsafe public ManagementErrorCode GetDiskEnclosures(UInt32 theServerName, System.Collections.Generic.List<EnclosureInfo> theEnclosures)
    {
      string name;
      uint numberOfSlots;
      byte host;
      // The native call describes at most one enclosure through its out parameters.
      int error = NativeMethods.StorageClusterGetEnclosure((StorageClusterInternal*)myInternal, theServerName, out name, out numberOfSlots, out host);
      // So theEnclosures grows by one entry on success and is left alone on failure.
      if (error == 0)
      {
        EnclosureInfo enclosure = new EnclosureInfo();
        enclosure.Name = name;
        enclosure.NumberOfSlots = numberOfSlots;
        enclosure.Host = host;
        theEnclosures.Add(enclosure);
      }
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The native layer takes each disk as four bytes: host, bus, target and LUN.
    /// </summary>
    unsafe static void ToDiskAddresses(System.Collections.Generic.List<DiskHBTL> theDisks, byte* theAddresses)
    {
      // Disk i fills bytes 4i to 4i + 3, so the third disk (index 2) goes to bytes 8, 9, 10 and
      // 11. The target must hold four bytes for each disk.
      for (int index = 0; index < theDisks.Count; index++)
      {
        theAddresses[4 * index] = theDisks[index].DiskHost;
        theAddresses[4 * index + 1] = theDisks[index].DiskBus;
        theAddresses[4 * index + 2] = theDisks[index].DiskTarget;
        theAddresses[4 * index + 3] = theDisks[index].DiskLun;
      }
    }

    /// <summary>
    /// Bit n of theStatus (byte n / 8, bit n % 8) is the identify LED of disk n of the list.
    /// </summary>
    unsafe public ManagementErrorCode GetDiskIdentifyStatus(UInt32 theServerName, System.Collections.Generic.List<DiskHBTL> theDisks, byte[] theStatus)
    {
      // The addresses live on the stack for this call only, four bytes per disk, and an empty list
      // gives a zero-length block.
      byte* disks = stackalloc byte[4 * theDisks.Count];
      ToDiskAddresses(theDisks, disks);
      // theStatus is pinned so the native call can work through a pointer. By the bit layout above
      // it needs at least (count + 7) / 8 bytes: for example 2 bytes for 10 disks, where disk 9 is
      // byte 1, bit 1. An empty or null array pins as a null pointer.
      fixed (byte* status = theStatus)
      {
        int error = NativeMethods.StorageClusterGetDiskIdentifyStatus((StorageClusterInternal*)myInternal, theServerName, disks, theDisks.Count, status);
        return CLRHelper.ToError(error);
      }
    }

    unsafe public ManagementErrorCode SetDiskIdentifyStatus(UInt32 theServerName, System.Collections.Generic.List<DiskHBTL> theDisks, byte[] theStatus)
    {
      // Builds the same four-byte address block as GetDiskIdentifyStatus, and theStatus is pinned
      // and passed next to it with the disk count.
      byte* disks = stackalloc byte[4 * theDisks.Count];
      ToDiskAddresses(theDisks, disks);
      fixed (byte* status = theStatus)
      {
        int error = NativeMethods.StorageClusterSetDiskIdentifyStatus((StorageClusterInternal*)myInternal, theServerName, disks, theDisks.Count, status);
        return CLRHelper.ToError(error);
      }
    }

    /// <summary>
    /// Puts the disk of the given host, bus, target and LUN into the slot, emptied, with the given
    /// prefix range.
    /// </summary>
    unsafe public ManagementErrorCode InitializeDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Host, bus, target, LUN and the prefix range go through unchanged; only the slot is lowered
      // by one.
      int error = NativeMethods.StorageClusterInitializeDisk((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      // InitializeDiskEnd waits on the cookie written here.
      int error = NativeMethods.StorageClusterInitializeDiskBegin((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.StorageClusterTakeDiskOfflineBegin((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.StorageClusterTakeDiskOnlineBegin((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RemoveDiskBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      // RemoveDiskEnd waits on this cookie, and the slot is lowered by one as elsewhere.
      int error = NativeMethods.StorageClusterRemoveDiskBegin((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RetireDiskBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      // RetireDiskEnd waits on this cookie.
      int error = NativeMethods.StorageClusterRetireDiskBegin((StorageClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Only an online node is taken offline. The grace period is how long the cluster waits
    /// before it heals the node's data on other nodes; it is sent in whole seconds.
    /// </summary>
    unsafe public ManagementErrorCode TakeNodeOfflineBegin(UInt32 theServerName, TimeSpan theGracePeriod, bool theDrain, bool theForce, out UInt64 theCookie)
    {
      Common.TimeSpan gracePeriod;
      UInt64 cookie;
      // ToTimeSpan fills the native gracePeriod through its address and its result is passed on.
      // Drain and force go down as bytes, and TakeNodeOfflineEnd waits on the cookie.
      int error = NativeMethods.StorageClusterTakeNodeOfflineBegin((StorageClusterInternal*)myInternal, theServerName, CLRHelper.ToTimeSpan(&gracePeriod, theGracePeriod), (theDrain == true) ? (byte)1 : (byte)0, (theForce == true) ? (byte)1 : (byte)0, &cookie);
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
      // ToUniversalTime treats a DateTime of Unspecified kind as local time. The cast drops
      // fractions of a millisecond, so 1000.5 ms after the epoch is sent as 1000.
      int error = NativeMethods.StorageClusterDeleteLogBegin((StorageClusterInternal*)myInternal, theServerName, CLRHelper.ToLogTarget(theLogTarget), CLRHelper.ToLogType(theLogType), time, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    internal StorageCluster()
    {
      // The status object and its arrays are made before Start, with lengths of 256, 256, 256 and
      // 16. The callback therefore always receives these arrays unless the conversion replaces
      // them.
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
      // Start has to come before any other call, because each of them passes myInternal to the
      // native layer. The address is kept for ClusterAddress.
      myClusterAddress = theClusterAddress;
      myServerStatusCallback = theServerStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      // The worker calls OnServerStatus for every node of the cluster each interval.
      myInternal = NativeMethods.StorageClusterCreate((uint)CLRHelper.ToServerName(theClusterAddress), OnServerStatus, theStatusIntervalInMilliseconds);
    }

    /// <summary>
    /// Asks the background worker to begin stopping ahead of Stop, as
    /// StorageManagement.PrepareRemoveCluster does. A cluster not started, or already stopped, is
    /// skipped.
    /// </summary>
    unsafe internal void PrepareToStop()
    {
      if (myInternal != (void*)0)
        NativeMethods.BackgroundWorkerPrepareToStop((Common.BackgroundWorker*)myInternal);
    }

    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        // The worker is stopped before the native object is deleted, so status reports end before
        // the object they come from is freed. The null check makes a second Stop, such as the one
        // Dispose makes, do nothing.
        NativeMethods.BackgroundWorkerStop((Common.BackgroundWorker*)myInternal);

        NativeMethods.Delete(myInternal);

        myInternal = (void*)0;
      }
    }

    /// <summary>
    /// Called by the native worker with each node's status. The status is converted into
    /// myServerStatus, and the server name into an address, before the callback runs. Because one
    /// object serves every report, a callback that keeps it sees it change at the next report
    /// unless ToServerStatus replaces it.
    /// </summary>
    unsafe internal void OnServerStatus(uint theServerName, Common.ServerStatus* theStatus)
    {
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

  /// <summary>
  /// Creates storage clusters that share one callback and interval. It holds no native object, so
  /// Start only stores those values and Stop and Dispose do nothing.
  /// </summary>
  unsafe public class StorageManagement : System.IDisposable
  {
    ObjectStoreNodeStatusDelegate myServerStatusCallback = null;
    int myStatusInterval;
    void* myInternal = null;

    public StorageManagement()
    {

    }

    unsafe void Destroy() // destructor
    {
    }

    unsafe public ManagementErrorCode Start(ObjectStoreNodeStatusDelegate theServerStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myServerStatusCallback = theServerStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      return ManagementErrorCode.None;
    }

    unsafe public void Stop()
    {
    }

    /// <summary>
    /// Before Start the callback is null, and a cluster added then drops every status report in
    /// OnServerStatus.
    /// </summary>
    public StorageCluster AddCluster(IPAddress theClusterAddress)
    {
      StorageCluster cluster = new StorageCluster();
      cluster.Start(theClusterAddress, myServerStatusCallback, myStatusInterval);
      return cluster;
    }

    public void PrepareRemoveCluster(StorageCluster theCluster)
    {
      // Only asks the cluster's worker to begin stopping; RemoveCluster still has to follow to
      // stop the worker and free the native object.
      theCluster.PrepareToStop();
    }

    public void RemoveCluster(StorageCluster theCluster)
    {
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
