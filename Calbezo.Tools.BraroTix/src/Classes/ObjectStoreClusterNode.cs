/*
 * Holds this tool's view of one object-store cluster: its address, the server nodes in it, and two
 * copies of its configuration. ParseConfigMessage copies a received configuration into
 * PublishedConfig and brings the shared server list in line with the primary and secondary names
 * in it. It then copies the result into CurrentConfig. The flag setters change CurrentConfig,
 * IsConfigChanged compares the two copies, and CreateClusterConfig builds the next outgoing
 * message from CurrentConfig with its version raised by one. The server list is locked while it is
 * walked or changed, and the bring-online retries go through Cluster, which Dispose releases.
 */
using System;
using System.Net;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;

using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class ObjectStoreClusterNode : BaseNode
    {
        // =============================================================================
        #region Fields

        internal readonly static int SopsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
        /// <summary>
        /// These positions are static, so every cluster node shares one value of each; volatile
        /// lets a read on any thread see the latest write without a lock.
        /// </summary>
        internal volatile static int SopsChartPos = 0;

        /// <summary>
        /// Both lengths are read once, when the type is first used, from the application property
        /// ChartResolution. The unboxing cast fails if that property is missing or not an int, and
        /// the type then can't be initialized. They set the length of each node's IopsChart and
        /// RopsChart.
        /// </summary>
        internal readonly static int RopsChartLength = (int)System.Windows.Application.Current.Properties["ChartResolution"];
        internal volatile static int RopsChartPos = 0;

        /// <summary>
        /// PublishedConfig holds what the cluster last reported and CurrentConfig holds pending
        /// edits. The constructor writes their fields without creating them, so they are value
        /// types, and the assignment at the end of ParseConfigMessage copies every field.
        /// </summary>
        internal ObjectStoreClusterConfig PublishedConfig;
        internal ObjectStoreClusterConfig CurrentConfig;

        /// <summary>
        /// Stored in the form IPAddress(long) takes, with the first octet in the low byte.
        /// </summary>
        private long myClusterIP;
        /// <summary>
        /// Keyed by the server's IP as a long. The constructor keeps the caller's dictionary, so
        /// changes made here are visible to the caller, and the methods below lock on it.
        /// </summary>
        private SortedDictionary<long, ServerNode> myServerNodeList;

        internal ulong[] IopsChart;
        internal ulong[] RopsChart;

        internal uint TotalCPU;
        /// <summary>
        /// Stays 0 until UpdateEffectiveResilienceLevel runs. It can be negative, which the
        /// property clamps.
        /// </summary>
        private int myEffectiveResilienceLevel;

        /// <summary>
        /// Null until it is assigned from outside this class. BringNodeOnlineBegin and
        /// BringNodeOnlineEnd call it without a null check.
        /// </summary>
        internal StorageCluster Cluster;

        #endregion

        // =============================================================================
        #region Properties

        public string Name
        {
            get
            {
                // An empty cluster name falls back to the license name of the parent ClusterNode.
                var theName = CurrentConfig.Name;
                return (!string.IsNullOrEmpty(theName)) ? theName : (ParentNode as ClusterNode).License.Name;
            }
        }

        private string myClusterAddress;
        public string ClusterIPAddress
        {
            get
            {
                if (string.IsNullOrEmpty(myClusterAddress))
                {
                    myClusterAddress = new IPAddress(myClusterIP).ToString();
                }
                return myClusterAddress;
            }
        }

        internal long ClusterIP
        {
            get { return myClusterIP; }
        }

        internal bool UseLocation
        {
            get
            {
                // The getter reads the published flags while the setter edits CurrentConfig, so a
                // value set here is read back only after it is published and parsed again.
                return ((PublishedConfig.Flags & ClusterConfigFlags.UseLocation) ==
                    ClusterConfigFlags.UseLocation);
            }
            set
            {
                if (value)
                {
                    CurrentConfig.Flags |= ClusterConfigFlags.UseLocation;
                }
                else
                {
                    CurrentConfig.Flags &= ~ClusterConfigFlags.UseLocation;
                }
            }
        }

        internal bool UseRackLabelAlpha
        {
            get
            {
                // Same split as UseLocation: read from the published flags, written to the pending
                // ones.
                return ((PublishedConfig.Flags & ClusterConfigFlags.LatitudeAlphanumeric) ==
                    ClusterConfigFlags.LatitudeAlphanumeric);
            }
            set
            {
                if (value)
                {
                    CurrentConfig.Flags |= ClusterConfigFlags.LatitudeAlphanumeric;
                }
                else
                {
                    CurrentConfig.Flags &= ~ClusterConfigFlags.LatitudeAlphanumeric;
                }
            }
        }

        internal bool UseRowLabelAlpha
        {
            get
            {
                // Same split again, for the longitude flag.
                return ((PublishedConfig.Flags & ClusterConfigFlags.LongitudeAlphanumeric) ==
                    ClusterConfigFlags.LongitudeAlphanumeric);
            }
            set
            {
                if (value)
                {
                    CurrentConfig.Flags |= ClusterConfigFlags.LongitudeAlphanumeric;
                }
                else
                {
                    CurrentConfig.Flags &= ~ClusterConfigFlags.LongitudeAlphanumeric;
                }
            }
        }

        #endregion

        // =============================================================================
        #region Methods

        internal SortedDictionary<long, ServerNode> ServerNodeList
        {
            get { return myServerNodeList; }
        }

        internal bool IsConfigSet
        {
            // The constructor sets the version to -1, so this turns true once ParseConfigMessage
            // has stored a version of 0 or more.
            get { return (PublishedConfig.ConfigVersion > -1); }
        }

        internal int EffectiveResilienceLevel
        {
            get
            {
                // A negative level, for example when too few copies of some prefix are online, is
                // reported as 0.
                if (myEffectiveResilienceLevel >= 0)
                {
                    return myEffectiveResilienceLevel;
                }
                return 0;
            }
        }

        internal ObjectStoreClusterNode(long theClusterIP, SortedDictionary<long, ServerNode> theServerNodeList)
        {
            myClusterIP = theClusterIP;
            // The dictionary is kept by reference, not copied.
            myServerNodeList = theServerNodeList;

            // -1 marks "no configuration yet". In that state IsConfigSet and IsConfigChanged both
            // return false, and CreateClusterConfig would send version 0.
            PublishedConfig.ConfigVersion = -1;
            CurrentConfig.ConfigVersion = -1;

            IopsChart = new ulong[ObjectStoreClusterNode.SopsChartLength];
            RopsChart = new ulong[ObjectStoreClusterNode.RopsChartLength];

            Cluster = null;
        }

        internal void Dispose()
        {
            // Clearing the reference after Dispose makes a second call do nothing.
            if (Cluster != null)
            {
                Cluster.Dispose();
                Cluster = null;
            }
        }

        internal void ParseConfigMessage(TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig theClusterConfig)
        {
            try
            {
                // A message with the version already stored is ignored. For example, if version 5
                // is published, a resent version 5 changes nothing.
                if (PublishedConfig.ConfigVersion == theClusterConfig.ClusterConfigVersion)
                {
                    return;
                }
                ClusterNode theParentNode = ParentNode as ClusterNode;
                // This check runs before any field is written, so a node without a ClusterNode
                // parent keeps its old configuration.
                if (theParentNode == null)
                {
                    return;
                }

                PublishedConfig.ConfigVersion = theClusterConfig.ClusterConfigVersion;
                PublishedConfig.InstallDate = theClusterConfig.ClusterInstallDate;
                PublishedConfig.DeclareDeadInterval = theClusterConfig.DeclareDeadInterval;
                PublishedConfig.HeartbeatInterval = theClusterConfig.HeartbeatInterval;
                PublishedConfig.DelaySelfHealing = theClusterConfig.DefaultGracePeriod;
                PublishedConfig.NumReplicationWorkerThreads = theClusterConfig.NumReplicationWorkerThreads;
                PublishedConfig.NumDiskWorkerThreads = theClusterConfig.NumDiskWorkerThreads;
                PublishedConfig.Flags = theClusterConfig.Flags;
                PublishedConfig.AllowAutoBalance = theClusterConfig.RebalanceNode;
                PublishedConfig.IsMetro = theClusterConfig.MetroCluster;
                PublishedConfig.IsSingleNode = theClusterConfig.SingleNodeCluster;
                PublishedConfig.ClusterResilienceLimit = theClusterConfig.ClusterResilienceLimit;
                PublishedConfig.DiskTimeoutLimit = theClusterConfig.DiskTimeoutLimit;
                PublishedConfig.DiskTimeoutAlertLimit = theClusterConfig.DiskTimeoutAlertLimit;
                PublishedConfig.ServerIPBase = (ushort)theClusterConfig.NetworkSubnet;
                PublishedConfig.SmtpServer = theClusterConfig.SmtpServer;
                // A port of 0 means unset and becomes the standard port: 25 for SMTP here, 162 for
                // SNMP traps and 514 for syslog below.
                PublishedConfig.SmtpPort = ((theClusterConfig.SmtpPort == 0) ? (short)25 : theClusterConfig.SmtpPort);
                PublishedConfig.SmtpUsername = theClusterConfig.SmtpUsername;
                PublishedConfig.SmtpPassword = theClusterConfig.SmtpPassword;
                PublishedConfig.EmailAddress = theClusterConfig.SmtpEmailAddress;
                PublishedConfig.FromEmailAddress = theClusterConfig.SmtpEmailFromAddress;
                // A missing SNMP server or IPAddress.Any is stored as an empty string.
                // CreateClusterConfig turns that back into null.
                PublishedConfig.SnmpServer = (theClusterConfig.SnmpServer == null || theClusterConfig.SnmpServer.Equals(IPAddress.Any)) ? "" : theClusterConfig.SnmpServer.ToString();
                PublishedConfig.SnmpPort = theClusterConfig.SnmpServerPort == 0 ? (ushort)162 : theClusterConfig.SnmpServerPort;
                PublishedConfig.SnmpCommunity = theClusterConfig.SnmpCommunity;
                PublishedConfig.SyslogMode = theClusterConfig.SyslogType;
                PublishedConfig.SyslogServer = (theClusterConfig.SyslogServer == null || theClusterConfig.SyslogServer.Equals(IPAddress.Any)) ? "" : theClusterConfig.SyslogServer;
                PublishedConfig.SyslogPort = (theClusterConfig.SyslogPort == 0) ? (ushort)514 : theClusterConfig.SyslogPort;
                // An empty facility defaults to "*.*".
                PublishedConfig.SyslogFacility = string.IsNullOrEmpty(theClusterConfig.SyslogFacility) ? "*.*" : theClusterConfig.SyslogFacility;
                // Two bits of ClusterFlag become separate booleans. CreateClusterConfig packs them
                // back the same way.
                PublishedConfig.FilterIgmpAlerts = ((theClusterConfig.ClusterFlag & ClusterFlags.IgnoreIGMPQuerierAlerts) == ClusterFlags.IgnoreIGMPQuerierAlerts);
                PublishedConfig.FilterSshAlerts = ((theClusterConfig.ClusterFlag & ClusterFlags.IgnoreSSHAlerts) == ClusterFlags.IgnoreSSHAlerts);
                PublishedConfig.Name = string.IsNullOrEmpty(theClusterConfig.Name) ? (ParentNode as ClusterNode).License.Name : theClusterConfig.Name;
                PublishedConfig.AdministratorPassword = theClusterConfig.AdministratorPassword;
                PublishedConfig.ConsolePassword = theClusterConfig.ConsolePassword;

                // The whole membership sync runs under the lock that CreateClusterConfig and the
                // resilience methods also take.
                lock (myServerNodeList)
                {
                    // Build a list of nodes to remove
                    List<ServerNode> removeList = new List<ServerNode>();
                    // A server is marked for removal when its PrivateServerName appears in neither
                    // the primary nor the secondary list of the message.
                    foreach (var theServerNode in myServerNodeList.Values)
                    {
                        bool theFound = false;

                        for (int idx = 0; idx < theClusterConfig.PrimaryServerNames.Length; ++idx)
                        {
                            if (theServerNode.PrivateServerName == theClusterConfig.PrimaryServerNames[idx])
                            {
                                theFound = true;
                                break;
                            }
                        }

                        if (!theFound)
                        {
                            for (int idx = 0; idx < theClusterConfig.SecondaryServerNames.Length; ++idx)
                            {
                                if (theServerNode.PrivateServerName == theClusterConfig.SecondaryServerNames[idx])
                                {
                                    theFound = true;
                                    break;
                                }
                            }
                        }

                        if (!theFound)
                        {
                            removeList.Add(theServerNode);
                        }
                    }

                    // Build a list of nodes to add
                    List<uint> primaryAddList = new List<uint>();
                    // Known servers are marked primary here, and unknown primary names are queued
                    // for adding.
                    for (int primIdx = 0; primIdx < theClusterConfig.PrimaryServerNames.Length; ++primIdx)
                    {
                        bool theFound = false;
                        foreach (var theServerNode in myServerNodeList.Values)
                        {
                            if (theServerNode.PrivateServerName == theClusterConfig.PrimaryServerNames[primIdx])
                            {
                                theServerNode.ObjectStoreNode.IsPrimary = true;
                                theFound = true;
                                break;
                            }
                        }
                        if (!theFound)
                        {
                            primaryAddList.Add(theClusterConfig.PrimaryServerNames[primIdx]);
                        }
                    }

                    List<uint> secondaryAddList = new List<uint>();
                    // This pass runs after the primary pass, so a name that appears in both lists
                    // ends up as not primary.
                    for (int secondaryIdx = 0; secondaryIdx < theClusterConfig.SecondaryServerNames.Length; ++secondaryIdx)
                    {
                        bool theFound = false;
                        foreach (var theServerNode in myServerNodeList.Values)
                        {
                            if (theServerNode.PrivateServerName == theClusterConfig.SecondaryServerNames[secondaryIdx])
                            {
                                theServerNode.ObjectStoreNode.IsPrimary = false;
                                theFound = true;
                                break;
                            }
                        }
                        if (!theFound)
                        {
                            secondaryAddList.Add(theClusterConfig.SecondaryServerNames[secondaryIdx]);
                        }
                    }


                    // Execute Removals
                    foreach (var theServerNode in removeList)
                    {
                        // Removals run only after all scans are finished, because removing from
                        // the dictionary while its Values are being enumerated would throw
                        // InvalidOperationException.
                        RemoveServerNode(theServerNode.IPAddress);
                    }

                    // Execute Additions
                    for (int primIdx = 0; primIdx < primaryAddList.Count; ++primIdx)
                    {
                        // The dictionary key and the new nodes' addresses are derived from the
                        // server name.
                        long theNewIP = Common.GetLongIPAddressFromServerName(primaryAddList[primIdx]);

                        // The parent cluster's private servers are searched first. Only a server
                        // not found there goes on to the global lookup, the possible new creation
                        // and the add below.
                        ServerNode theNewServerNode = theParentNode.FindPrivateServerNode(theNewIP);
                        if (theNewServerNode == null)
                        {

                            // A server known anywhere is reused, and a new one is made only when
                            // the global lookup also fails. It uses the same value for both IP
                            // arguments.
                            theNewServerNode = StatusMonitor.FindGlobalPrivateServerNode(theNewIP);
                            if (theNewServerNode == null)
                            {
                                theNewServerNode = new ServerNode(theNewIP, theNewIP);
                            }

                            // the below code intializes the ObjectStoreNode and GatewayNode for private network servers only
                            // The public servers are initialized when the servers BootSettings are downloaded (in the BaseNode.SetDownload() method)
                            // The gateway section for public servers will be used in the BraroTixClient to find gateways on the servers pingback list
                            ObjectStoreNode theObjectStoreNode = new ObjectStoreNode();
                            // The reused or new server gets fresh ObjectStore and Gateway child
                            // nodes. Both are named after the dotted IP and point back to the
                            // server.
                            theObjectStoreNode.IPAddress = theNewIP;
                            theObjectStoreNode.Name = (new IPAddress(theNewIP)).ToString();
                            theObjectStoreNode.ParentNode = theNewServerNode;
                            theObjectStoreNode.Status.LastUpdateTime = DateTime.Now;
                            theNewServerNode.ObjectStoreNode = theObjectStoreNode;

                            GatewayNode theGatewayNode = new GatewayNode();
                            theGatewayNode.IPAddress = theNewIP;
                            theGatewayNode.Name = (new IPAddress(theNewIP)).ToString();
                            theGatewayNode.ParentNode = theNewServerNode;
                            theNewServerNode.GatewayNode = theGatewayNode;

                            theNewServerNode.ParentNode = theParentNode;
                            theNewServerNode.ObjectStoreNode.IsPrimary = true;

                            // SortedDictionary.Add throws if the key already exists. The catch
                            // below then logs it and ends the parse.
                            AddServerNode(theNewIP, theNewServerNode);
                        }
                    }

                    for (int secondaryIdx = 0; secondaryIdx < secondaryAddList.Count; ++secondaryIdx)
                    {
                        // Same steps as for primaries, except that IsPrimary is set to false.
                        long theNewIP = Common.GetLongIPAddressFromServerName(secondaryAddList[secondaryIdx]);

                        ServerNode theNewServerNode = theParentNode.FindPrivateServerNode(theNewIP);
                        if (theNewServerNode == null)
                        {
                            theNewServerNode = StatusMonitor.FindGlobalPrivateServerNode(theNewIP);
                            if (theNewServerNode == null)
                            {
                                theNewServerNode = new ServerNode(theNewIP, theNewIP);
                            }

                            // the below code intializes the ObjectStoreNode and GatewayNode for private network servers only
                            // The public servers are initialized when the servers BootSettings are downloaded (in the BaseNode.SetDownload() method)
                            // The gateway section for public servers will be used in the BraroTixClient to find gateways on the servers pingback list
                            ObjectStoreNode theObjectStoreNode = new ObjectStoreNode();
                            theObjectStoreNode.IPAddress = theNewIP;
                            theObjectStoreNode.Name = (new IPAddress(theNewIP)).ToString();
                            theObjectStoreNode.ParentNode = theNewServerNode;
                            theObjectStoreNode.Status.LastUpdateTime = DateTime.Now;
                            theNewServerNode.ObjectStoreNode = theObjectStoreNode;

                            GatewayNode theGatewayNode = new GatewayNode();
                            theGatewayNode.IPAddress = theNewIP;
                            theGatewayNode.Name = (new IPAddress(theNewIP)).ToString();
                            theGatewayNode.ParentNode = theNewServerNode;
                            theNewServerNode.GatewayNode = theGatewayNode;

                            theNewServerNode.ParentNode = theParentNode;
                            theNewServerNode.ObjectStoreNode.IsPrimary = false;

                            AddServerNode(theNewIP, theNewServerNode);
                        }
                    }

                    // Primary node verification checksum sum of IP's
                    long theChecksumPrimaryNodes = 0;
                    // The checksum is the sum of the primary servers' IPs, so the order of the
                    // servers doesn't matter. For example, primaries with IPs 10 and 20 give 30.
                    foreach (var theServerNode in myServerNodeList.Values)
                    {
                        if (theServerNode.IsPrimary)
                        {
                            theChecksumPrimaryNodes += theServerNode.IPAddress;
                        }
                    }
                    PublishedConfig.ChecksumPrimaryNodes = theChecksumPrimaryNodes;
                }

                // Recorded after the sync, so IsConfigChanged can compare it with the live count.
                PublishedConfig.NumStorageNodes = myServerNodeList.Count;

                theParentNode.License.InstallDate = PublishedConfig.InstallDate;

                // Pending edits are replaced by what was just published, so IsConfigChanged
                // reports no change right after a parse.
                CurrentConfig = PublishedConfig;
            }
            catch (Exception E)
            {
                // Any exception is logged and swallowed. Fields already copied, including
                // ConfigVersion, stay in PublishedConfig, and CurrentConfig keeps its previous
                // values.
                Trace.WriteLine("[ObjectStoreClusterNode::ParseConfigMessage] Unhandled Cluster Configuration Error: " + E);
            }
        }

        internal TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig CreateClusterConfig()
        {
            ClusterNode theParentNode = ParentNode as ClusterNode;
            if (theParentNode == null)
            {
                // Without a ClusterNode parent there is no license to supply the expiry date, so
                // no message is built.
                return null;
            }
            else
            {
                TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig theClusterConfig = new TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig();
                // The outgoing version is the pending one plus one. For example, 7 becomes 8, and
                // an unset -1 becomes 0.
                theClusterConfig.ClusterConfigVersion = (short)(CurrentConfig.ConfigVersion + 1);
                theClusterConfig.Name = CurrentConfig.Name;

                theClusterConfig.ClusterAddress = new IPAddress(myClusterIP);
                theClusterConfig.DeclareDeadInterval = CurrentConfig.DeclareDeadInterval;
                theClusterConfig.HeartbeatInterval = CurrentConfig.HeartbeatInterval;
                theClusterConfig.DefaultGracePeriod = CurrentConfig.DelaySelfHealing;
                theClusterConfig.NumReplicationWorkerThreads = CurrentConfig.NumReplicationWorkerThreads;
                theClusterConfig.NumDiskWorkerThreads = CurrentConfig.NumDiskWorkerThreads;
                theClusterConfig.Flags = CurrentConfig.Flags;
                theClusterConfig.RebalanceNode = CurrentConfig.AllowAutoBalance;
                // These casts narrow values to the field sizes of the message.
                theClusterConfig.ClusterResilienceLimit = (byte)CurrentConfig.ClusterResilienceLimit;
                theClusterConfig.DiskTimeoutLimit = (ushort)CurrentConfig.DiskTimeoutLimit;
                theClusterConfig.DiskTimeoutAlertLimit = (ushort)CurrentConfig.DiskTimeoutAlertLimit;
                theClusterConfig.NetworkSubnet = (short)CurrentConfig.ServerIPBase;
                theClusterConfig.SmtpServer = CurrentConfig.SmtpServer;
                theClusterConfig.SmtpPort = CurrentConfig.SmtpPort;
                theClusterConfig.SmtpUsername = CurrentConfig.SmtpUsername;
                theClusterConfig.SmtpPassword = CurrentConfig.SmtpPassword;
                theClusterConfig.SmtpEmailAddress = CurrentConfig.EmailAddress;
                theClusterConfig.SmtpEmailFromAddress = CurrentConfig.FromEmailAddress;
                // IPAddress.Parse throws FormatException on text that isn't an address, and it
                // isn't caught here.
                theClusterConfig.SnmpServer = string.IsNullOrWhiteSpace(CurrentConfig.SnmpServer) ? null : IPAddress.Parse(CurrentConfig.SnmpServer);
                theClusterConfig.SnmpServerPort = CurrentConfig.SnmpPort;
                theClusterConfig.SnmpCommunity = CurrentConfig.SnmpCommunity;
                theClusterConfig.SyslogType = CurrentConfig.SyslogMode;
                theClusterConfig.SyslogServer = CurrentConfig.SyslogServer;
                theClusterConfig.SyslogPort = CurrentConfig.SyslogPort;
                theClusterConfig.SyslogFacility = CurrentConfig.SyslogFacility;
                // Each filter flag adds its bit, and a cleared flag adds 0.
                theClusterConfig.ClusterFlag = (CurrentConfig.FilterIgmpAlerts ? ClusterFlags.IgnoreIGMPQuerierAlerts : 0) | (CurrentConfig.FilterSshAlerts ? ClusterFlags.IgnoreSSHAlerts : 0);
                theClusterConfig.AdministratorPassword = CurrentConfig.AdministratorPassword;
                theClusterConfig.ConsolePassword = CurrentConfig.ConsolePassword;

                // The published install date is kept. Only an unset date (DateTime.MinValue) is
                // replaced by the current time.
                theClusterConfig.ClusterInstallDate = (PublishedConfig.InstallDate.Equals(DateTime.MinValue)) ? DateTime.Now : PublishedConfig.InstallDate;
                theClusterConfig.ClusterExpireDate = theParentNode.License.ExpiresOn;

                // The first pass sizes the two arrays and the second fills them.
                // Both passes run under the lock ParseConfigMessage takes, so they see the same servers.
                lock (myServerNodeList)
                {
                    int thePrimaryCount = 0;
                    int theSecondaryCount = 0;
                    foreach (var theServerNode in myServerNodeList.Values)
                    {
                        if (theServerNode.IsPrimary)
                        {
                            ++thePrimaryCount;
                        }
                        else
                        {
                            ++theSecondaryCount;
                        }
                    }

                    theClusterConfig.PrimaryServerNames = new uint[thePrimaryCount];
                    theClusterConfig.SecondaryServerNames = new uint[theSecondaryCount];

                    int thePrimaryIndex = 0;
                    int theSecondaryIndex = 0;
                    for (int serverNodeIndex = 0; serverNodeIndex < myServerNodeList.Count; ++serverNodeIndex)
                    {
                        ServerNode serverNode = myServerNodeList.Values.ElementAt(serverNodeIndex);
                        // A server with name 0 is skipped here but was counted in the first pass,
                        // so its slot at the end of its array stays 0.
                        if (serverNode.PrivateServerName == 0)
                        {
                            Trace.WriteLine("Node " + serverNode.Address + " in objectstore cluster has PrivateServerName 0");
                            continue;
                        }

                        if (serverNode.IsPrimary)
                        {
                            theClusterConfig.PrimaryServerNames[thePrimaryIndex++] = serverNode.PrivateServerName;
                        }
                        else
                        {
                            theClusterConfig.SecondaryServerNames[theSecondaryIndex++] = serverNode.PrivateServerName;
                        }
                    }
                }

                return theClusterConfig;
            }
        }

        internal bool IsConfigChanged()
        {
            // Only a published version above 0 is compared. Versions -1 and 0 always report no
            // change.
            if (PublishedConfig.ConfigVersion > 0)
            {
                if (myServerNodeList.Count == 0)
                {
                    // Bail out early, no changes are allowed with no nodes
                    return false;
                }

                // Fields are checked one by one, and the first difference returns true. Name,
                // IsMetro, IsSingleNode and the two passwords aren't compared, so editing only
                // those reports no change.
                if (!PublishedConfig.DeclareDeadInterval.Equals(CurrentConfig.DeclareDeadInterval))
                {
                    return true;
                }
                if (!PublishedConfig.HeartbeatInterval.Equals(CurrentConfig.HeartbeatInterval))
                {
                    return true;
                }
                if (!PublishedConfig.DelaySelfHealing.Equals(CurrentConfig.DelaySelfHealing))
                {
                    return true;
                }
                if (!PublishedConfig.NumReplicationWorkerThreads.Equals(CurrentConfig.NumReplicationWorkerThreads))
                {
                    return true;
                }
                if (!PublishedConfig.NumDiskWorkerThreads.Equals(CurrentConfig.NumDiskWorkerThreads))
                {
                    return true;
                }
                if (!PublishedConfig.Flags.Equals(CurrentConfig.Flags))
                {
                    return true;
                }
                if (!PublishedConfig.AllowAutoBalance.Equals(CurrentConfig.AllowAutoBalance))
                {
                    return true;
                }
                if (!PublishedConfig.ClusterResilienceLimit.Equals(CurrentConfig.ClusterResilienceLimit))
                {
                    return true;
                }
                if (!PublishedConfig.DiskTimeoutLimit.Equals(CurrentConfig.DiskTimeoutLimit))
                {
                    return true;
                }
                if (!PublishedConfig.DiskTimeoutAlertLimit.Equals(CurrentConfig.DiskTimeoutAlertLimit))
                {
                    return true;
                }
                if (!PublishedConfig.ServerIPBase.Equals(CurrentConfig.ServerIPBase))
                {
                    return true;
                }

                // This compares the recorded node count with the live dictionary, so adding or
                // removing a server counts as a change even when no field was edited.
                if (!PublishedConfig.NumStorageNodes.Equals(myServerNodeList.Count))
                {
                    return true;
                }
                // The string fields are compared with Equals on the published value, which is
                // case-sensitive and ordinal.
                if (!PublishedConfig.SmtpServer.Equals(CurrentConfig.SmtpServer))
                {
                    return true;
                }
                if (!PublishedConfig.SmtpPort.Equals(CurrentConfig.SmtpPort))
                {
                    return true;
                }
                if (!PublishedConfig.SmtpUsername.Equals(CurrentConfig.SmtpUsername))
                {
                    return true;
                }
                if (!PublishedConfig.SmtpPassword.Equals(CurrentConfig.SmtpPassword))
                {
                    return true;
                }
                if (!PublishedConfig.EmailAddress.Equals(CurrentConfig.EmailAddress))
                {
                    return true;
                }
                if (!PublishedConfig.FromEmailAddress.Equals(CurrentConfig.FromEmailAddress))
                {
                    return true;
                }
                if (!PublishedConfig.SnmpServer.Equals(CurrentConfig.SnmpServer))
                {
                    return true;
                }
                if (!PublishedConfig.SnmpPort.Equals(CurrentConfig.SnmpPort))
                {
                    return true;
                }
                if (!PublishedConfig.SnmpCommunity.Equals(CurrentConfig.SnmpCommunity))
                {
                    return true;
                }
                if (!PublishedConfig.SyslogMode.Equals(CurrentConfig.SyslogMode))
                {
                    return true;
                }
                if (!PublishedConfig.SyslogServer.Equals(CurrentConfig.SyslogServer))
                {
                    return true;
                }
                if (!PublishedConfig.SyslogPort.Equals(CurrentConfig.SyslogPort))
                {
                    return true;
                }
                if (!PublishedConfig.SyslogFacility.Equals(CurrentConfig.SyslogFacility))
                {
                    return true;
                }
                if (!PublishedConfig.FilterIgmpAlerts.Equals(CurrentConfig.FilterIgmpAlerts))
                {
                    return true;
                }
                if (!PublishedConfig.FilterSshAlerts.Equals(CurrentConfig.FilterSshAlerts))
                {
                    return true;
                }
                // Because CurrentConfig copied the checksum at parse time, this differs only when
                // CurrentConfig.ChecksumPrimaryNodes is changed after that.
                if (!PublishedConfig.ChecksumPrimaryNodes.Equals(CurrentConfig.ChecksumPrimaryNodes))
                {
                    return true;
                }
            }

            return false;
        }

        internal void UpdateEffectiveResilienceLevel()
        {
            // 256 counters, from 1 << 8, each a char, which ranges from 0 to 65535.
            char[] thePrefixArray = new char[1 << 8];

            int theNumPrimaryStorageNodes = 0;
            // Offline primaries are counted too, and only the prefix pass below skips them. The
            // lock is taken separately for each step, so the list can change between the two.
            lock (ServerNodeList)
            {
                foreach (var theServerNode in myServerNodeList.Values)
                {
                    if (theServerNode.IsPrimary)
                    {
                        theNumPrimaryStorageNodes++;
                    }
                }
            }

            // The minimum starts at the number of primaries, so a prefix counted more often than
            // that never raises it.
            int theMinDuplicates = theNumPrimaryStorageNodes;
            UpdatePrefixAvailability(thePrefixArray);
            for (int prefixIndex = 0; prefixIndex < thePrefixArray.Length; ++prefixIndex)
            {
                if (thePrefixArray[prefixIndex] < theMinDuplicates)
                {
                    theMinDuplicates = thePrefixArray[prefixIndex];
                }
            }

            // For example, with 4 primaries, a lowest prefix count of 3 and a resilience limit of
            // 2, the level is 3 - 4 + 2 = 1. If every prefix reaches 4, the level equals the
            // limit, 2.
            myEffectiveResilienceLevel = theMinDuplicates - theNumPrimaryStorageNodes + PublishedConfig.ClusterResilienceLimit;
        }

        private void UpdatePrefixAvailability(char[] thePrefixArray)
        {
            thePrefixArray.Initialize();

            lock (ServerNodeList)
            {
                foreach (var theServerNode in myServerNodeList.Values)
                {
                    // Only servers that are both online and primary add to the shared array. Each
                    // one's ObjectStoreNode updates the same counters.
                    if (theServerNode.IsOnline && theServerNode.IsPrimary)
                    {
                        theServerNode.ObjectStoreNode.UpdatePrefixAvailability(thePrefixArray);
                    }
                }
            }
        }

        /// <summary>
        /// Starts bringing a server online, with up to 5 tries 50 ms apart; AlreadyJoined counts
        /// as success. Otherwise it returns the last error together with the cookie from the last
        /// try. Cluster must be set.
        /// </summary>
        internal ManagementErrorCode BringNodeOnlineBegin(uint theServerName, out ulong theCookie)
        {
            const int theRetryCount = 5;

            // A code of 0 counts as success, the same as AlreadyJoined.
            ManagementErrorCode theErrorCode = 0;
            theCookie = 0;
            for (int retryCount = 0; retryCount < theRetryCount; ++retryCount)
            {
                // Each try writes a new cookie, so a failed call still returns the cookie from the
                // last try.
                theErrorCode = Cluster.TakeNodeOnlineBegin(theServerName, out theCookie);
                if ((theErrorCode == 0) || (theErrorCode == ManagementErrorCode.AlreadyJoined))
                {
                    return theErrorCode;
                }

                Trace.WriteLine("[BringNodeOnlineBegin] - ObjectStore " + this.Name + " | Failed: " + theErrorCode + " (retry " + retryCount + ")");

                Common.DoEvents();

                // With 5 tries, the pauses add up to 250 ms at most, on top of the calls
                // themselves.
                Thread.Sleep(50); // Small sleep before retry
            }

            return theErrorCode;
        }

        /// <summary>
        /// Finishes bringing the server online, with up to 10 tries. On Timeout it waits 2 s
        /// and starts again with a new cookie. The worst case therefore waits about 10 × (2000 +
        /// 50) ms = 20.5 s, plus the call timeouts.
        /// </summary>
        internal ManagementErrorCode BringNodeOnlineEnd(uint theServerName, ulong theCookie, uint theTimeoutMilliseconds)
        {
            const int theRetryCount = 10;

            ManagementErrorCode theErrorCode = 0;
            for (int retryCount = 0; retryCount < theRetryCount; ++retryCount)
            {
                // Timeout is the only error that also starts a new Begin. Any other error is
                // retried with the same cookie after the 50 ms pause.
                theErrorCode = Cluster.TakeNodeOnlineEnd(theCookie, theTimeoutMilliseconds);
                if ((theErrorCode == 0) || (theErrorCode == ManagementErrorCode.AlreadyJoined))
                {
                    Trace.WriteLine("[BringNodeOnlineEnd] - ObjectStore " + this.Name + " | OK: " + theErrorCode + " (retry " + retryCount + ")");
                    return theErrorCode;
                }

                if (theErrorCode == ManagementErrorCode.Timeout)
                {
                    Common.Sleep(2000); // Wait and retry. The OSA isn't listening yet on port 9006.
                    // The new cookie replaces only the local copy; the caller's value is
                    // unchanged. This call's result is only logged, so after the last try the
                    // Timeout of the End call is returned.
                    ManagementErrorCode theBeginErrorCode = Cluster.TakeNodeOnlineBegin(theServerName, out theCookie);
                    Trace.WriteLine("[BringNodeOnlineEnd] - ObjectStore " + this.Name + " | Retry: " + theBeginErrorCode + " (retry " + retryCount + ")");
                }
                else
                {
                    Trace.WriteLine("[BringNodeOnlineEnd] - ObjectStore " + this.Name + " | Failed: " + theErrorCode + " (retry " + retryCount + ")");
                }

                Common.DoEvents();

                Thread.Sleep(50); // Small sleep before retry
            }

            // After 10 failed tries, the code from the last End call is returned.
            return theErrorCode;
        }

        private void AddServerNode(long theIPAddress, ServerNode theServerNode)
        {
            // Throws ArgumentException if the key is already in the dictionary.
            myServerNodeList.Add(theIPAddress, theServerNode);
        }

        private void RemoveServerNode(long theIPAddress)
        {
            // A missing key is ignored.
            myServerNodeList.Remove(theIPAddress);
        }

        internal static int CompareIP(ObjectStoreNode theStorageNode1, ObjectStoreNode theStorageNode2)
        {
            // Orders storage nodes by ServerName, with the sign of CompareTo.
            return theStorageNode1.ServerName.CompareTo(theStorageNode2.ServerName);
        }

        public override int CompareTo(object theObject)
        {
            ObjectStoreClusterNode theObjectNode = theObject as ObjectStoreClusterNode;
            // Orders clusters by their displayed name with culture-sensitive string comparison, so
            // a cluster without its own name sorts under its license name.
            return Name.CompareTo(theObjectNode.Name);
        }

        #endregion
    }
}
