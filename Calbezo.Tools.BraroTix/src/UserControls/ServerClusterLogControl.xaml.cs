/*
 * Lets the user search, view and export log rows for a cluster, read either live from each
 * responding server node through the bootstrap management calls or from a password-protected
 * support zip loaded earlier. OnFind checks the combo selection and date range, locks the controls
 * that change the grid, clears both item lists and hands off to ReadSupportLogs or
 * ReadLogsFromServers depending on myIsSupportLog, which OnLoadLogs sets and OnClearLogs clears.
 * Both readers pass each text row to AddLogItem, which parses it into a traffic or boot item,
 * applies the level filters and appends it to the list bound to the grid. All reading runs inside
 * the Find click, and Common.DoEvents calls are where a Cancel click can set the shared volatile
 * myCancel flag that every read loop polls. InvokeUpdate supplies the cluster node that the server
 * reads, the dialogs and the column rules depend on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Zip;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerClusterLogControl : UserControl
    {
        #region Constructor and variables
        /// <summary>
        /// Byte size of each log packet requested from a server, 131072 (128 KiB); it sizes the
        /// LogData buffer, and a read that fills it exactly is treated as possibly ending mid-row.
        /// </summary>
        const UInt32 MaxLogPacketSize = 131072;

        /// <summary>
        /// Cluster set by InvokeUpdate; the server read path, the dialogs and the column rules
        /// dereference it without a null check.
        /// </summary>
        ClusterNode myClusterNode;
        /// <summary>
        /// True after a support zip is loaded; makes Find read mySupportFile instead of the servers
        /// until OnClearLogs resets it.
        /// </summary>
        bool myIsSupportLog;
        /// <summary>
        /// Set by OnCancel, or after repeated server errors, and polled by every read loop;
        /// volatile so each check reads the current value.
        /// </summary>
        volatile bool myCancel;
        /// <summary>
        /// Both lists live as long as the control and are bound directly as the grid's ItemsSource,
        /// so they are cleared in place and the grid is refreshed with Rebind.
        /// </summary>
        List<TrafficLogItem> myTrafficLogItemList;
        List<BootLogItem> myBootLogItemList;
        /// <summary>
        /// Parsed support zip from OnLoadLogs; null until then, and ReadSupportLogs reads it with
        /// no check, so only the myIsSupportLog path reaches it.
        /// </summary>
        SupportFile mySupportFile;

        public ServerClusterLogControl()                                                                           
        {
            this.InitializeComponent();

            myTrafficLogItemList = new List<TrafficLogItem>();
            myBootLogItemList = new List<BootLogItem>();

            // Default range is today only; OnFind widens the To date to the end of that day.
            myFromDate.SelectedDate = DateTime.Now.Date;
            myToDate.SelectedDate = DateTime.Now.Date;
            myFindProgress.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Invoke update
        /// <summary>
        /// Called with the cluster to show. Export stays disabled while a search runs (Find icon
        /// hidden) or while the grid is empty; exceptions are only traced.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode)
        {
            try
            {
                myClusterNode = theClusterNode;
                myLogHeader.Text = theClusterNode.Name;
                myExportButton.IsEnabled = myFindImage.IsVisible && myLogGridView.Items.Count > 0;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[ServerClusterLicenseControl::InvokeUpdate] " + ex);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// The file id box is enabled once a log kind is chosen; OnFind passes its text on as the
        /// row filter.
        /// </summary>
        void OnSelectedLog(object theSender, SelectionChangedEventArgs theE)
        {
            myFileId.IsEnabled = true;
        }

        /// <summary>
        /// Runs the whole search synchronously inside the click. The button's handler is swapped to
        /// OnCancel for the duration, so a click during pumped UI work cancels instead of starting
        /// a nested search. Validation errors and reader exceptions land in the catch and are shown
        /// as a warning; the finally restores the button and controls in every case.
        /// </summary>
        void OnFind(object theSender, RoutedEventArgs theE)
        {
            myCancel = false;
            // Null text becomes empty; an empty or whitespace filter keeps every row in
            // AddLogItem.
            string FileId = myFileId.Text ?? string.Empty;

            var LogTypeToGetAndLogTarget = GetLogType();
            LogType LogTypeToGet         = LogTypeToGetAndLogTarget.Item1;
            LogTarget LogTarget          = LogTypeToGetAndLogTarget.Item2;

            try
            {
                // Check log target
                if (LogTarget == LogTarget.None)
                { throw new Exception("Please select a log target."); }

                // Check date
                if (myFromDate.SelectedDate == null || myToDate.SelectedDate == null)
                { throw new Exception("Please select a date range."); }

                DateTime FromDate = myFromDate.SelectedDate ?? DateTime.MinValue;
                DateTime ToDate = myToDate.SelectedDate ?? DateTime.MaxValue;

                // A reversed range is swapped rather than rejected.
                if (ToDate < FromDate)
                {
                    DateTime DateHolder = ToDate;
                    ToDate = FromDate;
                    FromDate = DateHolder;
                }

                // Makes the To bound inclusive: a To date at midnight becomes 23:59:59.999 of that
                // same day, so log dates anywhere on it pass the readers' range checks.
                ToDate = ToDate.AddDays(1);
                ToDate = ToDate.AddMilliseconds(-1);

                myFindProgress.Value = 0;
                myFindProgressText.Text = "";
                myFindProgress.Visibility = Visibility.Visible;
                myFindProgress.IsIndeterminate = true;
                myFindImage.Visibility = Visibility.Hidden;
                myCancelImage.Visibility = Visibility.Visible;
                myFindText.Text = "Cancel";
                // While reading, the same button raises OnCancel; the finally swaps the handler
                // back.
                myFindButton.Click -= OnFind;
                myFindButton.Click += OnCancel;

                // Must disable all controls that make changes to the grid
                myFileId.IsEnabled = false;
                myOnlyWarnings.IsEnabled = false;
                myOnlyErrors.IsEnabled = false;
                mySelectedLog.IsEnabled = false;
                myLoadSupportLogsButton.IsEnabled = false;
                myDeleteLogsButton.IsEnabled = false;
                myExportButton.IsEnabled = false;
                myClearLogsButton.IsEnabled = false;
                mySupportButton.IsEnabled = false;
                myFromDate.IsEnabled = false;
                myToDate.IsEnabled = false;

                // Emptying the lists and unbinding the grid lets the reader bind the list that
                // fits the selection after its first file.
                myTrafficLogItemList.Clear();
                myBootLogItemList.Clear();

                myLogGridView.ItemsSource = null;
                bool OnlyWarnings = myOnlyWarnings.IsChecked == true ? true : false;
                bool OnlyErrors = myOnlyErrors.IsChecked == true ? true : false;

                // The support zip path filters rows locally, while the server path passes the
                // filter to the server.
                if (myIsSupportLog)
                {
                    ReadSupportLogs(LogTypeToGet, LogTarget, FromDate, ToDate, FileId, OnlyWarnings, OnlyErrors);
                }
                else
                {
                    ReadLogsFromServers(LogTypeToGet, LogTarget, FromDate, ToDate, FileId, OnlyWarnings, OnlyErrors);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[ServerClusterLogControl::OnFind] " + ex);
                new WarningWindow("Read logs", "Read logs", ex.Message)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
            finally
            {
                // Runs after success, cancel or error alike. Export is re-enabled here whatever
                // the row count.
                theE.Handled = true;
                myFindProgress.Visibility = Visibility.Hidden;
                myFindImage.Visibility = Visibility.Visible;
                myCancelImage.Visibility = Visibility.Hidden;
                myFindText.Text = "  Find  ";
                myFindButton.Click -= OnCancel;
                myFindButton.Click += OnFind;

                // Must enable all controls that make changes to the grid
                myFileId.IsEnabled = true;
                myOnlyWarnings.IsEnabled = true;
                myOnlyErrors.IsEnabled = true;
                mySelectedLog.IsEnabled = true;
                myLoadSupportLogsButton.IsEnabled = true;
                myDeleteLogsButton.IsEnabled = true;
                myExportButton.IsEnabled = true;
                myClearLogsButton.IsEnabled = true;
                mySupportButton.IsEnabled = true;
                myFromDate.IsEnabled = true;
                myToDate.IsEnabled = true;

                // This replaces any status text the reader set on cancel, such as "Reading logs
                // canceled.".
                if (myCancel)
                {
                    myFindProgressText.Text = "Operation canceled";
                }
            }
        }

        /// <summary>
        /// Reads rows from the loaded support zip for the selected target, one archived file per
        /// progress step. Only bootstrap files and storage or gateway traffic files are read; a
        /// statistics selection finds no list and returns with an empty grid. Debug rows are kept
        /// here because theIsDebug is passed true, and theFilter is checked per row in AddLogItem.
        /// </summary>
        void ReadSupportLogs(LogType theLogTypeToGet, 
            LogTarget theLogTarget, 
            DateTime theFromDate, 
            DateTime theToDate, 
            string theFilter, 
            bool theOnlyWarnings, 
            bool theOnlyErrors)
        {

            List<SupportLogInfo> SupportLogFiles = null;
            // Bootstrap takes the bootstrap files whatever the log type.
            if (theLogTarget == LogTarget.Bootstrap)
            {
                SupportLogFiles = mySupportFile.BootstrapLogFiles;
            }
            else if (theLogTarget == LogTarget.ObjectStore && theLogTypeToGet == LogType.Traffic)
            {
                SupportLogFiles = mySupportFile.StorageTrafficLogFiles;
            }
            else if (theLogTarget == LogTarget.Gateway && theLogTypeToGet == LogType.Traffic)
            {
                SupportLogFiles = mySupportFile.GatewayTrafficLogFiles;
            }

            if (SupportLogFiles == null)
            { return; }

            // The progress maximum counts every file in the list, including those later skipped by
            // date.
            myFindProgress.Maximum = SupportLogFiles.Count;
            myFindProgress.Value = 0;
            myFindProgress.IsIndeterminate = false;

            // The zip is opened for reading with Common.SupportFilePassword as the password for
            // its encrypted entries.
            using (FileStream Fs = File.OpenRead(mySupportFile.SupportFileName))
            {
                DefaultEncryptionSettings DefaultEncryptionSettings = new DefaultEncryptionSettings();
                DefaultEncryptionSettings.Password = Common.SupportFilePassword;

                using (ZipArchive Archive = new ZipArchive(Fs, ZipArchiveMode.Read, false, null, null, DefaultEncryptionSettings))
                {
                    foreach (SupportLogInfo Info in SupportLogFiles)
                    {
                        // Progress advances before the date check, so skipped files still move the
                        // bar.
                        myFindProgress.Value++;

                        // Skip if date does not match
                        if (Info.LogDate > theToDate || Info.LogDate < theFromDate)
                        { continue; }

                        myFindProgressText.Text = "Reading logs for: " + Info.IpAddress + " : " + Info.LogDate.Date.ToString("yyyy-MM-dd");
                        // Entries are looked up by stored file name; each entry stream and reader
                        // is closed before the next file.
                        using (Stream Entry = Archive.GetEntry(Info.FileName).Open())
                        {
                            using (StreamReader Sr = new StreamReader(Entry))
                            {
                                // The loop yields to the UI about every 150 rows, keeping the
                                // window responsive and letting Cancel be clicked.
                                int LoopCounter = 0;

                                while (!Sr.EndOfStream)
                                {
                                    string LogRow = Sr.ReadLine();
                                    AddLogItem(theLogTarget, theOnlyWarnings, theOnlyErrors, Info.LogDate, Info.IpAddress.Address, LogRow, true, theFilter);

                                    if (LoopCounter > 150)
                                    {
                                        LoopCounter = 0;
                                        Common.DoEvents();
                                    }

                                    // Check if operation cancelled
                                    if (myCancel) { break; }
                                    LoopCounter++;
                                }
                            }
                        }

                        // The grid is bound on the first file only, to the list matching the
                        // combo; later files just Rebind, so new rows appear file by file.
                        if (myLogGridView.ItemsSource == null)
                        {
                            if(myStorageItem.IsSelected || myGatewayItem.IsSelected)
                            {
                                myLogGridView.ItemsSource = myTrafficLogItemList;
                            }
                            else if (myBootItem.IsSelected)
                            {
                                myLogGridView.ItemsSource = myBootLogItemList;
                            }
                        }
                        myLogGridView.Rebind();
                        // On cancel the rows read so far stay shown, and the method returns before
                        // clearing the status text.
                        if (myCancel)
                        {
                            myFindProgressText.Text = "Reading logs canceled.";
                            return;
                        }
                    }
                }
            }
            myFindProgressText.Text = string.Empty;
        }

        /// <summary>
        /// Fetches matching log files from each responding server node in turn. A first pass asks
        /// every responding node for its log list to size the progress bar; the main loop then
        /// visits each responding node once, reads each in-range file in packets through
        /// ReadLogBegin and ReadLogEnd, splits the text into rows and passes them to AddLogItem.
        /// Failed list requests skip the node until the fifth, which sets myCancel and throws to
        /// OnFind.
        /// </summary>
        void ReadLogsFromServers(LogType theLogTypeToGet, 
            LogTarget theLogTarget, 
            DateTime theFromDate,
            DateTime theToDate, 
            string theFilter, 
            bool theOnlyWarnings, 
            bool theOnlyErrors)
        {
            // Get number of logs for all chunks (= progress value)
            int NumberOfLogs = 0;
            List<LogFile> LogFileList = new List<LogFile>();
            foreach (ServerNode SN in myClusterNode.ServerNodeList.Values)
            {
                if (SN.IsResponding)
                {
                    if (myCancel) { return; }

                    if(Calbezo.Tools.BraroTix.Classes.StatusMonitor.BootstrapManagement.GetLogInfo(SN.ServerName, theLogTarget, theLogTypeToGet, LogFileList) == ManagementErrorCode.None)
                    {
                        NumberOfLogs += LogFileList.Count;
                    }
                }
            }
            
            myFindProgress.Maximum = NumberOfLogs;
            myFindProgress.IsIndeterminate = false;

            // Nodes already attempted; each node gets one attempt, so the while loop ends once
            // every responding node is in this list.
            List<ServerNode> PopupList = new List<ServerNode>();
            // Counts failed list requests over the whole cluster, not per node.
            int ErrorCount = 0;
            while(true)
            {
                // Find a node that we have not tried from before
                ServerNode CurrentServer = null;
                foreach (ServerNode SN in myClusterNode.ServerNodeList.Values)
                {
                    if (SN.IsResponding && !PopupList.Contains(SN))
                    {
                        CurrentServer = SN;
                        break;
                    }
                }

                if (myCancel) { return; }
                if (CurrentServer == null) { break; }
                PopupList.Add(CurrentServer);

                myFindProgressText.Text = ("Reading logs from " + CurrentServer.Name);

                {
                    // Get logs from server
                    ManagementErrorCode MEC = Calbezo.Tools.BraroTix.Classes.StatusMonitor.BootstrapManagement.GetLogInfo(CurrentServer.ServerName, theLogTarget, theLogTypeToGet, LogFileList);
                    // A failing node is already in PopupList, so continue moves on to the next
                    // node; the fifth failure cancels the search and throws, and OnFind shows the
                    // message.
                    if (MEC != ManagementErrorCode.None)
                    {
                        ErrorCount++;
                        if (ErrorCount < 5)
                        { continue; }

                        myCancel = true;
                        Trace.WriteLine(String.Format("Attempt to read logs failed. error: {0} retires: {1} node: {2}", MEC, ErrorCount, CurrentServer.Name));
                        throw new Exception(String.Format("Attempt to read logs failed. node: {1} error: {0}", MEC, CurrentServer.Name));
                    }
                    
                    // NumberOfLogs is reused as this node's file count; progress advances once per
                    // listed file, in range or not.
                    NumberOfLogs = LogFileList.Count;
                    for (int i = 0; i < NumberOfLogs; i++)
                    {
                        myFindProgress.Value++;

                        DateTime LogDate = LogFileList[i].Date;
                        if (LogDate < theFromDate || LogDate > theToDate)
                        { continue; }

                        // Per-file read state: FileOffset is where the next request starts, and
                        // LastRow carries text not yet emitted as a row.
                        UInt64 FileOffset = 0;
                        UInt64 NextFileOffset = 0;
                        string LastRow = String.Empty;
                        byte[] LogData = new byte[MaxLogPacketSize];
                        UInt32 BytesRead = 0;
                        bool IsEndOfLog = false;

                        // Process logs from oldest to newest
                        do
                        {
                            UInt64 FutureHandle = 0;
                            // Starts a read of up to MaxLogPacketSize bytes at FileOffset with the
                            // filter sent to the server; FutureHandle identifies it for
                            // ReadLogEnd.
                            MEC = Calbezo.Tools.BraroTix.Classes.StatusMonitor.BootstrapManagement.ReadLogBegin(CurrentServer.ServerName, theLogTarget, theLogTypeToGet, LogDate, FileOffset, theFilter, MaxLogPacketSize, out FutureHandle);

                            // Polls while Pending; each poll passes DiskTimeoutTime to ReadLogEnd
                            // and adds it to the counter, so with LogTimeout 30000 and
                            // DiskTimeoutTime 1000 there are at most 30 polls. A read still
                            // pending afterwards falls into the error branch below.
                            for (UInt32 TimeoutCounter = 0; MEC == ManagementErrorCode.Pending && TimeoutCounter < Settings.Default.LogTimeout; TimeoutCounter += Settings.Default.DiskTimeoutTime)
                            {
                                Common.DoEvents();
                                MEC = Calbezo.Tools.BraroTix.Classes.StatusMonitor.BootstrapManagement.ReadLogEnd(FutureHandle, Settings.Default.DiskTimeoutTime, LogData, MaxLogPacketSize, out BytesRead, out NextFileOffset);
                                if (myCancel) { return; }
                            }

                            // An error or timeout shows a warning and ends this file only; the
                            // remaining files and nodes are still read.
                            if (MEC != ManagementErrorCode.None)
                            {
                                new WarningWindow(CurrentServer.Name, "Get logs", String.Format("Error getting logs for node {0} error: {1}", CurrentServer.Name, MEC))
                                {
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Owner = Application.Current.MainWindow
                                }.ShowDialog();
                                IsEndOfLog = true;
                                break;
                            }
                            else
                            {
                                // Zero bytes marks the end of the file, once a carried row is
                                // parsed. IsEndOfLog lets the code after the loop tell this apart
                                // from a cancel.
                                if (BytesRead == 0 && LastRow.Length == 0)
                                {
                                    IsEndOfLog = true;
                                    break;
                                }

                                // Appended to any carried piece so a row split across packets is
                                // rebuilt before splitting.
                                LastRow += Encoding.UTF8.GetString(LogData, 0, (int)BytesRead);

                                // The next request starts where the server reports this one ended.
                                FileOffset = NextFileOffset;

                                // Both CR and LF split and empty entries are dropped, so CRLF line
                                // ends give no blank rows.
                                string[] RowSplit = LastRow.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                                for (int j = 0; j < RowSplit.Length; j++)
                                {
                                    // After a full packet the last piece may be cut mid-row, so it
                                    // is held back and joined to the next packet. "row B par" plus
                                    // "tial\n" becomes "row B partial". A packet that ends on a line
                                    // break, or a shorter one, is processed and LastRow is reset.
                                    if (j == RowSplit.Length - 1)
                                    {
                                        if (BytesRead == MaxLogPacketSize && !LastRow.EndsWith("\n", StringComparison.Ordinal) && !LastRow.EndsWith("\r", StringComparison.Ordinal))
                                        {
                                            LastRow = RowSplit[j];
                                            break;
                                        }
                                        LastRow = string.Empty;
                                    }

                                    string LogRow = RowSplit[j];
                                    // Rows are tagged with the node's IPv4 address as stored on
                                    // the server node.
                                    long CalbezoIpv4 = CurrentServer.IPAddress;
                                    // Debug rows are kept only with a debug license or level 2
                                    // support mode; the filter is passed empty because the server
                                    // already applied it.
                                    AddLogItem(theLogTarget, theOnlyWarnings, theOnlyErrors, LogDate, CalbezoIpv4, LogRow, (myClusterNode.License.IsDebug || myClusterNode.IsLevel2SupportModeEnable), "");
                                    if (myCancel) { return; }

                                    // Yields after every row so Cancel and repaints stay live
                                    // during large files.
                                    Common.DoEvents();
                                }
                            }

                            Common.DoEvents();
                        }
                        while(!myCancel);

                        // The do-while ends by break at end of file or read error, or by cancel.
                        // Without either break the read was cancelled.
                        if (!IsEndOfLog)
                        { return; }

                        // Binds on the first completed file as in ReadSupportLogs, but here
                        // statistics selections also use the traffic list.
                        if (myLogGridView.ItemsSource == null)
                        {
                            if (myStorageItem.IsSelected || myGatewayItem.IsSelected || myGatewayStatItem.IsSelected || myStorageStatItem.IsSelected)
                            {
                                myLogGridView.ItemsSource = myTrafficLogItemList;
                            }
                            else if (myBootItem.IsSelected)
                            {
                                myLogGridView.ItemsSource = myBootLogItemList;
                            }
                        }

                        Common.DoEvents();
                        if (myCancel) { return; }
                    }

                    // The grid is refreshed once per node, after all its files.
                    myLogGridView.Rebind();
                }
            }

            // Nodes that were not responding never enter PopupList and are reported as skipped;
            // nodes whose list request failed were attempted and are not counted. A cancel returns
            // earlier and skips this message.
            if (theLogTarget == LogTarget.ObjectStore)
            {
                if (myClusterNode.ServerNodeList.Count > PopupList.Count)
                {
                    myFindProgressText.Text = "Logs from " + (myClusterNode.ServerNodeList.Count - PopupList.Count) + " nodes skipped";
                }
                else
                {
                    myFindProgressText.Text = "Logs from all nodes read";
                }
            }
            else
            {
                if (myClusterNode.ServerNodeList.Count > PopupList.Count)
                {
                    myFindProgressText.Text = "Logs from " + (myClusterNode.ServerNodeList.Count - PopupList.Count) + " nodes skipped";
                }
                else
                {
                    myFindProgressText.Text = "Logs from all nodes read";
                }
            }

        }

        /// <summary>
        /// Parses one text row into a grid item for the current combo selection and appends it if
        /// it passes the filters; the selection is read at call time, not from theLogTarget. For
        /// traffic and boot rows, debug rows are dropped unless theIsDebug; with OnlyWarnings only
        /// Warn rows pass, with OnlyErrors only Error rows, with both Warn or Error, and with
        /// neither every remaining row.
        /// </summary>
        void AddLogItem(LogTarget theLogTarget, 
            bool theOnlyWarnings, 
            bool theOnlyErrors, 
            DateTime theLogDate,
            long theIpAddress,
            string theLogRow, 
            bool theIsDebug, 
            string theFilter="")
        {           
            // Plain case-sensitive substring match; a blank filter keeps every row.
            if (!String.IsNullOrWhiteSpace(theFilter) && !theLogRow.Contains(theFilter)) { return; }

            if (myStorageItem.IsSelected || myGatewayItem.IsSelected)
            {
                TrafficLogItem Tli = new TrafficLogItem(theLogTarget, theLogDate, new IPAddress(theIpAddress), theLogRow);
                // The empty branch drops the row: a Debug row with theIsDebug false goes to no
                // list even when no level box is checked.
                if(Tli.Level == LogLevel.Debug && !theIsDebug)
                { }
                else if (theOnlyWarnings && Tli.Level == LogLevel.Warn)
                {
                    myTrafficLogItemList.Add(Tli);
                }
                else if (theOnlyErrors && Tli.Level == LogLevel.Error)
                {
                    myTrafficLogItemList.Add(Tli);
                }
                else if (!theOnlyWarnings && !theOnlyErrors)
                {
                    myTrafficLogItemList.Add(Tli);
                }
            }
            else if (myBootItem.IsSelected)
            {
                BootLogItem Bli = new BootLogItem(theLogDate, new IPAddress(theIpAddress), theLogRow);
                if (Bli.Level == LogLevel.Debug && !theIsDebug)
                { }
                else if (theOnlyWarnings && Bli.Level == LogLevel.Warn)
                {
                    myBootLogItemList.Add(Bli);
                }
                else if (theOnlyErrors && Bli.Level == LogLevel.Error)
                {
                    myBootLogItemList.Add(Bli);
                }
                else if (!theOnlyWarnings && !theOnlyErrors)
                {
                    myBootLogItemList.Add(Bli);
                }
            }
            else if (myGatewayStatItem.IsSelected || myStorageStatItem.IsSelected)
            {
                // Statistics rows are kept whatever their level.
                TrafficLogItem Tli = new TrafficLogItem(theLogTarget, theLogDate, new IPAddress(theIpAddress), theLogRow);
                myTrafficLogItemList.Add(Tli);
            }
        }

        /// <summary>
        /// Maps the combo selection to what the server expects. With nothing selected it returns
        /// None, which OnFind rejects.
        /// </summary>
        Tuple<LogType, LogTarget> GetLogType()
        {
            // Mapping
            if (myStorageItem.IsSelected)
            { return new Tuple<LogType, LogTarget>(LogType.Traffic, LogTarget.ObjectStore); }
            else if (myGatewayItem.IsSelected)
            { return new Tuple<LogType, LogTarget>(LogType.Traffic, LogTarget.Gateway); }
            else if (myBootItem.IsSelected)
            { return new Tuple<LogType, LogTarget>(LogType.System, LogTarget.Bootstrap); }
            else if (myGatewayStatItem.IsSelected)
            { return new Tuple<LogType, LogTarget>(LogType.Statistics, LogTarget.Gateway); }
            else if (myStorageStatItem.IsSelected)
            { return new Tuple<LogType, LogTarget>(LogType.Statistics, LogTarget.ObjectStore); }

            return new Tuple<LogType, LogTarget>(LogType.None, LogTarget.None);
        }

        /// <summary>
        /// Writes each row in the grid's Items, one ToString line per item, to a file the user
        /// picks. A file that cannot be created gives a warning; a write failure is only traced and
        /// the writer is still closed, keeping whatever was written.
        /// </summary>
        void OnExportClick(object theSender, RoutedEventArgs theE)
        {
            SaveFileDialog Dlg = new SaveFileDialog();
            Dlg.DefaultExt = ".log"; // Default file extension
            Dlg.Filter = Common.ProductName + " log file (.log)|*.log"; // Filter files by extension
            if (Dlg.ShowDialog() == true)
            {
                StreamWriter Writer = null;

                try
                {
                    Writer = new StreamWriter(Dlg.FileName);
                }
                catch (Exception)
                {
                    new WarningWindow(myClusterNode.Name, "Saving file", "Failed to create file: " + Dlg.FileName)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();
                    return;
                }
                try
                {
                    foreach (object item in myLogGridView.Items)
                    {
                        string LogLine = ((LogItem)item).ToString();
                        Writer.WriteLine(LogLine);
                    }
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Trace.WriteLine("[ServerClusterLogControl::OnExportClick] " + exc);
                }
                finally
                {
                    if (Writer != null)
                    { Writer.Close(); }
                }
            }
        }

        /// <summary>
        /// Loads a support zip and switches Find to it: the date range is set to the span the file
        /// covers, and myIsSupportLog stays true until OnClearLogs. Nothing is read until Find is
        /// clicked.
        /// </summary>
        void OnLoadLogs(object theSender, RoutedEventArgs theE)
        {
            // Open Dlg
            OpenFileDialog Dlg = new OpenFileDialog();
            Dlg.DefaultExt = ".zip"; // Default file extension
            Dlg.Filter = Common.ProductName + " support file (.zip)|*.zip"; // Filter files by extension
            if (Dlg.ShowDialog() == true)
            {
                SupportFile Supportfile = new SupportFile(Dlg.FileName);

                // Get time duration
                myFromDate.SelectedValue = Supportfile.BeginDate;
                myToDate.SelectedValue = Supportfile.EndDate;

                // Save filename
                mySupportFile = Supportfile;
                myIsSupportLog = true;
                myFindProgressText.Text = "Logs loaded";
            }
        }

        /// <summary>
        /// Modal delete dialog for the current cluster; the grid is not refreshed afterwards.
        /// </summary>
        void OnDeleteLogs(object theSender, RoutedEventArgs theE)
        {
            DeleteLogsWindow DeleteLogsWindow = new DeleteLogsWindow(myClusterNode);
            DeleteLogsWindow.Tag = myClusterNode;
            DeleteLogsWindow.Header = myClusterNode.Name;
            DeleteLogsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DeleteLogsWindow.Owner = Application.Current.MainWindow;
            DeleteLogsWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the support dialog for the current cluster; failures are only traced.
        /// </summary>
        void OnSupport(object theSender, RoutedEventArgs theE)
        {
            try
            {
                SupportWindow SW = new SupportWindow(myClusterNode);
                SW.Header = myClusterNode.Name;
                SW.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                SW.Owner = Application.Current.MainWindow;
                SW.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[ServerClusterLogControl::OnSupport] " + ex);
            }
        }

        /// <summary>
        /// Hides columns by header text as the grid generates them: Caller and Method unless a
        /// debug license or level 2 support mode is active, and Caller, ID and Level for statistics
        /// selections.
        /// </summary>
        void OnAutoGeneratingColumn(object theSender, GridViewAutoGeneratingColumnEventArgs theE)
        {
            bool IsDebug = myClusterNode.License.IsDebug || myClusterNode.IsLevel2SupportModeEnable;
            if (!IsDebug && (string)theE.Column.Header == "Caller")
            {
                theE.Column.IsVisible = false;
            }
            else if ((myGatewayStatItem.IsSelected || myStorageStatItem.IsSelected) && 
                ((string)theE.Column.Header == "Caller"
                || (string)theE.Column.Header == "ID"
                || (string)theE.Column.Header == "Level"))
            {
                theE.Column.IsVisible = false;
            }
            else if (!IsDebug && (string)theE.Column.Header == "Method")
            {
                theE.Column.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the selected row in a LogViewer; any exception from creating or showing it is
        /// ignored.
        /// </summary>
        void OnLogDoubleClick(object theSender, MouseButtonEventArgs theE)
        {
            try
            {
                new LogViewer(myLogGridView.SelectedItem as LogItem)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow
                }.ShowDialog();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only raises the flag; the running reader stops at its next check and OnFind's finally
        /// restores the UI.
        /// </summary>
        void OnCancel(object theSender, RoutedEventArgs theE)
        {
            myCancel = true;
        }

        /// <summary>
        /// Returns to live server mode, empties both bound lists in place and refreshes the grid;
        /// the range resets to start today and end now.
        /// </summary>
        void OnClearLogs(object theSender, RoutedEventArgs theE)
        {
            myIsSupportLog = false;

            myTrafficLogItemList.Clear();
            myBootLogItemList.Clear();

            myLogGridView.Rebind();

            myFromDate.SelectedValue = DateTime.Today;
            myToDate.SelectedValue = DateTime.Now;
            // Forces a collection so the cleared log items are reclaimed right away.
            GC.Collect();
        }
        #endregion
    }
}
