/*
 * Turns a selected set of disks on or off for physical identification on one server, then closes
 * the window. The constructor stores the server and disk list. Either button handler calls
 * OnIdentify with the on/off flag. On a kernel-4 server, OnIdentify sends every disk in one
 * batched call together with a bitmask. Otherwise it sends one call per disk, routed to the
 * storage or gateway cluster by disk type. Each error code other than None opens a modal warning.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    ///   Interaction logic for IdentifyDiskWindow.xaml
    /// </summary>
    public partial class IdentifyDiskWindow : RadWindow
    {
        /// <summary>
        /// Disks chosen by the caller; on the kernel-4 path their list order decides which bitmask
        /// bit each one gets.
        /// </summary>
        private List<DiskNode> myDiskNodes;
        /// <summary>
        /// Supplies the ServerName for every management call, and its ParentNode must be a
        /// ClusterNode for anything to be sent.
        /// </summary>
        private ServerNode myServerNode;

        internal IdentifyDiskWindow( ServerNode theServerNode, List<DiskNode> theDiskNodes )
        {
            this.InitializeComponent();
            this.myServerNode = theServerNode;
            this.myDiskNodes = theDiskNodes;

            this.myNumDiskSelected.Text = "Number of disks selected: " + theDiskNodes.Count;
        }

        /// <summary>
        /// Start and stop differ only in the flag passed to OnIdentify.
        /// </summary>
        private void OnStartIdentify( object theSender, RoutedEventArgs theEventArgs )
        {
            this.OnIdentify( true );
            this.Close();
        }

        private void OnStopIdentify( object theSender, RoutedEventArgs theEventArgs )
        {
            this.OnIdentify( false );
            this.Close();
        }

        private void OnIdentify( bool theOnOff )
        {
            // Without a parent ClusterNode nothing is sent and OnIdentify returns; the calling
            // handler still closes the window.
            ClusterNode clusterNode = this.myServerNode.ParentNode as ClusterNode;
            if (clusterNode == null)
                return;

            try
            {
                // Kernel-4 servers take the whole list in one call, addressed by host, bus, target
                // and LUN instead of slot.
                if (this.myServerNode.IsKernel4)
                {
                    List<DiskHBTL> theDiskList = new List<DiskHBTL>();

                    // Thirty-two bytes give 256 bits, one per position in the disk list.
                    byte[] theBitmask = new byte[32];
                    int theTargetIndex = 0;
                    foreach(DiskNode d in myDiskNodes)
                    {
                        DiskHBTL theDisk = new DiskHBTL();
                        theDisk.DiskHost = d.Host;
                        theDisk.DiskBus = d.Bus;
                        theDisk.DiskTarget = d.Target;
                        theDisk.DiskLun = d.Lun;

                        theDiskList.Add(theDisk);

                        // Example: the tenth disk has index 9, so it sets byte 1, bit 1 (value
                        // 0x02).
                        int theByteIndex = theTargetIndex / 8;
                        int theBitIndex = theTargetIndex % 8;

                        // When turning off, each OR adds 0, so no bits are set and only the disk
                        // list tells the server which disks are meant.
                        theBitmask[theByteIndex] = (byte)(theBitmask[theByteIndex] | ((byte)(theOnOff ? (1 << theBitIndex) : 0)));
                        theTargetIndex++;
                    }

                    ManagementErrorCode theError = clusterNode.ObjectStoreClusterNode.Cluster.SetDiskIdentifyStatus(this.myServerNode.ServerName, theDiskList, theBitmask);
                    if (theError != ManagementErrorCode.None)
                    {
                        WarningWindow theWarningWindow = new WarningWindow("Identify Disk", "Error sending identify disk", theError.ToString());
                        theWarningWindow.Owner = Application.Current.MainWindow;
                        theWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        theWarningWindow.ShowDialog();
                    }
                }
                else
                {
                    // The other path makes one call per disk. Storage slots go through the
                    // object-store cluster and cache slots through the gateway cluster.
                    foreach (DiskNode d in myDiskNodes)
                    {
                        ManagementErrorCode theError = ManagementErrorCode.None;
                        if (d.DiskType == DiskSlotType.Storage)
                        {
                            theError = clusterNode.ObjectStoreClusterNode.Cluster.IdentifyDisk(this.myServerNode.ServerName, d.DiskType, (ushort)d.Slot, theOnOff);
                        }
                        else if (d.DiskType == DiskSlotType.Cache)
                        {
                            theError = clusterNode.GatewayClusterNode.Cluster.IdentifyDisk(this.myServerNode.ServerName, d.DiskType, (ushort)d.Slot, theOnOff);
                        }
                        else
                        {
                            // Any other slot type gets a warning and no call.
                            WarningWindow theWarningWindow = new WarningWindow("Identify Disk", "Disk in wrong state", theError.ToString());
                            theWarningWindow.Owner = Application.Current.MainWindow;
                            theWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            theWarningWindow.ShowDialog();
                        }

                        // Each failing disk opens its own modal dialog, so several disks can
                        // produce several warnings in a row.
                        if (theError != ManagementErrorCode.None)
                        {
                            WarningWindow theWarningWindow = new WarningWindow("Identify Disk", "Error sending identify disk", theError.ToString());
                            theWarningWindow.Owner = Application.Current.MainWindow;
                            theWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            theWarningWindow.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception from the calls is caught and discarded above, so the window still
            // closes here.
            this.Close();
        }
    }
}
