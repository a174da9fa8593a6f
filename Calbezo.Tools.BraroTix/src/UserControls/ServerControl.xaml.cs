/*
 * Defines a WPF user control whose fields hold log entries, rack, row and location labels,
 * selected and maintenance disks, configuration checksums, two LED images and the current node
 * addresses. The constructor creates the empty lists, loads the LED images, hides the ownerships
 * tab and binds the control to itself. UpdateCallback can be called from any thread and runs
 * InvokeUpdate on the control's dispatcher thread.
 */
#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using System.ServiceModel;

using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.Legend;

using Telerik.Charting;

using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.UserControls;



#endregion Using

namespace Calbezo.Tools.BraroTix.UserControls
    {
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl : UserControl, INotifyPropertyChanged
        {   
        #region Fields
        private List<LogInfo> myLogInfoList;
        private List<BootLogItem> myBootLogItemList;
        private List<TrafficLogItem> myTrafficLogItemList;
        /// <summary>
        /// Stats entries use the same TrafficLogItem type as the traffic log but are kept in their
        /// own list.
        /// </summary>
        private List<TrafficLogItem> myStatsLogItemList;
        private long myCurLogNodeIP;
        private long myCurMgmtNodeIP;
        private List<int> myRackLabelList;
        private List<int> myRowLabelList;
        private List<string> myLocLabelList;
        internal RadWindow MainWindow;
        internal RadTreeView TreeView;
        /// <summary>
        /// Created at declaration, so the selection list exists before the constructor body runs.
        /// </summary>
        private List<DiskNode> mySelectedDisks = new List<DiskNode>();
        /// <summary>
        /// Marked volatile so a flag written on one thread is seen by reads on another thread
        /// without a lock.
        /// </summary>
        private volatile bool myForceRedraw;
        private volatile bool myCancelLogRead;
        Image myLedOnImg;
        Image myLedOffImg;
        private long myGatewayConfigChecksum;
        private long myStorageConfigChecksum;
        private long myCurrentMaintenanceNode;
        private long myCurrentNodeChecksum;
        private List<DiskNode> myMaintenanceDiskList;
        private long myMaintanenceDiskChecksum;
        private long myEnclosureDiskChecksum;
        private string myDiskNounAccordingToCount;
        private string myDiskParticipleAccordingToCount;
        private string myDiskNounWithParticipleAccordingToCount;
        #endregion Fields

        #region Constructors
        public ServerControl()
            {
            InitializeComponent();
            myLogInfoList = new List<LogInfo>();
            myBootLogItemList = new List<BootLogItem>();
            myTrafficLogItemList = new List<TrafficLogItem>();
            myStatsLogItemList = new List<TrafficLogItem>();
            myRackLabelList = new List<int>();
            myRowLabelList = new List<int>();
            myLocLabelList = new List<string>();            
            // Both LED images are loaded once here and kept for the life of the control.
            myLedOnImg = Classes.Resources.GetImage20x20(Common.LedOnImageName);
            myLedOffImg = Classes.Resources.GetImage20x20("LedOff.png");
            myMaintenanceDiskList = new List<DiskNode>();            
            // The ownerships tab starts collapsed when the control is built.
            myOwnershipsTab.Visibility = Visibility.Collapsed;
            
            // Binding paths in the XAML resolve against this control's own members, and
            // PropertyChanged notifications from it reach those bindings.
            this.DataContext = this;
            }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// This method will Invoke InvokeUpdate on the main Dispatcher thread.
        /// This way we can update the UI without muliple Thread synchronization problems.
        /// We can call this from a Timer thread etc.
        /// </summary>
        internal void UpdateCallback()
            {
            try
                {
                InvokeCallback cb = new InvokeCallback(this.InvokeUpdate);
                // Dispatcher.Invoke is synchronous, so the calling thread waits until InvokeUpdate
                // has finished on the UI thread.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, cb);
                }
            catch (Exception e)
                {
                // Exceptions thrown by InvokeUpdate or the dispatcher are written to the trace and
                // swallowed, so the caller never sees them.
                Trace.WriteLine("[ServerControl::UpdateCallback] " + e);
                }
            }
        #endregion Methods
        }
    }
