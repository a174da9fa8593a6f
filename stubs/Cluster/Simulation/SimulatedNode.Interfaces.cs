// Stand-in for the cluster's servers (see README): a node's network interfaces, bonds, VLANs and
// networks, as its bootstrap service and gateway keep them. Not part of the product.
using System.Collections.Generic;
using System.Net;
using Flag = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon.GatewayNetworkInfoFlag;

namespace Cluster.Simulation
{
  internal sealed partial class SimulatedNode
  {
    /// <summary>
    /// How many ports a node has: the first holds the management address, the second the
    /// private one, each in a subnet of its own (/24).
    /// </summary>
    const int Ports = 4;

    List<SimulatedInterface> myInterfaces;
    internal string NtpServer = string.Empty;
    /// <summary>
    /// The gateway networks the node's interfaces carry: network id to interface name.
    /// </summary>
    internal readonly Dictionary<int, string> Networks = new Dictionary<int, string>();

    /// <summary>
    /// The node's interfaces, bonds and VLANs; an interface's index is its place in the list.
    /// </summary>
    internal List<SimulatedInterface> Interfaces
    {
      get
      {
        if (myInterfaces == null)
        {
          myInterfaces = new List<SimulatedInterface>();
          for (int index = 0; index < Ports; index++)
          {
            SimulatedInterface port = new SimulatedInterface { Name = "eth" + index, MacAddress = 0x020000000000ul | ((ulong)(ServerName & 0xFFFFFF) << 8) | (uint)index };
            uint address = (index == 0) ? ServerName : ((index == 1 && PrivateServerName != ServerName) ? PrivateServerName : 0);
            if (address != 0)
            {
              port.Address.Add(ToAddress(address));
              port.Netmask.Add(ToAddress(0xFFFFFF00u));
            }
            myInterfaces.Add(port);
          }
        }
        return myInterfaces;
      }
    }

    internal SimulatedInterface FindInterface(string theName)
    {
      return Interfaces.Find(theInterface => theInterface.Name == theName);
    }

    /// <summary>
    /// Takes the interface out of the list; the indexes of the interfaces after it move down.
    /// </summary>
    internal void RemoveInterface(SimulatedInterface theInterface)
    {
      int index = Interfaces.IndexOf(theInterface);
      Interfaces.RemoveAt(index);
      foreach (SimulatedInterface networkInterface in Interfaces)
      {
        if (networkInterface.ParentIndex > index)
          networkInterface.ParentIndex--;
      }
    }

    /// <summary>
    /// A server name as an address is held: the first octet in the lowest byte.
    /// </summary>
    internal static long ToAddress(uint theServerName)
    {
      return (uint)IPAddress.HostToNetworkOrder((int)theServerName);
    }

    internal static uint ToServerName(long theAddress)
    {
      return (uint)IPAddress.NetworkToHostOrder((int)theAddress);
    }

    /// <summary>
    /// The bootstrap service restarts after a network change, so discovery shows a new start
    /// time at the node's (new) address.
    /// </summary>
    internal void Restart()
    {
      StartTime = System.DateTime.UtcNow;
      Write("Bootstrap restarted at {0}", ClusterSettings.ToAddress(ServerName));
    }
  }

  /// <summary>
  /// One interface; addresses are held as System.Net.IPAddress.Address gives them, the link speed
  /// in bit/s (10 Gbit ports). A VLAN id of -1 and a parent index of -1 mean none.
  /// </summary>
  internal sealed class SimulatedInterface
  {
    internal string Name;
    internal int ParentIndex = -1;
    internal Flag Flags;
    internal ulong MacAddress;
    internal ulong LinkSpeed = 10000000000;
    internal ushort MTU = 1500;
    internal byte BondMode;
    internal byte BondXmitHashPolicy;
    internal byte BondLacpRate;
    internal uint BondMiiMon;
    internal short VlanId = -1;
    internal long Gateway;
    internal long DnsServer;
    internal List<long> Address = new List<long>();
    internal List<long> Netmask = new List<long>();
    internal bool IsLinkDown;

    /// <summary>
    /// Moves the address settings to theTarget.
    /// </summary>
    internal void MoveAddressTo(SimulatedInterface theTarget)
    {
      theTarget.Address.AddRange(Address);
      theTarget.Netmask.AddRange(Netmask);
      theTarget.Gateway = Gateway;
      theTarget.DnsServer = DnsServer;
      Address.Clear();
      Netmask.Clear();
      Gateway = DnsServer = 0;
    }

    internal SimulatedInterface Copy()
    {
      SimulatedInterface copy = (SimulatedInterface)MemberwiseClone();
      copy.Address = new List<long>(Address);
      copy.Netmask = new List<long>(Netmask);
      return copy;
    }
  }
}
