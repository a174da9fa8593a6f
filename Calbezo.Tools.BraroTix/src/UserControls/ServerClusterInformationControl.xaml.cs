/*
 * Renders the status panel for one cluster from a ClusterNode snapshot each time InvokeUpdate is
 * called. The license flags decide which sections run: a gateway license fills the gateway history
 * charts, CPU, cache and COS figures, and a storage license fills the storage charts, disk totals,
 * counters and replication LEDs. Ring-buffer histories are copied newest first into lists that
 * become chart ItemsSource values, and per-node figures are summed over ServerNodeList. The
 * disk-usage chart is rebuilt only when a checksum of node states and disk sizes changes. That
 * checksum and the two LED images are the only values kept between calls.
 */
using Calbezo.Tools.BraroTix.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterInformationControl.xaml
    /// </summary>
    public partial class ServerClusterInformationControl : UserControl
    {
        /// <summary>
        /// Loaded once in the constructor. Each LED image control is given the Source of one of
        /// these two images, so no new image is created per update.
        /// </summary>
        Image myLedOnImg;
        Image myLedOffImg;

        /// <summary>
        /// Holds the sum from the last disk-chart rebuild. InvokeUpdate compares it with a fresh
        /// sum and clears and re-adds the per-server bars only when node states or online disk
        /// sizes or usage change. Because it starts at 0, a first update whose sum is also 0 leaves
        /// the chart empty.
        /// </summary>
        long myDiskChartChecksum = 0;

        public ServerClusterInformationControl()
        {
            // InitializeComponent must run first, because it creates the named chart, bar and text
            // elements that InvokeUpdate writes to.
            InitializeComponent();
            // Both LED images are fetched through Resources.GetImage20x20 once per control
            // instance, not once per update.
            myLedOnImg = Classes.Resources.GetImage20x20(Common.LedOnImageName);
            myLedOffImg = Classes.Resources.GetImage20x20("LedOff.png");
        }

        //************************************************************************************************************

        internal void InvokeUpdate(ClusterNode theClusterNode)
        {
            // The catch below traces any exception in the update, and the call then returns.
            // Elements set before the throw keep their new values, and later ones still show the
            // previous update's values.
            try
            {
                //*** Header ***
                myStatusHeader.Text = theClusterNode.Name;

                // For disk chart
                long usedDiskPart = 0;
                // These storage totals are filled only inside the storage block and are read again
                // by the storage display block further down. With no storage license they stay 0
                // and are not shown.
                long usedDisk = 0;
                long totalDisk = 0;

                //****************************************************************************************
                // Read, Write, Sops, Rops Charts

                if (theClusterNode.License.ContainsGateway)
                {
                    //*******************************************************************
                    // Gateway Read/Write Chart.

                    // For chart value index
                    int index = GatewayClusterNode.ReadChartPos;

                    // Readchart.
                    List<ulong> readSource = new List<ulong>(GatewayClusterNode.ReadChartLength);
                    // Walks the ring buffer backwards from ReadChartPos, newest first, wrapping
                    // from index 0 to the last slot, and takes Length - 1 entries. With length 5
                    // and position 2 the indices read are 2, 1, 0, 4.
                    for (int i = 0; i < GatewayClusterNode.ReadChartLength - 1; i++)
                    {
                        readSource.Add(theClusterNode.GatewayClusterNode.ReadChart[index] / 1048576); // from bytes to MB.
                        index = index < 1 ? GatewayClusterNode.ReadChartLength - 1 : index - 1;
                    }
                    myReadSeries.ItemsSource = readSource;

                    // Uses two axis ticks when the axis' current range maximum is below 4,
                    // otherwise four. The same rule is applied to every history chart below.
                    if (myReadVerticalAxis.ActualRange.Maximum < 4)
                        myReadVerticalAxis.DesiredTickCount = 2;
                    else
                        myReadVerticalAxis.DesiredTickCount = 4;

                    // Writechart.
                    index = GatewayClusterNode.WriteChartPos;
                    // Uses the same newest-first walk as the read chart, starting at WriteChartPos
                    // and dividing by the same byte-to-MB factor.
                    List<ulong> writeSource = new List<ulong>(GatewayClusterNode.WriteChartLength);
                    for (int i = 0; i < GatewayClusterNode.WriteChartLength - 1; i++)
                    {
                        writeSource.Add(theClusterNode.GatewayClusterNode.WriteChart[index] / 1048576);
                        index = index < 1 ? GatewayClusterNode.WriteChartLength - 1 : index - 1;
                    }
                    myWriteSeries.ItemsSource = writeSource;

                    if (myWriteVerticalAxis.ActualRange.Maximum < 4)
                        myWriteVerticalAxis.DesiredTickCount = 2;
                    else
                        myWriteVerticalAxis.DesiredTickCount = 4;

                    // IOPSCHART
                    index = GatewayClusterNode.IopsChartPos;
                    ulong maxVal = 20;
                    List<ulong> iopsSource = new List<ulong>(GatewayClusterNode.IopsChartLength);
                    // This walk steps back before reading, so it starts one slot before
                    // IopsChartPos. With length 5 and position 2 it reads 1, 0, 4, 3. Values are
                    // plotted as stored, with no unit division.
                    for (int i = 0; i < GatewayClusterNode.IopsChartLength - 1; i++)
                    {
                        index = index < 1 ? GatewayClusterNode.IopsChartLength - 1 : index - 1;
                        iopsSource.Add(theClusterNode.GatewayClusterNode.IopsChart[index]);
                        if (theClusterNode.GatewayClusterNode.IopsChart[index] > maxVal)
                            maxVal = theClusterNode.GatewayClusterNode.IopsChart[index];
                    }
                    myIopsSeries.ItemsSource = iopsSource;

                    if (myIopsVerticalAxis.ActualRange.Maximum < 4)
                        myIopsVerticalAxis.DesiredTickCount = 2;
                    else
                        myIopsVerticalAxis.DesiredTickCount = 4;


                    // The two asynchronous replication charts are filled only when the license
                    // also has IsAsyncRepl. Otherwise their series keep whatever ItemsSource they
                    // already had.
                    if (theClusterNode.License.IsAsyncRepl)
                    {
                        // AsyncOpsCHART
                        {
                            index = GatewayClusterNode.AsyncOpsChartPos;
                            maxVal = 20;
                            List<ulong> asyncOpsSource = new List<ulong>(GatewayClusterNode.AsyncOpsChartLength);
                            // Steps back before reading, like the IOPS walk, over
                            // AsyncOpsChartLength - 1 entries.
                            for (int i = 0; i < GatewayClusterNode.AsyncOpsChartLength - 1; i++)
                            {
                                index = index < 1 ? GatewayClusterNode.AsyncOpsChartLength - 1 : index - 1;
                                asyncOpsSource.Add(theClusterNode.GatewayClusterNode.AsyncOpsChart[index]);
                                if (theClusterNode.GatewayClusterNode.AsyncOpsChart[index] > maxVal)
                                    maxVal = theClusterNode.GatewayClusterNode.AsyncOpsChart[index];
                            }
                            myAsyncOpsChartSeries.ItemsSource = asyncOpsSource;

                            if (myAsyncOpsChartVerticalAxis.ActualRange.Maximum < 4)
                                myAsyncOpsChartVerticalAxis.DesiredTickCount = 2;
                            else
                                myAsyncOpsChartVerticalAxis.DesiredTickCount = 4;
                        }

                        // AsyncThroughputCHART
                        {
                            index = GatewayClusterNode.AsyncThroughputChartPos;
                            maxVal = 20;
                            List<ulong> asyncThroughputSource = new List<ulong>(GatewayClusterNode.AsyncThroughputChartLength);
                            // Each stored value is divided by 1024 before it is plotted. For
                            // example, 2,097,152 becomes 2048.
                            for (int i = 0; i < GatewayClusterNode.AsyncThroughputChartLength - 1; i++)
                            {
                                index = index < 1 ? GatewayClusterNode.AsyncThroughputChartLength - 1 : index - 1;
                                asyncThroughputSource.Add(theClusterNode.GatewayClusterNode.AsyncThroughputChart[index] / 1024); // 1024 to accomodate values up to 4GB/s on this chart with minor noise
                                if (theClusterNode.GatewayClusterNode.AsyncThroughputChart[index] > maxVal)
                                    maxVal = theClusterNode.GatewayClusterNode.AsyncThroughputChart[index] / 1024;
                            }
                            myAsyncThroughputChartSeries.ItemsSource = asyncThroughputSource;

                            if (myAsyncThroughputChartVerticalAxis.ActualRange.Maximum < 4)
                                myAsyncThroughputChartVerticalAxis.DesiredTickCount = 2;
                            else
                                myAsyncThroughputChartVerticalAxis.DesiredTickCount = 4;
                        }


                    }
                    // The COS read and write charts are filled only under a COS license. They use
                    // their own index variables and walk newest first from the stored position,
                    // like the gateway read chart.
                    if (theClusterNode.License.IsCOS)
                    {


                        // CosReadChart.
                        int cosindex = GatewayClusterNode.CosReadChartPos;
                        // The length is only a capacity hint. The list starts empty and ends with
                        // Length - 1 items.
                        List<ulong> cosreadSource = new List<ulong>(GatewayClusterNode.CosReadChartLength);
                        for (int i = 0; i < GatewayClusterNode.CosReadChartLength - 1; i++)
                        {
                            cosreadSource.Add(theClusterNode.GatewayClusterNode.CosReadChart[cosindex] / 1048576); // from bytes to MB.
                            cosindex = cosindex < 1 ? GatewayClusterNode.CosReadChartLength - 1 : cosindex - 1;
                        }
                        myCosReadSeries.ItemsSource = cosreadSource;

                        if (myCosReadVerticalAxis.ActualRange.Maximum < 4)
                            myCosReadVerticalAxis.DesiredTickCount = 2;
                        else
                            myCosReadVerticalAxis.DesiredTickCount = 4;


                        // CosWriteChart.
                        int coswriteindex = GatewayClusterNode.CosWriteChartPos;
                        List<ulong> coswriteSource = new List<ulong>(GatewayClusterNode.CosWriteChartLength);
                        for (int i = 0; i < GatewayClusterNode.CosWriteChartLength - 1; i++)
                        {
                            coswriteSource.Add(theClusterNode.GatewayClusterNode.CosWriteChart[coswriteindex] / 1048576);
                            coswriteindex = coswriteindex < 1 ? GatewayClusterNode.CosWriteChartLength - 1 : coswriteindex - 1;
                        }
                        myCosWriteSeries.ItemsSource = coswriteSource;

                        if (myCosWriteVerticalAxis.ActualRange.Maximum < 4)
                            myCosWriteVerticalAxis.DesiredTickCount = 2;
                        else
                            myCosWriteVerticalAxis.DesiredTickCount = 4;

                    }
                }
                //*******************************************************************
                // Storage IOPS and ROPS chart

                usedDiskPart = 0;
                usedDisk = 0;
                totalDisk = 0;
                // Fills the SOPS and ROPS history charts, then totals online disk capacity across
                // servers and rebuilds the disk chart when those totals change.
                if (theClusterNode.License.ContainsStorage)
                {
                    int index = ObjectStoreClusterNode.SopsChartPos;
                    ulong maxVal = 20;
                    List<ulong> iopsSource = new List<ulong>(ObjectStoreClusterNode.SopsChartLength);
                    // Steps back before reading, starting one slot before SopsChartPos, and takes
                    // SopsChartLength - 1 values from the node's IopsChart.
                    for (int i = 0; i < ObjectStoreClusterNode.SopsChartLength - 1; i++)
                    {
                        index = index < 1 ? ObjectStoreClusterNode.SopsChartLength - 1 : index - 1;
                        iopsSource.Add(theClusterNode.ObjectStoreClusterNode.IopsChart[index]);
                        if (theClusterNode.ObjectStoreClusterNode.IopsChart[index] > maxVal)
                            maxVal = theClusterNode.ObjectStoreClusterNode.IopsChart[index];
                    }
                    myStorageIopsSeries.ItemsSource = iopsSource;

                    if (myStorageIopsVerticalAxis.ActualRange.Maximum < 4)
                        myStorageIopsVerticalAxis.DesiredTickCount = 2;
                    else
                        myStorageIopsVerticalAxis.DesiredTickCount = 4;

                    // ROPSCHART
                    index = ObjectStoreClusterNode.RopsChartPos;
                    maxVal = 20;
                    List<ulong> ropsSource = new List<ulong>(ObjectStoreClusterNode.RopsChartLength);
                    // Uses the same step-back-first walk, over RopsChart with RopsChartLength.
                    for (int i = 0; i < ObjectStoreClusterNode.RopsChartLength - 1; i++)
                    {
                        index = index < 1 ? ObjectStoreClusterNode.RopsChartLength - 1 : index - 1;
                        ropsSource.Add(theClusterNode.ObjectStoreClusterNode.RopsChart[index]);
                        if (theClusterNode.ObjectStoreClusterNode.RopsChart[index] > maxVal)
                            maxVal = theClusterNode.ObjectStoreClusterNode.RopsChart[index];
                    }
                    myRopsSeries.ItemsSource = ropsSource;

                    if (myRopsVerticalAxis.ActualRange.Maximum < 4)
                        myRopsVerticalAxis.DesiredTickCount = 2;
                    else
                        myRopsVerticalAxis.DesiredTickCount = 4;

                    // Update node states and disk states
                    long sumHash = 0;
                    // One pass builds both the cluster disk totals and the change checksum. Each
                    // server adds its node-state hash code, and every disk whose slot and disk
                    // state are both Online adds its size in MB and its used MB.
                    foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
                    {
                        sumHash += aServerNode.ObjectStoreNode.Management.NodeState.GetHashCode();

                        // Calc disk usage
                        lock (aServerNode.ObjectStoreNode.DiskNodeList)
                        {
                            // The disk list itself is the lock object, so any writer that locks
                            // the same list cannot change it during this sum.
                            foreach (DiskNode diskNode in aServerNode.ObjectStoreNode.DiskNodeList)
                            {
                                if (diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Online
                                    && diskNode.DiskState == TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online)
                                {
                                    // Total is in bytes and is divided by 1000000 to match UsedMB.
                                    // A 4,000,000,000,000-byte disk counts as 4,000,000 MB.
                                    sumHash += diskNode.Total / 1000000;
                                    sumHash += diskNode.UsedMB;
                                    totalDisk += diskNode.Total / 1000000; // Bytes to MB
                                    usedDisk += diskNode.UsedMB;
                                }
                            }
                        }
                    }

                    // This is an integer percentage, truncated. 250,000 MB used of 1,000,000 MB
                    // gives 25, and 333 of 1000 gives 33. With no online disks the total is 0, and
                    // the result is set to 0 so there is no division by zero.
                    usedDiskPart = totalDisk == 0 ? 0 : (100 * usedDisk / totalDisk);

                    // The disk chart is rebuilt only when the checksum differs, so repeated
                    // updates with unchanged disks leave the existing bars alone.
                    if (sumHash != myDiskChartChecksum) // New data from server(s)
                    {
                        // DISK-USAGECHART
                        myUsedDiskSeries.DataPoints.Clear();
                        // Both series are emptied before refilling, so bars for servers no longer
                        // in ServerNodeList disappear.
                        myDiskSizeSeries.DataPoints.Clear();
                        int nodeIndex = 0;
                        // Repeats the per-server disk walk under the same lock to get each
                        // server's own size and usage, because the first pass kept only cluster
                        // totals.
                        foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
                        {
                            long nodeDiskSize = 0;
                            long nodeDiskUsed = 0;
                            // Calc disk usage
                            lock (aServerNode.ObjectStoreNode.DiskNodeList)
                            {
                                foreach (DiskNode diskNode in aServerNode.ObjectStoreNode.DiskNodeList)
                                {
                                    if (diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Online
                                        && diskNode.DiskState == TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online)
                                    {
                                        nodeDiskSize += diskNode.Total / 1000000; // Bytes to MB
                                        nodeDiskUsed += diskNode.UsedMB;
                                    }
                                }
                            }
                            nodeIndex++;

                            // Used MB divided by 1000 gives GB, so 1,500,000 MB becomes 1500. Size
                            // is divided the same way in the data point below.
                            int nodeDiskUsedScaledDown = (int)(nodeDiskUsed / 1000); // To GB
                            // A server whose node state is not Online is drawn with 0 size and 0
                            // used, but still keeps its category on the axis.
                            myDiskSizeSeries.DataPoints.Add(new Telerik.Charting.CategoricalDataPoint()
                            {
                                Value = aServerNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online ? nodeDiskSize / 1000 : 0,
                                Category = aServerNode.Name
                            });
                            // Both series get one point per server, in ServerNodeList order, with
                            // the server name as category, so the size and used bars line up per
                            // server.
                            myUsedDiskSeries.DataPoints.Add(new Telerik.Charting.CategoricalDataPoint()
                            {
                                Category = aServerNode.Name,
                                Value = aServerNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online ? nodeDiskUsedScaledDown : 0
                            });
                        }

                        // The new sum is stored only after a complete rebuild. If an exception is
                        // thrown during the rebuild, the old checksum stays and the next update
                        // rebuilds again.
                        myDiskChartChecksum = sumHash;
                    }
                }


                //***GWCPU****
                if (theClusterNode.License.ContainsGateway)
                {
                    // If the license also contains storage, the storage block below runs
                    // afterwards and overwrites this CPU bar and text with the object store value.
                    myCpuUsage.Value = theClusterNode.GatewayClusterNode.TotalCPU;
                    myCpuUsageText.Text = ((int)theClusterNode.GatewayClusterNode.TotalCPU).ToString() + "%";
                    // --- Set the AlbaCache dirty bar progressbar
                    ulong dirtyBlocksPercentage = (ulong)(theClusterNode.GatewayClusterNode.CacheTotalBlocks > 0
                        ? (long)((theClusterNode.GatewayClusterNode.CacheDirtyBlocks * 100.0 / theClusterNode.GatewayClusterNode.CacheTotalBlocks) + 0.5) : 0);
                    // Adding 0.5 before the cast rounds to the nearest whole percent, so 3 dirty
                    // blocks of 8 give 37.5 + 0.5, which truncates to 38. Zero total blocks gives
                    // 0.
                    myCacheDirtyProgressBar.Value = dirtyBlocksPercentage;
                    myCacheDirtyText.Text = dirtyBlocksPercentage + "%";
                    // Block counts are turned into MB by multiplying by 131072 and dividing by
                    // 1000000. For example, 1000 blocks give 131,072,000, which is shown as 131
                    // MB.
                    myCacheDirtyTotalText.Text = Common.GetCapacityString((long)(theClusterNode.GatewayClusterNode.CacheDirtyBlocks * 131072) / 1000000, Common.CapacityUnit.MB)
                        + " of " + Common.GetCapacityString((long)(theClusterNode.GatewayClusterNode.CacheTotalBlocks * 131072) / 1000000, Common.CapacityUnit.MB);
                    // *** COS usage ***
                    if (theClusterNode.License.IsCOS)
                    {
                        // Check actual COS (Gateway) usage...
                        Stopwatch sw = new Stopwatch();
                        // The COS usage query is timed, and the elapsed milliseconds are traced at
                        // the end of this block.
                        sw.Start();
                        var domainManagement = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                        long totalUsedBytes = -1;
                        uint startDomainId = 1;
                        uint totalMatching = 1;
                        List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain> domains = new List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain>();
                        // Asks for domains starting at id 1. Domains are visited only when this
                        // call reports no error; otherwise the total keeps its start value.
                        if (domainManagement.GetDomains(startDomainId, domains, out totalMatching) == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            foreach (TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain aDomain in domains)
                            {
                                List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayFilesystemNode> filesystems = new List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayFilesystemNode>();

                                // For each domain, requests one filesystem entry from Guid.Empty,
                                // reads the properties of the first returned entry through the
                                // first server node's private name, and adds its UsedSize. A
                                // domain whose calls fail, or a cluster with no first server node,
                                // adds nothing.
                                if (domainManagement.ListDomainFilesystem(aDomain.DomainId, Guid.Empty, 1, filesystems, out totalMatching) == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                {
                                    Guid fileObjId = filesystems[0].Id;
                                    TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayFilesystemNodeDetailed fileProperties = new TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayFilesystemNodeDetailed();
                                    ServerNode aNode = theClusterNode.GetFirstServerNode();
                                    if (aNode != null && domainManagement.GetFileProperties(fileObjId, aNode.PrivateServerName, out fileProperties) == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                    {
                                        totalUsedBytes += (long)fileProperties.UsedSize;
                                    }
                                }
                            }
                        }
                        // In case of issue on initialisation, we need to protect against a very high number
                        totalUsedBytes = totalUsedBytes < 0 ? 0 : totalUsedBytes;
                        int licensedStorage = theClusterNode.License.StorageLimit * 1000; // LicenseInformation.StorageLimit is expressed in TB, not GB
                        // A total still at -1 after the loop has already been clamped to 0. Used
                        // bytes are converted to GiB and rounded against the licensed GB: 500 GiB
                        // against a limit of 2 (2000) gives 25, and a zero limit gives 0.
                        int totalLicensedUsagePercentage = (licensedStorage == 0) ?
                            0 : (int)((100 * (totalUsedBytes / 1024.0 / 1024.0 / 1024.0) / licensedStorage) + 0.5);
                        myDiskUsage.Value = totalLicensedUsagePercentage;
                        myDiskUsageText.Text = totalLicensedUsagePercentage + "%";
                        // Shows used bytes truncated to whole GiB next to the licensed figure,
                        // both with thousands separators.
                        myDiskTotalText.Text = (totalUsedBytes / 1024 / 1024 / 1024).ToString("N0") + " of " + licensedStorage.ToString("N0") + " GB";
                        sw.Stop();
                        Trace.WriteLine("Elapsed CosUsage time: " + sw.ElapsedMilliseconds.ToString("N0") + " ms");
                    }

                    // --- Cache Write/Read Direction バー
                    long totalDirtyToCleanDelta = 0;
                    long totalFlushedBlocks = 0;
                    double cacheDirection = 0;
                    // Only responding nodes add their flushed blocks and dirty-block delta. These
                    // two totals drive the direction bar below.
                    foreach (var node in theClusterNode.ServerNodeList.Values)
                    {
                        if (node.IsResponding)
                        {
                            totalFlushedBlocks += (long)node.GatewayNode.Status.BlocksFlushed;
                            totalDirtyToCleanDelta += (long)node.GatewayNode.Status.CacheDirtyBlocksDelta;
                        }
                    }
                    // For pure reads with cache warmup
                    long writes = (totalDirtyToCleanDelta + totalFlushedBlocks);
                    // Writes are the dirty delta plus flushed blocks, and no activity at all gives
                    // 0. When writes are at least equal to flushed, the value is the ratio minus
                    // one, capped at 98, and 98 when nothing was flushed. Otherwise it is the
                    // negative mirror, and -98 when writes are not above 0. Delta 300 with flushed
                    // 100 gives writes 400 and 3; delta -150 with flushed 200 gives writes 50 and
                    // -3.
                    if (writes == 0 && totalFlushedBlocks == 0)
                        cacheDirection = 0;
                    else if (writes >= totalFlushedBlocks)
                    {
                        cacheDirection = (totalFlushedBlocks > 0) ? (writes / (double)totalFlushedBlocks - 1) : 98;
                        if (cacheDirection > 98)
                            cacheDirection = 98;
                    }
                    else
                    {
                        cacheDirection = (writes > 0) ? -(totalFlushedBlocks / (double)writes - 1) : -98;
                        if (cacheDirection < -98)
                            cacheDirection = -98;
                    }
                    myCacheRatioDataBar.Value = cacheDirection;
                    // The text shows the magnitude plus one as a multiplier, so both 3 and -3
                    // display as x4.0, and 0 shows x1.0.
                    myCacheDirectionTextBlock.Text = "x" + (Math.Abs(cacheDirection) + 1).ToString("N1");

                    {
                        ulong totalGwIops = 0;
                        ulong totalCosIops = 0;
                        // Unlike the direction totals, these IOPS sums include every server node,
                        // responding or not.
                        foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
                        {
                            totalGwIops += aServerNode.GatewayNode.Status.TotalGatewayIOPS;
                            totalCosIops += aServerNode.GatewayNode.Status.TotalCosIOPS;
                        }
                        myGatewayOperations.Text = totalGwIops.ToString("N0");
                        myCosOperations.Text = totalCosIops.ToString("N0");
                    }
                }

                // Runs after the gateway block, so with both licenses the CPU and disk-usage bars
                // end up showing the storage values.
                if (theClusterNode.License.ContainsStorage)
                {
                    // OBJSTORECPU
                    myCpuUsage.Value = theClusterNode.ObjectStoreClusterNode.TotalCPU;
                    myCpuUsageText.Text = ((int)theClusterNode.ObjectStoreClusterNode.TotalCPU).ToString() + "%";
                    // DISK-USAGE
                    myDiskUsage.Value = usedDiskPart;
                    // usedDiskPart, usedDisk and totalDisk come from the online-disk pass above,
                    // so offline disks are excluded from this text.
                    myDiskUsageText.Text = usedDiskPart + "%";
                    myDiskTotalText.Text = Common.GetCapacityString(usedDisk, Common.CapacityUnit.MB) + " of " + Common.GetCapacityString(totalDisk, Common.CapacityUnit.MB);

                    // Counters.
                    TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity replicationActivityState = TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.None;
                    ulong numStorageSessions = 0;
                    ulong totalSOPS = 0;
                    ulong numReplSessions = 0;
                    ulong totalROPS = 0;
                    ulong numReplQueued = 0;
                    ulong fileMetadataCached = 0;
                    ulong fileMetadataPurged = 0;

                    // Counters are summed over every server. Replication activity flags are OR-ed,
                    // so a flag set on any one server lights its LED.
                    foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
                    {
                        replicationActivityState |= aServerNode.ObjectStoreNode.Status.ReplicationActivity;
                        numStorageSessions += aServerNode.ObjectStoreNode.Status.NumStorageSessions;
                        totalSOPS += aServerNode.ObjectStoreNode.Status.TotalSOPS;
                        numReplSessions += aServerNode.ObjectStoreNode.Status.NumReplicationSessions;
                        totalROPS += aServerNode.ObjectStoreNode.Status.TotalROPS;
                        numReplQueued += aServerNode.ObjectStoreNode.Status.NumReplicationQueued;
                        fileMetadataCached += aServerNode.ObjectStoreNode.Status.FileMetadataCached;
                        fileMetadataPurged += aServerNode.ObjectStoreNode.Status.FileMetadataPurged;
                    }
                    myStorageSessions.Text = numStorageSessions.ToString("N0");
                    myStorageOperations.Text = totalSOPS.ToString("N0");
                    myReplSessions.Text = numReplSessions.ToString("N0");
                    myReplOperations.Text = totalROPS.ToString("N0");
                    myReplQueued.Text = numReplQueued.ToString("N0");
                    myFileMetadataCached.Text = fileMetadataCached.ToString("N0");
                    myFileMetadataPurged.Text = fileMetadataPurged.ToString("N0");

                    // Each LED shows the on image when its flag bit is present in the combined
                    // state and the off image otherwise, using the sources loaded in the
                    // constructor.
                    myReplLedHigh.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.HighPrioDir) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.HighPrioDir
                        ? myLedOnImg.Source : myLedOffImg.Source;
                    myReplLedMid.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.MidPrioDir) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.MidPrioDir
                        ? myLedOnImg.Source : myLedOffImg.Source;
                    myReplLedLow.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.LowPrioDir) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.LowPrioDir
                        ? myLedOnImg.Source : myLedOffImg.Source;
                    myReplLedSync.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Syncronize) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Syncronize
                        ? myLedOnImg.Source : myLedOffImg.Source;
                    myReplLedDel.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Delete) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Delete
                        ? myLedOnImg.Source : myLedOffImg.Source;
                    myReplLedScan.Source = (replicationActivityState & TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Scanning) == TALDERIX.TALDERIXApp.ManagementAPI.ReplicationActivity.Scanning
                        ? myLedOnImg.Source : myLedOffImg.Source;
                }
            }
            catch (Exception theException)
            {
                // Traces the exception with the method name as a prefix and returns normally, so
                // the caller never sees an error from this update.
                Trace.WriteLine("[ServerClusterInformationControl::InvokeUpdate] " + theException);
            }

            return;
        }
    }
}
