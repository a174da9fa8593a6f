// Stand-in for the native data-path client library (MeltaNex): its network layer, which reaches
// the cluster that a multicast address names. Here that is the simulated cluster. Not part of
// the product.
using System;
using System.Net;
using Cluster.Simulation;

namespace MeltaNex.sysnet
{
  internal static class Multicast
  {
    /// <summary>
    /// The cluster of an address packed with its first octet in the lowest byte, or null where
    /// the settings name no such cluster.
    /// </summary>
    public static SimulatedCluster Find(uint theAddress)
    {
      return SimulatedCluster.Find(new IPAddress(theAddress));
    }

    /// <summary>
    /// The object of the given id in the cluster of the address: FailedSession where there is no
    /// such cluster, FileNotFound where it holds no such object.
    /// </summary>
    public static CalbezoError FindObject(uint theAddress, Guid theFileID, out SimulatedCluster.StoredObject theObject)
    {
      SimulatedCluster cluster = Find(theAddress);
      theObject = cluster == null ? null : cluster.FindObject(theFileID);
      if (cluster == null)
      {
        return CalbezoError.FailedSession;
      }
      return theObject == null ? CalbezoError.FileNotFound : CalbezoError.None;
    }
  }
}
