using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using Calbezo.Tools.BraroTix.UserControls;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix
{
    /// <summary>
    /// The system tree on the left and the page of the selected item on the right. A worker thread
    /// refreshes the visible page every second and rebuilds the tree when the clusters change.
    /// </summary>
    public partial class MainWindow : RadWindow
    {
        internal RadTreeViewItem mySystemTreeViewItem;
        internal RadTreeViewItem myClusterGroupTreeViewItem;

        private readonly SystemNode mySystemNode;
        private volatile bool myUpdateThreadStop;
        /// <summary>
        /// The visible page's UpdateCallback, called by the update thread; null while no page
        /// shows.
        /// </summary>
        private volatile InvokeCallback myUpdateCallback;
        private object myShownTag;

        /// <summary>
        /// The system page's recent log keeps this many rows, read from this many bytes at the
        /// end of each log.
        /// </summary>
        private const int MaxRecentLogItems = 100;
        private const uint MaxRecentLogBytes = 16 * 1024;

        internal MainWindow(SystemNode theSystemNode)
        {
            InitializeComponent();
            mySystemNode = theSystemNode;
            Header = Common.ProductName;

            mySystemControl.MainWindow = this;
            mySystemControl.MainWindowClass = this;
            myServerClusterGroupControl.MainWindow = this;
            myServerClusterControl.MainWindow = this;
            myServerControl.MainWindow = this;
            myDiskControl.MainWindow = this;

            mySystemControl.myCheckUpdateStackPanel.Visibility = Visibility.Visible;
            mySystemControl.myAutomaticCheckBox.IsChecked = theSystemNode.UpdateEnable;

            BuildSystemTree(theSystemNode, true);

            new Thread(UpdateThread) { IsBackground = true }.Start();
        }

        /// <summary>
        /// System, then Storage with the discovered servers' page, each licensed cluster, its
        /// servers and their disks. The item of the page shown before stays selected unless
        /// theSelectSystemTreeView is set or it is gone; then System is selected.
        /// </summary>
        internal void BuildSystemTree(SystemNode theSystemNode, bool theSelectSystemTreeView)
        {
            try
            {
                object aSelectedTag = theSelectSystemTreeView ? theSystemNode : myShownTag;
                RadTreeViewItem aSelectItem = null;

                Func<ItemCollection, string, string, object, RadTreeViewItem> aAddTreeViewItem =
                    (ItemCollection theItems, string theTitle, string theImagePath, object theTag) =>
                    {
                        StackPanel aPanel = new StackPanel();
                        aPanel.Orientation = Orientation.Horizontal;
                        aPanel.Children.Add(Classes.Resources.GetImage20x20(theImagePath));
                        aPanel.Children.Add(new TextBlock { Text = theTitle, Margin = new Thickness(3, 0, 0, 0) });
                        var aTreeViewItem = new RadTreeViewItem { Header = aPanel, Tag = theTag, MinHeight = 21 };
                        theItems.Add(aTreeViewItem);
                        if (theTag == aSelectedTag)
                        {
                            aSelectItem = aTreeViewItem;
                        }
                        return aTreeViewItem;
                    };

                theSystemNode.RebuildChecksum = 0;
                mySystemTreeView.Items.Clear();
                mySystemTreeViewItem = aAddTreeViewItem(mySystemTreeView.Items, theSystemNode.Name, "black/World.png", theSystemNode);
                myClusterGroupTreeViewItem = aAddTreeViewItem(mySystemTreeViewItem.Items, "Storage", "black/IntegratedCluster.png", StatusMonitor.ServerNodeList);

                foreach (ClusterNode aClusterNode in theSystemNode.ClusterList)
                {
                    RadTreeViewItem aClusterItem = aAddTreeViewItem(myClusterGroupTreeViewItem.Items, aClusterNode.Name,
                        aClusterNode.GatewayClusterNode != null ? "black/GatewayCluster.png" : "black/ObjectStore.png", aClusterNode);

                    lock (aClusterNode.ServerNodeList)
                    {
                        foreach (ServerNode aServerNode in aClusterNode.ServerNodeList.Values)
                        {
                            RadTreeViewItem aServerItem = aAddTreeViewItem(aClusterItem.Items, aServerNode.Name,
                                aServerNode.GatewayNode != null ? "black/Gateway.png" : "black/ObjectStore.png", aServerNode);

                            if (aServerNode.ObjectStoreNode != null)
                            {
                                lock (aServerNode.ObjectStoreNode.DiskNodeList)
                                {
                                    foreach (DiskNode aDiskNode in aServerNode.ObjectStoreNode.DiskNodeList)
                                    {
                                        aAddTreeViewItem(aServerItem.Items, aDiskNode.Name, "black/Harddisk.png", aDiskNode);
                                    }
                                }
                            }

                            if (aServerNode.GatewayNode != null)
                            {
                                lock (aServerNode.GatewayNode.CacheNodeList)
                                {
                                    foreach (DiskNode aDiskNode in aServerNode.GatewayNode.CacheNodeList)
                                    {
                                        aAddTreeViewItem(aServerItem.Items, aDiskNode.Name, "black/Cache.png", aDiskNode);
                                    }
                                }
                            }
                        }
                    }
                    aClusterItem.IsExpanded = true;
                }

                mySystemTreeViewItem.IsExpanded = true;
                myClusterGroupTreeViewItem.IsExpanded = true;
                (aSelectItem ?? mySystemTreeViewItem).IsSelected = true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[MainWindow::BuildSystemTree] " + e);
            }
        }

        /// <summary>
        /// Shows the page of the selected item with the item's node as its Tag. Selecting the item
        /// of the page already shown, as a rebuilt tree does, leaves the page as it is.
        /// </summary>
        private void OnTreeViewSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                var aTreeViewItem = mySystemTreeView.SelectedItem as RadTreeViewItem;
                if (aTreeViewItem == null || aTreeViewItem.Tag == myShownTag)
                {
                    return;
                }

                myShownTag = aTreeViewItem.Tag;
                if (aTreeViewItem.Tag is SystemNode)
                {
                    ShowPage(mySystemControl, mySystemControl.UpdateCallback);
                    mySystemControl.ForceRedraw();
                }
                else if (aTreeViewItem == myClusterGroupTreeViewItem)
                {
                    ShowPage(myServerClusterGroupControl, myServerClusterGroupControl.UpdateCallback);
                    myServerClusterGroupControl.ForceRedraw();
                }
                else if (aTreeViewItem.Tag is ClusterNode)
                {
                    ShowPage(myServerClusterControl, myServerClusterControl.UpdateCallback);
                    myServerClusterControl.ForceRedraw((ClusterNode)myShownTag);
                }
                else if (aTreeViewItem.Tag is ServerNode)
                {
                    ShowPage(myServerControl, myServerControl.UpdateCallback);
                    myServerControl.ForceRedraw((ServerNode)myShownTag);
                }
                else if (aTreeViewItem.Tag is DiskNode)
                {
                    ShowPage(myDiskControl, myDiskControl.UpdateCallback);
                    myDiskControl.ForceRedraw();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[MainWindow::OnTreeViewSelectionChanged] " + e);
            }
        }

        private void ShowPage(UserControl thePage, InvokeCallback theUpdateCallback)
        {
            foreach (UIElement aPage in myPageGrid.Children)
            {
                aPage.Visibility = Visibility.Collapsed;
            }
            thePage.Tag = myShownTag;
            thePage.Visibility = Visibility.Visible;
            myUpdateCallback = theUpdateCallback;
        }

        /// <summary>
        /// Collects the recent log at start and every minute, and each second rebuilds the tree
        /// if needed and updates the visible page. The first collection, and the update check,
        /// wait 5 seconds for the discovery to find the servers.
        /// </summary>
        private void UpdateThread()
        {
            for (int aPass = 0; !myUpdateThreadStop; aPass++)
            {
                try
                {
                    if (aPass % 60 == 5)
                    {
                        CollectLogs();
                    }

                    // The automatic update check, when enabled, once the servers' versions are known.
                    if (aPass == 5 && !mySystemControl.LoadUpdateDocumentAndCurrentVersions(mySystemNode, false))
                    {
                        Dispatcher.Invoke(new InvokeCallback(mySystemControl.ShowDownloadUpdate));
                    }

                    Dispatcher.Invoke(new InvokeCallback(InvokeUpdate));

                    InvokeCallback aUpdateCallback = myUpdateCallback;
                    if (aUpdateCallback != null)
                    {
                        aUpdateCallback();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("[MainWindow::UpdateThread] " + e);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Runs on the UI thread. The tree is rebuilt when a licence import asked for it or when a
        /// cluster's servers or disks changed. A gateway node's COS storage conflict opens
        /// CosConflictWindow unless its cluster ignores the conflict.
        /// </summary>
        private void InvokeUpdate()
        {
            bool aIsChanged = mySystemNode.RebuildChecksum != 0;
            foreach (ClusterNode aClusterNode in mySystemNode.ClusterList.ToArray())
            {
                // Both sums are compared, so every cluster stores its new values.
                aIsChanged |= IsClusterChanged(aClusterNode);

                bool aIsCosConflict;
                lock (aClusterNode.ServerNodeList)
                {
                    aIsCosConflict = aClusterNode.ServerNodeList.Values.Any(theNode => theNode.GatewayNode != null && theNode.GatewayNode.Status.CosStorageConflict);
                }
                GatewayClusterNode aGatewayClusterNode = aClusterNode.GatewayClusterNode;
                if (aGatewayClusterNode != null && !aGatewayClusterNode.IgnoreCosClusterIdentifierConflict && aIsCosConflict)
                {
                    var aCosConflictWindow = new CosConflictWindow(aClusterNode) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
                    aCosConflictWindow.ShowDialog();
                    // Closed without an override, the conflict is not offered again.
                    if (!aCosConflictWindow.Success)
                    {
                        aGatewayClusterNode.IgnoreCosClusterIdentifierConflict = true;
                    }
                }
            }

            if (aIsChanged)
            {
                BuildSystemTree(mySystemNode, false);
            }
        }

        /// <summary>
        /// Sums the servers' rebuild checksums and disk counts per part of the cluster, keeps the
        /// sums in the cluster and tells whether either differs from the one kept before.
        /// </summary>
        private static bool IsClusterChanged(ClusterNode theClusterNode)
        {
            long aObjectStoreChecksum = theClusterNode.ServerNodeList.Count;
            long aGatewayChecksum = 0;
            lock (theClusterNode.ServerNodeList)
            {
                foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
                {
                    if (aServerNode.ObjectStoreNode != null)
                    {
                        aObjectStoreChecksum += aServerNode.ObjectStoreNode.RebuildChecksum + aServerNode.ObjectStoreNode.DiskNodeList.Count;
                    }
                    if (aServerNode.GatewayNode != null)
                    {
                        aGatewayChecksum += aServerNode.GatewayNode.RebuildChecksum + aServerNode.GatewayNode.CacheNodeList.Count;
                    }
                }
            }

            bool aIsChanged = aObjectStoreChecksum != theClusterNode.MainWindowObjectStoreClusterChecksum ||
                              aGatewayChecksum != theClusterNode.MainWindowGatewayClusterChecksum;
            theClusterNode.MainWindowObjectStoreClusterChecksum = aObjectStoreChecksum;
            theClusterNode.MainWindowGatewayClusterChecksum = aGatewayChecksum;
            return aIsChanged;
        }

        /// <summary>
        /// Reads the end of the newest traffic log of each responding server, for each part of
        /// each licensed cluster, as the cluster log page does, and keeps the newest rows in
        /// SystemNode.LogItems for the system page. Debug rows are kept only where the log page
        /// keeps them.
        /// </summary>
        private void CollectLogs()
        {
            var aLogItems = new List<LogItem>();
            long aLogChecksum = 0;
            foreach (ClusterNode aClusterNode in mySystemNode.ClusterList.ToArray())
            {
                var aLogTargets = new List<LogTarget>();
                if (aClusterNode.ObjectStoreClusterNode != null)
                {
                    aLogTargets.Add(LogTarget.ObjectStore);
                }
                if (aClusterNode.GatewayClusterNode != null)
                {
                    aLogTargets.Add(LogTarget.Gateway);
                }

                ServerNode[] aServerNodes;
                lock (aClusterNode.ServerNodeList)
                {
                    aServerNodes = aClusterNode.ServerNodeList.Values.ToArray();
                }

                foreach (ServerNode aServerNode in aServerNodes.Where(theNode => theNode.IsResponding))
                {
                    foreach (LogTarget aLogTarget in aLogTargets)
                    {
                        var aLogFiles = new List<LogFile>();
                        if (StatusMonitor.BootstrapManagement.GetLogInfo(aServerNode.ServerName, aLogTarget, LogType.Traffic, aLogFiles) != ManagementErrorCode.None || aLogFiles.Count == 0)
                        {
                            continue;
                        }

                        LogFile aLogFile = aLogFiles.OrderBy(theFile => theFile.Date).Last();
                        ulong aFileOffset = (ulong)Math.Max(0, aLogFile.Length - MaxRecentLogBytes);
                        ulong aFutureHandle;
                        ulong aNextFileOffset;
                        uint aBytesRead;
                        byte[] aLogData = new byte[MaxRecentLogBytes];

                        // A request that is not accepted leaves no handle, and ReadLogEnd then fails.
                        StatusMonitor.BootstrapManagement.ReadLogBegin(aServerNode.ServerName, aLogTarget, LogType.Traffic, aLogFile.Date, aFileOffset, "", MaxRecentLogBytes, out aFutureHandle);
                        if (StatusMonitor.BootstrapManagement.ReadLogEnd(aFutureHandle, Settings.Default.LogTimeout, aLogData, MaxRecentLogBytes, out aBytesRead, out aNextFileOffset) != ManagementErrorCode.None)
                        {
                            continue;
                        }

                        string[] aRows = Encoding.UTF8.GetString(aLogData, 0, (int)aBytesRead).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        // A read from inside the file starts mid-row, so its first piece is dropped.
                        for (int aIndex = aFileOffset > 0 ? 1 : 0; aIndex < aRows.Length; aIndex++)
                        {
                            var aLogItem = new LogItem(aLogTarget, LogType.Traffic, aLogFile.Date, new IPAddress(aServerNode.IPAddress), aRows[aIndex]);
                            if (aLogItem.Level != LogLevel.Debug || aClusterNode.License.IsDebug || aClusterNode.IsLevel2SupportModeEnable)
                            {
                                aLogItems.Add(aLogItem);
                                aLogChecksum += aRows[aIndex].GetHashCode();
                            }
                        }
                    }
                }
            }

            aLogItems.Sort();
            lock (mySystemNode.LogItems)
            {
                mySystemNode.LogItems.Clear();
                mySystemNode.LogItems.AddRange(aLogItems.Take(MaxRecentLogItems));
                mySystemNode.LogChecksum = aLogChecksum;
                mySystemNode.HasCollectedLogs = true;
            }
        }

        private void OnNetworkInterface(object theSender, RoutedEventArgs theE)
        {
            new NetworkInterfaceWindow(mySystemNode, true) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this }.ShowDialog();
        }

        private void OnEula(object theSender, RoutedEventArgs theE)
        {
            new EulaWindow(true) { Owner = this }.ShowDialog();
        }

        private void OnWindowClosed(object theSender, WindowClosedEventArgs theE)
        {
            myUpdateThreadStop = true;
        }
    }
}
