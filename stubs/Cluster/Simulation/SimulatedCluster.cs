// Stand-in for the cluster's servers: one simulated cluster per multicast address, shared by the
// management library and the data-path library (see README). Not part of the product.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Cluster.Simulation
{
  public sealed partial class SimulatedCluster
  {
    static readonly object ourLock = new object();
    static Dictionary<uint, SimulatedCluster> ourClusters;

    /// <summary>
    /// Guards every part of this cluster's state.
    /// </summary>
    public readonly object Lock = new object();

    /// <summary>
    /// The multicast address as a server name (first octet in the most significant byte).
    /// </summary>
    public uint MulticastAddress { get; private set; }

    public string Name { get; private set; }

    /// <summary>
    /// The administrator password of the cluster configurations, in the layout the console's
    /// login reads: 8 bytes of salt, then the first 8 bytes of PBKDF2 (10000 iterations) of the
    /// password the settings file gives; null where it gives none.
    /// </summary>
    internal byte[] AdministratorPassword { get; private set; }

    SimulatedCluster(uint theMulticastAddress, string theName, string theAdministratorPassword)
    {
      MulticastAddress = theMulticastAddress;
      Name = theName;
      if (theAdministratorPassword != null)
      {
        byte[] salt = RandomNumberGenerator.GetBytes(8);
        AdministratorPassword = salt.Concat(Rfc2898DeriveBytes.Pbkdf2(Encoding.ASCII.GetBytes(theAdministratorPassword), salt, 10000, HashAlgorithmName.SHA1, 8)).ToArray();
      }
    }

    /// <summary>
    /// The cluster of the given multicast address, or null where the settings name none.
    /// </summary>
    public static SimulatedCluster Find(uint theMulticastAddress)
    {
      lock (ourLock)
      {
        if (ourClusters == null)
        {
          ourClusters = new Dictionary<uint, SimulatedCluster>();
          foreach (XElement element in ClusterSettings.Load().Root.Elements("cluster"))
          {
            uint address = ClusterSettings.ToServerName(IPAddress.Parse((string)element.Attribute("multicast")));
            ourClusters[address] = new SimulatedCluster(address, (string)element.Attribute("name"), (string)element.Attribute("administratorPassword"));
          }
        }
        SimulatedCluster cluster;
        ourClusters.TryGetValue(theMulticastAddress, out cluster);
        return cluster;
      }
    }

    public static SimulatedCluster Find(IPAddress theMulticastAddress)
    {
      return Find(ClusterSettings.ToServerName(theMulticastAddress));
    }

    /// <summary>
    /// Forgets every cluster and node, so the next Find reads the settings file again.
    /// </summary>
    public static void Reset()
    {
      lock (ourLock)
      {
        ourClusters = null;
        ourNodes = null;
      }
    }
  }
}
