/*
 * Sets up the server control's tabs, panels, counters and chart rows for the current server node
 * and its cluster license. NodeChanged reads the node from the control's Tag and its ClusterNode
 * from ParentNode, then picks one of three layouts: gateway license, storage license, or neither.
 * Each layout sets the relevant CurrentConfig from PublishedConfig, and both config checksum
 * fields end at 0. CheckTabs enables or disables tabs depending on whether the node responds and
 * on whether it reports enclosures. ForceRedraw sets the redraw flag and a storage checksum of -1
 * before calling InvokeUpdate, then enables the tab control only for a valid license.
 */
using Calbezo.Tools.BraroTix.Classes;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl : UserControl
    {
        /// <summary>
        /// Enables every main tab when the node responds and disables them when it doesn't. It also
        /// keeps the enclosure maintenance tab from staying selected once it is collapsed. It
        /// changes only widget state. EnclosureInfos must be non-null, because its Count is read
        /// twice.
        /// </summary>
        private void CheckTabs(ServerNode theServerNode)
        {
            // Both branches set the same five tabs, so each call fully overwrites the previous
            // result. A node that stops responding and later responds again gets its tabs back on
            // the next call.
            if (theServerNode.IsResponding)
            {
                myInformationTab.IsEnabled = true;
                myInformationGrid.Visibility = System.Windows.Visibility.Visible;

                myStatisticsTab.IsEnabled = true;
                myConfigTab.IsEnabled = true;
                myLogTab.IsEnabled = true;
                myMaintenanceTab.IsEnabled = true;
            }
            else
            {
                // The information tab is selected before any tab is disabled, so the selection
                // moves off a tab that is about to be disabled. The information grid uses Hidden
                // rather than Collapsed, so it keeps its layout space while empty.
                myInformationTab.IsSelected = true;
                myInformationTab.IsEnabled = false;
                myInformationGrid.Visibility = System.Windows.Visibility.Hidden;

                myStatisticsTab.IsEnabled = false;
                myConfigTab.IsEnabled = false;
                myLogTab.IsEnabled = false;
                myMaintenanceTab.IsEnabled = false;
            }

            // When the enclosure list is empty and the enclosure tab is selected, selection moves
            // to the disk maintenance tab first. This matters because the enclosure tab is
            // collapsed just below. With one or more enclosures, the selection is left alone.
            if (theServerNode.EnclosureInfos.Count == 0 && myEnclosureMaintenanceTab.IsSelected)
            {
                myDiskMaintenanceTab.IsSelected = true;
            }

            // The enclosure tab is shown only while the node reports enclosures.
            myEnclosureMaintenanceTab.Visibility = theServerNode.EnclosureInfos.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the layout for the node held in Tag from the cluster's license flags. Tag must
        /// be a ServerNode whose ParentNode is a ClusterNode, because both as casts give null
        /// otherwise and the next member access throws. IsGateway is tested before IsStorage, so a
        /// license with both flags true gets the gateway layout.
        /// </summary>
        private void NodeChanged()
        {
            var theServerNode = Tag as ServerNode;
            var theClusterNode = theServerNode.ParentNode as ClusterNode;

            if (theClusterNode.License.IsGateway)
            {
                // Setting CurrentConfig to PublishedConfig replaces whatever CurrentConfig held
                // before. Only the gateway config is touched in this layout.
                theServerNode.GatewayNode.CurrentConfig = theServerNode.GatewayNode.PublishedConfig;

                // With IsCOS true, the disk usage panel and grid show and the COS label replaces
                // the disk label. With IsCOS false, the panel and grid collapse and only the disk
                // usage label stays visible.
                myDiskUsageStackPanel.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myDiskUsageLabel.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                myCosUsageLabel.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myDiskUsageGrid.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // The gateway layout always shows cache usage and gateway counters and always
                // hides the storage counters. COS counters follow the license flag.
                myCacheUsageStackPanel.Visibility = System.Windows.Visibility.Visible;
                myCacheDirtyGrid.Visibility = System.Windows.Visibility.Visible;

                myGatewayCountersL.Visibility = System.Windows.Visibility.Visible;
                myGatewayCountersR.Visibility = System.Windows.Visibility.Visible;

                myCosCountersL.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myCosCountersR.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                myStorageCountersL.Visibility = System.Windows.Visibility.Collapsed;
                myStorageCountersR.Visibility = System.Windows.Visibility.Collapsed;

                // Star rows share leftover height in proportion to their weights. Equal 20*
                // weights therefore give equal shares, and a 0* row gets none. For example, with
                // IsCOS and IsAsyncRepl both false, the three gateway chart rows each take a third
                // of that space. MinHeight 90 keeps each visible chart at least 90
                // device-independent pixels tall.
                myGatewayReadChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayReadChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);
                myGatewayReadChartRow.MinHeight = 90;
                
                myGatewayWriteChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayWriteChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);
                myGatewayWriteChartRow.MinHeight = 90;
                
                myGatewayIopsChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayIopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);
                myGatewayIopsChartRow.MinHeight = 90;
                
                // A collapsed chart also gets a 0* row with MinHeight 0, so its row takes no
                // height at all.
                myStorageIopsChart.Visibility = System.Windows.Visibility.Collapsed;
                myStorageIopsChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myStorageIopsChartRow.MinHeight = 0;

                myStorageRopsChart.Visibility = System.Windows.Visibility.Collapsed;
                myStorageRopsChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myStorageRopsChartRow.MinHeight = 0;

                // The async replication labels, values and both charts follow IsAsyncRepl
                // together. On, the charts get 20* rows with MinHeight 90; off, they get 0* rows
                // with MinHeight 0. With both IsAsyncRepl and IsCOS on, seven 20* chart rows each
                // take one seventh of the shared height.
                myAsyncReplOperationsLabel.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncReplOperations.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncReplTransferBytesLabel.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncReplTransferBytes.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncOpsChart.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncOpsChartRow.Height = theClusterNode.License.IsAsyncRepl ? new System.Windows.GridLength(20, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myAsyncOpsChartRow.MinHeight = theClusterNode.License.IsAsyncRepl ? 90 : 0;
                myAsyncThroughputChart.Visibility = theClusterNode.License.IsAsyncRepl ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myAsyncThroughputChartRow.Height = theClusterNode.License.IsAsyncRepl ? new System.Windows.GridLength(20, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myAsyncThroughputChartRow.MinHeight = theClusterNode.License.IsAsyncRepl ? 90 : 0;

                // The COS read and write charts follow IsCOS in the same way as the async charts.
                myCosReadChart.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myCosReadChartRow.Height = theClusterNode.License.IsCOS ? new System.Windows.GridLength(20, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosReadChartRow.MinHeight = theClusterNode.License.IsCOS ? 90 : 0;
                myCosWriteChart.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myCosWriteChartRow.Height = theClusterNode.License.IsCOS ? new System.Windows.GridLength(20, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosWriteChartRow.MinHeight = theClusterNode.License.IsCOS ? 90 : 0;

                myStorageDiskChart.Visibility = System.Windows.Visibility.Collapsed;
                myStorageDiskChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myStorageDiskChartRow.MinHeight = 0;

                // The replication group box is hidden in the gateway layout and shown in the other
                // two.
                myReplicationGB.Visibility = System.Windows.Visibility.Collapsed;

                // Only the gateway statistics tab, config tab and log selectors stay visible here.
                // The selected tab is not changed by this layout.
                myGatewayStatisticsTab.Visibility = System.Windows.Visibility.Visible;
                myStorageStatisticsTab.Visibility = System.Windows.Visibility.Collapsed;

                myGatewayConfigTab.Visibility = System.Windows.Visibility.Visible;
                myStorageConfigTab.Visibility = System.Windows.Visibility.Collapsed;

                mySelectedGatewayLog.Visibility = System.Windows.Visibility.Visible;
                mySelectedStorageLog.Visibility = System.Windows.Visibility.Collapsed;

                mySelectedGatewayStatsLog.Visibility = System.Windows.Visibility.Visible;
                mySelectedStorageStatsLog.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (theClusterNode.License.IsStorage)
            {
                // Only the object store config is reset in the storage layout. The gateway node's
                // config is not touched.
                theServerNode.ObjectStoreNode.CurrentConfig = theServerNode.ObjectStoreNode.PublishedConfig;

                // The storage layout is the mirror of the gateway one: storage disk usage and
                // counters show, while cache usage and gateway counters are hidden.
                myDiskUsageStackPanel.Visibility = System.Windows.Visibility.Visible;
                myDiskUsageGrid.Visibility = System.Windows.Visibility.Visible;

                myCacheUsageStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                myCacheDirtyGrid.Visibility = System.Windows.Visibility.Collapsed;

                myGatewayCountersL.Visibility = System.Windows.Visibility.Collapsed;
                myGatewayCountersR.Visibility = System.Windows.Visibility.Collapsed;

                myStorageCountersL.Visibility = System.Windows.Visibility.Visible;
                myStorageCountersR.Visibility = System.Windows.Visibility.Visible;

                // The gateway, async and COS charts all get 0* rows with MinHeight 0 regardless of
                // license flags. This leaves the space to the storage charts.
                myGatewayReadChart.Visibility = System.Windows.Visibility.Collapsed;
                myGatewayReadChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myGatewayReadChartRow.MinHeight = 0;

                myGatewayWriteChart.Visibility = System.Windows.Visibility.Collapsed;
                myGatewayWriteChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myGatewayWriteChartRow.MinHeight = 0;

                myGatewayIopsChart.Visibility = System.Windows.Visibility.Collapsed;
                myGatewayIopsChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myGatewayIopsChartRow.MinHeight = 0;

                myAsyncOpsChart.Visibility = System.Windows.Visibility.Collapsed;
                myAsyncOpsChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myAsyncOpsChartRow.MinHeight = 0;
                myAsyncThroughputChart.Visibility = System.Windows.Visibility.Collapsed;
                myAsyncThroughputChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myAsyncThroughputChartRow.MinHeight = 0;

                myCosReadChart.Visibility = System.Windows.Visibility.Collapsed;
                myCosReadChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosReadChartRow.MinHeight = 0;
                myCosWriteChart.Visibility = System.Windows.Visibility.Collapsed;
                myCosWriteChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosWriteChartRow.MinHeight = 0;

                // The three storage charts get equal 20* rows, so each takes a third of the shared
                // star height. Their MinHeight is not set here.
                myStorageIopsChart.Visibility = System.Windows.Visibility.Visible;
                myStorageIopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myStorageRopsChart.Visibility = System.Windows.Visibility.Visible;
                myStorageRopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myStorageDiskChart.Visibility = System.Windows.Visibility.Visible;
                myStorageDiskChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myReplicationGB.Visibility = System.Windows.Visibility.Visible;

                // The storage statistics tab and storage config tab are selected because their
                // gateway counterparts are collapsed in this layout. Without this, the selection
                // could rest on a collapsed tab.
                myGatewayStatisticsTab.Visibility = System.Windows.Visibility.Collapsed;
                myStorageStatisticsTab.Visibility = System.Windows.Visibility.Visible;
                myStorageStatisticsTab.IsSelected = true;

                myGatewayConfigTab.Visibility = System.Windows.Visibility.Collapsed;
                myStorageConfigTab.Visibility = System.Windows.Visibility.Visible;
                myStorageConfigTab.IsSelected = true;

                mySelectedGatewayLog.Visibility = System.Windows.Visibility.Collapsed;
                mySelectedStorageLog.Visibility = System.Windows.Visibility.Visible;

                mySelectedGatewayStatsLog.Visibility = System.Windows.Visibility.Collapsed;
                mySelectedStorageStatsLog.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                // With neither gateway nor storage flag set, both nodes' configs are reset.
                // Gateway and storage elements are shown side by side.
                theServerNode.GatewayNode.CurrentConfig = theServerNode.GatewayNode.PublishedConfig;
                theServerNode.ObjectStoreNode.CurrentConfig = theServerNode.ObjectStoreNode.PublishedConfig;

                myDiskUsageStackPanel.Visibility = System.Windows.Visibility.Visible;
                myDiskUsageGrid.Visibility = System.Windows.Visibility.Visible;

                myCacheUsageStackPanel.Visibility = System.Windows.Visibility.Visible;
                myCacheDirtyGrid.Visibility = System.Windows.Visibility.Visible;

                myGatewayCountersL.Visibility = System.Windows.Visibility.Visible;
                myGatewayCountersR.Visibility = System.Windows.Visibility.Visible;

                // COS counters still follow IsCOS here, while the COS read and write charts below
                // are collapsed regardless of the flag.
                myCosCountersL.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myCosCountersR.Visibility = theClusterNode.License.IsCOS ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                myStorageCountersL.Visibility = System.Windows.Visibility.Visible;
                myStorageCountersR.Visibility = System.Windows.Visibility.Visible;

                // The gateway and storage chart rows all get 20* weights, so five visible rows
                // each take a fifth of the shared star height. The async chart rows are not
                // changed in this layout.
                myGatewayReadChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayReadChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myGatewayWriteChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayWriteChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myGatewayIopsChart.Visibility = System.Windows.Visibility.Visible;
                myGatewayIopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myStorageIopsChart.Visibility = System.Windows.Visibility.Visible;
                myStorageIopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myStorageRopsChart.Visibility = System.Windows.Visibility.Visible;
                myStorageRopsChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myCosReadChart.Visibility = System.Windows.Visibility.Collapsed;
                myCosReadChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosReadChartRow.MinHeight = 0;
                myCosWriteChart.Visibility = System.Windows.Visibility.Collapsed;
                myCosWriteChartRow.Height = new System.Windows.GridLength(0, System.Windows.GridUnitType.Star);
                myCosWriteChartRow.MinHeight = 0;

                // The storage disk chart is shown here as well, making six 20* rows in this
                // layout.
                myStorageDiskChart.Visibility = System.Windows.Visibility.Visible;
                myStorageDiskChartRow.Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Star);

                myReplicationGB.Visibility = System.Windows.Visibility.Visible;

                // Both statistics tabs and both pairs of log selectors are visible, so either
                // node's logs and statistics can be picked.
                myGatewayStatisticsTab.Visibility = System.Windows.Visibility.Visible;
                myStorageStatisticsTab.Visibility = System.Windows.Visibility.Visible;

                myGatewayConfigTab.Visibility = System.Windows.Visibility.Visible;
                myStorageConfigTab.Visibility = this.Visibility;

                mySelectedGatewayLog.Visibility = System.Windows.Visibility.Visible;
                mySelectedStorageLog.Visibility = System.Windows.Visibility.Visible;

                mySelectedGatewayStatsLog.Visibility = System.Windows.Visibility.Visible;
                mySelectedStorageStatsLog.Visibility = System.Windows.Visibility.Visible;
            }
            // Both checksum fields are reset to 0 whichever layout ran. ForceRedraw instead sets
            // only the storage checksum to -1 and leaves the gateway one as it is.
            myGatewayConfigChecksum = 0;
            myStorageConfigChecksum = 0;
        }

        /// <summary>
        /// Requests a full update of the control, then enables or disables the whole tab control
        /// depending on whether the cluster license is valid. The node's ParentNode must be a
        /// ClusterNode, because the as cast gives null otherwise and License cannot be read.
        /// </summary>
        internal void ForceRedraw(ServerNode theServerNode)
        {
            var theClusterNode = theServerNode.ParentNode as ClusterNode;
            // The flag and the -1 checksum are set before InvokeUpdate, so they are already in
            // place when that call runs. InvokeUpdate runs even when the license turns out to be
            // invalid.
            myForceRedraw = true;
            myStorageConfigChecksum = -1;
            InvokeUpdate();

            // An invalid license disables the tab control and every tab inside it. A valid one
            // re-enables it, so a later call with a valid license undoes an earlier disable.
            if (!theClusterNode.License.IsValid)
            {
                myTabControl.IsEnabled = false;
                return;
            }
            else
            {
                myTabControl.IsEnabled = true;
            }
        }
    }
}
