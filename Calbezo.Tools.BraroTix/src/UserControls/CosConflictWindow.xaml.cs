/*
 * Lets the user take over a COS bucket for a cluster after a configuration conflict, and shows
 * progress while it tries the server nodes one at a time. Choosing yes swaps the cancel button for
 * the override button. OnUpdate then asks again through a ConfirmWindow and, if confirmed, asks
 * the gateway cluster to take ownership of storage for each node in turn until one succeeds. The
 * cancel and close handlers and the closed event set the volatile myIsCancling flag, which the
 * loop reads before each node. Success tells the caller afterwards whether any node succeeded.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using Calbezo.Tools.BraroTix.Classes;
using Telerik.Windows.Controls;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class CosConflictWindow : RadWindow
    {
        readonly ClusterNode myClusterNode;

        volatile bool myIsCancling;

        internal bool Success;


        internal CosConflictWindow(ClusterNode theClusterNode)
        {
            InitializeComponent();
            myClusterNode = theClusterNode;
            Header = theClusterNode.Name;
            myConfirmStackPanel.Visibility = Visibility.Visible;
            myProgressStackPanel.Visibility = Visibility.Collapsed;
            myProgressText.Text = "";
        }


        private void OnUpdate(object theSender, RoutedEventArgs theE)
        {
            try
            {
                myConfirmStackPanel.Visibility = Visibility.Collapsed;
                myOverrideButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Collapsed;
                myCancelButton.Visibility = Visibility.Visible;

                // This is a second confirmation. If it is not confirmed, returning here still runs
                // the finally block, so the close button replaces the cancel button and no node is
                // touched.
                var aConfirmMessage = new ConfirmWindow(myHeader.Text, "Override configuration", "Are you sure you want to take over the COS bucket for this cluster?") { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
                aConfirmMessage.ShowDialog();

                if (!aConfirmMessage.IsConfirm)
                {
                    return;
                }

                var aSuccessCount = 0;
                myProgressBar.IsIndeterminate = true;
                myProgressStackPanel.Visibility = Visibility.Visible;
                myProgressText.Text = "Overriding access to COS bucket...";
                Common.DoEvents();

                var aGatewayClusterNode = myClusterNode.GatewayClusterNode;

                foreach (var aServerNode in myClusterNode.ServerNodeList.Values)
                {
                    if (myIsCancling)
                    {
                        break;
                    }

                    // Nodes whose gateway management does not respond are skipped without a
                    // message. With no gateway cluster node, no node is tried and the count stays
                    // 0, so the result below reads as failed.
                    if (aGatewayClusterNode != null && aServerNode.GatewayNode.Management.IsResponding)
                    {
                        myProgressText.Text = string.Format("Overriding configuration for node {0}...", new IPAddress(aServerNode.IPAddress));
                        if (aGatewayClusterNode.Cluster.CosTakeOwnerhipOfStorage(aServerNode.ServerName) == TALDERIX.TALDERIXApp.ManagementAPI.ManagementError.None)
                        {
                            aSuccessCount++;
                            break;
                        }

                        // A failed call shows this message and waits one second before the loop
                        // moves on to the next node.
                        myProgressText.Text = string.Format("Writing configuration to Gateway node {0} failed.", new IPAddress(aServerNode.IPAddress));
                        Common.Sleep(1000);
                    }

                    Common.DoEvents();
                }

                // Because the loop breaks on the first success, the count ends as 0 or 1. For
                // example, with three nodes where the first fails and the second succeeds, the
                // count is 1 and the success text is shown.
                if (myIsCancling || aSuccessCount == 0)
                {
                    myProgressText.Text = "Configuration update failed";
                }
                else
                {
                    myProgressText.Text = "Configuration conflict overridden";
                }

                if (aSuccessCount > 0)
                {
                    Success = true;
                }
            }
            catch (Exception theException)
            {
                // An exception is only written to the trace. The finally block still restores the
                // buttons, and Success stays false.
                Trace.WriteLine(theException);
            }
            finally
            {
                myProgressBar.Visibility = Visibility.Collapsed;
                myCancelButton.Visibility = Visibility.Collapsed;
                myCloseButton.Visibility = Visibility.Visible;
            }
        }


        private void OnConfirmSelectionChanged(object theSender, System.Windows.Controls.SelectionChangedEventArgs theE)
        {
            // The null checks cover the event firing before these buttons are assigned. A
            // selection that is neither option leaves both buttons as they are.
            if (myCancelButton == null || myOverrideButton == null)
            {
                return;
            }

            if (myNoConfirm.IsSelected)
            {
                myCancelButton.Visibility = Visibility.Visible;
                myOverrideButton.Visibility = Visibility.Collapsed;
            }
            else if (myYesConfirm.IsSelected)
            {
                myCancelButton.Visibility = Visibility.Collapsed;
                myOverrideButton.Visibility = Visibility.Visible;
            }
        }


        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            // Besides stopping the loop, cancel marks the gateway cluster node to ignore the COS
            // cluster identifier conflict, which the close button does not do.
            myClusterNode.GatewayClusterNode.IgnoreCosClusterIdentifierConflict = true;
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
            // This covers the window being closed by other means, so a running loop still stops at
            // its next node.
            myIsCancling = true;
        }
    }
}
