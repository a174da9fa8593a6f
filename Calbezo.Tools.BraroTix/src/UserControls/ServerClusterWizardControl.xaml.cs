/*
 * Runs a step-by-step wizard that creates a file system (a domain) on a cluster, then its first
 * share, the group "users" and one user. The tabs go prerequisites, public IPs, protocols, share
 * name, user. A Next handler validates its tab, disables it and enables and selects the following
 * one, and OnWizardBack steps back from the share and user tabs. InvokeUpdate must run first: it
 * stores the cluster node and the two callback delegates that later handlers read. The protocol
 * flags and the public IP grid's item list are filled on early tabs and read at the end.
 * OnUserFinish pushes the resilience setting to the storage and gateway nodes, creates the domain,
 * assigns public IPs, adds the export, group and user, brings nodes online and then calls the hide
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.IO;
using System.ComponentModel;
using Telerik.Windows.Data;
using Telerik.Windows.Controls;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using ObjectStoreClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig;
using GatewayClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterWizardControl.xaml
    /// </summary>
    public partial class ServerClusterWizardControl : UserControl
    {
        /// <summary>
        /// Puts the control into its starting state: the prerequisite tab is selected and the later
        /// tabs are disabled. Both busy indicators and the create-network button are hidden until
        /// InvokeUpdate decides what to show. The metro node-count row is collapsed until a metro
        /// cluster is seen.
        /// </summary>
        public ServerClusterWizardControl()
        {
            InitializeComponent();
            
            // Loaded before anything else reads it, because InvokeUpdate and UpdateProtocols copy
            // myOkImage.Source into the indicator images to mark a met prerequisite or a selected
            // protocol.
            myOkImage = Classes.Resources.GetImage20x20(@"black/Publish.png");

            InitTabs();

            myPrereqBusyIndicator.Visibility = Visibility.Hidden;
            myUserBusyIndicator.Visibility = Visibility.Hidden;
            myPrereqCreateNetworkButton.Visibility = Visibility.Collapsed;

            myPrereqPrimaryNodesCountMetroStackPanel.Visibility = Visibility.Collapsed;
            
            // Pointing the DataContext at the control itself lets XAML bindings resolve against
            // this instance's own members.
            DataContext = this;
        }


        /// <summary>
        /// OnUserFinish calls this after the file system, share, group and user have all been
        /// created and the nodes brought online.
        /// </summary>
        internal delegate void HideFsWizard();
        /// <summary>
        /// OnPrereqCreateNetwork invokes this. Its button is only visible while no public network
        /// exists.
        /// </summary>
        internal delegate void ActivateNetworkConfig();
        /// <summary>
        /// Set by InvokeUpdate. OnProtocolsNext, OnShareNext and OnUpDownChanged test it for null,
        /// but most other handlers dereference it directly, so InvokeUpdate has to run before the
        /// user can press any Next button.
        /// </summary>
        private ClusterNode myClusterNode;
        private HideFsWizard myHideFsWizard;
        private ActivateNetworkConfig myActivateNetworkConfig;
        private Image myOkImage;

        /// <summary>
        /// Each protocol has two flags. The Available flag is copied from the license in
        /// ClearWizardValues and decides whether UpdateProtocols shows the protocol's panel. The
        /// Selected flag is toggled by the click handlers and cleared by ClearWizardValues and
        /// OnPublicIpNext. CreateFileSystem and CreateFileShare read the Selected flags to build
        /// the dialect and export type masks.
        /// </summary>
        private bool myNFSisAvailable;
        private bool myNFSisSelected;
        private bool mySMBisAvailable;
        private bool mySMBisSelected;
        private bool myOpenStackIsAvailable;
        private bool myOpenStackIsSelected;
        private bool myAmazonIsAvailable;
        private bool myAmazonIsSelected;
        private bool myiSCSIisAvailable;
        private bool myiSCSIisSelected;
        private bool myNNTPIsAvailable;
        private bool myNNTPIsSelected;
        private bool myNDMPIsAvailable;
        private bool myNDMPIsSelected;
        /// <summary>
        /// Declared volatile so that each pass of the loops in OnUserFinish and OnBringOnline
        /// re-reads the current value. Both methods set it back to false when they start, and
        /// Common.Sleep receives it by reference.
        /// </summary>
        private volatile bool myCancel = false;
        internal List<ObjectStoreClusterNode> myAvailableObjectStoreClusterList = new List<ObjectStoreClusterNode>();
        /// <summary>
        /// The smallest number of primary nodes for a multi-node cluster. InvokeUpdate tests the
        /// count against it. OnPrereqNext allows a resilience of 2 only when the count is strictly
        /// above it: 4 primaries give the range 1..2, while 3 lock the value at 1. OnUserFinish
        /// needs this many primaries and one fewer online.
        /// </summary>
        private const int myMinimumPrimaryNodeCount = 3;
        private const int myMinimumTotalNodeCountForMetro = 6;
        /// <summary>
        /// Recounted by ClearWizardValues. UpdateEncodings compares each encoding's first number
        /// with it and disables the encodings that need more primary nodes than exist.
        /// </summary>
        int myNumPrimaryNodes = 0;

        /// <summary>
        /// Stores the node and the delegates, then refreshes only the tab that is currently
        /// selected: the prerequisite checks or the protocol indicators. Other tabs are left as
        /// they are. Exceptions are traced and swallowed, so a failed refresh leaves the previous
        /// indicator state on screen.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode, HideFsWizard theHideFsWizardDelegate, ActivateNetworkConfig theActivateNetworkConfigDelegate)
        {
            try
            {
                myClusterNode = theClusterNode;
                myWizardHeader.Text = theClusterNode.Name;
                myHideFsWizard = theHideFsWizardDelegate;
                myActivateNetworkConfig = theActivateNetworkConfigDelegate;

                if (myPrereqTab.IsSelected)
                {
                    // CheckPrerequisites only increments the counters and only clears the disk
                    // flag or sets the other flags, so these starting values are the defaults it
                    // builds on.
                    int numPrimaryNodes = 0;
                    int numPrimaryNodesOnline = 0;
                    bool isAllPrimaryNodesOnline = false;
                    bool isAllDisksOnline = true;
                    bool isInitializing = false;
                    bool isAtleastOneNetwork = false;
                    // A gateway license can stand in for the object-store requirement in the final
                    // gate below.
                    bool isGateway = theClusterNode.License.IsGateway;
                    bool isSingleNode = false;
                    CheckPrerequisites(theClusterNode, ref numPrimaryNodes, ref numPrimaryNodesOnline, ref isAllPrimaryNodesOnline, ref isAllDisksOnline, ref isInitializing, ref isAtleastOneNetwork);

                    if(isAllPrimaryNodesOnline)
                        myPrereqImg1.Source = myOkImage.Source;
                    else
                        myPrereqImg1.Source = null;

                    // Picks one of three layouts. A single node hides both node-count rows. A
                    // metro cluster that has an object-store cluster shows the metro row. Anything
                    // else shows the standard row. Both rows test the total primary count, online
                    // or not, against 3.
                    if (theClusterNode.IsSingleNode)
                    {
                        myPrereqPrimaryNodesCountMetroStackPanel.Visibility = Visibility.Collapsed;
                        myPrereqPrimaryNodesCountStackPanel.Visibility = Visibility.Collapsed;
                        isSingleNode = true;
                    }
                    else if ((theClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count > 0) && (theClusterNode.IsMetro))
                    {
                        myPrereqPrimaryNodesCountMetroStackPanel.Visibility = Visibility.Visible;
                        myPrereqPrimaryNodesCountStackPanel.Visibility = Visibility.Collapsed;
                        myPrereqImg6.Source = numPrimaryNodes >= myMinimumPrimaryNodeCount ? myOkImage.Source : null;
                    }
                    else
                    {
                        myPrereqPrimaryNodesCountMetroStackPanel.Visibility = Visibility.Collapsed;
                        myPrereqPrimaryNodesCountStackPanel.Visibility = Visibility.Visible;
                        myPrereqImg5.Source = numPrimaryNodes >= myMinimumPrimaryNodeCount ? myOkImage.Source : null;
                    }

                    // The storage requirement is met once the gateway cluster has at least one
                    // object-store cluster attached.
                    bool isResolveStoragePrereqFulfilled = (theClusterNode.GatewayClusterNode != null && theClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count > 0);

                    myPrereqImg3.Source = isAllDisksOnline ? myOkImage.Source : null;

                    if (isAtleastOneNetwork)
                    {
                        myPrereqImg4.Source = myOkImage.Source;
                        myPrereqCreateNetworkButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        myPrereqImg4.Source = null;
                        myPrereqCreateNetworkButton.Visibility = Visibility.Visible;
                    }

                    // A single node needs 1 online primary and anything else needs 3. The total
                    // primary count feeds only the row indicators above, not this gate.
                    int requiredNumOfPrimaryNodes = isSingleNode ? 1 : myMinimumPrimaryNodeCount;

                    // Next is enabled only when every primary node is online, enough of them are
                    // online, storage is available or the license is a gateway license, no disk is
                    // off, and a public network exists. Example: 4 primaries with 3 online still
                    // fail, because the all-primaries-online flag is false.
                    if ((isAllPrimaryNodesOnline && (numPrimaryNodesOnline >= requiredNumOfPrimaryNodes) && (isResolveStoragePrereqFulfilled || isGateway)) && (isAllDisksOnline && (isAtleastOneNetwork)))
                    {
                        myPrereqNextButton.IsEnabled = true;
                        myPrereqHeader.Text = "All prerequisites are met. Please click next.";
                    }
                    else
                    {
                        myPrereqNextButton.IsEnabled = false;
                        myPrereqHeader.Text = "Please make sure that the following prerequisites are met.";
                    }

                    // The busy indicator shows while any disk slot is initializing or being
                    // checked, so the user can see that the unmet disk check is expected to
                    // resolve.
                    myPrereqBusyIndicator.Visibility = isInitializing ? Visibility.Visible : Visibility.Hidden;

                    // Cleared on every prerequisite refresh. Only the protocol branch below turns
                    // it back on.
                    myProtocolsNextButton.IsEnabled = false;
                }
                else if (myProtocolsTab.IsSelected)
                {
                    UpdateProtocols();
                    // At least one protocol must be chosen. The click handlers only refresh the
                    // indicators, so the button follows the selection when InvokeUpdate next runs.
                    myProtocolsNextButton.IsEnabled = myNFSisSelected || mySMBisSelected || myOpenStackIsSelected || myAmazonIsSelected || myiSCSIisSelected || myNNTPIsSelected || myNDMPIsSelected;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::InvokeUpdate] " + e);
            }

            // Forces a full garbage collection after each call, including calls whose update
            // threw.
            GC.Collect();
        }

        /// <summary>
        /// Leaves only the prerequisite tab enabled and selected. The later tabs can then only be
        /// reached through the Next handlers, which enable them one at a time.
        /// </summary>
        public void InitTabs()
        {
            myPrereqTab.IsSelected = true;
            myPrereqTab.IsEnabled = true;
            myPublicIpTab.IsSelected = false;
            myPublicIpTab.IsEnabled = false;
            myProtocolsTab.IsSelected = false;
            myProtocolsTab.IsEnabled = false;
            myShareTab.IsSelected = false;
            myShareTab.IsEnabled = false;
            myUserTab.IsSelected = false;
            myUserTab.IsEnabled = false;
        }

        /// <summary>
        /// Makes one pass over the cluster's server nodes and accumulates the results into the
        /// caller's variables. The counters are incremented rather than assigned, so callers must
        /// pass zeroed counters. The all-primaries flag is forced true here, while the disk,
        /// initializing and network flags only move in one direction from the caller's values.
        /// </summary>
        private void CheckPrerequisites(ClusterNode theClusterNode, ref int theNumPrimaryNodes, ref int theNumPrimaryNodesOnline, ref bool theIsAllPrimaryNodesOnline, ref bool theIsAllDisksOnline, ref bool theIsInitializing, ref bool theIsAtleastOneNetwork)
        {
            theIsAllPrimaryNodesOnline = true;
            foreach (ServerNode serverNode in theClusterNode.ServerNodeList.Values)
            {
                if (serverNode.IsPrimary)
                {
                    ++theNumPrimaryNodes;
                }

                // A node counts as online when every component its license covers exists and
                // reports Online. A component the license does not cover is ignored. Example: with
                // storage licensed and the gateway not licensed, only the object-store node's
                // state matters.
                bool isNodeOnline =
                    ((serverNode.GatewayNode != null && serverNode.GatewayNode.Management.NodeState == NodeState.Online) || !theClusterNode.License.ContainsGateway) &&
                    ((serverNode.ObjectStoreNode != null && serverNode.ObjectStoreNode.Management.NodeState == NodeState.Online) || !theClusterNode.License.ContainsStorage);

                // A non-primary node affects neither the online count nor the all-primaries flag,
                // even when it is offline.
                if (isNodeOnline)
                {
                    if (serverNode.IsPrimary)
                        ++theNumPrimaryNodesOnline;
                }
                else if (serverNode.IsPrimary)
                {
                    theIsAllPrimaryNodesOnline = false;
                }

                // Any storage disk that is not Online clears the disk flag. A slot that is
                // Initializing or Checking also raises the initializing flag, which drives the
                // busy indicator.
                if (theClusterNode.License.ContainsStorage)
                {
                    lock (serverNode.ObjectStoreNode.DiskNodeList)
                    {
                        foreach (DiskNode diskNode in serverNode.ObjectStoreNode.DiskNodeList)
                        {
                            if (diskNode.DiskState != DiskState.Online)
                            {
                                theIsAllDisksOnline = false;
                                if (diskNode.SlotState == DiskSlotState.Initializing || diskNode.SlotState == DiskSlotState.Checking)
                                {
                                    theIsInitializing = true;
                                }

                            }
                        }
                    }
                }

                // Under a COS license the disk flag is set back to true here for each node, after
                // that node's storage disks and before its cache disks. The value after the loop
                // therefore comes from the cache-disk check of the last node visited.
                if (theClusterNode.License.IsCOS)
                {
                    theIsAllDisksOnline = true;
                }

                // The gateway cache disks follow the same rules as the storage disks: any disk
                // that is not online clears the flag, and an initializing or checking slot sets
                // the busy state.
                if (theClusterNode.License.ContainsGateway)
                {
                    lock (serverNode.GatewayNode.CacheNodeList)
                    {
                        foreach (DiskNode diskNode in serverNode.GatewayNode.CacheNodeList)
                        {
                            if (diskNode.DiskState != DiskState.Online)
                            {
                                theIsAllDisksOnline = false;
                                if (diskNode.SlotState == DiskSlotState.Initializing || diskNode.SlotState == DiskSlotState.Checking)
                                {
                                    theIsInitializing = true;
                                }
                            }
                        }
                    }
                }
            }

            // Only public networks satisfy this check. Private networks are not counted.
            if (theClusterNode.GatewayClusterNode != null)
            {
                // Locks the same Networks collection that UpdateNetworks locks, so the scan does
                // not interleave with code that holds that lock. The first public network found
                // ends the scan.
                lock (theClusterNode.GatewayClusterNode.Networks)
                {
                    for (int i = 0; i < theClusterNode.GatewayClusterNode.Networks.Count; ++i)
                    {
                        if (theClusterNode.GatewayClusterNode.Networks[i].Type == GatewayClusterNetworkType.Public)
                        {
                            theIsAtleastOneNetwork = true;
                            break;
                        }
                    }
                }
            }
        }

        #region wizard general

        /// <summary>
        /// Resets the wizard for a fresh pass and is called from OnPrereqNext. The order matters.
        /// License availability is copied before UpdateProtocols runs at the end. The mask combo
        /// boxes are filled before ClearAdvancedNetworkValues, which reads them through
        /// OnNetmaskSelectionChanged. The primary count is stored before UpdateEncodings reads
        /// myNumPrimaryNodes. Exceptions are traced, which can leave the reset half done.
        /// </summary>
        internal void ClearWizardValues(ClusterNode theClusterNode)
        {
            try
            {
                myNFSisSelected = false;
                mySMBisSelected = false;
                myOpenStackIsSelected = false;
                myAmazonIsSelected = false;
                myiSCSIisSelected = false;
                myNNTPIsSelected = false;
                myNDMPIsSelected = false;
                myShareName.Text = "";
                myDomainName.Text = "";
                myUsername.Text = "";
                myPassword1.Password = "";
                myPassword2.Password = "";

                mySMBisAvailable = theClusterNode.License.IsSMB;
                myNFSisAvailable = theClusterNode.License.IsNFS;
                myiSCSIisAvailable = theClusterNode.License.IsISCSI;
                myAmazonIsAvailable = theClusterNode.License.IsAmazonS3;
                myOpenStackIsAvailable = theClusterNode.License.IsOpenStack;
                myNNTPIsAvailable = theClusterNode.License.IsNNTP;
                myNDMPIsAvailable = theClusterNode.License.IsNDMP;

                // Rebuilds the network list from the cluster stored by InvokeUpdate, not from the
                // node passed to this method.
                UpdateNetworks();

                int[] publicMaskValues = {}; // only use default subnet masks from the lower portion of the list
                ServerClusterConfigControl.PopulateMaskComboBox(myFilesystemSubnetComboBox, publicMaskValues, 24); // only defults
                ServerClusterConfigControl.PopulateMaskComboBox(myNetmaskComboBox, publicMaskValues, 24); // only defult

                ClearAdvancedNetworkValues();
                myComputerNamePanel.Visibility = Visibility.Visible;
                myBaseHostNameTextBox.Text = "";
                myWizardPublicIpGridView.ItemsSource = null;
                // Guarded against a missing control. COS starts at 0 and anything else at 1.
                // OnPrereqNext sets the final range and value afterwards.
                if (myResilience != null)
                {
                    myResilience.Value = theClusterNode.License.IsCOS ? 0 : 1;
                }

                myNumPrimaryNodes = 0;
                foreach (ServerNode serverNode in theClusterNode.ServerNodeList.Values)
                {
                    if (serverNode.IsPrimary)
                    {
                        ++myNumPrimaryNodes;
                    }
                }

                // More than 3 primaries give a limit of 2, otherwise 1. Example: 3 primaries give
                // 1 and 5 give 2. UpdateEncodings uses the limit to enable items and to choose the
                // default encoding.
                int resilianceLimit = myNumPrimaryNodes > 3 ? 2 : 1;
                UpdateEncodings(theClusterNode, resilianceLimit);
                UpdateProtocols();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Empties gateway and DNS and resets the pink error background that OnPublicIpNext sets on
        /// a bad entry. It unchecks the advanced checkbox and then rebuilds the file-system mask
        /// list by calling the netmask handler directly with null arguments, which that handler
        /// ignores.
        /// </summary>
        internal void ClearAdvancedNetworkValues()
        {
            myGatewayText.Text = "";
            myGatewayText.Background = System.Windows.Media.Brushes.White;
            myDnsText.Text = "";
            myDnsText.Background = System.Windows.Media.Brushes.White;
            myAdvancedNetworkCheckbox.IsChecked = false;
            OnNetmaskSelectionChanged(null, null);
        }

        /// <summary>
        /// Returns without touching the combo box when no cluster or gateway cluster is set.
        /// Otherwise it rebuilds the list with the network name as the text and the NetworkId in
        /// Tag. OnPublicIpNext and AddPublicIPs cast Tag back to int.
        /// </summary>
        private void UpdateNetworks()
        {
            if (myClusterNode == null || myClusterNode.GatewayClusterNode == null)
                return;

            GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;

            myNetworkComboBox.Items.Clear();
            lock (gatewayClusterNode.Networks)
            {
                foreach(GatewayClusterNetwork gatewayClusterNetwork in gatewayClusterNode.Networks)
                {
                    // only public networks can be selected, the private networks are left out
                    if(gatewayClusterNetwork.Type == GatewayClusterNetworkType.Public)
                    {
                        RadComboBoxItem item = new RadComboBoxItem();
                        item.Content = gatewayClusterNetwork.Name;
                        item.Tag = gatewayClusterNetwork.NetworkId;
                        myNetworkComboBox.Items.Add(item);
                    }
                }
            }
            // select the first network by default
            if (myNetworkComboBox.Items.Count > 0)
            {
                // With no public network the list stays empty and nothing is selected, so
                // OnPublicIpNext later shows "Network cannot be empty".
                myNetworkComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// For each protocol the license allows, a Height of double.NaN lets WPF size the panel
        /// automatically, and the check image reflects the Selected flag. A protocol the license
        /// does not allow gets Height 0, which hides its panel without changing its Visibility.
        /// </summary>
        private void UpdateProtocols()
        {
            if (myNFSisAvailable)
            {
                myNFSStackPanel.Height = double.NaN;
                myNFSImg.Source = myNFSisSelected ? myOkImage.Source : null;
            }
            else
            {
                myNFSStackPanel.Height = 0;
            }

            if (mySMBisAvailable)
            {
                mySMBStackPanel.Height = double.NaN;
                mySMBImg.Source = mySMBisSelected ? myOkImage.Source : null;
            }
            else
            {
                mySMBStackPanel.Height = 0;
            }

            if (myOpenStackIsAvailable)
            {
                myOpenStackStackPanel.Height = double.NaN;
                myOpenStackImg.Source = myOpenStackIsSelected ? myOkImage.Source : null;
            }
            else
            {
                myOpenStackStackPanel.Height = 0;
            }

            if (myAmazonIsAvailable)
            {
                myAmazonStackPanel.Height = double.NaN;
                myAmazonImg.Source = myAmazonIsSelected ? myOkImage.Source : null;
            }
            else
            {
                myAmazonStackPanel.Height = 0;
            }


            if (myNNTPIsAvailable)
            {
                myNNTPStackPanel.Height = double.NaN;
                myNNTPImg.Source = myNNTPIsSelected ? myOkImage.Source : null;
            }
            else
            {
                myNNTPStackPanel.Height = 0;
            }

            if (myNDMPIsAvailable)
            {
                myNDMPStackPanel.Height = double.NaN;
                myNDMPImg.Source = myNDMPIsSelected ? myOkImage.Source : null;
            }
            else
            {
                myNDMPStackPanel.Height = 0;
            }
        }

        /// <summary>
        /// Rebuilds the encoding combo box from the ObjectEncoding enum, using three parallel
        /// arrays that share one index: descriptions, a first number compared with the primary
        /// count, and a resilience number. A COS license or a missing object-store cluster returns
        /// early and keeps the old items. Metro clusters list only descriptions that start with
        /// "Metro", and other clusters list the rest. A single node lists resilience-0 encodings
        /// and a multi-node cluster lists the higher ones. An item is enabled when its first number
        /// is at most myNumPrimaryNodes and its resilience is at least the limit.
        /// </summary>
        private void UpdateEncodings(ClusterNode theClusterNode, int theResilianceLimit)
        {
            if (theClusterNode.License.IsCOS || theClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count == 0)
                return;

            // Settings come from the first object-store cluster only.
            ObjectStoreClusterNode objectStoreClusterNode = theClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList[0];

            string[] description = Common.GetEnumDescriptions(typeof(ObjectEncoding));
            int[] vals = Common.GetEnumValues(typeof(ObjectEncoding), 0);
            int[] resilience = Common.GetEnumValues(typeof(ObjectEncoding), 1);
            Array values = Enum.GetValues(typeof(ObjectEncoding));

            myObjectCoding.Items.Clear();
            for (int i = 0; i < (description.Length - 1); ++i) // -1 to exlude Unknown
            {
                if ((objectStoreClusterNode.PublishedConfig.IsMetro == true) && (description[i].StartsWith("Metro")))
                {
                    if (objectStoreClusterNode.PublishedConfig.IsSingleNode == true)
                    {
                        if (resilience[i] == 0)
                        {
                            RadComboBoxItem tmp = new RadComboBoxItem();
                            tmp.Content = description[i];
                            // For a single node the limit decides enabling. With the limit 1 from
                            // ClearWizardValues these resilience-0 items are disabled.
                            // OnPrereqNext then sets the resilience to 0 and calls
                            // OnUpDownChanged, which rebuilds the list with limit 0 and enables
                            // them.
                            tmp.IsEnabled = (vals[i] <= myNumPrimaryNodes) && (resilience[i] >= theResilianceLimit);
                            tmp.IsSelected = (ObjectEncoding)values.GetValue(i) == ObjectEncoding.Metro_1;
                            myObjectCoding.Items.Add(tmp);
                        }
                    }
                    else
                    {
                        if (resilience[i] > 0)
                        {
                            RadComboBoxItem tmp = new RadComboBoxItem();
                            tmp.Content = description[i];
                            tmp.IsEnabled = (vals[i] <= myNumPrimaryNodes) && (resilience[i] >= theResilianceLimit);
                            // The default pick follows the limit: Metro_3 at 1,
                            // Metro_2_4 otherwise.
                            tmp.IsSelected = (ObjectEncoding)values.GetValue(i) == (theResilianceLimit == 1 ? ObjectEncoding.Metro_3 : ObjectEncoding.Metro_2_4);
                            myObjectCoding.Items.Add(tmp);
                        }
                    }
                }
                else if ((objectStoreClusterNode.PublishedConfig.IsMetro == false) && (description[i].StartsWith("Metro") == false))
                {
                    if (objectStoreClusterNode.PublishedConfig.IsSingleNode == true)
                    {
                        if (resilience[i] == 0)
                        {
                            RadComboBoxItem tmp = new RadComboBoxItem();
                            tmp.Content = description[i];
                            // Same rule as the metro single-node case: resilience-0 items are
                            // enabled only once the limit passed in is 0.
                            tmp.IsEnabled = (vals[i] <= myNumPrimaryNodes) && (resilience[i] >= theResilianceLimit);
                            tmp.IsSelected = (ObjectEncoding)values.GetValue(i) == ObjectEncoding.Copies_1;
                            myObjectCoding.Items.Add(tmp);
                        }
                    }
                    else
                    {
                        if (resilience[i] > 0)
                        {
                            RadComboBoxItem tmp = new RadComboBoxItem();
                            tmp.Content = description[i];
                            // Example: 4 primaries and limit 2. An encoding needing 5 nodes is
                            // listed but disabled, and so is one with resilience 1.
                            tmp.IsEnabled = (vals[i] <= myNumPrimaryNodes) && (resilience[i] >= theResilianceLimit);
                            // The default pick follows the limit: Copies_3 at 1,
                            // Copies_5 otherwise.
                            tmp.IsSelected = (ObjectEncoding)values.GetValue(i) == (theResilianceLimit == 1 ? ObjectEncoding.Copies_3 : ObjectEncoding.Copies_5);
                            myObjectCoding.Items.Add(tmp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns to the prerequisite step and disables the public IP and protocol tabs. The share
        /// and user tabs keep whatever enabled state they had.
        /// </summary>
        internal void ClearWizardSteps()
        {
            myPrereqTab.IsEnabled = true;
            myPrereqTab.IsSelected = true;
            myPublicIpTab.IsEnabled = false;
            myProtocolsTab.IsEnabled = false;
        }

        #endregion

        #region wizard prereq



        /// <summary>
        /// Opens the network configuration through the delegate stored by InvokeUpdate. The button
        /// is shown only when no public network exists.
        /// </summary>
        private void OnPrereqCreateNetwork(object theSender, RoutedEventArgs theE)
        {
            myActivateNetworkConfig();
        }

        /// <summary>
        /// Resets the wizard values and then decides the layout of the later tabs. The deciding
        /// question is whether any domain exists yet, meaning this would be the cluster's first
        /// file system. For a first file system the computer-name panel is hidden and the
        /// resilience range is set from the license and the primary count. When domains already
        /// exist, the resilience selector is hidden and its value is taken from the cluster's
        /// current configuration. It then fills the public IP grid and moves to the IP tab.
        /// </summary>
        private void OnPrereqNext(object theSender, RoutedEventArgs theE)
        {
            System.Diagnostics.Trace.WriteLine("[ServerClusterWizardControl::OnPrereqNext]");

            ClearWizardValues(myClusterNode);

            List<GatewayDomain> allDomains = GetAllDomains();
            bool isFirstDomain = allDomains.Count == 0;

            int numPrimaryNodes = 0;
            foreach (ServerNode serverNode in myClusterNode.ServerNodeList.Values)
            {
                if (serverNode.IsPrimary)
                {
                    ++numPrimaryNodes;
                }
            }

            if (isFirstDomain)
            {
                myComputerNamePanel.Visibility = Visibility.Collapsed;

                // Single-node and COS licenses fix resilience at 0 and show the third share
                // header. COS also hides the file encoding choice, because UpdateEncodings leaves
                // that list unchanged for COS.
                if (myClusterNode.License.IsSingleNode || myClusterNode.License.IsCOS)
                {
                    myResilianceStackPanel.Visibility = Visibility.Collapsed;

                    myShareHeader1.Visibility = Visibility.Hidden;
                    myShareHeader2.Visibility = Visibility.Collapsed;
                    myShareHeader3.Visibility = Visibility.Visible;

                    myResilience.Value = 0;
                    myResilience.Minimum = 0;
                    myResilience.Maximum = 0;
                    
                    if (myClusterNode.License.IsCOS)
                    {
                        myFileEncodingStackPanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        myFileEncodingStackPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    myResilianceStackPanel.Visibility = Visibility.Visible;
                    myShareHeader1.Visibility = Visibility.Visible;
                    myShareHeader2.Visibility = Visibility.Collapsed;
                    myShareHeader3.Visibility = Visibility.Collapsed;
					myFileEncodingStackPanel.Visibility = Visibility.Visible;

                    // Example: 4 primaries allow 1..2 and default to 2. Three primaries lock the
                    // value at 1.
                    if (numPrimaryNodes > myMinimumPrimaryNodeCount)
                    {
                        myResilience.Minimum = 1;
                        myResilience.Maximum = 2;
                        myResilience.Value = 2;
                    }
                    else
                    {
                        myResilience.Minimum = 1;
                        myResilience.Maximum = 1;
                        myResilience.Value = 1;
                    }
                }
            }
            else
            {
                myResilianceStackPanel.Visibility = Visibility.Collapsed;
                myShareHeader1.Visibility = Visibility.Collapsed;
                myShareHeader2.Visibility = Visibility.Visible;
                myShareHeader3.Visibility = Visibility.Collapsed;

                // Reads the first object-store cluster without checking the list, so the cluster
                // must have one whenever a domain exists.
                ObjectStoreClusterNode osClusterNode = myClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList[0];
                if (myClusterNode.License.IsSingleNode || myClusterNode.License.IsCOS)
                {
                    myResilience.Value = 0;
                    myResilience.Minimum = 0;
                    myResilience.Maximum = 0;
                    myFileEncodingStackPanel.Visibility = myClusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible;
                }
                else
                {
                    myFileEncodingStackPanel.Visibility = Visibility.Visible;

                    myResilience.Minimum = 1;
                    myResilience.Maximum = 2;
                    // A later domain inherits the resilience limit already configured on the
                    // object-store cluster instead of offering a choice.
                    myResilience.Value = osClusterNode.CurrentConfig.ClusterResilienceLimit;
                }
            }

            // Called directly so that the second-node element and the encoding list match the
            // resilience value set above. The handler ignores its arguments.
            OnUpDownChanged(null, null);
            // Built after ClearWizardValues cleared the grid. Whether any domain exists is passed
            // on to each row's view model.
            List<PublicIpViewModel> wizardIPs = GetPublicIP(isFirstDomain);
            myWizardPublicIpGridView.ItemsSource = wizardIPs;

            // Puts the first row's third column into edit mode so typing starts in that cell.
            // OnPublicIpCellEditEnded treats the first row as the head of the range.
            myWizardPublicIpGridView.Items.MoveCurrentToFirst();
            myWizardPublicIpGridView.CurrentColumn = myWizardPublicIpGridView.Columns[2];
            myWizardPublicIpGridView.BeginEdit();

            // Locks the prerequisite tab so the user can only go forward from here.
            myPrereqTab.IsEnabled = false;
            myPublicIpTab.IsEnabled = true;
            myPublicIpTab.IsSelected = true;
        }

        #endregion

        #region wizard publicip

        /// <summary>
        /// Builds one grid row for each server node from that node's gateway network configuration.
        /// A failed configuration read is traced, and the row is still added with a freshly
        /// constructed config object.
        /// </summary>
        private List<PublicIpViewModel> GetPublicIP(bool theFirstDomain)
        {
            List<PublicIpViewModel> list = new List<PublicIpViewModel>();

            foreach(ServerNode sn in myClusterNode.ServerNodeList.Values)
            {
                GatewayNetworkConfig config = new GatewayNetworkConfig();
                ManagementError err = myClusterNode.GatewayClusterNode.Cluster.GetServerNetworkConfig(sn.ServerName, config);
                if(err.Code != ManagementErrorCode.None)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        "Error getting gateway network server config for node: {0} error: {1}",
                        sn.Name,
                        err.Code));
                }

                System.Diagnostics.Trace.WriteLine(string.Format("Adding gateway node to ip mapping grid: {0}",
                    sn.Name));
                list.Add(new PublicIpViewModel(sn.GatewayNode, config, theFirstDomain));
            }
            return list;
        }

        /// <summary>
        /// Names the hosts from one base in grid order with a 1-based suffix: the base "node" gives
        /// node1, node2, node3. An empty base changes nothing.
        /// </summary>
        private void OnWizardApplyHostName(object theSender, RoutedEventArgs theE)
        {
            string hostname = myBaseHostNameTextBox.Text;
            if(string.IsNullOrEmpty(hostname))
            {
                return;
            }
            int index = 1;
            IEnumerable<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
            foreach (PublicIpViewModel ip in wizardIPs)
            {
                ip.Host = hostname + index;
                index++;
            }
        }

        /// <summary>
        /// Checks only the IP column. A blank value passes, so rows can stay empty for
        /// OnPublicIpCellEditEnded to fill. A non-blank value must parse with IPAddress.TryParse,
        /// which also accepts short forms such as "10.1" and IPv6 text.
        /// </summary>
        private void OnPublicIpValidating(object theSender, GridViewCellValidatingEventArgs theE)
        {
            if (theE.Cell.Column.UniqueName == "IpAddressText")
            {
                if (!string.IsNullOrWhiteSpace(theE.NewValue.ToString()))
                {
                    IPAddress addr;
                    if (!IPAddress.TryParse(theE.NewValue.ToString(), out addr))
                    {
                        theE.IsValid = false;
                        theE.ErrorMessage = "Invalid IP";
                    }
                }
            }
        }

        /// <summary>
        /// When the edited text equals the first row's IP, fills every row that has no address with
        /// consecutive addresses counted from the head. The counter advances for every row, filled
        /// or not, so the row at position n receives head+n.
        /// </summary>
        private void OnPublicIpCellEditEnded(object theSender, GridViewCellEditEndedEventArgs theE)
        {
            if (theE.Cell.Column.UniqueName == "IpAddressText")
            {
                if (myWizardPublicIpGridView.ItemsSource == null)
                    return;

                string ipAddressText = theE.NewData as string;
                IPAddress ip;
                if (!IPAddress.TryParse(ipAddressText, out ip))
                    return;

                IEnumerable<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as IEnumerable<PublicIpViewModel>;

                PublicIpViewModel headIp = wizardIPs.First();
                uint ipAddressHead = (uint)IPAddress.NetworkToHostOrder((int)(IPAddress.Parse(ipAddressText).Address));
                bool autoIncrementEnabled = false;
                if (ipAddressText.Equals(headIp.IpAddressText))
                {
                    if (!autoIncrementEnabled)
                    {
                        RecalculateIpBoundaries();
                    }
                    foreach (PublicIpViewModel model in wizardIPs)
                    {
                        if (model.IpAddress == null)
                        {
                            uint val = (uint)IPAddress.HostToNetworkOrder((int)(ipAddressHead));
                            model.IpAddressText = new IPAddress(val).ToString();
                        }
                        ipAddressHead++;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the usable address range for the head IP and the selected file-system prefix
        /// length stored in Tag. It returns quietly, leaving the old text, when no mask, grid or
        /// head address is available. A parse error or an empty grid lands in the catch, which
        /// hides the label.
        /// </summary>
        private void RecalculateIpBoundaries()
        {
            try
            {
                RadComboBoxItem selectedFilesystemMask = myFilesystemSubnetComboBox.SelectedItem as RadComboBoxItem;
                if (selectedFilesystemMask == null)
                    return;

                IEnumerable<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
                if (wizardIPs == null)
                    return;

                PublicIpViewModel headIp = wizardIPs.First();
                if (headIp == null)
                    return;

                if (headIp.IpAddressText == null)
                    return;

                IPAddress ip = IPAddress.Parse(headIp.IpAddressText);

                myIpRangeBoundaries.Visibility = Visibility.Visible;
                myIpRangeBoundaries.Text = "(usable range: " + ClusterNetworkConfig.GetIpRangeBoundaries(ip, (int)selectedFilesystemMask.Tag) + ")"; 
            }
            catch(Exception e)
            {
                Trace.Write("[ServerClusterWizardControl::RecalculateIpBoundaries] " + e);
                myIpRangeBoundaries.Visibility = Visibility.Collapsed;
                myIpRangeBoundaries.Text = "";
            }
        }

        /// <summary>
        /// Validates the IP tab in a fixed order: network, network mask, file-system mask, mask
        /// relation, gateway and DNS, row fields, then the addresses themselves. The first failure
        /// shows a warning and keeps the user on this tab. When everything passes, it clears the
        /// protocol choices and moves to the protocol tab.
        /// </summary>
        private void OnPublicIpNext(object theSender, RoutedEventArgs theE)
        {
            RadComboBoxItem selectedNetwork = myNetworkComboBox.SelectedItem as RadComboBoxItem;
            // Catches both an empty network list and a selection that no longer points into the
            // list.
            if ((myNetworkComboBox.SelectedIndex >= myNetworkComboBox.Items.Count) || selectedNetwork == null)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", "Network cannot be empty.");
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }

            int networkId = (int)selectedNetwork.Tag;


            RadComboBoxItem selectedPublicMask = myNetmaskComboBox.SelectedItem as RadComboBoxItem;
            IPAddress publicMask = null;
            if (selectedPublicMask != null)
                publicMask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)selectedPublicMask.Tag);
            if (publicMask == null)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", "Network mask cannot be empty.");
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }


            RadComboBoxItem selectedFilesystemMask = myFilesystemSubnetComboBox.SelectedItem as RadComboBoxItem;
            IPAddress filesystemMask = null;
            if (selectedFilesystemMask != null)
                filesystemMask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)selectedFilesystemMask.Tag);
            if (filesystemMask == null)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", "File system mask cannot be empty.");
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }

            // Tags hold prefix lengths, so the file-system subnet must be the same size as the
            // network or smaller. Example: network /24 with file system /26 passes, while file
            // system /22 is rejected.
            if ((int)selectedFilesystemMask.Tag < (int)selectedPublicMask.Tag)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", "File system mask must be bigger or equal to the network mask.");
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }

            // Empty gateway or DNS fields stay IPAddress.Any. AddPublicIPs parses the same text
            // boxes again at finish, so these values are used here only for validation.
            IPAddress gateway = IPAddress.Any;
            IPAddress dns = IPAddress.Any;

            myGatewayText.Background = System.Windows.Media.Brushes.White;
            myDnsText.Background = System.Windows.Media.Brushes.White;
            bool error = false;
            string message = "";

            if (!string.IsNullOrEmpty(myGatewayText.Text))
            {
                if (!IPAddress.TryParse(myGatewayText.Text, out gateway))
                {
                    error = true;
                    myGatewayText.Background = System.Windows.Media.Brushes.LightPink;
                    // Errors are appended with "\r" so that a bad gateway and a bad DNS are
                    // reported together in one warning.
                    message += "Gateway must be empty or a valid IP.\r";
                }
            }
            if (!string.IsNullOrEmpty(myDnsText.Text))
            {
                if (!IPAddress.TryParse(myDnsText.Text, out dns))
                {
                    error = true;
                    myDnsText.Background = System.Windows.Media.Brushes.LightPink;
                    message += "DNS must be empty or a valid IP.\r";
                }              
            }

            if (error)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", message);
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }

            // Cast to List because GetPublicIP supplies a List as the grid's item source.
            List<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as List<PublicIpViewModel>;

            bool hasAutoConfig = false;
            bool showError = false;

            // make sure all fields are filled in
            if (!NetworkValidator.ValidatePublicIPFields(wizardIPs, true, true, filesystemMask, out message))
            {
                showError = true;
            }
            // make sure the public IPs are valid, pass none to not protect any ips
            else if (!NetworkValidator.ValidatePublicIP(Guid.Empty, wizardIPs, publicMask, filesystemMask, gateway, networkId, out hasAutoConfig, out message))
            {
                // When validation fails but reports automatic configuration, the user may confirm
                // and continue with the message shown. Declining leaves the tab open. A failure
                // without that flag is a hard error.
                if (hasAutoConfig)
                {
                    ConfirmWindow win = new ConfirmWindow(myClusterNode.Name, "Create file system", message + " Do you want to continue?");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    if (!win.IsConfirm)
                    {
                        return;
                    }
                }
                else
                {
                    showError = true;
                }
            }

            if (showError)
            {
                WarningWindow wwin = new WarningWindow(myClusterNode.Name, "Error", message);
                wwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wwin.Owner = Application.Current.MainWindow;
                wwin.ShowDialog();
                return;
            }

            // reset protocol values to default
            mySMBisSelected = false;
            myNFSisSelected = false;
            myAmazonIsSelected = false;
            myOpenStackIsSelected = false;
            myiSCSIisSelected = false;
            myNNTPIsSelected = false;
            myNDMPIsSelected = false;

            // Opens the protocol tab. Its Next button stays disabled until InvokeUpdate sees at
            // least one protocol selected.
            myProtocolsTab.IsEnabled = true;
            myProtocolsTab.IsSelected = true;
            myPublicIpTab.IsEnabled = false;
        }

        /// <summary>
        /// Takes the prefix length from the network mask selection. With nothing selected it falls
        /// back to the first item of the file-system mask list, then refills that list from the
        /// chosen prefix. It also runs with null arguments from ClearAdvancedNetworkValues.
        /// </summary>
        private void OnNetmaskSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            int selectedNetmask = 0;
            RadComboBoxItem fsSelected = myNetmaskComboBox.SelectedItem as RadComboBoxItem;
            if(fsSelected == null)
            {
                fsSelected = myFilesystemSubnetComboBox.Items.GetItemAt(0) as RadComboBoxItem;
            }
            if(fsSelected == null)
            {
                Trace.WriteLine("[ServerClusterWizardControl::OnNetmaskSelectionChanged] Unexpected null item in netmask or FS mask combobox.");
                return;
            }
            selectedNetmask = (int)fsSelected.Tag;

            ServerClusterConfigControl.RefillFsMaskFromNetmask(myNetmaskComboBox, myFilesystemSubnetComboBox, selectedNetmask);
        }

        /// <summary>
        /// The usable range depends on the file-system prefix, so a new selection redraws the range
        /// text.
        /// </summary>
        private void OnFsmaskSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            RecalculateIpBoundaries();
        }

        /// <summary>
        /// Both handlers derive visibility from IsChecked instead of assuming which event fired.
        /// </summary>
        private void OnNetworkAdvancedChecked(object theSender, RoutedEventArgs theE)
        {
            myAdvancedNetworkPanel.Visibility = myAdvancedNetworkCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed; 
        }

        /// <summary>
        /// Clearing on uncheck ensures a hidden gateway or DNS value is not validated or applied
        /// later.
        /// </summary>
        private void OnNetworkAdvancedUnchecked(object theSender, RoutedEventArgs theE)
        {
            myAdvancedNetworkPanel.Visibility = myAdvancedNetworkCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            ClearAdvancedNetworkValues();
        }

        #endregion

        #region wizard protocol

        /// <summary>
        /// Each protocol handler flips its flag and redraws the indicators. The Next button is not
        /// re-evaluated here.
        /// </summary>
        private void OnNFSClick(object theSender, RoutedEventArgs theE)
        {
            myNFSisSelected = !myNFSisSelected;
            UpdateProtocols();
        }

        private void OnSMBClick(object theSender, RoutedEventArgs theE)
        {
            mySMBisSelected = !mySMBisSelected;
            UpdateProtocols(); 
        }

        private void OnOpenStackClick(object theSender, RoutedEventArgs theE)
        {
            myOpenStackIsSelected = !myOpenStackIsSelected;
            UpdateProtocols(); 
        }

        private void OnAmazonClick(object theSender, RoutedEventArgs theE)
        {
            myAmazonIsSelected = !myAmazonIsSelected;
            UpdateProtocols();
        }

        private void OnNNTPClick(object theSender, RoutedEventArgs theE)
        {
            myNNTPIsSelected = !myNNTPIsSelected;
            UpdateProtocols();
        }

        private void OnNDMPClick(object theSender, RoutedEventArgs theE)
        {
            myNDMPIsSelected = !myNDMPIsSelected;
            UpdateProtocols();
        }

        private void OniSCSIClick(object theSender, RoutedEventArgs theE)
        {
            myiSCSIisSelected = !myiSCSIisSelected;
            UpdateProtocols();
        }

        /// <summary>
        /// A debug license pre-fills the share name. The protocol tab is then disabled and the
        /// share tab opened.
        /// </summary>
        private void OnProtocolsNext(object theSender, RoutedEventArgs theE)
        {
            if (myClusterNode != null && myClusterNode.License.IsDebug)
            {
                // debug
                myShareName.Text = "share";
            }

            myProtocolsTab.IsEnabled = false;
            myShareTab.IsEnabled = true;
            myShareTab.IsSelected = true;
            myProtocolsTab.IsEnabled = false;
        }

        #endregion

        #region wizard share

        /// <summary>
        /// A share name must be 2 to 32 letters, digits, underscores or hyphens: "my_share" passes,
        /// while "a" and "my share" fail. A valid name shows an example path using the first grid
        /// row's address and enables Next. With an empty grid the button keeps its previous state.
        /// </summary>
        private void OnShareNameChanged(object theSender, TextChangedEventArgs theE)
        {
            if (!string.IsNullOrWhiteSpace(myShareName.Text))
            {
                Regex validShareName = new Regex("^[a-zA-Z0-9_-]{2,32}$");
                if (validShareName.Match(myShareName.Text).Success)
                {
                    IEnumerable<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
                    if (wizardIPs.Count() > 0)
                    {
                        string tmp = wizardIPs.FirstOrDefault().IpAddress.ToString();
                        myShareNameExample.Text = "Example URL: \\\\" + tmp + "\\" + myShareName.Text;

                        myShareNextButton.IsEnabled = true;
                    }
                }
                else
                {
                    myShareNameExample.Text = "[invalid share name]";
                    myShareNextButton.IsEnabled = false;
                }
            }
            else
            {
                myShareNameExample.Text = string.Empty;
                myShareNextButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// In a cluster of exactly 4 server nodes with resilience 2, it shows an informational note
        /// and then continues. After moving to the user tab, a debug license pre-fills the user
        /// fields.
        /// </summary>
        private void OnShareNext(object theSender, RoutedEventArgs theE)
        {
            if (myClusterNode == null)
                return;

            if (myClusterNode.ServerNodeList.Count == 4)
            {
                if (myResilience.Value == 2)
                {
                    InfoWindow win = new InfoWindow("Resilience", "Please note", "In a four node cluster resilience is limited to one node or two any disks. Please read more about resilience in the manual or contact support.");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                }
            }

            myShareTab.IsEnabled = false;
            myUserTab.IsEnabled = true;
            myUserTab.IsSelected = true;
            myShareTab.IsEnabled = false;

            if (myClusterNode != null && myClusterNode.License.IsDebug)
            {
                // debug
                myDomainName.Text = "domain";
                myUsername.Text = "user";
                myPassword1.Password = "password";
                myPassword2.Password = "password";
            }
        }

        /// <summary>
        /// The guard allows the method to be called before the controls or the cluster node exist.
        /// Resilience 1 hides the second-node element and other values show it. The encoding list
        /// is then rebuilt with the resilience value as the limit. Example: at 2, only encodings
        /// with resilience 2 or more are enabled.
        /// </summary>
        private void OnUpDownChanged(object theSender, RadRangeBaseValueChangedEventArgs theE)
        {
            if ((myResilience == null) || (mySecondResilienceNode == null) || (myClusterNode == null))
                return;

            if (myResilience.Value == 1)
            {
                mySecondResilienceNode.Visibility = Visibility.Hidden;
            }
            else
            {
                mySecondResilienceNode.Visibility = Visibility.Visible;
            }

            int numPrimaryNodes = 0;
            foreach (ServerNode serverNode in myClusterNode.ServerNodeList.Values)
            {
                if (serverNode.IsPrimary)
                    numPrimaryNodes++;
            }
            UpdateEncodings(myClusterNode, (int)myResilience.Value);
        }

        #endregion

        #region wizard user


        /// <summary>
        /// Validates the domain name (one or more letters, digits or hyphens), the user name (2 to
        /// 32 letters, digits, underscores or hyphens) and the password (at least 6 non-whitespace
        /// characters; \z rejects a trailing newline). The checks run password, user, domain, so a
        /// later error overwrites an earlier one in the single message line. Finish is enabled only
        /// when all three match and the second box repeats the password.
        /// </summary>
        private void OnUserChanged(object theSender, RoutedEventArgs theE)
        {
            Regex validDomainName = new Regex("^[a-zA-Z0-9-]+$");
            Regex validUserName = new Regex("^[a-zA-Z0-9_-]{2,32}$");
            Regex validPassword = new Regex(@"^\S{6,}\z");

            Match domainMatch = validDomainName.Match(myDomainName.Text);
            Match usernameMatch = validUserName.Match(myUsername.Text);
            Match passwordMatch = validPassword.Match(myPassword1.Password);

            bool passwordsMatching = false;

            myUserValidationText.Text = string.Empty;

            if (!string.IsNullOrWhiteSpace(myPassword1.Password))
            {
                if (!passwordMatch.Success)
                {
                    myUserValidationText.Text = "[invalid password]";
                }
                else if (!string.IsNullOrWhiteSpace(myPassword2.Password))
                {
                    // Equality is tested only after the first password is valid and the second is
                    // non-blank, so an empty confirmation leaves passwordsMatching false without a
                    // message.
                    if (!(myPassword1.Password.Equals(myPassword2.Password)))
                    {
                        myUserValidationText.Text = "[passwords not matching]";
                    }
                    else
                    {
                        passwordsMatching = true;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(myUsername.Text))
            {
                if (!usernameMatch.Success)
                {
                    myUserValidationText.Text = "[invalid username]";
                }
            }

            if (!string.IsNullOrWhiteSpace(myDomainName.Text))
            {
                if (!domainMatch.Success)
                {
                    myUserValidationText.Text = "[invalid domain name]";
                }
            }

            if (domainMatch.Success && usernameMatch.Success && passwordMatch.Success && passwordsMatching)
            {
                myUserValidationText.Text = string.Empty;
                myUserFinishButton.IsEnabled = true;
            }
            else
            {
                myUserFinishButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Compares lower-cased names, so "Sales" matches an existing "sales". An empty list
        /// returns false.
        /// </summary>
        private bool CheckDomainNameExist(string theDomainName, List<GatewayDomain> theGatewayDomains)
        {
            foreach (GatewayDomain domain in theGatewayDomains)
            {
                if (domain.Name.ToLower() == theDomainName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tells the user when a password box already holds MaxLength characters, since the box
        /// accepts no more. A sender that is not a PasswordBox ends in the catch and is traced.
        /// </summary>
        private void OnWizzardPassword_KeyDown(object theSender, RoutedEventArgs theE)
        {
            try
            {
                PasswordBox box = theSender as PasswordBox;

                if (box.Name == "myPassword1")
                {
                    if (myPassword1.Password.Length == myPassword1.MaxLength)
                    {
                        InfoWindow win = new InfoWindow(myClusterNode.Name, "User password", string.Format("Maximum password length is {0} characters.", myPassword1.MaxLength));
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Owner = Application.Current.MainWindow;
                        win.ShowDialog();
                    }
                }
                else if (box.Name == "myPassword2")
                {
                    if (myPassword2.Password.Length == myPassword2.MaxLength)
                    {
                        InfoWindow win = new InfoWindow(myClusterNode.Name, "User password", string.Format("Maximum password length is {0} characters.", myPassword2.MaxLength));
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Owner = Application.Current.MainWindow;
                        win.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::OnWizzardPassword_KeyDown] " + e);
            }
        }

        /// <summary>
        /// Same length notice for the user name box, without an exception guard.
        /// </summary>
        private void OnUserName_KeyDown(object theSender, RoutedEventArgs theE)
        {

            if (myUsername.Text.Length == myUsername.MaxLength)
            {
                InfoWindow win = new InfoWindow(myClusterNode.Name, "User", string.Format("Maximum user name length is {0} characters.", myUsername.MaxLength));
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
            }
        }

        /// <summary>
        /// Performs the whole creation run. It checks that the domain name is unused, re-checks
        /// prerequisites and pushes the resilience configuration. It then creates the domain,
        /// assigns the IPs and creates the share, group and user, brings the nodes online and hides
        /// the wizard. Each failing step shows a warning, re-enables Finish and returns. Steps
        /// already done, such as a created file system, stay in place.
        /// </summary>
        private void OnUserFinish(object theSender, RoutedEventArgs theE)
        {
            myUserFinishButton.IsEnabled = false;
            myCancel = false;

            List<GatewayDomain> gatewayDomains = GetAllDomains();

            // This check runs before the try block, so a duplicate name returns without the tab
            // reset in the finally block below.
            if (CheckDomainNameExist(myDomainName.Text, gatewayDomains))
            {
                myUserValidationText.Text = "[Domain " + myDomainName.Text + " already exists.]";
                myUserFinishButton.IsEnabled = true;
                return;
            }
            try
            {
                myUserBusyIndicator.Visibility = Visibility.Visible;
                Common.DoEvents();
                
                int numPrimaryNodes = 0;
                int numPrimaryNodesOnline = 0;
                bool isAllPrimaryNodesOnline = false;
                bool isAllDisksOnline = true;
                bool isInitializing = false;
                bool isAtleastOneNetwork = false;

                CheckPrerequisites(myClusterNode, ref numPrimaryNodes, ref numPrimaryNodesOnline, ref isAllPrimaryNodesOnline, ref isAllDisksOnline, ref isInitializing, ref isAtleastOneNetwork);

                // The final gate is stricter in what it tests than the prerequisite tab. A
                // multi-node cluster needs 3 primaries and at least 2 online, and every primary
                // must still be online, and disks must not be initializing. COS or a single-node
                // object store needs 1 and 1.
                int requiredNumOfPrimaryNodes = myMinimumPrimaryNodeCount;
                int requiredNumOfOnlinePrimaryNodes = myMinimumPrimaryNodeCount - 1;
                if (myClusterNode.License.IsCOS || (myClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count > 0 && myClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList[0].PublishedConfig.IsSingleNode))
                {
                    requiredNumOfPrimaryNodes = 1;
                    requiredNumOfOnlinePrimaryNodes = 1;
                }

                if(!isAllPrimaryNodesOnline || numPrimaryNodes < requiredNumOfPrimaryNodes || numPrimaryNodesOnline < requiredNumOfOnlinePrimaryNodes || !isAllDisksOnline || isInitializing || !isAtleastOneNetwork)
                {
                    // The message names the first failure among primaries online, disks and
                    // network. Other causes, such as too few primaries or an initializing disk,
                    // get the generic text.
                    string msg = "";
                    if(!isAllPrimaryNodesOnline)
                    {
                        msg = "All storage nodes must be online.\n";
                    }
                    else if(!isAllDisksOnline)
                    {
                        msg = "All disks in the storage nodes must be online.\n";
                    }
                    else if(!isAtleastOneNetwork)
                    {
                        msg = "There must be at least one non-private network.\n";
                    }
                    else
                    {
                        msg = "An error occured.\n";
                    }

                    WarningWindow win = new WarningWindow(myClusterNode.Name, "Error", msg);
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                // Without domain management or an object-store cluster nothing can be created, so
                // the run stops before any node is changed.
                DomainManagement domainManagement = myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();

                if (domainManagement == null || myClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList.Count == 0)
                {
                    WarningWindow win = new WarningWindow(myClusterNode.Name, "Error", "Failed to prepare File System");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                List<ObjectStoreNode> objectStoreNodesToUpdate = new List<ObjectStoreNode>();

                // Outside COS, writes the chosen resilience into the object-store cluster's
                // configuration and sends it to each storage node that is responding. Nodes are
                // collected first, then updated one by one. A failure on one node is traced and
                // the next node is tried. A set cancel flag stops the loop.
                if (!myClusterNode.License.IsCOS)
                {
                    ObjectStoreClusterNode osClusterNode = myClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList[0];
                    osClusterNode.CurrentConfig.ClusterResilienceLimit = (int)myResilience.Value;
                    ObjectStoreClusterConfig objectStoreClusterConfig = osClusterNode.CreateClusterConfig();
                    foreach (ServerNode serverNode in osClusterNode.ServerNodeList.Values)
                    {
                        if (serverNode.ObjectStoreNode.Management.IsResponding)
                        {
                            objectStoreNodesToUpdate.Add(serverNode.ObjectStoreNode);
                        }
                    }
                    foreach (ObjectStoreNode objectStoreNode in objectStoreNodesToUpdate)
                    {
                        if (myCancel)
                            break;
                        try
                        {
                            osClusterNode.Cluster.SetClusterConfig(objectStoreNode.ServerName, objectStoreClusterConfig);
                        }
                        catch (Exception objectNodeException)
                        {
                            Trace.WriteLine("[ServerClusterWizardControl::OnUserFinish::objectStoreNodesToUpdate] " + objectNodeException);
                        }
                        Common.DoEvents();
                    }
                }

                GatewayClusterNode gwClusterNode = myClusterNode.GatewayClusterNode;
                // The gateway configuration is sent only when the published cache replica count
                // differs from the resilience value, or under COS, where the replica count becomes
                // 0. The same collect-then-send pattern and the same per-node error handling
                // apply.
                if (gwClusterNode.PublishedConfig.NumCacheReplicas != (int)myResilience.Value || myClusterNode.License.IsCOS)
                {
                    List<GatewayNode> gatewayNodesToUpdate = new List<GatewayNode>();
                    gwClusterNode.CurrentConfig.NumCacheReplicas = myClusterNode.License.IsCOS ? 0 : (int)myResilience.Value;
                    GatewayClusterConfig clusterConfig = gwClusterNode.CreateClusterConfig();
                    foreach (ServerNode serverNode in gwClusterNode.ServerNodeList.Values)
                    {
                        if (serverNode.GatewayNode.Management.IsResponding)
                        {
                            gatewayNodesToUpdate.Add(serverNode.GatewayNode);
                        }
                    }
                    foreach (GatewayNode gatewayNode in gatewayNodesToUpdate)
                    {
                        if (myCancel)
                            break;
                        try
                        {
                            gwClusterNode.Cluster.SetClusterConfig(gatewayNode.ServerName, clusterConfig);
                        }
                        catch (Exception gatewayNodeException)
                        {
                            Trace.WriteLine("[ServerClusterWizardControl::OnUserFinish::gatewayNodesToUpdate] " + gatewayNodeException);
                        }
                        Common.DoEvents();
                    }
                }

                // Pauses through Common.Sleep before the domain is created, passing the cancel
                // flag by reference.
                Common.Sleep(1500, ref myCancel);

                // Maps the selected item's displayed description back to its ObjectEncoding value.
                // With nothing selected the cast throws and the outer catch ends the run.
                ObjectEncoding objectEncoding = Common.GetEnumValueFromDescription<ObjectEncoding>(
                    ((RadComboBoxItem)myObjectCoding.SelectedItem).Content.ToString());

                Guid fileSystemId = CreateFileSystem(domainManagement, myClusterNode, objectEncoding);
                if (fileSystemId == Guid.Empty)
                {
                    WarningWindow win = new WarningWindow(myClusterNode.Name, "Create file system", "Failed to create File System: ");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                Common.DoEvents();

                IEnumerable<PublicIpViewModel> wizardIPs = myWizardPublicIpGridView.ItemsSource as IEnumerable<PublicIpViewModel>;
                if (wizardIPs != null)
                {
                    // The new file system's id serves as the domain id for the per-node IP
                    // settings.
                    if (!AddPublicIPs(myClusterNode.GatewayClusterNode, fileSystemId, wizardIPs))
                    {
                        WarningWindow win = new WarningWindow(myClusterNode.Name, "Create file system", "Failed to set IPs");
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        win.Owner = Application.Current.MainWindow;
                        win.ShowDialog();
                        myUserFinishButton.IsEnabled = true;
                        return;
                    }
                }

                if (!CreateFileShare(myClusterNode, fileSystemId, myShareName.Text))
                {
                    WarningWindow win = new WarningWindow(myClusterNode.Name, "File share", "Failed to create file share");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                Common.DoEvents();

                Guid groupId = CreateGroup(myClusterNode, fileSystemId, "users");
                if (groupId == Guid.Empty)
                {
                    WarningWindow win = new WarningWindow(myClusterNode.Name, "Create group", "Failed to create group.");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                Common.DoEvents();

                // The user is placed in the group just created, using the first password box,
                // which OnUserChanged has confirmed matches the second.
                Guid userId = CreateUser(myClusterNode, fileSystemId, groupId, myUsername.Text, myPassword1.Password);
                if (userId == Guid.Empty)
                {
                    WarningWindow win = new WarningWindow(myClusterNode.Name, "Create user", "Failed to create user.");
                    win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    win.Owner = Application.Current.MainWindow;
                    win.ShowDialog();
                    myUserFinishButton.IsEnabled = true;
                    return;
                }

                // Nodes are brought online only after the share, group and user exist. The busy
                // indicator is then hidden and the wizard closed through the delegate.
                OnBringOnline(myClusterNode);

                myUserBusyIndicator.Visibility = Visibility.Hidden;
                Common.DoEvents();
                
                myHideFsWizard();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::OnUserFinish] " + e);
            }
            finally
            {
                // Runs after a success, an exception or any early return inside the try block: it
                // sends the wizard back to the prerequisite tab and re-enables Finish.
                myUserTab.IsEnabled = false;
                myPrereqTab.IsEnabled = true;
                myPrereqTab.IsSelected = true;
                myUserFinishButton.IsEnabled = true;
                myUserBusyIndicator.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the network, the two masks, the gateway and DNS again from the controls and
        /// returns false before touching any node if one is missing or unparsable. Then, for each
        /// grid row, it sends the host name, DNS and a single IP entry to that row's gateway node.
        /// Rows without an address and nodes that reject the call are traced and skipped, and the
        /// method returns true once the loop ends.
        /// </summary>
        private bool AddPublicIPs(GatewayClusterNode theGatewayClusterNode, Guid theDomainId, IEnumerable<PublicIpViewModel> thePublicIpViewModels)
        {
            DomainManagement dm = theGatewayClusterNode.Cluster.GetDomainManagement();


            RadComboBoxItem selectedNetwork = myNetworkComboBox.SelectedItem as RadComboBoxItem;
            if (selectedNetwork == null)
                return false;

            int networkId = (int)selectedNetwork.Tag;


            RadComboBoxItem selectedPublicMask = myNetmaskComboBox.SelectedItem as RadComboBoxItem;
            IPAddress publicMask = null;
            if (selectedPublicMask != null)
                publicMask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)selectedPublicMask.Tag);
            if (publicMask == null)
                return false;


            RadComboBoxItem selectedFilesystemMask = myFilesystemSubnetComboBox.SelectedItem as RadComboBoxItem;
            IPAddress filesystemMask = null;
            if (selectedFilesystemMask != null)
                filesystemMask = ClusterNetworkConfig.GetMaskIPFromPrefix((int)selectedFilesystemMask.Tag);
            if (filesystemMask == null)
                return false;

            IPAddress gateway = IPAddress.Any;
            if (!string.IsNullOrEmpty(myGatewayText.Text))
            {
                if (!IPAddress.TryParse(myGatewayText.Text, out gateway))
                    return false;
            }

            IPAddress dns = IPAddress.Any;
            if (!string.IsNullOrEmpty(myDnsText.Text))
            {
                if (!IPAddress.TryParse(myDnsText.Text, out dns))
                    return false;
            }

            foreach (PublicIpViewModel ip in thePublicIpViewModels)
            {
                if (ip.IpAddress == null)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        "Error setting domain information for node: {0} public ip is null.",
                        ip.GatewayNode.NodeName));
                    continue;
                }
                
                GatewayDomainGatewayMetadata config = ClusterNetworkConfig.NewGatewayDomainGatewayMetadata();
                config.ComputerName = ip.Host;
                config.Dns = dns.Address;
                GatewayDomainGatewayPublicIPItem item = new GatewayDomainGatewayPublicIPItem();
                item.NetworkId = networkId;
                item.PublicIP = ip.IpAddress.Address;
                item.PublicNetmask = publicMask.Address;
                item.FilesystemNetmask = filesystemMask.Address;
                item.Gateway = gateway.Address;
                // Only the first slot of the IP array is written. The metadata object comes from
                // NewGatewayDomainGatewayMetadata, so that slot must already exist.
                config.IPs[0] = item;
                ManagementErrorCode err = dm.SetDomainInformation(ip.GatewayNode.ServerName, theDomainId, config);
                if(err != ManagementErrorCode.None)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format(
                        "Error setting domain information: {0} error: {1}",
                        ip.IpAddress,
                        err));
                    continue;
                }
                
                System.Diagnostics.Trace.WriteLine(string.Format(
                    "Domain information for node: {0} set. public ip: {1}",
                    ip.GatewayNode.NodeName,
                    ip.IpAddress));
            }
            return true;
        }

        /// <summary>
        /// First waits briefly, then starts a take-online job for each node whose gateway is not
        /// Online. It polls each job until it stops reporting Pending and traces any other final
        /// error. Finally it loops until every gateway node reports responding; that last loop ends
        /// only then or when the cancel flag is set.
        /// </summary>
        private void OnBringOnline(ClusterNode theClusterNode)
        {
            myCancel = false;
            try
            {
                myUserBusyIndicator.BusyContent = "Bringing nodes online...";
                DateTime dateTime = DateTime.Now;
                DateTime waitTimeStart = dateTime.AddMilliseconds(250);
                // Both short waits stop after 5 sleeps of 50 ms or once 250 ms have passed,
                // whichever comes first, pumping events in between.
                for (int i = 0; i < 5 && waitTimeStart > DateTime.Now; ++i)
                {
                    System.Threading.Thread.Sleep(50);
                    Common.DoEvents();
                }
                foreach (ServerNode serverNode in theClusterNode.ServerNodeList.Values)
                {
                    if (serverNode != null && serverNode.GatewayNode.Management.NodeState != NodeState.Online)
                    {
                        ulong jobId = 0;
                        ManagementErrorCode status = theClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineBegin(serverNode.ServerName, out jobId);
                        // TakeNodeOnlineEnd is polled with the configured timeout until it stops
                        // reporting Pending. Any final status other than success is
                        // traced and the next node is tried.
                        while (status == ManagementErrorCode.Pending)
                        {
                            Common.DoEvents();
                            status = theClusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineEnd(jobId, Properties.Settings.Default.DiskTimeoutTime);
                        }
                        if (status != ManagementErrorCode.None)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format(
                                "[ServerClusterControl::OnBringOnline] failed sending to {0} with error {1}",
                                serverNode.Name,
                                status));
                        }
                    }
                    Common.DoEvents();
                }

                myUserBusyIndicator.BusyContent = "Waiting for nodes to come online...";
                dateTime = DateTime.Now;
                waitTimeStart = dateTime.AddMilliseconds(250);
                for (int i = 0; i < 5 && waitTimeStart > DateTime.Now; ++i)
                {
                    System.Threading.Thread.Sleep(50);
                    Common.DoEvents();
                }

                bool gwNodesReady = false;
                do
                {
                    gwNodesReady = true;
                    foreach (ServerNode serverNode in theClusterNode.ServerNodeList.Values)
                    {
                        if (serverNode == null)
                            continue;

                        if (!serverNode.GatewayNode.Management.IsResponding)
                            gwNodesReady = false;
                    }
                    Common.DoEvents();
                    // The readiness check repeats every 25 ms, with events pumped before each
                    // sleep.
                    System.Threading.Thread.Sleep(25);
                } while (!myCancel && !gwNodesReady);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[ServerClusterWizardControl::OnBringOnline] " + e);
            }
        }

        /// <summary>
        /// Builds the domain metadata: the chosen encoding, Tier0, enabled, no preferred gateways
        /// and a local principal directory. NFS enables the NFS3, NFS4 and NFS 4.1 dialects, and
        /// SMB enables SMB1 through SMB 3.0.2. The domain is created under the first object-store
        /// cluster's ClusterIP with the name from the domain box. Any error or exception yields
        /// Guid.Empty, which OnUserFinish checks.
        /// </summary>
        private Guid CreateFileSystem(DomainManagement theDomainManagement, ClusterNode theClusterNode, ObjectEncoding theObjectEncoding)
        {
            try
            {
                long rootUid = theClusterNode.GatewayClusterNode.ObjectStoreClusterNodeList[0].ClusterIP;
                Guid uid;
                GatewayDomainMetadata filemetadata = new GatewayDomainMetadata();
                filemetadata.DefaultFileCoding = theObjectEncoding;
                filemetadata.DefaultTier = ObjectTier.Tier0;
                filemetadata.Enabled = true;
                filemetadata.Flags = 0;
                
                filemetadata.AllowedDialects |= myNFSisSelected ? GatewayProtocolDialectFlags.NFS3 : 0;
                filemetadata.AllowedDialects |= myNFSisSelected ? GatewayProtocolDialectFlags.NFS4 : 0;
                filemetadata.AllowedDialects |= myNFSisSelected ? GatewayProtocolDialectFlags.NFS41 : 0;
                filemetadata.AllowedDialects |= mySMBisSelected ? GatewayProtocolDialectFlags.SMB1 : 0;
                filemetadata.AllowedDialects |= mySMBisSelected ? GatewayProtocolDialectFlags.SMB20 : 0;
                filemetadata.AllowedDialects |= mySMBisSelected ? GatewayProtocolDialectFlags.SMB21 : 0;
                filemetadata.AllowedDialects |= mySMBisSelected ? GatewayProtocolDialectFlags.SMB30 : 0;
                filemetadata.AllowedDialects |= mySMBisSelected ? GatewayProtocolDialectFlags.SMB302 : 0;

                filemetadata.ClientPreferredGateway = new GatewayPreferredGateway[0];    

                GatewayPrincipalDirectory _principal = 0;
                _principal |= GatewayPrincipalDirectory.Local;
                filemetadata.PrincipalDirectories = _principal;
                ManagementErrorCode error = theDomainManagement.CreateDomain(
                    rootUid, 
                    myDomainName.Text, 
                    filemetadata, 
                    out uid);
                if (error == ManagementErrorCode.None)
                {
                    return uid;
                }

                Trace.WriteLine("Error creating file system: " + error);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::CreateFileSystem] " + e);
            }
            return Guid.Empty;

        }

        /// <summary>
        /// Builds the export type from the selected protocols, where NFS adds both NFS3 and NFS4,
        /// and fixes four export flags. It looks the domain up by id and creates one export named
        /// after the share. A missing domain management object, a failed lookup or a failed
        /// creation returns false.
        /// </summary>
        private bool CreateFileShare(ClusterNode theClusterNode, Guid theDomainId, string theShareName)
        {
            try
            {
                DomainManagement dm = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                if (dm == null)
                {
                    return false;
                }
                GatewayExportType type = 0;
                type |= myNFSisSelected ? GatewayExportType.NFS3 | GatewayExportType.NFS4 : 0;
                type |= mySMBisSelected ? GatewayExportType.SMB : 0;
                type |= myOpenStackIsSelected ? GatewayExportType.OpenStack : 0;
                type |= myAmazonIsSelected ? GatewayExportType.AmazonS3 : 0;
                type |= myNNTPIsSelected ? GatewayExportType.NNTP : 0;
                type |= myNDMPIsSelected ? GatewayExportType.NDMP : 0;
                GatewayExportFlags flags = 0;
                flags |= GatewayExportFlags.CIFSAllowOfflineCaching;
                flags |= GatewayExportFlags.EnableWriteThrough;
                flags |= GatewayExportFlags.NFSAllowRootAccess;
                flags |= GatewayExportFlags.PrimaryExport;
                GatewayDomain domain = new GatewayDomain();
                GatewayDomainMetadata metadata = new GatewayDomainMetadata();
                ManagementErrorCode status = dm.GetDomain(theDomainId, out domain, out metadata);
                if (status != ManagementErrorCode.None)
                {
                    return false;
                }
                ManagementErrorCode error = dm.CreateDomainExport(domain.DomainId, Guid.Empty, theShareName, type, null, "", "", "", null, "", null, "", flags, true);
                if (error != ManagementErrorCode.None)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::CreateFileShare] " + e);
            }
            return true;
        }

        /// <summary>
        /// Looks the domain up and creates the named group in it, with LinuxGID set to
        /// uint.MaxValue. It returns the new group id, or Guid.Empty when domain management is
        /// missing or a call fails.
        /// </summary>
        private Guid CreateGroup(ClusterNode theClusterNode, Guid theDomainId, string theGroupname)
        {
            Guid groupId = Guid.Empty;
            try
            {
                DomainManagement dm = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                if (dm == null)
                {
                    return Guid.Empty;
                }

                GatewayDomainGroupMetadata metadata = new GatewayDomainGroupMetadata();
                metadata.LinuxGID = uint.MaxValue;
                GatewayDomain domain = new GatewayDomain();
                GatewayDomainMetadata dmmetadata = new GatewayDomainMetadata();
                ManagementErrorCode status = dm.GetDomain(theDomainId, out domain, out dmmetadata);
                if (status != ManagementErrorCode.None)
                {
                    return Guid.Empty;
                }
                status = dm.CreateDomainGroup(domain.DomainId, theGroupname, metadata, out groupId);
                if (status != ManagementErrorCode.None)
                {
                    return Guid.Empty;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::CreateGroup] " + e);
            }
            return groupId;
        }

        /// <summary>
        /// Creates an enabled member in the domain with the given group as its main group, no
        /// further groups, no S3 secret key and LinuxUID set to uint.MaxValue. It returns the
        /// member id, or Guid.Empty on a missing domain management object or a failed call.
        /// </summary>
        private Guid CreateUser(ClusterNode theClusterNode, Guid theDomainId, Guid theGroupId, string theUsername, string thePassword)
        {
            Guid userId = Guid.Empty;
            try
            {
                DomainManagement dm = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                if (dm == null)
                {
                    return Guid.Empty;
                }
                GatewayDomain domain = new GatewayDomain();
                GatewayDomainMetadata metadata = new GatewayDomainMetadata();
                ManagementErrorCode status = dm.GetDomain(theDomainId, out domain, out metadata);
                if (status != ManagementErrorCode.None)
                {
                    return Guid.Empty;
                }
                GatewayDomainMemberMetadata memMetadata = new GatewayDomainMemberMetadata();
                memMetadata.LinuxUID = uint.MaxValue;
                memMetadata.S3SecretKey = null;
                memMetadata.MainGroup = theGroupId;
                Guid[] array = new Guid[] { };
                memMetadata.Groups = array;
                memMetadata.Enabled = true;
                status = dm.CreateDomainMember(domain.DomainId, theUsername, thePassword, memMetadata, out userId);
                if (status != ManagementErrorCode.None)
                {
                    return Guid.Empty;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterWizardControl::CreateUser] " + e);
            }
            return userId;
        }

        /// <summary>
        /// Starts by asking for one domain. GetDomains reports a count through its out parameter,
        /// and while that count is larger than the number requested, the request is repeated with
        /// the reported count. Example: with 3 domains the requests are for 1 and then 3, and the
        /// loop stops once both equal 3. A failed call adds nothing to the list.
        /// </summary>
        private List<GatewayDomain> GetAllDomains()
        {
            DomainManagement dm = myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
            List<GatewayDomain> allDomains = new List<GatewayDomain>();
            uint totalCount = 0;
            uint count = (uint)1;
            do
            {
                totalCount = count;
                List<GatewayDomain> list = new List<GatewayDomain>();
                if (dm.GetDomains(totalCount, list, out count) == ManagementErrorCode.None)
                {
                    allDomains.AddRange(list);
                }
            } while (count > totalCount);

            return allDomains;
        }
        #endregion

        #region wizard general

        /// <summary>
        /// Steps back one tab from the share or user step. The values entered there and the
        /// protocol choices are kept. On other tabs the handler does nothing.
        /// </summary>
        private void OnWizardBack(object theSender, RoutedEventArgs theE)
        {
            if (myShareTab.IsSelected)
            {
                myShareTab.IsEnabled = false;
                myProtocolsTab.IsEnabled = true;
                myProtocolsTab.IsSelected = true;
            }
            else if (myUserTab.IsSelected)
            {   
                myUserTab.IsEnabled = false;
                myShareTab.IsEnabled = true;
                myShareTab.IsSelected = true;
            }
        }
        #endregion
    }
}
