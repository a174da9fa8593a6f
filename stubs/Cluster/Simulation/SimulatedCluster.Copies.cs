// Stand-in for the cluster's servers (see README): which storage nodes hold a copy of each object.
// Not part of the product.
using System;
using System.Collections.Generic;
using System.Threading;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Cluster.Simulation
{
  public sealed partial class SimulatedCluster
  {
    /// <summary>
    /// The server names that hold a copy, by object, once the placement has been read.
    /// </summary>
    readonly Dictionary<Guid, List<uint>> myHolders = new Dictionary<Guid, List<uint>>();

    /// <summary>
    /// The index by which nodes list their objects: the first 20 bits of the id.
    /// </summary>
    internal static int Index(Guid theFileID)
    {
      byte[] bytes = theFileID.ToByteArray();
      return (bytes[0] << 12) | (bytes[1] << 4) | (bytes[2] >> 4);
    }

    /// <summary>
    /// The ids of every object of the store.
    /// </summary>
    internal List<Guid> ObjectIds
    {
      get
      {
        lock (Lock)
          return new List<Guid>(myObjects.Keys);
      }
    }

    /// <summary>
    /// The storage nodes of the cluster, by server name.
    /// </summary>
    List<SimulatedNode> StorageNodes
    {
      get
      {
        List<SimulatedNode> nodes = Nodes.FindAll(theNode => theNode.Has(TALDERIXApp_BootstrapCommon.SoftwareComponent.ObjectStore));
        nodes.Sort((theFirst, theSecond) => theFirst.ServerName.CompareTo(theSecond.ServerName));
        return nodes;
      }
    }

    /// <summary>
    /// The server names that hold the object: as many storage nodes as the cluster keeps copies,
    /// from the one its index picks on, and those it was synchronized to since.
    /// </summary>
    internal List<uint> Holders(Guid theFileID)
    {
      List<SimulatedNode> nodes = StorageNodes;
      lock (Lock)
      {
        List<uint> holders;
        if (!myHolders.TryGetValue(theFileID, out holders))
        {
          holders = new List<uint>();
          for (int copy = 0; copy < Math.Min(DefaultFileCopies, nodes.Count); copy++)
            holders.Add(nodes[(Index(theFileID) + copy) % nodes.Count].ServerName);
          myHolders[theFileID] = holders;
        }
        return new List<uint>(holders);
      }
    }

    /// <summary>
    /// Counts the operation on each online node that holds the object, for the nodes' status; a
    /// holder whose management address has changed since is no longer found under its old name.
    /// A read is the object's last access.
    /// </summary>
    internal void Count(Guid theFileID, StorageOperation theOperation)
    {
      StoredObject storedObject = FindObject(theFileID);
      if (storedObject != null && (theOperation == StorageOperation.ReadBlock || theOperation == StorageOperation.OpenReadClose))
        storedObject.Accessed = DateTime.UtcNow;
      foreach (uint serverName in Holders(theFileID))
      {
        SimulatedNode node = FindNode(serverName);
        if (node != null && node.ObjectStoreState == TALDERIXApp_Common.NodeState.Online)
        {
          Interlocked.Increment(ref node.StorageOperations[(int)theOperation]);
          Interlocked.Increment(ref node.DirectoryOperations);
          node.WriteStorageTraffic(theOperation, theFileID);
        }
      }
    }

    /// <summary>
    /// The objects of which the node holds a copy.
    /// </summary>
    internal List<Guid> HeldBy(uint theServerName)
    {
      return ObjectIds.FindAll(theFileID => Holders(theFileID).Contains(theServerName));
    }

    /// <summary>
    /// The bytes of the objects of which the node holds a copy.
    /// </summary>
    internal ulong HeldBytes(uint theServerName)
    {
      ulong bytes = 0;
      foreach (Guid fileID in HeldBy(theServerName))
      {
        StoredObject storedObject = FindObject(fileID);
        bytes += (storedObject == null) ? 0 : (ulong)storedObject.Data.Length;
      }
      return bytes;
    }

    /// <summary>
    /// Moves up to theCount of the node's copies, each to an online storage node of the cluster
    /// that holds none of the object (a copy with nowhere to go is dropped); returns how many the
    /// node still holds.
    /// </summary>
    internal int Drain(uint theServerName, int theCount)
    {
      List<Guid> held = HeldBy(theServerName);
      List<SimulatedNode> online = StorageNodes.FindAll(theNode => theNode.ServerName != theServerName && theNode.ObjectStoreState == TALDERIXApp_Common.NodeState.Online);
      foreach (Guid fileID in held.GetRange(0, Math.Min(theCount, held.Count)))
      {
        List<uint> holders = Holders(fileID);
        holders.Remove(theServerName);
        SimulatedNode target = online.Find(theNode => !holders.Contains(theNode.ServerName));
        if (target != null)
          holders.Add(target.ServerName);
        lock (Lock)
          myHolders[fileID] = holders;
      }
      return Math.Max(held.Count - theCount, 0);
    }

    /// <summary>
    /// The nodes copy the object to themselves; false where one is no storage node of the
    /// cluster.
    /// </summary>
    internal bool Synchronize(Guid theFileID, IEnumerable<uint> theServerNames)
    {
      List<SimulatedNode> nodes = StorageNodes;
      List<uint> holders = Holders(theFileID);
      foreach (uint serverName in theServerNames)
      {
        if (!nodes.Exists(theNode => theNode.ServerName == serverName))
          return false;
        if (!holders.Contains(serverName))
          holders.Add(serverName);
      }
      lock (Lock)
        myHolders[theFileID] = holders;
      return true;
    }
  }
}
