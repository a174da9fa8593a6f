/*
 * Drives the cluster maintenance panel. InvokeUpdate receives a ClusterNode, shows its name and
 * support-mode panels, and adds up hash codes of each node's power, version, state, uptime and
 * responsiveness values. It rebinds the node grid and recomputes the buttons only when that sum
 * changes. UpdateButtonState walks the grid's selected ServerNode rows, folds them into the
 * selection flags kept as fields, and turns those flags, the licence and the virtual IP setting
 * into each action button's enabled state and tooltip. The click handlers re-check the selection
 * themselves, then open info, confirm or progress windows owned by the main window, while reboot
 * and SSH access call the bootstrap management API directly. myClusterNode is assigned only in
 * InvokeUpdate, so it must have run before the handlers, which read it.
 */
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterMaintenanceControl : UserControl
    {
        #region Private members

        /// <summary>
        /// Cluster last passed to InvokeUpdate. The handlers use it for window headers, licence
        /// checks and support-mode flags, and UpdateButtonState uses it for the virtual IP setting
        /// and licence validity.
        /// </summary>
        ClusterNode myClusterNode = null;

        /// <summary>
        /// Stop flag tested by the reset wait loop in OnRebootNodes, which clears it before each
        /// run. Being volatile, each read in the loop fetches the current value instead of one held
        /// from an earlier pass.
        /// </summary>
        volatile bool myCancel = false;

        /// <summary>
        /// Hash sum from the last InvokeUpdate that rebound the grid. A new sum that differs
        /// triggers a rebind and a button recompute. OnAdvancedFeatures sets it to zero, so the
        /// next InvokeUpdate rebinds unless its own sum is also exactly zero.
        /// </summary>
        long myMaintenanceChecksum = 0;

        /// <summary>
        /// Selection flags, reset at the top of UpdateButtonState and then folded over the selected
        /// rows. The flags that start true are cleared by any selected node that fails them. The
        /// disk flags that start false are set as soon as one node passes. OnRemoveNodes also reads
        /// isAllNodesInClusterSelected and isAllResponding to choose its dialog context.
        /// </summary>
        bool isAllPowerOn = true;
        bool isAllResponding = true;
        bool isAllObjectStoreResponding = true;
        bool isAllGatewayResponding = true;
        bool isAllPowerOff = true;
        bool isAllOnline = true;
        bool isAllOffline = true;
        bool isAllPaused = true;
        bool isAllHasStorage = true;
        bool isAllHasCache = false;
        /// <summary>
        /// This is the field that UpdateButtonState sets. OnClearDisk declares a local of the same
        /// name, which hides this field inside that method.
        /// </summary>
        bool isDiskOperationActive = false;
        /// <summary>
        /// True when the gateway cluster's published config enables a virtual IP. Together with at
        /// least three primary nodes, it lets software update be enabled while the selection is not
        /// wholly offline.
        /// </summary>
        bool isVirtualIp = false;
        bool isAllStorageDisksRetired = false;
        bool isAllNodesInClusterSelected = false;
        bool isAllStorageDisksOnline = false;
        bool isAllCacheDisksOnline = false;
        bool isNodeOperationActive = false;
        /// <summary>
        /// Primary node count set by InvokeUpdate. A non-metro cluster counts all of its server
        /// nodes; a metro cluster counts only nodes with IsPrimary. UpdateButtonState compares it
        /// with 3.
        /// </summary>
        int myPrimaryNodesCount = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// InitializeComponent creates the controls declared in XAML, such as the grid, buttons,
        /// panels and check boxes, which the rest of the class reaches through their field names.
        /// </summary>
        public ServerClusterMaintenanceControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Update user control
        /// </summary>
        /// <param name="theClusterNode">ClusterNode.</param>
        internal void InvokeUpdate(ClusterNode theClusterNode)
        {
            // Any exception is written to Trace and swallowed. A failed refresh keeps the previous
            // checksum, grid and buttons, although myClusterNode and the header text may already
            // have been updated when the failure occurs.
            try
            {
                // Update this nodes field
                myClusterNode = theClusterNode;

                // Set cluster name
                myMaintenanceHeader.Text = theClusterNode.Name;

                // Update maintenance checksum
                long lMaintenanceChecksum = 0;

                // Set virtual ip states
                // If metro cluster, count from metro clusters
                myPrimaryNodesCount = theClusterNode.IsMetro ? 0 : theClusterNode.ServerNodeList.Values.Count;

                // Update primary nodes count and maintenance checksum
                foreach (ServerNode serverNode in theClusterNode.ServerNodeList.Values)
                {
                    // For a metro cluster the count started at zero, so it ends as the number of
                    // nodes with IsPrimary. For example, 5 nodes of which 2 are primary give 2. A
                    // non-metro cluster keeps the full node count from the line above.
                    if(theClusterNode.IsMetro && serverNode.IsPrimary)
                        myPrimaryNodesCount++;

                    // Each value's hash code is added into a long. Addition does not depend on
                    // order, so the sum does not change when the nodes are enumerated in a
                    // different order. A change in any listed value, such as power state, name or
                    // bootstrap version, usually moves the sum and causes a rebind.
                    lMaintenanceChecksum += serverNode.IsPowerOff.GetHashCode();
                    lMaintenanceChecksum += serverNode.Name.GetHashCode();
                    lMaintenanceChecksum += serverNode.BootstrapVersion.GetHashCode();
                    lMaintenanceChecksum += serverNode.IsDiskInitializing.GetHashCode();
                    // These cluster-wide values are added once per node. Turning on a support mode
                    // adds 1 for each node, since a true bool hashes to 1 and false to 0: with 4
                    // nodes the sum rises by 4. With no nodes they add nothing, so toggling them
                    // does not change a zero sum.
                    lMaintenanceChecksum += theClusterNode.IsLevel1SupportModeEnable.GetHashCode();
                    lMaintenanceChecksum += theClusterNode.IsLevel3SupportModeEnable.GetHashCode();
                    // The override check box feeds the sum so that ticking it leads to a rebind
                    // and an UpdateButtonState call, where support level 2 uses it. A null
                    // IsChecked hashes to 0.
                    lMaintenanceChecksum += myOverrideButtonsCheckBox.IsChecked.GetHashCode();
                    

                    // The object store and gateway fields are added only for the parts a node
                    // actually has. Uptime is among them, so any uptime change seen here also
                    // changes the sum.
                    if (serverNode.ObjectStoreNode != null)
                    {
                        lMaintenanceChecksum += serverNode.ObjectStoreNode.ConfigVer.GetHashCode();
                        lMaintenanceChecksum += serverNode.StorageVersion.GetHashCode();
                        lMaintenanceChecksum += serverNode.ObjectStoreNode.State.GetHashCode();
                        lMaintenanceChecksum += serverNode.ObjectStoreNode.UpTime.GetHashCode();
                        lMaintenanceChecksum += serverNode.ObjectStoreNode.Management.IsResponding.GetHashCode();
                    }
                    if (serverNode.GatewayNode != null)
                    {
                        lMaintenanceChecksum += serverNode.GatewayNode.ConfigVer.GetHashCode();
                        lMaintenanceChecksum += serverNode.GatewayVersion.GetHashCode();
                        lMaintenanceChecksum += serverNode.GatewayNode.State.GetHashCode();
                        lMaintenanceChecksum += serverNode.GatewayNode.UpTime.GetHashCode();
                        lMaintenanceChecksum += serverNode.GatewayNode.Management.IsResponding.GetHashCode();                        
                    }
                }
                
                // The support panels are synced on every call, outside the checksum test, so they
                // follow the cluster's support flags even when the grid is not rebound.
                myLevel1SupportStackPanel.Visibility = theClusterNode.IsLevel1SupportModeEnable
                                                           ? Visibility.Visible
                                                           : Visibility.Collapsed;
                myLevel2SupportStackPanel.Visibility = theClusterNode.IsLevel2SupportModeEnable
                                                           ? Visibility.Visible
                                                           : Visibility.Collapsed;
                myLevel3SupportStackPanel.Visibility = theClusterNode.IsLevel3SupportModeEnable
                                                           ? Visibility.Visible
                                                           : Visibility.Collapsed;
                // Cluster verification is offered only when the licence contains storage.
                myVerifyClusterButton.Visibility = theClusterNode.License.ContainsStorage ? Visibility.Visible : Visibility.Collapsed;

                // For an IsCOS licence, the retire button and its separator are collapsed whatever
                // enabled state UpdateButtonState later gives the button.
                myRetireSeparator.Visibility = theClusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;
                myRetireButton.Visibility = theClusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;

                // Check if maintenance data has changed
                if (lMaintenanceChecksum != myMaintenanceChecksum)
                {
                    // Refresh Maintenance Data Grid
                    if (myGridViewMaintenance.Columns["Metro"] != null)
                        myGridViewMaintenance.Columns["Metro"].IsVisible = myClusterNode.IsMetro;

                    // Rebind refreshes the Telerik grid from its items. The Metro column's
                    // visibility is set just before it so that it follows the cluster's IsMetro
                    // flag each time the data changes.
                    myGridViewMaintenance.Rebind();

                    // Reached only when the sum changed. Otherwise the buttons change only through
                    // selection changes, which call UpdateButtonState from the grid event.
                    UpdateButtonState();

                    // Update checksum
                    myMaintenanceChecksum = lMaintenanceChecksum;
                }
            }
            catch (Exception e)
            {
                // Errors go only to the trace output; the user sees nothing.
                Trace.WriteLine(e);
            }
        }

        #endregion

        #region Control events

        /// <summary>
        /// Firmware update button clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnFirmwareUpdate(object theSender, RoutedEventArgs theE)
        {
            // Only selected nodes with an object store part or a gateway part go into the list; a
            // row with neither is dropped. The file dialog still opens after this filter, even
            // when the filter leaves no node.
            if(myGridViewMaintenance.SelectedItems.Count > 0)
            {
                List<ServerNode> lServerNode = new List<ServerNode>();
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    if (serverNode.ObjectStoreNode != null)
                    {
                        lServerNode.Add(serverNode);
                    }
                    else if (serverNode.GatewayNode != null)
                    {
                        lServerNode.Add(serverNode);
                    }
                }

                // The dialog shows only .bin files, under a label built from the product name in
                // Common.
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".bin";
                openFileDialog.Filter = string.Format("{0} software|*.bin", Calbezo.Tools.BraroTix.Classes.Common.ProductName);
                
                if (openFileDialog.ShowDialog() == true)
                {
                    string sourceFilePath = openFileDialog.FileName;
                    // The chosen file path, the filtered nodes and the allow-old-firmware check
                    // box value go to the update window, which ShowDialog then blocks on until it
                    // closes.
                    UpdateFirmwareWindow lUpdateFirmwareWindow = new UpdateFirmwareWindow(sourceFilePath, lServerNode, myAllowOldFirmwareCheckBox.IsChecked.Value);

                    lUpdateFirmwareWindow.Header = myClusterNode.Name;
                    lUpdateFirmwareWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lUpdateFirmwareWindow.Owner = Application.Current.MainWindow;
                    lUpdateFirmwareWindow.ShowDialog();
                }
            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Update software", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Bring online button clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnBringOnline(object theSender, RoutedEventArgs theE)
        {
            // Both cluster parts are read before the selection check and handed to the confirm
            // window together with the items to bring online.
            ObjectStoreClusterNode lObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
            GatewayClusterNode lGatewayClusterNode = myClusterNode.GatewayClusterNode;

            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // Typed as Object so it can hold whole ServerNode rows as well as single gateway
                // or object store parts.
                ObservableCollection<Object> lStateChangeList = new ObservableCollection<Object>();

                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // A part the node does not have (storage-only or gateway-only licence) is skipped.
                    if((serverNode.GatewayNode != null && serverNode.GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline) || (serverNode.ObjectStoreNode != null && serverNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline))
                        lStateChangeList.Add(serverNode);
                    else if (myClusterNode.License.IsGateway && serverNode.GatewayNode != null && serverNode.GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        lStateChangeList.Add(serverNode.GatewayNode);
                    else if (myClusterNode.License.IsStorage && serverNode.ObjectStoreNode != null && serverNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        lStateChangeList.Add(serverNode.ObjectStoreNode);
                }

                // Check for any nodes to bring online
                if (lStateChangeList.Count == 0)
                {
                    // Reached when no selected node has a part in the Offline state. That happens,
                    // for example, when every selected part is Online, Paused or Starting.
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Bring nodes online", "All selected nodes are online!");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }

                // The confirm window receives the collected items and both cluster parts.
                // ShowDialog blocks until the user has decided.
                ConfirmBringNodesOnlineWindow lConfirmBringNodesOnlineWindow = new ConfirmBringNodesOnlineWindow(lStateChangeList, lObjectStoreClusterNode, lGatewayClusterNode);

                lConfirmBringNodesOnlineWindow.Header = myClusterNode.Name;
                lConfirmBringNodesOnlineWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lConfirmBringNodesOnlineWindow.Owner = Application.Current.MainWindow;
                lConfirmBringNodesOnlineWindow.ShowDialog();

            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Bring nodes online", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Take nodes offline.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnTakeOffline(object theSender, RoutedEventArgs theE)
        {
            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // A node qualifies when either part is Online or Paused. A node with a Paused
                // gateway and an Offline object store is included; a node whose parts are both
                // Starting or both Offline is not.
                List<ServerNode> lTakeNodesOfflineList = new List<ServerNode>();

                // Check which nodes should be updated
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // Check if any selected node is online
                    if ((serverNode.GatewayNode != null && (serverNode.GatewayNode.Management.NodeState == NodeState.Online || serverNode.GatewayNode.Management.NodeState == NodeState.Paused)) ||
                        (serverNode.ObjectStoreNode != null && (serverNode.ObjectStoreNode.Management.NodeState == NodeState.Online || serverNode.ObjectStoreNode.Management.NodeState == NodeState.Paused)))
                    {
                        lTakeNodesOfflineList.Add(serverNode);
                    }
                }

                // Check for any nodes to take offline
                if (lTakeNodesOfflineList.Count == 0)
                {
                    // Shown when no selected node has an Online or Paused part, even if some parts
                    // are still Starting or Stopping.
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Take nodes offline", "All selected nodes are offline!");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }

                // Only the qualifying nodes are passed, so the confirm window never receives a
                // fully offline row from this handler.
                ConfirmTakeNodesOfflineWindow lConfirmTakeNodesOfflineWindow = new ConfirmTakeNodesOfflineWindow(lTakeNodesOfflineList);

                lConfirmTakeNodesOfflineWindow.Header = myClusterNode.Name;
                lConfirmTakeNodesOfflineWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lConfirmTakeNodesOfflineWindow.Owner = Application.Current.MainWindow;
                lConfirmTakeNodesOfflineWindow.ShowDialog();
            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Take nodes offline", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Shutdown button clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnShutdown(object theSender, RoutedEventArgs theE)
        {
            // Check if any selected nodes
            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // A node is listed when either of its parts answers management calls. Nodes with
                // no responding part are left out without any message.
                List<ServerNode> shutdownList = new List<ServerNode>();

                // Check which nodes should be updated
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // Check if any selected node is online
                    if ((serverNode.GatewayNode != null && serverNode.GatewayNode.Management.IsResponding) ||
                        ( serverNode.ObjectStoreNode != null && serverNode.ObjectStoreNode.Management.IsResponding))
                    {
                        // A new ServerNode built from the row's public and private IP addresses is
                        // passed instead of the grid row itself.
                        shutdownList.Add(new ServerNode(serverNode.IPAddress, serverNode.PrivateIPAddress));
                    }
                }

                // When no selected node responds, the list is empty and the method returns without
                // showing any window.
                if (shutdownList.Count > 0)
                {
                    ConfirmShutdownWindow lConfirmShutdownWindow = new ConfirmShutdownWindow(myClusterNode, shutdownList, myClusterNode.Name);
                    lConfirmShutdownWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lConfirmShutdownWindow.Owner = Application.Current.MainWindow;
                    lConfirmShutdownWindow.ShowDialog();
                }
            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Shutdown nodes", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Clear disks clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnClearDisk(object theSender, RoutedEventArgs theE)
        {
            // Check if any selected nodes
            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // Check if any active directory integration
                try
                {
                    // Active Directory membership is checked before any per-node test. An
                    // exception from the lookup, including the one IsInActiveDirectory throws when
                    // domain management is unavailable, is shown as the message and ends the
                    // handler.
                    if(IsInActiveDirectory(myClusterNode))
                    {
                        InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk", "Leave 'Active Directory' before clearing disks!");
                        lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        lInfoWindow.Owner = Application.Current.MainWindow;
                        lInfoWindow.ShowDialog();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk", ex.Message);
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }
                
                // The local hides the field of the same name. Only this method's scan sets it, and
                // the button-state field is not touched.
                bool isDiskOperationActive = false;

                List<ServerNode> lClearDisksList = new List<ServerNode>();

                // Check Selected nodes
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // Nodes that do not respond skip every check below and never enter the list,
                    // so they can neither block the clear nor be cleared.
                    if (serverNode.IsResponding)
                    {
                        // Check if any selected node is not in Offline state or not in Responding state
                        if (serverNode.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        {
                            // One responding node in any state other than Offline aborts the whole
                            // operation before any window for clearing opens.
                            InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk", "All selected nodes must be offline!");
                            lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            lInfoWindow.Owner = Application.Current.MainWindow;
                            lInfoWindow.ShowDialog();
                            return;
                        }
                        // Check objectstore disk state first.
                        lock (serverNode.ObjectStoreNode.DiskNodeList)
                        {
                            // Lock is held on the disk list while it is filtered. Another thread
                            // that locks the same list cannot change it during the scan.
                            if (myClusterNode.License.ContainsStorage)
                            {
                                // Check Storage disks
                                if(serverNode.ObjectStoreNode.DiskNodeList.FindAll(diskNode => (diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online && 
                                    diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Offline && 
                                    diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Retired)).Count > 0)
                                {
                                    isDiskOperationActive = true;
                                    // This break leaves the whole foreach, not just the lock, so
                                    // the first node with a busy disk ends the scan. A busy
                                    // storage disk is one in any state other than Online, Offline
                                    // or Retired.
                                    break;
                                }
                            }
                        }
                        // Check gateway disk state.
                        lock (serverNode.GatewayNode.CacheNodeList)
                        {
                            // Same busy-disk scan on the gateway's cache disks, done when the
                            // licence contains a gateway. The node reaches the list only after
                            // both scans pass.
                            if (myClusterNode.License.ContainsGateway)
                            {
                                // Check Cache disks
                                if(serverNode.GatewayNode.CacheNodeList.FindAll(diskNode => (diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online && 
                                    diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Offline)).Count > 0)
                                {
                                    // A busy cache disk is one in any state other than Online or
                                    // Offline.
                                    isDiskOperationActive = true;
                                    break;
                                }
                            }
                        }
                        lClearDisksList.Add(serverNode);
                    }
                }

                // Checked before the empty-list case, so a busy disk gives the disk message even
                // if it stopped the scan at the first node.
                if(isDiskOperationActive)
                {
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk", "There's currently ongoing disk operation!\nPlease wait until it is completed and try again.");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }

                // Empty when every selected node was non-responding, because only responding
                // Offline nodes with idle disks are added.
                if (lClearDisksList.Count == 0)
                {
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk",  "No disk(s) to clear.");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }
                else
                {
                    // Opened with Show rather than ShowDialog, so this handler returns while the
                    // clear window stays open.
                    ConfirmClearDiskWindow lConfirmClearDiskWindow = new ConfirmClearDiskWindow(lClearDisksList, myClusterNode);
                    lConfirmClearDiskWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lConfirmClearDiskWindow.Owner = Application.Current.MainWindow;
                    lConfirmClearDiskWindow.Show();
                }
            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Clear disk", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Returns true if any gateway domain carries the JoinedActiveDirectory flag. A licence
        /// without a gateway always gives false. A null domain management object throws. A
        /// GetDomains call that does not return None also gives false, as does a cluster whose
        /// domains all lack the flag.
        /// </summary>
        bool IsInActiveDirectory(ClusterNode theClusterNode)
        {
            if(theClusterNode.License.ContainsGateway)
            {
                var domainManagement = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();

                if (domainManagement == null)
                    throw new Exception("Cannot get domain management.");
                
                List<GatewayDomain> gatewayDomains = new List<GatewayDomain>();
                uint totalCount = 0;

                // Only when GetDomains reports None are the listed domains inspected. Each one is
                // fetched again with GetDomain to read its metadata flags.
                if (domainManagement.GetDomains(1, gatewayDomains, out totalCount) == ManagementErrorCode.None)
                {
                    foreach (var gatewayDomain in gatewayDomains)
                    {
                        GatewayDomainMetadata m = new GatewayDomainMetadata();
                        GatewayDomain d = new GatewayDomain();
                        domainManagement.GetDomain(gatewayDomain.DomainId, out d, out m);

                        // Masking with the flag and comparing tests that single bit, whatever
                        // other flags the domain also carries.
                        if ((m.Flags & GatewayDomainFlags.JoinedActiveDirectory) == GatewayDomainFlags.JoinedActiveDirectory)
                            return true;
                    }
                }   
            }

            return false;
        }

        /// <summary>
        /// Reboot clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnRebootNodes(object theSender, RoutedEventArgs theE)
        {
            // Reset cancel flag
            myCancel = false;

            // An empty selection shows a message and returns before the confirm window, so no
            // reset is attempted.
            if (myGridViewMaintenance.SelectedItems.Count == 0)
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Reboot", "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
                return;
            }
            // Show confirm window
            ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name, "Reboot", "This operation will gracefully reboot the physical node(s)!\r\nAre you sure you want to continue?");
            lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            lConfirmWindow.Owner = Application.Current.MainWindow;
            lConfirmWindow.ShowDialog();
            if (lConfirmWindow.IsConfirm)
            {
                // Maps each pending reset handle to the global server node, so that a later
                // failure can be reported by NodeName.
                Dictionary<ulong, ServerNode> resetList = new Dictionary<ulong, ServerNode>();

                // Begin reset of the selected nodes
                List<string> errorList = new List<string>();
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // The global server node supplies the name used in error reports. A node
                    // missing from the global list is skipped; the rest still reboot.
                    ServerNode bootstrapServerNode = StatusMonitor.FindGlobalServerNode(serverNode.IPAddress);
                    if(bootstrapServerNode == null)
                    {
                        Trace.WriteLine("Server node not found: " + serverNode.Name);
                        continue;
                    }

                    ulong resetHandle = 0;
                    // Only a Pending result means the reset started and returned a handle to wait
                    // on. Any other code, None included, is recorded as an error straight away and
                    // is not waited for.
                    if (StatusMonitor.BootstrapManagement.ResetNodeBegin(serverNode.ServerName, BootstrapResetType.HardReset, out resetHandle) == ManagementErrorCode.Pending)
                        resetList.Add(resetHandle, bootstrapServerNode);
                    else
                        errorList.Add(bootstrapServerNode.NodeName);
                }

                // Wait for reset to finish
                try
                {
                    // Handles are waited on one after another. A slow node therefore delays the
                    // checks of the nodes after it.
                    foreach (var pair in resetList)
                    {
                        ServerNode serverNode = pair.Value;

                        ManagementErrorCode managementErrorCode;
                        int retries = 0;

                        // Each pass pumps UI messages through Common.DoEvents, then calls
                        // ResetNodeEnd with DiskTimeoutTime from settings. The retry test sits
                        // after the call and before the increment, so ResetNodeEnd runs at most 52
                        // times, once for each retries value from 0 to 51. The loop also ends on a
                        // non-Pending result or when myCancel is set.
                        do
                        {
                            Common.DoEvents();
                            managementErrorCode = StatusMonitor.BootstrapManagement.ResetNodeEnd(pair.Key, Settings.Default.DiskTimeoutTime);

                            if(retries > 50)
                            {
                                break;
                            }

                            retries++;
                        }
                        while (managementErrorCode == ManagementErrorCode.Pending && myCancel == false);

                        // A handle still Pending after the retry limit or a cancel counts as
                        // success. Only codes other than None and Pending add the node's name to
                        // the error list.
                        switch (managementErrorCode)
                        {
                            case ManagementErrorCode.None:
                            case ManagementErrorCode.Pending:
                                // OK
                                break;

                            default:
                                errorList.Add(serverNode.NodeName);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception ends the waits for the remaining handles. Errors collected
                    // before it are still reported below.
                    Trace.WriteLine(e);
                }
                

                if (errorList.Count > 0)
                {
                    string nodes = string.Empty;
                    // Each failed node name is appended with a trailing newline, so the warning
                    // lists one node per line.
                    errorList.ForEach(str => nodes += (str + "\n"));
                    WarningWindow lWarningWindow = new WarningWindow("Warning", "Reboot node(s)", string.Format("Error rebooting node(s) {0}", nodes));
                    lWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lWarningWindow.Owner = Application.Current.MainWindow;
                    lWarningWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// File upload clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnUpload(object theSender, RoutedEventArgs theE)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                if (openFileDialog.ShowDialog() == true)
                {
                    // The window gets the cluster through Tag and a fresh GUID string as the
                    // destination file ID, so each upload uses a new ID.
                    UploadFileWindow lUploadFileWindow = new UploadFileWindow();
                    lUploadFileWindow.Tag = myClusterNode;

                    lUploadFileWindow.Header = myClusterNode.Name;
                    lUploadFileWindow.SourceFilePath = openFileDialog.FileName;
                    lUploadFileWindow.DestinationFileID = Guid.NewGuid().ToString();
                    lUploadFileWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lUploadFileWindow.Owner = Application.Current.MainWindow;
                    lUploadFileWindow.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// File download clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnDownload(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // The cluster is passed both to the constructor and through Tag.
                DownloadFileWindow lDownloadFileWindow = new DownloadFileWindow(myClusterNode);
                lDownloadFileWindow.Tag = myClusterNode;

                lDownloadFileWindow.Header = myClusterNode.Name;
                lDownloadFileWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lDownloadFileWindow.Owner = Application.Current.MainWindow;
                lDownloadFileWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// File delete clicked event
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnDelete(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Unlike the download window, the delete window finds its cluster only through
                // Tag.
                DeleteFileWindow lDeleteFileWindow = new DeleteFileWindow();
                lDeleteFileWindow.Tag = myClusterNode;

                lDeleteFileWindow.Header = myClusterNode.Name;
                lDeleteFileWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lDeleteFileWindow.Owner = Application.Current.MainWindow;
                lDeleteFileWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Object info button clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnInfo(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Opened modally with the current cluster. Any exception while building or showing
                // it goes only to the trace output.
                ObjectInfoWindow lObjectInfoWindow = new ObjectInfoWindow(myClusterNode);

                lObjectInfoWindow.Header = myClusterNode.Name;
                lObjectInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lObjectInfoWindow.Owner = Application.Current.MainWindow;
                lObjectInfoWindow.ShowDialog();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Verify cluster button clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnVerifyCluster(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Verification needs at least one node whose NodeState is Online. With none, a
                // message is shown and the window does not open.
                if (myClusterNode.ServerNodeList.Values.Count(node => node.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online) == 0)
                {
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Verify cluster", "No nodes online!");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                    return;
                }

                // Without a debug licence the in-flight notice is shown first, and verification
                // still proceeds once it is closed.
                if (!myClusterNode.License.IsDebug)
                {
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Verify cluster", "Files inflight will show incorrect status.");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                }

                VerifyClusterWindow lVerifyClusterWindow = new VerifyClusterWindow(myClusterNode);
                lVerifyClusterWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lVerifyClusterWindow.Owner = Application.Current.MainWindow;
                // Opened modeless with Show, so the panel stays usable while verification runs.
                lVerifyClusterWindow.Show();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// SSH access button clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnSshAccess(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // When not all nodes are powered on, the user must confirm before going on.
                // Declining returns before the support check.
                if (!myClusterNode.IsAllNodesPowerOn)
                {
                    ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name, "SSH access", "Not all nodes are responding in the cluster.\r\n\r\nAre you sure you want to continue?");
                    lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lConfirmWindow.Owner = Application.Current.MainWindow;
                    lConfirmWindow.ShowDialog();

                    // Check if we should continue
                    if (!lConfirmWindow.IsConfirm) return;
                }

                // Unsupported SSH control on any node ends the handler with a warning before the
                // enable or disable prompt.
                if (!myClusterNode.IsAllSshSupported)
                {
                    WarningWindow warningWindow = new WarningWindow(myClusterNode.Name, "SSH access", "Set SSH access is not supported");
                    warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    warningWindow.Owner = Application.Current.MainWindow;
                    warningWindow.ShowDialog();
                    return;
                }


                // The window offers Enable and Disable buttons. IsYes means enable and IsNo means
                // disable. With neither set, nothing is changed.
                ConfirmWindow confirm = new ConfirmWindow(myClusterNode.Name, "SSH access", "This will enable/disable SSH access persistently on all nodes in the cluster until manually changed again.", "Enable", "Disable");
                confirm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                confirm.Owner = Application.Current.MainWindow;
                confirm.ShowDialog();

                if (confirm.IsYes || confirm.IsNo)
                {
                    // Set busy cursor
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Powered-off nodes are skipped. The first node that reports an error stops
                    // the loop with a warning, so nodes handled before it keep the new setting and
                    // later nodes are not touched.
                    foreach (var serverNode in myClusterNode.ServerNodeList.Values)
                    {
                        // No exception, node is online
                        if (!serverNode.IsPowerOff)
                        {
                            // IsYes is passed as the desired console status: true enables SSH and
                            // false disables it.
                            var lError = StatusMonitor.BootstrapManagement.SetConsoleStatus(serverNode.ServerName, confirm.IsYes);
                            if (lError.Code != ManagementErrorCode.None)
                            {
                                WarningWindow warningWindow = new WarningWindow(myClusterNode.Name, "SSH access", string.Format("Set SSH access failed: {0} on node: {1} ", lError.Message, serverNode.Address));
                                warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                warningWindow.Owner = Application.Current.MainWindow;
                                warningWindow.ShowDialog();
                                // The return runs the finally block, which clears the busy cursor.
                                return;
                            }
                            Trace.WriteLine("[ServerClusterMaintenance::OnSshAccess] - " + string.Format("Set SSH access to {0} on node: {1} ", confirm.IsYes, serverNode.Address));
                        }
                    }

                    // Remove busy cursor
                    Mouse.OverrideCursor = null;
                    InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "SSH access", "SSH access changed OK");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
            finally
            {
                // Remove busy cursor
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Retire clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnRetireNodes(object theSender, RoutedEventArgs theE)
        {
            // Retire works through the object store cluster. Without it, nothing is shown whether
            // or not nodes are selected.
            ObjectStoreClusterNode lObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // Prepare for retiring
                List<ServerNode> lRetireNodesList = new List<ServerNode>();

                // Add all selected nodes
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // Every selected row is passed with no per-node filter. On this side, the only
                    // gate is the retire button's enabled state.
                    lRetireNodesList.Add(serverNode);
                }

                    if (lObjectStoreClusterNode != null)
                    {
                        ConfirmRetireNodesWindow lConfirmRetireNodesWindow = new ConfirmRetireNodesWindow(lRetireNodesList);

                        lConfirmRetireNodesWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        lConfirmRetireNodesWindow.Header = myClusterNode.Name;
                        lConfirmRetireNodesWindow.Owner = Application.Current.MainWindow;
                        lConfirmRetireNodesWindow.ShowDialog();
                    }
            }
            else
            {
                if (lObjectStoreClusterNode != null)
                {
                    InfoWindow lInfoWindow = new InfoWindow(lObjectStoreClusterNode.Name, "Retire nodes", "No nodes selected!");
                    lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    lInfoWindow.Owner = Application.Current.MainWindow;
                    lInfoWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Remove clicked event.
        /// </summary>
        /// <param name="theSender"></param>
        /// <param name="theE"></param>
        void OnRemoveNodes(object theSender, RoutedEventArgs theE)
        {
            // Validation pass: it checks only nodes whose present parts all respond, and one such
            // node with a present part that is not Offline aborts. A node with no parts counts as
            // both responding and offline. A non-responding node is not checked and can still be
            // removed.
            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // Check Selected nodes
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    // Check only nodes that are responding
                    if ((serverNode.GatewayNode == null || serverNode.GatewayNode.Management.IsResponding) &&
                        (serverNode.ObjectStoreNode == null || serverNode.ObjectStoreNode.Management.IsResponding))
                    {
                        // Check if any selected node is not in Offline state
                        if (((serverNode.GatewayNode == null || serverNode.GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline) &&
                            (serverNode.ObjectStoreNode == null || serverNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)) == false)
                        {
                            // The title uses the failing node's name rather than the cluster's.
                            InfoWindow lInfoWindow = new InfoWindow(serverNode.Name, "Remove node(s)", "All selected nodes must be offline!");
                            lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            lInfoWindow.Owner = Application.Current.MainWindow;
                            lInfoWindow.ShowDialog();
                            return;
                        }
                    }
                }

                // All selected rows are passed, including the non-responding ones that the
                // validation skipped.
                List<ServerNode> removeGatewayNode = new List<ServerNode>();
                foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
                {
                    removeGatewayNode.Add(serverNode);
                }

                // The context comes from flags left by the last UpdateButtonState. All nodes
                // selected takes priority over not all responding, and otherwise the context stays
                // None.
                ConfirmRemoveNodeWindow.RemoveContext removeContext = ConfirmRemoveNodeWindow.RemoveContext.None;
                if (isAllNodesInClusterSelected)   // If all cluster nodes are selected - change dialog
                    removeContext = ConfirmRemoveNodeWindow.RemoveContext.IsAllNodesSelected;
                else if (!isAllResponding)
                    removeContext = ConfirmRemoveNodeWindow.RemoveContext.IsAllNodesNotResponding;

                // Show confirm window
                new ConfirmRemoveNodeWindow(myClusterNode, removeGatewayNode, removeContext)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();
            }
            else
            {
                InfoWindow lInfoWindow = new InfoWindow(myClusterNode.Name, "Remove nodes",  "No nodes selected!");
                lInfoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                lInfoWindow.Owner = Application.Current.MainWindow;
                lInfoWindow.ShowDialog();
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Event that fires when the autogenerating of the columns for the grid is finished, used to hide some columns.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">Event arguments.</param>
        void OnMaintenanceGridViewAutoGeneratingColumn(object theSender, GridViewAutoGeneratingColumnEventArgs theE)
        {
            // The header is compared as a string. The Cluster column is always hidden, and the
            // Metro column is hidden for non-metro clusters when columns are generated.
            // InvokeUpdate later syncs Metro's visibility on each data change.
            if ((string)theE.Column.Header == "Cluster")
                theE.Column.IsVisible = false;

            if ((string)theE.Column.Header == "Metro" && !myClusterNode.IsMetro)
                theE.Column.IsVisible = false;
        }

        /// <summary>
        /// Event that fires when the selection changes, that is when one or more items are selected or unselected
        /// </summary>
        /// <param name="theSender">Not used.</param>
        /// <param name="theEventArgs">Event arguments.</param>
        void OnGridViewMaintenance_SelectionChanged(object theSender, SelectionChangeEventArgs theEventArgs)
        {
            // Every selection change recomputes the flags and buttons from the rows now selected.
            UpdateButtonState();
        }

        /// <summary>
        /// Recomputes the selection flags and then every action button. InvokeUpdate calls it when
        /// its sum changes, and the grid calls it when the selection changes.
        /// </summary>
        void UpdateButtonState()
        {
            // Reset state checks
            isAllPowerOn = true;
            isAllPowerOff = true;
            isAllResponding = true;    // true if both objectstore and gateway nodes are responding
            isAllObjectStoreResponding = true;
            isAllGatewayResponding = true;
            isAllOnline = true;
            isAllOffline = true;
            isAllPaused = true;
            isAllHasStorage = true;
            isAllHasCache = false;
            isDiskOperationActive = false;
            // Read once per call from the gateway cluster's published config; false when the
            // cluster has no gateway part.
            isVirtualIp = myClusterNode.GatewayClusterNode != null && myClusterNode.GatewayClusterNode.PublishedConfig.VirtualIpEnable;
            isAllStorageDisksRetired = false;
            isAllNodesInClusterSelected = false;
            isAllStorageDisksOnline = false;
            isAllCacheDisksOnline = false;
            isNodeOperationActive = false;

            // Find the selected items
            foreach (ServerNode serverNode in myGridViewMaintenance.SelectedItems)
            {
                // The licence is read from each row's parent cluster, reached by an as cast. A
                // missing part counts as Offline for the combined-licence checks below.
                ClusterNode lParentNode = serverNode.ParentNode as ClusterNode;
                TALDERIX.TALDERIXApp.ManagementAPI.NodeState lObjectStoreNodeState = serverNode.ObjectStoreNode != null ? serverNode.ObjectStoreNode.Management.NodeState : TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline;
                TALDERIX.TALDERIXApp.ManagementAPI.NodeState lGatewayNodeState = serverNode.GatewayNode != null ? serverNode.GatewayNode.Management.NodeState : TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline;

                // A mixed selection clears both power flags, so that isAllPowerOn and
                // isAllPowerOff are each true only when every selected node agrees.
                if (serverNode.IsPowerOff)
                    isAllPowerOn = false;
                if (!serverNode.IsPowerOff)
                    isAllPowerOff = false;

                // Any selected node whose disks are initializing blocks the disk-sensitive
                // buttons.
                if (serverNode.IsDiskInitializing)
                    isDiskOperationActive = true;

                // Check storage for all nodes.
                if (!lParentNode.License.ContainsStorage)
                    isAllHasStorage = false;

                // Check objectstore is responding for all nodes.
                if (lParentNode.License.ContainsStorage && !serverNode.ObjectStoreNode.Management.IsResponding)
                {
                    isAllResponding = false;
                    isAllObjectStoreResponding = false;
                }

                // Check gateway is responding for all nodes.
                if (lParentNode.License.ContainsGateway && !serverNode.GatewayNode.Management.IsResponding)
                {
                    isAllResponding = false;
                    isAllGatewayResponding = false;
                }

                // Check storage disk state.
                if (lParentNode.License.ContainsStorage)
                {
                    // TrueForAll returns true for an empty list, so a node with no entries in
                    // DiskNodeList passes this test and the two tests below. A retired disk's
                    // slot is offline, an online disk's slot online.
                    if (serverNode.ObjectStoreNode.DiskNodeList.TrueForAll(diskNode => (diskNode.DiskState == TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Retired && diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Offline)))
                    {
                        isAllStorageDisksRetired = true;
                    }
                }

                if (lParentNode.License.ContainsStorage)
                {
                    if (serverNode.ObjectStoreNode.DiskNodeList.TrueForAll(diskNode => (diskNode.DiskType == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Storage && diskNode.DiskState == TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online && diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Online)))
                    {
                        isAllStorageDisksOnline = true;
                    }
                }

                if (lParentNode.License.ContainsStorage)
                {
                    if (serverNode.ObjectStoreNode.DiskNodeList.TrueForAll(diskNode => (diskNode.DiskType == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Cache && diskNode.DiskState == TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online && diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Online)))
                    {
                        isAllCacheDisksOnline = true;
                    }
                }

                // Check if all nodes are seleced.
                if (myGridViewMaintenance.Items.Count == myGridViewMaintenance.SelectedItems.Count)
                {
                    isAllNodesInClusterSelected = true;
                }

                // With both parts licensed, isAllOnline is cleared only when neither part is
                // Online, and isAllOffline only when neither part is Offline. An Online object
                // store with an Offline gateway leaves both flags standing. Paused is judged on
                // the gateway alone. Starting, Stopping or Error on either part marks an operation
                // as active.
                if (lParentNode.License.ContainsStorage && lParentNode.License.ContainsGateway)
                {
                    // Check node states
                    if (lObjectStoreNodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online &&
                        lGatewayNodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online)
                        isAllOnline = false;
                    if (lObjectStoreNodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline &&
                        lGatewayNodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        isAllOffline = false;
                    if (lGatewayNodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Paused)
                        isAllPaused = false;
                    if (lObjectStoreNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Starting ||
                        lObjectStoreNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Stopping ||
                        lObjectStoreNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Error ||
                        lGatewayNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Starting ||
                        lGatewayNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Stopping ||
                        lGatewayNodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Error)
                        isNodeOperationActive = true;
                    
                }
                else if (lParentNode.License.ContainsStorage)
                {

                    // Check node states
                    if (serverNode.ObjectStoreNode.Management.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online)
                        isAllOnline = false;
                    if (serverNode.ObjectStoreNode.Management.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        isAllOffline = false;

                    // In storage-only clusters only Starting or Stopping count as an active
                    // operation, not Error, and isAllPaused is not changed here.
                    if (serverNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Starting ||
                        serverNode.ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Stopping)
                        isNodeOperationActive = true;


                }
                else if (lParentNode.License.ContainsGateway)
                {

                    // Check node states
                    if (serverNode.GatewayNode.Management.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online)
                        isAllOnline = false;
                    if (serverNode.GatewayNode.Management.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                        isAllOffline = false;
                    if (serverNode.GatewayNode.Management.NodeState != TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Paused)
                        isAllPaused = false;

                    // Gateway-only nodes are judged on the gateway state alone, and Paused is
                    // checked here as in the combined case.
                    if (serverNode.GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Starting ||
                        serverNode.GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Stopping)
                        isNodeOperationActive = true;

                }
            }

            // Set state buttons
            if (myGridViewMaintenance.SelectedItems.Count > 0)
            {
                // Enabled when powered on with no disk or node operation, and either all offline
                // and neither all online nor paused, or virtual IP enabled with at least 3
                // primaries. For example, virtual IP on, 3 primaries and an all-Online selection
                // pass through the second branch.
                myUpdateSoftwareButton.IsEnabled = isAllPowerOn && ((isAllOffline && !isAllOnline && !isAllPaused) || (isVirtualIp && myPrimaryNodesCount >= 3)) && !isDiskOperationActive && !isNodeOperationActive;
                // The tooltip takes the first failing reason in the order the condition is built.
                // When several conditions fail, only the earliest is named.
                if (myUpdateSoftwareButton.IsEnabled)
                    myUpdateSoftwareButton.ToolTip = "Upload new firmware on the selected node(s). If the selected nodes are online, they will be updated one at a time (Rolling Upgrade). If the selected nodes are offline, they will be updated all in the same time (Parallel).";
                else if (!isAllPowerOn)
                    myUpdateSoftwareButton.ToolTip = "The node(s) must be powered on.";
                else if ((!isAllOffline || isAllOnline) && (!isVirtualIp || myPrimaryNodesCount < 3))
                    myUpdateSoftwareButton.ToolTip = "The node(s) must be offline or have virtual IP enabled with minimum 3 online nodes.";
                else if (isDiskOperationActive)
                    myUpdateSoftwareButton.ToolTip = "The node(s) have one or more disks with ongoing operations. Please wait for it to finish.";
                else if (isNodeOperationActive)
                    myUpdateSoftwareButton.ToolTip = "The node(s) have an ongoing operation such as Take offline or Bring online. Please wait for it to finish.";

                // Bring online needs all offline and not all paused. A selection that passes the
                // other checks but is all Paused stays disabled and keeps its previous tooltip.
                myBringOnlineButton.IsEnabled = isAllPowerOn && isAllOffline && !isAllPaused && !isDiskOperationActive && !isNodeOperationActive;
                if (myBringOnlineButton.IsEnabled)
                    myBringOnlineButton.ToolTip = "Bring online the selected node(s).";
                else if (!isAllPowerOn)
                    myBringOnlineButton.ToolTip = "The node(s) must be powered on.";
                else if (!isAllOffline)
                    myBringOnlineButton.ToolTip = "The node(s) are already online.";
                else if (isDiskOperationActive)
                    myBringOnlineButton.ToolTip = "The node(s) have one or more disks with ongoing operations. Please wait for it to finish.";

                // Take offline accepts an all-online or all-paused selection. Unlike bring online,
                // an active node operation does not block it.
                myTakeOfflineButton.IsEnabled = isAllPowerOn && (isAllOnline || isAllPaused) && !isDiskOperationActive;
                if (myTakeOfflineButton.IsEnabled)
                    myTakeOfflineButton.ToolTip = "Take offline the selected node(s).";
                else if (!isAllPowerOn)
                    myTakeOfflineButton.ToolTip = "The node(s) must be powered on.";
                else if (!isAllOnline)
                    myTakeOfflineButton.ToolTip = "The node(s) are already offline.";
                else if (isDiskOperationActive)
                    myTakeOfflineButton.ToolTip = "The node(s) have one or more disks with ongoing operations. Please wait for it to finish.";

                // Shutdown needs the selection offline and not online, with no disk or node
                // operation active.
                myShutdownButton.IsEnabled = isAllPowerOn && isAllOffline && !isAllOnline && !isDiskOperationActive && !isNodeOperationActive;
                if (myShutdownButton.IsEnabled)
                    myShutdownButton.ToolTip = "Shut down the selected node(s).";
                else if (!isAllPowerOn)
                    myShutdownButton.ToolTip = "The node(s) must be powered on.";
                else if (!isAllOffline || isAllOnline)
                    myShutdownButton.ToolTip = "The node(s) must be offline.";
                else if (isDiskOperationActive)
                    myShutdownButton.ToolTip = "The node(s) have one or more disks with ongoing operations. Please wait for it to finish.";
                else if (isNodeOperationActive)
                    myShutdownButton.ToolTip = "The node(s) have an ongoing operation such as Take offline or Bring online. Please wait for it to finish.";

                // Reboot depends only on every selected node being powered on.
                myRebootButton.IsEnabled = isAllPowerOn;
                if (myRebootButton.IsEnabled)
                    myRebootButton.ToolTip = "Gracefully reboot the selected node(s).";
                else if (!isAllPowerOn)
                    myRebootButton.ToolTip = "The node(s) must be powered on.";

                // Enabled when not every selected node is powered off and at least one of these
                // holds: a retired node with no disk operation, the whole grid selected and
                // offline, or an invalid licence. isAllStorageDisksRetired is set by any one node,
                // so a single retired node in the selection is enough.
                myRemoveButton.IsEnabled = ((isAllStorageDisksRetired && !isDiskOperationActive) || (isAllNodesInClusterSelected && isAllOffline && !isAllOnline) || !myClusterNode.License.IsValid) && !isAllPowerOff;

                if (myRemoveButton.IsEnabled)
                {
                    myRemoveButton.ToolTip = "Remove the selected node(s) from the cluster. The removal will be done immediately and may cause data loss.";
                }
                else
                {
                    // The same tooltip is shown whichever part of the remove condition failed.
                    myRemoveButton.ToolTip = "The node(s) must be retired first.";
                }

                // Retire needs the selection online, responding, with storage, with storage disks
                // online and no disk operation. It also needs at least one grid node left
                // unselected, because retiring the whole cluster is refused.
                myRetireButton.IsEnabled = isAllOnline && !isAllOffline && isAllResponding && !isDiskOperationActive && isAllHasStorage && isAllStorageDisksOnline && (!isAllHasCache || isAllCacheDisksOnline) && !isAllNodesInClusterSelected;
                if (myRetireButton.IsEnabled)
                    myRetireButton.ToolTip = "Retire the selected node(s) from the cluster. This is a graceful removal, as all data on the node(s) to be retired will first be replicated (drained) onto the remaining nodes.";
                else if (!isAllOnline || isAllOffline)
                    myRetireButton.ToolTip = "The node(s) must be online.";
                else if (!isAllResponding)
                    myRetireButton.ToolTip = "The node(s) are not responding.";
                else if (isDiskOperationActive)
                    myRetireButton.ToolTip = "The node(s) have one or more disks with ongoing operations. Please wait for it to finish.";
                else if (!isAllHasStorage)
                    myRetireButton.ToolTip = "The node(s) do not have an objectstore.";
                else if (!isAllStorageDisksOnline)
                    myRetireButton.ToolTip = "The node(s) have offline storage disks. Please bring them online.";
                else if (isAllHasCache && !isAllCacheDisksOnline)
                    myRetireButton.ToolTip = "The node(s) has offline cache disks. Please bring them online.";
                else if (isAllNodesInClusterSelected)
                    myRetireButton.ToolTip = "It is not possible to retire all nodes in the cluster.";

                // No tooltip is set for clear disks. OnClearDisk repeats its own offline and disk
                // checks when clicked.
                myClearDisksButton.IsEnabled = isAllPowerOn && isAllResponding && isAllOffline && !isAllOnline && !isDiskOperationActive && !isNodeOperationActive;
            }
            else
            {
                // With nothing selected, all eight action buttons are disabled before the
                // support-mode override below.
                myTakeOfflineButton.IsEnabled = false;
                myBringOnlineButton.IsEnabled = false;
                myShutdownButton.IsEnabled = false;
                myRebootButton.IsEnabled = false;
                myClearDisksButton.IsEnabled = false;
                myRemoveButton.IsEnabled = false;
                myRetireButton.IsEnabled = false;
                myUpdateSoftwareButton.IsEnabled = false;
            }

            // Clear disks and its separator are visible only with a debug licence or support level
            // 1 enabled.
            if(myClusterNode.License.IsDebug || myClusterNode.IsLevel1SupportModeEnable)
            {
                myClearDisksButton.Visibility = Visibility.Visible;
                myClearDisksSeparator.Visibility = Visibility.Visible;
            }
            else
            {
                myClearDisksButton.Visibility = Visibility.Collapsed;
                myClearDisksSeparator.Visibility = Visibility.Collapsed;
            }

            // With support level 2 and the override box ticked, all eight action buttons are
            // enabled whatever the checks above decided, even with nothing selected. The handlers'
            // own selection checks still run when clicked.
            if (myClusterNode.IsLevel2SupportModeEnable)
            {
                if (myOverrideButtonsCheckBox.IsChecked.Value)
                {
                    myTakeOfflineButton.IsEnabled = true;
                    myBringOnlineButton.IsEnabled = true;
                    myShutdownButton.IsEnabled = true;
                    myRebootButton.IsEnabled = true;
                    myClearDisksButton.IsEnabled = true;
                    myRemoveButton.IsEnabled = true;
                    myRetireButton.IsEnabled = true;
                    myUpdateSoftwareButton.IsEnabled = true;
                }
            }


        }

        /// <summary>
        /// Works as a toggle. If any support level is on, all three are switched off. Otherwise the
        /// support dialog picks a level and a confirm window decides whether to enable it.
        /// </summary>
        void OnAdvancedFeatures(object theSender, RoutedEventArgs theE)
        {
            if (myClusterNode == null) return;

            if (myClusterNode.IsLevel1SupportModeEnable ||
                myClusterNode.IsLevel2SupportModeEnable ||
                myClusterNode.IsLevel3SupportModeEnable)
            {
                myClusterNode.IsLevel1SupportModeEnable = false;
                myClusterNode.IsLevel2SupportModeEnable = false;
                myClusterNode.IsLevel3SupportModeEnable = false;
            }
            else
            {
                // Each higher level also sets the lower ones, so confirming level 3 turns on
                // levels 1, 2 and 3, while declining writes false. A result that matches no case
                // leaves all three flags false, as they were on entry to this branch.
                switch (Calbezo.Tools.BraroTix.Classes.Common.PromptSupportDialog(myClusterNode))
                {
                    case Calbezo.Tools.BraroTix.Classes.Common.SupportLevel.SupportLevel1:
                        {
                            ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name, "Support level 1 mode", string.Format("Enabling this option will enable support features. This is not recommended and if not correctly used may cause loss of data.\r\nPlease consult support if you are not sure."));
                            lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            lConfirmWindow.Owner = Application.Current.MainWindow;
                            lConfirmWindow.ShowDialog();
                            myClusterNode.IsLevel1SupportModeEnable = lConfirmWindow.IsConfirm;
                            break;
                        }
                    case Calbezo.Tools.BraroTix.Classes.Common.SupportLevel.SupportLevel2:
                        {
                            ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name, "Support level 2 mode", string.Format("Enabling this option will allow manual overriding of critical automated operations. This is not recommended and may cause loss of data."));
                            lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            lConfirmWindow.Owner = Application.Current.MainWindow;
                            lConfirmWindow.ShowDialog();
                            myClusterNode.IsLevel1SupportModeEnable = lConfirmWindow.IsConfirm;
                            myClusterNode.IsLevel2SupportModeEnable = lConfirmWindow.IsConfirm;
                        }
                        break;
                    case Calbezo.Tools.BraroTix.Classes.Common.SupportLevel.SupportLevel3:
                        {
                            ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name, "Support level 3 mode", string.Format("Enabling this option will allow manual overriding of critical automated operations. This is not recommended and may cause loss of data."));
                            lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            lConfirmWindow.Owner = Application.Current.MainWindow;
                            lConfirmWindow.ShowDialog();
                            myClusterNode.IsLevel1SupportModeEnable = lConfirmWindow.IsConfirm;
                            myClusterNode.IsLevel2SupportModeEnable = lConfirmWindow.IsConfirm;
                            myClusterNode.IsLevel3SupportModeEnable = lConfirmWindow.IsConfirm;
                        }
                        break;
                }

            }



            // The panels are updated at once here instead of waiting for the next InvokeUpdate.
            myLevel1SupportStackPanel.Visibility = myClusterNode.IsLevel1SupportModeEnable
                                                       ? Visibility.Visible
                                                       : Visibility.Collapsed;
            myLevel2SupportStackPanel.Visibility = myClusterNode.IsLevel2SupportModeEnable
                                                       ? Visibility.Visible
                                                       : Visibility.Collapsed;
            myLevel3SupportStackPanel.Visibility = myClusterNode.IsLevel3SupportModeEnable
                                                       ? Visibility.Visible
                                                       : Visibility.Collapsed;

           // Zeroing the stored sum forces the next InvokeUpdate to rebind and call
           // UpdateButtonState, which applies the new clear-disk visibility and level 2 override.
           myMaintenanceChecksum = 0;
        }

        #endregion
    }
}
