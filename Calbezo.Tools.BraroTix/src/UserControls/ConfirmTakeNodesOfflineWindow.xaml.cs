/*
 * Takes the selected servers of a cluster offline from a WPF dialog. Gateway nodes go first, then
 * storage nodes. Each phase starts an offline request per node, polls the returned ids until each
 * request finishes, and then waits until every node that has not failed reports Offline. For
 * gateways, an optional drain step in between shows progress as a ring image. A thread-pool timer
 * pushes DrainThread onto the UI thread once a second to fill the debug counters. Cancel and Close
 * set the shared myIsCanceling flag, and the long loops check it between polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using TALDERIX.TALDERIXApp.ManagementAPI;

using Telerik.Windows.Controls;

using Timer = System.Threading.Timer;

using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;

namespace Calbezo.Tools.BraroTix.UserControls
{
	public partial class ConfirmTakeNodesOfflineWindow
	{
		/// <summary>
		/// Holds the caller's list object itself, so OnAllButtonClick's Clear and Add also change
		/// the caller's list.
		/// </summary>
		private readonly List<ServerNode> mySelectedServerNodes;

		/// <summary>
		/// Cluster of the first selected server. The constructor indexes [0], so an empty list
		/// throws there.
		/// </summary>
		private ClusterNode myClusterNode;

		/// <summary>
		/// Set by OnCancel and OnClose. Read by every wait loop, and passed by ref to Common.Sleep.
		/// </summary>
		private volatile bool myIsCanceling;

		/// <summary>
		/// Last ring bucket shown, from 0 to 10. The start value of -1 makes the first UpdateDonut
		/// call always load an image.
		/// </summary>
		int myCurrentDrainProgressValue                 = -1;
		/// <summary>
		/// Filled by OnTakeOffline with gateways that are Online or Paused. Only these are begun
		/// offline, drained and awaited.
		/// </summary>
		private List<GatewayNode> mySelectedGatewayNodes = new List<GatewayNode>();
		private List<ObjectStoreNode> mySelectedStorageNodes = new List<ObjectStoreNode>();

		/// <summary>
		/// Built from the day, hour and minute spinners by OnUpDownChanged. Used only as the
		/// storage TakeNodeOfflineBegin grace argument.
		/// </summary>
		private TimeSpan myGracePeriod;

		/// <summary>
		/// Disposed in both OnClose and OnWindowClosing.
		/// </summary>
		private Timer myDrainTimer;

		private delegate void InvokeTimer();

		/// <summary>
		/// Totals from the first DrainThread pass. They are shown in parentheses after the live
		/// totals in the debug panel.
		/// </summary>
		ulong myBlocksDirtyBase                                   = 0;
		ulong myFilesDirtyBase                                    = 0;
		ulong myOwnershipsBase                                    = 0;
		ulong myStorageFilesBase                         = 0;
		bool isBaseValuesSet                             = false;

		/// <summary>
		/// Gateway and storage nodes whose begin or end call returned an error. They are dropped
		/// from polling, drain sums and offline waits. If any remain at the end, OnTakeOffline
		/// reports a partial failure.
		/// </summary>
		private List<BaseNode> myFailedNodeList = new List<BaseNode>();

		internal ConfirmTakeNodesOfflineWindow(List<ServerNode> theSelectedServerNodes)
		{
			mySelectedServerNodes = theSelectedServerNodes;

			InitializeComponent();

			myClusterNode = mySelectedServerNodes[0].ParentNode as ClusterNode;

			myProgressText.Text    = "";
			myBusyIndicator.Visibility = Visibility.Hidden;

			myResilienceLevel.Text = myClusterNode.EffectiveResilienceLevel.ToString();

			// A subset of the cluster first gets the selected-versus-all choice panel. Selecting
			// every server skips straight to confirmation.
			if (theSelectedServerNodes.Count != myClusterNode.ServerNodeList.Count)
			{
				mySelectedStackPanel.Visibility = Visibility.Visible;
				myConfirmStackPanel.Visibility  = Visibility.Collapsed;
			}
			else
			{
				mySelectedStackPanel.Visibility = Visibility.Collapsed;
				myConfirmStackPanel.Visibility  = Visibility.Visible;
			}
			myDrainStackPanel.Visibility = Visibility.Collapsed;

			if (!myClusterNode.License.ContainsStorage)
			{
				myDrainTimeSpanStackPanel.Visibility = Visibility.Hidden;
				myResilienceLevelStackPanel.Visibility = Visibility.Hidden;
			}

			myDebugStackPanel.Visibility = myClusterNode.License.IsDebug ? Visibility.Visible : Visibility.Hidden;

			// First tick after 100 ms, then every 1000 ms, for as long as the window lives.
			myDrainTimer = new Timer(TimerCallback, null, 100, 1000);
		}

		/// <summary>
		/// Runs on a thread-pool thread. Dispatcher.Invoke runs DrainThread synchronously on the UI
		/// thread, because it writes to controls. Exceptions are only traced, so later ticks still
		/// fire.
		/// </summary>
		internal void TimerCallback(object theObj)
		{
			try
			{
				InvokeTimer invokeCallback = DrainThread;

				Dispatcher.Invoke(DispatcherPriority.Normal, invokeCallback);
			}
			catch (Exception e)
			{
				Trace.WriteLine("[ConfirmTakeNodesOfflineWindow::TimerCallback] " + e);
			}
		}

		/// <summary>
		/// Runs on the UI thread, from the timer or directly from TakeOffline. It sums gateway and
		/// storage counters over the selected servers that respond and writes them to the debug
		/// panel.
		/// </summary>
		private void DrainThread()
		{
			try
			{
				if (mySelectedServerNodes.Count == 0)
				{
					return;
				}

				var clusterNode = mySelectedServerNodes[0].ParentNode as ClusterNode;

				if (clusterNode == null)
				{
					Trace.WriteLine("[Take offline] DrainThread clusterNode is NULL");
					return;
				}

				if (clusterNode.ServerNodeList.Count == 0)
				{
					Trace.WriteLine("[Take offline] DrainThread clusterNode.ServerNodeList is 0");
					return;
				}

				ulong blocksDirty = 0;
				ulong filesDirty = 0;
				ulong ownerships = 0;
				ulong storageFiles = 0;
				int onlineServers = 0;
				int onlineSelectedServers = 0;
				int cacheAge = 0;

				// Counts responding, online servers across the whole cluster, not just the
				// selection.
				foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
				{
					if (serverNode.IsResponding && serverNode.IsOnline)
					{
						onlineServers++;
					}
				}

				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					// A non-responding selected server adds nothing, not even to the online count.
					if (!serverNode.IsResponding)
					{
						continue;
					}

					if (serverNode.IsOnline)
					{
						onlineSelectedServers++;
					}

					blocksDirty += serverNode.GatewayNode.Status.CacheDirtyBlocks;
					filesDirty += serverNode.GatewayNode.Status.FilesDirty;
					ownerships += (serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships);
					// A server without a storage node adds 0 cached file metadata.
					storageFiles += (ulong)(serverNode.ObjectStoreNode == null ? 0 : serverNode.ObjectStoreNode.Status.FileMetadataCached);
					cacheAge += (int)serverNode.GatewayNode.Status.CacheAgeSeconds;
				}
				myDebugTotalServers.Text = clusterNode.ServerNodeList.Count.ToString();
				myDebugServersOnline.Text = onlineServers.ToString();
				myDebugSelectedServersOnline.Text = onlineSelectedServers.ToString();
				myDebugFilesDirty.Text = filesDirty + "(" + myFilesDirtyBase + ")";
				myDebugBlocksDirty.Text = blocksDirty + "(" + myBlocksDirtyBase + ")";
				myDebugOwnerships.Text = ownerships + "(" + myOwnershipsBase + ")";
				myDebugStorageFiles.Text = storageFiles + "(" + myStorageFilesBase + ")";
				// Divides by every selected server, not just the responding ones. For example, 3
				// selected with ages 30 and 60 on the two responding gives 90 / 3 = 30.
				myDebugCacheAge.Text = ( cacheAge / mySelectedServerNodes.Count ).ToString();

				// Only the first successful pass fixes the base values. They are never reset
				// afterwards.
				if (!isBaseValuesSet)
				{
					myFilesDirtyBase = filesDirty;
					myBlocksDirtyBase = blocksDirty;
					myOwnershipsBase = ownerships;
					myStorageFilesBase = storageFiles;

					isBaseValuesSet = true;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("[ConfirmTakeNodesOfflineWindow::DrainThread] " + e);
			}
		}

		/// <summary>
		/// Reads the spinners through OnUpDownChanged first, so the grace period matches them even
		/// if the user never changed one. It then locks the inputs, collects nodes and runs
		/// TakeOffline synchronously. The finally block always swaps Cancel for Close, and a cancel
		/// overrides the result text.
		/// </summary>
		private void OnTakeOffline(object theSender, RoutedEventArgs theE)
		{
			try
			{
				OnUpDownChanged(null, null);
				myProgressText.Text        = "";
				myInfoStackPanel.Visibility  = Visibility.Hidden;
				myTakeOfflineButton.Visibility = Visibility.Hidden;
				myCancelButton.Visibility      = Visibility.Visible;
				myBusyIndicator.BusyContent    = "Taking nodes offline...";
				myBusyIndicator.Visibility     = Visibility.Visible;
				myConfirmComboBox.IsEnabled    = false;
				mySkipDrain.IsEnabled          = false;
				myNumDays.IsEnabled            = false;
				myNumHours.IsEnabled           = false;
				myNumMinutes.IsEnabled         = false;

				var nodesOffline = 0;

				// Nodes already Offline or in any other state are left out of both lists.
				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					GatewayNode gatewayNode = serverNode.GatewayNode;

					if (gatewayNode != null)
					{
						if (gatewayNode.Management.NodeState == NodeState.Online || gatewayNode.Management.NodeState == NodeState.Paused)
						{
							mySelectedGatewayNodes.Add(gatewayNode);
						}
					}

					ObjectStoreNode objectStoreNode = serverNode.ObjectStoreNode;

					if (objectStoreNode != null)
					{
						if (objectStoreNode.Management.NodeState == NodeState.Online || objectStoreNode.Management.NodeState == NodeState.Paused)
						{
							mySelectedStorageNodes.Add(objectStoreNode);
						}
					}
				}

				TakeOffline();
				// Counts selected servers, not nodes actually taken offline. It only picks the
				// singular or plural message.
				nodesOffline = mySelectedServerNodes.Count;

				myBusyIndicator.Visibility = Visibility.Hidden;
				myProgressText.Text        = myFailedNodeList.Count > 0 ? "Some nodes failed to go offline" : nodesOffline == 1 ? "Node is offline" : "Nodes are offline";

				return;
			}
			catch (Exception)
			{
				myProgressText.Text = "Operation failed";
			}
			finally
			{
				if (myIsCanceling)
				{
					myProgressText.Text = "Operation canceled";
				}
				myCancelButton.Visibility = Visibility.Hidden;
				myCloseButton.Visibility  = Visibility.Visible;
			}
		}

		/// <summary>
		/// Shows the full ring, because 100 maps to bucket 10.
		/// </summary>
		private void InitDonut()
		{
			UpdateDonut(100);
		}

		/// <summary>
		/// Rounds the percent up to a tenth: 0 gives 0, 1 to 10 give 1, 41 gives 5 and 100 gives
		/// 10. Anything above 100 falls to the default full image. Repeated calls with the same
		/// bucket return early without reloading the bitmap.
		/// </summary>
		private void UpdateDonut(int theCurrent)
		{
			int value = ( theCurrent + 9 ) / 10;

			if (myCurrentDrainProgressValue == value)
			{
				return;
			}

			myCurrentDrainProgressValue = value;

			string uri;

			switch (value)
			{
				case 0:
					uri = Common.ProgressBar000;
					break;
				case 1:
					uri = Common.ProgressBar010;
					break;

				case 2:
					uri = Common.ProgressBar020;
					break;

				case 3:
					uri = Common.ProgressBar030;
					break;

				case 4:
					uri = Common.ProgressBar040;
					break;

				case 5:
					uri = Common.ProgressBar050;
					break;

				case 6:
					uri = Common.ProgressBar060;
					break;

				case 7:
					uri = Common.ProgressBar070;
					break;

				case 8:
					uri = Common.ProgressBar080;
					break;

				case 9:
					uri = Common.ProgressBar090;
					break;

				case 10:
					uri = Common.ProgressBar100;
					break;

				default:
					uri = Common.ProgressBar100;
					break;
			}

			myDrainProgressImage.Source = new BitmapImage(new Uri(uri));
		}

		/// <summary>
		/// Takes base totals over all selected servers at entry, then polls every 50 ms. A poll
		/// value above its base keeps the previous value, so the ring never passes 100%. Progress
		/// is remaining files plus ownerships over the base. For example, a base of 200 + 300 = 500
		/// and a poll of 150 + 100 = 250 give 50%, which is bucket 5. Dirty blocks are displayed
		/// but do not end the loop.
		/// </summary>
		private void DrainGateway()
		{
			myBusyIndicator.BusyContent = "Draining gateway...";

			InitDonut();

			ulong filesDirtyBase  = 0;
			ulong blocksDirtyBase = 0;
			ulong ownershipsBase  = 0;

			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				filesDirtyBase  += serverNode.GatewayNode.Status.FilesDirty;
				blocksDirtyBase += serverNode.GatewayNode.Status.CacheDirtyBlocks;
				ownershipsBase  += serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships;
			}
			ulong filesDirty  = 0;
			ulong blocksDirty = 0;
			ulong ownerships  = 0;
			ulong current     = 1;

			do
			{
				ulong fd = 0;
				ulong bd = 0;
				ulong os = 0;

				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					// Skips servers whose gateway was not begun offline or has failed.
					if (!mySelectedGatewayNodes.Contains(serverNode.GatewayNode) || myFailedNodeList.Contains(serverNode.GatewayNode))
						continue;

					fd += serverNode.GatewayNode.Status.FilesDirty;
					bd += serverNode.GatewayNode.Status.CacheDirtyBlocks;
					os += serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships;
				}

				if (fd <= filesDirtyBase)
				{
					filesDirty = fd;
				}

				if (bd <= blocksDirtyBase)
				{
					blocksDirty = bd;
				}

				if (os <= ownershipsBase)
				{
					ownerships = os;
				}

				current = filesDirty + ownerships;

				var max = filesDirtyBase + ownershipsBase;

				// With a base of zero there is nothing to drain. The ring stays full and current
				// is 0, so the loop ends after one pass.
				if (max > 0)
				{
					var percent = (int) ( ( (float) current / max ) * 100 );
					UpdateDonut(percent);
				}

				myBusyIndicator.BusyContent = "Draining gateway: " + filesDirty + " files, " + blocksDirty + " blocks and " + ownerships + " ownerships left...";

				Common.Sleep(50, ref myIsCanceling);
			} while (!myIsCanceling && current > 0);

			Common.Sleep(2000, ref myIsCanceling);
		}

		/// <summary>
		/// Runs gateways and then storage, each in three stages. First a begin call per node must
		/// return Pending with an id, and any other code marks the node failed. Then each id is
		/// polled with TakeNodeOfflineEnd until it is no longer Pending, where None means success.
		/// Last, it waits for NodeState Offline. A cancel returns at the checkpoints and leaves the
		/// panels as they are.
		/// </summary>
		private void TakeOffline()
		{
			int nodesOffline = 0;
			myFailedNodeList.Clear();

			Dictionary<ObjectStoreNode, ulong> mtoStorageDictionary = new Dictionary<ObjectStoreNode, ulong>();
			Dictionary<GatewayNode, ulong> mtoGatewayDictionary = new Dictionary<GatewayNode, ulong>();

			myConfirmStackPanel.Visibility = Visibility.Collapsed;
			myOnlineStackPanel.Visibility  = Visibility.Visible;

			// Do Gateway nodes first
			if (mySelectedGatewayNodes.Count > 0)
			{
				myBusyIndicator.BusyContent = "Waiting for gateway to go offline...";

				foreach (GatewayNode gatewayNode in mySelectedGatewayNodes)
				{
					if (gatewayNode != null && gatewayNode.Management.NodeState != NodeState.Offline)
					{
						ulong uniqueId;
						var serverNode = gatewayNode.ParentNode as ServerNode;
						ManagementErrorCode res = (serverNode.ParentNode as ClusterNode).GatewayClusterNode.Cluster.TakeNodeOfflineBegin(serverNode.ServerName, true, true, out uniqueId);

						if (res != ManagementErrorCode.Pending)
						{
							Trace.WriteLine("[TakeOffline] - Failed to take node " + gatewayNode.Name + " offline... error: " + res);

							if (!myFailedNodeList.Contains(gatewayNode))
								myFailedNodeList.Add(gatewayNode);

							continue;
						}
						// The id is kept for the TakeNodeOfflineEnd polling below.
						mtoGatewayDictionary.Add(gatewayNode, uniqueId);
					}
					nodesOffline++;
				}

				if (myIsCanceling)
					return;

				do
				{
					// Enumerates a copy, so Remove inside the loop does not change the collection
					// being enumerated.
					foreach (var mto in new Dictionary<GatewayNode, ulong>(mtoGatewayDictionary))
					{
						var gatewayNode = mto.Key;
						if (myFailedNodeList.Contains(gatewayNode))
						{
							mtoGatewayDictionary.Remove(gatewayNode);
							continue;
						}

						// Settings.Default.DiskTimeoutTime is passed as the timeout for each poll.
						ManagementErrorCode errorCode = (((gatewayNode.ParentNode as ServerNode).ParentNode as ClusterNode).GatewayClusterNode.Cluster).TakeNodeOfflineEnd(mto.Value, Settings.Default.DiskTimeoutTime);
						if (errorCode != ManagementErrorCode.Pending)
						{
							if (errorCode != ManagementErrorCode.None)
							{
								Trace.WriteLine("[TakeOffline] - Failed to take gateway node " + mto.Key.Name + " offline... error: " + errorCode);
								myFailedNodeList.Add(gatewayNode);

							}
							mtoGatewayDictionary.Remove(gatewayNode);
						}
					}
					Common.DoEvents();

				} while (mtoGatewayDictionary.Count > 0 && !myIsCanceling);

				if (myIsCanceling)
					return;

				Common.Sleep(250, ref myIsCanceling);

				myOnlineStackPanel.Visibility = Visibility.Collapsed;
				myDrainStackPanel.Visibility  = Visibility.Visible;
				// IsChecked is bool?, and != true also treats null as unchecked. The drain is
				// skipped only when the box is explicitly checked.
				if (mySkipDrain.IsChecked != true)
				{
					DrainGateway();
				}

				myBusyIndicator.BusyContent = "Waiting for gateway to go offline...";
				bool allNodesOffline;
				// Failed nodes and null entries do not hold up this wait.
				do
				{
					allNodesOffline = true;
					foreach (GatewayNode node in mySelectedGatewayNodes)
					{
						if (!myFailedNodeList.Contains(node) && node != null && node.Management.NodeState != NodeState.Offline)
						{
							allNodesOffline = false;
						}
					}

					Common.Sleep(50, ref myIsCanceling);

				} while (!myIsCanceling && !allNodesOffline);

				if (myIsCanceling)
					return;
			}

			// Then do Storage nodes
			if (mySelectedStorageNodes.Count > 0)
			{
				myBusyIndicator.BusyContent = "Waiting for storage to go offline...";

				myDrainStackPanel.Visibility  = Visibility.Collapsed;
				myOnlineStackPanel.Visibility = Visibility.Visible;

				foreach (ObjectStoreNode node in mySelectedStorageNodes)
				{
					if (node != null && node.Management.NodeState != NodeState.Offline)
					{
						ulong uniqueId;
						var serverNode = node.ParentNode as ServerNode;
						// Unlike the gateway call, the storage begin also takes the grace period
						// set from the spinners.
						ManagementErrorCode res = (serverNode.ParentNode as ClusterNode).ObjectStoreClusterNode.Cluster.TakeNodeOfflineBegin(serverNode.ServerName, myGracePeriod, true, true, out uniqueId);

						if (res != ManagementErrorCode.Pending)
						{
							Trace.WriteLine("[TakeOffline] - Failed to take node " + node.Name + " offline... error: " + res);

							if (!myFailedNodeList.Contains(node))
								myFailedNodeList.Add(node);

							continue;
						}
						mtoStorageDictionary.Add(node, uniqueId);
					}
					nodesOffline++;
				}

				if (myIsCanceling)
					return;

				do
				{
					foreach (var mto in new Dictionary<ObjectStoreNode, ulong>(mtoStorageDictionary))
					{
						ObjectStoreNode node = mto.Key;
						if (myFailedNodeList.Contains(node))
						{
							mtoStorageDictionary.Remove(node);
							continue;
						}


						ManagementErrorCode errorCode = (((node.ParentNode as ServerNode).ParentNode as ClusterNode).ObjectStoreClusterNode.Cluster).TakeNodeOfflineEnd(mto.Value, Settings.Default.DiskTimeoutTime);
						if (errorCode != ManagementErrorCode.Pending)
						{
							if (errorCode != ManagementErrorCode.None)
							{
								Trace.WriteLine("[TakeOffline] - Failed to take storage node " + mto.Key.Name + " offline... error: " + errorCode);
								myFailedNodeList.Add(node);

							}
							mtoStorageDictionary.Remove(node);
						}
					}
					Common.DoEvents();
				} while (mtoStorageDictionary.Count > 0 && !myIsCanceling);

				if (myIsCanceling)
					return;

				// Refreshes the debug counters once, directly, before waiting for storage to
				// report Offline.
				DrainThread();

				bool allNodesOffline;
				do
				{
					allNodesOffline = true;
					foreach (ObjectStoreNode node in mySelectedStorageNodes)
					{
						if (!myFailedNodeList.Contains(node) && node != null && node.Management.NodeState != NodeState.Offline)
						{
							allNodesOffline = false;
						}
					}

					Common.Sleep(50, ref myIsCanceling);

				} while (!myIsCanceling && !allNodesOffline);
			}

			// Reached after both phases unless an earlier cancel returned first.
			myDrainStackPanel.Visibility  = Visibility.Collapsed;
			myOnlineStackPanel.Visibility = Visibility.Collapsed;
			myOfflineStackPanel.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Only sets the flag after the user confirms. The running loops stop at their next check,
		/// and requests already sent to the servers are not recalled.
		/// </summary>
		private void OnCancel(object theSender, RoutedEventArgs theE)
		{
			var window = new ConfirmWindow(myClusterNode.Name,
								   "Cancel operation",
								   "Some operations may still continue to exercise on the selected servers.\r\n\r\nAre you sure you want to continue?",
								   "Yes",
								   "No")
						 {
							 WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this
						 };
			window.ShowDialog();

			if (window.IsConfirm)
			{
				myIsCanceling = true;
			}
		}

		private void OnClose(object theSender, RoutedEventArgs theE)
		{
			// Stops the timer before closing, so no further DrainThread calls are queued. The flag
			// ends any wait loop still running.
			myDrainTimer.Dispose();

			myIsCanceling = true;

			Close();
		}

		/// <summary>
		/// Returns while any spinner field is still unassigned. Each nullable Value is truncated to
		/// int, so 1.7 days becomes 1. TimeSpan normalizes the parts, so 30 hours becomes 1 day and
		/// 6 hours.
		/// </summary>
		private void OnUpDownChanged(object theSender, RadRangeBaseValueChangedEventArgs theE)
		{
			if (myNumDays == null || myNumHours == null || myNumMinutes == null)
			{
				return;
			}

			myGracePeriod = new TimeSpan((int)myNumDays.Value.Value, (int)myNumHours.Value.Value, (int)myNumMinutes.Value.Value, 0);
		}

		private void OnConfirmSelectionChanged(object theSender, SelectionChangedEventArgs theE)
		{
			if (myTakeOfflineButton == null || myYesConfirm == null)
			{
				return;
			}

			// The Take offline button is usable only while the yes item is selected.
			myTakeOfflineButton.IsEnabled = myYesConfirm.IsSelected;
		}

		private void OnSkipDrainChecked(object theSender, RoutedEventArgs theE)
		{
			var window = new ConfirmWindow("Confirm action",
									"Caution",
									"This is not recommended and may cause loss of data." +
										"\r\nPlease consult support if you are not sure.\r\n\r\nAre you sure you want to continue?")
						 {
							 Owner = this
						 };
			window.ShowDialog();

			// Declining the warning unchecks the box, so the drain still runs.
			if (!window.IsConfirm)
			{
				mySkipDrain.IsChecked = false;
			}
		}

		private void OnSelectedButtonClick(object theSender, RoutedEventArgs theE)
		{
			mySelectedStackPanel.Visibility = Visibility.Collapsed;
			myConfirmStackPanel.Visibility  = Visibility.Visible;

			myProgressText.Text = "";
		}

		/// <summary>
		/// Replaces the selection with every online server in the cluster, whether or not it
		/// responds, and then shows the confirmation panel.
		/// </summary>
		private void OnAllButtonClick(object theSender, RoutedEventArgs theE)
		{
			mySelectedServerNodes.Clear();

			foreach (ServerNode serverNode in myClusterNode.ServerNodeList.Values)
			{
				if (serverNode.IsOnline)
				{
					mySelectedServerNodes.Add(serverNode);
				}
			}

			mySelectedStackPanel.Visibility = Visibility.Collapsed;
			myConfirmStackPanel.Visibility  = Visibility.Visible;

			myProgressText.Text = "";
		}

		private void OnWindowClosing(object theSender, WindowPreviewClosedEventArgs theE)
		{
			try
			{
				// Nulls the field after disposing, so a second close does not dispose it again.
				// Any exception here is ignored.
				if (myDrainTimer != null)
				{
					myDrainTimer.Dispose();
					myDrainTimer = null;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
