/*
 * Tracks the live status of one object-store server for a monitoring view. ObjectStoreNode
 * receives ServerStatus snapshots through Update and stores them in an ObjectStoreNodeStatus. That
 * status object turns cumulative operation counters into per-second rates by pairing each counter
 * with its value from the previous sample and the milliseconds between samples. Message and
 * filesystem counters are re-based on every Update, while the SOPS and ROPS totals are re-based
 * only once per graph interval and pushed into circular chart arrays. Update holds the lock on
 * Status, and disk lookups and prefix checks hold the lock on DiskNodeList. CreateServerConfig
 * builds an outgoing config from CurrentConfig, and ParseServerConfig fills PublishedConfig from a
 * server's reply.
 */
using TALDERIX.TALDERIXApp.ManagementAPI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;

namespace Calbezo.Tools.BraroTix.Classes
{
  /// <summary>
  /// Holds cumulative counters, their values at the previous sample and the stopwatches that time
  /// each interval. The rate properties derive per-second figures from these;
  /// ObjectStoreNode.Update writes all of it while holding a lock on this object.
  /// </summary>
  class ObjectStoreNodeStatus
  {
    /// <summary>
    /// Circular chart buffers allocated by the ObjectStoreNode constructor with ChartResolution
    /// entries; the newest sample sits at SopsChartPos or RopsChartPos.
    /// </summary>
    internal ulong[] SopsChart;
    internal ulong[] RopsChart;

    /// <summary>
    /// Totals set through TotalSOPS and TotalROPS; the previous values are refreshed only by
    /// GraphCopyToPrevious, so SOPS and ROPS measure over the graph interval rather than per
    /// Update.
    /// </summary>
    ulong mySops;
    ulong myPrevSops;
    ulong myRops;
    ulong myPrevRops;

    /// <summary>
    /// Latest cumulative counts as reported by the server; Update overwrites them after
    /// CopyToPrevious has saved the old values below.
    /// </summary>
    internal ulong myMsgGetFileInfo;
    internal ulong myMsgReadInfo;
    internal ulong myMsgOpen;
    internal ulong myMsgClose;
    internal ulong myMsgCreate;
    internal ulong myMsgSync;
    internal ulong myMsgDelete;
    internal ulong myMsgReadBlock;
    internal ulong myMsgOpenReadClose;
    internal ulong myMsgWrite;
    internal ulong myMsgSetLength;
    internal ulong myMsgReplication;

    /// <summary>
    /// Snapshot of the counters above taken by CopyToPrevious, used as the subtrahend in each rate
    /// property.
    /// </summary>
    internal ulong myPrevMsgGetFileInfo;
    internal ulong myPrevMsgReadInfo;
    internal ulong myPrevMsgOpen;
    internal ulong myPrevMsgClose;
    internal ulong myPrevMsgCreate;
    internal ulong myPrevMsgSync;
    internal ulong myPrevMsgDelete;
    internal ulong myPrevMsgReadBlock;
    internal ulong myPrevMsgOpenReadClose;
    internal ulong myPrevMsgWrite;
    internal ulong myPrevMsgSetLength;
    internal ulong myPrevMsgReplication;

    internal ulong myFsOpen;
    internal ulong myFsClose;
    internal ulong myFsStat;
    internal ulong myFsRead;
    internal ulong myFsWrite;
    internal ulong myFsRename;
    internal ulong myFsDelete;
    internal ulong myFsDir;

    internal ulong myPrevFsOpen;
    internal ulong myPrevFsClose;
    internal ulong myPrevFsStat;
    internal ulong myPrevFsRead;
    internal ulong myPrevFsWrite;
    internal ulong myPrevFsRename;
    internal ulong myPrevFsDelete;
    internal ulong myPrevFsDir;

    /// <summary>
    /// Times the gap between CopyToPrevious calls; the graph stopwatch times the gap between
    /// GraphCopyToPrevious calls and is internal so Update can test it against the graph interval.
    /// </summary>
    System.Diagnostics.Stopwatch myStopWatch = new System.Diagnostics.Stopwatch();
    internal System.Diagnostics.Stopwatch myGraphStopWatch = new System.Diagnostics.Stopwatch();
    ulong myElapsedMilliseconds;
    ulong myGraphElapsedMilliseconds;


