/*
 * Looks up a storage-cluster object by GUID and reports whether it exists, its attribute flags and
 * its parent ID. It can also report the object's path and, for an envelope, the entries listed
 * inside it. OnInfo opens a CalbezoStorageCluster from the local bootstrap address to the
 * ClusterNode's cluster IP, passes that one connection to GetObjectPath and DownloadEnvelope, and
 * disposes it when done. GetObjectPath climbs from the object through its parents, reading each
 * parent envelope with DownloadEnvelope and EnvelopeParser to find the object's name there.
 * myIsCanceling is set by OnCancel and cleared at the start of OnInfo; it stops an envelope
 * download after its current chunk.
 */
#region usings
using System;

using System.IO;

using System.Windows;

using System.Collections.Generic;

using Telerik.Windows.Controls;

using TALDERIX.TALDERIXApp.TALDERIXAppAPI;

using Trace = System.Diagnostics.Trace;

using FileInfo = TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileInfo;
using FileStream = TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileStream;

using Common = Calbezo.Tools.BraroTix.Classes.Common;
using ClusterNode = Calbezo.Tools.BraroTix.Classes.ClusterNode;
using EnvelopeParser = Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
#endregion

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ObjectInfoWindow
    {
        #region public enums
        /// <summary>
        /// Object attributes
        /// </summary>
        public enum ObjectAttributes : int
        {
            /// <summary>
            /// The values are bit flags over the cluster's attribute value. GetObjectPath and
            /// DownloadEnvelope test the raw bits 0x01 and 0x08, which are FileExtent and Envelope
            /// here. Flags combine by OR; for example, an encrypted envelope carries 0x08 | 0x10 =
            /// 0x18.
            /// </summary>
            None = 0,
            FileExtent = 0x01,
            NoChecksum = 0x02,
            LargeSequencial = 0x04,
            Envelope = 0x08,
            Encrypted = 0x10,
            Compressed = 0x20,
        }
        #endregion


        #region private fields
        /// <summary>
        /// Supplies the cluster IP for the connection and the name shown in warnings; set once by
        /// the constructor.
        /// </summary>
        private ClusterNode myClusterNode = null;
        /// <summary>
        /// Checked after each chunk in DownloadEnvelope. OnInfo clears it before each request, so
        /// an earlier cancel does not cut the next download short.
        /// </summary>
        private bool myIsCanceling = false;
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


        #region c'tors
        internal ObjectInfoWindow(ClusterNode theClusterNode)
        {
            this.myClusterNode = theClusterNode;
            InitializeComponent();
        }
        #endregion


        #region private methods
        /// <summary>
        /// Builds the object's path into theSubPaths, innermost name first, by walking parent IDs.
        /// An extent (bit 0x01) adds no name and the walk continues from its parent. Any other
        /// object is looked up by ID in its parent's envelope, and each matching entry pushes its
        /// name and continues from that parent. The walk stops where an object is missing, its
        /// parent is not a readable envelope, or parsing fails. An exception is traced and ends the
        /// walk, leaving the names found so far.
        /// </summary>
        private void GetObjectPath(ClusterNode theClusterNode, CalbezoStorageCluster theCalbezoStorageCluster, Guid theObjectId, Stack<string> theSubPaths)
        {
            try
            {
                FileInfo theFileInfo = theCalbezoStorageCluster.GetFileInfo(theObjectId);
                if (theFileInfo != null)
                {
                    Common.DoEvents();
                    theFileInfo.Refresh();
                    Common.DoEvents();
                    if (theFileInfo.Exists)
                    {
                        if ((((int)theFileInfo.Attributes) & 0x01) == 0x01) // Extent
                        {
                            GetObjectPath(theClusterNode, theCalbezoStorageCluster, theFileInfo.ParentID, theSubPaths);
                        }
                        else
                        {
                            // DownloadEnvelope returns null for a parent that is missing or lacks
                            // the Envelope bit, and that null ends the walk here.
                            byte[] theEnvelopeData = this.DownloadEnvelope(theClusterNode, theCalbezoStorageCluster, theFileInfo.ParentID);
                            if (theEnvelopeData != null)
                            {
                                List<EnvelopeParser.EnvelopeContentSimple> theEnvelopeContent = new List<EnvelopeParser.EnvelopeContentSimple>();
                                if (EnvelopeParser.EnvelopeParser.GetEnvelopeContent(theEnvelopeData, theEnvelopeContent) == EnvelopeParser.EnvelopeParser.Result.Success)
                                {
                                    foreach (EnvelopeParser.EnvelopeContentSimple theEnvelope in theEnvelopeContent)
                                    {
                                        if (theEnvelope.Id.Equals(theObjectId))
                                        {
                                            theSubPaths.Push(theEnvelope.Name);
                                            GetObjectPath(theClusterNode, theCalbezoStorageCluster, theFileInfo.ParentID, theSubPaths);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    theFileInfo.Dispose();
                }
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("[ObjectInfoWindow::GetObjectPath] " + exc);
            }
        }

        /// <summary>
        /// Returns the full contents of an envelope object, read in 128 KiB chunks into memory. It
        /// returns null when the object is missing, lacks the Envelope bit (0x08) or cannot be
        /// opened; the open failure, like any exception, also shows a warning. A cancel stops the
        /// loop after the current chunk and returns only the bytes read so far, which may then fail
        /// to parse.
        /// </summary>
        private byte[] DownloadEnvelope(ClusterNode theClusterNode, CalbezoStorageCluster theCalbezoStorageCluster, Guid theEnvelopeId)
        {
            byte[] theEnvelopeData = null;
            try
            {
                FileInfo theFileInfo = theCalbezoStorageCluster.GetFileInfo(theEnvelopeId);
                if (theFileInfo != null)
                {
                    Common.DoEvents(0);
                    if (theFileInfo.Exists)
                    {
                        Common.DoEvents(0);
                        if ((((int)theFileInfo.Attributes) & 0x08) == 0x08) // Envelope
                        {
                            using (MemoryStream theMemoryStream = new MemoryStream())
                            {
                                FileStream theFileStream;
                                CalbezoError theCalbezoError = theFileInfo.OpenRead(out theFileStream);
                                if (theCalbezoError != CalbezoError.None)
                                {
                                    new WarningWindow(theClusterNode.Name, "Failed to open object", theEnvelopeId.ToString()) { Owner = this }.ShowDialog();
                                    return theEnvelopeData;
                                }

                                // The using block disposes the stream even if a read throws.
                                using (theFileStream)
                                {
                                    byte[] theBuffer = new byte[128 * 1024/* max chunk size*/];
                                    int theBytesRead = 0;
                                    long theLength = theFileStream.Length;
                                    long theBytesReadTotal = 0;

                                    System.Diagnostics.Stopwatch theStopWatch = new System.Diagnostics.Stopwatch();
                                    theStopWatch.Start();

                                    do
                                    {
                                        // A Read returning 0 marks the end of the stream and ends
                                        // the loop; the zero-length write just before the check
                                        // adds nothing.
                                        theBytesRead = theFileStream.Read(theBuffer, 0, theBuffer.Length);
                                        theMemoryStream.Write(theBuffer, 0, theBytesRead);
                                        theBytesReadTotal += theBytesRead;
                                        double thePerfGb = ((double)theBytesReadTotal) / (double)theStopWatch.ElapsedMilliseconds / 1000.0;
                                        Common.DoEvents();
                                    }
                                    while (!this.myIsCanceling && theBytesRead > 0);

                                    theFileStream.Close();
                                }
                                // ToArray copies whatever was written, whether the stream was read
                                // to its end or stopped by a cancel.
                                theEnvelopeData = theMemoryStream.ToArray();

                                theMemoryStream.Close();
                            }
                        }
                    }
                    theFileInfo.Dispose();
                }
            }
            catch (System.Exception exc)
            {
                new WarningWindow(theClusterNode.Name, "Exception reading object",  theEnvelopeId.ToString()) { Owner = this }.ShowDialog();
            }
            return theEnvelopeData;
        }

        /// <summary>
        /// Shows whether the typed object exists, its attributes and parent, the entries of an
        /// envelope, and with Resolve path set the path from the outermost envelope. An exception is
        /// traced and shown as the failure.
        /// </summary>
        private void OnInfo(object theSender, RoutedEventArgs theE)
        {
            Guid theObjectId;
            if (!Guid.TryParse(this.myObjectIDTextBox.Text, out theObjectId))
            {
                new WarningWindow(this.myClusterNode.Name, "Object info", "Invalid format") { Owner = this }.ShowDialog();
                return;
            }

            // The flag is cleared so a Cancel from an earlier run does not stop this download. The
            // Info button stays disabled until the finally block re-enables it, which also happens
            // on the early returns below.
            this.myIsCanceling = false;
            this.myFileInfoButton.IsEnabled = false;
            CalbezoStorageCluster theCalbezoStorageCluster = null;
            try
            {
                this.myObjectInfoText.Text = "Connecting...";
                System.Net.IPAddress theLocalAddress;
                if (Calbezo.Tools.BraroTix.Classes.StatusMonitor.BootstrapManagement.GetLocalIPAddress(out theLocalAddress) != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
                {
                    this.myObjectInfoText.Text = "Failed to get local IP-address";
                    return;
                }
                theCalbezoStorageCluster = new CalbezoStorageCluster(theLocalAddress, new System.Net.IPAddress(this.myClusterNode.License.ClusterIP));

                // The object's own FileInfo is disposed before the path walk and the envelope
                // download, which each open their own.
                FileInfo theFileInfo = theCalbezoStorageCluster.GetFileInfo(theObjectId);
                if (!theFileInfo.Exists)
                {
                    theFileInfo.Dispose();
                    this.myObjectInfoText.Text = "Object not found";
                    return;
                }
                // The cluster's attribute value is cast straight to ObjectAttributes, so its bits
                // are named with the meanings declared above.
                ObjectAttributes theAttributes = (ObjectAttributes)(int)theFileInfo.Attributes;
                string theInfo = "Object: " + theObjectId + "\r\nAttributes: " + theAttributes + "\r\nParent: " + theFileInfo.ParentID;
                theFileInfo.Dispose();

                if (this.myResolvePath.IsChecked == true)
                {
                    // Enumerating the stack gives the outermost name first, so c, b, a pushed
                    // give "/a/b/c".
                    Stack<string> theSubPaths = new Stack<string>();
                    // The walk starts at the object itself: GetObjectPath looks up the object's
                    // parent and finds the object's name in that parent's envelope.
                    this.GetObjectPath(this.myClusterNode, theCalbezoStorageCluster, theObjectId, theSubPaths);
                    string thePath = string.Empty;
                    foreach (string theSubPath in theSubPaths)
                    {
                        thePath = thePath + "/" + theSubPath;
                    }
                    theInfo += "\r\nPath: " + thePath;
                }

                if ((theAttributes & ObjectAttributes.Envelope) == ObjectAttributes.Envelope)
                {
                    byte[] theEnvelopeData = this.DownloadEnvelope(this.myClusterNode, theCalbezoStorageCluster, theObjectId);
                    if (theEnvelopeData != null)
                    {
                        // The list holds what was parsed, also from a broken envelope.
                        List<EnvelopeParser.EnvelopeContentSimple> theEnvelopeContent = new List<EnvelopeParser.EnvelopeContentSimple>();
                        EnvelopeParser.EnvelopeParser.GetEnvelopeContent(theEnvelopeData, theEnvelopeContent);
                        theInfo += "\r\nEntries: " + theEnvelopeContent.Count;
                        foreach (EnvelopeParser.EnvelopeContentSimple theEnvelope in theEnvelopeContent)
                        {
                            theInfo += "\r\n  " + theEnvelope.Name + "  " + theEnvelope.Id + "  " + theEnvelope.Size;
                        }
                    }
                }
                this.myObjectInfoText.Text = theInfo;
            }
            catch (System.Exception exc)
            {
                Trace.WriteLine("[ObjectInfoWindow::OnInfo] " + exc);
                this.myObjectInfoText.Text = "Failed: " + exc.Message;
            }
            finally
            {
                // Disposes the connection on every path, including the early return for a missing
                // object; the null check covers a failure before the connection was created.
                if (theCalbezoStorageCluster != null && !theCalbezoStorageCluster.IsDisposed)
                {
                    theCalbezoStorageCluster.Dispose();
                }
                this.myFileInfoButton.IsEnabled = true;
            }
        }

        private void OnClose(object theSender, RoutedEventArgs theE)
        {
            this.Close();
        }

        /// <summary>
        /// Only sets the flag; DownloadEnvelope checks it after each chunk, both for the envelope
        /// listing and during the path walk.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.myIsCanceling = true;
        }

        private void OnWindowClosing(object sender, WindowPreviewClosedEventArgs e)
        {
        }
        #endregion
    }
}
