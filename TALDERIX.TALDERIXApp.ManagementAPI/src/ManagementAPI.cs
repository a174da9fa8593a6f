/*
 * Declares the data shapes the management API passes around for object-store servers and gateways:
 * classes made only of public fields, plus a few auto-properties, with no constructors, methods or
 * checks. Core server types sit in the first namespace and gateway types in the Gateway namespace.
 * Types nest rather than call each other: both status classes embed NodeStatus,
 * GatewayServerStatus embeds GatewayCacheStatistics, GatewayNetworkConfig holds lists of
 * interfaces, networks and public IPs, and exports carry metadata with ACE lists. Every new
 * instance starts with zero numbers, null strings, arrays, lists and dictionaries, and
 * DateTime.MinValue dates, so whoever fills one must allocate nested members.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
    /// <summary>
    /// Describes one interface with a single Address and Netmask held as signed Int64 values rather
    /// than IPAddress objects; GatewayNetworkInfo further down repeats these core fields and adds
    /// vendor, device, link-state flags and lists of addresses.
    /// </summary>
    public class NetworkInfo
    {
        public String Name;
        public Int32 Index;
        public Int32 ParentIndex;
        public NetworkInfoFlag Flags;
        public UInt64 MacAddress;
        public UInt64 LinkSpeed;
        public UInt16 MTU;
        public Byte BondMode;
        public Byte BondXmitHashPolicy;
        public Byte BondLacpRate;
        public UInt32 BondMiiMon;
        /// <summary>
        /// VlanId is a signed Int16, so it can hold -32,768 through 32,767; any narrower range of
        /// valid IDs has to be applied by the code that sets it.
        /// </summary>
        public Int16 VlanId;
        public Int64 Gateway;
        public Int64 DnsServer;
        public Int64 Address;
        public Int64 Netmask;
    }

    /// <summary>
    /// Unlike NetworkInfo, it identifies its target by the TargetName string and MacAddress rather
    /// than by an Int32 Index, and it carries no bonding or VLAN fields.
    /// </summary>
    public class NetworkConfiguration
    {
        public String TargetName;
        public UInt64 MacAddress;
        public Int64 IpAddress;
        public Int64 SubnetMask;
        public Int64 Gateway;
        public Int64 DnsServer;
        public UInt16 MTU;
    }

    /// <summary>
    /// Embedded through the Node field of both ServerStatus and GatewayServerStatus, so changing it
    /// changes both status shapes. Progress is a Byte and holds 0 through 255; nothing here caps it
    /// at 100.
    /// </summary>
    public class NodeStatus
    {
        public NodeState State;
        public TimeSpan Uptime;
        public Byte Progress;
        public TimeSpan ProgressElapsed;
    }

    /// <summary>
    /// ActiveReplicationThreads tops out at 65,535 and the two UInt32 counters at 4,294,967,295;
    /// unchecked increments past those values wrap to zero.
    /// </summary>
    public class ReplicationStatus
    {
        public ReplicationActivity Activity;

        public UInt32 ReplicationQueued;
        public UInt32 ReplicationCompletions;
        public UInt16 ActiveReplicationThreads;
    }

    /// <summary>
    /// ConfigVersion has the same Int16 type as ServerStatus.ServerConfigVersion, so the two
    /// compare without conversion. ServerIp and ManagementIp are IPAddress objects, which can hold
    /// IPv4 or IPv6 and are null until assigned.
    /// </summary>
    public class ObjectStoreServerConfig
    {
        public Int16 ConfigVersion;

        public IPAddress ServerIp;
        public IPAddress ManagementIp;

        public String ServerLabel;
        public GeoLocation Location;

        /// <summary>
        /// WantedState uses the same ServerState type as GatewayServerConfig.WantedState.
        /// </summary>
        public ServerState WantedState;

        public Boolean WriteCache;
        public ObjectTier Tier;
    }

    /// <summary>
    /// Dictionary keys are unique, so each Int32 maps to at most one GeoLocation; Add with an
    /// existing key throws ArgumentException, while assigning through the indexer replaces the old
    /// entry. Servers is null until a dictionary is created.
    /// </summary>
    public class ServerGroup
    {
        public Dictionary<Int32, GeoLocation> Servers;
    }

    /// <summary>
    /// Its first members, from ClusterConfigVersion through Version, match GatewayServerStatus in
    /// name and type, but the two classes are unrelated types, so shared handling has to copy or
    /// read them field by field.
    /// </summary>
    public class ServerStatus
    {
        public Int16 ClusterConfigVersion;
        public Int16 ServerConfigVersion;

        public Int64 ClusterMulticastIp;
        public DateTime StartTime;

        public NodeStatus Node;

        public UInt64 Version;

        public Byte CpuUsage;
        /// <summary>
        /// Both memory fields are UInt32, so an unchecked MemoryTotalKb minus MemoryFreeKb wraps
        /// when free exceeds total: 1,000 minus 1,200 gives 4,294,967,096.
        /// </summary>
        public UInt32 MemoryTotalKb;
        public UInt32 MemoryFreeKb;
        public Byte NetUtilization;

        public Guid UnusedDiskChecksum;
        public Guid StorageDiskSlotChecksum;
        public Guid CacheDiskSlotChecksum;

        public Byte DiskBootPercentUsed;
        public Byte DiskLogPercentUsed;

        /// <summary>
        /// Storage service time is an array while the cache value is a single UInt32; the array's
        /// length is not fixed here and it is null until assigned.
        /// </summary>
        public UInt32[] DiskStorageServiceTime;
        public UInt32 DiskCacheServiceTime;
        public Int32 MessageQueueSize;
        public UInt16 NumberOfActiveServerNames;

        public UInt64 DirectoryOperations;
        public UInt32 ActiveClientSessions;

        /// <summary>
        /// The length of StorageOperations, like that of ReplicationDirectoryScanning and
        /// DiskStatus below, is not tied to any other array in this class, so loops over each
        /// should be bounded by that array's own Length.
        /// </summary>
        public UInt64[] StorageOperations;

        public ReplicationStatus Replication;
        public Boolean[] ReplicationDirectoryScanning;
        public Byte[] DiskStatus;

        /// <summary>
        /// These eight UInt64 counters pair by suffix with the eight TimeDisk Byte fields below:
        /// open, close, stat, write, read, rename, delete and dir.
        /// </summary>
        public UInt64 OSopen;
        public UInt64 OSclose;
        public UInt64 OSstat;
        public UInt64 OSwrite;
        public UInt64 OSread;
        public UInt64 OSrename;
        public UInt64 OSdelete;
        public UInt64 OSdir;

        /// <summary>
        /// Each timing field is a Byte, so it holds 0 through 255; larger values must be clamped or
        /// scaled before they are stored.
        /// </summary>
        public Byte TimeDiskOpen;
        public Byte TimeDiskClose;
        public Byte TimeDiskStat;
        public Byte TimeDiskWrite;
        public Byte TimeDiskRead;
        public Byte TimeDiskRename;
        public Byte TimeDiskDelete;
        public Byte TimeDiskDir;

        /// <summary>
        /// Ten storage timings with the same 0 to 255 Byte range as the disk timings above.
        /// </summary>
        public Byte TimeStorageOpen;
        public Byte TimeStorageClose;
        public Byte TimeStorageCreate;
        public Byte TimeStorageDelete;
        public Byte TimeStorageGetFileInfo;
        public Byte TimeStorageReadInfo;
        public Byte TimeStorageWrite;
        public Byte TimeStorageSetLength;
        public Byte TimeStorageReadBlock;
        public Byte TimeStorageOpenReadClose;

        /// <summary>
        /// Both metadata counters are UInt64 and are kept as separate totals; nothing here derives
        /// one from the other.
        /// </summary>
        public UInt64 FileMetadataCached;
        public UInt64 FileMetadataPurged;
    }
}

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway
{
    /// <summary>
    /// The include and exclude extension settings are each one string, not a list, and this class
    /// does not parse them. MaxFileSize and BackgroundScanMaxFileSize are separate UInt64 limits,
    /// one for the regular scan settings and one for the background scan group.
    /// </summary>
    public class AntivirusPolicyMetadata
    {
        public UInt64 MaxFileSize;
        public String ExcludeFileExtension;
        public String IncludeFileExtension;
        public AntivirusPolicyOption Options;

        public Boolean EnableBackgroundScan;
        public AntivirusPolicyIntervalType BackgroundScanInterval;
        public UInt32 BackgroundScanHourlyMask;
        public UInt32 BackgroundScanTimeOfDay;
        public AntivirusPolicyDay BackgroundScanDayOfWeek;
        public UInt64 BackgroundScanMaxFileSize;
    };

    public class BackupPolicyMetadata
    {
        public Boolean EnableFileHistory;
        public BackupPolicyPriority Priority;
        public String Name;
    };

    /// <summary>
    /// Holds two encoding and tier pairs, FileCoding with Tier and AgeFileCoding with AgeTier, with
    /// the UInt32 Age between them; both retention day counts are UInt16 and top out at 65,535.
    /// </summary>
    public class FileLayoutPolicyMetadataItem
    {
        public String Name;
        public String Pattern;

        public FileLayoutPolicyMetadataItemFlag Flag;

        public ObjectEncoding FileCoding;
        public ObjectTier Tier;

        public UInt32 Age;

        public ObjectEncoding AgeFileCoding;
        public ObjectTier AgeTier;

        public UInt64 WormAutoCommitSeconds;
        public UInt16 RetentionModifyDays;
        public UInt16 RetentionAccessDays;
    };

    /// <summary>
    /// Items is an array, so entries keep the order they were given in; it is null until assigned.
    /// </summary>
    public class FileLayoutPolicyMetadata
    {
        public FileLayoutPolicyMetadataItem[] Items;
    };

    /// <summary>
    /// SnapshotDate and ExpireDate are independent DateTime values; an unset one reads as
    /// DateTime.MinValue, and nothing here requires ExpireDate to come after SnapshotDate.
    /// </summary>
    public class SnapshotCopy
    {
        public UInt16 Ordinal;
        public String Name;
        public DateTime SnapshotDate;
        public DateTime ExpireDate;
        public SnapshotCopyStatus Status;
        public UInt64 DiskSize;
    };

    public class QuotaPolicyMetadata
    {
        public UInt64 BytesLimit;
    };

    /// <summary>
    /// Three schedules sit side by side, each keeping its own UInt16 copies-to-retain count: Weekly
    /// adds a time and a day, Daily a time, and Hourly a UInt32 mask instead of a time.
    /// GatewayHybridCloudExport reuses this class for DisasterRecovery.
    /// </summary>
    public class SnapshotPolicyMetadata
    {
        public UInt16 Weekly_CopiesToRetain;
        public UInt32 Weekly_TimeOfDay;
        public SnapshotPolicyDay Weekly_DayOfWeek;

        public UInt16 Daily_CopiesToRetain;
        public UInt32 Daily_TimeOfDay;

        public UInt16 Hourly_CopiesToRetain;
        public UInt32 Hourly_Mask;
    };

    /// <summary>
    /// Two fixed location and size slots rather than a list; the sizes are signed Int64, so a
    /// negative value is representable.
    /// </summary>
    public class GatewayCacheConfig
    {
        public String Location1;
        public Int64 Size1;
        public String Location2;
        public Int64 Size2;
    };

    /// <summary>
    /// Embedded in GatewayServerStatus.CacheStatistics. TotalOwnerships, TotalQueryOwnership and
    /// TotalRequestOwnership also appear directly on GatewayServerStatus with the same UInt64 type,
    /// as separate fields.
    /// </summary>
    public class GatewayCacheStatistics
    {
        public UInt32 FilesDirty;
        public UInt64 FilesFlushed;
        public UInt64 BlocksFlushed;
        public UInt64 ReadCacheHits;
        public UInt64 ReadCacheMisses;
        public UInt64 WriteCacheInserts;
        public UInt64 WriteCacheUpdates;
        public UInt64 CachePurges;
        public UInt64 CachePurgeWaits;
        public UInt64 CacheRedirects;
        public UInt64 CacheTransferOwnerships;
        public UInt64 CacheReplications;
        public UInt64 FailedSession;
        public UInt64 GatewayReadHit;
        public UInt64 WriteMemory;
        public UInt64 ReadMemory;
        public UInt64 ReadZero;
        public UInt64 TotalOwnerships;
        public UInt64 TotalQueryOwnership;
        public UInt64 TotalRequestOwnership;
        /// <summary>
        /// The block counts are UInt32, so a ratio in integer arithmetic truncates: UsedBlocks 750
        /// divided by TotalBlocks 1,000 gives 0, and a TotalBlocks of 0 throws
        /// DivideByZeroException; converting to double first gives 0.75.
        /// </summary>
        public UInt32 TotalBlocks;
        public UInt32 UsedBlocks;
        public UInt32 DirtyBlocks;
        public UInt32 BacklogSeconds;
        public UInt32 ClientDelayMilliseconds;
        public UInt64 TotalReadBytes;
        public UInt64 TotalWriteBytes;
        public UInt64 TotalFlushBytes;
    };

    /// <summary>
    /// Offset plus Length in unchecked UInt32 arithmetic wraps past 4,294,967,295: 4,294,967,000
    /// plus 500 gives 204.
    /// </summary>
    public class GatewayOsInformationSection
    {
        public UInt32 Offset;
        public UInt32 Length;
    };

    /// <summary>
    /// ConfigVersion has the same Int16 type as GatewayServerStatus.ClusterConfigVersion. Gateway
    /// and storage cluster memberships are kept as UInt32 arrays, each null until assigned and with
    /// no ordering or uniqueness enforced here.
    /// </summary>
    public class GatewayClusterConfig
    {
        public Int16 ConfigVersion;

        public IPAddress ClusterAddress;
        public String Name;

        public UInt32[] PrimaryGatewayNames;
        public UInt32[] SecondaryGatewayNames;
        public ClusterFlags ClusterFlag;

        public DateTime ClusterInstallDate;
        public DateTime ClusterExpireDate;
        public String LicenseTicket;
        public String LicenseKey;

        public UInt32[] StorageClusterNames;

        public String SmtpServer;
        public Int16 SmtpPort;
        public String SmtpUsername;
        public String SmtpPassword;
        public String SmtpEmailAddress;
        public String SmtpEmailFromAddress;

        /// <summary>
        /// Two separate TimeSpan values; any required relation between the heartbeat and the
        /// declare-dead interval has to be kept by the code that fills them.
        /// </summary>
        public TimeSpan HeartbeatInterval;
        public TimeSpan DeclareDeadInterval;

        public Int32 CacheReplicaCount;
        public TimeSpan CacheWriteInterval;
        public Int32 CacheWriteLimit;
        public TimeSpan CacheBacklogLimit;
        public Boolean CacheEnableTransferOwnership;

        public Boolean MetroCacheReplica;

        /// <summary>
        /// Thread counts and the queue depth are UInt16, so each is at most 65,535.
        /// </summary>
        public UInt16 NumProtocolThreads;
        public UInt16 NumWebThreads;
        public UInt16 NumFilesystemThreads;
        public UInt16 NumCacheThreads;
        public UInt16 ProtocolQueueMaxDepth;

        public Boolean EnableVirtualIP;
        public Boolean EnableGratuitousArp;
        public GatewayLogLevel LogLevel;

        public Boolean SingleNodeCluster;
        public Boolean MetroCluster;

        public UInt32 StorageBlockSize;
        public Boolean AllFlashCluster;

        public IPAddress SnmpServer;
        public UInt16 SnmpServerPort;
        public String SnmpCommunity;

        /// <summary>
        /// Networks is an array of GatewayClusterNetwork and is null until assigned.
        /// </summary>
        public GatewayClusterNetwork[] Networks;

        public byte[] AdministratorPassword;

        public String SyslogServer;
        public UInt16 SyslogPort;
        public SyslogType SyslogType;
        public String SyslogFacility;

        public Boolean AntivirusEnable;
        public String AntivirusConnectionString;
        public UInt16 AntivirusProvider;
        public UInt16 AntivirusTimeout;
        public UInt16 AntivirusTimeoutBackgroundScan;
        public AntivirusSecurityLevel AntivirusSecurityLevel;

        public byte[] ConsolePassword;

        /// <summary>
        /// The Cos fields form one group: host, port, secure flag, bucket, two string keys, a Guid
        /// identifier and a UInt64 storage limit.
        /// </summary>
        public String CosHostName;
        public UInt16 CosPort;
        public Boolean CosSecure;
        public String CosBucketName;
        public String CosUserKey;
        public String CosSecretKey;
        public Guid CosClusterIdentifier;
        public UInt64 CosStorageLimit;
    };

    /// <summary>
    /// InterfaceIndex has the same Int32 type as GatewayNetworkInfo.Index, and NetworkId the same
    /// as GatewayPublicIPItem.NetworkId; these types are linked only by equal values, not by
    /// references.
    /// </summary>
    public class GatewayNetwork
    {
        public Int32 NetworkId;
        public Int32 InterfaceIndex;
    };

    public class GatewayNetworkInfo
    {
        public String Name;
        public String Vendor;
        public String Device;
        public Int32 Index;
        public Int32 ParentIndex;
        public NetworkInfoFlag Flags;
        public UInt64 MacAddress;
        public UInt64 LinkSpeed;
        public UInt16 MTU;
        public Byte BondMode;
        public Byte BondXmitHashPolicy;
        public Byte BondLacpRate;
        public UInt32 BondMiiMon;
        public Boolean IsLinkDown;
        public Boolean IsCarrierDown;
        public Int16 VlanId;
        public Int64 Gateway;
        public Int64 DnsServer;
        /// <summary>
        /// Address and Netmask are separate lists, and nothing here keeps their Counts equal, so
        /// code reading them in step should check both Counts first.
        /// </summary>
        public List<Int64> Address;
        public List<Int64> Netmask;
    };

    /// <summary>
    /// Has the same five fields as GatewayDomainGatewayPublicIPItem in a different order; the two
    /// types are distinct and nothing here converts between them, so copying goes field by field.
    /// </summary>
    public class GatewayPublicIPItem
    {
        public Int32 NetworkId;
        public Int64 PublicIP;
        public Int64 PublicNetmask;
        public Int64 FilesystemNetmask;
        public Int64 Gateway;
    };

    /// <summary>
    /// GatewayNetworkConfig.PublicIPs holds a list of these. Each entry groups an IPs array with
    /// one Dns value, HostName and DomainId.
    /// </summary>
    public class GatewayPublicIP
    {
        public Boolean VipTransferAll;
        public GatewayPublicIPItem[] IPs;
        public Int64 Dns;
        public String HostName;
        public Guid DomainId;
    };

    /// <summary>
    /// NtpServer is a single string; the three lists are null until created.
    /// </summary>
    public class GatewayNetworkConfig
    {
        public String NtpServer;
        public List<GatewayNetworkInfo> Interfaces;
        public List<GatewayNetwork> Networks;
        public List<GatewayPublicIP> PublicIPs;
    };

    /// <summary>
    /// AvailablePublicIPs holds IPAddress objects, while the UsedPublicIPs values carry their
    /// addresses as Int64; the dictionary allows one GatewayDomainGatewayMetadata per Guid key.
    /// </summary>
    public class GatewayServerConfig
    {
        public Int16 ConfigVersion;

        public IPAddress PublicIp;
        public IPAddress PublicIpSubNet;
        public IPAddress CacheIp;
        public IPAddress ServerIp;
        public IPAddress ManagementIp;
        public IPAddress AntivirusIp;

        public String ServerLabel;
        public ServerState WantedState;

        public CacheMode CacheMode;
        public Boolean RamCacheEnable;

        public List<IPAddress> AvailablePublicIPs;
        public Dictionary<Guid, GatewayDomainGatewayMetadata> UsedPublicIPs;

        /// <summary>
        /// ProtocolServices uses the same GatewayExportType as GatewayExportMetadata.Types.
        /// </summary>
        public GatewayExportType ProtocolServices;
        public Int32 ServerInternals;
    };

    /// <summary>
    /// Identified by StorageCluster, DomainId and its own Guid, the same three-part pattern
    /// GatewayDomainGroup and GatewayDomainMember use.
    /// </summary>
    public class GatewayISCSIInitiatorGroup
    {
        public Int64 StorageCluster;
        public Guid DomainId;
        public Guid InitiatorGroupId;
        public String Name;
    };

    public class GatewayISCSIInitiatorGroupMetadata
    {
        public String AccessFilter;
    };

    /// <summary>
    /// Refers to its group by InitiatorGroupId value; GatewayISCSITargetDetailed leaves out that
    /// field and both Allow flags.
    /// </summary>
    public class GatewayISCSITarget
    {
        public Guid TargetId;
        public Guid InitiatorGroupId;
        public String Name;
        public ObjectEncoding FileCoding;
        public ObjectTier Tier;

        public Boolean AllowAnonymous;
        public Boolean AllowMPIO;
    };

    public class GatewayISCSITargetDetailed
    {
        public Guid TargetId;
        public String Name;
        public ObjectEncoding FileCoding;
        public ObjectTier Tier;
    };

    public class GatewayISCSILogicalUnit
    {
        public Guid LogicalUnitId;
        public UInt32 LUN;
    };

    /// <summary>
    /// Repeats LogicalUnitId and LUN from GatewayISCSILogicalUnit and adds Size and Comment.
    /// </summary>
    public class GatewayISCSILogicalUnitDetailed
    {
        public Guid LogicalUnitId;
        public UInt32 LUN;
        public UInt64 Size;
        public String Comment;
    };

    public class GatewayDomainGroup
    {
        public Int64 StorageCluster;
        public Guid DomainId;
        public Guid DomainGroupId;
        public String Name;
    };

    /// <summary>
    /// Members is a list of byte arrays, and arrays compare by reference, so List.Contains or
    /// IndexOf matches only the same array instance, not an equal byte sequence. LinuxGID is
    /// UInt32, like GroupId on GatewayFilesystemNodeDetailed.
    /// </summary>
    public class GatewayDomainGroupMetadata
    {
        public UInt32 LinuxGID;
        public Byte[] Sid;
        public List<Byte[]> Members;
        public MemberPermissions Permissions;
    };
    /// <summary>
    /// DomainId and Name are auto-properties while StorageCluster and Flags are fields, so
    /// reflection that lists only properties or only fields sees a different set of members.
    /// </summary>
    public class GatewayDomain
    {
        public Int64 StorageCluster;
        public Guid DomainId { get; set; }
        public String Name { get; set; }
        public GatewayDomainFlags Flags;
    };

    /// <summary>
    /// PasswordPolicyMaxAge is UInt64 and PasswordPolicyMinLength is UInt16; the three Option
    /// strings are independent and any may be null.
    /// </summary>
    public class GatewayDomainActiveDirectoryMetadata
    {
        public UInt32 PasswordPolicyFlags;

        public UInt64 PasswordPolicyMaxAge;
        public UInt16 PasswordPolicyMinLength;

        public String DomainControllerDnsName;

        public String DomainName;
        public String DomainForestName;
        public String DomainNetbiosName;
        public Guid DomainGuid;

        public String OptionDnsServer;
        public String OptionLdapServer;
        public String OptionKerberosServer;
    };

    public class GatewayDomainNisMetadata
    {
        public String Server;
        public String DomainName;
    };

    public class GatewayDomainKdcMetadata
    {
        public String Realm;
        public String Domain;
        public String KdcServer;
        public String AdminServer;
    };

    public class GatewayDomainLdapMetadata
    {
        public String Server;
        public GatewayLdapSecurityMode SecurityMode;
        public String AccountDN;
        public String AccountPassword;
        public String BaseDN;
    };

    public class GatewayPreferredGateway
    {
        public Int64 ClientIP;
        public Int64 GatewayIP;
    };

    /// <summary>
    /// Flags has the same GatewayDomainFlags type as GatewayDomain.Flags, but they are stored
    /// separately and nothing here keeps them equal. CIFSAllowAnonymous also appears on
    /// GatewayExportMetadata as its own field.
    /// </summary>
    public class GatewayDomainMetadata
    {
        public Boolean Enabled;
        public ObjectEncoding DefaultFileCoding;
        public ObjectTier DefaultTier;
        public GatewayDomainFlags Flags;
        public GatewayProtocolDialectFlags AllowedDialects;
        public Boolean CIFSAllowAnonymous;
        public String HomeDirPath;
        public GatewayPreferredGateway[] ClientPreferredGateway;
        public GatewayPrincipalDirectory PrincipalDirectories;
        public UInt32 CIFSEmptySessionMaxIdleTime;
    };

    public class GatewayDomainGatewayPublicIPItem
    {
        public Int64 PublicIP;
        public Int64 PublicNetmask;
        public Int64 FilesystemNetmask;
        public Int32 NetworkId;
        public Int64 Gateway;
    };

    public class GatewayDomainGatewayMetadata
    {
        public GatewayDomainGatewayPublicIPItem[] IPs;
        public Int64 Dns;
        public String ComputerName;
    };

    /// <summary>
    /// Name is an auto-property while the identifiers are fields, the same mix as GatewayDomain.
    /// </summary>
    public class GatewayDomainMember
    {
        public Int64 StorageCluster;
        public Guid DomainId;
        public Guid DomainMemberId;

        public String Name { get; set; }
    };

    /// <summary>
    /// MainGroup and Groups are stored separately, so nothing here requires MainGroup to appear in
    /// Groups. LinuxUID is UInt32, like UserId on GatewayFilesystemNodeDetailed.
    /// </summary>
    public class GatewayDomainMemberMetadata
    {
        public Boolean Enabled;
        public UInt32 LinuxUID;
        public Byte[] Sid;
        public String S3SecretKey;
        public Guid MainGroup;
        public Guid[] Groups;
        public MemberPermissions Permissions;
    };

    public class GatewayAce
    {
        public Byte[] Sid;
        /// <summary>
        /// AccessMask is a signed Int32, so a mask with the top bit set reads as negative:
        /// 0x80000000 stored as Int32 is -2,147,483,648.
        /// </summary>
        public Int32 AccessMask;
    };

    /// <summary>
    /// Settings are grouped by prefix into S3, NFS and CIFS sets; CIFSFileSecurity is a list of
    /// GatewayAce entries and is null until created.
    /// </summary>
    public class GatewayExportMetadata
    {
        public String Name;
        public GatewayExportType Types;
        public Boolean Enabled;
        public Byte[] S3AccountSid;
        public String S3ApiEndpoint;
        public String S3WebsiteEndpoint;
        public String S3WebsiteBucketDomains;
        public String NFSAccessFilter;
        public List<GatewayAce> CIFSFileSecurity;
        public String CIFSAccessFilter;
        public Boolean NFSAllowRootAccess;
        public Boolean NFSAllowAnonymous;
        public Boolean NFSUse32bitINodes;
        public Boolean NFSDisableShareModeCheck;
        public Boolean NFSDisableDelegates;
        public Boolean NFSDisableSync;
        public Boolean NFSDisableUserMapping;
        public Boolean NFSAuthAllowSys;
        public Boolean NFSAuthAllowKrb5;
        public Boolean NFSAuthAllowKrb5i;
        public Boolean NFSAuthAllowKrb5p;
        public Boolean CIFSAllowAnonymous;
        public Boolean CIFSForceLevelIIOpLock;
        public Boolean CIFSEncrypted;
        public Boolean CIFSClustered;
        public Boolean CIFSAllowOfflineCaching;
        public Boolean CIFSAccessBasedEnum;
        public Boolean CIFSDistributedFileSystem;
    };
    
    /// <summary>
    /// Linked to a node by FilesystemNodeId matching GatewayFilesystemNode.Id; Metadata is null
    /// until assigned.
    /// </summary>
    public class GatewayExport
    {
        public Guid FilesystemNodeId;
        public String Path;
        public GatewayExportMetadata Metadata;
    };

    public class GatewayFilesystemNode
    {
        public Guid Id;
        public String Name;
        public GatewayFilesystemNodeType Type;
        public Boolean HasExport;
        public Boolean HasPolicy;
        public Boolean HasNoObject;
        public Boolean HasHybridCloudExport;
        public Boolean IsProtected;
        public Boolean IsEncrypted;
        public Boolean IsCompressed;
        public Boolean IsVirusInfected;
    };
    
    /// <summary>
    /// Offset plus Size in unchecked UInt64 arithmetic wraps past 18,446,744,073,709,551,615.
    /// </summary>
    public class GatewayFilesystemNodeExtent
    {
        public Guid Id;
        public UInt64 Offset;
        public UInt64 Size;
    };

    /// <summary>
    /// Repeats the summary node's Id, Name, Type and flags, and adds ParentId, timestamps, sizes,
    /// counters and ownership and object details.
    /// </summary>
    public class GatewayFilesystemNodeDetailed
    {
        public Guid Id;
        public Guid ParentId;
        public String Name;
        public GatewayFilesystemNodeType Type;
        public Boolean HasExport;
        public Boolean HasPolicy;
        public Boolean HasNoObject;
        public Boolean HasHybridCloudExport;
        public Boolean IsProtected;
        public Boolean IsEncrypted;
        public Boolean IsCompressed;
        public Boolean IsVirusInfected;
        public DateTime CreateDate;
        public DateTime ModifyDate;
        public DateTime MetadataDate;
        public DateTime AccessDate;
        public DateTime ScanDate;
        public DateTime BackupDate;
        public DateTime SnapshotDate;
        public UInt64 Size;
        public UInt64 UsedSize;
        public UInt64 DiskSize;
        public UInt64 DirCount;
        public UInt64 FileCount;
        public UInt64 ReadBytes;
        public UInt64 WriteBytes;
        public UInt64 ReadOperations;
        public UInt64 WriteOperations;
        public UInt16 Mode;
        public UInt16 NumLink;
        public UInt32 UserId;
        public UInt32 GroupId;
        public DateTime Gateway_OwnershipTaken;
        public UInt32 Gateway_OwnedByGateway;
        public UInt32 Gateway_RequestCount_Local;
        public UInt32 Gateway_RequestCount_Forward;
        public Guid Object_ParentID;
        public ObjectEncoding Object_FileCoding;
        public ObjectTier Object_Tier;
        public DateTime Object_LastSnapshotDate;
        /// <summary>
        /// Object_NumServerNames is a separate Int32 from the Object_ServerNames array, so the
        /// count and the array's Length are not guaranteed to agree.
        /// </summary>
        public Int32 Object_NumServerNames;
        public UInt64[] Object_ServerNames;
    };

    /// <summary>
    /// Shares its header fields with ServerStatus but is a separate type; it adds socket,
    /// filesystem, transfer, ownership, cache, antivirus and Cos figures.
    /// </summary>
    public class GatewayServerStatus
    {
        public Int16 ClusterConfigVersion;
        public Int16 ServerConfigVersion;

        public Int64 ClusterMulticastIp;
        public DateTime StartTime;

        public NodeStatus Node;

        public UInt64 Version;

        public UInt16 NumberOfActiveGatewayNames;
        public UInt16 NumberOfActiveStorageNames;
        public UInt16 NumberOfActiveDomains;

        public Boolean IsCOSStorageInConflict;

        public Byte CpuUsage;
        public UInt32 MemoryTotalKb;
        public UInt32 MemoryFreeKb;
        public Byte NetUtilization;

        public UInt32 SocketCount_Client;
        public UInt32 SocketCount_Internal;
        public UInt32 SocketCount_Other;
        public UInt32 SocketCount_RPC;
        public UInt32 SocketCount_CIFS;
        public UInt32 SocketCount_iSCSI;
        public UInt32 SocketCount_Web;

        public Guid UnusedDiskChecksum;
        public Guid CacheDiskSlotChecksum;

        public Byte DiskBootPercentUsed;
        public Byte DiskLogPercentUsed;

        /// <summary>
        /// Twelve UInt64 operation counters, one per filesystem call name from Lookup to XAttr.
        /// </summary>
        public UInt64 Filesystem_Lookup;
        public UInt64 Filesystem_Readdir;
        public UInt64 Filesystem_Getattr;
        public UInt64 Filesystem_Setattr;
        public UInt64 Filesystem_Create;
        public UInt64 Filesystem_Read;
        public UInt64 Filesystem_Write;
        public UInt64 Filesystem_Flush;
        public UInt64 Filesystem_Delete;
        public UInt64 Filesystem_Rename;
        public UInt64 Filesystem_Lock;
        public UInt64 Filesystem_XAttr;

        /// <summary>
        /// The nine read and nine write transfer counters mirror each other by suffix; a
        /// direction's total is the sum of its nine UInt64 fields.
        /// </summary>
        public UInt64 TransferRead_Less1kb;
        public UInt64 TransferRead_Less2kb;
        public UInt64 TransferRead_Less4kb;
        public UInt64 TransferRead_Less8kb;
        public UInt64 TransferRead_Less16kb;
        public UInt64 TransferRead_Less32kb;
        public UInt64 TransferRead_Less64kb;
        public UInt64 TransferRead_Less128kb;
        public UInt64 TransferRead_Big;

        public UInt64 TransferWrite_Less1kb;
        public UInt64 TransferWrite_Less2kb;
        public UInt64 TransferWrite_Less4kb;
        public UInt64 TransferWrite_Less8kb;
        public UInt64 TransferWrite_Less16kb;
        public UInt64 TransferWrite_Less32kb;
        public UInt64 TransferWrite_Less64kb;
        public UInt64 TransferWrite_Less128kb;
        public UInt64 TransferWrite_Big;

        public UInt64 GatewayRedirects;

        public UInt64 HybridCloudEvents;
        public UInt64 HybridCloudOperations;
        public UInt64 HybridCloudQueued;
        public UInt64 HybridCloudRedirects;
        public UInt64 HybridCloudTransferBytes;

        public UInt64 EnvelopeLoaded;
        public UInt64 EnvelopeSaved;

        public UInt64 TotalOwnerships;
        public UInt64 TotalQueryOwnership;
        public UInt64 TotalRequestOwnership;
        public UInt64 TransferOwnershipDirectory;
        public UInt64 TransferOwnershipFile;
        /// <summary>
        /// Eight UInt32 inactivity counters whose suffixes run 1, 2, 3_4, 5_8, 9_16, 17_32, 33_128
        /// and older128.
        /// </summary>
        public UInt32 GatewayOwnershipInactivity_1;
        public UInt32 GatewayOwnershipInactivity_2;
        public UInt32 GatewayOwnershipInactivity_3_4;
        public UInt32 GatewayOwnershipInactivity_5_8;
        public UInt32 GatewayOwnershipInactivity_9_16;
        public UInt32 GatewayOwnershipInactivity_17_32;
        public UInt32 GatewayOwnershipInactivity_33_128;
        public UInt32 GatewayOwnershipInactivity_older128;

        public GatewayCacheStatistics CacheStatistics;

        /// <summary>
        /// Byte timings, each 0 to 255, in four groups: ten service, six cache, seven server and
        /// five protocol fields.
        /// </summary>
        public Byte TimeServiceOpen;
        public Byte TimeServiceClose;
        public Byte TimeServiceCreate;
        public Byte TimeServiceDelete;
        public Byte TimeServiceGetFileInfo;
        public Byte TimeServiceReadInfo;
        public Byte TimeServiceWrite;
        public Byte TimeServiceSetLength;
        public Byte TimeServiceReadBlock;
        public Byte TimeServiceOpenReadClose;

        public Byte TimeCacheCreate;
        public Byte TimeCacheDelete;
        public Byte TimeCacheGetFileInfo;
        public Byte TimeCacheRead;
        public Byte TimeCacheWrite;
        public Byte TimeCacheSetLength;

        public Byte TimeServerCreate;
        public Byte TimeServerDelete;
        public Byte TimeServerStat;
        public Byte TimeServerRead;
        public Byte TimeServerWrite;
        public Byte TimeServerSetLength;
        public Byte TimeServerScanVirus;

        public Byte TimeProtocolNFS3;
        public Byte TimeProtocolNFS4;
        public Byte TimeProtocolCIFS;
        public Byte TimeProtocolSMB2;
        public Byte TimeProtocolISCSI;

        public UInt64 AntivirusScanned;
        public UInt64 AntivirusFailed;
        public UInt64 AntivirusVirusFound;
        public UInt32 AntivirusConcurrent;

        /// <summary>
        /// Byte totals and operation counts are UInt64, while CosOutstandingOperations is a UInt32
        /// value.
        /// </summary>
        public UInt64 CosTotalWriteBytes;
        public UInt64 CosTotalReadBytes;

        public UInt64 CosTotalReadOperations;
        public UInt64 CosTotalReadMetadataOperations;
        public UInt64 CosTotalWriteOperations;
        public UInt64 CosTotalWriteZeroOperations;
        public UInt64 CosTotalWriteMetadataOperations;
        public UInt64 CosTotalDeleteOperations;

        public UInt32 CosOutstandingOperations;
    }

    /// <summary>
    /// Shares its five UInt64 counters and two UInt32 seconds fields with GatewayHybridCloudMount;
    /// only this class has PublicURL, and only the mount has LastCompletedSnapshotDate.
    /// </summary>
    public class GatewayHybridCloudDatacenter
    {
        public UInt16 DatacenterId;
        public String DatacenterName;
        public String PublicURL;
        public DateTime LastUpdateDate;

        public UInt64 Events;
        public UInt64 Operations;
        public UInt64 Queued;
        public UInt64 Redirects;
        public UInt64 TransferBytes;

        public UInt32 TransmissionDelaySeconds;
        public UInt32 EstimatedCompletionSeconds;
    }

    public class GatewayHybridCloudMount
    {
        public UInt16 DatacenterId;
        public String DatacenterName;
        public DateTime LastUpdateDate;
        public DateTime LastCompletedSnapshotDate;

        public UInt64 Events;
        public UInt64 Operations;
        public UInt64 Queued;
        public UInt64 Redirects;
        public UInt64 TransferBytes;

        public UInt32 TransmissionDelaySeconds;
        public UInt32 EstimatedCompletionSeconds;
    }

    /// <summary>
    /// MountedDatacenterId holds GatewayHybridCloudMount entries, each with its own UInt16
    /// DatacenterId of the same type as LocalDatacenterId and ExportDatacenterId. DisasterRecovery
    /// reuses SnapshotPolicyMetadata, and the snapshot copies array is null until assigned.
    /// </summary>
    public class GatewayHybridCloudExport
    {
        public UInt16 ExportId;
        public String Name;
        public Guid FilesystemNodeId;
        public GatewayHybridCloudExportType ExportType;
        public UInt16 LocalDatacenterId;
        public UInt16 ExportDatacenterId;
        public GatewayHybridCloudMount[] MountedDatacenterId;

        public SnapshotPolicyMetadata DisasterRecovery;
        public SnapshotCopy[] DisasterRecoverySnapshotCopies;
    }
}
