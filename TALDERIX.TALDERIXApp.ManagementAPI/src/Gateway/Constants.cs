using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway {
	/// <summary>
	/// Collection of protocols enabled for the gateway principal
	/// </summary>
	[Flags()]
	public enum GatewayPrincipalDirectory : uint {
		/// <summary>
		/// Flags type: zero means no directory service enabled, and each member is a distinct bit,
		/// so several can be combined with bitwise OR and tested with HasFlag.
		/// </summary>
		None = 0,
		Local = (1 << 0),
		ActiveDirectory = (1 << 1),
		LDAP = (1 << 2),
		NIS = (1 << 3),
		KDC = (1 << 4),
	}

	/// <summary>
	/// Collection of dialets and protocols enabled for the gateway
	/// </summary>
	[Flags()]
	public enum GatewayProtocolDialectFlags : uint {
		/// <summary>
		/// Each dialect has its own bit, so NFS and SMB versions combine freely; eleven bits are
		/// used, well within uint.
		/// </summary>
		None = 0,
		NFS3 = (1 << 0),
		NFS4 = (1 << 1),
		NFS41 = (1 << 2),
		SMB1 = (1 << 3),
		SMB20 = (1 << 4),
		SMB21 = (1 << 5),
		SMB30 = (1 << 6),
		SMB302 = (1 << 7),
		Netbios = (1 << 8),
		WebManagement = (1 << 9),
		HybridCloud = (1 << 10),
		NDMP = (1 << 11),
	}

	/// <summary>
	/// Status callback for gateway objects
	/// </summary>
	public delegate void GatewayStatusDelegate(UInt32 theServerName, Int64 theIPAddress, GatewayServerStatus theStatus);

	/// <summary>
	/// This is an enumeration imported from SpectrumNAS framework to reuse the same values used in the framework.
	/// </summary>
	public enum SnapshotCopyStatus {
		/// <summary>
		/// Values are fixed to match the framework's own, so members must not be renumbered.
		/// </summary>
		None = 0x0,
		Complete = 0x1,
		Transfer = 0x2,
		Queued = 0x3,
		InProgress = 0x4
	}
}
