/*
 * Wraps a native gateway cluster object and two helpers for each cluster: one checks policy
 * settings, the other works with domains, members, groups, exports and files. Managed arguments
 * become native ones on the way down, and native results become the public types on the way back.
 * GatewayCluster.Start creates the native object with a status callback and an interval. The
 * native worker then reports each node through OnStatus into one reused status object.
 * GetPolicyManagement and GetDomainManagement create their helper on first use from the cluster's
 * address and keep it until Stop. Long operations pair Begin and End calls through a cookie, and
 * slots go down one lower than the caller gives them.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway
{
  /// <summary>
  /// Checks policy settings against a gateway cluster. GatewayCluster.GetPolicyManagement creates
  /// and starts it, and GatewayCluster.Stop stops and disposes it.
  /// </summary>
  unsafe public class PolicyManagement : System.IDisposable
  {
    GatewayCluster myCluster;
    /// <summary>
    /// Native policy object created by Start. It is null before Start and after Stop, so a repeated
    /// Stop does nothing.
    /// </summary>
    void* myInternal = null;

    /// <summary>
    /// Dispose(true) calls this, and it only runs Stop.
    /// </summary>
    unsafe void Destroy() // destructor
    {
      Stop();
    }

    internal PolicyManagement()
    {
    }

    /// <summary>
    /// Creates the native object from the cluster's address, so the cluster must have been started
    /// first. VerifyAntivirusConfiguration passes myInternal, so it needs this call to have run.
    /// </summary>
    unsafe internal void Start(GatewayCluster theCluster)
    {
      myCluster = theCluster;
      myInternal = NativeMethods.PolicyManagementCreate((uint)CLRHelper.ToServerName(theCluster.ClusterAddress));
    }

    /// <summary>
    /// Checks the antivirus settings: the connection string's Server:host:port entries and the
    /// timeouts.
    /// </summary>
    unsafe public ManagementError VerifyAntivirusConfiguration(UInt16 theProvider, String theConnectionString, UInt16 theTimeout, UInt16 theBackgroundScanTimeout)
    {
      // The native call fills this error record through its pointer. ToError then turns the whole
      // record, not only a code, into the public ManagementError.
      TALDERIXAppManagementError error;
      NativeMethods.PolicyManagementVerifyAntivirusConfiguration((PolicyManagementInternal*)myInternal, &error, theProvider, theConnectionString, theTimeout, theBackgroundScanTimeout);
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// GatewayCluster.Stop calls this and then Dispose, which reaches Stop again through Destroy.
    /// Because myInternal is set to null after Delete, that second call frees nothing.
    /// </summary>
    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
    }

    /// <summary>
    /// With theDisposing false nothing is freed; the callers shown always pass true.
    /// </summary>
    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Destroy();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Reads and changes a gateway cluster's domains, members, groups, exports and files. Only
  /// GatewayCluster.GetDomainManagement creates and starts it.
  /// </summary>
  unsafe public class DomainManagement : System.IDisposable
  {
    GatewayCluster myCluster;
    /// <summary>
    /// Native domain object created by Start, and null before it and after Stop. Each call below
    /// passes it cast to DomainManagementInternal*.
    /// </summary>
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    public ManagementErrorCode GetISCSITarget(System.Guid theTargetId, out GatewayISCSITargetDetailed theTarget)
    {
      theTarget = null;
      return ManagementErrorCode.None;
    }

    /// <summary>
    /// A domain as the cluster keeps it, with the flags of its metadata.
    /// </summary>
    static GatewayDomain ToDomain(Cluster.Simulation.SimulatedCluster.Domain theDomain)
    {
      GatewayDomain domain = new GatewayDomain();
      // The storage cluster's native server name is turned back into the public address form by
      // CLRHelper.ToIPAddress.
      domain.StorageCluster = CLRHelper.ToIPAddress(theDomain.StorageCluster);
      domain.DomainId = theDomain.Id;
      domain.Name = theDomain.Name;
      // The domain's Metadata must be a GatewayDomainMetadata. Any other type throws
      // InvalidCastException, and a null one throws when Flags is read.
      domain.Flags = ((GatewayDomainMetadata)theDomain.Metadata).Flags;
      return domain;
    }

    /// <summary>
    /// Replaces the list's entries with the first theMaxCount domains; theCount gives how many
    /// there are, so a caller that asked for fewer asks again.
    /// </summary>
    unsafe public ManagementErrorCode GetDomains(UInt32 theMaxCount, List<GatewayDomain> theDomains, out UInt32 theCount)
    {
      // The native call fills this list and writes the total into count. Locals are used because
      // an out parameter's address cannot be taken without pinning it.
      List<Cluster.Simulation.SimulatedCluster.Domain> domains = new List<Cluster.Simulation.SimulatedCluster.Domain>();
      UInt32 count;
      int error = NativeMethods.DomainManagementGetDomains((DomainManagementInternal*)myInternal, theMaxCount, domains, &count);
      theCount = count;
      // The caller's list is cleared whatever the result, and then holds whatever domains came
      // back, even after a failure.
      theDomains.Clear();
      foreach (Cluster.Simulation.SimulatedCluster.Domain domain in domains)
        theDomains.Add(ToDomain(domain));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode GetDomain(Guid theDomainId, out GatewayDomain theDomain, out GatewayDomainMetadata theMetadata)
    {
      List<Cluster.Simulation.SimulatedCluster.Domain> domains = new List<Cluster.Simulation.SimulatedCluster.Domain>();
      // The lookup answers with a list. When it is empty, no domain was found and both outputs are
      // null.
      int error = NativeMethods.DomainManagementGetDomain((DomainManagementInternal*)myInternal, theDomainId, domains);
      theDomain = (domains.Count > 0) ? ToDomain(domains[0]) : null;
      theMetadata = (domains.Count > 0) ? (GatewayDomainMetadata)domains[0].Metadata : null;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The domain keeps its files in the storage cluster of the multicast address given.
    /// </summary>
    unsafe public ManagementErrorCode CreateDomain(Int64 theStorageCluster, String theName, GatewayDomainMetadata theMetadata, out Guid theDomainId)
    {
      Guid domainId;
      // The storage cluster's multicast address arrives as an Int64 and goes down as a 32-bit
      // server name.
      int error = NativeMethods.DomainManagementCreateDomain((DomainManagementInternal*)myInternal, (uint)CLRHelper.ToServerName(theStorageCluster), theName, theMetadata, &domainId);
      theDomainId = domainId;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// What the gateway node of the server name serves of the domain.
    /// </summary>
    unsafe public ManagementErrorCode SetDomainInformation(UInt32 theServerName, Guid theDomainId, GatewayDomainGatewayMetadata theMetadata)
    {
      int error = NativeMethods.DomainManagementSetDomainInformation((DomainManagementInternal*)myInternal, theServerName, theDomainId, theMetadata);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Exports the folder (Guid.Empty: the domain's root, which the first export creates); the
    /// flags become the export's options.
    /// </summary>
    unsafe public ManagementErrorCode CreateDomainExport(Guid theDomainId, Guid theFilesystemNodeId, String theName, GatewayExportType theTypes, Byte[] theS3AccountSid, String theS3ApiEndpoint, String theS3WebsiteEndpoint, String theS3WebsiteBucketDomains, String theNFSAccessFilter, String thePath, List<GatewayAce> theCIFSFileSecurity, String theCIFSAccessFilter, GatewayExportFlags theFlags, Boolean theEnabled)
    {
      // All of the export's settings are gathered into one metadata object, which reaches the
      // native call inside a GatewayExport together with thePath.
      GatewayExportMetadata metadata = new GatewayExportMetadata();
      metadata.Name = theName;
      metadata.Types = theTypes;
      metadata.Enabled = theEnabled;
      metadata.S3AccountSid = theS3AccountSid;
      metadata.S3ApiEndpoint = theS3ApiEndpoint;
      metadata.S3WebsiteEndpoint = theS3WebsiteEndpoint;
      metadata.S3WebsiteBucketDomains = theS3WebsiteBucketDomains;
      metadata.NFSAccessFilter = theNFSAccessFilter;
      metadata.CIFSFileSecurity = theCIFSFileSecurity;
      metadata.CIFSAccessFilter = theCIFSAccessFilter;
      // Each flag becomes one boolean. For example, NFSAllowRootAccess | CIFSEncrypted sets only
      // those two options, and every other option below stays false.
      metadata.NFSAllowRootAccess = (theFlags & GatewayExportFlags.NFSAllowRootAccess) != 0;
      metadata.NFSAllowAnonymous = (theFlags & GatewayExportFlags.NFSAllowAnonymous) != 0;
      metadata.NFSUse32bitINodes = (theFlags & GatewayExportFlags.NFSUse32bitINodes) != 0;
      metadata.NFSDisableShareModeCheck = (theFlags & GatewayExportFlags.NFSDisableShareModeCheck) != 0;
      metadata.NFSDisableDelegates = (theFlags & GatewayExportFlags.NFSDisableDelegates) != 0;
      metadata.NFSDisableSync = (theFlags & GatewayExportFlags.NFSDisableSync) != 0;
      metadata.NFSDisableUserMapping = (theFlags & GatewayExportFlags.NFSDisableUserMapping) != 0;
      // The four NFSAuthAllowed flags feed the NFSAuthAllow properties with the same suffix.
      metadata.NFSAuthAllowSys = (theFlags & GatewayExportFlags.NFSAuthAllowedSys) != 0;
      metadata.NFSAuthAllowKrb5 = (theFlags & GatewayExportFlags.NFSAuthAllowedKrb5) != 0;
      metadata.NFSAuthAllowKrb5i = (theFlags & GatewayExportFlags.NFSAuthAllowedKrb5i) != 0;
      metadata.NFSAuthAllowKrb5p = (theFlags & GatewayExportFlags.NFSAuthAllowedKrb5p) != 0;
      metadata.CIFSAllowAnonymous = (theFlags & GatewayExportFlags.CIFSAllowAnonymous) != 0;
      metadata.CIFSForceLevelIIOpLock = (theFlags & GatewayExportFlags.CIFSForceLevelIIOpLock) != 0;
      metadata.CIFSEncrypted = (theFlags & GatewayExportFlags.CIFSEncrypted) != 0;
      metadata.CIFSClustered = (theFlags & GatewayExportFlags.CIFSClustered) != 0;
      metadata.CIFSAllowOfflineCaching = (theFlags & GatewayExportFlags.CIFSAllowOfflineCaching) != 0;
      metadata.CIFSAccessBasedEnum = (theFlags & GatewayExportFlags.CIFSAccessBasedEnum) != 0;
      metadata.CIFSDistributedFileSystem = (theFlags & GatewayExportFlags.CIFSDistributedFileSystem) != 0;
      GatewayExport export = new GatewayExport();
      export.Path = thePath;
      export.Metadata = metadata;
      Guid folderId;
      // theName goes into the metadata and also as its own argument, and the native side writes
      // the exported folder's id into folderId.
      int error = NativeMethods.DomainManagementCreateDomainExport((DomainManagementInternal*)myInternal, theDomainId, theFilesystemNodeId, theName, export, &folderId);
      export.FilesystemNodeId = folderId;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode CreateDomainGroup(Guid theDomainId, String theName, GatewayDomainGroupMetadata theMetadata, out Guid theGroupId)
    {
      Guid groupId;
      // As in the other Create methods, the new id comes back through a local whose address the
      // native call can take, and is then copied to the out parameter.
      int error = NativeMethods.DomainManagementCreateDomainGroup((DomainManagementInternal*)myInternal, theDomainId, theName, theMetadata, &groupId);
      theGroupId = groupId;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode CreateDomainMember(Guid theDomainId, String theName, String thePassword, GatewayDomainMemberMetadata theMetadata, out Guid theMemberId)
    {
      Guid memberId;
      // The password is handed to the native call just as the caller gave it.
      int error = NativeMethods.DomainManagementCreateDomainMember((DomainManagementInternal*)myInternal, theDomainId, theName, thePassword, theMetadata, &memberId);
      theMemberId = memberId;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Replaces the list's entries with the first theMaxCount folders and files under the parent
    /// (Guid.Empty: the domain's root folder); theCount gives how many there are.
    /// </summary>
    unsafe public ManagementErrorCode ListDomainFilesystem(Guid theDomainId, Guid theParentId, UInt32 theMaxCount, List<GatewayFilesystemNode> theNodes, out UInt32 theCount)
    {
      List<NativeMethods.FilesystemEntry> entries = new List<NativeMethods.FilesystemEntry>();
      UInt32 count;
      // The native call fills entries with the children of theParentId and writes the total into
      // count.
      int error = NativeMethods.DomainManagementListFilesystem((DomainManagementInternal*)myInternal, theDomainId, theParentId, theMaxCount, entries, &count);
      theCount = count;
      // The caller's list is cleared whatever the result, so after a failure it holds only what
      // the native call left in entries.
      theNodes.Clear();
      foreach (NativeMethods.FilesystemEntry entry in entries)
      {
        GatewayFilesystemNode node = new GatewayFilesystemNode();
        node.Id = entry.Id;
        node.Name = entry.Name;
        // Each entry is either a folder or a file; no other node type is produced here.
        node.Type = entry.IsFolder ? GatewayFilesystemNodeType.Directory : GatewayFilesystemNodeType.File;
        node.HasExport = entry.HasExport;
        // The native attribute bits are converted to FileAttributes and tested separately for
        // Encrypted and for Compressed.
        node.IsEncrypted = (CLRHelper.ToFileAttribute(entry.Attributes) & FileAttributes.Encrypted) != 0;
        node.IsCompressed = (CLRHelper.ToFileAttribute(entry.Attributes) & FileAttributes.Compressed) != 0;
        theNodes.Add(node);
      }
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// A folder's or file's properties, read through the node of the private server name; a
    /// folder's used size counts everything below it.
    /// </summary>
    unsafe public ManagementErrorCode GetFileProperties(Guid theId, UInt32 thePrivateServerName, out GatewayFilesystemNodeDetailed theNode)
    {
      List<NativeMethods.FilesystemEntry> entries = new List<NativeMethods.FilesystemEntry>();
      int error = NativeMethods.DomainManagementGetFileProperties((DomainManagementInternal*)myInternal, theId, thePrivateServerName, entries);
      // theNode stays null unless the lookup returned an entry, and only the first entry is used.
      theNode = null;
      if (entries.Count > 0)
      {
        NativeMethods.FilesystemEntry entry = entries[0];
        theNode = new GatewayFilesystemNodeDetailed();
        theNode.Id = entry.Id;
        theNode.ParentId = entry.ParentId;
        theNode.Name = entry.Name;
        theNode.Type = entry.IsFolder ? GatewayFilesystemNodeType.Directory : GatewayFilesystemNodeType.File;
        theNode.HasExport = entry.HasExport;
        theNode.IsEncrypted = (CLRHelper.ToFileAttribute(entry.Attributes) & FileAttributes.Encrypted) != 0;
        theNode.IsCompressed = (CLRHelper.ToFileAttribute(entry.Attributes) & FileAttributes.Compressed) != 0;
        theNode.Size = entry.Size;
        theNode.UsedSize = entry.UsedSize;
        // DiskSize is taken from UsedSize, since the entry carries no separate on-disk size.
        theNode.DiskSize = entry.UsedSize;
        theNode.DirCount = entry.DirCount;
        theNode.FileCount = entry.FileCount;
        theNode.CreateDate = CLRHelper.ToDateTime(entry.CreateTime);
        theNode.ModifyDate = CLRHelper.ToDateTime(entry.ModifyTime);
        theNode.MetadataDate = CLRHelper.ToDateTime(entry.MetadataTime);
        theNode.AccessDate = CLRHelper.ToDateTime(entry.AccessTime);
        theNode.Mode = entry.Mode;
        // Object_ParentID repeats ParentId for the object view of the node.
        theNode.Object_ParentID = entry.ParentId;
        theNode.Object_FileCoding = CLRHelper.ToObjectEncoding(entry.Coding);
        theNode.Object_Tier = CLRHelper.ToObjectTier(entry.Tier);
        theNode.Object_NumServerNames = entry.ServerNames.Count;
        // Server names are widened to UInt64 one at a time, so this array's length matches
        // Object_NumServerNames.
        theNode.Object_ServerNames = entry.ServerNames.ConvertAll(theServerName => (UInt64)theServerName).ToArray();
      }
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Reads the object from theOffset into the buffer; theBytesRemaining counts the bytes from
    /// theOffset to its end, those read included, so the first read gives the object's size.
    /// </summary>
    unsafe public ManagementErrorCode ReadObjectData(Guid theObjectId, UInt64 theOffset, Byte[] theBuffer, out UInt32 theBytesRead, out UInt32 theBytesRemaining)
    {
      UInt32 bytesRead;
      UInt32 bytesRemaining;
      // The native side fills theBuffer starting at theOffset and writes both counts. A caller
      // reading in pieces moves theOffset on by theBytesRead each time.
      int error = NativeMethods.DomainManagementReadObjectData((DomainManagementInternal*)myInternal, theObjectId, theOffset, theBuffer, &bytesRead, &bytesRemaining);
      theBytesRead = bytesRead;
      theBytesRemaining = bytesRemaining;
      return CLRHelper.ToError(error);
    }


    /// <summary>
    /// Internal: only GatewayCluster.GetDomainManagement creates and starts one.
    /// </summary>
    internal DomainManagement()
    {
    }

    /// <summary>
    /// The address comes from GatewayCluster.ClusterAddress, so that cluster's Start must already
    /// have run.
    /// </summary>
    unsafe internal void Start(GatewayCluster theCluster)
    {
      myCluster = theCluster;
      myInternal = NativeMethods.DomainManagementCreate((uint)CLRHelper.ToServerName(theCluster.ClusterAddress));
    }

    /// <summary>
    /// As in PolicyManagement.Stop, the null check lets GatewayCluster.Stop call this and then
    /// Dispose without freeing twice.
    /// </summary>
    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        NativeMethods.Delete(myInternal);
        myInternal = (void*)0;
      }
    }

    protected virtual new void Dispose(bool theDisposing)
    {
      if (theDisposing == true)
        Destroy();
    }

    new public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// One gateway cluster, reached by its multicast address. GatewayManagement.AddCluster creates
  /// and starts it, and RemoveCluster stops it.
  /// </summary>
  unsafe public class GatewayCluster : System.IDisposable
  {
    /// <summary>
    /// Node status callback. OnStatus does nothing while it is null.
    /// </summary>
    GatewayStatusDelegate myStatusCallback = null;
    System.Net.IPAddress myClusterAddress;
    /// <summary>
    /// Kept from Start, which passes it to the native create call.
    /// </summary>
    int myStatusInterval;
    /// <summary>
    /// The single status object that OnStatus fills and hands to the callback for every node.
    /// </summary>
    GatewayServerStatus myStatus;
    /// <summary>
    /// Created by the first GetPolicyManagement call and cleared by Stop; myDomainManagement works
    /// the same way.
    /// </summary>
    PolicyManagement myPolicyManagement;
    DomainManagement myDomainManagement;
    /// <summary>
    /// Native cluster object, which PrepareToStop and Stop also treat as a background worker. It is
    /// null before Start and after Stop.
    /// </summary>
    void* myInternal = null;

    unsafe void Destroy() // destructor
    {
      Stop();
    }

    /// <summary>
    /// The address given to Start. The policy and domain helpers read it to create their own native
    /// objects.
    /// </summary>
    public IPAddress ClusterAddress { get { return myClusterAddress; } }

    unsafe public UInt32 GetPreferedServerName()
    {
      return NativeMethods.GatewayClusterGetPreferedServerName((GatewayClusterInternal*)myInternal);
    }

    /// <summary>
    /// Created and started on the first call, after which the same helper is returned until Stop
    /// clears it. A call made after Stop starts a new one.
    /// </summary>
    public PolicyManagement GetPolicyManagement()
    {
      if (myPolicyManagement == null)
      {
        myPolicyManagement = new PolicyManagement();
        myPolicyManagement.Start(this);
      }
      return myPolicyManagement;
    }

    public DomainManagement GetDomainManagement()
    {
      if (myDomainManagement == null)
      {
        myDomainManagement = new DomainManagement();
        myDomainManagement.Start(this);
      }
      return myDomainManagement;
    }

    unsafe public ManagementErrorCode SetClusterConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      // Every End method here makes this same native EndRequest call, waiting up to
      // theTimeoutMilliseconds for the request that theCookie names. So only the cookie decides
      // what is waited for, not which End method is called.
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfigEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeOnline(UInt32 theServerName)
    {
      int error = NativeMethods.GatewayClusterTakeOnline((GatewayClusterInternal*)myInternal, theServerName);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode DeleteLogEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode Abort(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Slots count from 1 for the caller and from 0 in the native layer, so slot 3 goes down as
      // 2. Slot 0 wraps to 65535 in this cast unless overflow checking is on.
      int error = NativeMethods.GatewayClusterAbort((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode IdentifyDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theState)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // The native call takes the state as a byte: true becomes 1 and false becomes 0.
      int state = (theState == true) ? 1 : 0;
      int error = NativeMethods.GatewayClusterIdentifyDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (byte)state);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode RemoveDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterRemoveDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode CheckDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, bool theFixErrors, bool theFullSectorScan)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Both options go down as bytes, 1 for true and 0 for false, next to the slot lowered by
      // one.
      int error = NativeMethods.GatewayClusterCheckDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), (theFixErrors == true) ? (byte)1 : (byte)0, (theFullSectorScan == true) ? (byte)1 : (byte)0);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOffline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterTakeDiskOffline((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnline(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      int error = NativeMethods.GatewayClusterTakeDiskOnline((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1));
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineEnd(UInt64 theCookie, UInt32 theTimeoutMilliseconds)
    {
      int error = NativeMethods.GatewayClusterEndRequest((GatewayClusterInternal*)myInternal, theCookie, theTimeoutMilliseconds, false);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode GetClusterConfig(UInt32 theServerName, GatewayClusterConfig theConfig)
    {
      // The server writes the configuration it holds into theConfig.
      int error = NativeMethods.GatewayClusterGetClusterConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The server keeps the configuration; its status reports the ConfigVersion from then on.
    /// </summary>
    unsafe public ManagementErrorCode SetClusterConfig(UInt32 theServerName, GatewayClusterConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterSetClusterConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode GetServerConfig(UInt32 theServerName, GatewayServerConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterGetServerConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode SetServerConfig(UInt32 theServerName, GatewayServerConfig theConfig)
    {
      int error = NativeMethods.GatewayClusterSetServerConfig((GatewayClusterInternal*)myInternal, theServerName, theConfig);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Returns Pending with the cookie once the request is accepted; SetServerConfigEnd waits for
    /// it.
    /// </summary>
    unsafe public ManagementErrorCode SetServerConfigBegin(UInt32 theServerName, GatewayServerConfig theConfig, out UInt64 theCookie)
    {
      UInt64 cookie;
      // The native side writes the cookie into a local, which is then copied out;
      // SetServerConfigEnd takes it.
      int error = NativeMethods.GatewayClusterSetServerConfigBegin((GatewayClusterInternal*)myInternal, theServerName, theConfig, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Adds the disks in slots of the given type, in slot order; None adds every disk of the
    /// server, in a slot or not.
    /// </summary>
    unsafe public ManagementErrorCode GetDiskSlots(UInt32 theServerName, DiskSlotType theSlotType, System.Collections.Generic.List<DiskInfo> theDisks)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      System.Collections.Generic.List<Cluster.Simulation.SimulatedDisk> disks = new System.Collections.Generic.List<Cluster.Simulation.SimulatedDisk>();
      int error = NativeMethods.GatewayClusterGetDisks((GatewayClusterInternal*)myInternal, theServerName, slotType, disks);
      // ToDiskInfo converts the native disks and adds them to theDisks. It runs even when the call
      // failed, adding whatever came back.
      CLRHelper.ToDiskInfo(disks, theDisks);
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Every disk the server holds; those in no slot have slot 0.
    /// </summary>
    public ManagementErrorCode GetUnusedDisks(UInt32 theServerName, System.Collections.Generic.List<DiskInfo> theDisks)
    {
      return GetDiskSlots(theServerName, DiskSlotType.None, theDisks);
    }

    /// <summary>
    /// Puts the disk of the given host, bus, target and LUN into the slot, emptied, with the given
    /// prefix range.
    /// </summary>
    unsafe public ManagementErrorCode InitializeDisk(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      // Host, bus, target, LUN and the prefix range go through unchanged; only the slot is lowered
      // by one.
      int error = NativeMethods.GatewayClusterInitializeDisk((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd);
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode InitializeDiskBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, UInt16 theHost, UInt16 theBus, UInt16 theTarget, UInt16 theLun, byte thePrefixStart, byte thePrefixEnd, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      // InitializeDiskEnd waits on the cookie written here.
      int error = NativeMethods.GatewayClusterInitializeDiskBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), theHost, theBus, theTarget, theLun, thePrefixStart, thePrefixEnd, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOfflineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeDiskOfflineBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeDiskOnlineBegin(UInt32 theServerName, DiskSlotType theSlotType, UInt16 theSlot, out UInt64 theCookie)
    {
      Common.DiskSlotType slotType = CLRHelper.ToDiskSlotType(theSlotType);
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeDiskOnlineBegin((GatewayClusterInternal*)myInternal, theServerName, slotType, (UInt16)(theSlot - 1), &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Only an online node is taken offline.
    /// </summary>
    unsafe public ManagementErrorCode TakeNodeOfflineBegin(UInt32 theServerName, bool theDrain, bool theForce, out UInt64 theCookie)
    {
      UInt64 cookie;
      // Drain and force go down as bytes, 1 or 0, and the cookie is for TakeNodeOfflineEnd.
      int error = NativeMethods.GatewayClusterTakeNodeOfflineBegin((GatewayClusterInternal*)myInternal, theServerName, (theDrain == true) ? (byte)1 : (byte)0, (theForce == true) ? (byte)1 : (byte)0, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    unsafe public ManagementErrorCode TakeNodeOnlineBegin(UInt32 theServerName, out UInt64 theCookie)
    {
      UInt64 cookie;
      int error = NativeMethods.GatewayClusterTakeNodeOnlineBegin((GatewayClusterInternal*)myInternal, theServerName, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// Deletes what the log of the given target and type holds from before theDate.
    /// </summary>
    unsafe public ManagementErrorCode DeleteLogBegin(UInt32 theServerName, LogTarget theLogTarget, LogType theLogType, DateTime theDate, out UInt64 theCookie)
    {
      // The native layer counts milliseconds since midnight, 1 January 1970 UTC.
      UInt64 time = (UInt64)(theDate.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
      UInt64 cookie;
      // ToUniversalTime treats a DateTime of Unspecified kind as local time. The cast also drops
      // fractions of a millisecond, so 1000.5 ms after the epoch is sent as 1000.
      int error = NativeMethods.GatewayClusterDeleteLogBegin((GatewayClusterInternal*)myInternal, theServerName, CLRHelper.ToLogTarget(theLogTarget), CLRHelper.ToLogType(theLogType), time, &cookie);
      theCookie = cookie;
      return CLRHelper.ToError(error);
    }

    /// <summary>
    /// The NTP server, interfaces and cluster networks of the node, read with the gateway status
    /// call; theConfig is filled only when the read succeeds.
    /// </summary>
    unsafe public ManagementError GetServerNetworkConfig(UInt32 theServerName, GatewayNetworkConfig theConfig)
    {
      TALDERIXAppManagementError error;
      // The gateway status call writes the NTP server name, up to 256 bytes, into this stack
      // buffer, along with the node information, networks and public addresses.
      sbyte* ntpServer = stackalloc sbyte[256];
      Common.GatewayNodeInfo info;
      Common.GatewayNodeNetworks networks;
      Common.GatewayNodePublicIPs publicIPs;
      Module1.GatewayClusterGetStatus((GatewayClusterInternal*)myInternal, &error, theServerName, ntpServer, 256, &info, &networks, &publicIPs);
      // On failure theConfig is left as it was. On success the NTP string is read up to its first
      // zero byte, and the rest comes from the node information and public addresses.
      if (error.myCode == 0)
      {
        theConfig.NtpServer = new string(ntpServer);
        CLRHelper.ToGatewayNetworkConfig(&info, &publicIPs, theConfig);
      }
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// Changes, on the interface theConfig names, the settings that theFlags select; TakeOnline
    /// brings the interface up.
    /// </summary>
    unsafe public ManagementError ModifyNetworkInterface(UInt32 theServerName, NetworkInterfaceIPFlags theFlags, NetworkConfiguration theConfig)
    {
      GatewayCommon.GatewayNetworkInterfaceFlags flags;
      // The public flags are converted into the native flag structure through its address before
      // the call.
      CLRHelper.ToGatewayNetworkInterfaceIPFlags(theFlags, &flags);
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterModifyNetworkInterface((GatewayClusterInternal*)myInternal, &error, theServerName, theConfig.TargetName, flags, theConfig.IpAddress, theConfig.SubnetMask, theConfig.Gateway, theConfig.DnsServer, theConfig.MTU);
      return CLRHelper.ToError(&error);
    }

    unsafe public ManagementError ModifyNtpServer(UInt32 theServerName, String theNtpServer)
    {
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterModifyNtpServer((GatewayClusterInternal*)myInternal, &error, theServerName, theNtpServer);
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// The interface (or its VLAN theVlanId, -1 for none) carries the cluster network, with the
    /// address and netmask given as server names (0 keeps the interface's); an empty interface name
    /// takes the network off the node.
    /// </summary>
    unsafe public ManagementError AssignNetworkInterfaceToNetwork(UInt32 theServerName, Int32 theNetworkId, String theInterfaceName, Int16 theVlanId, UInt32 theIPAddress, UInt32 theNetmask)
    {
      TALDERIXAppManagementError error;
      // The VLAN id, address and netmask go down unchanged, along with the interface name.
      NativeMethods.GatewayClusterAssignNetworkInterfaceToNetwork((GatewayClusterInternal*)myInternal, &error, theServerName, theNetworkId, theInterfaceName, theVlanId, theIPAddress, theNetmask);
      return CLRHelper.ToError(&error);
    }

    unsafe public ManagementError CreateVlan(UInt32 theServerName, String theInterfaceName, Int16 theVlanId)
    {
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterCreateVlan((GatewayClusterInternal*)myInternal, &error, theServerName, theInterfaceName, theVlanId);
      return CLRHelper.ToError(&error);
    }

    unsafe public ManagementError DeleteVlan(UInt32 theServerName, String theInterfaceName, Int16 theVlanId)
    {
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterDeleteVlan((GatewayClusterInternal*)myInternal, &error, theServerName, theInterfaceName, theVlanId);
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// The node sends a test alert through the SMTP server of the cluster configuration it holds.
    /// </summary>
    unsafe public ManagementError TestAlertMessage(UInt32 theServerName)
    {
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterTestAlertMessage((GatewayClusterInternal*)myInternal, &error, theServerName);
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// The node's report of the given type in theBuffer (ASCII); each section gives the offset and
    /// length of one part of it.
    /// </summary>
    unsafe public ManagementError GetOsInformation(UInt32 theServerName, GatewayOsInformationType theType, System.Collections.Generic.List<GatewayOsInformationSection> theSections, out byte[] theBuffer)
    {
      // The native call returns the report as a list of strings, one per section.
      System.Collections.Generic.List<string> sections = new System.Collections.Generic.List<string>();
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterGetOsInformation((GatewayClusterInternal*)myInternal, &error, theServerName, CLRHelper.ToGatewayOsInformationType(theType), sections);
      // The sections are joined and encoded as ASCII, one byte per character, so each character
      // offset equals a byte offset. Characters outside ASCII become '?' and keep that one-byte
      // length.
      theBuffer = System.Text.Encoding.ASCII.GetBytes(string.Concat(sections));
      // Each offset starts where the last section ended: sections "ab" and "cde" give a 5-byte
      // buffer with sections (0, 2) and (2, 3). theSections is added to, not cleared.
      UInt32 offset = 0;
      foreach (string section in sections)
      {
        GatewayOsInformationSection informationSection = new GatewayOsInformationSection();
        informationSection.Offset = offset;
        informationSection.Length = (UInt32)section.Length;
        theSections.Add(informationSection);
        offset += informationSection.Length;
      }
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// The cluster takes over the COS bucket that another cluster holds; its gateway nodes no
    /// longer report a conflict.
    /// </summary>
    unsafe public ManagementError CosTakeOwnerhipOfStorage(UInt32 theServerName)
    {
      TALDERIXAppManagementError error;
      NativeMethods.GatewayClusterCosTakeOwnerhipOfStorage((GatewayClusterInternal*)myInternal, &error, theServerName);
      return CLRHelper.ToError(&error);
    }

    /// <summary>
    /// The status object and its nested parts exist before Start, so OnStatus always has one to
    /// fill. Both helpers start as null and are created when first asked for.
    /// </summary>
    internal GatewayCluster()
    {
      myStatus = new GatewayServerStatus();
      myStatus.Node = new NodeStatus();
      myStatus.CacheStatistics = new GatewayCacheStatistics();
      myDomainManagement = null;
      myPolicyManagement = null;
    }

    /// <summary>
    /// Start has to come before any other call, because each of them passes myInternal to the
    /// native layer. The address is kept for ClusterAddress.
    /// </summary>
    unsafe internal void Start(IPAddress theClusterAddress, GatewayStatusDelegate theStatusCallback, int theStatusIntervalInMilliseconds)
    {
      myClusterAddress = theClusterAddress;
      myStatusCallback = theStatusCallback;
      myStatusInterval = theStatusIntervalInMilliseconds;
      // The worker calls OnStatus for every node of the cluster each interval.
      myInternal = NativeMethods.GatewayClusterCreate((uint)CLRHelper.ToServerName(theClusterAddress), OnStatus, theStatusIntervalInMilliseconds);
    }

    /// <summary>
    /// Asks the background worker to begin stopping ahead of Stop, as
    /// GatewayManagement.PrepareRemoveCluster does. A cluster not started, or already stopped, is
    /// skipped.
    /// </summary>
    unsafe internal void PrepareToStop()
    {
      if (myInternal != (void*)0)
        NativeMethods.BackgroundWorkerPrepareToStop((Common.BackgroundWorker*)myInternal);
    }

    unsafe internal void Stop()
    {
      if (myInternal != (void*)0)
      {
        // The worker is stopped before the native object is deleted, so status reports end before
        // the object they come from is freed.
        NativeMethods.BackgroundWorkerStop((Common.BackgroundWorker*)myInternal);

        NativeMethods.Delete(myInternal);

        myInternal = (void*)0;
      }

      // Each helper's own Stop frees its native object, and Dispose then finds nothing left to
      // free. Clearing the field lets a later Get call create a new helper.
      if (myPolicyManagement != null)
      {
        myPolicyManagement.Stop();
        if (myPolicyManagement is System.IDisposable)
          ((System.IDisposable)myPolicyManagement).Dispose();
        myPolicyManagement = null;
      }

      if (myDomainManagement != null)
      {
        myDomainManagement.Stop();
        if (myDomainManagement is System.IDisposable)
          ((System.IDisposable)myDomainManagement).Dispose();
        myDomainManagement = null;
      }
    }

    /// <summary>
    /// Called by the native worker with each node's status. The status is converted into myStatus,
    /// and the server name into an address, before the callback runs. Because one object serves
    /// every report, a callback that keeps it sees it change at the next report unless
    /// ToServerStatus replaces it.
    /// </summary>
    unsafe internal void OnStatus(uint theServerName, GatewayCommon.GatewayServerStatus* theStatus)
    {
      if (myStatusCallback != null)
      {
        CLRHelper.ToServerStatus(theStatus, ref myStatus);
        long serverAddress = CLRHelper.ToIPAddress(theServerName);
        myStatusCallback(theServerName, serverAddress, myStatus);
      }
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
