using System;
using System.IO;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.ComponentModel;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway
{
	#region Enum: GatewayOs
	public enum GatewayOsInformationType : int
	{
		None = 0,
		NetworkConfig = 0x1,
		Pci = 0x2,
		ProcFs = 0x3,
		Partitions = 0x4,
		Sar = 0x5,
		Ethtool = 0x6,
		Netstat = 0x7,
		Iostat = 0x8,
		Ps = 0x9,
		Dmesg = 0xa
	}
	#endregion

	#region Enum: GatewayOperation
	public enum GatewayOperationTypes : int
	{
		None = 0,
		Getattr = 1,
		Statfs = 2,
		Readdir = 3,
		Create = 4,
		Open = 5,
		Read = 6,
		Write = 7,
		Mkdir = 8,
		Truncate = 9,
		Flush = 0xa,
		Unlink = 0xb,
		Symlink = 0xc,
		Access = 0xd,
		Rename = 0xe,
		Release = 0xf,
		Fsync = 0x10,
		Setxattr = 0x11,
		Getxattr = 0x12,
		Listxattr = 0x13,
		Removexattr = 0x14,
		Readlink = 0x15,
		Lookup = 0x16,
		Forget = 0x17,
		Setattr = 0x18,
		Rmdir = 0x19,
		Opendir = 0x1a,
		Releasedir = 0x1b,
		Fsyncdir = 0x1c,
		ReadBytes = 0x1d,
		WrittenBytes = 0x1e
	}

	#endregion

	#region Enum: FilesystemNodeType
	public enum GatewayFilesystemNodeType : int
	{
		None,
		Directory,
		File,
		Link
	}

	#endregion

	#region Enum: LogLevel
	/// <summary>
	/// Low 32 bits hold the CIFS categories and the high 32 bits hold the cache categories. All
	/// sets every bit of the ulong, so it also enables categories that are not named here.
	/// </summary>
	[Flags]
	public enum GatewayLogLevel : ulong
	{
		None = 0,
		CIFS_Command = 0x1,
		CIFS_Storage = 0x2,
		CIFS_Others = 0x4,
		Cache_Operation = 0x100000000,
		Cache_Redirect = 0x200000000,
		Cache_Block = 0x400000000,
		Cache_Disk = 0x800000000,
		All = 0xffffffffffffffff
	}

	#endregion

	#region Enum: GatewayPolicyType
	/// <summary>
	/// Values are powers of two but the enum has no Flags attribute. Combining them produces values
	/// that are not named members.
	/// </summary>
	public enum GatewayPolicyType : short
	{
		None = 0,
		Snapshot = 2,
		FileLayout = 4,
		Quota = 8
	}

	#endregion

	#region Enum: GatewayClusterNetworkType
	public enum GatewayClusterNetworkType : uint
	{
		/// <summary>
		/// The Description strings are the lowercase names of the members. Anything that looks
		/// members up by description depends on them matching exactly.
		/// </summary>
		[Description(@"none")]
		None = 0,
		[Description(@"private")]
		Private = 1,
		[Description(@"public")]
		Public = 2,
		[Description(@"antivirus")]
		Antivirus = 3,
		[Description(@"management")]
		Management = 4
	}
	#endregion

	#region Enum: GatewayExportFlags
	/// <summary>
	/// Bits below 2048 apply to NFS, 2048 through 131072 to CIFS, the next two to iSCSI and the top
	/// two to the export itself. A share can carry bits for several protocols at once.
	/// </summary>
	[Flags]
	public enum GatewayExportFlags : int
	{
		None = 		0,

		NFSAllowRootAccess = 		1,		// Allow root access (root == root). Without it all requests as root turns into requests as anonymous.
		NFSAllowAnonymous = 		2,		// Allow NFS clients to access as anonymous.
		NFSUse32bitINodes = 		4,		// Use 32 bit inodes when replying to NFS3 clients.
		NFSDisableShareModeCheck = 	8,		// Turns off the POSIX share mode check (good for databases)
		NFSDisableDelegates = 		16,		// Turns off delegates
		NFSDisableSync = 		32,		// Turns off forced sync operations (can improve performance)
		NFSDisableUserMapping = 	64,		// Turns off user mapping
		NFSAuthAllowedSys = 		128,		// Allow AUTH_SYS
		NFSAuthAllowedKrb5 = 		256,		// Allow Kerberos
		NFSAuthAllowedKrb5i = 		512,		// Allow Kerberos-I
		NFSAuthAllowedKrb5p = 		1024,    	// Allow Kerberos-P
		CIFSAllowAnonymous = 		2048,		// Allow CIFS guest access
		CIFSForceLevelIIOpLock = 	4096,		// Always use level II oplocks (removes features and does lots of bookkeeping!)
		CIFSEncrypted = 		8192,		// Encrypt traffic (requires that the clients have windows8 and SMBv2)
		CIFSClustered = 		16384,		// CIFS clustering hint (active only on shares that aren't HA)
		CIFSAllowOfflineCaching = 	32768,		// Allow clients to cache files on the clients
		CIFSAccessBasedEnum = 		65536,		// Access based enumeration (only allowing listing of entries that clients are permitted to view)
		CIFSDistributedFileSystem = 	131072,		// Make this share a domain based distributed file system (DFS) share.
		ISCSIAllowAnonymous = 		262144,		// Allow anonymous access to a target. Obviously very unsafe
		ISCSIAllowMPIO = 		524288,
		EnableWriteThrough = 		1048576,	// Writes reach the store before they are acknowledged
		PrimaryExport = 		2097152		// The domain's first export
	}
	#endregion

	#region Enum: GatewayAdJoinFlags
	[Flags]
	public enum GatewayActiveDirectoryJoinFlags : int
	{
		None =				0,
		RegisterClusterOnly =		1,
		DisableDnsRegistration =	2
	}
	#endregion

	#region Enum: GatewayLdapSecurityMode
	public enum GatewayLdapSecurityMode : int
	{
		None,
		TLS,
		SSL
	}
	#endregion

	#region Enum: GatewayExportType
	/// <summary>
	/// The backing type is short, so the highest bit available is 0x4000. NDMP at 0x800 still
	/// leaves room for a few more protocols.
	/// </summary>
	[Flags]
	public enum GatewayExportType : short
	{
		None =		0,
		SMB = 		0x1,
		LocalFS = 	0x2,
		NFS3 = 		0x4,
		NFS4 = 		0x8,
		OpenStack =	0x10,
		CDMI = 		0x20,
		AmazonS3 = 	0x40,
		ISCSI =		0x80,
		RESTAPI =	0x100,
		AsyncRepl =	0x200,
		NNTP =	0x400,
		NDMP =	0x800
	}
	#endregion

	#region Struct: GatewayClusterNetwork
	public struct GatewayClusterNetwork
	{
		public Int32 NetworkId;
		public Int16 VlanId;
		public string Name;
		public GatewayClusterNetworkType Type;
	}
	#endregion

	#region Enum: GatewayDomainFlags
	[Flags]
	public enum GatewayDomainFlags : uint
	{
		None = 0,
		JoinedActiveDirectory = 1,
		CIFSRequireSigning = 2,
		UseHomeDir = 4,
		HybridCloudEnabled = 8,
		JoinedNis = 16,
		JoinedLdap = 32,
		JoinedKdc = 64,
		Encryption = 256,
		TLS = 512
	}
	#endregion

	public enum GatewayHybridCloudExportType : int
	{
		None = 0,
		DisasterRecovery = 1,
		TwoWay = 2
	}
}
