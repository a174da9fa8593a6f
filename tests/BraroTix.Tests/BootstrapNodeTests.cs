/*
 * Drives node set-up and log commands of a BootstrapManagement against the simulated cluster, then
 * reads the effect back through the interface list, discovery reports, log reads or error codes.
 * The constructor starts discovery with a callback that keeps, per server name, the latest host
 * name and start time in myDiscovered. Tests poll that map through WaitFor, and WaitForRestart
 * waits until a start time is strictly later than one seen before. Address and ServerName look a
 * node up by host name in the shared settings. Dispose stops discovery before resetting the
 * cluster, so no change a test makes reaches the next test in the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using Xunit;

namespace BraroTix.Tests
{
    /// <summary>
    /// BootstrapManagement's node set-up and logs on the simulated cluster of
    /// tests/BraroTix.Tests/cluster.xml, as ConfigServerWindow, NetworkAdvancedWindow, ServerControl
    /// and SupportWindow drive them. Tests that change a node start the cluster afresh after.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class BootstrapNodeTests : IDisposable
    {
        /// <summary>
        /// Passed as the second argument of every Start call. The waits in the joined-node test
        /// span 5 * Interval milliseconds, which is 100 ms at 20.
        /// </summary>
        const int Interval = 20;
        /// <summary>
        /// Loaded once and shared by every test. The root holds a cluster element and node elements
        /// with hostname, address and private attributes.
        /// </summary>
        static readonly XElement ourSettings = ClusterSettings.Load().Root;
        /// <summary>
        /// The tests use this address as a server name that matches no node, and expect NotFound
        /// for it.
        /// </summary>
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ourSettings.Element("cluster").Attribute("multicast"));

        /// <summary>
        /// xUnit builds a new test-class instance for each test, so every test gets its own manager
        /// and discovery map.
        /// </summary>
        readonly BootstrapManagement myBootstrap = new BootstrapManagement();
        /// <summary>
        /// The latest discovery report of each server name: host name and start time.
        /// </summary>
        readonly ConcurrentDictionary<uint, Tuple<string, DateTime>> myDiscovered = new ConcurrentDictionary<uint, Tuple<string, DateTime>>();

        /// <summary>
        /// Of the callback's seventeen arguments only the server name, host name and start time are
        /// kept.
        /// </summary>
        public BootstrapNodeTests()
        {
            myBootstrap.Start((theServerName, theIP, thePrivateIP, theHostName, theFirmware, theMulticastIP, theComponents, theISO, theKernel, theObjectStore, theGateway, theIssues, theUpdating, theProgress, theNodeTime, theStartTime, theOs) =>
                myDiscovered[theServerName] = Tuple.Create(theHostName, theStartTime), Interval);
        }

        public void Dispose()
        {
            // Discovery is stopped before the reset, so no report from this test's manager arrives
            // against the restored cluster.
            myBootstrap.Stop();
            SimulatedCluster.Reset();
        }

        internal static IPAddress Address(string theHostName)
        {
            // Single throws unless exactly one node element carries the host name. For example,
            // "node4" yields the parsed address attribute of node4's element.
            return IPAddress.Parse((string)ourSettings.Elements("node").Single(theNode => (string)theNode.Attribute("hostname") == theHostName).Attribute("address"));
        }

        internal static uint ServerName(string theHostName)
        {
            // Discovery entries and the commands keyed by server name use the value derived here
            // from the node's address, so the key changes when the address does.
            return ClusterSettings.ToServerName(Address(theHostName));
        }

        internal static void WaitFor(Func<bool> theCondition)
        {
            // SpinUntil keeps calling the condition for up to 5000 ms and returns false on
            // timeout, which fails the test. Conditions must therefore be cheap and have no side
            // effects.
            Assert.True(SpinWait.SpinUntil(theCondition, 5000));
        }

        List<NetworkInfo> Interfaces(string theHostName)
        {
            var interfaces = new List<NetworkInfo>();
            // Callers index the returned list by position (ports[0] is the interface holding the
            // address), so its order matters to the tests.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetNetworkInterfaces(Address(theHostName), interfaces).Code);
            return interfaces;
        }

        /// <summary>
        /// Waits for a discovery report after theTime, as WaitForNewServerNode waits for a new
        /// bootstrap start date.
        /// </summary>
        void WaitForRestart(uint theServerName, DateTime theTime)
        {
            // ContainsKey comes first so the indexer cannot throw before the node's first report.
            // The comparison is strict, so the report already seen at theTime does not count.
            WaitFor(() => myDiscovered.ContainsKey(theServerName) && myDiscovered[theServerName].Item2 > theTime);
        }

        [Fact]
        public void BondAndVlanChangesShowInTheInterfacesAndDiscovery()
        {
            uint serverName = ServerName("node4");
            List<NetworkInfo> ports = Interfaces("node4");
            WaitFor(() => myDiscovered.ContainsKey(serverName));
            // The start time from before the change. WaitForRestart needs a report with a later
            // one.
            DateTime started = myDiscovered[serverName].Item2;
            // Gives the clock a few milliseconds past the recorded start time before the bond
            // command, since WaitForRestart accepts only a strictly later start time.
            Thread.Sleep(5);

            var config = new BondConfiguration { Mode = 4, XmitHashPolicy = 1, LacpRate = 1, MiiMon = 100 };
            // Bonds the third and fourth interfaces, chosen by MAC address. The test then expects
            // the node to report a new start time before the bond appears.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.CreateBondInterface(Address("node4"), config, new List<ulong> { ports[2].MacAddress, ports[3].MacAddress }).Code);
            WaitForRestart(serverName, started);
            NetworkInfo bond = Interfaces("node4").Single(theInterface => theInterface.Flags == NetworkInfoFlag.Master);
            Assert.Equal((byte)4, bond.BondMode);
            // Both slaves must name the bond's Index as their parent. The two-element array
            // matches the two bonded ports.
            Assert.Equal(new[] { bond.Index, bond.Index }, Interfaces("node4").Where(theInterface => theInterface.Flags == NetworkInfoFlag.Slave).Select(theInterface => theInterface.ParentIndex));

            Assert.Equal(ManagementErrorCode.None, myBootstrap.CreateVLANInterface(Address("node4"), bond.Name, 100).Code);
            NetworkInfo vlan = Interfaces("node4").Single(theInterface => theInterface.Flags == NetworkInfoFlag.VLAN);
            Assert.Equal((short)100, vlan.VlanId);
            // A second VLAN with the same parent and id gives AlreadyExists, not a duplicate
            // interface.
            Assert.Equal(ManagementErrorCode.AlreadyExists, myBootstrap.CreateVLANInterface(Address("node4"), bond.Name, 100).Code);
            Assert.Equal(ManagementErrorCode.None, myBootstrap.DeleteVLANInterface(Address("node4"), vlan.Name).Code);

            // Deleting the bond by its MAC must free both slaves. Every interface returns to flag
            // None and the count returns to the original port count, so no bond or VLAN is left.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.DeleteBondInterface(Address("node4"), bond.MacAddress).Code);
            Assert.All(Interfaces("node4"), theInterface => Assert.Equal(NetworkInfoFlag.None, theInterface.Flags));
            Assert.Equal(ports.Count, Interfaces("node4").Count);

            // Unlike the other network commands, this one is addressed by server name. The MTU
            // flag selects which field of the configuration is applied.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ModifyNetworkInterface(serverName, NetworkInterfaceIPFlags.MTU, new NetworkConfiguration { TargetName = "eth1", MTU = 9000 }).Code);
            Assert.Equal((ushort)9000, Interfaces("node4").Single(theInterface => theInterface.Name == "eth1").MTU);
        }

        [Fact]
        public void BondNeedsTwoFreeInterfaces()
        {
            List<NetworkInfo> ports = Interfaces("node4");
            var config = new BondConfiguration();
            // A single interface is not enough for a bond.
            Assert.Equal(ManagementErrorCode.InvalidArgument, myBootstrap.CreateBondInterface(Address("node4"), config, new List<ulong> { ports[2].MacAddress }).Code);
            // The second interface holds the private address, which only the first may bring.
            Assert.Equal(ManagementErrorCode.InvalidArgument, myBootstrap.CreateBondInterface(Address("node4"), config, new List<ulong> { ports[0].MacAddress, ports[1].MacAddress }).Code);
            // 1ul matches no interface's MAC, so the error is NotFound rather than
            // InvalidArgument.
            Assert.Equal(ManagementErrorCode.NotFound, myBootstrap.CreateBondInterface(Address("node4"), config, new List<ulong> { ports[2].MacAddress, 1ul }).Code);
            // None of the refused bonds may leave an interface behind.
            Assert.Equal(ports.Count, Interfaces("node4").Count);
        }

        [Fact]
        public void HostnameAndManagementAddressShowInDiscovery()
        {
            uint serverName = ServerName("node4");
            Assert.Equal(ManagementErrorCode.None, myBootstrap.SetHostname(Address("node4"), "storage4").Code);
            // The new host name reaches the discovery report of the unchanged server name.
            WaitFor(() => myDiscovered.ContainsKey(serverName) && myDiscovered[serverName].Item1 == "storage4");
            // A name starting with a hyphen is refused.
            Assert.Equal(ManagementErrorCode.InvalidHostname, myBootstrap.SetHostname(Address("node4"), "-storage4").Code);

            IPAddress newAddress = IPAddress.Parse("127.0.10.44");
            var config = new NetworkConfiguration { TargetName = "eth0", IpAddress = newAddress.Address, SubnetMask = IPAddress.Parse("255.0.0.0").Address };
            Assert.Equal(ManagementErrorCode.None, myBootstrap.SetManagementIP(Address("node4"), config, "ntp.local").Code);
            // A new management address gives a new server name, so the wait is on the key derived
            // from newAddress, not on the old one.
            WaitFor(() => myDiscovered.ContainsKey(ClusterSettings.ToServerName(newAddress)));
            // The host name set before the address change carries over.
            Assert.Equal("storage4", myDiscovered[ClusterSettings.ToServerName(newAddress)].Item1);
            var interfaces = new List<NetworkInfo>();
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetNetworkInterfaces(newAddress, interfaces).Code);
            Assert.Equal(newAddress.Address, interfaces[0].Address);
            // The old address answers no more, and no two nodes share an address.
            Assert.Equal(ManagementErrorCode.NotFound, myBootstrap.SetHostname(Address("node4"), "storage4").Code);
            // Moving node4 onto node1's address is refused with AlreadyExists.
            Assert.Equal(ManagementErrorCode.AlreadyExists, myBootstrap.SetManagementIP(newAddress, new NetworkConfiguration { TargetName = "eth0", IpAddress = Address("node1").Address }, "").Code);
        }

        [Fact]
        public void JoinedNodeRefusesAConfigureAndUnconfiguredLeavesTheClusterStatus()
        {
            uint serverName = ServerName("node5");
            var reported = new ConcurrentDictionary<uint, DateTime>();
            using (StorageManagement storage = new StorageManagement())
            {
                // Stamps the local time of each status report per server name. The unconfigure
                // check compares these stamps.
                storage.Start((theServerName, theAddress, theStatus) => reported[theServerName] = DateTime.UtcNow, Interval);
                StorageCluster cluster = storage.AddCluster(ourMulticastAddress);
                // A status report from node5 shows it has joined the cluster before ConfigureNode
                // is tried.
                WaitFor(() => reported.ContainsKey(serverName));
                var privateConfig = new NetworkConfiguration { TargetName = "eth0", IpAddress = Address("node5").Address, SubnetMask = IPAddress.Parse("255.0.0.0").Address };
                // A node already in a cluster refuses to be configured.
                Assert.Equal(ManagementErrorCode.AlreadyJoined, myBootstrap.ConfigureNode(serverName, SoftwareComponent.ObjectStore, true, privateConfig, privateConfig, ClusterSettings.ToServerName(ourMulticastAddress), 200, 0).Code);

                Assert.Equal(ManagementErrorCode.None, myBootstrap.UnconfigureNode(serverName).Code);
                DateTime unconfigured = DateTime.UtcNow;
                // node1's next report, some intervals after the unconfigure, gives node5 time to
                // send any report still due.
                WaitFor(() => reported[ServerName("node1")] > unconfigured.AddMilliseconds(5 * Interval));
                DateTime lastReport = reported[serverName];
                DateTime later = DateTime.UtcNow;
                // A second span of the same length without a new node5 stamp shows that node5 has
                // left the status reports.
                WaitFor(() => reported[ServerName("node1")] > later.AddMilliseconds(5 * Interval));
                Assert.Equal(lastReport, reported[serverName]);
                // Unconfiguring twice gives NotJoined.
                Assert.Equal(ManagementErrorCode.NotJoined, myBootstrap.UnconfigureNode(serverName).Code);
                // In these tests a manager gets PrepareRemoveCluster before RemoveCluster only
                // where Start was called on it.
                storage.PrepareRemoveCluster(cluster);
                storage.RemoveCluster(cluster);
            }
        }

        [Fact]
        public void LogIsListedByDayAndReadInPieces()
        {
            uint serverName = ServerName("node1");
            // SupportWindow dumps both parts; the gateway part is down.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ResetNode(serverName, BootstrapResetType.KillGateway));
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GenerateThreadDump(serverName, SoftwareComponent.Integrated));
            // The failed command writes an Error row that the log must contain.
            Assert.Equal(ManagementErrorCode.InvalidHostname, myBootstrap.SetHostname(Address("node1"), "bad_name").Code);
            var files = new List<LogFile>();
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetLogInfo(serverName, LogTarget.Bootstrap, LogType.System, files));
            LogFile file = Assert.Single(files);
            // The single file is today's log, by UTC date.
            Assert.Equal(DateTime.UtcNow.Date, file.Date);

            // Pieces of 16 bytes, each read from the position the last one gave, until none is left.
            var pieces = new List<byte>();
            byte[] buffer = new byte[16];
            ulong position = 0;
            uint written;
            do
            {
                // Each call gives the bytes written and the position to pass next. The loop ends
                // on a read of 0 bytes. For a 40-byte log that means reads of 16, 16, 8 and then
                // 0.
                Assert.Equal(ManagementErrorCode.None, myBootstrap.ReadLog(serverName, LogTarget.Bootstrap, LogType.System, file.Date, position, "", buffer, (uint)buffer.Length, out written, out position));
                pieces.AddRange(buffer.Take((int)written));
            }
            while (written > 0);
            // The pieces added up must be the length GetLogInfo reported.
            Assert.Equal(file.Length, pieces.Count);
            string log = Encoding.UTF8.GetString(pieces.ToArray());
            Assert.Contains("|Info|node1|Bootstrap|Thread dump of ObjectStore (node state Online), Gateway (node state Offline)\n", log);
            Assert.Contains("|Error|node1|Bootstrap|Command set host name bad_name failed: InvalidHostname", log);

            ulong cookie;
            byte[] whole = new byte[file.Length];
            // A filtered read begins as Pending and returns a cookie that the matching ReadLogEnd
            // waits on.
            Assert.Equal(ManagementErrorCode.Pending, myBootstrap.ReadLogBegin(serverName, LogTarget.Bootstrap, LogType.System, file.Date, 0, "Thread dump", (uint)whole.Length, out cookie));
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ReadLogEnd(cookie, 5000, whole, (uint)whole.Length, out written, out position));
            // Reading from 0, the position returned equals the number of bytes written.
            Assert.Equal(position, written);
            // The filter keeps only rows that contain the text.
            Assert.All(Encoding.UTF8.GetString(whole, 0, (int)written).Split('\n', StringSplitOptions.RemoveEmptyEntries), theRow => Assert.Contains("Thread dump", theRow));
            // A cookie serves one ReadLogEnd. A second gives NotFound.
            Assert.Equal(ManagementErrorCode.NotFound, myBootstrap.ReadLogEnd(cookie, 0, whole, (uint)whole.Length, out written, out position));
        }

        [Fact]
        public void DeletedLogIsGoneAndALogWithNothingWrittenHasNoFiles()
        {
            uint serverName = ServerName("node2");
            var files = new List<LogFile>();
            // A log that nothing has been written to lists no files at all.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetLogInfo(serverName, LogTarget.Gateway, LogType.Traffic, files));
            Assert.Empty(files);
            // No file exists for yesterday, so NotFound is returned.
            Assert.Equal(ManagementErrorCode.NotFound, myBootstrap.DeleteLog(serverName, LogTarget.Bootstrap, LogType.System, new List<DateTime> { DateTime.UtcNow.Date.AddDays(-1) }));
            Assert.Equal(ManagementErrorCode.None, myBootstrap.DeleteLog(serverName, LogTarget.Bootstrap, LogType.System, new List<DateTime> { DateTime.UtcNow.Date }));
            // The list is reused. After today's file is deleted it must come back empty.
            Assert.Equal(ManagementErrorCode.None, myBootstrap.GetLogInfo(serverName, LogTarget.Bootstrap, LogType.System, files));
            Assert.Empty(files);
        }

        [Fact]
        public void ConfigFileIsReadForTheSupportBundle()
        {
            // A 128 KiB area, read from offset 0 in one call.
            byte[] area = new byte[128 * 1024];
            uint written;
            ulong position;
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ReadConfigFile(ServerName("node1"), ConfigFile.ObjectStore_Server, 0, area, (uint)area.Length, out written, out position));
            // Before any configuration is set the file names the node's own addresses.
            string file = Encoding.UTF8.GetString(area, 0, (int)written);
            Assert.Contains("ManagementIp=" + Address("node1") + "\n", file);
            Assert.Contains("ServerIp=" + (string)ourSettings.Elements("node").Single(theNode => (string)theNode.Attribute("hostname") == "node1").Attribute("private") + "\n", file);
        }

        [Fact]
        public void ObjectsStayReadableAfterTheirNodesChangeTheirManagementAddresses()
        {
            using (var cluster = new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
            {
                // The uploaded file must survive every primary node moving to a new management
                // address.
                Guid fileID = TalderixAppApiTests.Upload(cluster, new byte[] { 1, 2, 3 });
                foreach (string hostName in new[] { "node1", "node2", "node3", "node5", "node6" })
                {
                    // The address is built from the host name's digit, so "node3" becomes
                    // 127.0.11.3.
                    var config = new NetworkConfiguration { TargetName = "eth0", IpAddress = IPAddress.Parse("127.0.11." + hostName.Substring(4)).Address, SubnetMask = IPAddress.Parse("255.0.0.0").Address };
                    Assert.Equal(ManagementErrorCode.None, myBootstrap.SetManagementIP(Address(hostName), config, "").Code);
                }
                using (var fileInfo = cluster.GetFileInfo(fileID))
                    Assert.True(fileInfo.Exists);
            }
        }

        [Fact]
        public void ResetAndShutdownAreRequestsAndAShutDownNodeAnswersNothing()
        {
            uint serverName = ServerName("node4");
            ulong cookie;
            // Reset is a request: Begin returns Pending and a cookie, and End waits up to 5000 ms
            // for it.
            Assert.Equal(ManagementErrorCode.Pending, myBootstrap.ResetNodeBegin(serverName, BootstrapResetType.Reset, out cookie));
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ResetNodeEnd(cookie, 5000));
            // An unknown server is refused at Begin, so no cookie is used.
            Assert.Equal(ManagementErrorCode.NotFound, myBootstrap.ResetNodeBegin(ClusterSettings.ToServerName(ourMulticastAddress), BootstrapResetType.Reset, out cookie));

            Assert.Equal(ManagementErrorCode.Pending, myBootstrap.ShutdownNodeBegin(serverName, out cookie));
            Assert.Equal(ManagementErrorCode.None, myBootstrap.ShutdownNodeEnd(cookie, 5000));
            // After shutdown the node is still known but answers nothing, so commands fail with
            // NetworkFailed rather than NotFound.
            Assert.Equal(ManagementErrorCode.NetworkFailed, myBootstrap.SetConsoleStatus(serverName, true).Code);
            Assert.Equal(ManagementErrorCode.NetworkFailed, myBootstrap.GetNetworkInterfaces(Address("node4"), new List<NetworkInfo>()).Code);
            Assert.Equal(ManagementErrorCode.NetworkFailed, myBootstrap.GetLogInfo(serverName, LogTarget.Bootstrap, LogType.System, new List<LogFile>()));
        }

        [Fact]
        public void LocalAddressIsTheOneManagementStartedOnAndFirmwareFilesMustExist()
        {
            using (Management management = new Management())
            {
                // GetLocalIPAddress below must return the address this Management was started on.
                Assert.Equal(ManagementErrorCode.None, management.Start(Address("node3")));
                IPAddress localAddress;
                Assert.Equal(ManagementErrorCode.None, myBootstrap.GetLocalIPAddress(out localAddress));
                Assert.Equal(Address("node3"), localAddress);
            }

            // GetTempFileName creates an empty file, so the upload has a file that exists. The
            // finally block deletes it.
            string firmware = Path.GetTempFileName();
            try
            {
                Assert.Equal(ManagementErrorCode.None, myBootstrap.UploadFirmwareFile(ServerName("node1"), firmware));
                // A path with no file behind it gives InvalidArgument.
                Assert.Equal(ManagementErrorCode.InvalidArgument, myBootstrap.UploadFirmwareFile(ServerName("node1"), firmware + ".missing"));
            }
            finally
            {
                File.Delete(firmware);
            }
        }
    }
}
