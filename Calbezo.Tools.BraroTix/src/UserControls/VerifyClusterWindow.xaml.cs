/*
 * Checks the consistency of objects stored across a cluster's nodes, in three modes. A cluster
 * scan walks the folder indices 0 to 65535 in batches whose width adapts to the response time. For
 * each batch it asks every online node for its object list, groups the replies by object id and
 * validates each group against its coding rules and server-group topology; failures go to a log
 * grid that also supports synchronization and path resolution. A log re-check validates the logged
 * ids again on a worker thread. A file-system pass collects every object's parent, removes all
 * objects reachable from a fixed root and lists the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.Classes;
using System.Linq;
using Calbezo.Tools.BraroTix.Classes.EnvelopeParser;
using TALDERIX.TALDERIXApp.TALDERIXAppAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Debug;
using System.Threading.Tasks;
using System.Net;
using System.Collections.ObjectModel;
using Microsoft.Collections.Extensions;
using FileInfo = TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileInfo;
using FileCoding = TALDERIX.TALDERIXApp.ManagementAPI.FileCoding;
using FileState = TALDERIX.TALDERIXApp.ManagementAPI.FileState;

namespace Calbezo.Tools.BraroTix.UserControls
{
  /// <summary>
  /// Interaction logic for VerifyClusterWindow.xaml
  /// </summary>
  public partial class VerifyClusterWindow : RadWindow
  {
    /// <summary>
    /// Cancel flag shared by the cluster scan, the log re-check, the file-system pass, envelope
    /// downloads and the object loop in OnDeleteSelected. OnVerifyStorageCancel,
    /// OnVerifyFileSystemCancel and OnWindowClosed set it, and the loops see it because they pump
    /// Common.DoEvents between steps. It is volatile because OnVerifyLog reads it on a worker
    /// thread, and OnVerify clears it after every run.
    /// </summary>
    private volatile bool myIsCanceling = false;
    /// <summary>
    /// Width in folder indices of one range request. OnVerifyCluster starts it at 1 and
    /// LoadAllObjects at 50. Both halve it after a failed batch and nudge it by the measured time,
    /// and it never drops below 1.
    /// </summary>
    private volatile int myNumFolders = 50;
    /// <summary>
    /// Cancel flag for the path-resolution loop only, set by OnLogCancel and cleared at the start
    /// of OnResolvePathSelected.
    /// </summary>
    private volatile bool myLogIsCanceling = false;

    /// <summary>
    /// Number of batches in the current run where some node returned an error or an incomplete
    /// range. GetFiles increments it, the scans reset it to zero and copy it into the status row.
    /// </summary>
    private int myNumFailedRequests;

    // The selected cluster
    private ClusterNode myClusterNode;

    // Filesystem stuff
    private Dictionary<Guid, Guid> myGlobalObjects = new Dictionary<Guid, Guid>();
    /// <summary>
    /// Inverse of myGlobalObjects, built by BuildObjectTree: each parent id maps to all its child
    /// ids. myGlobalObjects maps object id to parent id, is filled by pass 1, and after the tree
    /// walk holds only objects not reachable from the root.
    /// </summary>
    private MultiValueDictionary<Guid, Guid> myTreeObjects = new MultiValueDictionary<Guid, Guid>();

    // Log stuff
    private volatile ObservableCollection<FailedLogItem> myFailedFilesList;

    // List of scan results
    private List<Results> myResults;

    /// <summary>
    /// Debug management session for the whole window. The constructor starts it against the cluster
    /// address and the finalizer stops it. It serves range listings, per-object lookups,
    /// synchronization and server grouping, and is also passed to VerifyClusterInfoWindow.
    /// </summary>
    private DebugManagement myDebugManagement;

    /// <summary>
    /// Sets up the window for one cluster. The debug session is started before InitializeComponent.
    /// The grids, tabs and buttons are only touched after that call, because the named controls
    /// exist only once it has run. myResults always holds exactly one row, at index 0, which every
    /// scan overwrites.
    /// </summary>
    internal VerifyClusterWindow(ClusterNode theClusterNode)
    {
      myClusterNode = theClusterNode;
      myFailedFilesList = new ObservableCollection<FailedLogItem>();

      myResults = new List<Results>();
      myResults.Add(new Results());

      myDebugManagement = new DebugManagement();
      myDebugManagement.Start(theClusterNode.ObjectStoreClusterNode.Cluster.ClusterAddress);

      InitializeComponent();

      this.Header = theClusterNode.Name;

      // Both grids are bound here to the window's own collections. The status row is refreshed by
      // explicit Rebind calls, while the log relies on the observable collection's change
      // notifications.
      myStatusGridView.ItemsSource = myResults;
      myLogGridView.ItemsSource = myFailedFilesList;

      myFSProgressBar.Visibility = Visibility.Hidden;
      // With a debug license the file-system tab is visible. Otherwise it is collapsed and the
      // status tab below is selected instead.
      myFileSystemTab.Visibility = theClusterNode.License.IsDebug ? Visibility.Visible : Visibility.Collapsed;

      myLogProgress.Visibility = Visibility.Hidden;
      myLogCancelButton.Visibility = Visibility.Hidden;

      myStatusTab.IsSelected = theClusterNode.License.IsDebug ? false : true;

      //
      // Fill domainlist
      //

      foreach (var aGatewayDomain in GetGatewayDomains() ?? new List<GatewayDomain>())
      {
        RadComboBoxItem aDomainItem = new RadComboBoxItem();

        aDomainItem.Tag = aGatewayDomain;
        aDomainItem.Content = aGatewayDomain.Name;
        // Only the first domain added is selected, since the combo box is still empty at that
        // moment. GetGatewayDomains returns null when no gateway responds, and the loop treats
        // that as an empty list.
        aDomainItem.IsSelected = myDomains.Items.Count == 0;

        myDomains.Items.Add(aDomainItem);
      }
    }

    /// <summary>
    /// Ends the debug session. As a finalizer it runs only when the garbage collector finalizes the
    /// window, on the finalizer thread, not when the window closes.
    /// </summary>
    ~VerifyClusterWindow()
    {
      myDebugManagement.Stop();
    }

    /// <summary>
    /// Asks the cluster to synchronize every logged object, one at a time, on the UI thread. The
    /// buttons are disabled and a progress bar advances per item. Errors for single objects are
    /// only traced by Synchronize, so the loop continues past them. An exception stops the
    /// remaining items and is shown by Common.Alert.
    /// </summary>
    private void OnSynchronizeAll(object theSender, RoutedEventArgs theE)
    {
      if (myClusterNode == null)
      {
        return;
      }

      try
      {
        Mouse.OverrideCursor = Cursors.Wait;

        List<FailedLogItem> aList;
        // A snapshot is taken under the lock because OnVerifyLog adds to and clears this
        // collection through the dispatcher while it runs.
        lock (myFailedFilesList)
        {
          aList = new List<FailedLogItem>(myFailedFilesList);
        }

        myLogSyncAllButton.IsEnabled = false;
        myLogDeleteButton.IsEnabled = false;
        myLogResolvePathButton.IsEnabled = false;
        myLogProgress.Visibility = Visibility.Visible;
        myLogProgress.Value = 0;
        myLogProgress.Maximum = aList.Count;

        foreach (FailedLogItem aFailedLogItem in aList)
        {
          int[] theServerNames = aFailedLogItem.GetMentionedServerNames();
          int[] aFoundServerNames = new int[theServerNames.Length];
          // Each mentioned server name is turned into an address with
          // Common.GetLongIPAddressFromServerName and looked up as a private server node. When a
          // node is found, its ServerName replaces the value; otherwise the original value is
          // passed on unchanged. The output keeps the input order and length.
          for (int i = 0; i < theServerNames.Length; i++)
          {
            int aServerName = theServerNames[i];
            ServerNode aServerNode = myClusterNode.FindPrivateServerNode(Common.GetLongIPAddressFromServerName((uint)theServerNames[i]));
            if (aServerNode != null)
            {
              aServerName = (int)aServerNode.ServerName;
            }
            aFoundServerNames[i] = aServerName;
          }

          Synchronize(aFailedLogItem.FileID, aFoundServerNames);

          myLogProgress.Value += 1.0;

          // Pumps pending UI messages so the progress bar repaints between objects.
          Common.DoEvents();
        }


      }
      catch (Exception aException)
      {
        Common.Alert(aException);
      }
      finally
      {
        Mouse.OverrideCursor = null;
        myLogProgress.Visibility = Visibility.Hidden;
        myLogSyncAllButton.IsEnabled = true;
        myLogDeleteButton.IsEnabled = false;
        myLogResolvePathButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Requests synchronization of one object over the given servers. A non-None result is only
    /// written to the trace output; nothing is thrown and the caller is not told.
    /// </summary>
    private void Synchronize(Guid theFileId, int[] theServerNames)
    {
      ManagementErrorCode aError = myDebugManagement.Synchronize(theFileId, theServerNames);
      if (aError != ManagementErrorCode.None)
      {
        System.Diagnostics.Trace.WriteLine("VerifyStorageClusterWindow::Synchronize() " + theFileId + " failed with " + aError);
      }
    }

    /// <summary>
    /// Works on the grid selection after a confirmation dialog; with nothing selected it only shows
    /// an information window. A storage-cluster client is opened from the local address and the
    /// licensed cluster address. The finally block disposes it even when an exception was alerted.
    /// </summary>
    private void OnDeleteSelected(object theSender, RoutedEventArgs theE)
    {
      if (myClusterNode == null)
      {
        return;
      }

      if (myLogGridView.SelectedItems.Count > 0)
      {
        ConfirmWindow aConfirmWindow = new ConfirmWindow(myClusterNode.Name,
                                                         "Delete objects",
                                                         "This operation will permanently delete the " + myLogGridView.SelectedItems.Count + " selected objects. This operation may cause irreversible damage to your cluster.\r\n\r\nAre you sure you want to continue?")
        {
          Owner = this
        };

        // ShowDialog blocks until the dialog closes, and only a confirmed dialog lets the method
        // continue.
        aConfirmWindow.ShowDialog();
        if (!aConfirmWindow.IsConfirm)
        {
          return;
        }

        CalbezoStorageCluster aCalbezoStorageCluster = null;
        try
        {
          Mouse.OverrideCursor = Cursors.Wait;

          //
          // Delete loop
          //
          IPAddress anIPAddress;
          // The local address is needed to open the client. If it can't be obtained, the error
          // name becomes an exception, which the catch below alerts.
          ManagementErrorCode aError = StatusMonitor.BootstrapManagement.GetLocalIPAddress(out anIPAddress);
          if (aError != ManagementErrorCode.None)
          {
            throw new Exception(aError.ToString());
          }

          aCalbezoStorageCluster = new CalbezoStorageCluster(anIPAddress, new IPAddress(myClusterNode.License.ClusterIP));

          List<FailedLogItem> aList = new List<FailedLogItem>();
          // The selection is copied first, so clicks handled during DoEvents can't change what the
          // loop walks.
          foreach (FailedLogItem anItem in myLogGridView.SelectedItems)
          {
            aList.Add(anItem);
          }

          myLogProgress.Visibility = Visibility.Visible;
          myLogProgress.Value = 0;
          myLogProgress.Maximum = aList.Count;

          foreach (FailedLogItem aFailedLogItem in aList)
          {
            // For each item the object's file info is fetched, its Exists value is read into a
            // local, and the info is disposed before the progress bar advances.
            FileInfo aFileInfo = aCalbezoStorageCluster.GetFileInfo(aFailedLogItem.FileID);
            bool anExists = aFileInfo.Exists;
            aFileInfo.Dispose();

            myLogProgress.Value += 1.0;

            // DoEvents lets a cancel click set myIsCanceling, and the check after it ends the loop
            // at the current item.
            Common.DoEvents();

            //
            // Cancel button
            //
            if (myIsCanceling)
            {
              break;
            }
          }
        }
        catch (Exception aException)
        {
          Common.Alert(aException);
        }
        finally
        {
          // Disposal is skipped when the client was never created or already reports IsDisposed.
          if ((aCalbezoStorageCluster != null) && (!aCalbezoStorageCluster.IsDisposed))
          {
            aCalbezoStorageCluster.Dispose();
          }

          Mouse.OverrideCursor = null;
          myLogProgress.Visibility = Visibility.Hidden;
        }
      }
      else
      {
        InfoWindow anInfoWindow = new InfoWindow(myClusterNode.Name,
                                                 "Delete objects",
                                                 "No objects selected!")
        {
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
          Owner = this
        };

        anInfoWindow.ShowDialog();
      }
    }

    /// <summary>
    /// Fills the Path of each selected log item by walking up from the object through its
    /// envelopes. Items whose parent is not known to exist get an empty path without any lookup. In
    /// the finally block the grid is rebound so the new paths show, and the cancel button and other
    /// buttons are restored.
    /// </summary>
    private void OnResolvePathSelected(object theSender, RoutedEventArgs theE)
    {
      if (myClusterNode == null)
      {
        return;
      }

      if (myLogGridView.SelectedItems.Count > 0)
      {
        ConfirmWindow aConfirmWindow = new ConfirmWindow(myClusterNode.Name,
                                                         "Resolve path",
                                                         "This operation will try to resolve the path for the " + myLogGridView.SelectedItems.Count + " selected objects.\r\n\r\nAre you sure you want to continue?")
        {
          Owner = this
        };

        aConfirmWindow.ShowDialog();
        if (!aConfirmWindow.IsConfirm)
        {
          return;
        }

        CalbezoStorageCluster aCalbezoStorageCluster = null;
        try
        {
          Mouse.OverrideCursor = Cursors.Wait;

          IPAddress anIPAddress;
          ManagementErrorCode aError = StatusMonitor.BootstrapManagement.GetLocalIPAddress(out anIPAddress);
          if (aError != ManagementErrorCode.None)
          {
            throw new Exception(aError.ToString());
          }

          aCalbezoStorageCluster = new CalbezoStorageCluster(anIPAddress, new IPAddress(myClusterNode.License.ClusterIP));

          List<FailedLogItem> aList = new List<FailedLogItem>();
          foreach (FailedLogItem anItem in myLogGridView.SelectedItems)
          {
            aList.Add(anItem);
          }

          myLogSyncAllButton.IsEnabled = false;
          myLogDeleteButton.IsEnabled = false;
          myLogResolvePathButton.IsEnabled = false;
          myLogProgress.Visibility = Visibility.Visible;
          myLogProgress.Value = 0;
          myLogProgress.Maximum = aList.Count;
          // The cancel button takes the window's own visibility, so it shows while the window is
          // displayed.
          myLogCancelButton.Visibility = this.Visibility;

          // Reset before the loop, so a cancel from an earlier run does not stop this one at its
          // first item.
          myLogIsCanceling = false;

          foreach (FailedLogItem aFailedLogItem in aList)
          {
            if (aFailedLogItem.ParentExists)
            {
              Stack<string> aSubPathStack = new Stack<string>();
              string aPath = string.Empty;
              GetObjectPath(myClusterNode, aCalbezoStorageCluster, aFailedLogItem.FileID, aSubPathStack);
              // GetObjectPath pushes the object's own name first and its ancestors after it, and a
              // Stack enumerates the last pushed item first, so the names come out root first. For
              // an object c.txt in folder b under a, the pushes are c.txt, b, a and the loop
              // builds "/a/b/c.txt". If the walk stops early, the path holds only the names found
              // so far.
              foreach (string aSubPath in aSubPathStack)
              {
                aPath = aPath + "/" + aSubPath;
              }

              aFailedLogItem.Path = aPath;
            }
            else
            {
              aFailedLogItem.Path = string.Empty;
            }

            myLogProgress.Value += 1.0;

            Common.DoEvents();

            //
            // Cancel button
            //
            if (myLogIsCanceling)
            {
              break;
            }
          }

        }
        catch (Exception aException)
        {
          Common.Alert(aException);
        }
        finally
        {
          if ((aCalbezoStorageCluster != null) && (!aCalbezoStorageCluster.IsDisposed))
          {
            aCalbezoStorageCluster.Dispose();
          }

          Mouse.OverrideCursor = null;

          myLogProgress.Visibility = Visibility.Hidden;
          myLogCancelButton.Visibility = Visibility.Hidden;

          myLogGridView.Rebind();
          myLogSyncAllButton.IsEnabled = true;
          myLogDeleteButton.IsEnabled = false;
          myLogResolvePathButton.IsEnabled = true;
        }
      }
      else
      {
        InfoWindow anInfoWindow = new InfoWindow(myClusterNode.Name,
                                                 "Resolve path",
                                                 "No objects selected!")
        {
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
          Owner = this
        };

        anInfoWindow.ShowDialog();
      }
    }

    /// <summary>
    /// Walks from one object towards the root and pushes the names it finds onto theSubPaths. An
    /// object with the FileExtent attribute adds no name; the walk moves straight on to its parent.
    /// For other objects, the parent's envelope is downloaded and parsed, and the entry whose id
    /// matches this object gives the name before the walk continues with the parent. Exceptions are
    /// traced and swallowed, so the names already pushed are kept.
    /// </summary>
    private void GetObjectPath(ClusterNode theClusterNode, CalbezoStorageCluster theCalbezoStorageCluster, Guid theObjectId, Stack<string> theSubPaths)
    {
      try
      {
        FileInfo aFileInfo = theCalbezoStorageCluster.GetFileInfo(theObjectId);
        if (aFileInfo != null)
        {
          Common.DoEvents();

          // Refresh reloads the object's information before Exists and Attributes are read. The
          // DoEvents calls around it keep the window responsive meanwhile.
          aFileInfo.Refresh();

          Common.DoEvents();

          if (aFileInfo.Exists)
          {
            if (((ObjectAttributes)aFileInfo.Attributes & ObjectAttributes.FileExtent) == ObjectAttributes.FileExtent)
            {
              //
              // Recurse one level up to get envelope
              //
              GetObjectPath(theClusterNode, theCalbezoStorageCluster, aFileInfo.ParentID, theSubPaths);
            }
            else
            {
              //
              // Download envelope and get name
              //
              byte[] anEnvelopeContent = DownloadEnvelope(theClusterNode, theCalbezoStorageCluster, aFileInfo.ParentID);
              if (anEnvelopeContent != null)
              {
                List<EnvelopeContentSimple> anEnvelopeList = new List<EnvelopeContentSimple>();

                // Only a successful parse is searched. A failed parse, a missing envelope or no
                // matching entry ends the walk at this level.
                if (EnvelopeParser.GetEnvelopeContent(anEnvelopeContent, anEnvelopeList) == EnvelopeParser.Result.Success)
                {
                  foreach (EnvelopeContentSimple theInfo in anEnvelopeList)
                  {
                    if (theInfo.Id.Equals(theObjectId))
                    {
                      theSubPaths.Push(theInfo.Name);

                      GetObjectPath(theClusterNode, theCalbezoStorageCluster, aFileInfo.ParentID, theSubPaths);
                    }
                  }
                }
              }
            }
          }

          // The file info is disposed only after any recursion below it has returned, so each
          // level keeps its own info open during the walk.
          aFileInfo.Dispose();
        }
      }
      catch (Exception aException)
      {
        System.Diagnostics.Trace.WriteLine("[ObjectInfoWindow::GetObjectPath] " + aException);
      }
    }

    /// <summary>
    /// Stops only path resolution; the scans use myIsCanceling instead.
    /// </summary>
    private void OnLogCancel(object theSender, RoutedEventArgs theE)
    {
      myLogIsCanceling = true;
    }

    /// <summary>
    /// Starts a data check from the verify button. First it builds sixteen topology summaries,
    /// where entry n-1 splits the responding servers into n groups, because ValidateFiles picks a
    /// summary by copy or slice count. The selected source decides the mode: a full cluster scan
    /// runs on the UI thread, while a re-check of the logged items runs on a worker task. The UI
    /// thread waits for that task by pumping DoEvents. With an empty log, nothing runs.
    /// </summary>
    private void OnVerify(object theSender, RoutedEventArgs theE)
    {
      try
      {
        myLogSyncAllButton.Visibility = Visibility.Visible;
        // Rebinding to the log collection undoes the file-system pass, which binds the grid to its
        // own list.
        myLogGridView.ItemsSource = myFailedFilesList;

        // A summary is null when any responding server has no published configuration.
        // ValidateFiles then fails on the lookup and reports the object accordingly.
        TopologySummary[] aTopologySummary = new TopologySummary[16];
        for (int i = 0; i < 16; i++)
        {
          aTopologySummary[i] = GetTopology(i + 1);
        }

        if (myClusterSource.IsSelected)
        {
          OnVerifyCluster(aTopologySummary);
        }
        else
        {
          if (myFailedFilesList.Count > 0)
          {
            // The wait loop keeps the UI thread serving the dispatcher calls that OnVerifyLog
            // posts. The task's own exceptions are caught inside OnVerifyLog.
            Task aTask = Task.Factory.StartNew(() => OnVerifyLog(aTopologySummary));
            while ((!aTask.IsCompleted) && (!aTask.IsFaulted) && (!aTask.IsCanceled))
              Common.DoEvents();
          }
        }
      }
      catch (Exception aException)
      {
        Common.Alert(aException);
      }
      finally
      {
        // Clearing the flag here means a cancel only affects the run that was active when it was
        // clicked.
        myIsCanceling = false;
      }
    }

    /// <summary>
    /// Scans the whole folder-index space 0 to 65535 in ranges [aStart, aStop]. For each range,
    /// GetFiles returns the listings of all online nodes grouped by object id. Each group is
    /// validated, and failed groups, or all groups when listing everything, are added to the log.
    /// Counters, timing and a remaining-time estimate are written after every range. Everything
    /// runs on the UI thread and stays responsive only through DoEvents.
    /// </summary>
    private void OnVerifyCluster(TopologySummary[] theTopologySummary)
    {
      try
      {
        myVerifyButton.Visibility = Visibility.Hidden;
        myCancelButton.Visibility = Visibility.Visible;
        myTimeEstimate.Text = "";
        // The bar is scaled to the index space; after each range its value is set to aStop.
        myProgress.Maximum = 65536;
        myProgress.Value = 0;
        myNumFolders = 1;
        Common.DoEvents();
        int aStart = 0;
        int aStop = 0;
        long aTotal = 0;
        long aFailedFiles = 0;
        myIsCanceling = false;
        myNumFailedRequests = 0;
        DateTime aStarTime = DateTime.Now;
        Stopwatch aStopWatch = new Stopwatch();

        // The log and the status row are reset before the first range, so a new scan starts from
        // an empty log.
        myFailedFilesList.Clear();
        myResults[0].ScannedFiles = aTotal;
        myResults[0].FailedFiles = aFailedFiles;
        myResults[0].FailedRequests = myNumFailedRequests;
        myStatusGridView.Rebind();

        Dictionary<Guid, List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>> aFilesDictionary = null;

        // Passed as the force flag of every range request in this scan.
        bool aForceDataCheck = (bool)myForceCheckDiskCheckBox.IsChecked;

        List<int> aServerNames = new List<int>();
        List<int> aPrivServerNames = new List<int>();
        foreach (ServerNode aServerNode in myClusterNode.ServerNodeList.Values)
        {
          if (aServerNode.ObjectStoreNode.Management.IsResponding && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
          {
            aServerNames.Add((int)aServerNode.ServerName);
            aPrivServerNames.Add((int)aServerNode.PrivateServerName);
          }
        }

        while (!myIsCanceling)
        {
          // Retries the same range until GetFiles returns a dictionary. Each failure halves the
          // width and waits 5 s, which a cancel interrupts; once the width is 1, a further failure
          // throws and ends the scan as failed. After a success, a batch under 500 ms with under
          // 1000 objects widens by one. A batch over 750 ms or over 5000 objects narrows by one,
          // never below 1. Example: width 8 failing three times becomes 4, 2, 1, and a fourth
          // failure throws.
          do
          {
            aStopWatch.Reset();
            aStopWatch.Start();
            // Example: aStart 0 with width 1 gives the range 0 to 1, and the next range starts at
            // 2. The stop is clamped to 65535, the last index.
            aStop = aStart + myNumFolders;
            if (aStop > 65535)
              aStop = 65535;

            aFilesDictionary = GetFiles(aStart, aStop, aForceDataCheck);

            aStopWatch.Stop();

            if (aFilesDictionary == null)
            {
              if (myNumFolders >= 2)
              {
                myNumFolders = myNumFolders / 2;
                Common.Sleep(5000, ref myIsCanceling);
              }
              else
                throw new Exception();
            }
            else if ((aStopWatch.ElapsedMilliseconds < 500) && (aFilesDictionary.Keys.Count < 1000))
            {
              myNumFolders = myNumFolders + 1;
            }
            else if ((aStopWatch.ElapsedMilliseconds > 750) || (aFilesDictionary.Keys.Count > 5000))
            {
              myNumFolders = myNumFolders > 1 ? myNumFolders - 1 : 1;
            }
            Common.DoEvents();
          } while (((aFilesDictionary == null) && (!myIsCanceling)));

          if (myIsCanceling)
            break;

          // Each value is the list of per-node entries for one object id. It is never empty,
          // because GetFiles creates a list only when adding its first entry.
          foreach (List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> aFilesList in aFilesDictionary.Values)
          {
            ValidateStatus aStatus = ValidateFiles(aFilesList, theTopologySummary);

            // IsChecked is compared with true, so an indeterminate checkbox counts as unchecked.
            if (myListAllObjectsCheckBox.IsChecked == true || aStatus != ValidateStatus.OK)
            {
              // Looks the parent up across all online nodes, and an empty answer marks the entry
              // as having no valid parent. This costs one extra request per logged object.
              bool anHasValidParent = GetFileInfoList(aFilesList[0].ParentID).Count > 0;

              // Only non-OK groups count as failed, even when OK groups are listed too.
              if (aStatus != ValidateStatus.OK)
                aFailedFiles += 1;

              myFailedFilesList.Add(new FailedLogItem(aFilesList[0].FileID, aFilesList[0].ParentID, anHasValidParent, aFilesList[0].Coding, aFilesList[0].Size, aFilesList[0].ModifyDate,
                                  GetAllServerNames(aFilesList), GetAllServerIPs(aFilesList), aStatus));
            }

            // Counts distinct object ids in the range, not per-node entries.
            aTotal += 1;
          }
          // Progress is set to the last index of the finished range.
          myProgress.Value = aStop;
          myResults[0].ScannedFiles = aTotal;
          myResults[0].FailedFiles = aFailedFiles;
          myResults[0].FailedRequests = myNumFailedRequests;
          myResults[0].ScanTimeMs = (int)aStopWatch.ElapsedMilliseconds;
          myResults[0].NumFolders = myNumFolders;
          myStatusGridView.Rebind();
          TimeSpan anEllapsedTime = DateTime.Now.Subtract(aStarTime);
          // The remaining time scales the elapsed time by the unscanned share. Example: after 10
          // minutes with the bar at 16384 of 65536, 10 min × 49152 / 16384 gives 30 minutes left.
          // The value is at least 1 here, because each range ends at aStart plus a width of 1 or
          // more.
          double aTimeCalculation = anEllapsedTime.Ticks * (myProgress.Maximum - myProgress.Value) / myProgress.Value;
          TimeSpan aTimeLeft = new TimeSpan((long)aTimeCalculation);
          // The day-based format is chosen by the elapsed time, not by the estimate.
          if (anEllapsedTime.Days > 0)
            myTimeEstimate.Text = String.Format("Time left: {0} days, {1} hours, {2} minutes", aTimeLeft.Days, aTimeLeft.Hours, aTimeLeft.Minutes);
          else
            myTimeEstimate.Text = String.Format("Time left: {0} hours, {1} minutes, {2} seconds", aTimeLeft.Hours, aTimeLeft.Minutes, aTimeLeft.Seconds);
          Common.DoEvents();

          // The range ending at 65535 is the last one.
          if (aStop == 65535)
            break;

          aStart = aStop + 1;
        }

        myTimeEstimate.Text = "DataCheck done";
      }
      catch (Exception aException)
      {
        // After a cancel the exception is not reported; the finally block shows the canceled text
        // instead.
        if (!myIsCanceling)
        {
          myTimeEstimate.Text = "DataCheck failed";
          Trace.WriteLine("[VerifyClusterWindow::OnVerifyCluster] " + aException);
          Common.Alert(aException);
        }
      }
      finally
      {
        myVerifyButton.Visibility = Visibility.Visible;
        myCancelButton.Visibility = Visibility.Hidden;

        if (myIsCanceling)
        {
          myTimeEstimate.Text = "DataCheck canceled";
        }
      }
    }

    /// <summary>
    /// Signals the running scan, which stops after the current range or retry wait.
    /// </summary>
    private void OnVerifyStorageCancel(object theSender, RoutedEventArgs theE)
    {
      myIsCanceling = true;
    }

    //
    // Log validation
    //
    private void OnVerifyLog(TopologySummary[] theTopologySummary)
    {
      // Runs on a worker task started by OnVerify, so every change to controls and to the bound
      // collections is posted to the UI thread with Dispatcher.BeginInvoke. Each logged item is
      // looked up again on all online nodes and revalidated. Items that still fail are replaced by
      // a fresh entry, and items that now pass drop out of the log.
      try
      {
        // Posted before the Clear below, and the dispatcher runs work posted at equal priority in
        // order, so the maximum is taken from the full log.
        this.Dispatcher.BeginInvoke(new Action(() =>
          {
            myVerifyButton.Visibility = Visibility.Hidden;
            myCancelButton.Visibility = Visibility.Visible;

            myTimeEstimate.Text = "";

            // Setup the progress bar
            myProgress.Maximum = myFailedFilesList.Count;
            myProgress.Value = 0;
          })
        );

        // The working copy is taken on the worker thread before the Clear is posted, so later
        // changes to the log don't affect the loop.
        List<FailedLogItem> aList = new List<FailedLogItem>(myFailedFilesList);

        long aNumFilesValidated = 0;
        long aNumFilesValidatedError = 0;
        myNumFailedRequests = 0;
        myIsCanceling = false;
        Stopwatch aStopWatch = new Stopwatch();

        this.Dispatcher.BeginInvoke(new Action(() =>
          {
            lock (myFailedFilesList)
            {
              myFailedFilesList.Clear();
            }
          })
        );
        // The status row is locked while it is reset, because the UI thread may read it for the
        // grid at the same time.
        lock (myResults)
        {
          myResults[0].ScannedFiles = aNumFilesValidated;
          myResults[0].FailedFiles = aNumFilesValidatedError;
          myResults[0].FailedRequests = myNumFailedRequests;
          myResults[0].ScanTimeMs = 0;
          myResults[0].NumFolders = 0;
        }

        foreach (FailedLogItem aFailedItem in aList)
        {
          if (myIsCanceling)
            break;

          aStopWatch.Reset();
          aStopWatch.Start();
          // GetFileInfoList throws on a request error, which ends the whole re-check in the catch
          // below.
          List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> aFileList = GetFileInfoList(aFailedItem.FileID);
          // An object that no started node reports gives an empty list. Its logged entry is kept
          // as it is, and it counts as failed.
          if (aFileList.Count == 0)
          {
            aStopWatch.Stop();
            aNumFilesValidatedError += 1;
            aNumFilesValidated += 1;
            this.Dispatcher.BeginInvoke(new Action(() =>
              {
                lock (myFailedFilesList)
                {
                  myFailedFilesList.Add(aFailedItem);
                }
              })
            );
            continue;
          }
          ValidateStatus aStatus = ValidateFiles(aFileList, theTopologySummary);
          aStopWatch.Stop();
          if (aStatus != ValidateStatus.OK)
          {
            // Same parent lookup as in the cluster scan; an empty reply records that no valid
            // parent was found.
            bool anHasValidParent = GetFileInfoList(aFileList[0].ParentID).Count > 0;

            aNumFilesValidatedError += 1;

            FailedLogItem aNewItem = new FailedLogItem(aFileList[0].FileID, aFileList[0].ParentID, anHasValidParent, aFileList[0].Coding,
                                    GetAllServerNames(aFileList), GetAllServerIPs(aFileList), aStatus);
            this.Dispatcher.BeginInvoke(new Action(() =>
              {
                lock (myFailedFilesList)
                {
                  myFailedFilesList.Add(aNewItem);
                }
              })
            );
          }
          aNumFilesValidated += 1;
          // The lambda captures the counter variables themselves, not copies, so a queued update
          // shows whatever values they hold when it finally runs.
          this.Dispatcher.BeginInvoke(new Action(() =>
            {
              // Update progress bar
              myProgress.Value = aNumFilesValidated;
              myResults[0].ScannedFiles = aNumFilesValidated;
              myResults[0].FailedFiles = aNumFilesValidatedError;
              myResults[0].FailedRequests = myNumFailedRequests;
              myResults[0].ScanTimeMs = (int)aStopWatch.ElapsedMilliseconds;
              myStatusGridView.Rebind();
            })
          );
        }

        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          myTimeEstimate.Text = "DataCheck done";
        })
        );
      }
      catch (Exception aException)
      {
        // Failures are only traced and shown as text; no alert is raised from the worker thread.
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          myTimeEstimate.Text = "DataCheck failed";
        })
        );
        Trace.WriteLine("[VerifyClusterWindow::OnVerifyLog] " + aException);
      }
      finally
      {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          myVerifyButton.Visibility = Visibility.Visible;
          myCancelButton.Visibility = Visibility.Hidden;

          if (myIsCanceling)
          {
            myTimeEstimate.Text = "DataCheck canceled";
          }
        })
        );
      }
    }

    //
    // Get files
    //
    private Dictionary<Guid, List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>> GetFiles(int theStart, int theStop, bool theForceCheck)
    {
      // Lists all objects whose folder index lies in [theStart, theStop] on every online node and
      // groups the entries by object id. Requests for all 16 prefixes of all nodes are started
      // first and only then collected, so all are outstanding before the first wait. Any node
      // error makes the result null and adds one to myNumFailedRequests. At the end every handle
      // is released with ForgetRequest.
      Dictionary<Guid, List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>> aFilesDictionary = null;

      List<NodeResult> aListOfNodeResults = new List<NodeResult>();

      foreach (ServerNode aServerNode in myClusterNode.ServerNodeList.Values)
      {
        if (aServerNode.ObjectStoreNode.Management.IsResponding && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
        {
          var aListItem = new NodeResult();
          aListItem.ServerName = aServerNode.ServerName;
          aListItem.PrivateServerName = aServerNode.PrivateServerName;
          aListOfNodeResults.Add(aListItem);
        }
      }

      // Scan files
      //
      for (int aNodeId = 0; aNodeId < aListOfNodeResults.Count; aNodeId++)
      {
        NodeResult aNodeResult = aListOfNodeResults[aNodeId];

        //
        // Send scan request to all nodes
        //
        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          // The request index has 20 bits: the prefix fills bits 16 to 19 and the folder index
          // bits 0 to 15. It is split into an 8-bit private id (bits 12 to 19), an 8-bit prefix id
          // (bits 4 to 11) and a 4-bit unique id. Example: prefix 3 and start 100 give index
          // 196708, so the private id is 48, the prefix id 6 and the unique id 4.
          int aStartIndex = (aPrefix << 16) | theStart;
          int aStartPrivateId = (aStartIndex >> 12) & 0xFF;
          int aStartPrefixId = (aStartIndex >> 4) & 0xFF;
          int aStartUniqueId = aStartIndex & 0xF;

          int aStopIndex = (aPrefix << 16) | theStop;
          int aStopPrivateId = (aStopIndex >> 12) & 0xFF;
          int aStopPrefixId = (aStopIndex >> 4) & 0xFF;
          int aStopUniqueId = (aStopIndex >> 0) & 0xF;

          aNodeResult.Error = myDebugManagement.BeginGetFileList(aNodeResult.ServerName,
                                                                 aNodeResult.PrivateServerName,
                                                                 aStartPrivateId, aStartPrefixId, aStartUniqueId,
                                                                 aStopPrivateId, aStopPrefixId, aStopUniqueId,
                                                                 theForceCheck,
                                                                 ref aNodeResult.myPrefixResult[aPrefix]);
          if (aNodeResult.Error != ManagementErrorCode.None)
          {
            Trace.WriteLine(string.Format("BeginGetFileList({0:x8},{1},{2},{3},{4},{5},{6}) gave error {7}", aNodeResult.ServerName,
              aStartPrivateId, aStartPrefixId, aStartUniqueId, aStopPrivateId, aStopPrefixId, aStopUniqueId, aNodeResult.Error));
            // A failure to start any request aborts the batch with an exception. OnVerifyCluster
            // reports that as a failed scan, not as a retry.
            throw new Exception("BeginGetFileList: " + aNodeResult.Error);
          }

        }
      }

      //
      // Wait and collect results from nodes
      //
      for (int aNodeId = 0; aNodeId < aListOfNodeResults.Count; aNodeId++)
      {
        NodeResult aNodeResult = aListOfNodeResults[aNodeId];

        List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> anInfoList = new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();

        // Collection stops at the first node that already has an error, and the merge loop below
        // then turns the whole batch into null.
        if (aNodeResult.Error != ManagementErrorCode.None)
        {
          break;
        }

        //
        // Wait for all results from this node
        //
        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          byte aDebugPrivateId;
          byte aDebugPrefixId;
          byte aDebugUniqueId;

          // The out bytes report where the node's listing for this prefix ended, in the same
          // private, prefix and unique fields used for the request.
          aNodeResult.Error = myDebugManagement.EndGetFileList(aNodeResult.myPrefixResult[aPrefix], anInfoList, out aDebugPrivateId, out aDebugPrefixId, out aDebugUniqueId);

          if (aNodeResult.Error != ManagementErrorCode.None)
          {
            Trace.WriteLine(string.Format("EndGetFileList({0:x8}) gav error {1}", aNodeResult.ServerName, aNodeResult.Error));
            throw new Exception("EndGetFileList: " + aNodeResult.Error);
          }

          aNodeResult.myFiles.AddRange(anInfoList);
          int aStartIndex = (aPrefix << 16) | theStart;
          int aEndIndex = (aDebugPrivateId << 12) | (aDebugPrefixId << 4) | (aDebugUniqueId);
          // The three fields hold only 20 bits, so one past the last index of prefix 15, 0x100000,
          // comes back as 0. Example: prefix 15, start 65000 and stop 65535 give start index
          // 1048040. The reported 0 becomes 1048576, and 1048576 − 1048040 − 1 = 535 = 65535 −
          // 65000, a complete span. A start index of 0 is left alone.
          if ((aEndIndex == 0) && (aStartIndex > 0))
            aEndIndex = 0x100000;

          // A prefix counts as complete only when the reported index lies one past the expected
          // span. For example, start 100 and stop 150 on prefix 0 expect 50 and need a reported
          // index of 151. Any other value marks the node with Timeout, and the merge
          // loop below counts that as a failed request.
          int anExpectedNum = theStop - theStart;
          int aReceivedNum = (aEndIndex - aStartIndex - 1);
          if (anExpectedNum != aReceivedNum)
          {
            aNodeResult.Error = ManagementErrorCode.Timeout;
            break;
          }
        }

        if (aNodeResult.Error != ManagementErrorCode.None)
          break;
      }

      // Merges the node listings into one dictionary from object id to entries, with one entry for
      // every listing of the object. The first node found with an error discards everything merged
      // so far.
      for (int aNodeId = 0; aNodeId < aListOfNodeResults.Count; aNodeId++)
      {
        NodeResult aNodeResult = aListOfNodeResults[aNodeId];

        //
        // Check if someone got an error
        //
        if (aNodeResult.Error != ManagementErrorCode.None)
        {
          // Only one failed request is counted per batch, however many nodes failed.
          myNumFailedRequests++;
          aFilesDictionary = null;
          break;
        }

        //
        // Create dictionary of results
        //
        if (aFilesDictionary == null)
          aFilesDictionary = new Dictionary<Guid, List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>>();

        for (int i = 0; i < aNodeResult.myFiles.Count; i++)
        {
          // Entries of the same object from different nodes end up in one list, in node order.
          if (!aFilesDictionary.ContainsKey(aNodeResult.myFiles[i].FileID))
            aFilesDictionary.Add(aNodeResult.myFiles[i].FileID, new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>());

          aFilesDictionary[aNodeResult.myFiles[i].FileID].Add(aNodeResult.myFiles[i]);
        }
      }

      //
      // Throw away all outstanding requests
      //
      for (int aNodeId = 0; aNodeId < aListOfNodeResults.Count; aNodeId++)
      {
        NodeResult aNodeResult = aListOfNodeResults[aNodeId];

        // Handles are forgotten for every node and every prefix, whether or not the batch
        // succeeded.
        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          myDebugManagement.ForgetRequest(aNodeResult.myPrefixResult[aPrefix]);
        }
      }

      // Null when no node is started or any node failed. OnVerifyCluster treats
      // null as a failed batch.
      return aFilesDictionary;
    }

    /// <summary>
    /// Per-node state for one GetFiles batch: the node's names, its latest error, one async handle
    /// per prefix, and the entries collected over all 16 prefixes.
    /// </summary>
    class NodeResult
    {
      public UInt32 ServerName;
      public UInt32 PrivateServerName;
      public ManagementErrorCode Error;
      public TALDERIX.TALDERIXApp.ManagementAPI.Debug.AsyncResult[] myPrefixResult = new TALDERIX.TALDERIXApp.ManagementAPI.Debug.AsyncResult[16];
      public List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> myFiles = new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();
    }

    //
    // Get fileinfo
    //
    private List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> GetFileInfoList(Guid theFileId)
    {
      // Asks every online node for one object's information and returns every entry the debug
      // session put into the dictionary. An empty list means no online node reported the object. A
      // request error throws instead of returning a partial list.
      List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> aFoundFileList = new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();

      List<int> aServerNames = new List<int>();
      List<int> aPrivServerNames = new List<int>();
      foreach (ServerNode aServerNode in myClusterNode.ServerNodeList.Values)
      {
        if (aServerNode.ObjectStoreNode.Management.IsResponding && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
        {
          aServerNames.Add((int)aServerNode.ServerName);
          aPrivServerNames.Add((int)aServerNode.PrivateServerName);
        }
      }

      Dictionary<int, TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> aDictionary = new Dictionary<int, TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();
      ManagementErrorCode aError = myDebugManagement.GetFileInfo(theFileId, aServerNames, aPrivServerNames, aDictionary, true);

      if (aError != ManagementErrorCode.None)
      {
        throw new Exception("GetFileInfo: " + aError);
      }

      aFoundFileList.AddRange(aDictionary.Values);

      return aFoundFileList;
    }

    /// <summary>
    /// Collects the distinct server names over all entries, in first-seen order. Only the low 32
    /// bits of each value are kept, which drops the slice number held in the upper half, so a
    /// server holding two slices of one object appears once. Values at or above 0x80000000 become
    /// negative ints.
    /// </summary>
    private int[] GetAllServerNames(List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> theFileList)
    {
      List<int> aServerNamesList = new List<int>();

      for (int i = 0; i < theFileList.Count; i++)
      {
        var aFileInfo = theFileList[i];
        for (int j = 0; j < aFileInfo.ServerNames.Length; j++)
        {
          int aServerName = (int)(aFileInfo.ServerNames[j] & 0xFFFFFFFF);
          if (!aServerNamesList.Contains(aServerName))
            aServerNamesList.Add(aServerName);
        }
      }

      return aServerNamesList.ToArray();
    }

    /// <summary>
    /// Collects distinct addresses, converting each entry's ServerName with
    /// Common.GetIPAddressFromServerName. Contains compares IPAddress values by address.
    /// </summary>
    private IPAddress[] GetAllServerIPs(List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> theFileList)
    {
      List<IPAddress> aServerNamesList = new List<IPAddress>();

      for (int i = 0; i < theFileList.Count; i++)
      {
        var aFileInfo = theFileList[i];
        for (int j = 0; j < aFileInfo.ServerNames.Length; j++)
        {
          IPAddress anIPAddress = Common.GetIPAddressFromServerName((uint)(aFileInfo.ServerName & 0xFFFFFFFF));
          if (!aServerNamesList.Contains(anIPAddress))
            aServerNamesList.Add(anIPAddress);
        }
      }

      return aServerNamesList.ToArray();
    }

    /// <summary>
    /// Bit flags tested against FileInfo.Attributes after a cast. GetObjectPath checks FileExtent
    /// and DownloadEnvelope checks Envelope.
    /// </summary>
    enum ObjectAttributes
    {
      None = 0,
      FileExtent = 0x01,
      NoChecksum = 0x02,
      LargeSequencial = 0x04,
      Envelope = 0x08,
      Encrypted = 0x10,
      Compressed = 0x20,
    }

    //
    // Validate object
    //
    private ValidateStatus ValidateFiles(List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> theFileList, TopologySummary[] theTopologySummary)
    {
      //
      // Validate file(s)
      //
      TALDERIX.TALDERIXApp.ManagementAPI.FileInfo anInfo = theFileList[0];
      // Checks one object's per-node entries against the rules of its coding, which is taken from
      // the first entry, and returns the first rule broken or OK. Copies and the gets codings need
      // exactly MaxCopies entries that agree with the first entry in every field and sit in at
      // least min(groups, MaxCopies) server groups. The puts and erasure-code codings also check
      // the slices named in the list. The list must not be empty, and any other coding gives
      // UnknownCoding.
      if (anInfo.Coding == FileCoding.Copies)
      {
        try
        {
          // Each entry's MaxCopies must equal the number of entries. Example: three entries where
          // one says MaxCopies 4 give TooFewCopies.
          for (int i = 0; i < theFileList.Count; i++)
          {
            if (theFileList.Count < theFileList[i].MaxCopies)
            {
              return ValidateStatus.TooFewCopies;
            }
            else if (theFileList.Count > theFileList[i].MaxCopies)
            {
              return ValidateStatus.TooManyCopies;
            }
          }
          // The field checks start at entry 1 and compare it against entry 0. With a single entry
          // they and the dispersal check are skipped, and the object passes.
          for (int i = 1; i < theFileList.Count; i++)
          {
            anInfo = theFileList[i];

            if (anInfo.ServerNames.Length != theFileList[0].ServerNames.Length)
            {
              return ValidateStatus.NumCopiesMismatch;
            }

            if (anInfo.VersionNumber != theFileList[0].VersionNumber)
            {
              return ValidateStatus.LastVersionNumberMismatch;
            }

            if (anInfo.Size != theFileList[0].Size)
            {
              return ValidateStatus.FileSizeMismatch;
            }

            if (anInfo.State != theFileList[0].State)
            {
              return ValidateStatus.FileStateMismatch;
            }

            if (anInfo.Attributes != theFileList[0].Attributes)
            {
              return ValidateStatus.AttributeMismatch;
            }

            if (anInfo.CreateDate != theFileList[0].CreateDate)
            {
              return ValidateStatus.CreateDateMismatch;
            }

            if (anInfo.ModifyDate != theFileList[0].ModifyDate)
            {
              return ValidateStatus.ModifyDateMismatch;
            }

            if (anInfo.MaxCopies != theFileList[0].MaxCopies)
            {
              return ValidateStatus.MaxCopiesMismatch;
            }

            // Server lists must match position by position; their lengths were checked equal
            // above.
            for (int j = 0; j < anInfo.ServerNames.Length; j++)
            {
              if (anInfo.ServerNames[j] != theFileList[0].ServerNames[j])
              {
                return ValidateStatus.ServerNameListMismatch;
              }
            }

            // The errored state is checked only after all field comparisons, so a field mismatch
            // is reported first.
            if ((anInfo.State & FileState.ERRORED) == FileState.ERRORED)
            {
              return ValidateStatus.MarkedAsErrored;
            }

            {
              // Dispersal uses the topology for as many groups as there are entries, which maps
              // each server (low 32 bits) to a group index; servers missing from the map are
              // skipped. Example: three copies on servers in groups 0, 0 and 2 of three groups
              // cover 2 groups, fewer than min(3, 3), so the result is NotDispersed. A null
              // summary throws, which the catch below reports as InvalidServerName.
              bool[] aHaveSubCluster = new bool[theTopologySummary[theFileList.Count - 1].myNumGroupIndex];
              for (int j = 0; j < anInfo.ServerNames.Length; j++)
              {
                try
                {
                  aHaveSubCluster[theTopologySummary[theFileList.Count - 1].myTopologyItems[(int)(anInfo.ServerNames[j] & 0xFFFFFFFF)]] = true;
                }
                catch (KeyNotFoundException anExceptionKeyNotFoundException)
                {
                }
              }
              int aNumSubClusters = 0;
              for (int j = 0; j < theTopologySummary[theFileList.Count - 1].myNumGroupIndex; j++)
              {
                if (aHaveSubCluster[j])
                  aNumSubClusters++;
              }

              if (aNumSubClusters < Math.Min(theTopologySummary[theFileList.Count - 1].myNumGroupIndex, anInfo.MaxCopies))
              {
                return ValidateStatus.NotDispersed;
              }
            }
          }
        }
        catch (Exception)
        {
          return ValidateStatus.InvalidServerName;
        }
      }
      else
        if ((anInfo.Coding == FileCoding.DSP_Puts_1_1) || (anInfo.Coding == FileCoding.DSP_Puts_2_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_3_1) || (anInfo.Coding == FileCoding.DSP_Puts_4_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_5_1) || (anInfo.Coding == FileCoding.DSP_Puts_6_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_7_1) || (anInfo.Coding == FileCoding.DSP_Puts_8_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_9_1) || (anInfo.Coding == FileCoding.DSP_Puts_10_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_11_1) || (anInfo.Coding == FileCoding.DSP_Puts_12_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_14_1) || (anInfo.Coding == FileCoding.DSP_Puts_15_1) ||
            (anInfo.Coding == FileCoding.DSP_Puts_32_1) || (anInfo.Coding == FileCoding.DSP_Puts_64_1)
            )
        {
          // For the puts codings, the first entry lists one server name per slice, with the slice
          // number in the upper 32 bits.
          int aNumSlices = anInfo.ServerNames.Length;

          for (int i = 0; i < theFileList.Count; i++)
          {
            if (theFileList.Count < theFileList[i].MaxCopies)
            {
              return ValidateStatus.TooFewCopies;
            }
            else if (theFileList.Count > theFileList[i].MaxCopies)
            {
              return ValidateStatus.TooManyCopies;
            }
          }

          // The slice count must equal MaxCopies. When it is higher, only slices on servers that
          // the status monitor finds online are counted, and if those still exceed MaxCopies the
          // result is TooManyCopies. Otherwise the first entry's server list is replaced by the
          // online ones and the count is reduced. This changes the FileInfo object passed in.
          if (aNumSlices < anInfo.MaxCopies)
          {
            return ValidateStatus.TooFewCopies;
          }
          else if (aNumSlices > anInfo.MaxCopies)
          {
            //
            // Special check for superfluous slices.
            // Remove dead slices
            //
            List<ulong> aCountedServerNames = new List<ulong>();
            
            foreach (ulong aServerName in anInfo.ServerNames)
            {
              // Only the low 32 bits name the server.
              ServerNode aServerNode = StatusMonitor.FindGlobalPrivateServerNode((long)(aServerName & 0xFFFFFFFF));
              if ((aServerNode != null) && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
              {
                aCountedServerNames.Add(aServerName);
              }
            }

            if (aCountedServerNames.Count > anInfo.MaxCopies)
            {
              return ValidateStatus.TooManyCopies;
            }
            // Replacing ServerNames on the first entry makes the comparisons below use the online
            // list.
            anInfo.ServerNames = aCountedServerNames.ToArray();
            aNumSlices = aCountedServerNames.Count;
          }

          for (int i = 1; i < aNumSlices; i++)
          {
            anInfo = theFileList[i];

            // A longer server list on this entry is filtered to online servers the same way before
            // it is compared.
            if (anInfo.ServerNames.Length > theFileList[0].ServerNames.Length)
            {
              // Dead slices are removed from this entry as well, so it matches the first entry.
              List<ulong> aLiveServerNames = new List<ulong>();
              foreach (ulong aServerName in anInfo.ServerNames)
              {
                ServerNode aServerNode = StatusMonitor.FindGlobalPrivateServerNode((long)(aServerName & 0xFFFFFFFF));
                if ((aServerNode != null) && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
                {
                  aLiveServerNames.Add(aServerName);
                }
              }
              anInfo.ServerNames = aLiveServerNames.ToArray();
            }

            // Unlike the copies branch, only a longer list counts as a mismatch here; a shorter
            // one passes this check.
            if (anInfo.ServerNames.Length > theFileList[0].ServerNames.Length)
            {
              return ValidateStatus.NumCopiesMismatch;
            }

            if (anInfo.VersionNumber != theFileList[0].VersionNumber)
            {
              return ValidateStatus.LastVersionNumberMismatch;
            }

            if (anInfo.Size != theFileList[0].Size)
            {
              return ValidateStatus.FileSizeMismatch;
            }

            if (anInfo.State != theFileList[0].State)
            {
              return ValidateStatus.FileStateMismatch;
            }

            if (anInfo.Attributes != theFileList[0].Attributes)
            {
              return ValidateStatus.AttributeMismatch;
            }

            if (anInfo.CreateDate != theFileList[0].CreateDate)
            {
              return ValidateStatus.CreateDateMismatch;
            }

            if (anInfo.ModifyDate != theFileList[0].ModifyDate)
            {
              return ValidateStatus.ModifyDateMismatch;
            }

            if (anInfo.MaxCopies != theFileList[0].MaxCopies)
            {
              return ValidateStatus.MaxCopiesMismatch;
            }

            ulong anAllSlicesMask = 0;

            for (int j = 0; j < anInfo.ServerNames.Length; j++)
            {
              if (anInfo.ServerNames[j] != theFileList[0].ServerNames[j])
              {
                return ValidateStatus.ServerNameListMismatch;
              }

              // Slice numbers start at 1: slice s sets bit s−1, and all bits from 0 to
              // aNumSlices−1 must be set. Example: four slices numbered 1, 2, 3, 4 give 0b1111 =
              // (1 << 4) − 1 = 15, while numbers 1, 2, 4, 4 give 0b1011 = 11 and SliceMissing.
              int aSlice = (int)(anInfo.ServerNames[j] >> 32);
              anAllSlicesMask |= 1UL << (aSlice - 1);
            }

            // For 64 slices the mask is written as ulong.MaxValue, because C# takes a ulong shift
            // count modulo 64, so 1UL << 64 would be 1.
            if (anAllSlicesMask != (aNumSlices >= 64 ? ulong.MaxValue : (1UL << aNumSlices) - 1))
            {
              return ValidateStatus.SliceMissing;
            }

            if ((anInfo.State & FileState.ERRORED) == FileState.ERRORED)
            {
              return ValidateStatus.MarkedAsErrored;
            }

            {
              // Same dispersal rule as for copies, but the topology is chosen by slice count. A
              // server missing from the map returns InvalidServerName instead of being skipped.
              bool[] aHaveSubCluster = new bool[theTopologySummary[aNumSlices - 1].myNumGroupIndex];

              try
              {
                for (int j = 0; j < anInfo.ServerNames.Length; j++)
                {
                  aHaveSubCluster[theTopologySummary[aNumSlices - 1].myTopologyItems[(int)(anInfo.ServerNames[j] & 0xFFFFFFFF)]] = true;
                }
              }
              catch(KeyNotFoundException anExceptionKeyNotFoundException)
              {
                return ValidateStatus.InvalidServerName;
              }

              int aNumSubClusters = 0;
              for (int j = 0; j < theTopologySummary[aNumSlices - 1].myNumGroupIndex; j++)
              {
                if (aHaveSubCluster[j])
                  aNumSubClusters++;
              }

              if (aNumSubClusters < Math.Min(theTopologySummary[aNumSlices - 1].myNumGroupIndex, anInfo.MaxCopies))
              {
                return ValidateStatus.NotDispersed;
              }
            }
          }
        }
        else
          if ((anInfo.Coding == FileCoding.DSP_Gets_1_1) || (anInfo.Coding == FileCoding.DSP_Gets_2_1))
          {
            // The gets codings follow exactly the rules of the copies branch.
            try
            {
              for (int i = 0; i < theFileList.Count; i++)
              {
                if (theFileList.Count < theFileList[i].MaxCopies)
                {
                  return ValidateStatus.TooFewCopies;
                }
                else if (theFileList.Count > theFileList[i].MaxCopies)
                {
                  return ValidateStatus.TooManyCopies;
                }
              }
              for (int i = 1; i < theFileList.Count; i++)
              {
                anInfo = theFileList[i];

                if (anInfo.ServerNames.Length != theFileList[0].ServerNames.Length)
                {
                  return ValidateStatus.NumCopiesMismatch;
                }

                if (anInfo.VersionNumber != theFileList[0].VersionNumber)
                {
                  return ValidateStatus.LastVersionNumberMismatch;
                }

                if (anInfo.Size != theFileList[0].Size)
                {
                  return ValidateStatus.FileSizeMismatch;
                }

                if (anInfo.State != theFileList[0].State)
                {
                  return ValidateStatus.FileStateMismatch;
                }

                if (anInfo.Attributes != theFileList[0].Attributes)
                {
                  return ValidateStatus.AttributeMismatch;
                }

                if (anInfo.CreateDate != theFileList[0].CreateDate)
                {
                  return ValidateStatus.CreateDateMismatch;
                }

                if (anInfo.ModifyDate != theFileList[0].ModifyDate)
                {
                  return ValidateStatus.ModifyDateMismatch;
                }

                if (anInfo.MaxCopies != theFileList[0].MaxCopies)
                {
                  return ValidateStatus.MaxCopiesMismatch;
                }

                for (int j = 0; j < anInfo.ServerNames.Length; j++)
                {
                  if (anInfo.ServerNames[j] != theFileList[0].ServerNames[j])
                  {
                    return ValidateStatus.ServerNameListMismatch;
                  }
                }

                if ((anInfo.State & FileState.ERRORED) == FileState.ERRORED)
                {
                  return ValidateStatus.MarkedAsErrored;
                }

                {
                  bool[] aHaveSubCluster = new bool[theTopologySummary[theFileList.Count - 1].myNumGroupIndex];
                  for (int j = 0; j < anInfo.ServerNames.Length; j++)
                  {
                    try
                    {
                      aHaveSubCluster[theTopologySummary[theFileList.Count - 1].myTopologyItems[(int)(anInfo.ServerNames[j] & 0xFFFFFFFF)]] = true;
                    }
                    catch (KeyNotFoundException anExceptionKeyNotFoundException)
                    {
                    }
                  }
                  int aNumSubClusters = 0;
                  for (int j = 0; j < theTopologySummary[theFileList.Count - 1].myNumGroupIndex; j++)
                  {
                    if (aHaveSubCluster[j])
                      aNumSubClusters++;
                  }

                  if (aNumSubClusters < Math.Min(theTopologySummary[theFileList.Count - 1].myNumGroupIndex, anInfo.MaxCopies))
                  {
                    return ValidateStatus.NotDispersed;
                  }
                }
              }
            }
            catch (Exception)
            {
              return ValidateStatus.InvalidServerName;
            }
          }
          else
            if ((anInfo.Coding == FileCoding.DSP_Put_ErasureCode_1_1) || (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_2_1) ||
                (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_3_1) || (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_4_1) ||
                (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_5_1) || (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_6_1) ||
                (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_7_1) || (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_8_1) ||
                (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_9_1) || (anInfo.Coding == FileCoding.DSP_Put_ErasureCode_10_1)
                )
            {
              // For the erasure-code codings, each of the MaxCopies / 2 slice numbers must appear
              // exactly twice in the server list. The counter array has 32 slots, matching the
              // 5-bit slice field read below.
              int[] aSliceMask = new int[32];

              int aNumSlices = anInfo.ServerNames.Length;

              for (int i = 0; i < theFileList.Count; i++)
              {
                if (theFileList.Count < theFileList[i].MaxCopies)
                {
                  return ValidateStatus.TooFewCopies;
                }
                else if (theFileList.Count > theFileList[i].MaxCopies)
                {
                  return ValidateStatus.TooManyCopies;
                }
              }

              // The slice-count check and the online filtering work as in the puts codings.
              if (aNumSlices < anInfo.MaxCopies)
              {
                return ValidateStatus.TooFewCopies;
              }
              else if (aNumSlices > anInfo.MaxCopies)
              {
                //
                // Special check for superfluous slices.
                // Remove dead slices
                //
                List<ulong> aCountedServerNames = new List<ulong>();

                foreach (ulong aServerName in anInfo.ServerNames)
                {
                  ServerNode aServerNode = StatusMonitor.FindGlobalPrivateServerNode((long)(aServerName & 0xFFFFFFFF));
                  if ((aServerNode != null) && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
                  {
                    aCountedServerNames.Add(aServerName);
                  }
                }

                if (aCountedServerNames.Count > anInfo.MaxCopies)
                {
                  return ValidateStatus.TooManyCopies;
                }
                anInfo.ServerNames = aCountedServerNames.ToArray();
                aNumSlices = aCountedServerNames.Count;
              }

              for (int i = 1; i < aNumSlices; i++)
              {
                anInfo = theFileList[i];

                if (anInfo.ServerNames.Length > theFileList[0].ServerNames.Length)
                {
                  // Dead slices are removed from this entry as well, so it matches the first entry.
                  List<ulong> aLiveServerNames = new List<ulong>();
                  foreach (ulong aServerName in anInfo.ServerNames)
                  {
                    ServerNode aServerNode = StatusMonitor.FindGlobalPrivateServerNode((long)(aServerName & 0xFFFFFFFF));
                    if ((aServerNode != null) && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
                    {
                      aLiveServerNames.Add(aServerName);
                    }
                  }
                  anInfo.ServerNames = aLiveServerNames.ToArray();
                }

                if (anInfo.ServerNames.Length > theFileList[0].ServerNames.Length)
                {
                  return ValidateStatus.NumCopiesMismatch;
                }

                if (anInfo.VersionNumber != theFileList[0].VersionNumber)
                {
                  return ValidateStatus.LastVersionNumberMismatch;
                }

                if (anInfo.Size != theFileList[0].Size)
                {
                  return ValidateStatus.FileSizeMismatch;
                }

                if (anInfo.State != theFileList[0].State)
                {
                  return ValidateStatus.FileStateMismatch;
                }

                if (anInfo.Attributes != theFileList[0].Attributes)
                {
                  return ValidateStatus.AttributeMismatch;
                }

                if (anInfo.CreateDate != theFileList[0].CreateDate)
                {
                  return ValidateStatus.CreateDateMismatch;
                }

                if (anInfo.ModifyDate != theFileList[0].ModifyDate)
                {
                  return ValidateStatus.ModifyDateMismatch;
                }

                if (anInfo.MaxCopies != theFileList[0].MaxCopies)
                {
                  return ValidateStatus.MaxCopiesMismatch;
                }

                // Example: MaxCopies 6 gives three slices. Numbers 1, 1, 2, 2, 3, 3 pass, and 1,
                // 1, 2, 3, 3, 3 fail at slice 2 with SliceMissing; a 4 anywhere gives
                // InvalidSliceNumber. Only the first aNum counters are cleared, which covers every
                // slot the checks read.
                int aNum = anInfo.MaxCopies / 2;

                for (int k = 0; k < aNum; k++)
                {
                  aSliceMask[k] = 0;
                }

                for (int j = 0; j < anInfo.ServerNames.Length; j++)
                {
                  if (anInfo.ServerNames[j] != theFileList[0].ServerNames[j])
                  {
                    return ValidateStatus.ServerNameListMismatch;
                  }

                  // Only bits 32 to 36 are read as the slice number.
                  int aSliceNum = (int)(anInfo.ServerNames[j] >> 32) & 0x1F;
                  if (aSliceNum > aNum)
                  {
                    return ValidateStatus.InvalidSliceNumber;
                  }
                  aSliceMask[aSliceNum - 1]++;
                }

                for (int k = 0; k < aNum; k++)
                {
                  // More than two entries for a slice gives TooManyCopies and fewer gives
                  // SliceMissing, with slots checked from slice 1 upward.
                  if (aSliceMask[k] > 2)
                  {
                    return ValidateStatus.TooManyCopies;
                  }
                  else if (aSliceMask[k] < 2)
                  {
                    return ValidateStatus.SliceMissing;
                  }
                }

                if ((anInfo.State & FileState.ERRORED) == FileState.ERRORED)
                {
                  return ValidateStatus.MarkedAsErrored;
                }

                {
                  bool[] aHaveSubCluster = new bool[theTopologySummary[aNumSlices - 1].myNumGroupIndex];
                  try
                  {
                    for (int j = 0; j < anInfo.ServerNames.Length; j++)
                    {
                      aHaveSubCluster[theTopologySummary[aNumSlices - 1].myTopologyItems[(int)(anInfo.ServerNames[j] & 0xFFFFFFFF)]] = true;
                    }
                  }
                  catch (KeyNotFoundException anExceptionKeyNotFoundException)
                  {
                    return ValidateStatus.InvalidServerName;
                  }

                  int aNumSubClusters = 0;
                  for (int j = 0; j < theTopologySummary[aNumSlices - 1].myNumGroupIndex; j++)
                  {
                    if (aHaveSubCluster[j])
                      aNumSubClusters++;
                  }

                  if (aNumSubClusters < Math.Min(theTopologySummary[aNumSlices - 1].myNumGroupIndex, anInfo.MaxCopies))
                  {
                    return ValidateStatus.NotDispersed;
                  }
                }
              }
            }
            else
            {
              return ValidateStatus.UnknownCoding;
            }

      return ValidateStatus.OK;
    }

    /// <summary>
    /// Splits the responding servers into theNumberOfGroups groups by their published geo-location.
    /// It returns a map from private server name to group index, plus the group count. It returns
    /// null as soon as any responding server has no configuration set. If GetServerGroups fails, an
    /// alert is shown and the summary is built from whatever groups came back, possibly none.
    /// </summary>
    private TopologySummary GetTopology(int theNumberOfGroups)
    {
      bool aValidatedForTopology = true;

      //
      // Check if all responding nodes have geo-location
      //
      Dictionary<int, GeoLocation> aServerList = new Dictionary<int, GeoLocation>();
      foreach (ServerNode aServerNode in myClusterNode.ServerNodeList.Values)
      {
        if (aServerNode.ObjectStoreNode.Management.IsResponding)
        {
          // A server counts here if it is responding; unlike the scans, its online state is not
          // checked.
          if (!aServerNode.ObjectStoreNode.PublishedConfig.IsConfigSet)
          {
            // Server does not have geo-location
            aValidatedForTopology = false;
            break;
          }
          else
          {
            var aGeoLocation = new GeoLocation();
            aGeoLocation.Latitude = aServerNode.ObjectStoreNode.PublishedConfig.Latitude;
            aGeoLocation.Longitude = aServerNode.ObjectStoreNode.PublishedConfig.Longitude;
            aGeoLocation.Altitude = aServerNode.ObjectStoreNode.PublishedConfig.Altitude;
            aGeoLocation.Location = aServerNode.ObjectStoreNode.PublishedConfig.Location;

            // Keyed by private server name. ValidateFiles looks entries up by the low 32 bits of
            // each server name.
            aServerList.Add((int)(aServerNode.PrivateServerName), aGeoLocation);
          }
        }
      }

      if (aValidatedForTopology)
      {
        List<ServerGroup> aServerGroupList = new List<ServerGroup>();
        ManagementErrorCode anError = myDebugManagement.GetServerGroups(aServerList, theNumberOfGroups, myClusterNode.ObjectStoreClusterNode.CurrentConfig.Flags, aServerGroupList);
        if (anError != ManagementErrorCode.None)
        {
          Common.Alert("GetServerGroups", anError);
        }

        Dictionary<int, int> aTopologyItems = new Dictionary<int, int>();

        int aNumGroupIndex = 0;

        foreach (ServerGroup aServerGroup in aServerGroupList)
        {
          foreach (KeyValuePair<int, GeoLocation> aServer in aServerGroup.Servers)
          {
            // Groups are numbered in list order from 0. Dictionary.Add throws if a server is
            // already mapped.
            aTopologyItems.Add((int)(aServer.Key & 0xFFFFFFFF), aNumGroupIndex);
          }
          aNumGroupIndex++;
        }


        return new TopologySummary(aTopologyItems, aNumGroupIndex);
      }
      else
      {
        return null;
      }
    }

    /////////////////////
    // Filesystem stuff
    /////////////////////


    private void OnFSVerify(object theSender, RoutedEventArgs theE)
    {
      // Runs the file-system check for the selected domain in two passes. Pass 1 (LoadAllObjects)
      // records the parent of every object in the cluster. BuildObjectTree then removes each
      // object reachable from the fixed root, and pass 2 (ValidateObjectTree) walks the envelopes
      // from that root. The objects left in myGlobalObjects are shown in the log grid as id and
      // parent pairs. Without domains, nothing happens.
      if (myDomains.Items.Count == 0)
      {
        return;
      }

      try
      {
        myIsCanceling = false;
        myFSVerifyButton.Visibility = Visibility.Hidden;
        myFSCancelButton.Visibility = Visibility.Visible;
        myFSProgressBar.Visibility = Visibility.Hidden;
        myFSProgressTextBlock.Text = "";

        // The log grid is unbound and cleared, because this mode fills it with different items
        // than the scans.
        myLogGridView.ItemsSource = null;
        myLogGridView.Items.Clear();

        myLogSyncAllButton.Visibility = Visibility.Collapsed;

        //
        // Get filesystem for domain
        //
        DomainManagement aDomainManagement = myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
        // The selected combo item's Tag holds the GatewayDomain set in the constructor.
        GatewayDomain aDomain = (myDomains.SelectedItem as RadComboBoxItem).Tag as GatewayDomain;
        UInt32 aListFilesystemCount = 0;
        List<GatewayFilesystemNode> aContainerList = new List<GatewayFilesystemNode>();
        // Only checks that the domain has at least one file-system node. A failure or an empty
        // result is traced and the method returns, while the finally block still reports the check
        // as done.
        ManagementErrorCode anError = aDomainManagement.ListDomainFilesystem(aDomain.DomainId, Guid.Empty, 1, aContainerList, out aListFilesystemCount);
        if ((anError != ManagementErrorCode.None) || (aContainerList.Count == 0))
        {
          Trace.WriteLine(string.Format("[VerifyClusterWindow::OnFSVerify] - {0}", anError));
          return;
        }

        myFSProgressBar.Visibility = Visibility.Visible;
        myFSProgressBar.Maximum = 65536;
        myFSProgressBar.Value = 0;

        // Pass 1 resets myIsCanceling and myNumFolders itself.
        LoadAllObjects();

        // A cancel during pass 1 returns here, and the finally block shows the canceled text.
        if (myIsCanceling)
          return;

        // Fixed id of the root object from which the tree walk starts.
        Guid aSuperRootId = Guid.Parse("5B1166D5-874E-4503-A928-0C284AAC5DDC");
        BuildObjectTree(aSuperRootId);

        ValidateObjectTree(myClusterNode, aSuperRootId);

        // ToList copies the remaining pairs, so the grid is not bound to the dictionary that the
        // next run clears.
        myLogGridView.ItemsSource = myGlobalObjects.ToList();
      }
      catch (Exception aException)
      {
        if (!myIsCanceling)
        {
          myFSProgressTextBlock.Text = aException.Message;
          Trace.WriteLine("[VerifyClusterWindow::VerifyFS] " + aException);
        }
      }
      finally
      {
        myFSProgressBar.Visibility = Visibility.Hidden;
        myFSVerifyButton.Visibility = Visibility.Visible;
        myFSCancelButton.Visibility = Visibility.Hidden;
        myFSProgressTextBlock.Text = myIsCanceling ? "Data check canceled" : "Data check done";
      }
    }

    private void OnVerifyFileSystemCancel(object theSender, RoutedEventArgs theE)
    {
      myIsCanceling = true;
    }

    /// <summary>
    /// Pass 1 reads every folder index from 0 to 65535 on all online nodes, in ranges of adaptive
    /// width, and fills myGlobalObjects through GetObjectsFromRange. A failed range is retried from
    /// the same start after halving the width and waiting 5 s; at width 1 another failure throws.
    /// Successful ranges under 400 ms widen by 5, and ranges over 600 ms narrow by 5 but not below
    /// 5. Example: from 50, fast ranges give 55, 60 and so on.
    /// </summary>
    private void LoadAllObjects()
    {
      try
      {
        int aStart = 0;
        int aStop;
        myIsCanceling = false;
        myNumFolders = 50;

        DateTime aStartTime = DateTime.Now;
        Stopwatch aStopWatch = new Stopwatch();
        int aLastNumObjects = 0;

        myGlobalObjects.Clear();
        while (!myIsCanceling)
        {
          aStopWatch.Reset();
          aStopWatch.Start();
          aStop = aStart + myNumFolders;
          if (aStop > 65535)
            aStop = 65535;

          bool aRequestSuccess = GetObjectsFromRange(aStart, aStop);

          aStopWatch.Stop();

          if (!aRequestSuccess)
          {
            if (myNumFolders >= 2)
            {
              myNumFolders = myNumFolders / 2;
              Common.Sleep(5000, ref myIsCanceling);
            }
            else
              throw new Exception();
          }
          else if (aStopWatch.ElapsedMilliseconds < 400)
          {
            myNumFolders = myNumFolders + 5;
          }
          else if (aStopWatch.ElapsedMilliseconds > 600)
          {
            myNumFolders = myNumFolders > 5 ? myNumFolders - 5 : 5;
          }

          Common.DoEvents();

          // A failed, uncanceled range skips the progress update and is retried with the unchanged
          // aStart. After a cancel the loop still updates once and then breaks.
          if (!aRequestSuccess && (!myIsCanceling))
            continue;

          myFSProgressBar.Value = aStop;
          TimeSpan anEllapsedTime = DateTime.Now.Subtract(aStartTime);
          double aTimeCalculation = anEllapsedTime.Ticks * (myFSProgressBar.Maximum - myFSProgressBar.Value) / myFSProgressBar.Value;
          var aTimeSpan = new TimeSpan((long)aTimeCalculation);
          myFSProgressTextBlock.Text = "Pass 1/2 - Time left: " + Common.GetTimeSpanString(aTimeSpan);
          myDebugNumObjects.Text = myGlobalObjects.Count.ToString("N0");
          myDebugNumFoldersPerRead.Text = myNumFolders.ToString("N0");
          // Objects added by this range per second, with the elapsed time clamped to at least 1
          // ms. Example: 12,000 new objects in 400 ms give 30,000.
          int aNumObjectsPerSec = (int)((myGlobalObjects.Count - aLastNumObjects) * 1000 / Math.Max(1L, aStopWatch.ElapsedMilliseconds));
          aLastNumObjects = myGlobalObjects.Count;
          myDebugNumObjectsPerSec.Text = aNumObjectsPerSec.ToString("N0");
          if (myIsCanceling)
            break;

          Common.DoEvents();

          if (aStop == 65535)
            break;

          aStart = aStop + 1;
        }
      }
      catch (Exception aException)
      {
        // A cancel ends the pass silently; other exceptions are traced and rethrown to OnFSVerify.
        if (!myIsCanceling)
        {
          Trace.WriteLine("[VerifyClusterWindow::LoadAllObjects] " + aException);
          throw;
        }
      }
      finally
      {
        // The bar is filled even after a cancel or failure.
        myFSProgressBar.Value = myFSProgressBar.Maximum;
        this.myFSProgressTextBlock.Text = "Pass 1/2 finished";
      }
    }

    /// <summary>
    /// Per-node state for one GetObjectsFromRange call, with the same layout as NodeResult.
    /// </summary>
    class ObjectResult
    {
      public uint ServerName;
      public uint PrivateServerName;
      public ManagementErrorCode Error;
      public TALDERIX.TALDERIXApp.ManagementAPI.Debug.AsyncResult[] PrefixResult = new TALDERIX.TALDERIXApp.ManagementAPI.Debug.AsyncResult[16];
      public List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> Objects = new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();
    }

    /// <summary>
    /// Works like GetFiles, with three differences: it always forces the check, it writes only the
    /// id and parent of each object straight into myGlobalObjects, and it reports failure as false
    /// instead of throwing. A node error ends the merge, but objects from nodes merged before it
    /// stay in myGlobalObjects. A retry of the range doesn't add them twice, because an id already
    /// present is skipped and keeps its first parent.
    /// </summary>
    private bool GetObjectsFromRange(int theStart, int theStop)
    {
      int aNumFailedRequests = 0;

      List<ObjectResult> aListOfNodeResults = new List<ObjectResult>();

      /////////////
      // Determine which nodes to talk to
      foreach (ServerNode aServerNode in myClusterNode.ServerNodeList.Values)
      {
        if (aServerNode.ObjectStoreNode.Management.IsResponding && (aServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online))
        {
          ObjectResult aListItem = new ObjectResult();
          aListItem.ServerName = aServerNode.ServerName;
          aListItem.PrivateServerName = aServerNode.PrivateServerName;
          aListOfNodeResults.Add(aListItem);
        }
      }

      // Scan files
      //
      for (int i = 0; i < aListOfNodeResults.Count; i++)
      {
        ObjectResult aListItem = aListOfNodeResults[i];

        //
        // Send scan request to all nodes
        //
        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          // Same 20-bit index split as in GetFiles.
          int aStartIndex = (aPrefix << 16) | theStart;
          int aStartPrivateId = (aStartIndex >> 12) & 0xFF;
          int aStartPrefixId = (aStartIndex >> 4) & 0xFF;
          int aStartUniqueId = aStartIndex & 0xF;

          int aStopIndex = (aPrefix << 16) | theStop;
          int aStopPrivateId = (aStopIndex >> 12) & 0xFF;
          int aStopPrefixId = (aStopIndex >> 4) & 0xFF;
          int aStopUniqueId = (aStopIndex >> 0) & 0xF;

          aListItem.Error = myDebugManagement.BeginGetFileList(aListItem.ServerName,
                                                               aListItem.PrivateServerName,
                                                               aStartPrivateId, aStartPrefixId, aStartUniqueId,
                                                               aStopPrivateId, aStopPrefixId, aStopUniqueId,
                                                               true,
                                                               ref aListItem.PrefixResult[aPrefix]);
          if (aListItem.Error != ManagementErrorCode.None)
          {
            Trace.WriteLine(string.Format("BeginGetFileList({0:x8},{1},{2},{3},{4},{5},{6}) gave error {7}", aListItem.ServerName,
              aStartPrivateId, aStartPrefixId, aStartUniqueId, aStopPrivateId, aStopPrefixId, aStopUniqueId, aListItem.Error));
          }

        }
      }

      //
      // Wait and collect results from nodes
      //
      for (int i=0; i<aListOfNodeResults.Count; i++)
      {
        ObjectResult aListItem = aListOfNodeResults[i];

        List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> anInfoList = new List<TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();

        if (aListItem.Error != ManagementErrorCode.None)
        {
          break;
        }

        //
        // Wait for all results from this node
        //
        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          byte aDebugPrivateId;
          byte aDebugPrefixId;
          byte aDebugUniqueId;

          aListItem.Error = myDebugManagement.EndGetFileList(aListItem.PrefixResult[aPrefix], anInfoList, out aDebugPrivateId, out aDebugPrefixId, out aDebugUniqueId);

          if (aListItem.Error != ManagementErrorCode.None)
          {
            Trace.WriteLine(string.Format("EndGetFileList({0:x8}) gav error {1}", aListItem.ServerName, aListItem.Error));
            break;
          }

          aListItem.Objects.AddRange(anInfoList);
          int aStartIndex = (aPrefix << 16) | theStart;
          int aEndIndex = (aDebugPrivateId << 12) | (aDebugPrefixId << 4) | (aDebugUniqueId);
          // Same wrap of 0x100000 to 0 and the same span check as in GetFiles.
          if ((aEndIndex == 0) && (aStartIndex > 0))
            aEndIndex = 0x100000;

          int anExpectedNum = theStop - theStart;
          int aReceivedNum = (aEndIndex - aStartIndex - 1);
          if (anExpectedNum != aReceivedNum)
          {
            aListItem.Error = ManagementErrorCode.Timeout;
            break;
          }
        }

        if (aListItem.Error != ManagementErrorCode.None)
          break;
      }

      for (int i=0; i<aListOfNodeResults.Count; i++)
      {
        //
        // Check if someone got an error
        //
        ObjectResult aListItem = aListOfNodeResults[i];
        if (aListItem.Error != ManagementErrorCode.None)
        {
          aNumFailedRequests++;
          break;
        }

        for (int j = 0; j < aListItem.Objects.Count; j++)
        {
          TALDERIX.TALDERIXApp.ManagementAPI.FileInfo aFileObject = aListItem.Objects[j];
          if (!myGlobalObjects.ContainsKey(aFileObject.FileID))
          {
            myGlobalObjects.Add(aFileObject.FileID, aFileObject.ParentID);
          }
        }
      }


      //
      // Throw away all outstanding requests
      //
      for (int i=0; i<aListOfNodeResults.Count; i++)
      {
        ObjectResult aListItem = aListOfNodeResults[i];

        for (int aPrefix = 0; aPrefix < 16; aPrefix++)
        {
          myDebugManagement.ForgetRequest(aListItem.PrefixResult[aPrefix]);
        }
      }

      // The counter is at most 1, because the merge loop stops at the first error.
      return aNumFailedRequests == 0;
    }

    /// <summary>
    /// Inverts myGlobalObjects into myTreeObjects, then removes the root itself and every object
    /// below it. If pass 1 didn't list the root id, the exception is only traced and
    /// myGlobalObjects keeps every object, so the grid lists them all.
    /// </summary>
    private void BuildObjectTree(Guid theSuperRoot)
    {
      try
      {
        myTreeObjects.Clear();
        foreach (KeyValuePair<Guid, Guid> anItem in myGlobalObjects)
        {
          // Add on the multi-value dictionary appends, so each parent collects all of its
          // children.
          myTreeObjects.Add(anItem.Value, anItem.Key);
        }

        Guid aParentId = Guid.Empty;

        if (myGlobalObjects.TryGetValue(theSuperRoot, out aParentId))
        {
          myGlobalObjects.Remove(theSuperRoot);
        }
        else
        {
          throw new Exception("No super root found");
        }

        WalkObjectTreeAndRemove(theSuperRoot);

        Common.DoEvents();
      }
      catch (Exception aException)
      {
        if (!myIsCanceling)
        {
          Trace.WriteLine("[VerifyClusterWindow::BuildObjectTree] " + aException);
        }
      }
    }

    /// <summary>
    /// Depth first: each child's subtree is removed before the child itself, and an object with no
    /// children ends the recursion. Removal touches only myGlobalObjects, so myTreeObjects stays
    /// intact while it is enumerated.
    /// </summary>
    private void WalkObjectTreeAndRemove(Guid theEnvelopeGuid)
    {
      IReadOnlyCollection<Guid> anObjectList;
      if (myTreeObjects.TryGetValue(theEnvelopeGuid, out anObjectList))
      {
        foreach (Guid anObjectId in anObjectList)
        {
          WalkObjectTreeAndRemove(anObjectId);
        }

        foreach (Guid anObjectId in anObjectList)
        {
          myGlobalObjects.Remove(anObjectId);
        }
      }
    }

    /// <summary>
    /// Pass 2 opens a storage-cluster client from the local address and the licensed cluster
    /// address, then walks the envelopes from the root. If the local address is unavailable, it
    /// shows a warning with the root id and returns. The client is disposed in the finally block.
    /// </summary>
    private void ValidateObjectTree(ClusterNode theClusterNode, Guid theSuperRoot)
    {
      CalbezoStorageCluster aCalbezoStorageCluster = null;
      try
      {
        myFSProgressBar.Value = myFSProgressBar.Minimum;
        myFSProgressTextBlock.Text = "Pass 2/2 ...";

        //
        // Get local address
        //
        IPAddress anIPAddress;
        ManagementErrorCode anError = StatusMonitor.BootstrapManagement.GetLocalIPAddress(out anIPAddress);
        if (anError != ManagementErrorCode.None)
        {
          new WarningWindow(theClusterNode.Name,
                            "Failed to get local IP-address",
                            theSuperRoot.ToString())
          {
            Owner = this
          }.ShowDialog();
          return;
        }

        aCalbezoStorageCluster = new CalbezoStorageCluster(anIPAddress, new IPAddress(theClusterNode.License.ClusterIP));

        ValidateEnvelope(myClusterNode, aCalbezoStorageCluster, theSuperRoot);
      }
      catch (Exception aException)
      {
        Trace.WriteLine("[VerifyClusterWindow::ValidateObjectTree] " + aException);
      }
      finally
      {
        if ((aCalbezoStorageCluster != null) && (!aCalbezoStorageCluster.IsDisposed))
        {
          aCalbezoStorageCluster.Dispose();
        }
      }
    }
    /// <summary>
    /// Downloads an envelope, traces each entry's name and id, and recurses into every entry. An
    /// entry that is not an envelope makes DownloadEnvelope return null, which ends that branch.
    /// The parser's result is not checked; whatever entries it added are walked. An exception is
    /// traced and ends only the current branch.
    /// </summary>
    private void ValidateEnvelope(ClusterNode theClusterNode, CalbezoStorageCluster theCalbezoStorageCluster, Guid theEnvelopeId)
    {
      try
      {
        byte[] anEnvelopeContent = DownloadEnvelope(theClusterNode, theCalbezoStorageCluster, theEnvelopeId);
        if (anEnvelopeContent != null)
        {
          List<EnvelopeContentSimple> anEnvelopeList = new List<EnvelopeContentSimple>();

          EnvelopeParser.GetEnvelopeContent(anEnvelopeContent, anEnvelopeList);

          foreach (EnvelopeContentSimple theInfo in anEnvelopeList)
          {
            Trace.WriteLine(theInfo.Name + " - " + theInfo.Id);
            ValidateEnvelope(theClusterNode, theCalbezoStorageCluster, theInfo.Id);
          }
        }
      }
      catch (Exception aException)
      {
        Trace.WriteLine("[VerifyClusterWindow::ValidateEnvelope] " + aException);
      }
    }
    /// <summary>
    /// Returns the whole content of an object with the Envelope attribute. It returns null when the
    /// object has no file info, does not exist, is not an envelope or cannot be opened, or when any
    /// exception occurs. The content is read in 128 KiB chunks until a read returns 0. A cancel
    /// stops reading, and the bytes read so far are returned.
    /// </summary>
    private byte[] DownloadEnvelope(ClusterNode theClusterNode, CalbezoStorageCluster theCalbezoStorageCluster, Guid theEnvelopeId)
    {
      byte[] anEnvelopeContent = null;

      try
      {
        FileInfo aFileInfo = theCalbezoStorageCluster.GetFileInfo(theEnvelopeId);
        if (aFileInfo != null)
        {
          // No refresh because otherwise we get all nodes and sizes
          Common.DoEvents(0);

          if (aFileInfo.Exists)
          {
            Common.DoEvents(0);

            if (((ObjectAttributes)aFileInfo.Attributes & ObjectAttributes.Envelope) == ObjectAttributes.Envelope)
            {
              //
              // Download file
              //
              using (System.IO.MemoryStream aMemoryStream = new System.IO.MemoryStream())
              {
                TALDERIX.TALDERIXApp.TALDERIXAppAPI.FileStream aCalbezoFileStream;

                CalbezoError aError = aFileInfo.OpenRead(out aCalbezoFileStream);
                if (aError != CalbezoError.None)
                {
                  return anEnvelopeContent;
                }

                using (aCalbezoFileStream)
                {
                  byte[] aReadBuffer = new byte[128 * 1024];
                  int aReadNumBytes = 0;

                  do
                  {
                    aReadNumBytes = aCalbezoFileStream.Read(aReadBuffer, 0, aReadBuffer.Length);
                    aMemoryStream.Write(aReadBuffer, 0, aReadNumBytes);

                    Common.DoEvents();
                  } while (!myIsCanceling && (aReadNumBytes > 0));

                  aCalbezoFileStream.Close();
                }

                anEnvelopeContent = aMemoryStream.ToArray();
                aMemoryStream.Close();
              }
            }
          }

          aFileInfo.Dispose();
        }
      }
      catch (Exception)
      {
      }

      return anEnvelopeContent;
    }




    /// <summary>
    /// Counts the nodes under a file-system node, recursing into every directory. The listing call
    /// is repeated with a larger limit while the reported total exceeds the limit used. Example: a
    /// directory of 40 entries is first read with a limit of 1, reports 40, and is read again with
    /// 40. A missing cluster gives 0.
    /// </summary>
    private long CountFiles(DomainManagement theDomainManagement, Guid theRootId, Guid theFilesystemNodeID)
    {
      if (myClusterNode == null)
      {
        return 0;
      }

      ManagementErrorCode anError = ManagementErrorCode.Timeout;

      UInt32 aMaxCount = 1;
      UInt32 aListFilesystemCount = 1;
      List<GatewayFilesystemNode> anGatewayStorageList = new List<GatewayFilesystemNode>();

      do
      {
        aMaxCount = aListFilesystemCount;
        anError = theDomainManagement.ListDomainFilesystem(theRootId, theFilesystemNodeID, aMaxCount, anGatewayStorageList, out aListFilesystemCount);
      } while ((anError == ManagementErrorCode.None) && (aListFilesystemCount > aMaxCount));

      // Entries at this level count too, directories included.
      long aNumFilesTotal = anGatewayStorageList.Count;

      for (int i = 0; i < anGatewayStorageList.Count; i++)
      {
        if (anGatewayStorageList[i].Type == GatewayFilesystemNodeType.Directory)
        {
          aNumFilesTotal += CountFiles(theDomainManagement, theRootId, anGatewayStorageList[i].Id);
        }
      }

      Common.DoEvents();

      return aNumFilesTotal;
    }


    /// <summary>
    /// Walks a file-system node tree depth first, using the same growing-limit listing as
    /// CountFiles. Directories recurse. For files, the detailed properties are fetched through the
    /// first server's private name and passed to VerifyFile. After each directory the progress bar
    /// advances by its entry count, capped at the maximum, and the remaining time is estimated as
    /// in the cluster scan.
    /// </summary>
    private void VerifyFiles(DomainManagement theDomainManagement, Guid theRootId, Guid theFilesystemNodeID, DateTime theStartTime)
    {
      if (myClusterNode == null)
      {
        return;
      }

      ManagementErrorCode anError = ManagementErrorCode.Timeout;

      UInt32 aMaxCount = 1;
      UInt32 aListFilesystemCount = 1;
      List<GatewayFilesystemNode> aFilesystemNodeList = new List<GatewayFilesystemNode>();

      do
      {
        aMaxCount = aListFilesystemCount;
        anError = theDomainManagement.ListDomainFilesystem(theRootId, theFilesystemNodeID, aMaxCount, aFilesystemNodeList, out aListFilesystemCount);
      } while ((anError == ManagementErrorCode.None) && (aListFilesystemCount > aMaxCount));

      UInt32 aClusterPrivateServerName = 0;
      // The server list is locked while its first entry is read; with no servers the name stays 0.
      lock (myClusterNode.ServerNodeList)
      {
        if (myClusterNode.ServerNodeList.Count > 0)
          aClusterPrivateServerName = myClusterNode.ServerNodeList.First().Value.PrivateServerName;
      }

      for (int i = 0; i < aFilesystemNodeList.Count; i++)
      {
        if (aFilesystemNodeList[i].Type == GatewayFilesystemNodeType.Directory)
        {
          VerifyFiles(theDomainManagement, theRootId, aFilesystemNodeList[i].Id, theStartTime);
        }
        else if (aFilesystemNodeList[i].Type == GatewayFilesystemNodeType.File)
        {
          GatewayFilesystemNodeDetailed aNodeDetailed = new GatewayFilesystemNodeDetailed();
          ManagementErrorCode aNodeResult = theDomainManagement.GetFileProperties(aFilesystemNodeList[i].Id, aClusterPrivateServerName, out aNodeDetailed);
          if (aNodeResult == ManagementErrorCode.None)
          {
            VerifyFile(theDomainManagement, aNodeDetailed);
          }

        }
      }

      myFSProgressBar.Value = (myFSProgressBar.Value + aFilesystemNodeList.Count <= myFSProgressBar.Maximum) ?
                              myFSProgressBar.Value + aFilesystemNodeList.Count : myFSProgressBar.Maximum;

      TimeSpan anEllapsedTime = DateTime.Now.Subtract(theStartTime);
      double aTimeCalculation = anEllapsedTime.Ticks * (myFSProgressBar.Maximum - myFSProgressBar.Value) / myFSProgressBar.Value;
      TimeSpan aTimeLeft = new TimeSpan((long)aTimeCalculation);
      if (anEllapsedTime.Days > 0)
        myFSProgressTextBlock.Text = String.Format("Time left: {0} days, {1} hours, {2} minutes", aTimeLeft.Days, aTimeLeft.Hours, aTimeLeft.Minutes);
      else
        myFSProgressTextBlock.Text = String.Format("Time left: {0} hours, {1} minutes, {2} seconds", aTimeLeft.Hours, aTimeLeft.Minutes, aTimeLeft.Seconds);

      Common.DoEvents();
    }

    private void VerifyFile(DomainManagement theDomainManagement, GatewayFilesystemNodeDetailed theGatewayFilesystemNodeDetailed)
    {
    }

    /// <summary>
    /// Returns all domains of the cluster's gateway. It returns null when no server's gateway
    /// responds or no domain management is available. It uses the same growing-limit loop as
    /// CountFiles: the first call asks for 1, and a larger reported total triggers a new call with
    /// that total.
    /// </summary>
    private List<GatewayDomain> GetGatewayDomains()
    {
      GatewayNode aGatewayNode = GetRespondingGatewayNode(myClusterNode);
      if (aGatewayNode == null)
      {
        return null;
      }

      DomainManagement aDomainManagement = myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
      if (aDomainManagement == null)
      {
        return null;
      }

      UInt32 aMaxCount = 0;
      UInt32 aGetDomainsCount = 1;
      List<GatewayDomain> aList = new List<GatewayDomain>();
      ManagementErrorCode anError = ManagementErrorCode.Timeout;

      do
      {
        aMaxCount = aGetDomainsCount;
        anError = aDomainManagement.GetDomains(aMaxCount, aList, out aGetDomainsCount);
      } while ((anError == ManagementErrorCode.None) && (aGetDomainsCount > aMaxCount));


      return aList;
    }

    /// <summary>
    /// Returns the gateway of the first server whose gateway management responds, or null when none
    /// does.
    /// </summary>
    private GatewayNode GetRespondingGatewayNode(ClusterNode theClusterNode)
    {
      foreach (ServerNode aServerNode in theClusterNode.ServerNodeList.Values)
      {
        if (aServerNode.GatewayNode.Management.IsResponding)
          return aServerNode.GatewayNode;
      }

      return null;
    }


    /// <summary>
    /// Opens the detail window for the double-clicked log row. Rows that are not a FailedLogItem,
    /// such as the id and parent pairs of the file-system pass, are ignored.
    /// </summary>
    private void OnLogRowDoubleClick(object theSender, MouseButtonEventArgs theE)
    {
      FailedLogItem aSelectedItem = myLogGridView.SelectedItem as FailedLogItem;
      if (aSelectedItem == null)
      {
        return;
      }

      new VerifyClusterInfoWindow(myClusterNode, myDebugManagement, aSelectedItem.FileID)
      {
        Owner = this
      }.ShowDialog();
    }

    /// <summary>
    /// Sets the shared cancel flag so any loop still pumping DoEvents stops; the path-resolution
    /// flag is not set.
    /// </summary>
    private void OnWindowClosed(object theSender, WindowPreviewClosedEventArgs theE)
    {
      myIsCanceling = true;
    }

    /// <summary>
    /// One row of the status grid. It has no change notification, so callers rebind the grid after
    /// setting its values.
    /// </summary>
    public class Results
    {
      private long myNumScannedFiles = 0;
      private long myNumFailedFiles = 0;
      private long myNumFailedRequests = 0;
      private int myScanTime = 0;
      private int myNumFolders = 0;

      public long ScannedFiles { get { return myNumScannedFiles; } set { myNumScannedFiles = value; } }
      public long FailedFiles { get { return myNumFailedFiles; } set { myNumFailedFiles = value; } }
      public long FailedRequests { get { return myNumFailedRequests; } set { myNumFailedRequests = value; } }
      public int ScanTimeMs { get { return myScanTime; } set { myScanTime = value; } }
      public int NumFolders { get { return myNumFolders; } set { myNumFolders = value; } }
    }
  }
}
