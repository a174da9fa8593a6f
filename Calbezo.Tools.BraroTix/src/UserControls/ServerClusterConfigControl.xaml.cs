/*
 * Shows and refreshes a cluster's storage, gateway, network and alarm-log settings in Telerik
 * list, grid and tree views. InvokeUpdate is called repeatedly with a ClusterNode. Each section is
 * redrawn only when its tab is selected or a redraw is forced, and then only if the published
 * config version, the primary-nodes checksum or the network inputs differ from what is on screen.
 * Network reloads are driven by current/next pairs of cluster IP and node count, and an operation
 * flag keeps a reload from starting while another is running. The constructor binds the lists,
 * hooks drag-and-drop completion and attaches three context menus to the tree views.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Cluster from the most recent InvokeUpdate call.
        /// </summary>
        private ClusterNode myClusterNode = null;
        private RadContextMenu myNetworkNodesContextMenu = null;
        private RadContextMenu myNetworkNetworksContextMenu = null;
        private RadContextMenu myNetworkFilesystemsContextMenu = null;
        /// <summary>
        /// Set to Load only for the duration of the synchronous UpdateNetworkConfigFields call, so
        /// a nested InvokeUpdate takes the busy branch instead of starting a second load.
        /// </summary>
        private NetworkConfigOperationType myNetworkOperationInProgress = NetworkConfigOperationType.None;
        /// <summary>
        /// Set when the cluster IP or node count changes while a network operation runs, or by the
        /// cancel button; cleared just before a new load.
        /// </summary>
        private bool myCancelNetworkUpdate = false;
        /// <summary>
        /// Pending forced network redraw. It persists across InvokeUpdate calls until the network
        /// tab is actually loaded.
        /// </summary>
        private bool myForceRedrawNetwork = false;
        /// <summary>
        /// Current holds the node count last loaded into the network view; next holds the latest
        /// count seen. A difference means a reload is pending.
        /// </summary>
        private int myCurrentNodeCount = 0;
        private int myNextNodeCount = 0;
        private bool myPatchedClusterNetworks = false;
        internal List<ObjectStoreClusterNode> myAvailableObjectStoreClusterList = new List<ObjectStoreClusterNode>();
        /// <summary>
        /// Compared against PublishedConfig.ConfigVersion to detect newer storage config. Set to 0
        /// when the license has no storage part.
        /// </summary>
        private int myStorageConfigVersionDisplayed = 0;
        private int myGatewayConfigVersionDisplayed = 0;
        private bool myIsLoaded = false;
        private ObservableCollection<RadListBoxItem> myPrimaryNodesCol = new ObservableCollection<RadListBoxItem>();
        private ObservableCollection<RadListBoxItem> mySecondaryNodesCol = new ObservableCollection<RadListBoxItem>();
        private ObservableCollection<RadListBoxItem> myGatewayAntivirusServersCol = new ObservableCollection<RadListBoxItem>();
        private RadMenuItem[] myNetworkNodesMenuItems = new RadMenuItem[1];
        private RadMenuItem[] myNetworkNetworksMenuItems = new RadMenuItem[5];
        private RadMenuItem[] myNetworkFilesystemsMenuItems = new RadMenuItem[2];

        // used to trigger recalulation of a drop location
        private long myPrimaryNodesChecksum = -1;
        /// <summary>
        /// Starts at -1, before any value has been seen.
        /// </summary>
        private long mySecondaryNodesChecksum = -1;

        // used to trigger cluster node wide network update
        private long myCurrentClusterIP = -1;
        /// <summary>
        /// Example: on the first call next changes from -1 to the license IP L and current takes
        /// -1. Because -1 and L differ, a network load is pending until the network tab is shown.
        /// </summary>
        private long myNextClusterIP = -1;

        // contains current networking configuration per node
        private List<Tuple<ServerNode, GatewayNetworkConfig>> myServerNetworkConfigs = new List<Tuple<ServerNode, GatewayNetworkConfig>>();

        public ServerClusterConfigControl()
        {
            // Must run first, because the named XAML elements used below are created here.
            InitializeComponent();

            // AvailableClustersGridView
            myAvailableClustersGridView.ItemsSource = myAvailableObjectStoreClusterList;

            // NodeInterface context menus
            myPrimaryNodes.ItemsSource = myPrimaryNodesCol;
            // Items display in Tag order regardless of the order in which they are added to the
            // collection.
            myPrimaryNodes.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));
            mySecondaryNodes.ItemsSource = mySecondaryNodesCol;
            mySecondaryNodes.Items.SortDescriptions.Add(new SortDescription("Tag", ListSortDirection.Ascending));

            // drag 'n' drop support
            DragDropManager.SetAllowCapturedDrag(myPrimaryNodes, true);
            DragDropManager.SetAllowCapturedDrag(mySecondaryNodes, true);
            // Passing true runs OnNodesDrop even when another handler has already marked the drop
            // as handled.
            DragDropManager.AddDragDropCompletedHandler(myPrimaryNodes, OnNodesDrop, true);
            DragDropManager.AddDragDropCompletedHandler(mySecondaryNodes, OnNodesDrop, true);

            // Network Nodes context menu
            myNetworkNodesContextMenu = new RadContextMenu();
            myNetworkNodesContextMenu.IconColumnWidth = 40;

            myNetworkNodesMenuItems[0] = new RadMenuItem();
            myNetworkNodesMenuItems[0].Header = "Advanced Settings";
            myNetworkNodesMenuItems[0].Click += OnNetworkAdvancedSettings;
            myNetworkNodesMenuItems[0].Icon = Classes.Resources.GetImage20x20("black/Add.png");

            RadContextMenu.SetContextMenu(myServersTreeView, myNetworkNodesContextMenu);
            // A class handler fires for every RadTreeViewItem, so OnClickServersTreeView also
            // receives mouse-downs from items in trees other than myServersTreeView.
            EventManager.RegisterClassHandler(typeof(RadTreeViewItem), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnClickServersTreeView), false);

            // Network Networks context menu
            myNetworkNetworksContextMenu = new RadContextMenu();
            myNetworkNetworksContextMenu.IconColumnWidth = 40;

            myNetworkNetworksMenuItems[0] = new RadMenuItem();
            myNetworkNetworksMenuItems[0].Header = "Add Public Network";
            myNetworkNetworksMenuItems[0].Click += OnAddPublicNetwork;
            myNetworkNetworksMenuItems[0].Icon = Classes.Resources.GetImage20x20("black/Add.png");

            myNetworkNetworksMenuItems[1] = new RadMenuItem();
            myNetworkNetworksMenuItems[1].Header = "Remove Network";
            myNetworkNetworksMenuItems[1].Click += OnRemoveNetwork;
            myNetworkNetworksMenuItems[1].Icon = Classes.Resources.GetImage20x20("black/Delete.png");

            myNetworkNetworksMenuItems[2] = new RadMenuItem();
            myNetworkNetworksMenuItems[2].Header = "Add Antivirus Network";
            myNetworkNetworksMenuItems[2].Click += OnAddAntivirusNetwork;
            myNetworkNetworksMenuItems[2].Icon = Classes.Resources.GetImage20x20("black/Add.png");

            RadContextMenu.SetContextMenu(myNetworksTreeView, myNetworkNetworksContextMenu);
            EventManager.RegisterClassHandler(typeof(RadTreeViewItem), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnClickNetworksTreeView), false);

            // Network Filesystems context menu
            myNetworkFilesystemsContextMenu = new RadContextMenu();
            myNetworkFilesystemsContextMenu.IconColumnWidth = 40;

            myNetworkFilesystemsMenuItems[0] = new RadMenuItem();
            myNetworkFilesystemsMenuItems[0].Header = "Add public IPs";
            myNetworkFilesystemsMenuItems[0].Click += OnAddPublicIPs;
            myNetworkFilesystemsMenuItems[0].Icon = Classes.Resources.GetImage20x20("black/Add.png");

            myNetworkFilesystemsMenuItems[1] = new RadMenuItem();
            myNetworkFilesystemsMenuItems[1].Header = "Remove public IPs";
            myNetworkFilesystemsMenuItems[1].Click += OnRemovePublicIPs;
            myNetworkFilesystemsMenuItems[1].Icon = Classes.Resources.GetImage20x20("black/Delete.png");

            RadContextMenu.SetContextMenu(myFilesystemsTreeView, myNetworkFilesystemsContextMenu);
            EventManager.RegisterClassHandler(typeof(RadTreeViewItem), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnClickFilesystemsTreeView), false);

            // Network Interface IPs binding
            myGatewayAntivirusServers.ItemsSource = myGatewayAntivirusServersCol;
        }

        /// <summary>
        /// Redraws only the sections that are selected or forced and out of date, then records the
        /// displayed config versions. theConfigTabSelected gates the network load together with
        /// myNetworkConfigTab.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode, bool theConfigTabSelected, bool theForceRedraw)
        {
            try
            {
                myClusterNode = theClusterNode;

                myConfigHeader.Text = theClusterNode.Name;

                // Storage config
                if ((myStorageConfigTab.IsSelected | theForceRedraw) && theClusterNode.License.ContainsStorage)
                {
                    // Redraw when the published version is newer, the primary-nodes checksum
                    // differs, or the caller forces it.
                    if ((theClusterNode.ObjectStoreClusterNode.PublishedConfig.ConfigVersion > myStorageConfigVersionDisplayed ||
                        myPrimaryNodesChecksum != theClusterNode.ObjectStoreClusterNode.PublishedConfig.ChecksumPrimaryNodes) ||
                        theForceRedraw)
                    {
                        UpdateStorageConfigFields(theClusterNode);
                    }

                    if(theForceRedraw)
                    {
                        // Null arguments reuse the change handler to resync the syslog-dependent
                        // fields after a forced redraw.
                        OnSyslogModeChanged(null, null);
                    }
                }

                // Adding a cluster is allowed only while no cluster is assigned.
                myAddClusterButton.IsEnabled = myAssignedClustersGridView.Items.Count == 0;

                // Gateway config
                if ((myGatewayConfigTab.IsSelected | theForceRedraw) && theClusterNode.License.ContainsGateway)
                {
                    // Besides the field refresh, the storage cluster lists are rebuilt, because
                    // they depend on the same gateway config.
                    if ((theClusterNode.GatewayClusterNode.PublishedConfig.ConfigVersion > myGatewayConfigVersionDisplayed) | theForceRedraw)
                    {
                        UpdateGatewayConfigFields(theClusterNode);
                        UpdateStorageClusterLists();
                    }
                    myGatewayAntivirusTab.Visibility = theClusterNode.License.IsAntiVirus ? Visibility.Visible : Visibility.Collapsed;
                }

                // Network config
                bool previouslyForcedRedrawNetwork = myForceRedrawNetwork;
                if (theForceRedraw)
                {
                    myForceRedrawNetwork = true;
                }

                // update networking config at node wide configuration changes
                long theNextClusterIP = theClusterNode.License.ClusterIP;
                int theNextNodeCount = theClusterNode.ServerNodeList.Count;

                // Example: the IP changes from A to B, giving current A and next B. They stay
                // unequal, keeping a reload pending, until the load branch copies next into
                // current.
                if (myNextClusterIP != theNextClusterIP)
                {
                    myCurrentClusterIP = myNextClusterIP;
                    myNextClusterIP = theNextClusterIP;
                }

                if (myNextNodeCount != theNextNodeCount)
                {
                    myCurrentNodeCount = myNextNodeCount;
                    myNextNodeCount = theNextNodeCount;
                }

                if ((myCurrentClusterIP != myNextClusterIP) || (myCurrentNodeCount != myNextNodeCount) || myForceRedrawNetwork)
                {
                    if (theClusterNode.License.ContainsGateway)
                    {
                        // A load is already running, so no second one is started. The pending
                        // state stays in the current/next pairs or in the force flag.
                        if (myNetworkOperationInProgress != NetworkConfigOperationType.None)
                        {
                            // no retries or background updates while pollling/applying network config from server

                            if ((myCurrentClusterIP != myNextClusterIP) || (myCurrentNodeCount != myNextNodeCount))
                            {
                                // The inputs of the running load are outdated, so it is asked to
                                // stop.
                                myCancelNetworkUpdate = true;
                            }
                            else if (myNetworkOperationInProgress == NetworkConfigOperationType.Load)
                            {
                                // The running load already fetches fresh data, so the forced
                                // request is dropped.
                                myForceRedrawNetwork = false;
                            }

                            Trace.WriteLine("[ServerClusterConfigControl::InvokeUpdate] failed to enter UpdateNetworkConfigFields for cluster " + theClusterNode.Name +
                                "; cancelUpdate: " + myCancelNetworkUpdate.ToString() +
                                "; operationInProgress: " + myNetworkOperationInProgress);
                        }
                        else
                        {
                            // Clearing first keeps a stale configuration from staying visible, or
                            // being applied, while the new one is fetched.
                            if (!previouslyForcedRedrawNetwork && myForceRedrawNetwork)
                            {
                                // first clear UI to make sure we don't try to apply an outdated network config while passively polling the server's network config
                                Trace.WriteLine("[ServerClusterConfigControl::InvokeUpdate] ClearNetworkFields for cluster " + theClusterNode.Name);
                                ClearNetworkFields();
                            }

                            // mark as actively waiting for networking response from cluster, to prevent InvokeUpdate() triggering additional updates
                            if (theConfigTabSelected && myNetworkConfigTab.IsSelected)
                            {
                                // cluster node update
                                myCurrentClusterIP = myNextClusterIP;
                                myCurrentNodeCount = myNextNodeCount;
                                myCancelNetworkUpdate = false;
                                myForceRedrawNetwork = false;

                                myNetworkOperationInProgress = NetworkConfigOperationType.Load;

                                UpdateNetworkConfigFields(theClusterNode);

                                myNetworkOperationInProgress = NetworkConfigOperationType.None;
                            }
                        }
                    }
                }

                // Alarm log config - assumes storage and gateway are updated synchronously
                if (myAlarmTab.IsSelected | theForceRedraw)
                {
                    // Because of else-if, at most one alarm-log refresh happens per call, even
                    // when both storage and gateway are newer.
                    if ((theClusterNode.License.ContainsStorage && theClusterNode.ObjectStoreClusterNode.PublishedConfig.ConfigVersion > myStorageConfigVersionDisplayed) | theForceRedraw)
                    {
                        UpdateAlarmLogConfigFields(theClusterNode);
                    }
                    else if ((theClusterNode.License.ContainsGateway && theClusterNode.GatewayClusterNode.PublishedConfig.ConfigVersion > myGatewayConfigVersionDisplayed) | theForceRedraw)
                    {
                        UpdateAlarmLogConfigFields(theClusterNode);
                    }
                }

                // Update versions
                myStorageConfigVersionDisplayed = theClusterNode.License.ContainsStorage ? theClusterNode.ObjectStoreClusterNode.PublishedConfig.ConfigVersion : 0;
                myGatewayConfigVersionDisplayed = theClusterNode.License.ContainsGateway ? theClusterNode.GatewayClusterNode.PublishedConfig.ConfigVersion : 0;
            }
            catch (Exception ex)
            {
                // Any failure is only logged. The remaining steps, including the version
                // bookkeeping, are skipped for this call.
                Trace.WriteLine("[ServerClusterConfigControl::InvokeUpdate] " + ex);
            }
        }

        /// <summary>
        /// Shows the usable address range derived from the first public IP in the grid and the
        /// selected netmask. Any failure hides the label.
        /// </summary>
        private void RecalculateIpBoundaries()
        {
            Trace.WriteLine("[RecalculateIpBoundaries] ");
            try
            {
                RadComboBoxItem selectedNetmask = myFilesystemFsmaskComboBox.SelectedItem as RadComboBoxItem;
                IEnumerable<PublicIpViewModel> allIps = myFilesystemIPGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
                if (allIps == null)
                    return;

                // First throws on an empty list. The catch below then hides the range text.
                PublicIpViewModel firstIP = allIps.First();
                if (firstIP == null)
                    return;

                IPAddress ipAddress = firstIP.IpAddress;
                if (ipAddress != null && selectedNetmask != null)
                {
                    myIpRangeBoundaries.Visibility = Visibility.Visible;
                    // The combo item's Tag is cast to int and passed as the netmask argument, so
                    // every mask item must carry an int Tag.
                    myIpRangeBoundaries.Text = "(usable IP range: " + ClusterNetworkConfig.GetIpRangeBoundaries(ipAddress, (int)selectedNetmask.Tag) + ")";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::RecalculateIpBoundaries] " + ex);
                myIpRangeBoundaries.Visibility = Visibility.Collapsed;
                myIpRangeBoundaries.Text = "";
            }
        }

        private void OnRefreshNetworkConfig(Object theSender, RoutedEventArgs theE)
        {
            // Requests a forced network redraw and then shows the loading status.
            ForceRedrawNetwork();
            SetLoadNetworkConfigStatus(true);
        }

        private void OnCancelRefreshNetworkConfig(Object theSender, RoutedEventArgs theE)
        {
            // Only sets the flag. Nothing is stopped here, and InvokeUpdate clears the flag again
            // before the next load starts.
            myCancelNetworkUpdate = true;
        }
    }
}
