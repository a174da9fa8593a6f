// Stand-in for the native management client library (see README): the bootstrap service of every
// node, which reports the node and carries out node-level commands. Not part of the product.
using System;
using System.Runtime.InteropServices;
using Cluster.Simulation;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using ResetType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.BootstrapResetType;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// The discovery of one BootstrapManagement: its callback, interval and worker.
    /// </summary>
    sealed class Bootstrap
    {
      internal DiscoveryCallback myCallback;
      internal int myInterval;
      internal SimulatedWorker myWorker;
    }

    internal static TALDERIXApp_ManagementAPI.BootstrapManagementInternal* BootstrapCreate(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, DiscoveryCallback theCallback, int theInterval)
    {
      self->myTarget = GCHandle.ToIntPtr(GCHandle.Alloc(new Bootstrap { myCallback = theCallback, myInterval = theInterval }));
      return self;
    }

    /// <summary>
    /// From now on every node that answers is reported every interval.
    /// </summary>
    internal static ErrorCode BootstrapStart(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      Bootstrap bootstrap = Target<Bootstrap>(self->myTarget);
      bootstrap.myWorker = new SimulatedWorker(() => Discover(bootstrap.myCallback), bootstrap.myInterval);
      return ErrorCode.None;
    }

    internal static void BootstrapStop(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self)
    {
      Bootstrap bootstrap = Target<Bootstrap>(self->myTarget);
      if (bootstrap.myWorker != null)
        bootstrap.myWorker.Stop();
      GCHandle.FromIntPtr(self->myTarget).Free();
      self->myTarget = 0;
    }

    static void Discover(DiscoveryCallback theCallback)
    {
      if (theCallback == null)
        return;
      foreach (SimulatedNode node in SimulatedCluster.AllNodes)
      {
        if (!node.PoweredOn || DateTime.UtcNow < node.RestartEnd)
          continue;
        nint hostName = Marshal.StringToHGlobalAnsi(node.HostName);
        byte updateStatus = node.UpdateStatus;
        try
        {
          theCallback((int)node.ServerName, (int)node.PrivateServerName, (sbyte*)hostName, node.FirmwareVersion, node.ClusterAddress, node.Components, node.IsoVersion, node.ObjectStoreVersion, node.GatewayVersion, node.KernelVersion, node.ServiceIssues, updateStatus, ToMilliseconds(DateTime.UtcNow + node.ClockOffset), ToMilliseconds(node.StartTime), node.OsType);
        }
        finally
        {
          Marshal.FreeHGlobal(hostName);
        }
        if ((updateStatus & 0x80) != 0)
          EndUpdate(node);
      }
    }

    /// <summary>
    /// An update that a report has shown ends once its time is up: the node installs its package
    /// and restarts.
    /// </summary>
    static void EndUpdate(SimulatedNode theNode)
    {
      lock (theNode)
      {
        if (theNode.UpdateStatus == 0 || DateTime.UtcNow < theNode.UpdateEnd)
          return;
        theNode.UpdateStatus = 0;
        theNode.InstallPackage();
        theNode.StartTime = DateTime.UtcNow;
        theNode.Write("Firmware update finished");
        theNode.WriteOs("System", "Restarted after the firmware update");
      }
    }

    /// <summary>
    /// Milliseconds since midnight, 1 January 1970 UTC.
    /// </summary>
    internal static ulong ToMilliseconds(DateTime theTime)
    {
      return (ulong)(theTime - DateTime.UnixEpoch).TotalMilliseconds;
    }

    /// <summary>
    /// The update of the uploaded package runs for a while (bit 7 of the update status set), then
    /// ends at the next discovery, so discovery always shows it; without a package there is none.
    /// </summary>
    internal static ErrorCode BootstrapUpdateFirmware(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      return NodeCommand(0, theTargetServer, "update firmware", theNode =>
      {
        if (theNode.FirmwarePackage == null)
          return ErrorCode.NotFound;
        theNode.UpdateStatus = 0x81;
        // Nobody waits for the end of the update: discovery shows it.
        theNode.UpdateEnd = DateTime.UtcNow.AddMilliseconds(SimulatedRequest.Duration);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The target is a cluster's multicast address: every node of that cluster updates.
    /// </summary>
    internal static ErrorCode BootstrapUpdateFirmwareMulticast(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer)
    {
      SimulatedCluster cluster = SimulatedCluster.Find(theTargetServer);
      if (cluster == null)
        return ErrorCode.NotFound;
      foreach (SimulatedNode node in cluster.Nodes)
      {
        ErrorCode error = BootstrapUpdateFirmware(self, node.ServerName);
        if (error != ErrorCode.None)
          return error;
      }
      return ErrorCode.None;
    }

    internal static ErrorCode BootstrapEndRequest(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds)
    {
      return (ErrorCode)EndRequest(theCookie, theTimeoutMilliseconds);
    }

    internal static ErrorCode BootstrapResetNode(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer, ResetType theResetType)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      return NodeCommand(0, theTargetServer, "reset " + theResetType, theNode =>
      {
        switch (theResetType)
        {
          case ResetType.Reset:
          case ResetType.HardReset:
            theNode.StartTime = DateTime.UtcNow;
            theNode.WriteOs("System", "Restarted ({0})", theResetType);
            return ErrorCode.None;
          case ResetType.KillObjectStore:
            theNode.ObjectStoreState = TALDERIXApp_Common.NodeState.Offline;
            return ErrorCode.None;
          case ResetType.KillGateway:
            theNode.GatewayState = TALDERIXApp_Common.NodeState.Offline;
            return ErrorCode.None;
          case ResetType.KillBootstrap:
          case ResetType.RestartObjectStore:
          case ResetType.RestartGateway:
            return ErrorCode.None;
          default:
            return ErrorCode.InvalidArgument;
        }
      });
    }

    /// <summary>
    /// The node powers off: it is no longer discovered and answers nothing.
    /// </summary>
    internal static ErrorCode BootstrapShutdownNode(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      return NodeCommand(0, theTargetServer, "shutdown", theNode =>
      {
        theNode.ObjectStoreState = theNode.GatewayState = TALDERIXApp_Common.NodeState.Offline;
        theNode.PoweredOn = false;
        theNode.WriteOs("System", "Shut down");
        return ErrorCode.None;
      });
    }

    internal static ErrorCode BootstrapKillNode(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      return NodeCommand(0, theTargetServer, "kill", theNode =>
      {
        theNode.ObjectStoreState = theNode.GatewayState = TALDERIXApp_Common.NodeState.Offline;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The dump goes to the node's log, one row naming the state of each dumped part; the OS log
    /// gets a row for each dumped service the node runs.
    /// </summary>
    internal static ErrorCode BootstrapGenerateThreadDump(TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, uint theTargetServer, TALDERIXApp_BootstrapCommon.SoftwareComponent theComponent)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      return NodeCommand(0, theTargetServer, "thread dump " + theComponent, theNode =>
      {
        TALDERIXApp_BootstrapCommon.SoftwareComponent[] parts = Array.FindAll(new[] { TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore, TALDERIXApp_BootstrapCommon.SoftwareComponent.Gateway }, thePart => (theComponent & thePart) != 0);
        theNode.Write("Thread dump of {0}", string.Join(", ", Array.ConvertAll(parts, thePart => thePart + " (node state " + theNode.State(thePart) + ")")));
        foreach (TALDERIXApp_BootstrapCommon.SoftwareComponent component in parts)
        {
          if (theNode.Has(component))
            theNode.WriteOs("Dump", "{0} main thread running since {1:u}", component, theNode.StartTime);
        }
        return ErrorCode.None;
      });
    }
  }
}