    /// <summary>
    /// Raw timing bytes copied straight from ServerStatus on each Update; no rate is derived from
    /// them.
    /// </summary>
    internal volatile byte DebugDiskOpen;
    internal volatile byte DebugDiskClose;
    internal volatile byte DebugDiskStat;
    internal volatile byte DebugDiskRead;
    internal volatile byte DebugDiskWrite;
    internal volatile byte DebugDiskRename;
    internal volatile byte DebugDiskDelete;
    internal volatile byte DebugDiskDir;

    internal volatile byte DebugStorageOpen;
    internal volatile byte DebugStorageClose;
    internal volatile byte DebugStorageCreate;
    internal volatile byte DebugStorageDelete;
    internal volatile byte DebugStorageGetFileInfo;
    internal volatile byte DebugStorageReadInfo;
    internal volatile byte DebugStorageWrite;
    internal volatile byte DebugStorageSetLength;
    internal volatile byte DebugStorageReadBlock;
    internal volatile byte DebugStorageOpenReadClose;

    internal Guid UsedDiskChecksum;
    internal Guid TotalDiskChecksum;

    internal UInt32 DiskCacheServiceTime;
    internal UInt32[] DiskStorageServiceTime;


    internal ulong TotalSOPS
    {
      set { mySops = value; }
      get { return mySops; }
    }
    /// <summary>
    /// Directory operations per second over the last graph interval: the growth of the total times
    /// 1000, divided by the graph interval in milliseconds.
    /// </summary>
    internal ulong SOPS
    {
      get
      {
        // Returns 0 while no earlier total has been saved, which is the case for the first graph
        // tick, and when the total did not grow. A shrinking counter wraps as ulong, becomes
        // negative when cast to long and also yields 0.
        if (myPrevSops > 0 && (long)(mySops - myPrevSops) > 0)
          return ((mySops - myPrevSops) * 1000) / myGraphElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong TotalROPS
    {
      set { myRops = value; }
      get { return myRops; }
    }
    internal ulong ROPS
    {
      get
      {
        if (myPrevRops > 0 && (long)(myRops - myPrevRops) > 0)
          return ((myRops - myPrevRops) * 1000) / myGraphElapsedMilliseconds;
        return 0;
      }
    }

    /// <summary>
    /// Per-second rate between the last two Updates; every Msg and Fs property below uses the same
    /// formula on its own counter pair. Example: 1500 now, 1200 before, 2000 ms elapsed gives 300 *
    /// 1000 / 2000 = 150.
    /// </summary>
    internal ulong MsgCreate
    {
      get
      {
        // The elapsed check prevents division by zero. The long cast turns a counter reset, such
        // as 100 now against 500 before, into -400, so the property returns 0 instead of a huge
        // wrapped value.
        if(myElapsedMilliseconds > 0 && (long)(myMsgCreate - myPrevMsgCreate) > 0)
          return ((myMsgCreate - myPrevMsgCreate) *1000) /myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgClose
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgClose - myPrevMsgClose) > 0)
          return ((myMsgClose - myPrevMsgClose) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgSync
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgSync - myPrevMsgSync) > 0)
          return ((myMsgSync - myPrevMsgSync) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong MsgDelete
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgDelete - myPrevMsgDelete) > 0)
          return ((myMsgDelete - myPrevMsgDelete) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgGetFileInfo
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgGetFileInfo - myPrevMsgGetFileInfo) > 0)
          return ((myMsgGetFileInfo - myPrevMsgGetFileInfo) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong MsgReadInfo
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgReadInfo - myPrevMsgReadInfo) > 0)
          return ((myMsgReadInfo - myPrevMsgReadInfo) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgSetLength
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgSetLength - myPrevMsgSetLength) > 0)
          return ((myMsgSetLength - myPrevMsgSetLength) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgReplication
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgReplication - myPrevMsgReplication) > 0)
          return ((myMsgReplication - myPrevMsgReplication) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgOpen
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgOpen - myPrevMsgOpen) > 0)
          return ((myMsgOpen - myPrevMsgOpen) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong MsgReadBlock
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgReadBlock - myPrevMsgReadBlock) > 0)
          return ((myMsgReadBlock - myPrevMsgReadBlock) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong MsgOpenReadClose
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgOpenReadClose - myPrevMsgOpenReadClose) > 0)
          return ((myMsgOpenReadClose - myPrevMsgOpenReadClose) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong MsgWrite
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myMsgWrite - myPrevMsgWrite) > 0)
          return ((myMsgWrite - myPrevMsgWrite) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    /// <summary>
    /// Filesystem rates use the OS counters from ServerStatus with the same interval and guards as
    /// the message rates.
    /// </summary>
    internal ulong FsOpen
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsOpen - myPrevFsOpen) > 0)
          return ((myFsOpen - myPrevFsOpen) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsClose
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsClose - myPrevFsClose) > 0)
          return ((myFsClose - myPrevFsClose) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsStat
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsStat - myPrevFsStat) > 0)
          return ((myFsStat - myPrevFsStat) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsRead
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsRead - myPrevFsRead) > 0)
          return ((myFsRead - myPrevFsRead) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsWrite
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsWrite - myPrevFsWrite) > 0)
          return ((myFsWrite - myPrevFsWrite) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsRename
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsRename - myPrevFsRename) > 0)
          return ((myFsRename - myPrevFsRename) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }
    internal ulong FsDelete
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsDelete - myPrevFsDelete) > 0)
          return ((myFsDelete - myPrevFsDelete) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }

    internal ulong FsDir
    {
      get
      {
        if (myElapsedMilliseconds > 0 && (long)(myFsDir - myPrevFsDir) > 0)
          return ((myFsDir - myPrevFsDir) * 1000) / myElapsedMilliseconds;
        return 0;
      }
    }


    /// <summary>
    /// Length in milliseconds of the interval the message and filesystem rates were computed over.
    /// </summary>
    internal ulong ElapsedMilliseconds
    {
      get { return myElapsedMilliseconds; }
    }


    internal byte NodeProgress;
    internal TimeSpan NodeProgressElapsed;
    internal DateTime LastUpdateTime;
    internal DateTime StartTime;
    internal TimeSpan UpTime;
    internal byte CpuUsage;
    internal Int64 MemUsage;
    internal Int64 MemTotal;
    internal byte NetUsage;
    internal Int64 DiskUsage;
    internal Int64 DiskTotal;
    internal uint NumStorageSessions;
    internal uint NumReplicationSessions;
    internal uint NumReplicationQueued;
    internal UInt64 FileMetadataCached;
    internal UInt64 FileMetadataPurged;
    internal UInt16 NumStorageServersSeen;

    internal ReplicationActivity ReplicationActivity;

    /// <summary>
    /// Starts both stopwatches so the first CopyToPrevious and GraphCopyToPrevious calls have an
    /// interval to read.
    /// </summary>
    public ObjectStoreNodeStatus()
    {
      // First time measurement starts
      myStopWatch.Start();
      myGraphStopWatch.Start();
    }

    /// <summary>
    /// Closes the current measurement interval: it records its length, starts a new one and saves
    /// every message and filesystem counter as the baseline for the next rates.
    /// </summary>
    internal void CopyToPrevious()
    {
      // The elapsed time must be read before Restart, otherwise the stored interval would be the
      // near-zero time since the restart.
      myElapsedMilliseconds = (ulong)myStopWatch.ElapsedMilliseconds;
      myStopWatch.Restart();

      myPrevMsgGetFileInfo = myMsgGetFileInfo;
      myPrevMsgReadInfo = myMsgReadInfo;
      myPrevMsgOpen = myMsgOpen;
      myPrevMsgClose = myMsgClose;
      myPrevMsgCreate = myMsgCreate;
      myPrevMsgSync = myMsgSync;
      myPrevMsgDelete = myMsgDelete;
      myPrevMsgReadBlock = myMsgReadBlock;
      myPrevMsgOpenReadClose = myMsgOpenReadClose;
      myPrevMsgWrite = myMsgWrite;
      myPrevMsgSetLength = myMsgSetLength;
      myPrevMsgReplication = myMsgReplication;

      myPrevFsOpen = myFsOpen;
      myPrevFsClose = myFsClose;
      myPrevFsStat = myFsStat;
      myPrevFsRead = myFsRead;
      myPrevFsWrite = myFsWrite;
      myPrevFsRename = myFsRename;
      myPrevFsDelete = myFsDelete;
      myPrevFsDir = myFsDir;
    }

    /// <summary>
    /// Same baseline step for the graph totals only, run on the slower graph cadence.
    /// </summary>
    internal void GraphCopyToPrevious()
    {
      myGraphElapsedMilliseconds = (ulong)myGraphStopWatch.ElapsedMilliseconds;
      myGraphStopWatch.Restart();

      myPrevSops = mySops;
      myPrevRops = myRops;
    }

  }



  /// <summary>
  /// One object-store server in the tree, holding its disks, its configuration in current and
  /// published form, its management link and its live status.
  /// </summary>
  class ObjectStoreNode : BaseNode
  {
    internal long IPAddress;
    internal ObjectStoreNodeStatus Status = new ObjectStoreNodeStatus();
    /// <summary>
    /// Index of the newest chart entry; Update advances it before writing, wrapping at the chart
    /// length.
    /// </summary>
    internal volatile int SopsChartPos;
    /// <summary>
    /// Field initializers run before the constructor body, so these lengths are ready when the
    /// chart arrays are allocated. The ChartResolution application property must hold a boxed int.
    /// </summary>
    internal readonly int SopsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal volatile int RopsChartPos;
    internal readonly int RopsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
    internal readonly int CacheChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];

    /// <summary>
    /// Set until the first Update, which uses it to make the first sample its own baseline.
    /// </summary>
    bool myIsFirstTime = true;

    internal bool IsPrimary = true;

    internal List<DiskNode> DiskNodeList; // All DiskNodeList of this ObjectStoreNode
    internal List<DiskNode> TotalDiskNodeList; 

    string myNodeName;
    /// <summary>
    /// Built once from IPAddress and cached; a later change to IPAddress does not update a name
    /// that has already been built.
    /// </summary>
    public string NodeName
    {
      get
      {
        if (string.IsNullOrEmpty(myNodeName))
        {
          // The IPAddress(long) constructor reads the value in network byte order.
          myNodeName = new System.Net.IPAddress(IPAddress).ToString();
        }
        return myNodeName;
      }
    }

    public int ConfigVer
    {
      get { return Management.ClusterConfigVersion; }
    }


    internal ObjectStoreNodeConfig CurrentConfig;
    internal ObjectStoreNodeConfig PublishedConfig;

    internal bool IsConfigSet
    {
      get { return PublishedConfig.IsConfigSet; }
    }

    public string State
    {
      get
      {
        return Management.NodeState.ToString();
      }
    }
    public string UpTime
    {
      get
      {
        if (!Management.IsResponding)
          return string.Empty;
        // Formats days, hours and minutes, then appends "m": 1 day 2 h 5 min gives "1.02:05m".
        // Returns an empty string while management reports the node as not responding.
        return Status.UpTime.ToString(@"d\.hh\:mm") + "m";
      }
    }

    internal ObjectStoreNodeManagement Management;


    internal long PrivateIP;
    internal long ManagementIP;

    /// <summary>
    /// Keeps the low 32 bits of IPAddress and converts them to host order; on a little-endian host
    /// 0x0100007F becomes 0x7F000001.
    /// </summary>
    internal UInt32 ServerName
    {
      get { return (UInt32)(System.Net.IPAddress.NetworkToHostOrder((int)IPAddress)); }
    }

    internal DateTime LastUpdateTime
    {
      get { return Status.LastUpdateTime; }
      set { Status.LastUpdateTime = value; }
    }

    /// <summary>
    /// Clears both configs to "not set" with empty location and tier 0, and sizes the status chart
    /// buffers.
    /// </summary>
    internal ObjectStoreNode()
    {
      DiskNodeList = new List<DiskNode>();
      TotalDiskNodeList = new List<DiskNode>();

      Management.FirmwareVersion = 0;
      Status.LastUpdateTime = System.DateTime.MinValue;
      Status.SopsChart = new ulong[SopsChartLength];
      Status.RopsChart = new ulong[RopsChartLength];

      
      CurrentConfig.Location = string.Empty;
      PublishedConfig.Location = string.Empty;

      CurrentConfig.Tier =  (TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier)0;
      PublishedConfig.Tier =  (TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier)0;

      Status.UsedDiskChecksum = Guid.Empty;
      Status.TotalDiskChecksum =  Guid.Empty;
      PublishedConfig.IsConfigSet = false;
      CurrentConfig.IsConfigSet = false;
    }

    /// <summary>
    /// Builds a config to send to the server from CurrentConfig. The version is one past
    /// CurrentConfig's, so 4 becomes 5; the addition is done in int and then narrowed to short.
    /// </summary>
    internal ObjectStoreServerConfig CreateServerConfig()
    {
      ObjectStoreServerConfig aResult = new ObjectStoreServerConfig();
      aResult.Location = new GeoLocation();

      aResult.ConfigVersion = (short)(CurrentConfig.ServerConfigVersion + 1);
      aResult.Location.Latitude = CurrentConfig.Latitude;
      aResult.Location.Longitude = CurrentConfig.Longitude;
      aResult.Location.Altitude = CurrentConfig.Altitude;
      aResult.Location.Location = CurrentConfig.Location;
      aResult.WriteCache = CurrentConfig.IsDiskWriteCacheEnable;
      aResult.Tier =  CurrentConfig.Tier;
      aResult.ServerLabel = CurrentConfig.ServerLabel;
      // The management address is not taken from CurrentConfig; it is always sent as
      // IPAddress.Any.
      aResult.ManagementIp = System.Net.IPAddress.Any;
      return aResult;
    }

    /// <summary>
    /// Copies a server's reported config into PublishedConfig and records its server and management
    /// addresses, leaving CurrentConfig untouched.
    /// </summary>
    internal void ParseServerConfig(ObjectStoreServerConfig theServerConfig)
    {
      ServerNode aParentNode = ParentNode as ServerNode;

      PublishedConfig.ServerConfigVersion = theServerConfig.ConfigVersion;
      PublishedConfig.Latitude = theServerConfig.Location.Latitude;
      PublishedConfig.Longitude = theServerConfig.Location.Longitude;
      PublishedConfig.Altitude = theServerConfig.Location.Altitude;
      PublishedConfig.Location = theServerConfig.Location.Location ?? string.Empty;
      PublishedConfig.Tier = theServerConfig.Tier;
      PublishedConfig.IsDiskWriteCacheEnable = theServerConfig.WriteCache;

      // An empty label falls back to the parent ServerNode's name, and then to an empty string.
      PublishedConfig.ServerLabel = !string.IsNullOrEmpty(theServerConfig.ServerLabel) ? theServerConfig.ServerLabel : aParentNode.NodeName ?? string.Empty;
      PrivateIP   = theServerConfig.ServerIp.Address;
      ManagementIP = theServerConfig.ManagementIp.Address;

      // Set last so that IsConfigSet reports true only after every published field above has been
      // filled.
      PublishedConfig.IsConfigSet = true;
    }

    /// <summary>
    /// Applies one status snapshot: it saves the old baselines, stores the new counters, updates
    /// the graph charts when the interval has passed and copies the gauge values.
    /// </summary>
    internal void Update(ServerStatus theStatus)
    {
      // Locking Status lets readers that lock the same object see a consistent set of counters and
      // baselines.
      lock (Status)
      {
        // Must come before the counters are overwritten, or the previous and current values would
        // be equal and every rate would read 0.
        Status.CopyToPrevious();

        // Messages
        Status.myMsgGetFileInfo = theStatus.StorageOperations[(int)StorageOperationTypes.GetFileInfo];
        Status.myMsgOpen = theStatus.StorageOperations[(int)StorageOperationTypes.Open];
        Status.myMsgClose = theStatus.StorageOperations[(int)StorageOperationTypes.Close];
        Status.myMsgCreate = theStatus.StorageOperations[(int)StorageOperationTypes.Create];
        Status.myMsgSync = theStatus.StorageOperations[(int)StorageOperationTypes.Sync];
        Status.myMsgDelete = theStatus.StorageOperations[(int)StorageOperationTypes.Delete];
        Status.myMsgReadInfo = theStatus.StorageOperations[(int)StorageOperationTypes.ReadInfo];
        Status.myMsgWrite = theStatus.StorageOperations[(int)StorageOperationTypes.Write];
        Status.myMsgSetLength = theStatus.StorageOperations[(int)StorageOperationTypes.SetLength];
        Status.myMsgReplication = theStatus.StorageOperations[(int)StorageOperationTypes.Replication];
        Status.myMsgReadBlock = theStatus.StorageOperations[(int)StorageOperationTypes.ReadBlock];
        Status.myMsgOpenReadClose = theStatus.StorageOperations[(int)StorageOperationTypes.OpenReadClose];

        // Filesystem
        Status.myFsOpen =   theStatus.OSopen;
        Status.myFsClose =  theStatus.OSclose;
        Status.myFsStat =   theStatus.OSstat;
        Status.myFsRead =   theStatus.OSread;
        Status.myFsWrite =  theStatus.OSwrite;
        Status.myFsRename = theStatus.OSrename;
        Status.myFsDelete = theStatus.OSdelete;
        Status.myFsDir =    theStatus.OSdir;

        Status.DiskCacheServiceTime = theStatus.DiskCacheServiceTime;
        Status.DiskStorageServiceTime = theStatus.DiskStorageServiceTime;

        // On the first snapshot the new counters become their own baseline, so the first rates are
        // 0 instead of the full totals divided by the time since construction.
        if (myIsFirstTime)
        {
          myIsFirstTime = false;
          Status.CopyToPrevious();
          Status.GraphCopyToPrevious();
         }
        
        // Charts advance only once at least Common.GraphIntervalSec seconds have passed since the
        // last graph baseline.
        if(Status.myGraphStopWatch.ElapsedMilliseconds >= Common.GraphIntervalSec * 1000)
        {
          // Runs before TotalSOPS and TotalROPS are set, so the saved baseline is the previous
          // tick's total; in the reverse order the chart would always record 0.
          Status.GraphCopyToPrevious();

          // Advances before writing, so starting from 0 the first sample lands in slot 1, and with
          // 60 slots position 59 wraps to 0.
          SopsChartPos = (SopsChartPos + 1) % SopsChartLength;
          Status.TotalSOPS = theStatus.DirectoryOperations;
          Status.SopsChart[SopsChartPos] = Status.SOPS;

          RopsChartPos = (RopsChartPos + 1) % RopsChartLength;
          Status.TotalROPS = theStatus.Replication.ReplicationCompletions;
          Status.RopsChart[RopsChartPos] = Status.ROPS;
        }

        // Misc
        Status.LastUpdateTime = System.DateTime.Now;
        Status.StartTime = theStatus.StartTime;

        Status.NodeProgress = theStatus.Node.Progress;
        Status.NodeProgressElapsed = theStatus.Node.ProgressElapsed;

        Status.CpuUsage = theStatus.CpuUsage;
        // Both kilobyte counts are widened to long first, so the subtraction and the multiply by
        // 1024 run in 64-bit arithmetic: 16777216 KB total and 4194304 KB free give 12884901888
        // bytes.
        Status.MemUsage = ((long)theStatus.MemoryTotalKb - (long)theStatus.MemoryFreeKb) * 1024;
        Status.NetUsage = theStatus.NetUtilization;
        Status.MemTotal = ((long)theStatus.MemoryTotalKb) * 1024;
        Status.UpTime = theStatus.Node.Uptime;

        Status.NumStorageSessions = theStatus.ActiveClientSessions;
        Status.NumReplicationSessions = theStatus.Replication.ActiveReplicationThreads;
        Status.NumReplicationQueued = theStatus.Replication.ReplicationQueued;

        Status.FileMetadataCached = theStatus.FileMetadataCached;
        Status.FileMetadataPurged = theStatus.FileMetadataPurged;
        Status.ReplicationActivity = theStatus.Replication.Activity;

        Status.NumStorageServersSeen = theStatus.NumberOfActiveServerNames;

        Status.DebugDiskOpen = theStatus.TimeDiskOpen;
        Status.DebugDiskClose = theStatus.TimeDiskClose;
        Status.DebugDiskStat = theStatus.TimeDiskStat;
        Status.DebugDiskRead = theStatus.TimeDiskRead;
        Status.DebugDiskWrite = theStatus.TimeDiskWrite;
        Status.DebugDiskRename = theStatus.TimeDiskRename;
        Status.DebugDiskDelete = theStatus.TimeDiskDelete;
        Status.DebugDiskDir = theStatus.TimeDiskDir;

        Status.DebugStorageOpen = theStatus.TimeStorageOpen;
        Status.DebugStorageClose = theStatus.TimeStorageClose;
        Status.DebugStorageCreate = theStatus.TimeStorageCreate;
        Status.DebugStorageDelete = theStatus.TimeStorageDelete;
        Status.DebugStorageGetFileInfo = theStatus.TimeStorageGetFileInfo;
        Status.DebugStorageReadInfo = theStatus.TimeStorageReadInfo;
        Status.DebugStorageWrite = theStatus.TimeStorageWrite;
        Status.DebugStorageSetLength = theStatus.TimeStorageSetLength;
        Status.DebugStorageReadBlock = theStatus.TimeStorageReadBlock;
        Status.DebugStorageOpenReadClose = theStatus.TimeStorageOpenReadClose;
      }
    }

    /// <summary>
    /// Linear search under the DiskNodeList lock; returns the first disk in that slot, or null.
    /// </summary>
    internal DiskNode FindDiskNode(int theSlot)
    {
      lock (DiskNodeList)
      {
        foreach (DiskNode aChildNode in DiskNodeList)
        {
          if (aChildNode.Slot == theSlot)
            return aChildNode;
        }
      }
      return null;
    }
    /// <summary>
    /// Matches all four SCSI-style address parts, with theChannel compared against Bus; returns the
    /// first match or null.
    /// </summary>
    internal DiskNode FindDiskNode(ushort theHost, ushort theChannel, ushort theTarget, ushort theLun)
    {
      lock (DiskNodeList)
      {
        foreach (DiskNode aChildNode in DiskNodeList)
        {
          if (aChildNode.Host == theHost && aChildNode.Bus == theChannel && aChildNode.Target == theTarget && aChildNode.Lun == theLun)
            return aChildNode;
        }
      }
      return null;
    }
    

    /// <summary>
    /// Sums every character code in each disk's inclusive prefix range, counting offline disks as
    /// well, and compares the sum to 32640.
    /// </summary>
    internal bool CheckAllPrefixSet()
    {
      int aTotalPrefix = 0; 
      lock (DiskNodeList)
      {
        foreach (DiskNode aDiskNode in DiskNodeList)
        {
          for (int aChar = aDiskNode.DiskPrefixStart; aChar <= aDiskNode.DiskPrefixEnd; ++aChar)
          {
            aTotalPrefix += (aChar);
          }
        }
      }
      // 32640 is the sum of 0 through 255. For example, ranges 0 to 127 and 128 to 255 add 8128 +
      // 24512 = 32640.
      return (aTotalPrefix == 32640);
    }

    /// <summary>
    /// Adds one to the caller's array entry for each prefix value that an online disk covers, so
    /// after several calls an entry counts how many online disks cover that value.
    /// </summary>
    internal void UpdatePrefixAvailability(Char[] thePrefixArray)
    {
      lock (DiskNodeList)
      {
        foreach (DiskNode aDiskNode in DiskNodeList)
        {
          if (aDiskNode.IsOnline)
          {
            for (int aChar = aDiskNode.DiskPrefixStart; aChar <= aDiskNode.DiskPrefixEnd; ++aChar)
            {
              // The array must be longer than the highest DiskPrefixEnd of any online disk, or
              // indexing throws.
              ++thePrefixArray[aChar];
            }
          }
        }
      }
    }
  }
}
