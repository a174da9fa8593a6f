// Stand-in for the native management client library (see README): the debug requests on the
// object store: the objects each node holds, their copies, synchronisation, and the grouping of
// servers by their location. Not part of the product.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cluster.Simulation;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using Software = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// A node's copy of an object.
    /// </summary>
    internal sealed class FileCopy
    {
      internal uint ServerName;
      internal Guid FileID;
      internal Guid ParentID;
      internal ulong Size;
      internal TALDERIXApp_Common.ObjectAttributes Attributes;
      internal TALDERIXApp_Common.FileState State;
      internal int MaxCopies;
      internal List<uint> ServerNames;
    }

    /// <summary>
    /// A server and its location, as GetServerGroups hands them to the grouping.
    /// </summary>
    internal sealed class ServerLocation
    {
      internal int ServerName;
      internal double Latitude;
      internal double Longitude;
      internal string Location;
    }

    /// <summary>
    /// The lists that file list requests have made, by cookie, until their End takes them.
    /// </summary>
    sealed class FileList
    {
      internal List<FileCopy> myCopies;
      internal int myNextIndex;
    }

    static readonly Dictionary<ulong, FileList> ourFileLists = new Dictionary<ulong, FileList>();

    /// <summary>
    /// The node's copy of the object, or null where the node holds none. A copy is at risk while
    /// fewer nodes hold the object than the cluster keeps copies.
    /// </summary>
    static FileCopy ToCopy(SimulatedCluster theCluster, SimulatedNode theNode, Guid theFileID)
    {
      SimulatedCluster.StoredObject storedObject = theCluster.FindObject(theFileID);
      if (storedObject == null)
        return null;
      List<uint> holders = theCluster.Holders(theFileID);
      if (!holders.Contains(theNode.ServerName))
        return null;
      FileCopy copy = new FileCopy { ServerName = theNode.ServerName, FileID = theFileID, ParentID = storedObject.ParentID, Size = (ulong)storedObject.Data.Length, MaxCopies = theCluster.DefaultFileCopies, ServerNames = holders };
      copy.Attributes = (((storedObject.Attributes & MeltaNex.ObjectAttributes.oaBlock) != 0) ? TALDERIXApp_Common.ObjectAttributes.Extent : 0) | (((storedObject.Attributes & MeltaNex.ObjectAttributes.oaFile) != 0) ? TALDERIXApp_Common.ObjectAttributes.Envelope : 0);
      copy.State = (holders.Count < copy.MaxCopies) ? TALDERIXApp_Common.FileState.AT_RISK : 0;
      return copy;
    }

    /// <summary>
    /// The storage node of the cluster that answers, or null.
    /// </summary>
    static SimulatedNode StorageNode(SimulatedCluster theCluster, uint theServerName)
    {
      SimulatedNode node = FindNode(theCluster.MulticastAddress, theServerName);
      return (node != null && node.Has(Software.ObjectStore)) ? node : null;
    }

    /// <summary>
    /// The node lists the objects it holds whose index lies from theStartIndex to theStopIndex;
    /// the index after the last one it looked at comes with the list. It keeps no list from an
    /// earlier scan, so theForceCheck changes nothing.
    /// </summary>
    internal static ErrorCode DebugBeginGetFileList(long theConnection, uint theServerName, uint thePrivateServerName, int theStartIndex, int theStopIndex, byte theForceCheck, TALDERIXApp_Common.RequestData* theRequest)
    {
      SimulatedCluster cluster = Target<SimulatedCluster>((nint)theConnection);
      if (cluster == null)
        return ErrorCode.NotFound;
      SimulatedNode node = StorageNode(cluster, theServerName);
      if (node == null)
        return (SimulatedCluster.FindNode(theServerName) == null) ? ErrorCode.NotFound : ErrorCode.NetworkFailed;
      if (theStartIndex > theStopIndex || theStopIndex > 0xFFFFF)
        return ErrorCode.InvalidArgument;
      FileList list = new FileList { myCopies = new List<FileCopy>(), myNextIndex = (theStopIndex + 1) & 0xFFFFF };
      ulong cookie = SimulatedRequest.Begin(node, () =>
      {
        foreach (Guid fileID in cluster.ObjectIds)
        {
          int index = SimulatedCluster.Index(fileID);
          FileCopy copy = (index >= theStartIndex && index <= theStopIndex) ? ToCopy(cluster, node, fileID) : null;
          if (copy != null)
            list.myCopies.Add(copy);
        }
        return (int)ErrorCode.None;
      });
      lock (ourFileLists)
        ourFileLists[cookie] = list;
      theRequest->myCookie = cookie;
      return ErrorCode.None;
    }

    /// <summary>
    /// Waits for the list of the request.
    /// </summary>
    internal static ErrorCode DebugEndGetFileList(long theConnection, TALDERIXApp_Common.RequestData* theRequest, List<FileCopy> theCopies, int* theNextIndex)
    {
      *theNextIndex = 0;
      ErrorCode error = (ErrorCode)EndRequest(theRequest->myCookie, int.MaxValue);
      FileList list;
      lock (ourFileLists)
      {
        if (!ourFileLists.Remove(theRequest->myCookie, out list))
          return ErrorCode.NotFound;
      }
      if (error == ErrorCode.None)
      {
        theCopies.AddRange(list.myCopies);
        *theNextIndex = list.myNextIndex;
      }
      return error;
    }

    /// <summary>
    /// Each of the servers that answers and holds the object reports its copy.
    /// </summary>
    internal static ErrorCode DebugGetFileInfo(long theConnection, Guid theFileID, int[] theServerNames, int[] thePrivateServerNames, List<FileCopy> theCopies)
    {
      SimulatedCluster cluster = Target<SimulatedCluster>((nint)theConnection);
      if (cluster == null)
        return ErrorCode.NotFound;
      if (cluster.FindObject(theFileID) == null)
        return ErrorCode.NotFound;
      foreach (int serverName in theServerNames)
      {
        SimulatedNode node = StorageNode(cluster, (uint)serverName);
        FileCopy copy = (node == null) ? null : ToCopy(cluster, node, theFileID);
        if (copy != null)
          theCopies.Add(copy);
      }
      return ErrorCode.None;
    }

    /// <summary>
    /// The servers copy the object to themselves.
    /// </summary>
    internal static ErrorCode DebugSynchronize(long theConnection, Guid theFileID, int[] theServerNames)
    {
      SimulatedCluster cluster = Target<SimulatedCluster>((nint)theConnection);
      if (cluster == null || cluster.FindObject(theFileID) == null)
        return ErrorCode.NotFound;
      if (!cluster.Synchronize(theFileID, Array.ConvertAll(theServerNames, theServerName => (uint)theServerName)))
        return ErrorCode.NotFound;
      foreach (int serverName in theServerNames)
      {
        SimulatedNode node = SimulatedCluster.FindNode((uint)serverName);
        lock (node)
          node.Write("Object {0} synchronized", theFileID);
      }
      return ErrorCode.None;
    }

    /// <summary>
    /// Groups the servers (theServerLocations' first slot: the GCHandle of a list of
    /// ServerLocation) by their location into at most theNumberOfGroups groups (theGroups' first
    /// slot: the GCHandle of a list of server name lists). Servers of one site (the same location
    /// name with UseLocation, the same latitude and longitude without) stay together; while there
    /// are more sites than groups, the two nearest are joined.
    /// </summary>
    internal static void GroupServers(TALDERIXApp_Common.ServerGeoLocation* theServerLocations, uint theNumberOfGroups, TALDERIXApp_Common.ClusterConfigFlags theFlags, TALDERIXApp_Common.CommonBlob8T* theGroups)
    {
      List<ServerLocation> servers = Target<List<ServerLocation>>(*(nint*)theServerLocations);
      bool useLocation = (theFlags & TALDERIXApp_Common.ClusterConfigFlags.UseLocation) != 0;
      List<List<ServerLocation>> sites = new List<List<ServerLocation>>();
      foreach (ServerLocation server in servers)
      {
        List<ServerLocation> site = sites.Find(theSite => useLocation ? string.Equals(theSite[0].Location, server.Location, StringComparison.OrdinalIgnoreCase) : (theSite[0].Latitude == server.Latitude && theSite[0].Longitude == server.Longitude));
        if (site == null)
          sites.Add(site = new List<ServerLocation>());
        site.Add(server);
      }
      while (sites.Count > Math.Max(theNumberOfGroups, 1u))
      {
        int first = 0;
        int second = 1;
        for (int one = 0; one < sites.Count; one++)
        {
          for (int other = one + 1; other < sites.Count; other++)
          {
            if (Distance(sites[one], sites[other]) < Distance(sites[first], sites[second]))
            {
              first = one;
              second = other;
            }
          }
        }
        sites[first].AddRange(sites[second]);
        sites.RemoveAt(second);
      }
      *(nint*)theGroups = GCHandle.ToIntPtr(GCHandle.Alloc(sites.ConvertAll(theSite => theSite.ConvertAll(theServer => theServer.ServerName))));
    }

    /// <summary>
    /// The distance between the middles of two sites, in degrees.
    /// </summary>
    static double Distance(List<ServerLocation> theFirst, List<ServerLocation> theSecond)
    {
      double latitude = Average(theFirst, true) - Average(theSecond, true);
      double longitude = Average(theFirst, false) - Average(theSecond, false);
      return Math.Sqrt(latitude * latitude + longitude * longitude);
    }

    static double Average(List<ServerLocation> theSite, bool theLatitude)
    {
      double sum = 0;
      foreach (ServerLocation server in theSite)
        sum += theLatitude ? server.Latitude : server.Longitude;
      return sum / theSite.Count;
    }
  }
}
