/*
 * Shows one cluster's license in a WPF control and lets the user import a new one. InvokeUpdate
 * copies the cluster name, the expiry, the limits and the feature flags from ClusterNode.License
 * into text blocks, borders and check boxes. It also keeps the node and a tree-rebuild callback
 * for later. OnUpdateLicense then opens a modal license window for that cluster and, after an
 * import, calls the kept callback. InvokeUpdate must therefore run before the button is used.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using Calbezo.Tools.BraroTix.Classes;

    /// <summary>
    /// Interaction logic for ServerClusterLicenseControl.xaml
    /// </summary>
    public partial class ServerClusterLicenseControl : UserControl
    {
        #region Constructor and public methods

        public ServerClusterLicenseControl()
        {
            this.InitializeComponent();
            // These four feature borders start hidden, and InvokeUpdate shows only those whose
            // flag the license sets.
            this.myLicenseiSCSIBorder.Visibility = Visibility.Collapsed;
            this.myLicenseAmazonS3Border.Visibility = Visibility.Collapsed;
            this.myLicenseOpenStackBorder.Visibility = Visibility.Collapsed;
            this.myLicenseNNTPBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The callback gets the system node to rebuild from and whether the tree view should be
        /// selected; OnUpdateLicense always passes false for the second.
        /// </summary>
        internal delegate void BuildSystemTree(SystemNode theSystemNode, bool theSelectSystemTreeView);

        /// <summary>
        /// Fills every field from the node's license and replaces the stored node and callback, so
        /// calling it again with another cluster re-targets the update button.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode, BuildSystemTree theBuildSystemTreeDelegate)
        {
            try
            {
                this.myClusterNode = theClusterNode;
                this.myBuildSystemTree = theBuildSystemTreeDelegate;

                License theLicense = theClusterNode.License;

                this.myLicenseHeader.Text = theClusterNode.Name;
                this.myNonProductionTextBlock.Visibility = theClusterNode.IsNonProduction ? Visibility.Visible : Visibility.Collapsed;
                // DateTime.MaxValue stands for a license with no expiry and is shown as "Never"
                // instead of a date.
                this.myLicenseExpiresTextBlock.Text = theLicense.ExpiresOn == DateTime.MaxValue ? "Never" : theLicense.ExpiresOn.ToShortDateString();
                // Outside level-1 support mode this is empty; inside it, the text is "Never" or
                // the full date and time.
                this.myLicenseExpiresLongTextBlock.Text = theClusterNode.IsLevel1SupportModeEnable ? theLicense.ExpiresOn == DateTime.MaxValue ? "Never" : theLicense.ExpiresOn.ToString() : "";
                // The install date, which the licence takes from the published cluster config, is
                // shown only in level-1 support mode.
                this.myLicenseInstallDateTextBlock.Text = theClusterNode.IsLevel1SupportModeEnable ? theLicense.InstallDate.ToString() : "";
                // With a gateway license, a GatewayLimit of 3 gives "3 nodes", 1 gives "1 node"
                // and -1 gives "No limit"; without a gateway license the text is empty.
                this.myLicenseNodeLimitTextBlock.Text = theClusterNode.License.ContainsGateway ? theLicense.GatewayLimit >= 0 ? theLicense.GatewayLimit + " node" + (theLicense.GatewayLimit > 1 ? "s" : "") : "No limit" : "";
                // Storage and COS licenses both show the storage limit in terabytes; other
                // licenses leave the text empty.
                this.myLicenseCapacityLimitTextBlock.Text = theClusterNode.License.ContainsStorage || theClusterNode.License.IsCOS ? theLicense.StorageLimit + " TB" : "";
                this.myLicenseiSCSIBorder.Visibility = theLicense.IsISCSI ? Visibility.Visible : Visibility.Collapsed;
                this.myLicenseAmazonS3Border.Visibility = theLicense.IsAmazonS3 ? Visibility.Visible : Visibility.Collapsed;
                this.myLicenseOpenStackBorder.Visibility = theLicense.IsOpenStack ? Visibility.Visible : Visibility.Collapsed;
                this.myLicenseNNTPBorder.Visibility = theLicense.IsNNTP ? Visibility.Visible : Visibility.Collapsed;
                this.myLicenseSMBCheckBox.IsChecked = theLicense.IsSMB;
                this.myLicenseNFSCheckBox.IsChecked = theLicense.IsNFS;
                this.myLicenseiSCSICheckBox.IsChecked = theLicense.IsISCSI;
                this.myLicenseAmazonS3CheckBox.IsChecked = theLicense.IsAmazonS3;
                this.myLicenseOpenStackCheckBox.IsChecked = theLicense.IsOpenStack;
                this.myLicenseNNTPCheckBox.IsChecked = theLicense.IsNNTP;
                this.myLicenseSnapshotCheckBox.IsChecked = theLicense.IsSnapshot;
                this.myLicenseActiveDirectoryCheckBox.IsChecked = theLicense.IsActiveDirectory;
                this.myLicenseQuotaCheckBox.IsChecked = theLicense.IsQuota;
                this.myLicenseMultitenantCheckBox.IsChecked = theLicense.IsMultitenant;
                this.myLicenseAntiVirusCheckBox.IsChecked = theLicense.IsAntiVirus;
                this.myLicenseAsyncReplCheckBox.IsChecked = theLicense.IsAsyncRepl;
                this.myLicenseNdmpCheckBox.IsChecked = theLicense.IsNDMP;
                this.myLicenseHyperConvergedCheckBox.IsChecked = theLicense.IsHyperConverged;
                this.myLicenseMetroCheckBox.IsChecked = theLicense.IsMetro;
                this.myLicenseSingleNodeCheckBox.IsChecked = theLicense.IsSingleNode;
                this.myLicenseAllFlashCheckBox.IsChecked = theLicense.IsAllFlash;
            }
            catch (Exception theException)
            {
                // A failure part-way leaves the fields set so far updated and the rest as they
                // were, and the error is only traced.
                Trace.WriteLine("[ServerClusterLicenseControl::InvokeUpdate] " + theException);
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Set by InvokeUpdate and read by OnUpdateLicense for the cluster IP.
        /// </summary>
        private ClusterNode myClusterNode;

        /// <summary>
        /// The tree-rebuild callback from InvokeUpdate, called after a license import.
        /// </summary>
        private BuildSystemTree myBuildSystemTree;

        #endregion

        #region Private methods

        private void OnUpdateLicense(object theSender, RoutedEventArgs theE)
        {
            try
            {
                // The window is opened for the IP of the cluster last passed to InvokeUpdate.
                LicenseWindow aLicenseWindow = new LicenseWindow(this.myClusterNode.License.ClusterIP)
                {
                    Header = "License management",
                    Owner = Application.Current.MainWindow
                };

                // ShowDialog blocks until the window closes, so LicenseImported is read only after
                // the user is done.
                aLicenseWindow.ShowDialog();
                if (aLicenseWindow.LicenseImported)
                {
                    // Do this to update and refresh the license header
                    StatusMonitor.SystemNode.UpdateChecksum = -1;
                    StatusMonitor.SystemNode.RebuildChecksum = -1;
                    // The rebuild starts from the global StatusMonitor system node, not the stored
                    // cluster node, so the whole tree can pick up the new license.
                    this.myBuildSystemTree(StatusMonitor.SystemNode, false);
                }
            }
            catch (Exception theException)
            {
                Trace.WriteLine("[ServerClusterLicenseControl::OnUpdateLicense] " + theException);
            }
        }

        private void OnCheckBoxChecked(object theSender, RoutedEventArgs theE)
        {
            CheckBox aCheckBox = theSender as CheckBox;
            // Checked boxes turn green and unchecked ones white. The sender must be a CheckBox
            // whose IsChecked is not null.
            aCheckBox.Background = aCheckBox.IsChecked.Value ? Common.CalbezoGreen : Common.White;
        }

        #endregion
    }
}
