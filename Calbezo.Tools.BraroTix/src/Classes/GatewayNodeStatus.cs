/*
 * Turns running totals reported for a gateway node into per-second rates by keeping, for each
 * counter, the latest value and a snapshot taken when the last measuring window closed. Callers
 * push cumulative values through the property setters, and the rate getters return (current −
 * snapshot) × 1000 / window length in milliseconds. There are two separate windows. CopyToPrevious
 * closes the main window, used for the operation, block-size, cache, ownership, antivirus and COS
 * operation counters. GraphCopyToPrevious closes a second window, used for IOPS, byte throughput
 * and async replication figures. Socket counts, cache sizes, usage figures, debug flags and
 * similar gauges are stored and returned exactly as given.
 */
using System;
using System.Diagnostics;

namespace Calbezo.Tools.BraroTix.Classes {
  /// <summary>
  /// No member takes a lock, and setters, getters and both snapshot methods read and write the same
  /// fields; only the fields declared volatile carry visibility guarantees between threads.
  /// </summary>
  internal class GatewayNodeStatus {

    /// <summary>
    /// Both stopwatches start here, so each kind of window is first measured from construction.
    /// Until the matching snapshot method has run once, its elapsed field is still 0, and every
    /// rate getter on that window returns 0.
    /// </summary>
    public GatewayNodeStatus() {
      myStopWatch.Start();
      myGraphStopWatch.Start();
    }

    /// <summary>
    /// Latest cumulative totals as pushed through the setters. Nothing in this class increments
    /// them, and the getters only read them.
    /// </summary>
    private ulong myIops = 0;
    private ulong myLookup = 0;
    private ulong myReadDir = 0;
    private ulong myGetAttr = 0;
    private ulong mySetAttr = 0;
    private ulong myCreate = 0;
    private ulong myRead = 0;
    private ulong myWrite = 0;
    private ulong myFlush = 0;
    private ulong myDelete = 0;
    private ulong myRename = 0;
    private ulong myLock = 0;
    private ulong myXattr = 0;
    private ulong myTotalBytesRead = 0;
    private ulong myTotalBytesWrite = 0;

    /// <summary>
    /// Snapshots of the totals above. myPrevIops and the two byte totals are refreshed by
    /// GraphCopyToPrevious; all the others are refreshed by CopyToPrevious.
    /// </summary>
    private ulong myPrevIops = 0;
    private ulong myPrevLookup = 0;
    private ulong myPrevReadDir = 0;
    private ulong myPrevGetAttr = 0;
    private ulong myPrevSetAttr = 0;
    private ulong myPrevCreate = 0;
    private ulong myPrevRead = 0;
    private ulong myPrevWrite = 0;
    private ulong myPrevFlush = 0;
    private ulong myPrevDelete = 0;
    private ulong myPrevRename = 0;
    private ulong myPrevLock = 0;
    private ulong myPrevXattr = 0;
    private ulong myPrevTotalBytesRead = 0;
    private ulong myPrevTotalBytesWrite = 0;

    /// <summary>
    /// Socket counts are gauges. Their setters store the value and their getters return it
    /// unchanged, with no snapshot and no rate.
    /// </summary>
    private ulong myClientSockets = 0;
    private ulong myInternalSockets = 0;
    private ulong myOtherSockets = 0;

    private ulong myNfsSockets = 0;
    private ulong mySmbSockets = 0;
    private ulong myIscsiSockets = 0;
    private ulong myWebSockets = 0;
   
    /// <summary>
    /// Cumulative counts per block-size bucket, one field behind each property of the same name.
    /// Each one is turned into a per-second rate over the main window.
    /// </summary>
    private ulong myReadBlockLess1kb = 0;
    private ulong myReadBlockLess2kb = 0;
    private ulong myReadBlockLess4kb = 0;
    private ulong myReadBlockLess8kb = 0;
    private ulong myReadBlockLess16kb = 0;
    private ulong myReadBlockLess32kb = 0;
    private ulong myReadBlockLess64kb = 0;
    private ulong myReadBlockLess128kb = 0;
    private ulong myReadBlockMore128kb = 0;

    private ulong myWriteBlockLess1kb = 0;
    private ulong myWriteBlockLess2kb = 0;
    private ulong myWriteBlockLess4kb = 0;
    private ulong myWriteBlockLess8kb = 0;
    private ulong myWriteBlockLess16kb = 0;
    private ulong myWriteBlockLess32kb = 0;
    private ulong myWriteBlockLess64kb = 0;
    private ulong myWriteBlockLess128kb = 0;
    private ulong myWriteBlockMore128kb = 0;

    /// <summary>
    /// Bucket snapshots. CopyToPrevious refreshes all eighteen read and write bucket snapshots
    /// together, so every bucket rate covers the same window.
    /// </summary>
    private ulong myPrevReadBlockLess1kb = 0;
    private ulong myPrevReadBlockLess2kb = 0;
    private ulong myPrevReadBlockLess4kb = 0;
    private ulong myPrevReadBlockLess8kb = 0;
    private ulong myPrevReadBlockLess16kb = 0;
    private ulong myPrevReadBlockLess32kb = 0;
    private ulong myPrevReadBlockLess64kb = 0;
    private ulong myPrevReadBlockLess128kb = 0;
    private ulong myPrevReadBlockMore128kb = 0;

    private ulong myPrevWriteBlockLess1kb = 0;
    private ulong myPrevWriteBlockLess2kb = 0;
    private ulong myPrevWriteBlockLess4kb = 0;
    private ulong myPrevWriteBlockLess8kb = 0;
    private ulong myPrevWriteBlockLess16kb = 0;
    private ulong myPrevWriteBlockLess32kb = 0;
    private ulong myPrevWriteBlockLess64kb = 0;
    private ulong myPrevWriteBlockLess128kb = 0;
    private ulong myPrevWriteBlockMore128kb = 0;

