/*
 * Drives the management library against the simulated cluster described by the settings file. It
 * covers bootstrap discovery, storage and gateway status reports, disk and node commands,
 * bootstrap package updates and resets, and stopping of callbacks. Most tests start a manager with
 * a callback that records each server's latest report in a concurrent dictionary keyed by server
 * name, then wait for the reports they need. They then issue commands and wait for the change to
 * show in a later report. Expected values come from the node elements of the settings, loaded once
 * into static fields, and every cluster added is taken down with PrepareRemoveCluster then
 * RemoveCluster before its manager is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using Xunit;
using static BraroTix.Tests.BootstrapNodeTests;

namespace BraroTix.Tests
{
    /// <summary>
    /// The management library (ManagementAPI) on the simulated cluster of
    /// tests/BraroTix.Tests/cluster.xml, driven as StatusMonitor drives it but with a short interval.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class ManagementApiTests
    {
        /// <summary>
        /// Report interval handed to every Start call; StopAndRemoveClusterStopTheCallbacks sleeps
        /// five of these, 100 ms, to see that no further call arrives.
        /// </summary>
        const int Interval = 20;
        /// <summary>
        /// Root of the settings document, read once for the class; every expected address,
        /// hostname, version and disk count below comes from its node elements.
        /// </summary>
        static readonly XElement ourSettings = ClusterSettings.Load().Root;
        /// <summary>
        /// The cluster element's multicast attribute is the address every manager in this class
        /// adds its cluster on.
        /// </summary>
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ourSettings.Element("cluster").Attribute("multicast"));

        static XElement Node(string theHostName)
        {
            // Single throws when no node element, or more than one, carries the hostname, so a
            // misspelt name fails the test at once.
            return ourSettings.Elements("node").Single(theNode => (string)theNode.Attribute("hostname") == theHostName);
        }

        /// <summary>
        /// A version as the settings file gives it, in the layout Common.GetVersionFromLong reads.
        /// </summary>
        static ulong Version(XElement theNode, string theComponent)
        {
            // System.Version.Parse needs two to four dot-separated numbers, so a missing or
            // malformed attribute throws here.
            System.Version version = System.Version.Parse((string)theNode.Attribute(theComponent));
            return ((ulong)version.Major << 56) | ((ulong)version.Minor << 48) | ((ulong)version.Build << 32) | (uint)version.Revision;
        }

        /// <summary>
        /// Starts the status reports of the test cluster; theStatus keeps the latest node state and
        /// storage slot checksum of every node reported.
        /// </summary>
        static StorageCluster StartStatus(StorageManagement theManagement, ConcurrentDictionary<uint, Tuple<NodeState, Guid>> theStatus)
        {
            // The callback overwrites its server's entry on every report, so after a wait the
            // dictionary holds each node's latest state and slot checksum.
            theManagement.Start((theServerName, theAddress, theServerStatus) => theStatus[theServerName] = Tuple.Create(theServerStatus.Node.State, theServerStatus.StorageDiskSlotChecksum), Interval);
            // The cluster is added after Start has set the callback and is returned so the caller
            // can issue commands and later remove it.
            return theManagement.AddCluster(ourMulticastAddress);
        }

        static void Remove(StorageManagement theManagement, StorageCluster theCluster)
        {
            // Every test that adds a cluster ends through this pair, preparing removal before
            // removing.
            theManagement.PrepareRemoveCluster(theCluster);
            theManagement.RemoveCluster(theCluster);
        }

        [Fact]
        public void DiscoveryReportsEveryConfiguredNodeWithItsVersions()
        {
            // Keyed by server name; each value holds the nine fields the assertions read, in the
            // order the lambda lists them.
            var discovered = new ConcurrentDictionary<uint, object[]>();
            using (BootstrapManagement bootstrap = new BootstrapManagement())
            {
                // Only some of the callback's seventeen parameters are kept: public and private
                // address, hostname, the firmware, ISO, kernel, object store and gateway versions,
                // and the OS type.
                Assert.Equal(ManagementErrorCode.None, bootstrap.Start((theServerName, theIP, thePrivateIP, theHostName, theFirmware, theMulticastIP, theComponents, theISO, theKernel, theObjectStore, theGateway, theIssues, theUpdating, theProgress, theNodeTime, theStartTime, theOs) =>
                    discovered[theServerName] = new object[] { new IPAddress(theIP), new IPAddress(thePrivateIP), theHostName, theFirmware, theISO, theKernel, theObjectStore, theGateway, theOs }, Interval));
                // Waits until as many servers as there are node elements in the settings have been
                // discovered; the manager is disposed before the assertions read the recorded
                // values.
                WaitFor(() => discovered.Count == ourSettings.Elements("node").Count());
            }

            foreach (XElement node in ourSettings.Elements("node"))
            {
                // Indexing throws if a configured node was never discovered, which fails the test.
                object[] report = discovered[ServerName((string)node.Attribute("hostname"))];
                Assert.Equal(IPAddress.Parse((string)node.Attribute("address")), report[0]);
                Assert.Equal(IPAddress.Parse((string)node.Attribute("private")), report[1]);
                Assert.Equal((string)node.Attribute("hostname"), report[2]);
                // Skip(3) leaves the firmware, ISO, kernel, object store and gateway versions and
                // the OS, compared in that order with the packed settings values and Linux.
                Assert.Equal(new object[] { Version(node, "firmware"), Version(node, "iso"), Version(node, "kernel"), Version(node, "objectStore"), Version(node, "gateway"), OsType.Linux }, report.Skip(3));
            }
        }

        [Fact]
        public void StatusReportsTheNodesOfTheClusterWithNodeAndDiskState()
        {
            // Storage reports keep node state and slot checksum; gateway reports are kept apart
            // with node state only.
            var status = new ConcurrentDictionary<uint, Tuple<NodeState, Guid>>();
            var gatewayNodes = new ConcurrentDictionary<uint, NodeState>();
            using (StorageManagement storage = new StorageManagement())
            using (GatewayManagement gateway = new GatewayManagement())
            {
                StorageCluster cluster = StartStatus(storage, status);
                gateway.Start((theServerName, theAddress, theStatus) => gatewayNodes[theServerName] = theStatus.Node.State, Interval);
                GatewayCluster gatewayCluster = gateway.AddCluster(ourMulticastAddress);
                // Waits only for node6 in the storage reports and node2 in the gateway reports
                // before both clusters are taken down.
                WaitFor(() => status.ContainsKey(ServerName("node6")) && gatewayNodes.ContainsKey(ServerName("node2")));
                // The gateway cluster goes through the same prepare-then-remove pair as the
                // storage cluster.
                gateway.PrepareRemoveCluster(gatewayCluster);
                gateway.RemoveCluster(gatewayCluster);
                Remove(storage, cluster);
            }

            Assert.Equal(NodeState.Online, status[ServerName("node1")].Item1);
            Assert.NotEqual(Guid.Empty, status[ServerName("node1")].Item2);
            // node4 must not appear among the storage reports gathered before removal.
            Assert.False(status.ContainsKey(ServerName("node4")));
            // Keys are sorted because ConcurrentDictionary enumerates in no defined order; exactly
            // node1 and node2 must have sent gateway reports.
            Assert.Equal(new[] { ServerName("node1"), ServerName("node2") }, gatewayNodes.Keys.OrderBy(theServerName => theServerName));
        }

        [Fact]
        public void DiskTakenOfflineThenOnlineShowsInTheNextStatus()
        {
            var status = new ConcurrentDictionary<uint, Tuple<NodeState, Guid>>();
            uint serverName = ServerName("node2");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = StartStatus(storage, status);
                WaitFor(() => status.ContainsKey(serverName));
                // Checksum recorded before any disk command; the later waits compare against it.
                Guid online = status[serverName].Item2;

                // Slot 2 counted from one, as CallersNumberDiskSlotsFromOne shows; the change
                // shows in the next status as a different checksum.
                Assert.Equal(ManagementErrorCode.None, cluster.TakeDiskOffline(serverName, DiskSlotType.Storage, 2));
                WaitFor(() => status[serverName].Item2 != online);
                // A second offline request on the same slot is refused with InvalidDiskState,
                // since the disk is already offline.
                Assert.Equal(ManagementErrorCode.InvalidDiskState, cluster.TakeDiskOffline(serverName, DiskSlotType.Storage, 2));

                Assert.Equal(ManagementErrorCode.None, cluster.TakeDiskOnline(serverName, DiskSlotType.Storage, 2));
                // Bringing the slot back restores the very checksum seen before, so the checksum
                // follows slot state rather than counting changes.
                WaitFor(() => status[serverName].Item2 == online);
                Remove(storage, cluster);
            }
        }

        [Fact]
        public void NodeTakenOnlineShowsInTheNextStatus()
        {
            var status = new ConcurrentDictionary<uint, Tuple<NodeState, Guid>>();
            uint serverName = ServerName("node5");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = StartStatus(storage, status);
                WaitFor(() => status.ContainsKey(serverName));
                // node5 is first reported Offline in the simulated cluster, which makes it the
                // node to take online here.
                Assert.Equal(NodeState.Offline, status[serverName].Item1);

                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOnline(serverName));
                WaitFor(() => status[serverName].Item1 == NodeState.Online);
                Remove(storage, cluster);
            }
        }

        [Fact]
        public void EndReturnsPendingWhileTheRequestRunsThenItsResult()
        {
            uint serverName = ServerName("node6");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                // A cookie no request was given yields NotFound, even with a wait of 0.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.TakeNodeOnlineEnd(ulong.MaxValue, 0));

                ulong cookie;
                // Begin returns Pending rather than None and hands back the cookie that End is
                // polled with.
                Assert.Equal(ManagementErrorCode.Pending, cluster.TakeNodeOnlineBegin(serverName, out cookie));
                // With a wait of 0, End reports Pending while the request is still running.
                Assert.Equal(ManagementErrorCode.Pending, cluster.TakeNodeOnlineEnd(cookie, 0));
                // A wait of 5000 lets the same cookie return the request's result, None here.
                Assert.Equal(ManagementErrorCode.None, cluster.TakeNodeOnlineEnd(cookie, 5000));
                // A request that has ended is forgotten, and an online node refuses to be taken online.
                Assert.Equal(ManagementErrorCode.NotFound, cluster.TakeNodeOnlineEnd(cookie, 0));
                Assert.Equal(ManagementErrorCode.InvalidNodeState, cluster.TakeNodeOnlineBegin(serverName, out cookie));
                Remove(storage, cluster);
            }
        }

        [Fact]
        public void CallersNumberDiskSlotsFromOne()
        {
            uint serverName = ServerName("node1");
            using (StorageManagement storage = new StorageManagement())
            {
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                // The storageDisks attribute gives the slot count; valid slot numbers run from 1
                // to that count.
                int slots = (int)Node("node1").Attribute("storageDisks");
                Assert.Equal(ManagementErrorCode.None, cluster.IdentifyDisk(serverName, DiskSlotType.Storage, 1, true));
                Assert.Equal(ManagementErrorCode.None, cluster.IdentifyDisk(serverName, DiskSlotType.Storage, (ushort)slots, true));
                // One past the last slot and slot 0 are both InvalidArgument: with 12 disks, slots
                // 1 and 12 pass while 0 and 13 fail.
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.IdentifyDisk(serverName, DiskSlotType.Storage, (ushort)(slots + 1), true));
                Assert.Equal(ManagementErrorCode.InvalidArgument, cluster.IdentifyDisk(serverName, DiskSlotType.Storage, 0, true));
                // Turns identification off again for both slots lit above; these results are not
                // checked.
                cluster.IdentifyDisk(serverName, DiskSlotType.Storage, 1, false);
                cluster.IdentifyDisk(serverName, DiskSlotType.Storage, (ushort)slots, false);
                Remove(storage, cluster);
            }
        }

        [Fact]
        public void BootstrapCommandsReachTheNode()
        {
            uint serverName = ServerName("node2");
            // Latest update flag, start time and firmware, object store and gateway versions per
            // server, each overwritten on every discovery.
            var updating = new ConcurrentDictionary<uint, bool>();
            var started = new ConcurrentDictionary<uint, DateTime>();
            var versions = new ConcurrentDictionary<uint, ulong[]>();
            using (BootstrapManagement bootstrap = new BootstrapManagement())
            {
                bootstrap.Start((theServerName, theIP, thePrivateIP, theHostName, theFirmware, theMulticastIP, theComponents, theISO, theKernel, theObjectStore, theGateway, theIssues, theUpdating, theProgress, theNodeTime, theStartTime, theOs) =>
                {
                    versions[theServerName] = new[] { theFirmware, theObjectStore, theGateway };
                    updating[theServerName] = theUpdating;
                    started[theServerName] = theStartTime;
                }, Interval);
                WaitFor(() => started.ContainsKey(serverName));
                // Start time before the update; a later restart must report a greater one.
                DateTime startTime = started[serverName];

                // Without a package there is nothing to update. This one, in the layout
                // UpdateFirmwareWindow reads, holds no gateway.
                Assert.Equal(ManagementErrorCode.NotFound, bootstrap.UpdateFirmware(serverName));
                // A fresh GUID name in the temp folder keeps runs from clashing over the package
                // file.
                string package = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
                using (ZipArchive archive = ZipFile.Open(package, ZipArchiveMode.Create))
                {
                    foreach (string part in new[] { "ObjectStore", "Bootstrap" })
                        using (var writer = new StreamWriter(archive.CreateEntry(part + "/Linux64/Version").Open()))
                            writer.Write("4.3.330.100\n");
                }
                ManagementErrorCode uploaded = bootstrap.UploadFirmwareFile(serverName, package);
                // The file is deleted before the result is asserted, so a failed upload still
                // leaves no package behind.
                File.Delete(package);
                Assert.Equal(ManagementErrorCode.None, uploaded);
                // With the uploaded package in place, the call that gave NotFound now succeeds.
                Assert.Equal(ManagementErrorCode.None, bootstrap.UpdateFirmware(serverName));
                // The update must first be seen in progress before the test waits for its end.
                WaitFor(() => updating[serverName]);
                // The update ends with the node's restart, which brings the package's versions.
                WaitFor(() => !updating[serverName] && started[serverName] > startTime);
                startTime = started[serverName];
                ulong version = (4ul << 56) | (3ul << 48) | (330ul << 32) | 100;
                // Firmware and object store now report the package version, while the gateway,
                // absent from the package, keeps the version from the settings.
                Assert.Equal(new[] { version, version, Version(Node("node2"), "gateway") }, versions[serverName]);

                // A short pause so the start time after the reset can be later than the one just
                // recorded.
                Thread.Sleep(5);
                Assert.Equal(ManagementErrorCode.None, bootstrap.ResetNode(serverName, BootstrapResetType.Reset));
                // The reset shows only as a newer start time in the reports.
                WaitFor(() => started[serverName] > startTime);

                Assert.Equal(ManagementErrorCode.None, bootstrap.GenerateThreadDump(serverName, SoftwareComponent.ObjectStore));
                // ToServerName of the multicast address gives a server name no node has, so the
                // reset finds nothing.
                Assert.Equal(ManagementErrorCode.NotFound, bootstrap.ResetNode(ClusterSettings.ToServerName(ourMulticastAddress), BootstrapResetType.Reset));
            }
            // The next test finds the node's versions as the settings file gives them.
            SimulatedCluster.Reset();
        }

        [Fact]
        public void ManagementStartsOnlyOnAnAddressOfThisMachine()
        {
            // Management is started on the multicast address, which is not an address of any
            // interface on this machine.
            using (Management management = new Management())
            {
                // The native InitializationFailed has no public code, so ToError gives UnknownError.
                Assert.Equal(ManagementErrorCode.UnknownError, management.Start(ourMulticastAddress));
            }

            var interfaces = new List<NetworkInfo>();
            // GetNetworkInterfaces fills the caller's list and returns an error code.
            Assert.Equal(ManagementErrorCode.None, Management.GetNetworkInterfaces(interfaces));
            // Each Address converts through the IPAddress constructor, and the loopback address
            // must be among them.
            Assert.Contains(interfaces, theInterface => new IPAddress(theInterface.Address).Equals(IPAddress.Loopback));
        }

        [Fact]
        public void StopAndRemoveClusterStopTheCallbacks()
        {
            // Counters are bumped with Interlocked inside the callbacks and read directly by the
            // test.
            int discoveries = 0;
            int reports = 0;
            using (BootstrapManagement bootstrap = new BootstrapManagement())
            using (StorageManagement storage = new StorageManagement())
            {
                bootstrap.Start((theServerName, theIP, thePrivateIP, theHostName, theFirmware, theMulticastIP, theComponents, theISO, theKernel, theObjectStore, theGateway, theIssues, theUpdating, theProgress, theNodeTime, theStartTime, theOs) => Interlocked.Increment(ref discoveries), Interval);
                storage.Start((theServerName, theAddress, theStatus) => Interlocked.Increment(ref reports), Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                WaitFor(() => discoveries > 0 && reports > 0);

                // Bootstrap is stopped with Stop while storage is stopped by removing its cluster;
                // both must end their callbacks.
                bootstrap.Stop();
                Remove(storage, cluster);
                // Counts taken right after stopping, compared again after five intervals with no
                // call expected in between.
                int stoppedDiscoveries = discoveries;
                int stoppedReports = reports;
                Thread.Sleep(5 * Interval);
                Assert.Equal(stoppedDiscoveries, discoveries);
                Assert.Equal(stoppedReports, reports);
            }
        }
    }
}
