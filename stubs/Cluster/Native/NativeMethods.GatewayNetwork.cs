// Stand-in for the native management client library (see README): the network settings, alerts,
// OS reports and COS ownership of gateway nodes. Not part of the product.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using Cluster.Simulation;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using GatewayClusterInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.GatewayClusterInternal;
using InterfaceFlags = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInterfaceFlags;
using OsInformationType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayOsInformationType;
using Software = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// A gateway command on the node; its code goes into the error structure.
    /// </summary>
    static void GatewayCommand(uint theClusterAddress, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, string theCommand, Func<SimulatedNode, ErrorCode> theWork)
    {
      theError->myCode = (int)NodeCommand(theClusterAddress, theServerName, theCommand, theNode => theNode.Has(Software.Gateway) ? theWork(theNode) : ErrorCode.NotFound);
    }

    /// <summary>
    /// The NTP server as a C string within theCapacity bytes; theInfo names the node, whose
    /// interfaces and networks the caller reads and then releases, and thePublicIPs what the
    /// domains of the cluster were told the node serves of them (SetDomainInformation).
    /// </summary>
    internal static void GatewayClusterGetNetworkConfig(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, sbyte* theNtpServer, uint theCapacity, TALDERIXApp_Common.GatewayNodeInfo* theInfo, TALDERIXApp_Common.GatewayNodePublicIPs* thePublicIPs)
    {
      theInfo->myNode = 0;
      thePublicIPs->myPublicIPs = 0;
      SimulatedCluster cluster = SimulatedCluster.Find(self->myClusterAddress);
      theError->myCode = NodeRead(self->myClusterAddress, theServerName, theNode =>
      {
        if (!theNode.Has(Software.Gateway))
          return ErrorCode.NotFound;
        byte[] ntpServer = System.Text.Encoding.ASCII.GetBytes(theNode.NtpServer);
        int length = Math.Min(ntpServer.Length, (int)theCapacity - 1);
        Marshal.Copy(ntpServer, 0, (nint)theNtpServer, length);
        theNtpServer[length] = 0;
        List<KeyValuePair<Guid, object>> publicIPs = new List<KeyValuePair<Guid, object>>();
        if (cluster != null)
        {
          lock (cluster.Lock)
          {
            object information;
            foreach (SimulatedCluster.Domain domain in cluster.Domains)
            {
              if (domain.GatewayInformation.TryGetValue(theServerName, out information))
                publicIPs.Add(new KeyValuePair<Guid, object>(domain.Id, information));
            }
          }
        }
        theInfo->myNode = GCHandle.ToIntPtr(GCHandle.Alloc(theNode));
        thePublicIPs->myPublicIPs = GCHandle.ToIntPtr(GCHandle.Alloc(publicIPs));
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The node's bootstrap service sets the address, gateway, DNS server and MTU (the same bits in
    /// its flags); TakeOnline brings the interface's link up.
    /// </summary>
    internal static void GatewayClusterModifyNetworkInterface(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, string theName, InterfaceFlags theFlags, long theAddress, long theNetmask, long theGateway, long theDnsServer, ushort theMTU)
    {
      GatewayCommand(self->myClusterAddress, theError, theServerName, "modify interface " + theName + " (" + theFlags + ")", theNode =>
      {
        SimulatedInterface networkInterface = theNode.FindInterface(theName);
        if (networkInterface == null)
          return ErrorCode.NotFound;
        TALDERIXApp_ManagementAPI.TALDERIXAppManagementError error = default;
        if ((theFlags & ~InterfaceFlags.TakeOnline) != 0)
          BootstrapModifyNetworkInterface(null, &error, theServerName, (TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags)(theFlags & ~InterfaceFlags.TakeOnline), theName, 0, theAddress, theNetmask, theGateway, theDnsServer, theMTU);
        if (error.myCode == 0 && (theFlags & InterfaceFlags.TakeOnline) != 0)
          networkInterface.IsLinkDown = false;
        return (ErrorCode)error.myCode;
      });
    }

    internal static void GatewayClusterModifyNtpServer(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, string theNtpServer)
    {
      GatewayCommand(self->myClusterAddress, theError, theServerName, "set NTP server " + theNtpServer, theNode =>
      {
        theNode.NtpServer = theNtpServer ?? string.Empty;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The interface (theName, or its VLAN theVlanId) carries the network, with the address and
    /// netmask given (server names; 0 keeps the interface's); an empty name frees the network.
    /// </summary>
    internal static void GatewayClusterAssignNetworkInterfaceToNetwork(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, int theNetworkId, string theName, short theVlanId, uint theAddress, uint theNetmask)
    {
      string name = (theVlanId > -1) ? theName + "." + theVlanId : theName;
      GatewayCommand(self->myClusterAddress, theError, theServerName, "assign network " + theNetworkId + " to " + name, theNode =>
      {
        if (string.IsNullOrEmpty(theName))
          return theNode.Networks.Remove(theNetworkId) ? ErrorCode.None : ErrorCode.NotFound;
        SimulatedInterface networkInterface = theNode.FindInterface(name);
        if (networkInterface == null)
          return ErrorCode.NotFound;
        if (theAddress != 0)
        {
          networkInterface.Address.Clear();
          networkInterface.Address.Add(SimulatedNode.ToAddress(theAddress));
          networkInterface.Netmask.Clear();
          networkInterface.Netmask.Add(SimulatedNode.ToAddress(theNetmask));
        }
        theNode.Networks[theNetworkId] = name;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The node's bootstrap service creates the VLAN interface "name.id".
    /// </summary>
    internal static void GatewayClusterCreateVlan(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, string theName, short theVlanId)
    {
      GatewayCommand(self->myClusterAddress, theError, theServerName, "create VLAN " + theVlanId + " on " + theName, theNode =>
      {
        TALDERIXApp_ManagementAPI.TALDERIXAppManagementError error;
        BootstrapCreateVLANInterface(null, &error, theServerName, theName, theVlanId);
        return (ErrorCode)error.myCode;
      });
    }

    /// <summary>
    /// The node's bootstrap service removes the VLAN interface; the networks it carried are free.
    /// </summary>
    internal static void GatewayClusterDeleteVlan(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, string theName, short theVlanId)
    {
      string name = theName + "." + theVlanId;
      GatewayCommand(self->myClusterAddress, theError, theServerName, "delete VLAN " + name, theNode =>
      {
        TALDERIXApp_ManagementAPI.TALDERIXAppManagementError error;
        BootstrapDeleteVLANInterface(null, &error, theServerName, name);
        if (error.myCode == 0)
        {
          foreach (int network in new List<int>(theNode.Networks.Keys))
          {
            if (theNode.Networks[network] == name)
              theNode.Networks.Remove(network);
          }
        }
        return (ErrorCode)error.myCode;
      });
    }

    /// <summary>
    /// The node mails a test alert through the SMTP server of the gateway cluster configuration
    /// it holds; without one there is nowhere to send it.
    /// </summary>
    internal static void GatewayClusterTestAlertMessage(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName)
    {
      GatewayCommand(self->myClusterAddress, theError, theServerName, "test alert message", theNode =>
      {
        string smtpServer = theNode.ConfigValue("GatewayClusterConfig", "SmtpServer") as string;
        if (string.IsNullOrEmpty(smtpServer))
          return ErrorCode.InvalidArgument;
        theNode.Write("Test alert sent through {0} to {1}", smtpServer, theNode.ConfigValue("GatewayClusterConfig", "SmtpEmailAddress"));
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The node's report of the given type, one section per interface, disk, service or log line.
    /// </summary>
    internal static void GatewayClusterGetOsInformation(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, OsInformationType theType, List<string> theSections)
    {
      theError->myCode = NodeRead(self->myClusterAddress, theServerName, theNode =>
      {
        switch (theType)
        {
          case OsInformationType.NetworkConfig:
          case OsInformationType.Ethtool:
          case OsInformationType.Netstat:
            foreach (SimulatedInterface networkInterface in theNode.Interfaces)
              theSections.Add(string.Format("{0}: mtu {1}, link {2}, mac {3:x12}, address {4}, vlan {5}\n", networkInterface.Name, networkInterface.MTU, networkInterface.IsLinkDown ? "down" : "up", networkInterface.MacAddress, string.Join(" ", networkInterface.Address.ConvertAll(theAddress => new IPAddress(theAddress).ToString())), networkInterface.VlanId));
            break;
          case OsInformationType.Pci:
          case OsInformationType.Partitions:
          case OsInformationType.Iostat:
            foreach (SimulatedDisk disk in theNode.Disks)
              theSections.Add(string.Format("0:0:{0}:0: {1} bytes, {2} slot {3}, {4}, {5}\n", theNode.Target(disk), disk.Size, disk.Type, disk.Slot, disk.SlotState, disk.Health));
            break;
          case OsInformationType.ProcFs:
          case OsInformationType.Ps:
          case OsInformationType.Sar:
            foreach (Software component in Enum.GetValues(typeof(Software)))
            {
              if (component != 0 && theNode.Has(component))
                theSections.Add(string.Format("{0}: {1} since {2:u}\n", component, theNode.State(component), theNode.StartTime));
            }
            break;
          case OsInformationType.Dmesg:
            foreach (string line in theNode.Log)
              theSections.Add(line + "\n");
            break;
          default:
            return ErrorCode.InvalidArgument;
        }
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The cluster takes the COS bucket over: no gateway node of it reports a conflict any more.
    /// </summary>
    internal static void GatewayClusterCosTakeOwnerhipOfStorage(GatewayClusterInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName)
    {
      uint cluster = self->myClusterAddress;
      GatewayCommand(cluster, theError, theServerName, "take COS storage ownership", theNode =>
      {
        foreach (SimulatedNode node in Members(cluster, Software.Gateway))
          node.CosConflict = false;
        return ErrorCode.None;
      });
    }
  }
}
