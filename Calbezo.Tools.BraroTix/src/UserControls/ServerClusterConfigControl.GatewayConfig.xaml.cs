/*
 * Mirrors a cluster's gateway settings into the editing controls and writes each edit back into
 * the gateway's CurrentConfig. UpdateGatewayConfigFields fills every control from CurrentConfig
 * and sets each background by comparing CurrentConfig with PublishedConfig: LightYellow means the
 * value differs, White (LightGray for sliders) means it matches. The change handlers work the
 * other way: they read one control, store the value in
 * myClusterNode.GatewayClusterNode.CurrentConfig and recompute that control's colour with the same
 * comparison. Invalid text turns a box LightPink, and exceptions in the handlers are traced or
 * swallowed rather than shown. Two handlers instead run the root and cluster password dialogs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Telerik.Windows.Controls;
using MessageBox = System.Windows.MessageBox;
using System.Net.NetworkInformation;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Refreshes every gateway control from theClusterNode's gateway, also deciding which
        /// controls are enabled or visible from the license, the support mode, the metro flag and
        /// the file-system count.
        /// </summary>
        internal void UpdateGatewayConfigFields(ClusterNode theClusterNode)
        {
            var gateway = theClusterNode.GatewayClusterNode;
            bool isSingleIP = true;
            // isSingleIP becomes false as soon as any server node has a GatewayNode whose
            // IsSingleIP is false; nodes with a null GatewayNode are ignored, so an empty node
            // list leaves it true and keeps the GARP box disabled below.
            foreach (var node in gateway.ServerNodeList.Values)
            {
                if (node.GatewayNode != null && !node.GatewayNode.IsSingleIP)
                {
                    isSingleIP = false;
                }
            }
            // Both the gateway thread settings and the cache settings can be edited only while
            // level-1 support mode is enabled on the node.
            myGatewayThreadsStackPanel.IsEnabled = theClusterNode.IsLevel1SupportModeEnable;
            myCacheStackPanel.IsEnabled = theClusterNode.IsLevel1SupportModeEnable;


            myHeartbeatInt.Text = gateway.CurrentConfig.HeartbeatInterval.ToString();
            myDeclareDeadInt.Text = gateway.CurrentConfig.DeclareDeadInterval.ToString();

            // The combo index is taken as the replica count itself, while OnCacheReplicasChanged
            // reads the count from the selected item's Tag, so the item at index n must carry the
            // Tag "n" for the two directions to agree.
            myCacheReplicas.SelectedIndex = gateway.CurrentConfig.NumCacheReplicas;
            myCacheReplicas.Background = gateway.CurrentConfig.NumCacheReplicas == gateway.PublishedConfig.NumCacheReplicas ? Brushes.White : Brushes.LightYellow;
            // The license is read from the myClusterNode field, not from theClusterNode parameter,
            // here and for the two check boxes below.
            myCacheReplicas.IsEnabled = !myClusterNode.License.IsCOS;

            myVirtualIpEnable.IsChecked = gateway.CurrentConfig.VirtualIpEnable;
            myVirtualIpEnable.Background = gateway.CurrentConfig.VirtualIpEnable == gateway.PublishedConfig.VirtualIpEnable ? Brushes.White : Brushes.LightYellow;
            myVirtualIpEnable.IsEnabled = !myClusterNode.License.IsCOS;

            myGarpEnable.IsChecked = gateway.CurrentConfig.GarpEnable;
            myGarpEnable.Background = gateway.CurrentConfig.GarpEnable == gateway.PublishedConfig.GarpEnable ? Brushes.White : Brushes.LightYellow;
            // GARP can be toggled only when virtual IP is on, at least one node is not single-IP,
            // and the license is not COS.
            myGarpEnable.IsEnabled = gateway.CurrentConfig.VirtualIpEnable && !isSingleIP && !myClusterNode.License.IsCOS;

            myMetroCacheReplicaEnable.IsChecked = gateway.CurrentConfig.MetroCacheReplicaEnable;
            myMetroCacheReplicaEnable.Background = gateway.CurrentConfig.MetroCacheReplicaEnable == gateway.PublishedConfig.MetroCacheReplicaEnable ? Brushes.White : Brushes.LightYellow;
            myMetroCacheReplicaEnable.Visibility = theClusterNode.IsMetro ? Visibility.Visible : Visibility.Collapsed;

            // Seconds are truncated to whole numbers for the slider and for the comparison, so
            // 90.5 s current against 90 s published still shows the unchanged colour.
            myCacheDestageInterval.Value = (int)gateway.CurrentConfig.CacheWriteInterval.TotalSeconds;
            myCacheDestageInterval.Background = (int)gateway.CurrentConfig.CacheWriteInterval.TotalSeconds == (int)gateway.PublishedConfig.CacheWriteInterval.TotalSeconds ? Brushes.LightGray : Brushes.LightYellow;

            myCacheWriteLimitSlider.Value = gateway.CurrentConfig.CacheWriteLimit;
            myCacheWriteLimitSlider.Background = gateway.CurrentConfig.CacheWriteLimit == gateway.PublishedConfig.CacheWriteLimit ? Brushes.LightGray : Brushes.LightYellow;

            // The age limit is shown and compared in whole minutes; OnCacheAgeLimitChanged stores
            // it back the same way.
            myCacheAgeLimitSlider.Value = (int)gateway.CurrentConfig.CacheAgeLimit.TotalMinutes;
            myCacheAgeLimitSlider.Background = (int)gateway.CurrentConfig.CacheAgeLimit.TotalMinutes == (int)gateway.PublishedConfig.CacheAgeLimit.TotalMinutes ? Brushes.LightGray : Brushes.LightYellow;

            myNumQueueDepthPerThreadsUpDown.Value = gateway.CurrentConfig.NumQueueDepthPerThread;
            myNumQueueDepthPerThreadsUpDown.Background = gateway.CurrentConfig.NumQueueDepthPerThread == gateway.PublishedConfig.NumQueueDepthPerThread ? Brushes.White : Brushes.LightYellow;

            myNumProtocolThreadsUpDown.Value = gateway.CurrentConfig.NumProtocolThreads;
            myNumProtocolThreadsUpDown.Background = gateway.CurrentConfig.NumProtocolThreads == gateway.PublishedConfig.NumProtocolThreads ? Brushes.White : Brushes.LightYellow;

            myNumWebThreadsUpDown.Value = gateway.CurrentConfig.NumWebThreads;
            myNumWebThreadsUpDown.Background = gateway.CurrentConfig.NumWebThreads == gateway.PublishedConfig.NumWebThreads ? Brushes.White : Brushes.LightYellow;

            myNumFileSystemThreadsUpDown.Value = gateway.CurrentConfig.NumFilesystemThreads;
            myNumFileSystemThreadsUpDown.Background = gateway.CurrentConfig.NumFilesystemThreads == gateway.PublishedConfig.NumFilesystemThreads ? Brushes.White : Brushes.LightYellow;

            myNumCacheThreadsUpDown.Value = gateway.CurrentConfig.NumCacheThreads;
            myNumCacheThreadsUpDown.Background = gateway.CurrentConfig.NumCacheThreads == gateway.PublishedConfig.NumCacheThreads ? Brushes.White : Brushes.LightYellow;

            // The antivirus list is rebuilt from scratch on each refresh, so items from an earlier
            // node never remain.
            myGatewayAntivirusServersCol.Clear();
            if (gateway.CurrentConfig.AntivirusConnection != null)
            {
                // A single entry with no separator gets a trailing ';' appended, and this change
                // is written back into CurrentConfig. For example, "srvA" becomes "srvA;", splits
                // into "srvA" and "", and yields one list item because empty parts are skipped.
                if (!gateway.CurrentConfig.AntivirusConnection.Contains(';') && gateway.CurrentConfig.AntivirusConnection.Length > 1)
                {
                    gateway.CurrentConfig.AntivirusConnection += ";";
                }
                var addrs = gateway.CurrentConfig.AntivirusConnection.Split(new char[] { ';' }).ToList();
                foreach (var addr in addrs)
                {
                    if (!string.IsNullOrEmpty(addr))
                    {
                        var avServer = new AntivirusServer(addr);
                        myGatewayAntivirusServersCol.Add(this.GetAntivirusRadListBoxItem(avServer));
                    }
                }
            }
            myGatewayAntivirusEnable.IsChecked = gateway.CurrentConfig.AntivirusEnable;
            myGatewayAntivirusEnable.Background = gateway.CurrentConfig.AntivirusEnable == gateway.PublishedConfig.AntivirusEnable ? Brushes.White : Brushes.LightYellow;
            // A stored timeout of 0 is shown as 30 on the slider, but the colour below compares
            // the raw stored values, so 0 against 0 still counts as unchanged.
            myGatewayAntivirusInlineTimeoutSlider.Value = gateway.CurrentConfig.AntivirusTimeout != 0 ? gateway.CurrentConfig.AntivirusTimeout : 30;
            myGatewayAntivirusInlineTimeoutSlider.Background = gateway.CurrentConfig.AntivirusTimeout == gateway.PublishedConfig.AntivirusTimeout ? Brushes.LightGray : Brushes.LightYellow;
            // The background-scan timeout works the same way, with 200 shown when the stored value
            // is 0.
            myGatewayAntivirusBackgroundTimeoutSlider.Value = gateway.CurrentConfig.AntivirusTimeoutBackgroundScan != 0 ? gateway.CurrentConfig.AntivirusTimeoutBackgroundScan : 200;
            myGatewayAntivirusBackgroundTimeoutSlider.Background = gateway.CurrentConfig.AntivirusTimeoutBackgroundScan == gateway.PublishedConfig.AntivirusTimeoutBackgroundScan ? Brushes.LightGray : Brushes.LightYellow;
            // Only bit 0 of the security level drives the require-scan box; a level of 3 checks it
            // and a level of 2 leaves it clear. The colour compares bit 0 of the current and
            // published levels.
            myGatewayAntivirusSecurityLevelRequireScan.IsChecked = ((int)(gateway.CurrentConfig.AntivirusSecurityLevel) & 1) == 1;
            myGatewayAntivirusSecurityLevelRequireScan.Background = ((int)(gateway.CurrentConfig.AntivirusSecurityLevel) & 1) == 1 == (((int)(gateway.PublishedConfig.AntivirusSecurityLevel) & 1) == 1) ? Brushes.White : Brushes.LightYellow;

            myCosSecure.IsChecked = gateway.CurrentConfig.CosSecure;
            myCosSecure.Background = gateway.CurrentConfig.CosSecure == gateway.PublishedConfig.CosSecure ? Brushes.White : Brushes.LightYellow;
            // The COS text fields are compared with string equality, so a null published value
            // against an empty current value counts as changed.
            myCosHostName.Text = gateway.CurrentConfig.CosHostName;
            myCosHostName.Background = gateway.CurrentConfig.CosHostName == gateway.PublishedConfig.CosHostName ? Brushes.White : Brushes.LightYellow;
            myCosPort.Text = gateway.CurrentConfig.CosPort.ToString();
            myCosPort.Background = gateway.CurrentConfig.CosPort == gateway.PublishedConfig.CosPort ? Brushes.White : Brushes.LightYellow;
            myCosAccessKey.Text = gateway.CurrentConfig.CosAccessKey;
            myCosAccessKey.Background = gateway.CurrentConfig.CosAccessKey == gateway.PublishedConfig.CosAccessKey ? Brushes.White : Brushes.LightYellow;
            myCosSecretKey.Text = gateway.CurrentConfig.CosSecretKey;
            myCosSecretKey.Background = gateway.CurrentConfig.CosSecretKey == gateway.PublishedConfig.CosSecretKey ? Brushes.White : Brushes.LightYellow;
            myCosBucketName.Text = gateway.CurrentConfig.CosBucketName;
            myCosBucketName.Background = gateway.CurrentConfig.CosBucketName == gateway.PublishedConfig.CosBucketName ? Brushes.White : Brushes.LightYellow;

            // The thresholds are 1024×1024, 512×1024 and 256×1024, matching the item names. The
            // first threshold the size reaches picks the item: 300000 is at least 262144 but below
            // 524288, so the 256 item is selected. Anything under 262144, including 0, selects
            // 128.
            if (gateway.CurrentConfig.StorageBlockSize >= 1048576)
            {
                myCosBlockSize1024.IsSelected = true;
            }
            else if (gateway.CurrentConfig.StorageBlockSize >= 524288)
            {
                myCosBlockSize512.IsSelected = true;
            }
            else if (gateway.CurrentConfig.StorageBlockSize >= 262144)
            {
                myCosBlockSize256.IsSelected = true;
            }
            else
            {
                myCosBlockSize128.IsSelected = true;
            }

            // The block size can only be changed while the node has no file systems.
            myCosBlockSize.IsEnabled = theClusterNode.NumFileSystem == 0;
            myCosBlockSize.Background = gateway.CurrentConfig.StorageBlockSize == gateway.PublishedConfig.StorageBlockSize ? Brushes.White : Brushes.LightYellow;
        }

        /// <summary>
        /// Validates the heartbeat text as a TimeSpan and stores it in CurrentConfig. Text that
        /// fails the pattern turns pink and stores nothing.
        /// </summary>
        private void OnGatewayHeartbeatIntChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // The pattern accepts an optional run of "digits." day prefixes, hours 0–23,
                // minutes 0–59, optional seconds 0–59 and up to seven fraction digits. "0:30"
                // passes and parses as 30 minutes, and "1.02:03:04" passes as 1 day 2 h 3 m 4 s. A
                // bare "5" fails because the day part needs its dot.
                Regex r = new Regex(@"^\s*?(\d+\.)*((0?\d|1\d|2[0-3]):(([0-5]\d)|\d)(:([0-5]\d|\d)(\.\d{1,7})?)?)?\s*$");
                // The time part of the pattern is optional, so blank or whitespace-only text also
                // matches. TimeSpan.Parse then throws, the catch only traces it, and the colour
                // stays as it was.
                if (r.Match(myHeartbeatInt.Text).Success)
                {
                    var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                    // Without a gateway the valid text is neither stored nor recoloured.
                    if (gatewayClusterNode != null)
                    {
                        var newTimeoutValue = TimeSpan.Parse(this.myHeartbeatInt.Text);
                        gatewayClusterNode.CurrentConfig.HeartbeatInterval = newTimeoutValue;
                        this.myHeartbeatInt.Background = gatewayClusterNode.CurrentConfig.HeartbeatInterval == gatewayClusterNode.PublishedConfig.HeartbeatInterval ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else
                {
                    this.myHeartbeatInt.Background = Brushes.LightPink;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayHeartbeatIntChanged] " + e);
            }
        }

        /// <summary>
        /// Same validation, storage and colouring as the heartbeat handler, applied to the
        /// declare-dead interval.
        /// </summary>
        private void OnGatewayDeclareDeadIntChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex r = new Regex(@"^\s*?(\d+\.)*((0?\d|1\d|2[0-3]):(([0-5]\d)|\d)(:([0-5]\d|\d)(\.\d{1,7})?)?)?\s*$");
                if (r.Match(myDeclareDeadInt.Text).Success)
                {
                    var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                    if (gatewayClusterNode != null)
                    {
                        gatewayClusterNode.CurrentConfig.DeclareDeadInterval = TimeSpan.Parse(this.myDeclareDeadInt.Text);
                        this.myDeclareDeadInt.Background = gatewayClusterNode.CurrentConfig.DeclareDeadInterval == gatewayClusterNode.PublishedConfig.DeclareDeadInterval ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else
                {
                    this.myDeclareDeadInt.Background = Brushes.LightPink;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayDeclareDeadIntChanged] " + e);
            }
        }

        private void OnCacheReplicasChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                // Returns early when no cluster node is assigned yet, so a selection change raised
                // before then does nothing.
                if (this.myClusterNode == null)
                {
                    return;
                }
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // If no item is selected or the Tag is not an integer string, this throws, the
                    // exception is only traced, and CurrentConfig keeps its old count.
                    gatewayClusterNode.CurrentConfig.NumCacheReplicas = int.Parse((myCacheReplicas.SelectedItem as RadComboBoxItem).Tag as string);
                    this.myCacheReplicas.Background = gatewayClusterNode.CurrentConfig.NumCacheReplicas == gatewayClusterNode.PublishedConfig.NumCacheReplicas ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCacheReplicasChanged] " + e);
            }
        }

        /// <summary>
        /// Lets virtual IP change only when every server node is either not responding or not
        /// Online. Otherwise it shows a notice and puts the check box back to the published value.
        /// </summary>
        private void OnVirtualIpEnableClick(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    var size = 0;
                    // size counts the nodes that are down, meaning not responding or in any state
                    // other than Online; the toggle is allowed only when that count equals the
                    // total number of nodes.
                    foreach (var node in this.myClusterNode.ServerNodeList.Values)
                    {
                        // A node with a null GatewayNode throws here; the catch only traces it, so
                        // the revert below is skipped and the click stands.
                        if (!node.GatewayNode.Management.IsResponding || node.GatewayNode.Management.NodeState != NodeState.Online)
                        {
                            size++;
                        }
                    }
                    if (size != this.myClusterNode.ServerNodeList.Count)
                    {
                        // The dialog is modal, so the revert below runs only after the user closes
                        // it.
                        new WarningWindow("Config Server", "Notice", "To enable/disable the virtual IP option, please first take offline all nodes in the cluster.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this}.ShowDialog();
                        Trace.WriteLine("[OnVirtualIpEnableClick] revert virtualip to " + gatewayClusterNode.PublishedConfig.VirtualIpEnable.ToString());
                        // Reverts to PublishedConfig, not to the previous CurrentConfig value, so
                        // any earlier unpublished edit to this flag is dropped from the box.
                        this.myVirtualIpEnable.IsChecked = gatewayClusterNode.PublishedConfig.VirtualIpEnable;
                        this.myVirtualIpEnable.Background = gatewayClusterNode.CurrentConfig.VirtualIpEnable == gatewayClusterNode.PublishedConfig.VirtualIpEnable ? Brushes.White : Brushes.LightYellow;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnVirtualIpEnableClick] " + e);
            }
        }

        /// <summary>
        /// Stores the check box state into CurrentConfig and recolours it. IsChecked.Value throws
        /// if the box is ever in the indeterminate state; that exception is only traced.
        /// </summary>
        private void OnVirtualIpEnableChanged(object theSender, RoutedEventArgs theE)
        {
            Trace.WriteLine("[OnVirtualIpEnableChanged] setting virtualip to " + this.myVirtualIpEnable.IsChecked);
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.VirtualIpEnable = myVirtualIpEnable.IsChecked.Value;
                    this.myVirtualIpEnable.Background = gatewayClusterNode.CurrentConfig.VirtualIpEnable == gatewayClusterNode.PublishedConfig.VirtualIpEnable ? Brushes.White : Brushes.LightYellow;
                    // Here the GARP box's enabled state follows the virtual IP flag alone, while
                    // UpdateGatewayConfigFields also checks the single-IP and COS conditions.
                    this.myGarpEnable.IsEnabled = gatewayClusterNode.CurrentConfig.VirtualIpEnable;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnVirtualIpEnableChanged] " + e);
            }
        }

        /// <summary>
        /// Copies the GARP check box into CurrentConfig and recolours it against the published
        /// value.
        /// </summary>
        private void OnGarpEnableChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.GarpEnable = myGarpEnable.IsChecked.Value;
                    myGarpEnable.Background = gatewayClusterNode.CurrentConfig.GarpEnable == gatewayClusterNode.PublishedConfig.GarpEnable ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGarpEnableChanged] " + e);
            }
        }

        /// <summary>
        /// Copies the metro cache replica check box into CurrentConfig. The box itself is visible
        /// only on metro nodes.
        /// </summary>
        private void OnMetroCacheReplicaEnableChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.MetroCacheReplicaEnable = myMetroCacheReplicaEnable.IsChecked.Value;
                    myMetroCacheReplicaEnable.Background = gatewayClusterNode.CurrentConfig.MetroCacheReplicaEnable == gatewayClusterNode.PublishedConfig.MetroCacheReplicaEnable ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnMetroCacheReplicaEnableChanged] " + e);
            }
        }

        /// <summary>
        /// Stores the slider value as whole seconds and updates the tooltip and the label text to
        /// match.
        /// </summary>
        private void OnCacheDestageIntervalChanged(object theSender, RoutedPropertyChangedEventArgs<double> theE)
        {
            try
            {
                if (this.myClusterNode == null)
                {
                    return;
                }
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // Values below 1 are clamped to 1 and larger values are truncated: 0.4 becomes
                    // 1 s and 7.9 becomes 7 s, so the stored interval is never zero.
                    var cacheDestageInterval = theE.NewValue < 1 ? 1 : (int)theE.NewValue;
                    gatewayClusterNode.CurrentConfig.CacheWriteInterval = new TimeSpan(0, 0, cacheDestageInterval);
                    myCacheDestageInterval.Background = (int)gatewayClusterNode.CurrentConfig.CacheWriteInterval.TotalSeconds == (int)gatewayClusterNode.PublishedConfig.CacheWriteInterval.TotalSeconds ? Brushes.LightGray : Brushes.LightYellow;
                    myCacheDestageInterval.ToolTip = "Current value: " + cacheDestageInterval + " sec";
                    myCacheDestageIntervalText.Text = "Cache destage interval: " + cacheDestageInterval + " sec";
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCacheDestageIntervalChanged] " + e);
            }
        }

        /// <summary>
        /// Stores the write limit as a truncated integer percentage, so 79.6 is stored and shown as
        /// 79%. Unlike the interval sliders, there is no lower clamp.
        /// </summary>
        private void OnCacheWriteLimitChanged(object theSender, RoutedPropertyChangedEventArgs<double> theE)
        {
            try
            {
                if (this.myClusterNode == null)
                {
                    return;
                }
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    var cacheWriteLimit = (int)theE.NewValue;
                    gatewayClusterNode.CurrentConfig.CacheWriteLimit = cacheWriteLimit;
                    myCacheWriteLimitSlider.Background = gatewayClusterNode.CurrentConfig.CacheWriteLimit == gatewayClusterNode.PublishedConfig.CacheWriteLimit ? Brushes.LightGray : Brushes.LightYellow;
                    myCacheWriteLimitSlider.ToolTip = "Current value: " + cacheWriteLimit + "%";
                    myCacheWriteLimitText.Text = "Cache write limit: " + cacheWriteLimit + "%";
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCacheWriteLimitChanged] " + e);
            }
        }
        /// <summary>
        /// Stores the age limit in whole minutes, clamping values below 1 to 1 minute, and updates
        /// the tooltip and label.
        /// </summary>
        private void OnCacheAgeLimitChanged(object theSender, RoutedPropertyChangedEventArgs<double> theE)
        {
            try
            {
                if (this.myClusterNode == null)
                {
                    return;
                }
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    var cacheAgeLimit = theE.NewValue < 1 ? 1 : (int)theE.NewValue;
                    // TimeSpan(0, minutes, 0) normalises large values, so 90 becomes 1 h 30 min.
                    // The whole-minute comparison in the next line still reads it as 90.
                    gatewayClusterNode.CurrentConfig.CacheAgeLimit = new TimeSpan(0, cacheAgeLimit, 0);
                    myCacheAgeLimitSlider.Background = (int)gatewayClusterNode.CurrentConfig.CacheAgeLimit.TotalMinutes == (int)gatewayClusterNode.PublishedConfig.CacheAgeLimit.TotalMinutes ? Brushes.LightGray : Brushes.LightYellow;
                    myCacheAgeLimitSlider.ToolTip = "Current value: " + cacheAgeLimit + " min";
                    myCacheAgeLimitText.Text = "Cache age limit: " + cacheAgeLimit + " min";
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCacheDestageIntervalChanged] " + e);
            }
        }

        /// <summary>
        /// Runs in three steps: check that the firmware has the administrator-password feature,
        /// make the user log in to the cluster, then open the set-new-password dialog. A failed
        /// feature check or a refused login stops the sequence before the password dialog.
        /// </summary>
        private void OnResetClusterPassword(object theSender, RoutedEventArgs theE)
        {
            try
            {
                if (!this.myClusterNode.SupportsFeature(ServerNode.FirmwareFeatures.AdministratorPassword))
                {
                    var warningWindow = new WarningWindow("Reset cluster password", "Cluster login", "This feature is not supported by your version of the firmware. Please update to a newer version.");
                    warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    warningWindow.Owner = Application.Current.MainWindow;
                    warningWindow.ShowDialog();
                    return;
                }

                if (!Common.PromptClusterLoginDialog(this.myClusterNode))
                {
                    return;
                }

                Common.PromptClusterSetNewPasswordDialog(this.myClusterNode);
            }
            catch (Exception e)
            {
                // Clears any wait cursor left by the dialogs before showing the failure, so the
                // cursor is not stuck if they throw.
                Mouse.OverrideCursor = null;
                Trace.WriteLine("[ServerClusterConfigControl::OnSetClusterPassword] - " + e);
                var warningWindow = new WarningWindow(this.myClusterNode.Name, "Set cluster password", "Operation failed:\r\n" + e);
                warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                warningWindow.Owner = Application.Current.MainWindow;
                warningWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Asks for a new root password and applies it only if the dialog was not cancelled, then
        /// reports success or failure in a modal window.
        /// </summary>
        private void OnResetRootPassword(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var loginWindow = new ClusterLoginWindow(this.myClusterNode.Name, "Set new root password", true);
                loginWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                loginWindow.Owner = Application.Current.MainWindow;
                loginWindow.ShowDialog();
                if (!loginWindow.IsCanceled)
                {
                    // The wait cursor covers only the SetRootPassword call. If that call throws,
                    // the catch below resets the cursor instead.
                    Mouse.OverrideCursor = Cursors.Wait;
                    var success = this.myClusterNode.SetRootPassword(loginWindow.Password);
                    Mouse.OverrideCursor = null;
                    if (success)
                    {
                        var info = new InfoWindow(this.myClusterNode.Name, "Set root password", "New password set successfully");
                        info.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        info.Owner = Application.Current.MainWindow;
                        info.ShowDialog();
                    }
                    else
                    {
                        var warning = new WarningWindow(this.myClusterNode.Name, "Set root password", "Operation failed");
                        warning.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        warning.Owner = Application.Current.MainWindow;
                        warning.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                Trace.WriteLine("[ServerClusterConfigControl::OnResetRootPassword] - " + e);
                var warningWindow = new WarningWindow(this.myClusterNode.Name, "Set root password", "Operation failed:\r\n" + e);
                warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                warningWindow.Owner = Application.Current.MainWindow;
                warningWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Copies the queue-depth spinner into CurrentConfig as a ushort and recolours it. Any
        /// exception, including one from a null spinner value, is swallowed without being traced.
        /// </summary>
        private void OnNumQueueDepthPerThreadUpDownChanged(object theSender, RadRangeBaseValueChangedEventArgs theE)
        {
            if (this.myClusterNode == null)
            {
                return;
            }
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // Value.Value throws when the spinner is empty, and the cast to ushort keeps
                    // only the low 16 bits of a value outside 0–65535.
                    gatewayClusterNode.CurrentConfig.NumQueueDepthPerThread = (ushort)this.myNumQueueDepthPerThreadsUpDown.Value.Value;
                    this.myNumQueueDepthPerThreadsUpDown.Background = gatewayClusterNode.CurrentConfig.NumQueueDepthPerThread == gatewayClusterNode.PublishedConfig.NumQueueDepthPerThread ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same pattern for the protocol thread count: an early return without a node, a ushort
        /// store into CurrentConfig, a recolour, and exceptions swallowed silently.
        /// </summary>
        private void OnNumProtocolThreadsUpDownChanged(object theSender, RadRangeBaseValueChangedEventArgs theE)
        {
            if (this.myClusterNode == null)
            {
                return;
            }
            try
            {
                var gatewayClusterNode = this.myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // As with queue depth, an empty spinner throws on Value.Value and
                    // CurrentConfig keeps its previous thread count.
                    gatewayClusterNode.CurrentConfig.NumProtocolThreads = (ushort)this.myNumProtocolThreadsUpDown.Value.Value;
                    this.myNumProtocolThreadsUpDown.Background = gatewayClusterNode.CurrentConfig.NumProtocolThreads == gatewayClusterNode.PublishedConfig.NumProtocolThreads ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
