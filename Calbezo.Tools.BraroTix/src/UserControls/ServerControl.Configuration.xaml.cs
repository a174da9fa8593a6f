/*
 * Backs the configuration and log views of a server control whose Tag holds a ServerNode. Edits
 * made in the controls are copied straight into the CurrentConfig of that node's ObjectStoreNode
 * or GatewayNode. The two publish handlers ask for confirmation and then push those configs
 * through the cluster management calls. The cancel handlers copy PublishedConfig back over
 * CurrentConfig. OnRefreshLogs fetches log file info for the selected log kind into shared list
 * fields bound to a grid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl
    {
        /// <summary>
        /// Each location item's Tag carries the location string. The item tagged "-1" instead opens
        /// a prompt for a new label. For example, entering "RackA" there sets Location to "RackA".
        /// An empty entry shows an info window and clears the selection. Cancelling the prompt
        /// reselects the first removed item, which is the previous choice.
        /// </summary>
        private void OnLocLabelChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                // A cleared selection returns here. That includes the reset after an empty entry,
                // since setting SelectedItem to null raises this handler again.
                if (myLocLabel.SelectedItem == null)
                {
                    return;
                }
                // A Tag that is not a ServerNode yields null. The exception that follows ends in
                // the outer catch, which only traces it.
                ServerNode serverNode = Tag as ServerNode;
                ObjectStoreNode objectStoreNode = serverNode.ObjectStoreNode;
                string val = (string)(myLocLabel.SelectedItem as RadComboBoxItem).Tag;
             
                if (val == "-1")
                {
                    // The prompt starts empty and is owned by MainWindow. ShowDialog blocks until
                    // the user closes it.
                    InputWindow window = new InputWindow("Location label", "Please enter new location label", "")
                                             {
                                                 WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                 Owner = MainWindow
                                             };
                    window.ShowDialog();

                    // On cancel, the else branch puts back the item the user moved away from, so
                    // the combo does not stay on the prompt entry.
                    if (!window.IsCanceled)
                    {
                        try
                        {
                            // Only the length is tested. Any non-empty text is stored as the
                            // location without further checks.
                            if (window.Value.Length > 0)
                            {
                                objectStoreNode.CurrentConfig.Location = window.Value;
                            }
                            else
                            {
                                new InfoWindow(objectStoreNode.Name, "Location label", "Invalid location label")
                                { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                                myLocLabel.SelectedItem = null;
                            }
                            // Both calls run after an accepted entry and after a rejected one.
                            ForceRedraw(serverNode);
                            InvokeUpdate();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ServerControl::OnLocLabelChanged::IsCanceled == false] " + e);
                        }
                    }
                    else
                    {
                        (theE.RemovedItems[0] as RadComboBoxItem).IsSelected = true;
                    }
                }
                else
                {
                    // For an ordinary item, its Tag string is copied unchanged into the object
                    // store's Location.
                    objectStoreNode.CurrentConfig.Location = val;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnLocLabelChanged] " + e);
            }
        }

        /// <summary>
        /// Writes the currently selected item's Tag to the given node without opening the prompt.
        /// It returns early when the node or the selection is null.
        /// </summary>
        private void OnLocLabelChanged(ObjectStoreNode theStorageNode)
        {
            if (theStorageNode == null || myLocLabel.SelectedItem == null)
            {
                return;
            }
            try
            {
                string val = (string)(myLocLabel.SelectedItem as RadComboBoxItem).Tag;
                theStorageNode.CurrentConfig.Location = val;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnLocLabelChanged] " + e);
            }
        }

        /// <summary>
        /// Accepts names of 1 to 31 characters made of letters, digits, '-', '_' and single
        /// periods, with no period at either end. For example, "Node-01.lab" passes. "node..lab",
        /// ".node", "node." and any 32-character name fail, and so do null, empty and
        /// whitespace-only input.
        /// </summary>
        private bool IsValidHostname(string theHostname)
        {
            if (string.IsNullOrWhiteSpace(theHostname))
            {
                return false;
            }
            if (theHostname.Length > 31)
            {
                return false;
            }
            // Lowercasing first means only the a–z range needs testing for letters.
            char[] charArray = theHostname.ToLower().ToCharArray();
            // Starting as true makes a period at index 0 fail the same test as a doubled period.
            // For ".a", i=0 finds a period with the flag set and returns false.
            bool isLastCharPeriod = true;
            for (int i = 0; i < charArray.Length; i++)
            {
                char c = charArray[i];
                bool isValidChar = false;
                // Any character outside these sets keeps isValidChar false and is rejected at the
                // end of this iteration, unless it is a period.
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    isValidChar = true;
                }
                else if (c == '-' || c == '_')
                {
                    isValidChar = true;
                }

                if (c == '.')
                {
                    if (isLastCharPeriod)
                    {
                        return false;
                    }
                    // This catches a trailing period: for "a.", i=1 gives i+1 == 2 == Length, so
                    // the result is false.
                    if (i == 0 || i + 1 == charArray.Length)
                    {
                        return false;
                    }
                    // The flag makes the next character fail if it is also a period. Any other
                    // character clears it again.
                    isLastCharPeriod = true;
                    isValidChar = true;
                }
                else
                {
                    isLastCharPeriod = false;
                }

                // A space, '@' or a non-ASCII letter ends validation here.
                if (!isValidChar)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the typed label into the object store config, and into the gateway config when a
        /// gateway exists, then colours the box. With ComputerName "srv1" and published label
        /// "srv1", typing "srv2" gives yellow and "srv 2" gives pink. Typing "srv1" again gives
        /// white.
        /// </summary>
        private void OnNodeLabelChanged(object theSender, TextChangedEventArgs theE)
        {
            ServerNode serverNode = Tag as ServerNode;
            ObjectStoreNode objectStoreNode = serverNode.ObjectStoreNode;
            GatewayNode gatewayNode = serverNode.GatewayNode;
            // Without an object store node nothing is copied, including the gateway label, because
            // the return comes first.
            if (objectStoreNode == null)
            {
                return;
            }
            try
            {
                objectStoreNode.CurrentConfig.ServerLabel = myServerLabel.Text;
                if (gatewayNode != null)
                {
                    gatewayNode.CurrentConfig.ServerLabel = myServerLabel.Text;
                }
                // The || means white appears only when the label equals both the computer name and
                // the published label. A difference from either one marks the box as changed.
                if (!objectStoreNode.CurrentConfig.ServerLabel.Equals(serverNode.ComputerName) ||
                    !objectStoreNode.CurrentConfig.ServerLabel.Equals(objectStoreNode.PublishedConfig.ServerLabel))
                {
                    if (!IsValidHostname(objectStoreNode.CurrentConfig.ServerLabel))
                    {
                        myServerLabel.Background = Brushes.LightPink;
                    }
                    else
                    {
                        myServerLabel.Background = Brushes.LightYellow;
                    }
                }
                else
                {
                    myServerLabel.Background = Brushes.White;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnNodeLabelChanged] " + e);
            }
        }

        /// <summary>
        /// The selected item's display text is turned into an ObjectTier via
        /// Common.GetEnumValueFromDescription. Any exception, including a failed lookup that
        /// throws, is only traced and leaves Tier unchanged.
        /// </summary>
        private void OnTierLabelChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                ServerNode serverNode = Tag as ServerNode;
                if (serverNode == null || myTierLabelComboBox.SelectedItem == null)
                {
                    return;
                }
                ObjectStoreNode objectStoreNode = serverNode.ObjectStoreNode;
                var item = myTierLabelComboBox.SelectedItem as RadComboBoxItem;

                objectStoreNode.CurrentConfig.Tier = Common.GetEnumValueFromDescription<TALDERIX.TALDERIXApp.ManagementAPI.ObjectTier>(item.Content.ToString());

            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnTierLabelChanged] " + e);
            }
        }

        /// <summary>
        /// The node overload holds the logic. This handler only resolves the ObjectStoreNode from
        /// Tag.
        /// </summary>
        private void OnDiskWriteCacheChanged(object theSender, RoutedEventArgs theE)
        {
            OnDiskWriteCacheChanged(((ServerNode)Tag).ObjectStoreNode);
        }

        private void OnDiskWriteCacheChanged(ObjectStoreNode theStorageNode)
        {
            // A null IsChecked, the third state of a three-state box, leaves the setting
            // unchanged.
            if (theStorageNode == null || !myDiskWriteCacheEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myDiskWriteCacheEnable.IsChecked.Value)
            {
                theStorageNode.CurrentConfig.IsDiskWriteCacheEnable = true;
            }
            else
            {
                theStorageNode.CurrentConfig.IsDiskWriteCacheEnable = false;
            }
        }

        /// <summary>
        /// Publishes in a fixed order: confirm, then set the OS hostname if the label changed, then
        /// send the object store config, then send the gateway config. Each failure shows a warning
        /// and returns, so later steps are not sent. For example, a rejected storage config means
        /// the gateway config is never sent. The OS hostname, once set, is not rolled back.
        /// </summary>
        private void OnStoragePublish(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // The button stays disabled for the whole publish. The finally block re-enables it
                // on every exit, including the early returns.
                myPublishButton.IsEnabled = false;
                ServerNode origServerNode = Tag as ServerNode;
                ClusterNode clusterNode = origServerNode.ParentNode as ClusterNode;
                ObjectStoreNode objectStoreNode = origServerNode.ObjectStoreNode;
                ObjectStoreClusterNode objectStoreClusterNode = clusterNode.ObjectStoreClusterNode;
                GatewayNode gatewayNode = origServerNode.GatewayNode;
	            GatewayClusterNode gatewayClusterNode = clusterNode.GatewayClusterNode;

                // Ask for confirmation
                ConfirmWindow window = new ConfirmWindow(origServerNode.Name, "Publish configuration", "Are you sure you want to publish new configuration to the server?")
                                           {
                                               WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                               Owner = MainWindow
                                           };
                window.ShowDialog();
                if (!window.IsConfirm)
                {
                    return;
                }
                
	            // If the node label has changed
                // Change hostname on the node if it has been set and changed
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementError managementError = null;
                // The OS hostname is changed only when the label differs from the computer name.
                // An invalid label or a failed SetHostname ends the publish, so no cluster config
                // is sent.
                if (objectStoreNode != null && !objectStoreNode.CurrentConfig.ServerLabel.Equals(origServerNode.ComputerName))
                {
                    if (!IsValidHostname(objectStoreNode.CurrentConfig.ServerLabel))
                    {
                        new WarningWindow(origServerNode.Name, "Publish configuration", "Invalid node name")
                        { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                        return;
                    }
                    // The hostname call goes to the IP address resolved from ServerName, not from
                    // the label being set.
                    managementError = StatusMonitor.BootstrapManagement.SetHostname(
                        Classes.Common.GetIPAddressFromServerName(origServerNode.ServerName),
                        objectStoreNode.CurrentConfig.ServerLabel);
                    if (managementError.Code == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine("[ServerControl::OnStoragePublish] set hostname " + objectStoreNode.CurrentConfig.ServerLabel);
                    }
                    else
                    {
                        new WarningWindow(origServerNode.Name, "Publish configuration", string.Format("Error setting OS hostname: {0}", managementError.Message))
                        { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                        return;
                    }
                }

                // Proceed
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode errorCode;
                if (objectStoreClusterNode != null && objectStoreNode != null)
                {
                    // UseLocation decides which placement field survives. With locations in use,
                    // Altitude is zeroed; otherwise Location is emptied. The edit happens before
                    // CreateServerConfig, so it is part of what is sent.
                    if (objectStoreClusterNode.UseLocation)
                    {
                        objectStoreNode.CurrentConfig.Altitude = 0;
                    }
                    else
                    {
                        objectStoreNode.CurrentConfig.Location = "";
                    }
					// The target server is addressed by ServerName, not by the label.
					errorCode = objectStoreClusterNode.Cluster.SetServerConfig(origServerNode.ServerName, objectStoreNode.CreateServerConfig());
                    if (errorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        new WarningWindow(origServerNode.Name, "Publish configuration", string.Format("Failed to publish storage config: {0}", errorCode))
                        { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                        return;
                    }
                    // This is reached only after a successful send. On failure the method returns
                    // first and both flags keep their values.
                    objectStoreNode.CurrentConfig.IsConfigSet = false;
                    objectStoreNode.PublishedConfig.IsConfigSet = false;
                }
				// This runs whenever the cluster and the server both have a gateway, even if the
				// object store step was skipped because either part was missing.
				if (gatewayClusterNode != null && gatewayNode != null)
				{
					errorCode = gatewayClusterNode.Cluster.SetServerConfig(origServerNode.ServerName, gatewayNode.CreateServerConfig());
					if (errorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
					{
						new WarningWindow(origServerNode.Name, "Publish configuration", string.Format("Failed to publish gateway config: {0}", errorCode))
						{ WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
						return;
					}
					gatewayNode.CurrentConfig.IsConfigSet = false;
					gatewayNode.PublishedConfig.IsConfigSet = false;
				}
              
                // The label background is reset only after every step above has succeeded.
                ClearFields();

                new InfoWindow(origServerNode.Name, "Publish configuration", "Configuration is set")
                { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnStoragePublish] " + e);
            }
            finally
            {
                myPublishButton.IsEnabled = true;
            }
        }

        private void ClearFields()
        {
            myServerLabel.Background = Brushes.White;
        }

        /// <summary>
        /// Restores only the object store config. Gateway edits are reverted separately by
        /// OnGatewayCancel.
        /// </summary>
        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            ServerNode storageNode = Tag as ServerNode;
            ObjectStoreNode node = storageNode.ObjectStoreNode;
            node.CurrentConfig = node.PublishedConfig;
        }

        /// <summary>
        /// Like the other check-box handlers below, this one resolves the node with a direct cast
        /// of Tag. It then passes the node to an overload that copies the box state into one
        /// gateway flag.
        /// </summary>
        private void OnNFSEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnNFSEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnNFSEnableChanged(GatewayNode theGatewayNode)
        {
            // Without a gateway node, or with an indeterminate box, the flag stays as it was. The
            // same rule holds for each gateway toggle that follows.
            if (theGatewayNode == null || !myNFSEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myNFSEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsNFSEnable =  true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsNFSEnable = false;
            }
        }

        private void OnSMBEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnSMBEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnSMBEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !mySMBEnable.IsChecked.HasValue)
            {
                return;
            }
            if (mySMBEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsSMBEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsSMBEnable = false;
            }
        }

        /// <summary>
        /// Same pattern as NFS and SMB: the handler resolves the gateway node and the overload
        /// writes IsOpenStackEnable.
        /// </summary>
        private void OnOpenStackEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnOpenStackEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnOpenStackEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myOpenStackEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myOpenStackEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsOpenStackEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsOpenStackEnable = false;
            }
        }

        private void OnAmazonS3EnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnAmazonS3EnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnAmazonS3EnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myAmazonS3Enable.IsChecked.HasValue)
            {
                return;
            }
            if (myAmazonS3Enable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsAmazonS3Enable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsAmazonS3Enable = false;
            }
        }

        /// <summary>
        /// Same pattern: the overload writes IsISCSIEnable from the box state.
        /// </summary>
        private void OnISCSIEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnISCSIEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnISCSIEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myISCSIEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myISCSIEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsISCSIEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsISCSIEnable = false;
            }
        }

        private void OnRestApiEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnRestApiEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnRestApiEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myRestApiEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myRestApiEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsRestApiEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsRestApiEnable = false;
            }
        }

        /// <summary>
        /// Same pattern: the overload writes IsAsyncReplEnable from the box state.
        /// </summary>
        private void OnAsyncReplEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnAsyncReplEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnAsyncReplEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myAsyncReplEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myAsyncReplEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsAsyncReplEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsAsyncReplEnable = false;
            }
        }

        private void OnNDMPEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnNDMPEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnNDMPEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myNDMPEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myNDMPEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsNDMPEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsNDMPEnable = false;
            }
        }

        /// <summary>
        /// Same pattern: the overload writes IsNNTPEnable from the box state.
        /// </summary>
        private void OnNNTPEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnNNTPEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnNNTPEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myNNTPEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myNNTPEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsNNTPEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsNNTPEnable = false;
            }
        }

        /// <summary>
        /// The handler returns while Tag is null, so nothing is written before a node is attached.
        /// Exceptions from the refresh are traced.
        /// </summary>
        private void OnSelectedCacheModeChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                if (Tag == null)
                {
                    return;
                }
                OnRefreshCache(((ServerNode) Tag).GatewayNode);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnSelectedCacheModeChanged] " + e);
            }
        }

        /// <summary>
        /// Maps the selected cache item to a CacheMode: ReadWrite to ReadWrite, Write to Write, and
        /// the AllFlash item to CacheMode.Disabled. If none of these three items is selected, the
        /// mode is left unchanged.
        /// </summary>
        private void OnRefreshCache(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || myCacheMode.SelectedItem == null)
            {
                return;
            }
            if (myCacheModeReadWrite.IsSelected)
            {
                theGatewayNode.CurrentConfig.CacheMode = TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.ReadWrite;
            }
            else if (myCacheModeWrite.IsSelected)
            {
                theGatewayNode.CurrentConfig.CacheMode = TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Write;
            }
            else if (myCacheModeAllFlash.IsSelected)
            {
                theGatewayNode.CurrentConfig.CacheMode = TALDERIX.TALDERIXApp.ManagementAPI.CacheMode.Disabled;
            }
        }

        /// <summary>
        /// Same check-box pattern as the protocol toggles, here writing IsRamCacheEnable.
        /// </summary>
        private void OnRamCacheEnableChanged(object theSender, RoutedEventArgs theE)
        {
            OnRamCacheEnableChanged(((ServerNode)Tag).GatewayNode);
        }

        private void OnRamCacheEnableChanged(GatewayNode theGatewayNode)
        {
            if (theGatewayNode == null || !myRamCacheEnable.IsChecked.HasValue)
            {
                return;
            }
            if (myRamCacheEnable.IsChecked.Value)
            {
                theGatewayNode.CurrentConfig.IsRamCacheEnable = true;
            }
            else
            {
                theGatewayNode.CurrentConfig.IsRamCacheEnable = false;
            }
        }

        /// <summary>
        /// Publishes only the gateway config, using a begin/end operation instead of the single
        /// SetServerConfig call. Unlike OnStoragePublish, it sets no OS hostname and sends no
        /// object store config.
        /// </summary>
        private void OnGatewayPublish(object theSender, RoutedEventArgs theE)
        {
            try
            {
                myGatewayPublishButton.IsEnabled = false;
                ServerNode origServerNode = Tag as ServerNode;
                ClusterNode clusterNode = origServerNode.ParentNode as ClusterNode;
                GatewayNode gatewayNode = origServerNode.GatewayNode;

                // Ask for confirmation
                ConfirmWindow window = new ConfirmWindow(origServerNode.Name, "Publish configuration", "Are you sure you want to publish new configuration to the server?")
                { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow };
                window.ShowDialog();
                if (!window.IsConfirm)
                {
                    return;
                }

                // This starting value is always replaced by the result of SetServerConfigBegin.
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode managementError = TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None;
                // -- Begin publish gateway confiuration --
                int debugMode = myDebugReadError.IsChecked.Value ? 1 : 0;
                // The debug value is a bit mask: read error sets 1 and write error sets 2. With
                // both boxes checked, Debug becomes 3; with neither, it is 0.
                debugMode |= myDebugWriteError.IsChecked.Value ? 2 : 0;
                gatewayNode.CurrentConfig.Debug = debugMode;
                // SetServerConfigBegin fills this through its out parameter. Every
                // SetServerConfigEnd poll passes the same id.
                ulong configOperationId = 0;
                managementError = clusterNode.GatewayClusterNode.Cluster.SetServerConfigBegin(gatewayNode.ServerName,
                    gatewayNode.CreateServerConfig(), out configOperationId);
                // Begin may finish at once or report Pending. While it does, End is polled
                // with Properties.Settings.Default.DiskTimeoutTime on each call, and the loop ends
                // only when End returns something other than Pending.
                while (managementError == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                {
                    // Common.DoEvents runs before each End poll while the operation is still
                    // Pending.
                    Common.DoEvents();
                    managementError =
                        clusterNode.GatewayClusterNode.Cluster.SetServerConfigEnd(configOperationId,
                            Properties.Settings.Default.DiskTimeoutTime);
                }
                // Any final code other than None, including one returned straight from Begin,
                // shows a warning. CurrentConfig and both IsConfigSet flags are then left as they
                // were.
                if (managementError != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    new WarningWindow(gatewayNode.Name, "Publish configuration", string.Format("Error setting configuration for node {0} error: {1}", origServerNode.Name, managementError))
                    { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                }
                else
                {
                    // Ensure that the run time label is the same as the label
                    gatewayNode.PublishedConfig.ServerLabel = gatewayNode.CurrentConfig.ServerLabel;
                    // These flags are cleared only on success, after the published label has been
                    // synced.
                    gatewayNode.CurrentConfig.IsConfigSet = false;
                    gatewayNode.PublishedConfig.IsConfigSet = false;
                    new InfoWindow(gatewayNode.Name, "Publish configuration", "Configuration set")
                    { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
                }
                // -- End publish gateway configuration --
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnGatewayPublish] " + e);
            }
            finally
            {
                myGatewayPublishButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Gateway counterpart of OnCancel: it copies PublishedConfig over the gateway's
        /// CurrentConfig and leaves the object store config alone.
        /// </summary>
        private void OnGatewayCancel(object theSender, RoutedEventArgs theE)
        {
            GatewayNode node = ((ServerNode)Tag).GatewayNode;
            node.CurrentConfig = node.PublishedConfig;
        }
        /// <summary>
        /// Each selected log entry maps to one target and type pair. Boot maps to Bootstrap/System,
        /// storage to ObjectStore/Traffic, storage stats to ObjectStore/Statistics, gateway stats
        /// to Gateway/Statistics and gateway to Gateway/Traffic. Only myLogInfoList is filled here,
        /// though four lists are cleared.
        /// </summary>
        private void OnRefreshLogs(object theSender, RoutedEventArgs theE)
        {
            // Locking on the Tag object serializes this refresh with any other code that locks the
            // same node.
            lock (Tag)
            {
                try
                {
                    var serverNode = Tag as ServerNode;
                    TALDERIX.TALDERIXApp.ManagementAPI.LogTarget logTarget;
                    TALDERIX.TALDERIXApp.ManagementAPI.LogType logType;

                    if (mySelectedBootLog.IsSelected)
                    {
                        logTarget = TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Bootstrap;
                        logType = TALDERIX.TALDERIXApp.ManagementAPI.LogType.System;
                    }
                    else if (mySelectedStorageLog.IsSelected)
                    {
                        logTarget =  TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.ObjectStore;
                        logType =  TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic;
                    }
                    else if (mySelectedStorageStatsLog.IsSelected)
                    {
                        logTarget =  TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.ObjectStore;
                        logType = TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics;
                    }
                    else if (mySelectedGatewayStatsLog.IsSelected)
                    {
                        logTarget = TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Gateway;
                        logType = TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics;
                    }
                    else if (mySelectedGatewayLog.IsSelected)
                    {
                        logTarget = TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Gateway;
                        logType = TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic;
                    }
                    else
                    {
                        // With no log kind selected, the method returns before the lists are
                        // cleared. The finally block still rebinds, so the earlier results stay
                        // visible.
                        return;
                    }

                    var logFileResult = new List<TALDERIX.TALDERIXApp.ManagementAPI.LogFile>();
                    myLogInfoList.Clear();
                    myBootLogItemList.Clear();                    
                    myTrafficLogItemList.Clear();
                    myStatsLogItemList.Clear();
                    // A server that is not responding leaves all lists empty, and the grid is
                    // rebound empty.
                    if (serverNode.IsResponding)
                    {
                            // GetLogInfo fills logFileResult in place. Each entry's Date and
                            // Length are then copied into a LogInfo tagged with the chosen target
                            // and type.
                            var res = StatusMonitor.BootstrapManagement.GetLogInfo(serverNode.ServerName, logTarget, logType, logFileResult);
                        if (res == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                                myLogInfoGridView.UnselectAll();
                            for (int i = 0; i < logFileResult.Count; i++)
                            {
                                myLogInfoList.Add(new LogInfo(logTarget,logType, logFileResult[i].Date, logFileResult[i].Length));
                            }
                            // Rows are ordered with LogInfo.CompareTime after all of them have
                            // been added.
                            myLogInfoList.Sort(LogInfo.CompareTime);
                        }
                        else
                        {
                            new WarningWindow(serverNode.Name, "Get log info", string.Format("Error getting logs for node {0} error: {1}", serverNode.Name, res))
                            { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception empties all four lists, so the grid never shows partial
                    // results from a failed refresh.
                    myLogInfoList.Clear();
                    myBootLogItemList.Clear();
                    myTrafficLogItemList.Clear();
                    myStatsLogItemList.Clear();
                }
                finally
                {
                    // The same myLogInfoList instance is reused on every call. It is assigned as
                    // ItemsSource once, and later calls only Rebind.
                    if (myLogInfoGridView.ItemsSource == null)
                    {
                        myLogInfoGridView.ItemsSource = myLogInfoList;
                    }
                    else
                    {
                        myLogInfoGridView.Rebind();
                    }
                }
            }
        }
    }
}
