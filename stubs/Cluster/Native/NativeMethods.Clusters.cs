// Stand-in for the native management client library (see README): the object-store and gateway
// clusters, their status workers and their disk and node commands. Not part of the product.
using System;
using System.Runtime.InteropServices;
using Cluster.Simulation;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using GatewayClusterInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.GatewayClusterInternal;
using NodeState = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.NodeState;
using SlotState = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotState;
using SlotType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common.DiskSlotType;
using Software = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent;
using StorageClusterInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.StorageClusterInternal;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    internal delegate void ServerStatusCallback(uint theServerName, TALDERIXApp_Common.ServerStatus* theStatus);

    internal delegate void GatewayStatusCallback(uint theServerName, TALDERIXApp_GatewayCommon.GatewayServerStatus* theStatus);

    /// <summary>
    /// Starts a worker that reports every object-store node of the cluster every interval.
    /// </summary>
    internal static StorageClusterInternal* StorageClusterCreate(uint theClusterAddress, ServerStatusCallback theCallback, int theInterval)
    {
      StorageClusterInternal* self = Create<StorageClusterInternal>(new SimulatedWorker(() =>
      {
        if (theCallback == null)
          return;
        foreach (SimulatedNode node in Members(theClusterAddress, Software.ObjectStore))
        {
          TALDERIXApp_Common.ServerStatus status;
          node.WriteStorageStatistics();
          status.myNode = GCHandle.ToIntPtr(GCHandle.Alloc(node));
          try
          {
            theCallback(node.ServerName, &status);
          }
          finally
          {
            GCHandle.FromIntPtr(status.myNode).Free();
          }
        }
      }, theInterval));
      self->myClusterAddress = theClusterAddress;
      return self;
    }

    /// <summary>
    /// Starts a worker that reports every gateway node of the cluster every interval.
    /// </summary>
    internal static GatewayClusterInternal* GatewayClusterCreate(uint theClusterAddress, GatewayStatusCallback theCallback, int theInterval)
    {
      GatewayClusterInternal* self = Create<GatewayClusterInternal>(new SimulatedWorker(() =>
      {
        if (theCallback == null)
          return;
        foreach (SimulatedNode node in Members(theClusterAddress, Software.Gateway))
        {
          TALDERIXApp_GatewayCommon.GatewayServerStatus status;
          node.WriteGatewayStatistics();
          status.myNode = GCHandle.ToIntPtr(GCHandle.Alloc(node));
          try
          {
            theCallback(node.ServerName, &status);
          }
          finally
          {
            GCHandle.FromIntPtr(status.myNode).Free();
          }
        }
      }, theInterval));
      self->myClusterAddress = theClusterAddress;
      return self;
    }

    /// <summary>
    /// The nodes of the cluster that run the component and answer.
    /// </summary>
    static System.Collections.Generic.List<SimulatedNode> Members(uint theClusterAddress, Software theComponent)
    {
      return SimulatedCluster.AllNodes.FindAll(theNode => theNode.ClusterAddress == theClusterAddress && theNode.PoweredOn && theNode.Has(theComponent));
    }

    internal static int StorageClusterEndRequest(StorageClusterInternal* self, ulong theCookie, uint theTimeoutMilliseconds, bool theForget)
    {
      return EndRequest(theCookie, theTimeoutMilliseconds);
    }

    internal static int GatewayClusterEndRequest(GatewayClusterInternal* self, ulong theCookie, uint theTimeoutMilliseconds, bool theForget)
    {
      return EndRequest(theCookie, theTimeoutMilliseconds);
    }

    /// <summary>
    /// Runs theWork on the disk in the given 0-based slot, under the node's lock.
    /// </summary>
    static int DiskCommand(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, string theCommand, Func<SimulatedDisk, ErrorCode> theWork)
    {
      return (int)NodeCommand(theClusterAddress, theServerName, theCommand + " " + theType + " disk " + theSlot, theNode =>
      {
        SimulatedDisk disk = theNode.FindDisk(theType, theSlot);
        if (disk == null)
          return ErrorCode.InvalidArgument;
        TALDERIXApp_Common.DiskState state = disk.State;
        ErrorCode error = theWork(disk);
        if (error == ErrorCode.None)
          theNode.Write("{0} disk {1}: slot {2}, disk {3}", theType, theSlot, disk.SlotState, disk.State);
        if (error == ErrorCode.None && disk.State != state)
          theNode.WriteDiskTraffic(theType, theSlot, disk);
        return error;
      });
    }

    /// <summary>
    /// Stops a check or initialisation that runs on the disk.
    /// </summary>
    static int Abort(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "abort", theDisk =>
      {
        if (theDisk.SlotState != SlotState.Checking && theDisk.SlotState != SlotState.Initializing)
          return ErrorCode.InvalidDiskState;
        theDisk.SlotState = SlotState.Online;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// Only a disk that is not online leaves its slot; it stays in the node as a new disk in no
    /// slot, to be initialised again.
    /// </summary>
    static int RemoveDisk(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "remove", theDisk =>
      {
        if (theDisk.SlotState == SlotState.Online || theDisk.SlotState == SlotState.Empty)
          return ErrorCode.InvalidDiskState;
        theDisk.Type = SlotType.None;
        theDisk.Slot = ushort.MaxValue;
        theDisk.SlotState = SlotState.New;
        theDisk.State = TALDERIXApp_Common.DiskState.None;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// A simulated disk reads back without error, so a check finds it healthy.
    /// </summary>
    static int CheckDisk(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, byte theFixErrors, byte theFullSectorScan)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "check (fix " + theFixErrors + ", full scan " + theFullSectorScan + ")", theDisk =>
      {
        if (theDisk.SlotState != SlotState.Online)
          return ErrorCode.InvalidDiskState;
        theDisk.Health = TALDERIXApp_Common.DiskHealth.Healthy;
        return ErrorCode.None;
      });
    }

    static int IdentifyDisk(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, byte theState)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "identify " + theState, theDisk =>
      {
        if (theDisk.SlotState == SlotState.Empty)
          return ErrorCode.InvalidDiskState;
        theDisk.Identify = theState != 0;
        return ErrorCode.None;
      });
    }

    static int TakeDiskOffline(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "take offline", theDisk =>
      {
        if (theDisk.SlotState != SlotState.Online)
          return ErrorCode.InvalidDiskState;
        theDisk.SlotState = SlotState.Offline;
        theDisk.State = TALDERIXApp_Common.DiskState.Offline;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// A retired disk stays offline.
    /// </summary>
    static int TakeDiskOnline(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "take online", theDisk =>
      {
        if (theDisk.SlotState != SlotState.Offline || theDisk.State == TALDERIXApp_Common.DiskState.Retired)
          return ErrorCode.InvalidDiskState;
        theDisk.SlotState = SlotState.Online;
        theDisk.State = TALDERIXApp_Common.DiskState.Online;
        return ErrorCode.None;
      });
    }

    static int RetireDisk(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot)
    {
      return DiskCommand(theClusterAddress, theServerName, theType, theSlot, "retire", theDisk =>
      {
        if (theDisk.SlotState == SlotState.Empty || theDisk.State == TALDERIXApp_Common.DiskState.Retired)
          return ErrorCode.InvalidDiskState;
        theDisk.SlotState = SlotState.Offline;
        theDisk.State = TALDERIXApp_Common.DiskState.Retired;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// A node's part that is online already stays so; any other is online at once.
    /// </summary>
    static int TakeNodeOnline(uint theClusterAddress, uint theServerName, Software thePart)
    {
      return (int)NodeCommand(theClusterAddress, theServerName, "take node online", theNode =>
      {
        theNode.State(thePart) = NodeState.Online;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The node's part is taking online until the request has run; then it is online.
    /// </summary>
    static int TakeNodeOnlineBegin(uint theClusterAddress, uint theServerName, Software thePart, ulong* theCookie)
    {
      ulong cookie = 0;
      int error = (int)NodeCommand(theClusterAddress, theServerName, "take node online", theNode =>
      {
        if (theNode.State(thePart) == NodeState.Online)
          return ErrorCode.InvalidNodeState;
        theNode.State(thePart) = NodeState.TakingOnline;
        cookie = SimulatedRequest.Begin(theNode, () =>
        {
          theNode.State(thePart) = NodeState.Online;
          theNode.Write("Node online");
          return (int)ErrorCode.None;
        });
        return ErrorCode.Pending;
      });
      *theCookie = cookie;
      return error;
    }

    internal static int StorageClusterAbort(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return Abort(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int StorageClusterRemoveDisk(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return RemoveDisk(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int StorageClusterCheckDisk(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, byte theFixErrors, byte theFullSectorScan)
    {
      return CheckDisk(self->myClusterAddress, theServerName, theType, theSlot, theFixErrors, theFullSectorScan);
    }

    internal static int StorageClusterIdentifyDisk(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, byte theState)
    {
      return IdentifyDisk(self->myClusterAddress, theServerName, theType, theSlot, theState);
    }

    internal static int StorageClusterTakeDiskOffline(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return TakeDiskOffline(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int StorageClusterTakeDiskOnline(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return TakeDiskOnline(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int StorageClusterRetireDisk(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return RetireDisk(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int StorageClusterTakeNodeOnline(StorageClusterInternal* self, uint theServerName)
    {
      return TakeNodeOnline(self->myClusterAddress, theServerName, Software.ObjectStore);
    }

    internal static int StorageClusterTakeNodeOnlineBegin(StorageClusterInternal* self, uint theServerName, ulong* theCookie)
    {
      return TakeNodeOnlineBegin(self->myClusterAddress, theServerName, Software.ObjectStore, theCookie);
    }

    internal static int GatewayClusterAbort(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return Abort(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int GatewayClusterRemoveDisk(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return RemoveDisk(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int GatewayClusterCheckDisk(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, byte theFixErrors, byte theFullSectorScan)
    {
      return CheckDisk(self->myClusterAddress, theServerName, theType, theSlot, theFixErrors, theFullSectorScan);
    }

    internal static int GatewayClusterIdentifyDisk(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, byte theState)
    {
      return IdentifyDisk(self->myClusterAddress, theServerName, theType, theSlot, theState);
    }

    internal static int GatewayClusterTakeDiskOffline(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return TakeDiskOffline(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int GatewayClusterTakeDiskOnline(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot)
    {
      return TakeDiskOnline(self->myClusterAddress, theServerName, theType, theSlot);
    }

    internal static int GatewayClusterTakeOnline(GatewayClusterInternal* self, uint theServerName)
    {
      return TakeNodeOnline(self->myClusterAddress, theServerName, Software.Gateway);
    }

    /// <summary>
    /// The first online gateway node of the cluster that answers, or 0.
    /// </summary>
    internal static uint GatewayClusterGetPreferedServerName(GatewayClusterInternal* self)
    {
      SimulatedNode node = Members(self->myClusterAddress, Software.Gateway).Find(theNode => theNode.GatewayState == NodeState.Online);
      return (node == null) ? 0 : node.ServerName;
    }
  }
}
