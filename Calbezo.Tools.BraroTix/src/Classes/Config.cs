/*
 * Declares configuration and status records for object-store and gateway clusters and nodes, plus
 * enums for cluster kind, feature bits, file system node kind and log level. The structs are plain
 * field collections with no behaviour. The "Version 0 ... ends" and "Version 1 ends" comments mark
 * where each config version's fields stop, with later fields placed after earlier ones. Being
 * structs, they copy by value, and a default instance leaves every String and Byte[] field null,
 * every number zero and every Boolean false.
 */
using System;
using System.Linq;
using Telerik.Windows.Data;
using System.Windows.Media;

using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls.GridView;
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
using System.IO;


namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// Groups a storage node's state, firmware version, cluster config version and responsiveness;
    /// the gateway counterpart below adds NumFileSystems.
    /// </summary>
    internal struct ObjectStoreNodeManagement
    {
        internal TALDERIX.TALDERIXApp.ManagementAPI.NodeState NodeState;
        internal UInt64 FirmwareVersion;
        internal Int32 ClusterConfigVersion;
        internal Boolean IsResponding;
    }

    internal struct GatewayNodeManagement
    {
        internal TALDERIX.TALDERIXApp.ManagementAPI.NodeState NodeState;
        internal Int32 NumFileSystems;
        internal UInt64 FirmwareVersion;
        internal Int32 ClusterConfigVersion;
        internal Boolean IsResponding;
    }

    /// <summary>
    /// Values run from Converged = 0 to COS = 3 in declaration order.
    /// </summary>
    public enum ClusterType
    {
        Converged,
        Gateway,
        Storage,
        COS
    }

    /// <summary>
    /// Each member is a distinct bit of a 64-bit value, so features combine with |: for example
    /// Converged | NFS | Snapshot is 0x2 | 0x200 | 0x400000 = 0x400202. The bits 0x100, 0x400,
    /// 0x4000 and 0x20000 through 0x80000 have no member here.
    /// </summary>
    [Flags]
    internal enum Features : ulong
    {
        Separated = 0x1,
        Converged = 0x2,
        HyperConverged = 0x4,

        Debug = 0x8,
        Metro = 0x10,
        AllFlash = 0x20,
        SingleNode = 0x40,
        NonProduction = 0x80,

        NFS = 0x200,
        SMB = 0x800,
        OpenStack = 0x1000,
        AmazonS3 = 0x2000,
        iSCSI = 0x8000,

        NNTP = 0x10000,
        AsyncRepl = 0x100000,

        Quota = 0x200000,
        Snapshot = 0x400000,
        Multitenant = 0x800000,
        ActiveDirectory = 0x1000000,
        AntiVirus = 0x2000000,
        Backup = 0x4000000
    }

    internal enum FileSystemNodeType
    {
        Root,
        Directory,
        File,
        Link,
        Unknown
    }

    /// <summary>
    /// Values follow declaration order: Info 0, Warn 1, Error 2, Debug 3.
    /// </summary>
    internal enum LogLevel
    {
        Info,
        Warn,
        Error,
        Debug
    }

    /// <summary>
    /// Marked Serializable, so the whole struct can go through .NET serialization; the gateway
    /// config structs below do not carry this attribute.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes" )]
    [Serializable]
    public struct ObjectStoreClusterConfig
    {
        /// <summary>
        /// volatile gives each read and write of this one field ordering between threads; it does
        /// not make updates to the other fields atomic with it.
        /// </summary>
        public volatile Int16 ConfigVersion;

        public DateTime InstallDate;

        public UInt16 ServerIPBase;

        public TimeSpan HeartbeatInterval;

        public TimeSpan DeclareDeadInterval;

        public TimeSpan DelaySelfHealing;

        public Int32 NumReplicationWorkerThreads;

        public Int32 NumDiskWorkerThreads;

        /// <summary>
        /// Flags is internal while most neighbouring fields are public, so only code in this
        /// assembly can read or set it.
        /// </summary>
        internal TALDERIX.TALDERIXApp.ManagementAPI.ClusterConfigFlags Flags;

        public Boolean AllowAutoBalance;

        public Boolean IsMetro;

        public Boolean IsSingleNode;

        public Int32 ClusterResilienceLimit;

        public Int32 DiskTimeoutLimit;

        public Int32 DiskTimeoutAlertLimit;

        public String SmtpServer;

        public Int16 SmtpPort;

        public String SmtpUsername;

        public String SmtpPassword;

        public String EmailAddress;

        public String FromEmailAddress;

        public String SnmpServer;

        public UInt16 SnmpPort;

        public String SnmpCommunity;

        public TALDERIX.TALDERIXApp.ManagementAPI.SyslogType SyslogMode;

        public String SyslogServer;

        public UInt16 SyslogPort;

        public String SyslogFacility;

        public Boolean FilterIgmpAlerts;

        public Boolean FilterSshAlerts;

        internal Int32 NumStorageNodes;

        public String Name;

        internal Int64 ChecksumPrimaryNodes;

        /// <summary>
        /// The passwords are held as byte arrays; copying the struct copies the array references,
        /// so both copies share the same arrays.
        /// </summary>
        internal Byte[] AdministratorPassword;
        internal Byte[] ConsolePassword;

        // Version 0 config ends
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes" )]
    [Serializable]
    public struct ObjectStoreNodeConfig
    {
        internal Boolean IsConfigSet;

        // the server config version should be 
        // incremented by the management node every time a new version is applied
        public Int32 ServerConfigVersion;
        
        public Boolean IsDiskWriteCacheEnable;

        public Double Latitude;

        public Double Longitude;

        public Double Altitude;

        public String Location;

        public TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier Tier;

        public String ServerLabel;
        // Version 0 config ends
    }

    /// <summary>
    /// Unlike ObjectStoreClusterConfig this has no Serializable attribute, and only InstallDate and
    /// Name are public; every other field is internal.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes" )]
    public struct GatewayClusterConfig
    {
        internal Int16 ConfigVersion;
        

        /// The point in time this cluster really was installed.
        /// May be different from the time the current configuration has been intalled from.
        public DateTime InstallDate;

        internal TimeSpan DeclareDeadInterval;
        internal TimeSpan HeartbeatInterval;

        internal TimeSpan CacheWriteInterval;

        internal String SmtpServer;
        internal Int16 SmtpPort;
        internal String SmtpUsername;
        internal String SmtpPassword;
        internal String EmailAddress;
        internal String FromEmailAddress;

        internal String SnmpServer;
        internal UInt16 SnmpPort;
        internal String SnmpCommunity;

        internal TALDERIX.TALDERIXApp.ManagementAPI.SyslogType SyslogMode;
        internal String SyslogServer;
        internal UInt16 SyslogPort;
        internal String SyslogFacility;

        internal Boolean FilterIgmpAlerts;
        internal Boolean FilterSshAlerts;

        // Kept for backward compatibility (snail protocol)
        internal Int32 NumCacheReplicas;
        internal Int32 CacheWriteLimit;
        internal TimeSpan CacheAgeLimit;

        internal UInt16 NumQueueDepthPerThread;
        internal UInt16 NumProtocolThreads;
        internal UInt16 NumWebThreads;
        internal UInt16 NumFilesystemThreads;
        internal UInt16 NumCacheThreads;

        internal Boolean VirtualIpEnable;
        internal Boolean GarpEnable;

        internal Boolean MetroCacheReplicaEnable;

        internal Int32 NumGatewayNodes;

        public String Name;

        internal Int64 ChecksumPrimaryNodes;

        internal Boolean AntivirusEnable;
        internal String AntivirusConnection;
        internal UInt16 AntivirusProvider;
        internal TALDERIX.TALDERIXApp.ManagementAPI.AntivirusSecurityLevel AntivirusSecurityLevel;
        internal UInt16 AntivirusTimeout;
        internal UInt16 AntivirusTimeoutBackgroundScan;

        internal Byte[] AdministratorPassword;
        internal Byte[] ConsolePassword;

        internal Boolean IsSingleNode;

        /// <summary>
        /// LogLevel is the last field of version 0; the Cos fields and StorageBlockSize that follow
        /// make up version 1.
        /// </summary>
        internal TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayLogLevel LogLevel;
        // Version 0 ends

        internal String CosHostName;
        internal UInt16 CosPort;
        internal Boolean CosSecure;
        internal String CosBucketName;
        internal String CosAccessKey;
        internal String CosSecretKey;

        internal Guid CosClusterIdentifier;
        internal UInt64 CosStorageLimit;
        internal UInt32 StorageBlockSize;
        // Version 1 ends
    }

    /// <summary>
    /// Per-node gateway settings: one Boolean switch per protocol or service, the cache mode, a
    /// server label and an Int32 Debug value.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes" )]
    public struct GatewayNodeConfig
    {
        internal Boolean IsConfigSet;

        // the server config version should be 
        // incremented by the management node every time a new version is applied
        internal Int32 GatewayConfigVersion;

        internal Boolean IsNFSEnable;
        internal Boolean IsSMBEnable;
        internal Boolean IsOpenStackEnable;
        internal Boolean IsiSCSIEnable;
        internal Boolean IsAmazonS3Enable;
        
        internal Boolean IsISCSIEnable;

        internal Boolean IsRestApiEnable;
        internal Boolean IsAsyncReplEnable;

        internal Boolean IsNNTPEnable;
        internal Boolean IsNDMPEnable;

        internal TALDERIX.TALDERIXApp.ManagementAPI.CacheMode CacheMode;
        internal Boolean IsRamCacheEnable;

        internal String ServerLabel;

        internal Int32 Debug;


        // Version 0 config ends
    }
}
