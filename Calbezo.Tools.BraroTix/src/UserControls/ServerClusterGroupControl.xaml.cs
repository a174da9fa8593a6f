/*
 * Drives three grids on a tabbed control: discovered server nodes not yet in a cluster, the known
 * clusters, and each clustered node's clock offset. UpdateCallback marshals InvokeUpdate onto the
 * control's dispatcher. InvokeUpdate rebuilds only the lists whose tab is selected. The server and
 * cluster lists are rebuilt only when a summed hash checksum differs from the one stored after the
 * last rebuild. The grids are bound to plain Lists, which raise no change notifications, so every
 * rebuild ends with Rebind. The button handlers act on the rows selected in the uninitialized grid
 * and open modal dialogs owned by MainWindow.
 */
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using TALDERIX.TALDERIXApp.ManagementAPI;
using Microsoft.Win32;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;

namespace Calbezo.Tools.BraroTix.UserControls
{
   public partial class ServerClusterGroupControl : UserControl
   {
      /// <summary>
      /// Gives InvokeUpdate a delegate type that Dispatcher.Invoke accepts.
      /// </summary>
      private delegate void InvokeCallback();

      /// <summary>
      /// Owner for the modal dialogs opened by the handlers; the host assigns it.
      /// </summary>
      internal RadWindow MainWindow;
      /// <summary>
      /// These two start at 0, so an empty node or cluster list sums to 0 and causes no rebuild,
      /// which is harmless because the bound lists also start empty.
      /// </summary>
      private long myServerListChecksum;
      private long myClusterListChecksum;
      private List<ServerNode> myServerList;
      private List<ClusterItem> myClusterItemList;
      private List<TimeItem> myTimeItemList;

      /// <summary>
      /// When set, the clock list is rebuilt even while the clock tab is not selected.
      /// </summary>
      private bool myForceRedraw = false;

      public ServerClusterGroupControl()
      {
         this.InitializeComponent();

         this.myServerList = new List<ServerNode>();
         this.myClusterItemList = new List<ClusterItem>();

         // The grids hold references to these exact list instances, so the lists are cleared and
         // refilled in place, never replaced.
         this.myUninitializedGridView.ItemsSource = this.myServerList;
         this.myClusterGridView.ItemsSource = this.myClusterItemList;

         this.myTimeItemList = new List<TimeItem>();
         this.myTimeGridView.DataContext = this.myTimeItemList;

      }

      internal void UpdateCallback()
      {
         try
         {
            InvokeCallback callback = InvokeUpdate;
            // Dispatcher.Invoke runs InvokeUpdate on the UI thread and blocks the caller until it
            // finishes; exceptions reaching here are only logged.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, callback);
         }
         catch (Exception e)
         {
            Trace.WriteLine("[ServerClusterGroupControl::UpdateCallback] " + e);
         }
      }

