/*
 * Refreshes a server detail panel from the status and configuration objects of the ServerNode held
 * in Tag, its parent ClusterNode, and that node's gateway and object store parts. A single update
 * method runs through the information, statistics, configuration, log and maintenance sections in
 * order. Each section is filled only while its tab is selected, unless myForceRedraw is set. That
 * flag is cleared only after every section has run. License flags on the cluster decide which
 * gateway, storage, COS and async replication parts are drawn. The configuration and maintenance
 * sections keep checksums in fields and rebuild their controls only when a checksum changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

using Telerik.Charting;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Media.Imaging;
using Telerik.Windows.Zip;

using Microsoft.Win32;
using Calbezo.Tools.BraroTix.Classes;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Primitives;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerControl : UserControl, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Performs one refresh pass and is expected to be called repeatedly. Each call reads the
        /// latest values from the node objects and writes them into the named controls. The order
        /// of steps matters. The node-change check runs before CheckTabs and before any section is
        /// filled. myForceRedraw is reset only as the last statement of the try block. If an
        /// exception stops the pass early, the flag stays set, so the next call redraws every
        /// section again.
        /// </summary>
        internal void InvokeUpdate()
        {
            try
            {
                // Tag must hold a ServerNode whose ParentNode is a ClusterNode. If either cast
                // gives null, the first member access below throws, and the catch at the end ends
                // the pass. The statistics and maintenance sections test gatewayNode and
                // objectStoreNode for null. The information and configuration sections decide only
                // by the license flags.
                ServerNode node = Tag as ServerNode;
                ClusterNode clusterNode = node.ParentNode as ClusterNode;
                ObjectStoreNode objectStoreNode = node.ObjectStoreNode;
                ObjectStoreClusterNode objectStoreClusterNode = clusterNode.ObjectStoreClusterNode;
                GatewayNode gatewayNode = node.GatewayNode;

                // The node's hash code stands in for its identity. When Tag holds a different node
                // than on the previous pass, NodeChanged runs before anything is drawn. The stored
                // value is updated only after NodeChanged has run, so NodeChanged is called once
                // per switch rather than on every pass.
                if (myCurrentNodeChecksum != node.GetHashCode())
                {
                    NodeChanged();
                    myCurrentNodeChecksum = node.GetHashCode();
                }

                // CheckTabs is given the node before any IsSelected test below, so the tab states
                // read afterwards are the ones left by CheckTabs.
                CheckTabs(node);

                // The information section is drawn only while its tab is selected, or once on a
                // forced redraw. It holds the gateway charts, the storage charts, the disk bars
                // and the summary gauges.
                if (myInformationTab.IsSelected == true || myForceRedraw)
                {
                    #region Information

                    // The header shows NodeName followed by Name in brackets. For example,
                    // NodeName "node-a" and Name "x1" give "node-a (x1)". The statistics, config,
                    // log and maintenance headers below use the same format.
                    myStatusHeader.Text = node.NodeName + " (" + node.Name + ")";

                    // The gateway read, write and IOPS charts, and the optional async replication
                    // and COS charts, are drawn only when the license includes a gateway. In that
                    // case gatewayNode is used without a null check.
                    if (clusterNode.License.ContainsGateway == true)
                    {
                        // Each chart's samples sit in a ring buffer, and ReadChartPos is the index
                        // the walk starts from. The loop reads a sample, then steps one slot back,
                        // wrapping from index 0 to ReadChartLength - 1. It collects
                        // ReadChartLength - 1 values. Example: with a length of 5 and a start
                        // position of 1, it reads indexes 1, 0, 4 and 3.
                        int pos = gatewayNode.ReadChartPos;

                        List<UInt64> readChartList = new List<UInt64>(gatewayNode.ReadChartLength);
                        for (int i = 0; i < gatewayNode.ReadChartLength - 1; i++)
                        {
                            // Dividing by 0x100000 (1,048,576) scales each raw value down, with
                            // integer division dropping the remainder. For example, 5,242,880
                            // becomes 5 and 1,500,000 becomes 1.
                            readChartList.Add(gatewayNode.Status.ReadChart[pos] / 0x100000L);
                            pos = (pos < 1) ? gatewayNode.ReadChartLength - 1 : pos - 1;
                        }
                        myReadSeries.ItemsSource = readChartList;

                        // The axis tick count follows the axis range. A maximum below 4 gets 2
                        // ticks, for example a maximum of 3. Anything from 4 up gets 4 ticks, for
                        // example a maximum of 10. Every chart in this method repeats this rule
                        // for its own axis.
                        var range = myReadVerticalAxis.ActualRange;

                        if (range.Maximum < 4)
                        {
                            myReadVerticalAxis.DesiredTickCount = 2;
                        }
                        else
                        {
                            myReadVerticalAxis.DesiredTickCount = 4;
                        }



                        // The write chart reuses pos and follows the same backward ring walk and
                        // 1,048,576 divisor as the read chart, using the WriteChart buffer, its
                        // own start position and its own length.
                        pos = gatewayNode.WriteChartPos;

                        List<UInt64> writeChartList = new List<UInt64>(gatewayNode.WriteChartLength);
                        for (int i = 0; i < gatewayNode.WriteChartLength - 1; i++)
                        {
                            writeChartList.Add(gatewayNode.Status.WriteChart[pos] / 0x100000L);
                            pos = (pos < 1) ? gatewayNode.WriteChartLength - 1 : pos - 1;
                        }
                        myWriteSeries.ItemsSource = writeChartList;

                        range = myWriteVerticalAxis.ActualRange;

                        if (range.Maximum < 4)
                        {
                            myWriteVerticalAxis.DesiredTickCount = 2;
                        }
                        else
                        {
                            myWriteVerticalAxis.DesiredTickCount = 4;
                        }

                        // IOPS samples go into the chart unscaled, using the same backward walk
                        // over IopsChart from IopsChartPos.
                        pos = gatewayNode.IopsChartPos;

                        List<UInt64> iopsChartList = new List<UInt64>(gatewayNode.IopsChartLength);
                        for (int i = 0; i < gatewayNode.IopsChartLength - 1; i++)
                        {
                            iopsChartList.Add(gatewayNode.Status.IopsChart[pos]);
                            pos = (pos < 1) ? gatewayNode.IopsChartLength - 1 : pos - 1;
                        }
                        myIopsSeries.ItemsSource = iopsChartList;

                        range = myIopsVerticalAxis.ActualRange;

                        if (range.Maximum < 4)
                        {
                            myIopsVerticalAxis.DesiredTickCount = 2;
                        }
                        else
                        {
                            myIopsVerticalAxis.DesiredTickCount = 4;
                        }

                        // Async replication totals and charts appear only when that feature is
                        // licensed. They read from the same gatewayNode status object as the
                        // charts above.
                        if (clusterNode.License.IsAsyncRepl == true)
                        {
                            myAsyncReplOperations.Text = node.GatewayNode.Status.TotalAsyncReplOperations.ToString("N0");
                            // The transfer total is divided by 1024 before formatting, and N0 adds
                            // the current culture's group separators. For example, 10,485,760 is
                            // shown as 10,240.
                            myAsyncReplTransferBytes.Text = (node.GatewayNode.Status.TotalAsyncReplTransferBytes / 1024).ToString("N0");

                            // Unlike the read, write and IOPS charts, this loop steps back before
                            // reading, so the start position itself is not read on the first pass.
                            // Example: with a length of 5 and a start of 0, it reads indexes 4, 3,
                            // 2 and 1.
                            pos = gatewayNode.AsyncOpsChartPos;

                            UInt64 maxStat = 20;
                            List<UInt64> asyncOpsChartList = new List<UInt64>(gatewayNode.AsyncOpsChartLength);
                            for (int i = 0; i < gatewayNode.AsyncOpsChartLength - 1; i++)
                            {
                                pos = (pos < 1) ? gatewayNode.AsyncOpsChartLength - 1 : pos - 1;
                                asyncOpsChartList.Add(gatewayNode.Status.AsyncOpsChart[pos]);
                                if (gatewayNode.Status.AsyncOpsChart[pos] > maxStat)
                                {
                                    maxStat = gatewayNode.Status.AsyncOpsChart[pos];
                                }
                            }
                            myAsyncOpsChartSeries.ItemsSource = asyncOpsChartList;

                            range = myAsyncOpsChartVerticalAxis.ActualRange;

                            if (range.Maximum < 4)
                            {
                                myAsyncOpsChartVerticalAxis.DesiredTickCount = 2;
                            }
                            else
                            {
                                myAsyncOpsChartVerticalAxis.DesiredTickCount = 4;
                            }

                            // The throughput chart starts from HtbChartPos but walks the
                            // AsyncThroughputChart buffer by its own length. It steps back before
                            // each read, like the async operations loop.
                            pos = gatewayNode.HtbChartPos;
                            
                            maxStat = 20;
                            List<UInt64> htbChartList = new List<UInt64>(gatewayNode.AsyncThroughputChartLength);
                            for (int i = 0; i < gatewayNode.AsyncThroughputChartLength - 1; i++)
                            {
                                pos = (pos < 1) ? gatewayNode.AsyncThroughputChartLength - 1 : pos - 1;
                                // Each throughput sample is divided by 0x400 (1024) before
                                // plotting. For example, 8192 becomes 8 and 1000 becomes 0.
                                htbChartList.Add(gatewayNode.Status.AsyncThroughputChart[pos] / 0x400);
                                if (gatewayNode.Status.AsyncThroughputChart[pos] > maxStat)
                                {
                                    maxStat = gatewayNode.Status.AsyncThroughputChart[pos] / 0x400;
                                }
                            }
                            myAsyncThroughputChartSeries.ItemsSource = htbChartList;

                            range = myAsyncThroughputChartVerticalAxis.ActualRange;

                            if (range.Maximum < 4)
                            {
                                myAsyncThroughputChartVerticalAxis.DesiredTickCount = 2;
                            }
                            else
                            {
                                myAsyncThroughputChartVerticalAxis.DesiredTickCount = 4;
                            }
                        }

                        // When COS is licensed, the COS read and write charts are drawn the same
                        // way as the plain read and write charts. They start at ReadChartPos and
                        // WriteChartPos, walk the CosReadChart and CosWriteChart buffers by their
                        // own lengths, and divide by 1,048,576.
                        if (clusterNode.License.IsCOS == true) 
                        {
                            pos = gatewayNode.ReadChartPos;

                            List<UInt64> cosReadChartList = new List<UInt64>(gatewayNode.CosReadChartLength);
                            for (int i = 0; i < gatewayNode.CosReadChartLength - 1; i++)
                            {
                                cosReadChartList.Add(gatewayNode.Status.CosReadChart[pos] / 0x100000L);
                                pos = (pos < 1) ? gatewayNode.CosReadChartLength - 1 : pos - 1;
                            }
                            myCosReadSeries.ItemsSource = cosReadChartList;

                            range = myCosReadVerticalAxis.ActualRange;

                            if (range.Maximum < 4)
                            {
                                myCosReadVerticalAxis.DesiredTickCount = 2;
                            }
                            else
                            {
                                myCosReadVerticalAxis.DesiredTickCount = 4;
                            }

                            pos = gatewayNode.WriteChartPos;

                            List<UInt64> cosWriteChartList = new List<UInt64>(gatewayNode.CosWriteChartLength);
                            for (int i = 0; i < gatewayNode.CosWriteChartLength - 1; i++)
                            {
                                cosWriteChartList.Add(gatewayNode.Status.CosWriteChart[pos] / 0x100000L);
                                pos = (pos < 1) ? gatewayNode.CosWriteChartLength - 1 : pos - 1;
                            }
                            myCosWriteSeries.ItemsSource = cosWriteChartList;

                            range = myCosWriteVerticalAxis.ActualRange;

                            if (range.Maximum < 4)
                            {
                                myCosWriteVerticalAxis.DesiredTickCount = 2;
                            }
                            else
                            {
                                myCosWriteVerticalAxis.DesiredTickCount = 4;
                            }
                        }
                    }



                    // Storage charts and disk bars need a storage license. They use
                    // objectStoreNode without a null check.
                    if (clusterNode.License.ContainsStorage == true)
                    {
                        // Storage operation samples are plotted raw. They are read from
                        // SopsChartPos backwards with the same wrap rule as the gateway read
                        // chart.
                        int pos = objectStoreNode.SopsChartPos;

                        List<UInt64> sopsChartList = new List<UInt64>(objectStoreNode.SopsChartLength);
                        for (int i = 0; i < objectStoreNode.SopsChartLength - 1; i++)
                        {
                            sopsChartList.Add(objectStoreNode.Status.SopsChart[pos]);
                            pos = (pos < 1) ? objectStoreNode.SopsChartLength - 1 : pos - 1;
                        }
                        myStorageIopsSeries.ItemsSource = sopsChartList;

                        var range = myStorageIopsVerticalAxis.ActualRange;

                        if (range.Maximum < 4)
                        {
                            myStorageIopsVerticalAxis.DesiredTickCount = 2;
                        }
                        else
                        {
                            myStorageIopsVerticalAxis.DesiredTickCount = 4;
                        }

                        // Replication operation samples are plotted raw, from RopsChartPos
                        // backwards over RopsChart.
                        pos = objectStoreNode.RopsChartPos;

                        List<UInt64> ropsChartList = new List<UInt64>(objectStoreNode.RopsChartLength);
                        for (int i = 0; i < objectStoreNode.RopsChartLength - 1; i++)
                        {
                            ropsChartList.Add(objectStoreNode.Status.RopsChart[pos]);
                            pos = (pos < 1) ? objectStoreNode.RopsChartLength - 1 : pos - 1;
                        }
                        myRopsSeries.ItemsSource = ropsChartList;

                        range = myRopsVerticalAxis.ActualRange;

                        if (range.Maximum < 4)
                        {
                            myRopsVerticalAxis.DesiredTickCount = 2;
                        }
                        else
                        {
                            myRopsVerticalAxis.DesiredTickCount = 4;
                        }

                        // DiskNodeList is locked while both bar series are rebuilt. Other code
                        // that locks the same list therefore cannot change it between the Clear
                        // calls and the last Add. The maintenance section takes the same lock.
                        lock (objectStoreNode.DiskNodeList)
                        {
                            int i = 0;
                            myUsedDiskSeries.DataPoints.Clear();
                            myDiskSizeSeries.DataPoints.Clear();
                            foreach (DiskNode diskNode in objectStoreNode.DiskNodeList)
                            {
                                i++;
                                // Total is divided by 1,000,000,000 and UsedMB by 1000, both
                                // giving decimal GB. Example: 4,000,787,030,016 bytes gives 4000.
                                // Slots not in the Online state plot 0 but keep their category, so
                                // the numbering follows slot order starting at 1.
                                int size = (diskNode.SlotState == DiskSlotState.Online) ? (int)(diskNode.Total / 0x3B9ACA00) : 0;
                                int used = (diskNode.SlotState == DiskSlotState.Online) ? diskNode.UsedMB / 1000 : 0;

                                // Each slot adds one point to the used series and one to the size
                                // series under the same category number, so the two bars for a
                                // slot line up side by side.
                                CategoricalDataPoint point1 = new CategoricalDataPoint();
                                point1.Category = i;
                                point1.Value = used;
                                myUsedDiskSeries.DataPoints.Add(point1);

                                CategoricalDataPoint point2 = new CategoricalDataPoint();
                                point2.Category = i;
                                point2.Value = size;
                                myDiskSizeSeries.DataPoints.Add(point2);
                            }
                        }
                    }

                    // Cache, CPU, uptime and memory figures come from the gateway here. When the
                    // license also includes storage, the storage block further down writes the
                    // same CPU, uptime, memory and disk controls again, and its values are the
                    // ones left on screen.
                    if (clusterNode.License.ContainsGateway == true)
                    {
                        // Both cache percentages are rounded to the nearest whole number by adding
                        // 0.5 before truncating. They fall back to 0 when CacheTotalBlocks is 0.
                        // Example: 75 used of 200 total gives 37.5 + 0.5 = 38 percent. 37 of 200
                        // gives 18.5 + 0.5 = 19 percent.
                        int read = (gatewayNode.Status.CacheTotalBlocks > 0) ? (int)(100.0 * gatewayNode.Status.CacheUsedBlocks / gatewayNode.Status.CacheTotalBlocks + 0.5) : 0;
                        int dirty = (gatewayNode.Status.CacheTotalBlocks > 0) ? (int)(100.0 * gatewayNode.Status.CacheDirtyBlocks / gatewayNode.Status.CacheTotalBlocks + 0.5) : 0;
                        myCacheDirtyProgressBar.Value = dirty;
                        myCacheDirtyText.Text = dirty + "%";
                        // Block counts become megabytes by multiplying by 0x20000 (131,072) and
                        // dividing by 1,000,000 in long arithmetic. For example, 1000 dirty blocks
                        // give 131,072,000 / 1,000,000 = 131 MB before GetCapacityString formats
                        // it.
                        myCacheDirtyTotalText.Text = String.Format("{0} of {1}", Common.GetCapacityString((long)gatewayNode.Status.CacheDirtyBlocks * 0x20000L / 1000000L, Common.CapacityUnit.MB), Common.GetCapacityString((long)gatewayNode.Status.CacheTotalBlocks * 0x20000L / 1000000L, Common.CapacityUnit.MB));

                        myCpuUsage.Value = gatewayNode.Status.CpuUsage;
                        myCpuUsageText.Text = gatewayNode.Status.CpuUsage + "%";

                        // With COS, disk usage is computed from the used size reported for each
                        // domain's first filesystem entry, instead of from disk totals. The
                        // Stopwatch measures how long those management calls take and writes the
                        // time to Trace.
                        if (clusterNode.License.IsCOS == true)
                        {
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            
                            // All three management calls go through one DomainManagement object
                            // obtained from the gateway cluster. Each call returns a
                            // ManagementErrorCode, and only None lets the code go one level
                            // deeper.
                            DomainManagement domainManagement = clusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                            ManagementErrorCode rv;
                            Int64 superblockSize = -1;
                            UInt32 indexStart = 1;
                            UInt32 count = 1;
                            List<GatewayDomain> domainList = new List<GatewayDomain>();
                            // Domains are requested from index 1. If GetDomains fails, nothing is
                            // added and the size stays at its starting value of -1, which is later
                            // shown as 0.
                            if ((rv = domainManagement.GetDomains(indexStart, domainList, out count)) == ManagementErrorCode.None)
                            {
                                foreach (GatewayDomain domain in domainList)
                                {
                                    List<GatewayFilesystemNode> fileSystemList = new List<GatewayFilesystemNode>();
                                    // Each domain's filesystem list is requested from Guid.Empty
                                    // with a count of 1, and the first returned entry's Id is
                                    // taken. That index access assumes a successful call returned
                                    // at least one entry. An empty list would throw and end the
                                    // pass through the catch.
                                    if ((rv = domainManagement.ListDomainFilesystem(domain.DomainId, Guid.Empty, 1, fileSystemList, out count)) == ManagementErrorCode.None)
                                    {
                                        Guid superblockId = fileSystemList[0].Id;

                                        GatewayFilesystemNodeDetailed node2 = new GatewayFilesystemNodeDetailed();
                                        // The file properties are read for this server's
                                        // PrivateServerName, and UsedSize is added to the running
                                        // total. A domain whose call fails adds nothing and the
                                        // loop moves on.
                                        if ((rv = domainManagement.GetFileProperties(superblockId, node.PrivateServerName, out node2)) == ManagementErrorCode.None)
                                        {
                                            superblockSize += (long)node2.UsedSize;
                                        }
                                    }
                                }
                            }

                            // The license limit is multiplied by 1000, and the used bytes are
                            // divided by 1024 three times before the percentage is taken. Example:
                            // StorageLimit 2 gives a total of 2000. 536,870,912,000 bytes give
                            // 500, so 100 × 500 / 2000 = 25, and adding 0.5 and truncating gives
                            // 25 percent. A total of 0 gives 0 percent.
                            long total = clusterNode.License.StorageLimit * 1000;
                            superblockSize = (superblockSize < 0) ? 0 : superblockSize;
                            int du = total == 0 ? 0 : (int)(100.0 * superblockSize / 1024 / 1024 / 1024 / total + 0.5);
                            myDiskUsage.Value = du;
                            myDiskUsageText.Text = du + "%";
                            // The used figure in the text uses integer division, so it drops any
                            // fraction. For example, 1.9 × 1024³ bytes shows as 1.
                            myDiskTotalText.Text = String.Format("{0} of {1} GB", (superblockSize / 1024 / 1024 / 1024).ToString("N0"), total.ToString("N0"));

                            sw.Stop();
                            Trace.WriteLine("Elapsed CosUsage time: " + sw.ElapsedMilliseconds.ToString("N0") + " ms");
                        }


                        // The uptime is rebuilt from days, hours, minutes and seconds only, so any
                        // fraction of a second is dropped. TimeSpan.ToString then gives the form
                        // days.hh:mm:ss. For example, 2 days 3 h 4 min 5 s shows as "2.03:04:05".
                        // With zero days the days part is left out.
                        TimeSpan t = new TimeSpan(gatewayNode.Status.UpTime.Days, gatewayNode.Status.UpTime.Hours, gatewayNode.Status.UpTime.Minutes, gatewayNode.Status.UpTime.Seconds);
                        myUpTime.Text = t.ToString();
                        // Memory use is rounded to a whole percent and shows 0 when MemTotal is 0.
                        // Example: 3 of 8 gives 37.5 + 0.5 = 38 percent.
                        int memUsage = (gatewayNode.Status.MemTotal == 0) ? 0 : (int)(100.0 * gatewayNode.Status.MemUsage / gatewayNode.Status.MemTotal + 0.5);
                        myMemoryUsage.Text = memUsage.ToString() + "%";
                        // The read value computed at the top of this block from CacheUsedBlocks is
                        // shown here as cache usage.
                        myCacheUsage.Text = read.ToString() + "%";
                        myGatewayOperations.Text = gatewayNode.Status.TotalGatewayIOPS.ToString("N0");
                        myCosOperations.Text = gatewayNode.Status.TotalCosIOPS.ToString("N0");
                    }

                    // The storage summary shares the disk, CPU, uptime and memory controls with
                    // the gateway block above. Because it runs after that block, its values
                    // replace the gateway's when both are licensed.
                    if (clusterNode.License.ContainsStorage == true)
                    {
                        // Disk bytes are divided by 1,000,000,000 to give GB. Example: DiskTotal
                        // 8,000,000,000,000 and DiskUsage 2,000,000,000,000 give 8000 and 2000, so
                        // du is 100 × 2000 / 8000 + 0.5, truncated to 25.
                        int total = (int)((objectStoreNode.Status.DiskTotal) / 0x3B9ACA00 + 0.5);
                        int used = (int)((objectStoreNode.Status.DiskUsage) / 0x3B9ACA00 + 0.5);
                        int du = (total == 0) ? 0 : (int)(100.0 * used / total + 0.5);

                        // The progress bar is forced to 0 when DiskTotal is 0. The text uses du,
                        // which is also 0 in that case because total is then 0.
                        myDiskUsage.Value = (objectStoreNode.Status.DiskTotal == 0) ? 0 : du;
                        myDiskUsageText.Text = du + "%";
                        myDiskTotalText.Text = String.Format("{0} of {1} GB", used.ToString("N0"), total.ToString("N0"));

                        myCpuUsage.Value = objectStoreNode.Status.CpuUsage;
                        myCpuUsageText.Text = objectStoreNode.Status.CpuUsage + "%";

                        TimeSpan t = new TimeSpan(objectStoreNode.Status.UpTime.Days, objectStoreNode.Status.UpTime.Hours, objectStoreNode.Status.UpTime.Minutes, objectStoreNode.Status.UpTime.Seconds);
                        myUpTime.Text = t.ToString();
                        int memUsage = (objectStoreNode.Status.MemTotal == 0) ? 0 : (int)(100.0 * objectStoreNode.Status.MemUsage / objectStoreNode.Status.MemTotal + 0.5);
                        myMemoryUsage.Text = memUsage.ToString() + "%";
                        myStorageSessions.Text = objectStoreNode.Status.NumStorageSessions.ToString("N0");
                        myStorageOperations.Text = objectStoreNode.Status.TotalSOPS.ToString("N0");
                        myReplSessions.Text = objectStoreNode.Status.NumReplicationSessions.ToString("N0");
                        myReplQueued.Text = objectStoreNode.Status.NumReplicationQueued.ToString("N0");
                        myReplOperations.Text = objectStoreNode.Status.TotalROPS.ToString("N0");
                        myFileMetadataCached.Text = objectStoreNode.Status.FileMetadataCached.ToString("N0");
                        myFileMetadataPurged.Text = objectStoreNode.Status.FileMetadataPurged.ToString("N0");

                        // Each LED tests one bit of ReplicationActivity: 1 high, 2 mid, 4 low, 8
                        // sync, 16 delete and 32 scan. A set bit shows the on image and a clear
                        // bit shows the off image. Example: an activity value of 9 lights the high
                        // and sync LEDs only.
                        myReplLedHigh.Source = (((int)objectStoreNode.Status.ReplicationActivity & 1) == 1) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                        myReplLedMid.Source = (((int)objectStoreNode.Status.ReplicationActivity & 2) == 2) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                        myReplLedLow.Source = (((int)objectStoreNode.Status.ReplicationActivity & 4) == 4) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                        myReplLedSync.Source = (((int)objectStoreNode.Status.ReplicationActivity & 8) == 8) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                        myReplLedDel.Source = (((int)objectStoreNode.Status.ReplicationActivity & 16) == 16) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                        myReplLedScan.Source = (((int)objectStoreNode.Status.ReplicationActivity & 32) == 32) ? (ImageSource)myLedOnImg.Source : (ImageSource)myLedOffImg.Source;
                    }
                    #endregion
                }

                // The statistics section fills only the counters of the innermost selected
                // sub-tab, or runs once on a forced redraw. The storage, gateway and advanced
                // branches exclude each other, in that order of precedence.
                if (myStatisticsTab.IsSelected == true || myForceRedraw)
                {

                    myStatisticsHeader.Text = node.NodeName + " (" + node.Name + ")";

                    // The gateway statistics tab header is drawn black when a gateway exists and
                    // its management interface responds, and gray otherwise. This is updated on
                    // every pass through this section, whichever sub-tab is open.
                    myGatewayStatisticsTab.Foreground = (gatewayNode != null && gatewayNode.Management.IsResponding == true) ? Brushes.Black : Brushes.Gray;
                    // Storage statistics are filled only when the storage sub-tab is selected and
                    // the license includes storage. Inside that branch, the message, filesystem
                    // and disk sub-tabs exclude each other.
                    if (myStorageStatisticsTab.IsSelected == true && clusterNode.License.ContainsStorage == true)
                    {
                        if (myMessageStatisticsTab.IsSelected == true)
                        {
                            // Each message counter starts at zero and takes this node's single
                            // status value before being assigned to its control.
                            UInt64 fsGetFileInfo = 0;
                            UInt64 fsClose = 0;
                            UInt64 fsCreate = 0;
                            UInt64 msReadInfo = 0;
                            UInt64 msReadBlock = 0;
                            UInt64 msOrc = 0;
                            UInt64 msWrite = 0;
                            UInt64 fsDelete = 0;
                            UInt64 fsReplication = 0;
                            UInt64 msOpen = 0;
                            UInt64 msSync = 0;
                            UInt64 fsSetLength = 0;

                            fsCreate += objectStoreNode.Status.MsgCreate;
                            fsClose += objectStoreNode.Status.MsgClose;
                            msSync += objectStoreNode.Status.MsgSync;
                            msOpen += objectStoreNode.Status.MsgOpen;
                            msReadInfo += objectStoreNode.Status.MsgReadInfo;
                            msReadBlock += objectStoreNode.Status.MsgReadBlock;
                            msOrc += objectStoreNode.Status.MsgOpenReadClose;
                            msWrite += objectStoreNode.Status.MsgWrite;
                            fsDelete += objectStoreNode.Status.MsgDelete;
                            fsReplication += objectStoreNode.Status.MsgReplication;
                            fsGetFileInfo += objectStoreNode.Status.MsgGetFileInfo;
                            fsSetLength += objectStoreNode.Status.MsgSetLength;

                            myMsgClose.Value = fsClose;
                            myMsgCreate.Value = fsCreate;
                            myMsgOpen.Value = msOpen;
                            myMsgReadInfo.Value = msReadInfo;
                            myMsgReadBlock.Value = msReadBlock;
                            myMsgOpenReadClose.Value = msOrc;
                            myMsgWrite.Value = msWrite;
                            myMsgDelete.Value = fsDelete;
                            myMsgGetFileInfo.Value = fsGetFileInfo;
                            myMsgReplication.Value = fsReplication;
                            myMsgSetLength.Value = fsSetLength;

                        }
                        else if (myFilesystemStatisticsTab.IsSelected == true)
                        {
                            // The filesystem counters follow the same pattern as the message
                            // counters, with each local starting at zero and taking one status
                            // value.
                            UInt64 fsOpen = 0;
                            UInt64 fsClose = 0;
                            UInt64 fsStat = 0;
                            UInt64 fsRead = 0;
                            UInt64 fsWrite = 0;
                            UInt64 fsRename = 0;
                            UInt64 fsDelete = 0;
                            UInt64 fsDir = 0;

                            fsOpen += objectStoreNode.Status.FsOpen;
                            fsClose += objectStoreNode.Status.FsClose;
                            fsStat += objectStoreNode.Status.FsStat;
                            fsRead += objectStoreNode.Status.FsRead;
                            fsWrite += objectStoreNode.Status.FsWrite;
                            fsRename += objectStoreNode.Status.FsRename;
                            fsDelete += objectStoreNode.Status.FsDelete;
                            fsDir += objectStoreNode.Status.FsDir;

                            myFsOpen.Value = fsOpen;
                            myFsClose.Value = fsClose;
                            myFsStat.Value = fsStat;
                            myFsRead.Value = fsRead;
                            myFsWrite.Value = fsWrite;
                            myFsRename.Value = fsRename;
                            myFsDelete.Value = fsDelete;
                            myFsDir.Value = fsDir;
                        }
                        else if (myDiskStatisticsTab.IsSelected == true)
                        {
                            // The disk service chart is cleared and rebuilt on every pass while
                            // the tab is open. It has one point per entry in DiskNodeList, read
                            // from DiskStorageServiceTime at the same index.
                            myDiskSeries.DataPoints.Clear();
                            for (int i = 0; i < objectStoreNode.DiskNodeList.Count; i++)
                            {
                                CategoricalDataPoint point = new CategoricalDataPoint();
                                // Categories are numbered from 1 and labels add the unit. For
                                // example, index 0 with a value of 12 gives category "Disk 1" and
                                // label "12 ms".
                                point.Category = "Disk " + (i + 1);
                                point.Value = objectStoreNode.Status.DiskStorageServiceTime[i];
                                point.Label = point.Value + " ms";
                                myDiskSeries.DataPoints.Add(point);
                            }
                        }
                    }
                    else if (gatewayNode != null && myGatewayStatisticsTab.IsSelected == true)
                    {
                        // Before a gateway sub-tab is filled, the ownership, async replication and
                        // COS tabs are shown or hidden. Each needs a gateway cluster node, and
                        // respectively the debug, async replication and COS license flags.
                        myOwnershipsTab.Visibility = (clusterNode.GatewayClusterNode != null && clusterNode.License.IsDebug) ? Visibility.Visible : Visibility.Collapsed;
                        myAsyncReplTab.Visibility = clusterNode.GatewayClusterNode != null && clusterNode.License.IsAsyncRepl ? Visibility.Visible : Visibility.Collapsed;
                        myCosTab.Visibility = clusterNode.GatewayClusterNode != null && clusterNode.License.IsCOS ? Visibility.Visible : Visibility.Collapsed;

                        // The file system and connections checks are separate if statements. The
                        // block size, gateway, cache and later checks form else-if chains that
                        // hang off them.
                        if (myFileSystemTab.IsSelected == true)
                        {
                            myLookup.Value = gatewayNode.Status.Lookup;
                            myReadDir.Value = gatewayNode.Status.ReadDir;
                            myGetAttr.Value = gatewayNode.Status.GetAttr;
                            mySetAttr.Value = gatewayNode.Status.SetAttr;
                            myCreate.Value = gatewayNode.Status.Create;
                            myRead.Value = gatewayNode.Status.Read;
                            myWrite.Value = gatewayNode.Status.Write;
                            myFlush.Value = gatewayNode.Status.Flush;
                            myDelete.Value = gatewayNode.Status.Delete;
                            myRename.Value = gatewayNode.Status.Rename;
                            myLock.Value = gatewayNode.Status.Lock;
                            myXattr.Value = gatewayNode.Status.Xattr;
                        }
                        if (myConnectionsTab.IsSelected == true)
                        {
                            mySmbSockets.Value = gatewayNode.Status.SmbSockets;
                            myNfsSockets.Value = gatewayNode.Status.NfsSockets;
                            myIscsiSockets.Value = gatewayNode.Status.IscsiSockets;
                            myWebSockets.Value = gatewayNode.Status.WebSockets;
                        }
                        else if (myBlockSizesTab.IsSelected == true)
                        {
                            myReadBlockLess1kb.Value = gatewayNode.Status.ReadBlockLess1kb;
                            myReadBlockLess2kb.Value = gatewayNode.Status.ReadBlockLess2kb;
                            myReadBlockLess4kb.Value = gatewayNode.Status.ReadBlockLess4kb;
                            myReadBlockLess8kb.Value = gatewayNode.Status.ReadBlockLess8kb;
                            myReadBlockLess16kb.Value = gatewayNode.Status.ReadBlockLess16kb;
                            myReadBlockLess32kb.Value = gatewayNode.Status.ReadBlockLess32kb;
                            myReadBlockLess64kb.Value = gatewayNode.Status.ReadBlockLess64kb;
                            myReadBlockLess128kb.Value = gatewayNode.Status.ReadBlockLess128kb;
                            myReadBlockMore128kb.Value = gatewayNode.Status.ReadBlockMore128kb;

                            myWriteBlockLess1kb.Value = gatewayNode.Status.WriteBlockLess1kb;
                            myWriteBlockLess2kb.Value = gatewayNode.Status.WriteBlockLess2kb;
                            myWriteBlockLess4kb.Value = gatewayNode.Status.WriteBlockLess4kb;
                            myWriteBlockLess8kb.Value = gatewayNode.Status.WriteBlockLess8kb;
                            myWriteBlockLess16kb.Value = gatewayNode.Status.WriteBlockLess16kb;
                            myWriteBlockLess32kb.Value = gatewayNode.Status.WriteBlockLess32kb;
                            myWriteBlockLess64kb.Value = gatewayNode.Status.WriteBlockLess64kb;
                            myWriteBlockLess128kb.Value = gatewayNode.Status.WriteBlockLess128kb;
                            myWriteBlockMore128kb.Value = gatewayNode.Status.WriteBlockMore128kb;
                        }
                        // The ownership total goes into a text block using N0, which applies the
                        // current culture's group separators. For example, 1234567 shows as
                        // "1,234,567" in an English culture.
                        if (myGatewayTab.IsSelected == true)
                        {
                            myReadEnvelopes.Value = gatewayNode.Status.ReadEnvelopes;
                            myWriteEnvelopes.Value = gatewayNode.Status.WriteEnvelopes;
                            myRedirects.Value = gatewayNode.Status.Redirects;
                            myRequestOwnership.Value = gatewayNode.Status.RequestOwnership;
                            myQueryOwnership.Value = gatewayNode.Status.QueryOwnership;
                            myGatewayTransferOwnershipDir.Value = gatewayNode.Status.GatewayTransferOwnershipDir;
                            myGatewayTransferOwnershipFile.Value = gatewayNode.Status.GatewayTransferOwnershipFile;
                            myTotalOwnerships.Text = gatewayNode.Status.Ownerships.ToString("N0");
                        }
                        else if (myCacheTab.IsSelected == true)
                        {
                            // The cache tab mixes text fields with counters. Age gets a " sec"
                            // suffix and client delay gets a " ms" suffix, for example "30 sec"
                            // and "5 ms".
                            myCacheTotalOwnerships.Text = gatewayNode.Status.CacheOwnerships.ToString("N0");
                            myFilesDirty.Text = gatewayNode.Status.FilesDirty.ToString("N0");
                            myCacheAge.Text = gatewayNode.Status.CacheAgeSeconds.ToString("N0") + " sec";
                            myClientDelay.Text = gatewayNode.Status.ClientDelayMilliSeconds.ToString("N0") + " ms";
                            myFilesFlushed.Value = gatewayNode.Status.FilesFlushed;
                            myBlocksFlushed.Value = gatewayNode.Status.BlocksFlushed;
                            myReadCacheHits.Value = gatewayNode.Status.ReadCacheHits;
                            myReadCacheMisses.Value = gatewayNode.Status.ReadCacheMisses;
                            myWriteCacheInserts.Value = gatewayNode.Status.WriteCacheInserts;
                            myWriteCacheUpdates.Value = gatewayNode.Status.WriteCacheUpdates;
                            myCachePurges.Value = gatewayNode.Status.CachePurges;
                            myCachePurgeWaits.Value = gatewayNode.Status.CachePurgeWaits;
                            myCacheRedirects.Value = gatewayNode.Status.CacheRedirects;
                            myCacheReplications.Value = gatewayNode.Status.CacheReplications;
                            myCacheRequestOwnership.Value = gatewayNode.Status.CacheRequestOwnership;
                            myCacheQueryOwnership.Value = gatewayNode.Status.CacheQueryOwnership;
                            myCacheTransferOwnership.Value = gatewayNode.Status.CacheTransferOwnership;
                            myGatewayReadHit.Value = gatewayNode.Status.GatewayReadHit;
                            myWriteMemory.Value = gatewayNode.Status.WriteMemory;
                            myReadMemory.Value = gatewayNode.Status.ReadMemory;
                            myReadZero.Value = gatewayNode.Status.ReadZero;
                        }
                        else if (myAsyncReplTab.IsSelected == true)
                        {
                            // Only one async replication counter is shown on this tab.
                            myAsyncReplOperationsStat.Value = gatewayNode.Status.AsyncReplOperationsStat;
                        }
                        else if (myAntivirusTab.IsSelected == true)
                        {
                            // The antivirus counters are copied straight from the gateway status.
                            myAntivirusFound.Value = gatewayNode.Status.AntivirusFound;
                            myAntivirusScanned.Value = gatewayNode.Status.AntivirusScanned;
                            myAntivirusFailed.Value = gatewayNode.Status.AntivirusFailed;
                            myAntivirusConcurrent.Value = gatewayNode.Status.AntivirusConcurrent;
                        }
                        else if (myOwnershipsTab.IsSelected == true)
                        {
                            // The ownership inactivity counters are copied bucket by bucket into
                            // their controls. This tab is visible only with the debug license
                            // flag, set above.
                            myGatewayOwnershipInactivity_1.Value = gatewayNode.Status.GatewayOwnershipInactivity_1;
                            myGatewayOwnershipInactivity_2.Value = gatewayNode.Status.GatewayOwnershipInactivity_2;
                            myGatewayOwnershipInactivity_3_4.Value = gatewayNode.Status.GatewayOwnershipInactivity_3_4;
                            myGatewayOwnershipInactivity_5_8.Value = gatewayNode.Status.GatewayOwnershipInactivity_5_8;
                            myGatewayOwnershipInactivity_9_16.Value = gatewayNode.Status.GatewayOwnershipInactivity_9_16;
                            myGatewayOwnershipInactivity_17_32.Value = gatewayNode.Status.GatewayOwnershipInactivity_17_32;
                            myGatewayOwnershipInactivity_33_128.Value = gatewayNode.Status.GatewayOwnershipInactivity_33_128;
                            myGatewayOwnershipInactivity_older128.Value = gatewayNode.Status.GatewayOwnershipInactivity_older128;
                        }
                        else if (myCosTab.IsSelected == true)
                        {
                            // The COS operation counters are copied directly. The tab is hidden
                            // unless COS is licensed.
                            myCosDeleteOperations.Value = gatewayNode.Status.CosDeleteOperations;
                            myCosWriteMetadataOperations.Value = gatewayNode.Status.CosWriteMetadataOperations;
                            myCosWriteZeroOperations.Value = gatewayNode.Status.CosWriteZeroOperations;
                            myCosWriteOperations.Value = gatewayNode.Status.CosWriteOperations;
                            myCosReadMetadataOperations.Value = gatewayNode.Status.CosReadMetadataOperations;
                            myCosReadOperations.Value = gatewayNode.Status.CosReadOperations;
                        }
                    }
                    else if (myAdvancedStatisticsTab.IsSelected == true)
                    {
                        // Advanced statistics fill gateway debug counters and storage debug
                        // counters independently. When both parts are licensed, both groups are
                        // updated on the same pass.
                        if (clusterNode.License.ContainsGateway == true)
                        {
                            myDebugServiceOpen.Value = gatewayNode.Status.DebugServiceOpen;
                            myDebugServiceClose.Value = gatewayNode.Status.DebugServiceClose;
                            myDebugServerCreate.Value = gatewayNode.Status.DebugServerCreate;
                            myDebugServerDelete.Value = gatewayNode.Status.DebugServerDelete;
                            myDebugServiceGetFileInfo.Value = gatewayNode.Status.DebugServiceGetFileInfo;
                            myDebugServiceReadInfo.Value = gatewayNode.Status.DebugServiceReadInfo;
                            myDebugServiceWrite.Value = gatewayNode.Status.DebugServiceWrite;
                            myDebugServiceSetLength.Value = gatewayNode.Status.DebugServiceSetLength;
                            myDebugServiceReadBlock.Value = gatewayNode.Status.DebugServiceReadBlock;
                            myDebugServiceOpenReadClose.Value = gatewayNode.Status.DebugServiceOpenReadClose;
                            myDebugCacheCreate.Value = gatewayNode.Status.DebugCacheCreate;
                            myDebugCacheDelete.Value = gatewayNode.Status.DebugCacheDelete;
                            myDebugCacheGetFileInfo.Value = gatewayNode.Status.DebugCacheGetFileInfo;
                            myDebugCacheRead.Value = gatewayNode.Status.DebugCacheRead;
                            myDebugCacheWrite.Value = gatewayNode.Status.DebugCacheWrite;
                            myDebugCacheSetLength.Value = gatewayNode.Status.DebugCacheSetLength;
                            myDebugServerCreate.Value = gatewayNode.Status.DebugServerCreate;
                            myDebugServerDelete.Value = gatewayNode.Status.DebugServerDelete;
                            myDebugServerRead.Value = gatewayNode.Status.DebugServerRead;
                            myDebugServerWrite.Value = gatewayNode.Status.DebugServerWrite;
                            myDebugServerSetLength.Value = gatewayNode.Status.DebugServerSetLength;
                            myDebugProtocolNFS3.Value = gatewayNode.Status.DebugProtocolNFS3;
                            myDebugProtocolNFS4.Value = gatewayNode.Status.DebugProtocolNFS4;
                            myDebugProtocolCIFS.Value = gatewayNode.Status.DebugProtocolCIFS;
                            myDebugProtocolSMB2.Value = gatewayNode.Status.DebugProtocolSMB2;
                            myDebugProtocolISCSI.Value = gatewayNode.Status.DebugProtocolISCSI;
                            myDebugAntivirusScan.Value = gatewayNode.Status.TimeServerScanVirus;
                        }

                        if (clusterNode.License.ContainsStorage == true)
                        {
                            myDebugDiskOpen.Value = objectStoreNode.Status.DebugDiskOpen;
                            myDebugDiskClose.Value = objectStoreNode.Status.DebugDiskClose;
                            myDebugDiskStat.Value = objectStoreNode.Status.DebugDiskStat;
                            myDebugDiskRead.Value = objectStoreNode.Status.DebugDiskRead;
                            myDebugDiskWrite.Value = objectStoreNode.Status.DebugDiskWrite;
                            myDebugDiskRename.Value = objectStoreNode.Status.DebugDiskRename;
                            myDebugDiskDelete.Value = objectStoreNode.Status.DebugDiskDelete;
                            myDebugDiskDir.Value = objectStoreNode.Status.DebugDiskDir;
                            myDebugStorageOpen.Value = objectStoreNode.Status.DebugStorageOpen;
                            myDebugStorageClose.Value = objectStoreNode.Status.DebugStorageClose;
                            myDebugStorageCreate.Value = objectStoreNode.Status.DebugStorageCreate;
                            myDebugStorageDelete.Value = objectStoreNode.Status.DebugStorageDelete;
                            myDebugStorageGetFileInfo.Value = objectStoreNode.Status.DebugStorageGetFileInfo;
                            myDebugStorageReadInfo.Value = objectStoreNode.Status.DebugStorageReadInfo;
                            myDebugStorageWrite.Value = objectStoreNode.Status.DebugStorageWrite;
                            myDebugStorageSetLength.Value = objectStoreNode.Status.DebugStorageSetLength;
                            myDebugStorageReadBlock.Value = objectStoreNode.Status.DebugStorageReadBlock;
                            myDebugStorageOpenReadClose.Value = objectStoreNode.Status.DebugStorageOpenReadClose;
                        }
                    }
                }


                // The configuration section refreshes the storage and gateway settings editors. It
                // rewrites their inputs only when a configuration checksum changes, so input the
                // user has typed stays in place between passes.
                if (myConfigTab.IsSelected == true || myForceRedraw)
                {
                    myConfigHeader.Text = node.NodeName + " (" + node.Name + ")";

                    // The storage settings can be edited only when storage is licensed and the
                    // node responds. A licensed but unresponsive node shows the tab disabled, and
                    // an unlicensed one hides it.
                    if (clusterNode.License.ContainsStorage == true && node.IsResponding == true)
                    {
                        myStorageConfigTab.Visibility = Visibility.Visible;

                        myStorageConfigTab.IsEnabled = true;
                        myPublishButton.IsEnabled = true;
                        myCancelButton.IsEnabled = true;
                        // The geo label panel is enabled only while the cluster's level 1 support
                        // mode is on.
                        myGeoLabelStackPanel.IsEnabled = clusterNode.IsLevel1SupportModeEnable;
                        // The local CurrentConfig is replaced by PublishedConfig in two cases:
                        // when only the published one has been set, or when the published version
                        // is newer. For example, current version 3 and published version 4 cause
                        // the replacement, while 4 and 4 do not.
                        if ((objectStoreNode.CurrentConfig.IsConfigSet == false && objectStoreNode.PublishedConfig.IsConfigSet == true) || objectStoreNode.CurrentConfig.ServerConfigVersion < objectStoreNode.PublishedConfig.ServerConfigVersion)
                        {
                            objectStoreNode.CurrentConfig = objectStoreNode.PublishedConfig;
                        }



                        if (myConfigTab.IsSelected == true || myForceRedraw == true)
                        {
                            // The storage checksum adds the cluster flags' hash to the hashes of
                            // six CurrentConfig fields from every server in the cluster. A change
                            // on any server therefore triggers a rebuild of this editor.
                            long storageConfigChecksum = objectStoreClusterNode.CurrentConfig.Flags.GetHashCode();
                            foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
                            {
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.Latitude.GetHashCode();
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.Longitude.GetHashCode();
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.Altitude.GetHashCode();
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.Location.GetHashCode();
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.IsDiskWriteCacheEnable.GetHashCode();
                                storageConfigChecksum += serverNode.ObjectStoreNode.CurrentConfig.Tier.GetHashCode();
                            }

                            // The controls are rewritten only when the checksum differs from the
                            // last one stored. Otherwise the checkboxes, combos and text boxes
                            // keep their current content.
                            if (storageConfigChecksum != myStorageConfigChecksum)
                            {
                                if (objectStoreNode.CurrentConfig.IsDiskWriteCacheEnable == true)
                                {
                                    myDiskWriteCacheEnable.IsChecked = true;
                                }
                                else
                                {
                                    myDiskWriteCacheEnable.IsChecked = false;
                                }

                                // On an all-flash license the write cache checkbox is forced on
                                // and locked. This overrides the value set just above from
                                // CurrentConfig.
                                if (clusterNode.License.IsAllFlash == true)
                                {
                                    myDiskWriteCacheEnable.IsChecked = true;
                                    myDiskWriteCacheEnable.IsEnabled = false;
                                }
                                else
                                {
                                    myDiskWriteCacheEnable.IsEnabled = true;
                                }

                                // With UseLocation, the rack, row and location combos are shown
                                // instead of the latitude, longitude and altitude fields. The rack
                                // number is taken from Latitude and the row number from Longitude,
                                // both cast to int.
                                if (objectStoreClusterNode.UseLocation == true)
                                {
                                    myRackDesignationGrid.Visibility = Visibility.Visible;
                                    myGeoPosGrid.Visibility = Visibility.Collapsed;

                                    // The rack choices are collected from every responding server
                                    // without duplicates. This node contributes its CurrentConfig
                                    // value and the others their PublishedConfig value, so
                                    // unpublished edits on this node are included.
                                    myRackLabel.Items.Clear();
                                    myRackLabelList.Clear();
                                    foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
                                    {
                                        if (serverNode.ObjectStoreNode.Management.IsResponding == true)
                                        {
                                            if (serverNode.ObjectStoreNode == objectStoreNode)
                                            {
                                                if (!myRackLabelList.Contains((int)(serverNode.ObjectStoreNode.CurrentConfig.Latitude)))
                                                {
                                                    myRackLabelList.Add((int)serverNode.ObjectStoreNode.CurrentConfig.Latitude);
                                                }
                                            }
                                            else
                                            {
                                                if (!myRackLabelList.Contains((int)(serverNode.ObjectStoreNode.PublishedConfig.Latitude)))
                                                {
                                                    myRackLabelList.Add((int)serverNode.ObjectStoreNode.PublishedConfig.Latitude);
                                                }
                                            }
                                        }
                                    }
                                    // Sorting puts the distinct rack numbers in ascending order.
                                    // For example, latitudes 3, 1 and 3 give the list 1, 3.
                                    myRackLabelList.Sort();

                                    // A placeholder item "..." with Tag -1 is always added first,
                                    // ahead of the real rack numbers.
                                    RadComboBoxItem item = new RadComboBoxItem();
                                    item.Tag = -1;
                                    item.Content = "...";
                                    myRackLabel.Items.Add(item);

                                    foreach (int label in myRackLabelList)
                                    {
                                        RadComboBoxItem item2 = new RadComboBoxItem();
                                        item2.Tag = label;
                                        // When the cluster uses alpha rack labels, IntToAscii
                                        // converts the number for display, while Tag keeps the
                                        // integer. The item whose number matches this node's
                                        // current latitude is preselected.
                                        item2.Content = (objectStoreClusterNode.UseRackLabelAlpha == true) ? IntToAscii(label) : label.ToString();
                                        item2.IsSelected = label == (int)objectStoreNode.CurrentConfig.Latitude;
                                        myRackLabel.Items.Add(item2);
                                    }

                                    // Row labels are built the same way as rack labels, but from
                                    // the Longitude value of each responding server.
                                    myRowLabel.Items.Clear();
                                    myRowLabelList.Clear();
                                    foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
                                    {
                                        if (serverNode.ObjectStoreNode.Management.IsResponding == true)
                                        {
                                            if (serverNode.ObjectStoreNode == objectStoreNode)
                                            {
                                                if (!myRowLabelList.Contains((int)(serverNode.ObjectStoreNode.CurrentConfig.Longitude)))
                                                {
                                                    myRowLabelList.Add((int)serverNode.ObjectStoreNode.CurrentConfig.Longitude);
                                                }
                                            }
                                            else
                                            {
                                                if (!myRowLabelList.Contains((int)(serverNode.ObjectStoreNode.PublishedConfig.Longitude)))
                                                {
                                                    myRowLabelList.Add((int)serverNode.ObjectStoreNode.PublishedConfig.Longitude);
                                                }
                                            }
                                        }
                                    }
                                    myRowLabelList.Sort();

                                    item = new RadComboBoxItem();
                                    item.Tag = -1;
                                    item.Content = "...";
                                    myRowLabel.Items.Add(item);
                                    foreach (int label in myRowLabelList)
                                    {
                                        RadComboBoxItem item2 = new RadComboBoxItem();
                                        item2.Tag = label;
                                        item2.Content = (objectStoreClusterNode.UseRowLabelAlpha == true) ? IntToAscii(label) : label.ToString();
                                        item2.IsSelected = label == (int)objectStoreNode.CurrentConfig.Longitude;
                                        myRowLabel.Items.Add(item2);
                                    }

                                    // Location labels are strings, collected from the same servers
                                    // by the same current-versus-published rule and sorted as
                                    // text. Their placeholder Tag is therefore the string "-1"
                                    // rather than the integer used for rack and row.
                                    myLocLabel.Items.Clear();
                                    myLocLabelList.Clear();
                                    foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
                                    {
                                        if (serverNode.ObjectStoreNode.Management.IsResponding == true)
                                        {
                                            if (serverNode.ObjectStoreNode == objectStoreNode)
                                            {
                                                if (!myLocLabelList.Contains(serverNode.ObjectStoreNode.CurrentConfig.Location))
                                                {
                                                    myLocLabelList.Add(serverNode.ObjectStoreNode.CurrentConfig.Location);
                                                }
                                            }
                                            else
                                            {
                                                if (!myLocLabelList.Contains(serverNode.ObjectStoreNode.PublishedConfig.Location))
                                                {
                                                    myLocLabelList.Add(serverNode.ObjectStoreNode.PublishedConfig.Location);
                                                }
                                            }
                                        }
                                    }
                                    myLocLabelList.Sort();

                                    item = new RadComboBoxItem();
                                    item.Tag = "-1";
                                    item.Content = "...";
                                    myLocLabel.Items.Add(item);
                                    foreach (string label in myLocLabelList)
                                    {
                                        RadComboBoxItem item2 = new RadComboBoxItem();
                                        item2.Tag = label;
                                        item2.Content = label;
                                        item2.IsSelected = label == objectStoreNode.CurrentConfig.Location;
                                        myLocLabel.Items.Add(item2);
                                    }
                                }
                                else
                                {
                                    // Without UseLocation, the raw coordinates are shown in
                                    // InvariantCulture, so the decimal separator is always a
                                    // point. For example, 48.5 appears as "48.5" even under a
                                    // culture that uses a comma. Each field's background is reset
                                    // to white.
                                    myRackDesignationGrid.Visibility = Visibility.Collapsed;
                                    myGeoPosGrid.Visibility = Visibility.Visible;

                                    myLatitude.Text = objectStoreNode.CurrentConfig.Latitude.ToString(CultureInfo.InvariantCulture);
                                    myLatitude.Background = Brushes.White;
                                    myLongitude.Text = objectStoreNode.CurrentConfig.Longitude.ToString(CultureInfo.InvariantCulture);
                                    myLongitude.Background = Brushes.White;
                                    myAltitude.Text = objectStoreNode.CurrentConfig.Altitude.ToString(CultureInfo.InvariantCulture);
                                    myAltitude.Background = Brushes.White;
                                }

                                // The label background is reset to white only when the label
                                // matches both the computer name and the published label.
                                // Otherwise the existing background is kept.
                                myServerLabel.Text = objectStoreNode.CurrentConfig.ServerLabel.ToString(CultureInfo.InvariantCulture);
                                if (objectStoreNode.CurrentConfig.ServerLabel.Equals(node.ComputerName) && objectStoreNode.CurrentConfig.ServerLabel.Equals(objectStoreNode.PublishedConfig.ServerLabel))
                                {
                                    myServerLabel.Background = Brushes.White;
                                }
                                // Any (no tier) maps to the first combo item. Any other tier is
                                // matched by the enum's description text, and when nothing
                                // matches, the current selection is left unchanged.
                                if (objectStoreNode.CurrentConfig.Tier == ObjectTier.Any)
                                {
                                    (myTierLabelComboBox.Items[0] as RadComboBoxItem).IsSelected = true;
                                }
                                else
                                {
                                    // GetDescriptionFromEnumName turns the tier's enum name into
                                    // the text used by the combo items. The loop below compares it
                                    // by exact string equality.
                                    string search = Common.GetDescriptionFromEnumName(typeof(ObjectTier), objectStoreNode.CurrentConfig.Tier.ToString());
                                    foreach (RadComboBoxItem item in myTierLabelComboBox.Items)
                                    {
                                        if ((string)item.Content == search)
                                        {
                                            myTierLabelComboBox.SelectedIndex = myTierLabelComboBox.Items.IndexOf(item);
                                            break;
                                        }
                                    }
                                }

                                // The new checksum is stored only after every control has been
                                // set. If an exception is thrown partway, the stored checksum
                                // stays old and the next pass tries the rebuild again.
                                myStorageConfigChecksum = storageConfigChecksum;
                            }
                        }
                    }
                    else if (clusterNode.License.ContainsStorage == true)
                    {
                        // A node that is licensed for storage but not responding keeps the tab
                        // visible and disables it and both buttons.
                        myStorageConfigTab.Visibility = Visibility.Visible;
                        myStorageConfigTab.IsEnabled = false;

                        myPublishButton.IsEnabled = false;
                        myCancelButton.IsEnabled = false;
                    }
                    else
                    {
                        myStorageConfigTab.Visibility = Visibility.Collapsed;
                    }




                    // The protocol checkboxes are shown or hidden by license on every pass, before
                    // the checksum test. This runs whether or not the gateway tab is selected.
                    if (clusterNode.License.ContainsGateway == true)
                    {
                        myGatewayConfigTab.Visibility = Visibility.Visible;
                        mySMBEnable.Visibility = clusterNode.License.IsSMB ? Visibility.Visible : Visibility.Collapsed;
                        myNFSEnable.Visibility = clusterNode.License.IsNFS ? Visibility.Visible : Visibility.Collapsed;
                        myISCSIEnable.Visibility = clusterNode.License.IsISCSI ? Visibility.Visible : Visibility.Collapsed;
                        myAmazonS3Enable.Visibility = clusterNode.License.IsAmazonS3 ? Visibility.Visible : Visibility.Collapsed;
                        myOpenStackEnable.Visibility = clusterNode.License.IsOpenStack ? Visibility.Visible : Visibility.Collapsed;
                        myAsyncReplEnable.Visibility = clusterNode.License.IsAsyncRepl ? Visibility.Visible : Visibility.Collapsed;
                        myNDMPEnable.Visibility = clusterNode.License.IsNDMP ? Visibility.Visible : Visibility.Collapsed;

                        // The gateway CurrentConfig is replaced by PublishedConfig by the same
                        // rule as the storage config: the current one is unset while the published
                        // one is set, or GatewayConfigVersion is older.
                        if ((gatewayNode.CurrentConfig.IsConfigSet == false && gatewayNode.PublishedConfig.IsConfigSet == true) || gatewayNode.CurrentConfig.GatewayConfigVersion < gatewayNode.PublishedConfig.GatewayConfigVersion)
                        {
                            gatewayNode.CurrentConfig = gatewayNode.PublishedConfig;
                        }
                        if (myGatewayConfigTab.IsSelected == true || myForceRedraw == true)
                        {
                            // The gateway checksum takes this node's CurrentConfig and every other
                            // server's PublishedConfig. It covers the protocol switches, cache
                            // mode, RAM cache and debug flags.
                            long gatewayConfigChecksum = 0;

                            foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
                            {
                                if (serverNode == node)
                                {
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsNFSEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsSMBEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsOpenStackEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsISCSIEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsAmazonS3Enable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsNNTPEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsNDMPEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.CacheMode.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.IsRamCacheEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.CurrentConfig.Debug.GetHashCode();
                                }
                                else
                                {
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsNFSEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsSMBEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsOpenStackEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsISCSIEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsAmazonS3Enable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsNNTPEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsNDMPEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.CacheMode.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.IsRamCacheEnable.GetHashCode();
                                    gatewayConfigChecksum += serverNode.GatewayNode.PublishedConfig.Debug.GetHashCode();
                                }
                            }

                            // On a change, each checkbox is set from CurrentConfig and its
                            // visibility is set again from the license. NNTP visibility is set
                            // only inside this block.
                            if (gatewayConfigChecksum != myGatewayConfigChecksum)
                            {
                                mySMBEnable.IsChecked = gatewayNode.CurrentConfig.IsSMBEnable;
                                mySMBEnable.Visibility = clusterNode.License.IsSMB ? Visibility.Visible : Visibility.Collapsed;

                                myNFSEnable.IsChecked = gatewayNode.CurrentConfig.IsNFSEnable;
                                myNFSEnable.Visibility = clusterNode.License.IsNFS ? Visibility.Visible : Visibility.Collapsed;

                                myISCSIEnable.IsChecked = gatewayNode.CurrentConfig.IsISCSIEnable;
                                myISCSIEnable.Visibility = clusterNode.License.IsISCSI ? Visibility.Visible : Visibility.Collapsed;

                                myAmazonS3Enable.IsChecked = gatewayNode.CurrentConfig.IsAmazonS3Enable;
                                myAmazonS3Enable.Visibility = clusterNode.License.IsAmazonS3 ? Visibility.Visible : Visibility.Collapsed;

                                myOpenStackEnable.IsChecked = gatewayNode.CurrentConfig.IsOpenStackEnable;
                                myOpenStackEnable.Visibility = clusterNode.License.IsOpenStack ? Visibility.Visible : Visibility.Collapsed;

                                myNNTPEnable.IsChecked = gatewayNode.CurrentConfig.IsNNTPEnable;
                                myNNTPEnable.Visibility = clusterNode.License.IsNNTP ? Visibility.Visible : Visibility.Collapsed;

                                myRestApiEnable.IsChecked = gatewayNode.CurrentConfig.IsRestApiEnable;
                                myAsyncReplEnable.IsChecked = gatewayNode.CurrentConfig.IsAsyncReplEnable;
                                myNDMPEnable.IsChecked = gatewayNode.CurrentConfig.IsNDMPEnable;

                                // All-flash licenses and the Disabled cache mode both select the
                                // all-flash item and lock the combo. ReadWrite and Write select
                                // their own item and leave the combo enabled.
                                if (clusterNode.License.IsAllFlash == true || gatewayNode.CurrentConfig.CacheMode == TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Disabled)
                                {
                                    myCacheModeAllFlash.IsSelected = true;
                                    myCacheMode.IsEnabled = false;
                                }
                                else if (gatewayNode.CurrentConfig.CacheMode == TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.ReadWrite)
                                {
                                    myCacheModeReadWrite.IsSelected = true;
                                    myCacheMode.IsEnabled = true;
                                }
                                else if (gatewayNode.CurrentConfig.CacheMode == TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Write)
                                {
                                    myCacheModeWrite.IsSelected = true;
                                    myCacheMode.IsEnabled = true;
                                }
                                else
                                {
                                    // Any other cache mode clears the selection but keeps the
                                    // combo enabled.
                                    myCacheMode.SelectedItem = null;
                                    myCacheMode.IsEnabled = true;
                                }

                                myRamCacheEnable.IsChecked = gatewayNode.CurrentConfig.IsRamCacheEnable;

                                // The debug group is visible only with the debug license. Bit 1 of
                                // Debug drives the read error box and bit 2 the write error box.
                                // For example, a Debug value of 3 checks both boxes and 2 checks
                                // only the write error box.
                                myDebugGroupBox.Visibility = clusterNode.License.IsDebug ? Visibility.Visible : Visibility.Collapsed;
                                myDebugReadError.IsChecked = ((gatewayNode.CurrentConfig.Debug & 0x1) == 0x1);
                                myDebugWriteError.IsChecked = ((gatewayNode.CurrentConfig.Debug & 0x2) == 0x2);

                                myGatewayConfigChecksum = gatewayConfigChecksum;
                            }
                        }
                    }
                    else
                    {
                        // Without a gateway license the gateway config tab is hidden, and its
                        // checksum and controls are left untouched.
                        myGatewayConfigTab.Visibility = Visibility.Collapsed;
                    }

                }

                // The logs are reloaded only when the node's IPAddress differs from the one stored
                // in myCurLogNodeIP. Simply staying on the tab does not trigger another refresh.
                if (myLogTab.IsSelected == true || myForceRedraw == true)
                {
                    myLogHeader.Text = node.NodeName + " (" + node.Name + ")";

                    if (node.IPAddress != myCurLogNodeIP)
                    {
                        myCurLogNodeIP = node.IPAddress;
                        // OnRefreshLogs is called directly with null sender and arguments, the
                        // same way it would run from its own event.
                        OnRefreshLogs(null, null);
                    }
                }

                // The maintenance section redraws the enclosure when its sub-tab is open. It
                // rebuilds the disk grid only when the node or a disk checksum has changed.
                if (myMaintenanceTab.IsSelected == true || myForceRedraw)
                {
                    myMaintenanceHeader.Text = node.NodeName + " (" + node.Name + ")";

                    if (node.IPAddress.Equals(myCurMgmtNodeIP) == false)
                    {
                        myCurMgmtNodeIP = node.IPAddress;
                    }

                    // On a COS license, the initialize-as-storage-disk option, the retire disk
                    // button and its separator are hidden.
                    myInitializeAsStorageDisk.Visibility = clusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;
                    myRetireDiskButton.Visibility = clusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;
                    myRetireDiskSeparator.Visibility = clusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;

                    if (myEnclosureMaintenanceTab.IsSelected == true)
                    {
                        DrawEnclosure(node);
                    }


                    // The disk checksum starts from the node state's hash. It then adds
                    // GetHashCodeSum for each storage disk, gateway cache disk and gateway total
                    // disk that can be reached. Any change in these, or in the node state, forces
                    // the grid rebuild below.
                    long diskCheckSum = node.NodeState.GetHashCode();
                    if (clusterNode.License.ContainsStorage == true && objectStoreNode.Management.IsResponding == true)
                    {
                        List<UInt32> prefixes = new List<UInt32>();
                        foreach (DiskNode diskNode in objectStoreNode.DiskNodeList)
                        {
                            for (UInt32 i = diskNode.DiskPrefixStart; i <= diskNode.DiskPrefixEnd; i++)
                            {
                                prefixes.Add(i);
                            }
                            diskCheckSum += diskNode.GetHashCodeSum();
                        }
                    }
                    if (clusterNode.License.ContainsGateway == true && gatewayNode.Management.IsResponding == true)
                    {
                        // The gateway cache list is summed under a lock on the list itself, as the
                        // storage disk list is elsewhere in this method.
                        lock (gatewayNode.CacheNodeList)
                        {
                            foreach (DiskNode diskNode in gatewayNode.CacheNodeList)
                            {
                                diskCheckSum += diskNode.GetHashCodeSum();
                            }
                        }

                        foreach (DiskNode diskNode in gatewayNode.TotalDiskNodeList)
                        {
                            diskCheckSum += diskNode.GetHashCodeSum();
                        }
                    }

                    // The grid is rebuilt when the node's IPAddress differs from the last one
                    // shown or the disk checksum has moved. Both values are stored first, before
                    // the list is rebuilt.
                    if (myCurrentMaintenanceNode != node.IPAddress || myMaintanenceDiskChecksum != diskCheckSum)
                    {
                        myCurrentMaintenanceNode = node.IPAddress;
                        myMaintanenceDiskChecksum = diskCheckSum;

                        // The grid list is cleared and refilled in a fixed order: gateway cache
                        // disks, storage disks, gateway total disks, then storage total disks. The
                        // Contains check skips any disk already added from an earlier list.
                        myMaintenanceDiskList.Clear();

                        if (gatewayNode != null && gatewayNode.Management.IsResponding == true)
                        {
                            lock (gatewayNode.CacheNodeList)
                            {
                                foreach (DiskNode diskNode in gatewayNode.CacheNodeList)
                                {
                                    if (!myMaintenanceDiskList.Contains(diskNode))
                                    {
                                        myMaintenanceDiskList.Add(diskNode);
                                    }
                                }
                            }
                        }

                        if (objectStoreNode != null && objectStoreNode.Management.IsResponding == true)
                        {
                            lock (objectStoreNode.DiskNodeList)
                            {
                                foreach (DiskNode diskNode in objectStoreNode.DiskNodeList)
                                {
                                    if (!myMaintenanceDiskList.Contains(diskNode))
                                    {
                                        myMaintenanceDiskList.Add(diskNode);
                                    }
                                }
                            }
                        }

                        if (gatewayNode != null && gatewayNode.Management.IsResponding == true)
                        {
                            foreach (DiskNode diskNode in gatewayNode.TotalDiskNodeList)
                            {
                                if (!myMaintenanceDiskList.Contains(diskNode))
                                {
                                    myMaintenanceDiskList.Add(diskNode);
                                }
                            }
                        }

                        if (objectStoreNode != null && objectStoreNode.Management.IsResponding == true)
                        {
                            foreach (DiskNode diskNode in objectStoreNode.TotalDiskNodeList)
                            {
                                if (!myMaintenanceDiskList.Contains(diskNode))
                                {
                                    myMaintenanceDiskList.Add(diskNode);
                                }
                            }
                        }

                        // Sort orders the merged list by the DiskNode comparison. The grid is then
                        // given the list again and rebound so it shows the new contents.
                        myMaintenanceDiskList.Sort();
                        myGridViewConfig.ItemsSource = myMaintenanceDiskList;
                        myGridViewConfig.Rebind();

                        // The selection handler runs with null arguments after every rebuild, so
                        // controls that depend on the selected disk follow the new grid contents.
                        OnDiskGridSelectionChanged(null, null);
                    }
                }


                // Clearing the flag here means a forced redraw covers every section exactly once,
                // as long as no exception occurs before this line.
                myForceRedraw = false;
            }
            catch (Exception e)
            {
                // Any exception, including a null Tag or an empty filesystem list, is written to
                // Trace with the method's prefix. The rest of the pass is skipped and
                // myForceRedraw is left unchanged.
                Trace.WriteLine("[ServerControl::InvokeUpdate] " + e);
            }
        }
    }
}
