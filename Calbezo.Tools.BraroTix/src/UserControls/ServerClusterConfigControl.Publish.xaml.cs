/*
 * Validates and publishes the edited cluster configuration, sends test alarms through the gateway
 * cluster, and moves object-store clusters between the available and assigned lists. OnPublish
 * checks the gateway settings first and can promote the secondary metro site. It then marks the
 * nodes in the primary and secondary lists, stamps a checksum of the primary IP addresses into
 * both current configs, and shows UpdateConfigWindow for the cluster node, whose Success flag
 * decides what is kept. Afterwards the gateway, storage and alarm-log fields are refreshed from
 * the cluster node. The add and remove handlers change the gateway cluster's object-store list,
 * then call UpdateStorageClusterLists to rebuild both grids from it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xaml;

using Microsoft.Win32;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

using Calbezo.Tools.BraroTix.Classes;

using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using GatewayClusterConfig = Calbezo.Tools.BraroTix.Classes.GatewayClusterConfig;
using System.Windows.Media.Effects;
using Telerik.Windows.Controls.TimeBar;

namespace Calbezo.Tools.BraroTix.UserControls
{
	// PERMISSIONED SERVER CLUSTER CONFIG CONTROL
	// ________________________________________________________________________________
	public partial class ServerClusterConfigControl : UserControl
	{
		//
		// STORAGE CONFIG
		private void OnPublish(object theSender, RoutedEventArgs theE)
		{
			// Any exception escaping the steps below lands in the outer catch, which re-enables
			// both publish buttons and writes the exception to the trace, so the buttons are not
			// left disabled.
			try
			{
				GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
				ObjectStoreClusterNode objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;

				// Validation runs in its own try, so an exception here returns silently before any
				// button is disabled or any node is changed. For example, TimeSpan.Parse rejecting
				// the heartbeat text ends the publish with no message.
				try
				{
					// Gateway settings are checked only when the license includes a gateway;
					// otherwise publishing goes straight on to the metro step.
					if (myClusterNode.License.ContainsGateway)
					{
						GatewayClusterConfig gatewayConfig = gatewayClusterNode.CurrentConfig;

						if (TimeSpan.Parse(myHeartbeatInt.Text) > gatewayConfig.DeclareDeadInterval)
						{
							new WarningWindow(gatewayClusterNode.Name, "Heartbeat interval", "'Heartbeat' interval cannot be less than 'Decalre dead' interval.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
							return;
						}
						// Besides the warning, this case tints the syslog field pink, and nothing
						// in this method clears the tint again.
						if (mySyslogFacility.Text.EndsWith(";"))
						{
							new WarningWindow(gatewayClusterNode.Name, "Syslog", "'Syslog facility' cannot end with a semicolon (;).") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
							mySyslogFacility.Background = Brushes.LightPink;
							return;
						}
						if (gatewayConfig.AntivirusEnable && string.IsNullOrEmpty(gatewayConfig.AntivirusConnection))
						{
							new WarningWindow(gatewayClusterNode.Name, "Antivirus", "Antivirus protection cannot be enabled without providing antivirus servers.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
							return;
						}
						// With a COS license every COS connection field must be non-blank and the
						// port nonzero; a single missing value blocks the publish.
						if (myClusterNode.License.IsCOS)
						{
							if (string.IsNullOrWhiteSpace(gatewayConfig.CosHostName) ||
                                gatewayConfig.CosPort == 0 ||
								string.IsNullOrWhiteSpace(gatewayConfig.CosBucketName) ||
								string.IsNullOrWhiteSpace(gatewayConfig.CosAccessKey) ||
								string.IsNullOrWhiteSpace(gatewayConfig.CosSecretKey))
							{
								new WarningWindow(gatewayClusterNode.Name, "COS Accesser configuration", "All fields must contain valid data.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
								return;
							}
						}

                        // Reached only after every check above has passed, so the provider value
                        // is written only for a gateway config that goes on to be published.
                        gatewayClusterNode.CurrentConfig.AntivirusProvider = 1;
					}
				}
				catch (Exception) { return; }

				// When promotion is requested, declining the confirmation or a false result from
				// PromoteSecondaryMetroSiteToPrimary ends the publish with nothing else changed.
				if (myPromoteSecondaryMetroSiteToPrimary.IsChecked.Value)
				{
					var confirm = new ConfirmWindow(gatewayClusterNode.Name, "Metro", "This operation will promote the secondary side to become primary?\r\nAre you sure you want to continue?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
					confirm.ShowDialog();
					if (!confirm.IsConfirm || !PromoteSecondaryMetroSiteToPrimary())
						return;
				}

				// Both publish buttons stay disabled until the update window has closed and the
				// fields have been refreshed.
				myGatewayPublishButton.IsEnabled = false;
				myStoragePublishButton.IsEnabled = false;
				// Sum of IPAddress over the primary list. For example, primaries with IPAddress 10
				// and 20 give 30. The same sum is written into both the gateway and object-store
				// configs.
				long ipChecksum = 0;
				foreach (RadListBoxItem obj in myPrimaryNodesCol)
				{
					// A Tag that is not a ServerNode yields null and throws on the next line,
					// which the outer catch handles.
					ServerNode serverNode = obj.Tag as ServerNode;
					serverNode.ObjectStoreNode.IsPrimary = true;
					serverNode.GatewayNode.IsPrimary = true;
					ipChecksum += serverNode.IPAddress;
				}

				// Secondary nodes are marked non-primary on both their object-store and gateway
				// nodes and add nothing to the checksum.
				foreach (RadListBoxItem obj in mySecondaryNodesCol)
				{
					ServerNode serverNode = obj.Tag as ServerNode;
					serverNode.ObjectStoreNode.IsPrimary = false;
					serverNode.GatewayNode.IsPrimary = false;
				}

				// Either cluster node can be null, so each is guarded here and again after the
				// update window.
				if (gatewayClusterNode != null)
				{
					gatewayClusterNode.CurrentConfig.ChecksumPrimaryNodes = ipChecksum;
				}
				if (objectStoreClusterNode != null)
				{
					objectStoreClusterNode.CurrentConfig.ChecksumPrimaryNodes = ipChecksum;
				}

				// ShowDialog blocks until the update window closes; its Success flag decides
				// whether the checksum and versions set above are kept.
				var updateConfigWindow = new UpdateConfigWindow(myClusterNode) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
				updateConfigWindow.ShowDialog();

				// The promote checkbox is cleared whether or not the update succeeded.
				myPromoteSecondaryMetroSiteToPrimary.IsChecked = false;

				// On failure the checksum and both config versions become -1, and this is done
				// before the fields are refreshed below.
				if (!updateConfigWindow.Success)
				{
					if (objectStoreClusterNode != null)
					{
						objectStoreClusterNode.CurrentConfig.ChecksumPrimaryNodes = -1;
						objectStoreClusterNode.PublishedConfig.ConfigVersion = -1;
						objectStoreClusterNode.CurrentConfig.ConfigVersion = -1;
                    }
                    if (gatewayClusterNode != null)
                    {
                        gatewayClusterNode.CurrentConfig.ChecksumPrimaryNodes = -1;
                        gatewayClusterNode.PublishedConfig.ConfigVersion = -1;
                        gatewayClusterNode.CurrentConfig.ConfigVersion = -1;
                    }
                }

                // Gateway and storage fields are refreshed only for the cluster parts that exist;
                // alarm-log fields are refreshed every time.
                if (gatewayClusterNode != null)
					UpdateGatewayConfigFields(myClusterNode);
				if (objectStoreClusterNode != null)
					UpdateStorageConfigFields(myClusterNode);
				UpdateAlarmLogConfigFields(myClusterNode);

                // The COS identifier conflict override is cleared after every publish that reaches
                // this point, whatever the update result.
                if (gatewayClusterNode != null)
                    gatewayClusterNode.IgnoreCosClusterIdentifierConflict = false;
                myGatewayPublishButton.IsEnabled = true;
				myStoragePublishButton.IsEnabled = true;
			}
			catch (Exception exc)
			{
                myGatewayPublishButton.IsEnabled = true;
                myStoragePublishButton.IsEnabled = true;
                Trace.WriteLine("[ServerClusterConfigControl::OnPublish] " + exc);
			}
		}

		/// <summary>
		/// Sends one test alert through the gateway cluster from the first server that
		/// ServerNodeList enumerates, because the loop breaks after a single call. An empty list
		/// returns without any message.
		/// </summary>
		private void OnSendTestAlarm(object theSender, RoutedEventArgs theE)
		{
			try
			{
				GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
				if (gatewayClusterNode.ServerNodeList.Count == 0) return;

				ManagementError error = ManagementError.None;
				foreach (ServerNode serverNode in gatewayClusterNode.ServerNodeList.Values)
				{
					uint serverName = serverNode.ServerName;
					error = gatewayClusterNode.Cluster.TestAlertMessage(serverName);
					break;
				}

				if (error == ManagementError.None)
				{
					new InfoWindow(gatewayClusterNode.Name, "Test alarm", "Test alarm sent from one node.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
				}
				else
				{
					new WarningWindow(gatewayClusterNode.Name, "Test alarm", "Test alarm send failed.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ServerClusterConfigControl::OnSendTestAlarm] " + exc);
			}
		}

		/// <summary>
		/// Sends a test alert from every server and keeps going after a failure; one failing node
		/// is enough to show the warning instead of the info window.
		/// </summary>
		private void OnSendTestAlarmAll(object theSender, RoutedEventArgs theE)
		{
			try
			{
				GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
				if (gatewayClusterNode.ServerNodeList.Count == 0) return;

				bool failure = false;
				foreach (ServerNode serverNode in gatewayClusterNode.ServerNodeList.Values)
				{
					uint serverName = serverNode.ServerName;
					if (gatewayClusterNode.Cluster.TestAlertMessage(serverName) != ManagementError.None)
					{
						failure = true;
					}
				}

				if (!failure)
				{
					new InfoWindow(gatewayClusterNode.Name, "Test alarm", "Test alarm sent from all nodes.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
				}
				else
				{
					new WarningWindow(gatewayClusterNode.Name, "Test alarm", "Test alarm send failed.") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
				}
			}
			catch (Exception exc)
			{
				Trace.WriteLine("[ServerClusterConfigControl::OnSendTestAlarm] " + exc);
			}
		}

		/// <summary>
		/// Adds each object-store cluster selected in the available grid to the gateway cluster's
		/// list and rebuilds both grids; with no selection only an info window appears.
		/// </summary>
		internal void OnAddCluster(object theSender, RoutedEventArgs theE)
		{
			if (myAvailableClustersGridView.SelectedItems.Count > 0)
			{
				GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
				foreach (ObjectStoreClusterNode selectedCluster in myAvailableClustersGridView.SelectedItems)
				{
					gatewayClusterNode.ObjectStoreClusterNodeList.Add(selectedCluster);
				}
				UpdateStorageClusterLists();
			}
			else
			{
				new InfoWindow(myClusterNode.Name, "Add node", "No nodes selected") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
			}
		}

		/// <summary>
		/// Removes the selected assigned clusters from the gateway cluster's list. On the rebuild
		/// they show as available again only if a cluster in the system list still holds them.
		/// </summary>
		private void OnRemoveClusters(object theSender, RoutedEventArgs theE)
		{
			if (myAssignedClustersGridView.SelectedItems.Count > 0)
			{
				GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
				foreach (ObjectStoreClusterNode selectedCluster in myAssignedClustersGridView.SelectedItems)
				{
					gatewayClusterNode.ObjectStoreClusterNodeList.Remove(selectedCluster);
				}
				UpdateStorageClusterLists();
			}
			else
			{
				new InfoWindow(myClusterNode.Name, "Remove node", "No nodes selected") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow }.ShowDialog();
			}
		}

		/// <summary>
		/// Shows the object-store clusters assigned to the gateway cluster, and as available the
		/// licensed object-store clusters not yet assigned.
		/// </summary>
		internal void UpdateStorageClusterLists()
		{
			GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
			myAvailableObjectStoreClusterList.Clear();
			// Only clusters that have an object-store part and are not already assigned are
			// offered, so a cluster never shows in both grids after a rebuild.
			foreach (ClusterNode clusterNode in StatusMonitor.SystemNode.ClusterList)
			{
				if (clusterNode.ObjectStoreClusterNode != null && !gatewayClusterNode.ObjectStoreClusterNodeList.Contains(clusterNode.ObjectStoreClusterNode))
					myAvailableObjectStoreClusterList.Add(clusterNode.ObjectStoreClusterNode);
			}
			myAvailableClustersGridView.Rebind();
			// A new list copy is bound, so the assigned grid does not follow later changes to the
			// gateway list until this method runs again.
			myAssignedClustersGridView.ItemsSource = gatewayClusterNode.ObjectStoreClusterNodeList.ToList();
		}
	}
}
