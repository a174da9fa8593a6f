/*
 * Takes the selected disks, gives each one a prefix range and a slot that no disk of the object
 * store already uses, and then sends an initialize request for each disk. The constructor fills
 * myDiskList and calls CalcPrefixes, which sorts that list in place and writes the new values into
 * its DiskNode objects. OnInitialize sends those values and then polls until no requested disk
 * reports Initializing. myIsCancling is set by the cancel, close and window-closed handlers, and
 * the polling loop reads it to stop early. If the constructor throws, the window shows the error
 * text and a Close button in place of Initialize.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class AutoConfigDiskWindow : RadWindow
    {
        #region Private Member Fields
        /// <summary>
        /// Set by OnCancel after confirmation, by OnClose and by OnWindowClosed. The wait loop in
        /// OnInitialize reads it on every pass and ends once it is true; volatile makes each of
        /// those reads see the latest write.
        /// </summary>
        private volatile bool myIsCancling;

        /// <summary>
        /// Supplies the prefixes and slots already taken. Its parent server and that server's
        /// parent cluster are used to send the initialize request.
        /// </summary>
        private ObjectStoreNode          myObjectStoreNode;

        /// <summary>
        /// The selected disks. CalcPrefixes sorts this list in place and sets DiskPrefixStart,
        /// DiskPrefixEnd and Slot on its DiskNode objects, and OnInitialize sends those values.
        /// </summary>
        private List<DiskNode>           myDiskList;        
        #endregion Private Member Fields

        #region Public Properties

        internal string Header { set { myHeader.Text = value; } }

        #endregion Public Properties

        #region Constructor 
        public static double NextDouble()
        {
            var guid = Guid.NewGuid();
            var bytes = guid.ToByteArray();
            var value = ((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | (bytes[3]));
            return ((uint) value)/((double) uint.MaxValue);
        }
        /// <summary>
        /// The disk list must be filled before CalcPrefixes reads it. Any exception, such as a
        /// prefix shortage thrown by CalcPrefixes, hides the disk count and the Initialize button,
        /// shows the message and shows Close.
        /// </summary>
        internal AutoConfigDiskWindow(ObjectStoreNode theObjectStoreNode, ObservableCollection<object> theSelectedDisks)
        {
            try
            {
                myObjectStoreNode = theObjectStoreNode;

                myDiskList = new List<DiskNode>();

                InitializeComponent();

                GetDisksToInitialize(theSelectedDisks);
                CalcPrefixes();

                myNumberOfDisksTextBlock.Text = myDiskList.Count.ToString();
            }
            catch (Exception theException)
            {
                myNumberOfDisksTextBlock.Visibility = Visibility.Collapsed;
                myMessageTextBlock.Text = theException.Message;
                myInitializeButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }
        #endregion Constructor

        /// <summary>
        /// Collect all disks that will be initialized.
        /// </summary>
        private void GetDisksToInitialize(ObservableCollection<object> theSelectedDisks)
        {
            // The foreach casts every item to DiskNode, so an item of another type throws
            // InvalidCastException, and the constructor's catch shows that message.
            foreach (DiskNode aDisk in theSelectedDisks)
            {
                myDiskList.Add(aDisk);
            }
        }
        /// <summary>
        /// Comparison between two tupples. The compare is on item2 and the return value are the opposite.
        /// To be sorted from the largest to the smallest instead of the other way around.
        /// </summary>
        private int GapsCountInvertComparision(Tuple<int, int> gap1, Tuple<int, int> gap2)
        {
            // Null gaps sort after non-null ones, and two nulls compare equal.
            if (gap1 == null && gap2 == null)
            {
                return 0;
            }
            else if (gap1 != null && gap2 == null)
            {
                return -1;
            }
            else if (gap1 == null && gap2 != null)
            {
                return 1;
            }

            // The sign is flipped so that longer gaps sort first. For gap lengths 5 and 2,
            // CompareTo gives 1, which is returned as -1, so the gap of 5 comes before the gap of
            // 2.
            int res = gap1.Item2.CompareTo(gap2.Item2);

            if (res == 1)
            {
                return -1;
            }
            else if (res == -1)
            {
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// Calculate prefixes to be used for the initialize command.
        /// </summary>
        private void CalcPrefixes()
        {
            // With no disks nothing is assigned, and the window shows a count of 0.
            if (myDiskList.Count == 0)
            {
                return;
            }

            ///--- Sort the disks
            myDiskList.Sort();

            /** The prefixes that are already in use. */
            List<uint> usedPrefixes = new List<uint>();

            // Prefix ranges are inclusive, so a disk with 10..12 marks 10, 11 and 12 as used. The
            // lock holds off any other code that locks the same list while it is being scanned.
            lock (myObjectStoreNode.DiskNodeList)
            {
                foreach (DiskNode aDiskNode in myObjectStoreNode.DiskNodeList)
                {
                    for (uint prefix = aDiskNode.DiskPrefixStart; prefix <= aDiskNode.DiskPrefixEnd; prefix++)
                    {
                        usedPrefixes.Add(prefix);
                    }
                }
            }

            List<byte> freePrefixes = new List<byte>(256);
            // The prefix space is 0..255. freePrefixes ends up in ascending order, and the gap
            // scan below depends on that order.
            for (int prefix = 0; prefix < 256; prefix++)
            {
                if (!usedPrefixes.Contains((uint) prefix))
                {
                    freePrefixes.Add((byte) prefix);
                }
            }

            /** The slots that are already in use. */
            List<ushort> usedSlots = new List<ushort>();

            lock (myObjectStoreNode.DiskNodeList)
            {
                foreach (DiskNode aDiskNode in myObjectStoreNode.DiskNodeList)
                {
                    usedSlots.Add(aDiskNode.Slot);
                }
            }

            List<ushort> freeSlots = new List<ushort>(256);
            // Slots are numbered from 1. freeSlots also ascends, and the n-th disk in the final
            // order takes the n-th free slot.
            for (ushort slot = 1; slot <= 256; slot++)
            {
                if (!usedSlots.Contains(slot))
                {
                    freeSlots.Add(slot);
                }
            }

            // When no prefix is free, this only throws if some selected disk is not a storage disk, has
            // slot state New or Online without disk state Online, has slot state Empty without
            // disk state None, or has the range 0..0. Otherwise the disks keep their current prefixes
            // and slots.
            if (freePrefixes.Count == 0)
            {
                Trace.WriteLine(string.Format("{0} unused prefixes found {1} unused slots", freePrefixes.Count, freeSlots.Count));
                bool result = false;
                foreach (DiskNode diskNode in myDiskList)
                {
                    Trace.WriteLine(string.Format(
                                        "Disk {0} is in state {1}/{2}", diskNode, diskNode.SlotState, diskNode.DiskState));

                    if ((diskNode.DiskType != TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Storage) ||

                        (diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.New   && diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online) ||
                        (diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Online  && diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.Online) ||
                        (diskNode.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Empty && diskNode.DiskState != TALDERIX.TALDERIXApp.ManagementAPI.DiskState.None) ||
                        ((diskNode.DiskPrefixStart == 0) && (diskNode.DiskPrefixEnd == 0)))
                    {
                        result = true;
                        break;
                    }
                }
                if (result)
                {
                    throw new Exception("No available prefixes.");
                }
            }
            else
            {
                List<DiskNode> sortedDiskList = new List<DiskNode>();

                // This assigns the same list rather than a copy, so sorting or updating
                // sortedDiskList changes myDiskList and the selected DiskNode objects themselves.
                sortedDiskList = myDiskList;

                // Retrieve the gaps/ Create tupples with <Start-prefix, Length of gap>
                List<Tuple<int, int>> gaps = new List<Tuple<int, int>>();
                int currentGapStart = 0;
                for (int gapIndex = 0; gapIndex < freePrefixes.Count; gapIndex++)
                {
                    // A jump of more than one between neighbouring free prefixes closes the
                    // current run. For example, free prefixes 10,11,12,40,41 give (10, 2) when
                    // index 3 is reached and (40, 1) after the loop; Item2 is the run length minus
                    // one.
                    if ((gapIndex > 0) && ((freePrefixes[gapIndex]) > (freePrefixes[gapIndex - 1] + 1)))
                    {
                        gaps.Add(new Tuple<int, int>(freePrefixes[currentGapStart], (freePrefixes[gapIndex - 1]) - freePrefixes[currentGapStart]));
                        currentGapStart = gapIndex;
                    }
                }
                // The last run is closed here, so gaps has at least one entry whenever any prefix
                // is free.
                gaps.Add(new Tuple<int, int>(freePrefixes[currentGapStart], (freePrefixes[freePrefixes.Count - 1]) - freePrefixes[currentGapStart]));

                Trace.WriteLine(string.Format("{0} unused prefixes found {1} unused slots {2} gaps found", freePrefixes.Count, freeSlots.Count, gaps.Count));

                // A single run is split among all disks in proportion to each disk's Total.
                if (gaps.Count == 1) // Only one gap
                {
                    int prefixStart = gaps[0].Item1;
                    // Adding 1 turns the stored last-minus-first back into a count of prefixes.
                    int prefixLen = gaps[0].Item2 + 1;

                    long totalSize = 0L;
                    for (int lastindex = 0; lastindex < myDiskList.Count; lastindex++)
                    {
                        totalSize += myDiskList[lastindex].Total;
                    }

                    int prefixTotLen = prefixLen;

                    /// Re-calculate prefixes sizes according to disk size/numbers
                    for (int diskIndex = 0; diskIndex < sortedDiskList.Count; diskIndex++)
                    {
                        // Each disk except the last gets its share of the remaining prefixes after
                        // one is held back for every remaining disk, plus one; the last disk takes
                        // whatever is left. For example, with 100 prefixes and totals 300 then
                        // 100, the first disk gets (100-2)*300/400 = 73 (truncated) + 1 = 74,
                        // leaving 26 for the second.
                        int prefixLenForDisk = ((diskIndex == (sortedDiskList.Count - 1)) ? prefixTotLen : ((int) ((((prefixTotLen - (sortedDiskList.Count - diskIndex)) * sortedDiskList[diskIndex].Total)) / totalSize)) + 1);

                        sortedDiskList[diskIndex].DiskPrefixStart = (byte) prefixStart;
                        sortedDiskList[diskIndex].DiskPrefixEnd   = (byte) (prefixStart + prefixLenForDisk - 1);
                        sortedDiskList[diskIndex].Slot            = (byte) freeSlots[diskIndex];

                        // Reducing totalSize and prefixTotLen keeps each later share relative to
                        // what remains. Moving prefixStart past the range just given keeps the
                        // ranges contiguous and non-overlapping.
                        totalSize    -= sortedDiskList[diskIndex].Total;
                        prefixTotLen -= prefixLenForDisk;
                        prefixStart  += prefixLenForDisk;
                    }
                }
                else if (sortedDiskList.Count == 1) // more than one gap. Only one disk.
                {
                    sortedDiskList[0].DiskPrefixStart = (byte) gaps[0].Item1;
                    sortedDiskList[0].DiskPrefixEnd   = (byte) (gaps[0].Item1 + gaps[0].Item2);
                    sortedDiskList[0].Slot            = (byte) freeSlots[0];
                }
                else if (sortedDiskList.Count <= gaps.Count)
                {
                    // After both sorts, disk i takes gap i whole, longest gap first, and any extra
                    // gaps stay unused.
                    sortedDiskList.Sort(DiskNode.DiskNodeInvertSizeComparison);
                    gaps.Sort(GapsCountInvertComparision);

                    for (int diskIndex = 0; diskIndex < sortedDiskList.Count; diskIndex++)
                    {
                        sortedDiskList[diskIndex].DiskPrefixStart = (byte)gaps[diskIndex].Item1;
                        sortedDiskList[diskIndex].DiskPrefixEnd   = (byte)(gaps[diskIndex].Item1 + gaps[diskIndex].Item2);
                        sortedDiskList[diskIndex].Slot            = (byte)freeSlots[diskIndex];
                    }
                }
                else
                {
                    // With more disks than runs (and more than one run), the constructor's catch
                    // shows this message and hides Initialize.
                    throw new Exception("Can't distribute the disk(s) on free prefixes.");
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// Requests initialization of each disk in turn with its computed slot and prefix range,
        /// then waits until none reports Initializing. The first result other than None throws, so
        /// later disks are not requested and earlier requests stay sent. The finally block restores
        /// the Close button on every path.
        /// </summary>
        private void OnInitialize(object theSender, RoutedEventArgs theE)
        {
            myInitializeButton.Visibility = Visibility.Hidden;
            myCancelButton.Visibility     = Visibility.Visible;
            myCloseButton.Visibility      = Visibility.Hidden;

            try
            {
                myBusyIndicator.Visibility      = Visibility.Visible;
                myBusyIndicator.BusyContent     = "Initializing...";
                myProgressText.Visibility       = Visibility.Visible;
                // DoEvents lets the busy indicator and progress text paint before the blocking
                // calls below.
                Common.DoEvents();

                if (myObjectStoreNode != null)
                {
                    List<DiskNode> initializingDisks = new List<DiskNode>();
                    foreach (DiskNode diskNode in myDiskList)
                    {
                        // The server name comes from the object store's parent, and the cluster
                        // comes from the server's parent.
                        ServerNode theServerNode = myObjectStoreNode.ParentNode as ServerNode;
                        ClusterNode myClusterNode = theServerNode.ParentNode as ClusterNode;

                        TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode errorCode = 
                    myClusterNode.ObjectStoreClusterNode.Cluster.InitializeDisk(theServerNode.ServerName, 
                                                                TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotType.Storage, (ushort) diskNode.Slot, 
                                                                (ushort)diskNode.Host, (ushort)diskNode.Bus, (ushort)diskNode.Target, (ushort)diskNode.Lun, 
                                                                diskNode.DiskPrefixStart, diskNode.DiskPrefixEnd);
                        if (errorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                        {
                            Trace.WriteLine(
                                string.Format("[AutoConfigDiskWindow::OnInitialize] - Failed INIT_DISK_REQ({0}->{1}, Slot {2}) to {3} with {4}",
                                              diskNode.DiskPrefixStart, diskNode.DiskPrefixEnd, diskNode.Slot,
                                              myObjectStoreNode.IPAddress, errorCode));

                            throw new Exception(string.Format("Initialization failed. disk: {0} error: {1}", diskNode.DiskHbtlString, errorCode));
                        }

                        initializingDisks.Add(diskNode);
                    }

                    /** Wait at most 3 seconds before polling the disk states. */
                    DateTime waitEnd = DateTime.Now.AddMilliseconds(3000) ;

                    ///--- Give the node time to start the initialization.
                    for(int index = 0; (index < 100) && (waitEnd > DateTime.Now); index++)
                    {
                        // Runs at most 100 passes of 30 ms, cut short by the 3 second deadline,
                        // and DoEvents keeps the window responsive meanwhile.
                        Thread.Sleep(30);
                        Common.DoEvents();
                    }

                    bool isInit = false;
                    myBusyIndicator.BusyContent = "Waiting for disk initialization to finish... It is safe to close this window \nthe operation will continue in background.";
                    // Runs until no disk in initializingDisks reports slot state Initializing, or
                    // until cancel, close or window-closed sets myIsCancling.
                    while (!isInit && !myIsCancling)
                    {
                        ///--- Init to done - Let the initializing disk change it value to false again if still initializing
                        isInit = true;

                        if (initializingDisks.Count > 0)
                        {
                            foreach (DiskNode aDisk in initializingDisks)
                            {
                                // One disk still reporting Initializing is enough to keep waiting.
                                // The loop reads the same DiskNode objects on each pass, so it
                                // ends only when their SlotState changes.
                                if (aDisk.SlotState == TALDERIX.TALDERIXApp.ManagementAPI.DiskSlotState.Initializing)
                                {
                                    isInit = false;
                                    break;
                                }
                            }
                        }

                        // The short sleep plus DoEvents lets Cancel and Close clicks run and set
                        // myIsCancling during polling.
                        Thread.Sleep(10);
                        Common.DoEvents();
                    }

                    Thread.Sleep(1000);
                }

                // If myObjectStoreNode is null, no request is sent, and the text reads OK unless
                // the flag was set.
                myBusyIndicator.Visibility = Visibility.Hidden;
                if(myIsCancling)
                {
                    myProgressText.Text       = "Initialize aborted.";
                }
                else
                {
                    myProgressText.Text       = "Initialize OK";
                }

            }
            catch(Exception theException)
            {
                Trace.WriteLine("[AutoConfigDiskWindow::OnInitialize] " + theException);
                myProgressText.Text = theException.Message;
            }
            finally
            {
                myBusyIndicator.Visibility = Visibility.Hidden;
                myCancelButton.Visibility = Visibility.Hidden;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the flag only after the user confirms. The window stays open, so OnInitialize can
        /// leave its loop and show "Initialize aborted."
        /// </summary>
        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            ConfirmWindow theConfirmWindow
                = new ConfirmWindow("Confirm operation", "Warning", "Canceling may interrupt the successful initialization of the disks.\r\nAre you sure you want to continue?")
                      {
                          WindowStartupLocation = WindowStartupLocation.CenterOwner,
                          Owner                 = this
                      };

            theConfirmWindow.ShowDialog();

            if(theConfirmWindow.IsConfirm)
            {
                myIsCancling = true;
            }
        }

        /// <summary>
        /// Setting the flag before closing makes a running wait loop end.
        /// </summary>
        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            Close();
        }

        /// <summary>
        /// Sets the flag whenever the window closes, so the wait loop stops on that path too.
        /// </summary>
        private void OnWindowClosed(object theSender, Telerik.Windows.Controls.WindowClosedEventArgs theE)
        {
            myIsCancling = true;
        }
        #endregion Private Methods
    }
}
