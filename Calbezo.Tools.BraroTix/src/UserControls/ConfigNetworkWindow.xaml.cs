/*
 * Runs a list of network configuration tasks against a cluster from a dialog. When there is at
 * least one task, it first takes each listed server's gateway offline and brings it back online
 * afterwards. Pressing confirm does all the work on the UI thread: TakeOffline waits for the
 * gateways to drain, then each task delegate runs on a background task, then BringOnline runs.
 * Every wait loop calls Common.DoEvents so that button clicks are still handled. The loops share
 * two pieces of state: myIsCanceling, which any of them checks in order to stop, and
 * myFailedNodeList, whose gateways are skipped by later stages. The confirm button's caption
 * selects what a click does: start, cancel or close.
 */
using Calbezo.Tools.BraroTix.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using Calbezo.Tools.BraroTix.Properties;
using TALDERIX.TALDERIXApp.ManagementAPI;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ConfigNetworkWindow : RadWindow
    {
        /// <summary>
        /// Set by the Cancel caption, OnClose and OnPreviewClosed. Those handlers run while the
        /// long loops are pumping messages through Common.DoEvents, and the loops test this flag to
        /// stop early.
        /// </summary>
        private volatile bool myIsCanceling = false;
        /// <summary>
        /// Starts true and is cleared only at the end of OnClose, so IsCanceled reports false only
        /// when the window was closed through OnClose.
        /// </summary>
        private volatile bool myIsCanceled = true;
        /// <summary>
        /// Gateways that failed to go offline, failed to come online, or belong to a server whose
        /// task did not end OK. A listed gateway is not waited on, and BringOnline marks it SKIPPED
        /// and leaves it offline.
        /// </summary>
        private List<BaseNode> myFailedNodeList = new List<BaseNode>();
        private string myConfirmTitle;
        private ClusterNode myClusterNode;

        /// <summary>
        /// Counts every supplied task, with or without a server, that ended OK. It is compared with
        /// myTasks.Count to choose the summary text.
        /// </summary>
        internal int NumberOfTasksOk;
        
        private List<NetworkTask> myTasks;

        /// <summary>
        /// This list and myBringOnlineTasks are filled together, one entry each per server whose
        /// gateway was not offline at construction, so both hold the servers in the same order.
        /// </summary>
        private List<Tuple<NetworkTaskViewModel, ServerNode>> myTakeOfflineTasks = new List<Tuple<NetworkTaskViewModel, ServerNode>>();
        private List<Tuple<NetworkTaskViewModel, ServerNode>> myBringOnlineTasks = new List<Tuple<NetworkTaskViewModel, ServerNode>>();

        internal ConfigNetworkWindow(string theTitle, string theConfirmTitle, ClusterNode theClusterNode, List<ServerNode> theServerNodes, List<NetworkTask> theTasks)
        {
            InitializeComponent();

            myConfirmTitle = theConfirmTitle;
            myClusterNode = theClusterNode;
            myTasks = theTasks;

            List<NetworkTaskViewModel> aUiTaskList = new List<NetworkTaskViewModel>();

            // Gateways are cycled only when there is at least one task. With no tasks, no offline
            // or online rows are created.
            if (theTasks.Count > 0)
            {
                foreach (ServerNode aServerNode in theServerNodes)
                {
                    if (aServerNode.GatewayNode.Management.NodeState != NodeState.Offline)
                    {
                        NetworkTaskViewModel aTakeOfflineTask = new NetworkTaskViewModel();
                        aTakeOfflineTask.SetDescription("Take gateway offline on node " + aServerNode.NodeName);
                        NetworkTaskViewModel aBringOnlineTask = new NetworkTaskViewModel();
                        aBringOnlineTask.SetDescription("Bring gateway online on node " + aServerNode.NodeName);

                        myTakeOfflineTasks.Add(new Tuple<NetworkTaskViewModel, ServerNode>(aTakeOfflineTask, aServerNode));
                        myBringOnlineTasks.Add(new Tuple<NetworkTaskViewModel, ServerNode>(aBringOnlineTask, aServerNode));

                        aUiTaskList.Add(aTakeOfflineTask);
                    }
                }
            }

            // Display order is: take-offline rows, then the supplied tasks, then bring-online
            // rows. This matches the order in which OnSummaryConfirm processes them.
            foreach (NetworkTask aNetworkTask in theTasks)
            {
                aUiTaskList.Add(aNetworkTask.ViewModel);
            }

            foreach (Tuple<NetworkTaskViewModel, ServerNode> aTuple in myBringOnlineTasks)
            {
                aUiTaskList.Add(aTuple.Item1);
            }

            // Nothing to run, so the first click just closes the window instead of starting an
            // empty run.
            if (aUiTaskList.Count == 0)
            {
                mySummaryConfirmButton.Content = "Close";
            }

            Header = theTitle;
            myNetworkTaskItems.ItemsSource = aUiTaskList;
            myConfigureResultText.Text = "";
            myBusyIndicator.IsBusy = false;
        }

        internal bool IsCanceled
        {
            get
            {
                return myIsCanceled;
            }
        }

        /// <summary>
        /// Closing also raises myIsCanceling, which stops any wait loop that is still pumping
        /// messages.
        /// </summary>
        private void OnSummaryCancel(object theSender, RoutedEventArgs theE)
        {
            OnClose(theSender, theE);
        }

        /// <summary>
        /// The button's caption decides the action. While a run is in progress the caption is
        /// "Cancel", and a second click reaches this handler again through Common.DoEvents inside
        /// the running invocation. That click only sets the flag, and the outer invocation sees it
        /// in its next loop check.
        /// </summary>
        private void OnSummaryConfirm(object theSender, RoutedEventArgs theE)
        {
            string aCurrentValue = mySummaryConfirmButton.Content as string;

            if ("Cancel".Equals(aCurrentValue))
            {
                myIsCanceling = true;
            }
            else if ("Close".Equals(aCurrentValue))
            {
                OnClose(theSender, theE);
            }
            else
            {
                // The warning is shown only when gateways will go offline. If the user declines,
                // the method returns with the caption unchanged, so the user can confirm again.
                if (myTakeOfflineTasks.Count > 0)
                {
                    ConfirmWindow aWindow =
                        new ConfirmWindow(myClusterNode.Name,
                        myConfirmTitle,
                        "One or more gateway(s) will be taken offline. This can cause clients to lose their connection to the cluster. Do you want to continue?");
                    aWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    aWindow.Owner = Application.Current.MainWindow;
                    aWindow.ShowDialog();
                    if (!aWindow.IsConfirm)
                        return;
                }

                myBusyIndicator.IsBusy = true;
                // The caption changes before any work starts, so clicks handled during the
                // DoEvents calls below take the cancel branch.
                mySummaryConfirmButton.Content = "Cancel";

                TakeOffline();
                myBusyIndicator.BusyContent = "";

                // After a cancel, take-offline rows that never got a status are shown as SKIPPED.
                // Rows that already show OK or an error keep them.
                if (myIsCanceling)
                {
                    SkipRemainingServers(myTakeOfflineTasks);
                }

                int aOkCount = 0;
                int aErrorCount = 0;
                List<NetworkTaskResult> aPreviousResults = new List<NetworkTaskResult>();

                // Tasks run one at a time in list order. Each delegate receives the results of all
                // earlier tasks, including skipped ones, through aPreviousResults.
                foreach (NetworkTask aTask in myTasks)
                {
                    NetworkTaskResult aResult = new NetworkTaskResult();

                    // SKIPPED is the result kept when the run is canceling and the task had no
                    // status yet.
                    aResult.Status = NetworkTaskStatus.SKIPPED;

                    // A task whose view model already carries a status is not executed; that
                    // status is reused as its result.
                    if (aTask.ViewModel.Status != NetworkTaskStatus.None)
                    {
                        aResult.Status = aTask.ViewModel.Status;
                    }
                    else if (!myIsCanceling)
                    {
                        aResult = ExecuteTask(aTask, aPreviousResults);
                    }

                    if (aResult.Status == NetworkTaskStatus.OK)
                    {
                        NumberOfTasksOk++;
                    }

                    // Only tasks bound to a server count toward the per-node summary. A failed
                    // server task puts its gateway into myFailedNodeList, so BringOnline leaves
                    // that gateway offline and marks its row SKIPPED.
                    if (aTask.Server != null)
                    {
                        if (aResult.Status == NetworkTaskStatus.OK)
                        {
                            aOkCount++;
                        }
                        else
                        {
                            aErrorCount++;
                            if (!myFailedNodeList.Contains(aTask.Server.GatewayNode))
                                myFailedNodeList.Add(aTask.Server.GatewayNode);
                        }
                    }

                    aTask.ViewModel.SetStatus(aResult.Status, aResult.ErrorMsg);
                    aPreviousResults.Add(aResult);
                }

                // The online stage is skipped entirely after a cancel. Gateways taken offline then
                // stay offline, and their bring-online rows become SKIPPED below.
                if (!myIsCanceling)
                {
                    if (myBringOnlineTasks.Count > 0)
                    {
                        SleepNonBlocking();
                    }
                    BringOnline();
                    myBusyIndicator.BusyContent = "";
                }

                if (myIsCanceling)
                {
                    SkipRemainingServers(myBringOnlineTasks);
                }

                myBusyIndicator.IsBusy = false;
                mySummaryConfirmButton.Content = "Close";

                // Example: three server tasks where two end OK and one errors. NumberOfTasksOk is
                // 2, which is less than 3, and aOkCount is 2, so the text reads "2 node(s)
                // configured and 1 node(s) failed with configuration". If a task without a server
                // fails while every server task succeeds, the text reads "N node(s) configured and
                // 0 node(s) failed".
                if (myIsCanceling)
                {
                    myConfigureResultText.Text = "Configuration canceled";
                }
                else if (NumberOfTasksOk < myTasks.Count)
                {
                    if (aOkCount == 0)
                    {
                        myConfigureResultText.Text = "Configuration failed";
                    }
                    else
                    {
                        myConfigureResultText.Text = "" + aOkCount + " node(s) configured and " + aErrorCount + " node(s) failed with configuration";
                    }
                }
                else
                {
                    myConfigureResultText.Text = "Configuration completed successfully!";
                }
            }
        }


        /// <summary>
        /// Starts the delegate on the thread pool with a cancellation token, then polls every 50 ms
        /// while pumping messages so a Cancel click can be handled. After a cancel the token is
        /// signalled, but aTask.Result still blocks, without pumping, until the delegate returns.
        /// Prompt return therefore depends on the delegate observing ct.
        /// </summary>
        private NetworkTaskResult ExecuteTask(NetworkTask theTask, List<NetworkTaskResult> thePreviousResults)
        {
            CancellationTokenSource aCancelTokenSource = new CancellationTokenSource();
            CancellationToken ct = aCancelTokenSource.Token;

            Task<NetworkTaskResult> aTask = Task<NetworkTaskResult>.Factory.StartNew(() =>
                {
                    return theTask.TaskDelegate(ct, thePreviousResults, myClusterNode, theTask.Server, theTask.Args);
                }, aCancelTokenSource.Token);

            while (!aTask.IsCompleted && !aTask.IsFaulted)
            {
                if (myIsCanceling)
                {
                    break;
                }

                Common.DoEvents();
                Thread.Sleep(50);
            }

            if (myIsCanceling)
            {
                aCancelTokenSource.Cancel();
            }

            try
            {
                // Result rethrows the delegate's exception wrapped in AggregateException. It also
                // throws if the task was canceled before it started running.
                return aTask.Result;
            }
            catch (AggregateException aException)
            {
                NetworkTaskResult aErrorResult = new NetworkTaskResult();
                aErrorResult.Status = NetworkTaskStatus.ERROR;
                // The inner exception's message is preferred because the wrapper's own message is
                // generic.
                aErrorResult.ErrorMsg = aException.InnerException != null ? aException.InnerException.Message : aException.Message;
                return aErrorResult;
            }
        }

        private void OnLoaded(object theSender, RoutedEventArgs theE)
        {
        }

        /// <summary>
        /// Raising myIsCanceling before Close stops any loop that is still running. myIsCanceled is
        /// cleared only after Close returns.
        /// </summary>
        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCanceling = true;
            Close();
            myIsCanceled = false;
        }

        /// <summary>
        /// Closing the window by any route also flags cancellation, so pumping loops exit instead
        /// of continuing after close.
        /// </summary>
        private void OnPreviewClosed(object sender, WindowPreviewClosedEventArgs e)
        {
            myIsCanceling = true;
        }
        /// <summary>
        /// Works in two phases. It first issues TakeNodeOfflineBegin for every gateway and collects
        /// the returned sequence numbers. It then polls TakeNodeOfflineEnd for all of them until
        /// each completes or fails. Finally it pauses briefly and waits for the gateways to report
        /// Offline and finish draining.
        /// </summary>
        private void TakeOffline()
        {
            if (myTakeOfflineTasks.Count == 0)
                return;

            Dictionary<GatewayNode, Tuple<NetworkTaskViewModel, ulong>> aWaitList = new Dictionary<GatewayNode, Tuple<NetworkTaskViewModel, ulong>>();

            myBusyIndicator.BusyContent = "Taking gateways offline...";

            foreach (Tuple<NetworkTaskViewModel, ServerNode> aTuple in myTakeOfflineTasks)
            {
                GatewayNode aGatewayNode = aTuple.Item2.GatewayNode;
                // A gateway that is already offline gets no command and no wait-list entry.
                // WaitForGatewayOffline later marks its row OK.
                if (aGatewayNode == null || aGatewayNode.Management.NodeState == NodeState.Offline)
                {
                    continue;
                }

                ulong aRequiredSeqNumber;
                ServerNode aServerNode = aGatewayNode.ParentNode as ServerNode;
                // The out sequence number identifies this request. It is stored with the row and
                // later passed to TakeNodeOfflineEnd.
                ManagementErrorCode result = ((ClusterNode)aServerNode.ParentNode).GatewayClusterNode.Cluster.TakeNodeOfflineBegin(aServerNode.ServerName, true, true, out aRequiredSeqNumber);

                // Pending is the expected reply from Begin. Any other code means the request was
                // not accepted.
                if (result != ManagementErrorCode.Pending)
                {
                    Trace.WriteLine("[TakeOffline] - Failed to take node " + aGatewayNode.Name + " offline... error: " + result);

                    // A gateway already listed as failed keeps its existing row status.
                    if (myFailedNodeList.Contains(aGatewayNode))
                        continue;

                    aTuple.Item1.SetErrorStatus("Failed to take offline");
                    myFailedNodeList.Add(aGatewayNode);

                    continue;
                }

                aWaitList.Add(aGatewayNode, new Tuple<NetworkTaskViewModel, ulong>(aTuple.Item1, aRequiredSeqNumber));
            }

            if (myIsCanceling)
                return;

            // Now wait for nodes to go offline
            do
            {
                // take copy for safety
                foreach (KeyValuePair<GatewayNode, Tuple<NetworkTaskViewModel, ulong>> aDictItem in new Dictionary<GatewayNode, Tuple<NetworkTaskViewModel, ulong>>(aWaitList))
                {
                    // Entries are removed from aWaitList inside this loop. Removing them from a
                    // dictionary while it is being enumerated would throw
                    // InvalidOperationException.
                    GatewayNode aGwNode = aDictItem.Key;

                    if (myFailedNodeList.Contains(aGwNode))
                    {
                        aWaitList.Remove(aGwNode);
                        continue;
                    }

                    // Pending means the request is still in progress and will be retried on the
                    // next pass. None means success. Any other code marks the gateway failed.
                    ManagementErrorCode aResult = ((ClusterNode)((ServerNode)aGwNode.ParentNode).ParentNode).GatewayClusterNode.Cluster.TakeNodeOfflineEnd(aDictItem.Value.Item2, Settings.Default.DiskTimeoutTime);

                    if (aResult == ManagementErrorCode.Pending)
                    {
                        continue;
                    }

                    if (aResult == ManagementErrorCode.None)
                    {
                        aWaitList.Remove(aGwNode);
                        continue;
                    }

                    Trace.WriteLine("[TakeOffline] - Failed to take gateway node " + aDictItem.Key.Name + " offline... error: " + aResult);
                    aDictItem.Value.Item1.SetErrorStatus("Failed to take offline");
                    myFailedNodeList.Add(aGwNode);

                    aWaitList.Remove(aGwNode);
                }

                // Keeps going until every entry has resolved or a cancel arrives. There is no
                // sleep here, only the timeout passed to TakeNodeOfflineEnd.
                Common.DoEvents();
            } while (aWaitList.Count > 0 && !myIsCanceling);

            if (myIsCanceling)
                return;

            SleepNonBlocking();
            WaitForGatewayOffline();
        }

        /// <summary>
        /// Has three stages. It first polls until every non-failed gateway reports Offline, marking
        /// rows OK as they do. It then polls until the total dirty blocks and files across those
        /// gateways reach zero. Finally it waits up to about two more seconds. Each stage ends
        /// early on cancel.
        /// </summary>
        private void WaitForGatewayOffline()
        {
            // Wait for all gateways to be ready
            bool allReady = false;
            do
            {
                allReady = true;
                foreach (Tuple<NetworkTaskViewModel, ServerNode> aServerTuple in myTakeOfflineTasks)
                {
                    GatewayNode aGatewayNode = aServerTuple.Item2.GatewayNode;
                    if (myFailedNodeList.Contains(aGatewayNode) || aGatewayNode == null)
                        continue;

                    if (aGatewayNode.Management.NodeState == NodeState.Offline)
                    {
                        aServerTuple.Item1.SetStatus(NetworkTaskStatus.OK);
                    }
                    else
                    {
                        allReady = false;
                    }
                }

                Common.DoEvents();
                Thread.Sleep(50);
            } while (!myIsCanceling && !allReady);

            if (myIsCanceling)
                return;

            ulong aTotalFileDirty = 0;
            ulong aTotalBlocksDirty = 0;
            ulong aOldFileDirty = 0;
            ulong aOldBlocksDirty = 0;

            // wait for all dirty blocks / files to be handled
            do
            {
                aTotalBlocksDirty = 0;
                aTotalFileDirty = 0;

                foreach (Tuple<NetworkTaskViewModel, ServerNode> aServerTuple in myTakeOfflineTasks)
                {
                    GatewayNode aGatewayNode = aServerTuple.Item2.GatewayNode;
                    if (myFailedNodeList.Contains(aGatewayNode) || aGatewayNode == null)
                        continue;

                    aTotalBlocksDirty += aGatewayNode.Status.CacheDirtyBlocks;
                    aTotalFileDirty += aGatewayNode.Status.FilesDirty;
                }

                // Both previous totals start at zero, so the text changes only when the totals
                // move. Example: a first poll with 120 blocks and 3 files shows "Draining node...
                // 120 blocks and 3 files", and it updates again only when either count changes.
                if (aOldFileDirty != aTotalFileDirty || aOldBlocksDirty != aTotalBlocksDirty)
                {
                    aOldFileDirty = aTotalFileDirty;
                    aOldBlocksDirty = aTotalBlocksDirty;

                    myBusyIndicator.BusyContent =
                        "Draining node... " + aTotalBlocksDirty + " blocks and " + aTotalFileDirty + " files";
                }

                Common.DoEvents();
                Thread.Sleep(50);
            } while (!myIsCanceling && (aTotalBlocksDirty > 0 || aTotalFileDirty > 0));

            // The loop ends at whichever comes first: the 2000 ms deadline, 100 passes of a 20 ms
            // sleep, or a cancel.
            DateTime aDelayTime = DateTime.Now.AddMilliseconds(2000);
            for (int aIndex = 0; aIndex < 100; aIndex++)
            {
                if (myIsCanceling)
                    break;

                if (aDelayTime <= DateTime.Now)
                    break;

                Common.DoEvents();
                Thread.Sleep(20);
            }

        }

        /// <summary>
        /// Issues TakeNodeOnlineBegin for every eligible gateway, then waits on each
        /// TakeNodeOnlineEnd in turn. It then pauses and polls until the gateways respond and
        /// report Online.
        /// </summary>
        private void BringOnline()
        {
            if (myBringOnlineTasks.Count == 0)
                return;

            myBusyIndicator.BusyContent = "Bringing gateways online...";

            Dictionary<GatewayNode, Tuple<NetworkTaskViewModel, ulong>> aWaitList = new Dictionary<GatewayNode, Tuple<NetworkTaskViewModel, ulong>>();

            // issue all commands first, otherwise some commands may fail because others are pending.
            foreach (Tuple<NetworkTaskViewModel, ServerNode> aTuple in myBringOnlineTasks)
            {
                GatewayNode aGatewayNode = aTuple.Item2.GatewayNode;
                // This covers gateways that failed to go offline or whose server task failed.
                if (myFailedNodeList.Contains(aGatewayNode))
                {
                    aTuple.Item1.SetStatus(NetworkTaskStatus.SKIPPED);
                    continue;
                }

                // A gateway already Online gets no command and no wait-list entry.
                // WaitForGatewayOnline marks its row OK.
                if (aGatewayNode != null && aGatewayNode.Management.NodeState != NodeState.Online)
                {
                    ulong aRequiredSeqNumber;
                    ServerNode aServerNode = aGatewayNode.ParentNode as ServerNode;
                    ManagementErrorCode result = ((ClusterNode)aServerNode.ParentNode).GatewayClusterNode.Cluster.TakeNodeOnlineBegin(aServerNode.ServerName, out aRequiredSeqNumber);
                    if (result == ManagementErrorCode.Pending)
                    {
                        aWaitList.Add(aGatewayNode, new Tuple<NetworkTaskViewModel, ulong>(aTuple.Item1, aRequiredSeqNumber));
                    }
                    else
                    {
                        Trace.WriteLine("Error while bringing node online: " + aGatewayNode.Name + " error: " + result);
                        aTuple.Item1.SetErrorStatus("Failed to bring online");
                        myFailedNodeList.Add(aGatewayNode);
                    }
                }

                Common.DoEvents();
            }


            // Gateways are completed one at a time. The inner loop spins on TakeNodeOnlineEnd
            // while pumping messages and does not test myIsCanceling, so a cancel takes effect
            // only after every End call returns a code other than Pending.
            foreach (KeyValuePair<GatewayNode, Tuple<NetworkTaskViewModel, ulong>> aDictItem in aWaitList)
            {
                GatewayNode aGatewayNodeParam = aDictItem.Key;

                ManagementErrorCode myResult = ManagementErrorCode.Pending;

                do
                {
                    Common.DoEvents();
                    myResult = ((ClusterNode)((ServerNode)aGatewayNodeParam.ParentNode).ParentNode).GatewayClusterNode.Cluster.TakeNodeOnlineEnd(aDictItem.Value.Item2, Settings.Default.DiskTimeoutTime);
                }
                while (myResult == ManagementErrorCode.Pending);

                if (myResult != ManagementErrorCode.None)
                {
                    Trace.WriteLine("Error while bringing node online: " + aGatewayNodeParam.Name + " error: " + myResult);
                    aDictItem.Value.Item1.SetErrorStatus("Failed to bring online");
                    myFailedNodeList.Add(aGatewayNodeParam);
                }
                else
                {
                    Common.DoEvents();
                }

            }

            SleepNonBlocking();

            WaitForGatewayOnline();

        }

        /// <summary>
        /// A gateway counts as ready only when it is responding and in the Online state. The loop
        /// polls every 50 ms with no limit other than a cancel.
        /// </summary>
        private void WaitForGatewayOnline()
        {
            bool aReadyState;
            do
            {
                aReadyState = true;
                foreach (Tuple<NetworkTaskViewModel, ServerNode> aServerTuple in myBringOnlineTasks)
                {
                    GatewayNode aGatewayNode = aServerTuple.Item2.GatewayNode;
                    if (myFailedNodeList.Contains(aGatewayNode) || aGatewayNode == null)
                        continue;

                    if (aGatewayNode.Management.IsResponding && aGatewayNode.Management.NodeState == NodeState.Online)
                    {
                        aServerTuple.Item1.SetStatus(NetworkTaskStatus.OK);
                    }
                    else
                    {
                        aReadyState = false;
                    }
                }

                Common.DoEvents();
                Thread.Sleep(50);
            }
            // wait for all gateways to become active again
            while (!myIsCanceling && !aReadyState);
        }

        /// <summary>
        /// Pauses for about 250 ms in 50 ms slices, pumping messages between them, for at most five
        /// passes. It does not check for a cancel.
        /// </summary>
        private void SleepNonBlocking()
        {
            DateTime aDelayTime = DateTime.Now.AddMilliseconds(250);
            for (int aIndex = 0; aIndex < 5; aIndex++)
            {
                if (aDelayTime <= DateTime.Now)
                    break;

                Thread.Sleep(50);
                Common.DoEvents();
            }
        }

        /// <summary>
        /// Only rows with no status yet are changed, so rows that already show OK or an error keep
        /// them.
        /// </summary>
        private void SkipRemainingServers(List<Tuple<NetworkTaskViewModel, ServerNode>> theServerTasks)
        {
            foreach (Tuple<NetworkTaskViewModel, ServerNode> aTuple in theServerTasks)
            {
                NetworkTaskViewModel aViewModel = aTuple.Item1;
                if (aViewModel.Status == NetworkTaskStatus.None)
                {
                    aViewModel.SetStatus(NetworkTaskStatus.SKIPPED);
                }
            }
        }

        private void OnCheckBoxChecked(object theSender, RoutedEventArgs theE)
        {
            // Marking the event handled stops the Checked routed event from bubbling further up
            // the element tree.
            theE.Handled = true;
        }
    }
    /// <summary>
    /// Couples a task delegate, its argument object and an optional server with the view-model row
    /// that shows the task. A null Server leaves the task out of the per-node counts and the
    /// failed-gateway list. The shorter constructors use an empty description.
    /// </summary>
    internal class NetworkTask
    {
        internal NetworkTaskViewModel ViewModel { get; set; }
        internal NetworkTaskDelegate TaskDelegate { get; set; }
        internal ServerNode Server { get; set; }
        internal object Args { get; set; }

        internal NetworkTask(NetworkTaskDelegate theTaskDelegate, object theArgs) : this("", theTaskDelegate, null, theArgs) { }
        internal NetworkTask(NetworkTaskDelegate theTaskDelegate, ServerNode theServerNode, object theArgs) : this("", theTaskDelegate, theServerNode, theArgs) { }
        internal NetworkTask(string theDescription, NetworkTaskDelegate theTaskDelegate, ServerNode theServerNode, object theArgs)
        {
            ViewModel = new NetworkTaskViewModel();
            Server = theServerNode;
            TaskDelegate = theTaskDelegate;
            Args = theArgs;
            ViewModel.SetDescription(theDescription);
        }
    }

    /// <summary>
    /// Defaults to status None with an empty message. ExecuteTask's error path and the SKIPPED
    /// default in OnSummaryConfirm overwrite these values.
    /// </summary>
    internal class NetworkTaskResult
    {
        internal NetworkTaskStatus Status { get; set; }
        internal String ErrorMsg { get; set; }

        internal NetworkTaskResult()
        {
            Status = NetworkTaskStatus.None;
            ErrorMsg = "";
        }
    }
}
