/*
 * Plain settings record for an object-store cluster, with no logic. It holds addressing, name and
 * flags, primary and secondary server lists, licensing and dates, SMTP, SNMP and syslog targets,
 * timing intervals, worker thread counts, disk timeout limits, logging and cluster-mode switches,
 * block size and two password byte arrays. Fields keep their defaults, so arrays, strings and
 * IPAddress values are null until set.
 */
using System;
using System.Net;
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;

namespace TALDERIX.TALDERIXApp.ManagementAPI;

public class ObjectStoreClusterConfig
{
	public short ClusterConfigVersion;

	public IPAddress ClusterAddress;

	public short NetworkSubnet;

	public string Name;

	public ClusterConfigFlags Flags;

	public uint[] PrimaryServerNames;

	public uint[] SecondaryServerNames;

	public byte ClusterResilienceLimit;

	public ClusterFlags ClusterFlag;

	public DateTime ClusterInstallDate;

	public DateTime ClusterExpireDate;

	public string LicenseTicket;

	public string LicenseKey;

	public string SmtpServer;

	public short SmtpPort;

	public string SmtpUsername;

	public string SmtpPassword;

	public string SmtpEmailAddress;

	public string SmtpEmailFromAddress;

	/// <summary>
	/// The three intervals are TimeSpan values, so each carries its own unit instead of leaving it
	/// to the field name.
	/// </summary>
	public TimeSpan HeartbeatInterval;

	public TimeSpan DeclareDeadInterval;

	public TimeSpan DefaultGracePeriod;

	public int NumReplicationWorkerThreads;

	public int NumDiskWorkerThreads;

	public ushort DiskTimeoutLimit;

	public ushort DiskTimeoutAlertLimit;

	public bool DisableChecksum;

	public ObjectStoreLogLevel LogLevel;

	public bool SingleNodeCluster;

	public bool MetroCluster;

	public bool RebalanceNode;

	public uint StorageBlockSize;

	public bool AllFlashCluster;

	public IPAddress SnmpServer;

	public ushort SnmpServerPort;

	public string SnmpCommunity;

	public byte[] AdministratorPassword;

	public string SyslogServer;

	public ushort SyslogPort;

	public SyslogType SyslogType;

	public string SyslogFacility;

	public byte[] ConsolePassword;
}
