/*
 * Shows one cluster node, held in Tag, as a set of tabs and keeps the child panels in step with it
 * on the UI thread. UpdateCallback sends each refresh to the dispatcher. There, InvokeUpdate spots
 * a different node by its hash and reshapes the panels for the node's license role in
 * ClusterChanged. It then sets tab visibility in CheckTabs and the wizard state in
 * CheckShowWizard, and refreshes only the selected child panel unless a forced redraw is pending.
 * The force-redraw and force-wizard flags are shared state: ForceRedraw, the tab selection handler
 * and callbacks handed to child panels set them, and the next update pass consumes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Diagnostics;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;
using Microsoft.Win32;
using Telerik.Windows.Controls.ChartView;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for ServerClusterControl.xaml
	/// </summary>
	public partial class ServerClusterControl : UserControl
	{
		/// <summary>
		/// Host window. InvokeUpdate casts it to MainWindow to pass BuildSystemTree to the license
		/// panel, so it must be set to a MainWindow before a pass reaches the license tab.
		/// </summary>
		internal RadWindow MainWindow;
		internal List<ObjectStoreClusterNode> myAvailableObjectStoreClusterList = new List<ObjectStoreClusterNode>();

		/// <summary>
		/// Hash of the last node laid out by ClusterChanged. It starts at 0, and InvokeUpdate
		/// compares it with the current node's hash to decide whether the per-role layout must be
		/// redone.
		/// </summary>
		private long myClusterChecksum;
		/// <summary>
		/// Hash of the last NumFileSystem value seen by CheckShowWizard. When it changes, both the
		/// file-system panel and this control are forced to redraw.
		/// </summary>
		private long myFileSystemStateChecksum;
		/// <summary>
		/// One-shot request to refresh every child panel on the next InvokeUpdate pass.
		/// InvokeUpdate reads it and clears it, so each request covers exactly one pass. It is
		/// volatile because it is written outside the dispatcher callback as well as inside it.
		/// </summary>
		private volatile bool myForceRedraw;
		/// <summary>
		/// Set by ActivateFsWizard to make CheckShowWizard show and select the wizard even when
		/// file systems already exist. CheckShowWizard, HideFsWizard, ClusterChanged and a
		/// wizard-tab update pass clear it.
		/// </summary>
		private bool myForceFsWizardVisible;

        public ServerClusterControl()
		{
			this.InitializeComponent();
		}



		/// <summary>
		/// Entry point for refreshes that may come from another thread. Dispatcher.Invoke runs
		/// InvokeUpdate on the control's UI thread and blocks the caller until it finishes. Any
		/// exception that escapes, such as one thrown while the dispatcher is shutting down, is
		/// only written to the trace.
		/// </summary>
		internal void UpdateCallback()
		{
            try 
            {
                InvokeCallback doUpdate = new InvokeCallback(InvokeUpdate);
                Dispatcher.Invoke(DispatcherPriority.Normal, doUpdate);
            }
            catch (Exception e) 
            {
                Trace.WriteLine("[ServerClusterControl::UpdateCallback] " + e);
            }
		}


		/// <summary>
		/// Refreshes every child panel at once and then brings the wizard forward if needed.
		/// InvokeUpdate consumes the flag set here. The later CheckShowWizard call with
		/// theSelectTab true may select the wizard tab and may set the flag again for the next pass
		/// if the file-system count changed.
		/// </summary>
		internal void ForceRedraw(ClusterNode theClusterNode)
		{
			myForceRedraw = true;
			InvokeUpdate();
			CheckShowWizard(theClusterNode, true);

			// With an invalid license, every working tab is disabled and the license tab is
			// selected. This method never changes the enabled state of the maintenance and license
			// tabs.
			if (theClusterNode.License.IsValid == false)
			{
				myWizardTab.IsEnabled = false;
				myInformationTab.IsEnabled = false;
				myStatisticsTab.IsEnabled = false;
				myConfigTab.IsEnabled = false;
				myFileSysTab.IsEnabled = false;
				myLogTab.IsEnabled = false;
				myLicenseTab.IsSelected = true;
			}
			else
			{
				myWizardTab.IsEnabled = true;
				myInformationTab.IsEnabled = true;
				myStatisticsTab.IsEnabled = true;
				myConfigTab.IsEnabled = true;
				myFileSysTab.IsEnabled = true;
				myLogTab.IsEnabled = true;
			}
		}


        /// <summary>
        /// One refresh pass. It must run on the UI thread because it touches child controls
        /// directly. If Tag is not a ClusterNode, the first member access throws and the pass ends
        /// in the trace log.
        /// </summary>
        internal void InvokeUpdate()
		{
            try 
            {
                ClusterNode theClusterNode = this.Tag as ClusterNode;



                // A different hash means a different or changed node, so the per-role layout is
                // rebuilt once and the hash is remembered. Later passes with the same hash skip
                // the layout work.
                if (myClusterChecksum != theClusterNode.GetHashCode())
                {
                    ClusterChanged();
                    myClusterChecksum = theClusterNode.GetHashCode();
                }

                // These two run before the redraw flag is read because CheckShowWizard can set
                // that flag. Reading it first would delay the forced refresh by one pass.
                CheckTabs(theClusterNode);
                CheckShowWizard(theClusterNode);

                // Takes a snapshot of the flag and clears it straight away, so any request made
                // during this pass is kept for the next pass and not lost.
                bool doForceRedraw = myForceRedraw;
                myForceRedraw = false;

                // The wizard panel refreshes only while its tab is selected, never on a forced
                // redraw. It gets HideFsWizard and ActivateNetworkConfig as callbacks so it can
                // leave the wizard or jump to network setup. Refreshing it also drops any pending
                // force-wizard request.
                if (myWizardTab.IsSelected == true)
                {
                    myServerClusterWizardControl.InvokeUpdate(theClusterNode, HideFsWizard, ActivateNetworkConfig);
                    myForceFsWizardVisible = false;
                }

                if ((myInformationTab.IsSelected == true) || (doForceRedraw == true))
                {
                    myServerClusterInformationControl.InvokeUpdate(theClusterNode);
                }

                if ((myStatisticsTab.IsSelected == true) || (doForceRedraw == true))
                {
                    myServerClusterStatisticsControl.InvokeUpdate(theClusterNode);
                }

                // The file-system panel also needs a gateway node. Without GatewayClusterNode it
                // is skipped even on a forced redraw. The panel gets the ActivateFsWizard callback
                // and the redraw flag.
                if (((myFileSysTab.IsSelected == true) || (doForceRedraw == true)) && (theClusterNode.GatewayClusterNode != null))
                {
                    myServerClusterFileSystemControl.InvokeUpdate(theClusterNode, ActivateFsWizard, doForceRedraw);
                }

                if ((myLogTab.IsSelected == true) || (doForceRedraw == true))
                {
                    myServerClusterLogControl.InvokeUpdate(theClusterNode);
                }

                if ((myMaintenanceTab.IsSelected == true) || (doForceRedraw == true))
                {
                    myServerClusterMaintenanceControl.InvokeUpdate(theClusterNode);
                }

                if ((myLicenseTab.IsSelected == true) || (doForceRedraw == true))
                {
                    myServerClusterLicenseControl.InvokeUpdate(theClusterNode, (this.MainWindow as MainWindow).BuildSystemTree);
                }

                if ((myConfigTab.IsSelected == true) || (doForceRedraw == true))
                { 
                    // The config panel is told separately whether its tab is actually selected and
                    // whether this pass is forced, since a forced pass can refresh it while
                    // another tab is shown.
                    myServerClusterConfigControl.InvokeUpdate(theClusterNode, myConfigTab.IsSelected, doForceRedraw);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterControl::InvokeUpdate] " + e);
            }

            // Runs after the try block, so a full garbage collection follows every pass, including
            // one that failed.
            GC.Collect();
		}


		/// <summary>
		/// Rebuilds the layout of the child panels for the current node's license role: gateway
		/// only, storage only, or otherwise both. It also resets the file-system panel's selection
		/// and policies so nothing from the previous node carries over.
		/// </summary>
		private void ClusterChanged()
		{
			ClusterNode theClusterNode = this.Tag as ClusterNode;
			// Binds the maintenance grid straight to the node's server collection, so the grid
			// shows that live collection and not a copy taken here.
			myServerClusterMaintenanceControl.myGridViewMaintenance.ItemsSource = theClusterNode.ServerNodeList.Values;

			myServerClusterFileSystemControl.myPolicies.Clear();
			myServerClusterFileSystemControl.myCurrentFileSystemItem = null;

			myForceFsWizardVisible = false;

			// Hidden by default. Only the gateway branch shows it again, and CheckShowWizard
			// decides later whether it stays visible.
			myWizardTab.Visibility = Visibility.Hidden;
			if (theClusterNode.License.IsGateway == true)
			{
				myWizardTab.Visibility = Visibility.Visible;


                // With the COS license, the disk-usage panel and grid and the COS usage label are
                // shown in place of the plain disk-usage label. Without it, the opposite set is
                // shown.
                if (theClusterNode.License.IsCOS == true)
                {
                    myServerClusterInformationControl.myDiskUsageStackPanel.Visibility = Visibility.Visible;
                    myServerClusterInformationControl.myDiskUsageGrid.Visibility = Visibility.Visible;
                    myServerClusterInformationControl.myDiskUsageLabel.Visibility = Visibility.Collapsed;
                    myServerClusterInformationControl.myCosUsageLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    myServerClusterInformationControl.myDiskUsageStackPanel.Visibility = Visibility.Collapsed;
                    myServerClusterInformationControl.myDiskUsageGrid.Visibility = Visibility.Collapsed;
                    myServerClusterInformationControl.myDiskUsageLabel.Visibility = Visibility.Visible;
                    myServerClusterInformationControl.myCosUsageLabel.Visibility = Visibility.Collapsed;
                }

                myServerClusterInformationControl.myCacheUsageStackPanel.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myCacheUsageGrid.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myGatewayCountersL.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayCountersR.Visibility = Visibility.Visible;
                if (theClusterNode.License.IsCOS == true)
                {
                    myServerClusterInformationControl.myCosCountersL.Visibility = Visibility.Visible;
                    myServerClusterInformationControl.myCosCountersR.Visibility = Visibility.Visible;
                }
                else 
                {
                    myServerClusterInformationControl.myCosCountersL.Visibility = Visibility.Collapsed;
                    myServerClusterInformationControl.myCosCountersR.Visibility = Visibility.Collapsed;
                }

                // Visibility.Hidden still reserves layout space in WPF. So each chart hidden below
                // also gets its grid row set to 0 star with MinHeight 0, which gives its space to
                // the visible charts. Each visible chart gets 20 star and a 90 pixel minimum.
                myServerClusterInformationControl.myStorageCountersL.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myStorageCountersR.Visibility = Visibility.Hidden;

                myServerClusterInformationControl.myGatewayReadChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayReadChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayWriteChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayWriteChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayIopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayIopsChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayIopsChartRow.MinHeight = 90;


                myServerClusterInformationControl.myStorageIopsChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myStorageIopsChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myStorageIopsChartRow.MinHeight = 0;
                myServerClusterInformationControl.myStorageRopsChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myStorageRopsChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myStorageRopsChartRow.MinHeight = 0;

                // Every async-replication label, value and chart follows the IsAsyncRepl license
                // flag. Collapsed is used here so the hidden ones take no space.
                myServerClusterInformationControl.myAsyncReplOperationsLabel.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncReplOperations.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;

                myServerClusterInformationControl.myAsyncReplTransferBytesLabel.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncReplTransferBytes.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;

                myServerClusterInformationControl.myAsyncOpsChart.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncOpsChartRow.Height = theClusterNode.License.IsAsyncRepl == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncOpsChartRow.MinHeight = theClusterNode.License.IsAsyncRepl == true ? 90 : 0;
                myServerClusterInformationControl.myAsyncThroughputChart.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncThroughputChartRow.Height = theClusterNode.License.IsAsyncRepl == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncThroughputChartRow.MinHeight = theClusterNode.License.IsAsyncRepl == true ? 90 : 0;

                myServerClusterInformationControl.myCosReadChart.Visibility = theClusterNode.License.IsCOS == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myCosReadChartRow.Height = theClusterNode.License.IsCOS == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myCosReadChartRow.MinHeight = theClusterNode.License.IsCOS == true ? 90 : 0;
                myServerClusterInformationControl.myCosWriteChart.Visibility = theClusterNode.License.IsCOS == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myCosWriteChartRow.Height = theClusterNode.License.IsCOS == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myCosWriteChartRow.MinHeight = theClusterNode.License.IsCOS == true ? 90 : 0;

                myServerClusterInformationControl.myStorageDiskChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myStorageDiskChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myStorageDiskChartRow.MinHeight = 0;
                myServerClusterInformationControl.myReplicationGB.Visibility = Visibility.Hidden;

                myServerClusterStatisticsControl.myGatewayStatisticsTab.Visibility = Visibility.Visible;
                // Selecting the gateway statistics tab here matters because the storage statistics
                // tab is hidden in this role. Leaving it selected would show an invisible tab.
                myServerClusterStatisticsControl.myGatewayStatisticsTab.IsSelected = true;
                myServerClusterStatisticsControl.myStorageStatisticsTab.Visibility = Visibility.Hidden;

                myServerClusterConfigControl.myNetworkConfigTab.IsSelected = true;
                myServerClusterConfigControl.myNetworkInterfaceServerGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myGatewayConfigTab.Visibility = Visibility.Visible;
                myServerClusterConfigControl.myStorageConfigTab.Visibility = Visibility.Hidden;
                // The COS config tab and the storage cluster tab are mutually exclusive: IsCOS
                // shows the first and collapses the second.
                myServerClusterConfigControl.myCosTab.Visibility = theClusterNode.License.IsCOS == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterConfigControl.myStorageClusterTab.Visibility = theClusterNode.License.IsCOS == true ? Visibility.Collapsed : Visibility.Visible;

                myFileSysTab.Visibility = Visibility.Visible;

                myServerClusterLogControl.myGatewayItem.Visibility = Visibility.Visible;
                myServerClusterLogControl.myStorageItem.Visibility = Visibility.Hidden;
                myServerClusterLogControl.myStorageStatItem.Visibility = Visibility.Hidden;

            }
			else if (theClusterNode.License.IsStorage == true)
			{
				myWizardTab.Visibility = Visibility.Hidden;

                

                myServerClusterInformationControl.myDiskUsageStackPanel.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myDiskUsageGrid.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myCacheUsageStackPanel.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myCacheUsageGrid.Visibility = Visibility.Hidden;

                myServerClusterInformationControl.myGatewayCountersL.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myGatewayCountersR.Visibility = Visibility.Hidden;

                myServerClusterInformationControl.myStorageCountersL.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageCountersR.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myGatewayReadChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myGatewayReadChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayWriteChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myGatewayWriteChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayIopsChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myGatewayIopsChartRow.Height = new GridLength(0, GridUnitType.Star);

                myServerClusterInformationControl.myStorageIopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageIopsChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myStorageRopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageRopsChartRow.Height = new GridLength(20, GridUnitType.Star);

                myServerClusterInformationControl.myStorageDiskChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageDiskChartRow.Height = new GridLength(20, GridUnitType.Star);

                myServerClusterInformationControl.myAsyncReplOperationsLabel.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myAsyncReplOperations.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myAsyncReplTransferBytesLabel.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myAsyncReplTransferBytes.Visibility = Visibility.Hidden;

                myServerClusterInformationControl.myAsyncOpsChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myAsyncOpsChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncOpsChartRow.MinHeight = 0;
                myServerClusterInformationControl.myAsyncThroughputChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myAsyncThroughputChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncThroughputChartRow.MinHeight = 0;
                myServerClusterInformationControl.myReplicationGB.Visibility = Visibility.Visible;

                myServerClusterStatisticsControl.myGatewayStatisticsTab.Visibility = Visibility.Hidden;
                myServerClusterStatisticsControl.myStorageStatisticsTab.Visibility = Visibility.Visible;
                myServerClusterStatisticsControl.myStorageStatisticsTab.IsSelected = true;

                myServerClusterConfigControl.myNetworkConfigTab.IsSelected = true;
                myServerClusterConfigControl.myNetworkInterfaceServerGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myGatewayConfigTab.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myStorageConfigTab.Visibility = Visibility.Visible;

                myServerClusterConfigControl.myCosTab.Visibility = System.Windows.Visibility.Hidden;

                // The metro config tab appears only for metro nodes. When it is shown, the general
                // storage config tab is not preselected, which leaves the choice of sub-tab to the
                // tab control.
                myServerClusterConfigControl.myMetroConfigTab.Visibility = theClusterNode.IsMetro == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                myServerClusterConfigControl.myStorageGeneralConfigTab.IsSelected = theClusterNode.IsMetro == true ? false : true;

                // Storage-only nodes have no file systems here, so the file-system tab is hidden.
                myFileSysTab.Visibility = Visibility.Hidden;

                myServerClusterLogControl.myGatewayItem.Visibility = Visibility.Hidden;
                myServerClusterLogControl.myStorageItem.Visibility = Visibility.Visible;
			}
			else
			{
				// Combined role. If the tab selected for the previous node is no longer visible,
				// selection falls back to the information tab so the user is not left on a hidden
				// page.
				RadTabItem selectedTab = myMainTabcontrol.SelectedItem as RadTabItem;
				if (selectedTab != null)
				{
					if (selectedTab.Visibility != System.Windows.Visibility.Visible)
					{
						myInformationTab.IsSelected = true;
					}
				}

                myServerClusterInformationControl.myDiskUsageStackPanel.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myDiskUsageGrid.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myCacheUsageStackPanel.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myCacheUsageGrid.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myGatewayCountersL.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayCountersR.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myCosCountersL.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myCosCountersR.Visibility = Visibility.Hidden;

                // Both gateway and storage counters and charts are shown, and COS charts are
                // collapsed to zero height. Async-replication parts again follow IsAsyncRepl.
                myServerClusterInformationControl.myStorageCountersL.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageCountersR.Visibility = Visibility.Visible;

                myServerClusterInformationControl.myGatewayReadChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayReadChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayWriteChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayWriteChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myGatewayIopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myGatewayIopsChartRow.Height = new GridLength(20, GridUnitType.Star);

                myServerClusterInformationControl.myStorageIopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageIopsChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myStorageIopsChartRow.MinHeight = 90;
                myServerClusterInformationControl.myStorageRopsChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageRopsChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myStorageRopsChartRow.MinHeight = 90;

                myServerClusterInformationControl.myAsyncReplOperationsLabel.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncReplOperations.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;

                myServerClusterInformationControl.myAsyncReplTransferBytesLabel.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncReplTransferBytes.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;

                myServerClusterInformationControl.myAsyncOpsChart.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncOpsChartRow.Height = theClusterNode.License.IsAsyncRepl == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncOpsChartRow.MinHeight = theClusterNode.License.IsAsyncRepl == true ? 90 : 0;
                myServerClusterInformationControl.myAsyncThroughputChart.Visibility = theClusterNode.License.IsAsyncRepl == true ? Visibility.Visible : Visibility.Collapsed;
                myServerClusterInformationControl.myAsyncThroughputChartRow.Height = theClusterNode.License.IsAsyncRepl == true ? new GridLength(20, GridUnitType.Star) : new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myAsyncThroughputChartRow.MinHeight = theClusterNode.License.IsAsyncRepl == true ? 90 : 0;

                myServerClusterInformationControl.myCosReadChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myCosReadChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myCosReadChartRow.MinHeight = 0;
                myServerClusterInformationControl.myCosWriteChart.Visibility = Visibility.Hidden;
                myServerClusterInformationControl.myCosWriteChartRow.Height = new GridLength(0, GridUnitType.Star);
                myServerClusterInformationControl.myCosWriteChartRow.MinHeight = 0;

                myServerClusterInformationControl.myStorageDiskChart.Visibility = Visibility.Visible;
                myServerClusterInformationControl.myStorageDiskChartRow.Height = new GridLength(20, GridUnitType.Star);
                myServerClusterInformationControl.myStorageDiskChartRow.MinHeight = 90;
                myServerClusterInformationControl.myReplicationGB.Visibility = Visibility.Visible;

                // Both statistics tabs are visible, and the gateway tab is selected as the
                // starting page.
                myServerClusterStatisticsControl.myGatewayStatisticsTab.Visibility = Visibility.Visible;
                myServerClusterStatisticsControl.myGatewayStatisticsTab.IsSelected = true;
                myServerClusterStatisticsControl.myStorageStatisticsTab.Visibility = Visibility.Visible;

                myServerClusterConfigControl.myNetworkConfigTab.IsSelected = true;
                myServerClusterConfigControl.myNetworkInterfaceServerGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myGatewayConfigTab.Visibility = Visibility.Visible;
                myServerClusterConfigControl.myStorageConfigTab.Visibility = this.Visibility;

                myServerClusterConfigControl.myStorageClusterTab.Visibility = Visibility.Hidden;
                myServerClusterConfigControl.myCosTab.Visibility = Visibility.Hidden;
                // Both the gateway advanced tab and, when the node is not metro, the general
                // storage tab are selected, each inside its own nested tab group.
                myServerClusterConfigControl.myGatewayAdvancedTab.IsSelected = true;

                myServerClusterConfigControl.myMetroConfigTab.Visibility = theClusterNode.IsMetro == true ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                myServerClusterConfigControl.myStorageGeneralConfigTab.IsSelected = theClusterNode.IsMetro == true ? false : true;

                myFileSysTab.Visibility = Visibility.Visible;

                myServerClusterLogControl.myGatewayItem.Visibility = Visibility.Visible;
                myServerClusterLogControl.myStorageItem.Visibility = Visibility.Visible;
                myServerClusterLogControl.myStorageStatItem.Visibility = Visibility.Visible;
			}

            // Applies to every role: the support-log button and its separator are shown only with
            // the debug license flag.
            if (theClusterNode.License.IsDebug == true)
            {
                myServerClusterLogControl.myLoadSupportLogsButton.Visibility = Visibility.Visible;
                myServerClusterLogControl.myLoadSupportLogsSeparator.Visibility = Visibility.Visible;
            }
            else 
            { 
                myServerClusterLogControl.myLoadSupportLogsButton.Visibility = Visibility.Hidden;
                myServerClusterLogControl.myLoadSupportLogsSeparator.Visibility = Visibility.Hidden;
            }

			// Resets the snapshot hour picker to 0 so the value chosen for a previous node is not
			// reused.
			myServerClusterFileSystemControl.mySnapshotSelectedHoursPicker.SetTime(0);
		}


        /// <summary>
        /// Decides whether the file-system wizard tab is shown and selected, based on the node's
        /// file-system count. theSelectTab is true only when the caller wants the wizard brought to
        /// the front, as ForceRedraw and ActivateFsWizard do. It does nothing for licenses without
        /// a gateway or for a node with no servers.
        /// </summary>
        private void CheckShowWizard(ClusterNode theClusterNode, bool theSelectTab = false)
		{
			if (theClusterNode.License.ContainsGateway == false || theClusterNode.ServerNodeList.Count == 0)
			{
				return;
			}


			// A change in the file-system count's hash, for example going from 0 to 1 after the
			// wizard creates a file system, forces both this control and the file-system panel to
			// redraw on the next pass.
			long checksum = theClusterNode.NumFileSystem.GetHashCode();
			if (myFileSystemStateChecksum != checksum)
			{
				myFileSystemStateChecksum = checksum;
				myServerClusterFileSystemControl.ForceRedraw = true;
				myForceRedraw = true;
			}

            // No file systems: the wizard is (re)initialised and its values cleared only when it
            // is forced, not yet visible, or selection is requested. This stops every routine pass
            // from wiping what the user has typed. For example, a routine pass with the tab hidden
            // shows it but leaves it unselected, while ForceRedraw's call also selects it.
            if (theClusterNode.NumFileSystem == 0)
			{
                if( myForceFsWizardVisible == true || myWizardTab.Visibility != Visibility.Visible || theSelectTab == true)
                {
                    myForceFsWizardVisible = false;
                    
					myWizardTab.Visibility = Visibility.Visible;
					myWizardTab.IsSelected = theSelectTab;
				    myServerClusterWizardControl.InitTabs();
                    myServerClusterWizardControl.ClearWizardValues(theClusterNode);
                }
			}
			else if (theClusterNode.NumFileSystem == -1)
			{
				myForceFsWizardVisible = false;
				myWizardTab.Visibility = Visibility.Hidden;
				if (myMainTabcontrol.SelectedItem == null)
				{
					myInformationTab.IsSelected = true;
				}
			}
			else
			{
				// File systems exist but the wizard was requested, for example from the
				// file-system panel through ActivateFsWizard. It is shown, selected and reset, and
				// the method returns so the hiding logic below does not undo this.
				if (myForceFsWizardVisible == true)
				{
                    myForceFsWizardVisible = false;
                    
					myWizardTab.Visibility = Visibility.Visible;
					myWizardTab.IsSelected = true;
				    myServerClusterWizardControl.InitTabs();
                    myServerClusterWizardControl.ClearWizardValues(theClusterNode);
                    return;
				}


				// Otherwise the wizard stays visible only while the user is on it. As soon as
				// another tab is selected, the next call hides it. If nothing is selected, the
				// information tab is selected first.
				if (myWizardTab.IsSelected == false )
				{
					if (myMainTabcontrol.SelectedItem == null)
					{
						myInformationTab.IsSelected = true;
						myWizardTab.Visibility = Visibility.Hidden;
					}
					else
					{
						myWizardTab.Visibility = Visibility.Hidden;
					}
				}
			}
		}


		/// <summary>
		/// Sets which main tabs exist for the node. A node with servers gets every tab. A node
		/// without servers gets only the license tab, plus the log tab when ForceShowLog is set.
		/// </summary>
		private void CheckTabs(ClusterNode theClusterNode)
		{
			if (theClusterNode.ServerNodeList.Count > 0)
			{
				myInformationTab.Visibility = Visibility.Visible;
				myStatisticsTab.Visibility = Visibility.Visible;
				myConfigTab.Visibility = Visibility.Visible;
				myFileSysTab.Visibility = Visibility.Visible;
				// The file-system tab is visible but usable only with at least one file system and
				// a valid license. For example, a count of 0 or -1 leaves it disabled.
				myFileSysTab.IsEnabled = (theClusterNode.NumFileSystem > 0) && (theClusterNode.License.IsValid == true);
				myLogTab.Visibility = Visibility.Visible;
				myMaintenanceTab.Visibility = Visibility.Visible;
				myLicenseTab.Visibility = Visibility.Visible;

				// A count of -1 moves the selection off the file-system tab to the information
				// tab.
				if (theClusterNode.NumFileSystem == -1 && myFileSysTab.IsSelected == true)
				{
					myInformationTab.IsSelected = true;
				}
			}
			else
			{
				myWizardTab.Visibility = Visibility.Hidden;
				myInformationTab.Visibility = Visibility.Hidden;
				myStatisticsTab.Visibility = Visibility.Hidden;
				myConfigTab.Visibility = Visibility.Hidden;
				myFileSysTab.Visibility = Visibility.Hidden;
				// Collapsed, not Hidden, so the absent log tab takes no space in the tab strip.
				myLogTab.Visibility = theClusterNode.ForceShowLog == true ? Visibility.Visible : Visibility.Collapsed;
				myMaintenanceTab.Visibility = Visibility.Hidden;
				myLicenseTab.Visibility = Visibility.Visible;

				// Makes sure a visible tab is selected: the license tab, unless the user is
				// already on the log tab.
				if (myLogTab.IsSelected == false)
				{
					myLicenseTab.IsSelected = true;
				}
			}
		}


		/// <summary>
		/// Callback given to the file-system panel. It sets the force flag first because that is
		/// what sends CheckShowWizard down its show-and-select path when file systems already
		/// exist.
		/// </summary>
		private void ActivateFsWizard()
		{
			myForceFsWizardVisible = true;
			ClusterNode theClusterNode = this.Tag as ClusterNode;
			CheckShowWizard(theClusterNode, true);
		}


        /// <summary>
        /// Callback given to the wizard panel to leave the wizard. It requests a full redraw of
        /// this control and of the file-system panel, hides and deselects the wizard tab, and
        /// returns to the information tab.
        /// </summary>
        private void HideFsWizard()
        {
            myServerClusterFileSystemControl.ForceRedraw = true;
            myForceRedraw = true;
            myForceFsWizardVisible = false;

            myWizardTab.Visibility = Visibility.Hidden;
            myWizardTab.IsSelected = false;
            myInformationTab.IsSelected = true;
			
        }



		/// <summary>
		/// Callback given to the wizard panel to jump to network setup. It selects the config tab
		/// on its network page, under the networks sub-tab, with no network selected in the tree.
		/// </summary>
		private void ActivateNetworkConfig()
		{
			Trace.WriteLine("[ServerClusterControl::ActivateNetworkConfig]");

			myServerClusterConfigControl.myNetworkConfigTab.IsSelected = true;
			myServerClusterConfigControl.myNetworkConfigNetworksTab.IsSelected = true;
			myServerClusterConfigControl.myNetworksTreeView.SelectedItem = null;

			myConfigTab.IsSelected = true;

			// The create-public-network step is queued at Input priority, which is lower than
			// Loaded and Render, so it runs after the newly selected tabs have loaded and laid
			// out.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				myServerClusterConfigControl.ShowCreatePublicNetworkAfterLoadingDone();
			}));
		}


		/// <summary>
		/// Matches Comparison&lt;ServerNode&gt;, so it can be passed to List.Sort. It orders nodes
		/// by ServerName using string.CompareTo.
		/// </summary>
		internal static int CompareIP(ServerNode theNode1, ServerNode theNode2)
		{
			return theNode1.ServerName.CompareTo(theNode2.ServerName);
		}


		/// <summary>
		/// When the config tab is newly selected and its network page is not the one showing, the
		/// next pass is forced so the config panel refreshes fully. It then rechecks the wizard,
		/// which hides it once the user has moved to another tab.
		/// </summary>
		private void OnMainTabcontrol_SelectionChanged(object theSender, Telerik.Windows.Controls.RadSelectionChangedEventArgs theE)
		{
			IList addedItems = theE.AddedItems;
			if (addedItems != null && addedItems.Count > 0)
			{
				string name = (addedItems[0] as RadTabItem).Name;

                if (name == myConfigTab.Name && !myServerClusterConfigControl.myNetworkConfigTab.IsSelected)
                {
                    myForceRedraw = true;
                }
			}

            ClusterNode theClusterNode = this.Tag as ClusterNode;
            CheckShowWizard(theClusterNode);
		}

		#region InvokeCallback
        
        /// <summary>
        /// Parameterless delegate that UpdateCallback uses to pass InvokeUpdate to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void InvokeCallback();
        
        #endregion InvokeCallback
	}
}
