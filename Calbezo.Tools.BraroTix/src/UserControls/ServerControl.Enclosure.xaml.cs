/*
 * Draws a server's disk enclosures as rows of frame and slot images, and applies edits of the
 * location fields (latitude, longitude, altitude, rack and row label) to the server's object store
 * node. DrawEnclosure sums a hash over the current disks and skips all work when the sum matches
 * the last drawn one. Otherwise it reads each disk's identify bit from the cluster and rebuilds
 * the panel: a top frame with title and Refresh button, one row per enclosure padded to the widest
 * enclosure, and a bottom frame. OnRefreshEnclosure only resets the stored sum so that the next
 * DrawEnclosure call redraws. The text handlers parse input into CurrentConfig and color the box
 * against PublishedConfig, while the combo handlers store the rack index in Latitude and the row
 * index in Longitude.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Telerik.Windows.Controls;

using Calbezo.Tools.BraroTix.Classes;

using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerControl : UserControl, INotifyPropertyChanged
    {
        private void DrawEnclosure(ServerNode theServerNode)
        {
            // The cast yields null if the parent is not a ClusterNode; the result is used below to
            // reach the cluster's management API.
            ClusterNode clusterNode = theServerNode.ParentNode as ClusterNode;
            // Both nodes are required. Returning here leaves whatever was drawn before in the
            // panel, because nothing has been cleared yet.
            if ((theServerNode.ObjectStoreNode == null) || (theServerNode.GatewayNode == null))
                return;

            // diskHbtls is filled in TotalDiskNodeList order, and that order fixes which bit of
            // identifyStatus belongs to which disk. The 32-byte buffer holds 256 bits.
            List<DiskHBTL> diskHbtls = new List<DiskHBTL>();
            byte[] identifyStatus = new byte[32];
            long sum = 0;
            foreach (DiskNode disk in theServerNode.ObjectStoreNode.TotalDiskNodeList)
            {
                DiskHBTL diskHbtl = new DiskHBTL();
                diskHbtl.DiskHost = disk.Host;
                diskHbtl.DiskBus = disk.Bus;
                diskHbtl.DiskTarget = disk.Target;
                diskHbtl.DiskLun = disk.Lun;
                diskHbtls.Add(diskHbtl);
                // The per-disk hash sums are added into one total. It is compared with the total
                // from the last draw to decide whether the disks changed.
                sum += disk.GetHashCodeSum();
            }

            // If the total is unchanged, the whole redraw is skipped, including the identify
            // query. The stored total is updated only when a redraw goes ahead.
            if (sum == myEnclosureDiskChecksum)
                return;
            myEnclosureDiskChecksum = sum;

            // The cluster fills identifyStatus as a bitmap for the HBTL list just built.
            var managementErrorCode = clusterNode.ObjectStoreClusterNode.Cluster.GetDiskIdentifyStatus(theServerNode.ServerName, diskHbtls, identifyStatus);
            if (managementErrorCode == ManagementErrorCode.None)
            {
                int n = 0;
                foreach (var diskHbtl in diskHbtls)
                {
                    // The disk node is looked up again by its four address parts. The bit counter
                    // n only advances for disks found here.
                    var diskNode = theServerNode.GetDiskNode(diskHbtl.DiskHost, diskHbtl.DiskBus, diskHbtl.DiskTarget, diskHbtl.DiskLun);
                    if (diskNode != null)
                    {
                        // Bit n lives in byte n / 8 at bit n % 8, least significant bit first. For
                        // example, n = 10 gives byte 1 and mask 1 << 2 = 0x04.
                        int index = n / 8;
                        int bitf = n % 8;
                        diskNode.Identify = ((identifyStatus[index] & (1 << bitf)) != 0);
                        ++n;
                    }
                }
            }
            else
            {
                // On failure each disk keeps its previous Identify value, and drawing continues
                // with those values.
                Trace.WriteLine("[ServerControl::DrawEnclosure] GetDiskIdentifyStatus: " + managementErrorCode);
            }

            // The panel is rebuilt from scratch, so old rows never mix with new ones.
            myEnclosureStackPanel.Children.Clear();

            // Every enclosure row is padded to the largest slot count, so the frame pieces of all
            // rows have the same width and line up.
            uint maxNumberOfSlots = 0;
            foreach (var enclosureInfo in theServerNode.EnclosureInfos)
            {
                if (enclosureInfo.NumberOfSlots > maxNumberOfSlots)
                    maxNumberOfSlots = enclosureInfo.NumberOfSlots;
            }


            // The top frame is added only when there is at least one enclosure. With no enclosures
            // the panel stays empty after the Clear above.
            if (theServerNode.EnclosureInfos.Count > 0)
            {
                StackPanel enclosureStackPanelTop = new StackPanel();
                enclosureStackPanelTop.Orientation = Orientation.Horizontal;

                // The left corner, one top segment per slot and the right corner give the same
                // width as a slot row: frame-left, maxNumberOfSlots slots, frame-right.
                enclosureStackPanelTop.Children.Add(Classes.Resources.GetImage("Enclosure/frame-top-left.png"));
                for (uint i = 0; i < maxNumberOfSlots; ++i)
                    enclosureStackPanelTop.Children.Add(Classes.Resources.GetImage("Enclosure/frame-top.png"));
                enclosureStackPanelTop.Children.Add(Classes.Resources.GetImage("Enclosure/frame-top-right.png"));

                TextBlock enclosureTextBlock = new TextBlock();
                enclosureTextBlock.Foreground = Common.White;
                enclosureTextBlock.FontSize = 12;
                enclosureTextBlock.FontWeight = FontWeights.Bold;
                enclosureTextBlock.Margin = new Thickness(34, 5, 0, 0);
                enclosureTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                // The title shows NodeName followed by Name in parentheses.
                enclosureTextBlock.Text = theServerNode.NodeName + " (" + theServerNode.Name + ")";

                Button myRefreshButton = new Button();
                myRefreshButton.Background = Common.Transparent;
                myRefreshButton.Height = 20;
                myRefreshButton.Margin = new Thickness(5, -1, 28, 0);
                myRefreshButton.BorderThickness = new Thickness(0, 0, 0, 0);
                myRefreshButton.Padding = new Thickness(4, 0, 4, 0);
                myRefreshButton.HorizontalAlignment = HorizontalAlignment.Right;
                // The button does not redraw. Its handler resets the checksum so that the next
                // DrawEnclosure call passes the unchanged test.
                myRefreshButton.Click += OnRefreshEnclosure;

                StackPanel myContent = new StackPanel();
                myContent.Orientation = Orientation.Horizontal;
                myRefreshButton.Content = myContent;

                Image myIconImage = Classes.Resources.GetImage("white/Refresh.png");
                myIconImage.Stretch = Stretch.Uniform;
                myIconImage.Width = 16;
                myIconImage.Height = 16;
                myContent.Children.Add(myIconImage);

                TextBlock myTextBlock = new TextBlock();
                myTextBlock.Foreground = Common.White;
                myTextBlock.FontSize = 12;
                myTextBlock.FontWeight = FontWeights.Bold;
                myTextBlock.Margin = new Thickness(5, -1, 0, 0);
                myTextBlock.Text = "Refresh";
                myContent.Children.Add(myTextBlock);

                // Putting the pieces in a single-cell Grid overlays the title (left aligned) and
                // the button (right aligned) on the top frame image row.
                Grid enclosureGrid = new Grid();
                enclosureGrid.Children.Add(enclosureStackPanelTop);
                enclosureGrid.Children.Add(enclosureTextBlock);
                enclosureGrid.Children.Add(myRefreshButton);

                myEnclosureStackPanel.Children.Add(enclosureGrid);
            }

            foreach (EnclosureInfo enclosureInfo in theServerNode.EnclosureInfos)
            {
                // Host, Bus, Target and Lun are packed one byte each, from high to low. For
                // example, 2:0:5:1 becomes 0x02000501. Disks are matched to this enclosure by
                // comparing this value with their EnclosureHBTL.
                uint enclosureHbtl = ((uint)enclosureInfo.Host << 24) | ((uint)enclosureInfo.Bus << 16) | ((uint)enclosureInfo.Target << 8) | enclosureInfo.Lun;

                StackPanel enclosureStackPanelNodes = new StackPanel();
                enclosureStackPanelNodes.Orientation = Orientation.Horizontal;

                TextBlock enclosureTextBlock = new TextBlock();
                enclosureTextBlock.Foreground = Common.White;
                enclosureTextBlock.FontSize = 11;
                enclosureTextBlock.FontWeight = FontWeights.Bold;
                enclosureTextBlock.Margin = new Thickness(36, 0, 0, 0);
                // The name text is laid over the slot images in the same Grid. Turning off hit
                // testing lets the mouse reach the images, which carry the tooltips.
                enclosureTextBlock.IsHitTestVisible = false;
                enclosureTextBlock.Text = enclosureInfo.Name + " (" + enclosureInfo.Host + ":" + enclosureInfo.Bus + ":" + enclosureInfo.Target + ":" + enclosureInfo.Lun + ")";

                enclosureStackPanelNodes.Children.Add(Classes.Resources.GetImage("Enclosure/frame-left.png"));
                
                // Slots are numbered from 1 to match EnclosureSlot values. Positions past this
                // enclosure's own NumberOfSlots are drawn as empty padding.
                for (uint n = 1; n <= maxNumberOfSlots; ++n)
                {
                    Grid diskGrid = new Grid();
                    enclosureStackPanelNodes.Children.Add(diskGrid);

                    if (n <= enclosureInfo.NumberOfSlots)
                    {
                        bool isEnclosureDisk = false;
                        // The search takes the first disk whose enclosure address and slot both
                        // match. The break stops at that disk, so at most one disk is drawn per
                        // slot.
                        foreach (DiskNode diskNode in theServerNode.ObjectStoreNode.TotalDiskNodeList)
                        {
                            if ((diskNode.EnclosureHBTL == enclosureHbtl) && (diskNode.EnclosureSlot == n))
                            {
                                Image diskImage;
                                // A disk whose identify bit is set gets the green-blue image;
                                // otherwise it gets the green one.
                                if (diskNode.Identify)
                                    diskImage = Classes.Resources.GetImage("Enclosure/disk-green-blue.png");
                                else
                                    diskImage = Classes.Resources.GetImage("Enclosure/disk-green.png");
                                diskGrid.Children.Add(diskImage);

                                TextBlock diskTextBlock = new TextBlock();
                                diskTextBlock.Foreground = Common.LightGrayBrush;
                                diskTextBlock.FontSize = 11;
                                diskTextBlock.FontWeight = FontWeights.Bold;
                                // The top margin of 19 places the slot number over the lower part
                                // of the disk image.
                                diskTextBlock.Margin = new Thickness(0, 19, 1, 0);
                                diskTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                                diskTextBlock.IsHitTestVisible = false;
                                diskTextBlock.Text = diskNode.EnclosureSlot.ToString();
                                diskGrid.Children.Add(diskTextBlock);

                                Grid toolTipGrid = new Grid();
                                // NaN width and height let the tooltip grid size itself to its
                                // content, capped at 500 wide.
                                toolTipGrid.Width = Double.NaN;
                                toolTipGrid.Height = Double.NaN;
                                toolTipGrid.MaxWidth = 500;

                                ColumnDefinition colDef0 = new ColumnDefinition();
                                ColumnDefinition colDef1 = new ColumnDefinition();
                                toolTipGrid.ColumnDefinitions.Add(colDef0);
                                toolTipGrid.ColumnDefinitions.Add(colDef1);

                                RowDefinition rowDef0 = new RowDefinition();
                                RowDefinition rowDef1 = new RowDefinition();
                                RowDefinition rowDef2 = new RowDefinition();
                                RowDefinition rowDef3 = new RowDefinition();
                                toolTipGrid.RowDefinitions.Add(rowDef0);
                                toolTipGrid.RowDefinitions.Add(rowDef1);
                                toolTipGrid.RowDefinitions.Add(rowDef2);
                                toolTipGrid.RowDefinitions.Add(rowDef3);

                                // The tooltip is a two-column table with labels on the left and
                                // values on the right. Its rows hold model, size, serial number
                                // and HBTL.
                                TextBlock modelTextBlock1 = new TextBlock();
                                modelTextBlock1.Text = "Model:";
                                modelTextBlock1.Margin = new Thickness(5, 1, 5, 1);
                                Grid.SetRow(modelTextBlock1, 0);
                                Grid.SetColumn(modelTextBlock1, 0);

                                TextBlock modelTextBlock2 = new TextBlock();
                                modelTextBlock2.Text = diskNode.Model;
                                modelTextBlock2.Margin = new Thickness(0, 1, 10, 1);
                                Grid.SetRow(modelTextBlock2, 0);
                                Grid.SetColumn(modelTextBlock2, 1);

                                TextBlock sizeTextBlock1 = new TextBlock();
                                sizeTextBlock1.Text = "Size:";
                                sizeTextBlock1.Margin = new Thickness(5, 1, 5, 1);
                                Grid.SetRow(sizeTextBlock1, 1);
                                Grid.SetColumn(sizeTextBlock1, 0);

                                TextBlock sizeTextBlock2 = new TextBlock();
                                // Total is formatted as a capacity string, with bytes given as the
                                // input unit.
                                sizeTextBlock2.Text = Common.GetCapacityString(diskNode.Total, Common.CapacityUnit.Byte);
                                sizeTextBlock2.Margin = new Thickness(0, 1, 10, 1);
                                Grid.SetRow(sizeTextBlock2, 1);
                                Grid.SetColumn(sizeTextBlock2, 1);

                                TextBlock manufacturerTextBlock1 = new TextBlock();
                                manufacturerTextBlock1.Text = "Serial number:";
                                manufacturerTextBlock1.Margin = new Thickness(5, 1, 5, 1);
                                Grid.SetRow(manufacturerTextBlock1, 2);
                                Grid.SetColumn(manufacturerTextBlock1, 0);

                                TextBlock manufacturerTextBlock2 = new TextBlock();
                                manufacturerTextBlock2.Text = diskNode.SerialNumber;
                                manufacturerTextBlock2.Margin = new Thickness(0, 1, 10, 1);
                                Grid.SetRow(manufacturerTextBlock2, 2);
                                Grid.SetColumn(manufacturerTextBlock2, 1);

                                TextBlock hbtlTextBlock1 = new TextBlock();
                                hbtlTextBlock1.Text = "HBTL:";
                                hbtlTextBlock1.Margin = new Thickness(5, 1, 5, 1);
                                Grid.SetRow(hbtlTextBlock1, 3);
                                Grid.SetColumn(hbtlTextBlock1, 0);

                                TextBlock hbtlTextBlock2 = new TextBlock();
                                hbtlTextBlock2.Text = diskNode.DiskHbtlString;
                                hbtlTextBlock2.Margin = new Thickness(0, 1, 10, 1);
                                Grid.SetRow(hbtlTextBlock2, 3);
                                Grid.SetColumn(hbtlTextBlock2, 1);

                                toolTipGrid.Children.Add(modelTextBlock1);
                                toolTipGrid.Children.Add(modelTextBlock2);

                                toolTipGrid.Children.Add(sizeTextBlock1);
                                toolTipGrid.Children.Add(sizeTextBlock2);

                                toolTipGrid.Children.Add(manufacturerTextBlock1);
                                toolTipGrid.Children.Add(manufacturerTextBlock2);

                                toolTipGrid.Children.Add(hbtlTextBlock1);
                                toolTipGrid.Children.Add(hbtlTextBlock2);

                                // The tooltip opens at once, stays for 60000 ms (60 seconds),
                                // opens at once again when moving between disks, and is placed
                                // centered on the image, offset by 5 in each direction.
                                System.Windows.Controls.ToolTipService.SetInitialShowDelay(diskImage, 0);
                                System.Windows.Controls.ToolTipService.SetShowDuration(diskImage, 60000);
                                System.Windows.Controls.ToolTipService.SetBetweenShowDelay(diskImage, 0);
                                System.Windows.Controls.ToolTipService.SetPlacement(diskImage, System.Windows.Controls.Primitives.PlacementMode.Center);
                                System.Windows.Controls.ToolTipService.SetHorizontalOffset(diskImage, 5);
                                System.Windows.Controls.ToolTipService.SetVerticalOffset(diskImage, 5);

                                StackPanel toolTipStackPanel = new StackPanel();
                                toolTipStackPanel.Children.Add(toolTipGrid);
                                // The tooltip is attached to the disk image, not the Grid, which
                                // is why the overlaid texts are made transparent to hit testing.
                                System.Windows.Controls.ToolTipService.SetToolTip(diskImage, toolTipStackPanel);

                                isEnclosureDisk = true;
                                break;
                            }
                        }
                        
                        // A slot within the enclosure's range with no matching disk is drawn gray,
                        // showing the loop counter as its number and with no tooltip.
                        if (isEnclosureDisk == false)
                        {
                            Image diskImage;
                            diskImage = Classes.Resources.GetImage("Enclosure/disk-gray.png");
                            diskGrid.Children.Add(diskImage);

                            TextBlock diskTextBlock = new TextBlock();
                            diskTextBlock.Foreground = Common.LightGrayBrush;
                            diskTextBlock.FontSize = 11;
                            diskTextBlock.FontWeight = FontWeights.Bold;
                            diskTextBlock.Margin = new Thickness(0, 19, 1, 0);
                            diskTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                            diskTextBlock.Text = n.ToString();
                            diskGrid.Children.Add(diskTextBlock);
                        }
                    }
                    else
                    {
                        // Padding slots beyond this enclosure's size get the empty image and no
                        // number.
                        Image diskImage;
                        diskImage = Classes.Resources.GetImage("Enclosure/disk-empty.png");
                        diskGrid.Children.Add(diskImage);
                    }
                }
                // The right frame piece closes the row, so each row has maxNumberOfSlots + 2
                // images, just like the top and bottom frames.
                enclosureStackPanelNodes.Children.Add(Classes.Resources.GetImage("Enclosure/frame-right.png"));

                // The enclosure name, shown with its Host:Bus:Target:Lun address, is overlaid on
                // the row in a single-cell Grid.
                Grid enclosureGrid = new Grid();
                {
                    enclosureGrid.Children.Add(enclosureStackPanelNodes);
                    enclosureGrid.Children.Add(enclosureTextBlock);
                }

                myEnclosureStackPanel.Children.Add(enclosureGrid);
            }

            // The bottom frame mirrors the top one and, like it, appears only when enclosures
            // exist.
            if (theServerNode.EnclosureInfos.Count > 0)
            {
                StackPanel enclosureStackPanelBottom = new StackPanel();
                enclosureStackPanelBottom.Orientation = Orientation.Horizontal;

                enclosureStackPanelBottom.Children.Add(Classes.Resources.GetImage("Enclosure/frame-bottom-left.png"));
                for (uint i = 0; i < maxNumberOfSlots; ++i)
                    enclosureStackPanelBottom.Children.Add(Classes.Resources.GetImage("Enclosure/frame-bottom.png"));
                enclosureStackPanelBottom.Children.Add(Classes.Resources.GetImage("Enclosure/frame-bottom-right.png"));

                myEnclosureStackPanel.Children.Add(enclosureStackPanelBottom);
            }
        }

        /// <summary>
        /// Setting -1 makes the next DrawEnclosure call redraw and query identify status again,
        /// unless the new disk sum itself happens to be -1.
        /// </summary>
        private void OnRefreshEnclosure(object theSender, RoutedEventArgs theE)
        {
            myEnclosureDiskChecksum = -1;
        }

        private void OnLatitudeChanged(object theSender, TextChangedEventArgs theE)
        {
            // Tag is expected to hold the ServerNode that this control shows.
            OnLatitudeChanged((this.Tag as ServerNode).ObjectStoreNode);
        }

        private void OnLatitudeChanged(Calbezo.Tools.BraroTix.Classes.ObjectStoreNode theStorageNode)
        {
            // An empty text box returns here before any parsing, leaving CurrentConfig and the
            // background color unchanged.
            if (theStorageNode == null || (String.IsNullOrEmpty(myLatitude.Text) == true))
                return;

            try
            {
                // A new NumberFormatInfo does not depend on the culture, so its decimal separator
                // is ".". The pattern therefore accepts only digits and dots, which rules out
                // minus signs, spaces and commas.
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                Regex rx = new Regex("^[0-9" + numberFormatInfo.NumberDecimalSeparator + "]+$");
                if (rx.Match(myLatitude.Text).Success == true)
                {
                    theStorageNode.CurrentConfig.Latitude = Convert.ToDouble(myLatitude.Text, numberFormatInfo);
                    // White means the value equals the published one; LightYellow marks an edit
                    // that has not been published yet.
                    myLatitude.Background = (theStorageNode.CurrentConfig.Latitude == theStorageNode.PublishedConfig.Latitude) ? Brushes.White : Brushes.LightYellow;
                }
                else
                {
                    // Text that fails the pattern turns the box LightPink and leaves CurrentConfig
                    // unchanged.
                    if (String.IsNullOrEmpty(myLatitude.Text) == false)
                        myLatitude.Background = Brushes.LightPink;
                    else
                        myLatitude.Background = Brushes.White;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnLatitudeChanged] " + e);
            }
        }

        private void OnLongitudeChanged(object theSender, TextChangedEventArgs theE)
        {
            // Tag is again expected to hold the ServerNode.
            OnLongitudeChanged((this.Tag as ServerNode).ObjectStoreNode);
        }

        private void OnLongitudeChanged(Calbezo.Tools.BraroTix.Classes.ObjectStoreNode theStorageNode)
        {
            // Works exactly like the latitude handler, but reads myLongitude and writes
            // CurrentConfig.Longitude.
            if (theStorageNode == null || (String.IsNullOrEmpty(myLongitude.Text) == true))
                return;

            try
            {
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                Regex rx = new Regex("^[0-9" + numberFormatInfo.NumberDecimalSeparator + "]+$");
                if (rx.Match(myLongitude.Text).Success == true)
                {
                    // Values such as "45.5" parse to 45.5. Text with two dots passes the pattern,
                    // throws here and is logged by the catch.
                    theStorageNode.CurrentConfig.Longitude = Convert.ToDouble(myLongitude.Text, numberFormatInfo);
                    // White when the value equals the published longitude, LightYellow when it
                    // does not.
                    myLongitude.Background = (theStorageNode.CurrentConfig.Longitude == theStorageNode.PublishedConfig.Longitude) ? Brushes.White : Brushes.LightYellow;
                }
                else
                {
                    if (String.IsNullOrEmpty(myLongitude.Text) == false)
                        myLongitude.Background = Brushes.LightPink;
                    else
                        myLongitude.Background = Brushes.White;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnLongitudeChanged] " + e);
            }
        }

        private void OnAltitudeChanged(object theSender, TextChangedEventArgs theE)
        {
            // Tag is again expected to hold the ServerNode.
            OnAltitudeChanged((this.Tag as ServerNode).ObjectStoreNode);
        }

        private void OnAltitudeChanged(Calbezo.Tools.BraroTix.Classes.ObjectStoreNode theStorageNode)
        {
            // Works like the latitude handler, but reads myAltitude and writes
            // CurrentConfig.Altitude. The pattern has no minus sign, so negative altitudes turn
            // the box pink.
            if (theStorageNode == null || (String.IsNullOrEmpty(myAltitude.Text) == true))
                return;

            try
            {
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                Regex rx = new Regex("^[0-9" + numberFormatInfo.NumberDecimalSeparator + "]+$");
                if (rx.Match(myAltitude.Text).Success == true)
                {
                    // Values such as "120.25" parse to 120.25. Malformed numbers throw here and
                    // are logged by the catch.
                    theStorageNode.CurrentConfig.Altitude = Convert.ToDouble(myAltitude.Text, numberFormatInfo);
                    // White when the value equals the published altitude, LightYellow when it
                    // differs.
                    myAltitude.Background = (theStorageNode.CurrentConfig.Altitude == theStorageNode.PublishedConfig.Altitude) ? Brushes.White : Brushes.LightYellow;
                }
                else
                {
                    if (String.IsNullOrEmpty(myAltitude.Text) == false)
                        myAltitude.Background = Brushes.LightPink;
                    else
                        myAltitude.Background = Brushes.White;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnAltitudeChanged] " + e);
            }
        }

        /// <summary>
        /// Each combo item's Tag holds a rack index. The item tagged -1 asks for a new label
        /// instead. The rack index is stored in CurrentConfig.Latitude, the same field the latitude
        /// text box writes.
        /// </summary>
        private void OnRackLabelChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                // A null selection, for example after an invalid entry clears it below, makes this
                // handler return immediately.
                if (myRackLabel.SelectedItem == null)
                    return;

                ServerNode serverNode = this.Tag as ServerNode;
                Calbezo.Tools.BraroTix.Classes.ObjectStoreNode storageNode = serverNode.ObjectStoreNode;
                ObjectStoreClusterNode clusterNode = (serverNode.ParentNode as ClusterNode).ObjectStoreClusterNode;

                int rackIndex = (int)((myRackLabel.SelectedItem as RadComboBoxItem).Tag);
                if (rackIndex == -1)
                {
                    // The prompt and the validation depend on the cluster's UseRackLabelAlpha
                    // setting: letters in alpha mode, digits otherwise.
                    InputWindow inputWindow = new InputWindow("Rack label", clusterNode.UseRackLabelAlpha ? "Please enter new rack label (A-Z)" : "Please enter new rack label (1-99)", "");
                    inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    inputWindow.Owner = this.MainWindow;
                    // ShowDialog blocks until the input window closes, so IsCanceled and Value are
                    // final when read below.
                    inputWindow.ShowDialog();

                    if (inputWindow.IsCanceled == false)
                    {
                        try
                        {
                            if (clusterNode.UseRackLabelAlpha == true)
                            {
                                Regex rx = new Regex("^[A-Z]+$");
                                if (rx.Match(inputWindow.Value).Success == true)
                                {
                                    // Only the first letter counts, as an offset from 'A'. For
                                    // example, "C" gives 2 and "CD" also gives 2.
                                    storageNode.CurrentConfig.Latitude = inputWindow.Value[0] - 'A';
                                }
                                else
                                {
                                    var infoWindow = new InfoWindow(storageNode.Name, "Rack label", "Invalid rack label" + "\r\n" + "Valid values are: A-Z");
                                    infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    infoWindow.Owner = this.MainWindow;
                                    infoWindow.ShowDialog();
                                    // After an invalid label the selection is cleared, and
                                    // CurrentConfig keeps its previous rack index.
                                    myRackLabel.SelectedItem = null;
                                }
                            }
                            else
                            {
                                Regex rx = new Regex("^[0-9]+$");
                                if (rx.Match(inputWindow.Value).Success == true)
                                {
                                    // Digits are converted directly, so "12" gives 12. A digit
                                    // string too long for an int throws OverflowException, which
                                    // the inner catch logs.
                                    storageNode.CurrentConfig.Latitude = Convert.ToInt32(inputWindow.Value);
                                }
                                else
                                {
                                    var infoWindow = new InfoWindow(storageNode.Name, "Rack label", "Invalid rack label" + "\r\n" + "Valid values are: 0-9");
                                    infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    infoWindow.Owner = this.MainWindow;
                                    infoWindow.ShowDialog();
                                    myRackLabel.SelectedItem = null;
                                }
                            }
                            // These two calls run whether the entered label was accepted or
                            // rejected.
                            ForceRedraw(serverNode);
                            InvokeUpdate();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ServerControl::OnRackLabelChanged::IsCanceled == false] " + e);
                        }
                    }
                    else
                    {
                        (theE.RemovedItems[0] as RadComboBoxItem).IsSelected = true;
                    }
                }
                else
                {
                    // An ordinary entry stores its Tag index directly, with no prompt and no
                    // redraw.
                    storageNode.CurrentConfig.Latitude = rackIndex;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnRackLabelChanged] " + e);
            }
        }

        /// <summary>
        /// Applies the current combo selection to the given node without prompting. A -1 tag would
        /// be stored as is.
        /// </summary>
        private void OnRackLabelChanged(Calbezo.Tools.BraroTix.Classes.ObjectStoreNode theStorageNode)
        {
            if (theStorageNode == null || myRackLabel.SelectedItem == null)
                return;

            try
            {
                int rackIndex = (int)((myRackLabel.SelectedItem as RadComboBoxItem).Tag);
                theStorageNode.CurrentConfig.Latitude = rackIndex;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnRackLabelChanged] " + e);
            }
        }

        private void OnRowLabelChanged(object theSender, SelectionChangedEventArgs theE)
        {
            // Works like OnRackLabelChanged, but uses myRowLabel, UseRowLabelAlpha and
            // CurrentConfig.Longitude, the same field the longitude text box writes.
            try
            {
                if (myRowLabel.SelectedItem == null)
                    return;

                ServerNode serverNode = this.Tag as ServerNode;
                Calbezo.Tools.BraroTix.Classes.ObjectStoreNode storageNode = serverNode.ObjectStoreNode;
                ObjectStoreClusterNode clusterNode = (serverNode.ParentNode as ClusterNode).ObjectStoreClusterNode;

                int rowIndex = (int)((myRowLabel.SelectedItem as RadComboBoxItem).Tag);
                if (rowIndex == -1)
                {
                    // Letters are asked for when UseRowLabelAlpha is set, digits otherwise.
                    InputWindow inputWindow = new InputWindow("Row label", clusterNode.UseRowLabelAlpha ? "Please enter new row label (A-Z)" : "Please enter new row label (1-99)", "");
                    inputWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    inputWindow.Owner = this.MainWindow;
                    inputWindow.ShowDialog();

                    if (inputWindow.IsCanceled == false)
                    {
                        try
                        {
                            if (clusterNode.UseRowLabelAlpha == true)
                            {
                                Regex rx = new Regex("^[A-Z]+$");
                                if (rx.Match(inputWindow.Value).Success == true)
                                {
                                    // Only the first letter counts, as an offset from 'A'. For
                                    // example, "B" gives 1.
                                    storageNode.CurrentConfig.Longitude = inputWindow.Value[0] - 'A';
                                }
                                else
                                {
                                    var infoWindow = new InfoWindow(storageNode.Name, "Row label", "Invalid row label" + "\r\n" + "Valid values are: A-Z");
                                    infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    infoWindow.Owner = this.MainWindow;
                                    infoWindow.ShowDialog();
                                    // After an invalid label the selection is cleared, and the
                                    // stored row index is left unchanged.
                                    myRowLabel.SelectedItem = null;
                                }
                            }
                            else
                            {
                                Regex rx = new Regex("^[0-9]+$");
                                if (rx.Match(inputWindow.Value).Success == true)
                                {
                                    // Digits are converted directly, so "7" gives 7. Overflowing
                                    // input throws, and the inner catch logs it.
                                    storageNode.CurrentConfig.Longitude = Convert.ToInt32(inputWindow.Value);
                                }
                                else
                                {
                                    var infoWindow = new InfoWindow(storageNode.Name, "Row label", "Invalid row label" + "\r\n" + "Valid values are: 0-9");
                                    infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    infoWindow.Owner = this.MainWindow;
                                    infoWindow.ShowDialog();
                                    myRowLabel.SelectedItem = null;
                                }
                            }
                            // These two calls run whether the entered row label was accepted or
                            // rejected.
                            ForceRedraw(serverNode);
                            InvokeUpdate();
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine("[ServerControl::OnRowLabelChanged::IsCanceled == false] " + e);
                        }
                    }
                    else
                    {
                        (theE.RemovedItems[0] as RadComboBoxItem).IsSelected = true;
                    }
                }
                else
                {
                    // An ordinary row entry stores its Tag index in Longitude, with no prompt.
                    storageNode.CurrentConfig.Longitude = rowIndex;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnRowLabelChanged] " + e);
            }
        }

        /// <summary>
        /// Copies the current row selection into the given node's Longitude without prompting,
        /// doing nothing when either the node or the selection is null.
        /// </summary>
        private void OnRowLabelChanged(Calbezo.Tools.BraroTix.Classes.ObjectStoreNode theStorageNode)
        {
            if (theStorageNode == null || myRowLabel.SelectedItem == null)
                return;

            try
            {
                int rowIndex = (int)((myRowLabel.SelectedItem as RadComboBoxItem).Tag);
                theStorageNode.CurrentConfig.Longitude = rowIndex;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[ServerControl::OnRowLabelChanged] " + e);
            }
        }
    }
}
