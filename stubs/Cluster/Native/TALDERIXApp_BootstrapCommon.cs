// Stand-in for the native management client library (see README): the declarations of its bootstrap
// layer that ManagementAPI names. Not part of the product.
using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  /// <summary>
  /// The native namespace TALDERIXApp_BootstrapCommon (a class for the same reason as
  /// TALDERIXApp_Common). Enum values are plain; flag sets use one bit per member.
  /// </summary>
  internal abstract class TALDERIXApp_BootstrapCommon
  {
    public enum BootstrapResetType
    {
      Reset = 0,
      HardReset = 1,
      KillGateway = 2,
      KillObjectStore = 3,
      KillBootstrap = 4,
      RestartGateway = 5,
      RestartObjectStore = 6,
      Invalid = 7,
    }

    public enum ConfigFile
    {
      None = 0,
      ObjectStore_Cluster = 1,
      ObjectStore_Server = 2,
      Gateway_Cluster = 3,
      Gateway_Server = 4,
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

    [Flags]
    public enum NetworkInfoFlag
    {
      Alias = 0x1,
      Bridged = 0x2,
      Master = 0x4,
      Slave = 0x8,
      VLAN = 0x10,
    }

    [Flags]
    public enum NetworkInterfaceIPFlags
    {
      IP = 0x1,
      Gateway = 0x2,
      DNS = 0x4,
      MTU = 0x8,
    }

    public enum OsType
    {
      Windows = 0,
      Linux = 1,
      Virtualized = 2,
      VirtualizedVMWare = 3,
      VirtualizedHyperV = 4,
      VirtualizedKVM = 5,
      VirtualizedVirtualBox = 6,
    }

    [Flags]
    public enum SoftwareComponent : uint
    {
      ObjectStore = 0x1,
      Gateway = 0x2,
      Metro = 0x4,
      AllFlash = 0x8,
      SingleNode = 0x10,
    }

    [Flags]
    public enum ServiceIssues : uint
    {
      NTP = 0x1,
      DNS = 0x2,
      SysLog = 0x4,
      SNMP = 0x8,
      SSH = 0x10,
      QuerierMaster = 0x20,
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

    /// <summary>
    /// A list of network interfaces (begin, end and capacity).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct NetworkInterfaceList
    {
    }
  }

  /// <summary>
  /// The native namespace TALDERIXApp_Bootstrap: its conversions.
  /// </summary>
  internal abstract class TALDERIXApp_Bootstrap
  {
    public static unsafe class NEs
    {
      /// <summary>
      /// Both layers lay addresses and spans out alike.
      /// </summary>
      public static long ipToLong(TALDERIXApp_BootstrapCommon.IPAddress* theAddress)
      {
        return TALDERIXApp_Common.NEs.ipToLong((TALDERIXApp_Common.IPAddress*)theAddress);
      }

      public static int get_seconds(TALDERIXApp_BootstrapCommon.TimeSpan* theSpan)
      {
        return TALDERIXApp_Common.NEs.get_seconds((TALDERIXApp_Common.TimeSpan*)theSpan);
      }
    }
  }
}
