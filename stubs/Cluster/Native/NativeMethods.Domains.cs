// Stand-in for the native management client library (see README): the domains of a gateway
// cluster, their file-system tree in the object store, object reads and the antivirus check of the
// policy manager. Not part of the product.
using System;
using System.Collections.Generic;
using Cluster.Simulation;
using DomainManagementInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.DomainManagementInternal;
using ErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode;
using PolicyManagementInternal = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI.PolicyManagementInternal;
using Software = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon.SoftwareComponent;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  internal static unsafe partial class NativeMethods
  {
    /// <summary>
    /// A node of a domain's file system: a folder or a file object of the store.
    /// </summary>
    internal sealed class FilesystemEntry
    {
      internal Guid Id;
      internal Guid ParentId;
      internal string Name;
      internal bool IsFolder;
      internal bool HasExport;
      internal ulong Size;
      internal ulong UsedSize;
      internal ulong DirCount;
      internal ulong FileCount;
      internal TALDERIXApp_Common.ObjectAttributes Attributes;
      internal List<uint> ServerNames;
      /// <summary>
      /// Milliseconds since 1 January 1970 UTC, as are the other times.
      /// </summary>
      internal ulong CreateTime;
      internal ulong ModifyTime;
      internal ulong MetadataTime;
      internal ulong AccessTime;
      internal ushort Mode;
      internal TALDERIXApp_Common.ObjectTier Tier;
      internal TALDERIXApp_Common.ObjectEncoding Coding;
    }

    /// <summary>
    /// The gateway cluster answers through any of its gateway nodes that answers.
    /// </summary>
    static ErrorCode DomainRequest(DomainManagementInternal* self, Func<SimulatedCluster, ErrorCode> theWork)
    {
      SimulatedCluster cluster = Target<SimulatedCluster>(self->myTarget);
      if (cluster == null)
        return ErrorCode.NotFound;
      if (Members(cluster.MulticastAddress, Software.Gateway).Count == 0)
        return ErrorCode.NetworkFailed;
      return theWork(cluster);
    }

    /// <summary>
    /// Counts the operation on the gateway node that serves the cluster's requests: the first of
    /// its gateway nodes that answers.
    /// </summary>
    static void CountGateway(SimulatedCluster theCluster, GatewayOperation theOperation, ulong theBytes)
    {
      List<SimulatedNode> nodes = Members(theCluster.MulticastAddress, Software.Gateway);
      if (nodes.Count > 0)
        nodes[0].Count(theOperation, theBytes);
    }

    /// <summary>
    /// The gateway node that answers the request (the first of the cluster's that answer) logs it
    /// in its traffic log; theError is handed on.
    /// </summary>
    static ErrorCode GatewayTraffic(DomainManagementInternal* self, string theRequest, object theSubject, ErrorCode theError)
    {
      SimulatedCluster cluster = Target<SimulatedCluster>(self->myTarget);
      List<SimulatedNode> gateways = (cluster == null) ? new List<SimulatedNode>() : Members(cluster.MulticastAddress, Software.Gateway);
      if (gateways.Count > 0)
        gateways[0].WriteGatewayTraffic(theRequest, theSubject, theError);
      return theError;
    }

    /// <summary>
    /// theWork on a domain of the cluster, under the cluster's lock; NotFound for an unknown
    /// domain, InvalidArgument for an empty name.
    /// </summary>
    static ErrorCode DomainCommand(DomainManagementInternal* self, Guid theDomainId, string theName, Func<SimulatedCluster, SimulatedCluster.Domain, ErrorCode> theWork)
    {
      return DomainRequest(self, theCluster =>
      {
        SimulatedCluster.Domain domain = theCluster.FindDomain(theDomainId);
        if (domain == null)
          return ErrorCode.NotFound;
        if (string.IsNullOrEmpty(theName))
          return ErrorCode.InvalidArgument;
        lock (theCluster.Lock)
          return theWork(theCluster, domain);
      });
    }

    /// <summary>
    /// The first theMaxCount domains and how many there are.
    /// </summary>
    internal static int DomainManagementGetDomains(DomainManagementInternal* self, uint theMaxCount, List<SimulatedCluster.Domain> theDomains, uint* theCount)
    {
      *theCount = 0;
      uint count = 0;
      ErrorCode error = DomainRequest(self, theCluster =>
      {
        List<SimulatedCluster.Domain> domains = theCluster.Domains;
        count = (uint)domains.Count;
        theDomains.AddRange(domains.GetRange(0, (int)Math.Min(theMaxCount, count)));
        return ErrorCode.None;
      });
      *theCount = count;
      return (int)error;
    }

    internal static int DomainManagementGetDomain(DomainManagementInternal* self, Guid theDomainId, List<SimulatedCluster.Domain> theDomain)
    {
      return (int)DomainRequest(self, theCluster =>
      {
        SimulatedCluster.Domain domain = theCluster.FindDomain(theDomainId);
        if (domain == null)
          return ErrorCode.NotFound;
        theDomain.Add(domain);
        return ErrorCode.None;
      });
    }

    /// <summary>
    /// The domain keeps its files in the storage cluster of the given multicast address.
    /// </summary>
    internal static int DomainManagementCreateDomain(DomainManagementInternal* self, uint theStorageCluster, string theName, object theMetadata, Guid* theDomainId)
    {
      Guid domainId = Guid.Empty;
      ErrorCode error = DomainRequest(self, theCluster =>
      {
        if (string.IsNullOrEmpty(theName) || theMetadata == null)
          return ErrorCode.InvalidArgument;
        if (SimulatedCluster.Find(theStorageCluster) == null)
          return ErrorCode.NotFound;
        SimulatedCluster.Domain domain = theCluster.AddDomain(theName, theStorageCluster, theMetadata);
        if (domain == null)
          return ErrorCode.AlreadyExists;
        domainId = domain.Id;
        return ErrorCode.None;
      });
      *theDomainId = domainId;
      GatewayTraffic(self, "CreateDomain", theName, error);
      return (int)error;
    }

    /// <summary>
    /// What the gateway node serves of the domain (its public addresses, DNS and name).
    /// </summary>
    internal static int DomainManagementSetDomainInformation(DomainManagementInternal* self, uint theServerName, Guid theDomainId, object theMetadata)
    {
      return (int)DomainRequest(self, theCluster =>
      {
        SimulatedCluster.Domain domain = theCluster.FindDomain(theDomainId);
        if (domain == null)
          return ErrorCode.NotFound;
        return NodeCommand(theCluster.MulticastAddress, theServerName, "set information of domain " + domain.Name, theNode =>
        {
          if (!theNode.Has(Software.Gateway))
            return ErrorCode.NotFound;
          lock (theCluster.Lock)
            domain.GatewayInformation[theServerName] = theMetadata;
          return ErrorCode.None;
        });
      });
    }

    /// <summary>
    /// True for an object of the domain's tree: the root or an object below it.
    /// </summary>
    static bool InDomain(SimulatedCluster theStorage, SimulatedCluster.Domain theDomain, SimulatedCluster.StoredObject theObject)
    {
      for (SimulatedCluster.StoredObject parent = theObject; parent != null; parent = theStorage.FindObject(parent.ParentID))
      {
        if (parent.ParentID == theDomain.Id)
          return true;
      }
      return false;
    }

    /// <summary>
    /// The folder of the domain's tree, or null.
    /// </summary>
    static SimulatedCluster.StoredObject FindFolder(SimulatedCluster theStorage, SimulatedCluster.Domain theDomain, Guid theFolderId)
    {
      SimulatedCluster.StoredObject folder = theStorage.FindObject(theFolderId);
      return (InDomain(theStorage, theDomain, folder) && SimulatedCluster.IsFolder(folder)) ? folder : null;
    }

    /// <summary>
    /// Exports a folder (Guid.Empty: the root, which the first export creates); an export's name
    /// is used once per domain.
    /// </summary>
    internal static int DomainManagementCreateDomainExport(DomainManagementInternal* self, Guid theDomainId, Guid theFolderId, string theName, object theExport, Guid* theExportedFolderId)
    {
      Guid folderId = Guid.Empty;
      ErrorCode error = DomainCommand(self, theDomainId, theName, (theCluster, theDomain) =>
      {
        SimulatedCluster storage = SimulatedCluster.Find(theDomain.StorageCluster);
        foreach (List<KeyValuePair<string, object>> exports in theDomain.Exports.Values)
        {
          if (exports.Exists(theOther => string.Equals(theOther.Key, theName, StringComparison.OrdinalIgnoreCase)))
            return ErrorCode.AlreadyExists;
        }
        if (theFolderId == Guid.Empty)
        {
          if (theDomain.RootId == Guid.Empty)
          {
            theDomain.RootId = storage.CreateFolder(theDomain.Id);
            theDomain.FolderNames[theDomain.RootId] = theDomain.Name;
            CountGateway(theCluster, GatewayOperation.Create, (ulong)storage.FindObject(theDomain.RootId).Data.Length);
          }
          folderId = theDomain.RootId;
        }
        else if (FindFolder(storage, theDomain, theFolderId) != null)
          folderId = theFolderId;
        else
          return ErrorCode.NotFound;
        if (!theDomain.Exports.ContainsKey(folderId))
          theDomain.Exports[folderId] = new List<KeyValuePair<string, object>>();
        theDomain.Exports[folderId].Add(new KeyValuePair<string, object>(theName, theExport));
        CountGateway(theCluster, GatewayOperation.Setattr, 0);
        return ErrorCode.None;
      });
      *theExportedFolderId = folderId;
      GatewayTraffic(self, "CreateExport", theName + " of " + folderId, error);
      return (int)error;
    }

    /// <summary>
    /// A group or member; its name is used once per domain.
    /// </summary>
    static int AddPrincipal(DomainManagementInternal* self, Guid theDomainId, string theName, string thePassword, object theMetadata, bool theIsGroup, Guid* theId)
    {
      Guid id = Guid.Empty;
      ErrorCode error = DomainCommand(self, theDomainId, theName, (theCluster, theDomain) =>
      {
        List<SimulatedCluster.Principal> principals = theIsGroup ? theDomain.Groups : theDomain.Members;
        if (principals.Exists(thePrincipal => string.Equals(thePrincipal.Name, theName, StringComparison.OrdinalIgnoreCase)))
          return ErrorCode.AlreadyExists;
        id = Guid.NewGuid();
        principals.Add(new SimulatedCluster.Principal { Id = id, Name = theName, Password = thePassword, Metadata = theMetadata });
        return ErrorCode.None;
      });
      *theId = id;
      GatewayTraffic(self, theIsGroup ? "CreateGroup" : "CreateMember", theName, error);
      return (int)error;
    }

    internal static int DomainManagementCreateDomainGroup(DomainManagementInternal* self, Guid theDomainId, string theName, object theMetadata, Guid* theGroupId)
    {
      return AddPrincipal(self, theDomainId, theName, null, theMetadata, true, theGroupId);
    }

    internal static int DomainManagementCreateDomainMember(DomainManagementInternal* self, Guid theDomainId, string theName, string thePassword, object theMetadata, Guid* theMemberId)
    {
      return AddPrincipal(self, theDomainId, theName, thePassword, theMetadata, false, theMemberId);
    }

    /// <summary>
    /// The entry of an object of the domain's tree; a folder counts what lies below it. The
    /// domain's names and exports are read under its gateway cluster's lock.
    /// </summary>
    static FilesystemEntry ToEntry(SimulatedCluster theCluster, SimulatedCluster theStorage, SimulatedCluster.Domain theDomain, Guid theId, SimulatedCluster.StoredObject theObject)
    {
      FilesystemEntry entry = new FilesystemEntry { Id = theId, ParentId = theObject.ParentID, IsFolder = SimulatedCluster.IsFolder(theObject), Size = (ulong)theObject.Data.Length };
      string name;
      lock (theCluster.Lock)
      {
        entry.Name = theDomain.FolderNames.TryGetValue(theId, out name) ? name : theId.ToString();
        entry.HasExport = theDomain.Exports.ContainsKey(theId);
      }
      entry.UsedSize = theStorage.UsedSize(theId);
      foreach (SimulatedCluster.StoredObject child in theStorage.Children(theId).Values)
      {
        if (SimulatedCluster.IsFolder(child))
          entry.DirCount++;
        else
          entry.FileCount++;
      }
      entry.Attributes = (((theObject.Attributes & MeltaNex.ObjectAttributes.oaBlock) != 0) ? TALDERIXApp_Common.ObjectAttributes.Extent : 0) | (entry.IsFolder ? TALDERIXApp_Common.ObjectAttributes.Envelope : 0);
      // The holders of the copies by private server name, as the cluster's members are named in
      // its configuration; a holder whose management address has changed since is not found.
      entry.ServerNames = new List<uint>();
      foreach (uint serverName in theStorage.Holders(theId))
      {
        SimulatedNode holder = SimulatedCluster.FindNode(serverName);
        if (holder != null)
          entry.ServerNames.Add(holder.PrivateServerName);
      }
      entry.CreateTime = ToMilliseconds(theObject.Created);
      entry.ModifyTime = entry.MetadataTime = ToMilliseconds(theObject.Modified);
      entry.AccessTime = ToMilliseconds(theObject.Accessed);
      // The mode a folder's envelope records for it (40755 or 100644), the file system's default
      // tier, and the coding of the copies the store keeps (Default, the cluster's setting, where
      // no coding keeps that many copies).
      entry.Mode = entry.IsFolder ? (ushort)0x41ed : (ushort)0x81a4;
      entry.Tier = (TALDERIXApp_Common.ObjectTier)Enum.Parse(typeof(TALDERIXApp_Common.ObjectTier), theDomain.Metadata.GetType().GetField("DefaultTier").GetValue(theDomain.Metadata).ToString());
      Enum.TryParse("Copies_" + theStorage.DefaultFileCopies, out entry.Coding);
      return entry;
    }

    /// <summary>
    /// The folders and files under theParentId (Guid.Empty: the domain's root folder), at most
    /// theMaxCount, and how many there are.
    /// </summary>
    internal static int DomainManagementListFilesystem(DomainManagementInternal* self, Guid theDomainId, Guid theParentId, uint theMaxCount, List<FilesystemEntry> theEntries, uint* theCount)
    {
      uint count = 0;
      ErrorCode error = DomainRequest(self, theCluster =>
      {
        SimulatedCluster.Domain domain = theCluster.FindDomain(theDomainId);
        if (domain == null)
          return ErrorCode.NotFound;
        SimulatedCluster storage = SimulatedCluster.Find(domain.StorageCluster);
        SortedDictionary<Guid, SimulatedCluster.StoredObject> children = new SortedDictionary<Guid, SimulatedCluster.StoredObject>();
        if (theParentId == Guid.Empty)
        {
          if (domain.RootId != Guid.Empty && storage.FindObject(domain.RootId) != null)
            children[domain.RootId] = storage.FindObject(domain.RootId);
        }
        else if (FindFolder(storage, domain, theParentId) != null)
          children = storage.Children(theParentId);
        else
          return ErrorCode.NotFound;
        count = (uint)children.Count;
        foreach (KeyValuePair<Guid, SimulatedCluster.StoredObject> child in children)
        {
          if (theEntries.Count >= theMaxCount)
            break;
          theEntries.Add(ToEntry(theCluster, storage, domain, child.Key, child.Value));
        }
        CountGateway(theCluster, GatewayOperation.Readdir, 0);
        return ErrorCode.None;
      });
      *theCount = count;
      GatewayTraffic(self, "ListFilesystem", theParentId, error);
      return (int)error;
    }

    /// <summary>
    /// The properties of a folder or file of any domain, read through the node of the private
    /// server name.
    /// </summary>
    internal static int DomainManagementGetFileProperties(DomainManagementInternal* self, Guid theId, uint thePrivateServerName, List<FilesystemEntry> theEntry)
    {
      return (int)GatewayTraffic(self, "GetFileProperties", theId, DomainRequest(self, theCluster =>
      {
        SimulatedNode node = SimulatedCluster.AllNodes.Find(theNode => theNode.PrivateServerName == thePrivateServerName);
        if (node == null)
          return ErrorCode.NotFound;
        if (!node.PoweredOn)
          return ErrorCode.NetworkFailed;
        foreach (SimulatedCluster.Domain domain in theCluster.Domains)
        {
          SimulatedCluster storage = SimulatedCluster.Find(domain.StorageCluster);
          SimulatedCluster.StoredObject storedObject = storage.FindObject(theId);
          if (InDomain(storage, domain, storedObject))
          {
            theEntry.Add(ToEntry(theCluster, storage, domain, theId, storedObject));
            CountGateway(theCluster, GatewayOperation.Getattr, 0);
            return ErrorCode.None;
          }
        }
        return ErrorCode.NotFound;
      }));
    }

    /// <summary>
    /// Reads from theOffset as much of the object as the buffer holds; theRemaining counts the
    /// bytes from theOffset to the end, those read included. The object is looked for in the
    /// storage clusters of the domains and in the gateway's own cluster.
    /// </summary>
    internal static int DomainManagementReadObjectData(DomainManagementInternal* self, Guid theObjectId, ulong theOffset, byte[] theBuffer, uint* theRead, uint* theRemaining)
    {
      *theRead = 0;
      *theRemaining = 0;
      byte[] data = null;
      SimulatedCluster gateway = null;
      ErrorCode error = DomainRequest(self, theCluster =>
      {
        gateway = theCluster;
        List<uint> storages = theCluster.Domains.ConvertAll(theDomain => theDomain.StorageCluster);
        storages.Add(theCluster.MulticastAddress);
        foreach (uint storage in storages)
        {
          SimulatedCluster storageCluster = SimulatedCluster.Find(storage);
          SimulatedCluster.StoredObject storedObject = storageCluster.FindObject(theObjectId);
          if (storedObject != null)
          {
            storageCluster.Count(theObjectId, StorageOperation.OpenReadClose);
            data = storedObject.Data;
            return ErrorCode.None;
          }
        }
        return ErrorCode.NotFound;
      });
      GatewayTraffic(self, "ReadObjectData", theObjectId, error);
      if (error != ErrorCode.None)
        return (int)error;
      if (theOffset > (ulong)data.Length)
        return (int)ErrorCode.InvalidArgument;
      *theRemaining = (uint)(data.Length - (long)theOffset);
      *theRead = (uint)Math.Min(*theRemaining, theBuffer.Length);
      Array.Copy(data, (long)theOffset, theBuffer, 0, *theRead);
      CountGateway(gateway, GatewayOperation.Read, *theRead);
      return (int)ErrorCode.None;
    }

    /// <summary>
    /// Checks the form of the antivirus settings: one or more Server:host:port entries, as
    /// AntivirusServer.GetConnectionString builds them (separated by semicolons), and timeouts
    /// above zero. No antivirus server is called: the simulated cluster has none.
    /// </summary>
    internal static void PolicyManagementVerifyAntivirusConfiguration(PolicyManagementInternal* self, TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, ushort theProvider, string theConnectionString, ushort theTimeout, ushort theBackgroundScanTimeout)
    {
      theError->myCode = (int)ErrorCode.InvalidArgument;
      if (Target<SimulatedCluster>(self->myTarget) == null)
      {
        theError->myCode = (int)ErrorCode.NotFound;
        return;
      }
      if (theProvider == 0 || theTimeout == 0 || theBackgroundScanTimeout == 0 || string.IsNullOrWhiteSpace(theConnectionString))
        return;
      foreach (string server in theConnectionString.Split(';', StringSplitOptions.RemoveEmptyEntries))
      {
        string[] parts = server.Trim().Split(':');
        ushort port;
        if (parts.Length != 3 || parts[0] != "Server" || Uri.CheckHostName(parts[1]) == UriHostNameType.Unknown || !ushort.TryParse(parts[2], out port) || port == 0)
          return;
      }
      theError->myCode = (int)ErrorCode.None;
    }
  }
}
