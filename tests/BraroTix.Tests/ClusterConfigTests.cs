/*
 * Exercises the configuration, disk, node and network commands of the storage, gateway and debug
 * managers on a simulated cluster that is reset before and after each test. A typical test opens a
 * manager and, where it needs status, starts it with a callback that keeps the latest chosen
 * fields per server name in a ConcurrentDictionary. It then adds the cluster by multicast address,
 * issues a plain or Begin/End command, and uses the imported WaitFor until the status shows the
 * change. Next it reads the result back with a Get call, and finally removes the cluster. The
 * local ServerName shadows the imported one and can also take a node's private server name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Debug;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using Xunit;
using static BraroTix.Tests.BootstrapNodeTests;

namespace BraroTix.Tests
{
    /// <summary>
    /// The configuration, disk, node and network members of StorageCluster and GatewayCluster, each
    /// test on a fresh simulated cluster of tests/BraroTix.Tests/cluster.xml.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class ClusterConfigTests : IDisposable
    {
        /// <summary>
        /// Passed as the report interval of every Start call in this class.
        /// </summary>
        const int Interval = 20;
        static readonly XElement ourSettings = ClusterSettings.Load().Root;
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ourSettings.Element("cluster").Attribute("multicast"));

        public ClusterConfigTests()
        {
            // Resetting here as well gives each test the cluster of the settings file, whatever
            // ran before it in the collection.
            SimulatedCluster.Reset();
        }

        /// <summary>
        /// The next test class finds the cluster as the settings file describes it.
        /// </summary>
        public void Dispose()
        {
            SimulatedCluster.Reset();
        }

        /// <summary>
        /// theAddress names the node attribute to use: "address" for the management server name,
        /// "private" for the private one. Single throws for an unknown host name.
        /// </summary>
        static uint ServerName(string theHostName, string theAddress = "address")
        {
            XElement node = ourSettings.Elements("node").Single(theNode => (string)theNode.Attribute("hostname") == theHostName);
            return ClusterSettings.ToServerName(IPAddress.Parse((string)node.Attribute(theAddress)));
        }

        [Fact]
        public void StorageConfigSetIsReturnedByTheNextGetAndShownInTheNextStatus()
        {
            uint serverName = ServerName("node1");
            var versions = new ConcurrentDictionary<uint, Tuple<short, short>>();
            using (StorageManagement storage = new StorageManagement())
            {
                // Keeps each node's latest pair of cluster and server config versions, so a wait
                // can tell when a Set has been applied.
                storage.Start((theServerName, theAddress, theStatus) => versions[theServerName] = Tuple.Create(theStatus.ClusterConfigVersion, theStatus.ServerConfigVersion), Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);

                // Before any Set the node holds what was published once (version 1): its cluster's
                // name and object-store members.
                var clusterConfig = new ObjectStoreClusterConfig();
                Assert.Equal(ManagementErrorCode.None, cluster.GetClusterConfig(serverName, clusterConfig));
                Assert.Equal(1, clusterConfig.ClusterConfigVersion);
                // The cluster's password logs in as ClusterNode.DoLogin checks it: salt, then hash.
                byte[] password = clusterConfig.AdministratorPassword;
                // The password is 16 bytes: an 8-byte salt followed by 8 bytes of PBKDF2-SHA1 over
                // "admin-pass" with that salt and 10000 iterations. The assert derives the same
                // bytes.
                Assert.Equal(password.Skip(8), Rfc2898DeriveBytes.Pbkdf2(Encoding.ASCII.GetBytes("admin-pass"), password.Take(8).ToArray(), 10000, HashAlgorithmName.SHA1, 8));
                Assert.Equal((string)ourSettings.Element("cluster").Attribute("name"), clusterConfig.Name);
                // Only the actual names are sorted. The expected list keeps node order, so the
                // private server names must ascend from node1 to node6 in the settings. node4 is
                // not a primary.
                Assert.Equal(new[] { "node1", "node2", "node3", "node5", "node6" }.Select(theNode => ServerName(theNode, "private")), clusterConfig.PrimaryServerNames.OrderBy(theName => theName));
                // Unset, as ClusterNode.IsRootPasswordSet and IsConfigChanged read them.
                Assert.Equal(string.Empty, clusterConfig.SmtpServer);
                Assert.Equal(0, clusterConfig.ConsolePassword[0]);

                // Versions go up so that the status pair (2, 2) shows both Sets were applied.
                clusterConfig.ClusterConfigVersion = 2;
                clusterConfig.SmtpServer = "mail.cluster.test";
                Assert.Equal(ManagementErrorCode.None, cluster.SetClusterConfig(serverName, clusterConfig));
                // As ObjectStoreNode.CreateServerConfig builds it: no server address, any management address.
                var serverConfig = new ObjectStoreServerConfig { ConfigVersion = 2, ServerLabel = "rack 7", Location = new GeoLocation(), ManagementIp = IPAddress.Any };
                Assert.Equal(ManagementErrorCode.None, cluster.SetServerConfig(serverName, serverConfig));
                // Tuple.Equals compares the components, so this waits for exactly cluster version
                // 2 and server version 2.
                WaitFor(() => versions.ContainsKey(serverName) && versions[serverName].Equals(Tuple.Create((short)2, (short)2)));

                var readCluster = new ObjectStoreClusterConfig();
                var readServer = new ObjectStoreServerConfig();
                Assert.Equal(ManagementErrorCode.None, cluster.GetClusterConfig(serverName, readCluster));
                Assert.Equal(ManagementErrorCode.None, cluster.GetServerConfig(serverName, readServer));
                Assert.Equal("mail.cluster.test", readCluster.SmtpServer);
                // The Set must not change the primary server list.
                Assert.Equal(clusterConfig.PrimaryServerNames, readCluster.PrimaryServerNames);
                Assert.Equal("rack 7", readServer.ServerLabel);
                // ServerIp, left unset, reads back as node1's private address, and the
                // IPAddress.Any management address reads back as node1's own.
                Assert.Equal(new[] { ClusterSettings.ToAddress(ServerName("node1", "private")), ClusterSettings.ToAddress(serverName) }, new[] { readServer.ServerIp, readServer.ManagementIp });
                storage.PrepareRemoveCluster(cluster);
                storage.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void GatewayConfigSetIsReturnedByTheNextGetAndShownInTheNextStatus()
        {
            uint serverName = ServerName("node2");
            var versions = new ConcurrentDictionary<uint, Tuple<short, short>>();
            using (GatewayManagement gateway = new GatewayManagement())
            {
                // Same version pair as the storage test, taken from the gateway status.
                gateway.Start((theServerName, theAddress, theStatus) => versions[theServerName] = Tuple.Create(theStatus.ClusterConfigVersion, theStatus.ServerConfigVersion), Interval);
                GatewayCluster cluster = gateway.AddCluster(ourMulticastAddress);

                var clusterConfig = new GatewayClusterConfig();
                Assert.Equal(ManagementErrorCode.None, cluster.GetClusterConfig(serverName, clusterConfig));
                // node1 and node2 are the primary gateways, as private server names.
                Assert.Equal(new[] { ServerName("node1", "private"), ServerName("node2", "private") }, clusterConfig.PrimaryGatewayNames.OrderBy(theName => theName));
                Assert.Empty(clusterConfig.Networks);
                // Its object-store cluster as GatewayClusterNode.ParseConfigMessage finds it: by the
                // licence's cluster address.
                Assert.Equal(ourMulticastAddress.Address, (uint)IPAddress.NetworkToHostOrder((int)clusterConfig.StorageClusterNames.Single()));
                // A test alert needs the SMTP server of the configuration.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.TestAlertMessage(serverName).Code);
                clusterConfig.ConfigVersion = 3;
                clusterConfig.SmtpServer = "mail.cluster.test";
                Assert.Equal(ManagementErrorCode.None, cluster.SetClusterConfig(serverName, clusterConfig));
                // Assert.Same shows that success returns the shared ManagementError.None instance
                // itself.
                Assert.Same(ManagementError.None, cluster.TestAlertMessage(serverName));

                var serverConfig = new GatewayServerConfig();
                // The current server config is read first and changed, so the Set keeps every
                // other field.
                Assert.Equal(ManagementErrorCode.None, cluster.GetServerConfig(serverName, serverConfig));
                serverConfig.ConfigVersion = 4;
                serverConfig.CacheMode = CacheMode.Disabled;
                ulong cookie;
                // Setting the gateway server config is a request. Begin gives Pending and a
                // cookie, and End waits up to 5000 ms.
                Assert.Equal(ManagementErrorCode.Pending, cluster.SetServerConfigBegin(serverName, serverConfig, out cookie));
                Assert.Equal(ManagementErrorCode.None, cluster.SetServerConfigEnd(cookie, 5000));
                // Status must show cluster version 3 and server version 4 together.
                WaitFor(() => versions.ContainsKey(serverName) && versions[serverName].Equals(Tuple.Create((short)3, (short)4)));

                var readServer = new GatewayServerConfig();
                Assert.Equal(ManagementErrorCode.None, cluster.GetServerConfig(serverName, readServer));
                Assert.Equal(CacheMode.Disabled, readServer.CacheMode);
                // ServerIp reads back as node2's private address.
                Assert.Equal(ClusterSettings.ToAddress(ServerName("node2", "private")), readServer.ServerIp);
                gateway.PrepareRemoveCluster(cluster);
                gateway.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void SpareDiskInitializedIntoASlotThenIdentified()
        {
            uint serverName = ServerName("node3");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                var disks = new List<DiskInfo>();
                Assert.Equal(ManagementErrorCode.None, cluster.GetUnusedDisks(serverName, disks));
                // The spare is the unused disk reported in slot 0.
                DiskInfo spare = disks.Single(theDisk => theDisk.Slot == 0);

                ulong cookie;
                // Puts the spare into storage slot 5 and gives it the prefix range 200 to 255.
                Assert.Equal(ManagementErrorCode.Pending, cluster.InitializeDiskBegin(serverName, DiskSlotType.Storage, 5, spare.DiskHost, spare.DiskBus, spare.DiskTarget, spare.DiskLun, 200, 255, out cookie));
                Assert.Equal(ManagementErrorCode.None, cluster.InitializeDiskEnd(cookie, 5000));
                var slots = new List<DiskInfo>();
                Assert.Equal(ManagementErrorCode.None, cluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
                DiskInfo initialized = slots.Single(theDisk => theDisk.Slot == 5);
                // The slot must hold the same disk target, be Online, and carry the prefix range
                // given.
                Assert.Equal(new object[] { DiskSlotState.Online, spare.DiskTarget, (byte)200, (byte)255 }, new object[] { initialized.SlotState, initialized.DiskTarget, initialized.PrefixStart, initialized.PrefixEnd });

                var address = new List<DiskHBTL> { new DiskHBTL { DiskHost = initialized.DiskHost, DiskBus = initialized.DiskBus, DiskTarget = initialized.DiskTarget, DiskLun = initialized.DiskLun } };
                // Disks are named by host, bus, target and lun. One status byte per disk, 1 here,
                // turns identify on.
                Assert.Equal(ManagementErrorCode.None, cluster.SetDiskIdentifyStatus(serverName, address, new byte[] { 1 }));
                byte[] identify = new byte[32];
                Assert.Equal(ManagementErrorCode.None, cluster.GetDiskIdentifyStatus(serverName, address, identify));
                // The status read back for the first disk shows the byte that was set.
                Assert.Equal(1, identify[0]);

                var enclosures = new List<EnclosureInfo>();
                Assert.Equal(ManagementErrorCode.None, cluster.GetDiskEnclosures(serverName, enclosures));
                // The enclosure's slot count is checked against the number of unused disks listed
                // earlier.
                Assert.Equal((uint)disks.Count, enclosures.Single().NumberOfSlots);
                Assert.Equal(initialized.EnclosureHost, enclosures.Single().Host);
                storage.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void StatusReportsWhatTheStorageAlertsReadAndTheSlotsHoldEveryPrefix()
        {
            uint serverName = ServerName("node3");
            var reports = new ConcurrentDictionary<uint, Tuple<uint, uint, byte, ushort>>();
            using (StorageManagement storage = new StorageManagement())
            {
                // StatusMonitor reads a long response from the storage slot's DiskStatus entry, and
                // raises a network alert where a node sees at most one online storage server.
                storage.Start((theServerName, theAddress, theStatus) => reports[theServerName] = Tuple.Create(theStatus.MemoryTotalKb, theStatus.MemoryFreeKb, theStatus.DiskStatus[2], theStatus.NumberOfActiveServerNames), Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                WaitFor(() => reports.ContainsKey(serverName));
                // 64u * 1024 * 1024 is 67108864 KB total and 16u * 1024 * 1024 is 16777216 KB
                // free, with DiskStatus[2] at 1 and three active server names.
                Assert.Equal(Tuple.Create(64u * 1024 * 1024, 16u * 1024 * 1024, (byte)1, (ushort)3), reports[serverName]);
                var slots = new List<DiskInfo>();
                Assert.Equal(ManagementErrorCode.None, cluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
                // Slot 4 of node3 reports Error.
                Assert.Equal(DiskSlotState.Error, slots.Single(theDisk => theDisk.Slot == 4).SlotState);
                // ObjectStoreNode.CheckAllPrefixSet: the slots hold the prefixes 0-255 between them.
                Assert.Equal(Enumerable.Range(0, 256), slots.SelectMany(theDisk => Enumerable.Range(theDisk.PrefixStart, theDisk.PrefixEnd - theDisk.PrefixStart + 1)).OrderBy(thePrefix => thePrefix));
                storage.PrepareRemoveCluster(cluster);
                storage.RemoveCluster(cluster);
            }
        }

        /// <summary>
        /// StatusMonitor's gateway alerts: a network alert where a node sees at most one online
        /// gateway or storage server, and a full log or system disk above 217.
        /// </summary>
        [Fact]
        public void GatewayStatusReportsTheOnlinePartsAndTheDiskUseTheAlertsRead()
        {
            uint serverName = ServerName("node2");
            var reports = new ConcurrentDictionary<uint, Tuple<ushort, ushort, byte, byte>>();
            using (GatewayManagement gateway = new GatewayManagement())
            {
                // The tuple holds active gateway names, active storage names, and the log and boot
                // disk percentages.
                gateway.Start((theServerName, theAddress, theStatus) => reports[theServerName] = Tuple.Create(theStatus.NumberOfActiveGatewayNames, theStatus.NumberOfActiveStorageNames, theStatus.DiskLogPercentUsed, theStatus.DiskBootPercentUsed), Interval);
                GatewayCluster cluster = gateway.AddCluster(ourMulticastAddress);
                WaitFor(() => reports.ContainsKey(serverName));
                // Two gateways and three storage servers online, with the log disk at 230 and the
                // boot disk at 40.
                Assert.Equal(Tuple.Create((ushort)2, (ushort)3, (byte)230, (byte)40), reports[serverName]);

                ulong cookie;
                Assert.Equal(ManagementErrorCode.Pending, cluster.TakeNodeOfflineBegin(ServerName("node1"), true, true, out cookie));
                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOfflineEnd(cookie, 5000));
                // Taking node1 offline must drop the active gateway count seen by node2 to 1.
                WaitFor(() => reports[serverName].Item1 == 1);
                gateway.PrepareRemoveCluster(cluster);
                gateway.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void DiskCommandsRefuseATakenSlotAnOnlineDiskABadSlotAndAnUnknownServer()
        {
            uint serverName = ServerName("node1");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                var slots = new List<DiskInfo>();
                Assert.Equal(ManagementErrorCode.None, cluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
                // The disk now in slot 2, used for both refused initializations.
                DiskInfo second = slots.Single(theDisk => theDisk.Slot == 2);

                // Slot 1 is taken, so putting slot 2's disk there is refused as InvalidArgument.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.InitializeDisk(serverName, DiskSlotType.Storage, 1, second.DiskHost, second.DiskBus, second.DiskTarget, second.DiskLun, 0, 1));
                // Slot 2 already holds this disk online, so the refusal is InvalidDiskState.
                Assert.Equal(ManagementErrorCode.InvalidDiskState, cluster.InitializeDisk(serverName, DiskSlotType.Storage, 2, second.DiskHost, second.DiskBus, second.DiskTarget, second.DiskLun, 0, 1));
                ulong cookie;
                // Slot 9 is not a slot the node has.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.TakeDiskOfflineBegin(serverName, DiskSlotType.Storage, 9, out cookie));
                var unknown = new List<DiskHBTL> { new DiskHBTL { DiskTarget = 99 } };
                // Target 99 matches no disk.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.GetDiskIdentifyStatus(serverName, unknown, new byte[32]));
                // The multicast address gives no known server name, so the result is NotFound.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.GetDiskSlots(ClusterSettings.ToServerName(ourMulticastAddress), DiskSlotType.Storage, slots));
                storage.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void NodeTakenOfflineByRequestShowsInTheNextStatus()
        {
            uint serverName = ServerName("node3");
            var states = new ConcurrentDictionary<uint, NodeState>();
            using (StorageManagement storage = new StorageManagement())
            using (GatewayManagement gateway = new GatewayManagement())
            {
                storage.Start((theServerName, theAddress, theStatus) => states[theServerName] = theStatus.Node.State, Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                ulong cookie;
                // The storage overload takes a TimeSpan, 30 minutes here. The gateway overload
                // below has none.
                Assert.Equal(ManagementErrorCode.Pending, cluster.TakeNodeOfflineBegin(serverName, TimeSpan.FromMinutes(30), true, true, out cookie));
                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOfflineEnd(cookie, 5000));
                WaitFor(() => states.ContainsKey(serverName) && states[serverName] == NodeState.Offline);
                // A node already Offline refuses to be taken offline again.
                Assert.Equal(ManagementErrorCode.InvalidNodeState, cluster.TakeNodeOfflineBegin(serverName, TimeSpan.Zero, true, true, out cookie));

                GatewayCluster gatewayCluster = gateway.AddCluster(ourMulticastAddress);
                Assert.Equal(ManagementErrorCode.Pending, gatewayCluster.TakeNodeOfflineBegin(ServerName("node2"), true, true, out cookie));
                Assert.Equal(ManagementErrorCode.None, gatewayCluster.TakeNodeOfflineEnd(cookie, 5000));
                // The gateway node taken offline is brought back online with the same Begin/End
                // pattern.
                Assert.Equal(ManagementErrorCode.Pending, gatewayCluster.TakeNodeOnlineBegin(ServerName("node2"), out cookie));
                Assert.Equal(ManagementErrorCode.None, gatewayCluster.TakeNodeOnlineEnd(cookie, 5000));
                gateway.RemoveCluster(gatewayCluster);
                storage.PrepareRemoveCluster(cluster);
                storage.RemoveCluster(cluster);
            }
        }

        /// <summary>
        /// ConfirmTakeNodesOfflineWindow and ConfirmRetireNodesWindow drain a node and watch its
        /// FileMetadataCached fall to 0; VerifyClusterWindow then finds the copies on the others.
        /// </summary>
        [Fact]
        public void DrainedNodeHandsItsCopiesToTheOthersThenGoesOffline()
        {
            // The five primary nodes' management server names as ints, the form
            // DebugManagement.GetFileInfo takes.
            List<int> servers = new[] { "node1", "node2", "node3", "node5", "node6" }.Select(theNode => (int)ServerName(theNode)).ToList();
            var held = new ConcurrentDictionary<uint, Tuple<NodeState, ulong>>();
            Guid fileID;
            using (var data = new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
                fileID = TalderixAppApiTests.Upload(data, new byte[] { 1, 2, 3 });
            using (StorageManagement storage = new StorageManagement())
            using (DebugManagement debug = new DebugManagement())
            {
                // Keeps each node's state and FileMetadataCached, so the drain can be followed to
                // Offline with 0.
                storage.Start((theServerName, theAddress, theStatus) => held[theServerName] = Tuple.Create(theStatus.Node.State, theStatus.FileMetadataCached), Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                // With node5 online too, every placement has an online node without a copy.
                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOnline(ServerName("node5")));
                Assert.Equal(ManagementErrorCode.None, debug.Start(ourMulticastAddress));
                var copies = new Dictionary<int, FileInfo>();
                // Fills copies keyed by the server name of each node that holds the file.
                Assert.Equal(ManagementErrorCode.None, debug.GetFileInfo(fileID, servers, servers, copies, true));
                // The first holder of a copy other than node6 is the node to drain.
                uint drained = (uint)copies.Keys.First(theServerName => theServerName != (int)ServerName("node6"));
                // The drained node must first report the one cached file.
                WaitFor(() => held.ContainsKey(drained) && held[drained].Item2 == 1);

                ulong cookie;
                // The last argument is false here, unlike the offline requests in the other tests.
                Assert.Equal(ManagementErrorCode.Pending, cluster.TakeNodeOfflineBegin(drained, TimeSpan.Zero, true, false, out cookie));
                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOfflineEnd(cookie, 5000));
                // Drained means both Offline and no cached file metadata, in one report.
                WaitFor(() => held[drained].Equals(Tuple.Create(NodeState.Offline, 0ul)));
                copies.Clear();
                Assert.Equal(ManagementErrorCode.None, debug.GetFileInfo(fileID, servers, servers, copies, true));
                // After the drain three copies remain, none of them on the drained node.
                Assert.Equal(3, copies.Count);
                Assert.DoesNotContain((int)drained, copies.Keys);
                storage.PrepareRemoveCluster(cluster);
                storage.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void NetworkChangesOfAGatewayNodeAreSeenInItsNetworkConfig()
        {
            uint serverName = ServerName("node1");
            using (GatewayManagement gateway = new GatewayManagement())
            {
                GatewayCluster cluster = gateway.AddCluster(ourMulticastAddress);
                Assert.Same(ManagementError.None, cluster.CreateVlan(serverName, "eth1", 10));
                // Adds 0x100 to node1's private server name to give the VLAN its own address. The
                // mask is 0xFFFFFF00.
                uint address = ServerName("node1", "private") + 0x100;
                // Network 3 is assigned to VLAN 10 on eth1, which CreateVlan named eth1.10.
                Assert.Same(ManagementError.None, cluster.AssignNetworkInterfaceToNetwork(serverName, 3, "eth1", 10, address, 0xFFFFFF00));
                var change = new NetworkConfiguration { TargetName = "eth0", Gateway = 1, DnsServer = 2 };
                // Only the fields whose flags are set apply: Gateway 1 and DnsServer 2 on eth0.
                Assert.Same(ManagementError.None, cluster.ModifyNetworkInterface(serverName, NetworkInterfaceIPFlags.Gateway | NetworkInterfaceIPFlags.DNS, change));
                Assert.Same(ManagementError.None, cluster.ModifyNtpServer(serverName, "ntp.cluster.test"));

                var config = new GatewayNetworkConfig();
                Assert.Same(ManagementError.None, cluster.GetServerNetworkConfig(serverName, config));
                GatewayNetworkInfo vlan = config.Interfaces.Single(theInterface => theInterface.Name == "eth1.10");
                // The VLAN's ParentIndex is eth1's position in the Interfaces list.
                Assert.Equal(new object[] { (short)10, config.Interfaces.FindIndex(theInterface => theInterface.Name == "eth1"), NetworkInfoFlag.VLAN }, new object[] { vlan.VlanId, vlan.ParentIndex, vlan.Flags });
                // The config holds the address in network byte order, so the expected value is
                // swapped.
                Assert.Equal((uint)IPAddress.HostToNetworkOrder((int)address), vlan.Address.Single());
                // Network 3 points at the VLAN through the VLAN's Index.
                Assert.Equal(vlan.Index, config.Networks.Single(theNetwork => theNetwork.NetworkId == 3).InterfaceIndex);
                GatewayNetworkInfo eth0 = config.Interfaces.Single(theInterface => theInterface.Name == "eth0");
                Assert.Equal(new long[] { 1, 2 }, new[] { eth0.Gateway, eth0.DnsServer });
                Assert.Equal("ntp.cluster.test", config.NtpServer);

                var sections = new List<GatewayOsInformationSection>();
                byte[] report;
                Assert.Same(ManagementError.None, cluster.GetOsInformation(serverName, GatewayOsInformationType.NetworkConfig, sections, out report));
                // One section per interface. The last section's text covers the VLAN, so the VLAN
                // must be last in the report.
                Assert.Equal(config.Interfaces.Count, sections.Count);
                // Offset and Length of a section index into the ASCII report bytes.
                Assert.Contains("eth1.10", Encoding.ASCII.GetString(report, (int)sections.Last().Offset, (int)sections.Last().Length));

                Assert.Same(ManagementError.None, cluster.DeleteVlan(serverName, "eth1", 10));
                config = new GatewayNetworkConfig();
                // The result is not checked here. The asserts that follow read the config
                // directly.
                cluster.GetServerNetworkConfig(serverName, config);
                Assert.DoesNotContain(config.Interfaces, theInterface => theInterface.Name == "eth1.10");
                // Deleting the VLAN also removes network 3's assignment.
                Assert.Empty(config.Networks);
                gateway.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void TakingTheCosBucketOverEndsTheConflictThatTheStatusReports()
        {
            uint serverName = ServerName("node1");
            var conflicts = new ConcurrentDictionary<uint, bool>();
            using (GatewayManagement gateway = new GatewayManagement())
            {
                gateway.Start((theServerName, theAddress, theStatus) => conflicts[theServerName] = theStatus.IsCOSStorageInConflict, Interval);
                GatewayCluster cluster = gateway.AddCluster(ourMulticastAddress);
                // node1 must first report the COS storage conflict before the takeover.
                WaitFor(() => conflicts.ContainsKey(serverName) && conflicts[serverName]);

                // node2 takes ownership, and node1's next status must show the conflict ended.
                Assert.Same(ManagementError.None, cluster.CosTakeOwnerhipOfStorage(ServerName("node2")));
                WaitFor(() => !conflicts[serverName]);
                gateway.PrepareRemoveCluster(cluster);
                gateway.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void NetworkCommandsReportTheLibraryErrors()
        {
            uint serverName = ServerName("node1");
            using (GatewayManagement gateway = new GatewayManagement())
            {
                GatewayCluster cluster = gateway.AddCluster(ourMulticastAddress);
                // An unknown parent interface is NotFound.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.CreateVlan(serverName, "eth9", 10).Code);
                // VLAN id 0 is InvalidArgument.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.CreateVlan(serverName, "eth1", 0).Code);
                Assert.Same(ManagementError.None, cluster.CreateVlan(serverName, "eth1", 20));
                // Creating the same VLAN twice gives AlreadyExists.
                Assert.Equal(ManagementErrorCode.AlreadyExists, cluster.CreateVlan(serverName, "eth1", 20).Code);
                // VLAN 30 was never created on eth1.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.DeleteVlan(serverName, "eth1", 30).Code);
                Assert.Equal(ManagementErrorCode.NotFound, cluster.ModifyNetworkInterface(serverName, NetworkInterfaceIPFlags.MTU, new NetworkConfiguration { TargetName = "eth9" }).Code);
                // node3 runs no gateway, and the multicast address names no node.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.GetServerNetworkConfig(ServerName("node3"), new GatewayNetworkConfig()).Code);
                // The multicast address gives no server name of a node.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.ModifyNtpServer(ClusterSettings.ToServerName(ourMulticastAddress), "ntp.cluster.test").Code);
                gateway.RemoveCluster(cluster);
            }
        }
    }
}
