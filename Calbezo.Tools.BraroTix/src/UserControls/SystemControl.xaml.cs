/*
 * Drives the system summary panel: InvokeUpdate reads the SystemNode held in Tag and, while
 * holding the StatusMonitor.SystemNode lock, decides which panels and grid rows show, fills the
 * alert and log grids and writes the summary counts. Background code reaches it through
 * UpdateCallback, which runs InvokeUpdate on the UI thread. Update checks go through
 * LoadUpdateDocumentAndCurrentVersions, which loads an XML document, gathers running server
 * versions and keeps the result in Update. ShowDownloadUpdate then reveals the download button,
 * whose Tag carries the page its click handler opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Telerik.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Calbezo.Tools.BraroTix.Classes;
using Version = Calbezo.Tools.BraroTix.Classes.Version;


namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for SystemControl.xaml
	/// </summary>
	public partial class SystemControl
	{
		private delegate void InvokeCallback();
		internal RadWindow MainWindow;
		internal MainWindow MainWindowClass;
		/// <summary>
		/// Result of the last update check; null before any check, after a failed one, or when a
		/// check was skipped because automatic checks are off.
		/// </summary>
		internal Update Update;
		private int myNumberOfServers;
		private int myNumberOfServersSameCount;
		private bool myAllowCountNumberOfServers = true;
		/// <summary>
		/// Both checksums start at 0, so a first checksum of 0 never triggers a grid rebuild; the
		/// grids are empty then anyway.
		/// </summary>
		private long myPreviousLogChecksum;
		private long myPreviousAlertChecksum;
		/// <summary>
		/// Set at construction and used by InvokeUpdate to hold back alerts for the first 10
		/// seconds.
		/// </summary>
		private DateTime myStartTime = DateTime.Now;

		public SystemControl()
		{
			InitializeComponent();

			// hide all initially
			myDownloadUpdateStackPanel.Visibility = Visibility.Collapsed;
			// All optional panels start hidden; InvokeUpdate and the update check reveal them as
			// the data requires.
			myCheckUpdateStackPanel.Visibility = Visibility.Collapsed;
			myLicenseStackPanel.Visibility = Visibility.Collapsed;
			myStorageStackPanel.Visibility = Visibility.Collapsed;
			myAlertGridRowDef.Height = new GridLength(0);

			mySummaryGroupBox.Header = Common.ProductName + " summary ";
			myProductLogo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(Common.LogoPath));
		}


		/// <summary>
		/// Dispatcher.Invoke is synchronous, so the calling thread waits until InvokeUpdate has
		/// finished on the UI thread. Any failure, including one inside InvokeUpdate, is traced and
		/// swallowed.
		/// </summary>
		internal void UpdateCallback()
		{
			try
			{
				var callback = new InvokeCallback(InvokeUpdate);
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, callback);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::UpdateCallback] " + ex);
			}
		}

		internal void InvokeUpdate()
		{
			try
			{
				var system_node = Tag as SystemNode;
				// If Tag holds no SystemNode, nothing on the panel changes.
				if (system_node == null)
				{
					return;
				}

				if (system_node.ClusterList.Count == 0)
				{
					myLicenseStackPanel.Visibility = Visibility.Visible;
				}
				else
				{
					myLicenseStackPanel.Visibility = Visibility.Collapsed;
				}

				var total_storage = 0L;
				// Cluster and server lists are read while holding this lock, so the reads are
				// consistent with any other code that locks the same object.
				lock (StatusMonitor.SystemNode)
				{
					if (system_node.ClusterList.Count > 0 && StatusMonitor.ServerNodeList.Count > 0)
					{
						var colder_missing = false;
						var has_alert = false;

						// A single cluster with no servers is enough to show the storage panel.
						// The alert break below only leaves the server loop, so every cluster
						// still adds its storage to the total.
						foreach (var cluster_node in system_node.ClusterList)
						{
							if (cluster_node.ServerNodeList.Count == 0)
							{
								colder_missing = true;
							}

							if (cluster_node.HasAlert)
							{
								has_alert = true;
							}

							foreach (ServerNode server_node in cluster_node.ServerNodeList.Values)
							{
								if (server_node.HasAlert)
								{
									has_alert = true;
									break;
								}
							}

							total_storage += cluster_node.TotalStorage;
						}

						if (colder_missing)
						{
							myStorageStackPanel.Visibility = Visibility.Visible;
						}
						else
						{
							myStorageStackPanel.Visibility = Visibility.Collapsed;
						}

						// has alert, but buffer the first 10 seconds, to not show them if they are false positive after bg check
						if (DateTime.Now.CompareTo(myStartTime.Add(new TimeSpan(0, 0, 10))) < 0)
						{
							// For example, an update 7 seconds after construction shows the busy
							// indicator and keeps the alert row open even with no alerts; from
							// second 10 on, has_alert decides.
							myAlertsBusyIndicator.IsBusy = true;
							myAlertGridRowDef.Height = new GridLength(1, GridUnitType.Star);
						}
						else if (has_alert)
						{
							myAlertsBusyIndicator.IsBusy = false;

							// update alert list
							var alert_checksum = 0L;
							foreach (var cluster_node in system_node.ClusterList)
							{
								// The grid is rebuilt only when the summed AlertChecksum differs
								// from the last stored sum; otherwise the existing rows stay.
								alert_checksum += cluster_node.AlertChecksum;
							}

							if (alert_checksum != myPreviousAlertChecksum)
							{
								myPreviousAlertChecksum = alert_checksum;

								// Rows are added in order: cluster reasons, then for each server
								// its own reasons, its object store reasons and its gateway
								// reasons.
								myAlertGridView.Items.Clear();
								foreach (var cluster_node in system_node.ClusterList)
								{
									if (cluster_node.AlertReasons.Count > 0)
									{
										foreach (var alert_reason in cluster_node.AlertReasons)
										{
											myAlertGridView.Items.Add(alert_reason);
										}
									}

									foreach (ServerNode server_node in cluster_node.ServerNodeList.Values)
									{
										if (server_node.AlertReasons.Count > 0)
										{
											foreach (var alert_reason in server_node.AlertReasons)
											{
												myAlertGridView.Items.Add(alert_reason);
											}
										}

										if (server_node.ObjectStoreNode != null && server_node.ObjectStoreNode.AlertReasons.Count > 0)
										{
											foreach (var alert_reason in server_node.ObjectStoreNode.AlertReasons)
											{
												myAlertGridView.Items.Add(alert_reason);
											}
										}

										if (server_node.GatewayNode != null && server_node.GatewayNode.AlertReasons.Count > 0)
										{
											foreach (var alert_reason in server_node.GatewayNode.AlertReasons)
											{
												myAlertGridView.Items.Add(alert_reason);
											}
										}
									}
								}
							}

							// show grid view
							myAlertGridRowDef.Height = new GridLength(1, GridUnitType.Star);
						}
						else
						{
							// clear all alert
							myAlertGridView.Items.Clear();

							// hide grid view
							myAlertGridRowDef.Height = new GridLength(0);
						}

						// update log items
						lock (system_node.LogItems)
						{
							// Logs show while any exist, or while collection has not finished, in
							// which case the busy indicator stays on until HasCollectedLogs is
							// true.
							if (system_node.ClusterList.Count > 0 && (system_node.LogItems.Count > 0 || system_node.HasCollectedLogs == false))
							{
								if (system_node.LogChecksum != myPreviousLogChecksum)
								{
									myLogGridView.Items.Clear();
									foreach (var log_item in system_node.LogItems)
									{
										myLogGridView.Items.Add(log_item);
									}

									myPreviousLogChecksum = system_node.LogChecksum;
								}

								myLogGridRowDef.Height = new GridLength(1, GridUnitType.Star);
								myLogsBusyIndicator.IsBusy = !system_node.HasCollectedLogs;
							}
							else
							{
								myLogGridRowDef.Height = new GridLength(0);
							}
						}
					}
					else
					{
						// hide alert and log grid views
						myAlertGridRowDef.Height = new GridLength(0);
						// The alert grid is only hidden here, not cleared, so the alert count
						// below still reflects any rows it holds.
						myLogGridRowDef.Height = new GridLength(0);
					}
				}

				// ms summary values
				myNumClusters.Text = system_node.ClusterList.Count.ToString();
				// The summed TotalStorage is divided by 10^12 and shown with no decimals; for
				// example 3,000,000,000,000 shows as "3".
				myTotalStorage.Text = (total_storage/1e12).ToString("N0");
				myNumAlerts.Text = myAlertGridView.Items.Count.ToString();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::InvokeUpdate] " + ex);
			}
		}

		internal void ForceRedraw()
		{
			// request redraw
			InvokeUpdate();
		}

		private void OnImportLicense(object theSender, RoutedEventArgs theE)
		{
			try
			{
				// The tree is rebuilt only when the dialog reports an imported license; a
				// cancelled dialog leaves it untouched.
				var license_window = new LicenseWindow(0L);
				license_window.Header = "";
				license_window.Owner = this;
				license_window.ShowDialog();

				if (license_window.LicenseImported)
				{
					// rebuild tree
					StatusMonitor.SystemNode.UpdateChecksum = -1;
					StatusMonitor.SystemNode.RebuildChecksum = -1;
					MainWindowClass.BuildSystemTree(StatusMonitor.SystemNode, true);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::OnImportLicense] " + ex);
			}
		}

		private void OnDownloadUpdateSoftware(object theSender, RoutedEventArgs theE)
		{
			try
			{
				// The address is kept as text: the framework's Url evidence keeps no value.
				var url = (theSender as Button).Tag as string;
				Uri download_uri;
				if (!string.IsNullOrEmpty(url)
					&& Uri.TryCreate(url, UriKind.Absolute, out download_uri)
					&& (download_uri.Scheme == Uri.UriSchemeHttp || download_uri.Scheme == Uri.UriSchemeHttps))
				{
					// Only the shell opens an address in the browser.
					Process.Start(new ProcessStartInfo(download_uri.AbsoluteUri) { UseShellExecute = true });
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::OnDownloadUpdateSoftware] " + ex);
			}
		}

		private void OnCheckUpdateSoftware(object theSender, RoutedEventArgs theE)
		{
			try
			{
				var system_node = Tag as SystemNode;
				// The check is forced, so the automatic-check setting is ignored. A true result
				// means failure; returning early keeps the check panel visible for another try.
				if (LoadUpdateDocumentAndCurrentVersions(system_node, true))
				{
					// failed to load
					new InfoWindow(Common.ProductName, "Check for updates", "Failed to check for updates") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
					return;
				}
				else
				{
					if (Update != null)
					{
						var mgmt_update_version = Update.GetManagementUpdateVersion();
						var svr_update_version = Update.GetServerUpdateVersion();
						if (mgmt_update_version != null || svr_update_version != null)
						{
							new InfoWindow(Common.ProductName, "Check for updates", "New updates found") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
							ShowDownloadUpdate();
						}
						else
						{
							new InfoWindow(Common.ProductName, "Check for updates", "No updates found") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = MainWindow }.ShowDialog();
						}
					}
				}

				myCheckUpdateStackPanel.Visibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::OnCheckUpdateSoftware] " + ex);
			}
		}

		/// <summary>
		/// Offers the download when the last check found a newer version and a download page.
		/// </summary>
		internal void ShowDownloadUpdate()
		{
			// Both the found-version test and a non-null download page are needed before the
			// button is shown.
			if (Update != null && (Update.GetManagementUpdateVersion() != null || Update.GetServerUpdateVersion() != null) && Update.GetDownloadUrl() != null)
			{
				myDownloadUpdateButton.Tag = Update.GetDownloadUrl();
				myDownloadUpdateStackPanel.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns false on success and also when the check is skipped; returns true only when an
		/// exception occurs. Update is cleared first, so any failure or skip leaves it null.
		/// </summary>
		internal bool LoadUpdateDocumentAndCurrentVersions(SystemNode theSystemNode, bool theForceCheck)
		{
			try
			{
				Update = null;
				if (theForceCheck == true || theSystemNode.UpdateEnable)
				{
					// load update web document
					var xml_update_document = new XmlDocument();
					// With no resolver and DTDs prohibited, a document carrying a DTD makes Load
					// throw, which this method reports as failure.
					xml_update_document.XmlResolver = null;
					using (var xml_reader = XmlReader.Create("http://license.vendor.example/update.xml", new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
					{
						xml_update_document.Load(xml_reader);
					}

					// find current versions
					var mgmt_version = Assembly.GetExecutingAssembly().GetName().Version;
					var server_versions = new List<Version>();
					var temp_version = new Version(0, 0, 0, 0, 0, 0);
					// Only responding servers count. Their bootstrap version is always added;
					// storage and gateway versions only when greater than the all-zero Version.
					foreach (var cluster_node in theSystemNode.ClusterList)
					{
						foreach (ServerNode server_node in cluster_node.ServerNodeList.Values)
						{
							if (server_node.IsResponding)
							{
								server_versions.Add(server_node.BootstrapVersion);

								if (server_node.StorageVersion > temp_version)
								{
									server_versions.Add(server_node.StorageVersion);
								}
								if (server_node.GatewayVersion > temp_version)
								{
									server_versions.Add(server_node.GatewayVersion);
								}
							}
						}
					}

					// get update path
					var version = new Version(mgmt_version.Major, mgmt_version.Minor, 0, 0, mgmt_version.Build, mgmt_version.Revision);
					Update = new Update(xml_update_document, server_versions, version);

					// remember current time
					theSystemNode.UpdateLastCheck = DateTime.Now;

					// save reg config
					theSystemNode.SaveConfig();
				}

				// done
				return false;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::LoadUpdateDocumentAndCurrentVersions] " + ex);
				return true;
			}
		}

		private void OnAutomaticCheckBox(object theSender, RoutedEventArgs theE)
		{
			// get current and new state
			var new_enable_state = (theSender as CheckBox).IsChecked.Value;
			var cur_enable_state = StatusMonitor.SystemNode.UpdateEnable;
			// Config is written only on a real change, so repeated events with the same state
			// write nothing.
			if (new_enable_state != cur_enable_state)
			{
				// update and save reg config
				StatusMonitor.SystemNode.UpdateEnable = new_enable_state;
				StatusMonitor.SystemNode.SaveConfig();
			}
		}

		private void OnGotoStorage(object theSender, RoutedEventArgs theE)
		{
			try
			{
				// The system item is deselected before the cluster group is selected and scrolled
				// into view.
				MainWindowClass.mySystemTreeViewItem.IsSelected = false;
				MainWindowClass.myClusterGroupTreeViewItem.IsSelected = true;
				MainWindowClass.myClusterGroupTreeViewItem.EnsureVisible();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[SystemControl::OnGotoStorage] " + ex);
			}
		}

		internal static int CompareIP(ServerNode theNode1, ServerNode theNode2)
		{
			// Orders two server nodes by ServerName through string.CompareTo, giving a negative,
			// zero or positive result, which fits a Comparison<ServerNode> sort.
			return (theNode1.ServerName.CompareTo(theNode2.ServerName));
		}
	}
}
