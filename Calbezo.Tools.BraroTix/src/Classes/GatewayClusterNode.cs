/*
 * Keeps one gateway cluster's configuration and keeps the cluster's server list in step with it.
 * ParseConfigMessage takes a configuration message from the cluster and fills PublishedConfig from
 * it, using defaults for empty values. It then brings the shared server dictionary, the
 * storage-cluster list and the network list in line with the message, and assigns PublishedConfig
 * to CurrentConfig. CreateClusterConfig builds the next outgoing message from CurrentConfig with
 * the version raised by one, and IsConfigChanged compares CurrentConfig field by field against
 * PublishedConfig. The server dictionary and the Networks list are locked while they are read or
 * rebuilt, and the BringNodeOnline methods retry calls on the Cluster object that Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class GatewayClusterNode : BaseNode
    {
        /// <summary>
        /// The length is read once, when the class is first used, from the application property
        /// "ChartResolution". The cast unboxes, so the property must hold a boxed int. Every chart
        /// length below is read the same way and so has the same value.
        /// </summary>
        internal static readonly int ReadChartLength = (int)Application.Current.Properties["ChartResolution"];
        /// <summary>
        /// Chart positions are static and volatile: one value per chart kind is shared by every
        /// GatewayClusterNode, and a read sees the latest write from any thread.
        /// </summary>
        internal static volatile int ReadChartPos = 0;
        internal static readonly int WriteChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int WriteChartPos = 0;
        internal static readonly int CosReadChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int CosReadChartPos = 0;
        internal static readonly int CosWriteChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int CosWriteChartPos = 0;
        internal static readonly int IopsChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int IopsChartPos = 0;
        internal static readonly int AsyncOpsChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int AsyncOpsChartPos = 0;
        internal static readonly int AsyncThroughputChartLength = (int)Application.Current.Properties["ChartResolution"];
        internal static volatile int AsyncThroughputChartPos = 0;
        /// <summary>
        /// PublishedConfig holds what the cluster last sent. CurrentConfig is assigned from it at
        /// the end of each successful parse and is the source CreateClusterConfig builds from.
        /// IsConfigChanged reports a difference between the two.
        /// </summary>
        internal GatewayClusterConfig PublishedConfig;
        internal GatewayClusterConfig CurrentConfig;
        internal bool IgnoreCosClusterIdentifierConflict;

        /// <summary>
        /// Reads CurrentConfig rather than PublishedConfig. A null name becomes "", so CompareTo
        /// can call CompareTo on it without a null check.
        /// </summary>
        internal string Name
        {
            get { return CurrentConfig.Name ?? ""; }
        }

        private long myClusterIP;

        public string ClusterIPAddress
        {
            get
            {
                return new IPAddress(myClusterIP).ToString();
            }
        }

        internal long ClusterIP
        {
            get { return myClusterIP; }
        }

        /// <summary>
        /// Keyed by the IP value passed to AddServerNode. Because it is sorted, its Values come out
        /// in ascending key order, and that order sets the order of gateway names in
        /// CreateClusterConfig.
        /// </summary>
        private SortedDictionary<long, ServerNode> myServerNodeList;
        internal List<ObjectStoreClusterNode> ObjectStoreClusterNodeList;
        internal List<GatewayClusterNetwork> Networks;

        internal SortedDictionary<long, ServerNode> ServerNodeList
        {
            get { return myServerNodeList; }
        }

        internal GatewayCluster Cluster;

        /// <summary>
        /// Each chart array is allocated in the constructor with the matching static length and is
        /// not resized in this class.
        /// </summary>
        internal ulong[] ReadChart;        
        internal ulong[] WriteChart;
        internal ulong[] CosReadChart;
        internal ulong[] CosWriteChart;
        internal ulong[] IopsChart;
        internal ulong[] AsyncOpsChart;
        internal ulong[] AsyncThroughputChart;
        internal uint TotalCPU;

        internal ulong CacheTotalBlocks;
        internal ulong CacheUsedBlocks;
        internal ulong CacheDirtyBlocks;

        /// <summary>
        /// The constructor sets the version to -1, so this stays false until ParseConfigMessage has
        /// stored a version of 0 or more.
        /// </summary>
        internal bool IsConfigSet
        {
            get { return PublishedConfig.ConfigVersion > -1; }
        }

        /// <summary>
        /// The dictionary passed in is kept by reference, so additions and removals made here are
        /// seen by the caller. The locks taken here guard it only against code that locks the same
        /// object.
        /// </summary>
        internal GatewayClusterNode(long theClusterIP, SortedDictionary<long, ServerNode> theServerNodeList)
        {
            myClusterIP = theClusterIP;
            myServerNodeList = theServerNodeList;
            ObjectStoreClusterNodeList = new List<ObjectStoreClusterNode>();
            Networks = new List<GatewayClusterNetwork>();
            // A version of -1 marks both configurations as not yet received. IsConfigSet tests for
            // more than -1, IsConfigChanged for more than 0.
            PublishedConfig.ConfigVersion = -1;
            CurrentConfig.ConfigVersion = -1;
            // Before any configuration arrives, CurrentConfig has the virtual IP option on.
            CurrentConfig.VirtualIpEnable = true;

            Cluster = null;
            ReadChart = new ulong[ReadChartLength];            
            WriteChart = new ulong[WriteChartLength];
            CosReadChart = new ulong[CosReadChartLength];
            CosWriteChart = new ulong[CosWriteChartLength];
            IopsChart = new ulong[IopsChartLength];
            AsyncOpsChart = new ulong[AsyncOpsChartLength];
            AsyncThroughputChart = new ulong[AsyncThroughputChartLength];
        }

        /// <summary>
        /// Setting Cluster to null after disposing makes a second call do nothing. The
        /// BringNodeOnline methods call Cluster without a null check, so they need it to be set.
        /// </summary>
        internal void Dispose()
        {
            if (Cluster != null)
            {
                Cluster.Dispose();
                Cluster = null;
            }
        }

        /// <summary>
        /// Returns at once when the message version equals the stored one or when the parent is not
        /// a ClusterNode. Otherwise it fills the fields and updates the server dictionary,
        /// ObjectStoreClusterNodeList and Networks from the message. It ends by assigning
        /// PublishedConfig to CurrentConfig, which replaces whatever CurrentConfig held.
        /// </summary>
        internal void ParseConfigMessage(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig theClusterConfig)
        {
            try
            {  // should not be able to crash this parser
                // Only equality is tested, so a message with a lower version than the stored one
                // is still applied.
                if (PublishedConfig.ConfigVersion == theClusterConfig.ConfigVersion)
                    return;

                // can't do without access to cluster license
                ClusterNode parentCluster = ParentNode as ClusterNode;
                if (parentCluster == null)
                    return;

                // The version is stored before anything else. If a later step throws, the catch
                // below leaves this version in place, so a repeat of the same message returns at
                // the check above without the remaining steps running.
                PublishedConfig.ConfigVersion = theClusterConfig.ConfigVersion;
                PublishedConfig.InstallDate = theClusterConfig.ClusterInstallDate;
                PublishedConfig.HeartbeatInterval = theClusterConfig.HeartbeatInterval;
                PublishedConfig.DeclareDeadInterval = theClusterConfig.DeclareDeadInterval;
                PublishedConfig.SmtpServer = theClusterConfig.SmtpServer;
                // A zero port becomes the default: SmtpPort 0 is stored as 25. The same rule below
                // gives 162 for SNMP and 514 for syslog.
                PublishedConfig.SmtpPort = theClusterConfig.SmtpPort == 0 ? (short)25 : theClusterConfig.SmtpPort;
                PublishedConfig.SmtpUsername = theClusterConfig.SmtpUsername;
                PublishedConfig.SmtpPassword = theClusterConfig.SmtpPassword;
                PublishedConfig.EmailAddress = theClusterConfig.SmtpEmailAddress;
                PublishedConfig.FromEmailAddress = theClusterConfig.SmtpEmailFromAddress;
                // A missing SNMP server or IPAddress.Any is stored as "". CreateClusterConfig
                // turns "" back into null when it builds a message.
                PublishedConfig.SnmpServer = theClusterConfig.SnmpServer == null || theClusterConfig.SnmpServer.Equals((IPAddress.Any)) ? "" : theClusterConfig.SnmpServer.ToString();                
                PublishedConfig.SnmpPort = theClusterConfig.SnmpServerPort == 0 ? (ushort)162 : theClusterConfig.SnmpServerPort;
                PublishedConfig.SnmpCommunity = theClusterConfig.SnmpCommunity;
                PublishedConfig.SyslogMode = theClusterConfig.SyslogType;
                PublishedConfig.SyslogServer = theClusterConfig.SyslogServer == null || theClusterConfig.SyslogServer.Equals(IPAddress.Any) ? "" : theClusterConfig.SyslogServer;
                PublishedConfig.SyslogPort = theClusterConfig.SyslogPort == 0 ? (ushort)514 : theClusterConfig.SyslogPort;
                // A null or empty facility is stored as "*.*".
                PublishedConfig.SyslogFacility = String.IsNullOrEmpty(theClusterConfig.SyslogFacility) ? "*.*" : theClusterConfig.SyslogFacility;
                // Each flag bit becomes its own bool; CreateClusterConfig ORs the two back into
                // ClusterFlag.
                PublishedConfig.FilterIgmpAlerts = (theClusterConfig.ClusterFlag & ClusterFlags.IgnoreIGMPQuerierAlerts) == ClusterFlags.IgnoreIGMPQuerierAlerts;
                PublishedConfig.FilterSshAlerts = (theClusterConfig.ClusterFlag & ClusterFlags.IgnoreSSHAlerts) == ClusterFlags.IgnoreSSHAlerts;
                PublishedConfig.NumCacheReplicas = theClusterConfig.CacheReplicaCount;
                PublishedConfig.CacheWriteLimit = theClusterConfig.CacheWriteLimit;
                PublishedConfig.CacheAgeLimit = theClusterConfig.CacheBacklogLimit;
                PublishedConfig.NumQueueDepthPerThread = theClusterConfig.ProtocolQueueMaxDepth;
                PublishedConfig.NumProtocolThreads = theClusterConfig.NumProtocolThreads;
                PublishedConfig.NumWebThreads = theClusterConfig.NumWebThreads;
                PublishedConfig.NumFilesystemThreads = theClusterConfig.NumFilesystemThreads;
                PublishedConfig.NumCacheThreads = theClusterConfig.NumCacheThreads;
                PublishedConfig.VirtualIpEnable = theClusterConfig.EnableVirtualIP;
                PublishedConfig.GarpEnable = theClusterConfig.EnableGratuitousArp;
                PublishedConfig.MetroCacheReplicaEnable = theClusterConfig.MetroCacheReplica;
                PublishedConfig.CacheWriteInterval = theClusterConfig.CacheWriteInterval;
                PublishedConfig.Name = String.IsNullOrEmpty(theClusterConfig.Name) ? (ParentNode as ClusterNode).License.Name : theClusterConfig.Name;   // rest of code expects that this is not null, but this is just a backup as it should not be valid to have an unnamed cluster
                PublishedConfig.AntivirusEnable = theClusterConfig.AntivirusEnable;
                PublishedConfig.AntivirusConnection = theClusterConfig.AntivirusConnectionString;
                PublishedConfig.AntivirusProvider = theClusterConfig.AntivirusProvider;
                PublishedConfig.AntivirusSecurityLevel = theClusterConfig.AntivirusSecurityLevel;
                PublishedConfig.AntivirusTimeout = theClusterConfig.AntivirusTimeout;
                PublishedConfig.AntivirusTimeoutBackgroundScan = theClusterConfig.AntivirusTimeoutBackgroundScan;
                PublishedConfig.AdministratorPassword = theClusterConfig.AdministratorPassword;
                PublishedConfig.ConsolePassword = theClusterConfig.ConsolePassword;
                PublishedConfig.IsSingleNode = theClusterConfig.SingleNodeCluster;
                PublishedConfig.LogLevel = theClusterConfig.LogLevel;
                PublishedConfig.CosHostName = theClusterConfig.CosHostName;
                PublishedConfig.CosPort = theClusterConfig.CosPort;
                PublishedConfig.CosSecure = theClusterConfig.CosSecure;
                PublishedConfig.CosBucketName = theClusterConfig.CosBucketName;
                PublishedConfig.CosAccessKey = theClusterConfig.CosUserKey;
                PublishedConfig.CosSecretKey = theClusterConfig.CosSecretKey;
                PublishedConfig.CosClusterIdentifier = theClusterConfig.CosClusterIdentifier;
                PublishedConfig.CosStorageLimit = theClusterConfig.CosStorageLimit;
                PublishedConfig.StorageBlockSize = theClusterConfig.StorageBlockSize;
                // Update the published checksums
                lock (myServerNodeList)
                {
                    // First pass: each known server whose PrivateServerName is in neither the
                    // primary nor the secondary name array is marked for removal. Removal waits
                    // until after the loops because a SortedDictionary cannot be changed while its
                    // Values are being enumerated.
                    var nodesToRemove = new List<ServerNode>();
                    foreach (var serverNode in myServerNodeList.Values)
                    {
                        bool found = false;
                        for (int i = 0; i < theClusterConfig.PrimaryGatewayNames.Length; i++)
                        {
                            if (serverNode.PrivateServerName == theClusterConfig.PrimaryGatewayNames[i])
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            for (int i = 0; i < theClusterConfig.SecondaryGatewayNames.Length; i++)
                            {
                                if (serverNode.PrivateServerName == theClusterConfig.SecondaryGatewayNames[i])
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            nodesToRemove.Add(serverNode);
                        }
                    }

                    // Look for nodes which need adding to the list
                    var newPrimaryGatewayNames = new List<uint>();
                    // Second pass: known primaries get IsPrimary set on their GatewayNode, and
                    // unknown names are kept for adding. The secondary pass runs after this one,
                    // so a known name that appears in both arrays ends with IsPrimary false.
                    for (int i = 0; i < theClusterConfig.PrimaryGatewayNames.Length; i++)
                    {
                        bool found = false;
                        foreach (var serverNode in myServerNodeList.Values)
                        {
                            if (serverNode.PrivateServerName == theClusterConfig.PrimaryGatewayNames[i])
                            {
                                serverNode.GatewayNode.IsPrimary = true;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            newPrimaryGatewayNames.Add(theClusterConfig.PrimaryGatewayNames[i]);
                    }

                    var newSecondaryGatewayNames = new List<uint>();
                    for (int i = 0; i < theClusterConfig.SecondaryGatewayNames.Length; i++)
                    {
                        bool found = false;
                        foreach (var serverNode in myServerNodeList.Values)
                        {
                            if (serverNode.PrivateServerName == theClusterConfig.SecondaryGatewayNames[i])
                            {
                                serverNode.GatewayNode.IsPrimary = false;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            newSecondaryGatewayNames.Add(theClusterConfig.SecondaryGatewayNames[i]);
                    }

                    // Remove nodes which are no longer in the cluster config
                    foreach (var serverNode in nodesToRemove)
                    {
                        // Removal is keyed by the node's IPAddress. SortedDictionary.Remove
                        // ignores a key that is not present.
                        RemoveServerNode(serverNode.IPAddress);
                    }

                    // Add new primary nodes ...
                    for (int i = 0; i < newPrimaryGatewayNames.Count; i++)
                    {
                        // The name is turned into the IP value used as the dictionary key and
                        // looked up in the parent cluster. A node is built and added here only
                        // when the parent has none. A node the parent already knows is not added
                        // to this dictionary by this loop.
                        var ip = Common.GetLongIPAddressFromServerName(newPrimaryGatewayNames[i]);
                        var serverNode = parentCluster.FindPrivateServerNode(ip);
                        if (serverNode == null)
                        {
                            // new node being added to a cluster.
                            serverNode = StatusMonitor.FindGlobalPrivateServerNode(ip) ?? new ServerNode(ip, ip);

                            GatewayNode gatewayNode = new GatewayNode();
                            gatewayNode.IPAddress = ip;
                            gatewayNode.Name = new IPAddress(ip).ToString();
                            gatewayNode.ParentNode = serverNode;
                            gatewayNode.LastUpdateTime = DateTime.Now;
                            serverNode.GatewayNode = gatewayNode;

                            ObjectStoreNode objectStoreNode = new ObjectStoreNode();
                            objectStoreNode.IPAddress = ip;
                            objectStoreNode.Name = new IPAddress(ip).ToString();
                            objectStoreNode.ParentNode = serverNode;
                            serverNode.ObjectStoreNode = objectStoreNode;

                            serverNode.ParentNode = parentCluster;
                            serverNode.GatewayNode.IsPrimary = true;
                            // SortedDictionary.Add throws when the key already exists. That
                            // exception reaches the outer catch, which skips the remaining steps,
                            // including the assignment to CurrentConfig.
                            AddServerNode(ip, serverNode);
                        }
                    }

                    // Add new secondary nodes ...
                    for (int i = 0; i < newSecondaryGatewayNames.Count; i++)
                    {
                        // Same steps as the primary loop, except that the new gateway is marked
                        // secondary.
                        var ip = Common.GetLongIPAddressFromServerName(newSecondaryGatewayNames[i]);
                        var serverNode = parentCluster.FindPrivateServerNode(ip);
                        if (serverNode == null)
                        {
                            // new node being added to a cluster.
                            serverNode = StatusMonitor.FindGlobalPrivateServerNode(ip) ?? new ServerNode(ip, ip);

                            GatewayNode gatewayNode = new GatewayNode();
                            gatewayNode.IPAddress = ip;
                            gatewayNode.Name = new IPAddress(ip).ToString();
                            gatewayNode.ParentNode = serverNode;
                            gatewayNode.LastUpdateTime = DateTime.Now;
                            serverNode.GatewayNode = gatewayNode;

                            ObjectStoreNode objectStoreNode = new ObjectStoreNode();
                            objectStoreNode.IPAddress = ip;
                            objectStoreNode.Name = new IPAddress(ip).ToString();
                            objectStoreNode.ParentNode = serverNode;
                            serverNode.ObjectStoreNode = objectStoreNode;

                            serverNode.ParentNode = parentCluster;
                            serverNode.GatewayNode.IsPrimary = false;

                            AddServerNode(ip, serverNode);
                        }
                    }

                    // The checksum is the plain sum of the IP values of primary servers, so it
                    // does not depend on order: two primaries with values 100 and 200 give 300.
                    long primaryChecksum = 0;
                    foreach (var serverNode in myServerNodeList.Values)
                    {
                        // This tests ServerNode.IsPrimary, while the passes above set IsPrimary on
                        // each node's GatewayNode.
                        if (serverNode.IsPrimary)
                        {
                            primaryChecksum += serverNode.IPAddress;
                        }
                    }

                    PublishedConfig.ChecksumPrimaryNodes = primaryChecksum;
                }

                // Counted after the dictionary has been updated. IsConfigChanged compares this
                // number with the live count.
                PublishedConfig.NumGatewayNodes = myServerNodeList.Count;

                // The list is rebuilt from scratch. A found cluster contributes its existing
                // ObjectStoreClusterNode, or a new one when it has none. A name whose cluster is
                // not found is traced and left out.
                ObjectStoreClusterNodeList.Clear();
                for (int i = 0; i < theClusterConfig.StorageClusterNames.Length; i++)
                {
                    UInt32 serverName = theClusterConfig.StorageClusterNames[i];
                    // Each name is byte-swapped from network to host order before the lookup: on a
                    // little-endian host 0x0A000001 becomes 0x0100000A.
                    ClusterNode clusterNode = StatusMonitor.FindClusterNode((UInt32)IPAddress.NetworkToHostOrder((Int32)serverName));
                    if (clusterNode != null)
                    {
                        if (clusterNode.ObjectStoreClusterNode != null)
                            ObjectStoreClusterNodeList.Add(clusterNode.ObjectStoreClusterNode);
                        else
                            ObjectStoreClusterNodeList.Add(new ObjectStoreClusterNode((uint)IPAddress.NetworkToHostOrder((Int32)serverName), null));
                    }
                    else
                    {
                        Trace.WriteLine("[GatewayClusterNode::ParseConfigMessage] Failed to find ObjectStoreClusterNode");
                    }
                }

                // extract cluster configuration for IP:s
                lock (Networks)
                {
                    // The message's networks replace the list entirely, under the same lock
                    // CreateClusterConfig takes to read it.
                    Networks.Clear();
                    for (int i = 0; i < theClusterConfig.Networks.Length; i++)
                    {
                        Networks.Add(theClusterConfig.Networks[i]);
                    }
                }

                // copy stuff from cluster license manually
                parentCluster.License.InstallDate = PublishedConfig.InstallDate;

                // Done last, so CurrentConfig takes the new values only when every earlier step
                // succeeded.
                CurrentConfig = PublishedConfig;
            }
            catch (Exception exception)
            {
                // Every exception is logged and swallowed, so the caller gets no sign that the
                // parse stopped part way.
                Trace.WriteLine("[GatewayClusterNode::ParseConfigMessage] Unhandled Cluster Configuration Error: " + exception);
            }
        }

        /// <summary>
        /// Returns null when the parent is not a ClusterNode. Otherwise it builds a new message
        /// from CurrentConfig. Install date, expiry date and storage limit come from
        /// PublishedConfig and the license instead of CurrentConfig.
        /// </summary>
        internal TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig CreateClusterConfig()
        {            
            ClusterNode parentCluster = ParentNode as ClusterNode;
            if (parentCluster == null)
                return null;

            TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig clusterConfig = new TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig();
            // One above the current version: -1 before any parse gives 0, and 7 gives 8.
            clusterConfig.ConfigVersion = (short)(CurrentConfig.ConfigVersion + 1);
            clusterConfig.Name = CurrentConfig.Name;
            clusterConfig.ClusterAddress = new IPAddress(myClusterIP);
            clusterConfig.HeartbeatInterval = CurrentConfig.HeartbeatInterval;
            clusterConfig.DeclareDeadInterval = CurrentConfig.DeclareDeadInterval;
            clusterConfig.SmtpServer = CurrentConfig.SmtpServer;
            clusterConfig.SmtpPort = CurrentConfig.SmtpPort;
            clusterConfig.SmtpUsername = CurrentConfig.SmtpUsername;
            clusterConfig.SmtpPassword = CurrentConfig.SmtpPassword;
            clusterConfig.SmtpEmailAddress = CurrentConfig.EmailAddress;
            clusterConfig.SmtpEmailFromAddress = CurrentConfig.FromEmailAddress;
            // A blank SNMP server is sent as null. Any other text goes through IPAddress.Parse,
            // which throws FormatException on text that is not an address, and nothing in this
            // method catches it.
            clusterConfig.SnmpServer = String.IsNullOrWhiteSpace(CurrentConfig.SnmpServer) ? (null) : (IPAddress.Parse(CurrentConfig.SnmpServer));
            clusterConfig.SnmpServerPort = CurrentConfig.SnmpPort;
            clusterConfig.SnmpCommunity = CurrentConfig.SnmpCommunity;
            clusterConfig.SyslogType = CurrentConfig.SyslogMode;
            clusterConfig.SyslogServer = CurrentConfig.SyslogServer;
            clusterConfig.SyslogPort = CurrentConfig.SyslogPort;
            clusterConfig.SyslogFacility = CurrentConfig.SyslogFacility;
            // The reverse of the parse: each true filter adds its flag bit, and with both false
            // the value is ClusterFlags.None.
            clusterConfig.ClusterFlag = (CurrentConfig.FilterIgmpAlerts ? ClusterFlags.IgnoreIGMPQuerierAlerts : ClusterFlags.None) |
                                        (CurrentConfig.FilterSshAlerts ? ClusterFlags.IgnoreSSHAlerts : ClusterFlags.None);
            clusterConfig.CacheReplicaCount = CurrentConfig.NumCacheReplicas;            
            clusterConfig.EnableVirtualIP = CurrentConfig.VirtualIpEnable;
            clusterConfig.EnableGratuitousArp = CurrentConfig.GarpEnable;
            clusterConfig.MetroCacheReplica = CurrentConfig.MetroCacheReplicaEnable;
            clusterConfig.CacheWriteInterval = CurrentConfig.CacheWriteInterval;
            clusterConfig.CacheWriteLimit = CurrentConfig.CacheWriteLimit;
            clusterConfig.CacheBacklogLimit = CurrentConfig.CacheAgeLimit;
            // Always sent as false, whatever the received configuration held.
            clusterConfig.CacheEnableTransferOwnership = false;
            clusterConfig.ProtocolQueueMaxDepth = CurrentConfig.NumQueueDepthPerThread;
            clusterConfig.NumProtocolThreads = CurrentConfig.NumProtocolThreads;
            clusterConfig.NumWebThreads = CurrentConfig.NumWebThreads;
            clusterConfig.NumFilesystemThreads = CurrentConfig.NumFilesystemThreads;
            clusterConfig.NumCacheThreads = CurrentConfig.NumCacheThreads;
            // An install date that was never set (DateTime.MinValue) is replaced by the current
            // local time.
            clusterConfig.ClusterInstallDate = PublishedConfig.InstallDate.Equals(DateTime.MinValue) ? DateTime.Now : PublishedConfig.InstallDate;
            clusterConfig.ClusterExpireDate = parentCluster.License.ExpiresOn;
            clusterConfig.LogLevel = CurrentConfig.LogLevel;
            clusterConfig.CosHostName = CurrentConfig.CosHostName;
            clusterConfig.CosPort = CurrentConfig.CosPort;
            clusterConfig.CosSecure = CurrentConfig.CosSecure;
            clusterConfig.CosBucketName = CurrentConfig.CosBucketName;
            clusterConfig.CosUserKey = CurrentConfig.CosAccessKey;
            clusterConfig.CosSecretKey = CurrentConfig.CosSecretKey;
            // An empty identifier is replaced with a new GUID in the message only. CurrentConfig
            // keeps Guid.Empty, so each call makes a different identifier until a parsed
            // configuration carries one.
            clusterConfig.CosClusterIdentifier = CurrentConfig.CosClusterIdentifier == Guid.Empty ? Guid.NewGuid() : CurrentConfig.CosClusterIdentifier;
            // CurrentConfig.CosStorageLimit is not used here. A license limit of 2 gives 2 × 2^40
            // = 2,199,023,255,552.
            clusterConfig.CosStorageLimit = (ulong)parentCluster.License.StorageLimit * (1UL << 40); // is in TB (1024^4) so multiply by 1024^4
            clusterConfig.StorageBlockSize = CurrentConfig.StorageBlockSize;

            // Create lists with gateways and sort into primary/secondary groups
            // Both passes run under the lock ParseConfigMessage takes, so they see the same servers.
            lock (myServerNodeList)
            {
                // The first pass sizes the two arrays by counting primaries and secondaries; the
                // second pass fills them in key order.
                int pNodesCount = 0;
                int sNodesCount = 0;

                foreach (ServerNode node in myServerNodeList.Values)
                {
                    if (node.IsPrimary)
                        pNodesCount++;
                    else
                        sNodesCount++;
                }

                clusterConfig.PrimaryGatewayNames = new uint[pNodesCount];
                clusterConfig.SecondaryGatewayNames = new uint[sNodesCount];

                int gatewayNamesIndex = 0;
                int secondaryNamesIndex = 0;


                // A node with PrivateServerName 0 is counted in the first pass but skipped here,
                // so its array keeps a trailing 0. Three primaries, one of them with name 0, give
                // an array of length 3 ending in 0.
                for (int i = 0; i < myServerNodeList.Count; i++)
                {
                    ServerNode node = myServerNodeList.Values.ElementAt(i);

                    if (node.PrivateServerName == 0) 
                    {
                        // Clusters connected to a java cluster will not get the PrivateServerName updated (will re-name the gateway and make the next config push fail) unless this is removed
                        // the Config will be updated the next time the cluster gateway are connected
                        Trace.WriteLine("Node " + node.Address + " in gateway cluster has PrivateServerName 0");
                    }
                    else if (node.IsPrimary)
                        clusterConfig.PrimaryGatewayNames[gatewayNamesIndex++] = node.PrivateServerName;
                    else
                        clusterConfig.SecondaryGatewayNames[secondaryNamesIndex++] = node.PrivateServerName;                
                }
            }

            // Storage clusters are sent as server names built from each ObjectStoreClusterNode's
            // ClusterIP, in list order. This list is read without a lock.
            clusterConfig.StorageClusterNames = new uint[ObjectStoreClusterNodeList.Count];
            for (int i = 0; i < ObjectStoreClusterNodeList.Count; i++)
            {
                clusterConfig.StorageClusterNames[i] = Common.GetServerName(ObjectStoreClusterNodeList[i].ClusterIP);
            }

            lock (Networks)
            {
                // At most 200 networks are sent: with 250 in the list, only the first 200 go into
                // the message.
                int n = Math.Min(200, Networks.Count);
                clusterConfig.Networks = new GatewayClusterNetwork[n];
                for (int i = 0; i < n; i++)
                {
                    clusterConfig.Networks[i] = Networks[i];
                }
            }

            clusterConfig.AdministratorPassword = CurrentConfig.AdministratorPassword;
            clusterConfig.ConsolePassword = CurrentConfig.ConsolePassword;
            clusterConfig.AntivirusEnable = CurrentConfig.AntivirusEnable;
            clusterConfig.AntivirusConnectionString = CurrentConfig.AntivirusConnection;
            clusterConfig.AntivirusProvider = CurrentConfig.AntivirusProvider;            
            clusterConfig.AntivirusTimeout = CurrentConfig.AntivirusTimeout;
            clusterConfig.AntivirusTimeoutBackgroundScan = CurrentConfig.AntivirusTimeoutBackgroundScan;
            clusterConfig.AntivirusSecurityLevel = CurrentConfig.AntivirusSecurityLevel;

            return clusterConfig;
        }        

        /// <summary>
        /// Reports whether CurrentConfig differs from what the cluster last published. Returns
        /// false unless a configuration with a version above 0 has been parsed, so version 0 counts
        /// as not received here even though IsConfigSet treats it as set.
        /// </summary>
        internal bool IsConfigChanged()
        {
            if (PublishedConfig.ConfigVersion > 0) // only check if the config has been received
            {
                // An empty dictionary returns false before any field is compared.
                if (myServerNodeList.Count == 0) // if there are no nodes in the cluster, then just mask it as an error
                    return false;

                // Compares the count stored at the last parse with the live dictionary, so servers
                // added or removed since then count as a change.
                if (!PublishedConfig.NumGatewayNodes.Equals(myServerNodeList.Count))
                    return true;

                if (!PublishedConfig.HeartbeatInterval.Equals(CurrentConfig.HeartbeatInterval))
                    return true;

                if (!PublishedConfig.DeclareDeadInterval.Equals(CurrentConfig.DeclareDeadInterval))
                    return true;

                if (!PublishedConfig.CacheWriteInterval.Equals(CurrentConfig.CacheWriteInterval))
                    return true;
                
                // String fields are compared by calling Equals on the published value, so that
                // value must not be null when this runs. Checking stops at the first difference.
                if (!PublishedConfig.SmtpServer.Equals(CurrentConfig.SmtpServer))
                    return true;

                if (!PublishedConfig.SmtpPort.Equals(CurrentConfig.SmtpPort))
                    return true;

                if (!PublishedConfig.SmtpUsername.Equals(CurrentConfig.SmtpUsername))
                    return true;

                if (!PublishedConfig.SmtpPassword.Equals(CurrentConfig.SmtpPassword))
                    return true;

                if (!PublishedConfig.EmailAddress.Equals(CurrentConfig.EmailAddress))
                    return true;

                if (!PublishedConfig.FromEmailAddress.Equals(CurrentConfig.FromEmailAddress))
                    return true;

                if (!PublishedConfig.SnmpServer.Equals(CurrentConfig.SnmpServer))
                    return true;

                if (!PublishedConfig.SnmpPort.Equals(CurrentConfig.SnmpPort))
                    return true;

                if (!PublishedConfig.SnmpCommunity.Equals(CurrentConfig.SnmpCommunity))
                    return true;

                if (!PublishedConfig.SyslogMode.Equals(CurrentConfig.SyslogMode))
                    return true;

                if (!PublishedConfig.SyslogServer.Equals(CurrentConfig.SyslogServer))
                    return true;

                if (!PublishedConfig.SyslogPort.Equals(CurrentConfig.SyslogPort))
                    return true;

                if (!PublishedConfig.SyslogFacility.Equals(CurrentConfig.SyslogFacility))
                    return true;

                if (!PublishedConfig.FilterIgmpAlerts.Equals(CurrentConfig.FilterIgmpAlerts))
                    return true;

                if (!PublishedConfig.FilterSshAlerts.Equals(CurrentConfig.FilterSshAlerts))
                    return true;

                if (!PublishedConfig.NumCacheReplicas.Equals(CurrentConfig.NumCacheReplicas))
                    return true;

                if (!PublishedConfig.CacheWriteLimit.Equals(CurrentConfig.CacheWriteLimit))
                    return true;

                if (!PublishedConfig.CacheAgeLimit.Equals(CurrentConfig.CacheAgeLimit))
                    return true;

                if (!PublishedConfig.NumQueueDepthPerThread.Equals(CurrentConfig.NumQueueDepthPerThread))
                    return true;

                if (!PublishedConfig.NumProtocolThreads.Equals(CurrentConfig.NumProtocolThreads))
                    return true;

                if (!PublishedConfig.NumWebThreads.Equals(CurrentConfig.NumWebThreads))
                    return true;

                if (!PublishedConfig.NumFilesystemThreads.Equals(CurrentConfig.NumFilesystemThreads))
                    return true;

                if (!PublishedConfig.NumCacheThreads.Equals(CurrentConfig.NumCacheThreads))
                    return true;

                if (!PublishedConfig.VirtualIpEnable.Equals(CurrentConfig.VirtualIpEnable))
                    return true;

                if (!PublishedConfig.GarpEnable.Equals(CurrentConfig.GarpEnable))
                    return true;

                if (!PublishedConfig.MetroCacheReplicaEnable.Equals(CurrentConfig.MetroCacheReplicaEnable))
                    return true;

                // The primary checksum is only compared, never recomputed, here, so it reflects
                // the servers as of the last parse.
                if (!PublishedConfig.ChecksumPrimaryNodes.Equals(CurrentConfig.ChecksumPrimaryNodes))
                    return true;

                if (!PublishedConfig.AntivirusEnable.Equals(CurrentConfig.AntivirusEnable))
                    return true;

                if (!PublishedConfig.AntivirusConnection.Equals(CurrentConfig.AntivirusConnection))
                    return true;

                if (!PublishedConfig.AntivirusProvider.Equals(CurrentConfig.AntivirusProvider))
                    return true;

                if (!PublishedConfig.AntivirusSecurityLevel.Equals(CurrentConfig.AntivirusSecurityLevel))
                    return true;

                if (!PublishedConfig.AntivirusTimeout.Equals(CurrentConfig.AntivirusTimeout))
                    return true;

                if (!PublishedConfig.AntivirusTimeoutBackgroundScan.Equals(CurrentConfig.AntivirusTimeoutBackgroundScan))
                    return true;

                if (!PublishedConfig.LogLevel.Equals(CurrentConfig.LogLevel))
                    return true;

                if (!PublishedConfig.CosHostName.Equals(CurrentConfig.CosHostName))
                    return true;

                if (!PublishedConfig.CosPort.Equals(CurrentConfig.CosPort))
                    return true;

                if (!PublishedConfig.CosSecure.Equals(CurrentConfig.CosSecure))
                    return true;

                if (!PublishedConfig.CosBucketName.Equals(CurrentConfig.CosBucketName))
                    return true;

                if (!PublishedConfig.CosAccessKey.Equals(CurrentConfig.CosAccessKey))
                    return true;

                if (!PublishedConfig.CosSecretKey.Equals(CurrentConfig.CosSecretKey))
                    return true;

                if (!PublishedConfig.CosClusterIdentifier.Equals(CurrentConfig.CosClusterIdentifier))
                    return true;

                if (!PublishedConfig.CosStorageLimit.Equals(CurrentConfig.CosStorageLimit))
                    return true;

                if (!PublishedConfig.StorageBlockSize.Equals(CurrentConfig.StorageBlockSize))
                    return true;
            }
            // Reached when all compared fields match, or when no configuration has been received.
            // Name, AdministratorPassword, ConsolePassword and IsSingleNode are not compared, so a
            // difference only in those returns false.
            return false;
        }

        /// <summary>
        /// Tries TakeNodeOnlineBegin up to 5 times. None or ReadOnly is returned at once. Any other
        /// result is logged, UI events are processed and the thread sleeps 50 ms before the next
        /// try. After the fifth failure the last error is returned, with theCookie as that call set
        /// it.
        /// </summary>
        internal ManagementErrorCode BringNodeOnlineBegin(UInt32 theServerName, out UInt64 theCookie)
        {
            ManagementErrorCode error = ManagementErrorCode.None;
            theCookie = 0;

            for (int n = 0; n < 5; n++)
            {
                error = Cluster.TakeNodeOnlineBegin(theServerName, out theCookie);
                if (error == ManagementErrorCode.None || error == ManagementErrorCode.ReadOnly)
                    return error;

                Trace.WriteLine("[BringNodeOnlineBegin] - Gateway " + Name + " | Failed: " + error + " (retry " + n + ")");

                Common.DoEvents();
                Thread.Sleep(50);
            }

            return error;
        }

        /// <summary>
        /// Calls TakeNodeOnlineEnd up to 10 times with the given cookie and timeout. It returns on
        /// the first None or ReadOnly and otherwise returns the last error after the tenth attempt.
        /// </summary>
        internal ManagementErrorCode BringNodeOnlineEnd(UInt32 theServerName, UInt64 theCookie, UInt32 theTimeoutMilliseconds)
        {
            ManagementErrorCode error = ManagementErrorCode.None;

            for (int n = 0; n < 10; n++)
            {
                error = Cluster.TakeNodeOnlineEnd(theCookie, theTimeoutMilliseconds);
                // ReadOnly (the cluster is receiving volume data) is final, like None. It
                // goes back to the caller and is not retried.
                if (error == ManagementErrorCode.None || error == ManagementErrorCode.ReadOnly)
                {
                    Trace.WriteLine("[BringNodeOnlineEnd] - Gateway " + Name + " | OK: " + error + " (retry " + n + ")");
                    return error;
                }

                // After a timeout it waits 2000 ms and starts the operation again. The new cookie
                // goes into theCookie, a by-value parameter, so later End calls in this loop use
                // it but the caller's cookie is not updated. With the 50 ms sleep, each timed-out
                // attempt adds at least 2050 ms, so ten timeouts add at least 20.5 seconds of
                // sleeping.
                if (error == ManagementErrorCode.Timeout)
                {
                    // in this case, it has probably crashed, so we should retry a couple of times
                    Common.Sleep(2000);
                    // This Begin result is only logged; after the last attempt the method returns
                    // the Timeout from the End call.
                    ManagementErrorCode beginError = Cluster.TakeNodeOnlineBegin(theServerName, out theCookie);
                    Trace.WriteLine("[BringNodeOnlineEnd] - Gateway " + Name + " | Retry: " + beginError + " (retry " + n + ")");
                    // no "break" or "return" - let for-loop  spin once more, even if the BringNodeOnlineBegin failed
                }
                else
                {
                    Trace.WriteLine("[BringNodeOnlineEnd] - Gateway " + Name + " | Failed: " + error + " (retry " + n + ")");
                }

                Common.DoEvents();
                Thread.Sleep(50);
            }

            return error;
        }

        /// <summary>
        /// The caller in this class holds the lock on the dictionary. Add throws ArgumentException
        /// when the key is already present.
        /// </summary>
        private void AddServerNode(long theIPAddress, ServerNode theServerNode)
        {
            myServerNodeList.Add(theIPAddress, theServerNode);
        }

        /// <summary>
        /// The caller in this class holds the lock on the dictionary; a missing key is ignored.
        /// </summary>
        private void RemoveServerNode(long theIPAddress)
        {
            myServerNodeList.Remove(theIPAddress);
        }

        /// <summary>
        /// Orders gateways by ServerName. The signature fits Comparison&lt;GatewayNode&gt;, as used
        /// by List.Sort.
        /// </summary>
        internal static int CompareIP(GatewayNode theGatewayNode1, GatewayNode theGatewayNode2)
        {
            return theGatewayNode1.ServerName.CompareTo(theGatewayNode2.ServerName);
        }

        /// <summary>
        /// Orders clusters by Name, which is "" when no name is set. An argument that is not a
        /// GatewayClusterNode becomes null through as, and reading its Name then throws
        /// NullReferenceException.
        /// </summary>
        public override int CompareTo(object theObject)
        {
            GatewayClusterNode gatewayClusterNode = theObject as GatewayClusterNode;
            return Name.CompareTo(gatewayClusterNode.Name);
        }
    }
}
