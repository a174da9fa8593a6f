// Stand-in for the native data-path client library (MeltaNex): an open object, which
// TALDERIXAppAPI.FileStream wraps. Not part of the product.
using System;
using System.IO;
using System.Runtime.InteropServices;
using MeltaNex.sysnet;
using Cluster.Simulation;

namespace MeltaNex
{
  /// <summary>
  /// Reads and writes a working copy of the object's bytes, taken when it was opened. Close
  /// stores the copy in the cluster if it was changed; Revert takes it again from the cluster.
  /// </summary>
  public unsafe struct FileStream
  {
    uint myMulticastAddress;
    Guid myFileID;
    /// <summary>
    /// A GCHandle of the working copy, a MemoryStream.
    /// </summary>
    IntPtr myWorkingCopy;
    byte myWritable;
    byte myChanged;

    internal FileStream(uint theMulticastAddress, Guid theFileID, byte[] theData, bool theWritable)
    {
      myMulticastAddress = theMulticastAddress;
      myFileID = theFileID;
      myWorkingCopy = GCHandle.ToIntPtr(GCHandle.Alloc(NewWorkingCopy(theData)));
      myWritable = theWritable ? (byte)1 : (byte)0;
      myChanged = 0;
    }

    MemoryStream WorkingCopy
    {
      get { return (MemoryStream)GCHandle.FromIntPtr(myWorkingCopy).Target; }
    }

    static MemoryStream NewWorkingCopy(byte[] theData)
    {
      MemoryStream workingCopy = new MemoryStream();
      workingCopy.Write(theData, 0, theData.Length);
      workingCopy.Position = 0;
      return workingCopy;
    }

    public long Length()
    {
      return WorkingCopy.Length;
    }

    /// <summary>
    /// Reads up to theCount bytes from the current position; 0 at the end of the object. The read
    /// is counted by the cluster's nodes while the cluster is there.
    /// </summary>
    public int Read(byte* theBuffer, int theCount)
    {
      SimulatedCluster cluster = Multicast.Find(myMulticastAddress);
      if (cluster != null)
      {
        cluster.Count(myFileID, StorageOperation.ReadBlock);
      }
      return WorkingCopy.Read(new Span<byte>(theBuffer, theCount));
    }

    public CalbezoError Write(byte* theBuffer, int theCount)
    {
      if (myWritable == 0)
      {
        return CalbezoError.InvalidOperation;
      }
      WorkingCopy.Write(new ReadOnlySpan<byte>(theBuffer, theCount));
      myChanged = 1;
      return CalbezoError.None;
    }

    /// <summary>
    /// Cuts the object or extends it with zeros.
    /// </summary>
    public CalbezoError SetLength(long theLength)
    {
      if (myWritable == 0)
      {
        return CalbezoError.InvalidOperation;
      }
      WorkingCopy.SetLength(theLength);
      myChanged = 1;
      return CalbezoError.None;
    }

    /// <summary>
    /// Drops the writes since the object was opened or last stored, and starts again at its
    /// first byte.
    /// </summary>
    public CalbezoError Revert()
    {
      SimulatedCluster.StoredObject storedObject;
      CalbezoError error = Multicast.FindObject(myMulticastAddress, myFileID, out storedObject);
      if (error != CalbezoError.None)
      {
        return error;
      }
      GCHandle workingCopy = GCHandle.FromIntPtr(myWorkingCopy);
      workingCopy.Target = NewWorkingCopy(storedObject.Data);
      myChanged = 0;
      return CalbezoError.None;
    }

    /// <summary>
    /// Stores a changed working copy in the cluster and frees it.
    /// </summary>
    public CalbezoError Close()
    {
      CalbezoError error = CalbezoError.None;
      SimulatedCluster cluster = Multicast.Find(myMulticastAddress);
      if (myChanged != 0)
      {
        if (cluster == null || !cluster.WriteObject(myFileID, WorkingCopy.ToArray()))
        {
          error = CalbezoError.FileNotFound;
        }
      }
      if (error == CalbezoError.None && cluster != null)
      {
        cluster.Count(myFileID, StorageOperation.Close);
      }
      GCHandle.FromIntPtr(myWorkingCopy).Free();
      myWorkingCopy = IntPtr.Zero;
      return error;
    }
  }
}
