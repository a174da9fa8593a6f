/*
 * Uploads a local file into the storage cluster as the object named by the destination GUID, using
 * a cluster client built from the local address and the licensed cluster address. OnUpdate-style
 * flow lives in OnUpload: it opens the source, opens or creates the destination, then copies 512
 * KiB blocks while updating progress. At the end it reverts the destination on cancel, or trims it
 * on a normal finish. The myIsCancling flag, set by the cancel, close and window-closed handlers,
 * stops the copy loop and picks the final status text. Any exception marks the upload as failed,
 * and the cluster client is disposed on every exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using static Calbezo.Tools.BraroTix.Classes.StatusMonitor;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for UploadFileWindow.xaml
    /// </summary>
    public partial class UploadFileWindow : RadWindow
    {
        /// <summary>
        /// Volatile because the button and window handlers set it while the copy loop in OnUpload
        /// reads it.
        /// </summary>
        private volatile bool myIsCancling;

        internal string Header
        {
            set { myHeader.Text = value; }
        }

        internal string DestinationFileID
        {
            set { myDestinationFileID.Text = value; }
        }
        internal string SourceFilePath
        {
            set { mySourceFilePath.Text = value; }
        }

        public UploadFileWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The copy runs inside this click handler; cancel only takes effect if Common.DoEvents
        /// lets the click through between blocks.
        /// </summary>
        private void OnUpload(object theSender, RoutedEventArgs theE)
        {
            myUploadButton.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = System.Windows.Visibility.Visible;

            TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster theCalbezoStorageCluster = null;
            bool theIsFailed = false;

            try
            {
                // The Tag must hold a ClusterNode, whose licence gives the cluster address.
                ClusterNode clusterNode = this.Tag as ClusterNode;

                FileStream theSourceFile = System.IO.File.OpenRead(mySourceFilePath.Text);
                myFileUploadProgressBar.Maximum = theSourceFile.Length;

                myFileUploadProgressBar.Visibility = Visibility.Visible;
                myFileUploadProgressText.Text = "Connecting...";

                Common.DoEvents();

                IPAddress theLocalIPAddress;

                // The returned error code is not checked; the address goes straight into the
                // cluster client.
                BootstrapManagement.GetLocalIPAddress(out theLocalIPAddress);

                theCalbezoStorageCluster =
                    new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(theLocalIPAddress, new IPAddress(clusterNode.License.ClusterIP));

                var theFileInfo = theCalbezoStorageCluster.GetFileInfo(new Guid(myDestinationFileID.Text));

                TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileStream theDestinationFile;
                // An existing object is opened for writing and overwritten from the start; a
                // missing one is created.
                if (theFileInfo.Exists)
                {
                    var result = theFileInfo.OpenWrite(out theDestinationFile);

                    if (result != TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoError.None)
                    {
                        Trace.WriteLine("Failed to open file. error: " + result);
                        // Returning here runs the finally block, which disposes the cluster
                        // client, but skips the status text and button changes at the end.
                        return;
                    }
                }
                else
                {
                    var result = theFileInfo.Create(out theDestinationFile);

                    if (result != TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoError.None)
                    {
                        Trace.WriteLine("Failed to create file. error: " + result);
                        return;
                    }
                }

                myFileUploadProgressText.Text = "Uploading...";
                myFileUploadPctProgressText.Text = "0%";
                myFileUploadPctProgressText.Visibility = System.Windows.Visibility.Visible;
                Common.DoEvents();

                Byte[] theBuffer = new Byte[512 * 1024];
                Int32 theReadSize = 0;
                // Never decremented: it keeps the source length for the trim after the loop.
                UInt64 theBytesRemaining = (UInt64)theSourceFile.Length;
                UInt64 theBytesTotal = 0;
                Stopwatch theTimer = new Stopwatch();
                theTimer.Start();

                // Stops on cancel or when Read returns 0 at end of file; that last pass writes
                // zero bytes.
                do
                {
                    theReadSize = theSourceFile.Read(theBuffer, 0, theBuffer.Length);
                    theDestinationFile.Write(theBuffer, 0, theReadSize);

                    theBytesTotal += (UInt64)theReadSize;

                    myFileUploadProgressBar.Value = theBytesTotal;
                    // Bytes per millisecond divided by 1000 is decimal MB per second: 1,000,000
                    // bytes in 500 ms shows 2.00MB/sec, formatted in the current culture.
                    double MBytesPerSec = (theBytesTotal / (double)theTimer.ElapsedMilliseconds) / 1000;
                    myFileUploadProgressText.Text = "Uploading... @" + MBytesPerSec.ToString("N2") + "MB/sec";
                    // An empty source shows 100% instead of dividing by zero.
                    myFileUploadPctProgressText.Text = (theSourceFile.Length > 0 ? ((theBytesTotal) * 100) / (UInt64)theSourceFile.Length : 100) + "%";
                    Common.DoEvents();
                }
                while (!myIsCancling && theReadSize != 0);

                myFileUploadProgressText.Text = "Closing...";
                Common.DoEvents();
                if (myIsCancling)
                {
                    // On cancel the destination is reverted instead of trimmed.
                    theDestinationFile.Revert();
                }
                else
                {
                    // Shrinks an existing larger object to the source length. Example: a 10 MB
                    // object overwritten with a 4 MB file is set to 4 MB.
                    if (theFileInfo.FileSize > 0 && theBytesRemaining < theFileInfo.FileSize)
                        theDestinationFile.SetLength((long)theBytesRemaining);
                }

                theSourceFile.Close();
                theDestinationFile.Close();
                theFileInfo.Dispose();
                theCalbezoStorageCluster.Dispose();

                myFileUploadProgressBar.Visibility = Visibility.Collapsed;
                myFileUploadPctProgressText.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception theException)
            {
                // Logs any exception, including a malformed GUID or an unreadable source file, and
                // marks the upload failed.
                Trace.WriteLine("[UpdateFirmwareWindow::OnUpload] " + theException);
                theIsFailed = true;
            }
            finally
            {
                // The normal path already disposed the client, so it is only disposed here after
                // an early return or an exception.
                if(theCalbezoStorageCluster != null && !theCalbezoStorageCluster.IsDisposed)
                    theCalbezoStorageCluster.Dispose();
            }

            // Cancel takes precedence over failure in the final status.
            if (myIsCancling)
                myFileUploadProgressText.Text = "Upload aborted.";
            else if (theIsFailed)
                myFileUploadProgressText.Text = "Upload failed.";
            else
                myFileUploadProgressText.Text = "Upload OK";

            myCancelButton.Visibility = System.Windows.Visibility.Collapsed;
            myCloseButton.Visibility = System.Windows.Visibility.Visible;

        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            myIsCancling = true;
            this.Close();
        }

        private void OnWindowClosed(object theSender, WindowClosedEventArgs theE)
        {
            // Closing through the window frame also stops a copy still running in OnUpload.
            myIsCancling = true;
        }

    }
}
