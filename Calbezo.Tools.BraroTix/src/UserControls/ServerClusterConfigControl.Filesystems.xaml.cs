/*
 * Drives the filesystem part of the cluster configuration control. The tree view's Tag holds a
 * ClusterNetworkConfig, and each tree item's Tag is either a GatewayDomain (a filesystem) or an
 * int public IP slot whose parent item holds the domain. Selecting an item fills either the common
 * panel or the per-IP panel, fills a grid with one PublicIpViewModel per server node, and shows
 * warnings from ValidateFilesystem. Removing a public IP builds one NetworkTask per node and
 * passes them to ShowConfigNodesDialog. Static helpers fill netmask combo boxes and label IP
 * ranges, grid handlers check and auto-fill addresses, and GetAllDomains pages through the
 * cluster's domains.
 */
using Telerik.Windows.Controls.GridView;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
		/// <summary>
		/// Interaction logic for ServerClusterConfigControl.xaml
		/// </summary>
		public partial class ServerClusterConfigControl : UserControl
		{
				/// <summary>
				/// Finds the domain and slot index from the selected tree item, refuses with a
				/// warning dialog when the slot is out of range or the filesystem would lose its
				/// last set of IPs, then edits every node's public IP metadata and queues one
				/// configure task per node. Selecting a domain item leaves the index at -1, so it
				/// always ends at the "cannot be removed" warning.
				/// </summary>
				private void OnRemovePublicIPs(object theSender, RoutedEventArgs theE)
				{
						try
						{
								Trace.WriteLine("[ServerClusterConfigControl::OnRemovePublicIPs]");

								TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain theDomain = null;
								int thePublicIPIndex = -1;
								Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig aNetworkConfig = myFilesystemsTreeView.Tag as Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig;
								RadTreeViewItem anItem = myFilesystemsTreeView.SelectedItem as RadTreeViewItem;
								// The type check is exact, so only a Tag whose runtime type is
								// GatewayDomain or a boxed int is recognised; anything else leaves
								// theDomain null and the method returns quietly.
								if(anItem.Tag.GetType() == typeof(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain))
								{
										theDomain = anItem.Tag as TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain;
								}
								else if(anItem.Tag.GetType() == typeof(int))
								{
										thePublicIPIndex = (int)anItem.Tag;
										// An int Tag is a slot number, and the domain it belongs
										// to is read from the parent tree item.
										RadTreeViewItem aParentItem = anItem.ParentItem;
										if(aParentItem != null && aParentItem.Tag != null)
										{
												theDomain = aParentItem.Tag as TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain;
										}
								}
								if(theDomain == null)
								{
										return;
								}
								// This index is the slot that gets moved into slot 0 when the
								// primary IP is removed, and the value also decides whether
								// removal is allowed at all.
								int lastnotNullIpConfig = aNetworkConfig.GetNextPrimaryPublicIPIndex(theDomain.DomainId);

								bool showWarning = false;
								string warningMessage = "";
								// Valid slots run from 0 to MaxPublicIPs - 1; a -1 from a domain
								// selection lands here too.
								if(thePublicIPIndex < 0 || thePublicIPIndex >= Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.MaxPublicIPs)
								{
										showWarning = true;
										warningMessage = "IPs cannot be removed. Refresh and try again.";
								}
								else if(lastnotNullIpConfig >= Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.MaxPublicIPs)
								{
										showWarning = true;
										warningMessage = "File system must have at least one set of IPs.";
								}
								if(showWarning)
								{
										WarningWindow aWarningWindow = new WarningWindow(myClusterNode.Name, "Remove public IPs", warningMessage);
										aWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
										aWarningWindow.Owner = Application.Current.MainWindow;
										aWarningWindow.ShowDialog();
										return;
								}
								// Nodes whose slot 0 is rewritten are collected here and passed to
								// ShowConfigNodesDialog with the tasks.
								List<Calbezo.Tools.BraroTix.Classes.ServerNode> primaryIpNodes = new List<Calbezo.Tools.BraroTix.Classes.ServerNode>();
								List<NetworkTask> aTasks = new List<NetworkTask>();
								foreach(Tuple<Calbezo.Tools.BraroTix.Classes.ServerNode, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetworkConfig> aTuple in aNetworkConfig.ServerNetworkConfigs)
								{
										Calbezo.Tools.BraroTix.Classes.ServerNode aNode = aTuple.Item1;
										TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetworkConfig aNodeConfig = aTuple.Item2;
										// A single non-responding node stops the loop; the warning
										// after the loop then returns, so none of the tasks built
										// so far are handed on.
										if(aNode.GatewayNode.Management.IsResponding == false)
										{
												showWarning = true;
												warningMessage = "All nodes must be available before the IPs can be removed.";
												break;
										}
										// The node's public IP entry for this domain is turned
										// into metadata, which is the form edited below and sent
										// in FilesystemConfigData.
										TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGatewayMetadata publicIP = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GatewayPublicIPToMetadata(
												Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetGatewayPublicIP(theDomain.DomainId, aNodeConfig));
										// Removing slot 0 moves another entry into it instead of
										// leaving it empty. Example: index 0 and
										// lastnotNullIpConfig 2 give IPs[0] = old IPs[2] and
										// IPs[2] = an empty item.
										if(thePublicIPIndex == 0)
										{
												publicIP.IPs[thePublicIPIndex] = publicIP.IPs[lastnotNullIpConfig];
												//Set ip at last notnull index to {} (remove the ip)
												publicIP.IPs[lastnotNullIpConfig] = new TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGatewayPublicIPItem();
												primaryIpNodes.Add(aNode);
										}
										else
										{
												//Set ip to {} (remove the ip)
												publicIP.IPs[thePublicIPIndex] = new TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomainGatewayPublicIPItem();
										}
										FilesystemConfigData aFilesystemConfigData = new FilesystemConfigData(theDomain.DomainId, false, aNode.GatewayNode, publicIP);
										// Tasks are only built here; each one carries
										// ConfigureFilesystem, the node and its edited metadata.
										NetworkTask aTask = new NetworkTask(NetworkConfigManager.ConfigureFilesystem, aNode, aFilesystemConfigData);
										aTask.ViewModel.SetDescription("Remove public IP on node " + aNode.NodeName);
										aTasks.Add(aTask);
								}
								if(showWarning)
								{
										WarningWindow aWarningWindow = new WarningWindow(myClusterNode.Name, "Remove public IPs", warningMessage);
										aWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
										aWarningWindow.Owner = Application.Current.MainWindow;
										aWarningWindow.ShowDialog();
										return;
								}
								string aTitle = theDomain.Name + ": remove public IPs";
								// The tasks run only through this dialog, titled with the domain
								// name.
								ShowConfigNodesDialog(aTitle, "Remove public IPs", myClusterNode, primaryIpNodes, aTasks, false);
						}
						catch(Exception theException)
						{
								// Any exception, including one from a missing selection, is
								// written to the trace and shown to the user through Common.Alert.
								Trace.WriteLine("[ServerClusterConfigControl::OnRemovePublicIPs] " + theException);
								Calbezo.Tools.BraroTix.Classes.Common.Alert(theException);
						}
				}

				/// <summary>
				/// Saves the gateway and DNS text in each box's Tag before clearing it, so
				/// ResetOriginalAdvancedNetworkValues can put it back. Calling it twice in a row
				/// stores the already empty text, and the earlier values are lost. It ends by
				/// running the netmask selection handler with null arguments.
				/// </summary>
				internal void ClearAdvancedNetworkValues()
				{
						Trace.WriteLine("[ClearAdvancedNetworkValues]");
						myFilesystemGatewayText.Tag = myFilesystemGatewayText.Text;
						myFilesystemGatewayText.Text = "";
						myFilesystemGatewayText.Background = Brushes.White;
						myFilesystemDnsText.Tag = myFilesystemDnsText.Text;
						myFilesystemDnsText.Text = "";
						myFilesystemDnsText.Background = Brushes.White;
						OnFilesystemNetmaskSelectionChanged(null, null);
				}

				/// <summary>
				/// Restores the text saved in each box's Tag, leaving a box unchanged when its Tag
				/// is null, and resets both backgrounds to white before re-running the netmask
				/// selection handler.
				/// </summary>
				internal void ResetOriginalAdvancedNetworkValues()
				{
						Trace.WriteLine("[ResetOriginalAdvancedNetworkValues]");
						if(myFilesystemGatewayText.Tag != null)
						{
								myFilesystemGatewayText.Text = myFilesystemGatewayText.Tag as string;
						}
						myFilesystemGatewayText.Background = Brushes.White;
						if(myFilesystemDnsText.Tag != null)
						{
								myFilesystemDnsText.Text = myFilesystemDnsText.Tag as string;
						}
						myFilesystemDnsText.Background = Brushes.White;
						OnFilesystemNetmaskSelectionChanged(null, null);
				}

				/// <summary>
				/// Rebuilds the whole filesystem group box for the newly selected tree item. The
				/// box is hidden first, so any early return leaves it hidden. A domain item shows
				/// the common panel (primary network, DNS), and a slot item shows the per-IP panel
				/// (network, netmask, filesystem mask, gateway). Both cases fill the per-node grid
				/// and re-run validation.
				/// </summary>
				private void OnFilesystemsTreeViewSelectionChanged(object theSender, SelectionChangedEventArgs theE)
				{
						try
						{
								if(theE.AddedItems.Count > 0)
								{
										// Clearing first stashes the previous values; the stored
										// originals are replaced below by the text loaded for the
										// new selection.
										ClearAdvancedNetworkValues();
										myFilesystemGroupBox.Visibility = Visibility.Collapsed;
										RadTreeViewItem anItem = theE.AddedItems[0] as RadTreeViewItem;
										if(anItem == null || anItem.Tag == null)
										{
												return;
										}
										TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain theDomain = null;
										int thePublicIPIndex = -1;
										if(anItem.Tag.GetType() == typeof(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain))
										{
												theDomain = anItem.Tag as TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain;
										}
										else if(anItem.Tag.GetType() == typeof(int))
										{
												thePublicIPIndex = (int)anItem.Tag;
												RadTreeViewItem aParentItem = anItem.ParentItem;
												if(aParentItem != null && aParentItem.Tag != null)
												{
														theDomain = aParentItem.Tag as TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain;
												}
										}
										Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig aNetworkConfig = myFilesystemsTreeView.Tag as Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig;
										if(theDomain == null || aNetworkConfig == null)
										{
												return;
										}
										List<PublicIpViewModel> aPublicIpViewModels = new List<PublicIpViewModel>();
										foreach(Tuple<Calbezo.Tools.BraroTix.Classes.ServerNode, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetworkConfig> aTuple in aNetworkConfig.ServerNetworkConfigs)
										{
												Calbezo.Tools.BraroTix.Classes.ServerNode aNode = aTuple.Item1;
												TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetworkConfig aNodeConfig = aTuple.Item2;
												TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIP publicIP = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetGatewayPublicIP(
														theDomain.DomainId, aNodeConfig);
												// Each row gets the slot index so it can show either
												// the node's hostname (index -1) or the IP in that
												// slot.
												aPublicIpViewModels.Add(new PublicIpViewModel(aNode.GatewayNode, aNodeConfig, publicIP, thePublicIPIndex));
										}
										// Status is always shown for this grid; the hostname and
										// Public IP columns switch on whether a slot is selected.
										SetFilesystemIPColumnsVisibility(thePublicIPIndex, true);
										myFilesystemIPGridView.ItemsSource = aPublicIpViewModels;
										// The cluster-level entry for this domain is the reference
										// for the combo boxes, the text fields and the per-node
										// comparison in ValidateFilesystem.
										TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIP fsClusterconfig = aNetworkConfig.GetFsClusterConfig(theDomain.DomainId);
										if(thePublicIPIndex < 0)
										{
												myFilesystemPrimaryNetworkComboBox.Items.Clear();
												int publicIpSelectionIndex = -1;
												// Only slots with a non-zero PublicIP get an item,
												// tagged with the slot number. A selection is made
												// only when slot 0 is filled; that item is then
												// first in the list, so combo index 0 matches it.
												// Example: slots 0 and 2 filled give two items with
												// index 0 selected; only slots 1 and 2 filled give
												// no selection.
												for(int i = 0; i < fsClusterconfig.IPs.Length; i++)
												{
														if(fsClusterconfig.IPs[i].PublicIP != 0)
														{
																if(i == 0)
																{
																		publicIpSelectionIndex = i;
																}
																var network = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.FindClusterNetwork(myClusterNode.GatewayClusterNode, fsClusterconfig.IPs[i].NetworkId, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Public);
																RadComboBoxItem item = new RadComboBoxItem();
																item.Content = GetFilesystemIPItemName(network.Name, fsClusterconfig.IPs[i].PublicIP, fsClusterconfig.IPs[i].FilesystemNetmask);
																item.Tag = i;
																myFilesystemPrimaryNetworkComboBox.Items.Add(item);
														}
												}
												if(publicIpSelectionIndex > -1)
												{
														//Select the first non-zero IP
														myFilesystemPrimaryNetworkComboBox.SelectedIndex = publicIpSelectionIndex;
												}
												else
												{
														myFilesystemPrimaryNetworkComboBox.SelectedItem = null;
												}
												// Zero means no DNS is set; any other value is cast
												// to uint and converted to an address for display.
												if(fsClusterconfig.Dns == 0)
												{
														myFilesystemDnsText.Text = "";
												}
												else
												{
														IPAddress aDns = Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)fsClusterconfig.Dns);
														myFilesystemDnsText.Text = aDns.ToString();
												}
												// Records the loaded DNS text as the value
												// ResetOriginalAdvancedNetworkValues restores.
												myFilesystemDnsText.Tag = myFilesystemDnsText.Text;

												myIpRangeBoundaries.Text = "";

												myFilesystemCommonApplyButton.Visibility = Visibility.Visible;
												myFilesystemIPApplyButton.Visibility = Visibility.Collapsed;
												myFilesystemCommonPanel.Visibility = Visibility.Visible;
												myFilesystemIPPanel.Visibility = Visibility.Collapsed;
										}
										else
										{
												Calbezo.Tools.BraroTix.Classes.GatewayClusterNode aGwClusterNode = myClusterNode.GatewayClusterNode;
												myFilesystemNetworkComboBox.Items.Clear();
												// The slot index comes straight from the tree item's
												// Tag and picks the cluster-level item to show.
												TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIPItem clusterIp = fsClusterconfig.IPs[thePublicIPIndex];
												// The Networks collection object is locked for the
												// whole enumeration while the combo box is filled.
												lock(aGwClusterNode.Networks)
												{
														int filesystemNetworkselectionIndex = -1;
														int siFs = 0;
														foreach(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetwork aGwNetwork in aGwClusterNode.Networks)
														{
																if(aGwNetwork.Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Public)
																{
																		RadComboBoxItem aNetworkItem = new RadComboBoxItem();
																		aNetworkItem.Content = aGwNetwork.Name;
																		aNetworkItem.Tag = aGwNetwork.NetworkId;
																		// A negative NetworkId never selects an item, so an
																		// unset network leaves the combo box without a
																		// selection.
																		if(clusterIp.NetworkId > -1 && clusterIp.NetworkId == aGwNetwork.NetworkId)
																		{
																				// siFs counts only Public networks, so it matches
																				// the position of the item in the combo box, not in
																				// Networks.
																				filesystemNetworkselectionIndex = siFs;
																		}
																		myFilesystemNetworkComboBox.Items.Add(aNetworkItem);
																		siFs++;
																}
														}
														if(filesystemNetworkselectionIndex > -1)
														{
																myFilesystemNetworkComboBox.SelectedIndex = filesystemNetworkselectionIndex;
														}
														else
														{
																myFilesystemNetworkComboBox.SelectedItem = null;
														}
												}
												// The advanced panel opens on its own when the
												// filesystem mask differs from the public mask, a
												// gateway is set, or the cluster has a DNS, so no
												// non-default value stays hidden.
												if(clusterIp.FilesystemNetmask != clusterIp.PublicNetmask || clusterIp.Gateway != 0 || fsClusterconfig.Dns != 0)
												{
														myAdvancedNetworkCheckbox.IsChecked = true;
														myAdvancedNetworkPanel.Visibility = Visibility.Visible;
												}
												else
												{
														myAdvancedNetworkCheckbox.IsChecked = false;
														myAdvancedNetworkPanel.Visibility = Visibility.Collapsed;
												}

												// As with DNS, a zero gateway shows as empty text;
												// the text is then stored in Tag as the original for
												// reset.
												if(clusterIp.Gateway == 0)
												{
														myFilesystemGatewayText.Text = "";
												}
												else
												{
														IPAddress aGateway = Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)clusterIp.Gateway);
														myFilesystemGatewayText.Text = aGateway.ToString();
														myFilesystemGatewayText.Background = Brushes.White;
												}
												myFilesystemGatewayText.Tag = myFilesystemGatewayText.Text;

												// An empty skip list offers every prefix from /8 to
												// /30.
												int[] nonNetmaskPrefixes = new int[0];
												// The public netmask is turned into a prefix length
												// so PopulateMaskComboBox can preselect it.
												int anIpNetmaskPrefix = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetPrefixFromMaskIP(Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)clusterIp.PublicNetmask));
												PopulateMaskComboBox(myFilesystemNetmaskComboBox, nonNetmaskPrefixes, anIpNetmaskPrefix);
												// The Tag keeps the item selected at load time,
												// which is the loaded configuration's netmask
												// choice.
												myFilesystemNetmaskComboBox.Tag = myFilesystemNetmaskComboBox.SelectedItem;
												int aFilesystemIpNetmaskPrefix = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetPrefixFromMaskIP(Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)clusterIp.FilesystemNetmask));
												// The filesystem mask combo box is refilled from the
												// netmask combo box's current choice, with the
												// stored filesystem mask's prefix preselected.
												RefillFsMaskFromNetmask(myFilesystemNetmaskComboBox, myFilesystemFsmaskComboBox, aFilesystemIpNetmaskPrefix);
												myFilesystemFsmaskComboBox.Tag = myFilesystemFsmaskComboBox.SelectedItem;

												myFilesystemIPApplyButton.Content = "Apply";
												myFilesystemIPApplyButton.Visibility = Visibility.Visible;
												myFilesystemCommonApplyButton.Visibility = Visibility.Collapsed;
												myFilesystemCommonPanel.Visibility = Visibility.Collapsed;
												myFilesystemIPPanel.Visibility = Visibility.Visible;
										}

										//Refresh IP validations
										ValidateFilesystem(fsClusterconfig, thePublicIPIndex, aPublicIpViewModels);

										myFilesystemGroupBox.Header = theDomain.Name;
										myFilesystemGroupBox.Visibility = Visibility.Visible;
										// Marks the routed SelectionChanged event handled so
										// handlers further along its route do not act on it again.
										theE.Handled = true;
								}
						}
						catch(Exception theException)
						{
								Trace.WriteLine("[ServerClusterConfigControl::OnFilesystemsTreeViewSelectionChanged] " + theException);
								Calbezo.Tools.BraroTix.Classes.Common.Alert(theException);
						}
				}

				/// <summary>
				/// Fills the combo with prefixes /24, /16 and /8 first, then /30 down to /9,
				/// leaving out the ones already added and any in thePrefixesToSkip. Example: no
				/// skips and selected prefix 20 gives 23 items in the order /24, /16, /8, /30 ...
				/// /25, /23 ... /17, /15 ... /9, with /20 selected.
				/// </summary>
				public static void PopulateMaskComboBox(RadComboBox theMaskComboBox, int[] thePrefixesToSkip, int theSelectedPrefix)
				{
						theMaskComboBox.Items.Clear();
						//First select for 24, 16 and 8
						AddMaskComboBoxItem(theMaskComboBox, thePrefixesToSkip, 24, theSelectedPrefix);
						AddMaskComboBoxItem(theMaskComboBox, thePrefixesToSkip, 16, theSelectedPrefix);
						AddMaskComboBoxItem(theMaskComboBox, thePrefixesToSkip, 8, theSelectedPrefix);
						// After 24, 16 and 8 put all the other alternatives
						for(int i = 30; i >= 8; i--)
						{
								if(i == 24 || i == 16 || i == 8)
								{
										//These was added above
										continue;
								}
								AddMaskComboBoxItem(theMaskComboBox, thePrefixesToSkip, i, theSelectedPrefix);
						}
						// When the wanted prefix was skipped or outside 8 to 30, the first item in
						// the list is selected.
						if(theMaskComboBox.SelectedItem == null)
						{
								//Select first
								theMaskComboBox.SelectedItem = theMaskComboBox.Items.GetItemAt(0);
						}
				}

				/// <summary>
				/// Adds one prefix item unless it is in the skip list, and selects it when it
				/// equals selectedPrefix; a skipped prefix can never become selected.
				/// </summary>
				public static void AddMaskComboBoxItem(RadComboBox theMaskComboBox, int[] thePrefixesToSkip, int thePrefix, int selectedPrefix)
				{
						RadComboBoxItem anItem = null;
						if(thePrefixesToSkip.Contains(thePrefix) == false)
						{
								anItem = CreateNetmaskComboBoxItem(thePrefix);
								theMaskComboBox.Items.Add(anItem);
								// Select the current prefix if available
								if(thePrefix == selectedPrefix)
								{
										theMaskComboBox.SelectedItem = anItem;
								}
						}
				}

				/// <summary>
				/// The item shows the dotted mask from GetMaskIPFromPrefix followed by "
				/// (/prefix)", and keeps the prefix as an int in Tag so callers can read it back
				/// without parsing the text.
				/// </summary>
				public static RadComboBoxItem CreateNetmaskComboBoxItem(int thePrefix)
				{
						IPAddress anItemIP = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetMaskIPFromPrefix(thePrefix);
						return new RadComboBoxItem()
						{
								Content = String.Format("{0} (/{1})", anItemIP, thePrefix),
								Tag = thePrefix
						};
				}

				/// <summary>
				/// Builds the label used in the primary network combo box: the network name, or
				/// "Unknown network" when the name is null or empty, plus ": " and the range text
				/// only when both the start IP and the filesystem mask are non-zero. The long
				/// values are cast to uint before being turned into addresses.
				/// </summary>
				public static string GetFilesystemIPItemName(string theNetworkName, long theStartIP, long theFilesystemNetmask)
				{
						string aFilesystemIPItemName = "";
						if(!String.IsNullOrEmpty(theNetworkName))
						{
								aFilesystemIPItemName = theNetworkName;
						}
						else
						{
								aFilesystemIPItemName = "Unknown network";
						}

						if(theStartIP != 0 && theFilesystemNetmask != 0)
						{
								IPAddress aStartIP = Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)theStartIP);
								IPAddress aFilesystemIPMask = Calbezo.Tools.BraroTix.Classes.Common.GetIPAddressFromServerName((uint)theFilesystemNetmask);
								string anIpRangeText = Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetIpRangeBoundaries(aStartIP, Calbezo.Tools.BraroTix.Classes.ClusterNetworkConfig.GetNetmaskLength(aFilesystemIPMask));
								aFilesystemIPItemName = aFilesystemIPItemName + ": " + anIpRangeText;
						}
						return aFilesystemIPItemName;
				}

				/// <summary>
				/// Shows either the Hostname or the Public IP column of the IP mapping gridview, and sets the visibility of the Status column.
				/// </summary>
				/// <param name="theFsIPIndex">
				/// The current selected public IP
				/// </param>
				/// <param name="theShowStatus">
				/// True if IP status should be shown
				/// </param>
				private void SetFilesystemIPColumnsVisibility(int theFsIPIndex, bool theShowStatus)
				{
						bool hasChangedHeaders = false;
						foreach(Telerik.Windows.Controls.GridViewColumn aColumn in myFilesystemIPGridView.Columns)
						{
								// Columns are found by exact header text, so a header renamed in
								// the markup is no longer switched here.
								if("Hostname".Equals(aColumn.Header))
								{
										if(theFsIPIndex < 0)
										{
												aColumn.IsVisible = true;
										}
										else
										{
												aColumn.IsVisible = false;
										}
								}
								else if("Public IP".Equals(aColumn.Header))
								{
										if(theFsIPIndex < 0)
										{
												aColumn.IsVisible = false;
										}
										else
										{
												aColumn.IsVisible = true;
										}
								}
								else if("Status".Equals(aColumn.Header))
								{
										if(aColumn.IsVisible != theShowStatus)
										{
												hasChangedHeaders = true;
												aColumn.IsVisible = theShowStatus;
										}
								}
						}
						// Only a change to the Status column triggers this. Invoking an empty
						// delegate synchronously at Render priority returns only after the
						// dispatcher has processed the queued work at that priority and above, so
						// the grid has redrawn its columns before the caller goes on.
						if(hasChangedHeaders)
						{
								Action emptyDelegate = delegate
								{
								};
								myFilesystemIPGridView.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, emptyDelegate);
						}
				}

				/// <summary>
				/// Sets each row's status and builds a numbered warning text. A non-responding node
				/// is only counted as unreachable. For a domain only DNS is compared; for a slot, a
				/// missing or empty node slot counts as missing, and otherwise the four fields and
				/// the interface link are checked. One node can add to both the mismatch and the
				/// interface-down counts.
				/// </summary>
				private void ValidateFilesystem(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIP theFsClusterconfig, int theFsIPIndex, List<PublicIpViewModel> theIPMappings)
				{
						myFilesystemWarningText.Visibility = Visibility.Collapsed;
						string result = "";
						// c is the zero-based count of warnings already written; each header after
						// the first starts on a new line and is numbered from 1.
						Func<int, string> getHeader = (c) =>
						{
								string ip = "";
								if(c > 0)
								{
										ip = "\n";
								}
								return ip += "Warning (" + (c + 1) + "): ";
						};
						int mismatchCount = 0;
						int unavailFilesystemIPCount = 0;
						int interfaceDownCount = 0;
						int unavailMGCount = 0;
						foreach(var entry in theIPMappings)
						{
								bool markInError = false;
								if(entry.GatewayNode.Management.IsResponding == false)
								{
										unavailMGCount++;
										markInError = true;
								}
								else
								{
										if(theFsIPIndex < 0)
										{
												if(entry.PublicIP.Dns != theFsClusterconfig.Dns)
												{
														mismatchCount++;
														markInError = true;
												}
										}
										else if(theFsIPIndex >= entry.PublicIP.IPs.Length)
										{
												unavailFilesystemIPCount++;
												markInError = true;
										}
										else
										{
												TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIPItem fsIPItem = theFsClusterconfig.IPs[theFsIPIndex];
												TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayPublicIPItem nodeIPItem = entry.PublicIP.IPs[theFsIPIndex];
												if(nodeIPItem.PublicIP == 0)
												{
														unavailFilesystemIPCount++;
														markInError = true;
												}
												else
												{
														if(nodeIPItem.NetworkId != fsIPItem.NetworkId || nodeIPItem.PublicNetmask != fsIPItem.PublicNetmask
																|| nodeIPItem.FilesystemNetmask != fsIPItem.FilesystemNetmask || nodeIPItem.Gateway != fsIPItem.Gateway)
														{
																mismatchCount++;
																markInError = true;
														}

														// Only the first network entry with the slot's
														// NetworkId is looked at. An interface index outside
														// the list, a link or carrier down, or no matching
														// entry at all leaves this false and counts the node
														// as interface down.
														bool hasLinkOnNetwork = false;
														foreach(TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetwork aGatewayNetwork in entry.Config.Networks)
														{
																if(aGatewayNetwork.NetworkId == fsIPItem.NetworkId)
																{
																		if(aGatewayNetwork.InterfaceIndex < 0 || aGatewayNetwork.InterfaceIndex >= entry.Config.Interfaces.Count)
																		{
																				break;
																		}
																		TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayNetworkInfo aInterface = entry.Config.Interfaces[(int)aGatewayNetwork.InterfaceIndex];
																		if(aInterface.IsLinkDown || aInterface.IsCarrierDown)
																		{
																				break;
																		}
																		hasLinkOnNetwork = true;
																		break;
																}
														}
														if(!hasLinkOnNetwork)
														{
																interfaceDownCount++;
																markInError = true;
														}
												}
										}
								}
								// The row's status is set on every pass, so earlier error marks
								// are cleared when a node now passes.
								entry.SetStatus(markInError);
						}

						// Example: two mismatched nodes and one interface down give "Warning (1):
						// ... (2) have an inconsistent configuration..." then a new line and
						// "Warning (2): ... (1) have an interface down...".
						int warningCount = 0;
						if(mismatchCount > 0)
						{
								result += getHeader(warningCount);
								result += String.Format("one or more nodes ({0}) have an inconsistent configuration.\nTry to apply the configuration again.", mismatchCount);
								warningCount++;
						}
						if(unavailFilesystemIPCount > 0)
						{
								result += getHeader(warningCount);
								result += String.Format("one or more nodes ({0}) are missing an IP.", unavailFilesystemIPCount);
								warningCount++;
						}
						if(interfaceDownCount > 0)
						{
								result += getHeader(warningCount);
								result += String.Format("one or more nodes ({0}) have an interface down for this network.", interfaceDownCount);
								warningCount++;
						}
						if(unavailMGCount > 0)
						{
								result += getHeader(warningCount);
								result += String.Format("unable to establish a connection to one or more nodes ({0}).", unavailMGCount);
								warningCount++;
						}
						// The text block stays collapsed from the start of this method when no
						// counter was raised.
						if(result.Length > 0)
						{
								myFilesystemWarningText.Visibility = Visibility.Visible;
								myFilesystemWarningText.Text = result;
						}
				}

				/// <summary>
				/// Checks only the IpAddressText column. Empty or whitespace input passes, and so
				/// does anything IPAddress.TryParse accepts, including IPv6 text, which the
				/// edit-ended handler then ignores.
				/// </summary>
				private void OnIpMappingValidate(object theSender, GridViewCellValidatingEventArgs theE)
				{
						if(theE.Cell.Column.UniqueName == "IpAddressText")
						{
								IPAddress anIPAddress;
								if(!string.IsNullOrWhiteSpace(theE.NewValue.ToString())
										&& !IPAddress.TryParse(theE.NewValue.ToString(), out anIPAddress))
								{
										theE.IsValid = false;
										theE.ErrorMessage = "Invalid IP";
								}
						}
				}

				private void OnPublicIpCellEditEnded(object theSender, GridViewCellEditEndedEventArgs theE)
				{
						if(theE.Cell.Column.UniqueName == "IpAddressText" && myFilesystemIPGridView.ItemsSource != null)
						{
								string aNewData = theE.NewData as string;
								IPAddress anIP;
								if(!IPAddress.TryParse(aNewData, out anIP) || anIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
								{
										return;
								}

								var aMappingsAfterEdit = myFilesystemIPGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
								PublicIpViewModel startWithIpMapping = aMappingsAfterEdit.First();
								uint anIPint = (uint)IPAddress.NetworkToHostOrder((int)IPAddress.Parse(aNewData).Address);

								// The constant is false, so both recalculation and filling of
								// empty rows always run.
								const bool ignoreRecalculateUntilAllHasIps = false;
								if(aNewData.Equals(startWithIpMapping.IpAddressText))
								{
										//First ip changed
										//Recalculate ranges
										if(!ignoreRecalculateUntilAllHasIps)
										{
												RecalculateIpBoundaries();
										}
										//Set ip on following ip mappings
										foreach(var aMapping in aMappingsAfterEdit)
										{
												if(aMapping.IpAddress == null && !ignoreRecalculateUntilAllHasIps)
												{
														//Set ip
														uint anIpNetworkOrder = (uint)IPAddress.HostToNetworkOrder((int)anIPint);
														aMapping.IpAddressText = new IPAddress(anIpNetworkOrder).ToString();
												}
												anIPint++;
										}
								}
						}
				}

				/// <summary>
				/// Collects every domain of the cluster by paging, returning an empty list when the
				/// cluster has no server nodes or no domain management object.
				/// </summary>
				private List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain> GetAllDomains(Calbezo.Tools.BraroTix.Classes.ClusterNode theClusterNode)
				{
						List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain> theResult = new List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain>();

						if(theClusterNode.ServerNodeList.Count == 0)
						{
								return theResult;
						}
						TALDERIX.TALDERIXApp.ManagementAPI.Gateway.DomainManagement aDomainMgmt = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
						if(aDomainMgmt == null)
						{
								return theResult;
						}

						// Paging starts at domain id 1. Each call starts at the max id the
						// previous call reported, and the loop stops once the reported max is not
						// above that start. Example: start 1 reporting 40 leads to a call from 40;
						// if that reports 40, the loop ends.
						uint aNextDomainId = 0;
						uint aMaxDomainId = 1;
						do
						{
								aNextDomainId = aMaxDomainId;
								List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain> aList = new List<TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayDomain>();
								// Only a call returning the error code with value zero adds its
								// domains; the loop still goes on or stops by the max id that call
								// reported.
								if(aDomainMgmt.GetDomains(aNextDomainId, aList, out aMaxDomainId) == (TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode)0)
								{
										theResult.AddRange(aList);
								}
						}
						while(aMaxDomainId > aNextDomainId);
						return theResult;
				}
		}
}
