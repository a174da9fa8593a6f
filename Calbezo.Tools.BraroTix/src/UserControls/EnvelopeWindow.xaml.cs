/*
 * A window that shows one stored envelope object. Once loaded, it downloads the object's bytes
 * from the cluster, parses them, and shows the result as a parse tree, a hex byte view, a
 * validation list and the node's file properties. The single byte buffer myEnvelopeData is handed
 * to the ByteViewer. Delegate callbacks wired in the constructor mirror edits and selections
 * between the tree and the byte view. SetEnvelopeData is the shared step that rebuilds the tree,
 * the byte sections, the validation list and the status text; download, Parse and Load File all
 * end by calling it. Save File writes the current buffer, with any edits, to disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;

using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using Telerik.Windows.Controls;

using TALDERIX.TALDERIXApp;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;

namespace Calbezo.Tools.BraroTix.UserControls
{
  /// <summary>
  /// Interaction logic for EnvelopeWindow.xaml
  /// </summary>
  public partial class EnvelopeWindow : RadWindow
  {
    /// <summary>
    /// FilePermissions
    /// </summary>
    [FlagsAttribute]
    private enum FilePermissions
    {
      /// <summary>
      /// UserExecute        = 0000100
      /// </summary>
      UserExecute = 0x40,
      /// <summary>
      /// UserWrite          = 0000200
      /// </summary>
      UserWrite = 0x80,
      /// <summary>
      /// UserRead           = 0000400
      /// </summary>
      UserRead = 0x100,
      /// <summary>
      /// UserAll            = 0000700
      /// </summary>
      UserAll = (UserRead | UserWrite | UserExecute),
      /// <summary>
      /// GroupAll           = 0000070
      /// </summary>
      GroupAll = (GroupRead | GroupWrite | GroupExecute),
      /// <summary>
      /// GroupRead          = 0000040
      /// </summary>
      GroupRead = 0x20,
      /// <summary>
      /// GroupWrite         = 0000020
      /// </summary>
      GroupWrite = 0x10,
      /// <summary>
      /// GroupExecute       = 0000010
      /// </summary>
      GroupExecute = 0x08,
      /// <summary>
      /// OtherAll           = 0000007
      /// </summary>
      OtherAll = (OtherRead | OtherWrite | OtherExecute),
      /// <summary>
      /// OtherRead          = 0000004
      /// </summary>
      OtherRead = 0x04,
      /// <summary>
      /// OtherWrite         = 0000002
      /// </summary>
      OtherWrite = 0x02,
      /// <summary>
      /// OtherExecute       = 0000001
      /// </summary>
      OtherExecute = 0x01
    }

    /// <summary>
    /// Cluster used by DownloadEnvelope, whose License.ClusterIP is the connect target; its IsMetro
    /// flag also decides whether the servers grid keeps its Metro column.
    /// </summary>
    private ClusterNode myClusterNode;
    /// <summary>
    /// Node being inspected: Id is the object downloaded, Name labels the tree root, and its
    /// properties fill the details panels.
    /// </summary>
    private GatewayFilesystemNodeDetailed myGatewayFilesystemNodeDetailed;
    /// <summary>
    /// Set once closing starts and polled by the download loop after each chunk; because the loop
    /// pumps messages with DoEvents, the closing handler can run mid-download and stop it.
    /// </summary>
    private bool myIsCanceling;
    /// <summary>
    /// Working copy of the envelope bytes; the load paths clear and refill this same list rather
    /// than assigning a new one, so the list object given to the ByteViewer constructor stays the
    /// one holding the data.
    /// </summary>
    private List<Byte> myEnvelopeData;
    private ByteViewer myByteViewer = null;
    private EnvelopeTreeViewer myTreeViewer = null;

    /// <summary>
    /// Envelope produced by the last parse, passed on to the validator.
    /// </summary>
    private Envelope myEnvelope = null;
    /// <summary>
    /// Parser index after the last parse; the Parse button passes it as the upper bound to
    /// RemoveOrphanedBytes before reparsing.
    /// </summary>
    private uint myParseCursor;

    /// <summary>
    /// Row type for the validation list; the DisplayName attributes label its columns, and it keeps
    /// the validator entry so a selected row can navigate the tree.
    /// </summary>
    internal class ValidationEntry
    {
      [DisplayName("Message")]
      public string Message { get; set; }
      [DisplayName("Member")]
      public string Member { get; set; }

      public EnvelopeValidator.Entry Entry = null;

      public ValidationEntry(EnvelopeValidator.Entry theEntry)
      {
        Message = theEntry.Message;
        Member = theEntry.MemberName;
        Entry = theEntry;
      }

      public override string ToString()
      {
        return Message;
      }

      /// <summary>
      /// Hash depends on Message only, so two entries with the same text hash alike; Equals is not
      /// overridden and stays reference-based.
      /// </summary>
      public override int GetHashCode()
      {
        return Message.GetHashCode();
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    internal EnvelopeWindow(ClusterNode theClusterNode, GatewayFilesystemNodeDetailed theGatewayFilesystemNodeDetailed)
    {
      // Any exception is only traced, so the window can still open with later steps, such as the
      // viewer callbacks, not wired.
      try
      {
        // Save the arguments
        myClusterNode = theClusterNode;
        myGatewayFilesystemNodeDetailed = theGatewayFilesystemNodeDetailed;

        // Must run before the named XAML elements below are touched, since they are assigned by
        // it.
        InitializeComponent();

        // Validation row starts at zero height; Validate opens it only when it finds entries.
        myValidationRowHeight.Height = new GridLength(0, GridUnitType.Star);
        myEnvelopeObjectId.Text = theGatewayFilesystemNodeDetailed.Id.ToString();
        PopulateFileProperties(theGatewayFilesystemNodeDetailed);

        // The buffer must exist before the ByteViewer, which receives it in its constructor.
        myEnvelopeData = new List<byte>();
        myTreeViewer = new EnvelopeTreeViewer(myTreeView);
        myByteViewer = new ByteViewer(myEnvelopeData, RowNumberSection, ByteSection, CharacterSection, Root, myHexFrameScroller);
        // Tree edits and selections flow to the byte view, and byte edits and selections flow back
        // to the tree, through these five callbacks.
        myTreeViewer.ValueChanged = new EnvelopeTreeViewer.ValueChangedEventHandler(OnTreeValueChanged);
        myTreeViewer.SelectionChanged = new EnvelopeTreeViewer.SelectionChangedEventHandler(OnTreeSelectionChanged);
        myTreeViewer.NodeRemoved = new EnvelopeTreeViewer.NodeRemovedEventHandler(OnTreeNodeRemoved);
        myByteViewer.SelectionChanged = new ByteViewer.SelectionChangedEventHandler(OnByteSelectionChanged);
        myByteViewer.ValueChanged = new ByteViewer.ValueChangedEventHandler(OnByteValueChanged);

      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::EnvelopeWindow] " + e);
      }
    }

    /// <summary>
    /// If DownloadEnvelope returns null, AddRange throws and the error is traced, leaving the
    /// buffer empty and SetEnvelopeData not called.
    /// </summary>
    private void OnWindowLoaded(Object theSender, RoutedEventArgs theE)
    {
      try
      {
        myEnvelopeData.Clear();
        myEnvelopeData.AddRange(DownloadEnvelope(myClusterNode, myGatewayFilesystemNodeDetailed.Id));
        SetEnvelopeData(myEnvelopeData.ToArray());
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnWindowLoaded] " + e);
      }
    }

    /// <summary>
    /// Parses a fresh copy of the bytes with a new parser, then refreshes the tree, the byte
    /// sections, validation and status, in that order.
    /// </summary>
    private void SetEnvelopeData(byte[] theData)
    {
      Classes.EnvelopeParser.EnvelopeParser myParser = new Classes.EnvelopeParser.EnvelopeParser();
      {
        myParser.Parse(theData);

        myTreeViewer.SetContent(myGatewayFilesystemNodeDetailed.Name, myParser.GetParseTree(), myParser.GetStackTrace(), myParser.IsSuccessful());
        myEnvelope = myParser.GetEnvelope();
        myParseCursor = myParser.GetIndex();

        // Each tree leaf becomes one byte-view section; GetEnd is treated as one past the last
        // byte, so a leaf from 4 to 8 becomes section 4..7.
        List<ParseNode> myLeaves = myParser.GetParseTree().GetTreeLeaves();
        List<Section> mySections = new List<Section>();
        foreach (ParseNode node in myLeaves)
        {
          Section section = new Section();
          section.start = (int)node.GetStart();
          section.end = (int)node.GetEnd() - 1;
          mySections.Add(section);
        }
        myByteViewer.SetSections(mySections);

        // Runs even when the parse failed, using whatever tree and envelope the parser returned.
        Validate(myParser.GetParseTree(), myEnvelope);

        if (myParser.IsSuccessful())
          myStatusText.Text = "Parse successful.";
        else
          myStatusText.Text = "Parse failed. " + myParser.GetErrorMessage();
      }
    }

    /// <summary>
    /// Rebuilds the validation list from scratch on every call and sizes its row to 1* when it has
    /// entries and 0* when it is empty.
    /// </summary>
    private void Validate(ParseNode theParseTree, Envelope theEnvelope)
    {
      EnvelopeValidator myValidator = new EnvelopeValidator(theParseTree, theEnvelope);
      {
        myValidator.Validate();
        myValidationList.Items.Clear();
        foreach (EnvelopeValidator.Entry myEntry in myValidator.GetEntries())
        {
          ValidationEntry myValidationEntry = new ValidationEntry(myEntry);
          myValidationList.Items.Add(myValidationEntry);
        }

        if (myValidationList.Items.Count > 0)
          myValidationRowHeight.Height = new GridLength(1, GridUnitType.Star);
        else
          myValidationRowHeight.Height = new GridLength(0, GridUnitType.Star);
      }
    }

    /// <summary>
    /// Fills the details panels. Dates equal to DateTime.MinValue read "Never", and counts use
    /// group separators; the explicit "0" branch is needed because the "#" format renders zero as
    /// an empty string.
    /// </summary>
    private void PopulateFileProperties(GatewayFilesystemNodeDetailed theGatewayFilesystemNodeDetails)
    {
      myFilePropertiesGroupBox.Visibility = Visibility.Visible;
      myObjectDetailsGroupBox.Visibility = Visibility.Visible;

      myPropertiesCreationDate.Text = theGatewayFilesystemNodeDetails.CreateDate.ToLocalTime().ToString();
      myPropertiesID.Text = theGatewayFilesystemNodeDetails.Id.ToString();
      myPropertiesLastSnapshot.Text = !theGatewayFilesystemNodeDetails.Object_LastSnapshotDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.Object_LastSnapshotDate.ToLocalTime().ToString() : "Never";
      // Shows the description attached to the tier enum member named by the value, looked up
      // through Common.
      myPropertiesTier.Text = Common.GetDescriptionFromEnumName(typeof(ObjectTier), theGatewayFilesystemNodeDetails.Object_Tier.ToString());
      myPropertiesModifyDate.Text = !theGatewayFilesystemNodeDetails.ModifyDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.ModifyDate.ToLocalTime().ToString() : "Never";
      myPropertiesAccessDate.Text = !theGatewayFilesystemNodeDetails.AccessDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.AccessDate.ToLocalTime().ToString() : "Never";
      myPropertiesMetadataDate.Text = !theGatewayFilesystemNodeDetails.MetadataDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.MetadataDate.ToLocalTime().ToString() : "Never";
      myPropertiesScanDate.Text = !theGatewayFilesystemNodeDetails.ScanDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.ScanDate.ToLocalTime().ToString() : "Never";
      myPropertiesBackupDate.Text = !theGatewayFilesystemNodeDetails.BackupDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.BackupDate.ToLocalTime().ToString() : "Never";
      myPropertiesSnapshotDate.Text = !theGatewayFilesystemNodeDetails.SnapshotDate.Equals(DateTime.MinValue) ?
          theGatewayFilesystemNodeDetails.SnapshotDate.ToLocalTime().ToString() : "Never";
      myPropertiesDirectoryCount.Text = theGatewayFilesystemNodeDetails.DirCount > 0 ?
          String.Format("{0:#,###,###.##}", theGatewayFilesystemNodeDetails.DirCount) : "0";
      myPropertiesFileCount.Text = theGatewayFilesystemNodeDetails.FileCount > 0 ?
          String.Format("{0:#,###,###.##}", theGatewayFilesystemNodeDetails.FileCount) : "0";
      myPropertiesReadBytes.Text = Common.GetCapacityFromPropertyBytes((long)theGatewayFilesystemNodeDetails.ReadBytes);
      myPropertiesWriteBytes.Text = Common.GetCapacityFromPropertyBytes((long)theGatewayFilesystemNodeDetails.WriteBytes);
      myPropertiesReadOperations.Text = theGatewayFilesystemNodeDetails.ReadOperations > 0 ?
          String.Format("{0:#,###,###.##}", theGatewayFilesystemNodeDetails.ReadOperations) : "0";
      myPropertiesWriteOperations.Text = theGatewayFilesystemNodeDetails.WriteOperations > 0 ?
          String.Format("{0:#,###,###.##}", theGatewayFilesystemNodeDetails.WriteOperations) : "0";
      myPropertiesName.Text = theGatewayFilesystemNodeDetails.Name;
      myPropertiesParentID.Text = theGatewayFilesystemNodeDetails.ParentId.ToString();
      myPropertiesObjectParentID.Text = theGatewayFilesystemNodeDetails.Object_ParentID.ToString();
      myPropertiesCoding.Text = Common.GetDescriptionFromEnumName(typeof(ObjectEncoding), theGatewayFilesystemNodeDetails.Object_FileCoding.ToString());
      myPropertiesSize.Text = Common.GetCapacityFromPropertyBytes((long)theGatewayFilesystemNodeDetails.Size);
      myPropertiesUsedSize.Text = Common.GetCapacityFromPropertyBytes((long)theGatewayFilesystemNodeDetails.UsedSize);
      myPropertiesDiskSize.Text = Common.GetCapacityFromPropertyBytes((long)theGatewayFilesystemNodeDetails.DiskSize);
      myPropertiesEncrypted.IsChecked = theGatewayFilesystemNodeDetails.IsEncrypted;
      // The WORM and infected checkboxes and their labels appear only for nodes of type File.
      myPropertiesWormLabel.Visibility = theGatewayFilesystemNodeDetails.Type == GatewayFilesystemNodeType.File ? Visibility.Visible : Visibility.Collapsed;
      myPropertiesWorm.Visibility = theGatewayFilesystemNodeDetails.Type == GatewayFilesystemNodeType.File ? Visibility.Visible : Visibility.Collapsed;
      myPropertiesWorm.IsChecked = theGatewayFilesystemNodeDetails.IsProtected;
      myPropertiesInfectedLabel.Visibility = theGatewayFilesystemNodeDetails.Type == GatewayFilesystemNodeType.File ? Visibility.Visible : Visibility.Collapsed;
      myPropertiesInfected.Visibility = theGatewayFilesystemNodeDetails.Type == GatewayFilesystemNodeType.File ? Visibility.Visible : Visibility.Collapsed;
      myPropertiesInfected.IsChecked = theGatewayFilesystemNodeDetails.IsVirusInfected;
      // The low nine bits of Mode in octal, a tab, then the rwx string; for example, Mode 0x1ED
      // gives "755\trwxr-xr-x".
      myPropertiesMode.Text = Convert.ToString((int)(theGatewayFilesystemNodeDetails.Mode) & 0x1FF, 8) + "\t" +
          GetFilePermissionString(theGatewayFilesystemNodeDetails.Mode);
      myPropertiesNumLink.Text = Convert.ToString((int)(theGatewayFilesystemNodeDetails.NumLink) & 0x1FF, 8);

      // Each server name is cast to UInt32, turned into an IP address and looked up across all
      // clusters; names with no matching server are skipped.
      myPropertiesServersGridView.Items.Clear();
      foreach (UInt64 myServerName in theGatewayFilesystemNodeDetails.Object_ServerNames)
      {
        ServerNode myServer = StatusMonitor.FindPrivateServerNodeInAllClusters(Common.GetLongIPAddressFromServerName((UInt32)myServerName));
        if (myServer != null)
          myPropertiesServersGridView.Items.Add(myServer);
      }
    }

    /// <summary>
    /// Builds a fixed nine-character string in user, group and other order, one r/w/x or '-' per
    /// bit; bits above 0x1FF are ignored, so 0x1A4 gives "rw-r--r--".
    /// </summary>
    private string GetFilePermissionString(ushort thePermission)
    {
      string myReturn = string.Empty;

      if ((thePermission & (ushort)FilePermissions.UserAll) == (ushort)FilePermissions.UserAll)
        myReturn += "rwx";
      else
      {
        myReturn += ((thePermission & (ushort)FilePermissions.UserRead) == (ushort)FilePermissions.UserRead) ? "r" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.UserWrite) == (ushort)FilePermissions.UserWrite) ? "w" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.UserExecute) == (ushort)FilePermissions.UserExecute) ? "x" : "-";
      }
      if ((thePermission & (ushort)FilePermissions.GroupAll) == (ushort)FilePermissions.GroupAll)
        myReturn += "rwx";
      else
      {
        myReturn += ((thePermission & (ushort)FilePermissions.GroupRead) == (ushort)FilePermissions.GroupRead) ? "r" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.GroupWrite) == (ushort)FilePermissions.GroupWrite) ? "w" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.GroupExecute) == (ushort)FilePermissions.GroupExecute) ? "x" : "-";
      }
      if ((thePermission & (ushort)FilePermissions.OtherAll) == (ushort)FilePermissions.OtherAll)
        myReturn += "rwx";
      else
      {
        myReturn += ((thePermission & (ushort)FilePermissions.OtherRead) == (ushort)FilePermissions.OtherRead) ? "r" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.OtherWrite) == (ushort)FilePermissions.OtherWrite) ? "w" : "-";
        myReturn += ((thePermission & (ushort)FilePermissions.OtherExecute) == (ushort)FilePermissions.OtherExecute) ? "x" : "-";
      }

      return myReturn;
    }

    private void OnPropertiesServersAutoGeneratingColumn(object theSender, GridViewAutoGeneratingColumnEventArgs theE)
    {
      if (((string)theE.Column.Header == "UpTime") ||
          ((string)theE.Column.Header == "Storage") ||
          ((string)theE.Column.Header == "Gateway") ||
          ((string)theE.Column.Header == "Cluster") ||
          ((string)theE.Column.Header == "Storage ver") ||
          ((string)theE.Column.Header == "Gateway ver") ||
          ((string)theE.Column.Header == "Bootstrap ver") ||
          ((string)theE.Column.Header == "ISO ver"))
        theE.Column.IsVisible = false;

      // The Metro column is kept only when the cluster is a metro cluster.
      if (((string)theE.Column.Header == "Metro") && (myClusterNode.IsMetro == false))
        theE.Column.IsVisible = false;
    }

    /// <summary>
    /// Returns the object's bytes, or null after showing a dialog if the local IP, the open or any
    /// call fails. An empty array can come back when the stream has no data.
    /// </summary>
    private Byte[] DownloadEnvelope(ClusterNode theClusterNode, Guid theEnvelopeId)
    {
      Byte[] myReturn = null;
      TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster myCluster = null;

      try
      {
        // Status text plus DoEvents lets the UI repaint before the blocking cluster calls that
        // follow.
        myStatusText.Text = "Connecting...";
        Common.DoEvents(0);
        IPAddress myIPAddress;
        // The local address is the first argument of the cluster connection below.
        if (StatusMonitor.BootstrapManagement.GetLocalIPAddress(out myIPAddress) != TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode.None)
        {
          WarningWindow myWindow = new WarningWindow(theClusterNode.Name, "Failed to get local IP-address", theEnvelopeId.ToString());
          {
            myWindow.Owner = this;
            myWindow.ShowDialog();
            // Returns null; myCluster is still null here, so the finally block has nothing to
            // dispose.
            return myReturn;
          }
        }

        myCluster = new TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoStorageCluster(myIPAddress, new IPAddress(theClusterNode.License.ClusterIP));
        Common.DoEvents(0);

        TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileInfo myFileInfo = myCluster.GetFileInfo(theEnvelopeId);
        Common.DoEvents(0);

        if (myFileInfo.Exists)
        {
          Common.DoEvents(0);
          using (MemoryStream myMemoryStream = new MemoryStream())
          {
            TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileStream myFileStream;
            // An open failure returns null through the finally block, which disposes the cluster.
            if (myFileInfo.OpenRead(out myFileStream) != TALDERIX.TALDERIXApp.TALDERIXAppAPI.CalbezoError.None)
            {
              WarningWindow myWindow = new WarningWindow(theClusterNode.Name, "Failed to open object", theEnvelopeId.ToString());
              {
                myWindow.Owner = this;
                myWindow.ShowDialog();
                return myReturn;
              }
            }
            using (myFileStream)
            {
              myStatusText.Text = "Downloading...";
              Common.DoEvents();
              // Data is copied in 128 KiB chunks into the memory stream.
              Byte[] myBuffer = new Byte[128 * 1024]; // 128 kbyte
              int myBytesRead = 0;

              Int64 myTotalBytesToRead = myFileStream.Length;
              Int64 myTotalBytesRead = 0;
              Stopwatch myStopwatch = new Stopwatch();
              myStopwatch.Start();
              // Reads at least once, and stops when a Read returns 0 or a close request sets
              // myIsCanceling; DoEvents after each chunk is what lets that request arrive.
              do
              {
                myBytesRead = myFileStream.Read(myBuffer, 0, myBuffer.Length);
                myMemoryStream.Write(myBuffer, 0, myBytesRead);
                myTotalBytesRead += myBytesRead;

                Common.DoEvents();
              } while (myIsCanceling == false && myBytesRead > 0);
              myStatusText.Text = "Closing...";
              Common.DoEvents(0);
              myFileStream.Close();
            }
            // Copies whatever was read, so a canceled download yields the bytes received so far.
            myReturn = myMemoryStream.ToArray();
            myMemoryStream.Close();
          }
        }
        else
        {
          InfoWindow myWindow = new InfoWindow(theClusterNode.Name, "Object not found", theEnvelopeId.ToString());
          {
            myWindow.Owner = this;
            myWindow.ShowDialog();
          }
        }

        myFileInfo.Dispose();
        // The finally block checks IsDisposed, so this explicit dispose does not lead to a second
        // one.
        myCluster.Dispose();
        myStatusText.Text = "Envelope read";
      }
      catch (Exception)
      {
        // Returns myReturn as it stands, which is null unless the exception came after the bytes
        // were copied.
        WarningWindow myWindow = new WarningWindow(theClusterNode.Name, "Exception reading object", theEnvelopeId.ToString());
        {
          myWindow.Owner = this;
          myWindow.ShowDialog();
        }
      }
      finally
      {
        if ((myCluster != null) && (myCluster.IsDisposed == false))
          myCluster.Dispose();
      }

      return myReturn;
    }

    /// <summary>
    /// Only raises the flag; the download loop notices it on its next pass.
    /// </summary>
    private void OnWindowClosing(object theSender, WindowPreviewClosedEventArgs theE)
    {
      myIsCanceling = true;
    }

    /// <summary>
    /// Reparses the whole buffer, edits included, unless the tree reports invalid input.
    /// </summary>
    private void OnParseClick(object theSender, RoutedEventArgs theE)
    {
      try
      {
        if (myTreeViewer.HasInvalidInput())
        {
          // No valid data to parse
          myStatusText.Text = "Cannot parse invalid input.";
        }
        else
        {
          // Passes the range from 0 to the index reached by the previous parse.
          myByteViewer.RemoveOrphanedBytes(0, myParseCursor);
          SetEnvelopeData(myEnvelopeData.ToArray());
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnParseClick] " + e);
      }
    }

    /// <summary>
    /// Replaces the buffer in place with a local file's bytes, clears the tree and parses it.
    /// </summary>
    private void OnLoadFileClick(object theSender, RoutedEventArgs theE)
    {
      try
      {
        OpenFileDialog myOpenFileDialog = new OpenFileDialog();
        if (myOpenFileDialog.ShowDialog() == true)
        {
          myEnvelopeData.Clear();
          myEnvelopeData.AddRange(File.ReadAllBytes(myOpenFileDialog.FileName));
          myTreeViewer.Clear();
          SetEnvelopeData(myEnvelopeData.ToArray());

          // The panels were filled from the cluster node and are hidden because they do not
          // describe the loaded file.
          myFilePropertiesGroupBox.Visibility = Visibility.Hidden;
          myObjectDetailsGroupBox.Visibility = Visibility.Hidden;
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnLoadFileClick] " + e);
      }
    }

    /// <summary>
    /// Writes the current buffer, edits included, to the chosen path.
    /// </summary>
    private void OnSaveFileClick(object theSender, RoutedEventArgs theE)
    {
      try
      {
        SaveFileDialog myOpenFileDialog = new SaveFileDialog();
        if (myOpenFileDialog.ShowDialog() == true)
        {
          File.WriteAllBytes(myOpenFileDialog.FileName, myEnvelopeData.ToArray());
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnSaveFileClick] " + e);
      }
    }

    private void OnTreeSelectionChanged(UInt32 theBinStart, UInt32 theBinEnd)
    {
      try
      {
        // Converts the tree's exclusive end to the viewer's inclusive end; an end of 0 wraps to
        // UInt32.MaxValue.
        myByteViewer.SetHighlightedSection(theBinStart, theBinEnd - 1, true);
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnTreeSelectionChanged] " + e);
      }
    }

    private void OnByteSelectionChanged(UInt32 theBinStart, UInt32 theBinEnd)
    {
      try
      {
        // Only the start byte is used to find the leaf; the end is ignored.
        myTreeViewer.SelectLeafNode(theBinStart);
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnByteSelectionChanged] " + e);
      }
    }

    private void OnTreeValueChanged(Byte[] theBin, UInt32 theBinIndex)
    {
      try
      {
        // Writes the edited bytes into the byte view starting at theBinIndex.
        myByteViewer.SetBytes(theBin, theBinIndex);
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnTreeValueChanged] " + e);
      }
    }

    private void OnByteValueChanged(UInt32 theByteIndex, Byte theValue)
    {
      try
      {
        // Mirrors a single byte edit from the hex view into the tree.
        myTreeViewer.SetByte(theByteIndex, theValue);
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnByteValueChanged] " + e);
      }
    }

    private void OnTreeNodeRemoved(UInt32 theBinStart, UInt32 theBinEnd)
    {
      try
      {
        // Drops the removed node's bytes from the byte view, with the end again made inclusive.
        myByteViewer.RemoveSection(theBinStart, theBinEnd - 1);
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnTreeValueChanged] " + e);
      }
    }

    private void OnValidationListSelect(object theSender, SelectionChangeEventArgs theE)
    {
      try
      {
        if (myValidationList.SelectedItems.Count > 0)
        {
          // Uses the first selected row; an item that is not a ValidationEntry makes the as-cast
          // yield null, and reading Entry then throws, which is traced below.
          EnvelopeValidator.Entry myEntry = (myValidationList.SelectedItems[0] as ValidationEntry).Entry;
          if (myEntry == null)
            return;

          // Selects the tree node for the entry's object and member.
          myTreeViewer.SelectNode(myEntry.Object, myEntry.MemberName, true);
        }

        // Reached only when no selection exists or navigation ran; the null-entry return leaves
        // the event unhandled.
        theE.Handled = true;
      }
      catch (Exception e)
      {
        Trace.WriteLine("[EnvelopeWindow::OnValidationListSelect] " + e);
      }
    }

  }
}
