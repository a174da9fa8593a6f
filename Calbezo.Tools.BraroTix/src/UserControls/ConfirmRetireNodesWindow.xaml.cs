/*
 * Runs a modal WPF dialog that retires the selected servers from a cluster once the user picks the
 * confirming entry, and undoes the finished phases if the user cancels. A timer started in the
 * constructor fires every second and runs DrainThread on the dispatcher. Each pass recomputes
 * needed versus available capacity, which VerifyClusterRequirements later checks, and fills the
 * debug panel. OnRetire collects the online gateway and object-store nodes and calls DoRetire,
 * which runs three phases in order: retire storage disks and drain metadata, take gateways offline
 * and drain them, then take object stores offline. Each phase issues Begin calls, polls the
 * matching End calls until none is Pending, then polls node or disk state until the recorded
 * targets reach it, pumping UI events so Cancel can still be clicked. The volatile myIsCanceling
 * flag is read between phases, and the Revert methods work from the lists and dictionaries the
 * forward phases filled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using Telerik.Charting;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;
using Telerik.Windows.Controls.GridView;
using TALDERIX.TALDERIXApp.ManagementAPI;

namespace Calbezo.Tools.BraroTix.UserControls
{
	public partial class ConfirmRetireNodesWindow : RadWindow
	{
		/// <summary>
		/// Servers chosen by the caller. The wording, the uptime check, the drain sums and the disk
		/// and gateway calls all iterate this list, and its first element's parent is taken as the
		/// cluster for the whole selection.
		/// </summary>
		private readonly List<ServerNode> mySelectedServerNodes;

		/// <summary>
		/// Filled in OnRetire with the gateways of selected servers that are online at that moment.
		/// DoRetire uses only its count, to decide whether the gateway phase runs;
		/// TakeGatewayOffline itself walks mySelectedServerNodes.
		/// </summary>
		private readonly List<GatewayNode> mySelectedGatewayNodes = new List<GatewayNode>();

		/// <summary>
		/// Filled in OnRetire with online object-store nodes. Its count gates both the disk-retire
		/// phase and the object-store offline phase, and TakeObjectStoreOffline walks it.
		/// </summary>
		private readonly List<ObjectStoreNode> mySelectedStorageNodes = new List<ObjectStoreNode>();

		/// <summary>
		/// Holds nodes whose Begin or End call failed: servers from the gateway phases and object
		/// stores from the storage phases. The wait loops drop members found here, and DrainGateway
		/// leaves such servers out of its current sums. Cleared at the start of each DoRetire.
		/// </summary>
		private readonly List<BaseNode> myFailedNodeList = new List<BaseNode>();

		/// <summary>
		/// Written on the UI thread by OnCancel or OnClose and read between phases and in the drain
		/// loops. It is volatile, so each read sees the latest write.
		/// </summary>
		private volatile bool myIsCanceling;
		/// <summary>
		/// Starts true and is cleared in the constructor if any selected server has been up for
		/// less than myMinimumLongEnoughMinutes.
		/// </summary>
		private bool myIsAllLongEnoughOnline = true;
		/// <summary>
		/// Minimum uptime in minutes. For example, a server up 9.5 minutes fails the check against
		/// 10.
		/// </summary>
		private int myMinimumLongEnoughMinutes = 10;

		/// <summary>
		/// The four wording fields are built once by SetupWording from the selection count and
		/// reused in the status, error and confirmation texts.
		/// </summary>
		private string myNodeNounAccourdingToCount;
		private string myNodeParticipleAccourdingToCount;
		private string myNodeNounWithParticipleAccourdingToCount;
		private string myNodePronounAccordingToCount;

		/// <summary>
		/// Signature used to hand DrainThread to the dispatcher from the timer thread.
		/// </summary>
		private delegate void InvokeTimer();
		/// <summary>
		/// System.Threading timer started in the constructor. Its callback runs on a pool thread,
		/// so it must go through the dispatcher before touching controls. It is disposed only in
		/// OnClose.
		/// </summary>
		private Timer myDrainTimer;
		/// <summary>
		/// Set after the first DrainThread pass that gets past its early exits, so the debug base
		/// fields keep that first snapshot.
		/// </summary>
		private bool isBaseValuesSet;

		#region Debug properties
		/// <summary>
		/// Needed capacity in MB, recomputed by each DrainThread pass as the used space of the
		/// selected servers plus 10%. It is a double so the 1.1 factor keeps fractions.
		/// </summary>
		double sourceCapacityMB = 0;
		/// <summary>
		/// Free MB on servers that are online and not selected, recomputed by each DrainThread
		/// pass. VerifyClusterRequirements compares it with sourceCapacityMB.
		/// </summary>
		long targetCapacityMB   = 0;
		/// <summary>
		/// Copied from the cluster's published config on each pass and shown only in the debug
		/// panel.
		/// </summary>
		long clusterResilienceLimit = 0;

		/// <summary>
		/// Incremented in DrainThread for each server that is offline or among the selected ones.
		/// </summary>
		long unavailableTargetNodes = 0;

		/// <summary>
		/// Forward and revert bookkeeping comes in pairs. Each ToWaitFor collection records targets
		/// whose End call returned None, and its partner is filled during polling with those that
		/// have reached the wanted state. A wait loop ends when the two counts match.
		/// </summary>
		private List<GatewayNode> offlineGatewaysToWaitFor = new List<GatewayNode>();
		/// <summary>
		/// Besides ending the wait, this list is the input of RevertTakeGatewayOffline, so only
		/// gateways seen offline in the last poll are brought back.
		/// </summary>
		private List<GatewayNode> offlineGateways = new List<GatewayNode>();

		/// <summary>
		/// Gateways whose TakeNodeOnlineEnd returned None during a cancel, and those seen Online
		/// again in the final wait.
		/// </summary>
		private List<GatewayNode> offlineGatewaysRevertedToWaitFor = new List<GatewayNode>();
		private List<GatewayNode> offlineGatewaysReverted = new List<GatewayNode>();

		/// <summary>
		/// Keyed by server and listing the disks whose RetireDiskEnd returned None. The wait
		/// compares numbers of server keys, not numbers of disks.
		/// </summary>
		private Dictionary<ServerNode, List<DiskNode>> retiredStorageDisksToWaitFor = new Dictionary<ServerNode, List<DiskNode>>();
		/// <summary>
		/// Servers with disks seen Retired in an Offline slot. It is not cleared between polls, and
		/// RevertRetireStorageDisks iterates it to choose which servers to take back.
		/// </summary>
		private Dictionary<ServerNode, List<DiskNode>> retiredStorageDisks = new Dictionary<ServerNode, List<DiskNode>>();

		/// <summary>
		/// Used twice during a cancel: first for disks whose TakeDiskOfflineEnd returned None,
		/// then, after being cleared, for disks whose TakeDiskOnlineEnd returned None.
		/// </summary>
		private Dictionary<ServerNode, List<DiskNode>> retiredStorageDisksRevertedToWaitFor = new Dictionary<ServerNode, List<DiskNode>>();
		/// <summary>
		/// Also used twice: first for servers whose disks reached Offline, then for servers with
		/// Online disks in the final wait.
		/// </summary>
		private Dictionary<ServerNode, List<DiskNode>> retiredStorageDisksReverted = new Dictionary<ServerNode, List<DiskNode>>();

		/// <summary>
		/// Object stores whose TakeNodeOfflineEnd finished, including those that ended with an
		/// error and were also put in myFailedNodeList. The wait removes those.
		/// </summary>
		private List<ObjectStoreNode> offlineStoragesToWaitFor = new List<ObjectStoreNode>();
		/// <summary>
		/// Rebuilt on each poll with the object stores seen Offline. RevertTakeStorageOffline
		/// brings exactly these back online.
		/// </summary>
		private List<ObjectStoreNode> offlineStorages = new List<ObjectStoreNode>();

		/// <summary>
		/// Object stores whose TakeNodeOnlineEnd returned None during a cancel, and those seen
		/// Online in the final wait.
		/// </summary>
		private List<ObjectStoreNode> offlineStoragesRevertedToWaitFor = new List<ObjectStoreNode>();
		private List<ObjectStoreNode> offlineStoragesReverted = new List<ObjectStoreNode>();

		#endregion

		#region Constructors

		internal ConfirmRetireNodesWindow(List<ServerNode> theSelectedServerNodes)
		{
			mySelectedServerNodes = theSelectedServerNodes;
			// The wording is built first because the progress text below uses it.
			SetupWording();
			InitializeComponent();

			myProgressText.Text = mySelectedServerNodes.Count + " " + myNodeNounAccourdingToCount + " selected.";
			myBusyIndicator.Visibility = Visibility.Hidden;

			myDrainPercent.Text = "";
			myDrainSP.Visibility = Visibility.Hidden;

			
			// With no servers there is no cluster to read, so the license check, palette, uptime
			// scan and drain timer are all skipped.
			if (mySelectedServerNodes.Count == 0)
			{
				return;
			}

			// The cluster is taken from the first selected server. The debug panel is shown only
			// when its license reports debug.
			ClusterNode clusterNode = mySelectedServerNodes[0].ParentNode as ClusterNode;
			myDebugStackPanel.Visibility = clusterNode.License.IsDebug ? Visibility.Visible : Visibility.Hidden;

			// Two global palette entries, a green brush and an opaque light gray, color the
			// donut's data points in order.
			myPieChart.Palette.GlobalEntries.Add(new PaletteEntry(Common.CalbezoGreen, null, null, null));
			myPieChart.Palette.GlobalEntries.Add(new PaletteEntry(new SolidColorBrush(Color.FromArgb(255, 204, 204, 204)), null, null, null));

			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				// The flag can only go from true to false, so a single server below the minimum
				// fails the whole selection.
				myIsAllLongEnoughOnline = myIsAllLongEnoughOnline && (serverNode.UpTimeTimeSpan.TotalMinutes >= myMinimumLongEnoughMinutes);
			}

			// Starts on the no entry. OnConfirmSelectionChanged ties the retire button to the yes
			// entry.
			myNoConfirm.IsSelected = true;

			// First tick after 100 ms, then every 1000 ms. Each tick refreshes the capacity
			// figures that VerifyClusterRequirements reads.
			myDrainTimer = new Timer(TimerCallback, null, 100, 1000);
		}

		#endregion

		/// <summary>
		/// Example: one server gives node, was, it and node was; zero or two servers give nodes,
		/// were, they and nodes were.
		/// </summary>
		internal void SetupWording()
		{
			myNodeNounAccourdingToCount = "node" + (mySelectedServerNodes.Count != 1 ? "s" : "");
			myNodeParticipleAccourdingToCount = mySelectedServerNodes.Count != 1 ? "were" : "was";
			myNodePronounAccordingToCount = mySelectedServerNodes.Count != 1 ? "they" : "it";
			myNodeNounWithParticipleAccourdingToCount = myNodeNounAccourdingToCount
								+ " " + myNodeParticipleAccourdingToCount;
		}

		/// <summary>
		/// Reads the capacity fields from the latest DrainThread pass, so before the first tick
		/// both are zero and the space check passes. Space is checked first, and the uptime message
		/// appears only when space suffices. Example: 1,100,000 MB needed against 900,000 MB
		/// available shows the space error.
		/// </summary>
		internal void VerifyClusterRequirements()
		{
			bool isError = false;
			string msg = "";

			if (sourceCapacityMB > targetCapacityMB)
			{
				isError = true;
				msg = "There is not enough free space available in the cluster!"
									+ "\n\rNeeded space: " + Common.GetCapacityString((long)sourceCapacityMB, Common.CapacityUnit.MB)
									+ "\nAvailable space: " + Common.GetCapacityString(targetCapacityMB, Common.CapacityUnit.MB);
			}
			else if (myIsAllLongEnoughOnline == false)
			{
				isError = true;
				msg = "The " + myNodeNounAccourdingToCount + " must be online for at least " +
					  myMinimumLongEnoughMinutes + "min before " + myNodePronounAccordingToCount +
					  " can be retired. Please try again later.";
			}

			// On an error the selection is pushed back to no, and the retire button is disabled
			// after the modal warning closes.
			if (isError)
			{
				myYesConfirm.IsSelected = false;
				myNoConfirm.IsSelected = true;

				// The warning is modal and owned by the application's main window, not by this
				// dialog.
				var warningWindow = new WarningWindow("Retire node", "Error", msg);
				warningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				warningWindow.Owner = Application.Current.MainWindow;
				warningWindow.ShowDialog();

				myRetireButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Phases run in a fixed order: disks are retired and storage drained, then gateways go
		/// offline, then object stores go offline. After each phase a cancel runs the reverts for
		/// that phase and the earlier ones and returns without starting later phases. The drain
		/// display is hidden in every outcome, and exceptions are traced and rethrown to OnRetire.
		/// </summary>
		private void DoRetire()
		{
			try
			{
				// Without this, failures from a previous run would keep nodes out of the drain
				// sums and the waits.
				myFailedNodeList.Clear();

				if (mySelectedStorageNodes.Count > 0)
				{
					// The flag is read before and after the call. A cancel before the phase skips
					// its work but still runs the revert, and a cancel during the phase is seen
					// right after it returns.
					if (!myIsCanceling)
					{
						RetireStorageDisks();
					}

					if (myIsCanceling)
					{
						RevertRetireStorageDisks();
						return;
					}
				}

				if (mySelectedGatewayNodes.Count > 0)
				{
					if (!myIsCanceling)
					{
						TakeGatewayOffline();
					}

					if (myIsCanceling)
					{
						RevertRetireStorageDisks();
						RevertTakeGatewayOffline();
						return;
					}
				}

				if (mySelectedStorageNodes.Count > 0)
				{
					if (!myIsCanceling)
					{
						TakeObjectStoreOffline();
					}

					if (myIsCanceling)
					{
						if (mySelectedGatewayNodes.Count > 0)
						{
							RevertTakeGatewayOffline();
						}
						RevertRetireStorageDisks();
						RevertTakeStorageOffline();
						return;
					}
				}

			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ConfirmRetireNodesWindow::DoRetire] " + exc);
				throw;
			}
			finally
			{
				myDrainSP.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Sleeps theTimes slices of theMilliseconds each and pumps UI events after every slice.
		/// Example: (20, 100) waits about 2 seconds in 100 slices, and (50, 1) waits one 50 ms
		/// slice.
		/// </summary>
		private void SleepWithoutBlocking(int theMilliseconds, int theTimes)
		{
			// Loop for the specified amount of time, sleeping for a short period of time and then performing any necessary events.
			var end = DateTime.Now.AddMilliseconds(theMilliseconds * theTimes);
			// The deadline ends the loop early if the slices plus event handling run past
			// theMilliseconds * theTimes.
			for (int i = 0; i < theTimes && end > DateTime.Now; i++)
			{
				Thread.Sleep(theMilliseconds);
				Common.DoEvents();
			}
		}

		/// <summary>
		/// Runs on the UI thread through the dispatcher on each timer tick. It resets and
		/// recomputes the two capacity totals, sums the selected servers' gateway dirty counts and
		/// cached metadata, and writes everything to the debug fields. Any exception is traced here
		/// and never reaches TimerCallback.
		/// </summary>
		private void DrainThread()
		{
			try
			{
				// The three early exits are no selection, a parent that is not a cluster, and a
				// cluster with no servers. Each leaves the previous capacity totals in place,
				// because the reset comes later.
				if (mySelectedServerNodes.Count == 0)
				{
					return;
				}

				ClusterNode clusterNode = mySelectedServerNodes[0].ParentNode as ClusterNode;
				if (clusterNode == null)
				{
					Trace.WriteLine("[ConfirmRetireNodesWindow::DrainThread] DrainThread clusterNode is NULL");
					return;
				}

				if (clusterNode.ServerNodeList.Count == 0)
				{
					Trace.WriteLine("[ConfirmRetireNodesWindow::DrainThread] DrainThread clusterNode.ServerNodeList is 0");
					return;
				}				

				// These sums are locals rebuilt from zero on every pass; only the capacity totals
				// are fields.
				ulong gatewayDirtyBlocks = 0;
				ulong gatewayDirtyFiles = 0;
				ulong gatewayOwnerships = 0;
				ulong storageMetadataFiles = 0;

				int onlineServerCount = 0;
				int selectedOnlineServerCount = 0;

				// Reset before summing, so each pass reflects the current disks instead of adding
				// to the last pass.
				sourceCapacityMB = 0;
				targetCapacityMB = 0;

				clusterResilienceLimit = clusterNode.ObjectStoreClusterNode.PublishedConfig.ClusterResilienceLimit;

				// Calulate the available target storage capacity in the cluster.
				foreach (ServerNode serverNode in clusterNode.ServerNodeList.Values)
				{
					if (serverNode.IsOnline)
					{
						onlineServerCount++;
					}

					// A server adds target capacity only if it is online and its NodeName matches
					// no selected server.
					if (serverNode.IsOnline && 
						(mySelectedServerNodes.FindIndex(node => node.NodeName == serverNode.NodeName) < 0))
					{
						// The lock is taken on the server's disk list itself, as every method here
						// does while enumerating a disk list.
						List<DiskNode> diskNodeListClone = serverNode.ObjectStoreNode.DiskNodeList;
						lock(diskNodeListClone)
						{
							foreach (DiskNode diskNode in serverNode.ObjectStoreNode.DiskNodeList)
							{
								if (diskNode.SlotState == DiskSlotState.Online
									&& diskNode.DiskState == DiskState.Online)
								{
									// Free space per disk in MB. Total is divided by 1,000,000
									// with integer division to match UsedMB. Example: Total
									// 4,000,000,000,000 and UsedMB 1,500,000 add 2,500,000. Only
									// online servers that are not selected count, and only their
									// disks that are online in an online slot.
									targetCapacityMB += (diskNode.Total / 1000000) - diskNode.UsedMB;
								}
							}
						}
					}
					else
					{
						unavailableTargetNodes++;
					}
				}

				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					if (serverNode.IsOnline)
					{
						selectedOnlineServerCount++;
					}

					// Gateway figures are summed for every selected server, online or not, and
					// ownerships combine Ownerships with CacheOwnerships.
					gatewayDirtyBlocks += serverNode.GatewayNode.Status.CacheDirtyBlocks;
					gatewayDirtyFiles  += serverNode.GatewayNode.Status.FilesDirty;
					gatewayOwnerships  += serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships;

					storageMetadataFiles += serverNode.ObjectStoreNode.Status.FileMetadataCached;

					// Calulate the needed storage capacity in the cluster.
					List<DiskNode> diskNodeListClone = serverNode.ObjectStoreNode.DiskNodeList;
					lock(diskNodeListClone)
					{
						foreach (DiskNode diskNode in serverNode.ObjectStoreNode.DiskNodeList)
						{
							// Used space counts every disk in an online slot, whatever its disk
							// state and whether or not the server is online. The total is then
							// raised by 10%: 1,000,000 MB used becomes 1,100,000 MB needed.
							if (diskNode.SlotState == DiskSlotState.Online)
							{
								sourceCapacityMB += diskNode.UsedMB;
							}
						}
					}
				}

				// Secure a little bit extra spage, because we still can have some changes coming in.
				sourceCapacityMB *= 1.1;

				// These assignments touch controls, which is why TimerCallback runs this method
				// through the dispatcher.
				myDebugTotalServers.Text    = clusterNode.ServerNodeList.Count.ToString();
				myDebugServersOnline.Text   = onlineServerCount.ToString();
				myDebugSelectedServersOnline.Text = selectedOnlineServerCount.ToString();
				myDebugFilesDirty.Text      = gatewayDirtyFiles.ToString();
				myDebugBlocksDirty.Text     = gatewayDirtyBlocks.ToString();
				myDebugOwnerships.Text      = gatewayOwnerships.ToString();
				myDebugStorageFiles.Text    = storageMetadataFiles.ToString();
				myDebugNeededCapacity.Text  = Common.GetCapacityString((long)sourceCapacityMB, Common.CapacityUnit.MB);
				myDebugAvailableCapacity.Text = Common.GetCapacityString(targetCapacityMB, Common.CapacityUnit.MB);
				myDebugResilienceLimit.Text = clusterResilienceLimit.ToString();

				// Base values are written on the first pass only and give a starting point for the
				// current figures.
				if (!isBaseValuesSet)
				{
					myDebugFilesDirtyBase.Text   = gatewayDirtyFiles.ToString();
					myDebugBlocksDirtyBase.Text  = gatewayDirtyBlocks.ToString();
					myDebugStorageFilesBase.Text = storageMetadataFiles.ToString();
					myDebugOwnershipsBase.Text   = gatewayOwnerships.ToString();
				}

				isBaseValuesSet = true;
			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ConfirmRetireNodesWindow::DrainThread] " + exc);
			}
		}

		/// <summary>
		/// Shows the drain panel and offers 100% remaining. updateDonut accepts only values at or
		/// below the shown remaining value, so the 100 takes effect only when the chart already
		/// shows 100 or more.
		/// </summary>
		private void initDonut()
		{
			myDrainSP.Visibility = Visibility.Visible;
			updateDonut(100.0f);
		}

		/// <summary>
		/// Keeps the donut from moving backward: a value above the shown remaining percentage is
		/// ignored. Example: 37.8 gives a 37.8 and 62.2 split and the text 37%, since the cast to
		/// ulong truncates.
		/// </summary>
		private void updateDonut(float current)
		{
			if (myRemainingDP.Value < current)
			{
				return;
			}

			myRemainingDP.Value = (double)current;
	        myDoneDP.Value = (double)(100.0f - current);

			string perCent = (ulong)current + "%";
			myDrainPercent.Text = perCent;
			myDrainPercent.ToolTip = perCent + " of the data remains to be drained.";
			myPieChart.ToolTip = perCent + " of the data remains to be drained.";
		}

		/// <summary>
		/// Takes a baseline of dirty files, dirty blocks and ownerships across all selected
		/// servers, then polls about every 50 ms until the accepted sum is zero or the user
		/// cancels. Example: baselines of 100 files, 400 blocks and 0 ownerships with current
		/// readings of 20, 80 and 0 give 100 of 500, so 20% remains.
		/// </summary>
		private void DrainGateway()
		{
			Trace.WriteLine("[DrainGateway] Starting...");

			myBusyIndicator.BusyContent = "Draining gateway...";
			initDonut();

			ulong gatewayDirtyBlocks = 0;
			ulong gatewayDirtyFiles = 0;
			ulong gatewayOwnerships = 0;

			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				gatewayDirtyFiles  += serverNode.GatewayNode.Status.FilesDirty;
				gatewayDirtyBlocks += serverNode.GatewayNode.Status.CacheDirtyBlocks;
				gatewayOwnerships  += serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships;
			}

			ulong prevFilesDirty  = 0;
			ulong prevBlocksDirty = 0;
			ulong prevOwnerships  = 0;

			// A non-zero placeholder; the loop body always overwrites it before the test.
			ulong currDirtyBlocks  = 1;

			do
			{
				ulong newGatewayDirtyBlocks = 0;
				ulong newGatewayDirtyFiles  = 0;
				ulong newGatewayOwnerships  = 0;

				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					// Failed servers are left out of the current sums, while the baseline still
					// includes them.
					if (myFailedNodeList.Contains(serverNode))
						continue;

					newGatewayDirtyFiles  += serverNode.GatewayNode.Status.FilesDirty;
					newGatewayDirtyBlocks += serverNode.GatewayNode.Status.CacheDirtyBlocks;
					newGatewayOwnerships  += serverNode.GatewayNode.Status.Ownerships + serverNode.GatewayNode.Status.CacheOwnerships;
				}

				// Each category accepts a reading only when it is not above its baseline. Example:
				// with a baseline of 100 files, a reading of 120 keeps the last accepted value and
				// a reading of 90 replaces it.
				if (newGatewayDirtyFiles <= gatewayDirtyFiles)
				{
					prevFilesDirty = newGatewayDirtyFiles;
				}

				if (newGatewayDirtyBlocks <= gatewayDirtyBlocks)
				{
					prevBlocksDirty = newGatewayDirtyBlocks;
				}

				if (newGatewayOwnerships <= gatewayOwnerships)
				{
					prevOwnerships = newGatewayOwnerships;
				}

				currDirtyBlocks = prevFilesDirty + prevBlocksDirty + prevOwnerships;
				ulong leftBlocks = gatewayDirtyFiles + gatewayDirtyBlocks + gatewayOwnerships;

				// With an all-zero baseline the percentage is skipped, and no reading can be
				// accepted above zero, so currDirtyBlocks is zero and the loop ends after one
				// pass.
				if (leftBlocks > 0)
				{
					float curInProcent = ((float)currDirtyBlocks / (float)leftBlocks) * 100;
					updateDonut(curInProcent);
				}

				myBusyIndicator.BusyContent = "Draining gateway: " + prevFilesDirty + " files, " + prevBlocksDirty + " blocks and " + prevOwnerships + " ownerships left...";
				SleepWithoutBlocking(50, 1);

			} while (!myIsCanceling && (currDirtyBlocks > 0));

			// After the drain a pause of about 2 seconds follows, with events pumped.
			SleepWithoutBlocking(20, 100);
		}

		/// <summary>
		/// Follows the same scheme as DrainGateway with a single counter, the cached file metadata
		/// of all selected servers. Failed servers are not excluded here. Example: a baseline of
		/// 2,000 and a reading of 500 show 25% remaining.
		/// </summary>
		private void DrainObjectstore()
		{
			Trace.WriteLine("[DrainObjectstore] Starting...");

			myBusyIndicator.BusyContent = "Draining storage...";
			initDonut();

			ulong fileMetadataCached = 0;
			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				fileMetadataCached += serverNode.ObjectStoreNode.Status.FileMetadataCached;
			}

			ulong prevfileMetadataCached  = 0;
			ulong currdirtyMetadataCached = 1;

			do
			{
				ulong newfileMetadataCached = 0;
				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					newfileMetadataCached += serverNode.ObjectStoreNode.Status.FileMetadataCached;
				}

				if (newfileMetadataCached <= fileMetadataCached)
				{
					prevfileMetadataCached = newfileMetadataCached;
				}


				currdirtyMetadataCached = prevfileMetadataCached;
				ulong leftBlocks = fileMetadataCached;

				if (leftBlocks > 0)
				{
					float curInProcent = ((float)currdirtyMetadataCached / (float)leftBlocks) * 100;
					updateDonut(curInProcent);
				}

				myBusyIndicator.BusyContent = "Draining storage: " + prevfileMetadataCached + " files left...";
				SleepWithoutBlocking(50, 1);

			} while (!myIsCanceling && (currdirtyMetadataCached > 0));

			SleepWithoutBlocking(20, 100);
		}

		/// <summary>
		/// Runs on a thread-pool thread. Dispatcher.Invoke blocks it until DrainThread has finished
		/// on the UI thread, and exceptions are traced instead of escaping the timer thread.
		/// </summary>
		internal void TimerCallback(Object theObj)
		{
			try
			{
				InvokeTimer invokeTimer = new InvokeTimer(DrainThread);
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, invokeTimer);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ConfirmRetireNodesWindow::TimerCallback] " + exc);
			}
		}

		#region TakeNodeOffline

		/// <summary>
		/// Pending from Begin means the operation was accepted and is running. Any other
		/// code counts as a failure: the server is put in myFailedNodeList and gets no End poll.
		/// All errors are shown together in one warning. Draining then happens before the wait for
		/// the offline state.
		/// </summary>
		private void TakeGatewayOffline()
		{
			Trace.WriteLine("[TakeGatewayOffline] Starting");

			// Tell all selected nodes to start the node offline process
			myBusyIndicator.BusyContent = "Taking gateway offline...";

			List<string> serverErrorList = new List<string>();

			Dictionary<ulong, ServerNode> takeOfflineDictionary = new Dictionary<ulong, ServerNode>();
			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				ClusterNode clusterNode = serverNode.ParentNode as ClusterNode;

				ulong operationId;
				// The two true flags are passed for every server. The operation id returned by
				// Begin keys the End poll.
				ManagementErrorCode error = clusterNode.GatewayClusterNode.Cluster.TakeNodeOfflineBegin(
					serverNode.ServerName, true, true, out operationId);

				if (error != ManagementErrorCode.Pending)
				{
					Trace.WriteLine("[TakeGatewayOffline] Error TakeNodeOfflineBegin: " + serverNode.Name
						+ "; error: " + error);
					serverErrorList.Add(string.Format("Error taking gateway offline in server: {0}. Description: {1}", serverNode.Name, error));

					if (!myFailedNodeList.Contains(serverNode))
					{
						myFailedNodeList.Add(serverNode);
					}

					continue;
				}

				takeOfflineDictionary.Add(operationId, serverNode);
			}

			// Wait for all seleted nodes to go offline
			do
			{
				// A copy is enumerated so entries can be removed from the original inside the
				// loop. Polling goes on until every operation has ended with None or an error,
				// with no pause other than the End call's DiskTimeoutTime and event pumping.
				foreach (var item in new Dictionary<ulong, ServerNode>(takeOfflineDictionary))
				{
					ServerNode serverNode = item.Value;
					var clusterNode = serverNode.ParentNode as ClusterNode;

					ManagementErrorCode error = clusterNode.GatewayClusterNode.Cluster.TakeNodeOfflineEnd(item.Key, Settings.Default.DiskTimeoutTime);
					if (error == ManagementErrorCode.None)
					{
						// Only operations that ended with None are waited on for the Offline
						// state.
						offlineGatewaysToWaitFor.Add(serverNode.GatewayNode);
						takeOfflineDictionary.Remove(item.Key);
					}
					else if (error != ManagementErrorCode.Pending)
					{
						takeOfflineDictionary.Remove(item.Key);

						Trace.WriteLine("[TakeGatewayOffline] Error TakeNodeOfflineEnd: " + serverNode.Name
							+ "; error: " + error);
						serverErrorList.Add(string.Format("Error taking gateway offline in server: {0}. Description: {1}", serverNode.Name, error));

						if (!myFailedNodeList.Contains(serverNode))
						{
							myFailedNodeList.Add(serverNode);
						}
					}
				}

				Common.DoEvents();
			} while (takeOfflineDictionary.Count > 0);

			if (serverErrorList.Count > 0)
			{
				string errorList = string.Empty;
				foreach (string err in serverErrorList)
				{
					errorList += err + "\n";
				}

				// The warning is modal and owned by this window, so the drain starts only after
				// the user closes it.
				new WarningWindow("Take gateway offline", "Warning", errorList) { Owner = this }.ShowDialog();
			}

			DrainGateway();

			WaitForGatewayOffline();
		}

		/// <summary>
		/// Every 50 ms it rebuilds offlineGateways from the waited-on gateways that report Offline,
		/// and it ends when that list holds all of them. Entries found in myFailedNodeList are
		/// dropped from the wait list. It does not read myIsCanceling, and with nothing to wait for
		/// it ends after one pass.
		/// </summary>
		private void WaitForGatewayOffline()
		{
			Trace.WriteLine("[WaitForGatewayOffline] Starting...");
			myBusyIndicator.BusyContent = "Waiting for gateway to go offline...";

			do
			{
				offlineGateways.Clear();
				foreach (GatewayNode gatewayNode in new List<GatewayNode>(offlineGatewaysToWaitFor))
				{
					if (gatewayNode == null)
					{
						// The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(gatewayNode))
					{
						// Node had an error when checking state. Remove it.
						offlineGatewaysToWaitFor.Remove(gatewayNode);
						continue;	
					}

					if (gatewayNode.Management.NodeState == NodeState.Offline)
					{
						offlineGateways.Add(gatewayNode);
					}
				}

				SleepWithoutBlocking(50, 1);
			} while (offlineGateways.Count != offlineGatewaysToWaitFor.Count);
		}

		#endregion

		#region RevertTakeNodeOffline

		/// <summary>
		/// Starts TakeNodeOnlineBegin for each gateway in offlineGateways that is not already
		/// Online. Successes go to WaitForRevertTakeGatewayOffline. An End failure puts the owning
		/// server into myFailedNodeList, while a Begin failure is only traced.
		/// </summary>
		private void RevertTakeGatewayOffline()
		{
			Trace.WriteLine("[RevertTakeGatewayOffline] Starting");

			myBusyIndicator.BusyContent = "Bringing gateway online...";

			Dictionary<GatewayNode, ulong> takeOnlineDictionary = new Dictionary<GatewayNode, ulong>();
			foreach (GatewayNode gatewayNode in offlineGateways)
			{
				if (gatewayNode != null && gatewayNode.Management.NodeState != NodeState.Online)
				{
					ulong operationId;
					var serverNode = gatewayNode.ParentNode as ServerNode;
					// The cluster is reached through the gateway's parent server, so the gateway
					// must still be attached to one.
					var clusterNode = serverNode.ParentNode as ClusterNode;
					ManagementErrorCode error = clusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineBegin(serverNode.ServerName, out operationId);

					if (error == ManagementErrorCode.Pending)
					{
						takeOnlineDictionary.Add(gatewayNode, operationId);
					}
					else
					{
						Trace.WriteLine("[RevertTakeGatewayOffline] Error TakeNodeOnlineBegin: " + serverNode.Name
										+ "; error: " + error);
					}
				}

				Common.DoEvents();
			}

			// Unlike the forward path, operations are finished one at a time: the inner loop spins
			// on a single operation until it stops returning Pending.
			foreach (var item in new Dictionary<GatewayNode, ulong>(takeOnlineDictionary))
			{
				ManagementErrorCode error;
				do
				{
					Common.DoEvents();

					var serverNode = item.Key.ParentNode as ServerNode;
					var clusterNode = serverNode.ParentNode as ClusterNode;

					error = clusterNode.GatewayClusterNode.Cluster.TakeNodeOnlineEnd(item.Value, Settings.Default.DiskTimeoutTime);

				} while (error == ManagementErrorCode.Pending);

				if (error != ManagementErrorCode.None)
				{
					Trace.WriteLine("[RevertTakeGatewayOffline] Error TakeNodeOnlineBegin: " + item.Key.Name
					+ "; error: " + error);

					if (!myFailedNodeList.Contains(item.Key.ParentNode))
					{
						myFailedNodeList.Add(item.Key.ParentNode);
					}
				}
				else
				{
					offlineGatewaysRevertedToWaitFor.Add(item.Key);
					Common.DoEvents();
				}
			}

			WaitForRevertTakeGatewayOffline();
		}

		/// <summary>
		/// Polls the same way as WaitForGatewayOffline, but counts gateways that report Online.
		/// </summary>
		private void WaitForRevertTakeGatewayOffline()
		{
			Trace.WriteLine("[WaitForRevertTakeGatewayOffline] Starting");

			do
			{
				offlineGatewaysReverted.Clear();
				foreach (GatewayNode gatewayNode in new List<GatewayNode>(offlineGatewaysRevertedToWaitFor))
				{
					if (gatewayNode == null)
					{
						// The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(gatewayNode))
					{
						// Node had an error when checking state. Remove it.
						offlineGatewaysRevertedToWaitFor.Remove(gatewayNode);
						continue;
					}

					if (gatewayNode.Management.NodeState == NodeState.Online)
					{
						offlineGatewaysReverted.Add(gatewayNode);
					}
				}

				SleepWithoutBlocking(50, 1);
			} while (offlineGatewaysReverted.Count != offlineGatewaysRevertedToWaitFor.Count);
		}

		#endregion

		#region RetireStorageDisks

		/// <summary>
		/// Under each server's disk-list lock, calls RetireDiskBegin for every disk of type Storage
		/// on each selected server, keyed by operation id with its server and disk. Failed Begin or
		/// End calls go into one warning but do not mark the server failed. Disks whose End
		/// returned None are grouped per server for WaitForRetireStorageDisks, which then drains
		/// the object store.
		/// </summary>
		private void RetireStorageDisks()
		{
			Trace.WriteLine("[RetireStorageDisks] Starting");

			// Tell all selected nodes to start the node offline process
			myBusyIndicator.BusyContent = "Retiring storage disks...";

			List<string> serverErrorList = new List<string>();

			Dictionary<ulong, Tuple<ServerNode, DiskNode>> takeOfflineDictionary = new Dictionary<ulong, Tuple<ServerNode, DiskNode>>();
			foreach (ServerNode serverNode in mySelectedServerNodes)
			{
				ClusterNode clusterNode = serverNode.ParentNode as ClusterNode;

				lock (serverNode.ObjectStoreNode.DiskNodeList)
				{
					foreach (DiskNode diskNode in serverNode.ObjectStoreNode.DiskNodeList)
					{
						if (diskNode.DiskType != DiskSlotType.Storage)
						{
							continue;
						}

						ulong operationId;
						ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.RetireDiskBegin(
										serverNode.ServerName, DiskSlotType.Storage, (ushort)diskNode.Slot, out operationId);

						if (error != ManagementErrorCode.Pending)
						{
							Trace.WriteLine("[RevertTakeGatewayOffline] Error RetireDiskBegin: "
											+ "Server(" + serverNode.Name + ") disk(" + diskNode.Name + "); error(" + error + ")");
							serverErrorList.Add(string.Format("Error retiring stirage disk {0} in Server: {1}. Description: {2}", diskNode.Name, serverNode.Name, error));

							continue;
						}

						takeOfflineDictionary.Add(operationId, new Tuple<ServerNode, DiskNode>(serverNode, diskNode));
					}
				}
			}

			// Wait for all seleted disks go to retired.
			do
			{
				// Each pass calls RetireDiskEnd for every pending operation. None records the disk
				// under its server, any other code except Pending records an error, and both
				// remove the operation.
				foreach (var item in new Dictionary<ulong, Tuple<ServerNode, DiskNode>>(takeOfflineDictionary))
				{
					ServerNode serverNode = item.Value.Item1;
					ClusterNode clusterNode = serverNode.ParentNode as ClusterNode;
					DiskNode diskNode = item.Value.Item2;

					ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.
						RetireDiskEnd(item.Key, Settings.Default.DiskTimeoutTime);					

					if (error == ManagementErrorCode.None)
					{
						if (retiredStorageDisksToWaitFor.ContainsKey(serverNode))
						{
							retiredStorageDisksToWaitFor[serverNode].Add(diskNode);
						}
						else
						{
							retiredStorageDisksToWaitFor.Add(serverNode, new List<DiskNode> { diskNode });
						}

						takeOfflineDictionary.Remove(item.Key);
					}
					else if (error != ManagementErrorCode.Pending)
					{
						takeOfflineDictionary.Remove(item.Key);

						Trace.WriteLine("[RevertTakeGatewayOffline] Error RetireDiskEnd: "
											+ "Server(" + serverNode.Name + ") disk(" + item.Value.Item2.Name + "); error(" + error + ")");
						serverErrorList.Add(string.Format("Error retiring storage disk {0} in Server: {1}. Description: {2}", item.Value.Item2.Name, serverNode.Name, error));
					}
				}

				Common.DoEvents();
			} while (takeOfflineDictionary.Count > 0);

			if (serverErrorList.Count > 0)
			{
				string errorList = string.Empty;
				foreach (string err in serverErrorList)
				{
					errorList += err + "\n";
				}

				// Modal and owned by this window, so the retirement wait and the drain start only
				// after the user closes it.
				new WarningWindow("Retire, nodes", "Warning", errorList) { Owner = this }.ShowDialog();
			}

			WaitForRetireStorageDisks();
		}

		/// <summary>
		/// Every 50 ms, records per server the disks reported Retired in an Offline slot. The loop
		/// ends when retiredStorageDisks has as many server keys as retiredStorageDisksToWaitFor,
		/// and then DrainObjectstore runs. With no successful retirements both are empty, and it
		/// goes on after one pass.
		/// </summary>
		private void WaitForRetireStorageDisks()
		{
			Trace.WriteLine("[WaitForRetireStorageDisks] Starting");

			do
			{
				foreach (var item in new Dictionary<ServerNode, List<DiskNode>>(retiredStorageDisksToWaitFor))
				{
					if (item.Key == null)
					{
						// The node no longer exists, skip it.
						continue;
					}

					ServerNode serverNode = item.Key;

					if (myFailedNodeList.Contains(item.Key))
					{
						// Node had an error when checking state. Remove it.
						retiredStorageDisksToWaitFor.Remove(item.Key);
					}

					foreach (DiskNode diskNode in item.Value)
					{
						// A retired disk stays in its slot, offline, as the status reports it.
						if (diskNode.DiskState == DiskState.Retired && diskNode.SlotState == DiskSlotState.Offline)
						{
							if (retiredStorageDisks.ContainsKey(serverNode))
							{
								retiredStorageDisks[serverNode].Add(diskNode);
							}
							else
							{
								retiredStorageDisks.Add(serverNode, new List<DiskNode>{ diskNode });
							}
						}
					}
				}
				SleepWithoutBlocking(50, 1);

			} while (retiredStorageDisks.Count != retiredStorageDisksToWaitFor.Count);

			DrainObjectstore();
		}

		/// <summary>
		/// Undoes disk retirement in two steps for each server found in retiredStorageDisks. Its
		/// Storage-type disks are first taken offline and waited on until they report Offline in an
		/// Offline slot, then RevertRetireStorageDisksBringOnline brings them online. Pauses of
		/// about 4 seconds surround the offline wait, and Begin and End errors go into one warning.
		/// </summary>
		private void RevertRetireStorageDisks()
		{
			Trace.WriteLine("[RevertRetireStorageDisks] Starting");

			// Tell all selected nodes to start the node offline process
			myBusyIndicator.BusyContent = "Bringing storage disks online...";

			List<string> serverErrorList = new List<string>();

			Dictionary<ulong, Tuple<ServerNode, DiskNode>> takeOfflineDictionary = new Dictionary<ulong, Tuple<ServerNode, DiskNode>>();
			// The disks come from the server's current disk list, so all of its Storage-type disks
			// are taken offline, not only the recorded ones.
			foreach (KeyValuePair<ServerNode, List<DiskNode>> diskKeyValue in retiredStorageDisks)
			{
				ClusterNode clusterNode = diskKeyValue.Key.ParentNode as ClusterNode;

				lock (diskKeyValue.Key.ObjectStoreNode.DiskNodeList)
				{
					foreach (DiskNode diskNode in diskKeyValue.Key.ObjectStoreNode.DiskNodeList)
					{
						if (diskNode.DiskType != DiskSlotType.Storage)
						{
							continue;
						}

						ulong operationId;
						ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOfflineBegin(
										diskKeyValue.Key.ServerName, DiskSlotType.Storage, (ushort)diskNode.Slot, out operationId);

						if (error != ManagementErrorCode.Pending)
						{
							Trace.WriteLine("[WaitForRetireStorageDisks] Error TakeDiskOfflineBegin: "
											+ "Server(" + diskKeyValue.Key.Name + ") disk(" + diskNode.Name + "); error(" + error + ")");
							serverErrorList.Add(string.Format("Error bringing online disk {0} in Server: {1}. Description: {2}", diskNode.Name, diskKeyValue.Key.Name, error));

							continue;
						}

						takeOfflineDictionary.Add(operationId, new Tuple<ServerNode, DiskNode>(diskKeyValue.Key, diskNode));
					}
				}
			}

			// Wait for all seleted disks go to retired.
			do
			{
				foreach (var item in new Dictionary<ulong, Tuple<ServerNode, DiskNode>>(takeOfflineDictionary))
				{
					ServerNode serverNode = item.Value.Item1;
					ClusterNode clusterNode = serverNode.ParentNode as ClusterNode;
					DiskNode diskNode = item.Value.Item2;

					ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.
						TakeDiskOfflineEnd(item.Key, Settings.Default.DiskTimeoutTime);

					if (error == ManagementErrorCode.None)
					{
						if (retiredStorageDisksRevertedToWaitFor.ContainsKey(serverNode))
						{
							retiredStorageDisksRevertedToWaitFor[serverNode].Add(diskNode);
						}
						else
						{
							retiredStorageDisksRevertedToWaitFor.Add(serverNode, new List<DiskNode> { diskNode });
						}

						takeOfflineDictionary.Remove(item.Key);
					}
					else if (error != ManagementErrorCode.Pending)
					{
						takeOfflineDictionary.Remove(item.Key);

						Trace.WriteLine("[WaitForRetireStorageDisks] Error TakeDiskOfflineEnd: "
											+ "Server(" + serverNode.Name + ") disk(" + diskNode.Name + "); error(" + error + ")");

						serverErrorList.Add(string.Format("Error bringing online disk {0} in Server: {1}. Description: {2}", item.Value.Item2.Name, serverNode.Name, error));
					}
				}

				Common.DoEvents();

			} while (takeOfflineDictionary.Count > 0);

			if (serverErrorList.Count > 0)
			{
				string errorList = string.Empty;
				foreach (string err in serverErrorList)
				{
					errorList += err + "\n";
				}

				new WarningWindow("Revert retire storage disks", "Warning", errorList) { Owner = this }.ShowDialog();
			}

			SleepWithoutBlocking(20, 200);

			Trace.WriteLine("[WaitForRevertRetireStorageDisks] Starting");

			// The loop ends when every server that had a disk taken offline has at least one disk
			// seen Offline in an Offline slot.
			do
			{
				foreach (var item in new Dictionary<ServerNode, List<DiskNode>>(retiredStorageDisksRevertedToWaitFor))
				{
					if (item.Key == null)
					{
						// The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(item.Key))
					{
						// Node had an error when checking state. Remove it.
						retiredStorageDisksRevertedToWaitFor.Remove(item.Key);
					}

					ServerNode serverNode = item.Key;

					foreach (DiskNode diskNode in item.Value)
					{
						// Offline in an Offline slot is the state this wait treats as the end of the
						// offline phase.
						if (diskNode.DiskState == DiskState.Offline && diskNode.SlotState == DiskSlotState.Offline)
						{
							if (retiredStorageDisksReverted.ContainsKey(serverNode))
							{
								retiredStorageDisksReverted[serverNode].Add(diskNode);
							}
							else
							{
								retiredStorageDisksReverted.Add(serverNode, new List<DiskNode>{ diskNode });
							}
						}
					}
				}

				SleepWithoutBlocking(50, 1);

			} while (retiredStorageDisksReverted.Count != retiredStorageDisksRevertedToWaitFor.Count);

			SleepWithoutBlocking(20, 200);

			RevertRetireStorageDisksBringOnline();
		}

		/// <summary>
		/// Calls TakeDiskOnlineBegin for every Storage-type disk of each server that reached the
		/// offline state, then clears both revert dictionaries so they can track the online step.
		/// Disks whose End returned None are regrouped per server. The final wait ends when every
		/// such server shows at least one Online disk in an Online slot.
		/// </summary>
		private void RevertRetireStorageDisksBringOnline()
		{
			Trace.WriteLine("[RevertRetireStorageDisksBringOnline] Starting");

			// Tell all selected nodes to start the node offline process
			myBusyIndicator.BusyContent = "Bringing storage disks online...";

			List<string> serverErrorList = new List<string>();

			Dictionary<ulong, Tuple<ServerNode, DiskNode>> takeOnlineDictionary = new Dictionary<ulong, Tuple<ServerNode, DiskNode>>();
			foreach (KeyValuePair<ServerNode, List<DiskNode>> diskKeyValue in retiredStorageDisksReverted)
			{
				ClusterNode clusterNode = diskKeyValue.Key.ParentNode as ClusterNode;

				lock (diskKeyValue.Key.ObjectStoreNode.DiskNodeList)
				{
					foreach (DiskNode diskNode in diskKeyValue.Key.ObjectStoreNode.DiskNodeList)
					{
						if (diskNode.DiskType != DiskSlotType.Storage)
						{
							continue;
						}

						ulong operationId;
						ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeDiskOnlineBegin(
										diskKeyValue.Key.ServerName, DiskSlotType.Storage, (ushort)diskNode.Slot, out operationId);

						if (error != ManagementErrorCode.Pending)
						{
							Trace.WriteLine("[RevertRetireStorageDisksBringOnline] Error TakeDiskOnlineBegin: "
											+ "Server(" + diskKeyValue.Key.Name + ") disk(" + diskNode.Name + "); error(" + error + ")");
							serverErrorList.Add(string.Format("Error bringing online disk {0} in Server: {1}. Description: {2}", diskNode.Name, diskKeyValue.Key.Name, error));

							continue;
						}

						takeOnlineDictionary.Add(operationId, new Tuple<ServerNode, DiskNode>(diskKeyValue.Key, diskNode));
					}
				}
			}

			// The clear must come after the Begin loop, which enumerates
			// retiredStorageDisksReverted, and before the End loop, which refills
			// retiredStorageDisksRevertedToWaitFor.
			retiredStorageDisksReverted.Clear();
			retiredStorageDisksRevertedToWaitFor.Clear();
			// Wait for all seleted disks go to retired.
			do
			{
				foreach (var item in new Dictionary<ulong, Tuple<ServerNode, DiskNode>>(takeOnlineDictionary))
				{
					ServerNode serverNode = item.Value.Item1;
					ClusterNode clusterNode = serverNode.ParentNode as ClusterNode;
					DiskNode diskNode = item.Value.Item2;

					ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.
						TakeDiskOnlineEnd(item.Key, Settings.Default.DiskTimeoutTime);

					if (error == ManagementErrorCode.None)
					{
						if (retiredStorageDisksRevertedToWaitFor.ContainsKey(serverNode))
						{
							retiredStorageDisksRevertedToWaitFor[serverNode].Add(diskNode);
						}
						else
						{
							retiredStorageDisksRevertedToWaitFor.Add(serverNode, new List<DiskNode> { diskNode });
						}

						takeOnlineDictionary.Remove(item.Key);
					}
					else if (error != ManagementErrorCode.Pending)
					{
						takeOnlineDictionary.Remove(item.Key);

						Trace.WriteLine("[RevertRetireStorageDisksBringOnline] Error TakeDiskOnlineEnd: "
											+ "Server(" + serverNode.Name + ") disk(" + diskNode.Name + "); error(" + error + ")");

						serverErrorList.Add(string.Format("Error bringing online disk {0} in Server: {1}. Description: {2}"
							                                                   , item.Value.Item2.Name, serverNode.Name, error));
					}
				}

				Common.DoEvents();

			} while (takeOnlineDictionary.Count > 0);

			if (serverErrorList.Count > 0)
			{
				string errorList = string.Empty;
				foreach (string err in serverErrorList)
				{
					errorList += err + "\n";
				}

				new WarningWindow("Revert retire storage disks", "Warning", errorList) { Owner = this }.ShowDialog();
			}

			// A pause of about 4 seconds with events pumped comes before the state check.
			SleepWithoutBlocking(20, 200);

			Trace.WriteLine("[WaitForRevertRetireStorageDisksBringOnline] Starting");

			do
			{
				foreach (var item in new Dictionary<ServerNode, List<DiskNode>>(retiredStorageDisksRevertedToWaitFor))
				{
					if (item.Key == null)
					{
						// The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(item.Key))
					{
						// Node had an error when checking state. Remove it.
						retiredStorageDisksRevertedToWaitFor.Remove(item.Key);
					}

					ServerNode serverNode = item.Key;

					lock(item.Key.ObjectStoreNode.DiskNodeList)
					{
						foreach (DiskNode diskNode in item.Key.ObjectStoreNode.DiskNodeList)
						{
							// This scans the server's whole current disk list, not the recorded
							// disks. A disk counts once it is online in an online slot.
							if (diskNode.DiskState == DiskState.Online && diskNode.SlotState == DiskSlotState.Online)
							{
								if (retiredStorageDisksReverted.ContainsKey(serverNode))
								{
									retiredStorageDisksReverted[serverNode].Add(diskNode);
								}
								else
								{
									retiredStorageDisksReverted.Add(serverNode, new List<DiskNode> { diskNode });
								}
							}
						}
					}
				}

				SleepWithoutBlocking(50, 1);

			} while (retiredStorageDisksReverted.Count != retiredStorageDisksRevertedToWaitFor.Count);
		}

		#endregion

		#region TakeObjectStoreOffline

		/// <summary>
		/// Calls TakeNodeOfflineBegin with a 30-minute span for each selected object store that is
		/// not already Offline, then polls the End calls. An End error marks the node failed but
		/// still adds it to offlineStoragesToWaitFor, where the wait drops it. Begin failures are
		/// only traced and marked; no warning window is shown in this phase.
		/// </summary>
		private void TakeObjectStoreOffline()
		{
			Trace.WriteLine("[TakeObjectStoreOffline] Starting");

			// DoRetire already checks the flag; this check makes the method return at once if it
			// is called after a cancel.
			if (myIsCanceling)
			{
				Trace.WriteLine("[TakeObjectStoreOffline] - Not starting because the user canceled.");
				return;
			}

			// Tell all selected nodes to start the node offline process
			myBusyIndicator.BusyContent = "Taking storage offline...";

			// Keyed by node, so each node holds at most one pending operation.
			Dictionary<ObjectStoreNode, ulong> takeOfflineDictionary = new Dictionary<ObjectStoreNode, ulong>();
			foreach (ObjectStoreNode storageNode in mySelectedStorageNodes)
			{
				if (storageNode == null)
				{
					// The node no longer exists, skip it.
					continue;
				}

				// Stores that are already offline get no operation and are never waited on, so a
				// later revert does not bring them online.
				if (storageNode.Management.NodeState == NodeState.Offline)
				{
					continue;
				}

				ulong operationId;
				var serverNode = storageNode.ParentNode as ServerNode;
				var clusterNode = serverNode.ParentNode as ClusterNode;
				ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOfflineBegin(
					serverNode.ServerName, new TimeSpan(0, 30, 0), true, true, out operationId);

				if (error != ManagementErrorCode.Pending)
				{
					Trace.WriteLine("[TakeObjectStoreOffline] Error TakeNodeOfflineBegin: Server(" + serverNode.Name
						+ "); error(" + error + ")");

					if (!myFailedNodeList.Contains(storageNode))
					{
						myFailedNodeList.Add(storageNode);
					}
					continue;
				}

				takeOfflineDictionary.Add(storageNode, operationId);
			}

			// Wait for all seleted nodes to go offline
			do
			{
				foreach (KeyValuePair<ObjectStoreNode, ulong> item in new Dictionary<ObjectStoreNode, ulong>(takeOfflineDictionary))
				{
					ObjectStoreNode node = item.Key;
					if (myFailedNodeList.Contains(node))
					{
						takeOfflineDictionary.Remove(node);
						continue;
					}

					var serverNode = node.ParentNode as ServerNode;
					var clusterNode = serverNode.ParentNode as ClusterNode;

					ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOfflineEnd(item.Value, Settings.Default.DiskTimeoutTime);
					if (error == ManagementErrorCode.Pending)
					{
						continue;
					}

					if (error != ManagementErrorCode.None)
					{
						Trace.WriteLine("[TakeObjectStoreOffline] Error TakeNodeOfflineEnd: Server(" + serverNode.Name
							+ "); error(" + error + ")");
						myFailedNodeList.Add(node);
					}

					offlineStoragesToWaitFor.Add(node);
					takeOfflineDictionary.Remove(node);
				}

				Common.DoEvents();
			} while (takeOfflineDictionary.Count > 0);

			WaitForObjectStoreServiceOffline();
		}

		/// <summary>
		/// Polls the same way as WaitForGatewayOffline, for object stores. At the end
		/// offlineStorages holds the stores seen Offline, which RevertTakeStorageOffline uses.
		/// </summary>
		private void WaitForObjectStoreServiceOffline()
		{
			Trace.WriteLine("[WaitForObjectStoreServiceOffline] Starting");

			myBusyIndicator.BusyContent = "Taking storage offline...";

			do
			{
				offlineStorages.Clear();
				foreach (ObjectStoreNode storageNode in new List<ObjectStoreNode>(offlineStoragesToWaitFor))
				{
					if (storageNode == null)
					{
						//The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(storageNode))
					{
						//Remove node and skip to next node.
						offlineStoragesToWaitFor.Remove(storageNode);
						continue;
					}

					if (storageNode.Management.NodeState == NodeState.Offline)
					{
						offlineStorages.Add(storageNode);
					}
				}

				SleepWithoutBlocking(50, 1);
			} while (offlineStorages.Count != offlineStoragesToWaitFor.Count);
		}

		#endregion

		#region RevertTakeStorageOffline

		/// <summary>
		/// Brings every store in offlineStorages back online. It polls TakeNodeOnlineEnd for all
		/// pending operations, then checks every 50 ms until each successful one reports Online.
		/// Failures at Begin or End go to myFailedNodeList, which also removes them from the final
		/// wait.
		/// </summary>
		private void RevertTakeStorageOffline()
		{
			Trace.WriteLine("[RevertTakeStorageOffline] Starting");

			myBusyIndicator.BusyContent = "Bringing storage online...";

			Dictionary<ObjectStoreNode, ulong> takeOnlineDictionary = new Dictionary<ObjectStoreNode, ulong>();
			foreach (ObjectStoreNode storageNode in offlineStorages)
			{
				if (storageNode == null)
				{
					//The node no longer exists, skip it.
					continue;
				}

				ulong operationId;
				var serverNode = storageNode.ParentNode as ServerNode;
				var clusterNode = serverNode.ParentNode as ClusterNode;
				ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineBegin(serverNode.ServerName, out operationId);

				if (error != ManagementErrorCode.Pending)
				{
					Trace.WriteLine("[RevertTakeStorageOffline] Error TakeNodeOnlineBegin: Server(" + serverNode.Name
									+ "); error(" + error + ")");

					if (!myFailedNodeList.Contains(storageNode))
					{
						myFailedNodeList.Add(storageNode);
					}
					
					continue;
				}

				takeOnlineDictionary.Add(storageNode, operationId);
			}

			// Wait for all seleted nodes to go online or abort with the reason.
			do
			{
				foreach (var item in new Dictionary<ObjectStoreNode, ulong>(takeOnlineDictionary))
				{
					ObjectStoreNode node = item.Key;

					if (myFailedNodeList.Contains(node))
					{
						takeOnlineDictionary.Remove(node);
						continue;
					}

					var serverNode = node.ParentNode as ServerNode;
					var clusterNode = serverNode.ParentNode as ClusterNode;

					ManagementErrorCode error = clusterNode.ObjectStoreClusterNode.Cluster.TakeNodeOnlineEnd(item.Value, Settings.Default.DiskTimeoutTime);
					// Here events are pumped after each End call, not only after each pass.
					Common.DoEvents();

					if (error == ManagementErrorCode.Pending)
					{
						continue;
					}

					if (error != ManagementErrorCode.None)
					{
						Trace.WriteLine("[RevertTakeStorageOffline] Error TakeNodeOnlineEnd: Server(" + serverNode.Name
											+ "); error(" + error + ")");
						myFailedNodeList.Add(node);
					}
					else
					{
						offlineStoragesRevertedToWaitFor.Add(node);
					}
					takeOnlineDictionary.Remove(node);

				}
			} while (takeOnlineDictionary.Count > 0);

			Trace.WriteLine("[WaitForRevertTakeStorageOffline] Starting...");

			// Wait for all nodes to come online.
			do
			{
				offlineStoragesReverted.Clear();
				foreach (ObjectStoreNode storageNode in new List<ObjectStoreNode>(offlineStoragesRevertedToWaitFor))
				{
					if (storageNode == null)
					{
						//The node no longer exists, skip it.
						continue;
					}

					if (myFailedNodeList.Contains(storageNode))
					{
						//Remove node and skip to next node.
						offlineStoragesRevertedToWaitFor.Remove(storageNode);
						continue;
					}

					if (storageNode.Management.NodeState == NodeState.Online)
					{
						offlineStoragesReverted.Add(storageNode);
					}
				}

				SleepWithoutBlocking(50, 1);
			} while (offlineStoragesReverted.Count != offlineStoragesRevertedToWaitFor.Count);
		}

		#endregion

		#region Events

		/// <summary>
		/// Switches the dialog to progress mode, collects the online gateway and object-store
		/// nodes, and runs DoRetire on the UI thread. DoRetire pumps events, so Cancel stays
		/// clickable. The window is made closable only when DoRetire returns without an exception,
		/// and the finally block always swaps the cancel button for the close button.
		/// </summary>
		private void OnRetire(object theSender, RoutedEventArgs theE)
		{
			try
			{
				myProgressText.Text = "";
				myRetireButton.Visibility = Visibility.Hidden;
				myCancelButton.Visibility = Visibility.Visible;

				myBusyIndicator.BusyContent = "Retiring the selected " + myNodeNounAccourdingToCount + "...";
				myBusyIndicator.Visibility = Visibility.Visible;
				myConfirmComboBox.IsEnabled = false;

				// A node is included only if it exists and is Online right now. These lists decide
				// whether the storage and gateway phases run, and the storage list is what
				// TakeObjectStoreOffline walks.
				foreach (ServerNode serverNode in mySelectedServerNodes)
				{
					GatewayNode gatewayNode = serverNode.GatewayNode;
					if (gatewayNode != null
						&& gatewayNode.Management.NodeState == NodeState.Online)
					{
						mySelectedGatewayNodes.Add(gatewayNode);
					}

					ObjectStoreNode osn = serverNode.ObjectStoreNode;
					if (osn != null && osn.Management.NodeState == NodeState.Online)
					{
						mySelectedStorageNodes.Add(osn);
					}
				}

				myOfflineText.Visibility = Visibility.Collapsed;
				myRetireText.Visibility  = Visibility.Visible;

				DoRetire();

				// The message is chosen by the cancel flag alone.
				if (myIsCanceling)
				{
					myProgressText.Text = ("The operation was canceled and the " + myNodeNounWithParticipleAccourdingToCount)
										  + " returned to normal working state.";
				}
				else
				{
				myProgressText.Text = mySelectedServerNodes.Count + " " + myNodeNounWithParticipleAccourdingToCount + " retired.";
				}

				myRadWindow.CanClose = true;
			}
			catch (Exception)
			{
				myProgressText.Text = "The operation failed.";
			}
			finally
			{
				myBusyIndicator.Visibility = Visibility.Hidden;
				myCancelButton.Visibility = Visibility.Hidden;
				myCloseButton.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Sets the flag only after the user confirms. The drain loops and DoRetire's checks
		/// between phases read it, and DoRetire then runs the matching reverts.
		/// </summary>
		private void OnCancel(object theSender, RoutedEventArgs theE)
		{
			var confirmWindow = new ConfirmWindow("Confirm action", "Cancel retire operation.",
					"The retire operation will be canceled and the " + myNodeNounAccourdingToCount +
					" will be reverted back to normal working state." +
					"\n\rDo you want to continue?");
			confirmWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			confirmWindow.Owner = this;
			confirmWindow.ShowDialog();

			if (confirmWindow.IsConfirm)
			{
				myCancelButton.IsEnabled = false;
				myIsCanceling = true;
				myDrainSP.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Disposing the timer stops further ticks. Setting myIsCanceling also ends any drain loop
		/// still running under the event pump.
		/// </summary>
		private void OnClose(object theSender, RoutedEventArgs theE)
		{
			if (myDrainTimer != null)
			{
				myDrainTimer.Dispose();
			}
			myIsCanceling = true;
			Close();
		}

		/// <summary>
		/// SelectionChanged can fire while InitializeComponent is still assigning the named
		/// controls, so both are checked for null first. Picking yes enables the button and runs
		/// VerifyClusterRequirements, which may disable it again.
		/// </summary>
		private void OnConfirmSelectionChanged(object theSender, SelectionChangedEventArgs theE)
		{
			if (myRetireButton == null || myYesConfirm == null)
			{
				return;
			}

			myRetireButton.IsEnabled = myYesConfirm.IsSelected;

			if (myYesConfirm.IsSelected)
			{
				VerifyClusterRequirements();
			}
		}

		#endregion
	}
}
