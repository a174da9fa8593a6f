// Stand-in for the native management client library (see README): the bootstrap service's node
// set-up: the local address, interfaces, bonds, VLANs, addresses, host name, console, cluster
// membership, reset and shutdown requests and firmware files. Not part of the product.
using System;
using System.Collections.Generic;
using System.IO;
using Cluster.Simulation;
using BootstrapManagementInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.BootstrapManagementInternal;
using Error = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementError;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using Flag = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag;
using IPFlags = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags;
using ResetType = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.BootstrapResetType;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// The local address the management library was started on; 0 before.
    /// </summary>
    static uint ourLocalAddress;

    /// <summary>
    /// Accepts and keeps an address of this machine.
    /// </summary>
    internal static bool ManagementStart(uint theLocalAddress)
    {
      if (!IsLocalAddress(theLocalAddress))
        return false;
      ourLocalAddress = theLocalAddress;
      return true;
    }

    internal static ErrorCode BootstrapGetLocalAddress(BootstrapManagementInternal* self, TALDERIXApp_Common.IPAddress* theAddress)
    {
      if (ourLocalAddress == 0)
        return ErrorCode.InitializationFailed;
      theAddress->myAddress = ourLocalAddress;
      return ErrorCode.None;
    }

    /// <summary>
    /// A copy of each interface of the node.
    /// </summary>
    internal static void BootstrapGetNetworkInterfaces(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, List<SimulatedInterface> theInterfaces)
    {
      theError->myCode = NodeRead(0, theTargetServer, theNode =>
      {
        theInterfaces.AddRange(theNode.Interfaces.ConvertAll(theInterface => theInterface.Copy()));
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// A network command of the bootstrap service; after it the service restarts.
    /// </summary>
    static void NetworkCommand(Error* theError, uint theTargetServer, string theCommand, Func<SimulatedNode, ErrorCode> theWork)
    {
      theError->myCode = (int)NodeCommand(0, theTargetServer, theCommand, theNode =>
      {
        ErrorCode error = theWork(theNode);
        if (error == ErrorCode.None)
          theNode.Restart();
        return error;
      });
    }

    /// <summary>
    /// The first interface takes the address of the bond; the others must hold none and may be no
    /// part of a bond or VLAN.
    /// </summary>
    internal static void BootstrapCreateBondInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, byte theMode, byte theXmitHashPolicy, byte theLacpRate, uint theMiiMon, ulong[] theMacAddresses)
    {
      NetworkCommand(theError, theTargetServer, "create bond of " + theMacAddresses.Length + " interfaces", theNode =>
      {
        List<SimulatedInterface> slaves = new List<SimulatedInterface>();
        foreach (ulong macAddress in theMacAddresses)
        {
          SimulatedInterface slave = theNode.Interfaces.Find(theInterface => theInterface.MacAddress == macAddress && theInterface.Flags == 0);
          if (slave == null)
            return ErrorCode.NotFound;
          if (slaves.Contains(slave) || (slaves.Count > 0 && slave.Address.Count > 0))
            return ErrorCode.InvalidArgument;
          slaves.Add(slave);
        }
        if (slaves.Count < 2)
          return ErrorCode.InvalidArgument;
        int number = 0;
        while (theNode.FindInterface("bond" + number) != null)
          number++;
        SimulatedInterface bond = new SimulatedInterface { Name = "bond" + number, Flags = Flag.Master, MacAddress = slaves[0].MacAddress, MTU = slaves[0].MTU, LinkSpeed = 0, BondMode = theMode, BondXmitHashPolicy = theXmitHashPolicy, BondLacpRate = theLacpRate, BondMiiMon = theMiiMon };
        theNode.Interfaces.Add(bond);
        slaves[0].MoveAddressTo(bond);
        foreach (SimulatedInterface slave in slaves)
        {
          slave.Flags = Flag.Slave;
          slave.ParentIndex = theNode.Interfaces.IndexOf(bond);
          bond.LinkSpeed += slave.LinkSpeed;
        }
        return ErrorCode.None;
      });
    }

    internal static void BootstrapModifyBondInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, string theName, byte theMode, byte theXmitHashPolicy, byte theLacpRate, uint theMiiMon)
    {
      NetworkCommand(theError, theTargetServer, "modify bond " + theName, theNode =>
      {
        SimulatedInterface bond = theNode.FindInterface(theName);
        if (bond == null || bond.Flags != Flag.Master)
          return ErrorCode.NotFound;
        bond.BondMode = theMode;
        bond.BondXmitHashPolicy = theXmitHashPolicy;
        bond.BondLacpRate = theLacpRate;
        bond.BondMiiMon = theMiiMon;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The bond's VLANs go with it; its address returns to the interface whose MAC it had.
    /// </summary>
    internal static void BootstrapDeleteBondInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, ulong theMacAddress)
    {
      NetworkCommand(theError, theTargetServer, "delete bond " + theMacAddress.ToString("x12"), theNode =>
      {
        SimulatedInterface bond = theNode.Interfaces.Find(theInterface => theInterface.MacAddress == theMacAddress && theInterface.Flags == Flag.Master);
        if (bond == null)
          return ErrorCode.NotFound;
        int index = theNode.Interfaces.IndexOf(bond);
        foreach (SimulatedInterface networkInterface in theNode.Interfaces.ToArray())
        {
          if (networkInterface.ParentIndex != index)
            continue;
          if ((networkInterface.Flags & Flag.VLAN) != 0)
          {
            theNode.RemoveInterface(networkInterface);
            index = theNode.Interfaces.IndexOf(bond);
            continue;
          }
          networkInterface.Flags = 0;
          networkInterface.ParentIndex = -1;
          if (networkInterface.MacAddress == theMacAddress)
            bond.MoveAddressTo(networkInterface);
        }
        theNode.RemoveInterface(bond);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The VLAN is called parent.id; a bond slave or a VLAN is no parent.
    /// </summary>
    internal static void BootstrapCreateVLANInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, string theParentName, short theVlanId)
    {
      NetworkCommand(theError, theTargetServer, "create VLAN " + theVlanId + " on " + theParentName, theNode =>
      {
        SimulatedInterface parent = theNode.FindInterface(theParentName);
        if (parent == null)
          return ErrorCode.NotFound;
        if ((parent.Flags & (Flag.Slave | Flag.VLAN)) != 0 || theVlanId < 1 || theVlanId > 4094)
          return ErrorCode.InvalidArgument;
        if (theNode.FindInterface(theParentName + "." + theVlanId) != null)
          return ErrorCode.AlreadyExists;
        theNode.Interfaces.Add(new SimulatedInterface { Name = theParentName + "." + theVlanId, ParentIndex = theNode.Interfaces.IndexOf(parent), Flags = Flag.VLAN, MacAddress = parent.MacAddress, MTU = parent.MTU, LinkSpeed = parent.LinkSpeed, VlanId = theVlanId });
        return ErrorCode.None;
      });
    }

    internal static void BootstrapDeleteVLANInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, string theName)
    {
      NetworkCommand(theError, theTargetServer, "delete VLAN " + theName, theNode =>
      {
        SimulatedInterface vlan = theNode.FindInterface(theName);
        if (vlan == null || (vlan.Flags & Flag.VLAN) == 0)
          return ErrorCode.NotFound;
        theNode.RemoveInterface(vlan);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The interface is named, or found by its MAC where the name is empty.
    /// </summary>
    static SimulatedInterface FindInterface(SimulatedNode theNode, string theName, ulong theMacAddress)
    {
      if (!string.IsNullOrEmpty(theName))
        return theNode.FindInterface(theName);
      return theNode.Interfaces.Find(theInterface => theInterface.MacAddress == theMacAddress && (theInterface.Flags & Flag.Slave) == 0);
    }

    /// <summary>
    /// Sets what the flags name; the node's server name follows its management address, and a
    /// VLAN's MTU may not exceed its parent's.
    /// </summary>
    internal static void BootstrapModifyNetworkInterface(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, IPFlags theFlags, string theName, ulong theMacAddress, long theAddress, long theNetmask, long theGateway, long theDnsServer, ushort theMTU)
    {
      NetworkCommand(theError, theTargetServer, "modify interface " + theName + " (" + theFlags + ")", theNode =>
      {
        SimulatedInterface networkInterface = FindInterface(theNode, theName, theMacAddress);
        if (networkInterface == null)
          return ErrorCode.NotFound;
        if ((theFlags & IPFlags.MTU) != 0 && networkInterface.ParentIndex >= 0 && theMTU > theNode.Interfaces[networkInterface.ParentIndex].MTU)
          return ErrorCode.InvalidArgument;
        if ((theFlags & IPFlags.IP) != 0)
        {
          bool isManagement = networkInterface.Address.Contains(SimulatedNode.ToAddress(theNode.ServerName));
          networkInterface.Address.Clear();
          networkInterface.Address.Add(theAddress);
          networkInterface.Netmask.Clear();
          networkInterface.Netmask.Add(theNetmask);
          if (isManagement)
            theNode.ServerName = SimulatedNode.ToServerName(theAddress);
        }
        if ((theFlags & IPFlags.Gateway) != 0)
          networkInterface.Gateway = theGateway;
        if ((theFlags & IPFlags.DNS) != 0)
          networkInterface.DnsServer = theDnsServer;
        if ((theFlags & IPFlags.MTU) != 0)
          networkInterface.MTU = theMTU;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The interface becomes the management interface: the address moves there from the one that
    /// held it, and the node answers at the new address from now on.
    /// </summary>
    internal static void BootstrapSetManagementIP(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, string theName, ulong theMacAddress, long theAddress, long theNetmask, long theGateway, long theDnsServer, ushort theMTU, string theNtpServer)
    {
      uint serverName = SimulatedNode.ToServerName(theAddress);
      SimulatedNode other = SimulatedCluster.FindNode(serverName);
      if (other != null && other.ServerName != theTargetServer)
      {
        theError->myCode = (int)ErrorCode.AlreadyExists;
        return;
      }
      NetworkCommand(theError, theTargetServer, "set management address " + ClusterSettings.ToAddress(serverName) + " on " + theName, theNode =>
      {
        SimulatedInterface networkInterface = FindInterface(theNode, theName, theMacAddress);
        if (networkInterface == null)
          return ErrorCode.NotFound;
        if (theAddress == 0)
          return ErrorCode.InvalidArgument;
        long oldAddress = SimulatedNode.ToAddress(theNode.ServerName);
        foreach (SimulatedInterface previous in theNode.Interfaces)
        {
          int index = previous.Address.IndexOf(oldAddress);
          if (index >= 0)
          {
            previous.Address.RemoveAt(index);
            previous.Netmask.RemoveAt(index);
          }
        }
        networkInterface.Address.Insert(0, theAddress);
        networkInterface.Netmask.Insert(0, theNetmask);
        networkInterface.Gateway = theGateway;
        networkInterface.DnsServer = theDnsServer;
        if (theMTU != 0)
          networkInterface.MTU = theMTU;
        theNode.NtpServer = theNtpServer ?? string.Empty;
        theNode.ServerName = serverName;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// Letters, digits and inner hyphens, at most 63.
    /// </summary>
    internal static void BootstrapSetHostname(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, string theHostName)
    {
      NetworkCommand(theError, theTargetServer, "set host name " + theHostName, theNode =>
      {
        if (string.IsNullOrEmpty(theHostName) || theHostName.Length > 63 || theHostName.StartsWith("-") || theHostName.EndsWith("-") || !Array.TrueForAll(theHostName.ToCharArray(), theChar => char.IsAsciiLetterOrDigit(theChar) || theChar == '-'))
          return ErrorCode.InvalidHostname;
        theNode.HostName = theHostName;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// An open SSH console is a service issue that discovery reports.
    /// </summary>
    internal static void BootstrapSetConsoleStatus(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, byte theEnabled)
    {
      theError->myCode = (int)NodeCommand(0, theTargetServer, "console " + ((theEnabled != 0) ? "on" : "off"), theNode =>
      {
        uint ssh = (uint)TALDERIXApp_BootstrapCommon.ServiceIssues.SSH;
        theNode.ServiceIssues = (theEnabled != 0) ? (theNode.ServiceIssues | ssh) : (theNode.ServiceIssues & ~ssh);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The address settings of a private network on the named interface; none where the
    /// management network is used.
    /// </summary>
    static ErrorCode SetPrivateNetwork(SimulatedNode theNode, string theName, ulong theMacAddress, long theAddress, long theNetmask, ushort theMTU)
    {
      SimulatedInterface networkInterface = FindInterface(theNode, theName, theMacAddress);
      if (networkInterface == null || theAddress == 0)
        return ErrorCode.InvalidArgument;
      if (!networkInterface.Address.Contains(theAddress))
      {
        networkInterface.Address.Add(theAddress);
        networkInterface.Netmask.Add(theNetmask);
      }
      if (theMTU != 0)
        networkInterface.MTU = theMTU;
      theNode.PrivateServerName = SimulatedNode.ToServerName(theAddress);
      return ErrorCode.None;
    }

    /// <summary>
    /// The node joins the cluster of the multicast address with the services given; it stays
    /// offline until it is taken online. Without a private network of its own it uses the
    /// management address.
    /// </summary>
    internal static void BootstrapConfigureNode(BootstrapManagementInternal* self, Error* theError, uint theTargetServer, TALDERIXApp_BootstrapCommon.SoftwareComponent theComponents, byte theUseManagementNetwork, string theName, ulong theMacAddress, long theAddress, long theNetmask, ushort theMTU, string theGatewayName, ulong theGatewayMacAddress, long theGatewayAddress, long theGatewayNetmask, ushort theGatewayMTU, uint theClusterAddress, int theManagementNetworkId, int thePrivateNetworkId)
    {
      if (SimulatedCluster.Find(theClusterAddress) == null)
      {
        theError->myCode = (int)ErrorCode.NotFound;
        return;
      }
      theError->myCode = (int)NodeCommand(0, theTargetServer, "configure node into " + ClusterSettings.ToAddress(theClusterAddress) + " as " + theComponents + " (management network " + theManagementNetworkId + ", private network " + thePrivateNetworkId + ")", theNode =>
      {
        if (theNode.ClusterAddress != 0)
          return ErrorCode.AlreadyJoined;
        if (theUseManagementNetwork != 0)
          theNode.PrivateServerName = theNode.ServerName;
        else
        {
          ErrorCode error = SetPrivateNetwork(theNode, theName, theMacAddress, theAddress, theNetmask, theMTU);
          if (error == ErrorCode.None && (theGatewayName != theName || theGatewayAddress != theAddress))
            error = SetPrivateNetwork(theNode, theGatewayName, theGatewayMacAddress, theGatewayAddress, theGatewayNetmask, theGatewayMTU);
          if (error != ErrorCode.None)
            return error;
        }
        theNode.Components = theComponents;
        theNode.ClusterAddress = theClusterAddress;
        theNode.ObjectStoreState = theNode.GatewayState = TALDERIXApp_Common.NodeState.Offline;
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The node leaves its cluster and restarts, unseen by discovery for a minute: longer than the
    /// console keeps a node it no longer hears from.
    /// </summary>
    internal static void BootstrapUnconfigureNode(BootstrapManagementInternal* self, Error* theError, uint theTargetServer)
    {
      theError->myCode = (int)NodeCommand(0, theTargetServer, "unconfigure node", theNode =>
      {
        if (theNode.ClusterAddress == 0)
          return ErrorCode.NotJoined;
        theNode.ClusterAddress = 0;
        theNode.ObjectStoreState = theNode.GatewayState = TALDERIXApp_Common.NodeState.Offline;
        theNode.RestartEnd = theNode.StartTime = DateTime.UtcNow.AddMinutes(1);
        return ErrorCode.None;
      });
    }

    internal static ErrorCode BootstrapResetNodeBegin(BootstrapManagementInternal* self, uint theTargetServer, ResetType theResetType, ulong* theCookie)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      if (theResetType == ResetType.Invalid)
        return ErrorCode.InvalidArgument;
      nint bootstrap = (nint)self;
      return (ErrorCode)Request(0, theTargetServer, "reset " + theResetType, theNode => ErrorCode.None, () => (int)BootstrapResetNode((BootstrapManagementInternal*)bootstrap, theTargetServer, theResetType), theCookie);
    }

    internal static ErrorCode BootstrapShutdownNodeBegin(BootstrapManagementInternal* self, uint theTargetServer, ulong* theCookie)
    {
      if (self == null)
        return ErrorCode.InitializationFailed;
      nint bootstrap = (nint)self;
      return (ErrorCode)Request(0, theTargetServer, "shutdown", theNode => ErrorCode.None, () => (int)BootstrapShutdownNode((BootstrapManagementInternal*)bootstrap, theTargetServer), theCookie);
    }

    /// <summary>
    /// The node receives the file and keeps it; the next update installs it.
    /// </summary>
    internal static ErrorCode BootstrapUploadFirmwareFile(BootstrapManagementInternal* self, uint theTargetServer, string theFileName)
    {
      if (string.IsNullOrEmpty(theFileName) || !File.Exists(theFileName))
        return ErrorCode.InvalidArgument;
      byte[] package = File.ReadAllBytes(theFileName);
      return NodeCommand(0, theTargetServer, "upload firmware file " + Path.GetFileName(theFileName), theNode =>
      {
        theNode.FirmwarePackage = package;
        theNode.Write("Firmware file {0} received, {1} bytes", Path.GetFileName(theFileName), package.Length);
        return ErrorCode.None;
      });
    }
  }
}
