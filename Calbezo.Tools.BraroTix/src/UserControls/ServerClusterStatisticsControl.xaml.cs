/*
 * Refreshes a cluster statistics panel from a ClusterNode snapshot, filling only the tab that is
 * currently selected. InvokeUpdate picks one gateway, storage or advanced tab, then an inner
 * sub-tab, and loops over the server nodes. Gateway counters from responding nodes and
 * object-store counters from all nodes are added into local totals. Advanced debug figures take
 * the largest value across nodes. Totals go to named XAML elements, through Value or as formatted
 * Text. Unselected tabs keep their last values until they are selected and InvokeUpdate runs
 * again.
 */
using Calbezo.Tools.BraroTix.Classes;
using System;
using System.Diagnostics;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterStatisticsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds the control and starts with the ownerships tab hidden. Only InvokeUpdate can make
        /// that tab visible again, and only when a gateway update runs with the debug license flag
        /// set.
        /// </summary>
        public ServerClusterStatisticsControl()
        {
            // The named elements used below are set up by the XAML-generated InitializeComponent,
            // so it has to run before any of them is touched.
            this.InitializeComponent();
            // The tab stays collapsed until the first gateway update sets its visibility from the
            // license, so a control never updated never shows it.
            this.myOwnershipsTab.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Called with the latest cluster snapshot, and refreshes only what is visible. The nested
        /// IsSelected tests find the first selected tab and sub-tab and recompute that group's
        /// figures from the current per-node status. Other groups are left alone, so a tab shows
        /// fresh data only after it has been selected and this method has run again. All locals
        /// restart at zero on every call, so the shown figures reflect this snapshot alone and
        /// never add up across calls.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode)
        {
            // The whole refresh sits in one try block. If any step throws, the rest of the update
            // is skipped and the exception is only traced, so the elements already assigned keep
            // their new values and the others keep their old ones.
            try
            {
                // The header is set before any branching, so it follows the passed cluster node
                // even when no statistics group below is refreshed.
                this.myStatisticsHeader.Text = theClusterNode.Name;

                // Both conditions must hold to enter the gateway branch. If the gateway tab is
                // selected but GatewayClusterNode is null, control goes on to the storage and
                // advanced tests below instead of stopping here.
                if (myGatewayStatisticsTab.IsSelected && theClusterNode.GatewayClusterNode != null)
                {
                    // Tab visibility is recomputed on each gateway update, so a change in the
                    // license flags shows up on the next call. These four assignments run only
                    // inside this branch, so on other branches the tabs keep whatever visibility
                    // they had before.
                    this.myOwnershipsTab.Visibility = theClusterNode.GatewayClusterNode != null && theClusterNode.License.IsDebug
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; ;

                    // The async replication tab is shown only while License.IsAsyncRepl is true;
                    // otherwise it is collapsed.
                    this.myAsyncReplTab.Visibility = theClusterNode.GatewayClusterNode != null && theClusterNode.License.IsAsyncRepl
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    // The antivirus tab follows License.IsAntiVirus in the same way and is
                    // collapsed when that flag is false.
                    this.myAntivirusTab.Visibility = theClusterNode.GatewayClusterNode != null && theClusterNode.License.IsAntiVirus
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    // The COS tab follows License.IsCOS and is collapsed when that flag is false.
                    this.myCosTab.Visibility = theClusterNode.GatewayClusterNode != null && theClusterNode.License.IsCOS
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    // The sub-tabs are tested in a fixed order, and only the first selected one in
                    // this chain is refreshed. If none of them matches, the branch updates tab
                    // visibility and nothing else.
                    if (this.myFileSystemTab.IsSelected)
                    {
                        // Each file-system operation counter starts at zero here, so an empty node
                        // list or one with no responding nodes shows all zeros.
                        ulong aLookup = 0;
                        ulong aReadDir = 0;
                        ulong aGetAttr = 0;
                        ulong aSetAttr = 0;
                        ulong aCreate = 0;
                        ulong aRead = 0;
                        ulong aWrite = 0;
                        ulong aFlush = 0;
                        ulong aDelete = 0;
                        ulong aRename = 0;
                        ulong aLock = 0;
                        ulong aXattr = 0;

                        // Only nodes with IsResponding true add to the totals. For example,
                        // responding nodes with Lookup 100 and 250 plus a silent node with 400
                        // give a displayed Lookup of 350.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aLookup += serverNode.GatewayNode.Status.Lookup;
                                aReadDir += serverNode.GatewayNode.Status.ReadDir;
                                aGetAttr += serverNode.GatewayNode.Status.GetAttr;
                                aSetAttr += serverNode.GatewayNode.Status.SetAttr;
                                aCreate += serverNode.GatewayNode.Status.Create;
                                aRead += serverNode.GatewayNode.Status.Read;
                                aWrite += serverNode.GatewayNode.Status.Write;
                                aFlush += serverNode.GatewayNode.Status.Flush;
                                aDelete += serverNode.GatewayNode.Status.Delete;
                                aRename += serverNode.GatewayNode.Status.Rename;
                                aLock += serverNode.GatewayNode.Status.Lock;
                                aXattr += serverNode.GatewayNode.Status.Xattr;
                            }
                        }

                        // Each total goes to the Value of its matching element, one element for
                        // each counter gathered above.
                        this.myLookup.Value = aLookup;
                        this.myReadDir.Value = aReadDir;
                        this.myGetAttr.Value = aGetAttr;
                        this.mySetAttr.Value = aSetAttr;
                        this.myCreate.Value = aCreate;
                        this.myRead.Value = aRead;
                        this.myWrite.Value = aWrite;
                        this.myFlush.Value = aFlush;
                        this.myDelete.Value = aDelete;
                        this.myRename.Value = aRename;
                        this.myLock.Value = aLock;
                        this.myXattr.Value = aXattr;
                    }
                    else if (this.myConnectionsTab.IsSelected)
                    {
                        // Socket counts for the four protocols are summed across responding nodes,
                        // so each figure is a cluster-wide total rather than a per-node value.
                        ulong aSmbSockets = 0;
                        ulong aNfsSockets = 0;
                        ulong aIscsiSockets = 0;
                        ulong aWebSockets = 0;

                        // The same IsResponding filter applies, so a node that has stopped
                        // responding drops out of the socket totals on this refresh.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aSmbSockets += serverNode.GatewayNode.Status.SmbSockets;
                                aNfsSockets += serverNode.GatewayNode.Status.NfsSockets;
                                aIscsiSockets += serverNode.GatewayNode.Status.IscsiSockets;
                                aWebSockets += serverNode.GatewayNode.Status.WebSockets;
                            }
                        }

                        // The four totals are written in the same order they were declared.
                        this.mySmbSockets.Value = aSmbSockets;
                        this.myNfsSockets.Value = aNfsSockets;
                        this.myIscsiSockets.Value = aIscsiSockets;
                        this.myWebSockets.Value = aWebSockets;
                    }
                    else if (this.myBlockSizesTab.IsSelected)
                    {
                        // Read and write block-size histograms are kept bucket by bucket. Each
                        // bucket is summed separately across nodes and never merged with another,
                        // so the shown histogram has the same buckets as each node's own.
                        ulong aReadBlockLess1kb = 0;
                        ulong aReadBlockLess2kb = 0;
                        ulong aReadBlockLess4kb = 0;
                        ulong aReadBlockLess8kb = 0;
                        ulong aReadBlockLess16kb = 0;
                        ulong aReadBlockLess32kb = 0;
                        ulong aReadBlockLess64kb = 0;
                        ulong aReadBlockLess128kb = 0;
                        ulong aReadBlockMore128kb = 0;
                        ulong aWriteBlockLess1kb = 0;
                        ulong aWriteBlockLess2kb = 0;
                        ulong aWriteBlockLess4kb = 0;
                        ulong aWriteBlockLess8kb = 0;
                        ulong aWriteBlockLess16kb = 0;
                        ulong aWriteBlockLess32kb = 0;
                        ulong aWriteBlockLess64kb = 0;
                        ulong aWriteBlockLess128kb = 0;
                        ulong aWriteBlockMore128kb = 0;

                        // Bucket totals cover responding nodes only. For example, two responding
                        // nodes reporting 5 and 7 in the same read bucket show 12 for it.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aReadBlockLess1kb += serverNode.GatewayNode.Status.ReadBlockLess1kb;
                                aReadBlockLess2kb += serverNode.GatewayNode.Status.ReadBlockLess2kb;
                                aReadBlockLess4kb += serverNode.GatewayNode.Status.ReadBlockLess4kb;
                                aReadBlockLess8kb += serverNode.GatewayNode.Status.ReadBlockLess8kb;
                                aReadBlockLess16kb += serverNode.GatewayNode.Status.ReadBlockLess16kb;
                                aReadBlockLess32kb += serverNode.GatewayNode.Status.ReadBlockLess32kb;
                                aReadBlockLess64kb += serverNode.GatewayNode.Status.ReadBlockLess64kb;
                                aReadBlockLess128kb += serverNode.GatewayNode.Status.ReadBlockLess128kb;
                                aReadBlockMore128kb += serverNode.GatewayNode.Status.ReadBlockMore128kb;
                                aWriteBlockLess1kb += serverNode.GatewayNode.Status.WriteBlockLess1kb;
                                aWriteBlockLess2kb += serverNode.GatewayNode.Status.WriteBlockLess2kb;
                                aWriteBlockLess4kb += serverNode.GatewayNode.Status.WriteBlockLess4kb;
                                aWriteBlockLess8kb += serverNode.GatewayNode.Status.WriteBlockLess8kb;
                                aWriteBlockLess16kb += serverNode.GatewayNode.Status.WriteBlockLess16kb;
                                aWriteBlockLess32kb += serverNode.GatewayNode.Status.WriteBlockLess32kb;
                                aWriteBlockLess64kb += serverNode.GatewayNode.Status.WriteBlockLess64kb;
                                aWriteBlockLess128kb += serverNode.GatewayNode.Status.WriteBlockLess128kb;
                                aWriteBlockMore128kb += serverNode.GatewayNode.Status.WriteBlockMore128kb;
                            }
                        }

                        // Read buckets are pushed first, then write buckets, each to its own
                        // element.
                        this.myReadBlockLess1kb.Value = aReadBlockLess1kb;
                        this.myReadBlockLess2kb.Value = aReadBlockLess2kb;
                        this.myReadBlockLess4kb.Value = aReadBlockLess4kb;
                        this.myReadBlockLess8kb.Value = aReadBlockLess8kb;
                        this.myReadBlockLess16kb.Value = aReadBlockLess16kb;
                        this.myReadBlockLess32kb.Value = aReadBlockLess32kb;
                        this.myReadBlockLess64kb.Value = aReadBlockLess64kb;
                        this.myReadBlockLess128kb.Value = aReadBlockLess128kb;
                        this.myReadBlockMore128kb.Value = aReadBlockMore128kb;
                        this.myWriteBlockLess1kb.Value = aWriteBlockLess1kb;
                        this.myWriteBlockLess2kb.Value = aWriteBlockLess2kb;
                        this.myWriteBlockLess4kb.Value = aWriteBlockLess4kb;
                        this.myWriteBlockLess8kb.Value = aWriteBlockLess8kb;
                        this.myWriteBlockLess16kb.Value = aWriteBlockLess16kb;
                        this.myWriteBlockLess32kb.Value = aWriteBlockLess32kb;
                        this.myWriteBlockLess64kb.Value = aWriteBlockLess64kb;
                        this.myWriteBlockLess128kb.Value = aWriteBlockLess128kb;
                        this.myWriteBlockMore128kb.Value = aWriteBlockMore128kb;
                    }
                    else if (this.myGatewayTab.IsSelected)
                    {
                        // Envelope, redirect and ownership-transfer counters are summed for the
                        // gateway sub-tab. The overall ownership count is summed too but shown as
                        // text rather than as a Value.
                        ulong aReadEnvelopes = 0;
                        ulong aWriteEnvelopes = 0;
                        ulong aRedirects = 0;
                        ulong aRequestOwnership = 0;
                        ulong aQueryOwnership = 0;
                        ulong aGatewayTransferOwnershipDir = 0;
                        ulong aGatewayTransferOwnershipFile = 0;
                        ulong aTotalOwnership = 0;

                        // Only responding nodes count here as well, and the statement order inside
                        // the loop has no effect because every counter is independent.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aRedirects += serverNode.GatewayNode.Status.Redirects;
                                aReadEnvelopes += serverNode.GatewayNode.Status.ReadEnvelopes;
                                aWriteEnvelopes += serverNode.GatewayNode.Status.WriteEnvelopes;
                                aRequestOwnership += serverNode.GatewayNode.Status.RequestOwnership;
                                aQueryOwnership += serverNode.GatewayNode.Status.QueryOwnership;
                                aGatewayTransferOwnershipDir += serverNode.GatewayNode.Status.GatewayTransferOwnershipDir;
                                aGatewayTransferOwnershipFile += serverNode.GatewayNode.Status.GatewayTransferOwnershipFile;
                                aTotalOwnership += serverNode.GatewayNode.Status.Ownerships;
                            }
                        }

                        // Seven of the totals go to Value elements, and the ownership total is
                        // formatted separately on the last line.
                        this.myReadEnvelopes.Value = aReadEnvelopes;
                        this.myWriteEnvelopes.Value = aWriteEnvelopes;
                        this.myRedirects.Value = aRedirects;
                        this.myRequestOwnership.Value = aRequestOwnership;
                        this.myQueryOwnership.Value = aQueryOwnership;
                        this.myGatewayTransferOwnershipDir.Value = aGatewayTransferOwnershipDir;
                        this.myGatewayTransferOwnershipFile.Value = aGatewayTransferOwnershipFile;
                        // "N0" formats the number with group separators and no decimals in the
                        // current culture, so 1234567 becomes "1,234,567" under an English
                        // culture.
                        this.myTotalOwnerships.Text = aTotalOwnership.ToString("N0");
                    }
                    else if (this.myCacheTab.IsSelected)
                    {
                        // The cache sub-tab mixes two kinds of result. Most figures are sums
                        // across responding nodes, but cache age and client delay are per-node
                        // lists built as strings.
                        ulong aFilesDirty = 0;
                        ulong aFilesFlushed = 0;
                        ulong aBlocksFlushed = 0;
                        ulong aReadCacheHits = 0;
                        ulong aReadCacheMisses = 0;
                        ulong aWriteCacheInserts = 0;
                        ulong aWriteCacheUpdates = 0;
                        ulong aCachePurges = 0;
                        ulong aCachePurgeWaits = 0;
                        ulong aCacheRedirects = 0;
                        ulong aCacheReplications = 0;
                        ulong aCacheRequestOwnership = 0;
                        ulong aCacheQueryOwnership = 0;
                        ulong aCacheTransferOwnership = 0;
                        ulong aCacheOwnerships = 0;
                        ulong aGatewayReadHit = 0;
                        ulong aWriteMemory = 0;
                        ulong aReadMemory = 0;
                        ulong aReadZero = 0;
                        // Both strings start empty, and the Length == 0 test below uses that to
                        // tell the first responding node from the later ones.
                        string aCacheAge = "";
                        string aClientDelay = "";
                        // Nodes are visited in the order that ServerNodeList.Values gives them,
                        // which also sets the order of the entries in the two joined strings.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aFilesDirty += serverNode.GatewayNode.Status.FilesDirty;
                                aFilesFlushed += serverNode.GatewayNode.Status.FilesFlushed;
                                aBlocksFlushed += serverNode.GatewayNode.Status.BlocksFlushed;
                                aReadCacheHits += serverNode.GatewayNode.Status.ReadCacheHits;
                                aReadCacheMisses += serverNode.GatewayNode.Status.ReadCacheMisses;
                                aWriteCacheInserts += serverNode.GatewayNode.Status.WriteCacheInserts;
                                aWriteCacheUpdates += serverNode.GatewayNode.Status.WriteCacheUpdates;
                                aCachePurges += serverNode.GatewayNode.Status.CachePurges;
                                aCachePurgeWaits += serverNode.GatewayNode.Status.CachePurgeWaits;
                                aCacheRedirects += serverNode.GatewayNode.Status.CacheRedirects;
                                aCacheReplications += serverNode.GatewayNode.Status.CacheReplications;
                                aCacheRequestOwnership += serverNode.GatewayNode.Status.CacheRequestOwnership;
                                aCacheQueryOwnership += serverNode.GatewayNode.Status.CacheQueryOwnership;
                                aCacheTransferOwnership += serverNode.GatewayNode.Status.CacheTransferOwnership;
                                aCacheOwnerships += serverNode.GatewayNode.Status.CacheOwnerships;
                                aGatewayReadHit += serverNode.GatewayNode.Status.GatewayReadHit;
                                aWriteMemory += serverNode.GatewayNode.Status.WriteMemory;
                                aReadMemory += serverNode.GatewayNode.Status.ReadMemory;
                                aReadZero += serverNode.GatewayNode.Status.ReadZero;
                                // Cache age is not summed. Each responding node's value is
                                // formatted with "N0" and joined with " / ", so nodes with 30 and
                                // 1200 seconds give "30 / 1,200".
                                aCacheAge += (aCacheAge.Length == 0 ? serverNode.GatewayNode.Status.CacheAgeSeconds.ToString("N0") : " / " + serverNode.GatewayNode.Status.CacheAgeSeconds.ToString("N0"));
                                // Client delay is joined the same way, one entry per responding
                                // node, in the same node order as cache age so the positions line
                                // up.
                                aClientDelay += (aClientDelay.Length == 0 ? serverNode.GatewayNode.Status.ClientDelayMilliSeconds.ToString("N0") : " / " + serverNode.GatewayNode.Status.ClientDelayMilliSeconds.ToString("N0"));
                            }
                        }

                        // Cache ownerships and dirty files are shown as formatted text, and the
                        // remaining counters go to Value elements below.
                        this.myCacheTotalOwnerships.Text = aCacheOwnerships.ToString("N0");
                        this.myFilesDirty.Text = aFilesDirty.ToString("N0");
                        // The unit suffix is always appended. When no node responded, the joined
                        // string is empty and the text is just " sec"; the same holds for " ms" on
                        // the next line.
                        this.myCacheAge.Text = aCacheAge + " sec";
                        this.myClientDelay.Text = aClientDelay + " ms";
                        this.myFilesFlushed.Value = aFilesFlushed;
                        this.myBlocksFlushed.Value = aBlocksFlushed;
                        this.myReadCacheHits.Value = aReadCacheHits;
                        this.myReadCacheMisses.Value = aReadCacheMisses;
                        this.myWriteCacheInserts.Value = aWriteCacheInserts;
                        this.myWriteCacheUpdates.Value = aWriteCacheUpdates;
                        this.myCachePurges.Value = aCachePurges;
                        this.myCachePurgeWaits.Value = aCachePurgeWaits;
                        this.myCacheRedirects.Value = aCacheRedirects;
                        this.myCacheReplications.Value = aCacheReplications;
                        this.myCacheRequestOwnership.Value = aCacheRequestOwnership;
                        this.myCacheQueryOwnership.Value = aCacheQueryOwnership;
                        this.myCacheTransferOwnership.Value = aCacheTransferOwnership;
                        this.myGatewayReadHit.Value = aGatewayReadHit;
                        this.myWriteMemory.Value = aWriteMemory;
                        this.myReadMemory.Value = aReadMemory;
                        this.myReadZero.Value = aReadZero;
                    }
                    else if (this.myAsyncReplTab.IsSelected)
                    {
                        // This sub-tab can only be reached while it is selected. Its visibility is
                        // tied to License.IsAsyncRepl above, and only a single counter is summed.
                        ulong aAsyncReplOperations = 0;

                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                // Only responding nodes contribute their AsyncReplOperationsStat
                                // to the total.
                                aAsyncReplOperations += serverNode.GatewayNode.Status.AsyncReplOperationsStat;
                            }
                        }

                        this.myAsyncReplOperations.Value = aAsyncReplOperations;
                    }
                    else if (this.myAntivirusTab.IsSelected)
                    {
                        // Four antivirus counters are summed across responding nodes. The found
                        // count is shown twice, once as a Value and once as formatted text.
                        ulong aAntivirusFound = 0;
                        ulong aAntivirusScanned = 0;
                        ulong aAntivirusFailed = 0;
                        ulong aAntivirusConcurrent = 0;

                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aAntivirusFound += serverNode.GatewayNode.Status.AntivirusFound;
                                aAntivirusScanned += serverNode.GatewayNode.Status.AntivirusScanned;
                                aAntivirusFailed += serverNode.GatewayNode.Status.AntivirusFailed;
                                aAntivirusConcurrent += serverNode.GatewayNode.Status.AntivirusConcurrent;
                            }
                        }

                        // The Value elements are filled first, and the text summary then reuses
                        // the same found total.
                        this.myAntivirusFound.Value = aAntivirusFound;
                        this.myAntivirusScanned.Value = aAntivirusScanned;
                        this.myAntivirusFailed.Value = aAntivirusFailed;
                        this.myAntivirusConcurrent.Value = aAntivirusConcurrent;
                        // The text form uses "N0", so it carries group separators but no decimals.
                        this.myTotalVirusFound.Text = aAntivirusFound.ToString("N0");
                    }
                    else if (this.myOwnershipsTab.IsSelected)
                    {
                        // Ownership inactivity is a bucketed histogram, and each bucket is summed
                        // across responding nodes without merging. The bucket ranges are taken as
                        // they stand from the status field names.
                        ulong aGatewayOwnershipInactivity_1 = 0;
                        ulong aGatewayOwnershipInactivity_2 = 0;
                        ulong aGatewayOwnershipInactivity_3_4 = 0;
                        ulong aGatewayOwnershipInactivity_5_8 = 0;
                        ulong aGatewayOwnershipInactivity_9_16 = 0;
                        ulong aGatewayOwnershipInactivity_17_32 = 0;
                        ulong aGatewayOwnershipInactivity_33_128 = 0;
                        ulong aGatewayOwnershipInactivity_older128 = 0;

                        // A bucket total covers responding nodes only. For example, 4 and 9 in the
                        // same bucket show 13.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aGatewayOwnershipInactivity_1 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_1;
                                aGatewayOwnershipInactivity_2 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_2;
                                aGatewayOwnershipInactivity_3_4 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_3_4;
                                aGatewayOwnershipInactivity_5_8 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_5_8;
                                aGatewayOwnershipInactivity_9_16 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_9_16;
                                aGatewayOwnershipInactivity_17_32 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_17_32;
                                aGatewayOwnershipInactivity_33_128 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_33_128;
                                aGatewayOwnershipInactivity_older128 += serverNode.GatewayNode.Status.GatewayOwnershipInactivity_older128;
                            }
                        }

                        // Each bucket total goes to the element with the matching suffix.
                        this.myGatewayOwnershipInactivity_1.Value = aGatewayOwnershipInactivity_1;
                        this.myGatewayOwnershipInactivity_2.Value = aGatewayOwnershipInactivity_2;
                        this.myGatewayOwnershipInactivity_3_4.Value = aGatewayOwnershipInactivity_3_4;
                        this.myGatewayOwnershipInactivity_5_8.Value = aGatewayOwnershipInactivity_5_8;
                        this.myGatewayOwnershipInactivity_9_16.Value = aGatewayOwnershipInactivity_9_16;
                        this.myGatewayOwnershipInactivity_17_32.Value = aGatewayOwnershipInactivity_17_32;
                        this.myGatewayOwnershipInactivity_33_128.Value = aGatewayOwnershipInactivity_33_128;
                        this.myGatewayOwnershipInactivity_older128.Value = aGatewayOwnershipInactivity_older128;
                    }
                    else if (this.myCosTab.IsSelected)
                    {
                        // Six COS operation counters are summed across responding nodes for the
                        // COS sub-tab.
                        ulong aCosReadOperations = 0;
                        ulong aCosWriteOperations = 0;
                        ulong aCosReadMetadataOperations = 0;
                        ulong aCosWriteMetadataOperations = 0;
                        ulong aCosWriteZeroOperations = 0;
                        ulong aCosDeleteOperations = 0;

                        // The order of the additions inside the loop differs from the declaration
                        // order, but every counter is independent, so the result does not depend
                        // on it.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            if (serverNode.IsResponding)
                            {
                                aCosDeleteOperations += serverNode.GatewayNode.Status.CosDeleteOperations;
                                aCosWriteMetadataOperations += serverNode.GatewayNode.Status.CosWriteMetadataOperations;
                                aCosWriteZeroOperations += serverNode.GatewayNode.Status.CosWriteZeroOperations;
                                aCosWriteOperations += serverNode.GatewayNode.Status.CosWriteOperations;
                                aCosReadMetadataOperations += serverNode.GatewayNode.Status.CosReadMetadataOperations;
                                aCosReadOperations += serverNode.GatewayNode.Status.CosReadOperations;
                            }
                        }

                        // Each total goes to its own Value element, and the write order has no
                        // effect on what is shown.
                        this.myCosDeleteOperations.Value = aCosDeleteOperations;
                        this.myCosWriteMetadataOperations.Value = aCosWriteMetadataOperations;
                        this.myCosWriteZeroOperations.Value = aCosWriteZeroOperations;
                        this.myCosWriteOperations.Value = aCosWriteOperations;
                        this.myCosReadMetadataOperations.Value = aCosReadMetadataOperations;
                        this.myCosReadOperations.Value = aCosReadOperations;
                    }
                }
                else if (this.myStorageStatisticsTab.IsSelected && theClusterNode.ObjectStoreClusterNode != null)
                {
                    // The storage branch is reached only when the gateway branch was not taken,
                    // the storage tab is selected and ObjectStoreClusterNode is set. Its sub-tabs
                    // are tested in order, and at most one of them is refreshed.
                    if (this.myMsgTab.IsSelected)
                    {
                        // Twelve message counters are summed for the storage message sub-tab.
                        ulong aMsgOpen = 0;
                        ulong aMsgClose = 0;
                        ulong aMsgCreate = 0;
                        ulong aMsgDelete = 0;
                        ulong aMsgGetFileInfo = 0;
                        ulong aMsgReadInfo = 0;
                        ulong aMsgReadBlock = 0;
                        ulong aMsgOpenReadClose = 0;
                        ulong aMsgWrite = 0;
                        ulong aMsgSync = 0;
                        ulong aMsgReplication = 0;
                        ulong aMsgSetLength = 0;
                        // These loops have no IsResponding test. Every node in ServerNodeList adds
                        // its ObjectStoreNode.Status, so each total covers all listed nodes.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            aMsgCreate += serverNode.ObjectStoreNode.Status.MsgCreate;
                            aMsgClose += serverNode.ObjectStoreNode.Status.MsgClose;
                            aMsgSync += serverNode.ObjectStoreNode.Status.MsgSync;
                            aMsgOpen += serverNode.ObjectStoreNode.Status.MsgOpen;
                            aMsgReadInfo += serverNode.ObjectStoreNode.Status.MsgReadInfo;
                            aMsgReadBlock += serverNode.ObjectStoreNode.Status.MsgReadBlock;
                            aMsgOpenReadClose += serverNode.ObjectStoreNode.Status.MsgOpenReadClose;
                            aMsgWrite += serverNode.ObjectStoreNode.Status.MsgWrite;
                            aMsgDelete += serverNode.ObjectStoreNode.Status.MsgDelete;
                            aMsgReplication += serverNode.ObjectStoreNode.Status.MsgReplication;
                            aMsgGetFileInfo += serverNode.ObjectStoreNode.Status.MsgGetFileInfo;
                            aMsgSetLength += serverNode.ObjectStoreNode.Status.MsgSetLength;
                        }

                        // The totals are written in a different order than they were declared,
                        // which does not affect the result because each goes to its own element.
                        this.myMsgClose.Value = aMsgClose;
                        this.myMsgCreate.Value = aMsgCreate;
                        this.myMsgOpen.Value = aMsgOpen;
                        this.myMsgReadInfo.Value = aMsgReadInfo;
                        this.myMsgReadBlock.Value = aMsgReadBlock;
                        this.myMsgOpenReadClose.Value = aMsgOpenReadClose;
                        this.myMsgWrite.Value = aMsgWrite;
                        this.myMsgDelete.Value = aMsgDelete;
                        this.myMsgGetFileInfo.Value = aMsgGetFileInfo;
                        this.myMsgSync.Value = aMsgSync;
                        this.myMsgReplication.Value = aMsgReplication;
                        this.myMsgSetLength.Value = aMsgSetLength;
                    }
                    else if (this.myFsTab.IsSelected)
                    {
                        // Eight object-store file-system counters are summed across all listed
                        // nodes for the FS sub-tab.
                        ulong aFsOpen = 0;
                        ulong aFsClose = 0;
                        ulong aFsStat = 0;
                        ulong aFsRead = 0;
                        ulong aFsWrite = 0;
                        ulong aFsRename = 0;
                        ulong aFsDelete = 0;
                        ulong aFsDir = 0;
                        // As with the message counters, every node is included whatever its
                        // IsResponding value.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            aFsOpen += serverNode.ObjectStoreNode.Status.FsOpen;
                            aFsClose += serverNode.ObjectStoreNode.Status.FsClose;
                            aFsStat += serverNode.ObjectStoreNode.Status.FsStat;
                            aFsRead += serverNode.ObjectStoreNode.Status.FsRead;
                            aFsWrite += serverNode.ObjectStoreNode.Status.FsWrite;
                            aFsRename += serverNode.ObjectStoreNode.Status.FsRename;
                            aFsDelete += serverNode.ObjectStoreNode.Status.FsDelete;
                            aFsDir += serverNode.ObjectStoreNode.Status.FsDir;
                        }

                        // Each FS total goes to the element with the matching name.
                        this.myFsOpen.Value = aFsOpen;
                        this.myFsClose.Value = aFsClose;
                        this.myFsStat.Value = aFsStat;
                        this.myFsRead.Value = aFsRead;
                        this.myFsWrite.Value = aFsWrite;
                        this.myFsRename.Value = aFsRename;
                        this.myFsDelete.Value = aFsDelete;
                        this.myFsDir.Value = aFsDir;
                    }
                }
                else if (this.myAdvancedTab.IsSelected)
                {
                    // The advanced tab is checked only after the gateway and storage tests fail.
                    // Its gateway half and object-store half are guarded separately, so a cluster
                    // with both nodes set fills both halves in one call.
                    if (theClusterNode.GatewayClusterNode != null)
                    {
                        // These debug figures are peaks, not sums. Each starts at 0 and keeps the
                        // largest value seen, so nodes reporting 3, 7 and 5 give 7, and an empty
                        // list gives 0.
                        int aDebugServiceOpen = 0;
                        int aDebugServiceClose = 0;
                        int aDebugServerCreate = 0;
                        int aDebugServerDelete = 0;
                        int aDebugServiceGetFileInfo = 0;
                        int aDebugServiceReadInfo = 0;
                        int aDebugServiceWrite = 0;
                        int aDebugServiceSetLength = 0;
                        int aDebugServiceReadBlock = 0;
                        int aDebugServiceOpenReadClose = 0;
                        int aDebugCacheCreate = 0;
                        int aDebugCacheDelete = 0;
                        int aDebugCacheGetFileInfo = 0;
                        int aDebugCacheRead = 0;
                        int aDebugCacheWrite = 0;
                        int aDebugCacheSetLength = 0;
                        int aDebugServerRead = 0;
                        int aDebugServerWrite = 0;
                        int aDebugServerSetLength = 0;
                        int aDebugProtocolNFS3 = 0;
                        int aDebugProtocolNFS4 = 0;
                        int aDebugProtocolCIFS = 0;
                        int aDebugProtocolSMB2 = 0;
                        int aDebugProtocolISCSI = 0;
                        // This one is declared ulong and, unlike the int figures above, is not
                        // computed with Math.Max.
                        ulong aDebugAntivirusScan = 0;

                        // The advanced loops visit every node in ServerNodeList with no
                        // IsResponding test.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            // Each status value is cast to int before the comparison, so the peak
                            // is taken over the int values.
                            aDebugServiceOpen = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceOpen, aDebugServiceOpen);
                            aDebugServiceClose = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceClose, aDebugServiceClose);
                            aDebugServerCreate = Math.Max((int)serverNode.GatewayNode.Status.DebugServerCreate, aDebugServerCreate);
                            aDebugServerDelete = Math.Max((int)serverNode.GatewayNode.Status.DebugServerDelete, aDebugServerDelete);
                            aDebugServiceGetFileInfo = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceGetFileInfo, aDebugServiceGetFileInfo);
                            aDebugServiceReadInfo = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceReadInfo, aDebugServiceReadInfo);
                            aDebugServiceWrite = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceWrite, aDebugServiceWrite);
                            aDebugServiceSetLength = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceSetLength, aDebugServiceSetLength);
                            aDebugServiceReadBlock = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceReadBlock, aDebugServiceReadBlock);
                            aDebugServiceOpenReadClose = Math.Max((int)serverNode.GatewayNode.Status.DebugServiceOpenReadClose, aDebugServiceOpenReadClose);
                            aDebugCacheCreate = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheCreate, aDebugCacheCreate);
                            aDebugCacheDelete = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheDelete, aDebugCacheDelete);
                            aDebugCacheGetFileInfo = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheGetFileInfo, aDebugCacheGetFileInfo);
                            aDebugCacheRead = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheRead, aDebugCacheRead);
                            aDebugCacheWrite = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheWrite, aDebugCacheWrite);
                            aDebugCacheSetLength = Math.Max((int)serverNode.GatewayNode.Status.DebugCacheSetLength, aDebugCacheSetLength);
                            aDebugServerCreate = Math.Max((int)serverNode.GatewayNode.Status.DebugServerCreate, aDebugServerCreate);
                            aDebugServerDelete = Math.Max((int)serverNode.GatewayNode.Status.DebugServerDelete, aDebugServerDelete);
                            aDebugServerRead = Math.Max((int)serverNode.GatewayNode.Status.DebugServerRead, aDebugServerRead);
                            aDebugServerWrite = Math.Max((int)serverNode.GatewayNode.Status.DebugServerWrite, aDebugServerWrite);
                            aDebugServerSetLength = Math.Max((int)serverNode.GatewayNode.Status.DebugServerSetLength, aDebugServerSetLength);
                            aDebugProtocolNFS3 = Math.Max((int)serverNode.GatewayNode.Status.DebugProtocolNFS3, aDebugProtocolNFS3);
                            aDebugProtocolNFS4 = Math.Max((int)serverNode.GatewayNode.Status.DebugProtocolNFS4, aDebugProtocolNFS4);
                            aDebugProtocolCIFS = Math.Max((int)serverNode.GatewayNode.Status.DebugProtocolCIFS, aDebugProtocolCIFS);
                            aDebugProtocolSMB2 = Math.Max((int)serverNode.GatewayNode.Status.DebugProtocolSMB2, aDebugProtocolSMB2);
                            aDebugProtocolISCSI = Math.Max((int)serverNode.GatewayNode.Status.DebugProtocolISCSI, aDebugProtocolISCSI);
                            // This is a plain assignment, so after the loop it holds the
                            // TimeServerScanVirus of the last node enumerated, or 0 when the list
                            // is empty.
                            aDebugAntivirusScan = serverNode.GatewayNode.Status.TimeServerScanVirus;
                        }

                        // Each peak is written to its element, and the scan value is written last.
                        this.myDebugServiceOpen.Value = aDebugServiceOpen;
                        this.myDebugServiceClose.Value = aDebugServiceClose;
                        this.myDebugServerCreate.Value = aDebugServerCreate;
                        this.myDebugServerDelete.Value = aDebugServerDelete;
                        this.myDebugServiceGetFileInfo.Value = aDebugServiceGetFileInfo;
                        this.myDebugServiceReadInfo.Value = aDebugServiceReadInfo;
                        this.myDebugServiceWrite.Value = aDebugServiceWrite;
                        this.myDebugServiceSetLength.Value = aDebugServiceSetLength;
                        this.myDebugServiceReadBlock.Value = aDebugServiceReadBlock;
                        this.myDebugServiceOpenReadClose.Value = aDebugServiceOpenReadClose;
                        this.myDebugCacheCreate.Value = aDebugCacheCreate;
                        this.myDebugCacheDelete.Value = aDebugCacheDelete;
                        this.myDebugCacheGetFileInfo.Value = aDebugCacheGetFileInfo;
                        this.myDebugCacheRead.Value = aDebugCacheRead;
                        this.myDebugCacheWrite.Value = aDebugCacheWrite;
                        this.myDebugCacheSetLength.Value = aDebugCacheSetLength;
                        this.myDebugServerCreate.Value = aDebugServerCreate;
                        this.myDebugServerDelete.Value = aDebugServerDelete;
                        this.myDebugServerRead.Value = aDebugServerRead;
                        this.myDebugServerWrite.Value = aDebugServerWrite;
                        this.myDebugServerSetLength.Value = aDebugServerSetLength;
                        this.myDebugProtocolNFS3.Value = aDebugProtocolNFS3;
                        this.myDebugProtocolNFS4.Value = aDebugProtocolNFS4;
                        this.myDebugProtocolCIFS.Value = aDebugProtocolCIFS;
                        this.myDebugProtocolSMB2.Value = aDebugProtocolSMB2;
                        this.myDebugProtocolISCSI.Value = aDebugProtocolISCSI;
                        this.myDebugAntivirusScan.Value = aDebugAntivirusScan;
                    }

                    // The object-store half runs after the gateway half inside the same try block.
                    // If the gateway half throws, these elements are not refreshed on this call.
                    if (theClusterNode.ObjectStoreClusterNode != null)
                    {
                        // These object-store debug figures are peaks as well, each starting at 0.
                        // For example, nodes reporting 12 and 4 for one figure show 12.
                        int aDebugDiskOpen = 0;
                        int aDebugDiskClose = 0;
                        int aDebugDiskStat = 0;
                        int aDebugDiskRead = 0;
                        int aDebugDiskWrite = 0;
                        int aDebugDiskRename = 0;
                        int aDebugDiskDelete = 0;
                        int aDebugDiskDir = 0;
                        int aDebugStorageOpen = 0;
                        int aDebugStorageClose = 0;
                        int aDebugStorageCreate = 0;
                        int aDebugStorageDelete = 0;
                        int aDebugStorageGetFileInfo = 0;
                        int aDebugStorageReadInfo = 0;
                        int aDebugStorageWrite = 0;
                        int aDebugStorageSetLength = 0;
                        int aDebugStorageReadBlock = 0;
                        int aDebugStorageOpenReadClose = 0;
                        // Every listed node's ObjectStoreNode.Status is compared, with each value
                        // cast to int before Math.Max.
                        foreach (var serverNode in theClusterNode.ServerNodeList.Values)
                        {
                            aDebugDiskOpen = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskOpen, aDebugDiskOpen);
                            aDebugDiskClose = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskClose, aDebugDiskClose);
                            aDebugDiskStat = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskStat, aDebugDiskStat);
                            aDebugDiskRead = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskRead, aDebugDiskRead);
                            aDebugDiskWrite = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskWrite, aDebugDiskWrite);
                            aDebugDiskRename = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskRename, aDebugDiskRename);
                            aDebugDiskDelete = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskDelete, aDebugDiskDelete);
                            aDebugDiskDir = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugDiskDir, aDebugDiskDir);
                            aDebugStorageOpen = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageOpen, aDebugStorageOpen);
                            aDebugStorageClose = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageClose, aDebugStorageClose);
                            aDebugStorageCreate = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageCreate, aDebugStorageCreate);
                            aDebugStorageDelete = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageDelete, aDebugStorageDelete);
                            aDebugStorageGetFileInfo = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageGetFileInfo, aDebugStorageGetFileInfo);
                            aDebugStorageReadInfo = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageReadInfo, aDebugStorageReadInfo);
                            aDebugStorageWrite = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageWrite, aDebugStorageWrite);
                            aDebugStorageSetLength = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageSetLength, aDebugStorageSetLength);
                            aDebugStorageReadBlock = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageReadBlock, aDebugStorageReadBlock);
                            aDebugStorageOpenReadClose = Math.Max((int)serverNode.ObjectStoreNode.Status.DebugStorageOpenReadClose, aDebugStorageOpenReadClose);
                        }

                        // The disk peaks are written first, then the storage peaks, each to its
                        // own element.
                        this.myDebugDiskOpen.Value = aDebugDiskOpen;
                        this.myDebugDiskClose.Value = aDebugDiskClose;
                        this.myDebugDiskStat.Value = aDebugDiskStat;
                        this.myDebugDiskRead.Value = aDebugDiskRead;
                        this.myDebugDiskWrite.Value = aDebugDiskWrite;
                        this.myDebugDiskRename.Value = aDebugDiskRename;
                        this.myDebugDiskDelete.Value = aDebugDiskDelete;
                        this.myDebugDiskDir.Value = aDebugDiskDir;
                        this.myDebugStorageOpen.Value = aDebugStorageOpen;
                        this.myDebugStorageClose.Value = aDebugStorageClose;
                        this.myDebugStorageCreate.Value = aDebugStorageCreate;
                        this.myDebugStorageDelete.Value = aDebugStorageDelete;
                        this.myDebugStorageGetFileInfo.Value = aDebugStorageGetFileInfo;
                        this.myDebugStorageReadInfo.Value = aDebugStorageReadInfo;
                        this.myDebugStorageWrite.Value = aDebugStorageWrite;
                        this.myDebugStorageSetLength.Value = aDebugStorageSetLength;
                        this.myDebugStorageReadBlock.Value = aDebugStorageReadBlock;
                        this.myDebugStorageOpenReadClose.Value = aDebugStorageOpenReadClose;
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception from the refresh is caught here and written through Trace with a
                // method tag, and the caller is not interrupted. Elements already updated keep
                // their new values, and the rest show the values from the previous call.
                Trace.WriteLine("[ServerClusterStatisticsControl::InvokeUpdate] " + exp);
            }
        }
    }
}
