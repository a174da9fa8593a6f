// Stand-in for the cluster's servers (see README): the file-system domains a gateway cluster
// serves, with their exports, groups and members, and the folders they keep in the object store of
// their storage cluster. Not part of the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeltaNex;

namespace Cluster.Simulation
{
  public sealed partial class SimulatedCluster
  {
    /// <summary>
    /// A group or member of a domain: its name and what the caller gave for it.
    /// </summary>
    internal sealed class Principal
    {
      internal Guid Id;
      internal string Name;
      internal string Password;
      internal object Metadata;
    }

    /// <summary>
    /// One domain (file system). Its metadata, exports and gateway information are kept as the
    /// caller gave them.
    /// </summary>
    internal sealed class Domain
    {
      internal Guid Id;
      internal string Name;
      /// <summary>
      /// The storage cluster's multicast address as a server name.
      /// </summary>
      internal uint StorageCluster;
      internal object Metadata;
      /// <summary>
      /// The root folder, Guid.Empty until the first export creates it.
      /// </summary>
      internal Guid RootId;
      internal readonly Dictionary<Guid, string> FolderNames = new Dictionary<Guid, string>();
      /// <summary>
      /// The exports of each folder: name and export.
      /// </summary>
      internal readonly Dictionary<Guid, List<KeyValuePair<string, object>>> Exports = new Dictionary<Guid, List<KeyValuePair<string, object>>>();
      internal readonly List<Principal> Groups = new List<Principal>();
      internal readonly List<Principal> Members = new List<Principal>();
      internal readonly Dictionary<uint, object> GatewayInformation = new Dictionary<uint, object>();
    }

    /// <summary>
    /// The envelope of a new folder: the header alone, so the folder holds no entry until an
    /// object is created under it.
    /// </summary>
    static readonly byte[] ourEmptyEnvelope = { (byte)'E', (byte)'N', (byte)'V', 8 };

    /// <summary>
    /// The owner and group of what the gateway creates: S-1-5-32-544 (Administrators), in the
    /// 68 bytes an envelope keeps for a SID.
    /// </summary>
    static readonly byte[] ourAdministrators = new byte[] { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 32, 2, 0, 0 }.Concat(new byte[52]).ToArray();

    readonly List<Domain> myDomains = new List<Domain>();

    /// <summary>
    /// The domains in the order they were created.
    /// </summary>
    internal List<Domain> Domains
    {
      get
      {
        lock (Lock)
          return new List<Domain>(myDomains);
      }
    }

    internal Domain FindDomain(Guid theDomainId)
    {
      return Domains.Find(theDomain => theDomain.Id == theDomainId);
    }

    /// <summary>
    /// A new domain; null where one of the name exists.
    /// </summary>
    internal Domain AddDomain(string theName, uint theStorageCluster, object theMetadata)
    {
      lock (Lock)
      {
        if (myDomains.Exists(theDomain => string.Equals(theDomain.Name, theName, StringComparison.OrdinalIgnoreCase)))
          return null;
        Domain domain = new Domain { Id = Guid.NewGuid(), Name = theName, StorageCluster = theStorageCluster, Metadata = theMetadata };
        myDomains.Add(domain);
        return domain;
      }
    }

    /// <summary>
    /// A new folder object with an empty envelope under theParentId.
    /// </summary>
    internal Guid CreateFolder(Guid theParentId)
    {
      Guid folderId = Guid.NewGuid();
      CreateObject(folderId, ObjectAttributes.oaFile | ObjectAttributes.oaInitialized, theParentId);
      WriteObject(folderId, (byte[])ourEmptyEnvelope.Clone());
      return folderId;
    }

    /// <summary>
    /// Adds a content sector for the object created under a folder to the folder's envelope (a
    /// version 8 content record: its id, kind and, for a name, its id as the file system lists
    /// it); nothing where the parent is no folder.
    /// </summary>
    void AddToEnvelope(Guid theParentID, Guid theFileID, ObjectAttributes theAttributes)
    {
      StoredObject folder = FindObject(theParentID);
      if (folder == null || !IsFolder(folder))
        return;
      bool isFolder = (theAttributes & ObjectAttributes.oaFile) != 0;
      byte[] name = System.Text.Encoding.UTF8.GetBytes(theFileID + "\0");
      MemoryStream sector = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(sector);
      writer.Write((byte)1);                                    // a content sector, its length below
      writer.Write(0u);
      writer.Write(theFileID.ToByteArray());
      writer.Write(isFolder ? (byte)1 : (byte)2);               // directory or file
      writer.Write(new byte[3 * 8]);                            // size, used size, disk size
      for (int date = 0; date < 4; date++)                      // created, modified, metadata, accessed
      {
        writer.Write((ulong)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds);
        writer.Write(0u);
      }
      writer.Write(new byte[4 * 4]);                            // scan dates, snapshot date, attributes
      writer.Write(isFolder ? (ushort)0x41ed : (ushort)0x81a4); // mode 40755 or 100644
      writer.Write((ushort)1);                                  // links
      writer.Write(ourAdministrators);
      writer.Write(ourAdministrators);
      writer.Write(0u);                                         // ACL flags
      writer.Write(MulticastAddress);
      writer.Write((ushort)name.Length);
      writer.Write(new byte[7 * 8 + 8 * 2]);                    // sequence, counts, operations, bytes, storage location
      writer.Write(name);
      byte[] bytes = sector.ToArray();
      BitConverter.GetBytes((uint)bytes.Length).CopyTo(bytes, 1);
      lock (Lock)
        WriteObject(theParentID, folder.Data.Concat(bytes).ToArray());
    }

    internal static bool IsFolder(StoredObject theObject)
    {
      return (theObject.Attributes & ObjectAttributes.oaFile) != 0;
    }

    /// <summary>
    /// The objects whose parent is theParentId, by id.
    /// </summary>
    internal SortedDictionary<Guid, StoredObject> Children(Guid theParentId)
    {
      SortedDictionary<Guid, StoredObject> children = new SortedDictionary<Guid, StoredObject>();
      lock (Lock)
      {
        foreach (KeyValuePair<Guid, StoredObject> entry in myObjects)
        {
          if (entry.Value.ParentID == theParentId)
            children[entry.Key] = entry.Value;
        }
      }
      return children;
    }

    /// <summary>
    /// The bytes of the object and of every object below it.
    /// </summary>
    internal ulong UsedSize(Guid theObjectId)
    {
      StoredObject storedObject = FindObject(theObjectId);
      ulong size = (storedObject == null) ? 0 : (ulong)storedObject.Data.Length;
      foreach (Guid child in Children(theObjectId).Keys)
        size += UsedSize(child);
      return size;
    }
  }
}