    /// <summary>
    /// Gauges that are returned as set. CacheAgeSeconds and ClientDelayMilliSeconds are uint rather
    /// than ulong, matching their properties.
    /// </summary>
    private ulong myFilesDirty = 0;
    private uint myCacheAgeSeconds = 0;
    private uint myClientDelayMilliSeconds = 0;

    /// <summary>
    /// Cache counters on the main window. myCacheOwnership is the only field here without a
    /// snapshot, and CacheOwnerships returns it raw.
    /// </summary>
    private ulong myFilesFlushed = 0;
    private ulong myBlocksFlushed = 0;
    private ulong myReadCacheHits = 0;
    private ulong myReadCacheMisses = 0;
    private ulong myWriteCacheInserts = 0;
    private ulong myWriteCacheUpdates = 0;
    private ulong myCachePurges = 0;
    private ulong myCachePurgeWaits = 0;
    private ulong myCacheRedirects = 0;
    private ulong myCacheTransferOwnership = 0;
    private ulong myCacheReplications = 0;
    private ulong myCacheRequestOwnership = 0;
    private ulong myCacheQueryOwnership = 0;
    private ulong myCacheOwnership = 0;
    private ulong myGatewayReadHit = 0;
    private ulong myWriteMemory = 0;
    private ulong myReadMemory = 0;
    private ulong myReadZero = 0;

    /// <summary>
    /// Snapshots for the cache counters. CopyToPrevious refreshes every one of them.
    /// </summary>
    private ulong myPrevFilesFlushed = 0;
    private ulong myPrevBlocksFlushed = 0;
    private ulong myPrevReadCacheHits = 0;
    private ulong myPrevReadCacheMisses = 0;
    private ulong myPrevWriteCacheInserts = 0;
    private ulong myPrevWriteCacheUpdates = 0;
    private ulong myPrevCachePurges = 0;
    private ulong myPrevCachePurgeWaits = 0;
    private ulong myPrevCacheRedirects = 0;
    private ulong myPrevCacheTransferOwnership = 0;
    private ulong myPrevCacheReplications = 0;
    private ulong myPrevCacheRequestOwnership = 0;
    private ulong myPrevCacheQueryOwnership = 0;
    private ulong myPrevGatewayReadHit = 0;
    private ulong myPrevWriteMemory = 0;
    private ulong myPrevReadMemory = 0;
    private ulong myPrevReadZero = 0;

    /// <summary>
    /// Redirect, envelope and ownership totals. myOwnerships has no snapshot and is returned raw by
    /// Ownerships.
    /// </summary>
    private ulong myRedirects = 0;
    private ulong myReadEnvelopes = 0;
    private ulong myWriteEnvelopes = 0;
    private ulong myRequestOwnership = 0;
    private ulong myQueryOwnership = 0;
    private ulong myOwnerships = 0;

    private ulong myGatewayTransferOwnershipDir = 0;
    private ulong myGatewayTransferOwnershipFile = 0;

    private ulong myPrevRedirects = 0;
    private ulong myPrevReadEnvelopes = 0;
    private ulong myPrevWriteEnvelopes = 0;
    private ulong myPrevRequestOwnership = 0;
    private ulong myPrevQueryOwnership = 0;

    private ulong myPrevGatewayTransferOwnershipDir = 0;
    private ulong myPrevGatewayTransferOwnershipFile = 0;

    /// <summary>
    /// myAsyncReplOperationsStat is rated over the main window. The other two are rated over the
    /// graph window, and their setters can also move their snapshots.
    /// </summary>
    private ulong myAsyncReplOperations = 0;
    private ulong myAsyncReplOperationsStat = 0;
    private ulong myAsyncReplTransferBytes = 0;
    
    private ulong myPrevAsyncReplOperations = 0;
    private ulong myPrevAsyncReplOperationsStat = 0;
    private ulong myPrevAsyncReplTransferBytes = 0;

    /// <summary>
    /// myAntivirusConcurrent is a gauge with no snapshot. The other four are turned into rates over
    /// the main window.
    /// </summary>
    private ulong myAntivirusFound = 0;
    private ulong myAntivirusScanned = 0;
    private ulong myAntivirusFailed = 0;
    private ulong myTimeServerScanVirus = 0;
    private ulong myAntivirusConcurrent = 0;

    private ulong myPrevAntivirusFound = 0;
    private ulong myPrevAntivirusScanned = 0;
    private ulong myPrevAntivirusFailed = 0;
    private ulong myPrevTimeServerScanVirus = 0;

    /// <summary>
    /// Volatile counts stored as given. No member of this class derives or reads them.
    /// </summary>
    internal volatile uint GatewayOwnershipInactivity_1;
    internal volatile uint GatewayOwnershipInactivity_2;
    internal volatile uint GatewayOwnershipInactivity_3_4;
    internal volatile uint GatewayOwnershipInactivity_5_8;
    internal volatile uint GatewayOwnershipInactivity_9_16;
    internal volatile uint GatewayOwnershipInactivity_17_32;
    internal volatile uint GatewayOwnershipInactivity_33_128;
    internal volatile uint GatewayOwnershipInactivity_older128;

