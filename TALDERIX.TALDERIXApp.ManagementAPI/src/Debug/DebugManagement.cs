using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Debug
{
  unsafe public class DebugManagement : System.IDisposable
	{
    void* myInternal = null;

    public DebugManagement()
    {
    }

    /// <summary>
    /// Connects to the cluster of the given multicast address for debug requests.
    /// </summary>
    unsafe public ManagementErrorCode Start(System.Net.IPAddress theClusterAddress)
    {
      Common.IPAddress address = new Common.IPAddress((uint)CLRHelper.ToServerName(theClusterAddress));
      DebugManagementInternal* debug = (DebugManagementInternal*)Module1.@new((ulong)sizeof(DebugManagementInternal));
      TALDERIXAppManagementErrorCode error = Module1.DebugManagementInitialize(debug, &address);
      if (error != TALDERIXAppManagementErrorCode.None)
      {
        Module1.delete(debug);
        return CLRHelper.ToError(error);
      }
      myInternal = debug;
      return ManagementErrorCode.None;
    }

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    unsafe public void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }

    }

    unsafe public void ForgetRequest(AsyncResult theAsyncResult)
    {
      // myInternal is read as a long, so a stopped manager forgets nothing on the native side;
      // otherwise the native side drops the request before the result object is disposed.
      if (theAsyncResult.myRequestData != (void*)0 && myInternal != (void*)0)
        NativeMethods.ForgetRequest(*(long*)myInternal, (Common.RequestData*)theAsyncResult.myRequestData);

      if (theAsyncResult is System.IDisposable)
        ((System.IDisposable)theAsyncResult).Dispose();
    }

    /// <summary>
    /// A node's copy of an object as the public FileInfo.
    /// </summary>
    static FileInfo ToFileInfo(NativeMethods.FileCopy theCopy)
    {
      FileInfo fileInfo = new FileInfo();
      fileInfo.ServerName = (int)theCopy.ServerName;
      CLRHelper.ToIPAddress(theCopy.ServerName, ref fileInfo.ServerIP);
      fileInfo.FileID = theCopy.FileID;
      fileInfo.ParentID = theCopy.ParentID;
      fileInfo.MaxCopies = theCopy.MaxCopies;
      fileInfo.Attributes = CLRHelper.ToFileAttribute(theCopy.Attributes);
      fileInfo.Coding = CLRHelper.ToFileCoding(Common.FileCoding.Copies);
      fileInfo.Size = theCopy.Size;
      fileInfo.State = CLRHelper.ToFileState(theCopy.State);
      fileInfo.ServerNames = theCopy.ServerNames.ConvertAll(theServerName => (ulong)theServerName).ToArray();
      return fileInfo;
    }

    /// <summary>
    /// Asks the node for the objects it holds whose index lies from the start ids to the stop
    /// ids (private, prefix and unique id: 8, 8 and 4 bits of a 20-bit index); EndGetFileList
    /// waits for the list.
    /// </summary>
    unsafe public ManagementErrorCode BeginGetFileList(UInt32 theServerName, UInt32 thePrivateServerName, int theStartPrivateId, int theStartPrefixId, int theStartUniqueId, int theStopPrivateId, int theStopPrefixId, int theStopUniqueId, bool theForceCheck, ref AsyncResult theAsyncResult)
    {
      int startIndex = (theStartPrivateId << 12) | (theStartPrefixId << 4) | theStartUniqueId;
      int stopIndex = (theStopPrivateId << 12) | (theStopPrefixId << 4) | theStopUniqueId;
      Common.RequestData* request = (Common.RequestData*)Module1.@new((ulong)sizeof(Common.RequestData));
      TALDERIXAppManagementErrorCode error = NativeMethods.DebugBeginGetFileList(*(long*)myInternal, theServerName, thePrivateServerName, startIndex, stopIndex, (theForceCheck == true) ? (byte)1 : (byte)0, request);
      if (error != TALDERIXAppManagementErrorCode.None)
      {
        Module1.delete(request);
        return CLRHelper.ToError(error);
      }
      theAsyncResult = new AsyncResult();
      theAsyncResult.myRequestData = request;
      return ManagementErrorCode.None;
    }

    /// <summary>
    /// Replaces the list's entries with the node's copies and gives the ids of the index after the
    /// last one the node looked at (0 after the top index).
    /// </summary>
    unsafe public ManagementErrorCode EndGetFileList(AsyncResult theAsyncResult, List<FileInfo> theFiles, out byte thePrivateId, out byte thePrefixId, out byte theUniqueId)
    {
      List<NativeMethods.FileCopy> copies = new List<NativeMethods.FileCopy>();
      int nextIndex;
      TALDERIXAppManagementErrorCode error = NativeMethods.DebugEndGetFileList(*(long*)myInternal, (Common.RequestData*)theAsyncResult.myRequestData, copies, &nextIndex);
      thePrivateId = (byte)(nextIndex >> 12);
      thePrefixId = (byte)(nextIndex >> 4);
      theUniqueId = (byte)(nextIndex & 0xF);
      theFiles.Clear();
      foreach (NativeMethods.FileCopy copy in copies)
        theFiles.Add(ToFileInfo(copy));
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Each of the servers that holds the object reports its copy, keyed by its server name; the
    /// private server names are the same servers on the private network. The simulated nodes keep
    /// no metadata cache, so theRefresh changes nothing.
    /// </summary>
    unsafe public ManagementErrorCode GetFileInfo(Guid theFileId, List<int> theServerNames, List<int> thePrivateServerNames, Dictionary<int, FileInfo> theFileInfos, bool theRefresh)
    {
      List<NativeMethods.FileCopy> copies = new List<NativeMethods.FileCopy>();
      TALDERIXAppManagementErrorCode error = NativeMethods.DebugGetFileInfo(*(long*)myInternal, theFileId, theServerNames.ToArray(), thePrivateServerNames.ToArray(), copies);
      foreach (NativeMethods.FileCopy copy in copies)
        theFileInfos[(int)copy.ServerName] = ToFileInfo(copy);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The servers copy the object to themselves.
    /// </summary>
    unsafe public ManagementErrorCode Synchronize(Guid theFileId, IEnumerable<int> theServerNames)
    {
      TALDERIXAppManagementErrorCode error = NativeMethods.DebugSynchronize(*(long*)myInternal, theFileId, new List<int>(theServerNames).ToArray());
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Groups the servers (by name, with their geolocation) into at most theNumberOfGroups groups
    /// of nearby servers.
    /// </summary>
    unsafe public ManagementErrorCode GetServerGroups(Dictionary<int, GeoLocation> theServers, int theNumberOfGroups, ClusterConfigFlags theFlags, List<ServerGroup> theServerGroups)
    {
      List<NativeMethods.ServerLocation> locations = new List<NativeMethods.ServerLocation>();
      foreach (KeyValuePair<int, GeoLocation> server in theServers)
        locations.Add(new NativeMethods.ServerLocation { ServerName = server.Key, Latitude = server.Value.Latitude, Longitude = server.Value.Longitude, Location = server.Value.Location });
      Common.ServerGeoLocation geoLocation;
      Common.CommonBlob14936A groups;
      GCHandle locationHandle = GCHandle.Alloc(locations);
      *(nint*)&geoLocation = GCHandle.ToIntPtr(locationHandle);
      *(nint*)&groups = 0;
      TALDERIXAppManagementErrorCode error = Module1.DebugManagementConfigure((DebugManagementInternal*)myInternal, &geoLocation, theNumberOfGroups, CLRHelper.ToClusterConfigFlags(theFlags), &groups);
      locationHandle.Free();
      if (*(nint*)&groups != 0)
      {
        GCHandle groupsHandle = GCHandle.FromIntPtr(*(nint*)&groups);
        foreach (List<int> group in (List<List<int>>)groupsHandle.Target)
        {
          ServerGroup serverGroup = new ServerGroup();
          serverGroup.Servers = new Dictionary<Int32, GeoLocation>();
          foreach (int serverName in group)
            serverGroup.Servers[serverName] = theServers[serverName];
          theServerGroups.Add(serverGroup);
        }
        groupsHandle.Free();
      }
      return CLRHelper.ToError(error);
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Stop();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
