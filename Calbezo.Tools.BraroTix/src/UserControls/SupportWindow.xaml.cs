/*
 * Builds a support archive for a cluster or a single server. After the user picks a date range, an
 * optional file name and a target folder, OnSaveFile writes an encrypted, deflate-compressed zip.
 * It holds log files, configuration files, network data, alerts and optional OS information, all
 * fetched through StatusMonitor.BootstrapManagement and the gateway cluster API. GetLogList lists
 * log files per target and day, and ReadLog streams each one into its own zip entry.
 * GetOsInformation, GetServerNetworkConfig and GetAllDomains report failures as text that ends up
 * in error entries. The volatile myIsCancling flag, set by the Cancel and Close buttons and by
 * closing the window, is polled between steps, and a canceled run deletes the partly written
 * archive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

using Telerik.Windows.Controls;
using Telerik.Windows.Zip;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Calbezo.Tools.BraroTix.Classes;

using Control = System.Windows.Controls.Control;
using TextBox = System.Windows.Controls.TextBox;
using Path = System.IO.Path;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class SupportWindow : RadWindow
    {
        /// <summary>
        /// Cap in bytes on one log read when the license is not a debug license, and the size above
        /// which an entry gets the _cut suffix. It is 100,000,000 decimal bytes, about 95.4 MiB,
        /// not 100 MiB. ReadLog turns a file over this size into its head plus its tail, as traced
        /// there.
        /// </summary>
        private const uint MaxFileLogSize = 100 * 1000 * 1000;

        /// <summary>
        /// Set to true by OnCancel, OnClose and OnWindowClosed, and polled before each file,
        /// section and server in OnSaveFile. Volatile makes every poll read the field's current
        /// value instead of a value held from an earlier read.
        /// </summary>
        private volatile Boolean myIsCancling;
        /// <summary>
        /// Passed to ReadLog as the file ID. The constructor sets it to Guid.Empty, and ReadLog
        /// only sends a non-empty ID string for Traffic logs when this is not Guid.Empty.
        /// </summary>
        private Guid myFileID;
        /// <summary>
        /// The node the window was opened for. OnSaveFile checks whether it is a ClusterNode or a
        /// ServerNode and runs the matching collection path; for any other node type nothing is
        /// written.
        /// </summary>
        private BaseNode myBaseNode;

        /// <summary>
        /// Stores the node, clears the file ID and presets the date pickers to a seven-day window
        /// ending now. The full-log checkbox is shown only for a cluster whose license is a debug
        /// license or that has level-1 support mode enabled; for a single server it stays
        /// collapsed.
        /// </summary>
        internal SupportWindow(BaseNode theBaseNode)
            : base()
        {
            this.myBaseNode = theBaseNode;
            this.myFileID = Guid.Empty;

            InitializeComponent();

            // Hidden until a save starts; OnSaveFile shows it while collecting and hides it again
            // at the end.
            myBusyIndicator.Visibility = Visibility.Hidden;

            // From = now minus six days and To = now give OnDateSelectionChanged a difference of
            // exactly 6 days, shown as a range of 7 days because both end days count.
            myFromDate.SelectedDate = DateTime.Now.AddDays(-6);
            myToDate.SelectedDate = DateTime.Now;

            var aClusterNode = theBaseNode as ClusterNode;
            // Only the cluster path reads this checkbox; the single-server path never looks at it,
            // so its visibility matters only for clusters.
            myCollectFullLog.Visibility = (aClusterNode != null && (aClusterNode.License.IsDebug || aClusterNode.IsLevel1SupportModeEnable)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs the whole collection synchronously inside the click handler: validate input, ask
        /// for a folder, lock the form, write the zip for a cluster or a single server, delete it
        /// if the run was canceled, and finally show the Close button. All of this runs on the UI
        /// thread, so myIsCancling can change mid-run only if the Common.DoEvents calls let the
        /// window process a Cancel or Close click.
        /// </summary>
        private void OnSaveFile(Object theSender, RoutedEventArgs theE)
        {
            // Either picker can be cleared by the user, and the .Value reads further down would
            // throw on a null date, so the save stops here with a message instead.
            if (myFromDate.SelectedDate == null || myToDate.SelectedDate == null)
            {
                // The info window is modal and owned by this window; no folder dialog is opened
                // and nothing is locked.
                new InfoWindow(StatusMonitor.SystemNode.Name, "Save file", "No selected date") { Owner = this }.ShowDialog();
                return;
            }

            // An empty name is allowed and is later replaced by the sanitized node name; a
            // non-empty one must pass IsFilenameValid, which also rejects text made only of
            // whitespace.
            if (!String.IsNullOrEmpty(myFilename.Text))
            {
                if (!IsFilenameValid(myFilename.Text))
                {
                    new WarningWindow("Support", "Error", "Some of the characters in the file name are not allowed.") { WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
                    return;
                }
            }

            // The folder comes from the Windows Forms dialog. If the user dismisses it, the method
            // returns before any control is locked or any file is created.
            FolderBrowserDialog aFolderBrowserDialog = new FolderBrowserDialog();
            aFolderBrowserDialog.Description = "Select the folder where to save the support file";

            if (aFolderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // From here on the form is locked: Save is hidden and replaced by Cancel, and the
            // date, option and name inputs are disabled. This keeps their values fixed while the
            // loops below read myExtendedInfo and myCollectFullLog again for every server and
            // file.
            mySaveFileButton.Visibility = Visibility.Hidden;
            myCancelButton.Visibility = Visibility.Visible;

            myFromDate.IsEnabled = false;
            myToDate.IsEnabled = false;
            myExtendedInfo.IsEnabled = false;
            myFilename.IsEnabled = false;
            myBusyIndicator.Visibility = Visibility.Visible;
            myCollectFullLog.IsEnabled = false;

            // Every entry of the archive is encrypted with the password from
            // Common.SupportFilePassword and compressed with deflate at level 9 with a zlib
            // header; both the cluster and the server path use these same settings.
            DefaultEncryptionSettings aDefaultEncryptionSettings = new DefaultEncryptionSettings();
            aDefaultEncryptionSettings.Password = Calbezo.Tools.BraroTix.Classes.Common.SupportFilePassword;

            DeflateSettings aDeflateSettings = new DeflateSettings();
            aDeflateSettings.CompressionLevel = CompressionLevel.Level9;
            aDeflateSettings.HeaderType = CompressedStreamHeader.ZLib;

            // The selected From day becomes a UTC calendar day: local midnight is converted to UTC
            // and the time is dropped. At UTC+2, From = day 10 gives day 10 00:00 local, then day
            // 9 22:00 UTC, so the filter starts at day 9; at UTC-5 it stays day 10.
            DateTime aLogFromDate = myFromDate.SelectedDate.Value;
            aLogFromDate = new DateTime(aLogFromDate.Year, aLogFromDate.Month, aLogFromDate.Day, 0, 0, 0, DateTimeKind.Local);
            aLogFromDate = aLogFromDate.ToUniversalTime();
            // The rebuilt value has time 00:00 and DateTimeKind.Unspecified, which is the form
            // GetLogList compares against each file's Date.Date.
            aLogFromDate = new DateTime(aLogFromDate.Year, aLogFromDate.Month, aLogFromDate.Day);

            // The To day uses 23:59:59 local so that zones behind UTC move it forward. At UTC-5,
            // To = day 15 becomes day 16 04:59:59 UTC and the filter ends on day 16; at UTC+2 it
            // stays day 15. Together with the From rule, the UTC day range covers the whole chosen
            // local period.
            DateTime aLogToDate = myToDate.SelectedDate.Value;
            aLogToDate = new DateTime(aLogToDate.Year, aLogToDate.Month, aLogToDate.Day, 23, 59, 59, DateTimeKind.Local);
            aLogToDate = aLogToDate.ToUniversalTime();
            aLogToDate = new DateTime(aLogToDate.Year, aLogToDate.Month, aLogToDate.Day);

            // A cluster gets the full collection; every other node falls to the else branch, which
            // handles only a plain ServerNode.
            if ((myBaseNode as ClusterNode) != null)
            {
                ClusterNode aClusterNode = myBaseNode as ClusterNode;
                String aFullPath = string.Empty;
                try
                {
                    // When the name field is empty or invalid, the cluster name is used after
                    // GetSanitizedClusterName. A cluster named a/b therefore gives Support-a_b.zip
                    // in the chosen folder.
                    String aClusterName = IsFilenameValid(myFilename.Text) ? myFilename.Text : GetSanitizedClusterName(aClusterNode.Name);
                    aFullPath = Path.Combine(aFolderBrowserDialog.SelectedPath, "Support-" + aClusterName + ".zip");
                    // FileMode.Create overwrites an existing file of the same name without asking.
                    // The using blocks dispose the archive and the stream even when an exception
                    // jumps to the catch below, so an incomplete archive stays on disk unless the
                    // run was canceled.
                    using (Stream aFileStream = System.IO.File.Open(aFullPath, System.IO.FileMode.Create))
                    {
                        // The false argument asks the archive not to leave the file stream open
                        // once it is disposed. Entries are then created one at a time, each
                        // disposed before the next one is created.
                        using (ZipArchive aArchive = new ZipArchive(aFileStream, ZipArchiveMode.Create, false, null, aDeflateSettings, aDefaultEncryptionSettings))
                        {
                            myBusyIndicator.BusyContent = "Reading log files...";
                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                            // Servers are processed in the order of ServerNodeList.Values.
                            // Powered-off servers are skipped here entirely, including their logs
                            // and configs, but they still appear in the network and alert sections
                            // later.
                            foreach (ServerNode aServerNode in aClusterNode.ServerNodeList.Values)
                            {
                                if (!aServerNode.IsPowerOff)
                                {
                                    // In the cluster path a thread dump is requested for every
                                    // running server whether or not extended info is checked; the
                                    // server path below requests dumps only when it is checked.
                                    StatusMonitor.BootstrapManagement.GenerateThreadDump(aServerNode.ServerName, SoftwareComponent.Integrated);
                                    if (this.myExtendedInfo.IsChecked == true)
                                    {
                                        myBusyIndicator.BusyContent = "Generating thread dump...";
                                        // With extended info, a second dump request follows after
                                        // a wait of about two seconds. The loop sleeps 100 ms at
                                        // most 20 times and also stops at the 2000 ms deadline or
                                        // once myIsCancling is set, so a Cancel click ends the
                                        // wait within about one sleep.
                                        DateTime aThreadDumpWaitTo = DateTime.Now.AddMilliseconds(2000);
                                        for (int i = 0; i < 20 && aThreadDumpWaitTo > DateTime.Now && !myIsCancling; i++)
                                        {
                                            Thread.Sleep(100);
                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        }

                                        // This break leaves the loop over servers, not just the
                                        // wait, so the remaining servers' logs and configs are
                                        // skipped and the code goes on to the network section.
                                        if (myIsCancling)
                                        {
                                            break;
                                        }

                                        StatusMonitor.BootstrapManagement.GenerateThreadDump(aServerNode.ServerName, SoftwareComponent.Integrated);
                                    }

                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                    // OS system logs are requested with DateTime.MinValue and
                                    // MaxValue, so every OS log file on the server is taken
                                    // regardless of the chosen date range; the server path below
                                    // filters them by day instead.
                                    List<LogFile> aLogFileList = GetLogList(LogTarget.OS, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, DateTime.MinValue, DateTime.MaxValue, aServerNode.ServerName);
                                    // The running index keeps OS entry names distinct when several
                                    // files share a date. The first file gives
                                    // Linux/Name|PrivateAddress-1-yyyy-MM-dd.log, the second -2-,
                                    // and so on; it restarts at 1 for each server.
                                    int aLogIndex = 1;
                                    if (aLogFileList != null)
                                    {
                                        // The busy text is changed before each section so the user
                                        // can see which kind of log is being read.
                                        myBusyIndicator.BusyContent = "Reading Linux log files...";
                                        foreach (LogFile aFile in aLogFileList)
                                        {
                                            // Cancellation is checked before each file. A file
                                            // that ReadLog is already copying is finished first,
                                            // since ReadLog itself does not poll the flag.
                                            if (myIsCancling)
                                            {
                                                break;
                                            }

                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                            string aLogFilename = "";
                                            // The _cut suffix is used unless the license is a
                                            // debug license and Collect full log is checked. The
                                            // suffix is only a label on the entry; the cap passed
                                            // to ReadLog below is chosen from License.IsDebug
                                            // alone.
                                            if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                            {
                                                // The comparison is strictly greater, so a file of
                                                // exactly 100,000,000 bytes keeps the plain .log
                                                // name.
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aLogIndex + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aLogIndex + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }
                                            }
                                            else
                                            {
                                                aLogFilename = "Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aLogIndex + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                            }

                                            // Each file becomes one archive entry whose stream is
                                            // wrapped in a BinaryWriter. The inner using disposes
                                            // the writer, and with it the entry stream, before the
                                            // entry itself is disposed.
                                            using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                            {
                                                using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                {
                                                    // ReadLog copies the file straight into the entry.
                                                    // The cap is UInt32.MaxValue for a debug license, so
                                                    // nothing is cut; otherwise it is MaxFileLogSize, so
                                                    // a larger file keeps only about its first 25 MB
                                                    // plus its tail, 100,000,000 bytes in total.
                                                    ReadLog(aWriter, LogTarget.OS, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                    aWriter.Flush();
                                                }
                                            }

                                            // Incremented only after a file was written, so
                                            // indexes within one server have no gaps; a canceled
                                            // loop stops before the next increment.
                                            aLogIndex++;
                                        }
                                    }

                                    // Bootstrap logs reach back at least seven days before the To
                                    // day, because the start is the earlier of From and To minus
                                    // 7. For From = day 10 and To = day 12 the list starts on day
                                    // 5; for From = day 1 and To = day 12 it starts on day 1.
                                    List<LogFile> aBootstrapLogList = GetLogList(LogTarget.Bootstrap, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, aLogFromDate < aLogToDate.AddDays(-7) ? aLogFromDate : aLogToDate.AddDays(-7), aLogToDate, aServerNode.ServerName);
                                    if (aBootstrapLogList != null)
                                    {
                                        myBusyIndicator.BusyContent = "Reading bootstrap log files...";
                                        foreach (LogFile aFile in aBootstrapLogList)
                                        {
                                            if (myIsCancling)
                                            {
                                                break;
                                            }

                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                            string aLogFilename = "";
                                            // Bootstrap entry names carry no running index, unlike
                                            // the OS entries; the rules for the _cut suffix and
                                            // for the read cap are the same as for OS logs.
                                            if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                            {
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "Bootstrap/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "Bootstrap/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }
                                            }
                                            else
                                            {
                                                aLogFilename = "Bootstrap/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                            }

                                            using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                            {
                                                using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                {
                                                    ReadLog(aWriter, LogTarget.Bootstrap, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                    aWriter.Flush();
                                                }
                                            }
                                        }
                                    }

                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    // Storage data is collected only when the cluster license
                                    // contains storage, and it is requested from the same server
                                    // name as the OS logs.
                                    if (aClusterNode.License.ContainsStorage)
                                    {
                                        myBusyIndicator.BusyContent = "Reading storage log files...";
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                        // Storage traffic logs use the UTC day range computed
                                        // above. A null list means the listing failed, and the
                                        // section is then skipped without any message.
                                        List<LogFile> aStorageLogList = GetLogList(LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                        if (aStorageLogList != null)
                                        {
                                            myBusyIndicator.BusyContent = "Reading storage log files...";
                                            foreach (LogFile aFile in aStorageLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                                string aLogFilename = "";
                                                if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                                {
                                                    if (aFile.Length > MaxFileLogSize)
                                                    {
                                                        aLogFilename = "StorageTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                    }
                                                    else
                                                    {
                                                        aLogFilename = "StorageTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                    }
                                                }
                                                else
                                                {
                                                    aLogFilename = "StorageTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        // Storage statistics logs follow the same pattern with
                                        // LogType.Statistics and are stored under
                                        // StorageStatistics/.
                                        List<LogFile> aStorageStatisticsLogList = GetLogList(LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, aLogFromDate, aLogToDate, aServerNode.ServerName);

                                        if (aStorageStatisticsLogList != null)
                                        {
                                            myBusyIndicator.BusyContent = "Reading storage statistics log files...";
                                            foreach (LogFile aFile in aStorageStatisticsLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                                string aLogFilename = "";
                                                if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                                {
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "StorageStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "StorageStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }
                                                }
                                                else
                                                {
                                                    aLogFilename = "StorageStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        {
                                            myBusyIndicator.BusyContent = "Reading storage config files...";
                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                            // GetConfig returns null on any failure, and then no
                                            // entry is written. These config reads are not guarded
                                            // by myIsCancling, so they still run after a cancel
                                            // and before the archive is deleted.
                                            Byte[] aConfig = GetConfig(aServerNode.ServerName, ConfigFile.ObjectStore_Server);
                                            if (aConfig != null)
                                            {
                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("StorageServerConfig/" + aServerNode.Name + ".xml"))
                                                {
                                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                    aWriter.Write(aConfig);
                                                    aWriter.Flush();
                                                }
                                            }

                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                            {
                                                // The cluster-wide storage config is fetched per
                                                // server too, so each server contributes its own
                                                // StorageClusterConfig/Name.xml entry.
                                                Byte[] aClusterConfig = GetConfig(aServerNode.ServerName, ConfigFile.ObjectStore_Cluster);
                                                if (aClusterConfig != null)
                                                {
                                                    using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("StorageClusterConfig/" + aServerNode.Name + ".xml"))
                                                    {
                                                        BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                        aWriter.Write(aClusterConfig);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Gateway data is collected only with a gateway license. Its
                                    // logs and configs are requested from GatewayNode.ServerName,
                                    // but the entries are still named after the server node and
                                    // its private address.
                                    if (aClusterNode.License.ContainsGateway)
                                    {
                                        myBusyIndicator.BusyContent = "Reading gateway log files...";
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                        // Gateway traffic logs use the same UTC day range and the
                                        // same suffix and cap rules as the storage logs.
                                        List<LogFile> aGatewayLogList = GetLogList(LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, aLogFromDate, aLogToDate, aServerNode.GatewayNode.ServerName);
                                        if (aGatewayLogList != null)
                                        {
                                            myBusyIndicator.BusyContent = "Reading gateway log files...";
                                            foreach (LogFile aFile in aGatewayLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                                string aLogFilename = "";
                                                if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                                {
                                                    if (aFile.Length > MaxFileLogSize)
                                                    {
                                                        aLogFilename = "GatewayTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                    }
                                                    else
                                                    {
                                                        aLogFilename = "GatewayTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                    }
                                                }
                                                else
                                                {
                                                    aLogFilename = "GatewayTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.GatewayNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        {
                                            // Gateway statistics logs follow the same naming and
                                            // cap rules under GatewayStatistics/.
                                            List<LogFile> aGatewayStatisticsLogList = GetLogList(LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, aLogFromDate, aLogToDate, aServerNode.GatewayNode.ServerName);

                                            if (aGatewayStatisticsLogList != null)
                                            {
                                                myBusyIndicator.BusyContent = "Reading gateway statistics log files...";
                                                foreach (LogFile aFile in aGatewayStatisticsLogList)
                                                {
                                                    if (myIsCancling)
                                                    {
                                                        break;
                                                    }

                                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                                    string aLogFilename = "";
                                                    if (aClusterNode.License.IsDebug == false || myCollectFullLog.IsChecked == false)
                                                    {
                                                    if (aFile.Length > MaxFileLogSize)
                                                    {
                                                        aLogFilename = "GatewayStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                    }
                                                    else
                                                    {
                                                        aLogFilename = "GatewayStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                    }
                                                    }
                                                    else
                                                    {
                                                        aLogFilename = "GatewayStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                    }

                                                    using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                    {
                                                        using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                        {
                                                            ReadLog(aWriter, LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.GatewayNode.ServerName, aClusterNode.License.IsDebug ? UInt32.MaxValue : MaxFileLogSize);
                                                            aWriter.Flush();
                                                        }
                                                    }
                                                }
                                            }

                                            myBusyIndicator.BusyContent = "Reading gateway config files...";
                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                            {
                                                // Gateway server and cluster configs come from the
                                                // gateway node and are stored as Name.xml under
                                                // GatewayServerConfig/ and GatewayClusterConfig/; a
                                                // null result writes nothing.
                                                Byte[] aGatewayConfig = GetConfig(aServerNode.GatewayNode.ServerName, ConfigFile.Gateway_Server);
                                                if (aGatewayConfig != null)
                                                {
                                                    using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("GatewayServerConfig/" + aServerNode.Name + ".xml"))
                                                    {
                                                        BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                        aWriter.Write(aGatewayConfig);
                                                        aWriter.Flush();
                                                    }
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                {
                                                    Byte[] aGatewayClusterConfig = GetConfig(aServerNode.GatewayNode.ServerName, ConfigFile.Gateway_Cluster);
                                                    if (aGatewayClusterConfig != null)
                                                    {
                                                        using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("GatewayClusterConfig/" + aServerNode.Name + ".xml"))
                                                        {
                                                            BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                            aWriter.Write(aGatewayClusterConfig);
                                                            aWriter.Flush();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // After all servers, network data is gathered. Three error strings
                            // grow separately: structural problems of the cluster, per-server
                            // failures, and domain listing failures; all of them feed
                            // Network/Errors.log.
                            myBusyIndicator.BusyContent = "Reading network config...";
                            Boolean anError = false;
                            String aPrimaryInterfaceCountErrorText = "";
                            String aErrorForEachServer = "";
                            String aErrorText = "";
                            // An empty server list or a missing gateway cluster node sets anError.
                            // That skips the per-server network calls, the domain listing, the
                            // Nodes, Networks and Filesystems entries and the extended system
                            // info, because those all go through GatewayClusterNode.
                            if (aClusterNode.ServerNodeList.Count == 0)
                            {
                                anError = true;
                                aPrimaryInterfaceCountErrorText += "- Node count is zero" + Environment.NewLine;
                            }

                            if (aClusterNode.GatewayClusterNode == null)
                            {
                                anError = true;
                                aPrimaryInterfaceCountErrorText += "- GatewayClusterNode is null" + Environment.NewLine;
                            }

                            // One tuple is added for every server visited, with a null config when
                            // the server is off, not responding, canceled or its call failed, so
                            // NetworkWriter still sees that server. A cancel adds its tuple and
                            // then stops the loop, so later servers get no tuple.
                            List<Tuple<ServerNode, GatewayNetworkConfig>> aGatewayNetworkConfigList = new List<Tuple<ServerNode, GatewayNetworkConfig>>();
                            List<GatewayDomain> aGatewayDomainList = new List<GatewayDomain>();
                            if (anError == false)
                            {
                                foreach (ServerNode aServerNode in aClusterNode.ServerNodeList.Values)
                                {
                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    String aServerNameText = "- " + aServerNode.Name + ": ";
                                    // Off servers and servers whose gateway management is not
                                    // responding are recorded without any network call. A server
                                    // without a GatewayNode is not treated as unresponsive and is
                                    // queried normally.
                                    if (aServerNode.IsPowerOff)
                                    {
                                        aGatewayNetworkConfigList.Add(new Tuple<ServerNode, GatewayNetworkConfig>(aServerNode, null));
                                        aErrorForEachServer += aServerNameText + "power is off" + Environment.NewLine;
                                    }
                                    else if (aServerNode.GatewayNode != null && !aServerNode.GatewayNode.Management.IsResponding)
                                    {
                                        aGatewayNetworkConfigList.Add(new Tuple<ServerNode, GatewayNetworkConfig>(aServerNode, null));
                                        aErrorForEachServer += aServerNameText + "not responding" + Environment.NewLine;
                                    }
                                    else
                                    {
                                        if (myIsCancling)
                                        {
                                            // The cancel check comes after the power and
                                            // responsiveness checks, so those servers keep their
                                            // own error text; the canceled server gets a tuple and
                                            // a canceled line before the loop ends.
                                            aGatewayNetworkConfigList.Add(new Tuple<ServerNode, GatewayNetworkConfig>(aServerNode, null));
                                            aErrorForEachServer += aServerNameText + "canceled" + Environment.NewLine;
                                            break;
                                        }

                                        GatewayNetworkConfig aGatewayNetworkConfig = null;
                                        // The out config is null unless the call succeeded. A
                                        // non-empty error text is prefixed with the server and
                                        // call name, giving a line such as - node1:
                                        // GetServerNetworkConfig: ErrorCode: X.
                                        String aErrorText0 = GetServerNetworkConfig(aClusterNode, aServerNode, out aGatewayNetworkConfig);
                                        aGatewayNetworkConfigList.Add(new Tuple<ServerNode, GatewayNetworkConfig>(aServerNode, aGatewayNetworkConfig));
                                        if (aErrorText0.Length > 0)
                                        {
                                            aErrorForEachServer += aServerNameText + "GetServerNetworkConfig: " + aErrorText0 + Environment.NewLine;
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        Byte[] aOsNetworkConfigBuffer = null;
                                        // The OS network configuration comes back as a raw byte
                                        // buffer. It is written to Network/Linux/ whenever it is
                                        // non-empty, even if GetOsInformation also returned an
                                        // error text.
                                        String aErrorText1 = GetOsInformation(aClusterNode, aServerNode, GatewayOsInformationType.NetworkConfig, ref aOsNetworkConfigBuffer);
                                        if (aErrorText1.Length > 0)
                                        {
                                            aErrorForEachServer += aServerNameText + "GetOsInformation/NetworkConfig: " + aErrorText1 + Environment.NewLine;
                                        }

                                        if (aOsNetworkConfigBuffer != null && aOsNetworkConfigBuffer.Length > 0)
                                        {
                                            using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("Network/Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + ".log"))
                                            {
                                                BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                aWriter.Write(aOsNetworkConfigBuffer);
                                                aWriter.Flush();
                                            }
                                        }
                                    }
                                }

                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                // Domains are fetched once for the whole cluster after the server
                                // loop; aErrorText stays empty when all pages were read.
                                aErrorText = GetAllDomains(aClusterNode, aGatewayDomainList);
                            }

                            // NetworkWriter is built even when anError is set, then with empty
                            // lists, because its GetErrorsText is still needed for Errors.log.
                            NetworkWriter aNetworkWriter = new NetworkWriter(aGatewayNetworkConfigList, aGatewayDomainList);

                            Byte[] aBuffer = null;
                            // Errors.log is written only if at least one of the three error
                            // strings is non-empty. Encoding.ASCII turns any non-ASCII character,
                            // for example in a node name, into a question mark in this and the
                            // following text entries.
                            if (!String.IsNullOrEmpty(aPrimaryInterfaceCountErrorText) || !String.IsNullOrEmpty(aErrorText) || !String.IsNullOrEmpty(aErrorForEachServer))
                            {
                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                aBuffer = Encoding.ASCII.GetBytes(aNetworkWriter.GetErrorsText(aPrimaryInterfaceCountErrorText, aErrorText, aErrorForEachServer));
                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("Network/Errors.log"))
                                {
                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                    aWriter.Write(aBuffer);
                                    aWriter.Flush();
                                }
                            }

                            // The three summary entries need collected network data and are
                            // skipped when anError is set; GetNetworksText receives the gateway
                            // cluster node, which is non-null whenever this block runs.
                            if (!anError)
                            {
                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                // Nodes.log, Networks.log and Filesystems.log are all rendered by
                                // NetworkWriter from the tuples and the domain list collected
                                // above.
                                aBuffer = Encoding.ASCII.GetBytes(aNetworkWriter.GetNodesText());
                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("Network/Nodes.log"))
                                {
                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                    aWriter.Write(aBuffer);
                                    aWriter.Flush();
                                }

                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                aBuffer = Encoding.ASCII.GetBytes(aNetworkWriter.GetNetworksText(aClusterNode.GatewayClusterNode));
                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("Network/Networks.log"))
                                {
                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                    aWriter.Write(aBuffer);
                                    aWriter.Flush();
                                }

                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                aBuffer = Encoding.ASCII.GetBytes(aNetworkWriter.GetFilesystemsText());
                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("Network/Filesystems.log"))
                                {
                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                    aWriter.Write(aBuffer);
                                    aWriter.Flush();
                                }

                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                            }

                            // Alerts are gathered from the cluster, then per server from the
                            // server itself, its object store node and its gateway node, one line
                            // per reason using the reason's string form. Powered-off servers are
                            // included here.
                            String anAlertText = "";
                            if (aClusterNode.AlertReasons.Count > 0)
                            {
                                foreach (AlertReason aAlertReason in aClusterNode.AlertReasons)
                                {
                                    anAlertText += aAlertReason + Environment.NewLine;
                                }
                            }

                            foreach (ServerNode aServerNode in aClusterNode.ServerNodeList.Values)
                            {
                                if (aServerNode.AlertReasons.Count > 0)
                                {
                                    foreach (AlertReason aAlertReason in aServerNode.AlertReasons)
                                    {
                                        anAlertText += aAlertReason + Environment.NewLine;
                                    }
                                }

                                if (aServerNode.ObjectStoreNode != null && aServerNode.ObjectStoreNode.AlertReasons.Count > 0)
                                {
                                    foreach (AlertReason aAlertReason in aServerNode.ObjectStoreNode.AlertReasons)
                                    {
                                        anAlertText += aAlertReason + Environment.NewLine;
                                    }
                                }

                                if (aServerNode.GatewayNode != null && aServerNode.GatewayNode.AlertReasons.Count > 0)
                                {
                                    foreach (AlertReason aAlertReason in aServerNode.GatewayNode.AlertReasons)
                                    {
                                        anAlertText += aAlertReason + Environment.NewLine;
                                    }
                                }
                            }

                            // Alerts.log is created only when at least one reason was found
                            // anywhere.
                            if (!String.IsNullOrEmpty(anAlertText))
                            {
                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                Byte[] anAlertBuffer = Encoding.ASCII.GetBytes(anAlertText);
                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("SystemInfo/Alerts.log"))
                                {
                                    BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                    aWriter.Write(anAlertBuffer);
                                    aWriter.Flush();
                                }
                            }

                            // Extended info adds nine OS information sections per server under
                            // SystemInfo/, plus SystemInfo/Errors.log when anything failed.
                            if (myExtendedInfo.IsChecked == true)
                            {
                                myBusyIndicator.BusyContent = "Reading system info...";
                                String aErrorForEachInfoSection = "";
                                if (anError == false)
                                {
                                    // The delegate captures aArchive and aErrorForEachInfoSection,
                                    // so it appends to the same archive and error string as the
                                    // surrounding code. A section buffer is written whenever it
                                    // has content, even if the call also reported an error, to
                                    // SystemInfo/Name|PrivateAddress/Section.log.
                                    Action<ServerNode, GatewayOsInformationType, String> anInfoFunction = delegate(ServerNode serverNode, GatewayOsInformationType infoType, String infoText)
                                    {
                                        Byte[] aOsInformationBuffer = null;
                                        String aErrorText1 = GetOsInformation(aClusterNode, serverNode, infoType, ref aOsInformationBuffer);
                                        if (aErrorText1.Length > 0)
                                        {
                                            String aServerInfoText = "- " + serverNode.Name + ": ";
                                            // Error lines read like - node1: GetOsInformation/Pci:
                                            // ErrorCode: X, one per failed section.
                                            aErrorForEachInfoSection += aServerInfoText + "GetOsInformation/" + infoText + ": " + aErrorText1 + Environment.NewLine;
                                        }

                                        if (aOsInformationBuffer != null && aOsInformationBuffer.Length > 0)
                                        {
                                            using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("SystemInfo/" + serverNode.Name + "|" + serverNode.PrivateAddress + "/" + infoText + ".log"))
                                            {
                                                BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                                aWriter.Write(aOsInformationBuffer);
                                                aWriter.Flush();
                                            }
                                        }
                                    };

                                    // Unlike the network loop, powered-off and unresponsive
                                    // servers here only add an error line; there is no list to
                                    // keep in step.
                                    foreach (ServerNode aServerNode in aClusterNode.ServerNodeList.Values)
                                    {
                                        String aServerNameText = "- " + aServerNode.Name + ": ";
                                        if (aServerNode.IsPowerOff)
                                        {
                                            aErrorForEachInfoSection += aServerNameText + "power is off" + Environment.NewLine;
                                        }
                                        else if (aServerNode.GatewayNode != null && !aServerNode.GatewayNode.Management.IsResponding)
                                        {
                                            aErrorForEachInfoSection += aServerNameText + "not responding" + Environment.NewLine;
                                        }
                                        else
                                        {
                                            // Each of the nine sections has its own cancel check,
                                            // so a Cancel click stops after the section in
                                            // progress. The check after the last section marks the
                                            // server canceled and ends the loop over servers.
                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Pci, "Pci");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.ProcFs, "Procfs");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Partitions, "Partitions");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Sar, "Sar");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Ethtool, "Ethtool");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Netstat, "Netstat");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Ps, "Ps");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Dmesg, "Dmesg");
                                            }

                                            if (!myIsCancling)
                                            {
                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                anInfoFunction(aServerNode, GatewayOsInformationType.Iostat, "Iostat");
                                            }

                                            if (myIsCancling)
                                            {
                                                aErrorForEachInfoSection += aServerNameText + "canceled" + Environment.NewLine;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // aErrorText is reused here: the domain errors from the network
                                // section are dropped and replaced by the structural errors
                                // followed by a blank line, then the per-section errors.
                                aErrorText = "";
                                if (!string.IsNullOrEmpty(aPrimaryInterfaceCountErrorText))
                                {
                                    // When the structural errors are non-empty, anError is also
                                    // set and the server loop above was skipped, so the entry then
                                    // holds only those structural errors.
                                    aErrorText = aPrimaryInterfaceCountErrorText + Environment.NewLine;
                                }

                                if (!string.IsNullOrEmpty(aErrorForEachInfoSection))
                                {
                                    aErrorText += aErrorForEachInfoSection;
                                }

                                if (!String.IsNullOrEmpty(aErrorText))
                                {
                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    Byte[] aSystemInfoErrorBuffer = Encoding.ASCII.GetBytes(aErrorText);
                                    using (ZipArchiveEntry aZipFile = aArchive.CreateEntry("SystemInfo/Errors.log"))
                                    {
                                        BinaryWriter aWriter = new BinaryWriter(aZipFile.Open());
                                        aWriter.Write(aSystemInfoErrorBuffer);
                                        aWriter.Flush();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception anException)
                {
                    // Any exception ends the cluster collection at that point and is only traced.
                    // The user sees no message, and the final text still reads Logs saved unless
                    // the run was canceled.
                    Trace.WriteLine("[SupportWindow::OnSaveFile::clusterNode != null] " + anException);
                }

                // A canceled run deletes the archive. This happens after the using blocks have
                // closed the file, so the open stream does not block the delete.
                if (myIsCancling)
                {
                    File.Delete(aFullPath);
                }
            }
            else
            {
                // The single-server path keeps the same archive settings and entry names. Every
                // read is capped at MaxFileLogSize regardless of license, Collect full log is
                // ignored, and there are no config, network, alert or system-info entries.
                ServerNode aServerNode = myBaseNode as ServerNode;
                if (aServerNode != null)
                {
                    String aFullPath = string.Empty;
                    try
                    {
                        // The same sanitizer is used for the server name, giving Support-Name.zip
                        // when the name field is empty or invalid.
                        String aServerName = IsFilenameValid(myFilename.Text) ? myFilename.Text : GetSanitizedClusterName(aServerNode.Name);
                        aFullPath = Path.Combine(aFolderBrowserDialog.SelectedPath, "Support-" + aServerName + ".zip");

                        using (Stream aFileStream = System.IO.File.Open(aFullPath, System.IO.FileMode.Create))
                        {
                            using (ZipArchive aArchive = new ZipArchive(aFileStream, ZipArchiveMode.Create, false, null, aDeflateSettings, aDefaultEncryptionSettings))
                            {
                                myBusyIndicator.BusyContent = "Reading log files...";

                                // Here both thread dump requests depend on extended info, with the
                                // same wait of about two seconds. A cancel during the wait skips
                                // the second request but not the log sections, whose own per-file
                                // checks then stop each loop.
                                if (myExtendedInfo.IsChecked == true)
                                {
                                    StatusMonitor.BootstrapManagement.GenerateThreadDump(aServerNode.ServerName, SoftwareComponent.Integrated);

                                    DateTime aThreadDumpWaitTo = DateTime.Now.AddMilliseconds(2000);
                                    for (int i = 0; i < 20 && aThreadDumpWaitTo > DateTime.Now && !myIsCancling; i++)
                                    {
                                        Thread.Sleep(100);
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    }

                                    if (!myIsCancling)
                                    {
                                        StatusMonitor.BootstrapManagement.GenerateThreadDump(aServerNode.ServerName, SoftwareComponent.Integrated);
                                    }
                                }

                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();

                                // OS logs are filtered by the chosen UTC day range here, unlike
                                // the cluster path, which takes every OS log file.
                                List<LogFile> aLogFileList = GetLogList(LogTarget.OS, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                int anIndex = 1;
                                if (aLogFileList != null)
                                {
                                    foreach (LogFile aFile in aLogFileList)
                                    {
                                        if (myIsCancling)
                                        {
                                            break;
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        string aLogFilename = "";
                                        // With a fixed cap, every file over MaxFileLogSize is
                                        // marked _cut, and the label always matches what ReadLog
                                        // keeps.
                                        if (aFile.Length > MaxFileLogSize)
                                        {
                                            aLogFilename = "Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + anIndex + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                        }
                                        else
                                        {
                                            aLogFilename = "Linux/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + anIndex + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                        }

                                        using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                        {
                                            using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                            {
                                                // MaxFileLogSize applies even when the license is a
                                                // debug license, because no license is consulted in
                                                // this path.
                                                ReadLog(aWriter, LogTarget.OS, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                aWriter.Flush();
                                            }
                                        }

                                        anIndex++;
                                    }
                                }

                                {
                                    // Same bootstrap lookback of at least seven days before To as
                                    // in the cluster path.
                                    List<LogFile> aBootstrapLogList = GetLogList(LogTarget.Bootstrap, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, aLogFromDate < aLogToDate.AddDays(-7) ? aLogFromDate : aLogToDate.AddDays(-7), aLogToDate, aServerNode.ServerName);
                                    if (aBootstrapLogList != null)
                                    {
                                        foreach (LogFile aFile in aBootstrapLogList)
                                        {
                                            if (myIsCancling)
                                            {
                                                break;
                                            }

                                            Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                            string aLogFilename = "";
                                            if (aFile.Length > MaxFileLogSize)
                                            {
                                                aLogFilename = "Bootstrap/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                            }
                                            else
                                            {
                                                aLogFilename = "Bootstrap/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                            }

                                            using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                            {
                                                using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                {
                                                    ReadLog(aWriter, LogTarget.Bootstrap, TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                    aWriter.Flush();
                                                }
                                            }
                                        }
                                    }

                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                    {
                                        // Storage and gateway logs are requested without checking
                                        // the license. A failed listing yields null and simply
                                        // writes no entries.
                                        List<LogFile> aStorageLogList = GetLogList(LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                        if (aStorageLogList != null)
                                        {
                                            foreach (LogFile aFile in aStorageLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                string aLogFilename = "";
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "StorageTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "StorageTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        List<LogFile> aStorageStatisticsLogList = GetLogList(LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                        if (aStorageStatisticsLogList != null)
                                        {
                                            foreach (LogFile aFile in aStorageStatisticsLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                string aLogFilename = "";
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "StorageStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "StorageStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.ObjectStore, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        // aLogFileList is reused for gateway traffic logs, which
                                        // are requested from aServerNode.ServerName itself rather
                                        // than from a gateway node.
                                        aLogFileList = GetLogList(LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                        if (aLogFileList != null)
                                        {
                                            foreach (LogFile aFile in aLogFileList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                string aLogFilename = "";
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "GatewayTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "GatewayTraffic/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }

                                        Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                        // Gateway statistics are the last section of the server
                                        // path; no configs or system info follow.
                                        List<LogFile> aGatewayStatisticsLogList = GetLogList(LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, aLogFromDate, aLogToDate, aServerNode.ServerName);
                                        if (aGatewayStatisticsLogList != null)
                                        {
                                            foreach (LogFile aFile in aGatewayStatisticsLogList)
                                            {
                                                if (myIsCancling)
                                                {
                                                    break;
                                                }

                                                Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                                                string aLogFilename = "";
                                                if (aFile.Length > MaxFileLogSize)
                                                {
                                                    aLogFilename = "GatewayStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + "_cut.log";
                                                }
                                                else
                                                {
                                                    aLogFilename = "GatewayStatistics/" + aServerNode.Name + "|" + aServerNode.PrivateAddress + "-" + aFile.Date.ToString("yyyy-MM-dd") + ".log";
                                                }

                                                using (ZipArchiveEntry aZipFile = aArchive.CreateEntry(aLogFilename))
                                                {
                                                    using (BinaryWriter aWriter = new BinaryWriter(aZipFile.Open()))
                                                    {
                                                        ReadLog(aWriter, LogTarget.Gateway, TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, (UInt32)aFile.Length, aFile.Date, myFileID, aServerNode.ServerName, MaxFileLogSize);
                                                        aWriter.Flush();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception anException)
                    {
                        // As in the cluster path, failures are only traced, and the file is
                        // removed below only if the run was canceled.
                        Trace.WriteLine("[SupportWindow::OnSaveFile] " + anException);
                    }

                    if (myIsCancling)
                    {
                        File.Delete(aFullPath);
                    }
                }
            }
            // The busy text is set just before the indicator is hidden. Save stays hidden and
            // Cancel is replaced by Close, so each window produces at most one archive.
            myBusyIndicator.BusyContent = myIsCancling ? "Read canceled" : "Logs saved";
            myBusyIndicator.Visibility = Visibility.Hidden;
            myCancelButton.Visibility = Visibility.Hidden;
            myCloseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads a configuration file with a single ReadConfigFile call at offset 0 into a 128 KiB
        /// buffer and returns a copy trimmed to the bytes written, so at most 131,072 bytes of a
        /// file come back. Returns null when the call reports an error or throws, and the callers
        /// then skip the entry.
        /// </summary>
        private Byte[] GetConfig(UInt32 theServerName, ConfigFile theConfigFile)
        {
            try
            {
                Byte[] aArea = new Byte[128 * 1024];
                UInt32 aBytesWritten = 0;
                UInt64 aCurrentPosition = 0;
                // Only ManagementErrorCode.None counts as success; any other code falls through to
                // the null return.
                if (StatusMonitor.BootstrapManagement.ReadConfigFile(theServerName, theConfigFile, 0, aArea, (UInt32)aArea.Length, out aBytesWritten, out aCurrentPosition) == ManagementErrorCode.None)
                {
                    // Copying into an exact-size array keeps the unused part of the 128 KiB buffer
                    // out of the zip entry; a 3,000-byte file gives a 3,000-byte result.
                    Byte[] aFileArea = new Byte[aBytesWritten];
                    System.Buffer.BlockCopy(aArea, 0, aFileArea, 0, (Int32)aBytesWritten);
                    return aFileArea;
                }
            }
            catch (Exception anException)
            {
                Trace.WriteLine("[SupportWindow::GetConfig] " + anException);
            }

            return null;
        }

        /// <summary>
        /// Lists a server's log files for one target and type and keeps those whose Date falls on a
        /// day between theFromDate and theToDate, both inclusive. Returns null when GetLogInfo
        /// reports an error or anything throws, and an empty list when nothing matches; callers
        /// skip a null list.
        /// </summary>
        private List<LogFile> GetLogList(LogTarget theTarget, TALDERIX.TALDERIXApp.ManagementAPI.LogType theLogType, DateTime theFromDate, DateTime theToDate, UInt32 theServerName)
        {
            List<LogFile> aRetval = null;
            try
            {
                List<LogFile> aLogFileList = new List<LogFile>();
                // The filtered list is only created on success, which is how a failed listing
                // (null) stays distinguishable from an empty one.
                if (StatusMonitor.BootstrapManagement.GetLogInfo(theServerName, theTarget, theLogType, aLogFileList) == ManagementErrorCode.None)
                {
                    aRetval = new List<LogFile>();
                    foreach (LogFile aFile in aLogFileList)
                    {
                        // Only the calendar day of each file is compared. With From = day 9 and To
                        // = day 15, both at 00:00, a file dated day 15 at 13:00 passes because its
                        // Date.Date is day 15 00:00. DateTime comparison ignores Kind, so the
                        // UTC-derived bounds are compared with the file dates exactly as given.
                        if (aFile.Date.Date >= theFromDate && aFile.Date.Date <= theToDate)
                        {
                            aRetval.Add(aFile);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Exceptions in the listing are swallowed without tracing, unlike in the other
            // helpers, so a failure shows only as a missing section.
            return aRetval;
        }

        /// <summary>
        /// Streams one log file into theWriter in chunks of up to 256 KiB through
        /// BootstrapManagement.ReadLog, using the position the server returns after each chunk.
        /// When theLogSize exceeds theMaxLogSize and every read succeeds, it writes exactly
        /// theMaxLogSize bytes: the start of the file until the position passes 25,000,000, then
        /// the end of the file for the rest of the budget. Errors and exceptions end the copy early
        /// and are only traced.
        /// </summary>
        private void ReadLog(BinaryWriter theWriter, LogTarget theTarget, TALDERIX.TALDERIXApp.ManagementAPI.LogType theLogType, UInt32 theLogSize, DateTime theLogDate, Guid theFileID, UInt32 theServerName, UInt32 theMaxLogSize)
        {
            try
            {
                // One 256 KiB buffer is reused for every chunk of the file.
                Byte[] aArea = new Byte[256 * 1024];
                UInt32 aWritten = 0;
                UInt64 aCurrentPosition = 0;
                UInt32 aReadBytes = 0;
                UInt32 aLogSize = theLogSize;
                // A file ID string is sent only for Traffic logs and only when theFileID is not
                // Guid.Empty; in every other case the ID is an empty string.
                String aFileID = (theFileID == Guid.Empty || theLogType != TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic) ? String.Empty : theFileID.ToString();

                Boolean doOnce = false;
                // doOnce marks a file that must be cut, and aLogSize then becomes the byte budget
                // instead of the file size.
                if (theLogSize > theMaxLogSize)
                {
                    doOnce = true;
                    aLogSize = theMaxLogSize;
                    // The position starts at 0 so the head of the file is read first.
                    aCurrentPosition = 0;
                }

                while (true)
                {
                    // The jump happens once, at the top of the first pass after the returned
                    // position exceeds 25,000,000. Example: a 300,000,000-byte file, cap
                    // 100,000,000, full 262,144-byte reads: after 96 reads the position is
                    // 25,165,824 and 74,834,176 bytes of budget remain, so reading resumes at
                    // 225,165,824 and ends exactly at the end of the file.
                    if (doOnce == true && aCurrentPosition > 25000000)
                    {
                        doOnce = false;
                        // theLogSize - aLogSize is the start of the last aLogSize bytes of the
                        // file, so the tail read from here exactly fills the remaining budget.
                        aCurrentPosition = theLogSize - aLogSize;
                        Trace.WriteLine("[SupportWindow::ReadLog] Start read end at " + aCurrentPosition);
                    }

                    // Each request asks for a full chunk or only the remaining budget, so the last
                    // request never asks for more than is left; with 100,000 bytes left it asks
                    // for 100,000.
                    UInt32 aToRead = ((aLogSize > 256 * 1024) ? (UInt32)(256 * 1024) : aLogSize);
                    // aCurrentPosition is both input and output: the server returns the position
                    // after the chunk, and that value drives the next request and the 25,000,000
                    // check above.
                    ManagementErrorCode anErrorCode = StatusMonitor.BootstrapManagement.ReadLog(theServerName, theTarget, theLogType, theLogDate, aCurrentPosition, aFileID, aArea, aToRead, out aWritten, out aCurrentPosition);
                    if (anErrorCode != ManagementErrorCode.None)
                    {
                        // A failed read stops this file only. The caller goes on with the next
                        // entry, and this entry keeps whatever bytes were already written.
                        Trace.WriteLine("[SupportWindow::ReadLog] " + anErrorCode.ToString());
                        break;
                    }

                    // Only the bytes actually returned are written, even when fewer came back than
                    // were requested.
                    theWriter.Write(aArea, 0, (Int32)aWritten);

                    aLogSize -= aWritten;
                    aReadBytes += aWritten;
                    // The copy ends when the budget reaches zero or a read returns nothing. This
                    // also stops a file that turns out shorter than its listed length.
                    if (aLogSize == 0 || aWritten == 0)
                    {
                        return;
                    }

                    // Between chunks the window may process events; the cancel flag is not checked
                    // inside this loop.
                    Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
                }
            }
            catch (Exception anException)
            {
                // An exception, for example from the writer, is traced and the method returns
                // normally, so the caller cannot tell a short copy from a full one.
                Trace.WriteLine("[SupportWindow::ReadLog] " + anException);
            }
        }

        /// <summary>
        /// Fetches one OS information section for a server through the gateway cluster API into
        /// theBuffer. Returns an empty string on success, ErrorCode plus the code on a reported
        /// failure, or Exception plus the exception text if the call throws. Callers test Length
        /// &gt; 0 to detect failure and, separately, write theBuffer whenever it is non-empty.
        /// </summary>
        private String GetOsInformation(ClusterNode theClusterNode, ServerNode theServerNode, GatewayOsInformationType theType, ref Byte[] theBuffer)
        {
            String aRetval = "";
            try
            {
                List<GatewayOsInformationSection> aList = new List<GatewayOsInformationSection>();
                ManagementError anError = theClusterNode.GatewayClusterNode.Cluster.GetOsInformation(theServerNode.ServerName, theType, aList, out theBuffer);
                if (anError.Code != ManagementErrorCode.None)
                {
                    Trace.WriteLine("[SupportWindow::GetOsInformation] " + String.Format("Failed to get os information from node {0}: {1}: {2}", theServerNode.NodeName, anError.Code, anError.Message));
                    aRetval = "ErrorCode: " + anError.Code;
                }
            }
            catch (Exception anException)
            {
                Trace.WriteLine("[SupportWindow::GetOsInformation] " + anException);
                aRetval = "Exception: " + anException.ToString();
            }

            return aRetval;
        }

        /// <summary>
        /// theGatewayNetworkConfig stays null unless the call reports None. The return value
        /// follows the same empty-or-message rule as GetOsInformation.
        /// </summary>
        private String GetServerNetworkConfig(ClusterNode theClusterNode, ServerNode theServerNode, out GatewayNetworkConfig theGatewayNetworkConfig)
        {
            // Both the return text and the out parameter are set at the start, so every exit path,
            // including the catch, leaves them defined.
            String aRetval = "";
            theGatewayNetworkConfig = null;
            try
            {
                GatewayNetworkConfig aGatewayNetworkConfig = new GatewayNetworkConfig();
                // The config object is filled in place by the call and handed out only when the
                // call reports None.
                ManagementError anError = theClusterNode.GatewayClusterNode.Cluster.GetServerNetworkConfig(theServerNode.ServerName, aGatewayNetworkConfig);
                if (anError.Code == ManagementErrorCode.None)
                {
                    theGatewayNetworkConfig = aGatewayNetworkConfig;
                }
                else
                {
                    Trace.WriteLine("[SupportWindow::GetServerNetworkConfigs] " + String.Format("Failed to get network config from node {0}: {1}: {2}", theServerNode.NodeName, anError.Code, anError.Message));
                    aRetval = "ErrorCode: " + anError.Code;
                }
            }
            catch (Exception anException)
            {
                Trace.WriteLine("[SupportWindow::GetServerNetworkConfigs] " + anException);
                aRetval = "Exception: " + anException.ToString();
            }

            return aRetval;
        }

        /// <summary>
        /// Reads all gateway domains page by page into theDomains, clearing it first. The first
        /// request asks for domain ID 1, each call returns the ID to request next, and the loop
        /// stops when that ID is not greater than the one just requested. Returns an empty string
        /// on full success, otherwise one line per failed page or exception; domains from pages
        /// read before a failure stay in the list.
        /// </summary>
        private String GetAllDomains(ClusterNode theClusterNode, List<GatewayDomain> theDomains)
        {
            String aRetval = "";
            try
            {
                theDomains.Clear();
                DomainManagement aDomainManagement = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
                // A missing domain management object is reported as a single error line, and no
                // request is made.
                if (aDomainManagement == null)
                {
                    return "- DomainManagement is null" + Environment.NewLine;
                }

                UInt32 aRequestedDomainId = 0;
                // Seeding the response with 1 makes the first pass request ID 1. Example: request
                // 1 returns a page and next ID 51; request 51 returns a page and 0; since 0 is not
                // above 51 the loop ends with both pages added.
                UInt32 aResponseDomainId = 1;

                ManagementErrorCode anErrorCode = ManagementErrorCode.None;

                do
                {
                    aRequestedDomainId = aResponseDomainId;
                    List<GatewayDomain> aLocalDomains = new List<GatewayDomain>();
                    // Each page is read into a fresh list and added only when the call reports
                    // None.
                    anErrorCode = aDomainManagement.GetDomains(aRequestedDomainId, aLocalDomains, out aResponseDomainId);
                    if (anErrorCode == ManagementErrorCode.None)
                    {
                        theDomains.AddRange(aLocalDomains);
                    }
                    else
                    {
                        // A failed page adds an error line but does not end the loop by itself;
                        // whether another request follows depends on the returned ID.
                        aRetval += "- ErrorCode: " + anErrorCode.ToString() + Environment.NewLine;
                    }
                }
                while (aResponseDomainId > aRequestedDomainId);
            }
            catch (Exception anException)
            {
                Trace.WriteLine("[SupportWindow::GetAllDomains] " + anException);
                // An exception ends the paging; its text is appended after any earlier page errors
                // rather than replacing them.
                aRetval += "- Exception: " + anException.ToString() + Environment.NewLine;
            }

            return aRetval;
        }

        /// <summary>
        /// Shows the inclusive length of the chosen range and blocks Save for a reversed range.
        /// aDays is the whole-day difference truncated toward zero, plus one: From = day 10 and To
        /// = day 16 give 7, the same day gives 1, and To one day before From gives 0, which is
        /// marked invalid. With either picker empty nothing changes here; OnSaveFile handles that
        /// case.
        /// </summary>
        private void OnDateSelectionChanged(Object theSender, System.Windows.Controls.SelectionChangedEventArgs theE)
        {
            if (myToDate.SelectedDate != null && myFromDate.SelectedDate != null)
            {
                // Truncation toward zero means a To that is earlier than From by less than one day
                // still counts as a one-day range.
                int aDays = (int)((DateTime)myToDate.SelectedDate).Subtract((DateTime)myFromDate.SelectedDate).TotalDays + 1;
                if (aDays <= 0)
                {
                    myDateRange.Text = "[invalid range]";
                    myFromDate.Background = Brushes.LightPink;
                    myToDate.Background = Brushes.LightPink;
                    // Disabling the button is the only guard against a reversed range, since
                    // OnSaveFile does not compare the two dates itself.
                    mySaveFileButton.IsEnabled = false;
                    return;
                }
                else
                {
                    // For the preset range this shows [range = 7 days]; the white backgrounds undo
                    // an earlier pink marking.
                    myDateRange.Text = "[range = " + aDays + " days]";
                    myFromDate.Background = Brushes.White;
                    myToDate.Background = Brushes.White;
                    // A corrected range enables Save again.
                    mySaveFileButton.IsEnabled = true;
                }
            }
        }


        /// <summary>
        /// Gives live feedback only, coloring the name field pink when OnSaveFile would reject it.
        /// </summary>
        private void OnFilenameTextChanged(Object theSender, System.Windows.Controls.TextChangedEventArgs theE)
        {
            Boolean anIsInvalid = false;
            if (String.IsNullOrWhiteSpace(myFilename.Text))
            {
                // Empty text counts as valid because OnSaveFile then uses the node name, but text
                // made only of whitespace is marked invalid.
                anIsInvalid = !String.IsNullOrEmpty(myFilename.Text);
            }
            else
            {
                // Any character from Path.GetInvalidFileNameChars, such as a slash or a colon on
                // Windows, marks the name invalid.
                anIsInvalid = myFilename.Text.IndexOfAny(Path.GetInvalidFileNameChars()) != -1;
            }

            // The background color is the only output; the Save button is not touched here.
            myFilename.Background = anIsInvalid ? Brushes.LightPink : Brushes.White;
        }

        /// <summary>
        /// Returns true only for non-blank text without invalid file name characters. It tests
        /// myFilename.Text, and every call in this class passes that same text.
        /// </summary>
        private bool IsFilenameValid(String theFilename)
        {
            if (String.IsNullOrWhiteSpace(myFilename.Text))
            {
                return false;
            }

            return myFilename.Text.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        private String GetSanitizedClusterName(String theClusterName)
        {
            // Splits the name at each invalid file name character, drops the empty pieces and
            // joins the rest with underscores: a/b:c becomes a_b_c and a//b becomes a_b. A name
            // made only of invalid characters yields an empty string, which gives Support-.zip.
            String[] anArray = theClusterName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries);
            String aJoinedString = String.Join("_", anArray);

            return aJoinedString;
        }

        /// <summary>
        /// Sets the flag before closing, so a save still running in OnSaveFile sees it at its next
        /// check, stops and deletes the archive.
        /// </summary>
        private void OnCancel(Object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            this.Close();
        }

        /// <summary>
        /// Sets the same flag as Cancel before closing, so closing through this button during a
        /// save also stops and discards that save.
        /// </summary>
        private void OnClose(Object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            this.Close();
        }

        /// <summary>
        /// Sets the flag when the window is closing by any route this handler is attached to, so a
        /// collection still running stops at its next check and deletes its archive.
        /// </summary>
        private void OnWindowClosed(Object theSender, WindowPreviewClosedEventArgs theE)
        {
            myIsCancling = true;
        }
    }
}
