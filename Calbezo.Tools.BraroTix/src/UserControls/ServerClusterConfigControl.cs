/*
 * Runs the event handlers of a WPF control that edits the network and time settings of a cluster's
 * servers through a management API. The server handlers read the selected tree item of
 * myServersTreeView: its DataContext holds a tuple of ServerNode and GatewayNetworkConfig, and its
 * Tag holds the chosen GatewayNetworkInfo. Other state lives in control Tags: myServerNTP and
 * myServerStaticNetwork keep the last loaded values, myNetworksTreeView keeps the
 * ClusterNetworkConfig, and myNetworkGroupBox keeps the network being added. Each handler
 * validates input, asks for confirmation where needed, calls ModifyNetworkInterface or
 * ModifyNtpServer, and reports each result in a modal window. After a successful change it calls
 * ForceRedrawNetwork. Network removal instead builds a list of NetworkTask items and passes it to
 * ShowConfigNodesDialog.
 */
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterConfigControl.xaml
    /// </summary>
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Applies gateway, DNS and NTP changes to the selected server. The new values are compared
        /// with the loaded values kept in control Tags, so only settings that differ are sent.
        /// Network settings go first and NTP second, and any failure returns at once. Exceptions
        /// are only traced, so the user sees no dialog when one is thrown.
        /// </summary>
        private void OnApplyServer(object theSender, RoutedEventArgs theE)
        {
            try
            {
                ServerNode serverNode = null;
                GatewayNetworkConfig networkConfig = null;

                // The node and its config come from the DataContext of the selected tree item. If
                // nothing is selected, or the item holds some other DataContext, both stay null
                // and the guard below returns.
                RadTreeViewItem selectedItem = myServersTreeView.SelectedItem as RadTreeViewItem;
                if (selectedItem != null)
                {
                    Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfigTag = selectedItem.DataContext as Tuple<ServerNode, GatewayNetworkConfig>;
                    if (serverNetworkConfigTag != null)
                    {
                        serverNode = serverNetworkConfigTag.Item1;
                        networkConfig = serverNetworkConfigTag.Item2;
                    }
                }

                if ((serverNode == null) || (networkConfig == null))
                {
                    // Something is wrong
                    return;
                }

                // A server without a GatewayNode has no ServerName to send the changes to, so the
                // handler stops here without any message.
                if (serverNode.GatewayNode == null)
                {
                    return;
                }

                // Check if inputs are valid
                string message = null;
                // The Tag holds the NTP value from the last load. A missing Tag is treated as "",
                // so any non-empty entry then counts as a change.
                string oldNTP = (myServerNTP.Tag as string);
                oldNTP = (oldNTP == null) ? "" : oldNTP;

                // The Tag of myServerStaticNetwork holds the management network's loaded config,
                // which is also the base for the subnet check and the change check.
                NetworkGatewayDNSConfig oldNetwork = myServerStaticNetwork.Tag as NetworkGatewayDNSConfig;
                IPAddress newGateway = IPAddress.Any, newDns = IPAddress.Any;

                // The checks run in order and only the first failure is reported. The subnet check
                // comes after the parse checks, so newGateway already holds a parsed address when
                // IsSameSubnet uses it.
                if (oldNetwork == null)
                {
                    message = "Invalid management network.";
                }
                else if (string.IsNullOrWhiteSpace(this.myServerNTP.Text))
                {
                    message = "NTP server cannot be empty.";
                }
                else if (!string.IsNullOrWhiteSpace(this.myServerDefaultGateway.Text) && !IPAddress.TryParse(this.myServerDefaultGateway.Text, out newGateway))
                {
                    message = "Default gateway is not a valid IP address.";
                }
                else if (!string.IsNullOrWhiteSpace(this.myServerDNS.Text) && !IPAddress.TryParse(this.myServerDNS.Text, out newDns))
                {
                    message = "DNS is not a valid IP address.";
                }
                else if (!string.IsNullOrWhiteSpace(this.myServerDefaultGateway.Text) && !ClusterNetworkConfig.IsSameSubnet(newGateway, oldNetwork.NetworkAddress, oldNetwork.Netmask))
                {
                    message = "Default gateway must be in the same subnet as the management network.";
                }

                // A validation failure shows one modal warning and returns before anything is sent
                // to the server.
                if (message != null)
                {
                    WarningWindow errorWindow = new WarningWindow(myClusterNode.Name, "Error", message);
                    errorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    errorWindow.Owner = System.Windows.Application.Current.MainWindow;
                    errorWindow.ShowDialog();
                    return;
                }

                bool networkChanged = false;

                // An IsInvalid loaded config always counts as changed, even when the entered
                // values match it. object.Equals also works when either value is null.
                if ((oldNetwork.IsInvalid) ||
                    (!object.Equals(oldNetwork.Gateway, newGateway)) ||
                    (!object.Equals(oldNetwork.DNS, newDns)))
                {
                    networkChanged = true;
                }

                bool ntpChanged = false;
                // string.Equals here is ordinal and case-sensitive, so a change in letter case or
                // in surrounding spaces also counts as a change.
                if (!oldNTP.Equals(this.myServerNTP.Text))
                {
                    ntpChanged = true;
                }

                // When nothing differs, the user is told so and no call is made.
                if ((!networkChanged) && (!ntpChanged))
                {
                    InfoWindow noChangeWindow = new InfoWindow(myClusterNode.Name, "Configure server", "There is no new configuration to apply.");
                    noChangeWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    noChangeWindow.Owner = System.Windows.Application.Current.MainWindow;
                    noChangeWindow.ShowDialog();
                    return;
                }

                string confirmText = "Are you sure you want to update server configuration?";
                ConfirmWindow confirmWindow = new ConfirmWindow(myClusterNode.Name, "Configure server", confirmText);
                confirmWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                confirmWindow.Owner = System.Windows.Application.Current.MainWindow;
                confirmWindow.ShowDialog();
                if (!confirmWindow.IsConfirm)
                {
                    return;
                }

                // Every cluster call below targets serverNode.GatewayNode.ServerName through this
                // cluster node.
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                ManagementError error = null;

                if (networkChanged)
                {
                    Trace.WriteLine("OnApplyServer: Gateway: " + newGateway.ToString() + "; DNS: " + newDns.ToString());

                    // Gateway and DNS are sent together in one mask, so each call writes both
                    // fields, even when only one of them changed.
                    uint interfaceFlags = (uint)(NetworkInterfaceIPFlags.Gateway |
                                                    NetworkInterfaceIPFlags.DNS);

                    // Before the new values are written, every other interface that still has a
                    // gateway or DNS gets both set to 0. The management interface is skipped, and
                    // the new values are written to it after the loop.
                    foreach (GatewayNetworkInfo @interface in networkConfig.Interfaces)
                    {
                        if (@interface == oldNetwork.Interface)
                        {
                            continue;
                        }

                        // Interfaces whose gateway and DNS are both already 0 cost no call.
                        if (@interface.Gateway != 0 || @interface.DnsServer != 0)
                        {
                            Trace.WriteLine("OnApplyServer: Clear config on interface " + @interface.Name);

                            NetworkConfiguration clearConfig = new NetworkConfiguration();
                            clearConfig.TargetName = @interface.Name;
                            clearConfig.DnsServer = 0;
                            clearConfig.Gateway = 0;
                            // If one clear fails, the handler returns. Interfaces cleared earlier
                            // in the loop stay cleared, and the new config is not written.
                            error = gatewayClusterNode.Cluster.ModifyNetworkInterface(serverNode.GatewayNode.ServerName,
                                                                            (NetworkInterfaceIPFlags)interfaceFlags,
                                                                            clearConfig);
                            if (error.Code != ManagementErrorCode.None)
                            {
                                Trace.WriteLine("OnApplyServer: Failed to clear config on interface " + @interface.Name + ": " + error.Message);

                                WarningWindow errorWindow = new WarningWindow(myClusterNode.Name, "Error", "Failed to update interface config.");
                                errorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                errorWindow.Owner = System.Windows.Application.Current.MainWindow;
                                errorWindow.ShowDialog();
                                return;
                            }
                        }
                    }

                    NetworkConfiguration newConfig = new NetworkConfiguration();
                    newConfig.TargetName = oldNetwork.Interface.Name;
                    newConfig.DnsServer = newDns.Address;
                    newConfig.Gateway = newGateway.Address;
                    error = gatewayClusterNode.Cluster.ModifyNetworkInterface(serverNode.GatewayNode.ServerName,
                                                                            (NetworkInterfaceIPFlags)interfaceFlags,
                                                                            newConfig);
                    // A failure here returns before the NTP step, so a pending NTP change is not
                    // sent.
                    if (error.Code != ManagementErrorCode.None)
                    {
                        WarningWindow errorWindow = new WarningWindow(myClusterNode.Name, "Error", "Failed to update interface config: " + error.Message);
                        errorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        errorWindow.Owner = System.Windows.Application.Current.MainWindow;
                        errorWindow.ShowDialog();
                        return;
                    }
                }

                // NTP is sent as the raw text, without trimming. The check above only rejects an
                // empty or whitespace-only entry.
                if (ntpChanged)
                {
                    Trace.WriteLine("OnApplyServer: NTP: " + this.myServerNTP.Text);
                    error = gatewayClusterNode.Cluster.ModifyNtpServer(serverNode.GatewayNode.ServerName, this.myServerNTP.Text);
                    if (error.Code != ManagementErrorCode.None)
                    {
                        WarningWindow errorWindow = new WarningWindow(myClusterNode.Name, "Error", "Failed to update NTP server: " + error.Message);
                        errorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        errorWindow.Owner = System.Windows.Application.Current.MainWindow;
                        errorWindow.ShowDialog();
                        return;
                    }
                }

                // The success message shows only when every requested change returned
                // ManagementErrorCode.None.
                InfoWindow infoWindow = new InfoWindow(myClusterNode.Name, "Configure server", "Node " + serverNode.Name + " updated successfully!");
                infoWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                infoWindow.Owner = System.Windows.Application.Current.MainWindow;
                infoWindow.ShowDialog();

                // The redraw reloads the tree, so the Tags compared above hold the new baseline on
                // the next apply.
                this.ForceRedrawNetwork();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnApplyServer] " + exception);
            }
        }

        /// <summary>
        /// Takes the selected interface online with the TakeOnline flag. The NetworkConfiguration
        /// carries only the target name.
        /// </summary>
        private void OnActivateServerInterface(object theSender, RoutedEventArgs theE)
        {
            try
            {
                Tuple<ServerNode, GatewayNetworkConfig> nodeConfig = null;
                GatewayNetworkInfo interfaceInfo = null;

                // The tree item's Tag holds the interface and its DataContext holds the owning
                // node and config.
                RadTreeViewItem selectedItem = myServersTreeView.SelectedItem as RadTreeViewItem;
                if (selectedItem != null)
                {
                    interfaceInfo = selectedItem.Tag as GatewayNetworkInfo;
                    nodeConfig = selectedItem.DataContext as Tuple<ServerNode, GatewayNetworkConfig>;
                }

                // Bitmask test: the Private bit alone decides the refusal, whatever other flags
                // are set.
                int interfaceFlags = (int)interfaceInfo.Flags;
                if ((interfaceFlags & (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Private) == (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Private)
                {
                    WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Error", "Private interface cannot be activated.");
                    windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    windowM.Owner = System.Windows.Application.Current.MainWindow;
                    windowM.ShowDialog();
                    return;
                }

                // If the selection lacks either part, the handler returns without a message.
                if ((interfaceInfo == null) || (nodeConfig == null))
                {
                    // Something is wrong
                    return;
                }

                ServerNode serverNode = nodeConfig.Item1;
                GatewayNetworkConfig networkConfig = nodeConfig.Item2;

                NetworkConfiguration config = new NetworkConfiguration();
                config.TargetName = interfaceInfo.Name;

                // The call goes through the cluster's management API to the node's gateway server
                // name.
                ManagementError error = myClusterNode.GatewayClusterNode.Cluster.ModifyNetworkInterface(
                                                        serverNode.GatewayNode.ServerName,
                                                        NetworkInterfaceIPFlags.TakeOnline,
                                                        config);
                // An error code is reported as "unable to verify", and the user is asked to
                // refresh, because the interface state is then unknown.
                if (error.Code != ManagementErrorCode.None)
                {
                    WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Error", "Unable to verify if interface " + interfaceInfo.Name + " was activated. Please refresh the tool.");
                    windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    windowM.Owner = System.Windows.Application.Current.MainWindow;
                    windowM.ShowDialog();
                    return;
                }

                InfoWindow infoWindow = new InfoWindow(myClusterNode.Name, "Activate interface", "Interface " + interfaceInfo.Name + " is UP!");
                infoWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                infoWindow.Owner = System.Windows.Application.Current.MainWindow;
                infoWindow.ShowDialog();

                // The tree is redrawn so the new interface state shows.
                this.ForceRedrawNetwork();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnActivateServerInterface] " + exception);
            }
        }

        /// <summary>
        /// Changes the MTU of the selected interface. Management interfaces are refused, and VLAN
        /// limits are checked against the parent interface.
        /// </summary>
        private void OnApplyServerInterface(object theSender, RoutedEventArgs theE)
        {
            try
            {
                Tuple<ServerNode, GatewayNetworkConfig> nodeConfig = null;
                GatewayNetworkInfo interfaceInfo = null;

                RadTreeViewItem selectedItem = myServersTreeView.SelectedItem as RadTreeViewItem;
                if (selectedItem != null)
                {
                    interfaceInfo = selectedItem.Tag as GatewayNetworkInfo;
                    nodeConfig = selectedItem.DataContext as Tuple<ServerNode, GatewayNetworkConfig>;
                }

                // Bitmask test on the Management bit. The same interfaceFlags value is used again
                // below for the VLAN bit.
                int interfaceFlags = (int)interfaceInfo.Flags;
                if ((interfaceFlags & (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Management) == (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Management)
                {
                    WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Error", "Management interface cannot be modified.");
                    windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    windowM.Owner = System.Windows.Application.Current.MainWindow;
                    windowM.ShowDialog();
                    return;
                }

                if ((interfaceInfo == null) || (nodeConfig == null))
                {
                    // Something is wrong
                    return;
                }

                // A blank MTU field leaves newMTU at 0. It then skips the parse check and is
                // compared with the current MTU like any other value.
                ushort newMTU = 0;
                if (!string.IsNullOrWhiteSpace(this.myInterfaceMTU.Text))
                {
                    // TryParse into ushort accepts only 0 through 65535, and 0 is rejected here.
                    // For example, "70000" and "0" both show "Invalid MTU.", while "9000" passes.
                    if ((!UInt16.TryParse(this.myInterfaceMTU.Text, out newMTU)) || (newMTU == 0))
                    {
                        WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Error", "Invalid MTU.");
                        windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        windowM.Owner = System.Windows.Application.Current.MainWindow;
                        windowM.ShowDialog();
                        return;
                    }
                }

                ServerNode serverNode = nodeConfig.Item1;
                GatewayNetworkConfig networkConfig = nodeConfig.Item2;

                // Nothing is sent when the MTU is unchanged, but the success message is still
                // shown.
                if (interfaceInfo.MTU != newMTU)
                {
                    // An interface that has VLANs on it asks for confirmation, since a lower MTU
                    // also affects them. The parent check in the else branch is then skipped.
                    if (GetVlans(interfaceInfo, networkConfig).Count > 0)
                    {
                        ConfirmWindow confirm = new ConfirmWindow(myClusterNode.Name, "Configure interface", "MTU on VLANs will be affected if the new MTU is less than what they have configured. Do you want to continue?");
                        confirm.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        confirm.Owner = System.Windows.Application.Current.MainWindow;
                        confirm.ShowDialog();
                        if (!confirm.IsConfirm)
                        {
                            return;
                        }
                    }
                    else if (
                        ((interfaceFlags & (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) == (int)TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) &&
                        (interfaceInfo.ParentIndex > -1)
                        )
                    {
                        // ParentIndex is an index into networkConfig.Interfaces. It is used only
                        // when the VLAN flag is set and the index is 0 or more.
                        GatewayNetworkInfo parentInterface = networkConfig.Interfaces[interfaceInfo.ParentIndex];
                        // The value may equal the parent's MTU but not exceed it. For example,
                        // with a parent MTU of 1500, 1500 passes and 9000 is refused.
                        if (newMTU > parentInterface.MTU)
                        {
                            WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Error", "MTU must be less or equal to parent MTU.");
                            windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                            windowM.Owner = System.Windows.Application.Current.MainWindow;
                            windowM.ShowDialog();
                            return;
                        }
                    }

                    GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;

                    NetworkConfiguration config = new NetworkConfiguration();
                    config.TargetName = interfaceInfo.Name;
                    config.MTU = newMTU;

                    // The MTU goes through StatusMonitor.BootstrapManagement addressed by
                    // serverNode.ServerName, not through the cluster call used by the other
                    // handlers, and only the MTU flag is set.
                    ManagementError error = StatusMonitor.BootstrapManagement.ModifyNetworkInterface(serverNode.ServerName, NetworkInterfaceIPFlags.MTU, config);
                    if (error.Code != ManagementErrorCode.None)
                    {
                        WarningWindow errorWindow = new WarningWindow(myClusterNode.Name, "Error", "Failed to change MTU: " + error.Message);
                        errorWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        errorWindow.Owner = System.Windows.Application.Current.MainWindow;
                        errorWindow.ShowDialog();
                        return;
                    }
                }

                // The redraw after this message refreshes the tree with the new MTU.
                InfoWindow infoWindow = new InfoWindow(myClusterNode.Name, "Configure interface", "Interface " + interfaceInfo.Name + " updated successfully!");
                infoWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                infoWindow.Owner = System.Windows.Application.Current.MainWindow;
                infoWindow.ShowDialog();

                this.ForceRedrawNetwork();
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnApplyServerInterface] " + exception);
            }
        }

        /// <summary>
        /// Both add handlers open the same add-network form and differ only in the network type
        /// passed.
        /// </summary>
        private void OnAddPublicNetwork(object theSender, RoutedEventArgs theE)
        {
            ShowAddNetwork(GatewayClusterNetworkType.Public);
        }

        private void OnAddAntivirusNetwork(object theSender, RoutedEventArgs theE)
        {
            ShowAddNetwork(GatewayClusterNetworkType.Antivirus);
        }

        /// <summary>
        /// Blocks the calling thread until myIsLoaded is true. Each pass calls Common.DoEvents and
        /// sleeps 25 ms, and then the Public add form opens.
        /// </summary>
        public void ShowCreatePublicNetworkAfterLoadingDone()
        {
            while (!myIsLoaded)
            {
                Common.DoEvents();
                Thread.Sleep(25);
            }
            ShowAddNetwork(GatewayClusterNetworkType.Public);
        }

        /// <summary>
        /// Fills the shared network group box for adding a new network of the given type. The new
        /// network object is stored in the box's Tag, where the apply step can read it.
        /// </summary>
        public void ShowAddNetwork(GatewayClusterNetworkType theType)
        {
            // The cluster config is read from the networks tree's Tag. Without it there are no
            // nodes to list, so the form is not opened.
            ClusterNetworkConfig clusterNetworkConfig = myNetworksTreeView.Tag as ClusterNetworkConfig;
            if (clusterNetworkConfig == null)
            {
                // Something is wrong
                return;
            }

            // One row per server is built with -1 as the network id, so each row starts with no
            // existing network mapped.
            List<InterfaceMappingViewModel> dataSource = new List<InterfaceMappingViewModel>();
            GatewayClusterNetwork gatewayClusterNetwork = new GatewayClusterNetwork();

            // Collect node config
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfig in clusterNetworkConfig.ServerNetworkConfigs)
            {
                ServerNode serverNode = serverNetworkConfig.Item1;
                GatewayNetworkConfig networkConfig = serverNetworkConfig.Item2;

                InterfaceMappingViewModel vm = new InterfaceMappingViewModel(serverNode, networkConfig, theType, -1);

                dataSource.Add(vm);
            }

            // Set stuff up
            if (theType == GatewayClusterNetworkType.Public)
            {
                // Public networks need a name from the user, so the field is cleared, enabled and
                // tinted. ShowNetworkIPConfig is called with false and 0 for this type.
                myNetworkGroupBox.Header = "Add Public Network";
                myNetworkNameTextBox.Text = "";
                myNetworkNameTextBox.IsEnabled = true;
                myNetworkNameTextBox.Background = System.Windows.Media.Brushes.LightPink;
                this.ShowNetworkIPConfig(false, 0);
            }
            else
            {
                if (theType == GatewayClusterNetworkType.Antivirus)
                {
                    myNetworkGroupBox.Header = "Add Antivirus Network";
                    myNetworkNameTextBox.Text = "Antivirus";
                }
                // For any other type the name field is locked. Only Antivirus sets a header and a
                // name, so other types keep the header and name text left from earlier use.
                myNetworkNameTextBox.IsEnabled = false;
                myNetworkNameTextBox.Background = System.Windows.Media.Brushes.White;
                this.ShowNetworkIPConfig(true, 24);
            }
            // The VLAN option is reset to unchecked with its panel hidden, and the VLAN id starts
            // at 2. The MTU field starts blank.
            myNetworkAutofillPrivateButton.Visibility = Visibility.Collapsed;
            myNetworkVlanEnable.Visibility = Visibility.Visible;
            myNetworkVlanEnable.IsChecked = false;
            myNetworkVLANPanel.Visibility = Visibility.Collapsed;
            myNetworkVlanIdUpDown.Value = 2;
            myNetworkMTUTextBox.Text = "";

            myNetworkInterfaceGridViewText.Text = "Node configuration";
            myNetworkInterfaceGridView.ItemsSource = dataSource;

            // NetworkId and VlanId are -1 and Name is empty, which marks a network not yet
            // created. The button reads "Add" for this mode.
            gatewayClusterNetwork.NetworkId = -1;
            gatewayClusterNetwork.VlanId = -1;
            gatewayClusterNetwork.Name = "";
            gatewayClusterNetwork.Type = theType;
            myNetworkGroupBox.Tag = gatewayClusterNetwork;
            myNetworkGroupBox.Visibility = Visibility.Visible;
            myNetworkApplyButton.Content = "Add";

            // Focus is queued at Input priority, which is lower than the layout and render
            // priorities. The box, just made visible, is laid out before the focus call runs.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(()
            =>
            {
                myNetworkNameTextBox.Focus();
                System.Windows.Input.Keyboard.Focus(myNetworkNameTextBox);
            }));
        }

        /// <summary>
        /// Removes the selected cluster network by building one task per node that has the network
        /// and then one cluster-level task. Every task runs in the config-nodes dialog.
        /// </summary>
        private void OnRemoveNetwork(object theSender, RoutedEventArgs theE)
        {
            try
            {
                ClusterNetworkConfig clusterNetworkConfig = myNetworksTreeView.Tag as ClusterNetworkConfig;
                RadTreeViewItem selectedItem = myNetworksTreeView.SelectedItem as RadTreeViewItem;
                // The Tag must be exactly GatewayClusterNetwork, so a subclass fails this test. A
                // null Tag throws, and the exception reaches the catch below.
                if ((clusterNetworkConfig == null) || (selectedItem == null) ||
                    (selectedItem.Tag.GetType() != typeof(GatewayClusterNetwork)))
                {
                    // Something is wrong
                    return;
                }

                GatewayClusterNetwork clusterNetwork = (GatewayClusterNetwork)selectedItem.Tag;

                string cannotRemoveNetworkMessage = null;
                // Private and Management networks are refused outright. Any other type needs every
                // node's management to respond, and the first node that does not stops the search.
                if (clusterNetwork.Type == GatewayClusterNetworkType.Private)
                {
                    cannotRemoveNetworkMessage = "Private network cannot be removed.";
                }
                else if (clusterNetwork.Type == GatewayClusterNetworkType.Management)
                {
                    cannotRemoveNetworkMessage = "Management network cannot be removed.";
                }
                else
                {
                    foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfig in clusterNetworkConfig.ServerNetworkConfigs)
                    {
                        if (!serverNetworkConfig.Item1.GatewayNode.Management.IsResponding)
                        {
                            cannotRemoveNetworkMessage = "All nodes must be available before the network can be removed.";
                            break;
                        }
                    }
                }

                if (cannotRemoveNetworkMessage != null)
                {
                    WarningWindow windowM = new WarningWindow(myClusterNode.Name, "Remove network", cannotRemoveNetworkMessage);
                    windowM.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    windowM.Owner = System.Windows.Application.Current.MainWindow;
                    windowM.ShowDialog();
                    return;
                }

                List<ServerNode> networkList = new List<ServerNode>();
                List<NetworkTask> networkTaskList = new List<NetworkTask>();

                foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfig in clusterNetworkConfig.ServerNetworkConfigs)
                {
                    ServerNode serverNode = serverNetworkConfig.Item1;
                    GatewayNetworkConfig networkConfig = serverNetworkConfig.Item2;

                    // The view model finds which interface on this node carries the network. A
                    // ConfiguredInterfaceIndex of -1 means the node has no such network and gets
                    // no task.
                    InterfaceMappingViewModel interfaceSelected = new InterfaceMappingViewModel(serverNode, networkConfig, clusterNetwork.Type, clusterNetwork.NetworkId);

                    if (interfaceSelected.ConfiguredInterfaceIndex == -1)
                    {
                        // No network on that node, skip it
                    }
                    else
                    {
                        // The node task uses the configured interface index for both index
                        // arguments, and the IP comes from ClusterNetworkConfig.GetNetworkIP for
                        // this network type.
                        NetworkConfigData nodeData = new NetworkConfigData(networkConfig, interfaceSelected.ConfiguredInterfaceIndex, interfaceSelected.ConfiguredInterfaceIndex, 0, -1, clusterNetwork, false, false, true);
                        nodeData.IP = ClusterNetworkConfig.GetNetworkIP(serverNode, clusterNetwork.Type);

                        NetworkTask networkTask = new NetworkTask(NetworkConfigManager.ConfigureNodeNetwork, serverNode, nodeData);
                        networkTask.ViewModel.SetDescription("Remove network on node " + serverNode.NodeName);
                        // Only Public networks add the node to networkList, which is passed to the
                        // dialog. Other types give an empty node list.
                        if (clusterNetwork.Type == GatewayClusterNetworkType.Public)
                        {
                            networkList.Add(serverNode);
                        }
                        networkTaskList.Add(networkTask);
                    }
                }

                if (networkTaskList.Count > 0)
                {
                    // Of the types that reach this point, Antivirus asks first whether to proceed,
                    // since the affected servers need a reboot. The reboot prompt appears only
                    // when at least one node task exists.
                    if ((clusterNetwork.Type == GatewayClusterNetworkType.Antivirus) ||
                        (clusterNetwork.Type == GatewayClusterNetworkType.Management))
                    {
                        string confirmMessage = "After the network has been removed you need to reboot the affected servers for the changes to take effect. Do you want to continue?";
                        ConfirmWindow confirmWindow = new ConfirmWindow(myClusterNode.Name, "Remove network", confirmMessage);
                        confirmWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        confirmWindow.Owner = System.Windows.Application.Current.MainWindow;
                        confirmWindow.ShowDialog();
                        if (!confirmWindow.IsConfirm)
                        {
                            return;
                        }
                    }
                }

                // The cluster-level task has no node config and -1 indexes, and it is added after
                // all node tasks, so it comes last in the list.
                NetworkConfigData networkData = new NetworkConfigData(null, -1, -1, 0, -1, clusterNetwork, false, false, true);

                NetworkTask clusterNetworkTask = new NetworkTask(NetworkConfigManager.ConfigureClusterNetwork, networkData);
                clusterNetworkTask.ViewModel.SetDescription("Remove network " + clusterNetwork.Name);
                networkTaskList.Add(clusterNetworkTask);

                string clusterStatus = "Remove network " + clusterNetwork.Name;
                // The task list goes to the dialog even when it holds only the cluster task, that
                // is, when no node had the network configured.
                ShowConfigNodesDialog(clusterStatus, "Remove network", myClusterNode, networkList, networkTaskList, true);
            }
            catch (Exception exception)
            {
                // Unlike the other handlers, this one also alerts the user. The trace label reads
                // OnDeleteNetwork.
                Trace.WriteLine("[ServerClusterConfigControl::OnDeleteNetwork] " + exception);
                Common.Alert(exception);
            }
        }
    }
}
