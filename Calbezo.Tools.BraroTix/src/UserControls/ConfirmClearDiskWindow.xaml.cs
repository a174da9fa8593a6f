/*
 * Clears the disks of the selected servers in one cluster, after the user confirms. The
 * constructor counts the gateway cache disks and object store disks that the cluster license
 * covers and shows a summary. The clear button is enabled only while the yes item of the confirm
 * combo box is selected. OnClear runs everything on the calling thread: TakeDisksOffline sends
 * offline requests and waits until every disk reports Offline; each disk not already New then gets
 * an InitializeDiskBegin request; the pending request ids are polled with InitializeDiskEnd;
 * finally the code waits for the finished disks to report Online. The volatile myIsCanceling flag
 * is set by the cancel, close and preview-closed handlers, and every loop checks it so the
 * sequence can stop between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using TALDERIX.TALDERIXApp.ManagementAPI;
using static TALDERIX.TALDERIXApp.ManagementAPI.Management;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ConfirmClearDiskWindow.xaml
    /// </summary>
    public partial class ConfirmClearDiskWindow : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Servers whose disks are counted, taken offline and initialized. The constructor, OnClear
        /// and TakeDisksOffline all walk this same list.
        /// </summary>
        readonly List<ServerNode> myServerNodeList;
        /// <summary>
        /// Set to true by OnCancel, OnClose and OnPreviewClosed, and never reset in this class. It
        /// is volatile because the polling loops read it repeatedly while other handlers set it.
        /// </summary>
        volatile bool myIsCanceling = false;
        /// <summary>
        /// Cluster used for the window header and for the title of the cancel confirmation dialog.
        /// </summary>
        readonly ClusterNode myClusterNode;
        /// <summary>
        /// The four wording fields are filled by SetupWording from NodesCount and DiskCount. They
        /// are empty until SetupWording has run.
        /// </summary>
        string myNodeNounAccordingToCount;
        string myDiskNounAccordingToCount;
        string myDiskParticipleAccourdingToCount;
        /// <summary>
        /// Despite its name, this holds the disk noun followed by its verb, for example "disks
        /// were". It is used in the final "cleared" message.
        /// </summary>
        string myNodeNounWithParticipleAccourdingToCount;
        /// <summary>
        /// DiskCount and NodesCount are computed once in the constructor. They drive only the
        /// wording, not which disks are processed.
        /// </summary>
        int DiskCount = 0;
        int NodesCount = 0;

        /// <summary>
        /// Each server adds one to NodesCount. Its cache disks count only if the license contains
        /// the gateway, and its object store disks only if the license contains storage. For
        /// example, 2 servers with 3 cache and 4 storage disks each, under a license with both,
        /// give NodesCount 2 and DiskCount 14. The summary then reads "14 disks in 2 nodes were
        /// selected for clearing."
        /// </summary>
        internal ConfirmClearDiskWindow(List<ServerNode> theServerNodeList, ClusterNode theClusterNode)
        {
            myClusterNode = theClusterNode;
            myServerNodeList = theServerNodeList;
            InitializeComponent();

            foreach (ServerNode lServerNode in theServerNodeList)
            {
                NodesCount += 1;
                if (theClusterNode.License.ContainsGateway)
                {
                    DiskCount += lServerNode.GatewayNode.CacheNodeList.Count;
                }
                if (theClusterNode.License.ContainsStorage)
                {
                    DiskCount += lServerNode.ObjectStoreNode.DiskNodeList.Count;
                }
            }
            // Must run after the counting loop, because the nouns and verb depend on the final
            // counts.
            SetupWording();

            myProgressText.Text = DiskCount + " " + myDiskNounAccordingToCount + 
                " in " + NodesCount + " " + myNodeNounAccordingToCount + " " + 
                myDiskParticipleAccourdingToCount + " selected for clearing.";

            // Starts on the no item, so the clear button stays disabled until the user picks yes
            // (see OnConfirmSelectionChanged).
            myNoConfirm.IsSelected = true;
            Header = theClusterNode.Name;

            myBusyIndicator.IsBusy = false;
        }

        /// <summary>
        /// Only a count of exactly 1 gives the singular. Zero and every larger count give the
        /// plural: 1 disk gives "disk was", 0 disks give "disks were".
        /// </summary>
        internal void SetupWording()
        {
            myNodeNounAccordingToCount = "node" + (NodesCount != 1 ? "s" : "");
            myDiskNounAccordingToCount = "disk" + (DiskCount != 1 ? "s" : "");
            myDiskParticipleAccourdingToCount = DiskCount != 1 ? "were" : "was";
            myNodeNounWithParticipleAccourdingToCount = myDiskNounAccordingToCount + " " + 
                myDiskParticipleAccourdingToCount;           
        }


        /// <summary>
        /// Runs the whole clear sequence in one handler: offline, initialize, wait for the requests
        /// to end, then wait for the disks to be online. Each phase starts only if myIsCanceling is
        /// still false. The finally block always hides the busy indicator and shows the close
        /// button, whether the sequence finished, was canceled or threw.
        /// </summary>
        void OnClear(object theSender, RoutedEventArgs theE)
        {
            myProgressText.Text = "";

            try
            {
                // Swaps Clear for Cancel and disables the confirm combo box, so the user cannot
                // change the confirmation or start a second run while this one is active.
                myClearButton.Visibility = Visibility.Collapsed;
                myCancelButton.Visibility = Visibility.Visible;
                
                myConfirmComboBox.IsEnabled = false;

                myBusyIndicator.IsBusy = true;
                myBusyIndicator.BusyContent = "Taking the " + myDiskNounAccordingToCount
                    + " offline...";

                // Counts disks that were already New plus those whose
                // InitializeDiskBegin returned Pending. It does not count disks confirmed
                // online.
                int lInitializedDisksCount = 0;

                // Returns once every listed disk reports Offline, or as soon as myIsCanceling is
                // set.
                TakeDisksOffline();

                // Maps each pending initialize request id to the node that owns the disk and to
                // the disk itself. The node type later selects which cluster is polled for the
                // result. A repeated id would make Dictionary.Add throw, and the outer catch would
                // handle it.
                Dictionary<UInt64, Tuple<BaseNode, DiskNode>> lStartedDiskInitializing =
                    new Dictionary<UInt64, Tuple<BaseNode, DiskNode>>();

                // Collects one "node : disk: name error: code" line for each request that fails to
                // start or that ends with an error.
                List<string> lErrorMessages = new List<string>();

                if (myIsCanceling == false)  // Start to initialize the Disks
                {
                    myBusyIndicator.BusyContent = "Initializing the " + myDiskNounAccordingToCount + "...";

                    foreach (ServerNode lServerNode in myServerNodeList)
                    {
                        // The null check lets servers without a gateway part pass through. The
                        // cancel check stops new requests between server parts.
                        if (lServerNode.GatewayNode != null && myIsCanceling == false)
                        {
                            // Holds the lock on the disk list while iterating it, using the same
                            // list object that TakeDisksOffline locks.
                            lock (lServerNode.GatewayNode.CacheNodeList)
                            {
                                foreach (DiskNode lDiskNode in lServerNode.GatewayNode.CacheNodeList)
                                {
                                    // Skip if the Disk is already initialized
                                    if (lDiskNode.SlotState == DiskSlotState.New)
                                    {
                                        lInitializedDisksCount += 1;
                                    }
                                    else
                                    {
                                        UInt64 lRequestId = 0;
                                        // Gateway cache disks are started as Cache and object store
                                        // disks as Storage. The UInt16 casts are unchecked by default,
                                        // so values above 65535 wrap.
                                        ManagementErrorCode lErrorCode = ((ClusterNode)lServerNode.ParentNode).
                                            GatewayClusterNode.Cluster.InitializeDiskBegin(
                                            lServerNode.ServerName,
                                            DiskSlotType.Cache,
                                            (UInt16)lDiskNode.Slot,
                                            (UInt16)lDiskNode.Host,
                                            (UInt16)lDiskNode.Bus,
                                            (UInt16)lDiskNode.Target,
                                            (UInt16)lDiskNode.Lun,
                                            lDiskNode.DiskPrefixStart,
                                            lDiskNode.DiskPrefixEnd,
                                            out lRequestId);

                                        // Only Pending means the request was accepted, so only
                                        // Pending requests are remembered for polling. Every other
                                        // result becomes an error line, and that disk is not
                                        // polled.
                                        if (lErrorCode == ManagementErrorCode.Pending)
                                        {
                                            lStartedDiskInitializing.Add(lRequestId, 
                                                new Tuple<BaseNode, DiskNode>(lServerNode.GatewayNode, lDiskNode));
                                            lInitializedDisksCount += 1;
                                        }
                                        else
                                        {
                                            lErrorMessages.Add(
                                                String.Format("{0} : disk: {1} error: {2}",
                                                    lServerNode.GatewayNode.Name, lDiskNode.Name, lErrorCode));
                                        }
                                        // Common.DoEvents is called after each request is issued.
                                        Common.DoEvents();
                                    }
                                }
                            }
                        }

                        // Same steps as the gateway block above, but with the Storage slot type
                        // and the object store cluster.
                        if (lServerNode.ObjectStoreNode != null && myIsCanceling == false)
                        {
                            // Locks the object store disk list while iterating it, as the gateway
                            // block does.
                            lock (lServerNode.ObjectStoreNode.DiskNodeList)
                            {
                                foreach (DiskNode lDiskNode in lServerNode.ObjectStoreNode.DiskNodeList)
                                {
                                    // Skip if the Disk is already initialized
                                    if (lDiskNode.SlotState == DiskSlotState.New)
                                    {
                                        lInitializedDisksCount += 1;
                                    }
                                    else
                                    {
                                        UInt64 lRequestId = 0;
                                        ManagementErrorCode lErrorCode = ((ClusterNode)lServerNode.ParentNode).
                                            ObjectStoreClusterNode.Cluster.InitializeDiskBegin(
                                            lServerNode.ServerName,
                                            DiskSlotType.Storage,
                                            (UInt16)lDiskNode.Slot,
                                            (UInt16)lDiskNode.Host,
                                            (UInt16)lDiskNode.Bus,
                                            (UInt16)lDiskNode.Target,
                                            (UInt16)lDiskNode.Lun,
                                            lDiskNode.DiskPrefixStart,
                                            lDiskNode.DiskPrefixEnd,
                                            out lRequestId);

                                        // As above, only Pending requests are kept for polling,
                                        // and they are credited to the object store node.
                                        if (lErrorCode == ManagementErrorCode.Pending)
                                        {
                                            lStartedDiskInitializing.Add(lRequestId, 
                                                new Tuple<BaseNode, DiskNode>(lServerNode.ObjectStoreNode, lDiskNode));
                                            lInitializedDisksCount += 1;
                                        }
                                        else
                                        {
                                            lErrorMessages.Add(
                                                String.Format("{0} : disk: {1} error: {2}",
                                                lServerNode.ObjectStoreNode.Name, lDiskNode.Name, lErrorCode));
                                        }
                                        Common.DoEvents();
                                    } 
                                }
                            }
                        }                        
                    }
                }

                
                // Skipped entirely when canceled during the offline or initialize phase, so no
                // polling or online wait happens after a cancel.
                if (myIsCanceling == false)  // Wait for the Disk initializing to complete
                {
                    myBusyIndicator.BusyContent = "Waiting for the " + myDiskNounAccordingToCount + " to be initialized...";
                    // From here on the user can only close. OnClose sets myIsCanceling, which the
                    // polling loops below check.
                    myCancelButton.Visibility = Visibility.Collapsed;
                    myCloseButton.Visibility = Visibility.Visible;

                    bool lReady = false;
                    // Pauses for about one second before the first poll. The loop sleeps 10 ms per
                    // pass and calls Common.DoEvents, ending at the deadline or after 100 passes,
                    // whichever comes first.
                    DateTime lWaitDelayTime = DateTime.Now.AddMilliseconds(1000);

                    for (int i = 0; i < 100; i++)
                    {
                        if (lWaitDelayTime <= DateTime.Now)
                        {
                            break;
                        }
                        Common.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }

                    // Disks whose initialize request ended with None. Only these are checked in
                    // the online wait below.
                    List<DiskNode> lDisksBeingInitialized = new List<DiskNode>();
                    // Ids are collected during a pass and removed afterwards, because the
                    // dictionary cannot be changed while it is being enumerated.
                    List<UInt64> lFinishedWithInitializing = new List<UInt64>();
                    BaseNode lBaseNode;
                    UInt64 lRequestId;
                    DiskNode lDiskNode;
                    ManagementErrorCode lErrorCode;

                    bool lInitiazingDisks;

                    // Wait for the disk initializing to complete
                    do
                    {
                        // Sleeps 50 ms between polling passes.
                        System.Threading.Thread.Sleep(50);
                        lReady = false;
                        lFinishedWithInitializing.Clear();

                        foreach (KeyValuePair<UInt64, Tuple<BaseNode, DiskNode>> kvp
                            in lStartedDiskInitializing)
                        {
                            Common.DoEvents();
                            
                            // Leaves the current pass early. The do-while condition then ends the
                            // wait.
                            if (myIsCanceling)
                            {
                                break;
                            }

                            lBaseNode = kvp.Value.Item1;
                            lRequestId = kvp.Key;
                            lDiskNode = kvp.Value.Item2;

                            // Gateway disks are polled on the gateway cluster; any other owner is
                            // treated as an ObjectStoreNode. Both paths reach the cluster through
                            // owner node, then ServerNode, then ClusterNode.
                            if (lBaseNode is GatewayNode)
                            {
                                GatewayNode lGatewayNode = lBaseNode as GatewayNode;
                                // DiskTimeoutTime from the application settings is passed as the
                                // timeout for each end call.
                                lErrorCode = ((ClusterNode)((ServerNode)lGatewayNode.ParentNode).ParentNode).GatewayClusterNode.
                                    Cluster.InitializeDiskEnd(lRequestId,
                                    Settings.Default.DiskTimeoutTime);
                            }
                            else
                            {
                                ObjectStoreNode lObjectStoreNode = lBaseNode as ObjectStoreNode;
                                lErrorCode = ((ClusterNode)((ServerNode)lObjectStoreNode.ParentNode).ParentNode).ObjectStoreClusterNode.
                                    Cluster.InitializeDiskEnd(lRequestId,
                                           Settings.Default.DiskTimeoutTime);
                            }

                            // Disk initializing completed
                            if (lErrorCode == ManagementErrorCode.None)
                            {
                                // None means the disk finished initializing. Its id is queued for
                                // removal and the disk is queued for the online check.
                                lFinishedWithInitializing.Add(lRequestId);
                                lDisksBeingInitialized.Add(lDiskNode);
                            }
                            else 
                            if (lErrorCode != ManagementErrorCode.Pending)
                            {
                                // Handle errors

                                lErrorMessages.Add(
                                    String.Format("{0} : disk: {1} error: {2}",
                                        lBaseNode.Name, lDiskNode.Name, lErrorCode));
                            }
                        }

                        // Remove from the started list all disk initializings that we have an end result for.
                        foreach (UInt64 lKey in lFinishedWithInitializing)
                        {
                            // Removing the finished ids shrinks the set polled on the next pass.
                            lStartedDiskInitializing.Remove(lKey);
                        }

                        // If no request was started, for example when every disk was already
                        // New, this ends on the first pass.
                        if (lStartedDiskInitializing.Count <= 0)
                        {
                            lReady = true; // Finished
                        }

                        Common.DoEvents();
                    } while (myIsCanceling == false && lReady == false);
                    
                    
                    // Wait for the initialized disk to come online
                    myBusyIndicator.BusyContent = "Waiting for the " + myDiskNounAccordingToCount + " to come online...";

                    // Each pass assumes every disk is online and resets the flag on the first disk
                    // that is not. An empty list ends on the first pass. This loop has no sleep
                    // and polls continuously, calling Common.DoEvents each pass.
                    lInitiazingDisks = false;
                    
                    do
                    {
                        lInitiazingDisks = true;
                        foreach (DiskNode lDiskNode2 in lDisksBeingInitialized)
                        {
                            if (lDiskNode2.DiskState != DiskState.Online)
                            {
                                lInitiazingDisks = false;
                                break;
                            }
                        }
                        Common.DoEvents();
                    } while (myIsCanceling == false && lInitiazingDisks == false);
                }

                // For example, with 1 disk already New and 2 started this reads "3 …
                // cleared". The noun and verb come from DiskCount, not from this count.
                myProgressText.Text = lInitializedDisksCount + " " + 
                    myNodeNounWithParticipleAccourdingToCount + " cleared.";
            }
            catch (Exception lEx)
            {
                // Exceptions are only written to the trace output with the method tag. The finally
                // block still restores the buttons and the busy indicator.
                System.Diagnostics.Trace.WriteLine("[ConfirmClearDiskWindow::OnClear] " +
                    lEx.ToString());
            }
            finally
            {
                // A cancel replaces whatever progress or result text was set before.
                if (myIsCanceling)
                {
                    myProgressText.Text = "The operation was canceled.";
                }

                myBusyIndicator.IsBusy = false;
                myCancelButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Works in three phases. First it sends TakeDiskOfflineBegin for every disk whose slot is
        /// Online and records the pending ids per gateway or object store node. Next it polls each
        /// node's ids until none is Pending. Last it waits until every disk in all the lists
        /// reports DiskState Offline. Each phase stops early when myIsCanceling is set.
        /// </summary>
        void TakeDisksOffline()
        {
            // These maps hold the pending offline request ids for each server part, keyed by the
            // node. Each key's list is then polled on that node's cluster.
            Dictionary<ObjectStoreNode, List<UInt64>> lTakeDiskOfflineBeginObjectStoreNodeDiskMap =
                new Dictionary<ObjectStoreNode, List<UInt64>>();
            Dictionary<GatewayNode, List<UInt64>> lTakeDiskOfflineBeginGatewayNodeDiskMap =
                new Dictionary<GatewayNode, List<UInt64>>();

            foreach (ServerNode lServerNode in myServerNodeList)
            {
                // A fresh id list is made for every server, but it is stored only when the server
                // has a gateway part.
                List<UInt64> lGatewayRequestIdList = new List<UInt64>();
                if (lServerNode.GatewayNode != null)
                {
                    lock (lServerNode.GatewayNode.CacheNodeList)
                    {
                        foreach (DiskNode lDiskNode in lServerNode.GatewayNode.CacheNodeList)
                        {
                            // Requests go only to disks whose SlotState is Online; the others
                            // are offline already. The final wait still checks DiskState on
                            // every disk in the lists.
                            if (lDiskNode.SlotState == DiskSlotState.Online)
                            {
                                UInt64 lRequestId = 0;
                                ManagementErrorCode lErrorCode = ((ClusterNode)lServerNode.ParentNode).
                                    GatewayClusterNode.Cluster.TakeDiskOfflineBegin(
                                    lServerNode.ServerName,
                                    lDiskNode.DiskType,
                                    (UInt16)lDiskNode.Slot,
                                    out lRequestId);
                                // Requests that return anything other than Pending are not kept,
                                // so they are never polled.
                                if (lErrorCode == ManagementErrorCode.Pending)
                                {
                                    lGatewayRequestIdList.Add(lRequestId);
                                }
                                Common.DoEvents();
                            }
                        }
                    }
                    // The node is added even with an empty list, and the polling loop below then
                    // ends after one pass for it.
                    lTakeDiskOfflineBeginGatewayNodeDiskMap.Add(lServerNode.GatewayNode, lGatewayRequestIdList);
                }

                List<UInt64> lObjectStoreRequestIdList = new List<UInt64>();
                if (lServerNode.ObjectStoreNode != null)
                {
                    lock (lServerNode.ObjectStoreNode.DiskNodeList)
                    {
                        foreach (DiskNode lDiskNode in lServerNode.ObjectStoreNode.DiskNodeList)
                        {
                            if (lDiskNode.SlotState == DiskSlotState.Online)
                            {
                                UInt64 lRequestId = 0;
                                ManagementErrorCode lErrorCode = ((ClusterNode)lServerNode.ParentNode).
                                    ObjectStoreClusterNode.Cluster.TakeDiskOfflineBegin(
                                    lServerNode.ServerName,
                                    lDiskNode.DiskType,
                                    (UInt16)lDiskNode.Slot,
                                    out lRequestId);
                                if (lErrorCode == ManagementErrorCode.Pending)
                                {
                                    lObjectStoreRequestIdList.Add(lRequestId);
                                }
                                Common.DoEvents();
                            }
                        }
                    }
                    lTakeDiskOfflineBeginObjectStoreNodeDiskMap.Add(lServerNode.ObjectStoreNode, lObjectStoreRequestIdList);
                }
            }

            // Check the gateway requests
            foreach (KeyValuePair<GatewayNode, List<UInt64>> kvpDiskNode in lTakeDiskOfflineBeginGatewayNodeDiskMap)
            {
                // Polls one gateway node until all its ids have a final result. Nodes are handled
                // one after another, not interleaved.
                GatewayNode lGatewayNode = kvpDiskNode.Key;
                do  // Spin until the request has a result
                {
                    // ToList takes a snapshot so Remove on the live list is allowed during the
                    // loop. Any result other than Pending drops the id, failures included.
                    foreach (UInt64 lRequestId in kvpDiskNode.Value.ToList())
                    {
                        // Reaches the gateway cluster through the gateway node, its ServerNode and
                        // its ClusterNode, passing the configured disk timeout.
                        if (((ClusterNode)((ServerNode)lGatewayNode.ParentNode).ParentNode).GatewayClusterNode.Cluster.TakeDiskOfflineEnd(
                            lRequestId,
                            Settings.Default.DiskTimeoutTime) != ManagementErrorCode.Pending)
                        {
                            kvpDiskNode.Value.Remove(lRequestId);
                        }
                        Common.DoEvents();
                        // Stops the current pass. The while condition then ends the loop for this
                        // node, and the cancel flag ends the loops of the later nodes the same
                        // way.
                        if (myIsCanceling)
                        {
                            break;
                        }
                    }
                }
                while (myIsCanceling == false && kvpDiskNode.Value.Count > 0);
            }
            // Check the object store requests
            foreach (KeyValuePair<ObjectStoreNode, List<UInt64>> kvpDiskNode in lTakeDiskOfflineBeginObjectStoreNodeDiskMap)
            {
                // Same polling as for the gateway nodes, against each node's object store cluster.
                ObjectStoreNode lObjectStoreNode = kvpDiskNode.Key;
                do // Spin until the request has a result
                {
                    // A snapshot of the ids is iterated here too, so finished ids can be removed
                    // from the live list.
                    foreach (UInt64 lRequestId in kvpDiskNode.Value.ToList())
                    {
                        if (((ClusterNode)((ServerNode)lObjectStoreNode.ParentNode).ParentNode).ObjectStoreClusterNode.Cluster.TakeDiskOfflineEnd(
                            lRequestId,
                            Settings.Default.DiskTimeoutTime) != ManagementErrorCode.Pending)
                        {
                            kvpDiskNode.Value.Remove(lRequestId);
                        }
                        Common.DoEvents();
                        if (myIsCanceling)
                        {
                            break;
                        }
                    }
                }
                while (myIsCanceling == false && kvpDiskNode.Value.Count > 0);
            }

            // Wait for all disks to go offline
            myBusyIndicator.BusyContent = "Waiting for the " + myDiskNounAccordingToCount  + " to go offline...";
            // Every disk of every server part is checked, including disks that received no offline
            // request. A break only leaves the current disk list; the flag is already false for
            // this pass.
            bool lAllDisksOffline = false;
            do
            {
                lAllDisksOffline = true;

                foreach (ServerNode lServerNode in myServerNodeList)
                {
                    if (lServerNode.GatewayNode != null)
                    {
                        lock (lServerNode.GatewayNode.CacheNodeList)
                        {
                            foreach (DiskNode lDiskNode in lServerNode.GatewayNode.CacheNodeList)
                            {
                                if (lDiskNode.DiskState != DiskState.Offline)
                                {
                                    lAllDisksOffline = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (lServerNode.ObjectStoreNode != null)
                    {
                        lock (lServerNode.ObjectStoreNode.DiskNodeList)
                        {
                            foreach (DiskNode lDiskNode in lServerNode.ObjectStoreNode.DiskNodeList)
                            {
                                if (lDiskNode.DiskState != DiskState.Offline)
                                {
                                    lAllDisksOffline = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                // There is no sleep in this loop, so it polls continuously, calling
                // Common.DoEvents each pass.
                Common.DoEvents();
            }
            while (myIsCanceling == false && lAllDisksOffline == false);
        }

        /// <summary>
        /// Asks for confirmation in a modal window owned by this one. Only a yes answer sets the
        /// cancel flag and closes the window. A loop in OnClear that is already running notices the
        /// flag at its next check.
        /// </summary>
        void OnCancel(object theSender, RoutedEventArgs theE)
        {
            ConfirmWindow lConfirmWindow = new ConfirmWindow(myClusterNode.Name,
                        "Cancel operation",
                        "Some operations may still continue to exercise on the selected servers.\r\n\r\nAre you sure you want to continue?",
                        "Yes",
                        "No");

            // With Owner set to this window, CenterOwner centers the dialog over it.
            lConfirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            lConfirmWindow.Owner = this;

            lConfirmWindow.ShowDialog();

            if (lConfirmWindow.IsConfirm)
            {
                myIsCanceling = true;
                this.Close();
            }
        }

        /// <summary>
        /// Sets the cancel flag before closing, so any loop still running in OnClear stops at its
        /// next check.
        /// </summary>
        void OnClose(Object theSender, RoutedEventArgs theE)
        {
            myIsCanceling = true;
            Close();
        }

        /// <summary>
        /// Covers every way of closing, including the window's own close button: any close sets the
        /// cancel flag.
        /// </summary>
        void OnPreviewClosed(object theSender, Telerik.Windows.Controls.WindowPreviewClosedEventArgs theE)
        {
            myIsCanceling = true;
        }

        /// <summary>
        /// The null guard covers selection events raised while InitializeComponent is still
        /// building the controls, before these fields are assigned.
        /// </summary>
        void OnConfirmSelectionChanged(object theSender, SelectionChangedEventArgs e)
        {
            if (myClearButton == null || myYesConfirm == null)
            {
                return;
            }
            // Enables the clear button only while the yes item is selected.
            myClearButton.IsEnabled = myYesConfirm.IsSelected;
        }
    }
}
