/*
 * Downloads one object, named by the GUID typed into the window, from the gateway cluster's domain
 * management to a local file the user picks. OnDownload runs the whole transfer inside the click
 * handler. A first read of up to 1 MiB at offset 0 decides whether the object exists and how large
 * it is; then a save dialog opens and further reads append to that file until nothing remains. The
 * shared myIsCancling flag is set by the cancel, close and window-closed handlers or by a failed
 * read; it stops the loop and picks the final status text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using Calbezo.Tools.BraroTix.Classes;
using static Calbezo.Tools.BraroTix.Classes.StatusMonitor;

namespace Calbezo.Tools.BraroTix.UserControls
{
	/// <summary>
	/// Interaction logic for DownloadFileWindow.xaml
	/// </summary>
    public partial class DownloadFileWindow : RadWindow
	{
        /// <summary>
        /// Set by the button and window handlers and by failed reads, and read by the download
        /// loop; volatile so each loop check sees the latest value.
        /// </summary>
        private volatile bool myIsCancling;
        private ClusterNode myClusterNode;

        internal string Header
        {
            set { myHeader.Text = value; }
        }

        /// <summary>
        /// Keeps the node whose gateway cluster supplies domain management; the Tag, read for names
        /// in the message windows, is not set here.
        /// </summary>
        internal DownloadFileWindow(ClusterNode theClusterNode)
        {
            myClusterNode = theClusterNode;
            this.InitializeComponent();
        }

        /// <summary>
        /// The transfer runs inside this handler, so the cancel flag can only change mid-loop if
        /// Common.DoEvents lets other button clicks through.
        /// </summary>
        private void OnDownload(object theSender, RoutedEventArgs theE)
        {
            myDownloadButton.Visibility = Visibility.Collapsed;
            myCancelButton.Visibility = System.Windows.Visibility.Visible;
            try
            {
                // Used only for the name shown when the first read fails.
                ClusterNode clusterNode = this.Tag as ClusterNode;

                myFileDownloadProgressText.Text = "Connecting...";

                IPAddress localIPAddress;
                // A failed lookup returns from inside the try, so the finally block still swaps
                // the buttons, but the status text at the end is skipped and this message stays.
                if (BootstrapManagement.GetLocalIPAddress(out localIPAddress) != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    myFileDownloadProgressText.Text = "Failed to get local IP address";
                    return;
                }

                UInt32 bytesRead = 0;
                UInt32 bytesRemaining = 0;
                byte[] buffer = new byte[1 * 1024 * 1024];

                TALDERIX.TALDERIXApp.ManagementAPI.Gateway.DomainManagement domainManagement =
                    myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();

                // new Guid throws FormatException on text that is not a GUID, and the catch below
                // then reports it as Object not found.
                TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode result =
                    domainManagement.ReadObjectData(new Guid(mySourceFileID.Text), 0, buffer, out bytesRead, out bytesRemaining);
                if (result == TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                    {
                        Microsoft.Win32.SaveFileDialog theDestinationFileDialog = new Microsoft.Win32.SaveFileDialog();

                        if (theDestinationFileDialog.ShowDialog() == true)
                        {
                            Stopwatch timer = new Stopwatch();
                            timer.Start();

                            // The remaining count from the first read, at offset 0, is taken as
                            // the total size. Example: bytesRemaining 3,145,728 and bytesRead
                            // 1,048,576 give myBytesRemaining 2,097,152, a bar value of 1,048,576
                            // and 33%.
                            UInt64 bytesTotal = (UInt64)bytesRemaining;
                            UInt64 myBytesRemaining = bytesTotal - bytesRead;

                            myFileDownloadProgressBar.Visibility = Visibility.Visible;
                            myFileDownloadPctProgressText.Visibility = System.Windows.Visibility.Visible;

                            myFileDownloadProgressBar.Maximum = bytesTotal;
                            myFileDownloadProgressBar.Value = bytesTotal - myBytesRemaining;
                            myFileDownloadProgressText.Text = "Downloading...";
                            // An empty object is whole after the first read.
                            myFileDownloadPctProgressText.Text = (bytesTotal == 0 ? 100 : ((bytesTotal - myBytesRemaining) * 100) / bytesTotal) + "%";
                            Common.DoEvents();

                            // File.Create overwrites any existing file at the chosen path; the
                            // using block closes it on every exit.
                            using (System.IO.FileStream theStream = System.IO.File.Create(theDestinationFileDialog.FileName))
                            {
                                theStream.Write(buffer, 0, (int)bytesRead);

                                UInt32 offset = bytesRead;
                                // Each pass reads at offset, which is the count of bytes already
                                // written. The loop stops when nothing remains, on cancel, or
                                // after a failed read.
                                while (myBytesRemaining > 0 && !myIsCancling)
                                {
                                    if (domainManagement.ReadObjectData(new Guid(mySourceFileID.Text), offset, buffer, out bytesRead, out bytesRemaining) != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                                    {
                                        // A failed read is reported through the cancel flag, so
                                        // the status ends as Download canceled and the partial
                                        // file stays on disk.
                                        myIsCancling = true;
                                        break;
                                    }

                                    myBytesRemaining -= (UInt64)bytesRead;
                                    offset += bytesRead;

                                    theStream.Write(buffer, 0, (int)bytesRead);

                                    myFileDownloadProgressBar.Value = bytesTotal - myBytesRemaining;
                                    // Bytes per millisecond divided by 1000 gives decimal
                                    // megabytes per second: 2,000,000 bytes after 1000 ms shows
                                    // 2.0MB/sec.
                                    double MBytesPerSec = (double)(bytesTotal - myBytesRemaining) / (double)timer.ElapsedMilliseconds / 1000;
                                    myFileDownloadProgressText.Text = "Downloading... @" + MBytesPerSec.ToString("N1", CultureInfo.InvariantCulture) + "MB/sec";
                                    myFileDownloadPctProgressText.Text = (((bytesTotal - myBytesRemaining) * 100) / bytesTotal) + "%";
                                    Common.DoEvents();
                                }

                                theStream.Close();
                            }
                        }
                    }
                    else
                    {
                        InfoWindow iW = new InfoWindow(clusterNode.Name, "Object not found", mySourceFileID.Text);
                        iW.Owner = this;
                        iW.ShowDialog();

                        myIsCancling = true;
                    }
                myFileDownloadProgressBar.Visibility = System.Windows.Visibility.Collapsed;
                myFileDownloadPctProgressText.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception)
            {
                // Catches any exception, including a malformed GUID or a file that cannot be
                // created, and reports it as Object not found.
                WarningWindow w = new WarningWindow((this.Tag as BaseNode).Name, "Object not found", mySourceFileID.Text);
                w.Owner = this;
                w.ShowDialog();

                myIsCancling = true;
            }
            finally
            {
                // Runs on every exit path, including the early return, so the cancel button is
                // always replaced by close.
                myCancelButton.Visibility = System.Windows.Visibility.Collapsed;
                myCloseButton.Visibility = System.Windows.Visibility.Visible;
            }

            if (myIsCancling)
                myFileDownloadProgressText.Text = "Download canceled";
            else
                myFileDownloadProgressText.Text = "Download OK";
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
            // Closing through the window frame also raises the flag, so a running loop stops at
            // its next check.
            myIsCancling = true;
        }
    }
}
