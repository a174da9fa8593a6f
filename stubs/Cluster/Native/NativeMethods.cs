// Stand-in for the native management client library (see README): its life-cycle, workers,
// bootstrap service and requests, carried out on the simulated cluster. Not part of the product.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Cluster.Simulation;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    internal delegate void DiscoveryCallback(int theServerName, int thePrivateServerName, sbyte* theHostName, ulong theBootstrapFirmwareVersion, uint theConfiguredMulticastName, TALDERIXApp_BootstrapCommon.SoftwareComponent theInstalledComponents, ulong theISOVersion, ulong theObjectStoreVersion, ulong theGatewayVersion, ulong theKernelVersion, uint theServiceStatus, byte theUpdateStatus, ulong theNodeTime, ulong theStartTime, TALDERIXApp_BootstrapCommon.OsType theOsType);

    /// <summary>
    /// A native object: its first slot holds a GCHandle (or 0), freed with the memory.
    /// </summary>
    internal static void Delete(void* theObject)
    {
      if (theObject == null)
        return;
      if (*(nint*)theObject != 0)
        GCHandle.FromIntPtr(*(nint*)theObject).Free();
      NativeMemory.Free(theObject);
    }

    /// <summary>
    /// The simulated library holds nothing process-wide that needs closing.
    /// </summary>
    internal static void Shutdown()
    {
    }

    internal static T Target<T>(nint theHandle) where T : class
    {
      return (theHandle == 0) ? null : (T)GCHandle.FromIntPtr(theHandle).Target;
    }

    /// <summary>
    /// A new native object of type T whose first slot holds a GCHandle of theTarget.
    /// </summary>
    internal static T* Create<T>(object theTarget) where T : unmanaged
    {
      T* self = (T*)NativeMemory.AllocZeroed((nuint)sizeof(T));
      *(nint*)self = GCHandle.ToIntPtr(GCHandle.Alloc(theTarget));
      return self;
    }

    internal static void BackgroundWorkerPrepareToStop(TALDERIXApp_Common.BackgroundWorker* theWorker)
    {
      Target<SimulatedWorker>(theWorker->myWorker).PrepareToStop();
    }

    internal static void BackgroundWorkerStop(TALDERIXApp_Common.BackgroundWorker* theWorker)
    {
      Target<SimulatedWorker>(theWorker->myWorker).Stop();
    }

    /// <summary>
    /// True for an address of this machine: the loopback range or an address of one of its
    /// interfaces.
    /// </summary>
    internal static bool IsLocalAddress(uint theServerName)
    {
      IPAddress address = ClusterSettings.ToAddress(theServerName);
      if (IPAddress.IsLoopback(address))
        return true;
      foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
      {
        foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
        {
          if (unicast.Address.Equals(address))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The connection to a cluster for debug requests (a GCHandle of the cluster, or of null).
    /// </summary>
    internal static long ConnectCluster(uint theClusterAddress)
    {
      return (long)GCHandle.ToIntPtr(GCHandle.Alloc(SimulatedCluster.Find(theClusterAddress)));
    }

    internal static void ForgetRequest(long theConnection, TALDERIXApp_Common.RequestData* theRequest)
    {
      SimulatedRequest.Forget(theRequest->myCookie);
    }

    internal static TALDERIXApp_ManagementAPI.PolicyManagementInternal* PolicyManagementCreate(uint theClusterAddress)
    {
      return Create<TALDERIXApp_ManagementAPI.PolicyManagementInternal>(SimulatedCluster.Find(theClusterAddress));
    }

    internal static TALDERIXApp_ManagementAPI.DomainManagementInternal* DomainManagementCreate(uint theClusterAddress)
    {
      return Create<TALDERIXApp_ManagementAPI.DomainManagementInternal>(SimulatedCluster.Find(theClusterAddress));
    }

    /// <summary>
    /// The node of the given server name that answers (it is powered on); with a cluster address
    /// other than 0, only a node of that cluster.
    /// </summary>
    static SimulatedNode FindNode(uint theClusterAddress, uint theServerName)
    {
      SimulatedNode node = SimulatedCluster.FindNode(theServerName);
      if (node == null || !node.PoweredOn || (theClusterAddress != 0 && node.ClusterAddress != theClusterAddress))
        return null;
      return node;
    }

    /// <summary>
    /// Runs theWork on the node under its lock, after the node has logged the command.
    /// </summary>
    static ErrorCode NodeCommand(uint theClusterAddress, uint theServerName, string theCommand, Func<SimulatedNode, ErrorCode> theWork)
    {
      SimulatedNode node = FindNode(theClusterAddress, theServerName);
      if (node == null)
        return (SimulatedCluster.FindNode(theServerName) == null) ? ErrorCode.NotFound : ErrorCode.NetworkFailed;
      lock (node)
      {
        node.Write("Command: {0}", theCommand);
        ErrorCode error = theWork(node);
        if (error != ErrorCode.None && error != ErrorCode.Pending)
          node.Write("Command {0} failed: {1}", theCommand, error);
        return error;
      }
    }

    static int EndRequest(ulong theCookie, uint theTimeoutMilliseconds)
    {
      return SimulatedRequest.End(theCookie, theTimeoutMilliseconds);
    }
  }
}
