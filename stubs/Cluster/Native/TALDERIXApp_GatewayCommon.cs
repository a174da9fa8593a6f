// Stand-in for the native management client library (see README): the declarations of its gateway
// layer that ManagementAPI names. Not part of the product.
using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  /// <summary>
  /// The native namespace TALDERIXApp_GatewayCommon (a class for the same reason as
  /// TALDERIXApp_Common). Enum values are plain; flag sets use one bit per member.
  /// </summary>
  internal abstract class TALDERIXApp_GatewayCommon
  {
    [Flags]
    public enum AntivirusPolicyOption
    {
      Yes = 0x1,
      AlertSnmp = 0x2,
      AlertWarnings = 0x4,
      BackgroundScanIgnoreDefinitionChange = 0x8,
      DeleteInfected = 0x10,
      FollowAntivirus = 0x20,
    }

    public enum AntivirusPolicyDay
    {
      None = 0,
      Monday = 1,
      Tuesday = 2,
      Wednesday = 3,
      Thursday = 4,
      Friday = 5,
      Saturday = 6,
      Sunday = 7,
    }

    public enum AntivirusPolicyIntervalType
    {
      None = 0,
      Hours = 1,
      Days = 2,
      Weeks = 3,
    }

    [Flags]
    public enum AntivirusSecurityLevel
    {
      Enforce = 0x1,
    }

    public enum BackupPolicyPriority
    {
      None = 0,
      Low = 1,
      Medium = 2,
      High = 3,
    }

    [Flags]
    public enum ClusterFlags
    {
      IgnoreIGMPQuerierAlerts = 0x1,
      IgnoreSSHAlerts = 0x2,
    }

    [Flags]
    public enum FileLayoutPolicyMetadataItemFlag : ushort
    {
      Age = 0x1,
      Worm = 0x2,
      Retention = 0x4,
      Compression = 0x8,
      Encryption = 0x10,
    }

    [Flags]
    public enum MemberPermissions : ulong
    {
      SetShare = 0x1,
      GetShare = 0x2,
      SetPolicy = 0x4,
      GetPolicy = 0x8,
      TakeSnapshot = 0x10,
      SetUserGroup = 0x20,
      GetUserGroup = 0x40,
      SetIscsi = 0x80,
      GetIscsi = 0x100,
      GetSystemReports = 0x200,
      GetFilesystemReports = 0x400,
    }

    [Flags]
    public enum GatewayNetworkInfoFlag
    {
      Alias = 0x1,
      Bridged = 0x2,
      Master = 0x4,
      Slave = 0x8,
      VLAN = 0x10,
      Private = 0x20,
      Public = 0x40,
      Management = 0x80,
    }

    [Flags]
    public enum GatewayNetworkInterfaceFlags
    {
      IP = 0x1,
      Gateway = 0x2,
      DNS = 0x4,
      MTU = 0x8,
      TakeOnline = 0x10,
    }

    public enum SnapshotPolicyDay
    {
      None = 0,
      Monday = 1,
      Tuesday = 2,
      Wednesday = 3,
      Thursday = 4,
      Friday = 5,
      Saturday = 6,
      Sunday = 7,
    }

    public enum SnapshotPolicyIntervalType
    {
      None = 0,
      Hours = 1,
      Days = 2,
      Weeks = 3,
      Manually = 4,
    }

    [Flags]
    public enum GatewayActiveDirectoryJoinFlags
    {
      RegisterClusterOnly = 0x1,
      DisableDnsRegistration = 0x2,
    }

    [Flags]
    public enum GatewayExportFlags
    {
      NFSAllowAnonymous = 0x1,
      NFSAllowRootAccess = 0x2,
      NFSUse32bitINodes = 0x4,
      NFSDisableShareModeCheck = 0x8,
      NFSDisableDelegates = 0x10,
      NFSDisableSync = 0x20,
      NFSDisableUserMapping = 0x40,
      NFSAuthAllowedSys = 0x80,
      NFSAuthAllowedKrb5 = 0x100,
      NFSAuthAllowedKrb5i = 0x200,
      NFSAuthAllowedKrb5p = 0x400,
      CIFSAllowAnonymous = 0x800,
      CIFSForceLevelIIOpLock = 0x1000,
      CIFSEncrypted = 0x2000,
      CIFSClustered = 0x4000,
      CIFSAllowOfflineCaching = 0x8000,
      CIFSAccessBasedEnum = 0x10000,
      CIFSDistributedFileSystem = 0x20000,
      ISCSIAllowAnonymous = 0x40000,
      ISCSIAllowMPIO = 0x80000,
    }

    [Flags]
    public enum GatewayExportType
    {
      SMB = 0x1,
      NFS3 = 0x2,
      NFS4 = 0x4,
      OpenStack = 0x8,
      CDMI = 0x10,
      AmazonS3 = 0x20,
      ISCSI = 0x40,
      RESTAPI = 0x80,
      AsyncRepl = 0x100,
      NNTP = 0x200,
      NDMP = 0x400,
    }

    [Flags]
    public enum GatewayLogLevel
    {
      CIFS_Command = 0x1,
      CIFS_Storage = 0x2,
      CIFS_Others = 0x4,
      Cache_Operation = 0x8,
      Cache_Redirect = 0x10,
      Cache_Block = 0x20,
      Cache_Disk = 0x40,
    }

    public enum NodeType
    {
      Directory = 0,
      File = 1,
      Link = 2,
      Symlink = 3,
    }

    public enum GatewayOsInformationType
    {
      None = 0,
      NetworkConfig = 1,
      Pci = 2,
      ProcFs = 3,
      Partitions = 4,
      Sar = 5,
      Ethtool = 6,
      Netstat = 7,
      Iostat = 8,
      Ps = 9,
      Dmesg = 10,
    }

    public enum GatewayPolicyType
    {
      None = 0,
      Snapshot = 1,
      FileLayout = 2,
      Quota = 3,
    }

    [Flags]
    public enum GatewayPrincipalDirectory
    {
      Local = 0x1,
      ActiveDirectory = 0x2,
      LDAP = 0x4,
      NIS = 0x8,
      KDC = 0x10,
    }

    [Flags]
    public enum GatewayProtocolDialectFlags
    {
      NFS3 = 0x1,
      NFS4 = 0x2,
      NFS41 = 0x4,
      SMB1 = 0x8,
      SMB20 = 0x10,
      SMB21 = 0x20,
      SMB30 = 0x40,
      SMB302 = 0x80,
      Netbios = 0x100,
      WebManagement = 0x200,
      HybridCloud = 0x400,
      NDMP = 0x800,
    }

    [Flags]
    public enum GatewayDomainFlags
    {
      JoinedActiveDirectory = 0x1,
      JoinedKdc = 0x2,
      JoinedLdap = 0x4,
      JoinedNis = 0x8,
      CIFSRequireSigning = 0x10,
      UseHomeDir = 0x20,
      Encryption = 0x40,
      TLS = 0x80,
      HybridCloudEnabled = 0x100,
    }

    public enum GatewayLdapSecurityMode
    {
      None = 0,
      StartTLS = 1,
      SSL = 2,
    }

    public enum SnapshotCopyStatus
    {
      None = 0,
      Complete = 1,
      Transfer = 2,
      Queued = 3,
      InProgress = 4,
    }

    public enum HybridCloudExportType
    {
      None = 0,
      DR = 1,
      TwoWay = 2,
    }

    public enum GatewayClusterNetworkType
    {
      None = 0,
      Private = 1,
      Public = 2,
      Antivirus = 3,
      Management = 4,
    }

    /// <summary>
    /// The status of one gateway node: the GCHandle of the simulated node, as in
    /// TALDERIXApp_Common.ServerStatus.
    /// </summary>
    public struct GatewayServerStatus
    {
      public nint myNode;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct GatewayFilesystemNode
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct FileExtent
    {
    }
  }
}
