/*
 * Shows the details of one disk, taken from the DiskNode held in the control's Tag, and runs the
 * disk commands offered for it. UpdateCallback marshals InvokeUpdate onto the UI thread.
 * InvokeUpdate redraws the status panel when its tab is selected or after ForceRedraw, and sets
 * which buttons are enabled. The three button handlers walk up from the disk to its server and
 * cluster nodes, ask the user to confirm, then call the object-store or gateway cluster API. The
 * take online/offline and initialize handlers poll a Begin/End pair while pumping the UI.
 * InvokeUpdate stores the slot state in the control button's Tag, and OnControl reads it back to
 * pick the command.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;

    using Calbezo.Tools.BraroTix.Classes;

    using TALDERIX.TALDERIXApp.ManagementAPI;

    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for DiskControl.xaml
    /// </summary>
    public partial class DiskControl : UserControl
    {
        /// <summary>
        /// Used only as the Owner of the confirmation dialogs, which open centred on it.
        /// </summary>
        internal RadWindow MainWindow;

        /// <summary>
        /// Parameterless signature that lets InvokeUpdate be passed to Dispatcher.Invoke as a
        /// delegate.
        /// </summary>
        private delegate void InvokeCallback();

        /// <summary>
        /// Set by ForceRedraw and read by InvokeUpdate, possibly on different threads; volatile
        /// makes the write visible to the reading thread without a lock. It is cleared only when
        /// InvokeUpdate gets through without an exception.
        /// </summary>
        private volatile bool myForceRedraw;

        #region Constructor

        public DiskControl()
        {
            this.InitializeComponent();

            // Start with the busy overlay hidden; InvokeUpdate turns it on only for slots that are
            // initializing or being checked.
            this.myBusyIndicator.IsBusy = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs InvokeUpdate synchronously on the dispatcher thread that owns this control, so it
        /// can be called from any thread; Dispatcher.Invoke blocks the caller until the update has
        /// finished.
        /// </summary>
        internal void UpdateCallback()
        {
            try
            {
                InvokeCallback anInvokeCallback = this.InvokeUpdate;
                this.Dispatcher.Invoke(DispatcherPriority.Normal, anInvokeCallback);
            }
            catch (Exception e)
            {
                // Any exception here is only written to the trace; the caller never sees it.
                System.Diagnostics.Trace.WriteLine("[DiskControl::UpdateCallback] " + e);
            }
        }

        /// <summary>
        /// Must run on the UI thread because it touches the controls directly. Reads the disk from
        /// Tag, finds its server two levels up, and refills the status tab only when that tab is
        /// shown or a redraw was forced.
        /// </summary>
        internal void InvokeUpdate()
        {
            try
            {
                // Update my disk
                var diskNode = this.Tag as DiskNode;
                // The parent is tried as an object-store node first and as a gateway node
                // otherwise; the server is looked up through whichever cast succeeded.
                var objectstoreNode = diskNode.ParentNode as ObjectStoreNode;
                var gatewayNode = diskNode.ParentNode as GatewayNode;
                // If the parent is neither kind, gatewayNode is null and this line throws; the
                // general catch below traces it and the force flag stays set.
                var parentNode = objectstoreNode != null ? objectstoreNode.ParentNode as ServerNode : gatewayNode.ParentNode as ServerNode;

                if (this.myStatusTab.IsSelected || this.myForceRedraw)
                {
                    string aServerName = parentNode.Name;

                    this.myStatusHeader.Text = aServerName + " - " + diskNode.Name;
                    this.myStatusImage.Source = diskNode.DiskType == DiskSlotType.Storage
                                                ? Classes.Resources.GetImage20x20("black/Harddisk.png").Source
                                                : Classes.Resources.GetImage20x20("black/Cache.png").Source;

                    // Capacity is converted to decimal megabytes (10^6 bytes), while used space
                    // already comes in MB. Example: Total 2,000,000,000,000 bytes gives 2,000,000
                    // MB; with UsedMB 500,000 the usage is 500,000 * 100 / 2,000,000 = 25, shown
                    // as 25%. A zero total yields 0% instead of dividing by zero.
                    long aTotalMB = diskNode.Total / 1000000L;
                    long aUsedMB = diskNode.UsedMB;
                    var aUsage = aTotalMB == 0 ? 0 : (int)((aUsedMB * 100 / aTotalMB) + 0.5);
                    // Both branches show the same percentage; only an online slot keeps the bar
                    // and its text enabled.
                    if (diskNode.SlotState == DiskSlotState.Online)
                    {
                        this.myDiskUsage.IsEnabled = true;
                        this.myDiskUsage.Value = aUsage;
                        this.myDiskUsageText.Text = aUsage + "%";
                        this.myDiskUsageText.IsEnabled = true;
                    }
                    else
                    {
                        this.myDiskUsage.Value = aUsage;
                        this.myDiskUsage.IsEnabled = false;
                        this.myDiskUsageText.Text = aUsage + "%";
                        this.myDiskUsageText.IsEnabled = false;
                    }
                    // Host:Bus:Target:Lun address of the disk, e.g. 0:0:1:0 for host 0, bus 0,
                    // target 1, LUN 0.
                    this.myHBTL.Text = diskNode.Host + ":" + diskNode.Bus + ":" + diskNode.Target + ":" + diskNode.Lun;
                    this.myPrefix.Text = diskNode.DiskPrefixStart + "->" + diskNode.DiskPrefixEnd;
                    this.mySlotState.Text = diskNode.SlotState.ToString();
                    this.myDiskState.Text = diskNode.DiskState.ToString();
                    this.myModel.Text = diskNode.Model;
                    this.mySerialNo.Text = diskNode.SerialNumber;
                    // Capacity and used space are shown in raw bytes with thousand separators
                    // ("N0"), apart from the MB-based percentage.
                    this.myCapacity.Text = diskNode.Total.ToString("N0") + " bytes";
                    this.myUsed.Text = diskNode.Used.ToString("N0") + " bytes";
                    // Snapshot of the slot state that OnControl reads back to choose between
                    // taking the disk offline and bringing it online, so the action matches what
                    // the last redraw showed.
                    this.myControlButton.Tag = diskNode.SlotState;
                    // All actions start disabled and the busy overlay hidden. The block below
                    // re-enables them only when the server responds, so an unresponsive server
                    // leaves every button off.
                    this.myControlButton.IsEnabled = false;
                    this.myInitButton.IsEnabled = false;
                    this.myRetireButton.IsEnabled = false;
                    this.myBusyIndicator.IsBusy = false;

                    // Enable/disable controls only if server is responding
                    if (parentNode.IsResponding)
                    {
                        // The label follows DiskState, while the action in OnControl follows the
                        // SlotState stored in the Tag above.
                        this.myControlButton.Content = diskNode.DiskState == DiskState.Online ? " Take Offline" : "Bring Online";
                        // Retire is offered only for an online, healthy storage disk.
                        if (diskNode.DiskType == DiskSlotType.Storage && diskNode.DiskState == DiskState.Online)
                        {
                            this.myRetireButton.IsEnabled = diskNode.Health == DiskHealth.Healthy;
                        }

                        // An offline slot can be brought online only if it is healthy and not a
                        // cache disk, and it can be initialized if it is healthy.
                        if (diskNode.SlotState == DiskSlotState.Offline)
                        {
                            this.myControlButton.IsEnabled = diskNode.Health == DiskHealth.Healthy && diskNode.DiskType != DiskSlotType.Cache;
                            this.myInitButton.IsEnabled = diskNode.Health == DiskHealth.Healthy;
                        }
                        else if (diskNode.SlotState == DiskSlotState.Online)
                        {
                            // An online storage disk can always be taken offline; an online cache
                            // disk only when its server is not online.
                            this.myControlButton.IsEnabled = diskNode.DiskType != DiskSlotType.Cache || !parentNode.IsOnline;
                        }
                        else if (diskNode.SlotState == DiskSlotState.Initializing)
                        {
                            // While a slot is initializing or checking, the busy overlay covers
                            // the control and all buttons stay disabled.
                            this.myBusyIndicator.IsBusy = true;
                            this.myBusyIndicator.BusyContent = "Initializing disk...";
                        }
                        else if (diskNode.SlotState == DiskSlotState.New || (diskNode.SlotState == DiskSlotState.Online && diskNode.DiskState == DiskState.Online))
                        {
                            // A new slot can be initialized.
                            this.myInitButton.IsEnabled = true;
                        }
                        else if (diskNode.SlotState == DiskSlotState.Checking)
                        {
                            this.myBusyIndicator.IsBusy = true;
                            this.myBusyIndicator.BusyContent = "Checking disk...";
                        }
                    }
                }

                // Reached only when no exception was thrown, so a forced redraw that fails is
                // tried again on the next update.
                this.myForceRedraw = false;
            }
            catch (InvalidCastException)
            {
                // On an InvalidCastException the disk detail texts are cleared; the other fields
                // keep their last values.
                this.myModel.Text = "";
                this.mySerialNo.Text = "";
                this.myCapacity.Text = "";
                this.myUsed.Text = "";
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[DiskControl::InvokeUpdate] " + e);
            }
        }

        /// <summary>
        /// Makes the next InvokeUpdate redraw the status tab even if it is not selected; it does
        /// not start an update itself.
        /// </summary>
        internal void ForceRedraw()
        {
            this.myForceRedraw = true;
        }

        /// <summary>
        /// Handler for the control button. It reads the slot state that InvokeUpdate stored in the
        /// button's Tag, then takes an online disk offline or brings an offline disk online through
        /// the cluster API of the disk's object-store or gateway node. Any other slot state does
        /// nothing. Failed commands are thrown as exceptions and end in the warning dialog below.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void OnControl(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var diskNode = this.Tag as DiskNode;
                var objectstoreNode = diskNode.ParentNode as ObjectStoreNode;
                var gatewayNode = diskNode.ParentNode as GatewayNode;

                // Unboxing the Tag throws if InvokeUpdate has never set it, and the catch below
                // reports that.
                if ((DiskSlotState)this.myControlButton.Tag == DiskSlotState.Online)
                {
                    // A cache disk on an object-store node can be taken offline only while that
                    // node's management state is Offline; otherwise the request is refused before
                    // any confirmation is shown.
                    if ((diskNode.DiskType == DiskSlotType.Cache) && (objectstoreNode != null) && (objectstoreNode.Management.NodeState != NodeState.Offline))
                    {
                        throw new Exception("Storage node must be offline.");
                    }

                    ConfirmWindow aConfirm = new ConfirmWindow(diskNode.Name, "Take disk offline", "Taking the disk offline will make the data on the disk inaccessible.\r\nAre you sure you want to continue?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this.MainWindow };
                    aConfirm.ShowDialog();
                    if (aConfirm.IsConfirm)
                    {
                        // Filled by the Begin call and passed to every End call to identify the
                        // running command.
                        ulong aCommandId = 0;
                        ManagementErrorCode result;
                        if (objectstoreNode != null)
                        {
                            // The server is the parent of the storage node and the cluster is the
                            // parent of the server; the cluster's object-store API does the work,
                            // addressed by server name, disk type and slot.
                            var serverNode = objectstoreNode.ParentNode as ServerNode;
                            var clusterNode = serverNode.ParentNode as ClusterNode;
    
                            result = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOfflineBegin(serverNode.ServerName, diskNode.DiskType, (ushort)diskNode.Slot, out aCommandId);
                            // Begin returns Pending while the command runs, and End is
                            // then polled with the configured timeout. The loop ends only when a
                            // result other than Pending comes back. DoEvents keeps the
                            // UI pumping meanwhile, so other handlers, including further clicks,
                            // can run inside this loop.
                            while (result == ManagementErrorCode.Pending)
                            {
                                Common.DoEvents();
                                result = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOfflineEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                            }

                            // Any final code other than None becomes an exception reading, for
                            // node N and slot 3, "N:Disk3:" followed by the code; the catch shows
                            // it to the user.
                            if (result != ManagementErrorCode.None)
                            {
                                throw new Exception(objectstoreNode.NodeName + ":Disk" + diskNode.Slot + ":" + result);
                            }
                        }
                        else if (gatewayNode != null)
                        {
                            // Same Begin/End polling as the object-store branch, but through the
                            // gateway cluster API.
                            var serverNode = gatewayNode.ParentNode as ServerNode;
                            var clusterNode = serverNode.ParentNode as ClusterNode;
    
                            result = clusterNode.GatewayClusterNode.Cluster.TakeDiskOfflineBegin(serverNode.ServerName, diskNode.DiskType, (ushort)diskNode.Slot, out aCommandId);
                            while (result == ManagementErrorCode.Pending)
                            {
                                Common.DoEvents();
                                result = clusterNode.GatewayClusterNode.Cluster.TakeDiskOfflineEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                            }

                            if (result != ManagementErrorCode.None)
                            {
                                throw new Exception(gatewayNode.NodeName + ":Disk" + diskNode.Slot + ":" + result);
                            }
                        }
                    }
                }
                else if ((DiskSlotState)this.myControlButton.Tag == DiskSlotState.Offline)
                {
                    // Bringing a disk online asks only for a plain confirmation.
                    ConfirmWindow aConfirm = new ConfirmWindow(diskNode.Name, "Take disk online", "Are you sure you want to continue?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this.MainWindow };
                    aConfirm.ShowDialog();
                    if (aConfirm.IsConfirm)
                    {
                        ulong aCommandId = 0;
                        if (objectstoreNode != null)
                        {
                            var serverNode = objectstoreNode.ParentNode as ServerNode;
                            var clusterNode = serverNode.ParentNode as ClusterNode;

                            var result = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOnlineBegin(serverNode.ServerName, diskNode.DiskType, (ushort)diskNode.Slot, out aCommandId);
                            while (result == ManagementErrorCode.Pending)
                            {
                                Common.DoEvents();
                                result = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOnlineEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                            }

                            if (result != ManagementErrorCode.None)
                            {
                                throw new Exception(objectstoreNode.NodeName + ":Disk" + diskNode.Slot + ":" + result);
                            }
                        }
                        else if (gatewayNode != null)
                        {
                            var serverNode = gatewayNode.ParentNode as ServerNode;
                            var clusterNode = serverNode.ParentNode as ClusterNode;

                            var result = clusterNode.GatewayClusterNode.Cluster.TakeDiskOnlineBegin(serverNode.ServerName, diskNode.DiskType, (ushort)diskNode.Slot, out aCommandId);
                            while (result == ManagementErrorCode.Pending)
                            {
                                Common.DoEvents();
                                result = clusterNode.GatewayClusterNode.Cluster.TakeDiskOnlineEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                            }

                            if (result != ManagementErrorCode.None)
                            {
                                throw new Exception(gatewayNode.NodeName + ":Disk" + diskNode.Slot + ":" + result);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The same dialog covers both directions and the refused cache request and shows
                // the exception message; the full exception also goes to the trace.
                WarningWindow w = new WarningWindow("Take disk offline", "Failed to take disk offline", e.Message) { Owner = this };
                w.ShowDialog();

                System.Diagnostics.Trace.WriteLine("[DiskControl::OnControl] " + e);
            }
        }

        /// <summary>
        /// Handler for the init button. After a confirmation that names the parent node, it asks
        /// the cluster to initialize the disk, passing its slot, its host, bus, target and LUN, and
        /// its prefix range. Unlike OnControl, a failed result is shown directly, while exceptions
        /// are only traced with no dialog.
        /// </summary>
        private void OnInit(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var diskNode = this.Tag as DiskNode;
                var objectstoreNode = diskNode.ParentNode as ObjectStoreNode;
                var gatewayNode = diskNode.ParentNode as GatewayNode;

                // If the disk has neither parent kind, gatewayNode.Name throws here, the user sees
                // nothing, and the exception is traced.
                ConfirmWindow aConfirm = new ConfirmWindow(objectstoreNode != null ? objectstoreNode.Name : gatewayNode.Name, "Initialize disks", "Init disk will erase all data on disk. The operation cannot be undone.\r\nAre you sure you want to continue?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this.MainWindow };
                aConfirm.ShowDialog();
                if (aConfirm.IsConfirm)
                {
                    ulong aCommandId = 0;

                    if (objectstoreNode != null)
                    {
                        var serverNode = objectstoreNode.ParentNode as ServerNode;
                        var clusterNode = serverNode.ParentNode as ClusterNode;

                        // The slot and address values are narrowed to ushort for the call.
                        var result = clusterNode.ObjectStoreClusterNode.Cluster.InitializeDiskBegin(serverNode.ServerName, 
                                                                                                    diskNode.DiskType, 
                                                                                                    (ushort)diskNode.Slot, 
                                                                                                    (ushort)diskNode.Host, 
                                                                                                    (ushort)diskNode.Bus, 
                                                                                                    (ushort)diskNode.Target, 
                                                                                                    (ushort)diskNode.Lun, 
                                                                                                    diskNode.DiskPrefixStart, 
                                                                                                    diskNode.DiskPrefixEnd, 
                                                                                                    out aCommandId);
                        while (result == ManagementErrorCode.Pending)
                        {
                            Common.DoEvents();
                            result = clusterNode.ObjectStoreClusterNode.Cluster.InitializeDiskEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                        }

                        if (result != ManagementErrorCode.None) {
                            // The failure is reported in the same node:Disk<slot>:<code> form as
                            // in OnControl, but without throwing.
                            var w = new WarningWindow("Initialize disks", "Failed to initialize disks", objectstoreNode.NodeName + ":Disk" + diskNode.Slot + ":" + result) { Owner = this };
                            w.ShowDialog();
                        }
                    }
                    else if (gatewayNode != null)
                    {
                        var serverNode = gatewayNode.ParentNode as ServerNode;
                        var clusterNode = serverNode.ParentNode as ClusterNode;

                        var result = clusterNode.GatewayClusterNode.Cluster.InitializeDiskBegin(serverNode.ServerName,
                                                                                                diskNode.DiskType,
                                                                                                (ushort)diskNode.Slot,
                                                                                                (ushort)diskNode.Host,
                                                                                                (ushort)diskNode.Bus,
                                                                                                (ushort)diskNode.Target,
                                                                                                (ushort)diskNode.Lun,
                                                                                                diskNode.DiskPrefixStart,
                                                                                                diskNode.DiskPrefixEnd,
                                                                                                out aCommandId);
                        while (result == ManagementErrorCode.Pending)
                        {
                            Common.DoEvents();
                            result = clusterNode.GatewayClusterNode.Cluster.InitializeDiskEnd(aCommandId, Properties.Settings.Default.DiskTimeoutTime);
                        }

                        if (result != ManagementErrorCode.None)
                        {
                            var w = new WarningWindow("Initialize disks", "Failed to initialize disks", gatewayNode.NodeName + ":Disk" + diskNode.Slot + ":" + result) { Owner = this };
                            w.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[DiskControl::OnInit] " + e);
            }
        }

        /// <summary>
        /// Handler for the retire button. It retires the disk with a single call and no Begin/End
        /// polling. Only disks under an object-store node are sent; for any other disk the
        /// confirmation is shown but nothing further happens. Exceptions are only traced.
        /// </summary>
        private void OnRetireDisk(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var diskNode = this.Tag as DiskNode;
                var objectstoreNode = diskNode.ParentNode as ObjectStoreNode;
                var gatewayNode = diskNode.ParentNode as GatewayNode;

                ConfirmWindow aConfirm = new ConfirmWindow(objectstoreNode != null ? objectstoreNode.Name : gatewayNode.Name, "Retire disks", "The disk will be retired. The operation cannot be undone.\r\nAre you sure you want to continue?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this.MainWindow };
                aConfirm.ShowDialog();
                if (aConfirm.IsConfirm && (objectstoreNode != null))
                {
                    var serverNode = objectstoreNode.ParentNode as ServerNode;
                    var clusterNode = serverNode.ParentNode as ClusterNode;

                    clusterNode.ObjectStoreClusterNode.Cluster.RetireDisk(serverNode.ServerName, diskNode.DiskType, (ushort)diskNode.Slot);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[DiskControl::OnRetireDisk] " + e);
            }
        }

        #endregion
    }
}
