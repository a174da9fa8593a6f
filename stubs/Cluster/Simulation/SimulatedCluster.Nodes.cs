// Stand-in for the cluster's servers (see README): the nodes of the settings file. Not part of
// the product.
using System.Collections.Generic;
using System.Xml.Linq;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Cluster.Simulation
{
  public sealed partial class SimulatedCluster
  {
    static List<SimulatedNode> ourNodes;

    /// <summary>
    /// Every node of the settings file, whether in a cluster or not.
    /// </summary>
    internal static List<SimulatedNode> AllNodes
    {
      get
      {
        lock (ourLock)
        {
          if (ourNodes == null)
          {
            ourNodes = new List<SimulatedNode>();
            foreach (XElement element in ClusterSettings.Load().Root.Elements("node"))
              ourNodes.Add(new SimulatedNode(element));
          }
          return new List<SimulatedNode>(ourNodes);
        }
      }
    }

    /// <summary>
    /// The node of the given server name, or null.
    /// </summary>
    internal static SimulatedNode FindNode(uint theServerName)
    {
      return AllNodes.Find(theNode => theNode.ServerName == theServerName);
    }

    /// <summary>
    /// The nodes that belong to this cluster now.
    /// </summary>
    internal List<SimulatedNode> Nodes
    {
      get { return AllNodes.FindAll(theNode => theNode.ClusterAddress == MulticastAddress); }
    }

    /// <summary>
    /// How many nodes of this cluster answer with the part online: what each node sees of the
    /// others on the cluster's multicast network.
    /// </summary>
    internal ushort Online(TALDERIXApp_BootstrapCommon.SoftwareComponent thePart)
    {
      return (ushort)Nodes.FindAll(theNode => theNode.PoweredOn && theNode.Has(thePart) && theNode.State(thePart) == TALDERIXApp_Common.NodeState.Online).Count;
    }
  }
}
