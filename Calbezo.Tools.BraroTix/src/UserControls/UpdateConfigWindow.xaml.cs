/*
 * Publishes the configuration held by a cluster node to each of its servers, first to the
 * object-store role and then to the gateway role. OnUpdate asks for confirmation and builds each
 * role's config once. It checks once per role whether anything changed, then walks the server
 * list. It writes, or skips when unchanged, and counts successes per role. It collects failure
 * messages and updates a progress bar after each server. The myIsCancling flag, set by the
 * confirmed cancel, close or window-closed handlers, is checked between servers and between roles.
 * Success tells the caller whether each present role got at least one success.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using static Calbezo.Tools.BraroTix.Classes.StatusMonitor;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using ObjectStoreClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig;
using GatewayClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for UpdateConfigWindow.xaml
    /// </summary>
    public partial class UpdateConfigWindow : RadWindow
    {
        /// <summary>
        /// Volatile because it is set by other handlers while the OnUpdate loop reads it.
        /// </summary>
        private volatile bool myIsCancling;

        private ClusterNode myClusterNode;

        /// <summary>
        /// Set to true only in OnUpdate and never reset, so a later run with no successes leaves it
        /// true.
        /// </summary>
        internal bool Success;

        internal UpdateConfigWindow(ClusterNode theClusterNode)
        {
            InitializeComponent();

            myClusterNode = theClusterNode;
            myHeader.Text = theClusterNode.Name;

            myProgressBar.Visibility = Visibility.Collapsed;
            myProgressText.Text = "";
        }

        /// <summary>
        /// The whole publish runs in this click handler; cancel clicks only take effect if
        /// Common.DoEvents lets them through between steps.
        /// </summary>
        private void OnUpdate(object theSender, RoutedEventArgs theE)
        {
            myUpdateButton.Visibility = Visibility.Collapsed;
            myCloseButton.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = System.Windows.Visibility.Visible;

            ConfirmWindow confirmWindow = new ConfirmWindow(
                theHeader: myHeader.Text,
                theCaller: "Publish configuration",
                theMessage: "Are you sure you want to publish new configuration to the cluster?")
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };
            confirmWindow.ShowDialog();

            // Declining restores the close button and leaves the update button hidden, so the
            // window can only be closed.
            if (!(bool)confirmWindow.IsConfirm)
            {
                myCancelButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Visible;

                return;
            }

            // Counts servers processed, for the progress bar, whether or not anything was written
            // to them.
            int theChangedNodeCount = 0;
            // Object-store nodes written or already up to date; failed and non-responding nodes
            // are not counted.
            int theTotalChangedNodeCount = 0;
            // Same count for gateway nodes; it stays 0 when the cluster has no gateway part.
            int theTotalChangedGatewayNodeCount = 0;
            myProgressBar.IsIndeterminate = false;
            myProgressBar.Visibility = Visibility.Visible;
            myProgressText.Text = "Writing configuration...";

            ObjectStoreClusterNode objectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
            GatewayClusterNode gatewayClusterNode = myClusterNode.GatewayClusterNode;
            ObjectStoreClusterConfig theClusterConfig = null;
            if (objectStoreClusterNode != null)
                theClusterConfig = objectStoreClusterNode.CreateClusterConfig();

            GatewayClusterConfig theGatewayClusterConfig = null;
            if (gatewayClusterNode != null)
                theGatewayClusterConfig = gatewayClusterNode.CreateClusterConfig();

            List<string> theErrorList = new List<string>();

            // Each role's change check runs once, so every server gets the same decision and the
            // same config object built above.
            bool objectStoreIsConfigChanged = (objectStoreClusterNode != null) ? objectStoreClusterNode.IsConfigChanged() : false;
            bool gatewayIsConfigChanged = (gatewayClusterNode != null) ? gatewayClusterNode.IsConfigChanged() : false;

            // The cancel check before each server and after the object-store step means a cancel
            // can leave one server with only its object-store config written.
            foreach (ServerNode theServerNode in myClusterNode.ServerNodeList.Values)
            {
                if (myIsCancling)
                    break;

                // A server without an object-store node, or a cluster without that part, skips
                // this step silently and adds to no counter.
                if(objectStoreClusterNode != null && theServerNode.ObjectStoreNode != null)
                {
                    if (theServerNode.ObjectStoreNode.Management.IsResponding)
                    {
                        if (objectStoreIsConfigChanged == true)
                        {
                            myProgressText.Text = string.Format("Writing configuration to ObjectStore node {0}...", new IPAddress(theServerNode.IPAddress));
                            if (objectStoreClusterNode.Cluster.SetClusterConfig(theServerNode.ServerName, theClusterConfig) == ManagementErrorCode.None)
                            {
                                theTotalChangedNodeCount++;
                                System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Writing configuration to ObjectStore node {0} done.", new IPAddress(theServerNode.IPAddress)));
                                myProgressText.Text = string.Format("Writing configuration to ObjectStore node {0} done.", new IPAddress(theServerNode.IPAddress));
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Writing configuration to ObjectStore node {0} failed.", new IPAddress(theServerNode.IPAddress)));
                                theErrorList.Add(string.Format("Writing configuration to ObjectStore node {0} failed.", new IPAddress(theServerNode.IPAddress)));
                                myProgressText.Text = string.Format("Writing configuration to ObjectStore node {0} failed.", new IPAddress(theServerNode.IPAddress));
                                // Pauses one second after each failed write, which also blocks
                                // this window for that second.
                                Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            // An unchanged config counts as a success, so a run with nothing to
                            // change still sets Success.
                            theTotalChangedNodeCount++;
                            System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Skipping configuration it is already up-todate for ObjectStore node {0}.", new IPAddress(theServerNode.IPAddress)));
                            myProgressText.Text = string.Format("Skipping configuration for ObjectStore node {0}.", new IPAddress(theServerNode.IPAddress));
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Skipping configuration as ObjectStore node {0} is not responding.", new IPAddress(theServerNode.IPAddress)));
                        myProgressText.Text = string.Format("Skipping configuration as ObjectStore node {0} is not responding.", new IPAddress(theServerNode.IPAddress));
                    }
                }
                Common.DoEvents();

                if (myIsCancling)
                    break;

                // Unlike the object-store step, a non-responding gateway node is skipped without a
                // trace line or status text.
                if (gatewayClusterNode != null && theServerNode.GatewayNode != null && theServerNode.GatewayNode.Management.IsResponding)
                {
                    if (gatewayIsConfigChanged == true)
                    {
                        myProgressText.Text = string.Format("Writing configuration to Gateway node {0}...", new IPAddress(theServerNode.IPAddress));
                        if (gatewayClusterNode.Cluster.SetClusterConfig(theServerNode.ServerName, theGatewayClusterConfig) == ManagementErrorCode.None)
                        {
                            theTotalChangedGatewayNodeCount++;
                            System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Writing configuration to Gateway node {0} done.", new IPAddress(theServerNode.IPAddress)));
                            myProgressText.Text = string.Format("Writing configuration to Gateway node {0} done.", new IPAddress(theServerNode.IPAddress));
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Writing configuration to Gateway node {0} failed.", new IPAddress(theServerNode.IPAddress)));
                            theErrorList.Add(string.Format("Writing configuration to Gateway node {0} failed.", new IPAddress(theServerNode.IPAddress)));
                            myProgressText.Text = string.Format("Writing configuration to Gateway node {0} failed.", new IPAddress(theServerNode.IPAddress));
                            Thread.Sleep(1000);
                        }
                    }
                    else
                    {
                        theTotalChangedGatewayNodeCount++;
                        System.Diagnostics.Trace.WriteLine("[OnUpdate] " + string.Format("Skipping configuration to Gateway node {0}.", new IPAddress(theServerNode.IPAddress)));
                        myProgressText.Text = string.Format("Skipping configuration to Gateway node {0}.", new IPAddress(theServerNode.IPAddress));
                    }
                }

                theChangedNodeCount++;

                // Integer percent of servers processed: with 3 servers the bar reads 33, 66, then
                // 100.
                myProgressBar.Value = (100 * theChangedNodeCount / myClusterNode.ServerNodeList.Count);
                Common.DoEvents();
            }

            if (myIsCancling)
            {
                myProgressText.Text = "Configuration update aborted.";
            }
            else
            {
                bool theIsCompletedWithErrors = false;
                if (theErrorList.Count > 0)
                {
                    // The warning only appears when at least one role has no success at all.
                    // Example: object-store count 2, gateway count 1 and one failed gateway write
                    // show no warning and report success. With no gateway part the gateway count
                    // stays 0, so any error shows the warning.
                    if (theTotalChangedNodeCount == 0 || theTotalChangedGatewayNodeCount == 0)
                    {
                        myProgressText.Text = "Configuration update completed with errors.";

                        string theErrorMessage = string.Empty;

                        foreach (string theError in theErrorList)
                        {
                            // Joins the messages one per line for the warning's detail text.
                            theErrorMessage += theError + "\n";
                        }

                        WarningWindow warningWindow = new WarningWindow(
                            theTitle: myHeader.Text,
                            theHeader: "Errors",
                            theDetail: theErrorMessage)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner,
                            Owner = this
                        };
                        warningWindow.ShowDialog();

                        theIsCompletedWithErrors = true;
                    }
                }
                if (!theIsCompletedWithErrors)
                    myProgressText.Text = "Configuration updated successfully.";
            }

            // Also set after a cancel, as long as each part the licence holds already had a success.
            if ((objectStoreClusterNode == null || theTotalChangedNodeCount > 0) && (gatewayClusterNode == null || theTotalChangedGatewayNodeCount > 0))
            {
                // Example: an object store with a gateway part where every gateway write failed
                // leaves the gateway count at 0, so Success stays as it was.
                this.Success = true;
            }

            myProgressBar.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = Visibility.Collapsed;
            myCloseButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The flag is only raised after the user confirms; the running loop then stops at its next
        /// check.
        /// </summary>
        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            ConfirmWindow confirmWindow = new ConfirmWindow(
                theHeader: "Confirm operation",
                theCaller: "Warning",
                theMessage: "Canceling may interrupt the successful update of the configuration.\r\nAre you sure you want to continue?")
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };
            confirmWindow.ShowDialog();

            if ((bool)confirmWindow.IsConfirm)
                myIsCancling = true;
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            this.Close();
        }

        private void OnWindowClosed(object theSender, WindowClosedEventArgs theE)
        {
            // Closing through the window frame also stops a publish still running in OnUpdate.
            myIsCancling = true;
        }
    }
}
