/*
 * Exercises the gateway management API against the simulated cluster described by the settings
 * file. xUnit builds a new instance for each test: the constructor starts a GatewayManagement and
 * registers the cluster by its multicast address, and Dispose tears both down and resets the
 * simulation, so no test sees another's domains or objects. The status callback handed to Start
 * keeps each node's latest counters in myStatus, which the counter tests poll through
 * BootstrapNodeTests.WaitFor. Helpers create file systems through DomainManagement, upload through
 * a CalbezoStorageCluster client and map settings hostnames to server names. The tests then read
 * domains, network configuration, folder envelopes, object data and debug file information back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Debug;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.TALDERIXAppAPI;
using Xunit;
using FileInfo = TALDERIX.TALDERIXApp.ManagementAPI.FileInfo;

namespace BraroTix.Tests
{
    /// <summary>
    /// DomainManagement, PolicyManagement and DebugManagement on the simulated cluster of
    /// tests/BraroTix.Tests/cluster.xml, as the file-system wizard and tab, DownloadFileWindow,
    /// the antivirus settings and VerifyClusterWindow drive them. The cluster is started afresh
    /// after each test.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class DomainDebugTests : IDisposable
    {
        /// <summary>
        /// Loaded once and shared by every test and static helper: the cluster element supplies the
        /// multicast address and the copy count, and the node elements supply hostname, private,
        /// address, cluster and roles.
        /// </summary>
        static readonly XElement ourSettings = ClusterSettings.Load().Root;
        /// <summary>
        /// One address names the cluster for AddCluster, for CreateDomain's storage cluster and for
        /// the data-path clients.
        /// </summary>
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ourSettings.Element("cluster").Attribute("multicast"));

        readonly GatewayManagement myGateway = new GatewayManagement();
        /// <summary>
        /// Set from AddCluster in the constructor; every Get*Management call in the tests works on
        /// this cluster.
        /// </summary>
        readonly GatewayCluster myCluster;
        /// <summary>
        /// The latest gateway status of each node: the file systems it counts, its reads and their bytes.
        /// </summary>
        readonly ConcurrentDictionary<uint, ulong[]> myStatus = new ConcurrentDictionary<uint, ulong[]>();

        public DomainDebugTests()
        {
            // The callback replaces the node's whole array on each status update. Column 0 holds
            // active domains, column 1 file-system reads and column 2 read bytes, which are the
            // indices the tests read. A concurrent dictionary is used because updates arrive from
            // the gateway while a test is reading.
            myGateway.Start((theServerName, theAddress, theStatus) => myStatus[theServerName] = new[] { theStatus.NumberOfActiveDomains, theStatus.Filesystem_Read, theStatus.CosTotalReadBytes }, 20);
            myCluster = myGateway.AddCluster(ourMulticastAddress);
        }

        public void Dispose()
        {
            // Teardown runs in the reverse order of setup: the cluster is prepared for removal and
            // removed, then the gateway is stopped. The simulation is reset last so the next test
            // starts from an empty cluster.
            myGateway.PrepareRemoveCluster(myCluster);
            myGateway.RemoveCluster(myCluster);
            myGateway.Stop();
            SimulatedCluster.Reset();
        }

        static uint PrivateServerName(string theHostName)
        {
            // Single throws unless exactly one node has this hostname. The node's private
            // attribute is used, not its address attribute, so the result can differ from
            // StorageServerNames and from BootstrapNodeTests.ServerName.
            return ClusterSettings.ToServerName(IPAddress.Parse((string)ourSettings.Elements("node").Single(theNode => (string)theNode.Attribute("hostname") == theHostName).Attribute("private")));
        }

        /// <summary>
        /// The storage server names of the cluster, as VerifyClusterWindow lists them.
        /// </summary>
        static List<int> StorageServerNames()
        {
            // Nodes without a cluster attribute are skipped. The roles check is a substring match,
            // and a clustered node must carry a roles attribute. Names come from each node's
            // address attribute and are cast to int because DebugManagement takes int lists.
            return ourSettings.Elements("node").Where(theNode => (string)theNode.Attribute("cluster") != null && ((string)theNode.Attribute("roles")).Contains("ObjectStore"))
                .Select(theNode => (int)ClusterSettings.ToServerName(IPAddress.Parse((string)theNode.Attribute("address")))).ToList();
        }

        /// <summary>
        /// Writes the bytes as a new object through the data path, as UploadFileWindow does.
        /// </summary>
        static Guid Upload(byte[] theData)
        {
            // The client lives for this single upload only and is disposed as soon as the object
            // id is returned.
            using (CalbezoStorageCluster storage = new CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
                return TalderixAppApiTests.Upload(storage, theData);
        }

        /// <summary>
        /// The wizard's steps: the file system, its share, a group and a member.
        /// </summary>
        static Guid CreateFileSystem(DomainManagement theDomains, string theName)
        {
            // Any error code other than None fails the calling test at once, so the returned id
            // always names a domain with an export.
            Guid domainId;
            // The domain is enabled, has Tier0 as its default tier and has the UseHomeDir flag,
            // which the listing and property tests read back.
            var metadata = new GatewayDomainMetadata { Enabled = true, DefaultTier = ObjectTier.Tier0, Flags = GatewayDomainFlags.UseHomeDir };
            Assert.Equal(ManagementErrorCode.None, theDomains.CreateDomain(ourMulticastAddress.Address, theName, metadata, out domainId));
            // The export is SMB, is named after the domain plus "share" (fs1 gives fs1share) and
            // carries NFSAllowRootAccess. It is what makes the root folder report HasExport.
            Assert.Equal(ManagementErrorCode.None, theDomains.CreateDomainExport(domainId, Guid.Empty, theName + "share", GatewayExportType.SMB, null, "", "", "", null, "", null, "", GatewayExportFlags.NFSAllowRootAccess, true));
            return domainId;
        }

        [Fact]
        public void DomainExportGroupAndMemberAreCreatedAndSeenByGetDomains()
        {
            DomainManagement domains = myCluster.GetDomainManagement();
            Guid first = CreateFileSystem(domains, "fs1");
            Guid second = CreateFileSystem(domains, "fs2");

            var list = new List<GatewayDomain>();
            uint count;
            Assert.Equal(ManagementErrorCode.None, domains.GetDomains(1, list, out count));
            Assert.Equal(2u, count);
            Assert.Equal(new[] { first }, list.Select(theDomain => theDomain.DomainId));
            Assert.Equal(ManagementErrorCode.None, domains.GetDomains(count, list, out count));
            Assert.Equal(new[] { "fs1", "fs2" }, list.Select(theDomain => theDomain.Name));
            Assert.Equal(GatewayDomainFlags.UseHomeDir, list[0].Flags);
            Assert.Equal(ourMulticastAddress.Address, list[0].StorageCluster);

            GatewayDomain domain;
            GatewayDomainMetadata metadata;
            Assert.Equal(ManagementErrorCode.None, domains.GetDomain(second, out domain, out metadata));
            Assert.Equal(ObjectTier.Tier0, metadata.DefaultTier);

            Guid groupId;
            Guid memberId;
            Assert.Equal(ManagementErrorCode.None, domains.CreateDomainGroup(first, "users", new GatewayDomainGroupMetadata(), out groupId));
            Assert.Equal(ManagementErrorCode.None, domains.CreateDomainMember(first, "admin", "secret", new GatewayDomainMemberMetadata { MainGroup = groupId }, out memberId));
            Assert.NotEqual(Guid.Empty, memberId);
            // "Users" clashes with the existing "users", so group names are compared without
            // regard to case.
            Assert.Equal(ManagementErrorCode.AlreadyExists, domains.CreateDomainGroup(first, "Users", new GatewayDomainGroupMetadata(), out groupId));
            // A second domain called fs1 on the same storage cluster is refused; groupId is only
            // reused as the out argument.
            Assert.Equal(ManagementErrorCode.AlreadyExists, domains.CreateDomain(ourMulticastAddress.Address, "fs1", new GatewayDomainMetadata(), out groupId));
        }

        /// <summary>
        /// GatewayNode hands the count on as the cluster's NumFileSystem, which opens the File
        /// Systems tab instead of the wizard.
        /// </summary>
        [Fact]
        public void GatewayStatusCountsTheFileSystems()
        {
            CreateFileSystem(myCluster.GetDomainManagement(), "fs1");
            // Both reporting nodes must each count exactly one active domain before the wait ends.
            BootstrapNodeTests.WaitFor(() => myStatus.Count == 2 && myStatus.Values.All(theStatus => theStatus[0] == 1));
        }

        /// <summary>
        /// The wizard sets a gateway's public IP of a file system; the configuration page,
        /// NetworkCommon and the support bundle read it back as a server name. NetworkCommon takes
        /// the netmask of the node's management and private addresses from the interface holding
        /// each: subnets of their own, apart from the file system's; ports give bit/s.
        /// </summary>
        [Fact]
        public void PublicIPSetForAGatewayIsReadInItsNetworkConfig()
        {
            DomainManagement domains = myCluster.GetDomainManagement();
            Guid domainId = CreateFileSystem(domains, "fs1");
            // The address and netmask are given as IPAddress.Address values on network 2, a subnet
            // apart from the node's own interfaces.
            var item = new GatewayDomainGatewayPublicIPItem { NetworkId = 2, PublicIP = IPAddress.Parse("127.0.30.1").Address, PublicNetmask = IPAddress.Parse("255.255.255.0").Address };
            Assert.Equal(ManagementErrorCode.None, domains.SetDomainInformation(BootstrapNodeTests.ServerName("node1"), domainId, new GatewayDomainGatewayMetadata { ComputerName = "fs1", IPs = new[] { item } }));

            var config = new GatewayNetworkConfig();
            Assert.Same(ManagementError.None, myCluster.GetServerNetworkConfig(BootstrapNodeTests.ServerName("node1"), config));
            GatewayPublicIP publicIP = Assert.Single(config.PublicIPs);
            Assert.Equal(new object[] { domainId, "fs1", 2, 0x7F001E01L, 0xFFFFFF00L }, new object[] { publicIP.DomainId, publicIP.HostName, publicIP.IPs[0].NetworkId, publicIP.IPs[0].PublicIP, publicIP.IPs[0].PublicNetmask });
            Assert.Equal(new[] { "127.0.10.0", "127.0.20.0" }, config.Interfaces.Take(2).Select(theInterface => new IPAddress(theInterface.Address.Single() & theInterface.Netmask.Single()).ToString()));
            // 10000000000 bit/s is 10 Gbit/s on every interface.
            Assert.All(config.Interfaces, theInterface => Assert.Equal(10000000000UL, theInterface.LinkSpeed));
            config = new GatewayNetworkConfig();
            Assert.Same(ManagementError.None, myCluster.GetServerNetworkConfig(BootstrapNodeTests.ServerName("node2"), config));
            Assert.Empty(config.PublicIPs);
        }

        [Fact]
        public void FileSystemListsTheRootFolderThenWhatLiesUnderIt()
        {
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            DomainManagement domains = myCluster.GetDomainManagement();
            Guid domainId = CreateFileSystem(domains, "fs1");
            var roots = new List<GatewayFilesystemNode>();
            uint count;
            // Guid.Empty as the parent asks for the domain's root; a limit of 1 is enough because
            // a domain has one root folder.
            Assert.Equal(ManagementErrorCode.None, domains.ListDomainFilesystem(domainId, Guid.Empty, 1, roots, out count));
            GatewayFilesystemNode root = Assert.Single(roots);
            Assert.Equal("fs1", root.Name);
            Assert.Equal(GatewayFilesystemNodeType.Directory, root.Type);
            Assert.True(root.HasExport);

            // A client of the share writes a file into the root folder.
            SimulatedCluster storage = SimulatedCluster.Find(ourMulticastAddress);
            Guid fileId = Guid.NewGuid();
            // Making root.Id the parent puts the object into the root folder's listing; with only
            // oaInitialized set, it lists as a File.
            storage.CreateObject(fileId, MeltaNex.ObjectAttributes.oaInitialized, root.Id);
            storage.WriteObject(fileId, new byte[1000]);

            var entries = new List<GatewayFilesystemNode>();
            // Listing root.Id now gives the objects under the root, up to 64 of them.
            Assert.Equal(ManagementErrorCode.None, domains.ListDomainFilesystem(domainId, root.Id, 64, entries, out count));
            Assert.Equal(GatewayFilesystemNodeType.File, Assert.Single(entries).Type);

            GatewayFilesystemNodeDetailed detailed;
            // The properties are asked of node1 by its private server name.
            Assert.Equal(ManagementErrorCode.None, domains.GetFileProperties(root.Id, PrivateServerName("node1"), out detailed));
            Assert.Equal(1UL, detailed.FileCount);
            // The folder's own envelope, which records the file, counts too.
            Assert.Equal(1000UL + detailed.Size, detailed.UsedSize);
            // EnvelopeWindow finds the holders of the copies among the cluster's private server
            // names and shows the folder's times, mode, tier (its file system's) and coding.
            uint[] members = new[] { "node1", "node2", "node3", "node5", "node6" }.Select(PrivateServerName).ToArray();
            // Only holders among the listed private names are counted, and that count must equal
            // the cluster's configured number of copies.
            Assert.Equal((int)ourSettings.Element("cluster").Attribute("copies"), detailed.Object_ServerNames.Count(theName => members.Contains((uint)theName)));
            Assert.All(new[] { detailed.CreateDate, detailed.ModifyDate, detailed.MetadataDate, detailed.AccessDate }, theDate => Assert.InRange(theDate, start, DateTime.UtcNow));
            // The mode is masked with 0x1FF to keep the permission bits, and 0x1ED is octal 755.
            Assert.Equal(new object[] { 0x1ED, ObjectTier.Tier0, ObjectEncoding.Copies_3 }, new object[] { detailed.Mode & 0x1FF, detailed.Object_Tier, detailed.Object_FileCoding });

            // The folder's envelope is an object of the store, as EnvelopeWindow reads it.
            byte[] buffer = new byte[16];
            uint read;
            uint remaining;
            // Reading the folder's id from offset 0 yields its envelope bytes, which begin with
            // the "ENV" magic that EnvelopeParserTests' Begin also writes.
            Assert.Equal(ManagementErrorCode.None, domains.ReadObjectData(root.Id, 0, buffer, out read, out remaining));
            Assert.Equal("ENV", System.Text.Encoding.ASCII.GetString(buffer, 0, 3));
        }

        [Fact]
        public void FolderEnvelopeRecordsTheFolderCreatedUnderIt()
        {
            DomainManagement domains = myCluster.GetDomainManagement();
            var roots = new List<GatewayFilesystemNode>();
            uint count;
            // The new file system's id goes straight into the listing; roots[0] is then its root
            // folder.
            Assert.Equal(ManagementErrorCode.None, domains.ListDomainFilesystem(CreateFileSystem(domains, "fs1"), Guid.Empty, 1, roots, out count));
            // A client of the share makes a folder in the root folder.
            Guid folderId = Guid.NewGuid();
            SimulatedCluster.Find(ourMulticastAddress).CreateObject(folderId, MeltaNex.ObjectAttributes.oaFile | MeltaNex.ObjectAttributes.oaInitialized, roots[0].Id);

            // EnvelopeWindow downloads the root folder's envelope through the data path and parses it.
            byte[] envelope;
            using (CalbezoStorageCluster storage = new CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress))
                envelope = TalderixAppApiTests.Download(storage, roots[0].Id);
            var contents = new List<EnvelopeContentSimple>();
            Assert.Equal(EnvelopeParser.Result.Success, EnvelopeParser.GetEnvelopeContent(envelope, contents));
            EnvelopeContentSimple content = Assert.Single(contents);
            // The envelope records the new folder under its id, with the id's string form as its
            // name.
            Assert.Equal(new object[] { folderId, folderId.ToString(), NodeType.NodeType_Directory }, new object[] { content.Id, content.Name, content.Type });
        }

        [Fact]
        public void ObjectWrittenThroughTheDataPathReadsBackInPieces()
        {
            byte[] data = Enumerable.Range(0, 2500).Select(theIndex => (byte)theIndex).ToArray();
            Guid fileID = Upload(data);
            DomainManagement domains = myCluster.GetDomainManagement();

            var read = new MemoryStream();
            byte[] buffer = new byte[1024];
            uint bytesRead;
            uint bytesRemaining;
            // If every read fills the buffer, the 2500 bytes come back as 1024, 1024 and 452
            // bytes, and a fourth read at offset 2500 returns 0 to end the loop.
            Assert.Equal(ManagementErrorCode.None, domains.ReadObjectData(fileID, 0, buffer, out bytesRead, out bytesRemaining));
            // The first read gives the object's size, as DownloadFileWindow takes it.
            Assert.Equal((uint)data.Length, bytesRemaining);
            ulong offset = 0;
            // A read of 0 bytes marks the end of the object; offset advances by exactly what was
            // returned.
            while (bytesRead > 0)
            {
                read.Write(buffer, 0, (int)bytesRead);
                offset += bytesRead;
                Assert.Equal(ManagementErrorCode.None, domains.ReadObjectData(fileID, offset, buffer, out bytesRead, out bytesRemaining));
            }
            Assert.Equal(data, read.ToArray());
        }

        /// <summary>
        /// The gateway charts and statistics show the reads the gateway served; DownloadFileWindow
        /// reads into a 1 MiB buffer.
        /// </summary>
        [Fact]
        public void DownloadGrowsTheGatewayReadCounters()
        {
            Guid fileID = Upload(new byte[3000]);
            // Both nodes must have reported before the baseline is taken, otherwise the totals
            // could miss one node's counters.
            BootstrapNodeTests.WaitFor(() => myStatus.Count == 2);
            // The totals are summed over all nodes because any gateway may serve the read.
            Func<int, ulong> total = theColumn => myStatus.Values.Aggregate(0ul, (theSum, theStatus) => theSum + theStatus[theColumn]);
            ulong reads = total(1);
            ulong bytes = total(2);
            uint bytesRead;
            uint bytesRemaining;
            // The 1 MiB buffer holds all 3000 bytes, so one read is expected: reads grow by 1 and
            // bytes by 3000.
            Assert.Equal(ManagementErrorCode.None, myCluster.GetDomainManagement().ReadObjectData(fileID, 0, new byte[1024 * 1024], out bytesRead, out bytesRemaining));
            BootstrapNodeTests.WaitFor(() => total(1) == reads + 1 && total(2) == bytes + 3000);
        }

        [Fact]
        public void UnknownDomainFolderOrObjectIsNotFound()
        {
            DomainManagement domains = myCluster.GetDomainManagement();
            Guid domainId = CreateFileSystem(domains, "fs1");
            GatewayDomain domain;
            GatewayDomainMetadata metadata;
            Assert.Equal(ManagementErrorCode.NotFound, domains.GetDomain(Guid.NewGuid(), out domain, out metadata));
            // On NotFound the out domain is left null.
            Assert.Null(domain);
            uint count;
            // The domain exists but the parent folder does not.
            Assert.Equal(ManagementErrorCode.NotFound, domains.ListDomainFilesystem(domainId, Guid.NewGuid(), 64, new List<GatewayFilesystemNode>(), out count));
            GatewayFilesystemNodeDetailed detailed;
            Assert.Equal(ManagementErrorCode.NotFound, domains.GetFileProperties(Guid.NewGuid(), PrivateServerName("node1"), out detailed));
            uint read;
            uint remaining;
            Assert.Equal(ManagementErrorCode.NotFound, domains.ReadObjectData(Guid.NewGuid(), 0, new byte[16], out read, out remaining));
            Guid groupId;
            Assert.Equal(ManagementErrorCode.NotFound, domains.CreateDomainGroup(Guid.NewGuid(), "users", new GatewayDomainGroupMetadata(), out groupId));
            Assert.Equal(ManagementErrorCode.NotFound, domains.SetDomainInformation(PrivateServerName("node1"), domainId, new GatewayDomainGatewayMetadata()));
        }

        [Fact]
        public void AntivirusSettingsAreVerifiedByTheCluster()
        {
            PolicyManagement policies = myCluster.GetPolicyManagement();
            // The servers as AntivirusServer.GetConnectionString builds them, the last ';' trimmed.
            Assert.Equal(ManagementErrorCode.None, policies.VerifyAntivirusConfiguration(1, "Server:127.0.40.1:1344;Server:127.0.40.2:1344", 30, 300).Code);
        }

        [Fact]
        public void FileListsShowTheCopiesAndSynchronizeAddsThem()
        {
            Guid fileID = Upload(new byte[] { 1, 2, 3 });
            List<int> servers = StorageServerNames();
            int copies = (int)ourSettings.Element("cluster").Attribute("copies");
            using (DebugManagement debug = new DebugManagement())
            {
                Assert.Equal(ManagementErrorCode.None, debug.Start(ourMulticastAddress));
                var infos = new Dictionary<int, FileInfo>();
                // Every storage server is asked, and infos gets one entry per server holding a
                // copy, so after the upload its count equals the configured copies.
                Assert.Equal(ManagementErrorCode.None, debug.GetFileInfo(fileID, servers, servers, infos, true));
                Assert.Equal(copies, infos.Count);
                FileInfo copy = infos.Values.First();
                Assert.Equal(3UL, copy.Size);
                Assert.Equal(TALDERIX.TALDERIXApp.ManagementAPI.FileState.NONE, copy.State);

                // Each holder lists the object when it scans the whole index range.
                AsyncResult result = null;
                // ref result receives the request handle that EndGetFileList and ForgetRequest
                // need.
                Assert.Equal(ManagementErrorCode.None, debug.BeginGetFileList((uint)copy.ServerName, 0, 0, 0, 0, 0xFF, 0xFF, 0xF, false, ref result));
                var files = new List<FileInfo>();
                byte privateId;
                byte prefixId;
                byte uniqueId;
                Assert.Equal(ManagementErrorCode.None, debug.EndGetFileList(result, files, out privateId, out prefixId, out uniqueId));
                Assert.Contains(files, theFile => theFile.FileID == fileID);
                // The scan reports zeros for all three ids it returns.
                Assert.Equal(new byte[] { 0, 0, 0 }, new[] { privateId, prefixId, uniqueId });
                // The handle is released once its results have been collected.
                debug.ForgetRequest(result);

                // Synchronizing to every storage server must leave a copy on each of them, which
                // the next GetFileInfo shows.
                Assert.Equal(ManagementErrorCode.None, debug.Synchronize(fileID, servers.ToArray()));
                infos.Clear();
                Assert.Equal(ManagementErrorCode.None, debug.GetFileInfo(fileID, servers, servers, infos, true));
                Assert.Equal(servers.Count, infos.Count);
                // The ServerNames of a copy list every holder, so its length also equals the
                // number of storage servers.
                Assert.Equal(servers.Count, infos.Values.First().ServerNames.Length);

                Assert.Equal(ManagementErrorCode.NotFound, debug.Synchronize(Guid.NewGuid(), servers));
                Assert.Equal(ManagementErrorCode.NotFound, debug.GetFileInfo(Guid.NewGuid(), servers, servers, infos, true));

                // A request still held when the manager stops is forgotten without the native side.
                result = null;
                Assert.Equal(ManagementErrorCode.None, debug.BeginGetFileList((uint)copy.ServerName, 0, 0, 0, 0, 0xFF, 0xFF, 0xF, false, ref result));
                debug.Stop();
                debug.ForgetRequest(result);
            }
        }
    }
}
