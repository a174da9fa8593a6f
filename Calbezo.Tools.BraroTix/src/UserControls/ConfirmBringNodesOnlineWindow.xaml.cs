/*
 * A confirmation window that brings the offline object-store and gateway nodes of the given
 * servers back online, then waits until they report Online. OnBringOnline collects the Offline
 * nodes into two selection lists and shows progress in the busy indicator. It then calls
 * BringStorageNodeOnline and BringGatewayOnline, each of which starts one job per node and polls
 * it to completion, and finally WaitToComeOnline. The myIsCancling flag, set by OnCancel or
 * OnClose, is the only way to leave the wait loop before every node reports Online.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;

    using Calbezo.Tools.BraroTix.Classes;
    using Calbezo.Tools.BraroTix.Properties;
    using TALDERIX.TALDERIXApp.ManagementAPI;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GridView;

    public partial class ConfirmBringNodesOnlineWindow : RadWindow
    {
        /// <summary>
        /// Items are cast to ServerNode in OnBringOnline, so any other item type throws there and
        /// is reported as a failure.
        /// </summary>
        private readonly ObservableCollection<object> myServerNodes;

        /// <summary>
        /// Filled by OnBringOnline with the gateway nodes that were Offline at click time; read by
        /// BringGatewayOnline and WaitToComeOnline.
        /// </summary>
        private readonly ObservableCollection<GatewayNode> mySelectedGatewayNodes =
            new ObservableCollection<GatewayNode>();

        /// <summary>
        /// Filled by OnBringOnline with the object-store nodes that were Offline at click time;
        /// read by BringStorageNodeOnline and WaitToComeOnline.
        /// </summary>
        private readonly ObservableCollection<ObjectStoreNode> mySelectedObjectStoreNodes =
            new ObservableCollection<ObjectStoreNode>();

        /// <summary>
        /// Volatile because WaitToComeOnline reads it on every pass while OnCancel or OnClose may
        /// set it.
        /// </summary>
        private volatile bool myIsCancling;

        private readonly ObjectStoreClusterNode myObjectStoreClusterNode;

        private readonly GatewayClusterNode myGatewayClusterNode;

        /// <summary>
        /// Supplies the license checked in WaitToComeOnline and the title of the cancel dialog.
        /// </summary>
        private readonly ClusterNode myClusterNode;

        internal ConfirmBringNodesOnlineWindow(
            ObservableCollection<object> theServerNodes,
            ObjectStoreClusterNode theObjectStoreClusterNode,
            GatewayClusterNode theGatewayClusterNode)
        {
            myServerNodes = theServerNodes;
            myObjectStoreClusterNode = theObjectStoreClusterNode;
            myGatewayClusterNode = theGatewayClusterNode;
            // The gateway cluster's parent takes precedence; at least one of the two cluster nodes
            // must be non-null, or dereferencing ParentNode throws.
            myClusterNode = theGatewayClusterNode != null
                           ? (ClusterNode)theGatewayClusterNode.ParentNode
                           : (ClusterNode)theObjectStoreClusterNode.ParentNode;
            InitializeComponent();

            // Shows how many servers were passed in, not how many of their nodes are offline.
            myNumberOfNodesTextBlock.Text = theServerNodes.Count.ToString();
            myBusyIndicator.Visibility = Visibility.Hidden;
            myOfflineImageStackPanel.Visibility = Visibility.Hidden;
            myOnlineImageStackPanel.Visibility = Visibility.Hidden;
        }

        private void OnBringOnline(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Only nodes whose state is exactly Offline are selected; Online nodes and nodes
                // in any other state are left alone.
                foreach (ServerNode lServerNode in myServerNodes)
                {
                    GatewayNode lGatewayNode = lServerNode.GatewayNode;
                    if (lGatewayNode != null)
                    {
                        if (lGatewayNode.Management.NodeState == NodeState.Offline)
                        {
                            mySelectedGatewayNodes.Add(lGatewayNode);
                        }
                    }

                    ObjectStoreNode lObjectStoreNode = lServerNode.ObjectStoreNode;
                    if (lObjectStoreNode != null)
                    {
                        if (lObjectStoreNode.Management.NodeState == NodeState.Offline)
                        {
                            mySelectedObjectStoreNodes.Add(lObjectStoreNode);
                        }
                    }
                }

                myBringOnlineButton.Visibility = Visibility.Hidden;
                myCloseButton.Visibility = Visibility.Visible;
                myOfflineImageStackPanel.Visibility = Visibility.Visible;
                myOnlineImageStackPanel.Visibility = Visibility.Hidden;
                
                // Storage successes are assigned to the total and gateway successes are added to
                // it, e.g. 2 storage plus 1 gateway gives 3.
                int lTotalCount = 0;
                myBusyIndicator.BusyContent = "Bringing nodes online...";
                myBusyIndicator.Visibility = Visibility.Visible;
                SleepNonBlocking();

                // Each group is processed only when its cluster node was passed in, even if the
                // servers have nodes of the other kind.
                if (myObjectStoreClusterNode != null)
                {
                    lTotalCount = BringStorageNodeOnline();
                }

                if (myGatewayClusterNode != null)
                {
                    lTotalCount += BringGatewayOnline();
                }

                myBusyIndicator.BusyContent = "Waiting for nodes to come online...";
                SleepNonBlocking();

                this.WaitToComeOnline();
                myBusyIndicator.Visibility = Visibility.Hidden;
                // Only a count of exactly one gives the singular text; zero successes still read
                // "Nodes are online".
                myProgressText.Text = lTotalCount == 1 ? "Node is online" : "Nodes are online";
            }
            catch (Exception lEx)
            {
                // Any exception from the steps above, such as a failed ServerNode cast, ends the
                // sequence here with its message.
                myProgressText.Text = "Operation failed. " + lEx.Message;
            }

            // Runs after both success and failure, so the window always ends with the Close button
            // shown.
            myOfflineImageStackPanel.Visibility = Visibility.Hidden;
            myOnlineImageStackPanel.Visibility = Visibility.Visible;
            myBusyIndicator.Visibility = Visibility.Hidden;
            myCancelButton.Visibility = Visibility.Hidden;
            myCloseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the number of object-store nodes whose online job finished with
        /// ManagementErrorCode.None. All jobs are started first and only then awaited one by one,
        /// so the nodes come up in parallel rather than in sequence.
        /// </summary>
        private int BringStorageNodeOnline()
        {
            int lTotalCount = 0;
            Dictionary<ObjectStoreNode, ulong> lJobIDs = new Dictionary<ObjectStoreNode, ulong>();
            foreach (var objectStoreNode in mySelectedObjectStoreNodes)
            {
                if (objectStoreNode == null)
                {
                    continue;
                }

                // Rechecked because the state may have changed since the node was selected.
                var nodeState = objectStoreNode.Management.NodeState;
                if (nodeState == NodeState.Online)
                {
                    continue;
                }

                ulong lJobID = 0;
                // The job is started on the cluster reached through the node's own parents, using
                // the parent server's name.
                ServerNode lServerNode = objectStoreNode.ParentNode as ServerNode;
                ClusterNode lClusterNode = lServerNode.ParentNode as ClusterNode;
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode lErrorCode = lClusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineBegin(lServerNode.ServerName, out lJobID);
                // Only Pending means a job was started; any other code, including None, is traced
                // and the node is neither awaited nor counted.
                if (lErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                {
                    lJobIDs.Add(objectStoreNode, lJobID);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Error while bringing node online: {0} error: {1}",
                            objectStoreNode.Name,
                            lErrorCode));
                }
            }

            foreach (KeyValuePair<ObjectStoreNode, ulong> lStorageNode in lJobIDs)
            {
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode lErrorCode;
                ObjectStoreNode lObjectStoreNode = lStorageNode.Key;
                // TakeNodeOnlineEnd is called repeatedly with the DiskTimeoutTime setting until it
                // returns something other than Pending; there is no overall limit on the number of
                // attempts.
                do
                {
                    Common.DoEvents();
                    ServerNode lServerNode = lObjectStoreNode.ParentNode as ServerNode;
                    ClusterNode lClusterNode = lServerNode.ParentNode as ClusterNode;
                    lErrorCode = lClusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineEnd(lStorageNode.Value, Settings.Default.DiskTimeoutTime);
                }
                while (lErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                // A non-Pending result other than None is traced and excluded from the count.
                if (lErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    Trace.WriteLine(
                        string.Format("Error while bringing node online: {0} error: {1}", lObjectStoreNode.Name, lErrorCode));
                }
                else
                {
                    lTotalCount++;
                    Common.DoEvents();
                }
            }

            return lTotalCount;
        }

        /// <summary>
        /// Works the same way as BringStorageNodeOnline but for gateway nodes, going through
        /// GatewayClusterNode; it also clears the progress text first and calls Common.DoEvents
        /// after each job is started.
        /// </summary>
        private int BringGatewayOnline()
        {
            int lTotalCount = 0;
            myProgressText.Text = string.Empty;
            Dictionary<GatewayNode, ulong> lGatewayJobIDs = new Dictionary<GatewayNode, ulong>();
            foreach (var gatewayNode in mySelectedGatewayNodes)
            {
                if (gatewayNode == null)
                {
                    continue;
                }

                TALDERIX.TALDERIXApp.ManagementAPI.NodeState nodeState = gatewayNode.Management.NodeState;
                if (nodeState == NodeState.Online)
                {
                    continue;
                }

                ulong lJobID = 0;
                ServerNode lServerNode = gatewayNode.ParentNode as ServerNode;
                ClusterNode lClusterNode = lServerNode.ParentNode as ClusterNode;
                // The gateway job is started through the gateway cluster found from the node's own
                // server parent, not through myGatewayClusterNode.
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode lErrorCode = lClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineBegin(lServerNode.ServerName, out lJobID);
                if (lErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                {
                    lGatewayJobIDs.Add(gatewayNode, lJobID);
                }
                else
                {
                    Trace.WriteLine(
                        string.Format(
                            "Error while bringing node online: {0} error: {1}",
                            gatewayNode.Name,
                            lErrorCode));
                }

                Common.DoEvents();
            }

            foreach (var lGatewayNode in lGatewayJobIDs)
            {
                GatewayNode lGateway = lGatewayNode.Key;
                ulong lJobID = lGatewayNode.Value;
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode lErrorCode;
                // Polls until the job stops returning Pending, using the same DiskTimeoutTime
                // setting as the storage jobs.
                do
                {
                    Common.DoEvents();
                    ServerNode lServerNode = lGateway.ParentNode as ServerNode;
                    ClusterNode lClusterNode = lServerNode.ParentNode as ClusterNode;
                    lErrorCode = lClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineEnd(lJobID, Settings.Default.DiskTimeoutTime);
                }
                while (lErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                if (lErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    Trace.WriteLine(
                        string.Format("Error while bringing node online: {0} error: {1}", lGateway.Name, lErrorCode));
                }
                else
                {
                    lTotalCount++;
                    Common.DoEvents();
                }
            }

            return lTotalCount;
        }

        /// <summary>
        /// Polls every 50 ms until each selected node that is checked is both responding and
        /// Online, or until myIsCancling is set. With empty selections the loop ends after a single
        /// pass.
        /// </summary>
        private void WaitToComeOnline()
        {
            bool lNodesAreOnline = false;
            do
            {
                // Assumed true on each pass and cleared by any node that is not yet ready, so one
                // lagging node keeps the loop running.
                lNodesAreOnline = true;
                // Storage nodes are waited on only when the cluster license contains storage;
                // otherwise they are not checked at all.
                if (myClusterNode.License.ContainsStorage)
                {
                    if (this.mySelectedObjectStoreNodes.Count > 0)
                    {
                        foreach (var objectStoreNode in mySelectedObjectStoreNodes)
                        {
                            if (objectStoreNode != null)
                            {
                                // A node that is not responding counts as not ready without its
                                // NodeState being read.
                                if (!objectStoreNode.Management.IsResponding)
                                {
                                    lNodesAreOnline = false;
                                }
                                else
                                {
                                    var nodeState = objectStoreNode.Management.NodeState;
                                    if (nodeState != NodeState.Online)
                                    {
                                        lNodesAreOnline = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Gateway nodes are likewise waited on only when the license contains a gateway.
                if (myClusterNode.License.ContainsGateway)
                {
                    if (this.mySelectedGatewayNodes.Count > 0)
                    {
                        foreach (var gatewayNode in mySelectedGatewayNodes)
                        {
                            if (gatewayNode != null)
                            {
                                if (!gatewayNode.Management.IsResponding)
                                {
                                    lNodesAreOnline = false;
                                }
                                else
                                {
                                    var nodeState = gatewayNode.Management.NodeState;
                                    if (nodeState != NodeState.Online)
                                    {
                                        lNodesAreOnline = false;
                                    }
                                }
                            }
                        }
                    }
                }

                Common.DoEvents();
                Thread.Sleep(50);
            }
            while (!myIsCancling && !lNodesAreOnline);
        }

        /// <summary>
        /// Pauses for about 250 ms in at most five 50 ms steps, calling Common.DoEvents after each;
        /// the time check ends the loop early if those calls make the steps run longer.
        /// </summary>
        private void SleepNonBlocking()
        {
            DateTime lEndTime = DateTime.Now.AddMilliseconds(250);
            for (int i = 0; i < 5 && lEndTime > DateTime.Now; ++i)
            {
                Thread.Sleep(50);
                Common.DoEvents();
            }
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            // The dialog is owned by this window and centred on it; the operation is abandoned
            // only if the user confirms.
            ConfirmWindow lConfirmWindow = new ConfirmWindow(
                myClusterNode.Name,
                "Cancel operation",
                "Some operations may still continue to exercise on the selected servers.\r\n\r\nAre you sure you want to continue?",
                "Yes",
                "No") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
            lConfirmWindow.ShowDialog();

            if (lConfirmWindow.IsConfirm)
            {
                // Setting the flag before closing makes a running WaitToComeOnline loop stop on
                // its next check.
                myIsCancling = true;
                this.Close();
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            // Sets the same flag as a confirmed cancel, so closing during the wait also ends the
            // polling loop.
            myIsCancling = true;
            this.Close();
        }
    }
}
