using System;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Gateway {
	/// <summary>
	/// The gateway's names for bits of GatewayNetworkInfo.Flags that NetworkInfoFlag leaves
	/// unnamed.
	/// </summary>
	public static class GatewayNetworkInterfaceFlags {
		/// <summary>
		/// The loopback interface: the bit above Excessive.
		/// </summary>
		public const NetworkInfoFlag Loopback = (NetworkInfoFlag)0x4000;
	}
}
