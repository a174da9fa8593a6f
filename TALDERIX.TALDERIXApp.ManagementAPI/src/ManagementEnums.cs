/*
 * Defines the enumerations shared across the management API, plus one progress callback. They
 * cover node, disk, network and service states, policy schedules, object codings and tiers, error
 * codes and permission masks. Many are [Flags] masks whose members combine by bitwise OR. Several
 * [Flags] types hold sequential rather than single-bit values, so those members must be compared
 * whole. Description attributes carry display text, and on the coding enums a '|'-separated label
 * with two numbers.
 */
using System;
using System.ComponentModel;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
	#region Enum: AntivirusPolicyDay
	/// <summary>
	/// Numbers Monday as 1 through Sunday as 7, with 0 for no day, unlike System.DayOfWeek where
	/// Sunday is 0; converting maps 7 to DayOfWeek.Sunday and leaves 1 to 6 unchanged.
	/// </summary>
	public enum AntivirusPolicyDay : ushort
	{
		None = 0,
		Monday = 1,
		Tuesday = 2,
		Wednesday = 3,
		Thursday = 4,
		Friday = 5,
		Saturday = 6,
		Sunday = 7
	}
	#endregion

	#region Enum: AntivirusPolicyIntervalType
	public enum AntivirusPolicyIntervalType : byte
	{
		None = 0,
		Hours = 1,
		Days = 2,
		Weeks = 3
	}
	#endregion

	#region Enum: AntivirusPolicyOption
	/// <summary>
	/// Options combine by bitwise OR: AlertSnmp | AlertEmail gives 0x3, and adding DeleteInfected
	/// gives 0x13.
	/// </summary>
	[Flags]
	public enum AntivirusPolicyOption : uint
	{
		None = 0,
		AlertSnmp = 0x1,
		AlertEmail = 0x2,
		AlertOnWarnings = 0x4,
		BackgroundScanIgnoreDefinitionChange = 0x8,
		DeleteInfected = 0x10,
		FollowAntivirusProvider = 0x20
	}
	#endregion

	#region Enum: AntivirusSecurityLevel
	[Flags]
	public enum AntivirusSecurityLevel : byte
	{
		None = 0,
		RequireScan = 1
	}
	#endregion

	#region Enum: BackupPolicyPriority
	/// <summary>
	/// Values rise with priority, so Low &lt; Medium &lt; High holds numerically and None (0) sorts
	/// below all.
	/// </summary>
	public enum BackupPolicyPriority : int
	{
		None = 0,
		Low = 1,
		Medium = 2,
		High = 3
	}
	#endregion

	#region Enum: BootstrapResetType
	public enum BootstrapResetType : byte
	{
		Reset = 0,
		HardReset = 1,
		KillGateway = 2,
		KillObjectStore = 3,
		KillBootstrap = 4,
		RestartGateway = 5,
		RestartObjectStore = 6
	}
	#endregion

	#region Enum: CacheMode
	public enum CacheMode : byte
	{
		ReadWrite = 0,
		Write = 1,
		Disabled = 2
	}
	#endregion

	#region Enum: ClusterConfigFlags
	[Flags]
	public enum ClusterConfigFlags : int
	{
		None = 0,
		UseLocation = 1,
		LatitudeAlphanumeric = 2,
		LongitudeAlphanumeric = 4
	}
	#endregion

	#region Enum: ClusterFlags
	[Flags]
	public enum ClusterFlags : ulong
	{
		None = 0,
		IgnoreIGMPQuerierAlerts = 1,
		IgnoreSSHAlerts = 2
	}
	#endregion

	#region Enum: ConfigFile
	/// <summary>
	/// Members are sequential numbers rather than single bits, so each names one file and is tested
	/// with ==; ObjectStore_Server | ObjectStore_Cluster would equal Gateway_Server (3).
	/// </summary>
	[Flags]
	public enum ConfigFile : int
	{
		None = 0,
		ObjectStore_Server = 1,
		ObjectStore_Cluster = 2,
		Gateway_Server = 3,
		Gateway_Cluster = 4
	}
	#endregion

	#region Enum: DiskAdapterType
	public enum DiskAdapterType : byte
	{
		Unknown = 0,
		AHCI = 1,
		LSI = 2,
		MPT2SAS = 3,
		Adaptec = 4,
		NVMe = 5
	}
	#endregion

	#region Enum: DiskHealth
	/// <summary>
	/// Only Healthy (1), Failing (4) and Failed (8) are single bits; PendingFailure (10 = 8|2) and
	/// Degraded (11 = 8|2|1) contain the Failed bit, so HasFlag(Failed) is true for all three and
	/// telling them apart needs ==.
	/// </summary>
	[Flags]
	public enum DiskHealth : byte
	{
		None = 0,
		Healthy = 1,
		Failing = 4,
		Failed = 8,
		PendingFailure = 10,
		Degraded = 11
	}
	#endregion

	#region Enum: DiskProviderMode
	/// <summary>
	/// Native is 0, and HasFlag(Native) is true for every value, so test for Native with ==.
	/// </summary>
	[Flags]
	public enum DiskProviderMode : byte
	{
		Native = 0,
		Disabled = 2
	}
	#endregion

	#region Enum: DiskSlotState
	public enum DiskSlotState : byte
	{
		Empty = 0,
		New = 1,
		Error = 2,
		Online = 3,
		Offline = 4,
		Initializing = 5,
		Checking = 6,
		Pending = 7
	}
	#endregion

	#region Enum: DiskSlotType
	[Flags]
	public enum DiskSlotType : byte
	{
		None = 0,
		Storage = 1,
		Cache = 2
	}
	#endregion

	#region Enum: DiskState
	public enum DiskState : byte
	{
		None = 0,
		Online = 1,
		Offline = 2,
		Missing = 3,
		Retired = 4
	}
	#endregion

	#region Enum: FileAttributes
	/// <summary>
	/// Members are single bits without a [Flags] attribute, so they still combine by OR, but
	/// ToString of a combination such as Envelope | Encrypted (6) prints the number rather than
	/// names.
	/// </summary>
	public enum FileAttributes : int
	{
		None = 0,
		FileExtent = 1,
		Envelope = 2,
		Encrypted = 4,
		Compressed = 8
	}
	#endregion

	#region Enum: FileCoding
	/// <summary>
	/// Each Description splits on '|' into a label and two numbers; in erasure rows the first
	/// number is the sum of the label's figures (2+1 gives 3) and the second is its second figure,
	/// while Metro rows double the first number (2+1 gives 6). Numbers 13 and 16 belong to no
	/// member.
	/// </summary>
	public enum FileCoding : byte
	{
		[Description(@"Object copies|3|1")]
		Copies = 0,
		[Description(@"Erasure (2+1)|3|1")]
		RAID5_2_3 = 1,
		[Description(@"Erasure (2+2)|4|2")]
		RAID6_2_4 = 2,
		[Description(@"Erasure (3+1)|4|1")]
		RAID5_3_4 = 3,
		[Description(@"Erasure (3+2)|5|2")]
		RAID6_3_5 = 4,
		[Description(@"Erasure (4+1)|5|1")]
		RAID5_4_5 = 5,
		[Description(@"Erasure (4+2)|6|2")]
		RAID6_4_6 = 6,
		[Description(@"Erasure (5+1)|6|1")]
		RAID5_5_6 = 7,
		[Description(@"Erasure (5+2)|7|2")]
		RAID6_5_7 = 8,
		[Description(@"Erasure (6+1)|7|1")]
		RAID5_6_7 = 9,
		[Description(@"Erasure (6+2)|8|2")]
		RAID6_6_8 = 10,
		[Description(@"Erasure (8+1)|9|1")]
		RAID5_8_9 = 11,
		[Description(@"Erasure (8+2)|10|2")]
		RAID6_8_10 = 12,
		[Description(@"Erasure (10+1)|11|1")]
		RAID5_10_11 = 14,
		[Description(@"Erasure (10+2)|12|2")]
		RAID6_10_12 = 15,
		[Description(@"Erasure (12+1)|13|1")]
		RAID5_12_13 = 17,
		[Description(@"Erasure (12+2)|14|2")]
		RAID6_12_14 = 18,
		[Description(@"Metro (copies 1)|2|1")]
		Metro_1 = 19,
		[Description(@"Metro (copies 3)|6|1")]
		Metro_3 = 20,
		[Description(@"Metro (2+1)|6|1")]
		Metro_2_3 = 21,
		[Description(@"Metro (2+2)|8|2")]
		Metro_2_4 = 22,
		[Description(@"Metro (3+1)|8|1")]
		Metro_3_4 = 23,
		[Description(@"Metro (3+2)|10|2")]
		Metro_3_5 = 24,
		[Description(@"Metro (4+1)|10|1")]
		Metro_4_5 = 25,
		[Description(@"Metro (4+2)|12|2")]
		Metro_4_6 = 26,
		[Description(@"Metro (5+1)|12|1")]
		Metro_5_6 = 27,
		[Description(@"Metro (5+2)|14|2")]
		Metro_5_7 = 28,
		[Description(@"Metro (6+1)|14|1")]
		Metro_6_7 = 29,
		[Description(@"Metro (6+2)|16|2")]
		Metro_6_8 = 30,
		/// <summary>
		/// Codings an object may report but a policy never chooses: in its ServerNames each entry
		/// carries per-coding bits in the high 32 bits (copy count, chain position or slice number).
		/// </summary>
		Block32Overwrite = 31,
		Block_2_4 = 32,
		Block_3_6 = 33,
		Block_4_8 = 34,
		Block_5_15 = 35,
		Block_6_18 = 36,
		Block_9_27 = 37,
		Block_10_30 = 38,
		Block_14_42 = 39,
		Block_20_30 = 40,
		Block_23_69 = 41,
		Block_40_60 = 42,
		Block_41_82 = 43,
		Block_70_105 = 44,
		Block_140_210 = 45,
		Block_280_420 = 46,
		Block_560_840 = 47,
		Drain = 48,
		DrainAndDelete = 49,
		DrainLocal = 50,
		DrainLocalAndDelete = 51,
		DrainLocalRemote = 52,
		DrainLocalRemoteAndDelete = 53,
		DrainRandom = 54,
		DrainRandomAndDelete = 55,
		Stream = 56,
		StreamAndDelete = 57,
		StreamLocal = 58,
		StreamLocalAndDelete = 59,
		DSP_Puts_1_1 = 60,
		DSP_Puts_2_1 = 61,
		DSP_Puts_3_1 = 62,
		DSP_Puts_4_1 = 63,
		DSP_Puts_5_1 = 64,
		DSP_Puts_6_1 = 65,
		DSP_Puts_7_1 = 66,
		DSP_Puts_8_1 = 67,
		DSP_Puts_9_1 = 68,
		DSP_Puts_10_1 = 69,
		DSP_Puts_11_1 = 70,
		DSP_Puts_12_1 = 71,
		DSP_Puts_14_1 = 72,
		DSP_Puts_15_1 = 73,
		DSP_Puts_32_1 = 74,
		DSP_Puts_64_1 = 75,
		DSP_Gets_1_1 = 76,
		DSP_Gets_2_1 = 77,
		DSP_Put_ErasureCode_1_1 = 78,
		DSP_Put_ErasureCode_2_1 = 79,
		DSP_Put_ErasureCode_3_1 = 80,
		DSP_Put_ErasureCode_4_1 = 81,
		DSP_Put_ErasureCode_5_1 = 82,
		DSP_Put_ErasureCode_6_1 = 83,
		DSP_Put_ErasureCode_7_1 = 84,
		DSP_Put_ErasureCode_8_1 = 85,
		DSP_Put_ErasureCode_9_1 = 86,
		DSP_Put_ErasureCode_10_1 = 87,
		/// <summary>
		/// 255 is the largest byte value and sits well apart from the codings, which run 0 to 87.
		/// </summary>
		[Description(@"[Cluster settings]")]
		DefaultErasure = 255
	}
	#endregion

	#region Enum: FileCopyCount
	/// <summary>
	/// Sequential numbers under [Flags]: AlmostMajority (3) equals All | Majority, so a value names
	/// one choice and is compared with ==.
	/// </summary>
	[Flags]
	public enum FileCopyCount : int
	{
		None = 0,
		All = 1,
		Majority = 2,
		AlmostMajority = 3,
		Single = 4
	}
	#endregion

	#region Enum: FileLayoutPolicyMetadataItemFlag
	[Flags]
	public enum FileLayoutPolicyMetadataItemFlag : int
	{
		None = 0,
		Worm = 1,
		Age = 2,
		Retention = 4,
		Compression = 8,
		Encryption = 16
	}
	#endregion

	#region Enum: FileState
	/// <summary>
	/// Distinct bits, so one file can hold several states at once: AT_RISK | UPDATING is 17.
	/// </summary>
	[Flags]
	public enum FileState : int
	{
		NONE = 0,
		AT_RISK = 1,
		OUT_OF_SYNC = 2,
		MARKED_FOR_DELETION = 4,
		DELETE_LOCAL_COPY = 8,
		UPDATING = 16,
		ERRORED = 32
	}
	#endregion

	#region Enum: LogTarget
	public enum LogTarget : byte
	{
		None = 0,
		Bootstrap = 1,
		ObjectStore = 2,
		Gateway = 3,
		OS = 6
	}
	#endregion

	#region Enum: LogType
	public enum LogType : byte
	{
		None = 0,
		System = 1,
		Traffic = 2,
		Statistics = 3,
		/// <summary>
		/// Rows that name an object: the fifth field is its Guid.
		/// </summary>
		Dump = 4
	}
	#endregion

	#region Enum: ManagementErrorCode
	/// <summary>
	/// None (0) is the only success value; positive codes include Pending (22), and -1 to -3 sit
	/// below zero, so test == None rather than the sign.
	/// </summary>
	public enum ManagementErrorCode : int
	{
		None = 0,
		NetworkFailed = 1,
		OperationFailed = 2,
		TransportError = 3,
		InvalidDiskState = 4,
		InvalidNodeState = 5,
		InvalidArgument = 6,
		AlreadyExists = 7,
		NotFound = 8,
		StorageIsOffline = 9,
		Timeout = 10,
		InvalidCredentials = 11,
		AlreadyJoined = 12,
		NotJoined = 13,
		NotEmpty = 14,
		TimeSkew = 15,
		ReadOnly = 16,
		JoinDnsEntryMissing = 17,
		InvalidHostname = 18,
		InsufficientPrivileges = 19,
		JoinQuotaExceeded = 20,
		Rebooting = 21,
		/// <summary>
		/// The request was accepted and still runs: Begin returns it, End while it runs.
		/// </summary>
		Pending = 22,
		InvalidVersion = -3,
		ServerIssue = -2,
		UnknownError = -1
	}
	#endregion

	#region Enum: MemberPermissions
	/// <summary>
	/// Each permission is one bit of a 64-bit mask; holding both share rights gives SetShare |
	/// GetShare = 0x3.
	/// </summary>
	[Flags]
	public enum MemberPermissions : ulong
	{
		None = 0,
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
		GetFilesystemReports = 0x400
	}
	#endregion

	#region Enum: NetworkInfoFlag
	/// <summary>
	/// Role, address and protocol markers share one 16-bit mask, so an interface can carry, for
	/// example, VLAN | Public = 0x50.
	/// </summary>
	[Flags]
	public enum NetworkInfoFlag : ushort
	{
		None = 0,
		Master = 0x1,
		Slave = 0x2,
		Bridged = 0x4,
		Alias = 0x8,
		VLAN = 0x10,
		Private = 0x20,
		Public = 0x40,
		Management = 0x80,
		Primary = 0x100,
		Iscsi = 0x200,
		IPDeleted = 0x400,
		IPOpen = 0x800,
		S3Ssl = 0x1000,
		/// <summary>
		/// The console offers no activation for a downed interface with this flag.
		/// </summary>
		Excessive = 0x2000
	}
	#endregion

	#region Enum: NetworkInterfaceIPFlags
	/// <summary>
	/// All sets the 16 low bits, beyond the five defined members that together make 0x1F, so OR-ing
	/// every member gives 0x1F and never == All.
	/// </summary>
	[Flags]
	public enum NetworkInterfaceIPFlags : uint
	{
		None = 0,
		IP = 0x1,
		Gateway = 0x2,
		DNS = 0x4,
		MTU = 0x8,
		TakeOnline = 0x10,
		All = 0xffff
	}
	#endregion

	#region Enum: NodeState
	/// <summary>
	/// Values are not ordered by health: Paused (3) lies between Starting and Online and Error (7)
	/// is highest, so compare states with == rather than &lt; or &gt;.
	/// </summary>
	public enum NodeState : byte
	{
		Offline = 0,
		Stopping = 1,
		Starting = 2,
		Paused = 3,
		TakingOffline = 4,
		TakingOnline = 5,
		Online = 6,
		/// <summary>
		/// The node's service failed; the console counts it with Starting and Stopping as an
		/// operation in progress.
		/// </summary>
		Error = 7
	}
	#endregion

	#region Enum: ObjectEncoding
	/// <summary>
	/// Numbers differ from FileCoding for the same names (RAID5_2_3 is 2 here and 1 there), so
	/// converting between the two goes by name, not by casting; Metro rows here keep the plain
	/// totals (2+1 gives 3).
	/// </summary>
	public enum ObjectEncoding : byte
	{
		[Description(@"Copies 1|1|0")]
		Copies_1 = 0,
		[Description(@"Erasure (2+1)|3|1")]
		RAID5_2_3 = 2,
		[Description(@"Copies 3|3|1")]
		Copies_3 = 3,
		[Description(@"Erasure (2+2)|4|2")]
		RAID6_2_4 = 4,
		[Description(@"Erasure (3+1)|4|1")]
		RAID5_3_4 = 5,
		[Description(@"Erasure (3+2)|5|2")]
		RAID6_3_5 = 7,
		[Description(@"Erasure (4+1)|5|1")]
		RAID5_4_5 = 8,
		[Description(@"Copies 5|5|2")]
		Copies_5 = 9,
		[Description(@"Erasure (4+2)|6|2")]
		RAID6_4_6 = 10,
		[Description(@"Erasure (5+1)|6|1")]
		RAID5_5_6 = 11,
		[Description(@"Erasure (5+2)|7|2")]
		RAID6_5_7 = 12,
		[Description(@"Erasure (6+1)|7|1")]
		RAID5_6_7 = 13,
		[Description(@"Erasure (6+2)|8|2")]
		RAID6_6_8 = 15,
		[Description(@"Erasure (8+1)|9|1")]
		RAID5_8_9 = 16,
		[Description(@"Erasure (8+2)|10|2")]
		RAID6_8_10 = 17,
		[Description(@"Metro (Copies 1)|1|0")]
		Metro_1 = 24,
		[Description(@"Metro (Copies 3)|3|1")]
		Metro_3 = 25,
		[Description(@"Metro (2+1)|3|1")]
		Metro_2_3 = 26,
		[Description(@"Metro (2+2)|4|2")]
		Metro_2_4 = 27,
		[Description(@"Metro (3+1)|4|1")]
		Metro_3_4 = 28,
		[Description(@"Metro (3+2)|5|2")]
		Metro_3_5 = 29,
		[Description(@"Metro (4+1)|5|1")]
		Metro_4_5 = 30,
		[Description(@"Metro (4+2)|6|2")]
		Metro_4_6 = 31,
		[Description(@"Metro (5+1)|6|1")]
		Metro_5_6 = 32,
		[Description(@"Metro (5+2)|7|2")]
		Metro_5_7 = 33,
		[Description(@"Metro (6+1)|7|1")]
		Metro_6_7 = 34,
		[Description(@"Metro (6+2)|8|2")]
		Metro_6_8 = 35,
		[Description(@"[Cluster settings]")]
		Default = 255
	}
	#endregion

	#region Enum: ObjectStoreLogLevel
	[Flags]
	public enum ObjectStoreLogLevel : ulong
	{
		None = 0,
		All = 0xffffffffffffffff
	}
	#endregion

	#region Enum: ObjectTier
	/// <summary>
	/// Tier N is stored as N+1, so Tier3 is 4 and Any takes 0; Default uses 255 as the coding enums
	/// do.
	/// </summary>
	public enum ObjectTier : byte
	{
		[Description(@"No tier")]
		Any = 0,
		[Description(@"Tier 0")]
		Tier0 = 1,
		[Description(@"Tier 1")]
		Tier1 = 2,
		[Description(@"Tier 2")]
		Tier2 = 3,
		[Description(@"Tier 3")]
		Tier3 = 4,
		[Description(@"Tier 4")]
		Tier4 = 5,
		[Description(@"Default tier")]
		Default = 255
	}
	#endregion

	#region Enum: OsType
	/// <summary>
	/// Virtualized (3) is followed by specific hypervisors 4 to 7, so a range test of 3 through 7
	/// covers every virtualized member.
	/// </summary>
	public enum OsType : byte
	{
		None = 0,
		Windows = 1,
		Linux = 2,
		Virtualized = 3,
		Virtualized_VMWare = 4,
		Virtualized_HyperV = 5,
		Virtualized_KVM = 6,
		Virtualized_VirtualBox = 7
	}
	#endregion

	/// <summary>
	/// Reports progress for one file as a current value against a maximum, both 64-bit; a caller
	/// computes the fraction itself, so 25 of 100 is a quarter.
	/// </summary>
	public delegate void ProgressDelegate(Guid theFileId, UInt64 theCurrentValue, UInt64 theMaxValue);

	#region Enum: ReplicationActivity
	[Flags]
	public enum ReplicationActivity : byte
	{
		None = 0,
		HighPrioDir = 0x1,
		MidPrioDir = 0x2,
		LowPrioDir = 0x4,
		Syncronize = 0x8,
		Delete = 0x10,
		Scanning = 0x20
	}
	#endregion

	#region Enum: ServerDatacenter
	public enum ServerDatacenter : byte
	{
		[Description(@"Primary")]
		Primary = 0,
		[Description(@"Secondary")]
		Secondary = 1
	}
	#endregion

	#region Enum: ServerState
	/// <summary>
	/// Not a mask; the values 0, 2 and 4 are spaced by two, leaving 1 and 3 unused.
	/// </summary>
	public enum ServerState : byte
	{
		None = 0,
		Offline = 2,
		Operational = 4
	}
	#endregion

	#region Enum: ServiceIssues
	/// <summary>
	/// Each issue is one bit so several can be reported at once; NTP and DNS together give 0x3.
	/// </summary>
	[Flags]
	public enum ServiceIssues : uint
	{
		None = 0,
		NTP = 0x1,
		DNS = 0x2,
		SysLog = 0x4,
		Snmp = 0x8,
		Ssh = 0x10,
		QuerierMaster = 0x20
	}
	#endregion

	#region Enum: SnapshotPolicyDay
	public enum SnapshotPolicyDay : ushort
	{
		None = 0,
		Monday = 1,
		Tuesday = 2,
		Wednesday = 3,
		Thursday = 4,
		Friday = 5,
		Saturday = 6,
		Sunday = 7
	}
	#endregion

	#region Enum: SnapshotPolicyIntervalType
	/// <summary>
	/// Shares the numbers of AntivirusPolicyIntervalType for Hours, Days and Weeks, and adds
	/// Manually (4), which has no counterpart there.
	/// </summary>
	public enum SnapshotPolicyIntervalType : byte
	{
		None = 0,
		Hours = 1,
		Days = 2,
		Weeks = 3,
		Manually = 4
	}
	#endregion

	#region Enum: SoftwareComponent
	/// <summary>
	/// Integrated (0x3) is ObjectStore | Gateway, so HasFlag(Gateway) is true for an integrated
	/// node; Metro, AllFlash and SingleNode are separate bits, so Integrated | SingleNode is 0x13.
	/// </summary>
	[Flags]
	public enum SoftwareComponent : byte
	{
		None = 0,
		ObjectStore = 0x1,
		Gateway = 0x2,
		Integrated = 0x3,
		Metro = 0x4,
		AllFlash = 0x8,
		SingleNode = 0x10
	}
	#endregion

	#region Enum: StorageOperationTypes
	public enum StorageOperationTypes : int
	{
		None = 0,
		GetFileInfo = 1,
		Open = 2,
		Close = 3,
		Create = 4,
		Sync = 5,
		Delete = 6,
		ReadBlock = 7,
		Write = 8,
		SetLength = 9,
		Replication = 0xa,
		ReadInfo = 0xb,
		OpenReadClose = 0xc
	}
	#endregion

	#region Enum: SyslogType
	public enum SyslogType : byte
	{
		None = 0,
		TCP = 1,
		UDP = 2
	}
	#endregion
}
