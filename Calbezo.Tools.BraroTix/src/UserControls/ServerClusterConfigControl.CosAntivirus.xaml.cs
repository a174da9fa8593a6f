/*
 * Event handlers for the gateway thread counts, antivirus settings and cloud object storage
 * settings of a server cluster configuration screen. Each handler copies one control's value into
 * the gateway node's CurrentConfig, then compares it with PublishedConfig and paints the control
 * light yellow when they differ (light pink marks rejected input). Most handlers return early when
 * myClusterNode or its GatewayClusterNode is null, and catch every exception so a bad value never
 * escapes to the UI thread. The antivirus server list is kept as list box items whose Tag holds an
 * AntivirusServer, and any add or remove rebuilds the joined AntivirusConnection string from that
 * list. Verification runs the connection check on a background task and restores the controls on
 * the UI thread afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using RadListBoxItem = Telerik.Windows.Controls.RadListBoxItem;
using RadComboBoxItem = Telerik.Windows.Controls.RadComboBoxItem;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Writes the web thread count into the working config and marks the spinner as changed or
        /// not. An empty spinner makes Value.Value throw, which the empty catch swallows, leaving
        /// the config unchanged.
        /// </summary>
        private void OnNumWebThreadsUpDownChanged(object theSender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs theE)
        {
            if (myClusterNode == null)
                return;

            try
            {
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // The cast to ushort keeps only the low 16 bits, so the spinner's range is
                    // what keeps the stored value meaningful.
                    gatewayClusterNode.CurrentConfig.NumWebThreads = (ushort)myNumWebThreadsUpDown.Value.Value;
                    // White means the value matches the published config; light yellow flags an
                    // unpublished edit.
                    myNumWebThreadsUpDown.Background = gatewayClusterNode.CurrentConfig.NumWebThreads == gatewayClusterNode.PublishedConfig.NumWebThreads ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same pattern as the web thread handler, applied to NumFilesystemThreads.
        /// </summary>
        private void OnNumFileSystemThreadsUpDownChanged(object theSender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs theE)
        {
            if (myClusterNode == null)
                return;

            try
            {
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.NumFilesystemThreads = (ushort)myNumFileSystemThreadsUpDown.Value.Value;
                    myNumFileSystemThreadsUpDown.Background = gatewayClusterNode.CurrentConfig.NumFilesystemThreads == gatewayClusterNode.PublishedConfig.NumFilesystemThreads ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same pattern as the web thread handler, applied to NumCacheThreads.
        /// </summary>
        private void OnNumCacheThreadsUpDownChanged(object theSender, Telerik.Windows.Controls.RadRangeBaseValueChangedEventArgs theE)
        {
            if (myClusterNode == null)
                return;

            try
            {
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.NumCacheThreads = (ushort)myNumCacheThreadsUpDown.Value.Value;
                    myNumCacheThreadsUpDown.Background = gatewayClusterNode.CurrentConfig.NumCacheThreads == gatewayClusterNode.PublishedConfig.NumCacheThreads ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stores the antivirus checkbox state. IsChecked.Value throws for an indeterminate
        /// checkbox; the catch traces that instead of letting it escape.
        /// </summary>
        private void OnGatewayAntivirusEnableChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.AntivirusEnable = myGatewayAntivirusEnable.IsChecked.Value;
                    myGatewayAntivirusEnable.Background = gatewayClusterNode.CurrentConfig.AntivirusEnable == gatewayClusterNode.PublishedConfig.AntivirusEnable ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusEnableChanged] " + ex);
            }
        }
        /// <summary>
        /// Builds the icon-and-label list row for one antivirus server. The server object is kept
        /// in Tag so OnGatewayAntivirusServersChanged can read every row back into a connection
        /// string.
        /// </summary>
        private RadListBoxItem GetAntivirusRadListBoxItem(AntivirusServer theAntivirusServer)
        {
            RadListBoxItem p_Item = new RadListBoxItem();

            StackPanel p_Panel = new StackPanel();
            p_Panel.Orientation = Orientation.Horizontal;
            p_Panel.Margin = new Thickness(0, 0, 0, 0);

            Image p_Image = Classes.Resources.GetImage20x20("black/Gateway.png");
            // The negative margins and the 16-pixel height squeeze the 20x20 image into the
            // 18-pixel row set below.
            p_Image.Margin = new Thickness(0, -2, 0, -1);
            p_Image.Height = 16;
            p_Panel.Children.Add(p_Image);

            TextBlock p_TextBlock = new TextBlock();
            p_TextBlock.Text = theAntivirusServer.GetLabel();
            p_TextBlock.Margin = new Thickness(2, -3, 0, 0);
            p_TextBlock.FontSize = 12;

            p_Panel.Children.Add(p_TextBlock);

            p_Item.Content = p_Panel;
            p_Item.Height = 18;
            p_Item.Margin = new Thickness(0, 0, 0, 0);
            // This Tag is the only link from a row back to its server; rows without an
            // AntivirusServer here break the connection string rebuild.
            p_Item.Tag = theAntivirusServer;

            return p_Item;
        }
        /// <summary>
        /// Stores the inline scan timeout in whole seconds. A slider value of 0 is raised to 1, so
        /// the stored timeout is never zero.
        /// </summary>
        private void OnGatewayAntivirusTimeoutChanged(object theSender, RoutedPropertyChangedEventArgs<Double> theE)
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // The cast drops any fraction, so a slider value of 2.7 becomes 2 seconds.
                    ushort timeout = (ushort)theE.NewValue;

                    if (timeout == 0)
                    {
                        // Setting the slider back to 1 raises this handler again with NewValue 1,
                        // which then stores 1 through the normal path.
                        myGatewayAntivirusInlineTimeoutSlider.Value = 1;
                        timeout = 1;
                    }

                    gatewayClusterNode.CurrentConfig.AntivirusTimeout = timeout;

                    // Sliders use light gray rather than white as their unchanged colour.
                    myGatewayAntivirusInlineTimeoutSlider.Background = gatewayClusterNode.CurrentConfig.AntivirusTimeout == gatewayClusterNode.PublishedConfig.AntivirusTimeout ? Brushes.LightGray : Brushes.LightYellow;
                    myGatewayAntivirusInlineTimeoutSlider.ToolTip = "Current value: " + timeout + " second";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusTimeout] " + ex);
            }
        }
        /// <summary>
        /// Mirrors the inline timeout handler for the background scan timeout, with the same floor
        /// of 1 second.
        /// </summary>
        private void OnGatewayAntivirusTimeoutBackgroundScanChanged(object theSender, RoutedPropertyChangedEventArgs<Double> theE)
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    ushort timeout = (ushort)theE.NewValue;
                    if (timeout == 0)
                    {
                        myGatewayAntivirusBackgroundTimeoutSlider.Value = 1;
                        timeout = 1;
                    }

                    gatewayClusterNode.CurrentConfig.AntivirusTimeoutBackgroundScan = timeout;

                    myGatewayAntivirusBackgroundTimeoutSlider.Background = gatewayClusterNode.CurrentConfig.AntivirusTimeoutBackgroundScan == gatewayClusterNode.PublishedConfig.AntivirusTimeoutBackgroundScan ? Brushes.LightGray : Brushes.LightYellow;
                    myGatewayAntivirusBackgroundTimeoutSlider.ToolTip = "Current value: " + timeout + " second";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::myGatewayAntivirusBackgroundTimeoutSlider] " + ex);
            }
        }
        /// <summary>
        /// Rebuilds the security level flags from scratch each time, so any flag not driven by a
        /// checkbox here is cleared.
        /// </summary>
        private void OnGatewayAntivirusSecurityLevelChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    AntivirusSecurityLevel securityLevel = new AntivirusSecurityLevel();

                    // The checkbox contributes RequireScan when checked and nothing otherwise.
                    securityLevel |= myGatewayAntivirusSecurityLevelRequireScan.IsChecked.Value ? AntivirusSecurityLevel.RequireScan : 0;

                    gatewayClusterNode.CurrentConfig.AntivirusSecurityLevel = securityLevel;
                    // Only the lowest bit of the current and published levels is compared; two
                    // levels that differ only in higher bits still show as unchanged.
                    myGatewayAntivirusSecurityLevelRequireScan.Background = (((int)gatewayClusterNode.CurrentConfig.AntivirusSecurityLevel & 0x1) == 1) == (((int)gatewayClusterNode.PublishedConfig.AntivirusSecurityLevel & 0x1) == 1) ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusSecurityLevelRequireScanChanged] " + ex);
            }
        }
        /// <summary>
        /// Regenerates AntivirusConnection from the list box rows in their displayed order. It has
        /// to run after every add or remove, or the config and the list drift apart.
        /// </summary>
        private void OnGatewayAntivirusServersChanged()
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    // Starting from an empty string makes an empty list produce an empty
                    // connection.
                    gatewayClusterNode.CurrentConfig.AntivirusConnection = "";

                    foreach (RadListBoxItem item in myGatewayAntivirusServersCol)
                    {
                        AntivirusServer anti = item.Tag as AntivirusServer;
                        // Each server's connection string is appended with no separator added
                        // here.
                        gatewayClusterNode.CurrentConfig.AntivirusConnection += anti.GetConnectionString();
                    }

                    // Trailing semicolons are stripped from the end of the joined string. For
                    // example, two pieces "a;" and "b;" give "a;b".
                    gatewayClusterNode.CurrentConfig.AntivirusConnection = gatewayClusterNode.CurrentConfig.AntivirusConnection.TrimEnd(';');
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::MyGatewayAntivirusServers_OnSelectionChanged] " + ex);
            }
        }
        /// <summary>
        /// Asks for a server as IP or IP:PORT, validates it, and appends it to the list. Invalid
        /// input shows a warning and then reopens the input dialog by calling itself, until the
        /// user enters a valid value or cancels.
        /// </summary>
        private void OnGatewayAntivirusServersAddClick(object theSender, RoutedEventArgs theE)
        {
            try
            {
                InputWindow inputWindow = new InputWindow("Antivirus server", "Enter new server in the format <IP>:<PORT>", "");
                inputWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                inputWindow.Owner = Application.Current.MainWindow;
                inputWindow.ShowDialog();

                if (!inputWindow.IsCanceled)
                {
                    if (!string.IsNullOrEmpty(inputWindow.Value) && !inputWindow.Value.Contains(":"))
                        inputWindow.Value = inputWindow.Value + ":" + 1344;

                    // Splitting on ':' gives exactly two parts only for a single colon. Input with
                    // more than one colon fails the count check below.
                    var split = inputWindow.Value.Split(new char[] { ':' }).ToList();
                    
                    IPAddress ip = null;
                    UInt32 port = 0;

                    if (split.Count() != 2 || 
                        string.IsNullOrEmpty(split[0]) || 
                        split[0].Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length != 4 || 
                        !IPAddress.TryParse(split[0], out ip) || 
                        string.IsNullOrEmpty(split[1]) ||
                        !UInt32.TryParse(split[1], out port))
                    {
                        WarningWindow warning = new WarningWindow("Antivirus server", "Antivirus server", "Invalid server connection IP. Valid formats are <IP> or <IP>:<PORT>");
                        warning.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        warning.Owner = Application.Current.MainWindow;
                        warning.ShowDialog();

                        // Recursion reopens the input prompt. The return stops this call from
                        // carrying on once the nested call has finished.
                        OnGatewayAntivirusServersAddClick(null, null);
                        return;
                    }
                    else
                    {
                        // The port was already checked by TryParse above, so this Parse cannot
                        // fail here.
                        AntivirusServer anti = new AntivirusServer(split[0], UInt32.Parse(split[1]));
                        myGatewayAntivirusServersCol.Add(GetAntivirusRadListBoxItem(anti));

                        OnGatewayAntivirusServersChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusServersAddClick] " + ex);
            }
        }
        /// <summary>
        /// Removes every selected row by rebuilding the collection from the unselected ones.
        /// Clearing and re-adding avoids changing the collection while it is being enumerated.
        /// </summary>
        private void OnGatewayAntivirusServersRemoveClick(object theSender, RoutedEventArgs theE)
        {
            try
            {
                ObservableCollection<RadListBoxItem> tempCol = new ObservableCollection<RadListBoxItem>();

                foreach (RadListBoxItem item in myGatewayAntivirusServersCol)
                {
                    if (!item.IsSelected)
                        tempCol.Add(item);
                }

                myGatewayAntivirusServersCol.Clear();

                foreach (RadListBoxItem item in tempCol)
                    myGatewayAntivirusServersCol.Add(item);

                // The connection string must be regenerated after the removal to match the list.
                OnGatewayAntivirusServersChanged();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusServersRemoveClick] " + ex);
            }
        }
        /// <summary>
        /// Sends the working antivirus settings to the cluster for checking, without blocking the
        /// UI. The list and buttons are hidden or disabled first so nothing can be edited while the
        /// check runs.
        /// </summary>
        private void OnGatewayAntivirusVerifyConfigurationButtonClick(object theSender, RoutedEventArgs theE)
        {
            // Clearing the selection also fires the selection-changed handler, which disables
            // Remove until the user selects a row again.
            myGatewayAntivirusServers.SelectedIndex = -1;
            myGatewayAntivirusVerifyOverlay.Visibility = Visibility.Visible;
            myGatewayAntivirusServers.Visibility = Visibility.Collapsed;
            myGatewayAntivirusServersAdd.IsEnabled = false;
            myGatewayAntivirusServersRemove.IsEnabled = false;
            myGatewayAntivirusVerifyConfigurationButton.IsEnabled = false;

            // Captured on the UI thread so the continuation below can touch controls and show
            // dialogs.
            TaskScheduler syncContext = TaskScheduler.FromCurrentSynchronizationContext();
            var task = System.Threading.Tasks.Task.Factory.StartNew<ManagementError>(() =>
            {
                // Runs on a worker thread and reads myClusterNode there, so it sees whatever node
                // is current when the task starts.
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                TALDERIX.TALDERIXApp.ManagementAPI.Gateway.PolicyManagement policyManagement = myClusterNode.GatewayClusterNode.Cluster.GetPolicyManagement();
                if (policyManagement == null)
                {
                    Trace.WriteLine("[ServerClusterConfigControl::OnGatewayAntivirusVerifyConfigurationButtonClick] policyManagement is null");
                    // A missing policy management object is reported as an InvalidArgument error,
                    // which the continuation shows as a warning.
                    return new ManagementError(ManagementErrorCode.InvalidArgument, "InvalidArgument");
                }
                else
                {
                    var connectionString = gatewayClusterNode.CurrentConfig.AntivirusConnection;
                    var inlinetimeout = gatewayClusterNode.CurrentConfig.AntivirusTimeout;
                    var backgroundscantimeout = gatewayClusterNode.CurrentConfig.AntivirusTimeoutBackgroundScan;

                    // The connection string and both timeouts are read from CurrentConfig, so
                    // unpublished edits are what get verified.
                    return policyManagement.VerifyAntivirusConfiguration(1, connectionString, inlinetimeout, backgroundscantimeout);
                }
            }).ContinueWith((System.Threading.Tasks.Task<ManagementError> result) =>
            {
                // Restores the controls hidden or disabled before the task started. Remove stays
                // disabled because the selection was cleared.
                myGatewayAntivirusServers.Visibility = Visibility.Visible;
                myGatewayAntivirusVerifyOverlay.Visibility = Visibility.Collapsed;
                myGatewayAntivirusServersAdd.IsEnabled = true;
                myGatewayAntivirusVerifyConfigurationButton.IsEnabled = true;

                // Result is read here; a result code of None counts as success and anything else
                // shows the returned message in a warning.
                if (result.Result.Code == ManagementErrorCode.None)
                {
                    InfoWindow infoWindow = new InfoWindow(myClusterNode.Name, "Success", "The antivirus configuration is valid! Publish the configuration to apply it.");
                    infoWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    infoWindow.Owner = Application.Current.MainWindow;
                    infoWindow.ShowDialog();
                }
                else
                {
                    WarningWindow warning = new WarningWindow(myClusterNode.Name, "Warning", string.Format("One or more servers did not respond. Please review the configuration.\n{0}", result.Result.Message));
                    warning.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    warning.Owner = Application.Current.MainWindow;
                    warning.ShowDialog();
                }
            }, syncContext);
        }
        /// <summary>
        /// Remove is enabled only while some row is selected.
        /// </summary>
        private void OnGatewayAntivirusServerSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            myGatewayAntivirusServersRemove.IsEnabled = myGatewayAntivirusServers.SelectedValue != null;
        }
        /// <summary>
        /// Stores the secure flag and, when the port is still one of the standard ports, switches
        /// it to match. Custom ports are left untouched.
        /// </summary>
        private void OnCosSecureChanged(object theSender, RoutedEventArgs theE)
        {
            try
            {
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.CosSecure = myCosSecure.IsChecked.Value;
                    myCosSecure.Background = gatewayClusterNode.CurrentConfig.CosSecure == gatewayClusterNode.PublishedConfig.CosSecure ? Brushes.White : Brushes.LightYellow;

                    // Only 80 and 443 are swapped, so turning secure on with port 80 gives 443,
                    // and turning it off with port 443 gives 80.
                    if (gatewayClusterNode.CurrentConfig.CosPort == 80 || gatewayClusterNode.CurrentConfig.CosPort == 443)
                    {
                        gatewayClusterNode.CurrentConfig.CosPort = (ushort)(gatewayClusterNode.CurrentConfig.CosSecure ? 443 : 80);

                        // Writing the text box also fires OnCosPortChanged, which parses and
                        // stores the same value again.
                        myCosPort.Text = gatewayClusterNode.CurrentConfig.CosPort.ToString();
                        myCosPort.Background = gatewayClusterNode.CurrentConfig.CosPort == gatewayClusterNode.PublishedConfig.CosPort ? Brushes.White : Brushes.LightYellow;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosSecureChanged] " + ex);
            }
        }
        /// <summary>
        /// Stores the host name as typed, with no validation; an empty text is stored as-is.
        /// </summary>
        private void OnCosHostNameChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                if (myClusterNode == null)
                    return;

                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                if (gatewayClusterNode != null)
                {
                    gatewayClusterNode.CurrentConfig.CosHostName = myCosHostName.Text;
                    myCosHostName.Background = gatewayClusterNode.CurrentConfig.CosHostName == gatewayClusterNode.PublishedConfig.CosHostName ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosHostNameChanged] " + ex);
            }
        }
        /// <summary>
        /// Accepts only digit strings for the port. Non-digit text turns the box pink and leaves
        /// the config unchanged, and empty text resets the colour without storing anything.
        /// </summary>
        private void OnCosPortChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // The pattern allows digits only, so signs, spaces and separators are rejected.
                Regex regex = new Regex(@"^[0-9]+$");
                if (regex.Match(myCosPort.Text).Success)
                {
                    if (myClusterNode == null)
                        return;

                    GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                    if (gatewayClusterNode != null)
                    {
                        // Digits above 65535, such as "70000", make Convert.ToUInt16 throw
                        // OverflowException; the catch traces it and both the config and the
                        // colour stay as they were.
                        gatewayClusterNode.CurrentConfig.CosPort = Convert.ToUInt16(myCosPort.Text.Trim(), CultureInfo.InvariantCulture);
                        myCosPort.Background = gatewayClusterNode.CurrentConfig.CosPort == gatewayClusterNode.PublishedConfig.CosPort ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else if (!string.IsNullOrEmpty(myCosPort.Text))
                {
                    myCosPort.Background = Brushes.LightPink;
                }
                else
                {
                    myCosPort.Background = Brushes.White;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosPortChanged] " + ex);
            }
        }
        /// <summary>
        /// Checks the bucket name against the shared pattern. A match or an empty text is stored
        /// and compared with the published value; anything else turns the box pink and leaves the
        /// config unchanged.
        /// </summary>
        private void OnCosBucketNameChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                // Either an email-like form or a run of letters, digits, underscores and hyphens
                // matches. So "my-bucket" matches, while "my.bucket" fails because a dot is
                // allowed only in the email-like form.
                Regex regex = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                if (regex.Match(myCosBucketName.Text).Success || myCosBucketName.Text.Length == 0)
                {
                    GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                    if (gatewayClusterNode != null)
                    {
                        gatewayClusterNode.CurrentConfig.CosBucketName = myCosBucketName.Text;
                        myCosBucketName.Background = gatewayClusterNode.CurrentConfig.CosBucketName == gatewayClusterNode.PublishedConfig.CosBucketName ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else
                {
                    myCosBucketName.Background = Brushes.LightPink;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosBucketNameChanged] " + ex);
            }
        }
        /// <summary>
        /// Same validation and store pattern as the bucket name, applied to the access key.
        /// </summary>
        private void OnCosAccessKeyChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex regex = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                if (regex.Match(myCosAccessKey.Text).Success || myCosAccessKey.Text.Length == 0)
                {
                    GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                    if (gatewayClusterNode != null)
                    {
                        gatewayClusterNode.CurrentConfig.CosAccessKey = myCosAccessKey.Text;
                        myCosAccessKey.Background = gatewayClusterNode.CurrentConfig.CosAccessKey == gatewayClusterNode.PublishedConfig.CosAccessKey ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else
                {
                    myCosAccessKey.Background = Brushes.LightPink;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosAccessKeyChanged] " + ex);
            }
        }
        /// <summary>
        /// Same validation and store pattern as the bucket name, applied to the secret key.
        /// </summary>
        private void OnCosSecretKeyChanged(object theSender, TextChangedEventArgs theE)
        {
            try
            {
                Regex regex = new Regex(@"^[a-zA-Z0-9._-]+@[a-zA-Z0-9._-]+\.[a-zA-Z]{2,4}$|^[a-zA-Z0-9_-]+$");
                if (regex.Match(myCosSecretKey.Text).Success || myCosSecretKey.Text.Length == 0)
                {
                    GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                    if (gatewayClusterNode != null)
                    {
                        gatewayClusterNode.CurrentConfig.CosSecretKey = myCosSecretKey.Text;
                        myCosSecretKey.Background = gatewayClusterNode.CurrentConfig.CosSecretKey == gatewayClusterNode.PublishedConfig.CosSecretKey ? Brushes.White : Brushes.LightYellow;
                    }
                }
                else
                {
                    myCosSecretKey.Background = Brushes.LightPink;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[ServerClusterConfigControl::OnCosSecretKeyChanged] " + ex);
            }
        }
        /// <summary>
        /// Reads the block size from the selected item's Tag in kilobytes and stores it in bytes.
        /// Any failure, such as no selection or a Tag that is not a number, turns the combo box
        /// pink.
        /// </summary>
        private void OnCosBlockSizeChanged(object theSender, SelectionChangedEventArgs theE)
        {
            if (myClusterNode == null)
                return;

            try
            {
                GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
                // The Tag must be a decimal string. For example, a Tag of "64" gives 64, which is
                // stored as 65536 bytes.
                uint value = UInt32.Parse((myCosBlockSize.SelectedItem as RadComboBoxItem).Tag as string);

                // The size is written only when the license includes the gateway; otherwise the
                // selection is parsed but not stored.
                if (myClusterNode.License.ContainsGateway)
                {
                    gatewayClusterNode.CurrentConfig.StorageBlockSize = value * 1024;
                    myCosBlockSize.Background = gatewayClusterNode.CurrentConfig.StorageBlockSize == gatewayClusterNode.PublishedConfig.StorageBlockSize ? Brushes.White : Brushes.LightYellow;
                }
            }
            catch (Exception)
            {
                myCosBlockSize.Background = Brushes.LightPink;
            }
        }
    }
}
