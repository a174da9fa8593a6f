/*
 * Implements the log and disk tabs of the server control for the ServerNode held in Tag. Log files
 * are listed in myLogInfoGridView, and OnLogInfoSelection reads one file in 128 KiB chunks through
 * BootstrapManagement's ReadLogBegin/ReadLogEnd. It parses the lines into one of three item lists
 * and binds that list to myLogGridView, which OnExportClick writes out and OnClearLogs empties.
 * The myCancelLogRead flag is shared between the read loop and other handlers, which can run
 * during the loop because it pumps events with Common.DoEvents. The disk handlers start cluster
 * operations for the disks selected in myGridViewConfig, poll their pending results, and end with
 * RebuildDisksGrid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Microsoft.Win32;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ServerControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Deletes the log files selected in myLogInfoGridView after the user confirms. Each file
        /// is identified by its LogInfo.DateTime, together with a target and type taken from
        /// whichever log-kind item is selected. With no selection it returns at once, and any
        /// exception is only traced.
        /// </summary>
        private void OnDelete(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var cServerNode = (ServerNode)Tag;

                if (myLogInfoGridView.SelectedItems.Count == 0)
                {
                    return;
                }

                // Set before the dialog opens, so a read running in OnLogInfoSelection (which
                // pumps events) sees the flag and stops. The flag stays set even if the user
                // declines.
                myCancelLogRead = true;

                var cConfimWindow = new ConfirmWindow(cServerNode.Name, "Delete logs",
                                "Remove " + myLogInfoGridView.SelectedItems.Count + " logs?\r\n" +
                                "Are you sure you want to continue?")
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = MainWindow
                            };
                cConfimWindow.ShowDialog();

                if (cConfimWindow.IsConfirm)
                {
                    // Serializes the delete with any other code that locks the same ServerNode
                    // object.
                    lock (Tag)
                    {
                        var cDateTimeList = new List<DateTime>();
                        foreach (LogInfo cLogInfo in myLogInfoGridView.SelectedItems)
                        {
                            cDateTimeList.Add(cLogInfo.DateTime);
                        }

                        LogTarget cLogTarget;
                        LogType cLogType;
                        // Maps the selected log kind to a target/type pair: boot is
                        // Bootstrap/System, storage is ObjectStore/Traffic, storage stats is
                        // ObjectStore/Statistics, gateway stats is Gateway/Statistics, gateway is
                        // Gateway/Traffic. With none selected it returns without deleting or
                        // refreshing.
                        if (mySelectedBootLog.IsSelected)
                        {
                            cLogTarget = LogTarget.Bootstrap;
                            cLogType = LogType.System;
                        }
                        else if (mySelectedStorageLog.IsSelected)
                        {
                            cLogTarget = LogTarget.ObjectStore;
                            cLogType = LogType.Traffic;
                        }
                        else if (mySelectedStorageStatsLog.IsSelected)
                        {
                            cLogTarget = LogTarget.ObjectStore;
                            cLogType = LogType.Statistics;
                        }
                        else if (mySelectedGatewayStatsLog.IsSelected)
                        {
                            cLogTarget = LogTarget.Gateway;
                            cLogType = LogType.Statistics;
                        }
                        else if (mySelectedGatewayLog.IsSelected)
                        {
                            cLogTarget = LogTarget.Gateway;
                            cLogType = LogType.Traffic;
                        }
                        else
                        {
                            return;
                        }

                        StatusMonitor.BootstrapManagement.DeleteLog(cServerNode.ServerName, cLogTarget,
                                                                    cLogType, cDateTimeList);
                    }

                    // Reloads the file list so the deleted entries disappear. This runs only after
                    // a confirmed delete that did not throw.
                    OnRefreshLogs(null, null);
                }
            }
            catch (Exception cException)
            {
                Trace.WriteLine("[ServerControl::OnDelete] " + cException);
            }
        }

        /// <summary>
        /// Reloads the log file list when the log kind changes. The null check covers events raised
        /// before myLogInfoGridView has been assigned, and an empty selection is ignored.
        /// </summary>
        private void OnSelectedLogChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                if (myLogInfoGridView == null)
                {
                    return;
                }

                if (mySelectedLog.SelectedItem == null)
                {
                    return;
                }

                OnRefreshLogs(null, null);
            }
            catch (Exception cException)
            {
                Trace.WriteLine("[ServerControl::OnSelectedLogChanged] " + cException);
            }
        }

        /// <summary>
        /// Re-reads the currently selected file by calling the selection handler with null event
        /// args, which that handler never reads.
        /// </summary>
        private void OnRefreshLog(object theSender, RoutedEventArgs theE)
        {
            OnLogInfoSelection(theSender, null);
        }

        /// <summary>
        /// Empties all three item lists and hides the row count. Rebind makes the grid show the
        /// now-empty list it is bound to.
        /// </summary>
        private void OnClearLogs(object theSender, RoutedEventArgs theE)
        {
            myLogNumRows.Visibility = Visibility.Hidden;
            myTrafficLogItemList.Clear();
            myBootLogItemList.Clear();
            myStatsLogItemList.Clear();
            myLogGridView.Rebind();

            GC.Collect();
        }

        /// <summary>
        /// Reads the one selected log file from the server and fills the item list for its kind.
        /// The method only proceeds when exactly one file is selected. Reading stops on cancel, on
        /// reaching MaxLogRows, on a read error, or when a chunk comes back empty, and afterwards
        /// the list for the selected log kind is bound to myLogGridView.
        /// </summary>
        private void OnLogInfoSelection(object theSender, SelectionChangeEventArgs theE)
        {
            try
            {
                if (myLogInfoGridView.SelectedItems.Count != 1)
                {
                    return;
                }

                // Clears any earlier cancel so this read can run. The grid is detached from its
                // source while items are added, so DoEvents calls inside the loop don't make it
                // redraw the growing list.
                myCancelLogRead = false;
                myTrafficLogItemList.Clear();
                myBootLogItemList.Clear();
                myStatsLogItemList.Clear();
                myLogGridView.ItemsSource = null;
                GC.Collect();

                var cServerNode = (ServerNode)Tag;
                var cClusterNode = cServerNode.ParentNode as ClusterNode;
                var cLogInfo = (LogInfo)myLogInfoGridView.SelectedItems[0];
                myLogNumRows.Visibility = Visibility.Hidden;

                myLogProgress.Value = 0;
                // The bar runs from 0 to the file size and advances to each server-reported file
                // position, so it tracks bytes read.
                myLogProgress.Maximum = cLogInfo.Size;
                myLogProgress.IsIndeterminate = false;
                myLogProgress.Visibility = Visibility.Visible;
                UInt64 nLogFilePosition = 0;
                UInt64 nLogFileNewPosition = 0;
                // Holds the text not yet parsed. Between chunks this is only the piece of a line
                // cut off by a full buffer.
                string cLeftover = string.Empty;
                // 128 × 1024 = 131,072 bytes. This length is both the requested read size and the
                // receive buffer size, and the cut-line test compares against it.
                var cLogArray = new byte[128 * 1024];
                uint nBytesInBuffer = 0;
                ManagementErrorCode cErrorCode;
                do
                {
                    // Checked before each chunk, so changing the file selection or setting
                    // myCancelLogRead stops the read between chunks.
                    if (myLogInfoGridView.SelectedItems.Count != 1 || myCancelLogRead)
                    {
                        break;
                    }

                    UInt64 nLogIndex = 0;
                    if (cLogInfo.LogTarget == LogTarget.ObjectStore ||
                        cLogInfo.LogTarget == LogTarget.Bootstrap)
                    {
                        // ReadLogBegin starts reading from nLogFilePosition and returns an
                        // operation index. While the code is Pending, ReadLogEnd is polled with
                        // LogTimeout and DoEvents keeps the UI live between polls. ReadLogEnd
                        // fills cLogArray and reports the byte count and the next file position.
                        cErrorCode = StatusMonitor.BootstrapManagement.ReadLogBegin(cServerNode.ServerName,
                                                                                    cLogInfo.LogTarget,
                                                                                    cLogInfo.LogType,
                                                                                    cLogInfo.DateTime,
                                                                                    nLogFilePosition, myFileId.Text,
                                                                                    (uint)cLogArray.Length,
                                                                                    out nLogIndex);

                        while (cErrorCode == ManagementErrorCode.Pending)
                        {
                            Common.DoEvents();
                            cErrorCode = StatusMonitor.BootstrapManagement.ReadLogEnd(nLogIndex,
                                                                                      Settings.Default.LogTimeout,
                                                                                      cLogArray,
                                                                                      (uint)cLogArray.Length,
                                                                                      out nBytesInBuffer,
                                                                                      out nLogFileNewPosition);
                        }
                    }
                    else
                    {
                        // Gateway targets go through the same Begin/End calls with the same
                        // arguments.
                        cErrorCode = StatusMonitor.BootstrapManagement.ReadLogBegin(cServerNode.ServerName,
                                                                                    cLogInfo.LogTarget,
                                                                                    cLogInfo.LogType,
                                                                                    cLogInfo.DateTime,
                                                                                    nLogFilePosition, myFileId.Text,
                                                                                    (uint)cLogArray.Length,
                                                                                    out nLogIndex);

                        while (cErrorCode == ManagementErrorCode.Pending)
                        {
                            Common.DoEvents();
                            cErrorCode = StatusMonitor.BootstrapManagement.ReadLogEnd(nLogIndex,
                                                                                      Settings.Default.LogTimeout,
                                                                                      cLogArray,
                                                                                      (uint)cLogArray.Length,
                                                                                      out nBytesInBuffer,
                                                                                      out nLogFileNewPosition);
                        }
                    }


                    // Any final code other than None shows a warning and ends the read. The grid
                    // source stays null, and the finally block still hides the progress bar and
                    // shows the row count.
                    if (cErrorCode != ManagementErrorCode.None)
                    {
                        new WarningWindow(cServerNode.Name, "Get log info",
                                          string.Format("Error getting logs for node {0} " +
                                                        "error: {1}", cServerNode.Name,
                                                        cErrorCode)) {
                                            WindowStartupLocation =
                                                WindowStartupLocation.CenterOwner,
                                                Owner = Application.Current.MainWindow
                                        }.ShowDialog();
                        return;
                    }

                    // The file is finished once a chunk is empty and nothing is carried over. If a
                    // carried piece remains, it is still parsed below, and the do-while then ends
                    // because nBytesInBuffer is 0.
                    if (nBytesInBuffer == 0 && cLeftover.Length == 0)
                    {
                        break;
                    }
                    cLeftover += Encoding.UTF8.GetString(cLogArray, 0, (int)nBytesInBuffer);
                    // The next request starts at the position the server reports, not at the old
                    // position plus the bytes received.
                    nLogFilePosition = nLogFileNewPosition;
                    myLogProgress.Value = nLogFilePosition;

                    // Splitting on both CR and LF while dropping empty entries turns CRLF pairs
                    // and blank lines into no entries. For example, "a\r\nb\r\n\r\nc" gives ["a",
                    // "b", "c"].
                    var cLines = cLeftover.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int nIndex = 0; nIndex < cLines.Length && !myCancelLogRead; nIndex++)
                    {

                        string cData;
                        if (nIndex == cLines.Length - 1)
                        {
                            // A full buffer may have cut the last line in two, so that piece is
                            // carried and put in front of the next chunk instead of being parsed.
                            // If the cut fell exactly on a line break, the line is complete and is
                            // parsed. A shorter chunk is treated as complete, so its last line is
                            // parsed and the carry is emptied.
                            if (nBytesInBuffer == cLogArray.Length &&
                                !cLeftover.EndsWith("\n", StringComparison.Ordinal) &&
                                !cLeftover.EndsWith("\r", StringComparison.Ordinal))
                            {
                                // Example: a full 131,072-byte chunk ending in "...\nxyz" keeps
                                // "xyz" here. If the next chunk starts with "abc\n", the joined
                                // line "xyzabc" is parsed on the next pass. Earlier lines of this
                                // chunk were already parsed on this pass.
                                cLeftover = cLines[nIndex];
                                break;
                            }

                            cLeftover = string.Empty;
                        }
                        cData = cLines[nIndex];
                        try
                        {
                            // The target is checked before the type, so every Bootstrap line
                            // becomes a BootLogItem whatever its LogType. Debug-level items are
                            // kept only when the cluster license is a debug license or level-2
                            // support mode is enabled.
                            if (cLogInfo.LogTarget == LogTarget.Bootstrap)
                            {
                                var cBootLogItem = new BootLogItem(cLogInfo.DateTime,
                                                                   new IPAddress(cServerNode.IPAddress), cData);
                                if (cBootLogItem.Level != LogLevel.Debug || cClusterNode.
                                    License.IsDebug || cClusterNode.IsLevel2SupportModeEnable)
                                {
                                    myBootLogItemList.Add(cBootLogItem);

                                    //Limit the logs.  Nobody will be able to cope with that many logs.
                                    if (myBootLogItemList.Count >= MaxLogRows)
                                    {
                                        // Reaching MaxLogRows sets the cancel flag. This ends the
                                        // line loop after this line and stops the outer loop
                                        // before the next chunk.
                                        myCancelLogRead = true;
                                    }
                                }
                            }
                            else if (cLogInfo.LogType == LogType.Traffic)
                            {
                                var cTrafficLogItem = new TrafficLogItem(cLogInfo.LogTarget,
                                                                         cLogInfo.DateTime,
                                                                         new IPAddress(cServerNode.IPAddress),
                                                                         cData);
                                if (cTrafficLogItem.Level != LogLevel.Debug ||
                                    cClusterNode.License.IsDebug ||
                                    cClusterNode.IsLevel2SupportModeEnable)
                                {
                                    myTrafficLogItemList.Add(cTrafficLogItem);

                                    //Limit the logs.  Nobody will be able to cope with that many logs.
                                    if (myTrafficLogItemList.Count >= MaxLogRows)
                                    {
                                        myCancelLogRead = true;
                                    }
                                }
                            }
                            else if (cLogInfo.LogType == LogType.Statistics)
                            {
                                // Statistics lines are parsed with TrafficLogItem but collected in
                                // myStatsLogItemList, which is the list bound when a stats log
                                // kind is selected.
                                var cStatsLogItem = new TrafficLogItem(cLogInfo.LogTarget,
                                                                       cLogInfo.DateTime,
                                                                       new IPAddress(cServerNode.IPAddress),
                                                                       cData);
                                if (cStatsLogItem.Level != LogLevel.Debug || cClusterNode.License.IsDebug
                                    || cClusterNode.IsLevel2SupportModeEnable)
                                {
                                    myStatsLogItemList.Add(cStatsLogItem);

                                    //Limit the logs.  Nobody will be able to cope with that many logs.
                                    if (myStatsLogItemList.Count >= MaxLogRows)
                                    {
                                        myCancelLogRead = true;
                                    }
                                }
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            // Out of memory ends the whole read, but the items gathered so far are
                            // kept and still bound below.
                            Trace.WriteLine("[ServerControl::OnLogInfoSelection] - Out of memory. Canceling log read...");
                            GC.Collect();
                            myCancelLogRead = true;
                            break;
                        }
                        catch (Exception cException)
                        {
                            // A line that fails to parse is traced and skipped, and the read goes
                            // on with the next line.
                            Trace.WriteLine("[ServerControl::OnLogInfoSelection::Exception] " + cException);
                            continue;
                        }
                    }
                    // Lets queued UI events, such as a delete or a selection change that sets the
                    // cancel flag, run between chunks.
                    Common.DoEvents();

                    // 10 × 262,144 = 2,621,440. A collection runs only when the reported position
                    // is an exact multiple of that, such as 2,621,440 or 5,242,880, so it depends
                    // on where the server's chunks end.
                    if (nLogFilePosition % (10UL * 262144) == 0)
                    {
                        GC.Collect();
                    }
                } while (nBytesInBuffer != 0);
                // The list is chosen from the log kind selected now, not from cLogInfo. If no kind
                // is selected, cLogItems stays null and the grid shows nothing.
                System.Collections.IEnumerable cLogItems = null;
                if (mySelectedBootLog.IsSelected)
                {
                    cLogItems = myBootLogItemList;
                }
                else if (mySelectedStorageLog.IsSelected)
                {
                    cLogItems = myTrafficLogItemList;
                }
                else if (mySelectedGatewayLog.IsSelected)
                {
                    cLogItems = myTrafficLogItemList;
                }
                else if (mySelectedStorageStatsLog.IsSelected ||
                         mySelectedGatewayStatsLog.IsSelected)
                {
                    cLogItems = myStatsLogItemList;
                }

                // Assigning a different source rebinds the grid. If the same list is already
                // bound, Rebind refreshes it instead.
                if (myLogGridView.ItemsSource == null || !ReferenceEquals(myLogGridView.ItemsSource, cLogItems))
                {
                    myLogGridView.ItemsSource = cLogItems;
                }
                else
                {
                    myLogGridView.Rebind();
                }
            }
            catch (Exception cException)
            {
                // On an unexpected error all partial results are dropped. The finally block then
                // replaces the "- rows" text with the grid's item count.
                myBootLogItemList.Clear();
                myTrafficLogItemList.Clear();
                myStatsLogItemList.Clear();
                myLogGridView.Rebind();
                myLogNumRows.Text = "- rows";
                Trace.WriteLine("[ServerControl::OnLogInfoSelection] " + cException);
            }
            finally
            {
                // Runs on every exit, including the early return after a read error. The count
                // uses the "N0" format, so 1234 shows as "1,234 rows" under a culture with comma
                // separators, and " (Maxed) " is appended once the count reaches MaxLogRows.
                myLogProgress.Visibility = Visibility.Hidden;
                myLogNumRows.Visibility = Visibility.Visible;
                myLogNumRows.Text = myLogGridView.Items.Count.ToString("N0") + " rows" +
                                    (myLogGridView.Items.Count >= MaxLogRows ? " (Maxed) " : string.Empty);
                GC.Collect();
            }
        }

        /// <summary>
        /// Hides generated columns by header text. Caller and Method are hidden unless the cluster
        /// has a debug license or level-2 support mode. For either stats log kind, Caller, ID and
        /// Level are also hidden.
        /// </summary>
        private void OnAutoGeneratingColumn(object theSender, GridViewAutoGeneratingColumnEventArgs theE)
        {
            var cClusterNode = ((ServerNode)Tag).ParentNode as ClusterNode;

            var currentLicenceIsDebug = cClusterNode.License.IsDebug || cClusterNode.IsLevel2SupportModeEnable;

            if (!currentLicenceIsDebug && (string)theE.Column.Header == "Caller")
            {
                theE.Column.IsVisible = false;
            }
            else if (mySelectedGatewayStatsLog.IsSelected || mySelectedStorageStatsLog.IsSelected)
            {
                if ((string)theE.Column.Header == "Caller" ||
                    (string)theE.Column.Header == "ID" ||
                    (string)theE.Column.Header == "Level")
                {
                    theE.Column.IsVisible = false;
                }
            }

            if (!currentLicenceIsDebug && (string)theE.Column.Header == "Method")
            {
                theE.Column.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens the selected row in a modal LogViewer. Nothing happens if the selection is not a
        /// LogItem, and any exception is swallowed.
        /// </summary>
        private void OnLogDoubleClick(object theSender, MouseButtonEventArgs theE)
        {
            try
            {
                if (!(myLogGridView.SelectedItem is LogItem cLogItem))
                {
                    return;
                }

                var cLogViewer = new LogViewer(cLogItem)
                                 {
                                     WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                     Owner = MainWindow
                                 };
                cLogViewer.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes each item in myLogGridView.Items to the chosen file, one ToString line per item.
        /// Cancelling the save dialog does nothing.
        /// </summary>
        private void OnExportClick(object theSender, RoutedEventArgs theE)
        {
            var cServerNode = Tag as ServerNode;

            var cSaveFileDialog = new SaveFileDialog();
            cSaveFileDialog.DefaultExt = ".log";
            cSaveFileDialog.Filter = Common.ProductName + " log file (.log)|*.log";

            var cResult = cSaveFileDialog.ShowDialog();
            if (cResult == true)
            {
                // The writer is created in its own try, so a file that cannot be created gets its
                // own message. A failed write is only traced, and the finally block closes the
                // file with whatever lines were already written.
                StreamWriter cStreamWriter = null;
                try
                {
                    cStreamWriter = new StreamWriter(cSaveFileDialog.FileName);
                }
                catch (Exception)
                {
                    new InfoWindow(cServerNode.Name, "Export log", "Failed to create file: " + cSaveFileDialog.FileName)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = MainWindow
                        }.ShowDialog();

                    return;
                }

                try
                {
                    foreach (LogItem cLogItem in myLogGridView.Items)
                    {
                        string cLogItemAsString = cLogItem.ToString();
                        cStreamWriter.WriteLine(cLogItemAsString);
                    }
                }
                catch (Exception cException)
                {
                    Trace.WriteLine("[ServerControl::OnExportClick] " + cException);
                }
                finally
                {
                    if (cStreamWriter != null)
                    {
                        cStreamWriter.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, naming the disks with myDiskNounAccordingToCount, then removes
        /// the disks selected in myGridViewConfig. Exceptions, including a failed cache-disk
        /// removal, are only traced.
        /// </summary>
        private void OnRemoveDisks(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var cServerNode = (ServerNode)Tag;

                var cConfim = new ConfirmWindow(cServerNode.Name, "Remove disks",
                                "This action will remove the selected " + myDiskNounAccordingToCount + 
                                " on node " + cServerNode.Name + 
                                ". After removal they will be available with the state \"New\" and ready for reinitialization.")
                              {
                                  WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                  Owner = MainWindow
                              };
                cConfim.ShowDialog();
                if (cConfim.IsConfirm)
                {
                    RemoveDisks((ServerNode)Tag, ToDiskNodeList(myGridViewConfig.SelectedItems));
                }
            }
            catch (Exception cException)
            {
                Trace.WriteLine("[ServerControl::OnRemoveDisk] " + cException);
            }
        }

        /// <summary>
        /// Resets myCurrentMaintenanceNode to 0. Every disk action in this part calls it once its
        /// work or dialog is done.
        /// </summary>
        private void RebuildDisksGrid()
        {
            myCurrentMaintenanceNode = 0;
        }

        /// <summary>
        /// Removes the given disks in two phases: each storage removal is started first, then each
        /// pending one is awaited. If any disk is Online the whole batch is refused with a warning.
        /// A failed cache-disk removal throws and abandons the rest, including the waits for
        /// storage removals that were already started.
        /// </summary>
        private void RemoveDisks(ServerNode theServerNode, IEnumerable<DiskNode> theDiskList)
        {
            ObjectStoreNode cObjectStoreNode = theServerNode.ObjectStoreNode;
            var _ = theServerNode.GatewayNode;
            ClusterNode cClusterNode = theServerNode.ParentNode as ClusterNode;
            if (CheckOnlineDisk(theDiskList))
            {
                new WarningWindow("Remove disk", "Failed to remove disk.", "The disks should not be online.")
                    {
                        Owner = Application.Current.MainWindow
                    }.ShowDialog();
                return;
            }

            // Maps each storage disk to its pending operation index, so every removal is started
            // before any is awaited.
            var cDiskToTimeOut = new Dictionary<DiskNode, UInt64>();
            ManagementErrorCode cErrorCode;
            foreach (DiskNode cDiskNode in theDiskList)
            {
                if (cDiskNode.DiskType == DiskSlotType.Storage)
                {
                    UInt64 nIndex;
                    cErrorCode = cClusterNode.ObjectStoreClusterNode.Cluster.
                        RemoveDiskBegin(theServerNode.ServerName, DiskSlotType.Storage, (ushort)cDiskNode.Slot, out nIndex);
                    if (cErrorCode == ManagementErrorCode.Pending)
                    {
                        cDiskToTimeOut.Add(cDiskNode, nIndex);
                    }
                    else
                    {
                        // Any start code other than Pending is only traced, and that disk is not
                        // awaited.
                        Trace.WriteLine(string.Format("[ServerControl::OnControlDisks] Error removing disk in storage node: {0} disk: {1} error: {2}", cObjectStoreNode.Name,
                            cDiskNode.Name, cErrorCode));
                    }
                    Common.DoEvents();
                }
                else if (cDiskNode.DiskType == DiskSlotType.Cache)
                {

                    cErrorCode = cClusterNode.GatewayClusterNode.Cluster.
                        RemoveDisk(theServerNode.ServerName, DiskSlotType.Cache, (ushort)cDiskNode.Slot);
                    if (cErrorCode != ManagementErrorCode.None)
                    {
                        throw new ApplicationException(string.Format("Error removing gateway cache disk: {0} error: {1}", cDiskNode.Slot, cErrorCode));
                    }
                    // Cache disks are removed synchronously through the gateway cluster, with a
                    // SleepUnblocking(40) pause after each one.
                    SleepUnblocking(40);
                }
                // The disk leaves myMaintenanceDiskList once its request is issued, whatever the
                // storage start code was.
                myMaintenanceDiskList.Remove(cDiskNode);
            }
            foreach (var element in cDiskToTimeOut)
            {
                var cDiskNode = element.Key;
                var nIndex = element.Value;
                // Polls RemoveDiskEnd with DiskTimeoutTime until it stops returning Pending. A
                // failure shows a warning for that disk, and waiting continues with the next one.
                do
                {
                    Common.DoEvents();
                    cErrorCode = cClusterNode.ObjectStoreClusterNode.Cluster.
                        RemoveDiskEnd(nIndex, Settings.Default.DiskTimeoutTime);
                } while (cErrorCode == ManagementErrorCode.Pending);
                if (cErrorCode != ManagementErrorCode.None)
                {
                    new WarningWindow("Remove disk", "Failed to remove disk.",
                                      cObjectStoreNode.NodeName + " : " + cDiskNode.Name + " " + cErrorCode)
                        {
                            Owner = Application.Current.MainWindow
                        }.ShowDialog();
                }
            }
            RebuildDisksGrid();
        }

        /// <summary>
        /// Returns true at the first disk whose state is Online. An empty list returns false.
        /// </summary>
        private bool CheckOnlineDisk(IEnumerable<DiskNode> theDiskList)
        {
            var bHaveOnlineDisk = false;
            foreach (DiskNode cDiskNode in theDiskList)
            {
                if (cDiskNode.DiskState == DiskState.Online)
                {
                    bHaveOnlineDisk = true;
                    break;
                }
            }
            return bHaveOnlineDisk;
        }

        /// <summary>
        /// Opens the storage-disk setup window for the selected disks, but first runs a license
        /// capacity check. That check sums the TotalStorage of every server in the cluster plus the
        /// Total of each disk in mySelectedDisks.
        /// </summary>
        private void OnInitializeAsStorageDisk(object theSender, RoutedEventArgs theE)
        {
            try
            {
                var cServerNode = (ServerNode)Tag;
                var cClusterNode = cServerNode.ParentNode as ClusterNode;
                var cObjectStoreNode = cServerNode.ObjectStoreNode;

                long nTotalStorage = 0;
                foreach (ServerNode cServerNodePointer in cClusterNode.ServerNodeList.Values)
                {
                    nTotalStorage += cServerNodePointer.TotalStorage;
                }

                foreach (DiskNode cDiskNode in mySelectedDisks)
                {
                    nTotalStorage += (long)cDiskNode.Total;
                }

                // The limit is multiplied by 10^12 before the comparison, so a StorageLimit of 2
                // allows a sum of up to 2,000,000,000,000.
                if (nTotalStorage > cClusterNode.License.StorageLimit * 1000000000000L)
                {
                    new WarningWindow(cServerNode.Name, "License", "Exceeded total capacity")
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = MainWindow
                    }.ShowDialog();
                    return;
                }

                // The empty-selection check runs after the capacity check, so an over-limit
                // cluster shows the license warning even with no disks selected.
                if (myGridViewConfig.SelectedItems.Count == 0)
                {
                    new InfoWindow(cObjectStoreNode.Name, "Initialize as storage disk(s)", "No disks selected.")
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = MainWindow
                        }.ShowDialog();
                    return;
                }

                var cAutoConfigDiskWindow = new AutoConfigDiskWindow(cObjectStoreNode,
                                                                     ToDiskNodeObservableCollection(myGridViewConfig.SelectedItems))
                                            {
                                                Header = cObjectStoreNode.Name,
                                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                                Owner = MainWindow
                                            };
                cAutoConfigDiskWindow.ShowDialog();
                // Maintenance state is reset after the window closes, whatever happened in it.
                RebuildDisksGrid();
            }
            catch (Exception cException)
            {
                Trace.WriteLine("[ServerControl::OnInitializeAsStorageDisk] " + cException);
            }

        }

        /// <summary>
        /// Opens the cache-disk setup window for the selected disks. It does no capacity check and
        /// passes SelectedItems straight through.
        /// </summary>
        private void OnInitializeAsCacheDisk(object theSender, RoutedEventArgs theE)
        {
            var cGatewayNode = ((ServerNode)Tag).GatewayNode;

            if (myGridViewConfig.SelectedItems.Count == 0)
            {
                new InfoWindow(cGatewayNode.Name, "Initialize as cache disk(s)", "No disks selected.")
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = MainWindow
                    }.ShowDialog();
                return;
            }

            var cAutoConfigCacheWindow = new AutoConfigCacheWindow(cGatewayNode, myGridViewConfig.SelectedItems)
                                         {
                                             Header = cGatewayNode.Name,
                                             WindowStartupLocation =
                                                 WindowStartupLocation.CenterOwner,
                                             Owner = MainWindow
                                         };
            cAutoConfigCacheWindow.ShowDialog();
            RebuildDisksGrid();
        }

        /// <summary>
        /// Brings the selected disks online after confirmation. A disk found in the gateway's
        /// CacheNodeList is handled synchronously through the gateway cluster, and its result is
        /// not checked. Every other disk goes through the object store's TakeDiskOnlineBegin, and
        /// pending ones are awaited afterwards.
        /// </summary>
        private void OnBringDiskOnline(object theSender, RoutedEventArgs theE)
        {
            if (myGridViewConfig.SelectedItems.Count == 0)
            {
                return;
            }

            var cServerNode = (ServerNode)Tag;
            var cObjectStoreNode = cServerNode.ObjectStoreNode;
            var cGatewayNode = cServerNode.GatewayNode;
            var cClusterNode = cServerNode.ParentNode as ClusterNode;

            var cDiskToTimeOut = new Dictionary<DiskNode, UInt64>();
            var cConfirmWindow = new ConfirmWindow(cServerNode.Name, "Confirm action", "Take disk(s) online?")
                                 {
                                     WindowStartupLocation =
                                         WindowStartupLocation.CenterOwner,
                                     Owner = MainWindow
                                 };
            cConfirmWindow.ShowDialog();
            if (cConfirmWindow.IsConfirm)
            {
                try
                {
                    foreach (DiskNode cDiskNode in ToDiskNodeList(myGridViewConfig.SelectedItems))
                    {
                        // Membership is tested under a lock on CacheNodeList. With no gateway
                        // every disk takes the object-store path, and with neither node nothing is
                        // sent for that disk.
                        if (cGatewayNode != null)
                        {
                            lock (cGatewayNode.CacheNodeList)
                            {
                                if (cGatewayNode.CacheNodeList.Contains(cDiskNode))
                                {
                                    cClusterNode.GatewayClusterNode.Cluster.
                                        TakeDiskOnline(cServerNode.ServerName, DiskSlotType.Cache, (ushort)cDiskNode.
                                                                                                                   Slot);
                                    continue;
                                }
                            }
                        }
                        if (cObjectStoreNode != null)
                        {
                            UInt64 nIndex;
                            ManagementErrorCode cErrorCode = cClusterNode.ObjectStoreClusterNode.Cluster.
                                TakeDiskOnlineBegin(cServerNode.ServerName, cDiskNode.DiskType, (ushort)cDiskNode.Slot, out nIndex);
                            if (cErrorCode == ManagementErrorCode.Pending)
                            {
                                cDiskToTimeOut.Add(cDiskNode, nIndex);
                            }
                            else
                            {
                                // Any start code other than Pending is only traced, and that disk
                                // is not awaited.
                                Trace.WriteLine(string.Format("[ServerControl::OnBringDiskOnline] Error while taking disk online in storage node: {0} disk: {1} error: {2}", cObjectStoreNode.Name,
                                                              cDiskNode.Name, cErrorCode));
                            }
                        }
                        Common.DoEvents();
                    }
                    foreach (var element in cDiskToTimeOut)
                    {
                        var cDiskNode = element.Key;
                        var nIndex = element.Value;
                        ManagementErrorCode cErrorCode;
                        // Same wait as in RemoveDisks: TakeDiskOnlineEnd is polled with
                        // DiskTimeoutTime while Pending, with one warning per failed disk.
                        do
                        {
                            Common.DoEvents();
                            cErrorCode = cClusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOnlineEnd(nIndex, Settings.Default.DiskTimeoutTime);
                        } while (cErrorCode == ManagementErrorCode.Pending);
                        if (cErrorCode != ManagementErrorCode.None)
                        {
                            new WarningWindow("Bring disk online", "Failed to bring disk online.",
                                              cObjectStoreNode.NodeName + " : " + cDiskNode.Name + " " + cErrorCode)
                                {
                                    Owner =
                                        Application.Current.MainWindow
                                }.ShowDialog();
                        }
                    }
                }
                catch (Exception cException)
                {
                    Trace.WriteLine("[ServerControl::OnBringDiskOnline] " + cException);
                }
            }

        }
    }
}
