/*
 * Plans and runs cache-disk initialization for a gateway. The constructor copies the selected
 * disks, sorts them and, in CalcPrefixes, gives each one a range of prefix values from 0 to 255
 * and a slot from 1 to 256 that no existing cache node on the gateway holds. Any failure there is
 * shown in the window instead of thrown. OnInitialize then sends one InitializeDisk request per
 * disk through the parent cluster, waits, and polls. The cancel, close and window-closed handlers
 * set the shared volatile flag that ends that polling.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class AutoConfigCacheWindow : RadWindow
    {
        /// <summary>
        /// Volatile so a write from any handler is seen by the polling loop in OnInitialize on its
        /// next pass.
        /// </summary>
        private volatile bool myIsCancling;
        private readonly GatewayNode         myGatewayNode;
        private readonly List<DiskNode> myDiskList;

        internal string Header
        {
            set
            {
                myHeader.Text = value;
            }
        }

        /// <summary>
        /// Builds a value in [0, 1] from the first four bytes of a fresh Guid. They are read
        /// big-endian into a uint, which is divided by uint.MaxValue. CalcPrefixes uses it as a
        /// random draw.
        /// </summary>
        public static double NextDouble()
        {
            var g = Guid.NewGuid();
            var ba = g.ToByteArray();
            var u = (uint) (ba[0] << 24 | ba[1] << 16 | ba[2] << 8 | ba[3]);

            return (double)u / uint.MaxValue;
        }

        internal AutoConfigCacheWindow(GatewayNode theGatewayNode, ObservableCollection<object> theSelectedDisks)
        {
            try
            {
                myGatewayNode = theGatewayNode;
                myDiskList = new List<DiskNode>();

                InitializeComponent();

                // The disks must be collected before CalcPrefixes, which returns at once on an
                // empty list. A selected item that isn't a DiskNode throws from the cast and lands
                // in the catch below.
                GetDisksToInitialize(theSelectedDisks);
                CalcPrefixes();

                myNumberOfDisksTextBlock.Text = myDiskList.Count.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, such as no free prefixes or too few free slots, leaves only the
                // message and a Close button, so initialization can't be started.
                myNumberOfDisksTextBlock.Visibility = Visibility.Collapsed;
                myMessageTextBlock.Text = ex.Message;
                myInitializeButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }

        private void GetDisksToInitialize(ObservableCollection<object> theSelectedDisks)
        {
            foreach (DiskNode selectedDisk in theSelectedDisks)
            {
                myDiskList.Add(selectedDisk);
            }
        }


        private void CalcPrefixes()
        {
            if (myDiskList.Count == 0)
                return;
            // Sorted with DiskNode's own comparison. That order decides which disk receives which
            // range and which free slot.
            myDiskList.Sort();

            // Every value from start to end of each existing cache node counts as taken. The free
            // prefixes are those from 0 to 255 that fall in none of those ranges.
            var takenPrefixes = new List<uint>();
            lock (myGatewayNode.CacheNodeList)
            {
                foreach (DiskNode diskNode in myGatewayNode.CacheNodeList)
                {
                    for (uint j = diskNode.DiskPrefixStart; j <= diskNode.DiskPrefixEnd; ++j)
                        takenPrefixes.Add(j);
                }
            }

            var freePrefixList = new List<byte>(256);
            for (int i = 0; i < 256; ++i)
            {
                if (!takenPrefixes.Contains((uint) i))
                    freePrefixList.Add((byte) i);
            }


            var takenSlots = new List<ushort>();
            lock (myGatewayNode.CacheNodeList)
            {
                foreach (DiskNode diskNode in myGatewayNode.CacheNodeList)
                {
                    takenSlots.Add((ushort) diskNode.Slot);
                }
            }

            var freeSlots = new List<ushort>(256);
            for (ushort slot = 1; slot <= 256; ++slot)
            {
                if (!takenSlots.Contains(slot))
                    freeSlots.Add(slot);
            }


            // With no free prefix, the exception is thrown only if some disk is not a cache disk,
            // matches one of the state pairings below, or has both start and end at zero.
            // Otherwise the disks keep their current values and no slot is assigned.
            if (freePrefixList.Count == 0)
            {
                var isValid = false;
                foreach (var diskNode in myDiskList)
                {
                    if (diskNode.DiskType != DiskSlotType.Cache
                        || (diskNode.SlotState == DiskSlotState.Online && diskNode.DiskState != DiskState.Online)
                        || (diskNode.SlotState == DiskSlotState.Online && diskNode.DiskState != DiskState.Online)
                        || (diskNode.SlotState == DiskSlotState.New && diskNode.DiskState != DiskState.None)
                        || (diskNode.DiskPrefixStart == 0 && diskNode.DiskPrefixEnd == 0))
                    {
                        isValid = true;
                        break;
                    }
                }
                if (isValid)
                    throw new Exception("No available prefixes.");
            }
            else
            {
                // Each disk gets an even share: 256 free over 3 disks gives 85, which leaves
                // extra = 256 - 255 = 1. With 100 free over 6 disks it gives 16 and extra = 4.
                var numberOfKeysPerDisk = freePrefixList.Count/myDiskList.Count;

                // offset indexes freePrefixList, not prefix values, so start and end are the free
                // prefixes found at those positions.
                var offset = 0;
                var extra = freePrefixList.Count - (myDiskList.Count*numberOfKeysPerDisk);
                for (var i = 0; i < myDiskList.Count; ++i)
                {
                    myDiskList[i].DiskPrefixStart = freePrefixList[offset];
                    myDiskList[i].DiskPrefixEnd = offset + numberOfKeysPerDisk - 1 >= freePrefixList.Count ? freePrefixList[freePrefixList.Count-1] : freePrefixList[offset + numberOfKeysPerDisk - 1];
                    // Free slots are given out in ascending order, one per disk by index. If there
                    // are fewer free slots than disks, freeSlots[i] throws
                    // ArgumentOutOfRangeException, which the constructor reports.
                    myDiskList[i].Slot = (byte) freeSlots[i];

                    // Each surplus prefix goes to the current disk with a chance of extra divided
                    // by the number of disks still unassigned, so the odds rise as disks run out.
                    // In the 3-disk case, if disk 0 takes it, disk 0 ends at freePrefixList[85],
                    // offset moves to 86, and disk 1 starts there.
                    if ((extra > 0) && ((double)extra/(double)(myDiskList.Count-i) > NextDouble()))
                    {
                        --extra;
                        myDiskList[i].DiskPrefixEnd = freePrefixList[offset + numberOfKeysPerDisk];
                        ++offset;
                    }

                    offset += numberOfKeysPerDisk;
                }
            }
        }

        private void OnInitialize(object theSender, RoutedEventArgs theE)
        {
            // The buttons switch to Cancel for the running phase. The finally block resets them so
            // that only Close shows, whatever happens.
            myInitializeButton.Visibility = Visibility.Hidden;
            myCancelButton.Visibility = Visibility.Visible;
            myCloseButton.Visibility = Visibility.Hidden;

            try
            {
                myBusyIndicator.Visibility = Visibility.Visible;
                myBusyIndicator.BusyContent = "Initializing...";
                myProgressText.Visibility = Visibility.Visible;

                Common.DoEvents();

                // With no gateway node, no request is sent and the window still reports success.
                if (myGatewayNode != null)
                {
                    var initList = new List<DiskNode>();

                    foreach (var diskNode in myDiskList)
                    {
                        // The server and cluster come from the gateway's parent chain. A parent of
                        // another type leaves a null, which throws here and is reported by the
                        // catch.
                        var serverNode = myGatewayNode.ParentNode as ServerNode;
                        var clusterNode = (serverNode.ParentNode as ClusterNode);
                        var errorCode = clusterNode.GatewayClusterNode.Cluster.InitializeDisk(serverNode.ServerName, DiskSlotType.Cache, (ushort) diskNode.Slot,
                            (ushort) diskNode.Host, (ushort) diskNode.Bus, (ushort) diskNode.Target, (ushort) diskNode.Lun,
                            diskNode.DiskPrefixStart, diskNode.DiskPrefixEnd);
                        
                        // The first code other than None stops the loop, so later disks are not
                        // sent, and the error text is shown through the catch.
                        if (errorCode != ManagementErrorCode.None)
                        {
                            Trace.WriteLine(
                                $"[AutoConfigCacheWindow::OnInitialize] - Failed INIT_DISK_REQ({diskNode.DiskPrefixStart}->{diskNode.DiskPrefixEnd}, Slot {diskNode.Slot}) to {myGatewayNode.IPAddress} with {errorCode}");

                            throw new Exception(string.Format("Initialization failed. disk: {0} error: {1}",
                                diskNode.DiskHbtlString, errorCode));
                        }
                    }

                    // Waits for about three seconds at most. The deadline and 100 passes of 30 ms
                    // end at about the same time, and whichever comes first stops the loop.
                    var initTimer = DateTime.Now.AddMilliseconds(3000);
                    for (var eating = 0; (eating < 100) && (initTimer > DateTime.Now); ++eating)
                    {
                        Thread.Sleep(30);
                        Common.DoEvents();
                    }

                    var success = false;
                    // From here Cancel is hidden, so only Close or closing the window sets the
                    // flag.
                    myBusyIndicator.BusyContent = "It is safe to close this window. The operation will continue in background.";
                    myCancelButton.Visibility = Visibility.Hidden;
                    myCloseButton.Visibility = Visibility.Visible;

                    // Runs until no disk in initList is Pending or the cancel flag is set.
                    // With an empty initList, the first pass ends it.
                    while (!success && !myIsCancling)
                    {
                        success = true;

                        if (initList.Count > 0)
                        {
                            foreach (var diskNode in initList)
                            {
                                if (diskNode.SlotState == DiskSlotState.Pending)
                                { 
                                    success = false;
                                    break;
                                }
                            }
                        }
                        Thread.Sleep(10);
                        Common.DoEvents();
                    }

                    Thread.Sleep(1000);
                }

                myBusyIndicator.Visibility = Visibility.Hidden;
                if (myIsCancling)
                    myProgressText.Text = "Initialize aborted.";
                else
                    myProgressText.Text = "Initialize OK";
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[AutoConfigCacheWindow::OnInitialize] " + ex);
                myProgressText.Text = ex.Message;
            }
            finally
            {
                myBusyIndicator.Visibility = Visibility.Hidden;
                myCancelButton.Visibility = Visibility.Hidden;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Asks for confirmation in a dialog owned by and centered on this window. Only a confirmed
        /// answer sets the flag, which the polling loop in OnInitialize reads.
        /// </summary>
        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            var confirmInitializeCancelWindow = new ConfirmWindow("Confirm operation", "Warning",
                "Canceling may interrupt the successful initialization of the disks.\r\nAre you sure you want to continue?")
            { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
            confirmInitializeCancelWindow.ShowDialog();

            if (confirmInitializeCancelWindow.IsConfirm)
            {
                myIsCancling = true;
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            // Set before Close so that a running OnInitialize loop stops polling.
            myIsCancling = true;
            Close();
        }

        /// <summary>
        /// Covers closing by any other route, such as the window's own close control, so polling
        /// still ends.
        /// </summary>
        private void OnWindowClosed(object theSender, WindowClosedEventArgs theE)
        {
            myIsCancling = true;
        }
    }
}
