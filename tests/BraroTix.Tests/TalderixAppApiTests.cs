/*
 * Exercises the object data path through CalbezoStorageCluster, connected from the loopback
 * address to the cluster's multicast address. The tests cover creating, writing, reading,
 * overwriting, truncating, reverting and deleting objects, and the error codes for missing
 * objects, read-only streams and an unnamed cluster. Upload and Download are the shared helpers:
 * Upload creates an object under a fresh GUID and writes one buffer, Download reads an object back
 * in 128 KiB chunks, and most tests compare Download's result with what they wrote. One test pairs
 * the data path with StorageManagement to watch operation counters grow, one plants objects
 * straight into the SimulatedCluster to check attributes and parents, and the last checks the
 * MeltaNexUtilCLR conversions.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Cluster.Simulation;
using TALDERIX.TALDERIXApp.TALDERIXAppAPI;
using Xunit;
using FileInfo = TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileInfo;
using FileStream = TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileStream;
using StorageCluster = TALDERIX.TALDERIXApp.ManagementAPI.Storage.StorageCluster;
using StorageManagement = TALDERIX.TALDERIXApp.ManagementAPI.Storage.StorageManagement;
using StorageOperationTypes = TALDERIX.TALDERIXApp.ManagementAPI.StorageOperationTypes;

namespace BraroTix.Tests
{
    /// <summary>
    /// The data path (TALDERIXAppAPI) on the simulated cluster of tests/BraroTix.Tests/cluster.xml,
    /// the settings file copied beside the test binaries.
    /// </summary>
    [Collection("SimulatedCluster")]
    public class TalderixAppApiTests
    {
        /// <summary>
        /// Read once from the settings; every connection below uses it as the cluster address.
        /// </summary>
        static readonly IPAddress ourMulticastAddress = IPAddress.Parse((string)ClusterSettings.Load().Root.Element("cluster").Attribute("multicast"));

        static CalbezoStorageCluster Connect()
        {
            // The second argument names the cluster; with IPAddress.Any there instead, operations
            // give FailedSession, as ClusterThatTheSettingsDoNotNameFailsEveryOperation shows.
            return new CalbezoStorageCluster(IPAddress.Loopback, ourMulticastAddress);
        }

        /// <summary>
        /// Creates the object and stores the bytes, as UploadFileWindow does for a new id.
        /// </summary>
        internal static Guid Upload(CalbezoStorageCluster theCluster, byte[] theData)
        {
            // A new GUID on each call, so no upload meets an existing object.
            Guid fileID = Guid.NewGuid();
            using (FileInfo fileInfo = theCluster.GetFileInfo(fileID))
            {
                FileStream fileStream;
                // Create hands out the write stream through the out parameter and must return
                // None.
                Assert.Equal(CalbezoError.None, fileInfo.Create(out fileStream));
                Assert.Equal(CalbezoError.None, fileStream.Write(theData, 0, theData.Length));
                // The stream is closed explicitly and its result checked; only the FileInfo is
                // disposed by the using block.
                Assert.Equal(CalbezoError.None, fileStream.Close());
            }
            return fileID;
        }

        /// <summary>
        /// Reads the whole object in chunks until a read returns 0, as DownloadEnvelope does.
        /// </summary>
        internal static byte[] Download(CalbezoStorageCluster theCluster, Guid theFileID)
        {
            using (FileInfo fileInfo = theCluster.GetFileInfo(theFileID))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                FileStream fileStream;
                // OpenRead must succeed; the stream it gives is then disposed by the inner using
                // block.
                Assert.Equal(CalbezoError.None, fileInfo.OpenRead(out fileStream));
                using (fileStream)
                {
                    // 128 KiB chunks: with full reads, 300000 bytes come back as 131072, 131072
                    // and 37856 bytes, and a fourth read of 0 ends the loop.
                    byte[] buffer = new byte[128 * 1024];
                    int bytesRead;
                    do
                    {
                        bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                        // The final 0-byte read writes nothing to the memory stream, so it needs
                        // no special case.
                        memoryStream.Write(buffer, 0, bytesRead);
                    }
                    while (bytesRead > 0);
                }
                return memoryStream.ToArray();
            }
        }

        [Fact]
        public void UploadedObjectReadsBackByteForByte()
        {
            // Each byte is i × 7 cut to 8 bits, so the pattern repeats every 256 values; 300000
            // bytes need more than one chunk in Download.
            byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            using (CalbezoStorageCluster cluster = Connect())
            {
                Guid fileID = Upload(cluster, data);

                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    Assert.True(fileInfo.Exists);
                    // FileSize is the number of bytes written, as ulong.
                    Assert.Equal((ulong)data.Length, fileInfo.FileSize);
                    // After Create, Write and Close the attributes are exactly oaInitialled, with
                    // no other flag set.
                    Assert.Equal(ObjectAttributes.oaInitialled, fileInfo.Attributes);
                }
                Assert.Equal(data, Download(cluster, fileID));
            }
        }

        [Fact]
        public void WritingInPlaceKeepsTheTailUntilSetLengthCutsIt()
        {
            using (CalbezoStorageCluster cluster = Connect())
            {
                Guid fileID = Upload(cluster, new byte[] { 1, 2, 3, 4, 5, 6 });
                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    FileStream fileStream;
                    // OpenWrite positions the stream at offset 0 of the existing six bytes.
                    Assert.Equal(CalbezoError.None, fileInfo.OpenWrite(out fileStream));
                    // Overwrites the first two bytes: 1,2,3,4,5,6 becomes 9,9,3,4,5,6, and Length
                    // stays 6.
                    fileStream.Write(new byte[] { 9, 9 }, 0, 2);
                    Assert.Equal(6, fileStream.Length);
                    // SetLength(3) cuts the tail, leaving 9,9,3.
                    fileStream.SetLength(3);
                    fileStream.Close();
                }
                Assert.Equal(new byte[] { 9, 9, 3 }, Download(cluster, fileID));

                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    FileStream fileStream;
                    fileInfo.OpenWrite(out fileStream);
                    // Growing with SetLength pads with zero bytes: 9,9,3 becomes 9,9,3,0,0.
                    fileStream.SetLength(5);
                    fileStream.Close();
                }
                Assert.Equal(new byte[] { 9, 9, 3, 0, 0 }, Download(cluster, fileID));
            }
        }

        [Fact]
        public void RevertDropsTheWritesSinceOpen()
        {
            using (CalbezoStorageCluster cluster = Connect())
            {
                Guid fileID = Upload(cluster, new byte[] { 1, 2, 3 });
                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    FileStream fileStream;
                    fileInfo.OpenWrite(out fileStream);
                    // Five bytes written from offset 0 overwrite the three stored ones and extend
                    // the object to 5.
                    fileStream.Write(new byte[] { 7, 7, 7, 7, 7 }, 0, 5);
                    // Revert returns the stream to what it held at OpenWrite: Length goes back
                    // from 5 to 3 and the stored bytes stay 1,2,3.
                    Assert.Equal(CalbezoError.None, fileStream.Revert());
                    Assert.Equal(3, fileStream.Length);
                    fileStream.Close();
                }
                Assert.Equal(new byte[] { 1, 2, 3 }, Download(cluster, fileID));
            }
        }

        /// <summary>
        /// The nodes that hold an object count the operations they serve in the storage operation
        /// counters of their status, which ObjectStoreNode.Update reads.
        /// </summary>
        [Fact]
        public void UploadGrowsTheStorageCountersInTheNextStatus()
        {
            var operations = new ConcurrentDictionary<uint, ulong[]>();
            // Only node elements with a cluster attribute are counted; the wait below needs a
            // report from each of them.
            int clusterNodes = ClusterSettings.Load().Root.Elements("node").Count(theNode => theNode.Attribute("cluster") != null);
            // Sums one counter, indexed by the operation type's integer value, over the latest
            // counters of every reporting node.
            Func<StorageOperationTypes, ulong> total = theType => operations.Values.Aggregate(0ul, (theSum, theCounters) => theSum + theCounters[(int)theType]);
            using (StorageManagement storage = new StorageManagement())
            using (CalbezoStorageCluster cluster = Connect())
            {
                // Clone stores a copy of each report's counter array, replacing that node's
                // earlier copy; 20 is the report interval.
                storage.Start((theServerName, theAddress, theStatus) => operations[theServerName] = (ulong[])theStatus.StorageOperations.Clone(), 20);
                StorageCluster storageCluster = storage.AddCluster(ourMulticastAddress);
                // SpinUntil returns false after 5000 ms without success, which fails the
                // assertion.
                Assert.True(SpinWait.SpinUntil(() => operations.Count == clusterNodes, 5000));
                // Baselines are taken before the upload, since the counters need not start at
                // zero.
                ulong creates = total(StorageOperationTypes.Create);
                ulong writes = total(StorageOperationTypes.Write);

                // Upload makes one Create and one Write call, so both totals must rise above their
                // baselines in a later report.
                Upload(cluster, new byte[] { 1, 2, 3 });
                Assert.True(SpinWait.SpinUntil(() => total(StorageOperationTypes.Create) > creates && total(StorageOperationTypes.Write) > writes, 5000));
                storage.PrepareRemoveCluster(storageCluster);
                storage.RemoveCluster(storageCluster);
            }
        }

        [Fact]
        public void DeleteRemovesTheObjectOnce()
        {
            using (CalbezoStorageCluster cluster = Connect())
            {
                Guid fileID = Upload(cluster, new byte[] { 1 });
                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    // The first delete succeeds and Exists turns false on the same FileInfo.
                    Assert.Equal(CalbezoError.None, fileInfo.Delete());
                    Assert.False(fileInfo.Exists);
                    // Deleting again gives FileNotFound rather than None.
                    Assert.Equal(CalbezoError.FileNotFound, fileInfo.Delete());
                }
                // A fresh FileInfo for the same id confirms the object is gone, not only from the
                // first handle's view.
                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    Assert.False(fileInfo.Exists);
                }
            }
        }

        [Fact]
        public void MissingObjectDoesNotExistAndCannotBeOpened()
        {
            using (CalbezoStorageCluster cluster = Connect())
            using (FileInfo fileInfo = cluster.GetFileInfo(Guid.NewGuid()))
            {
                Assert.False(fileInfo.Exists);
                // Refresh on a missing object returns FileNotFound as an error code.
                Assert.Equal(CalbezoError.FileNotFound, fileInfo.Refresh());
                FileStream fileStream;
                Assert.Equal(CalbezoError.FileNotFound, fileInfo.OpenRead(out fileStream));
                // The out stream is null when opening fails.
                Assert.Null(fileStream);
                Assert.Equal(CalbezoError.FileNotFound, fileInfo.OpenWrite(out fileStream));
            }
        }

        [Fact]
        public void StreamOpenedForReadingRefusesWrites()
        {
            using (CalbezoStorageCluster cluster = Connect())
            {
                Guid fileID = Upload(cluster, new byte[] { 1, 2 });
                using (FileInfo fileInfo = cluster.GetFileInfo(fileID))
                {
                    FileStream fileStream;
                    // Opened for reading only, so the write calls below must be refused.
                    fileInfo.OpenRead(out fileStream);
                    Assert.Equal(CalbezoError.InvalidOperation, fileStream.Write(new byte[] { 5 }, 0, 1));
                    // SetLength counts as a write too, and neither refused call changes the stored
                    // bytes checked afterwards.
                    Assert.Equal(CalbezoError.InvalidOperation, fileStream.SetLength(0));
                    fileStream.Close();
                }
                Assert.Equal(new byte[] { 1, 2 }, Download(cluster, fileID));
            }
        }

        [Fact]
        public void ClusterThatTheSettingsDoNotNameFailsEveryOperation()
        {
            using (CalbezoStorageCluster cluster = new CalbezoStorageCluster(IPAddress.Loopback, IPAddress.Any))
            using (FileInfo fileInfo = cluster.GetFileInfo(Guid.NewGuid()))
            {
                // Exists gives false rather than an error code when the cluster cannot be reached.
                Assert.False(fileInfo.Exists);
                FileStream fileStream;
                // Create and Delete both report FailedSession, and no stream is handed out.
                Assert.Equal(CalbezoError.FailedSession, fileInfo.Create(out fileStream));
                Assert.Null(fileStream);
                Assert.Equal(CalbezoError.FailedSession, fileInfo.Delete());
            }
        }

        /// <summary>
        /// ObjectInfoWindow follows an extent (bit 0x01) to its parent and reads names from an
        /// envelope (bit 0x08).
        /// </summary>
        [Fact]
        public void ObjectAttributesAndParentReachTheConsole()
        {
            // The objects are created directly in the simulated cluster, so their native
            // attributes and parent can be set without the data path.
            SimulatedCluster simulatedCluster = SimulatedCluster.Find(ourMulticastAddress);
            Guid envelopeID = Guid.NewGuid();
            Guid extentID = Guid.NewGuid();
            // The envelope has no parent, Guid.Empty; the extent below names it as its parent.
            simulatedCluster.CreateObject(envelopeID, MeltaNex.ObjectAttributes.oaFile | MeltaNex.ObjectAttributes.oaInitialized, Guid.Empty);
            simulatedCluster.CreateObject(extentID, MeltaNex.ObjectAttributes.oaBlock, envelopeID);
            using (CalbezoStorageCluster cluster = Connect())
            using (FileInfo extent = cluster.GetFileInfo(extentID))
            using (FileInfo envelope = cluster.GetFileInfo(extent.ParentID))
            {
                // Bit 0x01 is set on the extent; on the envelope bit 0x08 is set and bit 0x01 is
                // clear, the two bits the summary above names.
                Assert.Equal(0x01, (int)extent.Attributes & 0x01);
                Assert.True(envelope.Exists);
                Assert.Equal(0x08, (int)envelope.Attributes & 0x08);
                Assert.Equal(0x00, (int)envelope.Attributes & 0x01);
            }
        }

        [Fact]
        public void ConversionsPackTheFirstOctetLowAndCountSecondsFromTheEpoch()
        {
            IPAddress address = new IPAddress(new byte[] { 127, 1, 2, 3 });
            // The first octet, 0x7F, lands in the lowest byte and the last, 3, in the highest;
            // APIToSys unpacks the integer back to the same address.
            Assert.Equal(0x0302017Fu, MeltaNexUtilCLR.SysIPAddressToIntAddress(address));
            Assert.Equal(address, MeltaNexUtilCLR.APIToSys(0x0302017Fu));

            // 86400 seconds is one day past the Unix epoch, and the result carries Kind Utc rather
            // than Local or Unspecified.
            DateTime time = MeltaNexUtilCLR.APIToSys(86400L);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), time);
            Assert.Equal(DateTimeKind.Utc, time.Kind);

            // The overload for the native attribute enum maps the raw value 0x83 to oaBlock
            // together with oaForward.
            Assert.Equal(ObjectAttributes.oaBlock | ObjectAttributes.oaForward, MeltaNexUtilCLR.APIToSys((MeltaNex.ObjectAttributes)0x83));
        }
    }
}
