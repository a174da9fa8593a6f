/*
 * Creates every named control that the cluster configuration control works with, grouped by tab:
 * server, interface, network and file-system network settings; gateway tuning, antivirus, storage
 * clusters and cloud object storage; storage general and metro settings; and alerts. Each control
 * is built with its parameterless constructor and stored in a field of the partial class, or in a
 * local for a few buttons. Where it reacts to input, its event handler is attached right away.
 * Several handlers are shared between controls. Because handlers are attached before any values
 * are set, later assignments of Text, IsChecked, SelectedItem or Value from code raise the same
 * handlers as user input does.
 */
using System.Windows;
using System.Windows.Controls;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Themes;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterConfigControl : UserControl
    {
        /// <summary>
        /// Must run before any code reads these fields or expects their events, since the controls
        /// and subscriptions are created here. Apart from combo box items, which need their combo
        /// box to exist first, the statements only construct independent objects, so the order of
        /// groups can change freely. Each call creates fresh instances and attaches handlers to
        /// them. Calling it a second time would replace the fields, while the earlier controls keep
        /// their own subscriptions.
        /// </summary>
        private void BuildNamedElements()
        {
            // Network configuration: servers
            myConfigHeader = new TextBlock();
            myNetworkConfigTab = new RadTabItem();

            // Each of the three tree views in this method (servers, networks, file systems) has
            // its own SelectionChanged handler and is followed by an overlay Grid and a GroupBox,
            // so the three sections follow one layout pattern.
            myServersTreeView = new RadTreeView();
            myServersTreeView.SelectionChanged += OnServersTreeViewSelectionChanged;
            myServersOverlay = new Grid();
            myNetworkInterfaceServerGroupBox = new GroupBox();
            myServerNTP = new RadWatermarkTextBox();
            myServerStaticNetwork = new TextBlock();
            myServerWarningText = new TextBlock();
            myServerDefaultGateway = new RadWatermarkTextBox();
            myServerDNS = new RadWatermarkTextBox();
            // The server-level apply button and the interface-level apply button further down call
            // different handlers. Server settings and interface settings are therefore applied
            // independently of each other.
            myServerApplyButton = new Button();
            myServerApplyButton.Click += OnApplyServer;

            // Network configuration: server interfaces
            myNetworkInterfaceNetworkGroupBox = new GroupBox();
            myInterfaceHardwareInfo = new StackPanel();
            myInterfaceDescriptionText = new TextBlock();
            myInterfaceLinkStatus = new TextBlock();
            myInterfaceActivateButton = new Button();
            myInterfaceActivateButton.Click += OnActivateServerInterface;
            myInterfaceDefaultGateway = new TextBlock();
            myInterfaceDNS = new TextBlock();
            myInterfaceMTU = new RadWatermarkTextBox();
            // OnNetworkMTUChanged is also attached to myNetworkMTUTextBox below, so one handler
            // serves both MTU boxes. Any code in it that must know which box changed has to
            // inspect the sender.
            myInterfaceMTU.TextChanged += OnNetworkMTUChanged;
            myServerInterfaceApplyButton = new Button();
            myServerInterfaceApplyButton.Click += OnApplyServerInterface;
            myInterfaceIPs = new ItemsControl();

            // Network configuration: networks
            myNetworkConfigNetworksTab = new RadTabItem();
            myNetworksTreeView = new RadTreeView();
            myNetworksTreeView.SelectionChanged += OnNetworksTreeViewSelectionChanged;
            myNetworksOverlay = new Grid();
            myNetworkGroupBox = new GroupBox();
            myNetworkNameTextBox = new RadWatermarkTextBox();
            myNetworkNameTextBox.TextChanged += OnNetworkNameChanged;
            myNetworkNetmaskPanel = new StackPanel();
            myNetworkNetmaskComboBox = new RadComboBox();
            myNetworkAutofillPrivateButton = new Button();
            myNetworkAutofillPrivateButton.Click += OnAutofillPrivateNetwork;
            myNetworkVlanEnable = new CheckBox();
            // Checked and Unchecked both go to one handler, so it runs on every toggle in either
            // direction and has to read IsChecked to learn the new state. Most check boxes in this
            // method follow the same pattern.
            myNetworkVlanEnable.Checked += OnNetworkVlanEnableChanged;
            myNetworkVlanEnable.Unchecked += OnNetworkVlanEnableChanged;
            myNetworkVLANPanel = new StackPanel();
            myNetworkVlanIdUpDown = new RadNumericUpDown();
            myNetworkMTUTextBox = new RadWatermarkTextBox();
            myNetworkMTUTextBox.TextChanged += OnNetworkMTUChanged;
            myNetworkInterfaceGridViewText = new TextBlock();
            myNetworkInterfaceGridView = new RadGridView();
            // OnIpMappingValidate is shared with myFilesystemIPGridView, so the same cell checks
            // apply to both this grid and the file-system IP grid. A change to that handler
            // affects both.
            myNetworkInterfaceGridView.CellValidating += OnIpMappingValidate;
            myNetworkApplyButton = new Button();
            myNetworkApplyButton.Click += OnApplyNetwork;

            // Network configuration: file systems
            myFilesystemsTreeView = new RadTreeView();
            myFilesystemsTreeView.SelectionChanged += OnFilesystemsTreeViewSelectionChanged;
            myFilesystemsOverlay = new Grid();
            myFilesystemGroupBox = new GroupBox();
            myFilesystemCommonPanel = new StackPanel();
            myFilesystemPrimaryNetworkComboBox = new RadComboBox();
            myFilesystemDnsText = new RadWatermarkTextBox();
            myFilesystemIPPanel = new StackPanel();
            myFilesystemNetworkComboBox = new RadComboBox();
            myFilesystemNetmaskComboBox = new RadComboBox();
            myFilesystemNetmaskComboBox.SelectionChanged += OnFilesystemNetmaskSelectionChanged;
            myAdvancedNetworkCheckbox = new CheckBox();
            // Unlike the other check boxes here, this one gets separate handlers for Checked and
            // Unchecked. Each direction therefore has its own code path, and neither handler needs
            // to read IsChecked.
            myAdvancedNetworkCheckbox.Checked += OnNetworkAdvancedChecked;
            myAdvancedNetworkCheckbox.Unchecked += OnNetworkAdvancedUnchecked;
            myAdvancedNetworkPanel = new StackPanel();
            myFilesystemFsmaskComboBox = new RadComboBox();
            myFilesystemFsmaskComboBox.SelectionChanged += OnFilesystemFsmaskSelectionChanged;
            myFilesystemGatewayText = new RadWatermarkTextBox();
            myFilesystemWarningText = new TextBlock();
            myIpRangeBoundaries = new TextBlock();
            myFilesystemIPGridView = new RadGridView();
            myFilesystemIPGridView.CellValidating += OnIpMappingValidate;
            // This grid gets two handlers: CellValidating runs while a cell edit is being
            // committed, and CellEditEnded runs once editing finishes. The grid thus shares
            // validation with the network grid and adds a follow-up step of its own.
            myFilesystemIPGridView.CellEditEnded += OnPublicIpCellEditEnded;
            // Common file-system settings and the IP mappings have separate apply buttons with
            // separate handlers, so either can be applied without the other.
            myFilesystemCommonApplyButton = new Button();
            myFilesystemCommonApplyButton.Click += OnApplyFilesystemCommon;
            myFilesystemIPApplyButton = new Button();
            myFilesystemIPApplyButton.Click += OnApplyFilesystemIP;
            myNetworkRefreshButton = new Button();
            myNetworkRefreshButton.Click += OnRefreshNetworkConfig;
            myNetworkCancelRefreshButton = new Button();
            myNetworkCancelRefreshButton.Click += OnCancelRefreshNetworkConfig;

            // Gateway configuration: advanced
            myGatewayConfigTab = new RadTabItem();
            myGatewayAdvancedTab = new RadTabItem();
            // Heartbeat and declare-dead intervals are plain text boxes. TextChanged fires on
            // every keystroke and on any Text assignment, so these handlers receive partial or
            // non-numeric text and must cope with it.
            myHeartbeatInt = new TextBox();
            myHeartbeatInt.TextChanged += OnGatewayHeartbeatIntChanged;
            myDeclareDeadInt = new TextBox();
            myDeclareDeadInt.TextChanged += OnGatewayDeclareDeadIntChanged;
            myCacheReplicas = new RadComboBox();
            myCacheReplicas.SelectionChanged += OnCacheReplicasChanged;
            myCacheStackPanel = new StackPanel();
            myCacheDestageIntervalText = new TextBlock();
            // Each cache slider is created right after a TextBlock and has its own ValueChanged
            // handler. That event is raised whenever Value changes, whether the change comes from
            // the user dragging or from code.
            myCacheDestageInterval = new RadSlider();
            myCacheDestageInterval.ValueChanged += OnCacheDestageIntervalChanged;
            myCacheWriteLimitText = new TextBlock();
            myCacheWriteLimitSlider = new RadSlider();
            myCacheWriteLimitSlider.ValueChanged += OnCacheWriteLimitChanged;
            myCacheAgeLimitText = new TextBlock();
            myCacheAgeLimitSlider = new RadSlider();
            myCacheAgeLimitSlider.ValueChanged += OnCacheAgeLimitChanged;
            myVirtualIpEnable = new CheckBox();
            // Besides Checked and Unchecked, this box also handles Click. WPF raises Click for
            // mouse and keyboard activation but not when IsChecked is set from code. A user toggle
            // therefore runs OnVirtualIpEnableChanged first and then OnVirtualIpEnableClick, while
            // a code assignment runs only OnVirtualIpEnableChanged.
            myVirtualIpEnable.Click += OnVirtualIpEnableClick;
            myVirtualIpEnable.Checked += OnVirtualIpEnableChanged;
            myVirtualIpEnable.Unchecked += OnVirtualIpEnableChanged;
            myGarpEnable = new CheckBox();
            myGarpEnable.Checked += OnGarpEnableChanged;
            myGarpEnable.Unchecked += OnGarpEnableChanged;
            myMetroCacheReplicaEnable = new CheckBox();
            myMetroCacheReplicaEnable.Checked += OnMetroCacheReplicaEnableChanged;
            myMetroCacheReplicaEnable.Unchecked += OnMetroCacheReplicaEnableChanged;

            // These reset buttons live only in locals, like removeClustersButton and the two test
            // alarm buttons later on. Other methods cannot reach them through a field; their only
            // wiring is the Click handler set here.
            Button resetClusterPasswordButton = new Button();
            resetClusterPasswordButton.Click += OnResetClusterPassword;
            Button resetRootPasswordButton = new Button();
            resetRootPasswordButton.Click += OnResetRootPassword;

            myGatewayThreadsStackPanel = new StackPanel();
            // Each thread-count spinner has its own ValueChanged handler, one per setting. Values
            // assigned to these spinners after this method runs will call the matching handler.
            myNumQueueDepthPerThreadsUpDown = new RadNumericUpDown();
            myNumQueueDepthPerThreadsUpDown.ValueChanged += OnNumQueueDepthPerThreadUpDownChanged;
            myNumProtocolThreadsUpDown = new RadNumericUpDown();
            myNumProtocolThreadsUpDown.ValueChanged += OnNumProtocolThreadsUpDownChanged;
            myNumWebThreadsUpDown = new RadNumericUpDown();
            myNumWebThreadsUpDown.ValueChanged += OnNumWebThreadsUpDownChanged;
            myNumFileSystemThreadsUpDown = new RadNumericUpDown();
            myNumFileSystemThreadsUpDown.ValueChanged += OnNumFileSystemThreadsUpDownChanged;
            myNumCacheThreadsUpDown = new RadNumericUpDown();
            myNumCacheThreadsUpDown.ValueChanged += OnNumCacheThreadsUpDownChanged;

            // Gateway configuration: antivirus
            myGatewayAntivirusTab = new RadTabItem();
            myGatewayAntivirusEnable = new CheckBox();
            myGatewayAntivirusEnable.Checked += OnGatewayAntivirusEnableChanged;
            myGatewayAntivirusEnable.Unchecked += OnGatewayAntivirusEnableChanged;
            myGatewayAntivirusInlineTimeoutSlider = new RadSlider();
            myGatewayAntivirusInlineTimeoutSlider.ValueChanged += OnGatewayAntivirusTimeoutChanged;
            myGatewayAntivirusBackgroundTimeoutSlider = new RadSlider();
            myGatewayAntivirusBackgroundTimeoutSlider.ValueChanged += OnGatewayAntivirusTimeoutBackgroundScanChanged;
            myGatewayAntivirusSecurityLevelRequireScan = new CheckBox();
            myGatewayAntivirusSecurityLevelRequireScan.Checked += OnGatewayAntivirusSecurityLevelChanged;
            myGatewayAntivirusSecurityLevelRequireScan.Unchecked += OnGatewayAntivirusSecurityLevelChanged;
            myGatewayAntivirusVerifyOverlay = new Grid();
            myGatewayAntivirusServers = new RadListBox();
            myGatewayAntivirusServers.SelectionChanged += OnGatewayAntivirusServerSelectionChanged;
            myGatewayAntivirusServersAdd = new Button();
            myGatewayAntivirusServersAdd.Click += OnGatewayAntivirusServersAddClick;
            myGatewayAntivirusServersRemove = new Button();
            myGatewayAntivirusServersRemove.Click += OnGatewayAntivirusServersRemoveClick;
            myGatewayAntivirusVerifyConfigurationButton = new Button();
            myGatewayAntivirusVerifyConfigurationButton.Click += OnGatewayAntivirusVerifyConfigurationButtonClick;

            // Gateway configuration: storage clusters
            myStorageClusterTab = new RadTabItem();
            myAssignedClustersGridView = new RadGridView();
            myAddClusterButton = new Button();
            myAddClusterButton.Click += OnAddCluster;
            Button removeClustersButton = new Button();
            removeClustersButton.Click += OnRemoveClusters;
            myAvailableClustersGridView = new RadGridView();

            // Gateway configuration: cloud object storage
            myCosTab = new RadTabItem();
            myCosSecure = new CheckBox();
            myCosSecure.Checked += OnCosSecureChanged;
            myCosSecure.Unchecked += OnCosSecureChanged;
            myCosHostName = new TextBox();
            myCosHostName.TextChanged += OnCosHostNameChanged;
            myCosPort = new TextBox();
            myCosPort.TextChanged += OnCosPortChanged;
            myCosBucketName = new TextBox();
            myCosBucketName.TextChanged += OnCosBucketNameChanged;
            myCosAccessKey = new TextBox();
            myCosAccessKey.TextChanged += OnCosAccessKeyChanged;
            myCosSecretKey = new TextBox();
            myCosSecretKey.TextChanged += OnCosSecretKeyChanged;
            myCosBlockSize = new RadComboBox();
            myCosBlockSize.SelectionChanged += OnCosBlockSizeChanged;
            // The four block-size items are added in a fixed order, so myCosBlockSize128 is at
            // index 0, myCosBlockSize256 at 1, myCosBlockSize512 at 2 and myCosBlockSize1024 at 3.
            // Keeping each item in a field lets code compare SelectedItem by reference instead of
            // by index or content.
            myCosBlockSize128 = new RadComboBoxItem();
            myCosBlockSize256 = new RadComboBoxItem();
            myCosBlockSize512 = new RadComboBoxItem();
            myCosBlockSize1024 = new RadComboBoxItem();
            // Items are added after SelectionChanged is attached, so any selection change caused
            // while filling or initialising the list reaches OnCosBlockSizeChanged.
            myCosBlockSize.Items.Add(myCosBlockSize128);
            myCosBlockSize.Items.Add(myCosBlockSize256);
            myCosBlockSize.Items.Add(myCosBlockSize512);
            myCosBlockSize.Items.Add(myCosBlockSize1024);
            // The gateway, storage and alert publish buttons are all wired to OnPublish, so the
            // same publishing code runs whichever of the three is clicked.
            myGatewayPublishButton = new Button();
            myGatewayPublishButton.Click += OnPublish;

            // Storage configuration: general
            myStorageConfigTab = new RadTabItem();
            myStorageGeneralConfigTab = new RadTabItem();
            myServerIPBase = new TextBox();
            myServerIPBase.TextChanged += OnServerIPBaseChanged;
            // The storage heartbeat and declare-dead boxes use OnHeartbeatIntChanged and
            // OnDeclareDeadIntChanged. These are different handlers from those on myHeartbeatInt
            // and myDeclareDeadInt, so the gateway and storage intervals are handled separately.
            myStorageHeartbeatInt = new TextBox();
            myStorageHeartbeatInt.TextChanged += OnHeartbeatIntChanged;
            myStorageDeclareDeadInt = new TextBox();
            myStorageDeclareDeadInt.TextChanged += OnDeclareDeadIntChanged;
            myDelaySelfHealing = new TextBox();
            // myDelaySelfHealing is wired to OnClusterGraceIntChanged. The field name and handler
            // name differ, so search for this handler when tracing the setting.
            myDelaySelfHealing.TextChanged += OnClusterGraceIntChanged;
            myNumReplicationThreadsUpDown = new RadNumericUpDown();
            myNumReplicationThreadsUpDown.ValueChanged += OnNumReplThreadsUpDownChanged;
            myNumDiskThreadsUpDown = new RadNumericUpDown();
            myNumDiskThreadsUpDown.ValueChanged += OnNumDiskThreadsUpDownChanged;
            myGeoLabelStackPanel = new StackPanel();
            // myRackDesignationItem ends up at index 0 and myGeoPosItem at index 1.
            // OnNodePosChanged is attached before the items are added, so it also sees selections
            // made while the list is being initialised.
            myNodePosMethod = new RadComboBox();
            myNodePosMethod.SelectionChanged += OnNodePosChanged;
            myRackDesignationItem = new RadComboBoxItem();
            myGeoPosItem = new RadComboBoxItem();
            myNodePosMethod.Items.Add(myRackDesignationItem);
            myNodePosMethod.Items.Add(myGeoPosItem);
            myRackLabelFormatText = new TextBlock();
            myRackLabelFormat = new RadComboBox();
            myRackLabelFormat.SelectionChanged += OnRackLabelFormatChanged;
            // The rack format list and the row format list below use the same layout: the alpha
            // item at index 0 and the numeric item at index 1. Each has its own handler, so the
            // two formats can differ.
            myRackAlphaItem = new RadComboBoxItem();
            myRackNumericItem = new RadComboBoxItem();
            myRackLabelFormat.Items.Add(myRackAlphaItem);
            myRackLabelFormat.Items.Add(myRackNumericItem);
            myRowLabelFormatText = new TextBlock();
            myRowLabelFormat = new RadComboBox();
            myRowLabelFormat.SelectionChanged += OnRowLabelFormatChanged;
            myRowAlphaItem = new RadComboBoxItem();
            myRowNumericItem = new RadComboBoxItem();
            myRowLabelFormat.Items.Add(myRowAlphaItem);
            myRowLabelFormat.Items.Add(myRowNumericItem);
            myClusterResilienceLimit = new RadComboBox();
            myClusterResilienceLimit.SelectionChanged += OnClusterResilienceLimitChanged;
            // myClusterResilienceLimit1 sits at index 0 and myClusterResilienceLimit2 at index 1.
            // SelectedIndex is therefore one less than the numeric suffix of the selected item's
            // field name, for example index 1 for myClusterResilienceLimit2.
            myClusterResilienceLimit1 = new RadComboBoxItem();
            myClusterResilienceLimit2 = new RadComboBoxItem();
            myClusterResilienceLimit.Items.Add(myClusterResilienceLimit1);
            myClusterResilienceLimit.Items.Add(myClusterResilienceLimit2);
            myDiskTimeoutLimit = new TextBox();
            myDiskTimeoutLimit.TextChanged += OnDiskTimeoutLimitChanged;
            myDiskTimeoutAlertLimit = new TextBox();
            myDiskTimeoutAlertLimit.TextChanged += OnDiskTimeoutAlertLimitChanged;
            myAllowAutoBalance = new CheckBox();
            myAllowAutoBalance.Checked += OnAllowAutoBalanceChanged;
            myAllowAutoBalance.Unchecked += OnAllowAutoBalanceChanged;

            // Storage configuration: metro
            myMetroConfigTab = new RadTabItem();
            // No handlers are attached to the two metro node lists or the promote check box below.
            // Selecting or toggling them runs nothing wired by this method.
            myPrimaryNodes = new RadListBox();
            mySecondaryNodes = new RadListBox();
            myPromoteSecondaryMetroSiteToPrimary = new CheckBox();
            myStoragePublishButton = new Button();
            myStoragePublishButton.Click += OnPublish;

            // Alerts
            myAlarmTab = new RadTabItem();
            mySmtpServer = new TextBox();
            mySmtpServer.TextChanged += OnSmtpServerChanged;
            mySmtpPort = new TextBox();
            mySmtpPort.TextChanged += OnSmtpPortChanged;
            mySmtpUsername = new TextBox();
            mySmtpUsername.TextChanged += OnSmtpUsernameChanged;
            // PasswordBox has no TextChanged event, so PasswordChanged is the event that reports
            // edits to the SMTP password here.
            mySmtpPassword = new PasswordBox();
            mySmtpPassword.PasswordChanged += OnSmtpPasswordChanged;
            myEmailAddress = new TextBox();
            myEmailAddress.TextChanged += OnEmailAddressChanged;
            myFromEmailAddress = new TextBox();
            myFromEmailAddress.TextChanged += OnFromEmailAddressChanged;
            mySnmpServer = new TextBox();
            mySnmpServer.TextChanged += OnSnmpServerChanged;
            mySnmpPort = new TextBox();
            mySnmpPort.TextChanged += OnSnmpPortChanged;
            mySnmpCommunity = new TextBox();
            mySnmpCommunity.TextChanged += OnSnmpCommunityChanged;
            mySyslogMode = new RadComboBox();
            mySyslogMode.SelectionChanged += OnSyslogModeChanged;
            // The syslog items are added as none, TCP, then UDP, giving indices 0, 1 and 2. Each
            // item is also kept in a field, so a selection can be matched by reference.
            mySyslogModeNone = new RadComboBoxItem();
            mySyslogModeTcp = new RadComboBoxItem();
            mySyslogModeUdp = new RadComboBoxItem();
            mySyslogMode.Items.Add(mySyslogModeNone);
            mySyslogMode.Items.Add(mySyslogModeTcp);
            mySyslogMode.Items.Add(mySyslogModeUdp);
            mySyslogServer = new TextBox();
            mySyslogServer.TextChanged += OnSyslogServerChanged;
            mySyslogPort = new TextBox();
            mySyslogPort.TextChanged += OnSyslogPortChanged;
            mySyslogFacility = new TextBox();
            mySyslogFacility.TextChanged += OnSyslogFacilityChanged;

            // All seven logging check boxes share OnLogLevelChanged for both toggle directions.
            // The event alone does not say which category changed; the handler must use the sender
            // or read the boxes.
            myLogSmbCmd = new CheckBox();
            myLogSmbCmd.Checked += OnLogLevelChanged;
            myLogSmbCmd.Unchecked += OnLogLevelChanged;
            myLogSmbStorage = new CheckBox();
            myLogSmbStorage.Checked += OnLogLevelChanged;
            myLogSmbStorage.Unchecked += OnLogLevelChanged;
            myLogSmbOthers = new CheckBox();
            myLogSmbOthers.Checked += OnLogLevelChanged;
            myLogSmbOthers.Unchecked += OnLogLevelChanged;
            myLogCacheOperation = new CheckBox();
            myLogCacheOperation.Checked += OnLogLevelChanged;
            myLogCacheOperation.Unchecked += OnLogLevelChanged;
            myLogCacheRedirect = new CheckBox();
            myLogCacheRedirect.Checked += OnLogLevelChanged;
            myLogCacheRedirect.Unchecked += OnLogLevelChanged;
            myLogCacheBlock = new CheckBox();
            myLogCacheBlock.Checked += OnLogLevelChanged;
            myLogCacheBlock.Unchecked += OnLogLevelChanged;
            myLogCacheDisk = new CheckBox();
            myLogCacheDisk.Checked += OnLogLevelChanged;
            myLogCacheDisk.Unchecked += OnLogLevelChanged;

            // Both alert filter boxes share OnFliterAlertsChanged for both toggle directions, so
            // toggling either one runs the same handler.
            myFilterIgmpQuerier = new CheckBox();
            myFilterIgmpQuerier.Checked += OnFliterAlertsChanged;
            myFilterIgmpQuerier.Unchecked += OnFliterAlertsChanged;
            myFilterSshAccess = new CheckBox();
            myFilterSshAccess.Checked += OnFliterAlertsChanged;
            myFilterSshAccess.Unchecked += OnFliterAlertsChanged;

            // The single and all-servers test alarm buttons use separate handlers, so each kind of
            // test is sent independently.
            Button sendTestAlarmButton = new Button();
            sendTestAlarmButton.Click += OnSendTestAlarm;
            Button sendTestAlarmAllButton = new Button();
            sendTestAlarmAllButton.Click += OnSendTestAlarmAll;

            // This is the third button wired to OnPublish, after myGatewayPublishButton and
            // myStoragePublishButton, so changes to that handler affect all three tabs.
            myAlertPublishButton = new Button();
            myAlertPublishButton.Click += OnPublish;
        }
    }
}
