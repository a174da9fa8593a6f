/*
 * Loads, shows and applies the per-server network configuration of the cluster.
 * UpdateNetworkConfigFields queries each server's gateway network config in turn on a background
 * task through GetGatewayNetworkConfig, pumping UI events while it waits. It fills the server,
 * network and filesystem views only if the cluster IP and node count did not change in the
 * meantime. SetLoadNetworkConfigStatus switches the overlays and the refresh and cancel buttons
 * around that load. ShowConfigNodesDialog runs apply tasks in ConfigNetworkWindow and asks for a
 * redraw when any succeed, while the remaining handlers refill the filesystem mask list from the
 * netmask and show or reset the advanced panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Diagnostics;

using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System.Windows.Media.Effects;
using System.Threading.Tasks;

namespace Calbezo.Tools.BraroTix.UserControls
{
	// PERMISSIONED SERVER CLUSTER CONFIG CONTROL
	// ________________________________________________________________________________
	public partial class ServerClusterConfigControl : UserControl
	{
		/// <summary>
		/// Each server counts twice toward the total, beside one per task, and that total decides
		/// both whether there is anything to apply and how tall the window is.
		/// </summary>
		private void ShowConfigNodesDialog(string theTitle, string theConfigTitle, ClusterNode theClusterNode, List<ServerNode> theServerNodes, List<NetworkTask> theTasks, bool theNetworkConfig)
		{
			// For example, 2 servers and 1 task give 5 and a 400-high window, and 3 servers with
			// no tasks give 6 and a 540-high window. With no servers and no tasks only the info
			// message appears.
			int totalNumberOfTasks = theServerNodes.Count * 2 + theTasks.Count;

			if (totalNumberOfTasks == 0)
			{
				new InfoWindow(theClusterNode.Name, theConfigTitle, "There is no new configuration to apply.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
				return;
			}

			// Declining the confirmation returns with nothing changed.
			var confirm = new ConfirmWindow(theClusterNode.Name, "Confirm action", "Network access to the affected servers may temporarily be unavailable.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
			confirm.ShowDialog();
			if (!confirm.IsConfirm)
				return;

			ConfigNetworkWindow configNetworkWindow = new ConfigNetworkWindow(theTitle, theConfigTitle, theClusterNode, theServerNodes, theTasks);
			configNetworkWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			configNetworkWindow.Width = 600;
			if (totalNumberOfTasks >= 6)
			{
				configNetworkWindow.Height = 540;
			}
			else
			{
				configNetworkWindow.Height = 400;
			}

			try
			{
				// The operation flag is Apply only while the dialog is open; the finally block
				// sets it back to None even if ShowDialog throws.
				myNetworkOperationInProgress = NetworkConfigOperationType.Apply;
				configNetworkWindow.Owner = Application.Current.MainWindow;
				configNetworkWindow.ShowDialog();

				// The patched-networks flag is cleared only for a network config whose tasks all
				// succeeded; with no tasks this holds whenever NumberOfTasksOk is 0.
				if (theTasks.Count == configNetworkWindow.NumberOfTasksOk)
				{
					if (theNetworkConfig)
					{
						myPatchedClusterNetworks = false;
					}
				}
				// A redraw is requested when at least one task succeeded, even if others failed.
				if (theTasks.Count > 0 && configNetworkWindow.NumberOfTasksOk > 0)
				{
					Trace.WriteLine("[ServerClusterConfigControl::ShowConfigNetworkDialog] update configs");
					this.ForceRedrawNetwork();
				}
			}
			finally
			{
				myNetworkOperationInProgress = NetworkConfigOperationType.None;
			}
		}

		/// <summary>
		/// Empties the servers, networks and filesystems trees and collapses the group boxes that
		/// belong to them.
		/// </summary>
		internal void ClearNetworkFields()
		{
			myServersTreeView.Items.Clear();
			myNetworkInterfaceServerGroupBox.Visibility = Visibility.Collapsed;
			myNetworkInterfaceNetworkGroupBox.Visibility = Visibility.Collapsed;

			myNetworksTreeView.Items.Clear();
			myNetworkGroupBox.Visibility = Visibility.Collapsed;

			myFilesystemsTreeView.Items.Clear();
			myFilesystemGroupBox.Visibility = Visibility.Collapsed;
		}
		/// <summary>
		/// Only clears the views and raises myForceRedrawNetwork; reloading is left to whatever
		/// code reads that flag.
		/// </summary>
		internal void ForceRedrawNetwork()
		{
			ClearNetworkFields();
			myForceRedrawNetwork = true;
		}
		/// <summary>
		/// True marks the control as not loaded, shows overlays over the three views and swaps the
		/// refresh button for the cancel button; false reverses each of these.
		/// </summary>
		internal void SetLoadNetworkConfigStatus(bool theLoadNetworkConfig)
		{
			if (theLoadNetworkConfig)
			{
				myIsLoaded = false;
				myNetworkCancelRefreshButton.Visibility = Visibility.Visible;
				myServersOverlay.Visibility = Visibility.Visible;
				myNetworksOverlay.Visibility = Visibility.Visible;
				myFilesystemsOverlay.Visibility = Visibility.Visible;
				myNetworkRefreshButton.Visibility = Visibility.Collapsed;
			}
			else
			{
				myIsLoaded = true;
				myNetworkCancelRefreshButton.Visibility = Visibility.Collapsed;
				myServersOverlay.Visibility = Visibility.Collapsed;
				myNetworksOverlay.Visibility = Visibility.Collapsed;
				myFilesystemsOverlay.Visibility = Visibility.Collapsed;
				myNetworkRefreshButton.Visibility = Visibility.Visible;
			}
		}
		internal void UpdateNetworkConfigFields(ClusterNode theClusterNode)
		{
			var clusterName = theClusterNode.Name;
			var nodeCount = theClusterNode.ServerNodeList.Values.Count;
			Trace.WriteLine("[ServerClusterConfigControl::UpdateNetworkConfigFields]: cluster: " + clusterName + "; node count: " + nodeCount);

			try
			{
				List<Tuple<ServerNode, GatewayNetworkConfig>> configs = new List<Tuple<ServerNode, GatewayNetworkConfig>>();

				bool operationAborted = false;
				bool someNodeFailed = false;
				var uiUpdateWait = new System.Diagnostics.Stopwatch();
				uiUpdateWait.Start();

				// The loading state is undone in the finally block, so the overlays are removed
				// even when an exception ends the load.
				this.SetLoadNetworkConfigStatus(true);

				// Network config is loaded in a separate task since the
				// queries to some unresponsive servers can take a long time.
				// To avoid freezing the GUI, pending UI events are processed
				// between 25 ms pauses while waiting for the task queries to
				// complete.
				foreach (var serverNode in theClusterNode.ServerNodeList.Values)
				{
					GatewayNetworkConfig config = null;
					if (!operationAborted)
					{
						// Servers are queried one at a time: the UI thread starts a task for this
						// server and spins on it, calling DoEvents every 25 ms so pending UI
						// events, including any that set myCancelNetworkUpdate, are handled.
						var getNetworkConfigTask = Task<Tuple<bool, GatewayNetworkConfig>>.Factory.StartNew(() => GetGatewayNetworkConfig(serverNode));
						while (!getNetworkConfigTask.IsCompleted && !getNetworkConfigTask.IsFaulted)
						{
							Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
							System.Threading.Thread.Sleep(25);
						}
						if (getNetworkConfigTask.Result != null)
						{
							// Item1 reports an exception caught inside GetGatewayNetworkConfig. It
							// stops the loop at once, leaves later servers out of configs and
							// blocks the view update below. A null Item2 with Item1 false, as for
							// a server that is not responding, just gives this server an empty
							// config.
							if (getNetworkConfigTask.Result.Item1)
							{
								operationAborted = true;
								someNodeFailed = true;
								break;
							}
							else
							{
								config = getNetworkConfigTask.Result.Item2;
							}
						}
						// Cancelling takes effect after the current server finishes; the loop
						// keeps running, but the remaining servers are not queried and get empty
						// configs.
						if (myCancelNetworkUpdate)
						{
							operationAborted = true;
						}
					}
					if (config == null)
					{
						// If the GetGatewayNetworkConfig() failed or was aborted,
						// just provide an empty config for the node, just to make
						// sure the other nodes still can be loaded.
						config = new GatewayNetworkConfig();
						config.Interfaces = new List<GatewayNetworkInfo>();
						config.Networks = new List<GatewayNetwork>();
						config.PublicIPs = new List<GatewayPublicIP>();
						config.NtpServer = "";
					}
					configs.Add(new Tuple<ServerNode, GatewayNetworkConfig>(serverNode, config));
				}

				// If the operation was not aborted, wait the rest of the
				// timeout to make sure the UI has been updated.
				if (!operationAborted)
				{
					// Makes a load that was not aborted last at least about 1000 ms. For example,
					// if querying took 300 ms, 700 ms remain and the loop pumps events 28 times
					// with 25 ms sleeps.
					long remainingUiUpdate = 1000 - uiUpdateWait.ElapsedMilliseconds;
					int sleepMs = 25;
					while (remainingUiUpdate > 0)
					{
						Calbezo.Tools.BraroTix.Classes.Common.DoEvents();
						System.Threading.Thread.Sleep(sleepMs);
						remainingUiUpdate -= sleepMs;
					}
				}

				// Check if the cluster config has been changed/updated during
				// the time it took to load all network configs for the nodes.
				var updatedNetworkFields = false;
				// The next cluster IP and node count can change while events are pumped above. A
				// mismatch with the current values, or a failed node, discards the loaded configs
				// without touching the views. A cancelled load still passes and shows empty
				// configs for the servers it skipped.
				if (myCurrentClusterIP == myNextClusterIP && myCurrentNodeCount == myNextNodeCount && !someNodeFailed)
				{
					var clusterConfig = new ClusterNetworkConfig(configs);
					clusterConfig.PatchPublicIPs();

					this.UpdateNetworkConfigServerFields(theClusterNode, clusterConfig);
					this.UpdateNetworkConfigNetworkFields(theClusterNode, clusterConfig);
					this.UpdateNetworkConfigFilesystemFields(theClusterNode, clusterConfig);
					updatedNetworkFields = true;
				}
				Trace.WriteLine("[ServerClusterConfigControl::UpdateNetworkConfigFields]: cluster: " + clusterName + "; node count: " + nodeCount + "; operationAborted: " + operationAborted + "; updatedNetworkFields: " + updatedNetworkFields);
			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ServerClusterConfigControl::UpdateNetworkConfigFields]: exception: " + exc);
				return;
			}
			finally
			{
				this.SetLoadNetworkConfigStatus(false);
			}
		}

		/// <summary>
		/// Returns a pair of a failed flag and a config. Item1 is true only when an exception was
		/// caught, and the config is non-null only when GetServerNetworkConfig returned no error. A
		/// server that is not responding, or one that returns a management error, gives false with
		/// a null config.
		/// </summary>
		private Tuple<bool, GatewayNetworkConfig> GetGatewayNetworkConfig(ServerNode theServerNode)
		{
			ClusterNode clusterNode = theServerNode.ParentNode as ClusterNode;
			GatewayNetworkConfig config = null;

			bool couldGetConfig = false;
			bool operationFailed = false;
			try
			{
				if (theServerNode.GatewayNode.Management.IsResponding)
				{
					config = new GatewayNetworkConfig();
					// A server whose parent is not a ClusterNode is queried through this control's
					// own cluster node instead.
					if (clusterNode == null)
					{
						Trace.WriteLine("GetGatewayNetworkConfig() theServerNode.ParentNode == null");
						clusterNode = myClusterNode;
					}
					// Null exception in debug trace
					if (clusterNode.GatewayClusterNode == null)
					{
						throw new Exception("clusterNode.GatewayClusterNode");
					}
					if (clusterNode.GatewayClusterNode.Cluster == null)
					{
						throw new Exception("clusterNode.GatewayClusterNode.Cluster");
					}
					// The call fills the config object passed in, and that object is returned only
					// if the error code is None.
					var error = clusterNode.GatewayClusterNode.Cluster.GetServerNetworkConfig(theServerNode.ServerName, config);
					if (error.Code == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
					{
						couldGetConfig = true;
					}
					else
					{
						Trace.WriteLine(String.Format("Failed to get network config from node {0}: {1}: {2}", theServerNode.GatewayNode.Name, error.Code, error.Message));
					}
				}
				else
				{
					Trace.WriteLine(String.Format("[ServerClusterConfigControl::GetGatewayNetworkConfig] gateway {0} is not responding", theServerNode.GatewayNode.Name));
				}
			}
			catch (NullReferenceException exc)
			{
				Trace.WriteLine("[ServerClusterConfigControl::GetGatewayNetworkConfig]: null exception\r\n" + exc);
				operationFailed = true;
			}
			catch (Exception exc)
			{
				operationFailed = true;
				Trace.WriteLine("[ServerClusterConfigControl::GetGatewayNetworkConfig]: exception: " + exc);
			}
			if (!couldGetConfig)
			{
				config = null;
			}
			return new Tuple<bool, GatewayNetworkConfig>(operationFailed, config);
		}

		/// <summary>
		/// The chosen item's Tag is read as an int prefix length and passed on as the filesystem
		/// mask to select after the refill.
		/// </summary>
		private void OnFilesystemNetmaskSelectionChanged(object theSender, SelectionChangedEventArgs theE)
		{
			Trace.WriteLine("[OnFilesystemNetmaskSelectionChanged]");
			int netmask = 0;
			RadComboBoxItem item = myFilesystemNetmaskComboBox.SelectedItem as RadComboBoxItem;
			if (item == null && myFilesystemFsmaskComboBox.Items.Count > 0)
			{
				item = myFilesystemFsmaskComboBox.Items.GetItemAt(0) as RadComboBoxItem;
			}
			if (item == null) return;

			netmask = (int)item.Tag;
			RefillFsMaskFromNetmask(myFilesystemNetmaskComboBox, myFilesystemFsmaskComboBox, netmask);
		}
		private void OnFilesystemFsmaskSelectionChanged(object theSender, SelectionChangedEventArgs theE)
		{
			RecalculateIpBoundaries();
		}

        /// <summary>
        /// Offers every prefix shorter than the selected netmask: a netmask Tag of 24 fills the
        /// filesystem mask list with 0 through 23, and a Tag of 0 passes an empty array. Nothing
        /// changes when no netmask is selected.
        /// </summary>
        public static void RefillFsMaskFromNetmask(RadComboBox theNetmaskComboBox, RadComboBox theFsmaskComboBox, int selectedFsMaskPrefix)
        {
			RadComboBoxItem item = theNetmaskComboBox.SelectedItem as RadComboBoxItem;
			if (item == null) return;

			var netMask = (int)item.Tag;
			var prefixes = new List<int>();
			for (var i = 0; i < netMask; i++)
			{
				prefixes.Add(i);
			}

			ServerClusterConfigControl.PopulateMaskComboBox(theFsmaskComboBox, prefixes.ToArray(), selectedFsMaskPrefix);
		}

		/// <summary>
		/// Both handlers set the panel's visibility from IsChecked; checking restores the original
		/// advanced values and unchecking clears them.
		/// </summary>
		private void OnNetworkAdvancedChecked(object theSender, RoutedEventArgs theE)
		{
			myAdvancedNetworkPanel.Visibility = myAdvancedNetworkCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
			ResetOriginalAdvancedNetworkValues();
		}
		private void OnNetworkAdvancedUnchecked(object theSender, RoutedEventArgs theE)
		{
			myAdvancedNetworkPanel.Visibility = myAdvancedNetworkCheckbox.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
			ClearAdvancedNetworkValues();
		}
	}
}
