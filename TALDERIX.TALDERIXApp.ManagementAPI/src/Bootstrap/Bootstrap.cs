/*
 * Declares the callback that reports one discovered node: its addresses, host name, component
 * versions, service issues, update progress, clock times and OS type.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap
{
	/// <summary>
	/// The update flag is marshalled as one byte for native callers.
	/// </summary>
	public delegate void BootstrapDiscoveryDelegate(UInt32 theServerName, Int64 theIPAddress, Int64 thePrivateIPAddress, string theHostName, UInt64 theBootstrapFirmwareVersion, Int64 theGatewayMulticastIP, SoftwareComponent theComponentConfigured, UInt64 theISOVersion, UInt64 theKernelVersion, UInt64 theObjectStoreVersion, UInt64 theGatewayVersion, ServiceIssues theServiceIssues, [MarshalAs(UnmanagedType.U1)] bool theUpdateInProgress, byte theUpdateProgress, DateTime theNodeTime, DateTime theStartTime, OsType theType);
}
