// Stand-in for the native data-path client library (MeltaNex): the cluster client that
// TALDERIXAppAPI.CalbezoStorageCluster wraps. It works on the simulated cluster of its multicast
// address. Not part of the product.
using MeltaNex.sysnet;
using Cluster.Simulation;

namespace MeltaNex
{
  /// <summary>
  /// A client of one storage cluster. Both addresses hold the first octet in the lowest byte.
  /// </summary>
  public struct CalbezoStorageCluster
  {
    uint myLocalAddress;
    uint myMulticastAddress;

    public CalbezoStorageCluster(uint theLocalAddress, uint theMulticastAddress)
    {
      myLocalAddress = theLocalAddress;
      myMulticastAddress = theMulticastAddress;
    }

    public uint LocalAddress()
    {
      return myLocalAddress;
    }

    public uint MulticastAddress()
    {
      return myMulticastAddress;
    }

    /// <summary>
    /// The copies the cluster keeps of a new object, or 0 where no cluster answers.
    /// </summary>
    public int DefaultFileCopies()
    {
      SimulatedCluster cluster = Multicast.Find(myMulticastAddress);
      return cluster == null ? 0 : cluster.DefaultFileCopies;
    }

    /// <summary>
    /// The real client winds down its connections here; the stand-in holds none.
    /// </summary>
    public void PrepareShutdown()
    {
    }

    /// <summary>
    /// The metadata of an object, read from the cluster; a missing object gives one that does
    /// not exist.
    /// </summary>
    public FileInfo GetFileInfo(System.Guid theFileID)
    {
      FileInfo fileInfo = new FileInfo(myMulticastAddress, theFileID);
      fileInfo.Refresh();
      return fileInfo;
    }
  }
}
