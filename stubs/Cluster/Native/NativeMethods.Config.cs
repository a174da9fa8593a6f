// Stand-in for the native management client library (see README): the configurations, disk slots,
// disk requests and node requests of the object-store and gateway clusters. Not part of the
// product.
using System;
using System.Collections.Generic;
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
    /// <summary>
    /// Runs theWork on the node under its lock without a line in its log, as the node answers a
    /// read.
    /// </summary>
    static int NodeRead(uint theClusterAddress, uint theServerName, Func<SimulatedNode, ErrorCode> theWork)
    {
      SimulatedNode node = FindNode(theClusterAddress, theServerName);
      if (node == null)
        return (int)((SimulatedCluster.FindNode(theServerName) == null) ? ErrorCode.NotFound : ErrorCode.NetworkFailed);
      lock (node)
        return (int)theWork(node);
    }

    /// <summary>
    /// Accepts a request on the node: theCheck runs now (None lets the request through), theWork
    /// shortly after; Pending with the cookie once accepted.
    /// </summary>
    static int Request(uint theClusterAddress, uint theServerName, string theCommand, Func<SimulatedNode, ErrorCode> theCheck, Func<int> theWork, ulong* theCookie)
    {
      ulong cookie = 0;
      int error = (int)NodeCommand(theClusterAddress, theServerName, theCommand + " requested", theNode =>
      {
        ErrorCode check = theCheck(theNode);
        if (check != ErrorCode.None)
          return check;
        cookie = SimulatedRequest.Begin(theNode, theWork);
        return ErrorCode.Pending;
      });
      *theCookie = cookie;
      return error;
    }

    static int GetConfig(uint theClusterAddress, uint theServerName, object theConfig)
    {
      return NodeRead(theClusterAddress, theServerName, theNode =>
      {
        theNode.GetConfig(theConfig);
        return ErrorCode.None;
      });
    }

    static int SetConfig(uint theClusterAddress, uint theServerName, object theConfig)
    {
      return (int)NodeCommand(theClusterAddress, theServerName, "set " + theConfig.GetType().Name, theNode =>
      {
        theNode.SetConfig(theConfig);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// Copies of the disks in slots of the given type, by slot; with None every disk of the node,
    /// in a slot or not. A copy holds the target, model and serial number that the disk reports,
    /// and its used bytes: the bytes of the objects the node holds, spread evenly over its online
    /// storage disks (the later ones take a byte more where they do not divide).
    /// </summary>
    static int GetDisks(uint theClusterAddress, uint theServerName, SlotType theType, List<SimulatedDisk> theDisks)
    {
      return NodeRead(theClusterAddress, theServerName, theNode =>
      {
        List<SimulatedDisk> disks = theNode.Disks.FindAll(theDisk => theType == SlotType.None || theDisk.Type == theType);
        disks.Sort((theFirst, theSecond) => theFirst.Slot.CompareTo(theSecond.Slot));
        List<SimulatedDisk> online = theNode.Disks.FindAll(theDisk => theDisk.Type == SlotType.Storage && theDisk.SlotState == SlotState.Online);
        SimulatedCluster cluster = SimulatedCluster.Find(theNode.ClusterAddress);
        ulong held = (cluster == null) ? 0 : cluster.HeldBytes(theNode.ServerName);
        foreach (SimulatedDisk disk in disks)
        {
          SimulatedDisk copy = disk.Copy();
          copy.Used = online.Contains(disk) ? (held + (ulong)online.IndexOf(disk)) / (ulong)online.Count : 0;
          copy.Target = theNode.Target(disk);
          copy.Model = string.Format("SIM-{0}G{1}", disk.Size / 1000000000, (disk.Type == SlotType.Cache) ? " SSD" : string.Empty);
          copy.Serial = theNode.HostName + "-" + copy.Target;
          theDisks.Add(copy);
        }
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The enclosure's name, slot count and host.
    /// </summary>
    static int GetEnclosure(uint theClusterAddress, uint theServerName, out string theName, out uint theNumberOfSlots, out byte theHost)
    {
      string name = null;
      uint slots = 0;
      int error = NodeRead(theClusterAddress, theServerName, theNode =>
      {
        name = theNode.EnclosureName;
        slots = (uint)theNode.Disks.Count;
        return ErrorCode.None;
      });
      theName = name;
      theNumberOfSlots = slots;
      theHost = SimulatedNode.EnclosureHost;
      return error;
    }

    /// <summary>
    /// Reads (theSet false) or sets the identify LEDs of the disks named by host, bus, target and
    /// LUN (four bytes each): bit n of theStatus is disk n.
    /// </summary>
    static int DiskIdentifyStatus(uint theClusterAddress, uint theServerName, byte* theDisks, int theCount, byte* theStatus, bool theSet)
    {
      Func<SimulatedNode, ErrorCode> work = theNode =>
      {
        for (int index = 0; index < theCount; index++)
        {
          SimulatedDisk disk = theNode.FindDisk(theDisks[4 * index], theDisks[4 * index + 1], theDisks[4 * index + 2], theDisks[4 * index + 3]);
          if (disk == null)
            return ErrorCode.InvalidArgument;
          if (theSet)
            disk.Identify = (theStatus[index / 8] & (1 << (index % 8))) != 0;
          else
            theStatus[index / 8] = (byte)(disk.Identify ? (theStatus[index / 8] | (1 << (index % 8))) : (theStatus[index / 8] & ~(1 << (index % 8))));
        }
        return ErrorCode.None;
      };
      if (theSet)
        return (int)NodeCommand(theClusterAddress, theServerName, "identify " + theCount + " disks", work);
      return NodeRead(theClusterAddress, theServerName, work);
    }

    /// <summary>
    /// The disk of the address may go into the slot: the slot holds no other disk and the disk is
    /// not online.
    /// </summary>
    static ErrorCode CheckInitialize(SimulatedNode theNode, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun)
    {
      SimulatedDisk disk = theNode.FindDisk(theHost, theBus, theTarget, theLun);
      SimulatedDisk slot = theNode.FindDisk(theType, theSlot);
      if (disk == null || theType == SlotType.None || (slot != null && slot != disk))
        return ErrorCode.InvalidArgument;
      if (disk.SlotState == SlotState.Online || disk.SlotState == SlotState.Initializing)
        return ErrorCode.InvalidDiskState;
      return ErrorCode.None;
    }

    /// <summary>
    /// The disk is emptied and goes online in the slot with the given prefixes.
    /// </summary>
    static void Initialize(SimulatedNode theNode, SlotType theType, ushort theSlot, ushort theTarget, byte thePrefixStart, byte thePrefixEnd)
    {
      SimulatedDisk disk = theNode.FindDisk(0, 0, theTarget, 0);
      disk.Type = theType;
      disk.Slot = theSlot;
      disk.SlotState = SlotState.Online;
      disk.State = TALDERIXApp_Common.DiskState.Online;
      disk.Health = TALDERIXApp_Common.DiskHealth.Healthy;
      disk.Identify = false;
      disk.PrefixStart = thePrefixStart;
      disk.PrefixEnd = thePrefixEnd;
      theNode.Write("{0} disk {1}: initialized from target {2}, prefixes {3}-{4}", theType, theSlot, theTarget, thePrefixStart, thePrefixEnd);
    }

    static int InitializeDisk(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      return (int)NodeCommand(theClusterAddress, theServerName, "initialize " + theType + " disk " + theSlot, theNode =>
      {
        ErrorCode error = CheckInitialize(theNode, theType, theSlot, theHost, theBus, theTarget, theLun);
        if (error == ErrorCode.None)
          Initialize(theNode, theType, theSlot, theTarget, thePrefixStart, thePrefixEnd);
        return error;
      });
    }

    /// <summary>
    /// The disk is initializing until the request has run.
    /// </summary>
    static int InitializeDiskBegin(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd, ulong* theCookie)
    {
      SimulatedNode node = null;
      return Request(theClusterAddress, theServerName, "initialize " + theType + " disk " + theSlot, theNode =>
      {
        ErrorCode error = CheckInitialize(theNode, theType, theSlot, theHost, theBus, theTarget, theLun);
        if (error == ErrorCode.None)
        {
          node = theNode;
          theNode.FindDisk(theHost, theBus, theTarget, theLun).SlotState = SlotState.Initializing;
        }
        return error;
      }, () =>
      {
        Initialize(node, theType, theSlot, theTarget, thePrefixStart, thePrefixEnd);
        return (int)ErrorCode.None;
      }, theCookie);
    }

    /// <summary>
    /// A disk command that the node carries out shortly after the disk is found.
    /// </summary>
    static int DiskRequest(uint theClusterAddress, uint theServerName, SlotType theType, ushort theSlot, string theCommand, Func<int> theWork, ulong* theCookie)
    {
      return Request(theClusterAddress, theServerName, theCommand + " " + theType + " disk " + theSlot, theNode =>
        (theNode.FindDisk(theType, theSlot) == null) ? ErrorCode.InvalidArgument : ErrorCode.None, theWork, theCookie);
    }

    /// <summary>
    /// How many of its copies a draining node moves in each step of its request.
    /// </summary>
    const int DrainStep = 100;

    /// <summary>
    /// Only a node's online part goes offline; it is taking offline until the request has run. A
    /// drain first moves the objects the node holds to the other online nodes of its cluster, a
    /// step at a time, while the status reports how many are left.
    /// </summary>
    static int TakeNodeOfflineBegin(uint theClusterAddress, uint theServerName, Software thePart, string theOptions, bool theDrain, ulong* theCookie)
    {
      SimulatedNode node = null;
      SimulatedCluster cluster = SimulatedCluster.Find(theClusterAddress);
      return Request(theClusterAddress, theServerName, "take node offline (" + theOptions + ")", theNode =>
      {
        if (theNode.State(thePart) != NodeState.Online)
          return ErrorCode.InvalidNodeState;
        node = theNode;
        theNode.State(thePart) = NodeState.TakingOffline;
        return ErrorCode.None;
      }, () =>
      {
        if (theDrain && cluster != null && cluster.Drain(node.ServerName, DrainStep) > 0)
          return (int)ErrorCode.Pending;
        node.State(thePart) = NodeState.Offline;
        node.Write("Node offline");
        return (int)ErrorCode.None;
      }, theCookie);
    }

    /// <summary>
    /// Drops the lines written before the given time (milliseconds since 1970, UTC) from the log
    /// of the target and type.
    /// </summary>
    static int DeleteLogBegin(uint theClusterAddress, uint theServerName, TALDERIXApp_Common.LogTarget theTarget, TALDERIXApp_Common.LogType theType, ulong theTime, ulong* theCookie)
    {
      string before = DateTime.UnixEpoch.AddMilliseconds(theTime).ToString("yyyy-MM-dd HH:mm:ss.fff");
      SimulatedNode node = null;
      return Request(theClusterAddress, theServerName, "delete " + theTarget + " " + theType + " log before " + before, theNode =>
      {
        if (theTarget == TALDERIXApp_Common.LogTarget.None || theType == TALDERIXApp_Common.LogType.None)
          return ErrorCode.InvalidArgument;
        node = theNode;
        return ErrorCode.None;
      }, () =>
      {
        int count = node.DeleteLog((TALDERIXApp_BootstrapCommon.LogTarget)theTarget, (TALDERIXApp_BootstrapCommon.LogType)theType, before);
        node.Write("{0} log lines deleted", count);
        return (int)ErrorCode.None;
      }, theCookie);
    }

    internal static int StorageClusterGetClusterConfig(StorageClusterInternal* self, uint theServerName, object theConfig)
    {
      return GetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int StorageClusterSetClusterConfig(StorageClusterInternal* self, uint theServerName, object theConfig)
    {
      return SetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int StorageClusterGetServerConfig(StorageClusterInternal* self, uint theServerName, object theConfig)
    {
      return GetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int StorageClusterSetServerConfig(StorageClusterInternal* self, uint theServerName, object theConfig)
    {
      return SetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int StorageClusterGetDisks(StorageClusterInternal* self, uint theServerName, SlotType theType, List<SimulatedDisk> theDisks)
    {
      return GetDisks(self->myClusterAddress, theServerName, theType, theDisks);
    }

    internal static int StorageClusterGetEnclosure(StorageClusterInternal* self, uint theServerName, out string theName, out uint theNumberOfSlots, out byte theHost)
    {
      return GetEnclosure(self->myClusterAddress, theServerName, out theName, out theNumberOfSlots, out theHost);
    }

    internal static int StorageClusterGetDiskIdentifyStatus(StorageClusterInternal* self, uint theServerName, byte* theDisks, int theCount, byte* theStatus)
    {
      return DiskIdentifyStatus(self->myClusterAddress, theServerName, theDisks, theCount, theStatus, false);
    }

    internal static int StorageClusterSetDiskIdentifyStatus(StorageClusterInternal* self, uint theServerName, byte* theDisks, int theCount, byte* theStatus)
    {
      return DiskIdentifyStatus(self->myClusterAddress, theServerName, theDisks, theCount, theStatus, true);
    }

    internal static int StorageClusterInitializeDisk(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      return InitializeDisk(self->myClusterAddress, theServerName, theType, theSlot, theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd);
    }

    internal static int StorageClusterInitializeDiskBegin(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd, ulong* theCookie)
    {
      return InitializeDiskBegin(self->myClusterAddress, theServerName, theType, theSlot, theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd, theCookie);
    }

    internal static int StorageClusterTakeDiskOfflineBegin(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "take offline", () => TakeDiskOffline(cluster, theServerName, theType, theSlot), theCookie);
    }

    internal static int StorageClusterTakeDiskOnlineBegin(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "take online", () => TakeDiskOnline(cluster, theServerName, theType, theSlot), theCookie);
    }

    internal static int StorageClusterRemoveDiskBegin(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "remove", () => RemoveDisk(cluster, theServerName, theType, theSlot), theCookie);
    }

    internal static int StorageClusterRetireDiskBegin(StorageClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "retire", () => RetireDisk(cluster, theServerName, theType, theSlot), theCookie);
    }

    /// <summary>
    /// The grace period is how long the cluster waits before it heals the node's data elsewhere.
    /// </summary>
    internal static int StorageClusterTakeNodeOfflineBegin(StorageClusterInternal* self, uint theServerName, TALDERIXApp_Common.TimeSpan* theGracePeriod, byte theDrain, byte theForce, ulong* theCookie)
    {
      return TakeNodeOfflineBegin(self->myClusterAddress, theServerName, Software.ObjectStore, "grace " + theGracePeriod->mySeconds + " s, drain " + theDrain + ", force " + theForce, theDrain != 0, theCookie);
    }

    internal static int StorageClusterDeleteLogBegin(StorageClusterInternal* self, uint theServerName, TALDERIXApp_Common.LogTarget theTarget, TALDERIXApp_Common.LogType theType, ulong theTime, ulong* theCookie)
    {
      return DeleteLogBegin(self->myClusterAddress, theServerName, theTarget, theType, theTime, theCookie);
    }

    internal static int GatewayClusterGetClusterConfig(GatewayClusterInternal* self, uint theServerName, object theConfig)
    {
      return GetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int GatewayClusterSetClusterConfig(GatewayClusterInternal* self, uint theServerName, object theConfig)
    {
      return SetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int GatewayClusterGetServerConfig(GatewayClusterInternal* self, uint theServerName, object theConfig)
    {
      return GetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int GatewayClusterSetServerConfig(GatewayClusterInternal* self, uint theServerName, object theConfig)
    {
      return SetConfig(self->myClusterAddress, theServerName, theConfig);
    }

    internal static int GatewayClusterSetServerConfigBegin(GatewayClusterInternal* self, uint theServerName, object theConfig, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return Request(cluster, theServerName, "set " + theConfig.GetType().Name, theNode => ErrorCode.None, () => SetConfig(cluster, theServerName, theConfig), theCookie);
    }

    internal static int GatewayClusterGetDisks(GatewayClusterInternal* self, uint theServerName, SlotType theType, List<SimulatedDisk> theDisks)
    {
      return GetDisks(self->myClusterAddress, theServerName, theType, theDisks);
    }

    internal static int GatewayClusterInitializeDisk(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      return InitializeDisk(self->myClusterAddress, theServerName, theType, theSlot, theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd);
    }

    internal static int GatewayClusterInitializeDiskBegin(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ushort theHost, ushort theBus, ushort theTarget, ushort theLun, byte thePrefixStart, byte thePrefixEnd, ulong* theCookie)
    {
      return InitializeDiskBegin(self->myClusterAddress, theServerName, theType, theSlot, theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd, theCookie);
    }

    internal static int GatewayClusterTakeDiskOfflineBegin(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "take offline", () => TakeDiskOffline(cluster, theServerName, theType, theSlot), theCookie);
    }

    internal static int GatewayClusterTakeDiskOnlineBegin(GatewayClusterInternal* self, uint theServerName, SlotType theType, ushort theSlot, ulong* theCookie)
    {
      uint cluster = self->myClusterAddress;
      return DiskRequest(cluster, theServerName, theType, theSlot, "take online", () => TakeDiskOnline(cluster, theServerName, theType, theSlot), theCookie);
    }

    /// <summary>
    /// A gateway drains its cache, and the simulated gateway keeps none: it holds no object to move.
    /// </summary>
    internal static int GatewayClusterTakeNodeOfflineBegin(GatewayClusterInternal* self, uint theServerName, byte theDrain, byte theForce, ulong* theCookie)
    {
      return TakeNodeOfflineBegin(self->myClusterAddress, theServerName, Software.Gateway, "drain " + theDrain + ", force " + theForce, false, theCookie);
    }

    internal static int GatewayClusterTakeNodeOnlineBegin(GatewayClusterInternal* self, uint theServerName, ulong* theCookie)
    {
      return TakeNodeOnlineBegin(self->myClusterAddress, theServerName, Software.Gateway, theCookie);
    }

    internal static int GatewayClusterDeleteLogBegin(GatewayClusterInternal* self, uint theServerName, TALDERIXApp_Common.LogTarget theTarget, TALDERIXApp_Common.LogType theType, ulong theTime, ulong* theCookie)
    {
      return DeleteLogBegin(self->myClusterAddress, theServerName, theTarget, theType, theTime, theCookie);
    }
  }
}
