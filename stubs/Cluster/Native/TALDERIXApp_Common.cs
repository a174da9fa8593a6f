// Stand-in for the native management client library (see README): the declarations of its common
// layer that ManagementAPI names. Not part of the product.
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  /// <summary>
  /// The native namespace TALDERIXApp_Common, declared as a class so that its other spellings
  /// (global::TALDERIXApp_Common, Common) derive from it or alias it and name the same types.
  /// Enum values are plain; flag sets use one bit per member.
  /// </summary>
  internal abstract class TALDERIXApp_Common
  {
    public enum CacheMode
    {
      pmIL_CacheModeReadWrite = 0,
      pmIL_CacheModeWrite = 1,
      pmIL_CacheModeDisabled = 2,
    }

    [Flags]
    public enum ClusterConfigFlags
    {
      UseLocation = 0x1,
      LatitudeAlphanumeric = 0x2,
      LongitudeAlphanumeric = 0x4,
    }

    public enum DiskHealth
    {
      None = 0,
      Healthy = 1,
      Failing = 2,
      Failed = 3,
      PendingFailure = 4,
      Degraded = 5,
    }

    public enum DiskProviderMode
    {
      Native = 0,
      Disabled = 1,
    }

    public enum DiskSlotType
    {
      None = 0,
      Storage = 1,
      Cache = 2,
    }

    public enum DiskState
    {
      None = 0,
      Online = 1,
      Offline = 2,
      Missing = 3,
      Retired = 4,
    }

    public enum DiskSlotState
    {
      Empty = 0,
      New = 1,
      Error = 2,
      Online = 3,
      Offline = 4,
      Initializing = 5,
      Checking = 6,
      Pending = 7,
    }

    [Flags]
    public enum ObjectAttributes
    {
      Extent = 0x1,
      Envelope = 0x2,
      Encrypted = 0x4,
      Compressed = 0x8,
    }

    public enum FileCoding
    {
      DefaultErasure = 0,
      Copies = 1,
      Raid5_2_3 = 2,
      Raid5_3_4 = 3,
      Raid5_4_5 = 4,
      Raid5_5_6 = 5,
      Raid5_6_7 = 6,
      Raid5_8_9 = 7,
      Raid5_10_11 = 8,
      Raid5_12_13 = 9,
      Raid6_2_4 = 10,
      Raid6_3_5 = 11,
      Raid6_4_6 = 12,
      Raid6_5_7 = 13,
      Raid6_6_8 = 14,
      Raid6_8_10 = 15,
      Raid6_10_12 = 16,
      Raid6_12_14 = 17,
      Metro_1 = 18,
      Metro_3 = 19,
      Metro_2_3 = 20,
      Metro_3_4 = 21,
      Metro_4_5 = 22,
      Metro_5_6 = 23,
      Metro_6_7 = 24,
      Metro_2_4 = 25,
      Metro_4_6 = 26,
      Metro_6_8 = 27,
      Metro_3_5 = 28,
      Metro_5_7 = 29,
    }

    [Flags]
    public enum FileState
    {
      AT_RISK = 0x1,
      OUT_OF_SYNC = 0x2,
      MARKED_FOR_DELETION = 0x4,
      DELETE_LOCAL_COPY = 0x8,
      UPDATING = 0x10,
      ERRORED = 0x20,
    }

    public enum LogTarget
    {
      None = 0,
      Bootstrap = 1,
      ObjectStore = 2,
      Gateway = 3,
      OS = 4,
    }

    public enum LogType
    {
      None = 0,
      System = 1,
      Traffic = 2,
      Statistics = 3,
    }

    public enum NodeState
    {
      Offline = 0,
      Stopping = 1,
      Starting = 2,
      Online = 3,
      TakingOnline = 4,
      TakingOffline = 5,
      Unreachable = 6,
      Paused = 7,
    }

    public enum ServerDatacenter
    {
      Primary = 0,
      Secondary = 1,
    }

    public enum ObjectTier
    {
      Any = 0,
      Default = 1,
      Tier0 = 2,
      Tier1 = 3,
      Tier2 = 4,
      Tier3 = 5,
      Tier4 = 6,
    }

    public enum ObjectEncoding
    {
      Default = 0,
      Copies_1 = 1,
      Copies_3 = 2,
      Copies_5 = 3,
      Raid5_2_3 = 4,
      Raid5_3_4 = 5,
      Raid5_4_5 = 6,
      Raid5_5_6 = 7,
      Raid5_6_7 = 8,
      Raid5_8_9 = 9,
      Raid6_2_4 = 10,
      Raid6_3_5 = 11,
      Raid6_4_6 = 12,
      Raid6_5_7 = 13,
      Raid6_6_8 = 14,
      Raid6_8_10 = 15,
      Metro_1 = 16,
      Metro_3 = 17,
      Metro_2_3 = 18,
      Metro_3_4 = 19,
      Metro_4_5 = 20,
      Metro_5_6 = 21,
      Metro_6_7 = 22,
      Metro_2_4 = 23,
      Metro_3_5 = 24,
      Metro_4_6 = 25,
      Metro_5_7 = 26,
      Metro_6_8 = 27,
    }

    [Flags]
    public enum ReplicationActivity
    {
      HighPrioDir = 0x1,
      MidPrioDir = 0x2,
      LowPrioDir = 0x4,
      Syncronize = 0x8,
      Delete = 0x10,
      Scanning = 0x20,
    }

    public enum ServerState
    {
      None = 0,
      Offline = 1,
      Operational = 2,
    }

    public enum SyslogType
    {
      None = 0,
      TCP = 1,
      UDP = 2,
    }

    public enum ObjectStoreLogLevel : ulong
    {
      None = 0,
    }

    /// <summary>
    /// An IPv4 address as a server name: the first octet in the most significant byte.
    /// </summary>
    public struct IPAddress
    {
      public uint myAddress;

      public IPAddress(uint theServerName)
      {
        myAddress = theServerName;
      }
    }

    /// <summary>
    /// A span of whole seconds.
    /// </summary>
    public struct TimeSpan
    {
      public int mySeconds;
    }

    public static unsafe class NEs
    {
      /// <summary>
      /// The address as System.Net.IPAddress takes it: the first octet in the lowest byte.
      /// </summary>
      public static long ipToLong(IPAddress* theAddress)
      {
        return (uint)System.Net.IPAddress.HostToNetworkOrder((int)theAddress->myAddress);
      }

      public static void set_seconds(TimeSpan* theSpan, int theSeconds)
      {
        theSpan->mySeconds = theSeconds;
      }

      public static int get_seconds(TimeSpan* theSpan)
      {
        return theSpan->mySeconds;
      }
    }

    /// <summary>
    /// A worker thread; its first slot holds the GCHandle of the simulated worker.
    /// </summary>
    public struct BackgroundWorker
    {
      public nint myWorker;
    }

    /// <summary>
    /// The status of one node as the worker hands it to the status callback: the GCHandle of the
    /// simulated node, read while the callback runs.
    /// </summary>
    public struct ServerStatus
    {
      public nint myNode;
    }

    /// <summary>
    /// A debug request: the cookie of the request in its cluster.
    /// </summary>
    public struct RequestData
    {
      public ulong myCookie;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct Guid
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct ServerGeoLocation
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct CommonBlob8T
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 184)]
    public struct GatewayNodeNetworks
    {
    }

    /// <summary>
    /// The public addresses of a gateway node: the GCHandle of a list of the domains' information
    /// for the node (domain id and the metadata its caller set), which the reader frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1008)]
    public struct GatewayNodePublicIPs
    {
      public nint myPublicIPs;
    }

    /// <summary>
    /// The interfaces of a gateway node: the GCHandle of the simulated node, which the reader
    /// frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 10304)]
    public struct GatewayNodeInfo
    {
      public nint myNode;
    }

    [StructLayout(LayoutKind.Sequential, Size = 14936)]
    public struct CommonBlob14936A
    {
    }
  }
}
