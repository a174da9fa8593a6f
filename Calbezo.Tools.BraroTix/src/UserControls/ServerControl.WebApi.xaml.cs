/*
 * Implements the event handling for a server control's log, configuration and maintenance tabs.
 * ConnectEventHandlers subscribes the control fields to handlers. Configuration handlers return
 * early while _isLoading is set, and otherwise record each edit with ConfigureFlag against
 * _current_configuration. The publish handlers check HasConfigurationChanged, stop services when
 * AnyFlags reports pending flags, call PublishAllChangesAsync, wake storage with the
 * configuration's version, and then restart the services they stopped. The cancel handlers clear
 * flags and reload the configuration. The log handlers list, download, delete, refresh and export
 * log entries for the node id and log type held in _nodeId and _type.
 */
using Calbezo.Tools.BraroTix.ItemConverters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridViewExport;
using Telerik.Windows.Data;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for ServerControl.xaml
    /// </summary>
    public partial class ServerControl : UserControl, INotifyPropertyChanged
    {
        #region Layout
        /// <summary>
        /// Control references used by ConnectEventHandlers and the handlers below. Every control
        /// that ConnectEventHandlers subscribes to must be non-null before it runs, because it
        /// attaches to their events without checks.
        /// </summary>
        private RadTabControl myTabControl;
        private RadTabItem myInformationTab;
        private Grid myInformationGrid;
        private TextBlock myStatusHeader;
        private StackPanel myDiskUsageStackPanel;
        private TextBlock myDiskUsageLabel;
        private TextBlock myCosUsageLabel;
        private TextBlock myDiskTotalText;
        private Grid myDiskUsageGrid;
        private RadProgressBar myDiskUsage;
        private TextBlock myDiskUsageText;
        private StackPanel myCacheUsageStackPanel;
        private TextBlock myCacheDirtyTotalText;
        private Grid myCacheDirtyGrid;
        private RadProgressBar myCacheDirtyProgressBar;
        private TextBlock myCacheDirtyText;
        private RadProgressBar myCpuUsage;
        private TextBlock myCpuUsageText;
        private GroupBox myCountersGB;
        private StackPanel myGatewayCountersL;
        private StackPanel myCosCountersL;
        private StackPanel myStorageCountersL;
        private TextBlock myAsyncReplOperationsLabel;
        private TextBlock myAsyncReplTransferBytesLabel;
        private TextBlock myUpTime;
        private TextBlock myMemoryUsage;
        private StackPanel myGatewayCountersR;
        private TextBlock myGatewayOperations;
        private TextBlock myCacheUsage;
        private StackPanel myCosCountersR;
        private TextBlock myCosOperations;
        private StackPanel myStorageCountersR;
        private TextBlock myStorageSessions;
        private TextBlock myStorageOperations;
        private TextBlock myReplSessions;
        private TextBlock myReplOperations;
        private TextBlock myReplQueued;
        private TextBlock myFileMetadataCached;
        private TextBlock myFileMetadataPurged;
        private TextBlock myAsyncReplOperations;
        private TextBlock myAsyncReplTransferBytes;
        private GroupBox myReplicationGB;
        /// <summary>
        /// Six Image controls for the replication indicators; none of the handlers in this part
        /// changes them.
        /// </summary>
        private System.Windows.Controls.Image myReplLedHigh;
        private System.Windows.Controls.Image myReplLedMid;
        private System.Windows.Controls.Image myReplLedLow;
        private System.Windows.Controls.Image myReplLedSync;
        private System.Windows.Controls.Image myReplLedDel;
        private System.Windows.Controls.Image myReplLedScan;
        private GroupBox myPerformanceGB;
        private RowDefinition myGatewayReadChartRow;
        private RowDefinition myGatewayWriteChartRow;
        private RowDefinition myGatewayIopsChartRow;
        private RowDefinition myStorageIopsChartRow;
        private RowDefinition myStorageRopsChartRow;
        private RowDefinition myAsyncOpsChartRow;
        private RowDefinition myAsyncThroughputChartRow;
        private RowDefinition myCosReadChartRow;
        private RowDefinition myCosWriteChartRow;
        private RowDefinition myStorageDiskChartRow;
        private RadCartesianChart myGatewayReadChart;
        private LinearAxis myReadVerticalAxis;
        private SplineAreaSeries myReadSeries;
        private RadCartesianChart myGatewayWriteChart;
        private LinearAxis myWriteVerticalAxis;
        private SplineAreaSeries myWriteSeries;
        private RadCartesianChart myGatewayIopsChart;
        private LinearAxis myIopsVerticalAxis;
        private SplineAreaSeries myIopsSeries;
        private RadCartesianChart myStorageIopsChart;
        private LinearAxis myStorageIopsVerticalAxis;
        private SplineAreaSeries myStorageIopsSeries;
        private RadCartesianChart myStorageRopsChart;
        private LinearAxis myRopsVerticalAxis;
        private SplineAreaSeries myRopsSeries;
        private RadCartesianChart myAsyncOpsChart;
        private LinearAxis myAsyncOpsChartVerticalAxis;
        private SplineAreaSeries myAsyncOpsChartSeries;
        private RadCartesianChart myAsyncThroughputChart;
        private LinearAxis myAsyncThroughputChartVerticalAxis;
        private SplineAreaSeries myAsyncThroughputChartSeries;
        private RadCartesianChart myCosReadChart;
        private LinearAxis myCosReadVerticalAxis;
        private SplineAreaSeries myCosReadSeries;
        private RadCartesianChart myCosWriteChart;
        private LinearAxis myCosWriteVerticalAxis;
        private SplineAreaSeries myCosWriteSeries;
        private RadCartesianChart myStorageDiskChart;
        private CategoricalAxis myDiskXAxis;
        private BarSeries myDiskSizeSeries;
        private BarSeries myUsedDiskSeries;
        private RadTabItem myStatisticsTab;
        private TextBlock myStatisticsHeader;
        private RadTabItem myGatewayStatisticsTab;
        private RadTabItem myFileSystemTab;
        private LinearAxis myFileSysChartAxesY;
        /// <summary>
        /// One chart data point per file system operation kind; the handlers in this part do not
        /// write these values.
        /// </summary>
        private CategoricalDataPoint myLookup;
        private CategoricalDataPoint myReadDir;
        private CategoricalDataPoint myGetAttr;
        private CategoricalDataPoint mySetAttr;
        private CategoricalDataPoint myCreate;
        private CategoricalDataPoint myRead;
        private CategoricalDataPoint myWrite;
        private CategoricalDataPoint myFlush;
        private CategoricalDataPoint myDelete;
        private CategoricalDataPoint myRename;
        private CategoricalDataPoint myLock;
        private CategoricalDataPoint myXattr;
        private RadTabItem myConnectionsTab;
        private LinearAxis myConnectionsChartAxesY;
        private CategoricalDataPoint mySmbSockets;
        private CategoricalDataPoint myNfsSockets;
        private CategoricalDataPoint myIscsiSockets;
        private CategoricalDataPoint myWebSockets;
        private RadTabItem myBlockSizesTab;
        private LinearAxis myBlockSizesChartAxesY;
        /// <summary>
        /// Read and write block-size buckets: eight "Less" ranges plus one "More128kb" bucket for
        /// each direction, eighteen points in all.
        /// </summary>
        private CategoricalDataPoint myReadBlockLess1kb;
        private CategoricalDataPoint myReadBlockLess2kb;
        private CategoricalDataPoint myReadBlockLess4kb;
        private CategoricalDataPoint myReadBlockLess8kb;
        private CategoricalDataPoint myReadBlockLess16kb;
        private CategoricalDataPoint myReadBlockLess32kb;
        private CategoricalDataPoint myReadBlockLess64kb;
        private CategoricalDataPoint myReadBlockLess128kb;
        private CategoricalDataPoint myReadBlockMore128kb;
        private CategoricalDataPoint myWriteBlockLess1kb;
        private CategoricalDataPoint myWriteBlockLess2kb;
        private CategoricalDataPoint myWriteBlockLess4kb;
        private CategoricalDataPoint myWriteBlockLess8kb;
        private CategoricalDataPoint myWriteBlockLess16kb;
        private CategoricalDataPoint myWriteBlockLess32kb;
        private CategoricalDataPoint myWriteBlockLess64kb;
        private CategoricalDataPoint myWriteBlockLess128kb;
        private CategoricalDataPoint myWriteBlockMore128kb;
        private RadTabItem myGatewayTab;
        private TextBlock myTotalOwnerships;
        private LinearAxis myGatewayChartAxesY;
        private CategoricalDataPoint myReadEnvelopes;
        private CategoricalDataPoint myWriteEnvelopes;
        private CategoricalDataPoint myRedirects;
        private CategoricalDataPoint myRequestOwnership;
        private CategoricalDataPoint myQueryOwnership;
        private CategoricalDataPoint myGatewayTransferOwnershipDir;
        private CategoricalDataPoint myGatewayTransferOwnershipFile;
        private RadTabItem myCacheTab;
        private TextBlock myCacheTotalOwnerships;
        private TextBlock myFilesDirty;
        private TextBlock myCacheAge;
        private TextBlock myClientDelay;
        private LinearAxis myCacheChartAxesY;
        private CategoricalDataPoint myFilesFlushed;
        private CategoricalDataPoint myBlocksFlushed;
        private CategoricalDataPoint myReadCacheHits;
        private CategoricalDataPoint myReadCacheMisses;
        private CategoricalDataPoint myWriteCacheInserts;
        private CategoricalDataPoint myWriteCacheUpdates;
        private CategoricalDataPoint myCachePurges;
        private CategoricalDataPoint myCachePurgeWaits;
        private CategoricalDataPoint myCacheRedirects;
        private CategoricalDataPoint myCacheReplications;
        private CategoricalDataPoint myCacheRequestOwnership;
        private CategoricalDataPoint myCacheQueryOwnership;
        private CategoricalDataPoint myCacheTransferOwnership;
        private CategoricalDataPoint myGatewayReadHit;
        private CategoricalDataPoint myWriteMemory;
        private CategoricalDataPoint myReadMemory;
        private CategoricalDataPoint myReadZero;
        private RadTabItem myOwnershipsTab;
        private LinearAxis myOwnershipsChartAxesY;
        /// <summary>
        /// Ownership inactivity buckets; the field names give the ranges the buckets are labelled
        /// with, from 1 up to older than 128.
        /// </summary>
        private CategoricalDataPoint myGatewayOwnershipInactivity_1;
        private CategoricalDataPoint myGatewayOwnershipInactivity_2;
        private CategoricalDataPoint myGatewayOwnershipInactivity_3_4;
        private CategoricalDataPoint myGatewayOwnershipInactivity_5_8;
        private CategoricalDataPoint myGatewayOwnershipInactivity_9_16;
        private CategoricalDataPoint myGatewayOwnershipInactivity_17_32;
        private CategoricalDataPoint myGatewayOwnershipInactivity_33_128;
        private CategoricalDataPoint myGatewayOwnershipInactivity_older128;
        private RadTabItem myAsyncReplTab;
        private CategoricalDataPoint myAsyncReplOperationsStat;
        private RadTabItem myAntivirusTab;
        private LinearAxis myAntivirusChartAxesY;
        private CategoricalDataPoint myAntivirusFound;
        private CategoricalDataPoint myAntivirusScanned;
        private CategoricalDataPoint myAntivirusFailed;
        private CategoricalDataPoint myAntivirusConcurrent;
        private RadTabItem myCosTab;
        private LinearAxis myCosChartAxesY;
        private CategoricalDataPoint myCosReadOperations;
        private CategoricalDataPoint myCosWriteOperations;
        private CategoricalDataPoint myCosReadMetadataOperations;
        private CategoricalDataPoint myCosWriteMetadataOperations;
        private CategoricalDataPoint myCosWriteZeroOperations;
        private CategoricalDataPoint myCosDeleteOperations;
        private RadTabItem myStorageStatisticsTab;
        private RadTabItem myMessageStatisticsTab;
        private LinearAxis myMsgChartAxesY;
        private CategoricalDataPoint myMsgOpen;
        private CategoricalDataPoint myMsgClose;
        private CategoricalDataPoint myMsgCreate;
        private CategoricalDataPoint myMsgDelete;
        private CategoricalDataPoint myMsgGetFileInfo;
        private CategoricalDataPoint myMsgSync;
        private CategoricalDataPoint myMsgReadInfo;
        private CategoricalDataPoint myMsgReadBlock;
        private CategoricalDataPoint myMsgOpenReadClose;
        private CategoricalDataPoint myMsgWrite;
        private CategoricalDataPoint myMsgSetLength;
        private CategoricalDataPoint myMsgReplication;
        private RadTabItem myFilesystemStatisticsTab;
        private LinearAxis myFsChartAxesY;
        private CategoricalDataPoint myFsOpen;
        private CategoricalDataPoint myFsClose;
        private CategoricalDataPoint myFsStat;
        private CategoricalDataPoint myFsRead;
        private CategoricalDataPoint myFsWrite;
        private CategoricalDataPoint myFsRename;
        private CategoricalDataPoint myFsDelete;
        private CategoricalDataPoint myFsDir;
        private RadTabItem myDiskStatisticsTab;
        private LinearAxis myDiskChartAxesY;
        private BarSeries myDiskSeries;
        private RadTabItem myAdvancedStatisticsTab;
        private CategoricalDataPoint myDebugDiskOpen;
        private CategoricalDataPoint myDebugDiskClose;
        private CategoricalDataPoint myDebugDiskStat;
        private CategoricalDataPoint myDebugDiskRead;
        private CategoricalDataPoint myDebugDiskWrite;
        private CategoricalDataPoint myDebugDiskRename;
        private CategoricalDataPoint myDebugDiskDelete;
        private CategoricalDataPoint myDebugDiskDir;
        private CategoricalDataPoint myDebugStorageOpen;
        private CategoricalDataPoint myDebugStorageClose;
        private CategoricalDataPoint myDebugStorageCreate;
        private CategoricalDataPoint myDebugStorageDelete;
        private CategoricalDataPoint myDebugStorageGetFileInfo;
        private CategoricalDataPoint myDebugStorageReadInfo;
        private CategoricalDataPoint myDebugStorageWrite;
        private CategoricalDataPoint myDebugStorageSetLength;
        private CategoricalDataPoint myDebugStorageReadBlock;
        private CategoricalDataPoint myDebugStorageOpenReadClose;
        private CategoricalDataPoint myDebugServiceOpen;
        private CategoricalDataPoint myDebugServiceClose;
        private CategoricalDataPoint myDebugServiceCreate;
        private CategoricalDataPoint myDebugServiceDelete;
        private CategoricalDataPoint myDebugServiceGetFileInfo;
        private CategoricalDataPoint myDebugServiceReadInfo;
        private CategoricalDataPoint myDebugServiceWrite;
        private CategoricalDataPoint myDebugServiceSetLength;
        private CategoricalDataPoint myDebugServiceReadBlock;
        private CategoricalDataPoint myDebugServiceOpenReadClose;
        private CategoricalDataPoint myDebugCacheCreate;
        private CategoricalDataPoint myDebugCacheDelete;
        private CategoricalDataPoint myDebugCacheGetFileInfo;
        private CategoricalDataPoint myDebugCacheRead;
        private CategoricalDataPoint myDebugCacheWrite;
        private CategoricalDataPoint myDebugCacheSetLength;
        private CategoricalDataPoint myDebugAntivirusScan;
        private CategoricalDataPoint myDebugServerCreate;
        private CategoricalDataPoint myDebugServerDelete;
        private CategoricalDataPoint myDebugServerRead;
        private CategoricalDataPoint myDebugServerWrite;
        private CategoricalDataPoint myDebugServerSetLength;
        private CategoricalDataPoint myDebugProtocolNFS3;
        private CategoricalDataPoint myDebugProtocolNFS4;
        private CategoricalDataPoint myDebugProtocolCIFS;
        private CategoricalDataPoint myDebugProtocolSMB2;
        private CategoricalDataPoint myDebugProtocolISCSI;
        private RadTabItem myConfigTab;
        private TextBlock myConfigHeader;
        private RadTabItem myGatewayConfigTab;
        private CheckBox mySMBEnable;
        private CheckBox myNFSEnable;
        private CheckBox myISCSIEnable;
        private CheckBox myAmazonS3Enable;
        private CheckBox myOpenStackEnable;
        private CheckBox myNNTPEnable;
        private CheckBox myRestApiEnable;
        private CheckBox myAsyncReplEnable;
        private CheckBox myNDMPEnable;
        private GroupBox myCacheGroupBox;
        /// <summary>
        /// OnSelectedCacheModeChanged reads SelectedItem from this combo box as a
        /// SelectableListItem whose Tag holds a CacheWritePolicyType.
        /// </summary>
        private RadComboBox myCacheMode;
        private RadComboBoxItem myCacheModeReadWrite;
        private RadComboBoxItem myCacheModeWrite;
        private RadComboBoxItem myCacheModeAllFlash;
        private CheckBox myRamCacheEnable;
        private GroupBox myDebugGroupBox;
        private CheckBox myDebugReadError;
        private CheckBox myDebugWriteError;
        private Button myGatewayPublishButton;
        private Button myGatewayCancelButton;
        private RadTabItem myStorageConfigTab;
        private TextBox myServerLabel;
        private RadComboBox myTierLabelComboBox;
        private CheckBox myDiskWriteCacheEnable;
        private StackPanel myGeoLabelStackPanel;
        private StackPanel myRackDesignationGrid;
        private RadComboBox myRackLabel;
        private RadComboBox myRowLabel;
        private RadComboBox myLocLabel;
        private StackPanel myGeoPosGrid;
        private TextBox myLatitude;
        private TextBox myLongitude;
        private TextBox myAltitude;
        private Button myPublishButton;
        private Button myCancelButton;
        private RadTabItem myLogTab;
        private TextBlock myLogHeader;
        private TextBox myFileId;
        private Button myRefreshLogsButton;
        private Button myDeleteLogButton;
        private RadComboBox mySelectedLog;
        /// <summary>
        /// Entries of the log selector; OnSelectedLogChanged handles a selection only when the
        /// selected item is a SelectableListItem.
        /// </summary>
        private RadComboBoxItem mySelectedGatewayLog;
        private RadComboBoxItem mySelectedStorageLog;
        private RadComboBoxItem mySelectedGatewayStatsLog;
        private RadComboBoxItem mySelectedStorageStatsLog;
        private RadComboBoxItem mySelectedBootLog;
        private RadGridView myLogInfoGridView;
        private Button myRefreshLogButton;
        private Button myExportButton;
        private Button myClearLogsButton;
        private TextBlock myLogNumRows;
        private RadProgressBar myLogProgress;
        private RadGridView myLogGridView;
        private RadTabItem myMaintenanceTab;
        private TextBlock myMaintenanceHeader;
        private RadTabItem myDiskMaintenanceTab;
        private Button myInitializeAsStorageDisk;
        private Button myInitializeAsCacheDisk;
        private Button myBringOnlineButton;
        private Button myTakeOfflineButton;
        private RadToolBarSeparator myRetireDiskSeparator;
        private Button myRetireDiskButton;
        private Button myRemoveDiskButton;
        private Button myIdentifyButton;
        private TextBlock myTotalDisksTextBlock;
        private TextBlock myOnlineDisksTextBlock;
        private TextBlock myOfflineDisksTextBlock;
        private TextBlock myUninitializedDisksTextBlock;
        private RadGridView myGridViewConfig;
        private RadTabItem myEnclosureMaintenanceTab;
        private StackPanel myEnclosureStackPanel;


        /// <summary>
        /// Subscribes every handler in this part to its control. Each call adds subscriptions, so
        /// calling it twice would run each handler twice per event. Checked and Unchecked share one
        /// handler per check box, so that handler runs for both states and must read the current
        /// state itself.
        /// </summary>
        private void ConnectEventHandlers()
        {
            mySMBEnable.Checked += OnSMBEnableChanged;
            mySMBEnable.Unchecked += OnSMBEnableChanged;
            myNFSEnable.Checked += OnNFSEnableChanged;
            myNFSEnable.Unchecked += OnNFSEnableChanged;
            myISCSIEnable.Checked += OnISCSIEnableChanged;
            myISCSIEnable.Unchecked += OnISCSIEnableChanged;
            myAmazonS3Enable.Checked += OnAmazonS3EnableChanged;
            myAmazonS3Enable.Unchecked += OnAmazonS3EnableChanged;
            myOpenStackEnable.Checked += OnOpenStackEnableChanged;
            myOpenStackEnable.Unchecked += OnOpenStackEnableChanged;
            myNNTPEnable.Checked += OnNNTPEnableChanged;
            myNNTPEnable.Unchecked += OnNNTPEnableChanged;
            myRestApiEnable.Checked += OnRestApiEnableChanged;
            myRestApiEnable.Unchecked += OnRestApiEnableChanged;
            myAsyncReplEnable.Checked += OnAsyncReplEnableChanged;
            myAsyncReplEnable.Unchecked += OnAsyncReplEnableChanged;
            myNDMPEnable.Checked += OnNDMPEnableChanged;
            myNDMPEnable.Unchecked += OnNDMPEnableChanged;
            // The cache mode combo box uses a selection handler rather than Checked/Unchecked,
            // because its value is a choice among items.
            myCacheMode.SelectionChanged += OnSelectedCacheModeChanged;
            myRamCacheEnable.Checked += OnRamCacheEnableChanged;
            myRamCacheEnable.Unchecked += OnRamCacheEnableChanged;
            myGatewayPublishButton.Click += OnGatewayPublish;
            myGatewayCancelButton.Click += OnGatewayCancel;
            myServerLabel.TextChanged += OnNodeLabelChanged;
            myTierLabelComboBox.SelectionChanged += OnTierLabelChanged;
            myDiskWriteCacheEnable.Checked += OnDiskWriteCacheChanged;
            myDiskWriteCacheEnable.Unchecked += OnDiskWriteCacheChanged;
            // This check box also gets a Click handler, so one click runs both the
            // Checked/Unchecked handler and CheckBoxTwoStateConverter.
            myDiskWriteCacheEnable.Click += CheckBoxTwoStateConverter;
            myRackLabel.SelectionChanged += OnRackLabelChanged;
            myRowLabel.SelectionChanged += OnRowLabelChanged;
            myLocLabel.SelectionChanged += OnLocLabelChanged;
            myLatitude.TextChanged += OnLatitudeChanged;
            myLongitude.TextChanged += OnLongitudeChanged;
            myAltitude.TextChanged += OnAltitudeChanged;
            myPublishButton.Click += OnStoragePublish;
            myCancelButton.Click += OnCancel;
            myRefreshLogsButton.Click += OnRefreshLogs;
            myDeleteLogButton.Click += OnDelete;
            mySelectedLog.SelectionChanged += OnSelectedLogChanged;
            myLogInfoGridView.SelectionChanged += OnLogInfoSelection;
            myRefreshLogButton.Click += OnRefreshLog;
            myExportButton.Click += OnExportClick;
            myClearLogsButton.Click += OnClearLogs;
            // Double clicks on the log grid are handled by OnLogDoubleClick, which reads its
            // selection from the log info grid.
            myLogGridView.MouseDoubleClick += OnLogDoubleClick;
            myLogGridView.AutoGeneratingColumn += OnAutoGeneratingColumn;
            myInitializeAsStorageDisk.Click += OnInitializeAsStorageDisk;
            myInitializeAsCacheDisk.Click += OnInitializeAsCacheDisk;
            myBringOnlineButton.Click += OnBringDiskOnline;
            myTakeOfflineButton.Click += OnTakeDiskOffline;
            myRetireDiskButton.Click += OnRetireDisks;
            myRemoveDiskButton.Click += OnRemoveDisks;
            myIdentifyButton.Click += OnIdentify;
            // Disk grid selection and column generation are wired here. The column handler hides
            // every column except a fixed set.
            myGridViewConfig.SelectionChanged += OnDiskGridSelectionChanged;
            myGridViewConfig.AutoGeneratingColumn += OnMaintenanceAutoGeneratingColumn;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Node id passed to ListServerLogsAsync when the log list is refreshed from the toolbar.
        /// </summary>
        private string _nodeId;


        /// <summary>
        /// Selecting a row in the log info grid has no effect through this handler.
        /// </summary>
        void OnLogInfoSelection(object sender_, Telerik.Windows.Controls.SelectionChangeEventArgs e_)
        {
        }


        /// <summary>
        /// Downloads the log chosen in the log info grid, whichever grid row was double clicked.
        /// When nothing is selected there, or the selection is not a TimeKlogInfo, the cast yields
        /// null and nothing happens.
        /// </summary>
        void OnLogDoubleClick(object sender_, MouseButtonEventArgs e_)
        {
            var selected_log_info = myLogInfoGridView.SelectedItem as TimeKlogInfo;
            if (selected_log_info != null)
            {
                BraroTixApi.DownloadLog(selected_log_info);
            }
        }


        void OnAutoGeneratingColumn(object sender_, GridViewAutoGeneratingColumnEventArgs e_)
        {
            string[] width_4 = { "Log Timestamp", "Log Id" };
            string[] width_3 = { "Log Size", "Log Field", "Node Id", "Indexed", "Decr" };
            if (width_4.Contains(e_.Column.Header.ToString()))
            {
                e_.Column.Width = 200;
                e_.Column.HeaderTextAlignment = TextAlignment.Center;
            }
            if (width_3.Contains(e_.Column.Header.ToString()))
            {
                e_.Column.Width = 150;
                e_.Column.HeaderTextAlignment = TextAlignment.Center;
            }
            // Only GridViewDataColumn exposes IsReadOnly, hence the type test and cast.
            if (e_.Column is GridViewDataColumn)
            {
                GridViewDataColumn column = e_.Column as GridViewDataColumn;
                column.IsReadOnly = true;
            }
            else
            {
                e_.Column.IsVisible = false;
            }
        }


        /// <summary>
        /// Hides every disk grid column except Id, SerialNumber, Model and NodeId. The match is
        /// exact and case-sensitive on the header text, so a header such as "Serial Number" would
        /// be hidden.
        /// </summary>
        private void OnMaintenanceAutoGeneratingColumn(object sender_, GridViewAutoGeneratingColumnEventArgs e_)
        {
            string[] header_mapping = { "Id", "SerialNumber", "Model", "NodeId" };
            if (!header_mapping.Contains(e_.Column.Header.ToString()))
            {
                e_.Column.IsVisible = false;
            }

        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void OnRefreshLog(object sender_, RoutedEventArgs e_)
        {
            // The one-hour period is set only around this Load call and then reset to null, so
            // later log loads through the same connection control are not limited to it.
            _connectionControl.LogRequestPeriod = "1h";
            // The sender is passed on to Load unchanged.
            LogConfig config = new LogConfig(_connectionControl);
            config.Load(sender_);
            _connectionControl.LogRequestPeriod = null;


        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void OnExportClick(object sender_, RoutedEventArgs e_)
        {
            // Exports the log grid as HTML with column headers and without column or group
            // footers, using Encoding.Unicode, which is UTF-16.
            try
            {
                GridViewExportOptions exportOptions = new GridViewExportOptions();
                exportOptions.Format = ExportFormat.Html;
                exportOptions.ShowColumnFooters = false;
                exportOptions.ShowColumnHeaders = true;
                exportOptions.ShowGroupFooters = false;
                exportOptions.Encoding = System.Text.Encoding.Unicode;

                myLogGridView.Export(exportOptions);
            }
            catch (Exception err_)
            {
                // Any export exception is only written to the console, so the user sees no message
                // when an export fails.
                Console.WriteLine("Exception");
                Console.WriteLine("Type " + err_);
                Console.WriteLine("Message " + err_.Message);
                Console.WriteLine("StackTrace " + err_.StackTrace);
            }
        }


        /// <summary>
        /// Discards gateway edits. The DataContext must be a ServerConfigViewModel whose Id equals
        /// _gatewayNodeId, or an InvalidOperationException is thrown. If the DataContext is not
        /// that type, the cast yields null and reading Id throws instead.
        /// </summary>
        private void OnGatewayCancel(object sender_, RoutedEventArgs e_)
        {
            ServerConfigViewModel node_configuration = DataContext as ServerConfigViewModel;
            if (node_configuration.Id != _gatewayNodeId)
            {
                throw new InvalidOperationException();
            }
            // The cached gateway configuration is cleared first, then the gateway flags, and only
            // then is the gateway configuration reloaded.
            ServerConfigurationHandler.ClearCachedConfiguration(_gatewayNodeId);

            ClearGatewayFlags();
            LoadGatewayConfigurationAndMonitor();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        private void OnRefreshLogs(object sender_, RoutedEventArgs e_)
        {
            // Uses the stored node id and the log type last set by OnSelectedLogChanged; the
            // call's result is not awaited here.
            ListServerLogsAsync(_nodeId, _type, true);
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnDelete(object sender_, RoutedEventArgs e_)
        {
            TimeKlogInfo selected_log_info = myLogInfoGridView.SelectedItem as TimeKlogInfo;
            if (selected_log_info != null)
            {
                bool answer = _device.ShowAlert("Do you want to delete? This action cannot be undone.", Strings.Caption, MessageBoxButton.OKCancel);
                if (answer)
                {
                    await BraroTixApi.DeleteLogAsync(selected_log_info);
                    // Its result is not awaited, so the confirmation below can show before the
                    // list has finished reloading.
                    ListServerLogsAsync(selected_log_info.NodeId, _type, true);
                    _device.ShowAlert(string.Format("Log Info is deleted"), Strings.Caption, MessageBoxButton.OK);
                }

            }

        }


        /// <summary>
        /// Async void wrappers like this forward a check box change to a handler method; an
        /// exception from the awaited task surfaces on the UI context.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnOpenStackEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleOpenStackEnabledChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnAmazonS3EnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleAmazonEnabledChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnISCSIEnableChanged(object sender_, RoutedEventArgs e_)
        {
            // iSCSI, NNTP, SMB and NFS all route to HandleAccessProtocolEnablingChanged, which is
            // not told which box changed.
            await HandleAccessProtocolEnablingChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnNNTPEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleAccessProtocolEnablingChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnAsyncReplEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleAsyncReplEnabledChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnNDMPEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleNDMPEnabledChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnSMBEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleAccessProtocolEnablingChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnNFSEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleAccessProtocolEnablingChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnRestApiEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleRestApiEnableChanged();
        }


        /// <summary>
        /// Records a cache mode choice as three flagged settings. The choice does not persist in
        /// _configured_write_policy: the field is set only while the flags are computed and
        /// SetupCacheWriteMode runs, then restored. Selections made while _isLoading is set are
        /// ignored. A selected item that is not a SelectableListItem makes the cast yield null,
        /// which throws when Tag is read.
        /// </summary>
        private void OnSelectedCacheModeChanged(object sender_, SelectionChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            CacheWritePolicyType _configured_write_policy_backup = _configured_write_policy;
            _configured_write_policy = (CacheWritePolicyType)(myCacheMode.SelectedItem as SelectableListItem).Tag;

            // AllFlash flags a RAM write percentage of 0 and a disk write percentage of 50; every
            // other policy flags 50 for RAM and 0 for disk.
            ConfigureFlag(_current_configuration.CacheSettings.RamWritePecentage,
                                    (ushort)(_configured_write_policy == CacheWritePolicyType.AllFlash ? 0 : 50));
            ConfigureFlag(_current_configuration.CacheSettings.DiskWritePercentage,
                                    (ushort)(_configured_write_policy == CacheWritePolicyType.AllFlash ? 50 : 0));
            // The mode is flagged as the enum's name text, for example "AllFlash".
            ConfigureFlag(_current_configuration.CacheSettings.CacheMode,
                _configured_write_policy.ToString());

            // SetupCacheWriteMode runs while the field holds the new policy; the next line puts
            // the previous value back.
            SetupCacheWriteMode();
            _configured_write_policy = _configured_write_policy_backup;
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnDiskWriteCacheChanged(object sender_, RoutedEventArgs e_)
        {

            await HandleCacheModeEnabledChanged();
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnRamCacheEnableChanged(object sender_, RoutedEventArgs e_)
        {
            await HandleRamCacheEnabledChanged();
        }


        /// <summary>
        /// Publishes gateway edits in this order: guard the node id; stop when nothing changed;
        /// read the configuration and the Reboot flag; stop services when flags are pending;
        /// publish; wake storage when a restart is required; restart any stopped services; report.
        /// Later steps still run after a failed publish, and only the final message reflects the
        /// failure.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnGatewayPublish(object sender_, RoutedEventArgs e_)
        {
            ServerConfigViewModel node_configuration = DataContext as ServerConfigViewModel;
            // Same guard as OnGatewayCancel: the bound view model must be the gateway node.
            if (node_configuration.Id != _gatewayNodeId)
            {
                throw new InvalidOperationException();
            }
            if (!ServerConfigurationHandler.HasConfigurationChanged(_gatewayNodeId))
            {
                _device.ShowAlert(Strings.Result_No_Change, Strings.Caption, MessageBoxButton.OK);
                return;
            }

            // Taken before publishing so its version number and timestamp can be sent to
            // AwakeStorage below.
            StorageConfiguration configuration_to_publish = ServerConfigurationHandler.GetConfiguration(_gatewayNodeId);

            // Read before publishing, so the restart decision reflects the handler's state when
            // publishing began.
            bool restart_required = ServerConfigurationHandler.Reboot;
            bool service_stopped = false;
            bool success_publish = true;
            string fail_reason = string.Empty;
            // If stopping services fails with a WebException, the handler returns before anything
            // is published. Other exception types propagate out of the async void handler.
            if (AnyFlags())
            {
                try
                {
                    await StopServicesAsync();
                    service_stopped = true;
                }
                catch (WebException err_)
                {
                    _device.ShowAlert(Strings.Failed_To_Connect + ClusterStatus.GatewayAddress + " " + err_.Message, Strings.Caption, MessageBoxButton.OK);
                    return;
                }
            }

            // A failed publish only records a reason; the restart and service steps below still
            // run.
            success_publish = await ServerConfigurationHandler.PublishAllChangesAsync(_current_configuration);
            if (!success_publish)
            {
                fail_reason = Strings.Failed_Publish;
            }

            // Wakes storage only when a reboot was flagged, even if the publish above failed. A
            // result counts as failed when the status is not a success code or the response has no
            // Content-Location header. Any exception becomes the failure reason.
            if (restart_required)
            {
                try
                {
                    StorageVersion version_to_publish = new StorageVersion(configuration_to_publish.StorageConfigVersionNumer, configuration_to_publish.StorageConfigVersionTimestamp);
                    HttpResponseMessage response = await BraroTixApi.AwakeStorage(ClusterStatus.GatewayAddress, 1000, version_to_publish);
                    if (!response.IsSuccessStatusCode)
                    {
                        success_publish = false;
                        fail_reason = Strings.Failed_Publish;
                    }
                    else if (response.Content.Headers.ContentLocation == null)
                    {
                        success_publish = false;
                        fail_reason = Strings.Failed_Publish;
                    }
                }
                catch (Exception err_)
                {
                    fail_reason = err_.Message;
                    success_publish = false;
                }
            }

            // Services are restarted only if this handler stopped them. A WebException here shows
            // a connection message and returns, so no publish result is shown.
            if (service_stopped)
            {
                try
                {
                    await StartServicesAsync();
                }
                catch (WebException err_)
                {
                    _device.ShowAlert(Strings.Failed_To_Connect + BraroTixApi.GatewayAddress + " " + err_.Message, Strings.Caption, MessageBoxButton.OK);
                    return;
                }
            }


            // Unlike OnStoragePublish, this handler clears neither flags nor the cached
            // configuration.
            if (success_publish)
            {
                _device.ShowAlert(string.Format(Strings.Result_Published, ClusterStatus.GatewayAddress), Strings.Caption, MessageBoxButton.OK);
            }
            else
            {
                _device.ShowAlert(string.Format(Strings.Result_Publishing_Failure, ClusterStatus.GatewayAddress, fail_reason), Strings.Caption, MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Publishes storage node edits. It publishes first and stops services afterwards, the
        /// reverse of OnGatewayPublish, and it wakes storage after every successful publish instead
        /// of only when a reboot is flagged. A null DataContext produces a warning and nothing
        /// else.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "VSTHRD100:Avoid async void methods", Justification = "<Pending>")]
        private async void OnStoragePublish(object sender_, RoutedEventArgs e_)
        {
            ServerConfigViewModel node_configuration = DataContext as ServerConfigViewModel;
            if (node_configuration == null)
            {
                _device.ShowAlert(Strings.Warning_No_Storage_Server, Strings.Caption, MessageBoxButton.OK);
                return;
            }
            // Only settings changed for this node are published; otherwise the user is told
            // nothing changed.
            if (!ServerConfigurationHandler.HasConfigurationChanged(node_configuration.Id))
            {
                _device.ShowAlert(Strings.Result_No_Change, Strings.Caption, MessageBoxButton.OK);
                return;
            }
            // Captured for its version number and timestamp, which AwakeStorage receives after
            // publishing.
            StorageConfiguration configuration_to_publish = ServerConfigurationHandler.GetConfiguration(node_configuration.Id);

            // Runs before the service stop below, so the publish does not wait for services to
            // stop.
            bool success_publish = await ServerConfigurationHandler.PublishAllChangesAsync(_current_configuration);

            bool service_stopped = false;
            // Flags are cleared only after services stop. If stopping fails with a WebException,
            // the handler returns with the flags and the cached configuration left as they were.
            if (AnyFlags())
            {
                try
                {
                    await StopServicesAsync();
                    service_stopped = true;
                }
                catch (WebException err_)
                {
                    _device.ShowAlert(Strings.Failed_To_Connect + ClusterStatus.GatewayAddress + " " + err_.Message, Strings.Caption, MessageBoxButton.OK);
                    return;
                }

                ClearAllFlags();
            }

            // A successful publish is reported only when AwakeStorage returns a success status and
            // a Content-Location header; any exception from that call is shown as the failure
            // reason.
            if (success_publish)
            {
                try
                {
                    StorageVersion version_to_publish = new StorageVersion(configuration_to_publish.StorageConfigVersionNumer, configuration_to_publish.StorageConfigVersionTimestamp);
                    HttpResponseMessage response = await BraroTixApi.AwakeStorage(ClusterStatus.GatewayAddress, 1000, version_to_publish);
                    if (response.IsSuccessStatusCode)
                    {
                        if (response.Content.Headers.ContentLocation != null)
                        {
                            _device.ShowAlert(string.Format(Strings.Result_Published, ClusterStatus.GatewayAddress), Strings.Caption, MessageBoxButton.OK);
                        }
                        else
                        {
                            _device.ShowAlert(string.Format(Strings.Result_Publishing_Failure, ClusterStatus.GatewayAddress, Strings.Failed_Publish), Strings.Caption, MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        _device.ShowAlert(string.Format(Strings.Result_Publishing_Failure, ClusterStatus.GatewayAddress, Strings.Failed_Publish), Strings.Caption, MessageBoxButton.OK);
                    }
                }
                catch (Exception err_)
                {
                    _device.ShowAlert(string.Format(Strings.Result_Publishing_Failure, ClusterStatus.GatewayAddress, err_.Message), Strings.Caption, MessageBoxButton.OK);
                }
            }
            else
            {
                _device.ShowAlert(string.Format(Strings.Result_Publishing_Failure, ClusterStatus.GatewayAddress, Strings.Failed_Publish), Strings.Caption, MessageBoxButton.OK);
            }

            // Services are restarted only if they were stopped above. A WebException returns early
            // and skips clearing the cached configuration.
            if (service_stopped)
            {
                try
                {
                    await StartServicesAsync();
                }
                catch (WebException err_)
                {
                    _device.ShowAlert(Strings.Failed_To_Connect + BraroTixApi.GatewayAddress + " " + err_.Message, Strings.Caption, MessageBoxButton.OK);
                    return;
                }
            }

            // Reached on every path that does not return early, whether or not the publish or the
            // wake call succeeded.
            await ServerConfigurationHandler.ClearCachedConfigurationAsync(node_configuration.Id);
        }


        /// <summary>
        /// Clears all flags and reloads. Unlike OnGatewayCancel, it does not clear a cached
        /// configuration first.
        /// </summary>
        private void OnCancel(object sender_, RoutedEventArgs e_)
        {
            ClearAllFlags();
            LoadConfigurationAndMonitor();
        }


        /// <summary>
        /// Flags the typed node label on each text change. Empty text is ignored, so clearing the
        /// box leaves whatever label was flagged last.
        /// </summary>
        private void OnNodeLabelChanged(object sender_, TextChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            string node_label = myServerLabel.Text;
            if (string.IsNullOrEmpty(node_label))
            {
                return;
            }

            ConfigureFlag(_current_configuration.ClusterSettings.Node.NodeLabel, node_label);
        }


        /// <summary>
        /// Not gated by _isLoading. The selected item's Tag is itself a SelectableListItem whose
        /// Tag holds the LogTypes value. That value is stored in _type for OnRefreshLogs, and
        /// monitoring starts with the item's Name. A Tag of another type makes the inner cast null
        /// and reading Tag throws.
        /// </summary>
        private void OnSelectedLogChanged(object sender_, SelectionChangedEventArgs e_)
        {
            SelectableListItem selected_item = (sender_ as RadComboBox).SelectedItem as SelectableListItem;
            if (selected_item == null)
            {
                return;
            }
            _type = (LogTypes)((selected_item.Tag as SelectableListItem).Tag);
            Monitor(selected_item.Name);
        }


        /// <summary>
        /// Ignores empty selections and the placeholder item whose Name equals LocLabelNotFound.
        /// The tier label comes from the item's Tag; a Tag that is not a string would be flagged as
        /// null.
        /// </summary>
        private void OnTierLabelChanged(object sender_, SelectionChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            SelectableListItem selected_item = (sender_ as RadComboBox).SelectedItem as SelectableListItem;
            if (selected_item == null || selected_item.Name == LocLabelNotFound)
            {
                return;
            }
            string tier_label = selected_item.Tag as string;
            ConfigureFlag(_current_configuration.ClusterSettings.Node.TierLabel, tier_label);
        }


        /// <summary>
        /// Flags a typed latitude only when connected and when the first cluster status has a node
        /// with a null Identity, the node whose stored values are compared. Text that
        /// double.TryParse rejects under the current culture, such as "-" partway through typing,
        /// is ignored.
        /// </summary>
        private void OnLatitudeChanged(object sender_, TextChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            if (_client == null)
            {
                return;
            }

            if (_client.ClusterStatuses.Count == 0)
            {
                return;
            }

            // Only the first entry of ClusterStatuses is searched; FirstOrDefault returns null
            // when no node has a null Identity.
            StatusClusterNode status_node = ((ClusterStatus)_client.ClusterStatuses[0]).Nodes.FirstOrDefault((item) => item.Identity == null);
            if (status_node != null && _client.Connected != null && _client.Connected.Value)
            {
                double changed_latitude = 0;
                if (!Double.TryParse(myLatitude.Text, out changed_latitude))
                {
                    return;
                }

                // Typing the stored value back, for example stored 47.5 and text "47.5", records
                // no new flag. This handler does not undo a flag recorded for an earlier
                // keystroke.
                if (changed_latitude == status_node.Latitude)
                {
                    // Return if setting back to stored latitude
                    return;
                }

                ConfigureFlag(_current_configuration.Geo.Latitude, changed_latitude);

            }
        }


        /// <summary>
        /// Same guards and comparison as OnLatitudeChanged, applied to longitude.
        /// </summary>
        private void OnLongitudeChanged(object sender_, TextChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            if (_client == null)
            {
                return;
            }

            if (_client.ClusterStatuses.Count == 0)
            {
                return;
            }

            StatusClusterNode status_node = ((ClusterStatus)_client.ClusterStatuses[0]).Nodes.FirstOrDefault((item) => item.Identity == null);
            if (status_node != null && _client.Connected != null && _client.Connected.Value)
            {
                double changed_longitude = 0;
                if (!Double.TryParse(myLongitude.Text, out changed_longitude))
                {
                    return;
                }

                if (changed_longitude == status_node.Longitude)
                {
                    // Return if setting back to stored longitude
                    return;
                }
                ConfigureFlag(_current_configuration.Geo.Longitude, changed_longitude);
            }
        }


        /// <summary>
        /// Same guards and comparison as OnLatitudeChanged, applied to altitude.
        /// </summary>
        private void OnAltitudeChanged(object sender_, TextChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            if (_client == null)
            {
                return;
            }

            if (_client.ClusterStatuses.Count == 0)
            {
                return;
            }

            StatusClusterNode status_node = ((ClusterStatus)_client.ClusterStatuses[0]).Nodes.FirstOrDefault((item) => item.Identity == null);
            if (status_node != null && _client.Connected != null && _client.Connected.Value)
            {
                double changed_altitude = 0;
                if (!Double.TryParse(myAltitude.Text, out changed_altitude))
                {
                    return;
                }

                if (changed_altitude == status_node.Altitude)
                {
                    // Return if setting back to stored altitude
                    return;
                }
                ConfigureFlag(_current_configuration.Geo.Altitude, changed_altitude);

            }
        }


        /// <summary>
        /// Selection bookkeeping and the combo box text update run before the _isLoading check, so
        /// they also run during loading. Only user changes rebuild the flagged cache mappings.
        /// </summary>
        private void OnLocLabelChanged(object sender_, SelectionChangedEventArgs e_)
        {
            SelectOrDeselectAllRemovedItems(myLocLabelGridView, sender_, e_);

            UpdateLocComboBoxText(true);

            if (_isLoading)
            {
                return;
            }
            // Matches are keyed by Priority. Two matched paths with the same priority, such as one
            // path listed in two selected items, make Dictionary.Add throw ArgumentException.
            Dictionary<int, ListedPath> location_paths = new Dictionary<int, ListedPath>();
            foreach (TreeNodeItem item in myLocLabelGridView.SelectedItems)
            {
                // Each item's Data is a ';'-separated list of paths. Empty segments are skipped,
                // so "a;;b;" yields "a" and "b". Each path is compared exactly against the known
                // mapping paths.
                foreach (string labels in item.Data.Split(';'))
                {
                    if (string.IsNullOrEmpty(labels))
                    {
                        continue;
                    }

                    foreach (ListedPath path_object in _cacheMappingPaths)
                    {
                        if (path_object.Path.Equals(labels))
                        {
                            location_paths.Add(path_object.Priority, path_object);
                        }
                    }
                }
            }
            // Replaces the flagged CacheMappings with this selection only. The row and rack
            // handlers flag the same setting, so the handler that ran last decides the value.
            ConfigureFlag(_current_configuration.ClusterSettings.Node.CacheMappings, location_paths.Values.ToArray());

        }
        /// <summary>
        /// Same steps as OnLocLabelChanged for the row selection, and it flags the same
        /// CacheMappings setting.
        /// </summary>
        private void OnRowLabelChanged(object sender_, SelectionChangedEventArgs e_)
        {
            SelectOrDeselectAllRemovedItems(myRowLabelGridView, sender_, e_);
            UpdateRowComboBoxText(true);


            if (_isLoading)
            {
                return;
            }

            Dictionary<int, ListedPath> row_paths = new Dictionary<int, ListedPath>();
            foreach (TreeNodeItem item in myRowLabelGridView.SelectedItems)
            {
                foreach (string labels in item.Data.Split(';'))
                {
                    if (string.IsNullOrEmpty(labels))
                    {
                        continue;
                    }

                    foreach (ListedPath path_object in _cacheMappingPaths)
                    {
                        if (path_object.Path.Equals(labels))
                        {
                            row_paths.Add(path_object.Priority, path_object);
                        }
                    }

                }
            }
            ConfigureFlag(_current_configuration.ClusterSettings.Node.CacheMappings, row_paths.Values.ToArray());
        }


        /// <summary>
        /// Same steps as OnLocLabelChanged for the rack selection, again writing CacheMappings;
        /// duplicate priorities throw here too.
        /// </summary>
        private void OnRackLabelChanged(object sender_, SelectionChangedEventArgs e_)
        {
            SelectOrDeselectAllRemovedItems(myRackLabelGridView, sender_, e_);
            UpdateRackComboBoxText(true);
            if (_isLoading)
            {
                return;
            }

            Dictionary<int, ListedPath> rack_paths = new Dictionary<int, ListedPath>();

            foreach (TreeNodeItem item in myRackLabelGridView.SelectedItems)
            {
                foreach (string labels in item.Data.Split(';'))
                {
                    if (string.IsNullOrEmpty(labels))
                    {
                        continue;
                    }

                    foreach (ListedPath path_object in _cacheMappingPaths)
                    {
                        if (path_object.Path.Equals(labels))
                        {
                            rack_paths.Add(path_object.Priority, path_object);
                        }
                    }

                }
            }
            ConfigureFlag(_current_configuration.ClusterSettings.Node.CacheMappings, rack_paths.Values.ToArray());
        }


        /// <summary>
        /// Passing true for inidet_ loads the log configuration even while _isLoading is set; with
        /// false, loading suppresses it.
        /// </summary>
        void OnLogInfoLabelChanged(object sender_, SelectionChangedEventArgs e_, bool inidet_)
        {
            if (!inidet_ && _isLoading)
            {
                return;
            }
            LogConfig config = new LogConfig(_connectionControl);
            config.Load(sender_);
        }


        /// <summary>
        /// Rebuilds the selected cache size mappings. It uses a List, so a mapping matched twice is
        /// added twice instead of throwing. Unlike the location handlers, the combo box text is
        /// refreshed only after the _isLoading check, so it is not updated during loading.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void OnCacheSizeSelectionLabelChanged(object sender_, SelectionChangedEventArgs e_)
        {
            SelectOrDeselectAllRemovedItems(myCacheSizeLabelGridView, sender_, e_);
            if (_isLoading)
            {
                return;
            }
            List<CacheMapping> cache_mappings = new List<CacheMapping>();
            foreach (TreeNodeItem item in myCacheSizeLabelGridView.SelectedItems)
            {
                foreach (string labels in item.Data.Split(';'))
                {
                    if (string.IsNullOrEmpty(labels))
                    {
                        continue;
                    }

                    foreach (CacheMapping mapping in _cacheMappingsCacheSizeMapping)
                    {
                        if (mapping.Path.Equals(labels))
                        {
                            cache_mappings.Add(mapping);
                        }
                    }
                }
            }
            // The field is updated before the combo box text is refreshed and the same array is
            // flagged.
            _cacheSizeMappings = cache_mappings.ToArray();
            UpdateCacheSizeComboBoxText();

            ConfigureFlag(_current_configuration.ClusterSettings.Node.CacheSizeMappings, _cacheSizeMappings);
        }


        /// <summary>
        /// Uses the same nested-Tag layout as OnSelectedLogChanged. The inner Tag holds the
        /// AsyncReplicationModeType passed with the current configuration to SetAsyncReplMode.
        /// </summary>
        private void OnAsyncReplModeSelectionChanged(object sender_, SelectionChangedEventArgs e_)
        {
            if (_isLoading)
            {
                return;
            }

            SelectableListItem selected_item = (sender_ as RadComboBox).SelectedItem as SelectableListItem;
            if (selected_item == null)
            {
                return;
            }

            SetAsyncReplMode((AsyncReplicationModeType)(selected_item.Tag as SelectableListItem).Tag, _current_configuration);
        }
        #endregion

    }
}
