/*
 * Deletes one storage-cluster object whose GUID the user types in. OnDelete parses the ID,
 * connects from the local bootstrap address to the cluster IP in the license of the ClusterNode
 * held in the window's Tag, looks the object up and deletes it. It reports the outcome in the
 * progress text and, on any error, in a WarningWindow. The Tag must hold a ClusterNode before
 * Delete is clicked, because its Name is read on the invalid-format, error and exception paths,
 * and its License is read when connecting. OnClose and the Closed handler both set myIsCancling.
 */
#region usings
using System;

using System.Net;

using TALDERIX.TALDERIXApp.TALDERIXAppAPI;

using Trace = System.Diagnostics.Trace;

using ManagementErrorCode = TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode;

using StatusMonitor = Calbezo.Tools.BraroTix.Classes.StatusMonitor;
using ClusterNode = Calbezo.Tools.BraroTix.Classes.ClusterNode;
#endregion

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class DeleteFileWindow
    {
        #region private fields
        private volatile bool myIsCancling = false;
        #endregion


        #region public properties
        internal string Header
        {
            set
            {
                this.myHeader.Text = value;
            }
        }
        #endregion


        #region c'tor
        public DeleteFileWindow()
        {
            InitializeComponent();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Hides the Delete button while the request runs. It becomes visible again only when the
        /// ID fails to parse, so after a real attempt the window shows just the Close button.
        /// </summary>
        private void OnDelete(object theSender, System.Windows.RoutedEventArgs theE)
        {
            this.myDeleteButton.Visibility = System.Windows.Visibility.Hidden;

            CalbezoStorageCluster theStorageCluster = null;
            ClusterNode theClusterNode = this.Tag as ClusterNode;
            Guid theFileId;
            if (!Guid.TryParse(this.mySourceFileID.Text, out theFileId))
            {
                new WarningWindow(theClusterNode.Name, "Delete", "Invalid format") { Owner = this }.ShowDialog();
                this.myFileDeleteProgressText.Text = "";
                this.myDeleteButton.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            try
            {
                this.myFileDeleteProgressText.Text = "Connecting...";

                IPAddress theLocalBootstrapIPAddress;
                if (StatusMonitor.BootstrapManagement.GetLocalIPAddress(out theLocalBootstrapIPAddress) != ManagementErrorCode.None)
                {
                    this.myFileDeleteProgressText.Text = "Failed to get local IP address";
                    return;
                }

                // The ClusterIP long goes to the IPAddress(Int64) constructor, so the target
                // address comes from the stored license, not from anything the user typed.
                theStorageCluster = new CalbezoStorageCluster(theLocalBootstrapIPAddress, new IPAddress(theClusterNode.License.ClusterIP));

                FileInfo theFileInfo = theStorageCluster.GetFileInfo(theFileId);

                CalbezoError theError = CalbezoError.None;
                // A missing file is reported as FileNotFound without calling Delete.
                if (!theFileInfo.Exists)
                {
                    theError = CalbezoError.FileNotFound;
                }
                else
                {
                    theError = theFileInfo.Delete();
                }

                if (theError != CalbezoError.None)
                {
                    new WarningWindow(theClusterNode.Name, "Delete", theError.ToString()) { Owner = this }.ShowDialog();
                    this.myFileDeleteProgressText.Text = "Failed";
                }
                else
                {
                    this.myFileDeleteProgressText.Text = "Delete OK";
                }

                // Disposing here on the normal path marks the cluster as disposed. The finally
                // block then skips it, and only releases the cluster when an exception cut this
                // path short.
                theFileInfo.Dispose();
                theStorageCluster.Dispose();
            }
            catch (System.Exception exc)
            {
                // The full exception, with its stack trace, goes to the trace listeners; the user
                // sees only its message.
                Trace.WriteLine("[DeleteFileWindow::OnDelete] " + exc);
                new WarningWindow(theClusterNode.Name, "Delete", exc.Message) { Owner = this }.ShowDialog();
                this.myFileDeleteProgressText.Text = "Failed";
            }
            finally
            {
                // The null check covers an exception or return before the cluster was created; the
                // IsDisposed check avoids a second Dispose after the normal path.
                if (theStorageCluster != null && !theStorageCluster.IsDisposed)
                {
                    theStorageCluster.Dispose();
                }
            }
            this.myCloseButton.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnClose(object theSender, System.Windows.RoutedEventArgs theE)
        {
            myIsCancling = true;
            this.Close();
        }
        #endregion

        private void OnWindowClosed(object theSender, Telerik.Windows.Controls.WindowClosedEventArgs theE)
        {
            myIsCancling = true;
        }
    }
}
