/*
 * Handles disk maintenance for the server whose ServerNode is held in Tag: taking selected disks
 * offline, retiring them, identifying them, and keeping the maintenance grid's action buttons and
 * counters in step with the current selection. Each action reads the selected grid rows as
 * DiskNode objects, asks for confirmation where needed, and calls the cluster Management API.
 * Cache disks go through the gateway cluster and storage disks through the object store cluster.
 * The selection handler stores the selection in mySelectedDisks before calling SetupWording, which
 * builds its singular or plural wording from that field. Long loops call Common.DoEvents between
 * steps.
 */
#region Using Directive

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Threading;
using System.Numerics;
using System.Collections;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.UserControls;
using ManagementAPI = TALDERIX.TALDERIXApp.ManagementAPI;
using Calbezo.Tools.BraroTix.Properties;
#endregion

namespace Calbezo.Tools.BraroTix.UserControls {
    #region ServerControl
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl : UserControl, INotifyPropertyChanged {

        /// <summary>
        /// Required by INotifyPropertyChanged, which the class implements.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region TakeDiskOffline

        /// <summary>
        /// Works in two phases. First, each selected disk is either taken offline at once through
        /// the gateway cluster, if it is in the gateway's cache list, or started asynchronously
        /// through TakeDiskOfflineBegin, which returns a status handle. Second, every pending
        /// handle is polled until it settles, and a warning dialog is shown for each failure.
        /// </summary>
        private void OnTakeDiskOffline( object theSender, RoutedEventArgs theE ) {

            // Make sure something has been selected from the list.... 
            if( myGridViewConfig.SelectedItems.Count == 0 ) {
                // An empty selection returns before any confirmation dialog is shown.
                return;
            }

            try {
                
                // Get server node
                ServerNode theServerNode = Tag as ServerNode;

                // Either node can be null depending on the cluster type; the null checks in the
                // loop below choose the cache path or the storage path. If Tag is not a
                // ServerNode, the dereference throws and the catch at the end only traces it.
                ObjectStoreNode theObjectStoreNode = theServerNode.ObjectStoreNode;
                GatewayNode theGatewayNode = theServerNode.GatewayNode;
                ClusterNode theClusterNode = theServerNode.ParentNode as ClusterNode;

                // Holds only storage disks whose begin call returned Pending, keyed by disk, with
                // the handle needed later by TakeDiskOfflineEnd.
                Dictionary<DiskNode, ulong> diskTakeOfflineStatusMessages = new Dictionary<DiskNode, ulong>();

                // Look for selected disks 
                List<DiskNode> disks = ToDiskNodeList(myGridViewConfig.SelectedItems);

                string confirmMsg = "";

                // Example: a selection with one cache disk and one storage disk gets both warnings
                // followed by the question. A selection matching neither type gets only the
                // question.
                if (disks.Any(disk => disk.DiskType == ManagementAPI.DiskSlotType.Cache))
                {
                    confirmMsg += "If you take a cache disk offline you will not be able to bring it back online, without having to reinitialize it first!\n\r";
                }

                if (disks.Any(disk => disk.DiskType == ManagementAPI.DiskSlotType.Storage))
                {
                    confirmMsg += "Taking a storage disk offline may result in outage of the storage service.\n\r";
                }

                confirmMsg += "Are you sure you want to continue?";

                ConfirmWindow confirmWindow = new ConfirmWindow(theServerNode.Name, "Confirm action", confirmMsg) {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = MainWindow
                };
                confirmWindow.ShowDialog();
                // If the user declines, nothing has been changed on any disk.
                if( !confirmWindow.IsConfirm ) { 
                    return;
                }

                foreach( DiskNode diskNode in disks ) {

                    // Cache disk, only available within Gateway Cluster
                    if( theGatewayNode != null ) {
                        // The cache list is locked so the membership test and the cache offline
                        // call see a stable list. The continue below skips the storage block, so a
                        // cache disk is never also sent to TakeDiskOfflineBegin.
                        lock( theGatewayNode.CacheNodeList ) {
                            if( theGatewayNode.CacheNodeList.Contains( diskNode ) == true ) {
                                theClusterNode.GatewayClusterNode.Cluster.TakeDiskOffline( theServerNode.ServerName, ManagementAPI.DiskSlotType.Cache, ( ushort )diskNode.Slot );

                                // Cache done do next disk....
                                continue;
                            }
                        }
                    }

                    // Storage disk, only available within ObjectStore/Storage Cluster
                    if( theObjectStoreNode != null ) {

                        // Filled through the out parameter; it is only meaningful when the call
                        // returns Pending.
                        ulong diskTakeOfflineStatusMessage = 0;
                        ManagementAPI.ManagementErrorCode ec = theClusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOfflineBegin( theServerNode.ServerName, diskNode.DiskType, ( ushort )diskNode.Slot, out diskTakeOfflineStatusMessage );
                      
                        // Only a Pending result puts the disk on the list that is polled below;
                        // any other result is only written to the trace.
                        if (ec == ManagementAPI.ManagementErrorCode.Pending)
                        {
                            // Let's keep track of the task...
                            diskTakeOfflineStatusMessages.Add(diskNode, diskTakeOfflineStatusMessage);
                        }
                        else
                        {
                            Trace.WriteLine(String.Format("[ServerControl::OnControlDisks] Error while taking disk offline in storage node: {0} disk: {1} error: {2}", theObjectStoreNode.Name, diskNode.Name, ec));
                        }
                    }

                    Common.DoEvents();
                }

                // Handles are waited on one at a time. Each disk's wait finishes before the next
                // disk is checked.
                foreach (KeyValuePair<DiskNode, ulong> pair in diskTakeOfflineStatusMessages)
                {
                    // Check status on the started tasks until they are done...
                    DiskNode diskNode = pair.Key;
                    ulong diskTakeOfflineStatusMessage = pair.Value;
                    ManagementAPI.ManagementErrorCode ec = ManagementAPI.ManagementErrorCode.None;
                    // TakeDiskOfflineEnd runs at least once and repeats while the request is still
                    // Pending after each wait of DiskTimeoutTime. There is no overall limit.
                    do
                    {
                        Common.DoEvents();
                        ec = theClusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOfflineEnd(diskTakeOfflineStatusMessage, Settings.Default.DiskTimeoutTime);
                    } while (ec == ManagementAPI.ManagementErrorCode.Pending);

                    // Any final code other than None, including errors returned by the end call,
                    // opens one modal warning per failed disk.
                    if (ec != ManagementAPI.ManagementErrorCode.None)
                    {
                        WarningWindow warningWindow = new WarningWindow(
                            "Bring disk offline", 
                            "Failed to bring disk offline.", 
                            theObjectStoreNode.NodeName + " : " + diskNode.Name + " " + ec);
                        warningWindow.Owner = System.Windows.Application.Current.MainWindow;
                        warningWindow.ShowDialog();
                    }
                }
            }
            catch( Exception exception ) {
                // An exception ends the whole operation. Disks already processed keep their new
                // state, and the failure goes only to the trace.
                Trace.WriteLine( "[ServerControl::OnTakeDiskOffline] " + exception );
            }
        }

        /// <summary>
        /// Unlike take offline, this does not check for an empty selection. With no rows selected,
        /// the dialog still appears, RetireDisks does nothing, and the grid is rebuilt.
        /// </summary>
        private void OnRetireDisks( object theSender, RoutedEventArgs theE ) {

            try {

                // Get server node
                ServerNode theServerNode = Tag as ServerNode;

                ConfirmWindow modalWindow = new ConfirmWindow( theServerNode.Name, "Retire disks", "This action will retire selected disks on node " + theServerNode.Name + "\r\nAre you sure you want to continue?" ) {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = MainWindow,
                };
                modalWindow.ShowDialog();
                if( !modalWindow.IsConfirm ) {
                    return;
                }

                // If RetireDisks throws, RebuildDisksGrid is skipped and the catch traces the
                // exception.
                RetireDisks( Tag as ServerNode, ToDiskNodeList( myGridViewConfig.SelectedItems ) );
                RebuildDisksGrid();
            }
            catch( Exception exception ) {
                Trace.WriteLine( "[ServerControl::OnRetireDisks] " + exception );
            }
        }

        /// <summary>
        /// Only storage disks are retired; disks of any other type are skipped without notice. The
        /// first non-None result throws, so later disks are not attempted while earlier ones stay
        /// retired. Each retirement is followed by a 100 ms pause and a DoEvents call.
        /// </summary>
        private void RetireDisks( ServerNode theServerNode, List<DiskNode> theDiskList ) {

            ClusterNode theClusterNode = theServerNode.ParentNode as ClusterNode;

            foreach( DiskNode diskNode in theDiskList ) {
                if( diskNode.DiskType == ManagementAPI.DiskSlotType.Storage ) {
                    ManagementAPI.ManagementErrorCode ec = theClusterNode.ObjectStoreClusterNode.Cluster.RetireDisk( theServerNode.ServerName, ManagementAPI.DiskSlotType.Storage, ( ushort )diskNode.Slot );
                    
                    if( ec != ManagementAPI.ManagementErrorCode.None ) {
                        throw new ApplicationException( String.Format( "Error retiring storage disk: {0} error: {1}", diskNode.Slot, ec ) );
                    }

                    Thread.Sleep( 100 );
                    Common.DoEvents();
                }
            }
        }

        /// <summary>
        /// Recomputes the disk counters from the full maintenance list, then enables each action
        /// button only when every selected disk qualifies. A disabled button's tooltip explains the
        /// first failing condition.
        /// </summary>
        private void OnDiskGridSelectionChanged( object theSender, Telerik.Windows.Controls.SelectionChangeEventArgs theE ) {

            // Get server node
            ServerNode theServerNode = Tag as ServerNode;
            ClusterNode theClusterNode = theServerNode.ParentNode as ClusterNode;

            // Must be set before SetupWording, which reads its count.
            mySelectedDisks = ToDiskNodeList(myGridViewConfig.SelectedItems);

            SetupWording(); 

            // Update text...
            int count = 0;
            int offline = 0;
            int uninitialized = 0;

            // Counts cover every disk in myMaintenanceDiskList, not just the selection. Example:
            // New, Initializing, Offline, Online and Online gives total 5, uninitialized 2,
            // offline 1, and online 5-1-2=2. Any slot state other than New, Initializing or Online
            // counts as offline.
            foreach( DiskNode disk in myMaintenanceDiskList ) {
                count++;
                if( disk.SlotState == ManagementAPI.DiskSlotState.New
                    || disk.SlotState == ManagementAPI.DiskSlotState.Initializing ) {
                        uninitialized++;
                } 
                else {
                    if( disk.SlotState != ManagementAPI.DiskSlotState.Online ) {
                        offline++;
                    }
                }
            }

            myTotalDisksTextBlock.Text = count.ToString();
            myOfflineDisksTextBlock.Text = offline.ToString();
            myUninitializedDisksTextBlock.Text = uninitialized.ToString();
            myOnlineDisksTextBlock.Text = ( count - offline - uninitialized ).ToString();

            // Everything is disabled first, so the early return for an empty selection leaves all
            // buttons disabled.
            myInitializeAsStorageDisk.IsEnabled = false;
            myInitializeAsCacheDisk.IsEnabled = false;
            myBringOnlineButton.IsEnabled = false;
            myTakeOfflineButton.IsEnabled = false;
            myRetireDiskButton.IsEnabled = false;
            myRemoveDiskButton.IsEnabled = false;
            myIdentifyButton.IsEnabled = false;
            
            if( mySelectedDisks.Count == 0 ) {
                return;
            }

            // Each flag starts true and is ANDed over the selection, so it ends true only if every
            // selected disk meets its test. The selection is known to be non-empty here.
            bool newDiskSelection = true;
            bool diskInitializedSelection = true;
            bool cacheTypeSelection = true;
            bool storageTypeSelection = true;
            bool onlineSelection = true;
            bool notOnlineSelection = true;
            bool offlineSelection = true;
            bool serverOfflineValue = ( theServerNode.IsOffline == true && theServerNode.IsOnline == false );
            // False whenever the server has no gateway node, which also disables cache
            // initialization.
            bool nodeState = (theServerNode.GatewayNode != null ? theServerNode.GatewayNode.Management.NodeState == ManagementAPI.NodeState.Online : false);
            bool retiredSelection = true;

            foreach( DiskNode diskNode in mySelectedDisks ) {
                newDiskSelection = ( newDiskSelection && diskNode.SlotState == ManagementAPI.DiskSlotState.New );
                diskInitializedSelection = ( diskInitializedSelection && diskNode.DiskState == ManagementAPI.DiskState.Online );
                cacheTypeSelection = ( cacheTypeSelection && diskNode.DiskType == ManagementAPI.DiskSlotType.Cache );
                storageTypeSelection = ( storageTypeSelection && diskNode.DiskType == ManagementAPI.DiskSlotType.Storage );
                onlineSelection = onlineSelection && diskNode.SlotState == ManagementAPI.DiskSlotState.Online;
                // True when no selected disk is Online, for example a mix of Offline and New
                // slots.
                offlineSelection = offlineSelection && diskNode.SlotState != ManagementAPI.DiskSlotState.Online;
                // True only when every selected disk is exactly Offline.
                notOnlineSelection = notOnlineSelection && diskNode.SlotState == ManagementAPI.DiskSlotState.Offline;
                retiredSelection = retiredSelection && diskNode.DiskState == ManagementAPI.DiskState.Retired;
            }

            // Requires a license that is not all flash, a gateway node in the Online state, and
            // every selected slot New.
            myInitializeAsCacheDisk.IsEnabled = (theClusterNode.License.IsAllFlash == false) && (nodeState && newDiskSelection);
            if (myInitializeAsCacheDisk.IsEnabled == true )
            {
                myInitializeAsCacheDisk.ToolTip = "Initialize as cache disk.";
            }
            else
            {
                // Conditions are checked in the same order as the enable test, so the tooltip
                // names the first one that failed.
                if (theClusterNode.License.IsAllFlash == true)
                {
                    myInitializeAsCacheDisk.ToolTip = "Cache disks are not available when the cluster is all flash.";
                }
                else if (nodeState == false)
                {
                    myInitializeAsCacheDisk.ToolTip = "The node must be offline.";
                }
                else if (newDiskSelection == false)
                {
                    myInitializeAsCacheDisk.ToolTip = "Only new (uninitialized) disks can be initialized as cache disks.";
                }
            }

            myInitializeAsStorageDisk.IsEnabled = (newDiskSelection && theClusterNode.License.ContainsStorage);
            if (myInitializeAsStorageDisk.IsEnabled == true)
            {
                myInitializeAsStorageDisk.ToolTip = "Initialize as storage data disk.";
            }
            else
            {
                // If the disks are all new but the license lacks storage, no branch runs and the
                // tooltip keeps its earlier text.
                if (newDiskSelection == false)
                {
                    myInitializeAsStorageDisk.ToolTip = "Only new (uninitialized) disks can be initialized as storage disks.";
                }
            }

            // All selected disks must be storage disks, and either every slot is exactly Offline
            // or every disk is Retired.
            myBringOnlineButton.IsEnabled = ((storageTypeSelection && notOnlineSelection) || (storageTypeSelection && retiredSelection));
            if (myBringOnlineButton.IsEnabled == true)
            {
                myBringOnlineButton.ToolTip = "Bring disk(s) online.";
            }
            else
            {
                if (storageTypeSelection == false)
                {
                    myBringOnlineButton.ToolTip = "Only storage disks can be brought online.";
                }
                else if(((storageTypeSelection && notOnlineSelection) || (storageTypeSelection && retiredSelection)) == false)
                {
                    myBringOnlineButton.ToolTip = "Only offline or retired disks can be brought online.";
                }
            }
            
            // A mixed cache and storage selection fails both alternatives. Cache disks also need
            // the server to be offline and not online.
            myTakeOfflineButton.IsEnabled = ( ( cacheTypeSelection && serverOfflineValue && onlineSelection ) || ( storageTypeSelection && onlineSelection ) );
            if (myTakeOfflineButton.IsEnabled == true)
            {
                myTakeOfflineButton.ToolTip = "Take disk(s) offline.";
            }
            else
            {
                // In other failing cases, such as a mixed selection of online disks, the tooltip
                // keeps its earlier text.
                if (cacheTypeSelection == true && serverOfflineValue == false)
                {
                    myTakeOfflineButton.ToolTip = "Cache disks can be taken offline only when the node is offline.";
                }
                else if (onlineSelection == false)
                {
                    myTakeOfflineButton.ToolTip = "Only online disks can be taken offline.";
                }
            }
            
            // A selection where only some disks are retired still enables the button, because
            // retiredSelection requires every disk to be retired.
            myRetireDiskButton.IsEnabled = ( ( storageTypeSelection && onlineSelection && !retiredSelection ) );
            if (myRetireDiskButton.IsEnabled == true)
            {
                myRetireDiskButton.ToolTip = "Retire disk(s).";
            }
            else
            {
                if (storageTypeSelection == false)
                {
                    myRetireDiskButton.ToolTip = "Only storage disks can be retired.";
                }
                else if (storageTypeSelection && onlineSelection == false)
                {
                    myRetireDiskButton.ToolTip = "The disks must be online in order to be retired.";
                }
                else if (storageTypeSelection && onlineSelection && retiredSelection )
                {
                    myRetireDiskButton.ToolTip = "The disks already have been retired.";
                }
            }
            
            // Either no disk is online and not all are uninitialized, or all are uninitialized
            // slots whose disk state is Online.
            myRemoveDiskButton.IsEnabled = ( ( offlineSelection && onlineSelection == false && newDiskSelection == false ) || ( newDiskSelection && diskInitializedSelection ) );
            if (myRemoveDiskButton.IsEnabled == true)
            {
                myRemoveDiskButton.ToolTip = "Remove disk(s).";
            }
            else
            {
                // Only the all-online case sets a reason; other disabled cases keep the earlier
                // tooltip.
                if (onlineSelection == true)
                {
                    myRemoveDiskButton.ToolTip = "Online disks can not be removed.";
                }
            }
            
            // Identify needs nothing beyond a non-empty selection.
            myIdentifyButton.IsEnabled = true;
            myIdentifyButton.ToolTip = "Identify disk(s).";
        }

        /// <summary>
        /// This method does a direct conversion from IEnumerable<object> to List<DiskNode>
        /// </summary>
        /// <param name="theList"></param>
        /// <returns></returns>
        private List<DiskNode> ToDiskNodeList(IEnumerable<object> theList)
        {
            // The foreach casts each item to DiskNode, so a non-DiskNode item throws
            // InvalidCastException. The order of the source is kept.
            List<DiskNode> result = new List<DiskNode>();

            foreach( DiskNode dn in theList )
            { 
                result.Add(dn);
            }

            return result;
        }

        /// <summary>
        /// This method does a direct conversion from IEnumerable<object> to ObservableCollection<object>
        /// </summary>
        /// <param name="theList"></param>
        /// <returns></returns>
        private ObservableCollection<object> ToDiskNodeObservableCollection(IEnumerable<object> theList)
        {
            // Uses the same per-item DiskNode cast as ToDiskNodeList but returns a collection
            // typed as object.
            ObservableCollection<object> result = new ObservableCollection<object>();

            foreach( DiskNode dn in theList )
            { 
                result.Add(dn);
            }

            return result;
        }

        #region OnIdentify

        /// <summary>
        /// Passes the server node and the selected disks, in selection order, to a modal window
        /// owned by MainWindow.
        /// </summary>
        private void OnIdentify( object theSender, RoutedEventArgs theE ) {

            // Make sure something has been selected from the list.... 
            if( myGridViewConfig.SelectedItems.Count == 0 ) {
                return;
            }

            List<DiskNode> diskNodes = new List<DiskNode>();
            foreach( DiskNode diskNode in myGridViewConfig.SelectedItems ) {
                diskNodes.Add( diskNode );
            }

            // Show modal window for identifying disks...
            IdentifyDiskWindow window = new IdentifyDiskWindow( Tag as ServerNode, diskNodes ) {
                Owner = MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.ShowDialog();
        }
        
        #endregion

        #endregion

        #region Control Utilities

        private void OnMaintenanceAutoGeneratingColumn( object theSender, Telerik.Windows.Controls.GridViewAutoGeneratingColumnEventArgs theE ) {
            if( ( string )theE.Column.Header == "E-HBTL" || ( string )theE.Column.Header == "E-Slot" ) {
                theE.Column.IsVisible = false;
            }
        }

        #endregion

        #region Setup 

        /// <summary>
        /// Example: one selected disk gives "disk was"; zero or three give "disks were".
        /// </summary>
        internal void SetupWording() {

            // Set label for disk(s)...
            myDiskNounAccordingToCount = "disk" + ( mySelectedDisks.Count != 1 ? "s" : "" );
            myDiskParticipleAccordingToCount = ( mySelectedDisks.Count != 1 ? "were" : "was" );
            myDiskNounWithParticipleAccordingToCount = myDiskNounAccordingToCount + " " + myDiskParticipleAccordingToCount;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Adds 65 to reach the ASCII code. Examples: 0 gives "A", 4 gives "E", 25 gives "Z", and
        /// 26 gives "[". The byte cast wraps values outside 0-255, and codes above 127 decode to
        /// "?".
        /// </summary>
        private string IntToAscii( int theValue ) {

            // Convert value to ascii.... Works for enums A-Z, E = 4, Z = 25 ...(0 = A, 25 = Z) range: 0-25 (A-Z) 
            byte[] byteArray = new byte[ 1 ];
            byteArray[ 0 ] = ( byte )( theValue + 65 );
            return Encoding.ASCII.GetString( byteArray );
        }

        #endregion

        #region Event Functions

        /// <summary>
        /// Collapses the indeterminate state, so after this handler IsChecked is only true or
        /// false.
        /// </summary>
        private void CheckBoxTwoStateConverter( object theSender, RoutedEventArgs theE ) {

            CheckBox cb = theSender as CheckBox;

            // We never want a "null" result. 
            if( cb.IsChecked == null ) {
                cb.IsChecked = false;
            }
        }

        #endregion

        #region OnOperationsMethods

        /// <summary>
        /// Waits up to 30 ms times the count, in 30 ms steps, calling DoEvents after each. Example:
        /// 10 gives a deadline 300 ms ahead and at most 10 steps. Time spent in DoEvents counts
        /// against the deadline, so the loop can end early. A count of zero or less does not wait
        /// at all.
        /// </summary>
        private void SleepUnblocking( int theItterations ) {

            DateTime sleepUntilTime = DateTime.Now.AddMilliseconds( 30 * theItterations );

            for( Int32 i = 0; ( i < theItterations && sleepUntilTime > DateTime.Now ); i++ ) {
                Thread.Sleep( 30 );
                Common.DoEvents();
            }
        }

        #endregion

    }
    #endregion
}