      internal void InvokeUpdate()
      {
         try
         {
            SystemNode localSystemNode = StatusMonitor.SystemNode;

            // Each tab's data is refreshed only while that tab is visible, so hidden tabs keep
            // their last contents.
            if (this.myMaintenanceTab.IsSelected)
            {
               bool isEnabled = false;
               // The loop only tests whether the cluster list has any element: the maintenance
               // panel is enabled when at least one cluster exists.
               foreach (var clusterNode in localSystemNode.ClusterList)
               {
                  isEnabled = true;
               }

               this.myMaintenanceDockPanel.IsEnabled = isEnabled;

               // update uninitialized node list
               {
                  // Sums hashes of the fields the grid shows plus the bootstrap start ticks. A
                  // node being added, removed or changing any of these makes the sum differ, and
                  // only then is the list rebuilt.
                  long listFixedChecksum = 0;
                  foreach (var serverNode in StatusMonitor.ServerNodeList.Values)
                  {
                     listFixedChecksum += serverNode.IPAddress.GetHashCode();
                     listFixedChecksum += serverNode.NodeName.GetHashCode();
                     listFixedChecksum += serverNode.BootstrapStartDate.Ticks;
                     listFixedChecksum += serverNode.BootstrapVersion.GetHashCode();
                     listFixedChecksum += serverNode.StorageVersion.GetHashCode();
                     listFixedChecksum += serverNode.GatewayVersion.GetHashCode();
                     listFixedChecksum += serverNode.ClusterAddress.GetHashCode();
                     if (serverNode.ObjectStoreNode != null)
                        listFixedChecksum += serverNode.ObjectStoreNode.ConfigVer.GetHashCode();
                     if (serverNode.GatewayNode != null)
                        listFixedChecksum += serverNode.GatewayNode.ConfigVer.GetHashCode();
                  }

                  if (listFixedChecksum != myServerListChecksum)
                  {
                     myServerList.Clear();
                     foreach (var serverNode in StatusMonitor.ServerNodeList.Values)
                     {
                        // Skips nodes already in any cluster (matched by IP or computer name).
                        // FindComputerNameInServerList checks the list being rebuilt, so a second
                        // node with the same computer name in this pass is also skipped.
                        if (StatusMonitor.FindServerNodeOrComputerNameInAllClusters(serverNode.IPAddress, serverNode.NodeName) == null && !FindComputerNameInServerList(serverNode.NodeName))
                        {
                           // A node is listed if its cluster address names a known cluster or is 0
                           // (unassigned); a node pointing at an unknown nonzero cluster is left
                           // out.
                           if (StatusMonitor.FindClusterNode(serverNode.ClusterAddress) != null)
                           {
                              myServerList.Add(serverNode);
                           }
                           else if (serverNode.ClusterAddress == 0)
                           {
                              myServerList.Add(serverNode);
                           }
                        }
                     }
                     // CompareIP orders by ServerName, not by numeric address.
                     myServerList.Sort(CompareIP);
                     myUninitializedGridView.Rebind();
                     // The checksum is stored only after a complete rebuild, so an exception part
                     // way through forces another rebuild on the next update.
                     myServerListChecksum = listFixedChecksum;
                  }
               }
            }

            if (myClusterTab.IsSelected)
            {
               // update cluster list
               {
                  // Covers only the cluster IP, name, resilience level and the two alive flags.
                  // Changes to node count or total storage alone do not trigger a rebuild.
                  long listChecksum = 0;
                  foreach (var clusterNode in localSystemNode.ClusterList)
                  {
                     listChecksum += clusterNode.License.ClusterIP.GetHashCode();
                     listChecksum += clusterNode.Name.GetHashCode();
                     listChecksum += clusterNode.EffectiveResilienceLevel.GetHashCode();
                     listChecksum += clusterNode.IsNtpAlive.GetHashCode();
                     listChecksum += clusterNode.IsIgmpAlive.GetHashCode();
                  }

                  if (listChecksum != myClusterListChecksum)
                  {

                     // The LED images are loaded once per rebuild and shared by all rows.
                     Image onImage = Classes.Resources.GetImage20x20(Common.LedOnImageName);
                     Image offImage = Classes.Resources.GetImage20x20("LedOff.png");

                     myClusterItemList.Clear();
                     foreach (var clusterNode in localSystemNode.ClusterList)
                     {
                        ClusterItem item = new ClusterItem(
                              clusterNode.License.ClusterIP,
                              clusterNode.Name,
                              clusterNode.ServerNodeList.Count,
                              clusterNode.TotalStorage,
                              clusterNode.EffectiveResilienceLevel,
                              clusterNode.IsNtpAlive ? onImage : offImage,
                              clusterNode.IsIgmpAlive ? onImage : offImage);

                        // List.Contains uses ClusterItem's equality, so items it considers equal
                        // are added once.
                        if (!myClusterItemList.Contains(item))
                           myClusterItemList.Add(item);
                     }
                     myClusterItemList.Sort(ClusterItem.CompareIP);
                     myClusterGridView.Rebind();
                     myClusterListChecksum = listChecksum;
                  }
               }
            }

            // Unlike the other two lists, this one has no checksum and is rebuilt on every update
            // while it is shown.
            if (myClockTab.IsSelected || myForceRedraw)
            {
               // update time list
               {
                  var tickList = new List<long>();

                  foreach (var clusterNode in localSystemNode.ClusterList)
                  {
                     foreach (var serverNode in clusterNode.ServerNodeList.Values)
                     {
                        tickList.Add(serverNode.LocalClock.Ticks);
                     }
                  }

                  // Offsets are measured against the median of all node clocks. For example, ticks
                  // 10, 20 and 40 give 20, and 10, 20, 30 and 40 give 25. With no nodes the median
                  // is 0, which is DateTime's minimum value.
                  long comparisonTick = GetMedian(tickList);
                  DateTime comparisonTime = new DateTime(comparisonTick);
                  Image onImage = Classes.Resources.GetImage20x20(Common.LedOnImageName);
                  Image offImage = Classes.Resources.GetImage20x20("LedOff.png");

                  myTimeItemList.Clear();
                  foreach (var clusterNode in localSystemNode.ClusterList)
                  {
                     foreach (var serverNode in clusterNode.ServerNodeList.Values)
                     {
                        // The offset is the median minus the node's clock, so a node running ahead
                        // gets a negative offset.
                        TimeItem item = new TimeItem(
                           serverNode.IPAddress,
                           comparisonTime.Subtract(serverNode.LocalClock),
                           serverNode.LocalClock,
                           serverNode.IsNtpAlive ? onImage : offImage);

                        if (!myTimeItemList.Contains(item))
                           myTimeItemList.Add(item);
                     }
                  }
                  myTimeItemList.Sort(TimeItem.CompareIP);
                  myTimeGridView.Rebind();

               }
            }
         }
         catch (Exception e)
         {
            Trace.WriteLine("[ServerClusterGroupControl::InvokeUpdate] " + e);
         }
      }

