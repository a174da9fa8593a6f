using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using TALDERIX.TALDERIXApp.ManagementAPI;
using ClusterNode = Calbezo.Tools.BraroTix.Classes.ClusterNode;
using ServerNode = Calbezo.Tools.BraroTix.Classes.ServerNode;
using System.Diagnostics;


namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerClusterConfigControl.xaml
    /// </summary>
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Updates the storage-cluster config fields.
        /// </summary>
        /// <param name="theClusterNode">The cluster node.</param>
        internal void UpdateStorageConfigFields(ClusterNode theClusterNode)
        {
            // ServerIPBase holds two bytes shown as "high.low", so 2561 (0x0A01) displays as
            // "10.1". Text fields and up-downs are loaded from PublishedConfig, and the yellow
            // highlight marks where CurrentConfig differs from it.
            var osClusterNode = theClusterNode.ObjectStoreClusterNode;

            // Update Server IP base
            myServerIPBase.Text = (osClusterNode.PublishedConfig.ServerIPBase >> 8) + "." +
                (osClusterNode.PublishedConfig.ServerIPBase & 0xff);

            // Update Heartbeat int
            myStorageHeartbeatInt.Text = osClusterNode.PublishedConfig.HeartbeatInterval.ToString();

            // Update Declare Dead int
            myStorageDeclareDeadInt.Text = osClusterNode.PublishedConfig.DeclareDeadInterval.ToString();

            // Update Delay Healing
            myDelaySelfHealing.Text = osClusterNode.PublishedConfig.DelaySelfHealing.ToString();

            // Change the color of 'Delay Self-healing' textbox according to the values of Published vs Current
            myDelaySelfHealing.Background = osClusterNode.CurrentConfig.DelaySelfHealing != osClusterNode.PublishedConfig.DelaySelfHealing ?
                Brushes.LightYellow : Brushes.White;

            // Update Cluster Replication threads
            myNumReplicationThreadsUpDown.Value = osClusterNode.PublishedConfig.NumReplicationWorkerThreads;

            // Change the color of 'Num replication threads' numericupdown according to the values of Published vs Current
            myNumReplicationThreadsUpDown.Background = osClusterNode.CurrentConfig.NumReplicationWorkerThreads != osClusterNode.PublishedConfig.NumReplicationWorkerThreads ?
                Brushes.LightYellow : Brushes.White;

            // Update Cluster Disk threads
            myNumDiskThreadsUpDown.Value = osClusterNode.PublishedConfig.NumDiskWorkerThreads;

            // Change the color of 'Num disk threads' numericupdown according to the values of Published vs Current
            myNumDiskThreadsUpDown.Background = osClusterNode.CurrentConfig.NumDiskWorkerThreads != osClusterNode.PublishedConfig.NumDiskWorkerThreads ?
                Brushes.LightYellow : Brushes.White;

            // Counted before the lists may be rebuilt; it decides which resilience limits can be
            // chosen.
            var numNodes = osClusterNode.ServerNodeList.Count;

            long newPrimaryNodesChecksum = 0;
            long newSecondaryNodesChecksum = 0;
            foreach (var node in osClusterNode.ServerNodeList.Values)
            {
                if (node.IsPrimary)
                {
                    newPrimaryNodesChecksum += node.IPAddress;
                }
                else
                {
                    newSecondaryNodesChecksum += node.IPAddress;
                }
            }

            // Lists are rebuilt only when the per-role sum of IPAddress values changes. This keeps
            // any swap made by PromoteSecondaryMetroSiteToPrimary, which moves items between the
            // lists without touching the stored sums. A change that leaves both sums equal, such
            // as a renamed node, keeps the existing items and their old text.
            if (newPrimaryNodesChecksum != myPrimaryNodesChecksum ||
                newSecondaryNodesChecksum != mySecondaryNodesChecksum)
            {
                myPrimaryNodesCol.Clear();
                mySecondaryNodesCol.Clear();

                // Stored before building, so the next refresh compares against the lists as built
                // here.
                myPrimaryNodesChecksum = newPrimaryNodesChecksum;
                mySecondaryNodesChecksum = newSecondaryNodesChecksum;

                // Add nodes to primary and secondary lists
                foreach (var node in osClusterNode.ServerNodeList.Values)
                {
                    RadListBoxItem newItem = new RadListBoxItem();

                    StackPanel horStackPanel = new StackPanel();
                    horStackPanel.Orientation = Orientation.Horizontal;
                    horStackPanel.Margin = new Thickness(0, 0, 0, 0);
                    var image = Classes.Resources.GetImage20x20("black/ObjectStore.png");
                    image.Margin = new Thickness(0, -2, 0, -1);
                    image.Height = 16;
                    horStackPanel.Children.Add(image);
                    var textBlock = new TextBlock();
                    textBlock.Text = node.NodeName;
                    textBlock.Margin = new Thickness(2, -3, 0, 0);
                    textBlock.FontSize = 12;
                    horStackPanel.Children.Add(textBlock);

                    newItem.Content = horStackPanel;
                    // Height 18 fits the 16-pixel icon, which its negative margins pull up.
                    newItem.Height = 18;
                    newItem.Margin = new Thickness(0, 0, 0, 0);
                    // The node is kept in Tag so the promote check can look it up again by
                    // IPAddress.
                    newItem.Tag = node;

                    if (node.IsPrimary)
                    {
                        myPrimaryNodesCol.Add(newItem);
                    }
                    else
                    {
                        mySecondaryNodesCol.Add(newItem);
                    }
                }
            }

            // Update Metro Node Placement
            this.myPromoteSecondaryMetroSiteToPrimary.IsEnabled = (mySecondaryNodesCol.Count() > 0);

            // Limit 1 needs at least one node and limit 2 at least two.
            myClusterResilienceLimit1.IsEnabled = numNodes > 0;
            myClusterResilienceLimit2.IsEnabled = numNodes > 1;

            // Update Cluster Resilience Limit
            if (osClusterNode.CurrentConfig.ClusterResilienceLimit == 1)
            {
                // Unlike the other fields, the resilience limit is shown from CurrentConfig, so a
                // chosen but unpublished limit stays selected across refreshes. Any value other
                // than 1 or 2 clears the selection.
                myClusterResilienceLimit1.IsSelected = true;
            }
            else if (osClusterNode.CurrentConfig.ClusterResilienceLimit == 2)
            {
                myClusterResilienceLimit2.IsSelected = true;
            }
            else
            {
                myClusterResilienceLimit.SelectedItem = null;
            }

            // Update Disk Timeout Limit
            myDiskTimeoutLimit.Text = osClusterNode.PublishedConfig.DiskTimeoutLimit.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Update Disk Timeout Alert Limit
            myDiskTimeoutAlertLimit.Text = osClusterNode.PublishedConfig.DiskTimeoutAlertLimit.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Update Allow Auto Balance
            myAllowAutoBalance.IsChecked = osClusterNode.PublishedConfig.AllowAutoBalance;

            // Enable Geo settings only when Level 1 support is enabled for this customer 
            myGeoLabelStackPanel.IsEnabled = theClusterNode.IsLevel1SupportModeEnable;

            // Rack designation shows the rack and row label format pickers, and geo position hides
            // them. Hidden, not Collapsed, keeps their layout space so the panel does not shift.
            if (osClusterNode.UseLocation)
            {
                myRackDesignationItem.IsSelected = true;
                myRackLabelFormatText.Visibility = Visibility.Visible;
                myRackLabelFormat.Visibility = Visibility.Visible;
                myRowLabelFormatText.Visibility = Visibility.Visible;
                myRowLabelFormat.Visibility = Visibility.Visible;

                if (osClusterNode.UseRackLabelAlpha)
                {
                    myRackAlphaItem.IsSelected = true;
                }
                else
                {
                    myRackNumericItem.IsSelected = true;
                }

                if (osClusterNode.UseRowLabelAlpha)
                {
                    myRowAlphaItem.IsSelected = true;
                }
                else
                {
                    myRowNumericItem.IsSelected = true;
                }
            }
            else
            {
                myGeoPosItem.IsSelected = true;
                myRackLabelFormatText.Visibility = Visibility.Hidden;
                myRackLabelFormat.Visibility = Visibility.Hidden;
                myRowLabelFormatText.Visibility = Visibility.Hidden;
                myRowLabelFormat.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handles the nodes drop event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="DragDropCompletedEventArgs"/> instance containing the event data.</param>
        private void OnNodesDrop(object theSender, DragDropCompletedEventArgs theE)
        {
            // Only traces the counts after a drop; nothing here writes a node role or a config
            // value.
            Trace.WriteLine("[ServerClusterConfigControl::OnNodesDrop] - PrimaryNodes=" + myPrimaryNodesCol.Count + ", SecondaryNodes=" + mySecondaryNodesCol.Count);
        }

        /// <summary>
        /// Handles the server IP base changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnServerIPBaseChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // The pattern is not anchored, so "1.2.3" still matches on "1.2"; the split count
                // below rejects it. Each matched part is 0 to 255, so it fits in one byte.
                Regex r = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){1}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");

                if (r.Match(this.myServerIPBase.Text).Success)
                {
                    // With no cluster node assigned, nothing is written and the box keeps its
                    // colour.
                    if (this.myClusterNode == null)
                    {
                        return;
                    }

                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // "10.1" packs as (10 << 8) | 1 = 2561, high byte first, the same order
                        // UpdateStorageConfigFields uses to show it. Text the parse rejects, such
                        // as "-10.1", throws into the catch and turns the box pink.
                        var nums = myServerIPBase.Text.Split('.');
                        if (nums.Length != 2)
                        {
                            throw new Exception();
                        }

                        // Update the current config object with new value
                        currentConfig.CurrentConfig.ServerIPBase = (ushort)((ushort.Parse(nums[0]) << 8) | ushort.Parse(nums[1]));

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myServerIPBase.Background = currentConfig.CurrentConfig.ServerIPBase != currentConfig.PublishedConfig.ServerIPBase ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else
                {
                    myServerIPBase.Background = Brushes.LightPink;
                }
            }
            catch (Exception exc)
            {
                myServerIPBase.Background = Brushes.LightPink;
            }
        }

        /// <summary>
        /// Handles the heartbeat interval changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnHeartbeatIntChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Accepts an optional day count followed by a dot, then h:mm with hours 0 to 23,
                // optional seconds and up to seven fraction digits. "1.02:30:00" is one day and
                // two and a half hours; "0:45" is 45 minutes. Empty text also matches, and
                // TimeSpan.Parse then throws, so the empty catch leaves the box's colour as it
                // was.
                Regex r = new Regex(@"^\s*?(\d+\.)*((0?\d|1\d|2[0-3]):(([0-5]\d)|\d)(:([0-5]\d|\d)(\.\d{1,7})?)?)?\s*$");

                if (r.Match(this.myStorageHeartbeatInt.Text).Success)
                {
                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // Update the current config object with new value
                        var newHeartbeatInt = TimeSpan.Parse(this.myStorageHeartbeatInt.Text);
                        // The heartbeat may equal the current declare-dead interval but must not
                        // exceed it. The check runs on every text change, so an intermediate value
                        // typed along the way can raise the dialog.
                        if (newHeartbeatInt > currentConfig.CurrentConfig.DeclareDeadInterval)
                        {
                            var warningWindow = new WarningWindow(
                                currentConfig.Name,
                                "Heartbeat interval",
                                "'Heartbeat' interval cannot be less than 'Decalre dead' interval")
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = Application.Current.MainWindow
                            };

                            warningWindow.ShowDialog();
                            // On refusal, CurrentConfig and the background keep their previous
                            // state while the box still shows the refused text.
                            return;
                        }
                        else
                        {
                            currentConfig.CurrentConfig.HeartbeatInterval = TimeSpan.Parse(this.myStorageHeartbeatInt.Text);
                        }

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myStorageHeartbeatInt.Background = currentConfig.CurrentConfig.HeartbeatInterval != currentConfig.PublishedConfig.HeartbeatInterval ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else
                {
                    this.myStorageHeartbeatInt.Background = Brushes.LightPink;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the storage declare dead int changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnDeclareDeadIntChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex r = new Regex(@"^\s*?(\d+\.)*((0?\d|1\d|2[0-3]):(([0-5]\d)|\d)(:([0-5]\d|\d)(\.\d{1,7})?)?)?\s*$");

                if (r.Match(this.myStorageDeclareDeadInt.Text).Success)
                {
                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // Update the current config object with new value
                        var newDeclareDeadInt = TimeSpan.Parse(myStorageDeclareDeadInt.Text);
                        // Compared with the current, possibly unpublished heartbeat. A heartbeat
                        // of 00:00:10 needs a declare-dead interval of at least 00:00:20.
                        if (newDeclareDeadInt.TotalSeconds < (currentConfig.CurrentConfig.HeartbeatInterval.TotalSeconds * 2))
                        {
                            new WarningWindow(currentConfig.Name, "Declare dead interval", "'Declare dead' interval should be atleast two times greater than 'Heartbeat' interval")
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = Application.Current.MainWindow
                            }.ShowDialog();
                            return;
                        }
                        else
                        {
                            currentConfig.CurrentConfig.DeclareDeadInterval = newDeclareDeadInt;
                        }

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myStorageDeclareDeadInt.Background = currentConfig.CurrentConfig.DeclareDeadInterval != currentConfig.PublishedConfig.DeclareDeadInterval ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else
                {
                    this.myStorageDeclareDeadInt.Background = Brushes.LightPink;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the cluster grace int changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnClusterGraceIntChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex r = new Regex(@"^\s*?(\d+\.)*((0?\d|1\d|2[0-3]):(([0-5]\d)|\d)(:([0-5]\d|\d)(\.\d{1,7})?)?)?\s*$");

                if (r.Match(this.myDelaySelfHealing.Text).Success)
                {
                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // Update the current config object with new value
                        currentConfig.CurrentConfig.DelaySelfHealing = TimeSpan.Parse(this.myDelaySelfHealing.Text);

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myDelaySelfHealing.Background = currentConfig.CurrentConfig.DelaySelfHealing != currentConfig.PublishedConfig.DelaySelfHealing ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else
                {
                    myDelaySelfHealing.Background = Brushes.LightPink;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the storage num repl threads changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs"/> instance containing the event data.</param>
        private void OnNumReplThreadsUpDownChanged(object theSender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs theE)
        {
            // With no cluster node assigned, value changes write nothing and colour nothing.
            if (this.myClusterNode == null)
            {
                return;
            }

            try
            {
                // Get the current config object being edited
                var currentConfig = myClusterNode.ObjectStoreClusterNode;

                if (currentConfig != null)
                {
                    // Update the current config object with new value
                    currentConfig.CurrentConfig.NumReplicationWorkerThreads = (int)myNumReplicationThreadsUpDown.Value.Value;

                    // Decorate the control so that a user can tell that the selected value is
                    // different from the published value, that means needs to be committed
                    this.myNumReplicationThreadsUpDown.Background = currentConfig.CurrentConfig.NumReplicationWorkerThreads != currentConfig.PublishedConfig.NumReplicationWorkerThreads ?
                        Brushes.LightYellow : Brushes.White;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the storage num disk threads changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs"/> instance containing the event data.</param>
        private void OnNumDiskThreadsUpDownChanged(object theSender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs theE)
        {
            if (this.myClusterNode == null)
            {
                return;
            }

            try
            {
                // Get the current config object being edited
                var currentConfig = myClusterNode.ObjectStoreClusterNode;

                if (currentConfig != null)
                {
                    // Update the current config object with new value
                    currentConfig.CurrentConfig.NumDiskWorkerThreads = (int)myNumDiskThreadsUpDown.Value.Value;

                    // Decorate the control so that a user can tell that the selected value is
                    // different from the published value, that means needs to be committed
                    this.myNumDiskThreadsUpDown.Background = currentConfig.CurrentConfig.NumDiskWorkerThreads != currentConfig.PublishedConfig.NumDiskWorkerThreads ?
                        Brushes.LightYellow : Brushes.White;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the NodePosChanged event of the OnNodePosChanged control.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnNodePosChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

            if (objectStoreClusterNode == null)
            {
                return;
            }

            // The Tag strings must match the tags on the picker's items; any other tag changes
            // nothing. This setting is written straight to the cluster node, not to CurrentConfig,
            // so it gets no unsaved highlight.
            string type = (myNodePosMethod.SelectedItem as RadComboBoxItem).Tag as string;
            if (type == "Rack")
            {
                objectStoreClusterNode.UseLocation = true;
                myRackLabelFormatText.Visibility = Visibility.Visible;
                myRackLabelFormat.Visibility = Visibility.Visible;
                myRowLabelFormatText.Visibility = Visibility.Visible;
                myRowLabelFormat.Visibility = Visibility.Visible;
            }
            else if (type == "Geo")
            {
                objectStoreClusterNode.UseLocation = false;
                myRackLabelFormatText.Visibility = Visibility.Hidden;
                myRackLabelFormat.Visibility = Visibility.Hidden;
                myRowLabelFormatText.Visibility = Visibility.Hidden;
                myRowLabelFormat.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Handles the RackLabelFormatChanged event of the OnRackLabelFormatChanged control.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnRackLabelFormatChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
            if (objectStoreClusterNode == null)
            {
                return;
            }

            // Only "Alpha" and "Numeric" tags change the rack label format; like the placement
            // method, it bypasses CurrentConfig.
            string type = (myRackLabelFormat.SelectedItem as RadComboBoxItem).Tag as string;
            if (type == "Alpha")
            {
                objectStoreClusterNode.UseRackLabelAlpha = true;
            }
            else if (type == "Numeric")
            {
                objectStoreClusterNode.UseRackLabelAlpha = false;
            }
        }

        /// <summary>
        /// Handles the RowLabelFormatChanged event of the OnRowLabelFormatChanged control.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnRowLabelFormatChanged(object theSender, SelectionChangedEventArgs theE)
        {
            var objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
            if (objectStoreClusterNode == null)
            {
                return;
            }

            // Same tag rule as the rack label format.
            string type = (myRowLabelFormat.SelectedItem as RadComboBoxItem).Tag as string;
            if (type == "Alpha")
            {
                objectStoreClusterNode.UseRowLabelAlpha = true;
            }
            else if (type == "Numeric")
            {
                objectStoreClusterNode.UseRowLabelAlpha = false;
            }
        }

        /// <summary>
        /// Handles the cluster resilience limit changed.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="SelectionChangedEventArgs" /> instance containing the event data.</param>
        private void OnClusterResilienceLimitChanged(object theSender, SelectionChangedEventArgs theE)
        {
            // Get the object store and gateway cluster nodes
            var objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
            var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;

            if (objectStoreClusterNode != null)
            {
                // If neither option is selected, as after the selection is cleared on refresh, the
                // stored limit stays unchanged.
                if (myClusterResilienceLimit1.IsSelected)
                {
                    objectStoreClusterNode.CurrentConfig.ClusterResilienceLimit = 1;
                }
                else if (myClusterResilienceLimit2.IsSelected)
                {
                    objectStoreClusterNode.CurrentConfig.ClusterResilienceLimit = 2;
                }
            }
        }

        /// <summary>
        /// Handles the storage disk timeout limit changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnDiskTimeoutLimitChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Digits only, so signs and spaces turn the box pink. A number too large for Int32
                // throws in Convert.ToInt32 and is traced.
                Regex r = new Regex(@"^[0-9]+$");

                if (r.Match(this.myDiskTimeoutLimit.Text).Success)
                {
                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // Update the current config object with new value
                        currentConfig.CurrentConfig.DiskTimeoutLimit = Convert.ToInt32(this.myDiskTimeoutLimit.Text, System.Globalization.CultureInfo.InvariantCulture);

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myDiskTimeoutLimit.Background = currentConfig.CurrentConfig.DiskTimeoutLimit != currentConfig.PublishedConfig.DiskTimeoutLimit ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else if (!String.IsNullOrEmpty(myDiskTimeoutLimit.Text))
                {
                    myDiskTimeoutLimit.Background = Brushes.LightPink;
                }
                else
                {
                    // An empty box is shown white and leaves the last accepted value in
                    // CurrentConfig.
                    myDiskTimeoutLimit.Background = Brushes.White;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        /// <summary>
        /// Handles the storage disk timeout alert limit changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
        private void OnDiskTimeoutAlertLimitChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex r = new Regex(@"^[0-9]+$");

                if (r.Match(this.myDiskTimeoutAlertLimit.Text).Success)
                {
                    // Get the current config object being edited
                    var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                    if (currentConfig != null)
                    {
                        // Update the current config object with new value
                        currentConfig.CurrentConfig.DiskTimeoutAlertLimit = Convert.ToInt32(this.myDiskTimeoutAlertLimit.Text, System.Globalization.CultureInfo.InvariantCulture);

                        // Decorate the control so that a user can tell that the selected value is
                        // different from the published value, that means needs to be committed
                        this.myDiskTimeoutAlertLimit.Background = currentConfig.CurrentConfig.DiskTimeoutAlertLimit != currentConfig.PublishedConfig.DiskTimeoutAlertLimit ?
                            Brushes.LightYellow : Brushes.White;
                    }
                }
                else if (!String.IsNullOrEmpty(myDiskTimeoutAlertLimit.Text))
                {
                    myDiskTimeoutAlertLimit.Background = Brushes.LightPink;
                }
                else
                {
                    myDiskTimeoutAlertLimit.Background = Brushes.White;
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Handles the allow auto balance checkbox state changed event.
        /// </summary>
        /// <param name="theSender">The sender.</param>
        /// <param name="theE">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAllowAutoBalanceChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // Get the current config object being edited
                var currentConfig = this.myClusterNode.ObjectStoreClusterNode;

                if (currentConfig != null)
                {
                    // Update the current config object with new value
                    currentConfig.CurrentConfig.AllowAutoBalance = (bool)this.myAllowAutoBalance.IsChecked;

                    // Decorate the control so that a user can tell that the selected value is
                    // different from the published value, that means needs to be committed
                    myAllowAutoBalance.Background = currentConfig.CurrentConfig.AllowAutoBalance != currentConfig.PublishedConfig.AllowAutoBalance ?
                        Brushes.LightYellow : Brushes.White;
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnAllowAutoBalanceChanged] " + ex);
            }
        }

        /// <summary>
        /// Promotes the secondary metro site to primary by swapping the primary and secondary node lists.
        /// </summary>
        /// <returns><c>true</c> if the node lists were swapped; otherwise <c>false</c>.</returns>
        private bool PromoteSecondaryMetroSiteToPrimary()
        {
            try
            {
                // Check the primary nodes
                foreach (var node in this.myPrimaryNodesCol)
                {
                    var serverNode = node.Tag as ServerNode;
                    if (serverNode != null)
                    {
                        var theNode = myClusterNode.FindServerNode(serverNode.IPAddress);
                        if (theNode != null)
                        {
                            Trace.WriteLine("[ServerClusterConfigControl::PromoteSecondaryMetroSiteToPrimary] Refreshed " + theNode.Address + " (" + theNode.NodeName + ")- IsResponding:" + theNode.IsResponding.ToString() + " " + theNode.GatewayNode.Management.NodeState + "/" + theNode.ObjectStoreNode.Management.NodeState);
                            if (theNode.IsResponding)
                            {
                                if (theNode.GatewayNode.Management.NodeState == NodeState.Online ||
                                    theNode.ObjectStoreNode.Management.NodeState == NodeState.Online)
                                {
                                    new WarningWindow(
                                    myClusterNode.Name, "Metro", "All nodes in the primary site have to be offline (or inaccessible) and all nodes in the secondary site have to be offline and healthy before using this option.")
                                    {
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Owner = Application.Current.MainWindow
                                    }.ShowDialog();

                                    // Flips the toggle back so it agrees with the lists, which
                                    // were not swapped.
                                    this.myPromoteSecondaryMetroSiteToPrimary.IsChecked = !this.myPromoteSecondaryMetroSiteToPrimary.IsChecked;

                                    return false;
                                }
                            }
                        }
                    }
                }

                // Check the secondary nodes
                foreach (var node in this.mySecondaryNodesCol)
                {
                    var serverNode = node.Tag as ServerNode;
                    if (serverNode != null)
                    {
                        var theNode = myClusterNode.FindServerNode(serverNode.IPAddress);
                        if (theNode != null)
                        {
                            Trace.WriteLine("[ServerClusterConfigControl::PromoteSecondaryMetroSiteToPrimary] Refreshed " + theNode.Address + " (" + theNode.NodeName + ")- IsResponding:" + theNode.IsResponding.ToString() + " " + theNode.GatewayNode.Management.NodeState + "/" + theNode.ObjectStoreNode.Management.NodeState);
                            if (!theNode.IsResponding ||
                                (theNode.GatewayNode.Management.NodeState != NodeState.Offline || theNode.ObjectStoreNode.Management.NodeState != NodeState.Offline))
                            {
                                new WarningWindow(
                                    myClusterNode.Name, "Metro", "All nodes in the primary site have to be offline (or inaccessible) and all nodes in the secondary site have to be offline and healthy before using this option.")
                                {
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Owner = Application.Current.MainWindow
                                }.ShowDialog();

                                this.myPromoteSecondaryMetroSiteToPrimary.IsChecked = !this.myPromoteSecondaryMetroSiteToPrimary.IsChecked;

                                return false;
                            }
                        }
                    }
                }

                // Switch nodes
                if (this.myPromoteSecondaryMetroSiteToPrimary.IsChecked.Value)
                {
                    // A snapshot is needed because Clear empties the collection whose items still
                    // have to move to the other list.
                    var temp = new ObservableCollection<RadListBoxItem>(this.myPrimaryNodesCol);
                    this.myPrimaryNodesCol.Clear();
                    foreach (var node in this.mySecondaryNodesCol)
                    {
                        this.myPrimaryNodesCol.Add(node);
                    }
                    this.mySecondaryNodesCol.Clear();
                    foreach (var node in temp)
                    {
                        this.mySecondaryNodesCol.Add(node);
                    }
                }
                else
                {
                    var temp = new ObservableCollection<RadListBoxItem>(this.mySecondaryNodesCol);
                    this.mySecondaryNodesCol.Clear();
                    foreach (var node in this.myPrimaryNodesCol)
                    {
                        this.mySecondaryNodesCol.Add(node);
                    }
                    this.myPrimaryNodesCol.Clear();
                    foreach (var node in temp)
                    {
                        this.myPrimaryNodesCol.Add(node);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::PromoteSecondaryMetroSiteToPrimary] " + ex);
                return false;
            }

            // Reached only after the two lists were exchanged.
            return true;
        }
    }
}
