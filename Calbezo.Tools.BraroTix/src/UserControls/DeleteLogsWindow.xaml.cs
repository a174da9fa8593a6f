/*
 * Deletes the logs for the date picked in the calendar on every responding server node of a
 * cluster, for each log type whose box is checked. The whole run happens inside the click handler
 * on the UI thread: it does an object store pass when the license contains storage, then a gateway
 * pass when it contains a gateway. Each deletion is a DeleteLogBegin call followed by DeleteLogEnd
 * polls while the result is Pending, with Common.DoEvents pumping the UI between polls. That
 * pumping lets Cancel, Close or closing the window run mid-run and set the shared cancel flag,
 * which each pass checks before every server node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;
using System.Threading;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for DeleteLogsWindow.xaml
	/// </summary>
	public partial class DeleteLogsWindow : RadWindow
	{
		/// <summary>
		/// Set by every way out of the window and read only at the top of each server node
		/// iteration, so a deletion in progress still finishes its polling before the run stops.
		/// </summary>
		private volatile Boolean myIsCancling = false;

		/// <summary>
		/// The cluster node passed here only decides which boxes are shown and is not kept;
		/// OnDeleteLogs takes its node from Tag instead.
		/// </summary>
		internal DeleteLogsWindow(ClusterNode theClusterNode)
		{
			InitializeComponent();
			myCalendar.SelectedDate = DateTime.Now;
			// Collapsing only hides a box; OnDeleteLogs still reads its IsChecked value.
			myStorageLogCheckBox.Visibility = (theClusterNode.License.IsCOS ? Visibility.Collapsed : Visibility.Visible);
			if (!theClusterNode.License.IsDebug)
			{
				myStatisticsLogCheckBox.Visibility = Visibility.Collapsed;
			}
		}

		private void OnDeleteLogs(object theSender, RoutedEventArgs theE)
		{
			// Returns before any control is changed, so the window stays as it was and the user
			// can pick a date and try again.
			if (myCalendar.SelectedDate == null)
			{
				new InfoWindow("Delete logs", "Message", "No selected date") { Owner = this }.ShowDialog();
				return;
			}
			// Swaps the start button for Cancel, which stays clickable through the DoEvents calls
			// inside the loops.
			myBringOnlineButton.Visibility = Visibility.Hidden;
			myCancelButton.Visibility = Visibility.Visible;
			// The caller must put a ClusterNode in Tag; otherwise this is null and the next line
			// throws.
			ClusterNode theSelectedClusterNode = this.Tag as ClusterNode;
			ObjectStoreClusterNode theObjectStoreClusterNode = theSelectedClusterNode.ObjectStoreClusterNode;
			GatewayClusterNode theGatewayClusterNode = theSelectedClusterNode.GatewayClusterNode;
			
			// Locks the inputs, because the date and every checkbox are read again for each server
			// node and must not change during the run.
			myCalendar.IsEnabled = false;
			myLogTypeGroupBox.IsEnabled = false;

			myProgressBar.Visibility = Visibility.Visible;
			myProgressBar.IsIndeterminate = true;
			myProgressBar.BusyContent = "Deleting logs...";

			if (theSelectedClusterNode.License.ContainsStorage)
			{
				foreach (ServerNode theServerNode in theSelectedClusterNode.ServerNodeList.Values)
				{
					// A cancel takes effect only between nodes, never between the log types of one
					// node.
					if (myIsCancling)
					{
						break;
					}
					// Nodes whose management interface is not responding are skipped without a
					// message, but still reach the checksum reset below.
					if (theServerNode.ObjectStoreNode.Management.IsResponding)
					{
						Common.DoEvents();
						TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode theErrorCode;
						if (myBootstrapCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Bootstrap, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, myCalendar.SelectedDate.Value, out theRequestId);

							// Poll every 50 ms until the request leaves Pending. Any other
							// code ends the wait; anything but None is shown, and the loop goes on
							// to the next log type.
							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								// Each poll waits up to the configured disk timeout setting.
								theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								// The alert is modal, so the run pauses until the user dismisses
								// it.
								ShowAlert("Error (bootstrap): " + theErrorCode);
							}
						}
						if (myStorageLogCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							// The storage log box maps to ObjectStore target and Traffic type on
							// object store nodes.
							theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.ObjectStore, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, myCalendar.SelectedDate.Value, out theRequestId);

							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								ShowAlert("Error (traffic): " + theErrorCode);
							}
						}
						// Statistics logs use the ObjectStore target here and the Gateway target
						// in the gateway pass.
						if (myStatisticsLogCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.ObjectStore, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, myCalendar.SelectedDate.Value, out theRequestId);

							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								theErrorCode = theObjectStoreClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								ShowAlert("Error (statistics): " + theErrorCode);
							}
						}
					}
					// Runs for every node the loop reaches, whether or not it responded or any
					// deletion failed.
					theServerNode.UpdateChecksum = 0;
				}
			}
			// A cancel during the storage pass also stops this pass at its first node, since the
			// flag is never reset.
			if (theSelectedClusterNode.License.ContainsGateway)
			{
				foreach (ServerNode theServerNode in theSelectedClusterNode.ServerNodeList.Values)
				{
					if (myIsCancling)
					{
						break;
					}
					if (theServerNode.GatewayNode.Management.IsResponding)
					{
						Common.DoEvents();
						TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode theErrorCode;
						if (myBootstrapCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							theErrorCode = theGatewayClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Bootstrap, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.System, myCalendar.SelectedDate.Value, out theRequestId);

							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								theErrorCode = theGatewayClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								ShowAlert("Error (bootstrap): " + theErrorCode);
							}
							// An extra pump after each gateway deletion, on top of the ones inside
							// the polling loop.
							Common.DoEvents();
						}
						
						if (myGatewayLogCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							// The gateway log box maps to Gateway target with Traffic type.
							theErrorCode = theGatewayClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Gateway, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.Traffic, myCalendar.SelectedDate.Value, out theRequestId);

							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								theErrorCode = theGatewayClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								ShowAlert("Error (system): " + theErrorCode);
							}
							Common.DoEvents();
						}
						if (myStatisticsLogCheckBox.IsChecked.Value)
						{
							ulong theRequestId = 0;
							theErrorCode = theGatewayClusterNode.Cluster.DeleteLogBegin(
								theServerNode.ServerName, TALDERIX.TALDERIXApp.ManagementAPI.LogTarget.Gateway, 
								TALDERIX.TALDERIXApp.ManagementAPI.LogType.Statistics, myCalendar.SelectedDate.Value, out theRequestId);

							while (theErrorCode == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.Pending)
							{
								Common.DoEvents();
								System.Threading.Thread.Sleep(50);
								theErrorCode = theGatewayClusterNode.Cluster.DeleteLogEnd(theRequestId, Settings.Default.DiskTimeoutTime);
							}
							if (theErrorCode != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
							{
								ShowAlert("Error (statistics): " + theErrorCode);
							}
						}
					}
					theServerNode.UpdateChecksum = 0;
				}
			}

			// The calendar and log type group stay disabled, so a window runs at most one
			// deletion; only Close is left to press.
			myProgressBar.Visibility = Visibility.Hidden;
			myCancelButton.Visibility = Visibility.Hidden;
			myCloseButton.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Owned by this window so the message stays on top of it and blocks it until dismissed.
		/// </summary>
		private void ShowAlert(String theMessage)
		{
			new InfoWindow("Delete logs", "Message", theMessage) { Owner = this }.ShowDialog();
		}

		private void OnCancel(object theSender, RoutedEventArgs theE)
		{
			// The flag is set before Close so a run paused in DoEvents stops at its next node
			// check.
			myIsCancling = true;
			Close();
		}

		private void OnClose(object theSender, RoutedEventArgs theE)
		{
			myIsCancling = true;
			Close();
		}

		private void OnWindowClosed(object theSender, WindowClosedEventArgs theE)
		{
			// Covers closing the window by any other means, such as its title bar button.
			myIsCancling = true;
		}
	}
}