      internal void ForceRedraw()
      {
         // Sets the flag before updating so the clock list is included in this pass.
         myForceRedraw = true;
         InvokeUpdate();
      }

      private void OnConfigServerNode(object theSender, RoutedEventArgs theE)
      {
         // Configuring works on exactly one node; zero or several selected rows each get their own
         // message.
         if (myUninitializedGridView.SelectedItems.Count == 1)
         {
            ServerNode node = myUninitializedGridView.SelectedItems[0] as ServerNode;
            // A nonzero cluster address means the node is already assigned. If the user declines
            // the confirmation, the method returns before the config window opens.
            if (node.ClusterAddress != 0)
            {
               ConfirmWindow window_ = new ConfirmWindow(node.Name, "Configure node", "This node is already assigned to a cluster!\r\nIf you proceed the node will be unavailable to that cluster and may cause data loss.\r\n\r\nAre you sure you want to continue?");
               window_.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               window_.Owner = MainWindow;
               window_.ShowDialog();
               if (!window_.IsConfirm)
                  return;
            }
            ConfigServerWindow configServerWindow = new ConfigServerWindow(node);
            configServerWindow.Header = node.NodeName;
            configServerWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            configServerWindow.Owner = MainWindow;
            configServerWindow.MainWindow = MainWindow;
            configServerWindow.ShowDialog();
            bool isCanceled = configServerWindow.IsCanceled;
         }
         else if (myUninitializedGridView.SelectedItems.Count > 1)
         {
            InfoWindow infoWindow = new InfoWindow(Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode.Name, "Config node", "Only one node can be selected");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
         else
         {
            InfoWindow infoWindow = new InfoWindow(Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode.Name, "Config node", "No nodes selected");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
      }

      private void OnUpdateSoftware(object theSender, RoutedEventArgs theE)
      {
         // Any number of selected nodes can receive the same image file.
         if (myUninitializedGridView.SelectedItems.Count > 0)
         {
            List<ServerNode> selectedNodes = new List<ServerNode>();
            foreach (object item in myUninitializedGridView.SelectedItems)
            {
               selectedNodes.Add(item as ServerNode);
            }
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".bin";
            openFileDialog.Filter = Common.ProductName + " software|*.bin";
            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so the comparison with true also rejects null.
            if (result == true)
            {
               UpdateFirmwareWindow firmwareWindow = new UpdateFirmwareWindow(openFileDialog.FileName, selectedNodes, true);
               firmwareWindow.Header = "Update software";
               firmwareWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               firmwareWindow.Owner = MainWindow;
               firmwareWindow.ShowDialog();
            }
         }
         else
         {
            InfoWindow infoWindow = new InfoWindow(Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode.Name, "Update software", "No nodes selected");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
      }

      private void OnRebootNodes(object theSender, RoutedEventArgs theE)
      {
         if (myUninitializedGridView.SelectedItems.Count == 0)
         {
            InfoWindow infoWindow = new InfoWindow("Reboot", "Reboot node(s)", "No nodes selected!");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
            return;
         }

         // The confirmation is asked once for all selected nodes together.
         ConfirmWindow confirmWindow = new ConfirmWindow("Reboot", "Reboot node(s)", "This operation will gracefully reboot the physical node(s)!\r\nAre you sure you want to continue?");
         confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         confirmWindow.Owner = MainWindow;
         confirmWindow.ShowDialog();
         if (confirmWindow.IsConfirm)
         {
            Dictionary<UInt64, Classes.ServerNode> cookieToNode = new Dictionary<UInt64, Classes.ServerNode>();
            List<string> failedNodes = new List<string>();
            foreach (Classes.ServerNode node in myUninitializedGridView.SelectedItems)
            {
               // The global node list supplies the node recorded for result reporting.
               Classes.ServerNode tmpNode = Classes.StatusMonitor.FindGlobalServerNode(node.IPAddress);
               // A selected node missing from the global list is skipped; the rest still reboot.
               if (tmpNode == null)
               {
                  Trace.WriteLine("Discovered node not found: " + node.Name);
                  continue;
               }

               UInt64 cookie = 0;
               // Phase one starts every reset and keeps each operation's cookie, so that all nodes
               // begin rebooting before any result is awaited.
               ManagementErrorCode errorCode = Classes.StatusMonitor.BootstrapManagement.ResetNodeBegin(node.ServerName, BootstrapResetType.Reset, out cookie);
               // Only Pending counts as started. Any other code, including None, is reported
               // as a failure.
               if (errorCode == ManagementErrorCode.Pending)
                  cookieToNode.Add(cookie, tmpNode);
               else
                  failedNodes.Add(tmpNode.NodeName);
            }

            try
            {
               // Phase two polls each cookie in turn. An exception stops the remaining polls, but
               // failures collected so far are still reported below.
               foreach (var cookie in cookieToNode)
               {
                  Classes.ServerNode node = cookie.Value;
                  ManagementErrorCode errorCode;
                  int timeoutTime = 0;
                  // The counter is checked after each call, so at most 52 calls are made per node
                  // (counter values 0 through 51) before the loop gives up.
                  do
                  {
                     // Common.DoEvents runs before each poll.
                     Common.DoEvents();

                     errorCode = Classes.StatusMonitor.BootstrapManagement.ResetNodeEnd(cookie.Key, Settings.Default.DiskTimeoutTime);

                     if (timeoutTime > 50)
                        break;
                     ++timeoutTime;
                  }
                  while (errorCode == ManagementErrorCode.Pending);

                  switch (errorCode)
                  {
                     case ManagementErrorCode.None:
                     // A reset still Pending after the poll limit is not reported as failed.
                     case ManagementErrorCode.Pending:
                        break;
                     default:
                        failedNodes.Add(node.NodeName);
                        break;
                  }
               }
            }
            catch (Exception e)
            {
               Trace.WriteLine("[ServerClusterGroupControl::OnRebootNodes] " + e);
            }

            if (failedNodes.Count > 0)
            {
               string nodes = string.Empty;
               // Each failed node name ends with a newline, so the warning lists one name per
               // line.
               failedNodes.ForEach(delegate(string str)
               {
                  nodes += str + "\n";
               }
               );

               // Show notification of failed reboot
               WarningWindow warningWindow = new WarningWindow("Warning", "Reboot node(s)", string.Format("Error rebooting node(s) {0}", nodes));
               warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               // Unlike the other dialogs here, this one is owned by the application's main window
               // rather than the MainWindow field.
               warningWindow.Owner = App.Current.MainWindow;
               warningWindow.ShowDialog();
            }
         }
      }

      private void OnShutdown(object theSender, RoutedEventArgs theE)
      {
         if (myUninitializedGridView.SelectedItems.Count > 0)
         {
            List<ServerNode> serverList = new List<ServerNode>();
            foreach (object obj in myUninitializedGridView.SelectedItems)
            {
               ServerNode node = obj as ServerNode;
               // The dialog receives new ServerNode objects built only from the public and private
               // IP addresses, not the grid's instances.
               serverList.Add(new ServerNode(node.IPAddress, node.PrivateIPAddress));

            }
            if (serverList.Count > 0)
            {
               ConfirmShutdownWindow window = new ConfirmShutdownWindow(null, serverList, string.Empty);
               window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               window.Owner = MainWindow;
               window.ShowDialog();
            }
         }
         else
         {
            InfoWindow infoWindow = new InfoWindow(string.Empty, "Shutdown nodes", "No nodes selected!");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
      }

      private void OnSupport(object theSender, RoutedEventArgs theE)
      {
         // Support, like configure, works on exactly one node.
         if (myUninitializedGridView.SelectedItems.Count == 1)
         {
            ServerNode node = myUninitializedGridView.SelectedItems[0] as ServerNode;

            try
            {
               SupportWindow supportWindow = new SupportWindow(node);
               supportWindow.Header = node.Name;
               supportWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
               supportWindow.Owner = MainWindow;
               supportWindow.ShowDialog();
            }
            catch (Exception e)
            {
               Trace.WriteLine("[ServerClusterGroupControl::OnSupport] " + e);
            }
         }
         else if (myUninitializedGridView.SelectedItems.Count > 1)
         {
            InfoWindow infoWindow = new InfoWindow(Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode.Name, "Support", "Only one node can be selected");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
         else
         {
            InfoWindow infoWindow = new InfoWindow(Calbezo.Tools.BraroTix.Classes.StatusMonitor.SystemNode.Name, "Support", "No nodes selected");
            infoWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            infoWindow.Owner = MainWindow;
            infoWindow.ShowDialog();
         }
      }

      private void OnAutoGeneratingColumn(object theSender, GridViewAutoGeneratingColumnEventArgs theE)
      {
         if ((string)theE.Column.Header == "Gateway")
         {
            theE.Cancel = true;
         }
         else if ((string)theE.Column.Header == "Storage")
         {
            theE.Cancel = true;
         }
         else if ((string)theE.Column.Header == "UpTime")
         {
            theE.Cancel = true;
         }
         else if ((string)theE.Column.Header == "Tier")
         {
            theE.Cancel = true;
         }
         else if ((string)theE.Column.Header == "Metro")
         {
            theE.Cancel = true;
         }
      }

      private void OnGridView_DragOver(object theSender, DragEventArgs theE)
      {
         // Both drag handlers set the effect to None and mark the event handled, so the grid
         // refuses every drop.
         theE.Effects = DragDropEffects.None;
         theE.Handled = true;
      }

      private void OnGridView_PreviewDragEnter(object theSender, DragEventArgs theE)
      {
         theE.Effects = DragDropEffects.None;
         theE.Handled = true;
      }

      internal bool FindComputerNameInServerList(string theComputerName)
      {
         foreach (ServerNode serverNode in myServerList)
         {
            // A case-sensitive linear scan of the list as it currently stands, which during a
            // rebuild means only the nodes added so far.
            if (serverNode.NodeName.Equals(theComputerName))
               return true;
         }
         return false;
      }

      internal static int CompareIP(ServerNode theNode1, ServerNode theNode2)
      {
         // Returns the culture-sensitive string comparison of the two server names, as List.Sort
         // expects from a comparison delegate.
         return theNode1.ServerName.CompareTo(theNode2.ServerName);
      }

      static private long GetMedian(List<long> theSourceNumbers)
      {
         // Null or an empty list yields 0.
         if (theSourceNumbers == null || theSourceNumbers.Count == 0)
         {
            return 0;
         }
         // Sorts the caller's list in place, so the caller's list order changes.
         theSourceNumbers.Sort();

         int size = theSourceNumbers.Count;
         int mid = size / 2;
         // With an odd count the middle element is returned; with an even count the two middle
         // values are averaged with integer division. For example, 3 and 6 give 4.
         return (size % 2 != 0) ? (long)theSourceNumbers[mid] : ((long)theSourceNumbers[mid] + (long)theSourceNumbers[mid - 1]) / 2;
      }

   }
}