    /// <summary>
    /// The six COS operation totals are rated over the main window and summed raw by TotalCosIOPS.
    /// The two byte totals are rated over the graph window.
    /// </summary>
    private ulong myCosDeleteOperations = 0;
    private ulong myCosWriteMetadataOperations = 0;
    private ulong myCosWriteZeroOperations = 0;
    private ulong myCosWriteOperations = 0;
    private ulong myCosReadMetadataOperations = 0;
    private ulong myCosReadOperations = 0;
    private ulong myCosReadBytes = 0;
    private ulong myCosWriteBytes = 0;

    private ulong myPrevCosDeleteOperations = 0;
    private ulong myPrevCosWriteMetadataOperations = 0;
    private ulong myPrevCosWriteZeroOperations = 0;
    private ulong myPrevCosWriteOperations = 0;
    private ulong myPrevCosReadMetadataOperations = 0;
    private ulong myPrevCosReadOperations = 0;
    private ulong myPrevCosReadBytes = 0;
    private ulong myPrevCosWriteBytes = 0;

    /// <summary>
    /// Volatile flags stored only. No member of this class reads or sets them.
    /// </summary>
    internal volatile byte DebugServiceOpen;
    internal volatile byte DebugServiceClose;
    internal volatile byte DebugServiceCreate;
    internal volatile byte DebugServiceDelete;
    internal volatile byte DebugServiceGetFileInfo;
    internal volatile byte DebugServiceReadInfo;
    internal volatile byte DebugServiceWrite;
    internal volatile byte DebugServiceSetLength;
    internal volatile byte DebugServiceReadBlock;
    internal volatile byte DebugServiceOpenReadClose;
    internal volatile byte DebugCacheCreate;
    internal volatile byte DebugCacheDelete;
    internal volatile byte DebugCacheGetFileInfo;
    internal volatile byte DebugCacheRead;
    internal volatile byte DebugCacheWrite;
    internal volatile byte DebugCacheSetLength;
    internal volatile byte DebugServerCreate;
    internal volatile byte DebugServerDelete;
    internal volatile byte DebugServerRead;
    internal volatile byte DebugServerWrite;
    internal volatile byte DebugServerSetLength;
    internal volatile byte DebugProtocolNFS3;
    internal volatile byte DebugProtocolNFS4;
    internal volatile byte DebugProtocolCIFS;
    internal volatile byte DebugProtocolSMB2;
    internal volatile byte DebugProtocolISCSI;

    /// <summary>
    /// Raw running total, as opposed to IOPS, which is the per-second rate of the same field. It
    /// has no setter; the value arrives through the IOPS setter.
    /// </summary>
    internal ulong TotalGatewayIOPS
    {
      get
      {
        return myIops;
      }
    }

    /// <summary>
    /// Getters in this pattern divide the growth since the last CopyToPrevious by the length of the
    /// window that CopyToPrevious closed, not by the time elapsed since then. Right after a
    /// snapshot the current total equals the snapshot, so the rate reads 0 until a setter pushes a
    /// newer total.
    /// </summary>
    internal ulong Lookup
    {
      get
      {
        // myElapsedMilliseconds stays 0 until the first CopyToPrevious, and the guard keeps the
        // division from failing on zero.
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        // The multiplication comes before the division to keep sub-second precision. For example,
        // 3 lookups over 2,000 ms give 3,000 / 2,000 = 1, whereas dividing first would give 0.
        // With a snapshot of 1,000, a total of 1,500 and a 2,000 ms window, the result is 500 ×
        // 1000 / 2000 = 250 per second.
        return (myLookup - myPrevLookup) * 1000 / myElapsedMilliseconds;
      }
      set { myLookup = value; }
    }
    /// <summary>
    /// Same rate pattern as Lookup, over the main window.
    /// </summary>
    internal ulong ReadDir
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }

