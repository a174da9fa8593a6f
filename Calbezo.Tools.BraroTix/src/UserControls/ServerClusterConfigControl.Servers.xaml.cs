/*
 * Builds two Telerik tree views from a ClusterNetworkConfig and drives the detail panels beside
 * them. UpdateNetworkConfigServerFields lists each server with its top-level interfaces, and puts
 * bond slaves and VLANs, found by GetBondSlaves and GetVlans through ParentIndex, in child groups
 * under them. UpdateNetworkConfigNetworkFields lists the cluster networks in a fixed order. It
 * also stores the per-server configs in myServerNetworkConfigs, which OnNetworkAdvancedSettings
 * searches, so it must run before that menu action can find a server. Selecting a node fills
 * either the server or the interface group box, based on the node's DataContext and Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FixedDocumentViewers.PrintUI;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterConfigControl
    {
        /// <summary>
        /// Rebuilds the servers tree from scratch for one cluster node. Server items get the
        /// ServerNode as Tag and the (ServerNode, GatewayNetworkConfig) tuple as DataContext.
        /// Interface items get their GatewayNetworkInfo as Tag, which is what the selection handler
        /// reads to choose a panel.
        /// </summary>
        internal void UpdateNetworkConfigServerFields(ClusterNode theClusterNode,
                                                      ClusterNetworkConfig theConfig)
        {
            // Old items are removed first, so repeated calls replace the tree rather than append
            // to it.
            myServersTreeView.Items.Clear();

            // Both detail panels are hidden because nothing is selected in the new tree; the
            // selection handler shows the matching one again.
            myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Collapsed;
            myNetworkInterfaceServerGroupBox.Visibility = Visibility.Collapsed;

            // Add root node.
            RadTreeViewItem aRootNode = new RadTreeViewItem();
            StackPanel aPanel = new StackPanel();
            aPanel.Orientation = Orientation.Horizontal;
            aPanel.Children.Add(Classes.Resources.GetImage20x20("black/IntegratedCluster.png"));
            TextBlock aTextBlock = new TextBlock();
            aTextBlock.Text = theClusterNode.Name + " [" + theClusterNode.GatewayClusterNode.ClusterIPAddress + "]";
            aTextBlock.Margin = new Thickness(3, 0, 0, 0);
            aPanel.Children.Add(aTextBlock);
            aRootNode.Header = aPanel;
            // The root carries the GatewayClusterNode, not a ServerNode or GatewayNetworkInfo, so
            // selecting it or right-clicking it opens no panel and adds no menu entry.
            aRootNode.Tag = theClusterNode.GatewayClusterNode;
            aRootNode.EnsureVisible();
            aRootNode.IsExpanded = true;
            myServersTreeView.Items.Add(aRootNode);

            // Add servers.
            foreach (var aServerConfig in theConfig.ServerNetworkConfigs)
            {
                // Item1 is the server and Item2 is its gateway network config; the selection
                // handler later casts the same pair as Tuple<ServerNode, GatewayNetworkConfig>.
                var aServerNode = aServerConfig.Item1;
                var aGatewayConfig = aServerConfig.Item2;

                // Server node
                RadTreeViewItem aServerNodeItem = new RadTreeViewItem();
                aPanel = new StackPanel();
                aPanel.Orientation = Orientation.Horizontal;
                var anImage = Classes.Resources.GetImage20x20("black/ObjectStore.png");
                anImage.Opacity = 1;
                aPanel.Children.Add(anImage);
                aTextBlock = new TextBlock();
                aTextBlock.Text = aServerNode.NodeName + " (" + aServerNode.Name + ")";
                aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                aPanel.Children.Add(aTextBlock);
                aServerNodeItem.Header = aPanel;
                aServerNodeItem.Tag = aServerNode;
                // The tuple is stored as DataContext so that OnServersTreeViewSelectionChanged can
                // reach the server's whole config from the selected item without searching for it.
                aServerNodeItem.DataContext = aServerConfig;
                aServerNodeItem.Foreground = Brushes.Black;
                aServerNodeItem.MinHeight = 21;
                aRootNode.Items.Add(aServerNodeItem);

                // Only interfaces with neither the VLAN nor the Slave flag become direct children
                // of the server; the skipped ones are shown again below their parent interface.
                foreach (var aGatewayNode in aGatewayConfig.Interfaces)
                {
                    // Hide unwanted interfaces.
                    if (((aGatewayNode.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) != 0) ||
                        ((aGatewayNode.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Slave) != 0))
                    {
                        continue;
                    }

                    RadTreeViewItem aNetworkCardNode = new RadTreeViewItem();
                    aPanel = new StackPanel();
                    aPanel.Orientation = Orientation.Horizontal;
                    anImage = Classes.Resources.GetImage20x20("black/Networkcard.png");
                    anImage.Opacity = 1;
                    aPanel.Children.Add(anImage);
                    aTextBlock = new TextBlock();
                    // The label text comes from ClusterNetworkConfig.GetInterfaceDescription,
                    // given the interface's own VlanId.
                    aTextBlock.Text = ClusterNetworkConfig.GetInterfaceDescription(aGatewayConfig, aGatewayNode, aGatewayNode.VlanId);
                    aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                    aPanel.Children.Add(aTextBlock);
                    aNetworkCardNode.Header = aPanel;
                    aNetworkCardNode.Tag = aGatewayNode;
                    aNetworkCardNode.Foreground = Brushes.Black;
                    aNetworkCardNode.MinHeight = 21;
                    aNetworkCardNode.IsExpanded = true;
                    aServerNodeItem.Items.Add(aNetworkCardNode);

                    // VLAN interfaces.
                    var aGatewayVlanNodes = this.GetVlans(aGatewayNode, aGatewayConfig);
                    List<GatewayNetworkInfo> aBondSlaveNodes = null;
                    // Only interfaces with the Master flag are searched for bond slaves; for any
                    // other interface aBondSlaveNodes stays null, which the null check below
                    // allows for.
                    if ((aGatewayNode.Flags & (TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Master)) == (TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Master))
                    {
                        aBondSlaveNodes = this.GetBondSlaves(aGatewayNode, aGatewayConfig);
                    }

                    // The "Slaves" group node has a null Tag and is left collapsed, unlike the
                    // VLAN group, so selecting it shows no detail panel.
                    if (aBondSlaveNodes != null && aBondSlaveNodes.Count > 0)
                    {
                        RadTreeViewItem aNetworkCardVlanNode = new RadTreeViewItem();
                        aPanel = new StackPanel();
                        aPanel.Orientation = Orientation.Horizontal;
                        anImage = Classes.Resources.GetImage20x20("black/Networkcard.png");
                        anImage.Opacity = 1;
                        aPanel.Children.Add(anImage);
                        aTextBlock = new TextBlock();
                        aTextBlock.Text = "Slaves";
                        aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                        aPanel.Children.Add(aTextBlock);
                        aNetworkCardVlanNode.Header = aPanel;
                        aNetworkCardVlanNode.Tag = null;
                        aNetworkCardVlanNode.Foreground = Brushes.Black;
                        aNetworkCardVlanNode.MinHeight = 21;
                        aNetworkCardNode.Items.Add(aNetworkCardVlanNode);

                        foreach (var aGatewayVlanNode in aBondSlaveNodes)
                        {
                            RadTreeViewItem aTagNode = new RadTreeViewItem();
                            aPanel = new StackPanel();
                            aPanel.Orientation = Orientation.Horizontal;
                            anImage = Classes.Resources.GetImage20x20("black/Networkcard.png");
                            anImage.Opacity = 1;
                            aPanel.Children.Add(anImage);
                            aTextBlock = new TextBlock();
                            // Each slave is labelled the same way as a top-level interface and
                            // carries its own GatewayNetworkInfo as Tag, so selecting it shows the
                            // interface panel.
                            aTextBlock.Text = ClusterNetworkConfig.GetInterfaceDescription(aGatewayConfig, aGatewayVlanNode, aGatewayVlanNode.VlanId);
                            aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                            aPanel.Children.Add(aTextBlock);
                            aTagNode.Header = aPanel;
                            aTagNode.Tag = aGatewayVlanNode;
                            aTagNode.Foreground = Brushes.Black;
                            aTagNode.MinHeight = 21;
                            aNetworkCardVlanNode.Items.Add(aTagNode);
                        }
                    }

                    // The VLAN group node is added after the Slaves group, so a bonded interface
                    // with VLANs shows Slaves first, then VLAN.
                    if (aGatewayVlanNodes != null && aGatewayVlanNodes.Count > 0)
                    {
                        RadTreeViewItem aNetworkCardVlanNode = new RadTreeViewItem();
                        aPanel = new StackPanel();
                        aPanel.Orientation = Orientation.Horizontal;
                        anImage = Classes.Resources.GetImage20x20("black/Networkcard.png");
                        anImage.Opacity = 1;
                        aPanel.Children.Add(anImage);
                        aTextBlock = new TextBlock();
                        aTextBlock.Text = "VLAN";
                        aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                        aPanel.Children.Add(aTextBlock);
                        aNetworkCardVlanNode.Header = aPanel;
                        aNetworkCardVlanNode.Tag = null;
                        aNetworkCardVlanNode.Foreground = Brushes.Black;
                        aNetworkCardVlanNode.MinHeight = 21;
                        aNetworkCardVlanNode.IsExpanded = true;
                        aNetworkCardNode.Items.Add(aNetworkCardVlanNode);

                        foreach (var aGatewayVlanNode in aGatewayVlanNodes)
                        {
                            RadTreeViewItem aTagNode = new RadTreeViewItem();
                            aPanel = new StackPanel();
                            aPanel.Orientation = Orientation.Horizontal;
                            anImage = Classes.Resources.GetImage20x20("black/Networkcard.png");
                            anImage.Opacity = 1;
                            aPanel.Children.Add(anImage);
                            aTextBlock = new TextBlock();
                            // Builds the VLAN label from the flags text followed by the VLAN id.
                            // With flags text T and VlanId 100 the label is "T 100"; with empty
                            // flags text it is just "100".
                            aTextBlock.Text = ClusterNetworkConfig.GetInterfaceFlagsDescription(aGatewayVlanNode);
                            if (aTextBlock.Text.Length > 0)
                            {
                                aTextBlock.Text = aTextBlock.Text + " " + aGatewayVlanNode.VlanId;
                            }
                            else
                            {
                                aTextBlock.Text = aGatewayVlanNode.VlanId.ToString();
                            }
                            aTextBlock.Margin = new Thickness(3, 0, 0, 0);
                            aPanel.Children.Add(aTextBlock);
                            aTagNode.Header = aPanel;
                            aTagNode.Tag = aGatewayVlanNode;
                            aTagNode.Foreground = Brushes.Black;
                            aTagNode.MinHeight = 21;
                            aNetworkCardVlanNode.Items.Add(aTagNode);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles mouse clicks on server tree items and builds the context menu, which is offered
        /// only for server nodes.
        /// </summary>
        private void OnClickServersTreeView(object theSender,
                                            MouseButtonEventArgs theE)
        {
            // Exceptions are only written to the trace output; the user sees no alert, unlike the
            // selection handler.
            try
            {
                RadTreeViewItem aTreeViewItem = theSender as RadTreeViewItem;

                // Check if the event was passed up from an internal tree view to the main tree view.
                if (aTreeViewItem.ParentTreeView != myServersTreeView)
                {
                    return;
                }

                // Clear the context menu.
                myNetworkNodesContextMenu.Items.Clear();

                // Check if this is a right click.
                if (theE.RightButton == MouseButtonState.Pressed)
                {
                    if (myNetworkNodesContextMenu != null)
                    {
                        var aTag = aTreeViewItem.Tag;

                        // The type check is exact, so only items tagged with exactly ServerNode
                        // get the menu entry.
                        if (aTag.GetType() == typeof(ServerNode))
                        {
                            // Only the first prepared menu item is offered.
                            myNetworkNodesContextMenu.Items.Add(myNetworkNodesMenuItems[0]);

                            // Selecting the item matters because OnNetworkAdvancedSettings reads
                            // myServersTreeView.SelectedItem rather than the clicked item.
                            aTreeViewItem.IsSelected = true;
                            // Marking the event handled stops it from being handled again as it
                            // bubbles up to parent tree items.
                            theE.Handled = true;
                        }
                    }
                }
            }
            catch (Exception aException)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnClickServersTreeView] " + aException);
            }
        }

        /// <summary>
        /// Opens the advanced network dialog for the selected server. It depends on the right-click
        /// handler having selected a ServerNode item first.
        /// </summary>
        private void OnNetworkAdvancedSettings(object theSender,
                                               RoutedEventArgs theE)
        {
            RadTreeViewItem aTreeViewItem = myServersTreeView.SelectedItem as RadTreeViewItem;

            var aTag = aTreeViewItem.Tag;

            // Any other selected node, such as an interface or the cluster root, makes the action
            // do nothing.
            if (aTag.GetType() != typeof(ServerNode))
            {
                return;
            }

            ServerNode aServerNode = aTag as ServerNode;

            // Servers are matched by ServerName against the list stored by
            // UpdateNetworkConfigNetworkFields, and the first match is used; if none matches, no
            // dialog opens.
            foreach (var aServerConfig in myServerNetworkConfigs)
            {
                if (aServerConfig.Item1.ServerName == aServerNode.ServerName)
                {
                    GatewayNetworkConfig aGatewayNetworkConfig = aServerConfig.Item2;

                    // The dialog is given the matched server's GatewayNetworkConfig, the status
                    // monitor's SystemNode and an empty string. It is owned by the main window so
                    // that it centres over it and stays modal to it.
                    NetworkAdvancedWindow aNetworkAdvancedWindow = new NetworkAdvancedWindow(
                        aServerNode, StatusMonitor.SystemNode, aGatewayNetworkConfig, "")
                    {
                        Owner = System.Windows.Application.Current.MainWindow
                    };
                    aNetworkAdvancedWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    aNetworkAdvancedWindow.ShowDialog();

                    // The network view is redrawn after the modal dialog returns, but only when
                    // the window reports itself closed.
                    if (aNetworkAdvancedWindow.IsClosed)
                    {
                        ForceRedrawNetwork();
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Shows the detail panel for the newly selected tree item. A server item fills the server
        /// panel with management subnet, gateway, DNS and NTP. An interface item fills the
        /// interface panel with hardware, link state, gateway, DNS, MTU and addresses.
        /// </summary>
        private void OnServersTreeViewSelectionChanged(object theSender,
                                                       SelectionChangedEventArgs theE)
        {
            try
            {
                // Only the first added item is used; a change that only removes items leaves the
                // panels as they are.
                if (theE.AddedItems.Count > 0)
                {
                    RadTreeViewItem aTreeViewItem = theE.AddedItems[0] as RadTreeViewItem;
                    var aTag = aTreeViewItem.DataContext as Tuple<ServerNode, GatewayNetworkConfig>;
                    var aNetworkNodeTag = aTreeViewItem.Tag as GatewayNetworkInfo;

                    // Both panels are hidden before the checks, so an item that matches neither
                    // branch leaves nothing visible.
                    myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Collapsed;
                    myNetworkInterfaceServerGroupBox.Visibility = Visibility.Collapsed;

                    // The selected item need to have data attached to it.
                    if (aTag == null)
                    {
                        return;
                    }

                    ServerNode aServerNode = aTag.Item1;
                    GatewayNetworkConfig aGatewayNetworkConfig = aTag.Item2;

                    // The server branch is chosen by the Tag being exactly a ServerNode; interface
                    // items have a GatewayNetworkInfo Tag and fall through to the next branch.
                    if (aTreeViewItem.Tag != null &&
                        aTreeViewItem.Tag.GetType() == typeof(ServerNode))
                    {
                        GatewayClusterNode aClusterNode = myClusterNode.GatewayClusterNode;
                        myServerStaticNetwork.Text = "";
                        myServerStaticNetwork.Tag = null;
                        myServerWarningText.Visibility = Visibility.Collapsed;
                        myServerDefaultGateway.Text = "";
                        myServerDNS.Text = "";

                        // Management network.
                        NetworkGatewayDNSConfig aNetwork = null;
                        // The server's own IPAddress is the default. An address reported by
                        // GetNetworkIP for the Management network type replaces it, using the same
                        // long encoding as the interface address lists so they can be compared
                        // directly.
                        long aManagementIPAddress = aServerNode.IPAddress;
                        IPAddress anIP = ClusterNetworkConfig.GetNetworkIP(aServerNode,
                                                                           GatewayClusterNetworkType.Management);
                        if (anIP != null)
                        {
                            aManagementIPAddress = anIP.Address;
                        }

                        // Finds the first interface holding the management address. Address and
                        // Netmask are indexed in parallel, so position i of one matches position i
                        // of the other. The outer break stops the search at the first hit.
                        foreach (GatewayNetworkInfo aGatewayNetworkInfo in aGatewayNetworkConfig.Interfaces)
                        {
                            for (int i = 0; i < aGatewayNetworkInfo.Address.Count; ++i)
                            {
                                if (aGatewayNetworkInfo.Address[i] == aManagementIPAddress)
                                {
                                    var aServerIP = new IPAddress(aGatewayNetworkInfo.Address[i]);
                                    var aServerNetmask = new IPAddress(aGatewayNetworkInfo.Netmask[i]);
                                    aNetwork = new NetworkGatewayDNSConfig(aGatewayNetworkInfo,
                                                                           aServerIP, aServerNetmask);
                                    break;
                                }
                            }

                            if (aNetwork != null)
                            {
                                break;
                            }
                        }

                        // Default gateway.
                        GatewayNetworkInfo aDefaultGatewayConfig = null;
                        GatewayNetworkInfo aDnsServerConfig = null;
                        foreach (GatewayNetworkInfo aGatewayNetworkInfo in aGatewayNetworkConfig.Interfaces)
                        {
                            var aDefaultGateway = new IPAddress(aGatewayNetworkInfo.Gateway);
                            if (!Equals(aDefaultGateway, IPAddress.Any) &&
                                !Equals(aDefaultGateway, IPAddress.None))
                            {
                                aDefaultGatewayConfig = aGatewayNetworkInfo;
                            }

                            // DNS server.
                            var aDnsServer = new IPAddress(aGatewayNetworkInfo.DnsServer);
                            if (!Equals(aDnsServer, IPAddress.Any) &&
                                !Equals(aDnsServer, IPAddress.None))
                            {
                                aDnsServerConfig = aGatewayNetworkInfo;
                            }
                        }

                        // The text box's Tag receives the management network object, or null when
                        // none was found, together with the text shown.
                        myServerStaticNetwork.Tag = aNetwork;
                        if (aNetwork != null)
                        {
                            string aServerName = ClusterNetworkConfig.GetInterfaceName(aGatewayNetworkConfig,
                                                                                       aNetwork.Interface);
                            // The text shows the interface name followed by the subnet in
                            // parentheses, as returned by NetworkGatewayDNSConfig.GetSubnet.
                            myServerStaticNetwork.Text = aServerName + " (" + aNetwork.GetSubnet() + ")";

                            if (aDefaultGatewayConfig != null)
                            {
                                myServerDefaultGateway.Text = new IPAddress(aDefaultGatewayConfig.Gateway).ToString();
                                // The management network is flagged invalid when the default
                                // gateway lies on a different interface object, compared by
                                // reference, or when IsValidGateway rejects it.
                                if (aDefaultGatewayConfig != aNetwork.Interface ||
                                    !aNetwork.IsValidGateway())
                                {
                                    aNetwork.IsInvalid = true;
                                }
                            }

                            if (aDnsServerConfig != null)
                            {
                                myServerDNS.Text = new IPAddress(aDnsServerConfig.DnsServer).ToString();
                                // A DNS server configured on any interface other than the
                                // management one also flags the network as invalid.
                                if (aDnsServerConfig != aNetwork.Interface)
                                {
                                    aNetwork.IsInvalid = true;
                                }
                            }

                            // One warning covers both cases, because IsInvalid does not record
                            // whether the gateway or the DNS check set it.
                            if (aNetwork.IsInvalid)
                            {
                                myServerWarningText.Visibility = Visibility.Visible;
                                myServerWarningText.Text =
                                    "Default gateway and/or DNS are not configured on the management subnet.";
                            }
                        }
                        else
                        {
                            // Without a management interface, gateway and DNS stay empty even if
                            // some interface has them set.
                            myServerStaticNetwork.Text = "Unknown";
                            myServerDefaultGateway.Text = "";
                            myServerDNS.Text = "";
                        }

                        // NTP server.
                        myServerNTP.Tag = aGatewayNetworkConfig.NtpServer;
                        // The NTP server string is shown and also stored in the Tag.
                        myServerNTP.Text = aGatewayNetworkConfig.NtpServer;

                        string aNodeName = (aServerNode.NodeName != null ? aServerNode.NodeName : "");
                        // Underscores are doubled because a WPF header treats a single "_" as an
                        // access-key marker; "node_1" would otherwise display as "node1".
                        myNetworkInterfaceServerGroupBox.Header = aNodeName.Replace("_", "__") + " (" + aServerNode.Name + ")";
                        myNetworkInterfaceServerGroupBox.Visibility = Visibility.Visible;
                    }
                    else if (aNetworkNodeTag != null)
                    {
                        // Network interface configuration.
                        if (String.IsNullOrEmpty(aNetworkNodeTag.Vendor) &&
                            String.IsNullOrEmpty(aNetworkNodeTag.Device))
                        {
                            myInterfaceHardwareInfo.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            string aVendor = aNetworkNodeTag.Vendor;
                            string aDevice = aNetworkNodeTag.Device;
                            if (string.IsNullOrEmpty(aVendor))
                            {
                                aVendor = "Unknown vendor";
                            }

                            if (string.IsNullOrEmpty(aDevice))
                            {
                                aDevice = "Unknown device";
                            }

                            // With vendor "V" and an empty device, the text becomes "V, Unknown
                            // device", followed by the link speed text only when LinkSpeed is
                            // above zero.
                            string aString = aVendor + ", " + aDevice;
                            if (aNetworkNodeTag.LinkSpeed > 0)
                            {
                                aString = aString + " " + ClusterNetworkConfig.LinkSpeedToString(aNetworkNodeTag.LinkSpeed);
                            }

                            myInterfaceDescriptionText.Text = aString;

                            myInterfaceHardwareInfo.Visibility = Visibility.Visible;
                        }

                        // The link counts as DOWN if either the link or the carrier is down.
                        if (aNetworkNodeTag.IsLinkDown || aNetworkNodeTag.IsCarrierDown)
                        {
                            myInterfaceLinkStatus.Text = "DOWN";
                            myInterfaceLinkStatus.Foreground = Brushes.DarkRed;

                            // The activate button is shown only when the Excessive flag is clear;
                            // with Excessive set, the button's visibility is not changed here.
                            if ((aNetworkNodeTag.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Excessive) == 0)
                            {
                                myInterfaceActivateButton.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            myInterfaceLinkStatus.Text = "UP";
                            myInterfaceLinkStatus.Foreground = Brushes.DarkGreen;
                            myInterfaceActivateButton.Visibility = Visibility.Collapsed;
                        }

                        // A gateway or DNS value of 0 is shown as "None" rather than as 0.0.0.0.
                        myInterfaceDefaultGateway.Text = aNetworkNodeTag.Gateway == 0 ?
                                                             "None" : new IPAddress(aNetworkNodeTag.Gateway).ToString();
                        myInterfaceDNS.Text = aNetworkNodeTag.DnsServer == 0 ?
                                                  "None" : new IPAddress(aNetworkNodeTag.DnsServer).ToString();

                        myInterfaceMTU.Text = "" + aNetworkNodeTag.MTU;

                        myInterfaceIPs.Items.Clear();

                        if (aNetworkNodeTag.Address.Count > 0)
                        {
                            // Each address is shown as address/prefix, pairing Address[i] with
                            // Netmask[i] and converting the mask with GetNetmaskLength.
                            for (int i = 0; i < aNetworkNodeTag.Address.Count; ++i)
                            {
                                IPAddress anIPAddress = new IPAddress(aNetworkNodeTag.Address[i]);
                                IPAddress aNetmask = new IPAddress(aNetworkNodeTag.Netmask[i]);
                                string anIPText = string.Format("{0}/{1}", anIPAddress,
                                                                ClusterNetworkConfig.GetNetmaskLength(aNetmask));
                                myInterfaceIPs.Items.Add(anIPText);
                            }
                        }
                        else
                        {
                            myInterfaceIPs.Items.Add("None");
                        }

                        // The group box header uses the same description as the interface's tree
                        // label.
                        string aInterfaceName = ClusterNetworkConfig.GetInterfaceDescription(aGatewayNetworkConfig,
                                                                                             aNetworkNodeTag,
                                                                                             aNetworkNodeTag.VlanId);

                        myNetworkInterfaceNetworkGroupBox.Header = aInterfaceName;
                        myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Visible;
                    }

                    // The selection event is marked handled only when items were added.
                    theE.Handled = true;
                }
            }
            catch (System.Exception aException)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnServersTreeViewSelectionChanged] " + aException);
                Common.Alert(aException);
            }
        }

        /// <summary>
        /// Returns the interfaces flagged Slave whose ParentIndex equals the given interface's
        /// Index, in the order of the config's Interfaces. The result is a new list, empty when
        /// nothing matches, never null.
        /// </summary>
        private List<GatewayNetworkInfo> GetBondSlaves(GatewayNetworkInfo theGatewayNetworkInfo,
                                                       GatewayNetworkConfig theGatewayNetworkConfig)
        {
            List<GatewayNetworkInfo> aGatewayVlanNodes = new List<GatewayNetworkInfo>();
            foreach (GatewayNetworkInfo aGatewayNetworkInfo in theGatewayNetworkConfig.Interfaces)
            {
                if (((aGatewayNetworkInfo.Flags & (TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Slave)) ==
                     TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Slave) &&
                    aGatewayNetworkInfo.ParentIndex == theGatewayNetworkInfo.Index)
                {
                    aGatewayVlanNodes.Add(aGatewayNetworkInfo);
                }
            }

            return aGatewayVlanNodes;
        }

        /// <summary>
        /// Same scan as GetBondSlaves, but for the VLAN flag. An interface with no VLANs gets an
        /// empty list, so no VLAN group is drawn under it.
        /// </summary>
        private List<GatewayNetworkInfo> GetVlans(GatewayNetworkInfo theGatewayNetworkInfo,
                                                  GatewayNetworkConfig theGatewayNetworkConfig)
        {
            List<GatewayNetworkInfo> aGatewayVlanNodes = new List<GatewayNetworkInfo>();
            foreach (GatewayNetworkInfo aGatewayNetworkInfo in theGatewayNetworkConfig.Interfaces)
            {
                if (((aGatewayNetworkInfo.Flags & (TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN)) ==
                     TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) &&
                    aGatewayNetworkInfo.ParentIndex == theGatewayNetworkInfo.Index)
                {
                    aGatewayVlanNodes.Add(aGatewayNetworkInfo);
                }
            }

            return aGatewayVlanNodes;
        }

        /// <summary>
        /// Rebuilds the networks tree. Networks appear in this order: Management; then Private and
        /// Antivirus; then a synthetic Public group that holds the Public networks. Networks of any
        /// other type are not shown.
        /// </summary>
        internal void UpdateNetworkConfigNetworkFields(ClusterNode theClusterNode,
                                                       ClusterNetworkConfig theConfig)
        {
            // Stores the per-server configs that OnNetworkAdvancedSettings searches by server
            // name.
            myServerNetworkConfigs = theConfig.ServerNetworkConfigs;

            myNetworksTreeView.Items.Clear();
            // The tree's Tag keeps the whole config for code that reads it later.
            myNetworksTreeView.Tag = theConfig;

            myNetworkGroupBox.Visibility = Visibility.Collapsed;

            // Add root node.
            RadTreeViewItem aRootNode = new RadTreeViewItem();
            StackPanel aPanel = new StackPanel();
            aPanel.Orientation = Orientation.Horizontal;
            aPanel.Children.Add(Classes.Resources.GetImage20x20("black/Network.png"));
            TextBlock aTextBlock = new TextBlock();
            aTextBlock.Text = theClusterNode.Name;
            aTextBlock.Margin = new Thickness(3, 0, 0, 0);
            aPanel.Children.Add(aTextBlock);
            aRootNode.Header = aPanel;
            aRootNode.Tag = theClusterNode.GatewayClusterNode;
            aRootNode.EnsureVisible();
            aRootNode.IsExpanded = true;
            myNetworksTreeView.Items.Add(aRootNode);

            // Helper function.
            Func<string, string, object, RadTreeViewItem> aCreateTreeViewItem =
                (string title, string imagePath, object tag) =>
                {
                    StackPanel aPanel1 = new StackPanel();
                    aPanel1.Orientation = Orientation.Horizontal;
                    var anImage = Classes.Resources.GetImage20x20(imagePath);
                    anImage.Opacity = 1;
                    aPanel1.Children.Add(anImage);
                    var aTextBlock1 = new TextBlock();
                    aTextBlock1.Text = title;
                    aTextBlock1.Margin = new Thickness(3, 0, 0, 0);
                    aPanel1.Children.Add(aTextBlock1);
                    var aTreeViewItem1 = new RadTreeViewItem
                                         {
                                             Header = aPanel1,
                                             Tag = tag,
                                             Foreground = Brushes.Black,
                                             MinHeight = 21
                                         };
                    return aTreeViewItem1;
                };

            // The root label comes from the theClusterNode parameter, but the networks listed and
            // patched come from the myClusterNode field.
            GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;
            // The lock on the Networks collection is held while it is patched and enumerated three
            // times, so other code that locks the same object cannot change it during the build.
            lock (aGatewayClusterNode.Networks)
            {
                // Update the cluster node networks.
                if (theConfig.PatchClusterNetworks(aGatewayClusterNode) ||
                    myPatchedClusterNetworks)
                {
                    myPatchedClusterNetworks = true;
                }

                // Add networks with management network on top.
                foreach (GatewayClusterNetwork aGatewayClusterNetwork in aGatewayClusterNode.Networks)
                {
                    if (aGatewayClusterNetwork.Type == GatewayClusterNetworkType.Management)
                    {
                        RadTreeViewItem aClusterNetworkNodeItem =
                            aCreateTreeViewItem(aGatewayClusterNetwork.Name, "black/Domain.png",
                                                aGatewayClusterNetwork);
                        aRootNode.Items.Add(aClusterNetworkNodeItem);
                    }
                }

                // Show storage network.
                foreach (GatewayClusterNetwork aGatewayClusterNetwork in aGatewayClusterNode.Networks)
                {
                    if (aGatewayClusterNetwork.Type == GatewayClusterNetworkType.Private ||
                        aGatewayClusterNetwork.Type == GatewayClusterNetworkType.Antivirus)
                    {
                        RadTreeViewItem aClusterNetworkNodeItem =
                            aCreateTreeViewItem(aGatewayClusterNetwork.Name, "black/Config.png",
                                                aGatewayClusterNetwork);
                        aRootNode.Items.Add(aClusterNetworkNodeItem);
                    }
                }

                // GatewayClusterNetwork is a struct, since its fields are assigned without
                // construction. This Public entry exists only in the tree, with NetworkId and
                // VlanId set to -1, and is boxed into the item's Tag.
                GatewayClusterNetwork aPublicNetwork;
                aPublicNetwork.Name = "Public";
                aPublicNetwork.NetworkId = -1;
                aPublicNetwork.VlanId = -1;
                aPublicNetwork.Type = GatewayClusterNetworkType.Public;
                RadTreeViewItem aPublicNode = aCreateTreeViewItem("Public", "black/World.png", aPublicNetwork);
                aPublicNode.IsExpanded = true;
                aPublicNode.EnsureVisible();
                aRootNode.Items.Add(aPublicNode);

                // Real Public networks are nested under the synthetic Public node rather than
                // directly under the root.
                foreach (GatewayClusterNetwork aGatewayClusterNetwork in aGatewayClusterNode.Networks)
                {
                    if (aGatewayClusterNetwork.Type == GatewayClusterNetworkType.Public)
                    {
                        RadTreeViewItem aClusterNetworkNodeItem =
                            aCreateTreeViewItem(aGatewayClusterNetwork.Name, "black/World.png",
                                                aGatewayClusterNetwork);
                        aPublicNode.Items.Add(aClusterNetworkNodeItem);
                    }
                }
            }
        }
    }
}
