/*
 * Keeps a live picture of every licensed cluster and its server nodes by combining a once-a-second
 * maintenance thread with three management-service callbacks. Run stores the system node, starts
 * the thread, starts the management services and registers each cluster with the storage and
 * gateway services; Stop ends the thread, removes those clusters and stops the services. The
 * bootstrap callback creates, updates or re-keys server nodes in the global lookup table and in
 * each cluster's server list. The storage and gateway status callbacks refresh per-node status,
 * disk lists, configuration and node-level alerts. The maintenance pass folds that per-node state
 * into cluster chart slots, CPU averages, clock-skew, license and cluster alerts, then marks
 * silent nodes as not responding and prunes stale global entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;

using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// All state lives in static fields, so there is one monitor per process. Run must be called
    /// before any member that reaches the management services or mySystemNode.
    /// </summary>
    internal static class StatusMonitor
    {
        /// <summary>
        /// The maintenance loop's thread. Stop sets the stop flag, joins this thread and clears the
        /// field, and skips all of that when the field is already null.
        /// </summary>
        private static Thread               myMulticastThread;
        /// <summary>
        /// Set by Stop to end the loop. It is volatile so the loop thread sees the write without a
        /// lock. The loop tests it only at the top, so stopping can wait for one full pass plus the
        /// one-second sleep.
        /// </summary>
        private static volatile bool        myMaintenanceThreadStop;
        /// <summary>
        /// Moves the cluster chart positions on once per graph interval, as the nodes' own
        /// stopwatches do for theirs.
        /// </summary>
        private static Stopwatch            myGraphStopWatch = Stopwatch.StartNew();
        /// <summary>
        /// The system node passed to Run. Its ClusterList is walked by the loop, by Stop and by
        /// every lookup helper, and the loop also locks on this object for each pass.
        /// </summary>
        private static SystemNode           mySystemNode;
        /// <summary>
        /// Started on the system node's selected local address in Run and stopped last in Stop.
        /// </summary>
        private static Management           myManagement;
        /// <summary>
        /// Created and started in Run and nulled in Stop, so BootstrapCallback can only use it
        /// between those two calls.
        /// </summary>
        private static BootstrapManagement  myBootstrapManagement;
        /// <summary>
        /// Used by the public gateway add and remove methods, so those only work between Run and
        /// Stop.
        /// </summary>
        private static GatewayManagement    myGatewayManagement;
        /// <summary>
        /// Used by the public object store add and remove methods, so those only work between Run
        /// and Stop.
        /// </summary>
        private static StorageManagement    myStorageManagement;

        /// <summary>
        /// Global table of server nodes keyed by management IP. BootstrapCallback fills it through
        /// AddGlobalServerNode, and RemoveOldServerNode prunes it. Both reach it without any lock,
        /// so it relies on ConcurrentDictionary's own thread safety.
        /// </summary>
        private static ConcurrentDictionary<long, ServerNode>   myServerNodeList = new ConcurrentDictionary<long, ServerNode>();

        /// <summary>
        /// A log-disk or system-disk reading strictly above this value raises the matching alert in
        /// GatewayStatusCallback. A reading equal to it does not.
        /// </summary>
        private const byte DiskSpaceAlertThreshold = 217;

        #region  Properties

        /// <summary>
        /// Returns the object stored by Run. The maintenance thread locks on it for each pass.
        /// </summary>
        internal static SystemNode SystemNode { get { return mySystemNode; } }

        /// <summary>
        /// Returns the live global table itself, so callers see later additions and removals.
        /// </summary>
        internal static ConcurrentDictionary<long, ServerNode> ServerNodeList { get { return myServerNodeList; } }

        /// <summary>
        /// Null before Run and after Stop.
        /// </summary>
        internal static BootstrapManagement BootstrapManagement { get { return myBootstrapManagement; } }
        #endregion // Properties

        #region public methods
        /// <summary>
        /// Registers an extra cluster with the storage service. new IPAddress(long) takes the first
        /// octet from the lowest byte of the value, which is the same conversion Run applies to
        /// License.ClusterIP.
        /// </summary>
        public static StorageCluster AddObjectStoreCluster(long theClusterIP)
        {
            return myStorageManagement.AddCluster(new IPAddress(theClusterIP));
        }

        /// <summary>
        /// Hands the cluster straight to the storage service, without the PrepareRemoveCluster step
        /// that Stop performs first.
        /// </summary>
        public static void RemoveObjectStoreCluster(StorageCluster theStorageCluster)
        {
            myStorageManagement.RemoveCluster(theStorageCluster);
        }

        /// <summary>
        /// Gateway counterpart of AddObjectStoreCluster. It uses the same long-to-address
        /// conversion.
        /// </summary>
        public static GatewayCluster AddGatewayCluster(long theClusterIP)
        {
            return myGatewayManagement.AddCluster(new IPAddress(theClusterIP));
        }

        /// <summary>
        /// Gateway counterpart of RemoveObjectStoreCluster. It also skips the PrepareRemoveCluster
        /// step.
        /// </summary>
        public static void RemoveGatewayCluster(GatewayCluster theGatewayCluster)
        {
            myGatewayManagement.RemoveCluster(theGatewayCluster);
        }
        #endregion // methods

        #region internal methods
        /// <summary>
        /// Order matters here. The thread starts first and walks the clusters at once, but each
        /// cluster's Cluster handle is set only in the final loop, after the services are started.
        /// Status callbacks that arrive before then find the handle null and drop the message.
        /// </summary>
        internal static void Run(SystemNode theSystemNode)
        {
            // Stored before the thread starts, because MaintenanceThread and every callback read
            // mySystemNode.
            mySystemNode = theSystemNode;

            myMulticastThread = new Thread(MaintenanceThread);
            // A new Thread is a foreground thread by default, so the process stays alive until
            // Stop ends the loop.
            myMulticastThread.Start();

            // Start the TALDERIX management API on the local interface
            myManagement = new Management();
            // SelectedLocalIP is converted with the same long-to-address rule as the cluster IPs.
            myManagement.Start(new IPAddress(theSystemNode.SelectedLocalIP));

            myBootstrapManagement = new BootstrapManagement();
            // From here on BootstrapCallback may run. It reaches BootstrapManagement, which is
            // already assigned at this point.
            myBootstrapManagement.Start(BootstrapCallback, 1000);

            myStorageManagement = new StorageManagement();
            // ObjectStoreStatusCallback may start firing before the loop below assigns the storage
            // Cluster handles.
            myStorageManagement.Start(ObjectStoreStatusCallback, 1000);

            myGatewayManagement = new GatewayManagement();
            // GatewayStatusCallback may also fire before its Cluster handles are assigned.
            myGatewayManagement.Start(GatewayStatusCallback, 1000);

            // Add cluster (using zero is okay, as now we know all IP addresses)
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                if (null != clusterNode.ObjectStoreClusterNode)
                {
                    // Each cluster part is registered under its license's cluster IP.
                    // FindClusterNode later matches that same value against the multicast IP
                    // reported in status messages.
                    clusterNode.ObjectStoreClusterNode.Cluster = myStorageManagement.AddCluster(new IPAddress(clusterNode.License.ClusterIP));
                }

                if (null != clusterNode.GatewayClusterNode)
                {
                    // A cluster with both parts is registered with both services under one
                    // address.
                    clusterNode.GatewayClusterNode.Cluster = myGatewayManagement.AddCluster(new IPAddress(clusterNode.License.ClusterIP));
                }
            }
        }

        /// <summary>
        /// Expects Run to have completed, because it uses mySystemNode and the management objects
        /// without null checks. Once it has run, those service fields are null.
        /// </summary>
        internal static void Stop()
        {
            Trace.WriteLine("[StatusMonitor::Stop] >>>");

            // Ends the loop first, so no pass runs while clusters are being removed.
            if(null != myMulticastThread)
            {
                myMaintenanceThreadStop = true;
                // Join blocks until the current pass and its one-second sleep are over.
                myMulticastThread.Join();
                myMulticastThread = null;
            }

            // Every cluster is prepared for removal in this pass, before any cluster is removed in
            // the next one.
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                if (null != clusterNode.ObjectStoreClusterNode)
                {
                    // Uses the Cluster handle that Run assigned to this part.
                    myStorageManagement.PrepareRemoveCluster(clusterNode.ObjectStoreClusterNode.Cluster);
                }
                if (null != clusterNode.GatewayClusterNode)
                {
                    myGatewayManagement.PrepareRemoveCluster(clusterNode.GatewayClusterNode.Cluster);
                }
            }

            // Second pass: the actual removal, now that every cluster has been prepared.
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                if (null != clusterNode.ObjectStoreClusterNode)
                {
                    myStorageManagement.RemoveCluster(clusterNode.ObjectStoreClusterNode.Cluster);
                }
                if (null != clusterNode.GatewayClusterNode)
                {
                    myGatewayManagement.RemoveCluster(clusterNode.GatewayClusterNode.Cluster);
                }
            }

            // Each service is stopped only after its clusters are removed, and its field is then
            // nulled.
            myStorageManagement.Stop();
            myStorageManagement = null;
            Trace.WriteLine("[StatusMonitor::Stop] StorageManagement stopped");

            myGatewayManagement.Stop();
            myGatewayManagement = null;
            Trace.WriteLine("[StatusMonitor::Stop] GatewayManagement stopped");

            myBootstrapManagement.Stop();
            myBootstrapManagement = null;
            Trace.WriteLine("[StatusMonitor::Stop] BootstrapManagement stopped");

            // The base management API, which Run started first, is stopped last.
            myManagement.Stop();
            myManagement = null;

            Trace.WriteLine("[StatusMonitor::Stop] <<<");
        }
        #endregion // Internal methods

        #region private methods
        /// <summary>
        /// Loops until myMaintenanceThreadStop is set, doing one pass and then sleeping one second.
        /// Each pass holds the system node lock while it rebuilds every cluster's charts and
        /// alerts. It then updates responsiveness and prunes the global table outside that lock.
        /// </summary>
        private static void MaintenanceThread()
        {
            while (!myMaintenanceThreadStop)
            {
                try
                {
                    // The SystemNode property returns mySystemNode, so this is the same object Run
                    // stored. The lock is held for the whole cluster walk.
                    lock (SystemNode)
                    {
                        // The cluster chart positions are shared by every cluster, so they move
                        // on once per pass at most, before any cluster writes its sums.
                        if (myGraphStopWatch.ElapsedMilliseconds >= Common.GraphIntervalSec * 1000)
                        {
                            // Restarting before advancing measures the next interval from this
                            // pass, so a late pass does not make the next advance come sooner.
                            myGraphStopWatch.Restart();
                            // Each position wraps with modulo its chart length; with a length of
                            // 4, a position runs 0, 1, 2, 3, 0. The cluster sums later in the pass
                            // are written at these shared static positions.
                            ObjectStoreClusterNode.SopsChartPos = (ObjectStoreClusterNode.SopsChartPos + 1) % ObjectStoreClusterNode.SopsChartLength;
                            ObjectStoreClusterNode.RopsChartPos = (ObjectStoreClusterNode.RopsChartPos + 1) % ObjectStoreClusterNode.RopsChartLength;
                            GatewayClusterNode.ReadChartPos = (GatewayClusterNode.ReadChartPos + 1) % GatewayClusterNode.ReadChartLength;
                            GatewayClusterNode.WriteChartPos = (GatewayClusterNode.WriteChartPos + 1) % GatewayClusterNode.WriteChartLength;
                            GatewayClusterNode.CosReadChartPos = (GatewayClusterNode.CosReadChartPos + 1) % GatewayClusterNode.CosReadChartLength;
                            GatewayClusterNode.CosWriteChartPos = (GatewayClusterNode.CosWriteChartPos + 1) % GatewayClusterNode.CosWriteChartLength;
                            GatewayClusterNode.IopsChartPos = (GatewayClusterNode.IopsChartPos + 1) % GatewayClusterNode.IopsChartLength;
                            GatewayClusterNode.AsyncOpsChartPos = (GatewayClusterNode.AsyncOpsChartPos + 1) % GatewayClusterNode.AsyncOpsChartLength;
                            GatewayClusterNode.AsyncThroughputChartPos = (GatewayClusterNode.AsyncThroughputChartPos + 1) % GatewayClusterNode.AsyncThroughputChartLength;
                        }

                        // Each cluster is evaluated on its own, and its alert list is rebuilt from
                        // scratch on every pass.
                        foreach (var clusterNode in mySystemNode.ClusterList)
                        {
                            // The three flags start true and are only ever set false, so true
                            // means no alert. licenseAlert ends up in License.IsValid, and the
                            // other two choose the cluster-level node alert at the end of the
                            // pass.
                            bool licenseAlert = true;       // Default license is valid
                            bool hardwareAlert = true;      // Default all nodes are responding
                            bool nodeOkAlert = true;        // Default all nodes are powered on

                            // Cleared so that cluster alerts reflect only this pass. Server-level
                            // lists are cleared inside the loops below.
                            clusterNode.AlertReasons.Clear();

                            #region update object store/chunk segment stats
                            // Object store totals: a CPU average, chart sums and installed
                            // capacity, gathered from the nodes whose storage service is
                            // responding.
                            if (null != clusterNode.ObjectStoreClusterNode)
                            {
                                uint numObjectStoreNodes = 0;
                                double objectStoreCpuTotal = 0;
                                ulong sopSum = 0;
                                ulong ropSum = 0;
                                long chunkSegmentUsed = 0;

                                // This is the same lock that BootstrapCallback and
                                // UpdateIsResponding take with lock statements, so re-keying and
                                // responsiveness changes cannot interleave with this walk.
                                Monitor.Enter(clusterNode.ServerNodeList);

                                try
                                {
                                    foreach (var serverNode in clusterNode.ServerNodeList.Values)
                                    {
                                        // Clearing here starts each server node's alert list for
                                        // the pass. The gateway and clock checks below then add to
                                        // it.
                                        serverNode.AlertReasons.Clear();
                                        // A node whose storage service has stopped responding is
                                        // left out of the CPU average, the chart sums and the node
                                        // count. Its power and responding flags are still checked
                                        // further down.
                                        if (null != serverNode.ObjectStoreNode && serverNode.ObjectStoreNode.Management.IsResponding)
                                        {
                                            objectStoreCpuTotal += serverNode.ObjectStoreNode.Status.CpuUsage;

                                            // Reads each node's own chart at that node's own
                                            // position, not at the cluster's shared position.
                                            sopSum += serverNode.ObjectStoreNode.Status.SopsChart[serverNode.ObjectStoreNode.SopsChartPos];
                                            ropSum += serverNode.ObjectStoreNode.Status.RopsChart[serverNode.ObjectStoreNode.RopsChartPos];
                                            // Counts only contributing nodes; this count is the
                                            // divisor for the CPU average.
                                            ++numObjectStoreNodes;

                                            // Check Objectstore up and missing multicast
                                            if (serverNode.ObjectStoreNode.Management.NodeState == NodeState.Online)
                                            {
                                                // Applies only in a cluster with more than one
                                                // server node: an online node that sees one or no
                                                // storage servers gets the multicast alert. A
                                                // single-node cluster never raises it.
                                                if (clusterNode.ServerNodeList.Count > 1 &&
                                                    serverNode.ObjectStoreNode.Status.NumStorageServersSeen <= 1)
                                                {
                                                    serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Network", AlertType.StorageMcastCommunication));
                                                }

                                                if (!serverNode.ObjectStoreNode.CheckAllPrefixSet())
                                                {
                                                    serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Disk", AlertType.MissingPrefix));
                                                }
                                            }

                                            // The NTP check runs for every responding object store
                                            // node, whether online or not.
                                            if (!serverNode.IsNtpAlive)
                                            {
                                                serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "System", AlertType.NtpNotSync));
                                            }
                                        }
                                        // Power and responding flags are checked for every node,
                                        // even one whose service is silent. One bad node is enough
                                        // to flip the cluster flag.
                                        if (serverNode.IsPowerOff)
                                        {
                                            nodeOkAlert = false;
                                        }
                                        if (!serverNode.IsResponding)
                                        {
                                            hardwareAlert = false;
                                        }
                                        // Capacity counts every node that has an object store
                                        // part, responding or not. It uses the DiskTotal that
                                        // ObjectStoreStatusCallback last computed from the node's
                                        // disk slots.
                                        if (null != serverNode.ObjectStoreNode)
                                        {
                                            chunkSegmentUsed += serverNode.ObjectStoreNode.Status.DiskTotal;
                                        }
                                    }
                                }
                                finally
                                {
                                    // Always released, even if reading a node's status throws.
                                    Monitor.Exit(clusterNode.ServerNodeList);
                                }

                                clusterNode.ObjectStoreClusterNode.UpdateEffectiveResilienceLevel();

                                // Each pass overwrites the current slot rather than adding to it,
                                // so within one graph interval the slot ends up holding the latest
                                // pass's sums.
                                clusterNode.ObjectStoreClusterNode.IopsChart[ObjectStoreClusterNode.SopsChartPos] = sopSum;
                                clusterNode.ObjectStoreClusterNode.RopsChart[ObjectStoreClusterNode.RopsChartPos] = ropSum;

                                // Rounded average: 3 nodes totalling 101 give 101 / 3 = 33.67,
                                // plus 0.5 is 34.17, and the uint cast truncates that to 34. With
                                // no contributing nodes the result is 0 and no division happens.
                                clusterNode.ObjectStoreClusterNode.TotalCPU = numObjectStoreNodes > 0 ? (uint)((objectStoreCpuTotal / (double)numObjectStoreNodes) + 0.5) : 0; // + 0.5 => rounded to nearest

                                // check if license exceeded
                                if (chunkSegmentUsed > clusterNode.License.StorageLimit * 1000L * 1000L * 1000L * 1000L)
                                {
                                    // Installed capacity is compared with StorageLimit scaled by 10^12.
                                    // A limit of 5 allows 5,000,000,000,000 before this alert.
                                    clusterNode.AlertReasons.Add(new AlertReason(clusterNode.Name, "License", AlertType.LicenseExceedCapacity));
                                    licenseAlert = false;
                                }

                                // Compared against local time. An expired license adds its own
                                // alert and also clears licenseAlert, so a cluster can carry both
                                // license alerts at once.
                                if (clusterNode.License.ExpiresOn < DateTime.Now)
                                {
                                    clusterNode.AlertReasons.Add(new AlertReason(clusterNode.Name, "License", AlertType.LicenseExpired));
                                    licenseAlert = false;
                                }
                            }
                            #endregion // Update object store/chunk segment stats

                            #region update gateway stats
                            // Gateway totals follow the same pattern as the object store pass,
                            // over nodes whose gateway service is responding.
                            if (null != clusterNode.GatewayClusterNode)
                            {
                                uint numGatewayNodes = 0;
                                double gatewayCpuTotal = 0;
                                ulong readSum = 0;
                                ulong writeSum = 0;
                                ulong cosReadSum = 0;
                                ulong cosWriteSum = 0;
                                ulong iopsSum = 0;
                                ulong asyncOpsSum = 0;
                                ulong asyncThroughputSum = 0;
                                // Cache block counts are summed as they are, not averaged.
                                ulong gatewayCacheTotal = 0;
                                ulong gatewayCacheUsed = 0;
                                ulong gatewayCacheDirty = 0;

                                Monitor.Enter(clusterNode.ServerNodeList);

                                try
                                {
                                    foreach (var serverNode in clusterNode.ServerNodeList.Values)
                                    {
                                        // Server alerts are cleared here only when the license has
                                        // no storage part. Otherwise the object store pass has
                                        // already cleared them, and this pass appends to its list.
                                        if (!clusterNode.License.ContainsStorage)
                                        {
                                            serverNode.AlertReasons.Clear();
                                        }

                                        // Same filter as the object store pass: only responding
                                        // gateway services contribute.
                                        if (null != serverNode.GatewayNode && serverNode.GatewayNode.Management.IsResponding)
                                        {
                                            gatewayCpuTotal += serverNode.GatewayNode.Status.CpuUsage;

                                            // IOPS is read straight from the status, not from a
                                            // chart slot.
                                            iopsSum += serverNode.GatewayNode.Status.IOPS;

                                            readSum += serverNode.GatewayNode.Status.ReadChart[serverNode.GatewayNode.ReadChartPos];
                                            writeSum += serverNode.GatewayNode.Status.WriteChart[serverNode.GatewayNode.WriteChartPos];

                                            cosReadSum += serverNode.GatewayNode.Status.CosReadChart[serverNode.GatewayNode.CosReadChartPos];
                                            cosWriteSum += serverNode.GatewayNode.Status.CosWriteChart[serverNode.GatewayNode.CosWriteChartPos];

                                            asyncOpsSum += serverNode.GatewayNode.Status.AsyncOpsChart[serverNode.GatewayNode.AsyncOpsChartPos];
                                            asyncThroughputSum += serverNode.GatewayNode.Status.AsyncThroughputChart[serverNode.GatewayNode.HtbChartPos];

                                            gatewayCacheTotal += serverNode.GatewayNode.Status.CacheTotalBlocks;
                                            gatewayCacheUsed += serverNode.GatewayNode.Status.CacheUsedBlocks;
                                            gatewayCacheDirty += serverNode.GatewayNode.Status.CacheDirtyBlocks;

                                            ++numGatewayNodes;

                                            // Check Gateway up and missing multicast
                                            if (serverNode.GatewayNode.Management.NodeState == NodeState.Online)
                                            {
                                                // Gateway-to-gateway multicast alert, using the same
                                                // more-than-one-node rule as storage.
                                                if (clusterNode.ServerNodeList.Count > 1 &&
                                                    serverNode.GatewayNode.Status.NumGatewayServersSeen <= 1)
                                                {
                                                    serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Network", AlertType.GatewayMcastGwCommunication));
                                                }

                                                // The gateway-to-storage alert also requires the
                                                // gateway cluster to be linked to at least one
                                                // object store cluster.
                                                if (clusterNode.ServerNodeList.Count > 1 &&
                                                    clusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count > 0 &&
                                                    serverNode.GatewayNode.Status.NumStorageServersSeen <= 1)
                                                {
                                                    serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Network", AlertType.GatewayMcastStCommunication));
                                                }
                                            }
                                        }

                                        // Checked again here, so a node with both parts is checked
                                        // twice. The flags only go from true to false, so the
                                        // repeat changes nothing.
                                        if (serverNode.IsPowerOff)
                                        {
                                            nodeOkAlert = false;
                                        }
                                        if (!serverNode.IsResponding)
                                        {
                                            hardwareAlert = false;
                                        }
                                    }
                                }
                                finally
                                {
                                    Monitor.Exit(clusterNode.ServerNodeList);
                                }

                                // As with object store, each chart slot at the shared position is
                                // overwritten with this pass's sums.
                                clusterNode.GatewayClusterNode.ReadChart[GatewayClusterNode.ReadChartPos] = readSum;
                                clusterNode.GatewayClusterNode.WriteChart[GatewayClusterNode.WriteChartPos] = writeSum;
                                clusterNode.GatewayClusterNode.CosReadChart[GatewayClusterNode.CosReadChartPos] = cosReadSum;
                                clusterNode.GatewayClusterNode.CosWriteChart[GatewayClusterNode.CosWriteChartPos] = cosWriteSum;
                                clusterNode.GatewayClusterNode.IopsChart[GatewayClusterNode.IopsChartPos] = iopsSum;
                                clusterNode.GatewayClusterNode.AsyncOpsChart[GatewayClusterNode.AsyncOpsChartPos] = asyncOpsSum;
                                clusterNode.GatewayClusterNode.AsyncThroughputChart[GatewayClusterNode.AsyncThroughputChartPos] = asyncThroughputSum;

                                // Same round-to-nearest average as the object store TotalCPU, and
                                // 0 when no gateway contributed.
                                clusterNode.GatewayClusterNode.TotalCPU = numGatewayNodes > 0 ? (uint)((gatewayCpuTotal / (double)numGatewayNodes) + 0.5) : 0; // + 0.5 => rounded to nearest

                                clusterNode.GatewayClusterNode.CacheTotalBlocks = gatewayCacheTotal;
                                clusterNode.GatewayClusterNode.CacheUsedBlocks = gatewayCacheUsed;
                                clusterNode.GatewayClusterNode.CacheDirtyBlocks = gatewayCacheDirty;
                            }
                            #endregion // Update gateway stats

                            //Need to use that the server nodes may have different time - in this case always use the middle node time
                            #region Check if there are clock skew
                            List<long> nodeTimes = new List<long>();

                            // The first walk collects the local clock ticks of responding nodes
                            // only.
                            Monitor.Enter(clusterNode.ServerNodeList);

                            try
                            {
                                foreach (var serverNode in clusterNode.ServerNodeList.Values)
                                {
                                    if (!serverNode.IsResponding)
                                        continue;

                                    nodeTimes.Add(serverNode.LocalClock.Ticks);
                                }
                            }
                            finally
                            {
                                Monitor.Exit(clusterNode.ServerNodeList);
                            }

                            // The median is the reference, so one node with a wrong clock does not
                            // move it. With no responding nodes GetMedian returns 0, but the
                            // second walk then skips every node, so no skew alert is raised.
                            long timeTick = GetMedian(nodeTimes);
                            // An average of the two middle ticks lies between two valid tick
                            // counts, so it is also a valid value for the DateTime constructor.
                            DateTime nodeTime = new DateTime(timeTick);

                            // The lock is taken again for the second walk, which adds per-node
                            // alerts. Non-responding nodes are skipped again.
                            Monitor.Enter(clusterNode.ServerNodeList);

                            try
                            {
                                foreach (var serverNode in clusterNode.ServerNodeList.Values)
                                {
                                    if (!serverNode.IsResponding)
                                        continue;

                                    // The difference is taken as an absolute value: a node 11
                                    // seconds ahead of or behind the median gets the alert, while
                                    // one exactly 10 seconds off does not.
                                    if (Math.Abs(nodeTime.Subtract(serverNode.LocalClock).TotalSeconds) > 10)
                                    {
                                        serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "System", AlertType.ClockSkew));
                                    }

                                    // The IGMP alert fires only if the node supports IGMP, the
                                    // cluster does not filter the alert, and the querier is not
                                    // alive.
                                    if (serverNode.IsIgmpSupported && !clusterNode.IsFilterIgmpAlert && !serverNode.IsIgmpAlive)
                                    {
                                        serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Network", AlertType.IgmpQuerier));
                                    }
                                    // The SSH alert fires while SSH is enabled on a node that
                                    // supports it, unless the cluster filters the alert.
                                    if (serverNode.IsSshSupported && !clusterNode.IsFilterSshAlert && serverNode.IsSshEnable)
                                    {
                                        serverNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Security", AlertType.SSHEnable));
                                    }
                                }
                            }
                            finally
                            {
                                Monitor.Exit(clusterNode.ServerNodeList);
                            }
                            #endregion // Check if there are clock skew

                            // Update state depend on received alarms from TALDERIXApi + others
                            if (!nodeOkAlert)
                            {
                                // Power-off outranks not responding, so a cluster gets at most one
                                // of these two alerts per pass.
                                clusterNode.AlertReasons.Add(new AlertReason(clusterNode.Name, "Cluster", AlertType.ClusterNodeNotAvailable));
                            }
                            else if (!hardwareAlert)
                            {
                                clusterNode.AlertReasons.Add(new AlertReason(clusterNode.Name, "Cluster", AlertType.ClusterNodeNotResponding));
                            }

                            // Also written for clusters with no object store part, where
                            // licenseAlert stays true.
                            clusterNode.License.IsValid = licenseAlert;
                        }                        
                    }

                    // Runs outside the system node lock. UpdateIsResponding takes each cluster's
                    // server list lock instead.
                    UpdateIsResponding();
                    // At most one stale global entry is removed per pass.
                    RemoveOldServerNode();

                    // Forces a full generation-2 collection after every pass, about once a second.
                    GC.Collect(2);
                }
                catch (Exception ex)
                {
                    // An exception aborts only the current pass. The lock statement has already
                    // released the system node, the error is traced, and the loop sleeps and
                    // retries.
                    Trace.WriteLine("[StatusMonitor::MaintenanceThread] " + ex);
                }

                // One-second pause between passes. This is also the longest delay before the stop
                // flag is seen.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Reconciles a bootstrap announcement with the known nodes. It looks the node up by
        /// management IP in the global table, then by private IP in the cluster whose license IP
        /// equals the configured multicast IP, and otherwise builds a new record. When a known
        /// cluster member's management address has moved, it re-keys that member's entry. Cluster
        /// server lists are changed under their own lock, the same one the maintenance pass takes.
        /// </summary>
        private static void BootstrapCallback(uint theServerName, long theManagementIPAddress, long thePrivateIPAddress, string theComputerName, ulong theBootstrapVersion, long theConfiguredMulticastIP, SoftwareComponent theInstalledComponents, ulong theISOVersion, ulong theKernelVersion, ulong theObjectStoreVersion, ulong theGatewayVersion, ServiceIssues theServiceIssues, bool theUpdateinProgress, byte theUpdateProgress, DateTime theNodeTime, DateTime theStartTime, OsType theOsType)
        {
            // Ignore nodes outside the filtered address ranges
            if (StatusMonitor.IsIpFiltered(theServerName))
            {
                return;
            }

            try
            {
                ClusterNode clusterNode = null;
                ServerNode serverNode = null;

                // A zero private address skips the cluster lookup, leaving both clusterNode and
                // serverNode null.
                if (0 != thePrivateIPAddress)
                {
                    // Sets both outputs or neither, so a non-null serverNode later guarantees a
                    // non-null clusterNode.
                    FindPrivateClusterAndServerNode(theConfiguredMulticastIP, thePrivateIPAddress, out clusterNode, out serverNode);
                }

                // addNode stays true unless the node is already in the global table.
                bool addNode = true;
                // The global table is keyed by management IP, so a node already seen at this
                // address is found here first.
                ServerNode fullServerNode = FindGlobalServerNode(theManagementIPAddress);
                if (null == fullServerNode)
                {
                    // Not in the global table, so the cluster member found by private address is
                    // used if there is one.
                    fullServerNode = serverNode;
                    if (null == fullServerNode)
                    {
                        // Neither lookup found the node, so a fresh record is built from the
                        // announcement.
                        fullServerNode = new ServerNode(
                            theManagementIPAddress, 
                            thePrivateIPAddress, 
                            theComputerName, 
                            theObjectStoreVersion, 
                            theGatewayVersion, 
                            theBootstrapVersion, 
                            theISOVersion, 
                            theKernelVersion, 
                            theConfiguredMulticastIP, 
                            theNodeTime, 
                            theStartTime, 
                            theOsType, 
                            theServiceIssues, 
                            theInstalledComponents, 
                            theUpdateinProgress, 
                            theUpdateProgress);
                        fullServerNode.ParentNode = clusterNode;
                        // Parts are created from the installed-components flags, so a node can get
                        // both parts, one, or none.
                        if ((theInstalledComponents & SoftwareComponent.ObjectStore) == SoftwareComponent.ObjectStore)
                        {
                            fullServerNode.ObjectStoreNode = new ObjectStoreNode();
                        }
                        if ((theInstalledComponents & SoftwareComponent.Gateway) == SoftwareComponent.Gateway)
                        {
                            fullServerNode.GatewayNode = new GatewayNode();
                        }

                        // Fetch network information for this node
                        ManagementError ret = BootstrapManagement.GetNetworkInterfaces(new IPAddress(theManagementIPAddress), fullServerNode.NetworkInfos);
                        // A failed interface query is only traced. The node is still registered
                        // below.
                        if (ManagementErrorCode.None != ret.Code)
                        {
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} BootstrapManagement.GetNetworkInterfaces returned error: {1}", fullServerNode.Name, ret.Message));
                        }
                    }
                    else
                    {
                        // Known cluster member that is not yet in the global table: its fields are
                        // refreshed here, and it is added to the global table below.
                        fullServerNode.Update(
                            thePrivateIPAddress, theComputerName, theObjectStoreVersion, theGatewayVersion,
                            theBootstrapVersion, theISOVersion, theKernelVersion, theConfiguredMulticastIP, theNodeTime,
                            theStartTime, theOsType, theServiceIssues, theInstalledComponents, theUpdateinProgress, theUpdateProgress);
                    }
                }
                else
                {
                    // This should update a static node with the right data
                    fullServerNode.Update(
                        thePrivateIPAddress, theComputerName, theObjectStoreVersion, theGatewayVersion, theBootstrapVersion,
                        theISOVersion, theKernelVersion, theConfiguredMulticastIP, theNodeTime, theStartTime, theOsType,
                        theServiceIssues, theInstalledComponents, theUpdateinProgress, theUpdateProgress);

                    // Already global, so it is not added again.
                    addNode = false;
                }

                // Bootstrap update - after a storage node uninstall we have received bootstrap update with new management ip address, update address info
                // Check if we have the right cluster..... compare with private ip address
                if (null != serverNode)
                {
                    // Check if fullServerNode already is UP
                    if ((serverNode != fullServerNode) || (fullServerNode.IPAddress != theManagementIPAddress) || ((theManagementIPAddress != thePrivateIPAddress) && clusterNode.ServerNodeList.ContainsKey(thePrivateIPAddress)))
                    {
                        // Server node has been UP before - need to move it to new record
                        long oldIPAddress = fullServerNode.IPAddress;
                        // Re-keying happens in three cases: the global record is a different
                        // object from the cluster member, the management address changed, or a
                        // separate management address exists while the list still holds the
                        // private key. The old address is read before this call changes IPAddress.
                        // Example: a node keyed under private IP P reports management IP M;
                        // oldIPAddress is P, key P is removed below, and the node is stored under
                        // M.
                        fullServerNode.UpdateManagementIP(theManagementIPAddress);

                        // Need to update static node (if found)
                        if (null != serverNode.GatewayNode)
                        {
                            // A fresh gateway part, named after the new address, replaces the old
                            // one, so nothing kept on the old part is carried over.
                            GatewayNode gatewayNode = new GatewayNode();
                            gatewayNode.IPAddress = fullServerNode.IPAddress;
                            gatewayNode.Name = new IPAddress(fullServerNode.IPAddress).ToString();
                            gatewayNode.ParentNode = fullServerNode;
                            fullServerNode.GatewayNode = gatewayNode;

                            // Check if we need the repair the parent - in some very rare cases the parent is null
                            if (null == fullServerNode.ParentNode)
                            {
                                Trace.WriteLine("[StatusMonitor::BootstrapCallback] - Repair ServerNode.ParentNode (Gateway)" + clusterNode.Name + "; private IP " + fullServerNode.PrivateAddress + "; management IP " + fullServerNode.Address);
                                fullServerNode.ParentNode = clusterNode;
                            }
                        }
                        if (null != serverNode.ObjectStoreNode)
                        {
                            // The object store part is replaced in the same way, named and
                            // parented to the updated node.
                            ObjectStoreNode objectStoreNode = new ObjectStoreNode();
                            objectStoreNode.IPAddress = fullServerNode.IPAddress;
                            objectStoreNode.Name = new IPAddress(fullServerNode.IPAddress).ToString();
                            objectStoreNode.ParentNode = fullServerNode;
                            fullServerNode.ObjectStoreNode = objectStoreNode;

                            // Check if we need the repair the parent - in some very rare cases the parent is null
                            if (null == fullServerNode.ParentNode)
                            {
                                Trace.WriteLine("[StatusMonitor::BootstrapCallback] - Repair ServerNode.ParentNode (ObjectStore)" + clusterNode.Name + "; private IP " + fullServerNode.PrivateAddress + "; management IP " + fullServerNode.Address);
                                fullServerNode.ParentNode = clusterNode;
                            }
                        }

                        // Same lock that the maintenance pass and UpdateIsResponding hold while
                        // walking this list.
                        lock (clusterNode.ServerNodeList)
                        {
                            // The private-address key is dropped unless it equals the management
                            // key that is about to be written.
                            if (thePrivateIPAddress != theManagementIPAddress)
                            {
                                clusterNode.ServerNodeList.Remove(thePrivateIPAddress);
                            }

                            // The old key is dropped only when it is neither the new key nor the
                            // private key handled just above.
                            if (oldIPAddress != theManagementIPAddress && oldIPAddress != thePrivateIPAddress)
                            {
                                clusterNode.ServerNodeList.Remove(oldIPAddress);
                            }

                            // The indexer adds or replaces the entry under the management address.
                            clusterNode.ServerNodeList[theManagementIPAddress] = fullServerNode;
                        }

                        if (null != clusterNode.ObjectStoreClusterNode)
                        {
                            // Zeroing the published version makes the next status callback see it
                            // as older than the reported version and fetch the cluster
                            // configuration again, as long as the reported version is above zero.
                            clusterNode.ObjectStoreClusterNode.PublishedConfig.ConfigVersion = 0;
                        }
                        if (null != clusterNode.GatewayClusterNode)
                        {
                            clusterNode.GatewayClusterNode.PublishedConfig.ConfigVersion = 0;
                        }
                        Trace.WriteLine("[StatusMonitor::BootstrapCallback] replace node in cluster " + clusterNode.Name + "; private IP " + fullServerNode.PrivateAddress + "; management IP " + fullServerNode.Address);
                    }
                }

                if (addNode)
                {
                    // AddGlobalServerNode prefers a cluster member already at this address and
                    // never replaces an existing entry.
                    AddGlobalServerNode(theManagementIPAddress, fullServerNode);
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and the announcement is dropped. Any changes made before the
                // throw are kept.
                Trace.WriteLine("[StatusMonitor::BootstrapCallback] " + ex);
            }
        }

        /// <summary>
        /// Applies one gateway status message. It refreshes cluster and server configuration when
        /// their versions move, and resyncs the cache disk list and the unused disk list only when
        /// their checksums change. It then rebuilds the node's gateway alerts and the checksums
        /// used for summary updates.
        /// </summary>
        private static void GatewayStatusCallback(uint theServerName, long theIPAddress, GatewayServerStatus theStatus)
        {
            // Ignore nodes outside the filtered address ranges
            if (StatusMonitor.IsIpFiltered(theServerName))
            {
                return;
            }

            try
            {
                // The cluster is found by matching the multicast address in the status against
                // each license's cluster IP.
                ClusterNode clusterNode = FindClusterNode(theStatus.ClusterMulticastIp);

                // Check that the cluster is known and has a gateway part
                if (null == clusterNode || null == clusterNode.GatewayClusterNode)
                {
                    return;
                }

                // Run has not yet assigned the gateway Cluster handle, so the cluster cannot be
                // queried.
                if (null == clusterNode.GatewayClusterNode.Cluster)
                {
                    return;
                }

                // Update configuration
                if (clusterNode.GatewayClusterNode.PublishedConfig.ConfigVersion < theStatus.ClusterConfigVersion)
                {
                    // Fetched only when the reported version is newer than the published one. On
                    // error the old configuration stays, and the next message retries.
                    var clusterConfig = new TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig();
                    ManagementErrorCode ret = clusterNode.GatewayClusterNode.Cluster.GetClusterConfig(theServerName, clusterConfig);
                    if (ManagementErrorCode.None == ret)
                    {
                        clusterNode.GatewayClusterNode.ParseConfigMessage(clusterConfig);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetClusterConfig(gateway) returned error: {1}", new IPAddress(theIPAddress), ret));
                    }
                }

                // Find the node
                ServerNode serverNode = clusterNode.FindServerNode(theIPAddress);
                // Status from an address not in this cluster's list, or from a node with no
                // gateway part, is ignored.
                if (null == serverNode || null == serverNode.GatewayNode)
                {
                    return;
                }

                // A null parent is repaired with the cluster this status was matched to.
                if (null == serverNode.ParentNode)
                {
                    Trace.WriteLine("[StatusMonitor::GatewayStatusCallback] - Repair ServerNode.ParentNode");
                    serverNode.ParentNode = clusterNode;
                }

                // Update node status
                var node = serverNode.GatewayNode;
                node.Update(theStatus);

                #region Get used disk slots (cache)
                // The cache slot list is refetched only when the reported checksum differs from
                // the one stored after the last successful fetch.
                if (!node.Status.UsedCacheChecksum.Equals(theStatus.CacheDiskSlotChecksum))
                {
                    try
                    {
                        var diskSlotInfos = new List<DiskInfo>();
                        ManagementErrorCode ret = clusterNode.GatewayClusterNode.Cluster.GetDiskSlots(serverNode.ServerName, DiskSlotType.Cache, diskSlotInfos);
                        if (ManagementErrorCode.None == ret)
                        {
                            // Get the used disks
                            lock (node.CacheNodeList)
                            {
                                // Mark-and-sweep: every entry is unmarked, entries reported now
                                // are marked, and unmarked entries are removed afterwards. A
                                // DiskNode object therefore survives across updates while its slot
                                // is still reported.
                                foreach (var diskNode in node.CacheNodeList)
                                {
                                    diskNode.Touched = false;
                                }

                                for (int offset = 0; offset < diskSlotInfos.Count; offset++)
                                {
                                    DiskInfo diskInfo = diskSlotInfos[offset];

                                    // A slot is kept when its slot state is neither Empty nor
                                    // Online, or when its disk state is not None. For example, an
                                    // Online slot with disk state None stays unmarked and is
                                    // removed.
                                    if ((diskInfo.SlotState != DiskSlotState.Empty && diskInfo.SlotState != DiskSlotState.Online) || diskInfo.State != DiskState.None)
                                    {
                                        // Locate enclosure information
                                        EnclosureInfo enclosureInfo = serverNode.GetEnclosureInfo(diskInfo.EnclosureHost, diskInfo.EnclosureBus, diskInfo.EnclosureTarget, diskInfo.EnclosureLun);

                                        // Existing entries are found by slot number and updated in
                                        // place.
                                        DiskNode tempNode = node.FindCacheNode(diskInfo.Slot);
                                        if (null == tempNode)
                                        {
                                            tempNode = new DiskNode(DiskSlotType.Cache);
                                            node.CacheNodeList.Add(tempNode);
                                        }

                                        tempNode.ParentNode = node;

                                        tempNode.Name = "Cache" + diskInfo.Slot;
                                        tempNode.Slot = (byte)diskInfo.Slot;
                                        tempNode.Host = diskInfo.DiskHost;
                                        tempNode.Bus = diskInfo.DiskBus;
                                        tempNode.Target = diskInfo.DiskTarget;
                                        tempNode.Lun = diskInfo.DiskLun;
                                        tempNode.DiskState = diskInfo.State;
                                        tempNode.SlotState = diskInfo.SlotState;
                                        tempNode.Model = diskInfo.Model;
                                        tempNode.SerialNumber = diskInfo.Serial;
                                        tempNode.Health = diskInfo.Health;
                                        tempNode.Total = diskInfo.Capacity;
                                        tempNode.Used = diskInfo.UsedSpace;
                                        tempNode.IsRotational = diskInfo.IsRotational;
                                        tempNode.DiskPrefixStart = diskInfo.PrefixStart;
                                        tempNode.DiskPrefixEnd = diskInfo.PrefixEnd;
                                        tempNode.EnclosureHost = diskInfo.EnclosureHost;
                                        tempNode.EnclosureBus = diskInfo.EnclosureBus;
                                        tempNode.EnclosureTarget = diskInfo.EnclosureTarget;
                                        tempNode.EnclosureLun = diskInfo.EnclosureLun;
                                        // The enclosure slot is rebased so that the enclosure's
                                        // SlotBase maps to 1: index 5 gives 6 with SlotBase 0 and
                                        // 5 with SlotBase 1. Without enclosure information the raw
                                        // index is used.
                                        tempNode.EnclosureSlot = (null != enclosureInfo) ? (byte)(diskInfo.EnclosureIndex + (-enclosureInfo.SlotBase + 1)) : diskInfo.EnclosureIndex;

                                        tempNode.Touched = true;
                                    }
                                }

                                // Removal runs backwards so that RemoveAt does not shift entries
                                // still to be visited.
                                for (int offset = node.CacheNodeList.Count - 1; offset >= 0; offset--)
                                {
                                    if (!node.CacheNodeList[offset].Touched)
                                    {
                                        node.CacheNodeList.RemoveAt(offset);
                                    }
                                }

                                // Stored last, so an exception earlier in the sync leaves the old
                                // checksum, and the next message retries.
                                node.Status.UsedCacheChecksum = theStatus.CacheDiskSlotChecksum;
                            }
                        }
                        else
                        {
                            // On error the stored checksum becomes Guid.Empty, so any later
                            // non-empty checksum triggers another fetch.
                            node.Status.UsedCacheChecksum = Guid.Empty;
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetUsedGatewayDisks returned error: {1}", node.Name, ret));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[StatusMonitor::GatewayStatusCallback::GetUsedCache] " + ex);
                    }
                }
                #endregion // Get used disk slots (cache)

                #region Get unused disks/SSDs
                if (!node.Status.TotalDiskChecksum.Equals(theStatus.UnusedDiskChecksum))
                {
                    try
                    {
                        var diskInfos = new List<DiskInfo>();
                        ManagementErrorCode ret = clusterNode.GatewayClusterNode.Cluster.GetUnusedDisks(serverNode.ServerName, diskInfos);
                        if (ManagementErrorCode.None == ret)
                        {
                            // Get the total disks
                            lock (node.TotalDiskNodeList)
                            {
                                // Unlike the cache list, unused disks are rebuilt from scratch
                                // each time, so no DiskNode survives between fetches.
                                node.TotalDiskNodeList.Clear();

                                for (int offset = 0; offset < diskInfos.Count; offset++)
                                {
                                    DiskInfo diskInfo = diskInfos[offset];

                                    // Locate enclosure information
                                    var enclosureInfo = serverNode.GetEnclosureInfo(diskInfo.EnclosureHost, diskInfo.EnclosureBus, diskInfo.EnclosureTarget, diskInfo.EnclosureLun);

                                    var totalEntry = new DiskNode(DiskSlotType.None);
                                    totalEntry.ParentNode = node;
                                    totalEntry.Model = diskInfo.Model;
                                    totalEntry.Host = diskInfo.DiskHost;
                                    totalEntry.Bus = diskInfo.DiskBus;
                                    totalEntry.Target = diskInfo.DiskTarget;
                                    totalEntry.Lun = diskInfo.DiskLun;
                                    totalEntry.SerialNumber = diskInfo.Serial;
                                    totalEntry.DiskState = diskInfo.State;
                                    totalEntry.SlotState = diskInfo.SlotState;
                                    totalEntry.Health = diskInfo.Health;
                                    totalEntry.Total = diskInfo.Capacity;
                                    totalEntry.Used = diskInfo.UsedSpace;
                                    totalEntry.IsRotational = diskInfo.IsRotational;
                                    totalEntry.EnclosureHost = diskInfo.EnclosureHost;
                                    totalEntry.EnclosureBus = diskInfo.EnclosureBus;
                                    totalEntry.EnclosureTarget = diskInfo.EnclosureTarget;
                                    totalEntry.EnclosureLun = diskInfo.EnclosureLun;
                                    totalEntry.EnclosureSlot = (null != enclosureInfo) ? (byte)(diskInfo.EnclosureIndex + (-enclosureInfo.SlotBase + 1)) : diskInfo.EnclosureIndex;
                                    node.TotalDiskNodeList.Add(totalEntry);
                                }

                                // Sorted with the default comparer for DiskNode.
                                node.TotalDiskNodeList.Sort();

                                node.Status.TotalDiskChecksum = theStatus.UnusedDiskChecksum;
                            }
                        }
                        else
                        {
                            node.Status.TotalDiskChecksum = Guid.Empty;
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetUnusedGatewayDisks returned error: {1}", node.Name, ret));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[StatusMonitor::GatewayStatusCallback::GetUnusedDisks] " + ex);
                    }
                }
                #endregion // Get unused disks/SSDs

                #region Get server config
                // Server config is fetched if it was never set or if the reported gateway config
                // version is newer. A failed fetch is retried on the next message.
                if (!node.PublishedConfig.IsConfigSet || node.PublishedConfig.GatewayConfigVersion < theStatus.ServerConfigVersion)
                {
                    var serverConfig = new GatewayServerConfig();
                    if (ManagementErrorCode.None == clusterNode.GatewayClusterNode.Cluster.GetServerConfig(serverNode.ServerName, serverConfig))
                    {
                        node.ParseServerConfig(serverConfig);
                    }
                }
                #endregion // Get server config

                //Check if some error occurred and create AlertReasons when needed
                serverNode.GatewayNode.AlertReasons.Clear();

                // A reading strictly above the threshold raises the alert.
                if (node.Status.UsedLogDisk > DiskSpaceAlertThreshold)
                {
                    serverNode.GatewayNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Log", AlertType.LogDiskFull));
                }

                if (node.Status.UsedSystemDisk > DiskSpaceAlertThreshold)
                {
                    serverNode.GatewayNode.AlertReasons.Add(new AlertReason(serverNode.Name, "System", AlertType.SysDiskFull));
                }

                // The no-cache-disk alert is skipped for all-flash licenses.
                if (!clusterNode.License.IsAllFlash && serverNode.GatewayNode.CacheNodeList.Count == 0)
                {
                    serverNode.GatewayNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Cache", AlertType.NoGatewayCacheDisk));
                }

                // Locks the cache list, the same object that is locked while the list is rebuilt
                // above.
                Monitor.Enter(serverNode.GatewayNode.CacheNodeList);

                try
                {
                    foreach (var cacheDiskNode in serverNode.GatewayNode.CacheNodeList)
                    {
                        // A slot in Error adds an alert to both the gateway part and the disk. Any
                        // other slot state clears the disk's own alert list.
                        if (cacheDiskNode.SlotState == DiskSlotState.Error)
                        {
                            serverNode.GatewayNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Cache", AlertType.DiskSlotState_Error));
                            cacheDiskNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Cache", AlertType.DiskSlotState_Error));
                        }
                        else
                        {
                            cacheDiskNode.AlertReasons.Clear();
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(serverNode.GatewayNode.CacheNodeList);
                }

                // Trigger summary update
                node.RebuildChecksum = theIPAddress + serverNode.IsSshEnable.GetHashCode();
                // RebuildChecksum just above is the address plus 1 when SSH is enabled and plus 0
                // otherwise, because Boolean.GetHashCode returns those values. UpdateChecksum
                // packs the node state into the low byte and the storage servers seen from bit 8
                // up: state 2 with 3 servers seen gives 2 + 768 = 770.
                node.UpdateChecksum = ((uint)node.Management.NodeState) + (node.Status.NumStorageServersSeen << 8);

                // Update cache dump
                Monitor.Enter(node.CacheNodeList);

                try
                {
                    foreach (var diskNode in node.CacheNodeList)
                    {
                        // Mixes the object's hash, the disk state from bit 8, the slot state from
                        // bit 12, the alert count from bit 16 and the current minute. It changes
                        // with any of these, including at each new minute while messages arrive.
                        diskNode.UpdateChecksum = diskNode.GetHashCode()
                            + ((int)diskNode.DiskState << 8)
                            + ((int)diskNode.SlotState << 12)
                            + ((byte)diskNode.AlertReasons.Count << 16)
                            + DateTime.Now.Minute;
                    }
                }
                finally
                {
                    Monitor.Exit(node.CacheNodeList);
                }
            }
            catch (Exception ex)
            {
                // Outer catch: any other exception is traced and aborts processing of this
                // message.
                Trace.WriteLine("[StatusMonitor::GatewayStatusCallback] " + ex);
            }
        }

        /// <summary>
        /// Storage counterpart of GatewayStatusCallback, with the same cluster match, configuration
        /// refresh and checksum-driven disk syncs. It also marks the node as responding and fetches
        /// enclosure data for newer storage versions. It derives the node's used and total disk
        /// capacity, which the maintenance pass sums for the license check.
        /// </summary>
        private static void ObjectStoreStatusCallback(uint theServerName, long theIPAddress, ServerStatus theStatus)
        {
            // Ignore nodes outside the filtered address ranges
            if (StatusMonitor.IsIpFiltered(theServerName))
            {
                return;
            }

            try
            {
                // Uses the same multicast-to-cluster-IP match as the gateway path.
                ClusterNode clusterNode = FindClusterNode(theStatus.ClusterMulticastIp);            

                // Check that the cluster is known and has an object store part
                if (null == clusterNode || null == clusterNode.ObjectStoreClusterNode)
                {
                    return;
                }

                // Dropped until Run has assigned the storage Cluster handle.
                if (null == clusterNode.ObjectStoreClusterNode.Cluster)
                {
                    return;
                }

                // Update configuration
                if (clusterNode.ObjectStoreClusterNode.PublishedConfig.ConfigVersion < theStatus.ClusterConfigVersion)
                {
                    var clusterConfig = new TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig();
                    // The storage cluster is queried with the server name from the message, and
                    // the trace below uses the address.
                    ManagementErrorCode ret = clusterNode.ObjectStoreClusterNode.Cluster.GetClusterConfig(theServerName, clusterConfig);
                    if (ManagementErrorCode.None == ret)
                    {
                        clusterNode.ObjectStoreClusterNode.ParseConfigMessage(clusterConfig);
                    }
                    else
                    {
                        Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetClusterConfig(objectstore) returned error: {1}", new IPAddress(theIPAddress), ret));
                    }
                }

                // Find the node
                ServerNode serverNode = clusterNode.FindServerNode(theIPAddress);
                // Status from an address not in this cluster, or from a node with no object store
                // part, is ignored.
                if (null == serverNode || null == serverNode.ObjectStoreNode)
                {
                    return;
                }

                if (null == serverNode.ParentNode)
                {
                    Trace.WriteLine("[StatusMonitor::ObjectStoreStatusCallback] - Repair ServerNode.ParentNode");
                    // A null parent is repaired with the cluster this status was matched to.
                    serverNode.ParentNode = clusterNode;
                }

                // Update node status
                var node = serverNode.ObjectStoreNode;
                node.Update(theStatus);

                // Update management interface state on the storage node
                node.Management.IsResponding = true;
                // Each message sets the responding flag just above. UpdateIsResponding clears it
                // again once Status.LastUpdateTime is more than 5 seconds old.
                node.Management.ClusterConfigVersion = theStatus.ClusterConfigVersion;
                node.Management.NodeState = theStatus.Node.State;
                node.Management.FirmwareVersion = theStatus.Version;

                #region Get used disk slots (storage)
                // The same checksum rule as the gateway cache list decides whether the storage
                // slots are refetched.
                Guid diskChecksum = node.Status.UsedDiskChecksum;
                if (!diskChecksum.Equals(theStatus.StorageDiskSlotChecksum))
                {
                    try
                    {
                        var diskSlotInfos = new List<DiskInfo>();
                        ManagementErrorCode ret = clusterNode.ObjectStoreClusterNode.Cluster.GetDiskSlots(theServerName, DiskSlotType.Storage, diskSlotInfos);
                        if (ManagementErrorCode.None == ret)
                        {
                            // Get the used disks
                            lock (node.DiskNodeList)
                            {
                                // The totals count only the slots kept by the filter below, so
                                // they match the resulting disk list.
                                long diskUsage = 0;
                                long diskTotal = 0;

                                foreach (var diskNode in node.DiskNodeList)
                                {
                                    diskNode.Touched = false;
                                }

                                for (int offset = 0; offset < diskSlotInfos.Count; offset++)
                                {
                                    DiskInfo diskInfo = diskSlotInfos[offset];

                                    // Same slot filter as the gateway cache list: a slot is kept
                                    // when its slot state is neither Empty nor Online, or when its
                                    // disk state is not None.
                                    if ((diskInfo.SlotState != DiskSlotState.Empty && diskInfo.SlotState != DiskSlotState.Online) || diskInfo.State != DiskState.None)
                                    {
                                        // Locate enclosure information
                                        EnclosureInfo enclosureInfo = serverNode.GetEnclosureInfo(diskInfo.EnclosureHost, diskInfo.EnclosureBus, diskInfo.EnclosureTarget, diskInfo.EnclosureLun);

                                        DiskNode tempNode = node.FindDiskNode(diskInfo.Slot);
                                        if (null == tempNode)
                                        {
                                            tempNode = new DiskNode(DiskSlotType.Storage);
                                            node.DiskNodeList.Add(tempNode);
                                        }

                                        tempNode.ParentNode = node;

                                        tempNode.Name = "Disk" + diskInfo.Slot;
                                        tempNode.Slot = (byte)diskInfo.Slot;
                                        tempNode.Host = diskInfo.DiskHost;
                                        tempNode.Bus = diskInfo.DiskBus;
                                        tempNode.Target = diskInfo.DiskTarget;
                                        tempNode.Lun = diskInfo.DiskLun;
                                        tempNode.DiskState = diskInfo.State;
                                        tempNode.SlotState = diskInfo.SlotState;
                                        tempNode.Model = diskInfo.Model;
                                        tempNode.SerialNumber = diskInfo.Serial;
                                        tempNode.Health = diskInfo.Health;
                                        tempNode.Total = diskInfo.Capacity;
                                        tempNode.Used = diskInfo.UsedSpace;
                                        tempNode.IsRotational = diskInfo.IsRotational;
                                        tempNode.DiskPrefixStart = diskInfo.PrefixStart;
                                        tempNode.DiskPrefixEnd = diskInfo.PrefixEnd;
                                        tempNode.EnclosureHost = diskInfo.EnclosureHost;
                                        tempNode.EnclosureBus = diskInfo.EnclosureBus;
                                        tempNode.EnclosureTarget = diskInfo.EnclosureTarget;
                                        tempNode.EnclosureLun = diskInfo.EnclosureLun;
                                        tempNode.EnclosureSlot = (null != enclosureInfo) ? (byte)(diskInfo.EnclosureIndex + (-enclosureInfo.SlotBase + 1)) : diskInfo.EnclosureIndex;

                                        tempNode.Touched = true;
                                        // Each kept slot adds its used space and capacity once, so
                                        // DiskUsage and DiskTotal are the sums over the resulting
                                        // disk list.
                                        diskUsage += diskInfo.UsedSpace;
                                        diskTotal += diskInfo.Capacity;
                                    }
                                }

                                // Backward sweep of unmarked entries, as in the gateway cache
                                // list.
                                for (int offset = node.DiskNodeList.Count - 1; offset >= 0; offset--)
                                {
                                    if (!node.DiskNodeList[offset].Touched)
                                    {
                                        node.DiskNodeList.RemoveAt(offset);
                                    }
                                }

                                // Written under the disk list lock, together with the checksum,
                                // after the sweep.
                                node.Status.DiskUsage = diskUsage;
                                node.Status.DiskTotal = diskTotal;
                                node.Status.UsedDiskChecksum = theStatus.StorageDiskSlotChecksum;
                            }
                        }
                        else
                        {
                            // Guid.Empty makes any later non-empty checksum trigger another fetch.
                            node.Status.UsedDiskChecksum = Guid.Empty;
                            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetUsedObjectStoreDisks returned error: {1}", node.Name, ret));
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[StatusMonitor::ObjectStoreStatusCallback::GetUsedDisks] " + ex);
                    }
                }
                #endregion // Get used disk slots (storage)

                #region Get unused disks/SSD
                if (!node.Status.TotalDiskChecksum.Equals(theStatus.UnusedDiskChecksum))
                {
                    try
                    {
                        // Enclosures are fetched first when the storage version is at least the
                        // given version, so the unused-disk pass below sees them. For older
                        // versions the node's EnclosureInfos are left as they were.
                        if (serverNode.StorageVersion.CompareTo(new Version(1, 7, 0, 0, 274, 0)) >= 0)
                        {
                            var enclosureInfos = new List<EnclosureInfo>();
                            ManagementErrorCode ret = clusterNode.ObjectStoreClusterNode.Cluster.GetDiskEnclosures(theServerName, enclosureInfos);
                            if (ret == ManagementErrorCode.None)
                            {
                                // Replaced only on success.
                                serverNode.EnclosureInfos = enclosureInfos;
                            }
                            else
                            {
                                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "¤¤¤¤¤¤ {0} GetDiskEnclosures failed: {1}", node.Name, ret));
                            }
                        }

                        // The braces that follow only scope ret. The unused list is rebuilt from
                        // scratch, as in the gateway path.
                        var diskInfos = new List<DiskInfo>();
                        {
                            ManagementErrorCode ret = clusterNode.ObjectStoreClusterNode.Cluster.GetUnusedDisks(theServerName, diskInfos);
                            if (ManagementErrorCode.None == ret)
                            {
                                // Get the total disks
                                lock (node.TotalDiskNodeList)
                                {
                                    node.TotalDiskNodeList.Clear();

                                    for (int offset = 0; offset < diskInfos.Count; offset++)
                                    {
                                        DiskInfo diskInfo = diskInfos[offset];

                                        // Locate enclosure information
                                        EnclosureInfo enclosureInfo = serverNode.GetEnclosureInfo(diskInfo.EnclosureHost, diskInfo.EnclosureBus, diskInfo.EnclosureTarget, diskInfo.EnclosureLun);

                                        var totalEntry = new DiskNode(DiskSlotType.None);
                                        totalEntry.ParentNode = node;
                                        totalEntry.Model = diskInfo.Model;
                                        totalEntry.Host = diskInfo.DiskHost;
                                        totalEntry.Bus = diskInfo.DiskBus;
                                        totalEntry.Target = diskInfo.DiskTarget;
                                        totalEntry.Lun = diskInfo.DiskLun;
                                        totalEntry.SerialNumber = diskInfo.Serial;
                                        totalEntry.DiskState = diskInfo.State;
                                        totalEntry.SlotState = diskInfo.SlotState;
                                        totalEntry.Health = diskInfo.Health;
                                        totalEntry.Total = diskInfo.Capacity;
                                        totalEntry.Used = diskInfo.UsedSpace;
                                        totalEntry.IsRotational = diskInfo.IsRotational;
                                        totalEntry.EnclosureHost = diskInfo.EnclosureHost;
                                        totalEntry.EnclosureBus = diskInfo.EnclosureBus;
                                        totalEntry.EnclosureTarget = diskInfo.EnclosureTarget;
                                        totalEntry.EnclosureLun = diskInfo.EnclosureLun;
                                        // Same rebasing as for used slots: the enclosure's
                                        // SlotBase maps to 1.
                                        totalEntry.EnclosureSlot = (null != enclosureInfo) ? (byte)(diskInfo.EnclosureIndex + (-enclosureInfo.SlotBase + 1)) : diskInfo.EnclosureIndex;
                                        node.TotalDiskNodeList.Add(totalEntry);
                                    }

                                    node.TotalDiskNodeList.Sort();

                                    // Stored last, so a failure partway through retries on the
                                    // next message.
                                    node.Status.TotalDiskChecksum = theStatus.UnusedDiskChecksum;
                                }
                            }
                            else
                            {
                                // Guid.Empty forces a refetch on the next message that carries a
                                // non-empty checksum.
                                node.Status.TotalDiskChecksum = Guid.Empty;
                                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} GetUnusedObjectStoreDisks returned error: {1}", node.Name, ret));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("[StatusMonitor::ObjectStoreStatusCallback::GetUnusedDisks] " + ex);
                    }
                }
                #endregion // Get unused disks/SSDs

                #region Get server config
                // Compares ServerConfigVersion here, whereas the gateway path compares
                // GatewayConfigVersion.
                if (!node.PublishedConfig.IsConfigSet || node.PublishedConfig.ServerConfigVersion < theStatus.ServerConfigVersion)
                {
                    var serverConfig = new ObjectStoreServerConfig();
                    if (ManagementErrorCode.None == clusterNode.ObjectStoreClusterNode.Cluster.GetServerConfig(theServerName, serverConfig))
                    {
                        node.ParseServerConfig(serverConfig);
                    }
                }
                #endregion // Get server config

                // Node-level storage alerts are rebuilt on every message.
                serverNode.ObjectStoreNode.AlertReasons.Clear();

                // Set all alerts on objectstoreNode and diskNode.
                lock (serverNode.ObjectStoreNode.DiskNodeList)
                {
                    foreach (var diskNode in serverNode.ObjectStoreNode.DiskNodeList)
                    {
                        // Error outranks a long response, and a healthy slot clears the disk's own
                        // alert list.
                        if (diskNode.SlotState == DiskSlotState.Error)
                        {
                            serverNode.ObjectStoreNode.AlertReasons.Add(new AlertReason(serverNode.Name, diskNode.Name, AlertType.DiskSlotState_Error));
                            diskNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Storage", AlertType.DiskSlotState_Error));
                        }
                        else if ((theStatus.DiskStatus[diskNode.Slot - 1] & 1) == 1) // E_DISK_LONG_RESPONSE
                        {
                            // Disk status is indexed by slot minus one, so slot 3 reads element 2;
                            // bit 0 set there means a long response.
                            serverNode.ObjectStoreNode.AlertReasons.Add(new AlertReason(serverNode.Name, diskNode.Name, AlertType.DiskSlotState_LongResponse));
                            diskNode.AlertReasons.Add(new AlertReason(serverNode.Name, "Storage", AlertType.DiskSlotState_LongResponse));
                        }
                        else
                        {
                            diskNode.AlertReasons.Clear();
                        }
                    }
                }

                // Trigger summary update
                node.RebuildChecksum = theIPAddress + serverNode.IsSshEnable.GetHashCode();
                // Same packing as the gateway UpdateChecksum, here with an int cast of the state.
                node.UpdateChecksum = ((int)node.Management.NodeState) + (node.Status.NumStorageServersSeen << 8);

                // Update disk dump
                lock (node.DiskNodeList)
                {
                    foreach (var diskNode in node.DiskNodeList)
                    {
                       // Same checksum mix as for gateway cache disks.
                       diskNode.UpdateChecksum = diskNode.GetHashCode()
                            + ((int)diskNode.DiskState << 8)
                             + ((int)diskNode.SlotState << 12)
                             + ((byte)diskNode.AlertReasons.Count << 16)
                             + DateTime.Now.Minute;
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer catch: the message is traced and dropped.
                Trace.WriteLine("[StatusMonitor::ObjectStoreStatusCallback] " + ex);
            }
        }
        #endregion // private methods

        #region other help methods
        /// <summary>
        /// Linear search for the first cluster whose license IP equals the given value; returns
        /// null if there is none.
        /// </summary>
        public static ClusterNode FindClusterNode(long theIPAddress)
        {
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                if (clusterNode.License.ClusterIP.Equals(theIPAddress))
                {
                    return clusterNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match by management address, in ClusterList order.
        /// </summary>
        internal static ServerNode FindServerNodeInAllClusters(long theServerAddress)
        {
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                var serverNode = clusterNode.FindServerNode(theServerAddress);
                if (null != serverNode)
                {
                    return serverNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match by private address, in ClusterList order.
        /// </summary>
        internal static ServerNode FindPrivateServerNodeInAllClusters(long thePrivateServerAddress)
        {
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                var serverNode = clusterNode.FindPrivateServerNode(thePrivateServerAddress);
                if (null != serverNode)
                {
                    return serverNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Only clusters whose license IP equals the configured multicast IP are searched. It
        /// returns true with both outputs set, or false with both null.
        /// </summary>
        internal static bool FindPrivateClusterAndServerNode(long theConfiguredMulticastIP, long thePrivateServerAddress, out ClusterNode theClusterNode, out ServerNode theServerNode)
        {
            theClusterNode = null;
            theServerNode = null;

            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                if (clusterNode.License.ClusterIP == theConfiguredMulticastIP)
                {
                    var serverNode = clusterNode.FindPrivateServerNode(thePrivateServerAddress);
                    if (null != serverNode)
                    {
                        theClusterNode = clusterNode;
                        theServerNode = serverNode;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Within each cluster, the address match is tried before the computer name, and a match
        /// that is not responding is skipped. The first cluster with a responding hit wins.
        /// </summary>
        internal static ServerNode FindServerNodeOrComputerNameInAllClusters(long theServerAddress, string theComputerName)
        {
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                var serverNode = clusterNode.FindServerNode(theServerAddress);
                if (null != serverNode && serverNode.IsResponding)
                {
                    return serverNode;
                }

                serverNode = clusterNode.FindComputerName(theComputerName);
                if (null != serverNode && serverNode.IsResponding)
                {
                    return serverNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores the cluster's own record when one exists for this address, so the global table
        /// and the cluster share one object. TryAdd leaves an existing entry untouched.
        /// </summary>
        internal static void AddGlobalServerNode(long theIPAddress, ServerNode theServerNode)
        {
            ServerNode serverNode = FindServerNodeInAllClusters(theIPAddress);
            if (null != serverNode)
            {
                myServerNodeList.TryAdd(theIPAddress, serverNode);
                return;
            }

            myServerNodeList.TryAdd(theIPAddress, theServerNode);
        }

        /// <summary>
        /// Returns null when the address is not a key.
        /// </summary>
        internal static ServerNode FindGlobalServerNode(long theIPAddress)
        {
            if (myServerNodeList.ContainsKey(theIPAddress))
            {
                return myServerNodeList[theIPAddress];
            }

            return null;
        }

        /// <summary>
        /// Appends every global node whose computer name equals the given one to the caller's list,
        /// without clearing it first. object.Equals makes two null names match.
        /// </summary>
        internal static void GetGlobalServerNodes(string theComputerName, List<ServerNode> theServerNodes)
        {
            foreach (var serverNode in myServerNodeList.Values)
            {
                if (Equals(serverNode.ComputerName, theComputerName))
                {
                    theServerNodes.Add(serverNode);
                }
            }
        }

        /// <summary>
        /// Linear scan. With several matches it returns whichever the dictionary enumerates first.
        /// </summary>
        internal static ServerNode FindGlobalPrivateServerNode(long thePrivateIPAddress)
        {
            foreach (var serverNode in myServerNodeList.Values)
            {
                if (serverNode.PrivateIPAddress == thePrivateIPAddress)
                {
                    return serverNode;
                }
            }

            return null;
        }

        private static void RemoveOldServerNode()
        {
            // Search for old server nodes - if they haven't been bootstrap updated for 10 seconds
            // and not pinned - remove them from the fast search list
            foreach (var serverNode in myServerNodeList.Values)
            {
                // A node not pinned is removed once its last bootstrap update is more than 10
                // seconds old: a node updated 11 seconds ago is removed, one updated 9 seconds ago
                // is kept.
                if (serverNode.LastBootstrapUpdateTime < DateTime.Now.AddSeconds(-10) && !serverNode.IsPinned)
                {
                    serverNode.LastBootstrapUpdateTime = DateTime.MinValue;
                    ServerNode tempNode;
                    myServerNodeList.TryRemove(serverNode.IPAddress, out tempNode);
                    // Returns after the first removal, so each call removes at most one node.
                    return;
                }
            }
        }

        /// <summary>
        /// Marks object store and gateway parts as not responding once their last update is more
        /// than 5 seconds old. Parts never updated (MinValue) or already marked are skipped.
        /// </summary>
        private static void UpdateIsResponding()
        {
            foreach (var clusterNode in mySystemNode.ClusterList)
            {
                lock (clusterNode.ServerNodeList)
                {
                    foreach (var serverNode in clusterNode.ServerNodeList.Values)
                    {
                        if (null != serverNode.ObjectStoreNode && serverNode.ObjectStoreNode.Management.IsResponding && DateTime.MinValue != serverNode.ObjectStoreNode.Status.LastUpdateTime)
                        {
                            if (serverNode.ObjectStoreNode.Status.LastUpdateTime < DateTime.Now.AddSeconds(-5))
                            {
                                serverNode.ObjectStoreNode.Management.IsResponding = false;
                                // Both summary checksums drop to 0 when the part goes silent.
                                serverNode.ObjectStoreNode.RebuildChecksum = 0;
                                serverNode.ObjectStoreNode.UpdateChecksum = 0;

                                // We want to force updating the disk information
                                serverNode.ObjectStoreNode.Status.UsedDiskChecksum = Guid.Empty;
                                serverNode.ObjectStoreNode.Status.TotalDiskChecksum = Guid.Empty;
                            }
                        }

                        // Gateway parts are judged by GatewayNode.LastUpdateTime, while object
                        // store parts use Status.LastUpdateTime.
                        if (null != serverNode.GatewayNode && serverNode.GatewayNode.Management.IsResponding && DateTime.MinValue != serverNode.GatewayNode.LastUpdateTime)
                        {
                            if (serverNode.GatewayNode.LastUpdateTime < DateTime.Now.AddSeconds(-5))
                            {
                                serverNode.GatewayNode.Management.IsResponding = false;
                                serverNode.GatewayNode.RebuildChecksum = 0;
                                serverNode.GatewayNode.UpdateChecksum = 0;

                                // We want to force updating the disk information
                                serverNode.GatewayNode.Status.UsedCacheChecksum = Guid.Empty;
                                serverNode.GatewayNode.Status.TotalDiskChecksum = Guid.Empty;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the caller's list in place. [30, 10, 20] sorts to [10, 20, 30] and returns element
        /// 1, which is 20. [10, 20, 30, 40] returns (30 + 20) / 2 = 25 with integer division. A
        /// null or empty list gives 0.
        /// </summary>
        private static long GetMedian(List<long> theSourceNumbers)
        {
            if (null == theSourceNumbers || theSourceNumbers.Count == 0)
            {
                return 0;
            }

            //Sort the list
            theSourceNumbers.Sort();

            //Get the middle table index
            int numberCount = theSourceNumbers.Count;
            int halfIndex = (theSourceNumbers.Count) / 2;

            //Return median
            if (numberCount % 2 == 0)
            {
                // Even number, calculate avg of 2 medians
                return (theSourceNumbers[halfIndex] + theSourceNumbers[halfIndex - 1]) / 2;
            }

            // Odd number, return the single median
            return theSourceNumbers[halfIndex];
        }

        /// <summary>
        /// Returns true when the address should be ignored. The value is compared as a number with
        /// the first octet in the top byte, and any inclusive start-to-end pair that contains it
        /// lets it through. For example, 0xC0A8010A passes a range from 0xC0A80100 to 0xC0A801FF.
        /// With no ranges, every address other than link-local is filtered.
        /// </summary>
        internal static bool IsIpFiltered(uint theServerName)
        {
            // A link-local address (169.254.x.x) is always accepted, and no range is checked.
            if((theServerName >> 16) == 0xA9FE)
                return false;

            // The start and end arrays are read pairwise by index, so each end belongs to the
            // start at the same offset.
            for (int offset = 0; offset < StatusMonitor.SystemNode.IPFilterStart.Length; offset++)
            {
                if (theServerName >= mySystemNode.IPFilterStart[offset] && theServerName <= mySystemNode.IPFilterEnd[offset])
                    return false;
            }
            return true;
        }
        #endregion // other help methods
    }
}
