/*
 * Walks one server node through joining a cluster as a tabbed wizard. The steps are: choose the
 * cluster, set the management network, configure the private network and join, upload software,
 * optionally pick a Metro role, drag disks into cache and data lists and initialize them, then
 * finish the COS settings and the root password. Only the cluster tab starts enabled, and each
 * step handler disables its own tab and enables the next one only when it succeeds, so the steps
 * run strictly in order. The handlers share myServerNode, which is replaced by a freshly reported
 * node object after network or cluster changes, and mySelectedClusterNode, whose licence decides
 * which storage and gateway parts apply. Remote operations are awaited on the UI thread in loops
 * that sleep briefly and pump Common.DoEvents, and a window close sets myIsCancling, which several
 * of those loops check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using GatewayClusterConfig = Calbezo.Tools.BraroTix.Classes.GatewayClusterConfig;
using Telerik.Windows;
using System.Windows.Input;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ConfigServerWindow.xaml
    /// </summary>
    public partial class ConfigServerWindow : RadWindow
    {
        #region Members

        internal RadWindow MainWindow;

        // Firmware update
        private volatile bool myIsCancling = false;
        /// <summary>
        /// Path of the last picked package that held at least one recognised Version entry;
        /// UploadFirmwareFile sends this file. A package with no such entry leaves the earlier path
        /// in place, but its versions are then null, so no upload happens.
        /// </summary>
        private string myFirmwareUpdatePath;
        /// <summary>
        /// Component versions read from the package; null means that component is not in it. Each
        /// non-null version makes OnUpdateFirmware wait, after applying the package, for that
        /// component to report a new start time.
        /// </summary>
        private Classes.Version myObjectStoreFirmwareVersion;
        private Classes.Version myGatewayFirmwareVersion;
        private Classes.Version myBootstrapFirmwareVersion;

        /// <summary>
        /// The node being configured. It is replaced by the object StatusMonitor reports after the
        /// management address changes, by the object the advanced dialog returns, and by the object
        /// found once the node joins the cluster. Read it at the point of use rather than keeping a
        /// copy across steps.
        /// </summary>
        private ServerNode myServerNode;
        /// <summary>
        /// Set by OnClusterChanged from the chosen combo item's Tag and non-null in every later
        /// step; its License decides which of the storage and gateway parts each step handles.
        /// </summary>
        private ClusterNode mySelectedClusterNode = null;

        // Extended Management selected interface name
        private string mySelectedManagementInterfaceName = "";

        // Autocomplete array
        private List<String> myAutoCompleteIPAddressList = new List<string>();
        /// <summary>
        /// Netmask suggestions, shared by the management and private netmask boxes.
        /// </summary>
        private ObservableCollection<String> myAutoCompleteSubnetList = new ObservableCollection<string>();
        /// <summary>
        /// NTP server suggestions for the single NTP box, which both network steps lock and unlock.
        /// </summary>
        private ObservableCollection<String> myAutoCompleteNtpList = new ObservableCollection<string>();

        /// <summary>
        /// Interfaces last reported for this node, refilled by UpdateNetworkInterfaces. A VLAN
        /// entry's ParentIndex is an index into this list, and GetManagementNetmask searches it by
        /// address.
        /// </summary>
        private List<NetworkInfo> myNetworkInfos;

        // Disk drag and drop
        private ObservableCollection<RadListBoxItem> myUnconfiguredDisksCol = new ObservableCollection<RadListBoxItem>();
        /// <summary>
        /// Each disk list box is bound to one of these collections, and every item carries its
        /// DiskNode in Tag. OnDisksDrop reads the counts to decide whether Init may be enabled, and
        /// OnInitDisks walks the bound lists to initialize what the user dropped there.
        /// </summary>
        private ObservableCollection<RadListBoxItem> myGatewayCacheDisksCol = new ObservableCollection<RadListBoxItem>();
        private ObservableCollection<RadListBoxItem> myStorageDataDisksCol = new ObservableCollection<RadListBoxItem>();

        /// <summary>
        /// Set only after ConfigureCluster succeeds; until then the publish tab shows nothing but a
        /// check message.
        /// </summary>
        private bool myIsClusterConfigured = false;

        /// <summary>
        /// Starts true and becomes false only in OnClose, so a window closed any other way reports
        /// itself as canceled to its caller.
        /// </summary>
        internal bool IsCanceled
        {
            get { return myIsCanceled; }
        }
        private volatile bool myIsCanceled = true;

        #endregion

        /// <summary>
        /// Fills the cluster list and network data for theServerNode and wires up the disk lists. A
        /// failure to read the network interfaces shows a warning and returns before the
        /// autocomplete lists and disk lists are set up. A NullReferenceException anywhere in the
        /// setup is reported as a communication error with the node, and any other exception shows
        /// its message.
        /// </summary>
        internal ConfigServerWindow(ServerNode theServerNode)
        {
            myServerNode = theServerNode;
            myNetworkInfos = new List<NetworkInfo>();

            InitializeComponent();

            // Tabs init
            mySetManagementIPBusyIndicator.IsBusy = false;
            myConfigureNodeBusyIndicator.IsBusy = false;
            myUpdateFirmwareBusyIndicator.IsBusy = false;
            myInitDiskBusyIndicator.IsBusy = false;
            // Only the cluster tab starts enabled and selected; OnChooseCluster unlocks the
            // management step.
            myClusterTab.IsEnabled = true;
            myClusterTab.IsSelected = true;
            mySetManagementIPTab.IsEnabled = false;
            mySetManagementIPTab.IsSelected = false;
            myConfigureNodeTab.IsEnabled = false;
            myConfigureNodeTab.IsSelected = false;
            myFirmwareTab.IsEnabled = false;
            myFirmwareTab.IsSelected = false;
            myDiskTab.IsEnabled = false;
            myDiskTab.IsSelected = false;

            // Stays disabled until OnClusterChanged has a cluster to show.
            myChooseClusterButton.IsEnabled = false;

            myClusterInfoStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            myCosGroupBox.Visibility = System.Windows.Visibility.Collapsed;

            mySetRootPasswordButton.Visibility = System.Windows.Visibility.Collapsed;
            mySetRootPasswordTextBlock.Visibility = System.Windows.Visibility.Collapsed;

            SystemNode systemNode = Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode;
            try
            {
                // Update available clusters
                foreach (ClusterNode cn in systemNode.ClusterList)
                {
                    // Each item shows the cluster name and its cluster address, and keeps the
                    // ClusterNode in Tag for OnClusterChanged to pick up.
                    RadComboBoxItem cbitem = new RadComboBoxItem();
                    cbitem.Tag = cn;
                    cbitem.Content = cn.Name + " - " + new IPAddress(cn.License.ClusterIP);
                    myClusters.Items.Add(cbitem);
                }

                // Update our network info
                var mer = UpdateNetworkInterfaces();
                // Interfaces are read before anything else because the autocomplete prefixes below
                // come from them; on failure the rest of the setup is skipped.
                if (mer.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    new WarningWindow("Config Server", "Get network interfaces failed", mer.Message.ToString()) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                    return;
                }

                // Storage version
                myObjectStoreVersionText.Text = "(current v" + theServerNode.StorageVersion + ")";
                myGatewayVersionText.Text = "(current v" + theServerNode.GatewayVersion + ")";
                myBootstrapVersionText.Text = "(current v" + theServerNode.BootstrapVersion + ")";

                // Do an inital update of the unconfigured disk information
                OnDisksDrop(null, null);

                // No cluster is chosen yet, so the OnDisksDrop call above returns at its first
                // check; this line sets the Init button's starting state.
                myInitDiskButton.IsEnabled = false;

                var charsToRemove = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                foreach (var network in myNetworkInfos)
                {
                    var addr = new IPAddress(network.Address).ToString().TrimEnd(charsToRemove);

                    if (!myAutoCompleteIPAddressList.Contains(addr))
                        myAutoCompleteIPAddressList.Add(addr);
                }

                // Prefixes of every node StatusMonitor knows are added as well, so the suggestions
                // also cover networks that other nodes already use.
                foreach (ServerNode sn in StatusMonitor.ServerNodeList.Values)
                {
                    var addr = sn.Address.TrimEnd(charsToRemove);
                    if (!myAutoCompleteIPAddressList.Contains(addr))
                        myAutoCompleteIPAddressList.Add(addr);
                }

                // CompareAutoIP appends a 0 to each entry before parsing it. This works because
                // every entry built above ends in a dot, so "10.0.1." parses as 10.0.1.0.
                myAutoCompleteIPAddressList.Sort(CompareAutoIP);

                // One list backs all four address boxes, so they offer the same prefixes.
                myManagementIPAddress.ItemsSource = myAutoCompleteIPAddressList;
                myManagementGateway.ItemsSource = myAutoCompleteIPAddressList;
                myManagementDNS.ItemsSource = myAutoCompleteIPAddressList;
                myPrivateIPAddress.ItemsSource = myAutoCompleteIPAddressList;

                myAutoCompleteNtpList.Add("pool.ntp.org");
                myAutoCompleteNtpList.Add("europe.pool.ntp.org");
                myAutoCompleteNtpList.Add("north-america.pool.ntp.org");
                myAutoCompleteNtpList.Add("south-america.pool.ntp.org");
                myAutoCompleteNtpList.Add("oceania.pool.ntp.org");
                myAutoCompleteNtpList.Add("asia.pool.ntp.org");
                myAutoCompleteNtpList.Add("africa.pool.ntp.org");
                myNTP.ItemsSource = myAutoCompleteNtpList;

                myAutoCompleteSubnetList.Add("255.255.0.0");
                myAutoCompleteSubnetList.Add("255.255.255.0");
                myManagementNetmask.ItemsSource = myAutoCompleteSubnetList;
                myPrivateNetmask.ItemsSource = myAutoCompleteSubnetList;

                // Disk:
                myUnconfiguredDisks.ItemsSource = myUnconfiguredDisksCol;
                // The three views sort by their Tag property. OnInitDisks walks Items in this view
                // order, so the order decides each data disk's slot number and prefix range.
                myUnconfiguredDisks.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Tag", System.ComponentModel.ListSortDirection.Ascending));
                myGatewayCacheDisks.ItemsSource = myGatewayCacheDisksCol;
                myGatewayCacheDisks.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Tag", System.ComponentModel.ListSortDirection.Ascending));
                myStorageDataDisks.ItemsSource = myStorageDataDisksCol;
                myStorageDataDisks.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Tag", System.ComponentModel.ListSortDirection.Ascending));

                // A drop-completed handler on each list makes OnDisksDrop run after any move
                // between the three lists. The final true argument also delivers events that were
                // already marked handled.
                DragDropManager.SetAllowCapturedDrag(myUnconfiguredDisks, true);
                DragDropManager.SetAllowCapturedDrag(myGatewayCacheDisks, true);
                DragDropManager.SetAllowCapturedDrag(myStorageDataDisks, true);
                DragDropManager.AddDragDropCompletedHandler(myUnconfiguredDisks, OnDisksDrop, true);
                DragDropManager.AddDragDropCompletedHandler(myGatewayCacheDisks, OnDisksDrop, true);
                DragDropManager.AddDragDropCompletedHandler(myStorageDataDisks, OnDisksDrop, true);

                // When exactly one cluster is offered, it is preselected.
                if (myClusters.Items.Count == 1)
                    ((RadComboBoxItem)myClusters.Items[0]).IsSelected = true;
            }
            catch (NullReferenceException)
            {
                // A missing object in node or cluster data is reported to the user as a failure to
                // talk to the node.
                new WarningWindow("Config Server", "Error", "There was an error communicating with the node.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
            catch (Exception ex)
            {
                new WarningWindow("Config Server", "Error", ex.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        #region Get Network Interfaces

        /// <summary>
        /// Reloads myNetworkInfos from the node's bootstrap service and rebuilds both interface
        /// combo boxes, keeping the private selection across reloads by MAC address. It returns the
        /// management error as it came back, and the combo boxes are rebuilt only when the code is
        /// None. It is called from the constructor, after each advanced dialog and after the
        /// management address changes.
        /// </summary>
        private TALDERIX.TALDERIXApp.ManagementAPI.ManagementError UpdateNetworkInterfaces()
        {
            // Remember our current selection
            var selPriv = myPrivateInterfaces.SelectedItem as RadComboBoxItem;
            // The previous private choice is kept as its NetworkInfo and later matched by MAC,
            // because the combo items themselves are recreated below.
            NetworkInfo privatePrev = (selPriv != null) ? selPriv.Tag as NetworkInfo : null;

            // The list is emptied first because GetNetworkInterfaces writes its results into the
            // list passed to it.
            myNetworkInfos.Clear();

            TALDERIX.TALDERIXApp.ManagementAPI.ManagementError mer = StatusMonitor.BootstrapManagement.GetNetworkInterfaces(new IPAddress(myServerNode.IPAddress), myNetworkInfos);
            if (mer.Code == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
            {
                myManagementInterfaces.Items.Clear();
                myPrivateInterfaces.Items.Clear();

                foreach (var network in myNetworkInfos)
                {
                    // Hide disconnected interfaces (interfaces that is not virtual or physical)
                    if (network.Flags != 0 && (network.Flags & (NetworkInfoFlag.Master | NetworkInfoFlag.VLAN)) == 0)
                        continue;

                    // pi holds a VLAN prefix such as "VLAN 10 - ". A VLAN entry shows its parent's
                    // name, and only when ParentIndex lies inside the list; otherwise it keeps its
                    // own name.
                    string pi = "";
                    string ifName = network.Name;

                    if (network.VlanId > -1)
                    {
                        pi = "VLAN " + network.VlanId + " - ";

                        // valid VLAN and has a parent:
                        if (network.ParentIndex > -1 && network.ParentIndex < myNetworkInfos.Count)
                            ifName = myNetworkInfos[network.ParentIndex].Name;
                    }

                    string linkSpeed = (network.LinkSpeed == 0) ? "no link" : LinkSpeedToString(network.LinkSpeed);
                    var name = linkSpeed + " - " + new IPAddress(network.Address) + " - " + pi + ifName + " - " + MacAddressToString(network.MacAddress);

                    // The earlier private interface is matched by MAC. The match selects the item
                    // in both lists, so after a reload both boxes point at the same interface.
                    var fIsPrivatePrev = (privatePrev != null) ? privatePrev.MacAddress == network.MacAddress : false;

                    // Two separate items are built for each interface because a WPF element can
                    // sit in only one items control; both share the same NetworkInfo in Tag.
                    RadComboBoxItem iface = new RadComboBoxItem();
                    iface.Tag = network;
                    iface.Content = name;
                    iface.IsSelected = fIsPrivatePrev;
                    iface.IsEnabled = network.LinkSpeed != 0;
                    myManagementInterfaces.Items.Add(iface);

                    RadComboBoxItem iface2 = new RadComboBoxItem();
                    iface2.Tag = network;
                    iface2.Content = name;
                    iface2.IsSelected = fIsPrivatePrev;
                    iface2.IsEnabled = network.LinkSpeed != 0;
                    myPrivateInterfaces.Items.Add(iface2);
                }

                // First time:
                if (privatePrev == null)
                {
                    // By default one interface becomes isSelected
                    // First Management
                    foreach (RadComboBoxItem comboBoxItem in myManagementInterfaces.Items)
                    {
                        // On first load, the management box selects the interface whose address
                        // equals the node's current address.
                        NetworkInfo record = (NetworkInfo)comboBoxItem.Tag;

                        if (myServerNode.IPAddress == record.Address)
                        {
                            comboBoxItem.IsSelected = true;
                            break;
                        }
                    }

                    // Second Private
                    foreach (RadComboBoxItem comboBoxItem in myPrivateInterfaces.Items)
                    {
                        // The private box selects the first listed interface whose address differs
                        // from the node's address. If every interface has that address, none is
                        // selected.
                        NetworkInfo record = (NetworkInfo)comboBoxItem.Tag;

                        // By default we should not select the management network
                        // however if no choice is avalable due to no multiple NICs
                        // then just be quiet and keep the default setting
                        if (myServerNode.IPAddress != record.Address)
                        {
                            comboBoxItem.IsSelected = true;
                            break;
                        }
                    }
                }
            }
            return mer;
        }

        #endregion

        #region Eventhandlers

        /// <summary>
        /// Shows the chosen cluster's licence type and limits, and fits the disk layout to it.
        /// Nothing happens while no item is selected. At the end it enables the choose button,
        /// which leads to OnChooseCluster.
        /// </summary>
        private void OnClusterChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var selectedItem = myClusters.SelectedItem as RadComboBoxItem;
            if (selectedItem == null)
                return;

            mySelectedClusterNode = selectedItem.Tag as ClusterNode;

            // The type line joins the licence flags. For example, a single-node Metro licence
            // gives "Single node / Metro / " followed by ClusterType. All-Flash is only named when
            // the licence is not single-node.
            string licenseType = "";
            if (mySelectedClusterNode.License.IsSingleNode)
                licenseType = "Single node";
            else if (mySelectedClusterNode.License.IsAllFlash)
                licenseType = "All-Flash";

            if (mySelectedClusterNode.License.IsMetro)
                licenseType += (licenseType.Length > 0) ? " / Metro" : "Metro";

            myClusterTypeText.Text = licenseType.Length > 0 ? licenseType + " / " + mySelectedClusterNode.License.ClusterType.ToString() : mySelectedClusterNode.License.ClusterType.ToString();

            // All-Flash clusters have no gateway cache panel, so the storage data list takes over
            // that space. Its height grows from 168 to 209, and the write-cache checkbox moves
            // down.
            if (mySelectedClusterNode.License.IsAllFlash)
            {
                myGatewayCachePanel.Visibility = System.Windows.Visibility.Collapsed;
                myEnableStorageDiskCache.Margin = new Thickness(0, 27, 0, 1);
                myStorageDataDisks.Height = 209;
            }
            else
            {
                myGatewayCachePanel.Visibility = System.Windows.Visibility.Visible;
                myEnableStorageDiskCache.Margin = new Thickness(0, 0, 0, 1);
                myStorageDataDisks.Height = 168;
            }

            // Storage-only licences show a capacity limit, gateway and COS licences show a node
            // limit, and any other licence shows both. A negative GatewayLimit is shown as "No limit".
            if (mySelectedClusterNode.License.IsStorage)
            {
                myNodeLimit.Visibility = System.Windows.Visibility.Collapsed;
                myNodeLimitText.Visibility = System.Windows.Visibility.Collapsed;
                myCapacityLimit.Text = mySelectedClusterNode.License.StorageLimit + " TB";
                myCapacityLimit.Visibility = System.Windows.Visibility.Visible;
                myCapacityLimitText.Visibility = System.Windows.Visibility.Visible;
            }
            else if (mySelectedClusterNode.License.IsGateway)
            {
                myNodeLimit.Text = mySelectedClusterNode.License.GatewayLimit >= 0 ? mySelectedClusterNode.License.GatewayLimit.ToString() : "No limit";
                myNodeLimit.Visibility = System.Windows.Visibility.Visible;
                myNodeLimitText.Visibility = System.Windows.Visibility.Visible;
                myCapacityLimit.Text = mySelectedClusterNode.License.StorageLimit + " TB";
                myCapacityLimit.Visibility = System.Windows.Visibility.Collapsed;
                myCapacityLimitText.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (mySelectedClusterNode.License.IsCOS)
            {
                myNodeLimit.Text = mySelectedClusterNode.License.GatewayLimit >= 0 ? mySelectedClusterNode.License.GatewayLimit.ToString() : "No limit";
                myNodeLimit.Visibility = System.Windows.Visibility.Visible;
                myNodeLimitText.Visibility = System.Windows.Visibility.Visible;
                myCapacityLimit.Text = mySelectedClusterNode.License.StorageLimit + " TB";
                myCapacityLimit.Visibility = System.Windows.Visibility.Collapsed;
                myCapacityLimitText.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                myNodeLimit.Text = mySelectedClusterNode.License.GatewayLimit >= 0 ? mySelectedClusterNode.License.GatewayLimit.ToString() : "No limit";
                myNodeLimit.Visibility = System.Windows.Visibility.Visible;
                myNodeLimitText.Visibility = System.Windows.Visibility.Visible;
                myCapacityLimit.Text = mySelectedClusterNode.License.StorageLimit + " TB";
                myCapacityLimit.Visibility = System.Windows.Visibility.Visible;
                myCapacityLimitText.Visibility = System.Windows.Visibility.Visible;
            }

            myClusterInfoStackPanel.Visibility = System.Windows.Visibility.Visible;
            myChooseClusterButton.IsEnabled = true;
        }

        /// <summary>
        /// Copies the chosen interface's current settings into the management fields, so the user
        /// edits existing values instead of typing everything. An address of zero clears the
        /// address and netmask boxes.
        /// </summary>
        private void OnManagementNicChanged(object theSender, SelectionChangedEventArgs theE)
        {
            // Validate selected item
            var selectedItem = myManagementInterfaces.SelectedItem as RadComboBoxItem;
            if (selectedItem == null)
                return;

            NetworkInfo network = selectedItem.Tag as NetworkInfo;
            if (network == null)
                return;

            if (network.Address != 0)
            {
                myManagementIPAddress.SearchText = new IPAddress(network.Address).ToString();
                myManagementNetmask.SearchText = new IPAddress(network.Netmask).ToString();
            }
            else
            {
                myManagementIPAddress.SearchText = "";
                myManagementNetmask.SearchText = "";
            }

            // An MTU of 0 or 1500, the common Ethernet default, is shown blank. OnSetManagementIP
            // then sends a blank MTU as 0.
            if (network.MTU == 0 || network.MTU == 1500)
            {
                myManagementMTU.SearchText = "";
            }
            else
            {
                myManagementMTU.SearchText = network.MTU.ToString();
            }

            // A zero gateway or DNS server shows as empty text, which OnSetManagementIP later
            // rejects.
            myManagementGateway.SearchText = (network.Gateway != 0) ? new IPAddress(network.Gateway).ToString() : "";
            myManagementDNS.SearchText = (network.DnsServer != 0) ? new IPAddress(network.DnsServer).ToString() : "";
        }

        /// <summary>
        /// Colours an address box as the user types: white for empty text or a dotted quad with
        /// each part from 0 to 255, light pink otherwise. The sender is the box being edited, so
        /// one handler serves several boxes. It only colours; the Validate methods decide what is
        /// accepted.
        /// </summary>
        private void OnIPAddressChanged(object theSender, EventArgs theE)
        {
            var myComboBox = theSender as RadAutoCompleteBox;
            try
            {
                Regex reg = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                Match validMatch = reg.Match(myComboBox.SearchText);

                if (validMatch.Success || string.IsNullOrEmpty(myComboBox.SearchText))
                {
                    myComboBox.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                myComboBox.Background = System.Windows.Media.Brushes.LightPink;
            }
            catch (Exception)
            {
                myComboBox.Background = System.Windows.Media.Brushes.LightPink;
            }
        }

        /// <summary>
        /// Same colouring rule as OnIPAddressChanged, applied to the netmask boxes; an exception
        /// shows a warning instead of colouring the box.
        /// </summary>
        private void OnNetmaskChanged(object theSender, EventArgs theE)
        {
            var selecterListBoxItem = theSender as RadAutoCompleteBox;
            try
            {
                // validate
                Regex reg = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                Match validMatch = reg.Match(selecterListBoxItem.SearchText);
  
                if (validMatch.Success || string.IsNullOrEmpty(selecterListBoxItem.SearchText))
                {
                    selecterListBoxItem.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                selecterListBoxItem.Background = System.Windows.Media.Brushes.LightPink;
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Netmask change.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the picked suggestion into SearchText, which is the property every later step
        /// reads, instead of relying on the selected item.
        /// </summary>
        private void OnNetmaskSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var selecterListBoxItem = theSender as RadAutoCompleteBox;
            try
            {
                if(theE.AddedItems.Count > 0)
                  selecterListBoxItem.SearchText = theE.AddedItems[0] as string;
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Netmask change.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Colours the gateway box with the same dotted-quad rule used for addresses.
        /// </summary>
        private void OnGatewayChanged(object theSender, EventArgs theE)
        {
            var selecterListBoxItem = theSender as RadAutoCompleteBox;
            try
            {
                // validate
                Regex reg = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                Match validMatch = reg.Match(selecterListBoxItem.SearchText);

                if (validMatch.Success || string.IsNullOrEmpty(selecterListBoxItem.SearchText))
                {
                    selecterListBoxItem.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                selecterListBoxItem.Background = System.Windows.Media.Brushes.LightPink;
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Gateway change.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Colours the DNS box with the same dotted-quad rule used for addresses.
        /// </summary>
        private void OnDNSChanged(object theSender, EventArgs theE)
        {
            var selecterListBoxItem = theSender as RadAutoCompleteBox;
            try
            {
                // validate
                Regex reg = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
                Match validMatch = reg.Match(selecterListBoxItem.SearchText);

                if (validMatch.Success || string.IsNullOrEmpty(selecterListBoxItem.SearchText))
                {
                    selecterListBoxItem.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                selecterListBoxItem.Background = System.Windows.Media.Brushes.LightPink;
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "DNS change.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Accepts empty text or a whole number from 1 to 65535. TryParse into a ushort rejects
        /// anything larger, negative or non-numeric, and the extra test rejects 0.
        /// </summary>
        private void OnMTUChanged(object theSender, EventArgs theE)
        {
            var selecterListBoxItem = theSender as RadAutoCompleteBox;
            try
            {
                ushort mtu = 0;
                var f = ushort.TryParse(selecterListBoxItem.SearchText, out mtu);
                f = f && mtu > 0;

                if (f || string.IsNullOrEmpty(selecterListBoxItem.SearchText))
                {
                    selecterListBoxItem.Background = System.Windows.Media.Brushes.White;
                    return;
                }

                selecterListBoxItem.Background = System.Windows.Media.Brushes.LightPink;
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "MTU change.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// When the private network shares the management network, the private fields are locked.
        /// This includes the NTP box and the private advanced button, which
        /// SetPrivateInputFieldEnable also covers.
        /// </summary>
        private void OnUseManagementNetwork(object theSender, RoutedEventArgs theE)
        {
            if (myUseManagementNetworkCheckBox.IsChecked == true)
            {
                SetPrivateInputFieldEnable(false);
            }
            else
            {
                SetPrivateInputFieldEnable(true);
            }
        }

        /// <summary>
        /// Fills the private fields from the chosen interface and decides whether the MTU may be
        /// edited. When the private interface is the remembered management interface, or a VLAN
        /// whose parent is that interface, the MTU box is disabled and left blank, so
        /// OnConfigureNode sends an MTU of 0.
        /// </summary>
        private void OnPrivateNicChanged(object theSender, SelectionChangedEventArgs theE)
        {
            // Validate selected item
            var selectedItem = myPrivateInterfaces.SelectedItem as RadComboBoxItem;
            if (selectedItem == null)
                return;

            NetworkInfo network = selectedItem.Tag as NetworkInfo;
            if (network == null)
                return;

            if (network.Address != 0)
            {
                myPrivateIPAddress.SearchText = new IPAddress(network.Address).ToString();
                myPrivateNetmask.SearchText = new IPAddress(network.Netmask).ToString();
            }
            else
            {
                myPrivateIPAddress.SearchText = "";
                myPrivateNetmask.SearchText = "";
            }

            // Guess initial values
            bool sameIf = true;
            // sameIf ends false when the interface shares the management link, and it then
            // disables the MTU box. Example: with management on eth0 and private on "VLAN 10"
            // whose parent is eth0, sameIf becomes false and defaultMTU becomes true.
            bool defaultMTU = false;

            // VLAN adapters are similar if parent Management adapter is selected
            if((network.VlanId > -1) && network.ParentIndex >= 0 && network.ParentIndex < myNetworkInfos.Count && Object.Equals(myNetworkInfos[network.ParentIndex].Name, mySelectedManagementInterfaceName))
            {
                sameIf = false;
                defaultMTU = true;
            }

            // Some properties are similar if Management adapter is selected
            if (Object.Equals(network.Name, mySelectedManagementInterfaceName))
            {
                sameIf = false;
                defaultMTU = true;
            }
            else if (network.MTU == 0 || network.MTU == 1500)
                defaultMTU = true;

            // For any other interface the MTU box stays editable, and it shows the interface's MTU
            // unless that MTU is 0 or 1500.
            myPrivateMTU.IsEnabled = sameIf;

            if (defaultMTU)
            {
                myPrivateMTU.SearchText = "";
                return;
            }

            myPrivateMTU.SearchText = network.MTU.ToString();
        }

        #endregion

        #region Configure Cluster

        /// <summary>
        /// Gate for both network steps. A node whose firmware lacks the ManagementNetwork feature
        /// gets a warning titled theTitle, and the step stops before any field is read.
        /// </summary>
        private bool CanConfigNode(string theTitle)
        {
            if (!myServerNode.SupportsFeature(ServerNode.FirmwareFeatures.ManagementNetwork))
            {
                new WarningWindow(theTitle, "Error", "Management network is not supported by your version of the firmware. Please update to a newer version.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the chosen cluster's licence limits. If there is room, it shapes the remaining
        /// tabs for the licence and opens the management network step. If a limit is reached, the
        /// user stays on the cluster tab with a message and the button still enabled.
        /// </summary>
        private void OnChooseCluster(object theSender, RoutedEventArgs theE)
        {
            if (mySelectedClusterNode != null)
            {
                if (mySelectedClusterNode.License.IsMetro)
                {
                    // Metro licences add a Metro tab before the disk step, so the visible numbers
                    // of the disk and publish tabs shift to 6 and 7.
                    myMetroTab.Visibility = System.Windows.Visibility.Visible;
                    myDiskTabName.Text = "6";
                    myPublishTabName.Text = "7";
                }

                // Lets the tab change render before the limit checks below.
                Common.DoEvents();

                if (mySelectedClusterNode.License.ContainsGateway)
                {
                    // A negative GatewayLimit means no limit. Example: a limit of 4 with 4 nodes
                    // already in the cluster stops here, while a limit of -1 never does.
                    if (mySelectedClusterNode.ServerNodeList.Count >= mySelectedClusterNode.License.GatewayLimit && mySelectedClusterNode.License.GatewayLimit >= 0)
                    {
                        myChooseClusterProgressText.Text = "The cluster has reached its license node limit.";
                        myChooseClusterButton.IsEnabled = true;
                        return;
                    }
                }
                // Sums DiskTotal over every node in the cluster while holding the list's lock. The
                // sum is divided by 10^12 and compared with StorageLimit, the figure the cluster
                // tab shows in TB. Example: nodes totalling 12×10^12 against a limit of 10 stop
                // here. Every node in the list needs an ObjectStoreNode with Status for the sum.
                if (mySelectedClusterNode.License.ContainsStorage)
                {
                    long currentStorageUsed = 0;
                    lock (mySelectedClusterNode.ServerNodeList)
                    {
                        foreach (ServerNode sn in mySelectedClusterNode.ServerNodeList.Values)
                        {
                            currentStorageUsed += (long)sn.ObjectStoreNode.Status.DiskTotal;
                        }
                    }
                    if (((double)currentStorageUsed / 1000000000000) > mySelectedClusterNode.License.StorageLimit)
                    {
                        myChooseClusterProgressText.Text = "The cluster has reached its license storage limit.";
                        myChooseClusterButton.IsEnabled = true;
                        return;
                    }
                }

                // A gateway-only licence has no data disks and no object store software. The
                // storage disk row therefore collapses to zero height, and the object store
                // version is hidden on the software tab.
                if (mySelectedClusterNode.License.IsGateway)
                {
                    myGatewayCachePanel.Margin = new Thickness(0, 50, 0, 0);
                    myStorageDisksGridRow.Height = new GridLength(0, GridUnitType.Star);
                    myObjectStoreVersionLabel.Visibility = System.Windows.Visibility.Collapsed;
                    myObjectStoreVersionText.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    myGatewayCachePanel.Margin = new Thickness(0, 0, 0, 0);
                    myStorageDisksGridRow.Height = new GridLength(3, GridUnitType.Star);

                    myObjectStoreVersionLabel.Visibility = System.Windows.Visibility.Visible;
                    myObjectStoreVersionText.Visibility = System.Windows.Visibility.Visible;
                }

                // The window header names both the node and the target cluster for the rest of the
                // wizard.
                Header = myServerNode.NodeName + " -> " + mySelectedClusterNode.Name;

                
                myClusterTab.IsSelected = false;
                myClusterTab.IsEnabled = false;
                mySetManagementIPTab.IsEnabled = true;
                mySetManagementIPTab.IsSelected = true;
                return;
            }
            // error
            new InfoWindow(myServerNode.Address, "Set cluster", "No cluster is selected") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Opens the advanced network dialog, takes the node object it hands back, and reloads the
        /// interfaces so the combo boxes show any change. A firmware without the
        /// AdvancedManagementNetwork feature gets a warning instead. Exceptions are only traced.
        /// </summary>
        private void OnManagementAdvanced(object theSender, RoutedEventArgs theE)
        {
            try
            {
                if (!myServerNode.SupportsFeature(ServerNode.FirmwareFeatures.AdvancedManagementNetwork))
                {
                    new WarningWindow("Advanced", "Error", "Advanced management network config is not supported by your version of the firmware. Please update to a newer version.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                    return;
                }

                NetworkAdvancedWindow naw = new NetworkAdvancedWindow(myServerNode, StatusMonitor.SystemNode, null, "") { Owner = this };
                naw.ShowDialog();
                // myServerNode is replaced with the dialog's Server, so later steps address the
                // node as the dialog left it.
                myServerNode = naw.Server;

                var mer = UpdateNetworkInterfaces();
                if (mer.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    new WarningWindow("Advanced", "Get network interfaces failed", mer.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ConfigServerWindow::OnAdvanced] " + e);
            }
        }

        /// <summary>
        /// Applies the management network settings to the node and waits until it comes back at the
        /// new address. It then reloads the interfaces, turns SSH access off where supported,
        /// remembers the interface and opens the node configuration step. Errors go to the progress
        /// text. Once the request starts, the finally block unlocks the fields again whatever the
        /// outcome.
        /// </summary>
        private void OnSetManagementIP(object theSender, RoutedEventArgs theE)
        {
            mySetManagementIPProgressText.Text = "";

            if (!CanConfigNode("Configure network"))
                return;

            if (ValidateManagementInputFields())
            {
                try
                {
                    // Bootstrap start time before the change. Later, a node at the new address
                    // reporting a different start time shows that the node restarted with the new
                    // settings.
                    var t = myServerNode.BootstrapStartDate;

                    var selecterListBoxItem = myManagementInterfaces.SelectedItem as RadComboBoxItem;
                    NetworkInfo network = null;
                    if (selecterListBoxItem != null)
                        network = selecterListBoxItem.Tag as NetworkInfo;
                    if (network == null)
                    {
                        new WarningWindow("Configure network", "Error", "You must select an interface") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                        return;
                    }

                    TALDERIX.TALDERIXApp.ManagementAPI.NetworkConfiguration managementConfig = new TALDERIX.TALDERIXApp.ManagementAPI.NetworkConfiguration();
                    managementConfig.TargetName = network.Name;
                    managementConfig.MacAddress = network.MacAddress;
                    // IPAddress.Address gives each value as a long in the byte layout used
                    // throughout this window. A blank gateway or DNS box becomes IPAddress.Any,
                    // which is 0, and a blank MTU becomes 0.
                    managementConfig.IpAddress = IPAddress.Parse(myManagementIPAddress.SearchText).Address;
                    managementConfig.SubnetMask = IPAddress.Parse(myManagementNetmask.SearchText).Address;
                    managementConfig.Gateway = string.IsNullOrWhiteSpace(myManagementGateway.SearchText) ? IPAddress.Any.Address : IPAddress.Parse(myManagementGateway.SearchText).Address;
                    managementConfig.DnsServer = string.IsNullOrWhiteSpace(myManagementDNS.SearchText) ? IPAddress.Any.Address : IPAddress.Parse(myManagementDNS.SearchText).Address;
                    managementConfig.MTU = string.IsNullOrWhiteSpace(myManagementMTU.SearchText) ? (ushort)0 : ushort.Parse(myManagementMTU.SearchText);

                    bool invalidInput = false;
                    string validationErrorMessage = "";

                    // ValidateManagementInputFields allows blank gateway and DNS boxes, but this
                    // step requires both. A blank box becomes the Any value, which is rejected
                    // here, gateway first.
                    if (managementConfig.Gateway == IPAddress.Any.Address)
                    {
                        validationErrorMessage = "The 'Default gateway' field cannot be empty.";
                        invalidInput = true;
                    }
                    else if (managementConfig.DnsServer == IPAddress.Any.Address)
                    {
                        validationErrorMessage = "The 'DNS' field cannot be empty.";
                        invalidInput = true;
                    }

                    if (!invalidInput)
                    {
                        // Another node already using the address blocks the change. The same node,
                        // matched by NodeName, may keep its current address.
                        ServerNode sameIp = StatusMonitor.FindGlobalServerNode(managementConfig.IpAddress);
                        if (sameIp != null && sameIp.NodeName != myServerNode.NodeName)
                        {
                            validationErrorMessage = "IP address is already in use.";
                            invalidInput = true;
                        }
                    }

                    if (!invalidInput)
                    {
                        // if it's not the first storage or gateway node then check mtu
                        if(mySelectedClusterNode.License.ContainsStorage && mySelectedClusterNode.ObjectStoreClusterNode.IsConfigSet || mySelectedClusterNode.License.ContainsGateway && mySelectedClusterNode.GatewayClusterNode.IsConfigSet)
                        {
                            // Runs only when the cluster already has storage or gateway config.
                            // The address of a responding cluster node is used for the comparison:
                            // the last responding one in list order. The gateway loop runs after
                            // the storage loop and overwrites its value.
                            long privateIPAddress = 0;
                            if (mySelectedClusterNode.License.ContainsStorage && mySelectedClusterNode.ObjectStoreClusterNode.IsConfigSet && mySelectedClusterNode.ServerNodeList.Count > 0)
                            {
                                // all storage nodes have the same mask
                                foreach (ServerNode sn in mySelectedClusterNode.ServerNodeList.Values)
                                {
                                    if (sn.IsResponding)
                                    {
                                        privateIPAddress = sn.IPAddress;
                                    }
                                }
                            }
                            if (mySelectedClusterNode.License.ContainsGateway && mySelectedClusterNode.GatewayClusterNode.IsConfigSet && mySelectedClusterNode.ServerNodeList.Count > 0)
                            {
                                // all gateway nodes have the same mask
                                foreach (ServerNode sn in mySelectedClusterNode.ServerNodeList.Values)
                                {
                                    if (sn.IsResponding)
                                    {
                                        privateIPAddress = sn.IPAddress;
                                    }
                                }
                            }
                            
                            var newIPNetmask = managementConfig.IpAddress;
                            newIPNetmask &= managementConfig.SubnetMask;

                            privateIPAddress &= managementConfig.SubnetMask;
                            if (privateIPAddress != 0 && privateIPAddress != newIPNetmask)
                            {
                                validationErrorMessage = "IP address netmask mismatch with previous nodes.";
                                invalidInput = true;
                            }   
                        }
                    }

                    if (invalidInput)
                    {
                        mySetManagementIPProgressText.Text = validationErrorMessage;
                        return;
                    }

                    // else we are ok, validated right
                    
                    // Set UI components to the correct values
                    mySetManagementIPButton.IsEnabled = false;
                    // The inputs stay locked until the finally block below, so the values sent
                    // cannot change while the request runs.
                    SetManagementInputFieldEnable(false);
                    mySetManagementIPBusyIndicator.IsBusy = true;
                    mySetManagementIPBusyIndicator.BusyContent = "Configuring network...";
                    
                    Trace.WriteLine(String.Format("[ConfigServerWindow::OnSetManagementIP] Management Config: {0} - {1}", managementConfig.TargetName, new IPAddress(managementConfig.IpAddress)));

                    // HERE WE DO OUR WORK:
                    var res = StatusMonitor.BootstrapManagement.SetManagementIP(new IPAddress(myServerNode.IPAddress), managementConfig, myNTP.SearchText);

                    // After the request succeeds, the loop checks every 100 ms for a node at the
                    // new address with a changed bootstrap start time, pumping events between
                    // checks. It has no time limit and ends only on that match or when a close
                    // sets myIsCancling. The node it finds replaces myServerNode.
                    if (res.Code == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        while (!myIsCancling)
                        {
                            System.Threading.Thread.Sleep(100);
                            Common.DoEvents();
                            ServerNode sn = StatusMonitor.FindGlobalServerNode(managementConfig.IpAddress);

                            if (sn != null && !sn.BootstrapStartDate.Equals(t))
                            {
                                myServerNode = sn;
                                break;
                            }
                        }
                    }

                    // Cancel is checked before the request result, so a window that is closing
                    // reports cancel first.
                    if (myIsCancling)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnSetManagementIP] canceled; Interface: {0}; IP: {1}", managementConfig.TargetName, new IPAddress(managementConfig.IpAddress)));
                        mySetManagementIPProgressText.Text = "Configure network canceled";
                        return;
                    }

                    if (res.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnSetManagementIP] failed: {0} node: {1} ", res.Message, myServerNode.Address));
                        mySetManagementIPProgressText.Text = "Configure network error: " + res.Message;
                        return;
                    }

                    // The interface reload now reaches the node at its new address, because
                    // myServerNode was replaced above.
                    res = UpdateNetworkInterfaces();
                    if (res.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        mySetManagementIPProgressText.Text = "Retrieve network interfaces error: " + res.Message;
                        return;
                    }

                    // Configure OK
                    if (myServerNode.IsSshSupported)
                    {
                        // SSH console access is switched off on nodes that support it. If that
                        // fails, the wizard stays on this step with the error shown.
                        res = StatusMonitor.BootstrapManagement.SetConsoleStatus(myServerNode.ServerName, false);
                        if (res.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            Trace.WriteLine(String.Format("[ConfigServerWindow::SetConsoleStatus] failed: {0} node: {1} ", res.Message, myServerNode.Address));
                            mySetManagementIPProgressText.Text = "Disabling SSH access failed: " + res.Message;
                            return;
                        }
                        else
                        {
                            Trace.WriteLine("[ConfigServerWindow::SetConsoleStatus] - " + String.Format("Set SSH access to false on node: {0} ", myServerNode.Address));
                        }
                    }

                    // Go to next tab
                    mySetManagementIPTab.IsEnabled = false;
                    mySetManagementIPTab.IsSelected = false;
                    myConfigureNodeTab.IsEnabled = true;
                    myConfigureNodeTab.IsSelected = true;

                    // Remember management networ interface
                    mySelectedManagementInterfaceName = network.Name;
                }
                catch (Exception error)
                {
                    Trace.WriteLine("[ConfigServerWindow::OnSetManagementIP] exception: " + error);
                    mySetManagementIPProgressText.Text = "Configure network failed";
                }
                finally
                {
                    SetManagementInputFieldEnable(true);
                    // Print controlls
                    mySetManagementIPButton.IsEnabled = true;
                    mySetManagementIPBusyIndicator.BusyContent = String.Empty;
                    mySetManagementIPBusyIndicator.IsBusy = false;
                }
                return;
            }
            new InfoWindow(myServerNode.Name, "Configure network", "Validate IP failed") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Checks every management field in one pass and colours each white or light pink, so all
        /// bad fields are marked at once. Address and netmask are required. Gateway, DNS and MTU
        /// may be blank but must parse when filled. Returns true only when no field failed.
        /// </summary>
        private bool ValidateManagementInputFields()
        {
            bool invalidManagementInput = false;

            bool ipAddressValidated = false;

            IPAddress tempIp;

            // Management IP Address
            if (string.IsNullOrWhiteSpace(myManagementIPAddress.SearchText) || !IPAddress.TryParse(myManagementIPAddress.SearchText, out tempIp))
            {
                myManagementIPAddress.Background = System.Windows.Media.Brushes.LightPink;
                invalidManagementInput = true;
            }
            else
            {
                myManagementIPAddress.Background = System.Windows.Media.Brushes.White;
            }

            // Management Netmask
            if (string.IsNullOrWhiteSpace(myManagementNetmask.SearchText) || !IPAddress.TryParse(myManagementNetmask.SearchText, out tempIp))
            {
                myManagementNetmask.Background = System.Windows.Media.Brushes.LightPink;
                invalidManagementInput = true;
            }
            else
            {
                myManagementNetmask.Background = System.Windows.Media.Brushes.White;
            }

            // Management Gateway
            if (!string.IsNullOrWhiteSpace(myManagementGateway.SearchText) && !IPAddress.TryParse(myManagementGateway.SearchText, out tempIp))
            {
                myManagementGateway.Background = System.Windows.Media.Brushes.LightPink;
                invalidManagementInput = true;
            }
            else
            {
                myManagementGateway.Background = System.Windows.Media.Brushes.White;
            }

            // Management DNS
            if (!string.IsNullOrWhiteSpace(myManagementDNS.SearchText) && !IPAddress.TryParse(myManagementDNS.SearchText, out tempIp))
            {
                invalidManagementInput = true;
                myManagementDNS.Background = System.Windows.Media.Brushes.LightPink;
            }
            else
            {
                myManagementDNS.Background = System.Windows.Media.Brushes.White;
                // Set whenever the DNS box is blank or parses. When it is set, any NTP text is
                // accepted as it stands.
                ipAddressValidated = true;
            }

            // Management NTP Server
            if (!string.IsNullOrWhiteSpace(myNTP.SearchText))
            {
                if (ipAddressValidated)
                {
                    myNTP.Background = System.Windows.Media.Brushes.White;
                }
                // can be filled in
                else if (string.IsNullOrWhiteSpace(myManagementDNS.SearchText))
                {
                    if (!IPAddress.TryParse(myNTP.SearchText, out tempIp))
                    {
                        myNTP.Background = System.Windows.Media.Brushes.LightPink;
                        invalidManagementInput = true;
                    }
                    else
                    {
                        myNTP.Background = System.Windows.Media.Brushes.White;
                    }
                }
                else
                {
                    myNTP.Background = System.Windows.Media.Brushes.White;
                }
            }
            else
            {
                myNTP.Background = System.Windows.Media.Brushes.White;
            }

            // Management MTU
            ushort shortValue;
            // Here the MTU only has to parse as an unsigned 16-bit number.
            if (!string.IsNullOrWhiteSpace(myManagementMTU.SearchText) && !ushort.TryParse(myManagementMTU.SearchText, out shortValue))
            {
                invalidManagementInput = true;
                myManagementMTU.Background = System.Windows.Media.Brushes.LightPink;
            }
            else
            {
                myManagementMTU.Background = System.Windows.Media.Brushes.White;
            }

            return !invalidManagementInput;
        }

        /// <summary>
        /// Locks or unlocks every management input while a request runs, including the NTP box
        /// shared with the private step and the advanced button.
        /// </summary>
        private void SetManagementInputFieldEnable(bool theIsEnable)
        {
            myManagementInterfaces.IsEnabled = theIsEnable;
            myManagementIPAddress.IsEnabled = theIsEnable;
            myManagementNetmask.IsEnabled = theIsEnable;
            myManagementMTU.IsEnabled = theIsEnable;
            myManagementGateway.IsEnabled = theIsEnable;
            myManagementDNS.IsEnabled = theIsEnable;
            myNTP.IsEnabled = theIsEnable;
            myManagementAdvancedButton.IsEnabled = theIsEnable;
        }

        /// <summary>
        /// Opens the advanced network dialog with the remembered management interface name and
        /// reloads the interfaces afterwards. Unlike OnManagementAdvanced, it keeps the current
        /// myServerNode. Exceptions are only traced.
        /// </summary>
        private void OnPrivateAdvanced(object theSender, RoutedEventArgs theE)
        {
            try
            {
                NetworkAdvancedWindow naw = new NetworkAdvancedWindow(myServerNode, StatusMonitor.SystemNode, null, mySelectedManagementInterfaceName) { Owner = this };
                naw.ShowDialog();

                var mer = UpdateNetworkInterfaces();
                if (mer.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    new WarningWindow("Advanced", "Get network interfaces failed", mer.Message.ToString()) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ConfigServerWindow::OnAdvanced] " + e);
            }
        }

        /// <summary>
        /// Finds the interface that holds theManagementIP and returns its netmask. It returns 0
        /// when no interface has that address, and OnConfigureNode treats 0 as an unconfigured
        /// management network.
        /// </summary>
        private long GetManagementNetmask(long theManagementIP)
        {
            // find the management interface in our current network setup
            foreach (var network in myNetworkInfos)
            {
                if (network.Address == theManagementIP)
                    return network.Netmask;
            }
            return 0;
        }

        /// <summary>
        /// Configures the node's services and private network on a worker task, then joins the node
        /// to the cluster through ConfigureCluster and opens the software step. When the
        /// use-management-network box is checked, the private fields are not validated and the
        /// management address and mask are sent as the private settings. Errors go to the progress
        /// text, and the finally block unlocks the private inputs.
        /// </summary>
        private void OnConfigureNode(object theSender, RoutedEventArgs theE)
        {
            myConfigureNodeProgressText.Text = "";

            if (!CanConfigNode("Configure network"))
                return;

            try
            {
                if (myUseManagementNetworkCheckBox.IsChecked == true || ValidatePrivateInputFields())
                {
                    // Calculate node service flags
                    TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent serviceFlags;
                    // Service flags come from the licence. Gateway-only gives Gateway,
                    // storage-only gives ObjectStore, and anything else gives both; Metro,
                    // AllFlash and SingleNode are then added. Example: a converged All-Flash Metro
                    // licence gives ObjectStore | Gateway | Metro | AllFlash.
                    ClusterNode cn = mySelectedClusterNode;
                    if (cn.License.IsGateway)
                    {
                        serviceFlags = TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.Gateway;
                    }
                    else if (cn.License.IsStorage)
                    {
                        serviceFlags = TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.ObjectStore;
                    }
                    else
                    {
                        serviceFlags = TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.ObjectStore | TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.Gateway;
                    }
                    // add license flags
                    if (cn.License.IsMetro) serviceFlags |= TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.Metro;
                    if (cn.License.IsAllFlash) serviceFlags |= TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.AllFlash;
                    if (cn.License.IsSingleNode) serviceFlags |= TALDERIX.TALDERIXApp.ManagementAPI.SoftwareComponent.SingleNode;

                    TALDERIX.TALDERIXApp.ManagementAPI.NetworkConfiguration privateConfig = new TALDERIX.TALDERIXApp.ManagementAPI.NetworkConfiguration();

                    // The defaults describe the management network: its address and mask, with no
                    // interface name, MAC, gateway, DNS or MTU. They are sent unchanged when the
                    // private network shares the management network.
                    privateConfig.TargetName = "";
                    privateConfig.MacAddress = 0;
                    privateConfig.IpAddress = myServerNode.IPAddress;
                    privateConfig.SubnetMask = GetManagementNetmask(myServerNode.IPAddress);
                    privateConfig.Gateway = 0;
                    privateConfig.DnsServer = 0;
                    privateConfig.MTU = 0;

                    // A zero mask means no listed interface holds the management address, so the
                    // management step has not taken effect.
                    if (privateConfig.SubnetMask == 0)
                    {
                        new WarningWindow("Configure network", "Error", "Management IP is not configured") {WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this}.ShowDialog();
                        return;
                    }

                    bool useManagementNetwork = true;
                    if (myUseManagementNetworkCheckBox.IsChecked == false)
                    {
                        useManagementNetwork = false;

                        var selectedItem = myPrivateInterfaces.SelectedItem as RadComboBoxItem;
                        NetworkInfo network = null;
                        if (selectedItem != null)
                            network = selectedItem.Tag as NetworkInfo;
                        if (network == null)
                        {
                            new WarningWindow("Configure network", "Error", "You must select an interface") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                            return;
                        }

                        // A separate private network takes the chosen interface's name and MAC
                        // plus the typed address, mask and MTU. A blank MTU is sent as 0.
                        privateConfig.TargetName = network.Name;
                        privateConfig.MacAddress = network.MacAddress;
                        privateConfig.IpAddress = IPAddress.Parse(myPrivateIPAddress.SearchText).Address;
                        privateConfig.SubnetMask = IPAddress.Parse(myPrivateNetmask.SearchText).Address;
                        privateConfig.MTU = string.IsNullOrWhiteSpace(myPrivateMTU.SearchText) ? (ushort)0 : ushort.Parse(myPrivateMTU.SearchText);

                        // The private address must not be in use by another node; this lookup
                        // searches private addresses, unlike the management step's lookup.
                        ServerNode sameIp = StatusMonitor.FindGlobalPrivateServerNode(privateConfig.IpAddress);
                        if (sameIp != null && sameIp.NodeName != myServerNode.NodeName)
                        {
                            myConfigureNodeProgressText.Text = "IP address is already in use.";
                            return;
                        }
                    }

                    #region Validate private netmask

                    // For a cluster that already has config, the first node in ServerNodeList
                    // supplies the private address to compare with. It is masked with the new
                    // mask, as in OnSetManagementIP, and a 0 result skips the check. With the
                    // shared network, the address compared is the management address held in
                    // privateConfig.
                    if (mySelectedClusterNode.License.ContainsStorage && mySelectedClusterNode.ObjectStoreClusterNode.IsConfigSet || mySelectedClusterNode.License.ContainsGateway && mySelectedClusterNode.GatewayClusterNode.IsConfigSet)
                    {
                        long privateIPAddress = 0;
                        if (mySelectedClusterNode.License.ContainsStorage && mySelectedClusterNode.ObjectStoreClusterNode.IsConfigSet && mySelectedClusterNode.ServerNodeList.Count > 0)
                        {
                            // all storage nodes have the same private mask
                            privateIPAddress = mySelectedClusterNode.ServerNodeList.First().Value.PrivateIPAddress;
                        }
                        if (mySelectedClusterNode.License.ContainsGateway && mySelectedClusterNode.GatewayClusterNode.IsConfigSet && mySelectedClusterNode.ServerNodeList.Count > 0)
                        {
                            // all gateway nodes have the same mask
                            privateIPAddress = mySelectedClusterNode.ServerNodeList.First().Value.PrivateIPAddress;
                        }
                        
                        var newIPNetmask = privateConfig.IpAddress;
                        newIPNetmask &= privateConfig.SubnetMask;
                        
                        privateIPAddress &= privateConfig.SubnetMask;
                        if (privateIPAddress != 0 && privateIPAddress != newIPNetmask)
                        {
                            myConfigureNodeProgressText.Text = "IP address netmask mismatch with previous nodes.";
                            return;
                        }   
                    }
                    #endregion

                    // With no gateway cluster config, or no network of a type, private falls back
                    // to 0 and management to 200.
                    int managementNetworkId = -1;
                    int privateNetworkId = -1;

                    var existingNetworkIds = new HashSet<int>();

                    // look at existing gateway nodes and see which private network and management network they are using
                    if (cn.GatewayClusterNode != null && cn.GatewayClusterNode.IsConfigSet)
                    {
                        var gcn = cn.GatewayClusterNode;

                        // Gateway networks are scanned under the list's lock, and the first
                        // network of each type sets its id. This lets the new node reuse the ids
                        // that existing gateway nodes use.
                        lock (gcn.Networks)
                        {
                            for (int i = 0; i < gcn.Networks.Count; i++)
                            {
                                existingNetworkIds.Add(gcn.Networks[i].NetworkId);

                                if (gcn.Networks[i].Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Private)
                                {
                                    if (privateNetworkId == -1)
                                        privateNetworkId = gcn.Networks[i].NetworkId;
                                }
                                else if (gcn.Networks[i].Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Management)
                                {
                                    if (managementNetworkId == -1)
                                        managementNetworkId = gcn.Networks[i].NetworkId;
                                }
                            }
                        }
                    }

                    // use default values if none were found
                    if (privateNetworkId == -1)
                        privateNetworkId = 0;
                    if (managementNetworkId == -1)
                        managementNetworkId = 200;
                        
                    Trace.WriteLine("[ConfigServerWindow::OnConfigureNode] private network ID " + privateNetworkId + "; management network ID " + managementNetworkId);

                    // Private inputs and the button stay locked until the finally block, so they
                    // cannot change during the remote call.
                    SetPrivateInputFieldEnable(false);
                    myConfigureNodeButton.IsEnabled = false;
                    myConfigureNodeBusyIndicator.IsBusy = true;
                    myConfigureNodeBusyIndicator.BusyContent = "Configuring network...";

		            // ConfigureNode runs on a thread-pool task so the UI thread can keep pumping
		            // events. An exception inside becomes an OperationFailed error rather than a
		            // faulted task.
		            var t = Task<TALDERIX.TALDERIXApp.ManagementAPI.ManagementError>.Factory.StartNew(() => 
		            {
                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementError result = null;
                        try
                        {
                            // The cluster is named through Common.GetServerName applied to the
                            // licence's cluster address, and privateConfig fills both network
                            // arguments.
                            result = StatusMonitor.BootstrapManagement.ConfigureNode(myServerNode.ServerName, serviceFlags, useManagementNetwork, privateConfig, privateConfig, Common.GetServerName(mySelectedClusterNode.License.ClusterIP), managementNetworkId, privateNetworkId);
                        }
                        catch(Exception e)
                        {
                            Trace.WriteLine("[ConfigServerWindow::OnConfigureNode] ConfigureNode exception: " + e);
                            result = new TALDERIX.TALDERIXApp.ManagementAPI.ManagementError(TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.OperationFailed, e.ToString());
                        }
                        return result;
                    });

                    // Checks every 50 ms until the task ends or a close sets myIsCancling. On
                    // cancel the method returns and the task is left to finish on its own.
                    while (!t.IsCompleted && !t.IsFaulted && !myIsCancling)
                    {
                        Common.DoEvents();
                        System.Threading.Thread.Sleep(50);
                    }

                    if (myIsCancling)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnConfigureNode] canceled: node: {0}", myServerNode.Address));
                        myConfigureNodeProgressText.Text = "Configure network canceled"; 
                        return;
                    }

                    // A null result is turned into a failure, so the code check below always has
                    // an object to read.
                    var res = t.Result;
                    if (res == null)
                        res = new TALDERIX.TALDERIXApp.ManagementAPI.ManagementError(TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.OperationFailed, "Operation failed");

                    if (res.Code != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnConfigureNode] failed: {0} node: {1} ", res.Message, myServerNode.Address));
                        myConfigureNodeProgressText.Text = "Configure network error: " + res.Message;
                        return;
                    }

                    // Now the node is configured
                    // Follow with join cluster
                    if (ConfigureCluster(privateConfig.IpAddress) == true)
                    {
                        // Marks the node as joined for the publish tab, then pauses about 250 ms,
                        // at most five 50 ms sleeps, before moving on to the software tab.
                        myIsClusterConfigured = true;

                        // Wait a moment so ConfigureCluster call has arrived to the node:
                        DateTime clusterConfiguredTime = DateTime.Now.AddMilliseconds(250);
                        for (int i = 0; i < 5; ++i)
                        {
                            if (clusterConfiguredTime <= DateTime.Now)
                                break;

                            System.Threading.Thread.Sleep(50);
                            Common.DoEvents();
                        }

                        // Exit:
                        myConfigureNodeTab.IsEnabled = false;
                        myConfigureNodeTab.IsSelected = false;
                        myFirmwareTab.IsEnabled = true;
                        myFirmwareTab.IsSelected = true;
                    }
                    // Returning from inside the try still runs finally, which unlocks the private
                    // fields and the button even after success.
                    return;
                }
                new InfoWindow(myServerNode.Name, "Configure network", "Validate IP failed") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
            catch (Exception error)
            {
                Trace.WriteLine("[ConfigServerWindow::OnConfigureNode] exception: " + error);
                myConfigureNodeProgressText.Text = "Configure network failed";
            }
            finally
            {
                SetPrivateInputFieldEnable(true);
                myConfigureNodeButton.IsEnabled = true;
                myConfigureNodeBusyIndicator.BusyContent = String.Empty;
                myConfigureNodeBusyIndicator.IsBusy = false;
            }
        }
        
        /// <summary>
        /// Locks or unlocks the private inputs, plus the NTP box shared with the management step
        /// and the private advanced button.
        /// </summary>
        private void SetPrivateInputFieldEnable(bool theIsEnable)
        {
            myPrivateInterfaces.IsEnabled = theIsEnable;
            myPrivateIPAddress.IsEnabled = theIsEnable;
            myPrivateNetmask.IsEnabled = theIsEnable;
            myPrivateMTU.IsEnabled = theIsEnable;
            myNTP.IsEnabled = theIsEnable;
            myPrivateAdvancedButton.IsEnabled = theIsEnable;
        }

        /// <summary>
        /// Private address and netmask are required and must parse. The management gateway box and
        /// the private MTU are checked only when filled. Colours follow
        /// ValidateManagementInputFields, and the result is true only when nothing failed.
        /// </summary>
        private bool ValidatePrivateInputFields()
        {
            bool invalidInput = false;

            IPAddress tempIp;

            // Private IP Address
            if (string.IsNullOrWhiteSpace(myPrivateIPAddress.SearchText) || !IPAddress.TryParse(myPrivateIPAddress.SearchText, out tempIp))
            {
                myPrivateIPAddress.Background = System.Windows.Media.Brushes.LightPink;
                invalidInput = true;
            }
            else
            {
                myPrivateIPAddress.Background = System.Windows.Media.Brushes.White;
            }

            // Private Netmask
            if (string.IsNullOrWhiteSpace(myPrivateNetmask.SearchText) || !IPAddress.TryParse(myPrivateNetmask.SearchText, out tempIp))
            {
                myPrivateNetmask.Background = System.Windows.Media.Brushes.LightPink;
                invalidInput = true;
            }
            else
            {
                myPrivateNetmask.Background = System.Windows.Media.Brushes.White;
            }

            // Management Gateway
            if (!string.IsNullOrWhiteSpace(myManagementGateway.SearchText) && !IPAddress.TryParse(myManagementGateway.SearchText, out tempIp))
            {
                myManagementGateway.Background = System.Windows.Media.Brushes.LightPink;
                invalidInput = true;
            }
            else
            {
                myManagementGateway.Background = System.Windows.Media.Brushes.White;
            }
            
            // MTU
            ushort shortValue;
            if (!string.IsNullOrWhiteSpace(myPrivateMTU.SearchText) && !ushort.TryParse(myPrivateMTU.SearchText, out shortValue))
            {
                invalidInput = true;
                myPrivateMTU.Background = System.Windows.Media.Brushes.LightPink;
            }
            else
            {
                myPrivateMTU.Background = System.Windows.Media.Brushes.White;
            }

            return !invalidInput;
        }

        #endregion

        #region Join Cluster

        /// <summary>
        /// Waits for the node to appear under thePrivateIP and attaches it to the selected cluster
        /// with new gateway and object store node objects. It then waits for the node to report
        /// config and writes the cluster config to every node in the cluster. It returns false with
        /// a message when the node is not found, has another management address, no licensed part
        /// was written successfully, or an exception occurs.
        /// </summary>
        private bool ConfigureCluster(long thePrivateIP)
        {
            try
            {
                myConfigureNodeBusyIndicator.BusyContent = "Waiting to join cluster...";
                Trace.WriteLine(String.Format("Waiting for {0}", new IPAddress(thePrivateIP).ToString()));
                ClusterNode cn = mySelectedClusterNode;
                ServerNode ser = null;
                // fed becomes true once a node with this private address is seen and the cluster's
                // licensed storage and gateway parts have config set. The wait has no time limit
                // and ends early only when the window is closing.
                bool fed = false;

                while (!myIsCancling && !fed)
                {
                    Common.DoEvents();
                    System.Threading.Thread.Sleep(50);
                    ser = StatusMonitor.FindGlobalPrivateServerNode(thePrivateIP);
                    if (ser != null)
                    {
                        fed = true;
                        if (cn.License.ContainsStorage && !cn.ObjectStoreClusterNode.IsConfigSet)
                        {
                            fed = false;
                        }
                        else if (cn.License.ContainsGateway && !cn.GatewayClusterNode.IsConfigSet)
                        {
                            fed = false;
                        }
                    }
                }

                if (ser == null)
                {
                    myConfigureNodeProgressText.Text = "Cluster assignment error: Failed to find node";
                    return false;
                }
                // The node found under the private address must be this node, compared by
                // management address.
                if (ser.IPAddress != myServerNode.IPAddress)
                {
                    // this is probably not possible, but still...
                    myConfigureNodeProgressText.Text = "Cluster assignment error: Failed to find node";
                    return false;
                }

                Common.Sleep(500);

                // The freshly reported node replaces myServerNode and is linked to the cluster.
                // Each new child node uses the node's management address both as its address and
                // as its name.
                myServerNode = ser;
                ser.ParentNode = cn;

                // Add gateway and storage node config for this node
                if (cn.License.ContainsGateway)
                {
                    GatewayNode gn = new GatewayNode();
                    gn.IPAddress = myServerNode.IPAddress; // the current Management IP address
                    gn.Name = new IPAddress(myServerNode.IPAddress).ToString();
                    gn.ParentNode = ser;
                    ser.GatewayNode = gn;
                }
                if (cn.License.ContainsStorage)
                {
                    ObjectStoreNode osn = new ObjectStoreNode();
                    osn.IPAddress = myServerNode.IPAddress; // the current Management IP address
                    osn.Name = new IPAddress(myServerNode.IPAddress).ToString();
                    osn.ParentNode = ser;
                    ser.ObjectStoreNode = osn;
                }

                // Add node to clusterlist
                if (cn.ServerNodeList.ContainsKey(ser.IPAddress))
                    cn.ServerNodeList.Remove(ser.IPAddress);
                // An older entry with the same management address is removed first, so Add cannot
                // fail on a duplicate key.
                cn.ServerNodeList.Add(ser.IPAddress, ser);

                // wait until node shows has config set
                fed = false;
                // Second wait: the node's own storage node must report config set, and, once it
                // has, the gateway node as well. Only a close ends this wait early.
                while (!myIsCancling && !fed)
                {
                    Common.DoEvents();
                    System.Threading.Thread.Sleep(50);
                    fed = true;
                    if(cn.License.ContainsStorage && !ser.ObjectStoreNode.IsConfigSet)
                    {
                        fed = false;
                    }
                    else if(cn.License.ContainsGateway && !ser.GatewayNode.IsConfigSet)
                    {
                        fed = false;
                    }
                }

                Common.Sleep(500);
                Trace.WriteLine(String.Format("Node {0} joined cluster", myServerNode.Address));

                // make this node share all the configuration settings
                int storageNodeResCode = 0;
                // Successful SetClusterConfig calls are counted per part. The config goes to every
                // node in the cluster, not only the new one, with a 500 ms pause and a busy
                // message before each node.
                int gatewayNodeResCode = 0;
                if (cn.License.ContainsStorage)
                {
                    cn.ObjectStoreClusterNode.CurrentConfig.Name = cn.Name;
                    // Single-node and COS licences get ClusterResilienceLimit 0 before the config
                    // is built.
                    if(cn.License.IsSingleNode || cn.License.IsCOS)
                        cn.ObjectStoreClusterNode.CurrentConfig.ClusterResilienceLimit = 0;

                    // The storage config is built once from CurrentConfig and sent unchanged to
                    // each node.
                    var sc = cn.ObjectStoreClusterNode.CreateClusterConfig();
                    foreach (ServerNode ssn in cn.ServerNodeList.Values)
                    {
                        myConfigureNodeBusyIndicator.BusyContent = String.Format("Writing storage configuration to node {0}", new IPAddress(ssn.IPAddress));
                        Common.Sleep(500);
                        try
                        {
                            Trace.WriteLine("SetStorageClusterConfig -> " + new IPAddress(ssn.IPAddress));
                            var mer = cn.ObjectStoreClusterNode.Cluster.SetClusterConfig(ssn.ServerName, sc);
                            // A failed write or an exception for one node is only traced, and the
                            // loop goes on to the next node.
                            if (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                storageNodeResCode++;
                            else
                                Trace.WriteLine("SetObjectStoreClusterConfig " + new IPAddress(ssn.IPAddress) + " " + mer);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ConfigServerWindow::JoinCluster::ObjectStoreNode] " + e);
                        }

                        Common.DoEvents();
                    }
                }

                if (cn.License.ContainsGateway)
                {
                    if (cn.License.ContainsStorage && !cn.GatewayClusterNode.ObjectStoreClusterNodeList.Contains(cn.ObjectStoreClusterNode))
                    {
                        // Workaround GatewayClusterNode.ObjectStoreClusterNodeList[0] is null ...
                        cn.GatewayClusterNode.ObjectStoreClusterNodeList.Add(cn.ObjectStoreClusterNode);
                    }
                    else if (cn.License.IsCOS)
                    {
                        // Workaround since GatewayClusterNode.ObjectStoreClusterNodeList can be empty when running COS cluster
                        cn.GatewayClusterNode.ObjectStoreClusterNodeList.Add(new ObjectStoreClusterNode(cn.GatewayClusterNode.ClusterIP, null));
                    }

                    // COS clusters get NumCacheReplicas 0 before the gateway config is built from
                    // CurrentConfig.
                    if (cn.License.IsCOS)
                        cn.GatewayClusterNode.CurrentConfig.NumCacheReplicas = 0;

                    cn.GatewayClusterNode.CurrentConfig.Name = cn.Name;
                    var sc = cn.GatewayClusterNode.CreateClusterConfig();
                    foreach (ServerNode ssn in cn.ServerNodeList.Values)
                    {
                        myConfigureNodeBusyIndicator.BusyContent = String.Format("Writing gateway configuration to node {0}", new IPAddress(ssn.IPAddress));
                        Common.Sleep(500);
                        try
                        {
                            Trace.WriteLine("SetGatewayClusterConfig -> " + new IPAddress(ssn.IPAddress));
                            var mer = cn.GatewayClusterNode.Cluster.SetClusterConfig(ssn.ServerName, sc);
                            if (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                gatewayNodeResCode++;
                            else
                                Trace.WriteLine("SetGatewayClusterConfig " + new IPAddress(ssn.IPAddress) + " " + mer);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ConfigServerWindow::JoinCluster::GatewayNode] " + e);
                        }

                        Common.DoEvents();
                    }
                }

                // The join fails only when a licensed part had no successful write at all.
                // Example: a storage licence on three nodes with one success still returns true.
                if ((cn.License.ContainsStorage && storageNodeResCode == 0) || (cn.License.ContainsGateway && gatewayNodeResCode == 0))
                {
                    myConfigureNodeProgressText.Text = "Cluster assignment failed";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ConfigServerWindow::JoinCluster] " + e);
                Trace.WriteLine("ServerNodeList count " + mySelectedClusterNode.ServerNodeList.Count);
                myConfigureNodeProgressText.Text = "Cluster assignment failed";
                return false;
            }
        }

        #endregion

        #region Firmware Update

        /// <summary>
        /// Lets the user pick a software package, opens it as a zip archive and reads the version
        /// of each component it holds. A package with at least one known Version entry sets the
        /// path and turns the button into Next. Otherwise the path box shows the package as invalid
        /// and the button reads Skip. Errors show a warning, and the file is closed in finally.
        /// </summary>
        private void OnBrowseFirmware(object theSender, RoutedEventArgs theE)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".bin"; // Default file extension
            dlg.Filter = Calbezo.Tools.BraroTix.Classes.Common.ProductName + " software|*.bin"; // Filter files by extension

            // Show open file dialog box
            var result = dlg.ShowDialog();
 
            // Process open file dialog box results
            if (result == true)
            {
                // Open document
                FileStream fs = null;
                try
                {
                    fs = File.OpenRead(dlg.FileName);

                    // Versions and labels are reset before reading, so a component missing from
                    // this package clears any version kept from an earlier pick.
                    myObjectStoreFirmwareVersion = null;
                    myGatewayFirmwareVersion = null;
                    myBootstrapFirmwareVersion = null;
                    myObjectStoreVersionText.Text = "(current v" + myServerNode.StorageVersion + ")";
                    myGatewayVersionText.Text = "(current v" + myServerNode.GatewayVersion + ")";
                    myBootstrapVersionText.Text = "(current v" + myServerNode.BootstrapVersion + ")";

                    using (Telerik.Windows.Zip.ZipArchive ziparch = new Telerik.Windows.Zip.ZipArchive(fs))
                    {
                        foreach (var entry in ziparch.Entries.ToList())
                        {
                            // Each entry is read whole into a buffer of its length and decoded as
                            // ASCII. Only the three Version entries are used, matched by exact
                            // path.
                            byte[] buf = new byte[entry.Length];
                            var ts = new BinaryReader(entry.Open());
                            ts.Read(buf, 0, buf.Length);
                            var entryStr = System.Text.Encoding.ASCII.GetString(buf);

                            // Each recognised entry also records the package path, so the path
                            // changes only for a package that holds at least one of them.
                            if (entry.FullName.Equals("ObjectStore/Linux64/Version"))
                            {
                                myObjectStoreFirmwareVersion = Classes.Version.Parse(entryStr);
                                myObjectStoreVersionText.Text = "v" + myObjectStoreFirmwareVersion + " (current v" + myServerNode.StorageVersion + ")";
                                myFirmwareUpdatePath = dlg.FileName;
                            }
                            else if (entry.FullName.Equals("Gateway/Linux64/Version"))
                            {
                                myGatewayFirmwareVersion = Classes.Version.Parse(entryStr);
                                myGatewayVersionText.Text = "v" + myGatewayFirmwareVersion + " (current v" + myServerNode.GatewayVersion + ")";
                                myFirmwareUpdatePath = dlg.FileName;
                            }
                            else if (entry.FullName.Equals("Bootstrap/Linux64/Version"))
                            {
                                myBootstrapFirmwareVersion = Classes.Version.Parse(entryStr);
                                myBootstrapVersionText.Text = "v" + myBootstrapFirmwareVersion + " (current v" + myServerNode.BootstrapVersion+ ")";
                                myFirmwareUpdatePath = dlg.FileName;
                            }
                        }
                    }

                    if (myObjectStoreFirmwareVersion != null || myGatewayFirmwareVersion != null || myBootstrapFirmwareVersion != null)
                    {
                        myFirmwarePath.Text = dlg.FileName;
                        myFirmwarePath.Background = System.Windows.Media.Brushes.White;
                        myUpdateFirmwareButton.Content = "Next";
                    }
                    else
                    {
                        myFirmwarePath.Text = "[invalid software package]";
                        myFirmwarePath.Background = System.Windows.Media.Brushes.LightPink;
                        myUpdateFirmwareButton.Content = "Skip";
                    }
                }
                catch (Exception exception)
                {
                    new WarningWindow("Config Converged node", "Software update.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }
        }

        /// <summary>
        /// With a loaded package, uploads it, applies it and waits for each updated component to
        /// restart. Then, with or without a package, it moves to the Metro or disk tab and lists
        /// the node's unused disks. Upload and apply failures re-enable the button and keep the
        /// user on this tab. Exceptions are traced and shown as a failed update.
        /// </summary>
        private void OnUpdateFirmware(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Without any version from OnBrowseFirmware, the upload is skipped and the button
                // works as Skip.
                if (myObjectStoreFirmwareVersion != null || myGatewayFirmwareVersion != null || myBootstrapFirmwareVersion != null)
                {
                    // keep the start dates to see when boostrap daemon has restarted after the firmware update
                    DateTime BootstrapPreUpdateStartDate = myServerNode.BootstrapStartDate;
                    // Start times before the update. A component counts as restarted once its
                    // reported start time differs, and a missing node object gives
                    // DateTime.MinValue.
                    DateTime ObjectStorePreUpdateStartDate = (myServerNode.ObjectStoreNode != null) ? myServerNode.ObjectStoreNode.Status.StartTime : DateTime.MinValue;
                    DateTime GatewayPreUpdateStartDate = (myServerNode.GatewayNode != null) ? myServerNode.GatewayNode.StartTime : DateTime.MinValue;

                    // The management address is saved so the bootstrap check below can look up the
                    // current node object by address.
                    long mIP = myServerNode.IPAddress;

                    myUpdateFirmwareBusyIndicator.IsBusy = true;
                    myUpdateFirmwareBusyIndicator.BusyContent = "Uploading software to " + myServerNode.Address;
                    myUpdateFirmwareButton.IsEnabled = false;
                    myUpdateFirmwareProgressText.Text = String.Empty;

                    // A short pause of about 250 ms lets the busy text show before the upload
                    // starts.
                    DateTime deadLine = DateTime.Now.AddMilliseconds(250);
                    for (int i = 0; i < 5; ++i)
                    {
                        if (deadLine <= DateTime.Now)
                            break;

                        System.Threading.Thread.Sleep(50);
                        Common.DoEvents();
                    }

                    // The upload runs on a task, and the loop below pumps events without sleeping
                    // until it ends. If the task faulted, t.Result throws and the outer catch
                    // reports the failure.
                    var t = Task<TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode>.Factory.StartNew(() => StatusMonitor.BootstrapManagement.UploadFirmwareFile(myServerNode.ServerName, myFirmwareUpdatePath));

                    while (!t.IsCompleted && !t.IsFaulted)
                    {
                        Common.DoEvents();
                    }

                    var res = t.Result;
                    if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnUpdateFirmware] - Upload software node: {0} error: {1}",myServerNode.ServerName, res));
                        myUpdateFirmwareProgressText.Text = "Upload of new software failed: " + res;
                        myUpdateFirmwareBusyIndicator.IsBusy = false;
                        myUpdateFirmwareButton.IsEnabled = true;
                        return;
                    }

                    myUpdateFirmwareBusyIndicator.BusyContent = "Applying software on " + myServerNode.Address;

                    deadLine = DateTime.Now.AddMilliseconds(250);
                    for (int i = 0; i < 5; ++i)
                    {
                        if (deadLine <= DateTime.Now)
                            break;

                        System.Threading.Thread.Sleep(50);
                        Common.DoEvents();
                    }

                    // Applying the package follows the same pattern: a task, an event-pumping
                    // wait, and Result throwing on a fault.
                    t = Task<TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode>.Factory.StartNew(() => StatusMonitor.BootstrapManagement.UpdateFirmware(myServerNode.ServerName));
                    while (!t.IsCompleted && !t.IsFaulted)
                    {
                        Common.DoEvents();
                    }

                    res = t.Result;
                    if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnUpdateFirmware] - Update software node: {0} error: {1}", myServerNode.ServerName,res));
                        myUpdateFirmwareProgressText.Text = "Applying software failed: " + res;
                        myUpdateFirmwareBusyIndicator.IsBusy = false;
                        myUpdateFirmwareButton.IsEnabled = true;
                        return;
                    }

                    Trace.WriteLine(String.Format("[ConfigServerWindow::OnUpdateFirmware] - Waiting for node: {0} Bootstrap: {1} ObjectStore: {2} Gateway: {3}", myServerNode.ServerName, myBootstrapFirmwareVersion, myObjectStoreFirmwareVersion, myGatewayFirmwareVersion));

                    // Checks every 100 ms until each component in the package has a new start
                    // time. Bootstrap is checked on the node found by mIP, and object store and
                    // gateway on myServerNode, each only when the licence includes that part. The
                    // loop has no time limit and does not check for cancel.
                    DateTime BootstrapStartDate = DateTime.MinValue;
                    DateTime ObjectStoreStartDate = DateTime.MinValue;
                    DateTime GatewayStartDate = DateTime.MinValue;
                    while (true)
                    {
                        System.Threading.Thread.Sleep(100);
                        Common.DoEvents();
                        if (myBootstrapFirmwareVersion != null)
                        {
                            ServerNode sn = StatusMonitor.FindGlobalServerNode(mIP);
                            if (sn == null)
                                continue;

                            BootstrapStartDate = sn.BootstrapStartDate;
                            if (BootstrapStartDate.Equals(BootstrapPreUpdateStartDate))
                                continue;
                        }

                        // ObjectStoreNode and GatewayNode exist from ConfigureCluster for the
                        // licensed parts; while either is null, the loop keeps waiting.
                        if (myObjectStoreFirmwareVersion != null && mySelectedClusterNode.License.ContainsStorage)
                        {
                            ObjectStoreNode osn = myServerNode.ObjectStoreNode;
                            if (osn == null)
                                continue;

                            ObjectStoreStartDate = osn.Status.StartTime;
                            if (ObjectStoreStartDate.Equals(ObjectStorePreUpdateStartDate))
                                continue;
                        }

                        if (myGatewayFirmwareVersion != null && mySelectedClusterNode.License.ContainsGateway)
                        {
                            GatewayNode gn = myServerNode.GatewayNode;
                            if (gn == null)
                                continue;
                            GatewayStartDate = gn.StartTime;
                            if (GatewayStartDate.Equals(GatewayPreUpdateStartDate))
                                continue;
                        }
                        break;
                    }
                    Trace.WriteLine(String.Format("[ConfigServerWindow::OnUpdateFirmware] - Done with node: {0} Bootstrap: {1}->{2} ObjectStore: {3}->{4} Gateway: {5}->{6}", myServerNode.ServerName, BootstrapPreUpdateStartDate, BootstrapStartDate, ObjectStorePreUpdateStartDate, ObjectStoreStartDate, GatewayPreUpdateStartDate, GatewayStartDate));

                    myUpdateFirmwareBusyIndicator.IsBusy = false;
                    myUpdateFirmwareProgressText.Text = "Software update OK";

                    // Leaves "Software update OK" on screen for about 2 seconds, at most forty 50
                    // ms sleeps.
                    deadLine = DateTime.Now.AddMilliseconds(2000);
                    for (int i = 0; i < 40; ++i)
                    {
                        if (deadLine <= DateTime.Now)
                            break;

                        System.Threading.Thread.Sleep(50);
                        Common.DoEvents();
                    }
                }

                myUpdateFirmwareBusyIndicator.IsBusy = false;
                myUpdateFirmwareProgressText.Text = "";

                // Jump to Disk configuration tab.
                myFirmwareTab.IsEnabled = false;

                // Metro clusters go to the Metro role tab first, with its button disabled until a
                // role is picked.
                if (mySelectedClusterNode.License.IsMetro)
                {
	              myMetroTab.IsEnabled = true;
	              myMetroTab.IsSelected = true;

	              myChooseMetroNodeRoleButton.IsEnabled = false;
	              myMetroBusyIndicator.IsBusy = false;
	              myMetroBusyIndicator.BusyContent = "";
	              myMetroProgressText.Text = String.Empty;
                }
                else
                {
	              myDiskTab.IsEnabled = true;
	              myDiskTab.IsSelected = true;
                }

                Common.DoEvents();
                // Loads the unused disks through the parts the licence holds. This needs the node
                // objects created in ConfigureCluster.
                UpdateUnconfiguredDisks(mySelectedClusterNode.License.ContainsGateway ? myServerNode.GatewayNode : null,
                                        mySelectedClusterNode.License.ContainsStorage ? myServerNode.ObjectStoreNode : null);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnUpdateFirmware] " + exception);
                myUpdateFirmwareProgressText.Text = "Applying software failed";
                myUpdateFirmwareBusyIndicator.IsBusy = false;
                myUpdateFirmwareButton.IsEnabled = true;
            }
        }

        #endregion
        #region Handle Metro configuering

        /// <summary>
        /// The choose button becomes usable only once a role item is selected.
        /// </summary>
        private void OnMetroRoleChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var selectedItem = myMetroNodeRoles.SelectedItem as RadComboBoxItem;
            if (selectedItem == null)
                return;

            myChooseMetroNodeRoleButton.IsEnabled = true;
        }

        /// <summary>
        /// Marks this node's storage and gateway nodes as primary or not, based on the chosen role.
        /// It adds the node's management address to ChecksumPrimaryNodes in each cluster config and
        /// sends each config to this node only. A failed write shows a message, but the wizard
        /// still moves on to the disk tab.
        /// </summary>
        private void OnChooseMetroRole(object theSender, RoutedEventArgs theE)
        {
            // set metro role nodes
            myServerNode.ObjectStoreNode.IsPrimary = myMetroNodeRolePrimary.IsSelected == true;
            myServerNode.GatewayNode.IsPrimary = myMetroNodeRolePrimary.IsSelected == true;
            
            // set clusterconfig
            ClusterNode cn = myServerNode.ParentNode as ClusterNode;
            // cn is the cluster that ConfigureCluster linked this node to; either cluster part may
            // be null and is then skipped.
            GatewayClusterNode gcn = cn.GatewayClusterNode;
            ObjectStoreClusterNode ocn = cn.ObjectStoreClusterNode;
            
            myMetroBusyIndicator.IsBusy = true;
            myMetroBusyIndicator.BusyContent = "Applying metro configuring... ";
            myChooseMetroNodeRoleButton.IsEnabled = false;
            myMetroProgressText.Text = String.Empty;
            // Add this node ip to the checksum
            if (gcn != null)
            {
            	// The address is added to the running value in CurrentConfig before the config is
            	// built from it, so the value sent already includes this node.
            	gcn.CurrentConfig.ChecksumPrimaryNodes += myServerNode.IPAddress;
                var gatewayClusterConfig = gcn.CreateClusterConfig();

                var res = cn.GatewayClusterNode.Cluster.SetClusterConfig(myServerNode.ServerName, gatewayClusterConfig);
                if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                	Trace.WriteLine("[ConfigServerWindow::OnChooseMetroRole] " + res);
                    myMetroProgressText.Text = "Metro configuration failed.";
                    myMetroBusyIndicator.IsBusy = false;
                    myChooseMetroNodeRoleButton.IsEnabled = false;
                }
                else
                {
                	Trace.WriteLine("[ConfigServerWindow::OnChooseMetroRole] GatewayClusterNode config done");
                }
                Common.DoEvents();
            }
            if (ocn != null)
            {
                // Add this node ip to the checksum
                ocn.CurrentConfig.ChecksumPrimaryNodes += myServerNode.IPAddress;
                var objectStoreClusterConfig = ocn.CreateClusterConfig();

                var res = cn.ObjectStoreClusterNode.Cluster.SetClusterConfig(myServerNode.ServerName, objectStoreClusterConfig);
                if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                	Trace.WriteLine("[ConfigServerWindow::OnChooseMetroRole] " + res);
                    myMetroProgressText.Text = "Metro configuration failed.";
                    myMetroBusyIndicator.IsBusy = false;
                    myChooseMetroNodeRoleButton.IsEnabled = false;
                }
                else
                {
                	Trace.WriteLine("[ConfigServerWindow::OnChooseMetroRole] ObjectStoreClusterConfig config done");
                }
                Common.DoEvents();
            }

            myUpdateFirmwareBusyIndicator.IsBusy = false;
            myUpdateFirmwareProgressText.Text = "Metro configuration done";

            // Jump to Disk configuration tab.
            myMetroTab.IsEnabled = false;
            myMetroTab.IsSelected = false;

            myDiskTab.IsEnabled = true;
            myDiskTab.IsSelected = true;
        }

        #endregion
        #region Configure Disk

        /// <summary>
        /// Asks the cluster for the node's unused disks, stores them as DiskNodes in the given
        /// node's TotalDiskNodeList and adds a list item for each one. When a gateway node is
        /// given, the gateway cluster is asked, and the data disk panel is disabled if there is no
        /// storage node. Otherwise the storage cluster is asked and the cache panel is disabled.
        /// Errors are traced and shown in a warning.
        /// </summary>
        private void UpdateUnconfiguredDisks(GatewayNode theGatewayNode, ObjectStoreNode theStorageNode)
        {
            try
            {
                if (theGatewayNode != null)
                {
                    if (theStorageNode == null)
                        myStorageDisksPanel.IsEnabled = false;

                    // The node's disk list is cleared and refilled while its lock is held.
                    lock (theGatewayNode.TotalDiskNodeList)
                    {
                        theGatewayNode.TotalDiskNodeList.Clear();

                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode res;

                        List<TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo> foundDisks = new List<TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo>();

                        // Pending is retried after a pause of up to 1.5 s in 50 ms steps. Any
                        // other error ends the loop and is thrown below, which shows a dialog.
                        do
                        {
                            // The cluster is reached through the parent chain that
                            // ConfigureCluster set up: gateway node, then server node, then
                            // cluster.
                            var targetSn = theGatewayNode.ParentNode as ServerNode;
                            var cn = targetSn.ParentNode as ClusterNode;
                            res = cn.GatewayClusterNode.Cluster.GetUnusedDisks(targetSn.ServerName, foundDisks);

                            if (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                break;

                            var now = DateTime.Now;

                            var maxTime = now.AddMilliseconds(1500);

                            for (int i = 0; i < 30; ++i)
                            {
                                if (maxTime <= DateTime.Now)
                                    break;

                                System.Threading.Thread.Sleep(50);
                                Common.DoEvents();
                            }

                        } while (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                        Trace.WriteLine(String.Format("GetUnusedDisk from {0} -> {1} {2} disks", theGatewayNode.Address, res, foundDisks.Count));

                        if (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            for (int i = 0; i < foundDisks.Count; i++)
                            {
                                TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo di = foundDisks[i];
                                // Each found disk becomes a None-typed DiskNode. Its
                                // Host:Bus:Target:Lun is later sent back to InitializeDisk.
                                DiskNode dn = new DiskNode(TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.None);
                                dn.ParentNode = theGatewayNode;
                                dn.Model = di.Model;
                                dn.Host = di.DiskHost;
                                dn.Bus = di.DiskBus;
                                dn.Target = di.DiskTarget;
                                dn.Lun = di.DiskLun;
                                dn.SerialNumber = di.Serial;
                                dn.DiskState = di.State;
                                dn.Health = di.Health;
                                dn.Total = di.Capacity;
                                dn.Used = di.UsedSpace;
                                dn.IsRotational = di.IsRotational;
                                theGatewayNode.TotalDiskNodeList.Add(dn);
                            }

                            // Each list item shows a disk or cache icon chosen by IsRotational,
                            // and text such as "0:0:1:0 <model> <size>". Its Tag holds the
                            // DiskNode that OnInitDisks reads. Items are appended to the bound
                            // collection, which is not cleared first.
                            foreach (DiskNode dn in theGatewayNode.TotalDiskNodeList)
                            {
                                var lbi = new Telerik.Windows.Controls.RadListBoxItem();
                                var s = new StackPanel();
                                s.Orientation = Orientation.Horizontal;
                                s.Margin = new Thickness(0, 0, 0, 0);

                                var img = (dn.IsRotational) ? Classes.Resources.GetImage20x20("black/Harddisk.png") : Classes.Resources.GetImage20x20("black/Cache.png");
                                img.Margin = new System.Windows.Thickness(0, -2, 0, -1);
                                img.Height = 16;
                                s.Children.Add(img);

                                var f = new TextBlock();
                                f.Text = dn.Host + ":" + dn.Bus + ":" + dn.Target + ":" + dn.Lun + " " + dn.Model + " " + dn.Size;
                                f.Margin = new System.Windows.Thickness(2, -3, 0, 0);
                                f.FontSize = 12;
                                s.Children.Add(f);

                                lbi.Content = s;
                                lbi.Height = 18;
                                lbi.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                                lbi.Tag = dn;
                                myUnconfiguredDisksCol.Add(lbi);
                            }
                            myUnconfiguredDisks.Items.Refresh();
                            myUnconfiguredDisks.UpdateLayout();
                        }
                        else
                        {
                            // Any result other than None left after the retry loop is thrown and
                            // ends in the warning dialog below.
                            throw new Exception("Error getting disk information: " + res);
                        }
                    }
                }
                else if (theStorageNode != null)
                {
                    myGatewayCachePanel.IsEnabled = false;

                    lock (theStorageNode.TotalDiskNodeList)
                    {
                        theStorageNode.TotalDiskNodeList.Clear();
                        List<TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo> foundDisks = new List<TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo>();

                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode res;
                        do
                        {
                            var targetSn = theStorageNode.ParentNode as ServerNode;
                            var cn = targetSn.ParentNode as ClusterNode;
                            res = cn.ObjectStoreClusterNode.Cluster.GetUnusedDisks(targetSn.ServerName, foundDisks);

                            if (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                break;

                            var now = DateTime.Now;

                            var maxTime = now.AddMilliseconds(1500);

                            for (int i = 0; i < 30; ++i)
                            {
                                if (maxTime <= DateTime.Now)
                                    break;

                                System.Threading.Thread.Sleep(50);
                                Common.DoEvents();
                            }

                        } while (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                        Trace.WriteLine(String.Format("GetUnusedDisk from {0} -> {1} {2} disks", theStorageNode.IPAddress, res, foundDisks.Count));

                        if (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            for (int i = 0; i < foundDisks.Count; i++)
                            {
                                TALDERIX.TALDERIXApp.ManagementAPI.DiskInfo di = foundDisks[i];
                                DiskNode dn = new DiskNode(TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.None);
                                dn.ParentNode = theStorageNode;
                                dn.Model = di.Model;
                                dn.Host = di.DiskHost;
                                dn.Bus = di.DiskBus;
                                dn.Target = di.DiskTarget;
                                dn.Lun = di.DiskLun;
                                dn.SerialNumber = di.Serial;
                                dn.DiskState = di.State;
                                dn.Health = di.Health;
                                dn.Total = di.Capacity;
                                dn.Used = di.UsedSpace;
                                dn.IsRotational = di.IsRotational;
                                theStorageNode.TotalDiskNodeList.Add(dn);
                            }

                            foreach (DiskNode dn in theStorageNode.TotalDiskNodeList)
                            {
                                var lbi = new Telerik.Windows.Controls.RadListBoxItem();
                                var s = new StackPanel();
                                s.Orientation = Orientation.Horizontal;
                                s.Margin = new Thickness(0, 0, 0, 0);

                                var img = (dn.IsRotational) ? Classes.Resources.GetImage20x20("black/Harddisk.png") : Classes.Resources.GetImage20x20("black/Cache.png");
                                img.Margin = new System.Windows.Thickness(0, -2, 0, -1);
                                img.Height = 16;
                                s.Children.Add(img);

                                var f = new TextBlock();
                                f.Text = dn.Host + ":" + dn.Bus + ":" + dn.Target + ":" + dn.Lun + " " + dn.Model + " " + dn.Size;
                                f.Margin = new System.Windows.Thickness(2, -3, 0, 0);
                                f.FontSize = 12;
                                s.Children.Add(f);

                                lbi.Content = s;
                                lbi.Height = 18;
                                lbi.Margin = new System.Windows.Thickness(0, 0, 0, 0);
                                lbi.Tag = dn;
                                myUnconfiguredDisksCol.Add(lbi);
                            }
                            myUnconfiguredDisks.Items.Refresh();
                        }
                        else
                        {
                            throw new Exception("Error getting disk information: " + res);
                        }
                    }
                }

                // The hint is set after a successful listing, and OnDisksDrop replaces it with
                // counts once disks are moved.
                myInitDiskStatusText.Text = "[Drag and drop disks]";
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::UpdateUnconfiguredDisks] " + exception);
                new WarningWindow("Config node", "Update disks.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// Initializes the disks dropped into the data and cache lists, brings the node online and
        /// moves to the publish tab. The storage limit check runs first. Each later phase has its
        /// own try block, so a failure in one does not stop the next. Only errors in the gateway
        /// online phase return before the tab switch.
        /// </summary>
        private void OnInitDisks(object theSender, RoutedEventArgs theE)
        {
            // The existing DiskTotal of all cluster nodes plus the Total of each selected data
            // disk, both divided by 10^12, must stay within StorageLimit. Example: 8×10^12 in use
            // plus 3×10^12 selected gives 11 against a limit of 10, so nothing is initialized.
            if (mySelectedClusterNode.License.ContainsStorage && myStorageDataDisks.Items.Count > 0)
            {
                long currentStorageUsed = 0;
                lock (mySelectedClusterNode.ServerNodeList)
                {
                    foreach (ServerNode sn in mySelectedClusterNode.ServerNodeList.Values)
                    {
                        currentStorageUsed += (long)sn.ObjectStoreNode.Status.DiskTotal;
                    }
                }
                long myStorageForThisNode = 0;
                for (int i = 0; i < myStorageDataDisks.Items.Count; i++)
                {
                    var sc = myStorageDataDisks.Items[i] as RadListBoxItem;
                    DiskNode record = sc.Tag as DiskNode;
                    myStorageForThisNode += record.Total;
                }
                double cUsed = (double)currentStorageUsed / 1000000000000;
                double newUsed = (double)myStorageForThisNode / 1000000000000;
                if ((cUsed + newUsed) > mySelectedClusterNode.License.StorageLimit)
                {
                    myInitDiskStatusText.Text = "The cluster will reach its license storage limit.";
                    return;
                }
            }

            myInitDiskStatusText.Text = "";
            myInitDiskBusyIndicator.IsBusy = true;
            myInitDiskButton.IsEnabled = false;

            try
            {
                myInitDiskBusyIndicator.BusyContent = "Saving configuration...";

                DateTime pausingTime = DateTime.Now.AddMilliseconds(250);
                for (int i = 0; i < 5; ++i)
                {
                    if (pausingTime <= DateTime.Now)
                        break;

                    System.Threading.Thread.Sleep(50);
                    Common.DoEvents();
                }

                // Set current config to published again
                if (mySelectedClusterNode.License.ContainsStorage)
                {
                    // The write-cache choice is saved in the node's server config. A failure is
                    // only traced, and both IsConfigSet flags are cleared either way.
                    myServerNode.ObjectStoreNode.CurrentConfig.IsDiskWriteCacheEnable = myEnableStorageDiskCache.IsChecked == true;
                    var sc = myServerNode.ObjectStoreNode.CreateServerConfig();

                    TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode mer = mySelectedClusterNode.ObjectStoreClusterNode.Cluster.SetServerConfig(myServerNode.ServerName, sc);
                    if (mer != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("[ConfigServerWindow::OnInitDisks] - Failed Storage SetServerConfig: {0}", mer));
                    }
                    myServerNode.ObjectStoreNode.CurrentConfig.IsConfigSet = false;
                    myServerNode.ObjectStoreNode.PublishedConfig.IsConfigSet = false;

                    Common.DoEvents();
                }
            }
            catch (Exception)
            {
            }

            // Data disk phase: runs only when the data list holds disks, with each disk
            // initialized on the storage cluster in view order.
            try
            {
                if (myStorageDataDisks.Items.Count > 0)
                {
                    long totalDiskSize = 0;
                    for (int i = 0; i < myStorageDataDisks.Items.Count; i++)
                    {
                        var sc = myStorageDataDisks.Items[i] as RadListBoxItem;
                        DiskNode record = sc.Tag as DiskNode;
                        totalDiskSize += record.Total;
                    }

                    // The 256 prefixes are split among data disks by capacity. Each disk except
                    // the last gets (prefixLeft − disks still to place) × Total ÷ remaining
                    // capacity + 1, so every disk gets at least one prefix and room is kept for
                    // the rest. The last disk takes whatever remains. Example: disks of 100 and
                    // 300 give 254×100÷400+1 = 64, so prefixes 0–63 go to slot 1 and 64–255 to
                    // slot 2.
                    int prevPrefix = 0;
                    int prefixLeft = 256;
                    for (int i = 0; i < myStorageDataDisks.Items.Count; i++)
                    {
                        var sc = myStorageDataDisks.Items[i] as RadListBoxItem;
                        DiskNode record = sc.Tag as DiskNode;

                        int prefixCount = (i == myStorageDataDisks.Items.Count - 1) ? prefixLeft : (int)(((prefixLeft - (myStorageDataDisks.Items.Count - i)) * record.Total) / totalDiskSize) + 1;
                        record.DiskPrefixStart = (byte)prevPrefix;
                        record.DiskPrefixEnd = (byte)(prevPrefix + prefixCount - 1);
                        // Slots are numbered from 1 in the list's view order.
                        record.Slot = (byte)(i + 1);

                        totalDiskSize -= record.Total;
                        prefixLeft -= prefixCount;
                        prevPrefix += prefixCount;

                        myInitDiskBusyIndicator.BusyContent = "Init " + record.Host + ":" + record.Bus + ":" + record.Target + ":" + record.Lun + " " + record.Model + " " + record.Size;

                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode mer;
                        do
                        {
                            // Every attempt, including the first, waits up to 500 ms. Pending
                            // repeats it with no limit.
                            var pausingTime = DateTime.Now.AddMilliseconds(500);
                            for (int r = 0; r < 10; ++r)
                            {
                                if (pausingTime <= DateTime.Now)
                                    break;

                                System.Threading.Thread.Sleep(50);
                                Common.DoEvents();
                            }

                            mer = mySelectedClusterNode.ObjectStoreClusterNode.Cluster.InitializeDisk(myServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Storage, (ushort)record.Slot, (ushort)record.Host, (ushort)record.Bus, (ushort)record.Target, (ushort)record.Lun, record.DiskPrefixStart, record.DiskPrefixEnd);
                        }
                        while (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                        // A failed initialization is only traced, and the loop continues with the
                        // next disk after a 100 ms pause.
                        if (mer != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            Trace.WriteLine(String.Format("[ConfigServerWindow::OnInitDisks] - Failed INIT_DISK_REQ({0}->{1}, Slot {2}) to {3} with {4}", record.DiskPrefixStart, record.DiskPrefixEnd, record.Slot, myServerNode.ObjectStoreNode.IPAddress, mer));
                        }
                        Common.DoEvents();
                        System.Threading.Thread.Sleep(100);
                    }
                    // Once the data disks are done, the write cache is set on in CurrentConfig.
                    myServerNode.ObjectStoreNode.CurrentConfig.IsDiskWriteCacheEnable = true;
                }
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Initialize disks.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }

            try
            {
                if (myGatewayCacheDisks.Items.Count > 0)
                {
                    // Cache disks get slots numbered from 1 and an even share of the 256 prefixes,
                    // taken from these two lookup lists.
                    List<byte> diskPrefixes = new List<byte>(256);
                    for(int i = 0; i < 256; ++i)
                    {
                        diskPrefixes.Add((byte)i);
                    }
                    List<UInt16> slotFullList = new List<UInt16>(256);
                    for(UInt16 i = 1; i <=256; ++i)
                    {
                        slotFullList.Add(i);
                    }

                    // An even share: 2 disks get 128 prefixes each and 3 disks get 85, with the
                    // one left over going to one of them.
                    var prefixCount = diskPrefixes.Count / myGatewayCacheDisks.Items.Count;
                    int prefixCurrent = 0;
                    int prefixLeft = diskPrefixes.Count - myGatewayCacheDisks.Items.Count * prefixCount;

                    for (int i = 0; i < myGatewayCacheDisks.Items.Count; i++)
                    {
                        var sc = myGatewayCacheDisks.Items[i] as RadListBoxItem;
                        DiskNode record = sc.Tag as DiskNode;

                        record.DiskPrefixStart = diskPrefixes[prefixCurrent];
                        record.DiskPrefixEnd = (prefixCurrent + prefixCount - 1 > diskPrefixes.Count) ? diskPrefixes[diskPrefixes.Count - 1] : diskPrefixes[prefixCurrent + prefixCount - 1];
                        record.Slot = (byte) slotFullList[i];
                        // Leftover prefixes go to randomly chosen disks: disk i takes one with a
                        // chance of prefixLeft ÷ disks still to go. Example with 3 disks and 1
                        // leftover: if disk 0 takes it, the ranges are 0–85, 86–170 and 171–255.
                        // If no earlier disk took it, the last disk sees a ratio of 1.
                        if (prefixLeft > 0 && ((double)prefixLeft / (double)(myGatewayCacheDisks.Items.Count - i)) > NextDouble())
                        {
                            --prefixLeft;
                            record.DiskPrefixEnd = diskPrefixes[prefixCurrent + prefixCount];
                            ++prefixCurrent;
                        }
                        prefixCurrent += prefixCount;

                        myInitDiskBusyIndicator.BusyContent = "Init " + record.Host + ":" + record.Bus + ":" + record.Target + ":" + record.Lun + " " + record.Model + " " + record.Size;

                        // Every cache attempt, including the first, waits up to 3 seconds before
                        // calling InitializeDisk, and a Pending result repeats it with no limit.
                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode mer;

                        do
                        {
                            var pausingTime = DateTime.Now.AddMilliseconds(3000);
                            for (int r = 0; r < 60; ++r)
                            {
                                if (pausingTime <= DateTime.Now)
                                    break;

                                System.Threading.Thread.Sleep(50);
                                Common.DoEvents();
                            }

                            mer = mySelectedClusterNode.GatewayClusterNode.Cluster.InitializeDisk(myServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Cache, (ushort)record.Slot, (ushort)record.Host, (ushort)record.Bus, (ushort)record.Target, (ushort)record.Lun, record.DiskPrefixStart, record.DiskPrefixEnd);
                        }
                        while (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending);

                        if (mer != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            Trace.WriteLine(String.Format("[ConfigServerWindow::OnInitDisks] - Failed INIT_DISK_REQ({0}->{1}, Slot {2}) to {3} with {4}", record.DiskPrefixStart, record.DiskPrefixEnd, record.Slot, myServerNode.ObjectStoreNode.IPAddress, mer));
                        }
                        Common.DoEvents();
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Initialize disks.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }

            try
            {
                // Online phase: storage first, then the gateway, each started with a Begin call
                // and polled with End calls.
                myInitDiskBusyIndicator.BusyContent = "Bring node online...";

                DateTime pausingTime = DateTime.Now.AddMilliseconds(250);
                for (int i = 0; i < 5; ++i)
                {
                    if (pausingTime <= DateTime.Now)
                        break;

                    System.Threading.Thread.Sleep(50);
                    Common.DoEvents();
                }

                // Storage comes online first. Begin returns Pending while the operation runs, and
                // End is polled with the DiskTimeoutTime setting until it returns anything else. A
                // final error is only traced.
                if (mySelectedClusterNode.License.ContainsStorage)
                {
                    // Bring online
                    UInt64 onlineHandle = 0;
                    TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode res = mySelectedClusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineBegin(myServerNode.ServerName, out onlineHandle);
                    while (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                    {
                        Common.DoEvents();
                        res = mySelectedClusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineEnd(onlineHandle, Calbezo.Tools.BraroTix.Properties.Settings.Default.DiskTimeoutTime);
                        System.Threading.Thread.Sleep(50);
                    }

                    if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("Error bringing node online {0} error: {1}", myServerNode.Name, res));
                    }
                }

                if (mySelectedClusterNode.License.ContainsGateway)
                {
                    // Enable all that we should run from start using indicated license flags
                    Calbezo.Tools.BraroTix.Classes.License license = mySelectedClusterNode.License;
                    // Each gateway service is switched on exactly when the licence includes it,
                    // and the resulting server config is then sent.
                    myServerNode.GatewayNode.CurrentConfig.IsSMBEnable = license.IsSMB;
                    myServerNode.GatewayNode.CurrentConfig.IsNFSEnable = license.IsNFS;
                    myServerNode.GatewayNode.CurrentConfig.IsISCSIEnable = license.IsISCSI;
                    myServerNode.GatewayNode.CurrentConfig.IsAmazonS3Enable = license.IsAmazonS3;
                    myServerNode.GatewayNode.CurrentConfig.IsOpenStackEnable = license.IsOpenStack;
                    myServerNode.GatewayNode.CurrentConfig.IsNNTPEnable = license.IsNNTP;
                    myServerNode.GatewayNode.CurrentConfig.IsAsyncReplEnable = license.IsAsyncRepl;
                    myServerNode.GatewayNode.CurrentConfig.IsNDMPEnable = license.IsNDMP;

                    var lsc = myServerNode.GatewayNode.CreateServerConfig();

                    UInt64 inoutHandle = 0;
                    // The gateway config uses the same Begin/End polling. An error shows a warning
                    // and returns, so the wizard stays on the disk tab.
                    TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode mer = mySelectedClusterNode.GatewayClusterNode.Cluster.SetServerConfigBegin(myServerNode.ServerName, lsc, out inoutHandle);

                    while (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                    {
                        Common.DoEvents();
                        mer = mySelectedClusterNode.GatewayClusterNode.Cluster.SetServerConfigEnd(inoutHandle, Calbezo.Tools.BraroTix.Properties.Settings.Default.DiskTimeoutTime);
                        System.Threading.Thread.Sleep(50);
                    }

                    if (mer != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        new WarningWindow(myServerNode.Name, "Publish configuration", String.Format("Error setting configuration for node {0} error: {1}", myServerNode.Name, mer)) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                        return;
                    }

                    // reset the current conf
                    myServerNode.GatewayNode.CurrentConfig.IsConfigSet = false;
                    myServerNode.GatewayNode.PublishedConfig.IsConfigSet = false;


                    // Bring online
                    mer = mySelectedClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineBegin(myServerNode.ServerName, out inoutHandle);
                    while (mer == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                    {
                        Common.DoEvents();
                        mer = mySelectedClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineEnd(inoutHandle, Calbezo.Tools.BraroTix.Properties.Settings.Default.DiskTimeoutTime);
                        System.Threading.Thread.Sleep(50);
                    }

                    // error:
                    if (mer != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        new WarningWindow(myServerNode.Name, "Publish configuration", String.Format("Error bringing node online {0} error: {1}", myServerNode.Name, mer)) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                        return;
                    }
                    
                    Common.DoEvents();
                }
            }
            catch (Exception exception)
            {
                new WarningWindow("Config Converged node", "Initialize disks.", exception.Message) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }

            myInitDiskBusyIndicator.IsBusy = false;
            myInitDiskStatusText.Text = "";

            // Jump to Publish configuration tab.
            myDiskTab.IsEnabled = false;
            myDiskTab.IsSelected = false;

            myPublishTab.IsEnabled = true;
            myPublishTab.IsSelected = true;
        }

        /// <summary>
        /// Runs after any drop between the disk lists. When called from a list, it refreshes the
        /// count text. It enables Init only when the storage part has at least one data disk and
        /// the gateway part at least one cache disk; a part the node lacks, or the cache on an
        /// All-Flash cluster, is not required. Example: a converged node on a non-All-Flash cluster
        /// with 2 data disks and no cache disk leaves Init disabled.
        /// </summary>
        private void OnDisksDrop(object theSender, DragDropCompletedEventArgs theE)
        {
            // Nothing is checked before a cluster is chosen or before ConfigureCluster creates the
            // node's storage or gateway node.
            if (myServerNode == null || (myServerNode.ObjectStoreNode == null && myServerNode.GatewayNode == null) || mySelectedClusterNode == null)
                return;

            RadListBox target = theSender as RadListBox;

            bool isAllFlashCluster = mySelectedClusterNode.License.IsAllFlash;

            if (target != null)
            {
                if(mySelectedClusterNode.ObjectStoreClusterNode != null)
                  myInitDiskStatusText.Text = (isAllFlashCluster ? "" : myGatewayCacheDisksCol.Count + " cache disk(s) and ") + myStorageDataDisksCol.Count + " data disk(s) selected";
                else
                  myInitDiskStatusText.Text = myGatewayCacheDisksCol.Count + " cache disk(s) selected";
            }
            if (myStorageDataDisksCol.Count > 0 || myServerNode.ObjectStoreNode == null)
            {
                if (myGatewayCacheDisksCol.Count > 0 || isAllFlashCluster || myServerNode.GatewayNode == null)
                {
                    Trace.WriteLine("[ConfigServerWindow::OnDisksDrop] - Button = true");
                    myInitDiskButton.IsEnabled = true;
                    return;
                }
            }
            Trace.WriteLine("[ConfigServerWindow::OnDisksDrop] - Button = false");
            myInitDiskButton.IsEnabled = false;
        }

        #endregion

        #region Handle Cos configuration

        /// <summary>
        /// Stores the secure flag in the gateway cluster's CurrentConfig and marks the box yellow
        /// when it differs from PublishedConfig. A port still at 80 or 443 follows the flag,
        /// becoming 443 when secure and 80 otherwise; any other port is left as typed.
        /// </summary>
        private void OnCosSecureChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                if (gcn != null)
                {
                    gcn.CurrentConfig.CosSecure = myCosSecure.IsChecked.Value;
                    myCosSecure.Background = (gcn.CurrentConfig.CosSecure == gcn.PublishedConfig.CosSecure) ? Brushes.White : Brushes.LightYellow;

                    if (gcn.CurrentConfig.CosPort == 80 || gcn.CurrentConfig.CosPort == 443)
                    {
                        gcn.CurrentConfig.CosPort = (ushort)((gcn.CurrentConfig.CosSecure) ? 443 : 80);
                        myCosPort.Text = gcn.CurrentConfig.CosPort.ToString();
                        myCosPort.Background = (gcn.CurrentConfig.CosPort == gcn.PublishedConfig.CosPort) ? Brushes.White : Brushes.LightYellow;
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosSecureChanged] " + exception);
            }
        }

        /// <summary>
        /// COS text edits all follow one pattern. Valid text goes into the gateway cluster's
        /// CurrentConfig, and the box turns yellow when it differs from PublishedConfig, white when
        /// equal, and light pink when invalid. Nothing reaches the node until OnCosSave.
        /// </summary>
        private void OnCosHostNameChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                if (mySelectedClusterNode == null)
                    return;

                GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                if (gcn != null)
                {
                    gcn.CurrentConfig.CosHostName = myCosHostName.Text;
                    myCosHostName.Background = (gcn.CurrentConfig.CosHostName == gcn.PublishedConfig.CosHostName) ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosHostNameChanged] " + exception);
            }
        }

        /// <summary>
        /// Only digits are accepted. Convert.ToInt16 throws for values above 32767; the catch only
        /// traces that, and CurrentConfig keeps its old port. Empty text turns white but is not
        /// stored.
        /// </summary>
        private void OnCosPortChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex reg = new Regex(@"^[0-9]+$");
                Match validMatch = reg.Match(myCosPort.Text);

                if (validMatch.Success)
                {
                    if (mySelectedClusterNode == null)
                        return;

                    GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                    if (gcn != null)
                    {
                        gcn.CurrentConfig.CosPort = (ushort)Convert.ToInt16(myCosPort.Text, System.Globalization.CultureInfo.InvariantCulture);
                        myCosPort.Background = (gcn.CurrentConfig.CosPort == gcn.PublishedConfig.CosPort) ? Brushes.White : Brushes.LightYellow;
                    }
                    return;
                }

                if (!string.IsNullOrEmpty(myCosPort.Text))
                    myCosPort.Background = Brushes.LightPink;
                else
                    myCosPort.Background = Brushes.White;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosPortChanged] " + exception);
            }
        }

        private void OnCosBucketNameChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex reg = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                Match validMatch = reg.Match(myCosBucketName.Text);


                if (validMatch.Success || myCosBucketName.Text.Length == 0)
                {
                    GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                    if (gcn != null)
                    {
                        gcn.CurrentConfig.CosBucketName = myCosBucketName.Text;
                        myCosBucketName.Background = (gcn.CurrentConfig.CosBucketName == gcn.PublishedConfig.CosBucketName) ? Brushes.White : Brushes.LightYellow;
                    }
                    return;
                }
                 
                myCosBucketName.Background = Brushes.LightPink;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosBucketNameChanged] " + exception);
            }
        }

        private void OnCosAccessKeyChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Same accepted forms as the bucket name, stored in CosAccessKey.
                Regex reg = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                Match validMatch = reg.Match(myCosAccessKey.Text);

                if (validMatch.Success || myCosAccessKey.Text.Length == 0)
                {
                    GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                    if (gcn != null)
                    {
                        gcn.CurrentConfig.CosAccessKey = myCosAccessKey.Text;
                        myCosAccessKey.Background = (gcn.CurrentConfig.CosAccessKey == gcn.PublishedConfig.CosAccessKey) ? Brushes.White : Brushes.LightYellow;
                    }
                    return;
                }

                myCosAccessKey.Background = Brushes.LightPink;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosAccessKeyChanged] " + exception);
            }
        }

        private void OnCosSecretKeyChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Same accepted forms as the bucket name, stored in CosSecretKey.
                Regex reg = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                Match validMatch = reg.Match(myCosSecretKey.Text);

                if (validMatch.Success || myCosSecretKey.Text.Length == 0)
                {
                    GatewayClusterNode gcn = mySelectedClusterNode.GatewayClusterNode;
                    if (gcn != null)
                    {
                        gcn.CurrentConfig.CosSecretKey = myCosSecretKey.Text;
                        myCosSecretKey.Background = (gcn.CurrentConfig.CosSecretKey == gcn.PublishedConfig.CosSecretKey) ? Brushes.White : Brushes.LightYellow;
                    }
                    return;
                }

                myCosSecretKey.Background = Brushes.LightPink;
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ConfigServerWindow::OnCosSecretKeyChanged] " + exception);
            }
        }

        /// <summary>
        /// For a COS licence, all five COS values must be filled, with a non-zero port, before the
        /// gateway cluster config is sent to this node. Afterwards the publish tab is evaluated
        /// again, so it can move on once the cluster reports its COS config as set.
        /// </summary>
        private void OnCosSave(object theSender, RoutedEventArgs theE)
        {
            try
            {
                GatewayClusterConfig gcc = mySelectedClusterNode.GatewayClusterNode.CurrentConfig;

                if (mySelectedClusterNode.License.IsCOS)
                {
                    if (string.IsNullOrWhiteSpace(gcc.CosHostName) || gcc.CosPort == 0 || string.IsNullOrWhiteSpace(gcc.CosBucketName) || string.IsNullOrWhiteSpace(gcc.CosAccessKey) || string.IsNullOrWhiteSpace(gcc.CosSecretKey))
                    {
                        new WarningWindow(mySelectedClusterNode.Name, "COS Accesser configuration", "All fields must contain valid data.") {WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = System.Windows.Application.Current.MainWindow}.ShowDialog();
                        return;
                    }
                }

                var clusterConfig = mySelectedClusterNode.GatewayClusterNode.CreateClusterConfig();

                if (mySelectedClusterNode.GatewayClusterNode.Cluster.SetClusterConfig(myServerNode.ServerName, clusterConfig) != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    new WarningWindow(mySelectedClusterNode.Name, "Set COS configuration", "Operation failed") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                }
                else
                {
                    new InfoWindow(mySelectedClusterNode.Name, "Set COS configuration", "Configuration set successfully") {WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this}.ShowDialog();
                }
                // Setup controlls depending on the current obtained values
                OnTabControlSelectionChanged(null, null);
            }
            catch (Exception exception)
            {
                Console.WriteLine((exception));
            }
        }

        #endregion

        #region Enter and Save

        /// <summary>
        /// Decides what the publish tab shows each time a tab is selected. It shows a check message
        /// until the cluster join succeeds, then the COS box while a COS cluster lacks COS config.
        /// Next comes the root password prompt on SSH-capable nodes whose cluster has no root
        /// password, and finally the done state with the Done button enabled.
        /// </summary>
        private void OnTabControlSelectionChanged(object theSender, Telerik.Windows.Controls.RadSelectionChangedEventArgs theE)
        {
            // Named controls are null until InitializeComponent assigns them, and this handler can
            // be reached before then.
            if (myPublishTab == null || myCosGroupBox == null)
                return;

            if (myPublishTab.IsSelected == true)
            {
                myCosGroupBox.Visibility = System.Windows.Visibility.Collapsed;
                myDoneImage.Visibility = System.Windows.Visibility.Hidden;
                myDoneButton.IsEnabled = false;
                if (myIsClusterConfigured == false)
                {
                    myConfigurationTextBlock.Text = "Check cluster configuration" + "\n";
                    return;
                }
                else
                {
                    // If we are a Cos Cluster allow configuring COS:
                    if (mySelectedClusterNode.License.IsCOS && !mySelectedClusterNode.IsCosConfigSet)
                    {
                        myConfigurationTextBlock.Text = "Set COS configuration";
                        myCosGroupBox.Visibility = System.Windows.Visibility.Visible;

                        return;
                    }

                    if (myServerNode.IsSshSupported && !mySelectedClusterNode.IsRootPasswordSet)
                    {
                        // set root password
                        myConfigurationTextBlock.Text = "Set root password.";
                        mySetRootPasswordTextBlock.Visibility = System.Windows.Visibility.Visible;
                        // Opens the password dialog straight away instead of waiting for a button
                        // press.
                        OnSetRootPassword(null, null);
                    }
                    else
                    {
                        myDoneImage.Visibility = System.Windows.Visibility.Visible;
                        myConfigurationTextBlock.Text = "Configuration done.";
                        myDoneButton.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a new root password and sets it on the cluster while the wait cursor shows.
        /// Cancel reveals the set-password button for another try. Otherwise the wizard shows
        /// "Configuration done." and enables Done, whether or not the call succeeded.
        /// </summary>
        private void OnSetRootPassword(object theSender, RoutedEventArgs theE)
        {
            try
            {
                ClusterLoginWindow clw = new ClusterLoginWindow(mySelectedClusterNode.Name, "Set new root password", true);
                clw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                clw.Owner = this;
                clw.ShowDialog();

                if (clw.IsCanceled == true)
                {
                    mySetRootPasswordButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    bool fPassSet = mySelectedClusterNode.SetRootPassword(clw.Password);

                    Mouse.OverrideCursor = null;

                    if (fPassSet)
                    {
                        new InfoWindow(mySelectedClusterNode.Name, "Set root password", "New password set successfully") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                    }
                    else
                    {
                        new WarningWindow(mySelectedClusterNode.Name, "Set root password", "Operation failed") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                    }

                    myDoneImage.Visibility = System.Windows.Visibility.Visible;
                    myConfigurationTextBlock.Text = "Configuration done.";
                    mySetRootPasswordButton.Visibility = System.Windows.Visibility.Collapsed;
                    myDoneButton.IsEnabled = true;
                }
            }
            catch (Exception exception)
            {
                // Switch to default cursor
                Mouse.OverrideCursor = null;
                Trace.WriteLine("[ConfigServerWindow::OnSetRootPassword] - " + exception);
                new WarningWindow(mySelectedClusterNode.Name, "Set root password", "Operation failed:\r\n" + exception) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
            }
        }

        #endregion

        private void OnLoaded(object theSender, RoutedEventArgs theE)
        {

        }

        /// <summary>
        /// Sets myIsCancling before closing, so any wait loop still running stops, then clears
        /// myIsCanceled so IsCanceled reads false.
        /// </summary>
        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            Close();
            myIsCanceled = false;
        }

        /// <summary>
        /// Every close, including one from the window frame, sets myIsCancling. Wait loops that
        /// check it stop on their next pass, because they pump events through Common.DoEvents.
        /// </summary>
        private void OnPreviewClosed(object sender, WindowPreviewClosedEventArgs e)
        {
            myIsCancling = true;
        }

        #region Compare IP Addresses

        /// <summary>
        /// Orders two address prefixes such as "10.0.1." by appending 0 and parsing each as an
        /// address. HostToNetworkOrder reverses the bytes of the 64-bit Address, so on a
        /// little-endian machine the first octet lands in the top byte before the two longs are
        /// compared. A string that does not form a valid address with the 0 added throws a
        /// FormatException.
        /// </summary>
        internal static int CompareAutoIP(string theString1, string theString2)
        {

            IPAddress ip1 = IPAddress.Parse(theString1 + "0");
            IPAddress ip2 = IPAddress.Parse(theString2 + "0");

            long l1 = IPAddress.HostToNetworkOrder(ip1.Address);
            long l2 = IPAddress.HostToNetworkOrder(ip2.Address);

            return l1.CompareTo(l2);
        }

        #endregion

        /// <summary>
        /// Returns a value from 0 to 1: the first four bytes of a new Guid are read big-endian as
        /// an unsigned number and divided by 0xffffffff. OnInitDisks uses it to hand out leftover
        /// cache prefixes.
        /// </summary>
        public static double NextDouble()
        {
            var seed = Guid.NewGuid();
            var bytes = seed.ToByteArray();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]) / (Double)(0xffffffff);
        }

        /// <summary>
        /// Speeds below 1000 Mbit are shown in whole Mbit, and faster ones in whole Gbit,
        /// truncated. For example, 100000000 gives "100 Mbit" and 2500000000 gives "2 Gbit".
        /// </summary>
        private static string LinkSpeedToString(ulong theLinkSpeed)
        {
            if (theLinkSpeed / 1000000 < 1000)
            {
                return (theLinkSpeed / 1000000).ToString() + " Mbit";
            }
            else
            {
                return (theLinkSpeed / 1000000000).ToString() + " Gbit";
            }
        }

        /// <summary>
        /// Prints the low six bytes of the value, most significant first: 0x001122334455 gives
        /// "00:11:22:33:44:55". On a little-endian machine GetBytes puts the low byte first, so the
        /// resize keeps the low six bytes and the reverse restores their order.
        /// </summary>
        private static string MacAddressToString(ulong theMacAddress)
        {
            var a = System.BitConverter.GetBytes(theMacAddress);
            Array.Resize<byte>(ref a, 6);

            if (System.BitConverter.IsLittleEndian)
                Array.Reverse(a);

            return System.BitConverter.ToString(a).Replace('-', ':');
        }
    }
}
