// Stand-in for the cluster's servers: the object store of the simulated cluster, shared by the
// data-path library and the management library (see README). Not part of the product.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using MeltaNex;

namespace Cluster.Simulation
{
  public sealed partial class SimulatedCluster
  {
    /// <summary>
    /// One object of the store. Its bytes are replaced whole, never changed in place.
    /// </summary>
    public sealed class StoredObject
    {
      public byte[] Data { get; internal set; }
      public ObjectAttributes Attributes { get; internal set; }
      public Guid ParentID { get; internal set; }
      /// <summary>
      /// When the object was created, last written and last read (UTC).
      /// </summary>
      public DateTime Created { get; internal set; }
      public DateTime Modified { get; internal set; }
      public DateTime Accessed { get; internal set; }
    }

    readonly Dictionary<Guid, StoredObject> myObjects = new Dictionary<Guid, StoredObject>();

    /// <summary>
    /// The copies the store keeps of a new object: the copies attribute of this cluster in the
    /// settings file.
    /// </summary>
    public int DefaultFileCopies
    {
      get
      {
        XElement element = ClusterSettings.Load().Root.Elements("cluster")
          .First(theElement => ClusterSettings.ToServerName(IPAddress.Parse((string)theElement.Attribute("multicast"))) == MulticastAddress);
        return (int)element.Attribute("copies");
      }
    }

    /// <summary>
    /// The object of the given id, or null.
    /// </summary>
    public StoredObject FindObject(Guid theFileID)
    {
      lock (Lock)
      {
        StoredObject storedObject;
        myObjects.TryGetValue(theFileID, out storedObject);
        return storedObject;
      }
    }

    /// <summary>
    /// Stores a new empty object under the id, in place of any object it had; a parent folder's
    /// envelope records it.
    /// </summary>
    public StoredObject CreateObject(Guid theFileID, ObjectAttributes theAttributes, Guid theParentID)
    {
      StoredObject storedObject = new StoredObject { Data = new byte[0], Attributes = theAttributes, ParentID = theParentID, Created = DateTime.UtcNow };
      storedObject.Modified = storedObject.Accessed = storedObject.Created;
      lock (Lock)
      {
        myObjects[theFileID] = storedObject;
      }
      Count(theFileID, StorageOperation.Create);
      AddToEnvelope(theParentID, theFileID, theAttributes);
      return storedObject;
    }

    /// <summary>
    /// Replaces the bytes of an object; false where there is no such object.
    /// </summary>
    public bool WriteObject(Guid theFileID, byte[] theData)
    {
      lock (Lock)
      {
        StoredObject storedObject;
        if (!myObjects.TryGetValue(theFileID, out storedObject))
        {
          return false;
        }
        storedObject.Data = theData;
        storedObject.Modified = DateTime.UtcNow;
      }
      Count(theFileID, StorageOperation.Write);
      return true;
    }

    public bool DeleteObject(Guid theFileID)
    {
      lock (Lock)
      {
        if (!myObjects.Remove(theFileID))
        {
          return false;
        }
      }
      Count(theFileID, StorageOperation.Delete);
      return true;
    }
  }
}
