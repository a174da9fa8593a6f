/*
 * A dialog that, on Update, reads the version entries from a zip package. For each selected node
 * in turn it uploads the package on a worker task while pumping UI events, then asks the bootstrap
 * service to apply it and notes when the command was sent. It then polls until every started
 * node's discovery report is newer than its command and shows no update in progress. Cancel and
 * Close set a shared volatile flag that these loops check, because DoEvents lets those click
 * handlers run inside OnUpdate. Counts and per-node failures end up in the progress text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Uploads a software package to the given nodes and applies it through the bootstrap
    /// service, then waits until each node reports that its update has finished. Unless old
    /// software is allowed, a node is left alone when it already runs a newer version of a part
    /// the package holds.
    /// </summary>
    public partial class UpdateFirmwareWindow : RadWindow
    {
        #region Private Fields

        /// <summary>
        /// Path of the zip package: ReadPackageVersions opens it and each node's UploadFirmwareFile
        /// receives it.
        /// </summary>
        private readonly string myFirmwareFile;
        private readonly List<ServerNode> mySelectedServerNodes;
        /// <summary>
        /// When true, IsNewerInstalled is never consulted, so a node may receive an older version
        /// than it runs.
        /// </summary>
        private readonly bool myAllowOldFirmware;

        /// <summary>
        /// Written by the click handlers while OnUpdate's loops are still on the stack, since those
        /// loops pump events with DoEvents.
        /// </summary>
        private volatile bool myIsCancling;

        /// <summary>
        /// Versions read from the package. Null means that part is not in it.
        /// </summary>
        private Classes.Version myObjectStoreFirmwareVersion;
        private Classes.Version myGatewayFirmwareVersion;
        private Classes.Version myBootstrapFirmwareVersion;

        #endregion Private Fields

        #region Constructor
        internal UpdateFirmwareWindow(string theFirmwareFile, List<ServerNode> theServerNodes, bool theAllowOldFirmware)
        {
            InitializeComponent();

            myFirmwareFile = theFirmwareFile;
            // Items of the callers' grids that were not server nodes arrive as null.
            mySelectedServerNodes = theServerNodes.FindAll(theNode => theNode != null);
            myAllowOldFirmware = theAllowOldFirmware;

            // Hidden until Update starts work; OnUpdate shows it again and hides it at the end.
            myBusyIndicator.Visibility = Visibility.Collapsed;
            myFileText.Text = "Software: " + Path.GetFileName(myFirmwareFile);
            // With 1 node this reads "1 node was selected for update."; with 3, "3 nodes were
            // selected for update."
            myProgressText.Text = mySelectedServerNodes.Count + " node" + (mySelectedServerNodes.Count == 1 ? " was" : "s were") + " selected for update.";
        }
        #endregion Constructor

        #region Private Methods

        private void OnUpdate(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // A file that is not a readable zip throws here and ends in the catch below; a zip
                // without any of the three Version entries gives false instead.
                if (!ReadPackageVersions())
                {
                    myProgressText.Text = "Invalid software package.";
                    return;
                }

                // While work runs only Cancel is visible; Close comes back at the end unless the
                // run was cancelled.
                myUpdateButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Collapsed;
                myCancelButton.Visibility = Visibility.Visible;
                myBusyIndicator.Visibility = Visibility.Visible;
                myBusyIndicator.IsBusy = true;

                // Nodes whose update was started, with the time the command was sent.
                Dictionary<ServerNode, DateTime> updating = new Dictionary<ServerNode, DateTime>();
                List<string> failures = new List<string>();
                foreach (ServerNode aServerNode in mySelectedServerNodes)
                {
                    // Cancel only stops new nodes from being started; commands already sent keep
                    // running on their servers.
                    if (myIsCancling)
                        break;

                    if (!myAllowOldFirmware && IsNewerInstalled(aServerNode))
                    {
                        failures.Add(aServerNode.Name + ": newer software installed");
                        continue;
                    }

                    myBusyIndicator.BusyContent = "Uploading software to " + aServerNode.Address;
                    // The upload runs on a pool thread and the loop pumps messages every 20 ms, so
                    // the window stays responsive and Cancel can be clicked; if the task faults,
                    // t.Result rethrows and the catch below handles it.
                    var t = Task<TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode>.Factory.StartNew(() => aServerNode.UploadFirmwareFile(myFirmwareFile));
                    while (!t.IsCompleted && !t.IsFaulted)
                    {
                        Thread.Sleep(20);
                        Common.DoEvents();
                    }
                    var res = t.Result;
                    if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(string.Format("[UpdateFirmwareWindow::OnUpdate] - Upload software node: {0} error: {1}", aServerNode.ServerName, res));
                        failures.Add(aServerNode.Name + ": upload failed: " + res);
                        continue;
                    }

                    myBusyIndicator.BusyContent = "Applying software on " + aServerNode.Address;
                    // The time is taken before the command is sent, so any discovery report that
                    // arrives afterwards counts as newer.
                    DateTime commandTime = DateTime.Now;
                    res = StatusMonitor.BootstrapManagement.UpdateFirmware(aServerNode.ServerName);
                    if (res != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Trace.WriteLine(string.Format("[UpdateFirmwareWindow::OnUpdate] - Update software node: {0} error: {1}", aServerNode.ServerName, res));
                        failures.Add(aServerNode.Name + ": applying software failed: " + res);
                        continue;
                    }
                    // Only nodes whose apply command succeeded are waited on and counted as
                    // updated.
                    updating.Add(aServerNode, commandTime);
                }

                // A node is done once a discovery report newer than its command shows no update in
                // progress. The node is looked up again by management address, because a restart
                // may replace its entry. Only cancel ends the wait early.
                myBusyIndicator.BusyContent = "Waiting for the update to finish...";
                bool isAllDone = false;
                // With no started nodes the first pass finds nothing pending and leaves after one
                // 100 ms sleep.
                while (!myIsCancling && !isAllDone)
                {
                    Thread.Sleep(100);
                    Common.DoEvents();

                    isAllDone = true;
                    foreach (KeyValuePair<ServerNode, DateTime> update in updating)
                    {
                        ServerNode sn = StatusMonitor.FindGlobalServerNode(update.Key.IPAddress);
                        // For a command sent at t=0, a report from t=-1 s is still pending, as is
                        // a report from t=5 s with UpdateInProgress set; a report from t=20 s
                        // without it marks the node done.
                        if (sn == null || sn.LastBootstrapUpdateTime <= update.Value || sn.UpdateInProgress)
                        {
                            isAllDone = false;
                        }
                    }
                }

                // The window has already been closed by OnCancel or OnClose, so this return also
                // skips the button reset below.
                if (myIsCancling)
                    return;

                // With 3 selected nodes of which 2 were started, this reads "2 of 3 nodes
                // updated."
                myProgressText.Text = updating.Count + " of " + mySelectedServerNodes.Count + " node" + (mySelectedServerNodes.Count == 1 ? "" : "s") + " updated.";
                if (failures.Count > 0)
                {
                    // Each failure goes on its own line below the summary.
                    myProgressText.Text += Environment.NewLine + string.Join(Environment.NewLine, failures);
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole run, and nodes already started are not waited for.
                Trace.WriteLine("[UpdateFirmwareWindow::OnUpdate] " + e);
                myProgressText.Text = "Software update failed: " + e.Message;
            }

            // Reached after success, an invalid package or an exception, but not after a cancel.
            myBusyIndicator.IsBusy = false;
            myBusyIndicator.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = Visibility.Collapsed;
            myCloseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reads the Version entries of the package, as ConfigServerWindow does. False when the
        /// package holds none.
        /// </summary>
        private bool ReadPackageVersions()
        {
            // Cleared first, so a part that is missing now is not judged by a version from an
            // earlier read.
            myObjectStoreFirmwareVersion = null;
            myGatewayFirmwareVersion = null;
            myBootstrapFirmwareVersion = null;

            using (ZipArchive archive = ZipFile.OpenRead(myFirmwareFile))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // The names must match exactly, including case; every other entry is skipped
                    // without being read.
                    if (entry.FullName != "ObjectStore/Linux64/Version" && entry.FullName != "Gateway/Linux64/Version" && entry.FullName != "Bootstrap/Linux64/Version")
                        continue;

                    string entryStr;
                    // The entry is read as ASCII and trimmed, so a trailing line break does not
                    // reach Version.Parse.
                    using (var reader = new StreamReader(entry.Open(), System.Text.Encoding.ASCII))
                    {
                        entryStr = reader.ReadToEnd();
                    }

                    if (entry.FullName == "ObjectStore/Linux64/Version")
                        myObjectStoreFirmwareVersion = Classes.Version.Parse(entryStr.Trim());
                    else if (entry.FullName == "Gateway/Linux64/Version")
                        myGatewayFirmwareVersion = Classes.Version.Parse(entryStr.Trim());
                    else
                        myBootstrapFirmwareVersion = Classes.Version.Parse(entryStr.Trim());
                }
            }
            // A package holding only the Gateway entry is valid, and only the gateway version is
            // compared later.
            return myObjectStoreFirmwareVersion != null || myGatewayFirmwareVersion != null || myBootstrapFirmwareVersion != null;
        }

        private bool IsNewerInstalled(ServerNode theServerNode)
        {
            // A part counts only if the package holds it, and the comparison is strict: a node
            // running the same version is still updated.
            return (myObjectStoreFirmwareVersion != null && theServerNode.StorageVersion > myObjectStoreFirmwareVersion)
                || (myGatewayFirmwareVersion != null && theServerNode.GatewayVersion > myGatewayFirmwareVersion)
                || (myBootstrapFirmwareVersion != null && theServerNode.BootstrapVersion > myBootstrapFirmwareVersion);
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            // The dialog title falls back to the product name when the window header is not a
            // string.
            ConfirmWindow theConfirmWindow
                = new ConfirmWindow(Header as string ?? Common.ProductName, "Cancel operation", "Updates already started continue on the servers.\r\n\r\nAre you sure you want to continue?", "Yes", "No")
                      {
                          WindowStartupLocation = WindowStartupLocation.CenterOwner,
                          Owner = this
                      };

            theConfirmWindow.ShowDialog();

            // The flag is set before Close so that OnUpdate's loops stop at their next check.
            if (theConfirmWindow.IsConfirm)
            {
                myIsCancling = true;
                Close();
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            // The Close button is hidden while an update runs, so setting the flag here matters
            // only if OnUpdate is still on the stack.
            myIsCancling = true;
            Close();
        }

        #endregion Private Methods
    }
}
