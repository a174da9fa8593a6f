/*
 * Asks the user to confirm shutting down the selected server nodes and then carries out the
 * shutdown. The Yes/No choice drives whether the Shutdown button is enabled. OnShutdown starts
 * shutdown on each node, polls each started operation until it leaves Pending, and then waits
 * until the status monitor no longer finds any selected node by IP address. myIsCancling, set by
 * OnCancel after confirmation or by OnClose, ends those loops. SetupWording runs in the
 * constructor before any text that uses the singular or plural wording.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ConfirmShutdownWindow : RadWindow
    {
        #region Private Fields

        private ClusterNode myClusterNode;

        private readonly List<ServerNode> mySelectedServerNodes;

        /// <summary>
        /// Checked by the polling and waiting loops in OnShutdown; volatile makes each read see the
        /// latest value set by OnCancel or OnClose.
        /// </summary>
        private volatile bool myIsCancling;

        /// <summary>
        /// Filled once by SetupWording from the selected count and reused in every progress
        /// message.
        /// </summary>
        private string myNodeNounAccourdingToCount;
        private string myNodeParticipleAccourdingToCount;

        #endregion Private Fields

        #region Constructor
        internal ConfirmShutdownWindow(ClusterNode theCluster, List<ServerNode> theServerNodes, string theHeader)
        {
            InitializeComponent();

            myClusterNode = theCluster;
            mySelectedServerNodes = theServerNodes;
            Header = theHeader;

            SetupWording();
            
            // The dialog starts on No. OnConfirmSelectionChanged then enables Shutdown only while
            // Yes is selected.
            myNoConfirm.IsSelected = true;

            myBusyIndicator.Visibility = Visibility.Collapsed;
            // For example, two nodes give "2 nodes were selected for shutdown."
            myProgressText.Text = mySelectedServerNodes.Count + " " + myNodeNounAccourdingToCount + " " + myNodeParticipleAccourdingToCount + " selected for shutdown.";
        }
        #endregion Constructor
        /// <summary>
        /// One node gives "node" and "was"; zero or several nodes give "nodes" and "were".
        /// </summary>
        internal void SetupWording()
        {
            myNodeNounAccourdingToCount =      "node"   + (mySelectedServerNodes.Count == 1 ? "" : "s");
            myNodeParticipleAccourdingToCount = (mySelectedServerNodes.Count == 1 ? "was" : "were");
        }
        #region Private Methods

        private void OnShutdown(object theSender, RoutedEventArgs theE)
        {
            myShutdownButton.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = Visibility.Visible;

            myBusyIndicator.Visibility = Visibility.Visible;
            myBusyIndicator.IsBusy = true;
            myProgressText.Text = "Shutting down the " + myNodeNounAccourdingToCount + "...";

            // ShutdownNodeBegin returning Pending means the request started. Only those nodes
            // are kept, keyed by their operation key. A repeated key would make Add throw.
            Dictionary<ulong, uint> operations = new Dictionary<ulong,uint>();
            foreach (ServerNode aServerNode in mySelectedServerNodes)
            {
                ulong   key;
                // A node whose start call does not return Pending is only traced. It is still
                // checked in the wait loop below, which covers every selected node.
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode theErrorCode = StatusMonitor.BootstrapManagement.ShutdownNodeBegin((uint)aServerNode.ServerName, out key);
                if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
                {
                    Trace.WriteLine(string.Format("Error shuting down node: {0} error: {1}", aServerNode.NodeName, theErrorCode));
                }
                else
                {
                    operations.Add (key, (uint)aServerNode.ServerName);
                }
            }

            foreach(KeyValuePair<ulong, uint> operation in operations)
            {
                int index = 0;
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode theErrorCode;
                // Polls with the configured timeout while the result is still Pending. It
                // stops on cancel or after 100 calls.
                do
                {
                    index++;
                    Common.DoEvents();
                    // Each call passes the configured DiskTimeoutTime as its timeout, with at most
                    // 100 calls per operation.
                    theErrorCode = StatusMonitor.BootstrapManagement.ShutdownNodeEnd(operation.Key, (uint)Properties.Settings.Default.DiskTimeoutTime);
                }
                while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending
                    && !myIsCancling && index < 100);

                // A final result other than None is only traced, and the next operation is polled
                // either way.
                if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None || index >= 20)
                {
                    Trace.WriteLine(string.Format("Error shuting down node: {0} error: {1}", operation.Value, theErrorCode));
                }
            }

            myProgressText.Text = "Waiting for the " + myNodeNounAccourdingToCount + " to shutdown...";

            bool isAllDown = false;
            // Checks every 100 ms, and a node counts as down once the lookup by IP returns null.
            // Without cancel, the loop runs until every selected node is gone; DoEvents lets
            // Cancel and Close clicks reach the flag.
            do
            {
                Thread.Sleep(100);
                isAllDown = true;
                foreach (ServerNode aServerNode in mySelectedServerNodes)
                {
                    if (StatusMonitor.FindGlobalServerNode(aServerNode.IPAddress) != null)
                    {
                        isAllDown = false;
                    }
                }

                Common.DoEvents();
            }
            while (!myIsCancling && !isAllDown);

            myProgressText.Text = mySelectedServerNodes.Count + " " + myNodeNounAccourdingToCount + " " + myNodeParticipleAccourdingToCount + " shutdown.";

            myBusyIndicator.IsBusy = false;
            myBusyIndicator.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = Visibility.Collapsed;
            myCloseButton.Visibility = Visibility.Visible;
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            // Without a cluster, the confirm window gets an empty cluster id.
            string theClusterId = myClusterNode != null ? myClusterNode.Name : string.Empty;
            ConfirmWindow theConfirmWindow
                = new ConfirmWindow(theClusterId, "Cancel operation", "Some operations may still continue to exercise on the selected servers.\r\n\r\nAre you sure you want to continue?", "Yes", "No")
                      {
                          WindowStartupLocation = WindowStartupLocation.CenterOwner,
                          Owner = this
                      };

            theConfirmWindow.ShowDialog();

            // Cancel closes the window only after confirmation, and the flag stops OnShutdown's
            // loops if they are still running.
            if(theConfirmWindow.IsConfirm)
            {
                myIsCancling = true;
                Close();
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            Close();
        }

        private void OnConfirmSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            // The handler can run during InitializeComponent before these named fields are set, so
            // it checks for null first.
            if (myShutdownButton != null && myYesConfirm != null)
            {
                myShutdownButton.IsEnabled = myYesConfirm.IsSelected;
            }
        }

        #endregion Private Methods
    }
}
