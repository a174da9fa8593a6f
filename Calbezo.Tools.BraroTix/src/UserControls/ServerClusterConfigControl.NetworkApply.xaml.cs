/*
 * Applies edits from a cluster configuration screen: the settings of a cluster network, and the
 * file system host, DNS and public IP settings of a domain. Each apply handler reads the current
 * tree selection, grid rows and input controls, and stops with a WarningWindow at the first
 * validation error. It then builds a list of NetworkTask objects, with an optional cluster-level
 * task first and then one task per changed node, and collects the servers that will need a
 * restart. Warnings from validation and reboot notices come up as ConfirmWindow prompts, and
 * declining any of them aborts. Otherwise the titles, the restart list and the tasks go to
 * ShowConfigNodesDialog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Timers;
using System.Xml.Serialization;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for ServerClusterConfigControl.xaml
	/// </summary>
	public partial class ServerClusterConfigControl
	{
        /// <summary>
        /// Validates the network in the group box and turns it into tasks. Before any task is
        /// built, it writes the new name and VLAN ID into that GatewayClusterNetwork object, so the
        /// object keeps those values even if a later confirmation is declined.
        /// </summary>
        private void OnApplyNetwork(object theSender, System.Windows.RoutedEventArgs theE)
        {
            ClusterNetworkConfig networkConfig = myNetworksTreeView.Tag as ClusterNetworkConfig;
            var ipMappings = myNetworkInterfaceGridView.ItemsSource as List<InterfaceMappingViewModel>;
            // Returns without a message unless all three sources are present. The group box tag
            // must be exactly GatewayClusterNetwork, because the check compares types and does not
            // accept a derived type.
            if (networkConfig == null || ipMappings == null || myNetworkGroupBox.Tag.GetType() != typeof(GatewayClusterNetwork))
            {
                return;
            }

            var network = (GatewayClusterNetwork)myNetworkGroupBox.Tag;

            // A private network cannot change while any server still shares its management and
            // private IP. The static Equals treats two nulls as equal, so a server that has
            // neither IP is counted too.
            if (network.Type == GatewayClusterNetworkType.Private)
            {
                int sameIpCount = 0;
                foreach (var mapping in ipMappings)
                {
                    IPAddress managementIp = ClusterNetworkConfig.GetNetworkIP(mapping.Server, GatewayClusterNetworkType.Management);
                    IPAddress privateIp = ClusterNetworkConfig.GetNetworkIP(mapping.Server, GatewayClusterNetworkType.Private);
                    if (Equals(managementIp, privateIp))
                    {
                        sameIpCount++;
                    }
                }
                if (sameIpCount > 0)
                {
                    new WarningWindow(myClusterNode.Name, "Network error", "You need to set a new management IP on " + sameIpCount + " node(s) before the private network can be modified."){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                    return;
                }
            }

            // Here -1 means no VLAN and an MTU of 0 means the MTU is left as it is. The MTU box is
            // read only when VLAN is enabled: blank keeps 0, "1500" gives 1500, and "0", "abc" or
            // "70000" (above ushort range) are rejected.
            short vlanId = -1;
            ushort mtu = 0;
            if (myNetworkVlanEnable.IsChecked == true)
            {
                vlanId = (short)myNetworkVlanIdUpDown.Value.Value;
                if (!string.IsNullOrWhiteSpace(myNetworkMTUTextBox.Text))
                {
                    if (!ushort.TryParse(myNetworkMTUTextBox.Text, out mtu) || mtu == 0)
                    {
                        new WarningWindow(myClusterNode.Name, "Network error", "Invalid MTU."){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                        return;
                    }
                }
            }

            var gwCluster = myClusterNode.GatewayClusterNode;

            string name = myNetworkNameTextBox.Text;
            string description = null;
            IPAddress netmask = null;
            string validationError = null;
            string validationWarning = "";
            // Names must be non-blank and at most 15 characters, so a 16-character name is
            // rejected before any other check runs.
            if (string.IsNullOrWhiteSpace(name) || name.Length == 0)
            {
                validationError = "Name cannot be empty.";
            }
            else if (name.Length > 15)
            {
                validationError = "Name cannot exceed 15 characters.";
            }
            else
            {
                // Public networks check only that no other network (a different NetworkId) has the
                // same name, and they hold a lock on the shared Networks collection while doing
                // so. Their netmask stays null. The other types skip the name check and instead
                // need a netmask plus static IP validation.
                if (network.Type == GatewayClusterNetworkType.Public)
                {
                    lock (gwCluster.Networks)
                    {
                        foreach (var network1 in gwCluster.Networks)
                        {
                            if (network1.NetworkId != network.NetworkId && network1.Name.Equals(name))
                            {
                                validationError = "A network with that name already exists.";
                                break;
                            }
                        }
                    }
                }
                else
                {
                    var netmaskPrefix = myNetworkNetmaskComboBox.SelectedItem as RadComboBoxItem;
                    if (netmaskPrefix != null)
                    {
                        netmask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)netmaskPrefix.Tag);
                    }
                    if (netmask == null)
                    {
                        validationError = "Invalid netmask.";
                    }
                    else
                    {
                        string resultMessage;
                        bool match;
                        // On failure, match set to true turns the message into a warning that is
                        // confirmed later, and only if there are tasks to run. Otherwise the
                        // message is a hard error.
                        bool result = NetworkValidator.ValidateStaticIP(network.Type, ipMappings, netmask, vlanId, out resultMessage, out match);
                        if (!result)
                        {
                            if (match)
                            {
                                validationWarning = resultMessage;
                            }
                            else
                            {
                                validationError = resultMessage;
                            }
                        }
                    }
                }
            }
            
            // Only hard errors stop here. A warning in validationWarning is carried on to the
            // confirmation step.
            if (validationError != null)
            {
                new WarningWindow(myClusterNode.Name, "Network error", validationError){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                return;
            }

            bool add = false;
            bool configure = false;
            // NetworkId -1 marks a new network. A free ID is written straight into
            // network.NetworkId, from 1..64 for public networks and from 201..300 for the others.
            // An existing network gets a cluster task only if it is flagged as patched, renamed or
            // given a new VLAN ID. Otherwise description stays null and no cluster task is queued.
            if (network.NetworkId == -1)
            {
                if (network.Type == GatewayClusterNetworkType.Public)
                {
                    if (!ClusterNetworkConfig.GetFreeNetworkId(gwCluster, 1, 64, out network.NetworkId))
                    {
                        new WarningWindow(myClusterNode.Name, "Network error", "You cannot add more than 64 public networks."){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                        return;
                    }
                }
                else
                {
                    if (!ClusterNetworkConfig.GetFreeNetworkId(gwCluster, 201, 300, out network.NetworkId))
                    {
                        new WarningWindow(myClusterNode.Name, "Network error", "Failed to allocate a valid network ID."){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                        return;
                    }
                }
                add = true;
                description = "Add network " + name;
            }
            else if (myPatchedClusterNetworks || !network.Name.Equals(name) || network.VlanId != vlanId)
            {
                configure = true;
                description = "Configure network " + network.Name;
            }

            // oldName keeps the name from before the overwrite for the dialog title. A new network
            // has no earlier name, so the new name is used.
            string oldName = network.Name;
            if (add)
            {
                oldName = name;
            }
            // These writes happen before any NetworkConfigData is built, so the cluster task and
            // every node task carry the new name and VLAN ID.
            network.Name = name;
            network.VlanId = vlanId;

            var restartServers = new List<ServerNode>();
            var nodeTasks = new List<NetworkTask>();

            if (description != null)
            {
                // Cluster-level task with no node config and -1 interface indices. It is added
                // before the per-node tasks, so it comes first in the list.
                var nodeCfg = new NetworkConfigData(null, -1, -1, 0, -1, network, add, configure, false);
                var task = new NetworkTask(NetworkConfigManager.ConfigureClusterNetwork, nodeCfg);
                task.ViewModel.SetDescription(description);
                nodeTasks.Add(task);
            }

            foreach (var ipMapping in ipMappings)
            {
                var config = ipMapping.ConfiguredInterface;
                var iface = ipMapping.SelectedInterface;

                // A row is skipped when nothing changed. That means it is not patched, keeps its
                // configured interface, has no config or the same VLAN and either MTU 0 or an
                // equal MTU, keeps its initial IP, and, if it had an initial IP, keeps the
                // netmask. For public networks netmask is null, so a row with an initial IP is
                // skipped only if its InitialNetmask is also null.
                if (!ipMapping.Patched && ipMapping.Interface.Index == ipMapping.ConfiguredInterfaceIndex &&
                    (config == null || !(config.VlanId != vlanId || (mtu != 0 && mtu != config.MTU))) &&
                    Equals(ipMapping.IpAddress, ipMapping.InitialIpAddress) &&
                    (ipMapping.InitialIpAddress == null || Equals(netmask, ipMapping.InitialNetmask))) {
                    continue;
                }

                NetworkConfigData nodeCfg = null;
                // No selected interface means the network is being cleared from that node. This is
                // refused for management and private networks. The removal task passes -1 as the
                // new interface and the remove flag as true, and keeps the server's current IP for
                // this network type.
                if (iface == null) {
                    // Reset to "" so that the whitespace test below fires only for the two refused
                    // types. The error text from the earlier validation is no longer needed here.
                    validationError = "";
                    if (network.Type == GatewayClusterNetworkType.Management) {
                        validationError = "Management interface cannot cleared.";
                    }
                    else if (network.Type == GatewayClusterNetworkType.Private) {
                        validationError = "Private interface cannot be cleared.";
                    }

                    if (!string.IsNullOrWhiteSpace(validationError)) {
                        new WarningWindow(myClusterNode.GatewayClusterNode.Name, "Error", validationError){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                        return;
                    }

                    // Clearing a public network that has a configured interface needs that server
                    // restarted.
                    if (config != null && network.Type == GatewayClusterNetworkType.Public) {
                        restartServers.Add(ipMapping.Server);
                    }

                    nodeCfg = new NetworkConfigData(ipMapping.Config, ipMapping.ConfiguredInterfaceIndex, -1, 0, -1, network, false, false, true);
                    nodeCfg.IP = ClusterNetworkConfig.GetNetworkIP(ipMapping.Server, network.Type);
                
                } else {
                    // oldVlanId stays -1 when the row has no configuration, so any VLAN ID of 0 or
                    // above counts as new.
                    short oldVlanId = -1;
                    if (config != null) {
                        oldVlanId = config.VlanId;
                        // For public networks, moving to another interface or changing the VLAN ID
                        // needs a restart, and each such row adds its server once.
                        if (network.Type == GatewayClusterNetworkType.Public) {
                            if (ipMapping.ConfiguredInterfaceIndex != ipMapping.Interface.Index) {
                                restartServers.Add(ipMapping.Server);
                            }
                            else if (config.VlanId != vlanId) {
                                restartServers.Add(ipMapping.Server);
                            }
                        }
                    }

                    // get or create VLAN interface, if needed
                    if (network.Type != GatewayClusterNetworkType.Management && vlanId > -1 && vlanId != oldVlanId) {
                        // The parent is resolved by using ParentIndex as a position in
                        // Config.Interfaces, and this happens only when the selected interface is
                        // itself a VLAN interface.
                        var parentIface = iface;
                        // move over to parent interface, if needed
                        if (iface.VlanId > -1 && iface.ParentIndex > -1) {
                            parentIface = ipMapping.Config.Interfaces[iface.ParentIndex];
                        }

                        // does a VLAN interface with this ID exist?
                        foreach (var iface2 in ipMapping.Config.Interfaces) {
                            if (iface2.VlanId == vlanId && iface2.ParentIndex == parentIface.Index) {
                                iface = iface2;
                                break;
                            }
                        }

                        // For parents without the Slave flag, the generated VLAN interface name
                        // must fit in 15 characters. The first node that exceeds it aborts the
                        // whole apply.
                        if (((TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag)parentIface.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Slave) == 0) {
                            var name2 = ClusterNetworkConfig.GetVlanInterfaceName(parentIface.Name, vlanId);
                            if (name2.Length > 15)
                            {
                                validationError = "Node "+ipMapping.NodeName+": Invalid VLAN ID: the interface name "+name2+" will be longer than "+15+" characters.";
                                new WarningWindow(myClusterNode.GatewayClusterNode.Name, "Error", validationError){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                                return;
                            }
                        }
                    }

                    // get MTU parent interface, if needed
                    if (mtu > 0) {
                        var parentIface = iface;
                        // move over to parent interface, if needed
                        if (iface.VlanId > -1 && iface.ParentIndex > -1) {
                            parentIface = ipMapping.Config.Interfaces[iface.ParentIndex];
                        }
                        if (mtu > parentIface.MTU) {
                            validationError = "Node "+ipMapping.NodeName+": Invalid MTU: MTU must be less or equal to parent MTU ("+parentIface.MTU+").";
                            new WarningWindow(myClusterNode.GatewayClusterNode.Name, "Error", validationError){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                            return;
                        }
                    }

                    IPAddress ni = netmask;
                    IPAddress ip = ipMapping.IpAddress;

                    // Passes the old index (ConfiguredInterfaceIndex) and the new index
                    // (iface.Index) together with the MTU, VLAN ID and add/configure flags. The IP
                    // comes from the grid row, and the netmask is null for public networks.
                    nodeCfg = new NetworkConfigData(ipMapping.Config, ipMapping.ConfiguredInterfaceIndex, iface.Index, mtu, vlanId, network, add, configure, false);
                    nodeCfg.IP = ip;
                    nodeCfg.Netmask = ni;
                }

                var nodeTask = new NetworkTask(NetworkConfigManager.ConfigureNodeNetwork, ipMapping.Server, nodeCfg);
                if (add) {
                    nodeTask.ViewModel.SetDescription("Add network on node " + ipMapping.Server.NodeName);
                }
                else {
                    nodeTask.ViewModel.SetDescription("Configure network on node " + ipMapping.Server.NodeName);
                }
                nodeTasks.Add(nodeTask);
            }

            // str is the dialog title and includes the network name. str2 is the short action
            // caption, also used as the title of every confirmation window below.
            var str = "Configure network " + oldName;
            var str2 = "Configure network";
            if (add)
            {
                str = "Add network " + oldName;
                str2 = "Add network";
            }

            // Confirmations are asked only when there is at least one task. With no tasks, the
            // dialog below still opens with an empty task list.
            if (nodeTasks.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(validationWarning))
                {
                    ConfirmWindow w = new ConfirmWindow(myClusterNode.Name, str2, validationWarning + " Do you want to continue?"){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow};
                    w.ShowDialog();
                    if (!w.IsConfirm){
                        return;
                    }
                }

                // find whether management and private will be configured the same IP

                if (network.Type == GatewayClusterNetworkType.Management) {

                    // Unlike the earlier private-network check, this compares the IP edited in the
                    // grid with each server's current private IP. The first match is enough to ask
                    // for confirmation.
                    bool matching = false;
                    for (int i=0; i<ipMappings.Count; i++) {
                        IPAddress mip = ClusterNetworkConfig.GetNetworkIP(ipMappings[i].Server, GatewayClusterNetworkType.Private);
                        if (Equals(ipMappings[i].IpAddress, mip)) {
                            matching = true;
                            break;
                        }
                    }

                    if (matching) {
                        ConfirmWindow w = new ConfirmWindow(myClusterNode.Name, str2, "Management and private network uses the same IP. Changes to the management network might affect the private network. Do you want to continue?"){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow};
                        w.ShowDialog();
                        if (!w.IsConfirm){
                            return;
                        }
                    }
                }

                // validationError is reused as the reboot notice. Private, antivirus and
                // management changes need a reboot, and public networks do not, so for them no
                // prompt appears.
                validationError = null;
                if (network.Type == GatewayClusterNetworkType.Private
                    || network.Type == GatewayClusterNetworkType.Antivirus
                    || network.Type == GatewayClusterNetworkType.Management)
                {
                    if (add) {
                        validationError = "After the network has been added you need to reboot the affected servers for the changes to take effect. Do you want to continue?";
                    } else {
                        validationError = "After a successful update you need to reboot the affected servers for the changes to take effect. Do you want to continue?";
                    }
                }

                if (!string.IsNullOrWhiteSpace(validationError))
                {
                    ConfirmWindow w = new ConfirmWindow(myClusterNode.Name, str2, validationError){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow};
                    w.ShowDialog();
                    if (!w.IsConfirm){
                        return;
                    }
                }
            }
            // The last argument is true here and false in the file system handlers.
            ShowConfigNodesDialog(str, str2, myClusterNode, restartServers, nodeTasks, true);
        }

        /// <summary>
        /// Shows or hides the netmask panel together with the "IP" grid column. When the panel is
        /// shown, the mask combo box is rebuilt with an empty list of used IPs and
        /// theSelectedPrefix preselected.
        /// </summary>
        private void ShowNetworkIPConfig(bool theShow, int theSelectedPrefix)
        {
            if (!theShow)
            {
                myNetworkNetmaskPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                myNetworkNetmaskPanel.Visibility = System.Windows.Visibility.Visible;

                var usedIPs = new int[0];
                PopulateMaskComboBox(myNetworkNetmaskComboBox, usedIPs, theSelectedPrefix);
            }

            // Only the first column whose header equals "IP" is toggled, and the loop stops at
            // that column either way.
            foreach (GridViewColumn gridViewColumn in myNetworkInterfaceGridView.Columns)
            {
                if ("IP".Equals(gridViewColumn.Header))
                {
                    if (!theShow)
                    {
                        gridViewColumn.IsVisible = false;
                        break;
                    }
                    gridViewColumn.IsVisible = true;
                    break;
                }
            }
        
        }

        /// <summary>
        /// Applies each node's host name, the shared DNS and an optional primary-network choice to
        /// the selected domain. Any exception, including a missing tree selection in the cast
        /// below, is logged and shown through Common.Alert.
        /// </summary>
        private void OnApplyFilesystemCommon(object theSender, System.Windows.RoutedEventArgs theE)
        {
            try
            {
                Trace.WriteLine("OnApplyFilesystemCommon");
                var ipMappings = myFilesystemIPGridView.ItemsSource as List<PublicIpViewModel>;
                var domain = ((RadTreeViewItem)myFilesystemsTreeView.SelectedItem).Tag as GatewayDomain;
                if (domain == null)
                {
                    return;
                }
                // fsIndex 0 means the primary network is left unchanged. Otherwise it is the
                // position of the entry to move to the front.
                var fsIndex = 0;
                var fsSelected = myFilesystemPrimaryNetworkComboBox.SelectedItem as RadComboBoxItem;
                if (fsSelected != null)
                {
                    fsIndex = (int)fsSelected.Tag;
                }

                // Empty DNS text stays IPAddress.Any, that is 0.0.0.0. The background is reset to
                // white first so that an earlier error highlight clears. Row validation runs only
                // when the DNS text is usable.
                IPAddress dns = IPAddress.Any;
                myFilesystemDnsText.Background = System.Windows.Media.Brushes.White;
                bool valid = true;
                string message = "";
                if (!string.IsNullOrEmpty(myFilesystemDnsText.Text) && !IPAddress.TryParse(myFilesystemDnsText.Text, out dns)) {
                    valid = false;
                    message = "DNS must be empty or a valid IP.";
                    myFilesystemDnsText.Background = System.Windows.Media.Brushes.LightPink;
                }
                else if (!NetworkValidator.ValidatePublicIPFields(ipMappings, true, false, IPAddress.Any, out message))
                {
                    valid = false;
                }

                if (!valid)
                {
                    new WarningWindow(myClusterNode.Name, "Error", message){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                    return;
                }

                var nodeTasks = new List<NetworkTask>();
                var restartServers = new List<ServerNode>();
                foreach (var ipMapping in ipMappings)
                {
                    var ip = ipMapping.PublicIP;
                    var fsDns = Common.GetIPAddressFromServerName((uint)ip.Dns);
                    // A row is skipped only when no primary change is requested, the host name is
                    // the same and the stored DNS equals the new one.
                    if (fsIndex == 0 && string.Equals(ipMapping.Host, ip.HostName) && fsDns.Equals(dns)) {
                        continue;
                    }

                    var pip = ClusterNetworkConfig.GatewayPublicIPToMetadata(ip);
                    pip.ComputerName = ipMapping.Host;
                    pip.Dns = dns.Address;

                    var node = ipMapping.GatewayNode.ParentNode as ServerNode;
                    // Swaps the chosen entry into position 0. For example, fsIndex 2 exchanges
                    // IPs[0] and IPs[2]. A swap marks the server for restart. An fsIndex outside
                    // pip.IPs is ignored, but the task is still created.
                    if (fsIndex > 0 && fsIndex < pip.IPs.Length) {
                        var temp = pip.IPs[0];
                        pip.IPs[0] = pip.IPs[fsIndex];
                        pip.IPs[fsIndex] = temp;
                        restartServers.Add(node);
                    }

                    var nodeCfg = new FilesystemConfigData(domain.DomainId, false, ipMapping.GatewayNode, pip);
                    var task = new NetworkTask(NetworkConfigManager.ConfigureFilesystem, node, nodeCfg);
                    task.ViewModel.SetDescription("Configure file system on node " + ipMapping.NodeName);
                    nodeTasks.Add(task);
                }

                var str = "Configure file system " + domain.Name;
                ShowConfigNodesDialog(str, "Configure file system", myClusterNode, restartServers, nodeTasks, false);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnApplyFilesystemCommon] " + e);
                Common.Alert(e);
            }
        }

        /// <summary>
        /// Applies one public IP slot per row (FsIPIndex) for a domain. The tree selection is
        /// either the domain itself or an int-tagged child whose parent item holds the domain.
        /// </summary>
        private void OnApplyFilesystemIP(object theSender, System.Windows.RoutedEventArgs theE)
        {
            try
            {
                Trace.WriteLine("OnApplyFilesystemIP");
                var ipMappings = myFilesystemIPGridView.ItemsSource as List<PublicIpViewModel>;
                var selected = myFilesystemsTreeView.SelectedItem as RadTreeViewItem;
                GatewayDomain domain = null;
                if (selected.Tag.GetType() == typeof(GatewayDomain))
                {
                    domain = selected.Tag as GatewayDomain;
                }
                else if (selected.Tag.GetType() == typeof(int))
                {
                    var selectedParent = selected.ParentItem;
                    if (selectedParent != null && selectedParent.Tag != null)
                    {
                        domain = selectedParent.Tag as GatewayDomain;
                    }
                }

                if (domain == null)
                {
                    return;
                }

                var fsNetwork = myFilesystemNetworkComboBox.SelectedItem as RadComboBoxItem;
                int newNetworkId = -1;
                // Network, public netmask and file system netmask are all required. If any one is
                // missing, the method returns without a message.
                if (fsNetwork != null && fsNetwork.Tag.GetType() == typeof(int))
                {
                    newNetworkId = (int)fsNetwork.Tag;
                }
                if (newNetworkId == -1)
                {
                    return;
                }

                var fsMaskSelected = myFilesystemNetmaskComboBox.SelectedItem as RadComboBoxItem;
                IPAddress publicNetmask = null;
                if (fsMaskSelected != null)
                {
                    publicNetmask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)fsMaskSelected.Tag);
                }

                if (publicNetmask == null)
                {
                    return;
                }

                var fsmSelected = myFilesystemFsmaskComboBox.SelectedItem as RadComboBoxItem;
                IPAddress filesystemNetmask = null;
                if (fsmSelected != null)
                {
                    filesystemNetmask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)fsmSelected.Tag);
                }

                if (filesystemNetmask == null)
                {
                    return;
                }

                IPAddress gateway = IPAddress.Any;
                myFilesystemGatewayText.Background = System.Windows.Media.Brushes.White;
                // Here valid is used with the opposite meaning: true marks an error to show. An
                // empty gateway text keeps IPAddress.Any.
                bool valid = false;
                string message = "";
                if (!string.IsNullOrEmpty(myFilesystemGatewayText.Text) && !IPAddress.TryParse(myFilesystemGatewayText.Text, out gateway)) {
                    valid = true;
                    message = "Gateway must be empty or a valid IP.";
                    myFilesystemGatewayText.Background = System.Windows.Media.Brushes.LightPink;
                }

                if (valid)
                {
                    new WarningWindow(myClusterNode.Name, "Error", message){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                    return;
                }

                bool match = false;
                valid = false;
                string confirmMessage = "";
                message = "";
                // Field checks run first, with the file system netmask. Only if they pass does the
                // full ValidatePublicIP run. A failure with match set is downgraded to a
                // confirmation shown later, and message is cleared so no error is shown for it.
                if (!NetworkValidator.ValidatePublicIPFields(ipMappings, false, true, filesystemNetmask, out message))
                {
                    valid = true;
                }
                else if (!NetworkValidator.ValidatePublicIP(domain.DomainId, ipMappings, publicNetmask, filesystemNetmask, gateway, newNetworkId, out match, out message))
                {
                    if (match)
                    {
                        confirmMessage = message;
                        message = "";
                    }
                    else
                    {
                        valid = true;
                    }
                }

                if (valid)
                {
                    new WarningWindow(myClusterNode.Name, "Error", message){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                    return;
                }

                bool add = false;
                // Add mode depends only on the apply button's Content being exactly the string
                // "Add". It changes the descriptions and titles, not the tasks.
                if ("Add".Equals(myFilesystemIPApplyButton.Content))
                {
                    add = true;
                }

                var restartServers = new List<ServerNode>();
                var nodeTasks = new List<NetworkTask>();

                foreach (var ipMapping in ipMappings)
                {
                    var fip = ipMapping.PublicIP;

                    // A row is skipped only when its slot exists and the stored host, network ID,
                    // IP, both netmasks and gateway all equal the new values. A row whose
                    // FsIPIndex is beyond the existing IPs is never skipped.
                    if (ipMapping.FsIPIndex < fip.IPs.Length) {

                        var publicIp = Common.GetIPAddressFromServerName((uint)fip.IPs[ipMapping.FsIPIndex].PublicIP);
                        var pn = Common.GetIPAddressFromServerName((uint)fip.IPs[ipMapping.FsIPIndex].PublicNetmask);
                        var fn = Common.GetIPAddressFromServerName((uint)fip.IPs[ipMapping.FsIPIndex].FilesystemNetmask);
                        var gw = Common.GetIPAddressFromServerName((uint)fip.IPs[ipMapping.FsIPIndex].Gateway);

                        if (string.Equals(ipMapping.Host, fip.HostName) &&
                            fip.IPs[ipMapping.FsIPIndex].NetworkId == newNetworkId &&
                            publicIp.Equals(ipMapping.IpAddress) &&
                            pn.Equals(publicNetmask) &&
                            fn.Equals(filesystemNetmask) &&
                            gw.Equals(gateway))
                {
                        continue;
                    }
                    }

                    // The replacement slot takes its IP from the grid row and the shared netmasks
                    // and gateway from the form. It goes into pip only when FsIPIndex lies within
                    // pip.IPs.
                    var newPublicIp = new GatewayDomainGatewayPublicIPItem();
                    newPublicIp.NetworkId = newNetworkId;
                    newPublicIp.PublicIP = ipMapping.IpAddress.Address;
                    newPublicIp.PublicNetmask = publicNetmask.Address;
                    newPublicIp.FilesystemNetmask = filesystemNetmask.Address;
                    newPublicIp.Gateway = gateway.Address;

                    var node = ipMapping.GatewayNode.ParentNode as ServerNode;
                    var pip = ClusterNetworkConfig.GatewayPublicIPToMetadata(fip);

                    bool patched = false;
                    if (ipMapping.FsIPIndex >= 0 && ipMapping.FsIPIndex < pip.IPs.Length)
                    {
                        pip.IPs[ipMapping.FsIPIndex] = newPublicIp;
                        // Moving an existing, non-zero IP to another network sets patched and
                        // needs a restart. For example, a slot on network 3 moved to network 5
                        // qualifies, but a slot whose PublicIP is 0 is just filled in.
                        if (newNetworkId > -1 && fip.IPs[ipMapping.FsIPIndex].NetworkId != newNetworkId && fip.IPs[ipMapping.FsIPIndex].PublicIP != 0) {
                            patched = true;
                        restartServers.Add(node);
                    }
                    }
                    

                    var nodeCfg = new FilesystemConfigData(domain.DomainId, patched, ipMapping.GatewayNode, pip);
                    var task = new NetworkTask(NetworkConfigManager.ConfigureFilesystem, node, nodeCfg);
                    if (add)
                    {
                        task.ViewModel.SetDescription("Add public IP on node " + ipMapping.NodeName);
                    }
                    else
                    {
                        task.ViewModel.SetDescription("Configure file system on node " + ipMapping.NodeName);
                    }
                    nodeTasks.Add(task);
                }

                // The warning from ValidatePublicIP is confirmed only when there is at least one
                // task. Declining aborts before the dialog opens.
                if (nodeTasks.Count > 0 && !string.IsNullOrWhiteSpace(confirmMessage))
                {
                    ConfirmWindow w = new ConfirmWindow(myClusterNode.Name, "Configure file system", confirmMessage + " Do you want to continue?"){WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow};
                    w.ShowDialog();
                    if (!w.IsConfirm) {
                        return;
                    }
                }

                var str0 = "";
                var str1 = "";
                if (add)
                {
                    str0 = domain.Name + ": add public IPs";
                    str1 = "Add public IPs";
                }
                else
                {
                    str0 = "Configure file system " + domain.Name;
                    str1 = "Configure file system";
                }
                ShowConfigNodesDialog(str0, str1, myClusterNode, restartServers, nodeTasks, false);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnApplyFilesystemIP] " + e);
                Common.Alert(e);
            }
        }
    }
}
