/*
 * Runs the management library's node, log and disk calls against the simulated cluster and checks
 * what the cluster reports back. The constructor starts bootstrap discovery and storage status
 * callbacks. The callbacks keep each server's latest node state, slot checksum, service issues and
 * node time in concurrent dictionaries, and the tests wait on these with WaitFor. It then adds the
 * storage cluster reached through the multicast address in the cluster settings. Long operations
 * follow a Begin/End pair: Begin hands out a cookie, and End is called with that cookie while the
 * result is Pending. Dispose removes the cluster, stops both services and resets the simulated
 * cluster, so no test sees another's disk or node changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Calbezo.Tools.BraroTix.Classes;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using Xunit;
using static BraroTix.Tests.BootstrapNodeTests;
using LogLevel = Calbezo.Tools.BraroTix.Classes.LogLevel;

namespace BraroTix.Tests
{
    /// <summary>
    /// The library calls of the windows' jobs that no other test makes, in the order the windows
    /// make them, on the simulated cluster of tests/BraroTix.Tests/cluster.xml: configuring a node
    /// (ConfigServerWindow), the node clock and SSH console (ServerClusterGroupControl,
    /// ServerClusterMaintenanceControl), cluster logs (ServerClusterLogControl), deleting old logs
    /// (DeleteLogsWindow), retiring a disk (ConfirmRetireNodesWindow, DiskControl) and clearing one
    /// (ConfirmClearDiskWindow). The cluster is started afresh after each test.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The interval passed to both Start calls, so discovery and status reports keep refreshing
        /// the dictionaries the tests wait on.
        /// </summary>
        const int Interval = 20;
        /// <summary>
        /// Read once from the cluster settings. The storage cluster, the gateway cluster and the
        /// client API are all reached through this group, and ConfigureNode gets it through
        /// ClusterSettings.ToServerName.
        /// </summary>
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ClusterSettings.Load().Root.Element("cluster").Attribute("multicast"));

        readonly StorageManagement myStorage = new StorageManagement();
        readonly BootstrapManagement myBootstrap = new BootstrapManagement();
        /// <summary>
        /// Added in the constructor and removed in Dispose. Every disk, log and server-config call
        /// in the tests goes through it.
        /// </summary>
        readonly StorageCluster myCluster;
        /// <summary>
        /// The latest node state each server's status reported.
        /// </summary>
        readonly ConcurrentDictionary<uint, NodeState> myStates = new ConcurrentDictionary<uint, NodeState>();
        /// <summary>
        /// The latest storage slot checksum each server's status reported.
        /// </summary>
        readonly ConcurrentDictionary<uint, Guid> myChecksums = new ConcurrentDictionary<uint, Guid>();
        /// <summary>
        /// The latest service issues and node time each server's discovery reported.
        /// </summary>
        readonly ConcurrentDictionary<uint, Tuple<ServiceIssues, DateTime>> myDiscovered = new ConcurrentDictionary<uint, Tuple<ServiceIssues, DateTime>>();

        /// <summary>
        /// Both services are started before the cluster is added. The callbacks overwrite their
        /// dictionary entries, so each entry holds only the most recent report for that server.
        /// </summary>
        public JobTests()
        {
            // Of the many values discovery reports, only the service issues and the node time are
            // kept.
            myBootstrap.Start((theServerName, theIP, thePrivateIP, theHostName, theFirmware, theMulticastIP, theComponents, theISO, theKernel, theObjectStore, theGateway, theIssues, theUpdating, theProgress, theNodeTime, theStartTime, theOs) =>
                myDiscovered[theServerName] = Tuple.Create(theIssues, theNodeTime), Interval);
            myStorage.Start((theServerName, theAddress, theStatus) =>
            {
                myStates[theServerName] = theStatus.Node.State;
                myChecksums[theServerName] = theStatus.StorageDiskSlotChecksum;
            }, Interval);
            myCluster = myStorage.AddCluster(ourMulticastAddress);
        }

        /// <summary>
        /// PrepareRemoveCluster comes before RemoveCluster. SimulatedCluster.Reset runs last, after
        /// every client has let go of the cluster, so retired disks or a newly configured node do
        /// not carry over into the next test.
        /// </summary>
        public void Dispose()
        {
            myStorage.PrepareRemoveCluster(myCluster);
            myStorage.RemoveCluster(myCluster);
            myStorage.Dispose();
            myBootstrap.Stop();
            SimulatedCluster.Reset();
        }

        /// <summary>
        /// The rows of the node's bootstrap log of today, parsed as ServerClusterLogControl.AddLogItem
        /// parses them.
        /// </summary>
        List<BootLogItem> ReadTodaysLog(string theHostName)
        {
            // Each row gets today's UTC date and the node's address, as no date or address is
            // written in the row itself. The empty filter keeps every row.
            return ReadTodaysRows(theHostName, LogTarget.Bootstrap, LogType.System, "").Select(theRow => new BootLogItem(DateTime.UtcNow.Date, Address(theHostName), theRow)).ToList();
        }

        /// <summary>
        /// The rows of today's file of the node's log of the target and type that hold theFilter
        /// (none without such a file), read in packets by ReadLogBegin and ReadLogEnd and parsed
        /// as ServerClusterLogControl.AddLogItem parses traffic rows.
        /// </summary>
        List<TrafficLogItem> ReadTodaysTraffic(string theHostName, LogTarget theTarget, string theFilter)
        {
            // The filter is handed to ReadLogBegin, so only matching rows come back from the node.
            return ReadTodaysRows(theHostName, theTarget, LogType.Traffic, theFilter).Select(theRow => new TrafficLogItem(theTarget, DateTime.UtcNow.Date, Address(theHostName), theRow)).ToList();
        }

        List<string> ReadTodaysRows(string theHostName, LogTarget theTarget, LogType theType, string theFilter)
        {
            // GetLogInfo lists the node's log files for the target and type. SingleOrDefault picks
            // the one dated today in UTC, giving an empty result when the node has no such file.
            var files = new List<LogFile>();
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetLogInfo(ServerName(theHostName), theTarget, theType, files));
            LogFile file = files.SingleOrDefault(theFile => theFile.Date == DateTime.UtcNow.Date);
            if (file == null)
                return new List<string>();
            var text = new StringBuilder();
            byte[] packet = new byte[4096];
            // Each ReadLogEnd hands back the offset to resume from, and the next ReadLogBegin
            // starts there. The loop ends on a read of zero bytes: if reads return 4096 and then
            // 1904 bytes, a third read returning 0 stops it.
            ulong offset = 0;
            // Set to 0 up front because it is assigned only inside the Pending loop, and the
            // do-while condition reads it.
            uint bytesRead = 0;
            do
            {
                ulong cookie;
                ManagementErrorCode error = myBootstrap.ReadLogBegin(ServerName(theHostName), theTarget, theType, file.Date, offset, theFilter, (uint)packet.Length, out cookie);
                while (error == ManagementErrorCode.Pending)
                {
                    // Called again for as long as the read is still Pending; 500 is the wait
                    // passed on each call.
                    error = myBootstrap.ReadLogEnd(cookie, 500, packet, (uint)packet.Length, out bytesRead, out offset);
                }
                Assert.Equal(ManagementErrorCode.None, error);
                text.Append(Encoding.UTF8.GetString(packet, 0, (int)bytesRead));
            }
            while (bytesRead > 0);
            // Splitting on both CR and LF with empty entries removed means CRLF line ends produce
            // no blank rows.
            return text.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        [Fact]
        public void ConfiguredNodeGetsItsServerConfigThenComesOnline()
        {
            uint serverName = ServerName("node4");
            var privateConfig = new NetworkConfiguration { TargetName = "eth0", IpAddress = Address("node4").Address, SubnetMask = IPAddress.Parse("255.0.0.0").Address };
            // Configures node4 as both object store and gateway, using the same network settings
            // for both arguments. The node then shows up in the status callbacks, still Offline.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ConfigureNode(serverName, SoftwareComponent.ObjectStore | SoftwareComponent.Gateway, true, privateConfig, privateConfig, ClusterSettings.ToServerName(ourMulticastAddress), 200, 0).Code);
            // Waits until the storage status callback has reported node4 at least once.
            WaitFor(() => myStates.ContainsKey(serverName));
            Assert.Equal(NodeState.Offline, myStates[serverName]);

            var serverConfig = new ObjectStoreServerConfig();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetServerConfig(serverName, serverConfig));
            serverConfig.ServerLabel = "node4";
            serverConfig.WriteCache = true;
            // Write cache is switched on before the node is taken online; the last lines read it
            // back to check that it was kept.
            Assert.Equal(ManagementErrorCode.None, myCluster.SetServerConfig(serverName, serverConfig));
            ulong cookie;
            // TakeNodeOnlineEnd is called with the cookie until it stops answering Pending. Only
            // then does the wait for the Online state begin.
            ManagementErrorCode result = myCluster.TakeNodeOnlineBegin(serverName, out cookie);
            while (result == ManagementErrorCode.Pending)
            {
                result = myCluster.TakeNodeOnlineEnd(cookie, 500);
            }
            Assert.Equal(ManagementErrorCode.None, result);
            WaitFor(() => myStates[serverName] == NodeState.Online);
            // The gateway part comes online after the storage part, on its own request.
            using (GatewayManagement gateway = new GatewayManagement())
            {
                GatewayCluster gatewayCluster = gateway.AddCluster(ourMulticastAddress);
                // Here the first End call is expected to finish within its 5000 wait, rather than
                // being retried.
                Assert.Equal(ManagementErrorCode.Pending, gatewayCluster.TakeNodeOnlineBegin(serverName, out cookie));
                Assert.Equal(ManagementErrorCode.None, gatewayCluster.TakeNodeOnlineEnd(cookie, 5000));
                gateway.RemoveCluster(gatewayCluster);
            }

            // A fresh config object, so the assertion sees only what GetServerConfig returns.
            var readConfig = new ObjectStoreServerConfig();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetServerConfig(serverName, readConfig));
            Assert.True(readConfig.WriteCache);
        }

        [Fact]
        public void DiscoveryReportsTheNodeClockAndTheOpenSshConsole()
        {
            uint serverName = ServerName("node3");
            WaitFor(() => myDiscovered.ContainsKey(serverName));
            // The clock tab compares each node's time with the others'; node3 keeps this machine's time,
            // node2 runs a minute ahead and has lost its NTP server, as the settings file gives them.
            Assert.InRange(myDiscovered[serverName].Item2.ToUniversalTime(), DateTime.UtcNow.AddSeconds(-5), DateTime.UtcNow.AddSeconds(5));
            // Masks out all but the Ssh bit: the console is expected to be closed before the test
            // opens it.
            Assert.Equal(ServiceIssues.None, myDiscovered[serverName].Item1 & ServiceIssues.Ssh);
            WaitFor(() => myDiscovered.ContainsKey(ServerName("node2")));
            Assert.InRange(myDiscovered[ServerName("node2")].Item2.ToUniversalTime(), DateTime.UtcNow.AddSeconds(55), DateTime.UtcNow.AddSeconds(65));
            Assert.Equal(ServiceIssues.NTP, myDiscovered[ServerName("node2")].Item1);

            // SetConsoleStatus returns a ManagementError, compared by reference with
            // ManagementError.None. Discovery then raises the Ssh issue bit while the console is
            // open and clears it once the console is closed.
            Assert.Same(ManagementError.None, myBootstrap.SetConsoleStatus(serverName, true));
            WaitFor(() => (myDiscovered[serverName].Item1 & ServiceIssues.Ssh) == ServiceIssues.Ssh);
            Assert.Same(ManagementError.None, myBootstrap.SetConsoleStatus(serverName, false));
            WaitFor(() => (myDiscovered[serverName].Item1 & ServiceIssues.Ssh) == ServiceIssues.None);
        }

        [Fact]
        public void DeletingOldLogsDropsTheRowsBeforeTheChosenDay()
        {
            uint serverName = ServerName("node1");
            // The thread dump writes rows into node1's bootstrap system log, so today's file is
            // not empty before the deletion.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GenerateThreadDump(serverName, SoftwareComponent.ObjectStore));
            Assert.True(ReadTodaysLog("node1").Count > 0);

            ulong cookie;
            // The cutoff is a minute past local now, so every row written so far falls before it.
            // All that remains afterwards is the single row reporting the deletion.
            ManagementErrorCode result = myCluster.DeleteLogBegin(serverName, LogTarget.Bootstrap, LogType.System, DateTime.Now.AddMinutes(1), out cookie);
            while (result == ManagementErrorCode.Pending)
            {
                // This loop pauses 50 ms between End calls.
                Thread.Sleep(50);
                result = myCluster.DeleteLogEnd(cookie, 500);
            }
            Assert.Equal(ManagementErrorCode.None, result);
            BootLogItem left = Assert.Single(ReadTodaysLog("node1"));
            Assert.EndsWith("log lines deleted", left.Description);
            // A request for LogTarget.None is refused at Begin; only a non-None code is checked.
            Assert.NotEqual(ManagementErrorCode.None, myCluster.DeleteLogBegin(serverName, LogTarget.None, LogType.System, DateTime.Now, out cookie));
        }

        [Fact]
        public void UploadIsATrafficRowOfTheNodesThatHoldACopy()
        {
            Guid fileID;
            // Uploads 100 bytes through the client API, connecting on loopback to the same
            // multicast group.
            using (var storage = new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
                fileID = TalderixAppApiTests.Upload(storage, new byte[100]);

            // The storage log of every node, found by the file id, as ServerClusterLogControl reads it.
            List<TrafficLogItem> rows = new[] { "node1", "node2", "node3" }.SelectMany(theHostName => ReadTodaysTraffic(theHostName, LogTarget.ObjectStore, fileID.ToString())).ToList();
            // At least one of the three nodes must log an Info row for the Write that names the
            // file id.
            Assert.Contains(rows, theRow => theRow.Level == LogLevel.Info && theRow.Method == "Write" && theRow.Description.Contains(fileID.ToString()));
        }

        [Fact]
        public void DiskTakenOfflineIsAWarningRowOfTheStorageLog()
        {
            ulong cookie;
            // Taking node2's storage slot 1 offline adds exactly one Warn row to that node's
            // object store traffic log.
            Assert.Equal(ManagementErrorCode.Pending, myCluster.TakeDiskOfflineBegin(ServerName("node2"), DiskSlotType.Storage, 1, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.TakeDiskOfflineEnd(cookie, 5000));

            // "Only warnings" keeps the traffic rows of level Warn.
            TrafficLogItem warning = Assert.Single(ReadTodaysTraffic("node2", LogTarget.ObjectStore, ""), theRow => theRow.Level == LogLevel.Warn);
            Assert.Equal("Disk", warning.Method);
            Assert.Contains("disk Offline", warning.Description);
        }

        [Fact]
        public void RemovedDiskIsNewAndIsInitializedAgain()
        {
            uint serverName = ServerName("node2");
            ulong cookie;
            // The disk in slot 2 is taken offline before it is removed. Once removed, it is listed
            // among the unused disks in the New state.
            Assert.Equal(ManagementErrorCode.Pending, myCluster.TakeDiskOfflineBegin(serverName, DiskSlotType.Storage, 2, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.TakeDiskOfflineEnd(cookie, 5000));
            Assert.Equal(ManagementErrorCode.Pending, myCluster.RemoveDiskBegin(serverName, DiskSlotType.Storage, 2, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.RemoveDiskEnd(cookie, 5000));

            var disks = new List<DiskInfo>();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetUnusedDisks(serverName, disks));
            DiskInfo removed = disks.Single(theDisk => theDisk.SlotState == DiskSlotState.New);
            // The removed disk is initialized back into slot 2 using the host, bus, target and LUN
            // reported for it.
            Assert.Equal(ManagementErrorCode.Pending, myCluster.InitializeDiskBegin(serverName, DiskSlotType.Storage, 2, removed.DiskHost, removed.DiskBus, removed.DiskTarget, removed.DiskLun, 0, 255, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.InitializeDiskEnd(cookie, 5000));

            var slots = new List<DiskInfo>();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
            // xUnit compares the two arrays element by element, so both the slot state and the
            // disk target must match.
            Assert.Equal(new object[] { DiskSlotState.Online, removed.DiskTarget }, new object[] { slots.Single(theDisk => theDisk.Slot == 2).SlotState, slots.Single(theDisk => theDisk.Slot == 2).DiskTarget });
        }

        [Fact]
        public void RetiredDiskStaysOutOfService()
        {
            uint serverName = ServerName("node1");
            ulong cookie;
            // Retiring slot 3 leaves it Retired. After that, taking it online or retiring it again
            // both fail with InvalidDiskState.
            Assert.Equal(ManagementErrorCode.Pending, myCluster.RetireDiskBegin(serverName, DiskSlotType.Storage, 3, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.RetireDiskEnd(cookie, 5000));
            var slots = new List<DiskInfo>();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
            Assert.Equal(DiskState.Retired, slots.Single(theDisk => theDisk.Slot == 3).State);

            Assert.Equal(ManagementErrorCode.InvalidDiskState, myCluster.TakeDiskOnline(serverName, DiskSlotType.Storage, 3));
            Assert.Equal(ManagementErrorCode.InvalidDiskState, myCluster.RetireDisk(serverName, DiskSlotType.Storage, 3));
            // The call without Begin/End answers at once, and it still works on slot 4.
            Assert.Equal(ManagementErrorCode.None, myCluster.RetireDisk(serverName, DiskSlotType.Storage, 4));
        }

        /// <summary>
        /// The disk pages and the retire capacity check read each disk's used bytes: an object's
        /// bytes on each node that holds a copy. StatusMonitor reads a node's slots again when its
        /// slot checksum changes.
        /// </summary>
        [Fact]
        public void UploadedObjectUsesDiskSpaceOnTheNodesThatHoldItsCopies()
        {
            string[] hostNames = { "node1", "node2", "node3", "node5", "node6" };
            // Sums UsedSpace over the storage slots of five nodes, leaving node4 out.
            Func<long> used = () => hostNames.Sum(theHostName =>
            {
                var slots = new List<DiskInfo>();
                Assert.Equal(ManagementErrorCode.None, myCluster.GetDiskSlots(ServerName(theHostName), DiskSlotType.Storage, slots));
                return slots.Sum(theDisk => theDisk.UsedSpace);
            });
            // Waits until all five nodes have reported a checksum, then takes a snapshot to
            // compare against after the upload.
            WaitFor(() => hostNames.All(theHostName => myChecksums.ContainsKey(ServerName(theHostName))));
            var checksums = new Dictionary<uint, Guid>(myChecksums);
            long before = used();
            using (var storage = new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
                TalderixAppApiTests.Upload(storage, new byte[5000]);
            // The 5000-byte object is stored as three copies, so the total grows by 3 × 5000 =
            // 15000 bytes.
            Assert.Equal(before + 3 * 5000, used());
            // Exactly three nodes, those holding a copy, must report a changed slot checksum.
            WaitFor(() => hostNames.Count(theHostName => myChecksums[ServerName(theHostName)] != checksums[ServerName(theHostName)]) == 3);
        }

        [Fact]
        public void ClearedDiskIsTakenOfflineThenInitializedIntoItsSlot()
        {
            uint serverName = ServerName("node2");
            var slots = new List<DiskInfo>();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
            // The host, bus, target and LUN are read before the disk is taken offline, so the same
            // disk can be initialized back into slot 1.
            DiskInfo disk = slots.Single(theDisk => theDisk.Slot == 1);

            ulong cookie;
            Assert.Equal(ManagementErrorCode.Pending, myCluster.TakeDiskOfflineBegin(serverName, DiskSlotType.Storage, 1, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.TakeDiskOfflineEnd(cookie, 5000));
            Assert.Equal(ManagementErrorCode.Pending, myCluster.InitializeDiskBegin(serverName, DiskSlotType.Storage, 1, disk.DiskHost, disk.DiskBus, disk.DiskTarget, disk.DiskLun, 0, 255, out cookie));
            Assert.Equal(ManagementErrorCode.None, myCluster.InitializeDiskEnd(cookie, 5000));

            slots.Clear();
            Assert.Equal(ManagementErrorCode.None, myCluster.GetDiskSlots(serverName, DiskSlotType.Storage, slots));
            DiskInfo cleared = slots.Single(theDisk => theDisk.Slot == 1);
            Assert.Equal(new object[] { DiskSlotState.Online, disk.DiskTarget }, new object[] { cleared.SlotState, cleared.DiskTarget });
        }
    }
}
