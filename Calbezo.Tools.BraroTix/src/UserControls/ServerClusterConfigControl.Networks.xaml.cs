/*
 * Drives the network and file-system IP parts of the cluster configuration control: context menus
 * on the networks and file-system trees, the panel that edits one cluster network, and the panel
 * that adds public IPs to a file system. Both trees keep a ClusterNetworkConfig in their Tag, and
 * the handlers read it back from there. The networks handlers turn its ServerNetworkConfigs into
 * one InterfaceMappingViewModel per server, then derive the MTU and netmask used by most
 * interfaces. Each scan of the gateway cluster node's Networks collection holds a lock on that
 * collection. UpdateNetworkConfigFilesystemFields must run before OnAddPublicIPs, because it
 * stores the config in the file-system tree's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterConfig.xaml
    /// </summary>
    public partial class ServerClusterConfigControl : UserControl
    {
        #region Network management

        /// <summary>
        /// Right-click handler for the networks tree. It rebuilds the context menu on every click
        /// so the menu holds only the entry that fits the clicked item, picked by index from
        /// myNetworkNetworksMenuItems: entry 2 for a gateway cluster node that has no Management
        /// network, entry 0 for a network whose NetworkId is -1, and entry 1 for any other network.
        /// </summary>
        void OnClickNetworksTreeView(object theSender, System.Windows.Input.MouseButtonEventArgs theE)
        {
            try
            {
                RadTreeViewItem senderItem = theSender as RadTreeViewItem;

                // Items that belong to any other tree are ignored. If the sender is not a
                // RadTreeViewItem, the null reference that follows ends in the catch below, which
                // traces it.
                if (senderItem.ParentTreeView != myNetworksTreeView)
                {
                    return;
                }

                // The menu is cleared before the button check, so a left click also leaves it
                // empty.
                myNetworkNetworksContextMenu.Items.Clear();
                if (theE.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    if (myNetworkNetworksContextMenu != null)
                    {
                        // GetType is compared exactly, so only a Tag whose runtime type is exactly
                        // GatewayClusterNode or GatewayClusterNetwork adds a menu entry.
                        if (senderItem.Tag.GetType() == typeof(GatewayClusterNode))
                        {
                            GatewayClusterNode gatewayClusterNode = (GatewayClusterNode)senderItem.Tag;

                            bool foundManagement = false;
                            // Holds the same lock as the other scans of this collection in this
                            // file.
                            lock (gatewayClusterNode.Networks)
                            {
                                foreach (GatewayClusterNetwork network in gatewayClusterNode.Networks)
                                {
                                    // There is no break; the loop only records whether at least
                                    // one Management-type network exists.
                                    if (network.Type == GatewayClusterNetworkType.Management)
                                    {
                                        foundManagement = true;
                                    }
                                }
                            }

                            if (!foundManagement)
                            {
                                myNetworkNetworksContextMenu.Items.Add(myNetworkNetworksMenuItems[2]);                                
                            }

                            // Selecting the right-clicked item makes it the tree's SelectedItem.
                            // Marking the event handled stops it from routing further.
                            senderItem.IsSelected = true;
                            theE.Handled = true;
                        }
                        else if (senderItem.Tag.GetType() == typeof(GatewayClusterNetwork))
                        {
                            // A NetworkId of -1 gets menu entry 0 instead of 1. The selection
                            // handler and the autofill handler also stop on -1, so such a network
                            // never fills the edit panel.
                            if (((GatewayClusterNetwork)senderItem.Tag).NetworkId == -1)
                            {
                                myNetworkNetworksContextMenu.Items.Add(myNetworkNetworksMenuItems[0]);
                            }
                            else
                            {
                                myNetworkNetworksContextMenu.Items.Add(myNetworkNetworksMenuItems[1]);                                
                            }

                            senderItem.IsSelected = true;
                            theE.Handled = true;
                        }
                    }
                }                

            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnClickNetworksTreeView] " + exc);
            }
        }

        /// <summary>
        /// Finds the cluster's Private-type network and builds mapping models for it from the given
        /// server configs. It returns false with an empty list when there is no private network. If
        /// several exist, the last one in the collection wins, because the loop does not break.
        /// </summary>
        bool GetPrivateInterfaceMappingModelViewList(List<Tuple<ServerNode, GatewayNetworkConfig>> theServerNetworkConfigs,
            out List<InterfaceMappingViewModel> theInterfaces)
        {
            // The flag, not this variable's value, tells whether a private network was seen.
            GatewayClusterNetwork privateNetwork = default(GatewayClusterNetwork);
            bool foundPrivate = false;

            GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
            lock (gatewayClusterNode.Networks)
            {
                foreach (GatewayClusterNetwork network in gatewayClusterNode.Networks)
                {
                    if (network.Type == GatewayClusterNetworkType.Private)
                    {
                        privateNetwork = network;
                        foundPrivate = true;
                    }
                }
            }


            if (!foundPrivate)
            {
                theInterfaces = new List<InterfaceMappingViewModel>();
                return false;
            }

            GetInterfaceMappingModelViewList(privateNetwork, theServerNetworkConfigs, out theInterfaces);
            return true;
        }

        /// <summary>
        /// Builds one InterfaceMappingViewModel per (server node, network config) pair in input
        /// order, so index i of the result belongs to the same server as index i of
        /// theServerNetworkConfigs. The autofill handler compares old and new lists by that
        /// position.
        /// </summary>
        void GetInterfaceMappingModelViewList(GatewayClusterNetwork theClusterNetwork, List<Tuple<ServerNode, GatewayNetworkConfig>> theServerNetworkConfigs,
            out List<InterfaceMappingViewModel> theInterfaces)
        {

            theInterfaces = new List<InterfaceMappingViewModel>();
            foreach (Tuple<ServerNode, GatewayNetworkConfig> network in theServerNetworkConfigs)
            {
                ServerNode serverNode = network.Item1;
                GatewayNetworkConfig config = network.Item2;

                InterfaceMappingViewModel interfaceMapping = new InterfaceMappingViewModel(serverNode, config, theClusterNetwork.Type, theClusterNetwork.NetworkId);
                // The node's current IP on this network type is also kept in InitialIpAddress, so
                // the value read from the node stays beside the editable one.
                interfaceMapping.IpAddress = ClusterNetworkConfig.GetNetworkIP(serverNode, theClusterNetwork.Type);
                interfaceMapping.InitialIpAddress = interfaceMapping.IpAddress;

                // When no interface is configured (index -1) but the node has an IP on this
                // network, the interface that carries that IP is adopted. IPAddress.Address gives
                // the IPv4 address as a long, and that long is compared with each interface's
                // Address entries. For example, if the IP appears in the list of the interface
                // with Index 3, ConfiguredInterfaceIndex becomes 3 and Patched is set. The first
                // matching interface wins.
                if (interfaceMapping.ConfiguredInterfaceIndex == -1 && interfaceMapping.IpAddress != null)
                {
                    long ip = interfaceMapping.IpAddress.Address;

                    foreach (GatewayNetworkInfo interfaceInfo in config.Interfaces)
                    {
                        bool found = false;
                        for (int j = 0; j < interfaceInfo.Address.Count; j++)
                        {
                            if (interfaceInfo.Address[j] == ip)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            interfaceMapping.Patched = true;
                            interfaceMapping.ConfiguredInterfaceIndex = interfaceInfo.Index;
                            break;
                        }
                    }
                    
                }

                // SetFields runs only after every property, including a patched interface index,
                // is settled.
                interfaceMapping.SetFields();
                theInterfaces.Add(interfaceMapping);
            }
        }

        /// <summary>
        /// Returns the MTU and the netmask shared by most configured interfaces. MTU is counted for
        /// each model that has a configured interface. Netmask is counted only when the model also
        /// has an IP address. For example, MTUs 1500, 1500 and 9000 give 1500. With no counted
        /// interfaces the results are MTU 0 and IPAddress.Any.
        /// </summary>
        void GetConfiguredNetworkSettings(List<InterfaceMappingViewModel> theInterfaces, out IPAddress theNetmask, out UInt16 theMtu)
        {
            Dictionary<UInt16, int> mtuCounts = new Dictionary<UInt16, int>();
            Dictionary<IPAddress, int> maskCounts = new Dictionary<IPAddress, int>();

            foreach (InterfaceMappingViewModel interfaceModel in theInterfaces)
            {
                GatewayNetworkInfo interfaceInfo = interfaceModel.ConfiguredInterface;
                if (interfaceInfo != null)
                {
                    int value = 0;
                    mtuCounts.TryGetValue(interfaceInfo.MTU, out value);
                    mtuCounts[interfaceInfo.MTU] = value + 1;
                }
                
                if (interfaceModel.IpAddress != null && interfaceInfo != null)
                {
                    IPAddress netmask = ClusterNetworkConfig.FindNetmask(interfaceModel.IpAddress, interfaceInfo);
                    // Side effect: each counted model records its own netmask in InitialNetmask.
                    interfaceModel.InitialNetmask = netmask;

                    int value = 0;
                    maskCounts.TryGetValue(netmask, out value);
                    maskCounts[netmask] = value + 1;
                }
            }

            // Starting at count 0 with a strict comparison leaves MTU 0 when nothing was counted.
            // On a tie, the first entry the dictionary yields is kept.
            KeyValuePair<UInt16, int> bestMtu = new KeyValuePair<UInt16, int>(0, 0);
            foreach (KeyValuePair<UInt16, int> kvp in mtuCounts)
            {
                if (bestMtu.Value < kvp.Value)
                {
                    bestMtu = kvp;
                }
            }

            // Besides the majority rule, the current best is replaced whenever its key equals
            // IPAddress.Any. So the first counted mask is always taken, and a counted mask equal
            // to IPAddress.Any gives way to whatever entry follows it.
            KeyValuePair<IPAddress, int> bestMask = new KeyValuePair<IPAddress, int>(IPAddress.Any, 0);
            foreach (KeyValuePair<IPAddress, int> kvp in maskCounts)
            {
                if ((Object.Equals(bestMask.Key, IPAddress.Any)) || bestMask.Value < kvp.Value )
                {
                    bestMask = kvp;
                }
            }

            theMtu = bestMtu.Key;
            theNetmask = bestMask.Key;
        }

        /// <summary>
        /// Fills the network edit panel for the newly selected tree item. The group box is hidden
        /// first, so it stays hidden whenever the selection is not a network that has an id.
        /// </summary>
        void OnNetworksTreeViewSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            Trace.WriteLine("[ServerClusterConfigControl::OnNetworkSelectionChanged]");
            
            try
            {
                myNetworkGroupBox.Visibility = Visibility.Collapsed;

                // Only the first added item is used.
                if (theE.AddedItems.Count > 0)
                {
                    RadTreeViewItem item = theE.AddedItems[0] as RadTreeViewItem;

                    ClusterNetworkConfig networkConfig = myNetworksTreeView.Tag as ClusterNetworkConfig;
                    // The handler needs a ClusterNetworkConfig in the tree's Tag and an item
                    // tagged exactly with a GatewayClusterNetwork.
                    if (networkConfig == null || item.Tag == null || item.Tag.GetType() != typeof(GatewayClusterNetwork))
                    {
                        return;
                    }

                    GatewayClusterNetwork clusterNetwork = (GatewayClusterNetwork)item.Tag;
                    if (clusterNetwork.NetworkId == -1)
                    {
                        return;
                    }

                    List<InterfaceMappingViewModel> lModels;
                    GetInterfaceMappingModelViewList(clusterNetwork, networkConfig.ServerNetworkConfigs, out lModels);

                    IPAddress netmask = IPAddress.Any;
                    UInt16 mtu = 0;
                    GetConfiguredNetworkSettings(lModels, out netmask, out mtu);
                    // A netmask length of 0 is shown as 24.
                    int netmaskLength = ClusterNetworkConfig.GetNetmaskLength(netmask);
                    if (netmaskLength == 0)
                    {
                        netmaskLength = 24;
                    }

                    // The IP configuration is shown for every network type except Public.
                    ShowNetworkIPConfig((clusterNetwork.Type != GatewayClusterNetworkType.Public),
                        netmaskLength);

                    myNetworkNameTextBox.Text = clusterNetwork.Name;
                    // Only Public networks get an editable name.
                    if (clusterNetwork.Type == GatewayClusterNetworkType.Public)
                    {
                        myNetworkNameTextBox.IsEnabled = true;
                    }
                    else
                    {
                        myNetworkNameTextBox.IsEnabled = false;
                    }

                    // VLAN fields are filled from the network only when VlanId is 0 or more and
                    // the network is not Private. The MTU box then shows the majority MTU, or
                    // stays blank when that MTU is 0. Otherwise the fields are reset to unchecked,
                    // VLAN id 2 and a blank MTU.
                    if (clusterNetwork.VlanId > -1 && clusterNetwork.Type != GatewayClusterNetworkType.Private)
                    {
                        myNetworkVlanEnable.IsChecked = true;

                        myNetworkVlanIdUpDown.Value = clusterNetwork.VlanId;
                        myNetworkMTUTextBox.Text = (mtu > 0 ? mtu.ToString() : "");
                        myNetworkVLANPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        myNetworkVlanEnable.IsChecked = false;
                        myNetworkVlanIdUpDown.Value = 2;
                        myNetworkMTUTextBox.Text = "";
                        myNetworkVLANPanel.Visibility = Visibility.Collapsed;
                    }

                    // On Private networks the VLAN checkbox is hidden and the autofill button is
                    // offered instead.
                    if (clusterNetwork.Type == GatewayClusterNetworkType.Private)
                    {
                        myNetworkVlanEnable.Visibility = Visibility.Collapsed;
                        myNetworkAutofillPrivateButton.Visibility = Visibility.Visible;                        
                    }
                    else
                    {
                        myNetworkAutofillPrivateButton.Visibility = Visibility.Collapsed;
                        myNetworkVlanEnable.Visibility = Visibility.Visible;                        
                    }

                    myNetworkInterfaceGridViewText.Text = "Node configuration";
                    myNetworkInterfaceGridView.ItemsSource = lModels;

                    string name = clusterNetwork.Name != null ? clusterNetwork.Name : "";
                    // WPF group box headers treat a single underscore as an access-key marker, so
                    // each underscore is doubled to display it literally.
                    myNetworkGroupBox.Header = name.Replace("_", "__");
                    // The group box Tag keeps the network the panel currently shows.
                    myNetworkGroupBox.Tag = clusterNetwork;
                    myNetworkGroupBox.Visibility = Visibility.Visible;                    

                    myNetworkApplyButton.Content = "Apply";

                    theE.Handled = true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnNetworksTreeViewSelectionChanged] " + exc);
                Common.Alert(exc);
            }            
        }

        /// <summary>
        /// Marks the name pink unless it is 1 to 15 characters long; a null Text counts as empty.
        /// The colour only warns and blocks nothing here.
        /// </summary>
        void OnNetworkNameChanged(object theSender, EventArgs theE)
        {
            String text = myNetworkNameTextBox.Text;
            if (text == null)
            {
                text = "";
            }

            if (text.Length > 15 || text.Length == 0)
            {
                myNetworkNameTextBox.Background = System.Windows.Media.Brushes.LightPink;
            }
            else
            {
                myNetworkNameTextBox.Background = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// A blank MTU is accepted. Any other text must parse as a UInt16 greater than 0, so 1 to
        /// 65535. For example "0", "70000" and "abc" all turn the box pink.
        /// </summary>
        void OnNetworkMTUChanged(object theSender, EventArgs theE)
        {
            try
            {
                RadWatermarkTextBox textBox = theSender as RadWatermarkTextBox;
                if (textBox == null)
                {
                    return;
                }

                string text = textBox.Text;

                if (String.IsNullOrWhiteSpace(text))
                {
                    textBox.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                UInt16 value = 0;
                if (UInt16.TryParse(text, out value) && value > 0)
                {
                    textBox.Background = System.Windows.Media.Brushes.White;
                }
                else
                {
                    textBox.Background = System.Windows.Media.Brushes.LightPink;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnNetworkMTUChanged] " + exc);
            }
        }

        /// <summary>
        /// Shows the VLAN panel only while the checkbox is checked; an unchecked or indeterminate
        /// state hides it.
        /// </summary>
        void OnNetworkVlanEnableChanged(object theSender, RoutedEventArgs theE)
        {
            if (myNetworkVlanEnable.IsChecked == true)
            {
                myNetworkVLANPanel.Visibility = Visibility.Visible;
            }
            else
            {
                myNetworkVLANPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds the private network's rows and marks a row Patched when it already was Patched
        /// in the grid, or when its interface index or IP address differs from the row at the same
        /// position in the grid. It then redraws the panel the same way the selection handler does
        /// for a Private network.
        /// </summary>
        void OnAutofillPrivateNetwork(object theSender, RoutedEventArgs theE)
        {
            Trace.WriteLine("[ServerClusterConfigControl::OnAutofillPrivateNetwork]");

            try
            {
                RadTreeViewItem item = myNetworksTreeView.SelectedItem as RadTreeViewItem;

                ClusterNetworkConfig networkConfig = myNetworksTreeView.Tag as ClusterNetworkConfig;
                if (networkConfig == null || item.Tag == null || item.Tag.GetType() != typeof(GatewayClusterNetwork))
                {
                    return;
                }

                GatewayClusterNetwork clusterNetwork = (GatewayClusterNetwork)item.Tag;
                if (clusterNetwork.NetworkId == -1)
                {
                    return;
                }

                // Autofill applies only to a Private network that has an id.
                if (clusterNetwork.Type != GatewayClusterNetworkType.Private)
                {
                    return;
                }

                List<InterfaceMappingViewModel> lModels;
                // The models are built for the Private network found in the cluster node's
                // Networks collection, not from the selected item.
                if (!GetPrivateInterfaceMappingModelViewList(networkConfig.ServerNetworkConfigs, out lModels))
                {
                    return;
                }

                int modelsCount = 0;
                List<InterfaceMappingViewModel> oldModels = myNetworkInterfaceGridView.ItemsSource as List<InterfaceMappingViewModel>;
                if (oldModels != null)
                {
                    // Only positions that exist in both lists are compared. For example, with 3
                    // old rows and 5 new rows, rows 0 to 2 are compared, and the loop below marks
                    // rows 3 and 4. When the grid held no list, modelsCount stays 0 and every new
                    // row is marked.
                    modelsCount = Math.Min(lModels.Count, oldModels.Count);
                    for (int i = 0; i < modelsCount; i++)
                    {
                        InterfaceMappingViewModel oldModel = oldModels[i];
                        InterfaceMappingViewModel newModel = lModels[i];
                        if ((oldModel.Patched == true) || 
                            (newModel.ConfiguredInterfaceIndex != oldModel.ConfiguredInterfaceIndex) || 
                            (!Object.Equals(newModel.IpAddress, oldModel.IpAddress)))
                        {
                            newModel.Patched = true;
                        }
                    }
                }

                for (int i = modelsCount; i < lModels.Count; i++)
                {
                    lModels[i].Patched = true;
                }

                IPAddress netmask = IPAddress.Any;
                UInt16 mtu = 0;
                // Same majority MTU and netmask rule as the selection handler, with a length of 0
                // shown as 24.
                GetConfiguredNetworkSettings(lModels, out netmask, out mtu);
                int netmaskLength = ClusterNetworkConfig.GetNetmaskLength(netmask);
                if (netmaskLength == 0)
                {
                    netmaskLength = 24;
                }

                ShowNetworkIPConfig(true, netmaskLength);

                // The VLAN fields are reset to their defaults here, matching the Private branch of
                // the selection handler.
                myNetworkVlanEnable.IsChecked = false;
                myNetworkVlanIdUpDown.Value = 2;
                myNetworkMTUTextBox.Text = "";
                myNetworkVLANPanel.Visibility = Visibility.Collapsed;

                myNetworkVlanEnable.Visibility = Visibility.Collapsed;
                myNetworkAutofillPrivateButton.Visibility = Visibility.Visible;

                myNetworkInterfaceGridViewText.Text = "Node configuration";
                myNetworkInterfaceGridView.ItemsSource = lModels;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnAutofillPrivateNetwork] " + exc);
                Common.Alert(exc);
            }
        }

        #endregion

        #region Filesystem/IP management

        /// <summary>
        /// Rebuilds the file-system tree. The root is the cluster, it has one child per domain, and
        /// each domain has one grandchild per public IP slot that holds an address. Each slot
        /// item's Tag is the slot index as an Int32, which is how the right-click handler
        /// recognises it. The config is stored in the tree's Tag for OnAddPublicIPs.
        /// </summary>
        internal void UpdateNetworkConfigFilesystemFields(ClusterNode theClusterNode, ClusterNetworkConfig theConfig)
        {
            myFilesystemsTreeView.Items.Clear();
            myFilesystemsTreeView.Tag = theConfig;

            myFilesystemGroupBox.Visibility = Visibility.Collapsed;
            RadTreeViewItem itemBase = new RadTreeViewItem();

            StackPanel clusterStackPanel = new StackPanel();
            clusterStackPanel.Orientation = Orientation.Horizontal;
            clusterStackPanel.Children.Add(Classes.Resources.GetImage20x20("black/GatewayCluster.png"));

            TextBlock clusterTextBlock = new TextBlock();
            clusterTextBlock.Text = theClusterNode.Name;
            clusterTextBlock.Margin = new Thickness(3.0D, 0.0D, 0.0D, 0.0D);
            clusterStackPanel.Children.Add(clusterTextBlock);

            itemBase.Header = clusterStackPanel;
            itemBase.Tag = theClusterNode.GatewayClusterNode;
            itemBase.EnsureVisible();
            itemBase.IsExpanded = true;
            myFilesystemsTreeView.Items.Add(itemBase);

            // Local factory that builds a tree item with a 20x20 icon, a title and a tag.
            Func<string, string, object, RadTreeViewItem> function = delegate(string title, string imagePath, object tag)
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Horizontal;

                Image image = Classes.Resources.GetImage20x20(imagePath);
                image.Opacity = 1;
                stackPanel.Children.Add(image);

                TextBlock textBlock = new TextBlock();
                textBlock.Text = title;
                textBlock.Margin = new Thickness(3.0D, 0.0D, 0.0D, 0.0D);
                stackPanel.Children.Add(textBlock);

                return new RadTreeViewItem
                {
                    Header = stackPanel,
                    Tag = tag,
                    Foreground = System.Windows.Media.Brushes.Black,
                    MinHeight = 21
                };
            };

            foreach (GatewayDomain filesystem in GetAllDomains(theClusterNode))
            {
                RadTreeViewItem filesystemItem = function(filesystem.Name, "black/Domain.png", filesystem);
                filesystemItem.IsExpanded = true;
                filesystemItem.EnsureVisible();

                // A slot whose PublicIP is 0 is skipped. The loop index i is kept as the item's
                // tag, so the item maps back to its slot.
                GatewayPublicIP publicIps = theConfig.GetFsClusterConfig(filesystem.DomainId);
                for (int i = 0; i < publicIps.IPs.Length; i++)
                {
                    if (publicIps.IPs[i].PublicIP != 0)
                    {
                        // The label uses the name of the Public network with the slot's NetworkId,
                        // looked up on the myClusterNode field rather than on the theClusterNode
                        // parameter.
                        String itemName = GetFilesystemIPItemName(ClusterNetworkConfig.FindClusterNetwork(myClusterNode.GatewayClusterNode, publicIps.IPs[i].NetworkId, GatewayClusterNetworkType.Public).Name,
                            publicIps.IPs[i].PublicIP, publicIps.IPs[i].FilesystemNetmask);

                        RadTreeViewItem ipItem = function(itemName, "black/Network.png", i);
                        filesystemItem.Items.Add(ipItem);
                    }
                }

                itemBase.Items.Add(filesystemItem);
            }
        }

        /// <summary>
        /// Right-click handler for the file-system tree. A domain item gets menu entry 0 and an IP
        /// slot item (tagged with an Int32) gets entry 1. The menu is cleared first, as in the
        /// networks tree.
        /// </summary>
        void OnClickFilesystemsTreeView(object theSender, System.Windows.Input.MouseButtonEventArgs theE)
        {
            try
            {
                RadTreeViewItem senderItem = theSender as RadTreeViewItem;

                if (senderItem.ParentTreeView != myFilesystemsTreeView)
                {
                    return;
                }

                myNetworkFilesystemsContextMenu.Items.Clear();
                if (theE.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    if (myNetworkFilesystemsContextMenu != null)
                    {
                        if (senderItem.Tag.GetType() == typeof(GatewayDomain))
                        {
                            myNetworkFilesystemsContextMenu.Items.Add(myNetworkFilesystemsMenuItems[0]);
                            senderItem.IsSelected = true;
                            theE.Handled = true;
                        }
                        else if (senderItem.Tag.GetType() == typeof(System.Int32))
                        {
                            myNetworkFilesystemsContextMenu.Items.Add(myNetworkFilesystemsMenuItems[1]);
                            senderItem.IsSelected = true;
                            theE.Handled = true;
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnClickFilesystemsTreeView] " + exc);
            }
        }

        /// <summary>
        /// Opens the panel for adding a set of public IPs to the selected domain. Nothing happens
        /// without a selected domain item and a ClusterNetworkConfig in the tree's Tag.
        /// </summary>
        void OnAddPublicIPs(object theSender, RoutedEventArgs theE)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("[ServerClusterConfigControl::OnAddPublicIPs]");

                GatewayDomain filesystemDomain = null;
                RadTreeViewItem item = myFilesystemsTreeView.SelectedItem as RadTreeViewItem;
                if (item != null)
                {
                    filesystemDomain = item.Tag as GatewayDomain;
                }

                ClusterNetworkConfig config = myFilesystemsTreeView.Tag as ClusterNetworkConfig;
                if (filesystemDomain == null || config == null)
                {
                    return;
                }

                String errorString = "";
                // A negative slot index, or one at or above ClusterNetworkConfig.MaxPublicIPs,
                // stops the operation with a warning instead of opening the panel.
                int nextPublicIPIndex = config.GetNextPublicIPIndex(filesystemDomain.DomainId);
                if (nextPublicIPIndex < 0)
                {
                    errorString = "IPs cannot be added. Refresh and try again.";                    
                }                
                else if (nextPublicIPIndex >= ClusterNetworkConfig.MaxPublicIPs)
                {
                    errorString = "File system can have max 8 sets of IPs.";
                }

                if (!String.IsNullOrEmpty(errorString))
                {                    
                    new WarningWindow(myClusterNode.Name, "Add public IPs", errorString)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();

                    return;
                }                

                // Add grid view rows
                List<PublicIpViewModel> lPublicIPModels = new List<PublicIpViewModel>();
                // Builds one PublicIpViewModel per server for the chosen slot index. The first
                // server that is not responding aborts with a warning, before the grid is changed.
                foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfigTuple in config.ServerNetworkConfigs)
                {
                    ServerNode serverNode = serverNetworkConfigTuple.Item1;
                    GatewayNetworkConfig serverNetworkConfig = serverNetworkConfigTuple.Item2;

                    
                    // The first node that is not responding stops the operation, and the panel
                    // is not opened.
                    if (!serverNode.GatewayNode.Management.IsResponding)
                    {
                        new WarningWindow(myClusterNode.Name, "Add public IPs", "All nodes must be available before the IPs can be removed.")
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = Application.Current.MainWindow
                        }.ShowDialog();

                        return;
                    }

                    GatewayPublicIP publicIps = ClusterNetworkConfig.GetGatewayPublicIP(filesystemDomain.DomainId, serverNetworkConfig);
                    lPublicIPModels.Add(new PublicIpViewModel(serverNode.GatewayNode, serverNetworkConfig, publicIps, nextPublicIPIndex));                    
                }

                // The slot index is passed on so the grid columns can match that slot.
                SetFilesystemIPColumnsVisibility(nextPublicIPIndex, false);
                myFilesystemIPGridView.ItemsSource = lPublicIPModels;


                myFilesystemNetworkComboBox.Items.Clear();
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                // The network combo lists only Public networks, stores each one's NetworkId in the
                // item Tag and preselects the first one. If there is none, it is left with no
                // selection.
                lock (gatewayClusterNode.Networks)
                {                
                    foreach (GatewayClusterNetwork network in gatewayClusterNode.Networks)
                    {                        
                        if (network.Type == GatewayClusterNetworkType.Public)
                        {
                            RadComboBoxItem comboBoxItem = new RadComboBoxItem();
                            comboBoxItem.Content = network.Name;
                            comboBoxItem.Tag = network.NetworkId;
                            myFilesystemNetworkComboBox.Items.Add(comboBoxItem);
                        }
                    }                    


                    if (myFilesystemNetworkComboBox.Items.Count > 0)
                    {
                        myFilesystemNetworkComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        myFilesystemNetworkComboBox.SelectedItem = null;
                    }
                }

                // The advanced settings are reset, so each new add starts collapsed with an empty
                // gateway.
                myAdvancedNetworkCheckbox.IsChecked = false;
                myAdvancedNetworkPanel.Visibility = Visibility.Collapsed;
                myFilesystemGatewayText.Text = "";


                // The netmask combo is filled from an empty mask array with 24 as its default. Its
                // Tag remembers the selected item, and the fsmask combo is then refilled from that
                // netmask, also with 24.
                int[] lMaskArray = {};                                    
                PopulateMaskComboBox(myFilesystemNetmaskComboBox, lMaskArray, 24);                                
                myFilesystemNetmaskComboBox.Tag = myFilesystemNetmaskComboBox.SelectedItem;    

                RefillFsMaskFromNetmask(myFilesystemNetmaskComboBox, myFilesystemFsmaskComboBox, 24);
                

                myFilesystemGroupBox.Header = filesystemDomain.Name + ": add public IPs";                
                myFilesystemIPApplyButton.Content = "Add";

                // Switches the group box to the IP panel with an Add button and hides the common
                // settings panel and its apply button.
                myFilesystemIPApplyButton.Visibility = Visibility.Visible;
                myFilesystemCommonApplyButton.Visibility = Visibility.Collapsed;
                myFilesystemCommonPanel.Visibility = Visibility.Collapsed;
                myFilesystemIPPanel.Visibility = Visibility.Visible;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnAddPublicIPs] " + exc);
                Common.Alert(exc);
            }
        }

        #endregion
    }
}
