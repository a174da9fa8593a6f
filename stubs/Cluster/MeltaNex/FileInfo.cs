// Stand-in for the native data-path client library (MeltaNex): the metadata of one object, which
// TALDERIXAppAPI.FileInfo wraps, and the calls that open, create and delete the object in the
// simulated cluster. Not part of the product.
using System;
using MeltaNex.sysnet;
using Cluster.Simulation;

namespace MeltaNex
{
  /// <summary>
  /// What Refresh last read about one object of the cluster.
  /// </summary>
  public unsafe struct FileInfo
  {
    uint myMulticastAddress;
    Guid myFileID;
    byte myExists;
    ObjectAttributes myAttributes;
    Guid myParentID;
    ulong myFileSize;

    public FileInfo(uint theMulticastAddress, Guid theFileID)
    {
      myMulticastAddress = theMulticastAddress;
      myFileID = theFileID;
    }

    public bool Exists()
    {
      return myExists != 0;
    }

    public ObjectAttributes Attributes()
    {
      return myAttributes;
    }

    public Guid ParentID()
    {
      return myParentID;
    }

    public ulong FileSize()
    {
      return myFileSize;
    }

    /// <summary>
    /// Reads the object's metadata from the cluster again.
    /// </summary>
    public CalbezoError Refresh()
    {
      myExists = 0;
      SimulatedCluster.StoredObject storedObject;
      CalbezoError error = Multicast.FindObject(myMulticastAddress, myFileID, out storedObject);
      if (error != CalbezoError.None)
      {
        return error;
      }
      Multicast.Find(myMulticastAddress).Count(myFileID, StorageOperation.GetFileInfo);
      myExists = 1;
      myAttributes = storedObject.Attributes;
      myParentID = storedObject.ParentID;
      myFileSize = (ulong)storedObject.Data.Length;
      return CalbezoError.None;
    }

    /// <summary>
    /// Opens the object into the given stream, for reading only unless theWritable is set.
    /// </summary>
    public CalbezoError Open(FileStream* theStream, bool theWritable)
    {
      SimulatedCluster.StoredObject storedObject;
      CalbezoError error = Multicast.FindObject(myMulticastAddress, myFileID, out storedObject);
      if (error != CalbezoError.None)
      {
        return error;
      }
      Multicast.Find(myMulticastAddress).Count(myFileID, StorageOperation.Open);
      *theStream = new FileStream(myMulticastAddress, myFileID, storedObject.Data, theWritable);
      return CalbezoError.None;
    }

    /// <summary>
    /// Stores a new empty object under this id, in place of any object it had.
    /// </summary>
    public CalbezoError Create()
    {
      SimulatedCluster cluster = Multicast.Find(myMulticastAddress);
      if (cluster == null)
      {
        return CalbezoError.FailedSession;
      }
      cluster.CreateObject(myFileID, ObjectAttributes.oaInitialized, Guid.Empty);
      return Refresh();
    }

    public CalbezoError Delete()
    {
      SimulatedCluster cluster = Multicast.Find(myMulticastAddress);
      if (cluster == null)
      {
        return CalbezoError.FailedSession;
      }
      if (!cluster.DeleteObject(myFileID))
      {
        return CalbezoError.FileNotFound;
      }
      myExists = 0;
      return CalbezoError.None;
    }
  }
}