        return (myReadDir - myPrevReadDir) * 1000 / myElapsedMilliseconds;
      }
      set { myReadDir = value; }
    }
    internal ulong GetAttr
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myGetAttr - myPrevGetAttr) * 1000 / myElapsedMilliseconds;
      }
      set { myGetAttr = value; }
    }
    internal ulong SetAttr
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (mySetAttr - myPrevSetAttr) * 1000 / myElapsedMilliseconds;
      }
      set { mySetAttr = value;}
    }
    internal ulong Create
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCreate - myPrevCreate) * 1000 / myElapsedMilliseconds;
      }
      set { myCreate = value; }
    }
    /// <summary>
    /// Read and Write count operations per second over the main window. Byte throughput comes from
    /// TotalBytesRead and TotalBytesWrite on the graph window.
    /// </summary>
    internal ulong Read
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myRead - myPrevRead) * 1000 / myElapsedMilliseconds;
      }
      set { myRead = value; }
    }
    internal ulong Write
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWrite - myPrevWrite) * 1000 / myElapsedMilliseconds;
      }
      set { myWrite =value;}
    }
    internal ulong Flush
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myFlush - myPrevFlush) * 1000 / myElapsedMilliseconds;
      }
      set { myFlush = value;}
    }
    internal ulong Delete
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myDelete - myPrevDelete) * 1000 / myElapsedMilliseconds;
      }
      set { myDelete = value; }
    }
    internal ulong Rename
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myRename - myPrevRename) * 1000 / myElapsedMilliseconds;
      }
      set { myRename = value; }
    }
    internal ulong Lock
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myLock - myPrevLock) * 1000 / myElapsedMilliseconds;
      }
      set { myLock =value;}
    }
    internal ulong Xattr
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myXattr - myPrevXattr) * 1000 / myElapsedMilliseconds;
      }
      set { myXattr =value;}
    }


    /// <summary>
    /// Operations-per-second rate over the graph window, which GraphCopyToPrevious closes.
    /// </summary>
    internal ulong IOPS
    {
      get
      {
        // A zero snapshot means no graph window has closed with a nonzero total yet, so the first
        // window reports 0 instead of the whole running total. The cast to long turns a total that
        // went down into a negative number: with a snapshot of 100 and a total of 90, the unsigned
        // difference wraps to 2^64−10, which casts to −10, and the getter returns 0.
        if (myPrevIops <= 0 || (long)(myIops - myPrevIops) <= 0 || myGraphElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myIops - myPrevIops) * 1000 / myGraphElapsedMilliseconds;
      }
      // Stores the running total that TotalGatewayIOPS returns as is.
      set { myIops = value; }
    }
    internal ulong TotalBytesRead
    {
      get 
      {
        // Same three checks as IOPS. For example, a snapshot of 10,000,000 bytes, a total of
        // 15,000,000 and a 5,000 ms graph window give 5,000,000 × 1000 / 5000 = 1,000,000 bytes
        // per second.
        if (myPrevTotalBytesRead > 0 && (long)(myTotalBytesRead - myPrevTotalBytesRead) > 0 && myGraphElapsedMilliseconds> 0)
        {
          return (myTotalBytesRead - myPrevTotalBytesRead) * 1000 / myGraphElapsedMilliseconds;
        }
        return 0;
      }
      set
      {
        myTotalBytesRead = value;
      }
    }

    /// <summary>
    /// Mirror of TotalBytesRead for written bytes. It uses the same graph window and returns 0 on
    /// the first window, a shrinking total or a zero-length window.
    /// </summary>
    internal ulong TotalBytesWrite
    {
      get
      {
        if (myPrevTotalBytesWrite > 0 && (long)(myTotalBytesWrite - myPrevTotalBytesWrite) > 0 && myGraphElapsedMilliseconds > 0)
        {
          return (myTotalBytesWrite - myPrevTotalBytesWrite) * 1000 / myGraphElapsedMilliseconds;
        }
        return 0;
      }
      set
      {
        myTotalBytesWrite = value;
      }
    }

    internal ulong ClientSockets
    {
      get { return myClientSockets; }
      set { myClientSockets = value; }
    }
    internal ulong InternalSockets
    {
      get { return myInternalSockets; }
      set { myInternalSockets = value; }
    }
    internal ulong OtherSockets
    {
      get { return myOtherSockets; }
      set { myOtherSockets = value; }
    }

    internal ulong NfsSockets
    {
      get { return myNfsSockets; }
      set { myNfsSockets = value; }
    }
    internal ulong SmbSockets
    {
      get { return mySmbSockets; }
      set { mySmbSockets = value; }
    }
    internal ulong IscsiSockets
    {
      get { return myIscsiSockets; }
      set { myIscsiSockets = value; }
    }
    internal ulong WebSockets
    {
      get { return myWebSockets; }
      set { myWebSockets = value; }
    }

    /// <summary>
    /// Read block-size buckets follow the Lookup rate pattern. Each bucket reports its own
    /// per-second count over the shared main window.
    /// </summary>
    internal ulong ReadBlockLess1kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess1kb - myPrevReadBlockLess1kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess1kb = value; }
    }
    internal ulong ReadBlockLess2kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess2kb - myPrevReadBlockLess2kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess2kb = value; }
    }
    internal ulong ReadBlockLess4kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess4kb - myPrevReadBlockLess4kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess4kb = value; }
    }
    internal ulong ReadBlockLess8kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess8kb - myPrevReadBlockLess8kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess8kb = value; }
    }
    internal ulong ReadBlockLess16kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess16kb - myPrevReadBlockLess16kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess16kb = value; }
    }
    internal ulong ReadBlockLess32kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess32kb - myPrevReadBlockLess32kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess32kb = value; }
    }
    internal ulong ReadBlockLess64kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess64kb - myPrevReadBlockLess64kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess64kb = value; }
    }
    internal ulong ReadBlockLess128kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockLess128kb - myPrevReadBlockLess128kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockLess128kb = value; }
    }
    internal ulong ReadBlockMore128kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadBlockMore128kb - myPrevReadBlockMore128kb) * 1000 / myElapsedMilliseconds;
      }
      set { myReadBlockMore128kb = value; }
    }


    /// <summary>
    /// Write block-size buckets use the same arithmetic as the read buckets, with their own
    /// snapshots.
    /// </summary>
    internal ulong WriteBlockLess1kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess1kb - myPrevWriteBlockLess1kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess1kb = value; }
    }
    internal ulong WriteBlockLess2kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess2kb - myPrevWriteBlockLess2kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess2kb = value; }
    }
    internal ulong WriteBlockLess4kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess4kb - myPrevWriteBlockLess4kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess4kb = value; }
    }
    internal ulong WriteBlockLess8kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess8kb - myPrevWriteBlockLess8kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess8kb = value; }
    }
    internal ulong WriteBlockLess16kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess16kb - myPrevWriteBlockLess16kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess16kb = value; }
    }
    internal ulong WriteBlockLess32kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess32kb - myPrevWriteBlockLess32kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess32kb = value; }
    }
    internal ulong WriteBlockLess64kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess64kb - myPrevWriteBlockLess64kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess64kb = value; }
    }
    internal ulong WriteBlockLess128kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockLess128kb - myPrevWriteBlockLess128kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockLess128kb = value; }
    }
    internal ulong WriteBlockMore128kb
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteBlockMore128kb - myPrevWriteBlockMore128kb) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteBlockMore128kb = value; }
    }

    /// <summary>
    /// Gauge stored and returned unchanged.
    /// </summary>
    internal ulong FilesDirty
    {
      get { return myFilesDirty; }
      set { myFilesDirty = value; }
    }
    internal uint CacheAgeSeconds
    {
      get { return myCacheAgeSeconds; }
      set { myCacheAgeSeconds = value; }
    }
    internal uint ClientDelayMilliSeconds
    {
      get { return myClientDelayMilliSeconds; }
      set { myClientDelayMilliSeconds = value; }
    }

    /// <summary>
    /// Flush, cache and memory counters from here on use the main-window rate pattern, unless they
    /// are plain gauges.
    /// </summary>
    internal ulong FilesFlushed
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myFilesFlushed - myPrevFilesFlushed) * 1000 / myElapsedMilliseconds;
      }
      set { myFilesFlushed = value; }
    }
    internal ulong BlocksFlushed
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myBlocksFlushed - myPrevBlocksFlushed) * 1000 / myElapsedMilliseconds;
      }
      set { myBlocksFlushed = value; }
    }
    internal ulong ReadCacheHits
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadCacheHits - myPrevReadCacheHits) * 1000 / myElapsedMilliseconds;
      }
      set { myReadCacheHits = value; }
    }
    internal ulong ReadCacheMisses
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadCacheMisses - myPrevReadCacheMisses) * 1000 / myElapsedMilliseconds;
      }
      set { myReadCacheMisses = value; }
    }
    internal ulong WriteCacheInserts
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteCacheInserts - myPrevWriteCacheInserts) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteCacheInserts = value; }
    }
    internal ulong WriteCacheUpdates
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteCacheUpdates - myPrevWriteCacheUpdates) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteCacheUpdates = value; }
    }
    internal ulong CachePurges
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCachePurges - myPrevCachePurges) * 1000 / myElapsedMilliseconds;
      }
      set { myCachePurges = value; }
    }
    internal ulong CachePurgeWaits
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCachePurgeWaits - myPrevCachePurgeWaits) * 1000 / myElapsedMilliseconds;
      }
      set { myCachePurgeWaits = value; }
    }
    internal ulong CacheRedirects
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCacheRedirects - myPrevCacheRedirects) * 1000 / myElapsedMilliseconds;
      }
      set { myCacheRedirects = value; }
    }
    internal ulong CacheReplications
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCacheReplications - myPrevCacheReplications) * 1000 / myElapsedMilliseconds;
      }
      set { myCacheReplications = value; }
    }
    internal ulong CacheRequestOwnership
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCacheRequestOwnership - myPrevCacheRequestOwnership) * 1000 / myElapsedMilliseconds;
      }
      set { myCacheRequestOwnership = value; }
    }
    internal ulong CacheQueryOwnership
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCacheQueryOwnership - myPrevCacheQueryOwnership) * 1000 / myElapsedMilliseconds;
      }
      set { myCacheQueryOwnership = value; }
    }
    internal ulong CacheTransferOwnership
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCacheTransferOwnership - myPrevCacheTransferOwnership) * 1000 / myElapsedMilliseconds;
      }
      set { myCacheTransferOwnership = value; }
    }
    /// <summary>
    /// Raw value with no rate and no snapshot, unlike the neighbouring cache counters.
    /// </summary>
    internal ulong CacheOwnerships
    {
      get { return myCacheOwnership; }
      set { myCacheOwnership = value; }
    }
    internal ulong GatewayReadHit
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myGatewayReadHit - myPrevGatewayReadHit) * 1000 / myElapsedMilliseconds;
      }
      set { myGatewayReadHit = value; }
    }
    internal ulong WriteMemory
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteMemory - myPrevWriteMemory) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteMemory = value; }
    }
    internal ulong ReadMemory
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadMemory - myPrevReadMemory) * 1000 / myElapsedMilliseconds;
      }
      set { myReadMemory = value; }
    }
    internal ulong ReadZero
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadZero - myPrevReadZero) * 1000 / myElapsedMilliseconds;
      }
      set { myReadZero = value; }
    }
    /// <summary>
    /// Redirect, envelope and ownership-request counters are rated over the main window and
    /// snapshotted by CopyToPrevious.
    /// </summary>
    internal ulong Redirects
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myRedirects - myPrevRedirects) * 1000 / myElapsedMilliseconds;
      }
      set { myRedirects = value; }
    }
    internal ulong ReadEnvelopes
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myReadEnvelopes - myPrevReadEnvelopes) * 1000 / myElapsedMilliseconds;
      }
      set { myReadEnvelopes = value; }
    }
    internal ulong WriteEnvelopes
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myWriteEnvelopes - myPrevWriteEnvelopes) * 1000 / myElapsedMilliseconds;
      }
      set { myWriteEnvelopes = value; }
    }
    internal ulong RequestOwnership
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myRequestOwnership - myPrevRequestOwnership) * 1000 / myElapsedMilliseconds;
      }
      set { myRequestOwnership = value; }
    }
    internal ulong QueryOwnership
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myQueryOwnership - myPrevQueryOwnership) * 1000 / myElapsedMilliseconds;
      }
      set { myQueryOwnership = value; }
    }
    /// <summary>
    /// Raw value with no rate and no snapshot.
    /// </summary>
    internal ulong Ownerships
    {
      get { return myOwnerships; }
      set { myOwnerships = value; }
    }

    /// <summary>
    /// The directory and file transfer counts are rated separately over the main window.
    /// </summary>
    internal ulong GatewayTransferOwnershipDir
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myGatewayTransferOwnershipDir - myPrevGatewayTransferOwnershipDir) * 1000 / myElapsedMilliseconds;
      }
      set { myGatewayTransferOwnershipDir = value; }
    }
    internal ulong GatewayTransferOwnershipFile
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myGatewayTransferOwnershipFile - myPrevGatewayTransferOwnershipFile) * 1000 / myElapsedMilliseconds;
      }
      set { myGatewayTransferOwnershipFile = value; }
    }

    /// <summary>
    /// Rate of the same field that TotalAsyncReplOperations returns raw. It is measured over the
    /// main window, not the graph window.
    /// </summary>
    internal ulong AsyncReplOperationsStat
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myAsyncReplOperationsStat - myPrevAsyncReplOperationsStat) * 1000 / myElapsedMilliseconds;
      }
      set { myAsyncReplOperationsStat = value; }
    }

    /// <summary>
    /// Async replication operations per second over the graph window.
    /// </summary>
    internal ulong AsyncReplOperations
    {
      get
      {
        // A strict greater-than check takes the place of the long cast used elsewhere. A total at
        // or below its snapshot therefore gives 0, and the subtraction only runs when it cannot
        // wrap.
        if (myAsyncReplOperations > myPrevAsyncReplOperations && myGraphElapsedMilliseconds > 0)
        {
          return (myAsyncReplOperations - myPrevAsyncReplOperations) * 1000 / myGraphElapsedMilliseconds;
        }

        return 0;
      }

      set
      {
        // The first push, or any push below the snapshot, also resets the snapshot to the pushed
        // value, so the next rate starts from 0. For example, with a snapshot of 0, pushing 500
        // sets both fields to 500 and the rate reads 0. After GraphCopyToPrevious, pushing 800
        // leaves the snapshot at 500 and yields 300 × 1000 / window. A later push of 20 resets the
        // snapshot to 20.
        if (myPrevAsyncReplOperations == 0 || value < myPrevAsyncReplOperations)
        {
          myPrevAsyncReplOperations = value;
        }
        myAsyncReplOperations = value;
      }
    }

    /// <summary>
    /// Returns the myAsyncReplOperationsStat total set through AsyncReplOperationsStat, not the
    /// field behind AsyncReplOperations.
    /// </summary>
    internal ulong TotalAsyncReplOperations
    {
      get
      {
        return myAsyncReplOperationsStat;
      }
    }

    /// <summary>
    /// Byte rate over the graph window, with the same strict comparison and snapshot-reset rules as
    /// AsyncReplOperations.
    /// </summary>
    internal ulong AsyncReplTransferBytes
    {
      get
      {

        if (myAsyncReplTransferBytes > myPrevAsyncReplTransferBytes && myGraphElapsedMilliseconds > 0)
        {
          return (myAsyncReplTransferBytes - myPrevAsyncReplTransferBytes) * 1000 / myGraphElapsedMilliseconds;
        }
        return 0;
      }
      set
      {
        // A zero snapshot or a shrinking total moves the baseline to the pushed value, so a
        // restarted counter shows 0 instead of a wrapped difference.
        if (myPrevAsyncReplTransferBytes == 0 || value < myPrevAsyncReplTransferBytes)
        {
          myPrevAsyncReplTransferBytes = value;
        }
        myAsyncReplTransferBytes = value;
      }
    }

    /// <summary>
    /// Its getter returns the raw total behind AsyncReplTransferBytes. Its setter matches that
    /// property's setter line for line, so pushing through either one updates the same field and
    /// the same baseline.
    /// </summary>
    internal ulong TotalAsyncReplTransferBytes
    {
      get
      {
        return myAsyncReplTransferBytes;
      }
      set
      {
        if (myPrevAsyncReplTransferBytes == 0 || value < myPrevAsyncReplTransferBytes)
        {
          myPrevAsyncReplTransferBytes = value;
        }
        myAsyncReplTransferBytes = value;
      }
    }


    /// <summary>
    /// The antivirus counters are rated over the main window and snapshotted together in
    /// CopyToPrevious.
    /// </summary>
    internal ulong AntivirusFound
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myAntivirusFound - myPrevAntivirusFound) * 1000 / myElapsedMilliseconds;
      }
      set { myAntivirusFound = value; }
    }
    internal ulong AntivirusScanned
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myAntivirusScanned - myPrevAntivirusScanned) * 1000 / myElapsedMilliseconds;
      }
      set { myAntivirusScanned = value; }
    }
    internal ulong AntivirusFailed
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myAntivirusFailed - myPrevAntivirusFailed) * 1000 / myElapsedMilliseconds;
      }
      set { myAntivirusFailed = value; }
    }
    /// <summary>
    /// Uses the same difference-over-window arithmetic on whatever total is pushed into it.
    /// </summary>
    internal ulong TimeServerScanVirus
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myTimeServerScanVirus - myPrevTimeServerScanVirus) * 1000 / myElapsedMilliseconds;
      }
      set { myTimeServerScanVirus = value; }
    }
    /// <summary>
    /// Gauge stored and returned unchanged.
    /// </summary>
    internal ulong AntivirusConcurrent
    {
      get { return myAntivirusConcurrent; }
      set { myAntivirusConcurrent = value; }
    }

    /// <summary>
    /// Plain values that the class only stores.
    /// </summary>
    internal uint NumGatewayServersSeen;
    internal uint NumStorageServersSeen;
    internal bool CosStorageConflict;

    /// <summary>
    /// Sum of the six raw COS operation totals, leaving out the byte counters. Unlike
    /// CosDeleteOperations and its siblings, it is a running total, not a rate.
    /// </summary>
    internal ulong TotalCosIOPS
    {
      get
      {
        return myCosDeleteOperations + myCosWriteMetadataOperations + myCosWriteZeroOperations + myCosWriteOperations + myCosReadMetadataOperations + myCosReadOperations;
      }
    }

    /// <summary>
    /// The COS operation counters follow the main-window rate pattern and are snapshotted in
    /// CopyToPrevious.
    /// </summary>
    internal ulong CosDeleteOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }

        return (myCosDeleteOperations - myPrevCosDeleteOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosDeleteOperations = value; }
    }
    internal ulong CosWriteMetadataOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCosWriteMetadataOperations - myPrevCosWriteMetadataOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosWriteMetadataOperations = value; }
    }
    internal ulong CosWriteZeroOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCosWriteZeroOperations - myPrevCosWriteZeroOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosWriteZeroOperations = value; }
    }
    internal ulong CosWriteOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCosWriteOperations - myPrevCosWriteOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosWriteOperations = value; }
    }
    internal ulong CosReadMetadataOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCosReadMetadataOperations - myPrevCosReadMetadataOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosReadMetadataOperations = value; }
    }
    internal ulong CosReadOperations
    {
      get
      {
        if (myElapsedMilliseconds <= 0)
        {
          return 0;
        }
        return (myCosReadOperations - myPrevCosReadOperations) * 1000 / myElapsedMilliseconds;
      }
      set { myCosReadOperations = value; }
    }
    /// <summary>
    /// Byte rate over the graph window. It returns 0 on the first window, on a shrinking total or
    /// on a zero-length window, like TotalBytesRead.
    /// </summary>
    internal ulong CosReadBytes
    {
      get
      {
        if (myPrevCosReadBytes > 0 && (long)(myCosReadBytes - myPrevCosReadBytes) > 0 && myGraphElapsedMilliseconds > 0)
        {
          return (myCosReadBytes - myPrevCosReadBytes) * 1000 / myGraphElapsedMilliseconds;
        }

        return 0;
      }

      set
      {
        myCosReadBytes = value;
      }
    }
    /// <summary>
    /// Mirror of CosReadBytes for written bytes.
    /// </summary>
    internal ulong CosWriteBytes
    {
      get
      {
        if (myPrevCosWriteBytes > 0 && (long)(myCosWriteBytes - myPrevCosWriteBytes) > 0 && myGraphElapsedMilliseconds > 0)
        {
          return (myCosWriteBytes - myPrevCosWriteBytes) * 1000 / myGraphElapsedMilliseconds;
        }
        return 0;
      }

      set
      {
        myCosWriteBytes = value;
      }
    }




    /// <summary>
    /// Stored only; the class does not compute or compare them.
    /// </summary>
    internal Guid UsedCacheChecksum;
    internal Guid TotalDiskChecksum;

    /// <summary>
    /// Stored only; nothing in this class updates these times.
    /// </summary>
    internal DateTime myStartTime;
    internal DateTime myLastUpdateTime;
    internal TimeSpan UpTime;

    /// <summary>
    /// Length of the last main window that CopyToPrevious closed. It is 0 before the first
    /// successful call and at least 10 afterwards, because of the guard there.
    /// </summary>
    private ulong myElapsedMilliseconds;
    /// <summary>
    /// Length of the last graph window. It can be 0 if GraphCopyToPrevious runs twice within a
    /// millisecond, and the graph getters then return 0.
    /// </summary>
    private ulong myGraphElapsedMilliseconds;
    private Stopwatch myStopWatch = new Stopwatch();
    /// <summary>
    /// Internal, so other code can reach it. A restart outside GraphCopyToPrevious shortens the
    /// next graph window, because that window is measured from the most recent restart.
    /// </summary>
    internal Stopwatch myGraphStopWatch = new Stopwatch();

    /// <summary>
    /// Plain usage figures stored as given.
    /// </summary>
    internal byte CpuUsage;
    internal long MemUsage;
    internal long MemTotal;
    internal byte NetUsage;
    internal byte UsedSystemDisk;


    /// <summary>
    /// Chart arrays are null until a caller assigns them. Nothing in this class fills or sizes
    /// them.
    /// </summary>
    internal ulong[] ReadChart;
    internal ulong[] WriteChart;
    internal ulong[] CosReadChart;
    internal ulong[] CosWriteChart;
    internal ulong[] IopsChart;
    internal ulong[] AsyncOpsChart;
    internal ulong[] AsyncThroughputChart;

    internal byte UsedLogDisk;

    /// <summary>
    /// Block counts stored as given. CopyToPrevious copies CacheDirtyBlocks into
    /// PrevCacheDirtyBlocks, and no member of this class computes CacheDirtyBlocksDelta.
    /// </summary>
    internal ulong CacheTotalBlocks;
    internal ulong CacheUsedBlocks;
    internal ulong CacheDirtyBlocks;
    internal long CacheDirtyBlocksDelta;
    internal ulong PrevCacheDirtyBlocks;

    internal ulong TotalBytesFlushed;


    /// <summary>
    /// Closes the main window. It records how long the window lasted, restarts the timer and copies
    /// each main-window total into its snapshot, so the rate getters then measure growth from this
    /// point. Graph-window fields are left for GraphCopyToPrevious.
    /// </summary>
    internal void CopyToPrevious()
    {

      // A call less than 10 ms after the previous one returns without restarting the stopwatch, so
      // the time keeps accruing into the next call. This also keeps a tiny divisor from inflating
      // rates: one operation over 1 ms would otherwise read as 1,000 per second.
      if (myStopWatch.ElapsedMilliseconds < 10)
      {
        return;
      }

      // The elapsed time is read before Restart, because Restart sets the count back to zero.
      myElapsedMilliseconds = (ulong)myStopWatch.ElapsedMilliseconds;
      myStopWatch.Restart();

      // Snapshots are copied after the window length is fixed, so every main-window getter pairs
      // this window's length with growth measured from this moment.
      myPrevLookup = myLookup;
      myPrevReadDir = myReadDir;
      myPrevGetAttr = myGetAttr;
      myPrevSetAttr = mySetAttr;
      myPrevCreate = myCreate;
      myPrevRead = myRead;
      myPrevWrite = myWrite;
      myPrevFlush = myFlush;
      myPrevDelete = myDelete;
      myPrevRename = myRename;
      myPrevLock = myLock;
      myPrevXattr = myXattr;

      myPrevReadBlockLess1kb = myReadBlockLess1kb;
      myPrevReadBlockLess2kb = myReadBlockLess2kb;
      myPrevReadBlockLess4kb = myReadBlockLess4kb;
      myPrevReadBlockLess8kb = myReadBlockLess8kb;
      myPrevReadBlockLess16kb = myReadBlockLess16kb;
      myPrevReadBlockLess32kb = myReadBlockLess32kb;
      myPrevReadBlockLess64kb = myReadBlockLess64kb;
      myPrevReadBlockLess128kb = myReadBlockLess128kb;
      myPrevReadBlockMore128kb = myReadBlockMore128kb;

      myPrevWriteBlockLess1kb = myWriteBlockLess1kb;
      myPrevWriteBlockLess2kb = myWriteBlockLess2kb;
      myPrevWriteBlockLess4kb = myWriteBlockLess4kb;
      myPrevWriteBlockLess8kb = myWriteBlockLess8kb;
      myPrevWriteBlockLess16kb = myWriteBlockLess16kb;
      myPrevWriteBlockLess32kb = myWriteBlockLess32kb;
      myPrevWriteBlockLess64kb = myWriteBlockLess64kb;
      myPrevWriteBlockLess128kb = myWriteBlockLess128kb;
      myPrevWriteBlockMore128kb = myWriteBlockMore128kb;
     
      myPrevRedirects = myRedirects;
      myPrevReadEnvelopes = myReadEnvelopes;
      myPrevWriteEnvelopes = myWriteEnvelopes;
      myPrevRequestOwnership = myRequestOwnership;
      myPrevQueryOwnership = myQueryOwnership;

      myPrevGatewayTransferOwnershipDir = myGatewayTransferOwnershipDir;
      myPrevGatewayTransferOwnershipFile = myGatewayTransferOwnershipFile;

      myPrevFilesFlushed = myFilesFlushed;
      myPrevBlocksFlushed = myBlocksFlushed;
      myPrevReadCacheHits = myReadCacheHits;
      myPrevReadCacheMisses = myReadCacheMisses;
      myPrevWriteCacheInserts = myWriteCacheInserts;
      myPrevWriteCacheUpdates = myWriteCacheUpdates;
      myPrevCachePurges = myCachePurges;
      myPrevCachePurgeWaits = myCachePurgeWaits;
      myPrevCacheRedirects = myCacheRedirects;
      myPrevCacheTransferOwnership = myCacheTransferOwnership;
      myPrevCacheReplications = myCacheReplications;
      myPrevCacheQueryOwnership = myCacheQueryOwnership;
      myPrevCacheRequestOwnership = myCacheRequestOwnership;
      myPrevGatewayReadHit = myGatewayReadHit;
      myPrevWriteMemory = myWriteMemory;
      myPrevReadMemory = myReadMemory;
      myPrevReadZero = myReadZero;

      // The public dirty-block count is snapshotted here as well, so a comparison against it has
      // to happen before this call.
      PrevCacheDirtyBlocks = CacheDirtyBlocks;

      // Only the Stat counter is snapshotted here. The other async replication fields belong to
      // the graph window.
      myPrevAsyncReplOperationsStat = myAsyncReplOperationsStat;

      myPrevAntivirusFound = myAntivirusFound;
      myPrevAntivirusScanned = myAntivirusScanned;
      myPrevAntivirusFailed = myAntivirusFailed;
      myPrevTimeServerScanVirus = myTimeServerScanVirus;

      // Only the operation counters are snapshotted here. The COS byte counters are handled in
      // GraphCopyToPrevious.
      myPrevCosDeleteOperations = myCosDeleteOperations;
      myPrevCosWriteMetadataOperations = myCosWriteMetadataOperations;
      myPrevCosWriteZeroOperations = myCosWriteZeroOperations;
      myPrevCosWriteOperations = myCosWriteOperations;
      myPrevCosReadMetadataOperations = myCosReadMetadataOperations;
      myPrevCosReadOperations = myCosReadOperations;
     }

    /// <summary>
    /// Closes the graph window. It records its length, restarts the graph stopwatch and snapshots
    /// the IOPS, byte and async replication totals. Unlike CopyToPrevious, it has no minimum
    /// interval.
    /// </summary>
    internal void GraphCopyToPrevious()
    {
      // The window length is read before the restart for the same reason as in CopyToPrevious.
      myGraphElapsedMilliseconds = (ulong)myGraphStopWatch.ElapsedMilliseconds;
      myGraphStopWatch.Restart();

      // If the running IOPS total is still 0, the snapshot becomes 0, and the IOPS getter keeps
      // returning 0 for the next window.
      myPrevIops = myIops;
      myPrevTotalBytesRead = myTotalBytesRead;
      myPrevTotalBytesWrite = myTotalBytesWrite;
      myPrevCosReadBytes = myCosReadBytes;
      myPrevCosWriteBytes = myCosWriteBytes;


      // If these totals are 0, the zero snapshot lets the next setter call move the baseline onto
      // the first pushed value.
      myPrevAsyncReplOperations = myAsyncReplOperations;
      myPrevAsyncReplTransferBytes = myAsyncReplTransferBytes;
    }

  }
}
