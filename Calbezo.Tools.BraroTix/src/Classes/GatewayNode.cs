/*
 * Keeps the live state of one gateway server as the tool sees it, and keeps it current from the
 * server's replies. ParseServerConfig reads the server's settings into PublishedConfig and the
 * address fields, and CreateServerConfig builds the next settings to send from CurrentConfig.
 * Update copies each status poll into Status under that object's lock, saving the previous values
 * first so rates can be formed. Once the graph stopwatch reaches Common.GraphIntervalSec, it also
 * pushes one sample into each chart ring through AddChartSample. FindCacheNode searches the cache
 * disk list under that list's own lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.Classes
{
  /// <summary>
  /// One gateway server: its status counters, rate charts, settings and cache disks. The gateway
  /// twin of ObjectStoreNode.
  /// </summary>
  class GatewayNode : BaseNode
  {
    /// <summary>
    /// The server address as the long that System.Net.IPAddress(long) takes. NodeName, Address and
    /// ServerName are all derived from it.
    /// </summary>
    internal long IPAddress;
    /// <summary>
    /// Update also locks on this object, so a reader holding the same lock sees the counters of a
    /// single poll as a whole.
    /// </summary>
    internal GatewayNodeStatus Status = new GatewayNodeStatus();

    /// <summary>
    /// Index of the newest chart sample in each ring. They advance together before each write, so
    /// the first sample goes to index 1. The lengths come from the ChartResolution application
    /// property, which must be an int above 0 before any node is created.
    /// </summary>
    internal volatile int ReadChartPos;
    internal volatile int WriteChartPos;
    internal volatile int IopsChartPos;
    internal volatile int CosReadChartPos;
    internal volatile int CosWriteChartPos;
    internal volatile int AsyncOpsChartPos;
    /// <summary>
    /// Goes with AsyncThroughputChart and AsyncThroughputChartLength in Update, despite the
    /// different name.
    /// </summary>
    internal volatile int HtbChartPos;
    /// <summary>
    /// Field initialisers run before the constructor body, so these lengths are already set when
    /// the constructor sizes the chart arrays.
    /// </summary>
    internal readonly int ReadChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int WriteChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int IopsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int CosReadChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int CosWriteChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int AsyncOpsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int AsyncThroughputChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];

    /// <summary>
    /// While true, Update skips the snapshot before the poll and sets the dirty-block delta to 0.
    /// Afterwards it copies current into previous and clears this flag.
    /// </summary>
    bool myIsFirstTime = true;

    internal bool IsPrimary = true;

    internal List<DiskNode> CacheNodeList; // The cache disks of this GatewayNode
    internal List<DiskNode> TotalDiskNodeList;

    string myNodeName;
    /// <summary>
    /// Built from IPAddress on first read and then cached, as in ObjectStoreNode.
    /// </summary>
    public string NodeName
    {
      get
      {
        if (string.IsNullOrEmpty(myNodeName))
        {
          // Cached once, so a later change to IPAddress does not change NodeName. Address, below,
          // rebuilds its string on every read.
          myNodeName = new System.Net.IPAddress(IPAddress).ToString();
        }
        return myNodeName;
      }
    }

    public string Address
    {
      get { return new System.Net.IPAddress(IPAddress).ToString(); }
    }

    /// <summary>
    /// The cluster-wide configuration version from the last poll, not this gateway's own settings
    /// version held in PublishedConfig.
    /// </summary>
    public int ConfigVer
    {
      get { return Management.ClusterConfigVersion; }
    }

    /// <summary>
    /// Settings as edited locally; CreateServerConfig sends these with the version raised by one.
    /// </summary>
    internal GatewayNodeConfig CurrentConfig;
    /// <summary>
    /// Settings as last read back by ParseServerConfig; IsConfigSet reads this copy, not
    /// CurrentConfig.
    /// </summary>
    internal GatewayNodeConfig PublishedConfig;

    internal bool IsConfigSet
    {
      get { return PublishedConfig.IsConfigSet; }
    }

    public string State
    {
      get
      {
        // Text of the node state from the latest poll, which Update stores in
        // Management.NodeState.
        return Management.NodeState.ToString();
      }
    }
    public string UpTime
    {
      get
      {
        // Blank while Management does not report the node as responding; Update sets that flag on
        // each poll.
        if (!Management.IsResponding)
          return string.Empty;
        // For example, 1 day, 2 hours and 5 minutes formats as "1.02:05m".
        return Status.UpTime.ToString(@"d\.hh\:mm") + "m";
      }
    }

    internal GatewayNodeManagement Management;

    /// <summary>
    /// Filled by ParseServerConfig in the same long form as IPAddress, with 0 when the server sends
    /// no address.
    /// </summary>
    internal long PrivateIP;
    internal long ManagementIP;
    internal long AntivirusIP;
    /// <summary>
    /// True while the server publishes no public address of its own, so clients reach it on its
    /// private address and a virtual address cannot be moved to it by gratuitous ARP.
    /// </summary>
    internal bool IsSingleIP = true;

    internal UInt32 ServerName
    {
      get { return (UInt32)(System.Net.IPAddress.NetworkToHostOrder((int)IPAddress)); }
    }

    internal DateTime LastUpdateTime
    {
      // Kept inside Status so that Update sets it under the same lock as the counters.
      get { return Status.myLastUpdateTime; }
      set { Status.myLastUpdateTime = value; }
    }

    internal DateTime StartTime
    {
      // The server's own start time as reported in the last poll.
      get { return Status.myStartTime; }
    }

    /// <summary>
    /// Sizes every chart ring from the lengths above and marks both configs unset, so IsConfigSet
    /// stays false until ParseServerConfig runs.
    /// </summary>
    internal GatewayNode()
    {
      CacheNodeList = new List<DiskNode>();
      TotalDiskNodeList = new List<DiskNode>();

      Management.FirmwareVersion = 0;
      // MinValue marks a node that has not been polled yet.
      Status.myLastUpdateTime = System.DateTime.MinValue;
      Status.ReadChart = new ulong[ReadChartLength];
      Status.WriteChart = new ulong[WriteChartLength];
      Status.IopsChart = new ulong[IopsChartLength];
      Status.CosReadChart = new ulong[CosReadChartLength];
      Status.CosWriteChart = new ulong[CosWriteChartLength];
      Status.AsyncOpsChart = new ulong[AsyncOpsChartLength];
      Status.AsyncThroughputChart = new ulong[AsyncThroughputChartLength];

      CurrentConfig.ServerLabel = string.Empty;
      PublishedConfig.ServerLabel = string.Empty;

      Status.UsedCacheChecksum = Guid.Empty;
      Status.TotalDiskChecksum = Guid.Empty;
      PublishedConfig.IsConfigSet = false;
      CurrentConfig.IsConfigSet = false;
    }

    /// <summary>
    /// Builds the settings to send to the server from CurrentConfig. The version is one above the
    /// current one. Each enabled protocol sets its service bit; NFS sets both NFS versions.
    /// </summary>
    internal GatewayServerConfig CreateServerConfig()
    {
      GatewayServerConfig aResult = new GatewayServerConfig();

      // For example, CurrentConfig version 41 gives 42. In the default unchecked context, 32767
      // plus one casts to -32768.
      aResult.ConfigVersion = (short)(CurrentConfig.GatewayConfigVersion + 1);
      aResult.ServerLabel = CurrentConfig.ServerLabel;
      aResult.CacheMode = CurrentConfig.CacheMode;
      aResult.RamCacheEnable = CurrentConfig.IsRamCacheEnable;
      aResult.ServerInternals = CurrentConfig.Debug;

      // Starts empty and adds one bit per enabled protocol. With only SMB and NFS on, the result
      // is SMB | NFS3 | NFS4.
      GatewayExportType aServices = GatewayExportType.None;
      if (CurrentConfig.IsSMBEnable) aServices |= GatewayExportType.SMB;
      if (CurrentConfig.IsNFSEnable) aServices |= GatewayExportType.NFS3 | GatewayExportType.NFS4;
      if (CurrentConfig.IsOpenStackEnable) aServices |= GatewayExportType.OpenStack;
      if (CurrentConfig.IsAmazonS3Enable) aServices |= GatewayExportType.AmazonS3;
      if (CurrentConfig.IsISCSIEnable) aServices |= GatewayExportType.ISCSI;
      if (CurrentConfig.IsRestApiEnable) aServices |= GatewayExportType.RESTAPI;
      if (CurrentConfig.IsAsyncReplEnable) aServices |= GatewayExportType.AsyncRepl;
      if (CurrentConfig.IsNNTPEnable) aServices |= GatewayExportType.NNTP;
      if (CurrentConfig.IsNDMPEnable) aServices |= GatewayExportType.NDMP;
      aResult.ProtocolServices = aServices;

      // The management address is always sent as IPAddress.Any. The addresses that
      // ParseServerConfig reads are not sent back.
      aResult.ManagementIp = System.Net.IPAddress.Any;
      return aResult;
    }

    /// <summary>
    /// Fills PublishedConfig and the address fields from the server, then marks the config as set.
    /// NFS counts as enabled if either the NFS3 or the NFS4 bit is present. A server reporting only
    /// NFS4 therefore reads back as NFS on, and CreateServerConfig would then send both NFS bits.
    /// </summary>
    internal void ParseServerConfig(GatewayServerConfig theServerConfig)
    {
      // The parent is used only when the server sends an empty label, and in that case it must be
      // a ServerNode.
      ServerNode aParentNode = ParentNode as ServerNode;

      PublishedConfig.GatewayConfigVersion = theServerConfig.ConfigVersion;
      PublishedConfig.CacheMode = theServerConfig.CacheMode;
      PublishedConfig.IsRamCacheEnable = theServerConfig.RamCacheEnable;
      PublishedConfig.Debug = theServerConfig.ServerInternals;

      GatewayExportType aServices = theServerConfig.ProtocolServices;
      PublishedConfig.IsSMBEnable = (aServices & GatewayExportType.SMB) != 0;
      PublishedConfig.IsNFSEnable = (aServices & (GatewayExportType.NFS3 | GatewayExportType.NFS4)) != 0;
      PublishedConfig.IsOpenStackEnable = (aServices & GatewayExportType.OpenStack) != 0;
      PublishedConfig.IsAmazonS3Enable = (aServices & GatewayExportType.AmazonS3) != 0;
      PublishedConfig.IsISCSIEnable = (aServices & GatewayExportType.ISCSI) != 0;
      PublishedConfig.IsRestApiEnable = (aServices & GatewayExportType.RESTAPI) != 0;
      PublishedConfig.IsAsyncReplEnable = (aServices & GatewayExportType.AsyncRepl) != 0;
      PublishedConfig.IsNNTPEnable = (aServices & GatewayExportType.NNTP) != 0;
      PublishedConfig.IsNDMPEnable = (aServices & GatewayExportType.NDMP) != 0;

      // An empty label falls back to the parent node's name, as for the storage node.
      PublishedConfig.ServerLabel = !string.IsNullOrEmpty(theServerConfig.ServerLabel) ? theServerConfig.ServerLabel : aParentNode.NodeName ?? string.Empty;
      // IPAddress.Address throws for IPv6, so the addresses must be IPv4; a missing one is 0.
      PrivateIP = theServerConfig.ServerIp != null ? theServerConfig.ServerIp.Address : 0;
      ManagementIP = theServerConfig.ManagementIp != null ? theServerConfig.ManagementIp.Address : 0;
      AntivirusIP = theServerConfig.AntivirusIp != null ? theServerConfig.AntivirusIp.Address : 0;
      IsSingleIP = theServerConfig.PublicIp == null || theServerConfig.PublicIp.Equals(System.Net.IPAddress.Any) || theServerConfig.PublicIp.Equals(theServerConfig.ServerIp);

      // Set after all the fields above are written, so IsConfigSet turns true only once they are
      // filled.
      PublishedConfig.IsConfigSet = true;
    }

    /// <summary>
    /// Applies one status poll, management state included. Everything runs under the Status lock
    /// so readers never see a half-updated set of counters.
    /// </summary>
    internal void Update(GatewayServerStatus theStatus)
    {
      lock (Status)
      {
        // Snapshot before overwriting, so the rates compare this poll with the last one. The
        // first poll only sets the baseline below.
        if (!myIsFirstTime)
        {
          Status.CopyToPrevious();
        }

        // Filesystem
        Status.Lookup = theStatus.Filesystem_Lookup;
        // These are copied as is; rates come from comparing them with the snapshot saved in
        // CopyToPrevious.
        Status.ReadDir = theStatus.Filesystem_Readdir;
        Status.GetAttr = theStatus.Filesystem_Getattr;
        Status.SetAttr = theStatus.Filesystem_Setattr;
        Status.Create = theStatus.Filesystem_Create;
        Status.Read = theStatus.Filesystem_Read;
        Status.Write = theStatus.Filesystem_Write;
        Status.Flush = theStatus.Filesystem_Flush;
        Status.Delete = theStatus.Filesystem_Delete;
        Status.Rename = theStatus.Filesystem_Rename;
        Status.Lock = theStatus.Filesystem_Lock;
        Status.Xattr = theStatus.Filesystem_XAttr;

        // Sockets
        Status.ClientSockets = theStatus.SocketCount_Client;
        Status.InternalSockets = theStatus.SocketCount_Internal;
        Status.OtherSockets = theStatus.SocketCount_Other;
        Status.NfsSockets = theStatus.SocketCount_RPC;
        Status.SmbSockets = theStatus.SocketCount_CIFS;
        Status.IscsiSockets = theStatus.SocketCount_iSCSI;
        Status.WebSockets = theStatus.SocketCount_Web;

        // Transfer sizes
        Status.ReadBlockLess1kb = theStatus.TransferRead_Less1kb;
        Status.ReadBlockLess2kb = theStatus.TransferRead_Less2kb;
        Status.ReadBlockLess4kb = theStatus.TransferRead_Less4kb;
        Status.ReadBlockLess8kb = theStatus.TransferRead_Less8kb;
        Status.ReadBlockLess16kb = theStatus.TransferRead_Less16kb;
        Status.ReadBlockLess32kb = theStatus.TransferRead_Less32kb;
        Status.ReadBlockLess64kb = theStatus.TransferRead_Less64kb;
        Status.ReadBlockLess128kb = theStatus.TransferRead_Less128kb;
        Status.ReadBlockMore128kb = theStatus.TransferRead_Big;
        Status.WriteBlockLess1kb = theStatus.TransferWrite_Less1kb;
        Status.WriteBlockLess2kb = theStatus.TransferWrite_Less2kb;
        Status.WriteBlockLess4kb = theStatus.TransferWrite_Less4kb;
        Status.WriteBlockLess8kb = theStatus.TransferWrite_Less8kb;
        Status.WriteBlockLess16kb = theStatus.TransferWrite_Less16kb;
        Status.WriteBlockLess32kb = theStatus.TransferWrite_Less32kb;
        Status.WriteBlockLess64kb = theStatus.TransferWrite_Less64kb;
        Status.WriteBlockLess128kb = theStatus.TransferWrite_Less128kb;
        Status.WriteBlockMore128kb = theStatus.TransferWrite_Big;

        // Cache
        GatewayCacheStatistics aCache = theStatus.CacheStatistics;
        // A poll without cache statistics leaves every cache counter, including the dirty-block
        // delta, at its last value.
        if (aCache != null)
        {
          Status.FilesDirty = aCache.FilesDirty;
          Status.CacheAgeSeconds = aCache.BacklogSeconds;
          Status.ClientDelayMilliSeconds = aCache.ClientDelayMilliseconds;
          Status.FilesFlushed = aCache.FilesFlushed;
          Status.BlocksFlushed = aCache.BlocksFlushed;
          Status.ReadCacheHits = aCache.ReadCacheHits;
          Status.ReadCacheMisses = aCache.ReadCacheMisses;
          Status.WriteCacheInserts = aCache.WriteCacheInserts;
          Status.WriteCacheUpdates = aCache.WriteCacheUpdates;
          Status.CachePurges = aCache.CachePurges;
          Status.CachePurgeWaits = aCache.CachePurgeWaits;
          Status.CacheRedirects = aCache.CacheRedirects;
          Status.CacheReplications = aCache.CacheReplications;
          Status.CacheRequestOwnership = aCache.TotalRequestOwnership;
          Status.CacheQueryOwnership = aCache.TotalQueryOwnership;
          Status.CacheTransferOwnership = aCache.CacheTransferOwnerships;
          Status.CacheOwnerships = aCache.TotalOwnerships;
          Status.GatewayReadHit = aCache.GatewayReadHit;
          Status.WriteMemory = aCache.WriteMemory;
          Status.ReadMemory = aCache.ReadMemory;
          Status.ReadZero = aCache.ReadZero;

          Status.CacheTotalBlocks = aCache.TotalBlocks;
          Status.CacheUsedBlocks = aCache.UsedBlocks;
          Status.CacheDirtyBlocks = aCache.DirtyBlocks;
          // The previous dirty count moves in CopyToPrevious, so this is the change since the
          // last poll: negative while the cache is being cleaned. The first poll has no change.
          Status.CacheDirtyBlocksDelta = myIsFirstTime ? 0 : (long)Status.CacheDirtyBlocks - (long)Status.PrevCacheDirtyBlocks;
          Status.TotalBytesFlushed = aCache.TotalFlushBytes;
        }

        // Ownership
        Status.Redirects = theStatus.GatewayRedirects;
        Status.ReadEnvelopes = theStatus.EnvelopeLoaded;
        Status.WriteEnvelopes = theStatus.EnvelopeSaved;
        Status.RequestOwnership = theStatus.TotalRequestOwnership;
        Status.QueryOwnership = theStatus.TotalQueryOwnership;
        Status.Ownerships = theStatus.TotalOwnerships;
        Status.GatewayTransferOwnershipDir = theStatus.TransferOwnershipDirectory;
        Status.GatewayTransferOwnershipFile = theStatus.TransferOwnershipFile;
        Status.GatewayOwnershipInactivity_1 = theStatus.GatewayOwnershipInactivity_1;
        Status.GatewayOwnershipInactivity_2 = theStatus.GatewayOwnershipInactivity_2;
        Status.GatewayOwnershipInactivity_3_4 = theStatus.GatewayOwnershipInactivity_3_4;
        Status.GatewayOwnershipInactivity_5_8 = theStatus.GatewayOwnershipInactivity_5_8;
        Status.GatewayOwnershipInactivity_9_16 = theStatus.GatewayOwnershipInactivity_9_16;
        Status.GatewayOwnershipInactivity_17_32 = theStatus.GatewayOwnershipInactivity_17_32;
        Status.GatewayOwnershipInactivity_33_128 = theStatus.GatewayOwnershipInactivity_33_128;
        Status.GatewayOwnershipInactivity_older128 = theStatus.GatewayOwnershipInactivity_older128;

        // Async replication (hybrid cloud) and antivirus
        Status.AsyncReplOperationsStat = theStatus.HybridCloudOperations;
        Status.AntivirusFound = theStatus.AntivirusVirusFound;
        Status.AntivirusScanned = theStatus.AntivirusScanned;
        Status.AntivirusFailed = theStatus.AntivirusFailed;
        Status.TimeServerScanVirus = theStatus.TimeServerScanVirus;
        Status.AntivirusConcurrent = theStatus.AntivirusConcurrent;

        // Cloud object storage
        Status.CosDeleteOperations = theStatus.CosTotalDeleteOperations;
        Status.CosWriteMetadataOperations = theStatus.CosTotalWriteMetadataOperations;
        Status.CosWriteZeroOperations = theStatus.CosTotalWriteZeroOperations;
        Status.CosWriteOperations = theStatus.CosTotalWriteOperations;
        Status.CosReadMetadataOperations = theStatus.CosTotalReadMetadataOperations;
        Status.CosReadOperations = theStatus.CosTotalReadOperations;

        Status.NumGatewayServersSeen = theStatus.NumberOfActiveGatewayNames;
        Status.NumStorageServersSeen = theStatus.NumberOfActiveStorageNames;
        Status.CosStorageConflict = theStatus.IsCOSStorageInConflict;

        // On the first poll, previous is made equal to current, so the rates read 0 instead of
        // the server's whole running total divided by the time since construction.
        if (myIsFirstTime)
        {
          // Cleared first, so this poll's remaining steps and all later polls take the normal
          // path.
          myIsFirstTime = false;
          Status.CopyToPrevious();
          Status.GraphCopyToPrevious();
        }

        // Samples are taken only once the stopwatch has run at least GraphIntervalSec seconds. For
        // example, with a 5-second interval and a poll every 2 seconds, the first tick falls on
        // the poll at 6 seconds.
        if (Status.myGraphStopWatch.ElapsedMilliseconds >= Common.GraphIntervalSec * 1000)
        {
          // Must come before the graph counters are set, so previous holds the totals from the
          // last graph tick.
          Status.GraphCopyToPrevious();

          // The sum of the twelve filesystem operation totals: 100 reads, 40 writes and 10
          // lookups, with the rest 0, give 150. The chart receives this total, not a per-second
          // rate.
          Status.IOPS = theStatus.Filesystem_Lookup + theStatus.Filesystem_Readdir + theStatus.Filesystem_Getattr + theStatus.Filesystem_Setattr +
                        theStatus.Filesystem_Create + theStatus.Filesystem_Read + theStatus.Filesystem_Write + theStatus.Filesystem_Flush +
                        theStatus.Filesystem_Delete + theStatus.Filesystem_Rename + theStatus.Filesystem_Lock + theStatus.Filesystem_XAttr;
          // Without cache statistics the byte totals keep their last values, so the read and write
          // charts repeat their previous sample.
          if (aCache != null)
          {
            Status.TotalBytesRead = aCache.TotalReadBytes;
            Status.TotalBytesWrite = aCache.TotalWriteBytes;
          }
          Status.CosReadBytes = theStatus.CosTotalReadBytes;
          Status.CosWriteBytes = theStatus.CosTotalWriteBytes;
          Status.AsyncReplOperations = theStatus.HybridCloudOperations;
          Status.AsyncReplTransferBytes = theStatus.HybridCloudTransferBytes;

          // All seven rings move forward one position on each tick. With ChartResolution 60, the
          // 60th tick writes index 0.
          ReadChartPos = AddChartSample(Status.ReadChart, ReadChartPos, Status.TotalBytesRead);
          WriteChartPos = AddChartSample(Status.WriteChart, WriteChartPos, Status.TotalBytesWrite);
          IopsChartPos = AddChartSample(Status.IopsChart, IopsChartPos, Status.IOPS);
          CosReadChartPos = AddChartSample(Status.CosReadChart, CosReadChartPos, Status.CosReadBytes);
          CosWriteChartPos = AddChartSample(Status.CosWriteChart, CosWriteChartPos, Status.CosWriteBytes);
          AsyncOpsChartPos = AddChartSample(Status.AsyncOpsChart, AsyncOpsChartPos, Status.AsyncReplOperations);
          HtbChartPos = AddChartSample(Status.AsyncThroughputChart, HtbChartPos, Status.AsyncReplTransferBytes);
        }

        // Misc
        Status.myLastUpdateTime = System.DateTime.Now;
        Status.myStartTime = theStatus.StartTime;
        Status.UpTime = theStatus.Node.Uptime;

        Status.CpuUsage = theStatus.CpuUsage;
        // Converted from kB to bytes, as for the storage node.
        Status.MemUsage = ((long)theStatus.MemoryTotalKb - (long)theStatus.MemoryFreeKb) * 1024;
        // Widening to long before multiplying keeps the product in range. For example, 16,777,216
        // kB becomes 17,179,869,184 bytes, which is too large for an int.
        Status.MemTotal = ((long)theStatus.MemoryTotalKb) * 1024;
        Status.NetUsage = theStatus.NetUtilization;
        Status.UsedSystemDisk = theStatus.DiskBootPercentUsed;
        Status.UsedLogDisk = theStatus.DiskLogPercentUsed;

        // Per-operation timings from the server, copied without conversion.
        Status.DebugServiceOpen = theStatus.TimeServiceOpen;
        Status.DebugServiceClose = theStatus.TimeServiceClose;
        Status.DebugServiceCreate = theStatus.TimeServiceCreate;
        Status.DebugServiceDelete = theStatus.TimeServiceDelete;
        Status.DebugServiceGetFileInfo = theStatus.TimeServiceGetFileInfo;
        Status.DebugServiceReadInfo = theStatus.TimeServiceReadInfo;
        Status.DebugServiceWrite = theStatus.TimeServiceWrite;
        Status.DebugServiceSetLength = theStatus.TimeServiceSetLength;
        Status.DebugServiceReadBlock = theStatus.TimeServiceReadBlock;
        Status.DebugServiceOpenReadClose = theStatus.TimeServiceOpenReadClose;
        Status.DebugCacheCreate = theStatus.TimeCacheCreate;
        Status.DebugCacheDelete = theStatus.TimeCacheDelete;
        Status.DebugCacheGetFileInfo = theStatus.TimeCacheGetFileInfo;
        Status.DebugCacheRead = theStatus.TimeCacheRead;
        Status.DebugCacheWrite = theStatus.TimeCacheWrite;
        Status.DebugCacheSetLength = theStatus.TimeCacheSetLength;
        Status.DebugServerCreate = theStatus.TimeServerCreate;
        Status.DebugServerDelete = theStatus.TimeServerDelete;
        Status.DebugServerRead = theStatus.TimeServerRead;
        Status.DebugServerWrite = theStatus.TimeServerWrite;
        Status.DebugServerSetLength = theStatus.TimeServerSetLength;
        Status.DebugProtocolNFS3 = theStatus.TimeProtocolNFS3;
        Status.DebugProtocolNFS4 = theStatus.TimeProtocolNFS4;
        Status.DebugProtocolCIFS = theStatus.TimeProtocolCIFS;
        Status.DebugProtocolSMB2 = theStatus.TimeProtocolSMB2;
        Status.DebugProtocolISCSI = theStatus.TimeProtocolISCSI;
      }

      // Update management interface state on the gateway node
      Management.IsResponding = true;
      // Written after the lock is released, so these Management fields are not covered by the
      // Status lock.
      Management.ClusterConfigVersion = theStatus.ClusterConfigVersion;
      Management.NodeState = theStatus.Node.State;
      Management.FirmwareVersion = theStatus.Version;
      Management.NumFileSystems = theStatus.NumberOfActiveDomains;
    }

    /// <summary>
    /// Writes theValue at the position after thePos and returns that position. It wraps to the
    /// start of the ring: with length 60, position 59 becomes 0.
    /// </summary>
    private static int AddChartSample(ulong[] theChart, int thePos, ulong theValue)
    {
      int aPos = (thePos + 1) % theChart.Length;
      theChart[aPos] = theValue;
      return aPos;
    }

    /// <summary>
    /// Linear search under the list lock; returns the first cache disk in that slot, or null.
    /// </summary>
    internal DiskNode FindCacheNode(int theSlot)
    {
      // Locks the list object itself, so code that adds or removes cache disks must take the same
      // lock for this search to see a stable list.
      lock (CacheNodeList)
      {
        foreach (DiskNode aChildNode in CacheNodeList)
        {
          if (aChildNode.Slot == theSlot)
            return aChildNode;
        }
      }
      // Reached when no cache disk has that slot, including when the list is empty.
      return null;
    }
  }
}
