/*
 * Shows a confirmation dialog and then removes the chosen server nodes from a cluster. The
 * constructor stores the cluster and the selection, and shows one of three warning panels
 * according to the context. OnConfirmSelectionChanged enables the remove button only while the yes
 * item is selected. OnRemove then runs these steps in order: it drops the nodes from
 * ServerNodeList, writes new storage and/or gateway configs to powered-on nodes, unconfigures each
 * selected powered-on node, waits for those nodes to disappear from StatusMonitor, and reports the
 * result. All of this runs inside the click handler, with Common.DoEvents calls placed between the
 * blocking steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using TALDERIX.TALDERIXApp.ManagementAPI.Storage;
using ObjectStoreClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig;
using GatewayClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig;
using System.Windows.Markup;
using Telerik.Windows.Controls;

namespace Calbezo.Tools.BraroTix.UserControls
{
/// <summary>
/// Interaction logic for ConfirmRemoveNodeWindow.xaml
/// </summary>
  public partial class ConfirmRemoveNodeWindow : RadWindow
  {
    /// <summary>
    /// Tells the constructor which of the three warning panels to show.
    /// </summary>
    public enum RemoveContext
    {
      None,
      IsAllNodesSelected,
      IsAllNodesNotResponding,
    }
    /// <summary>
    /// OnRemove enumerates this sequence several times (Count, then ToArray), so it should yield
    /// the same nodes each time.
    /// </summary>
    private IEnumerable<ServerNode> mySelectedNodes = null;
    private ClusterNode myClusterNode = null;

    /// <summary>
    /// The fields are set before InitializeComponent. A context outside the three listed cases
    /// leaves the panels as the XAML sets them.
    /// </summary>
    internal ConfirmRemoveNodeWindow( ClusterNode theClusterNode, IEnumerable<ServerNode> theServerNodeList, RemoveContext removeContext )
    {
      myClusterNode = theClusterNode;
      mySelectedNodes = theServerNodeList;

      this.InitializeComponent();

      myBusyIndicator.IsBusy = false;
      myBusyIndicator.BusyContent = "";

      try
      {
        // Each known case leaves exactly one warning panel visible and collapses the other two.
        switch( removeContext )
        {
          case RemoveContext.None:
            myRetiredNodesWarning.Visibility = Visibility.Visible;
            myAllNodesWarning.Visibility = Visibility.Collapsed;
            myCrashedNodesWarning.Visibility = Visibility.Collapsed;
            break;

          case RemoveContext.IsAllNodesNotResponding:
            myRetiredNodesWarning.Visibility = Visibility.Collapsed;
            myAllNodesWarning.Visibility = Visibility.Collapsed;
            myCrashedNodesWarning.Visibility = Visibility.Visible;
            break;

          case RemoveContext.IsAllNodesSelected:
            myRetiredNodesWarning.Visibility = Visibility.Collapsed;
            myAllNodesWarning.Visibility = Visibility.Visible;
            myCrashedNodesWarning.Visibility = Visibility.Collapsed;
            break;
        }
      }
      catch( Exception e )
      {
        // The exception is only traced, so the window still opens even if a warning panel could
        // not be set.
        Trace.WriteLine( "[ConfirmRemoveNodeWindow::ConfirmRemoveNodeWindow] " + e );
      }
    }

    /// <summary>
    /// With an empty selection only the finally block runs. Any exception, including a failed
    /// config write, skips all remaining steps and puts its message into the progress text.
    /// </summary>
    private void OnRemove( object theSender, RoutedEventArgs theArgs )
    {
      try
      {
        // Both nodes are read before ServerNodeList changes. They are dereferenced at the config
        // writes only when the license includes storage or gateway, and they are null-checked
        // again near the end.
        ObjectStoreClusterNode aObjectStoreClusterNode = myClusterNode.ObjectStoreClusterNode;
        GatewayClusterNode aGatewayClusterNode = myClusterNode.GatewayClusterNode;

        if( mySelectedNodes.Count() > 0 )
        {
          // Hiding Remove and disabling the combo box and Close stops a second removal from
          // starting while this one runs. The finally block enables Close again.
          myRemoveButton.Visibility = Visibility.Hidden;
          myCloseButton.Visibility = Visibility.Visible;
          myConfirmComboBox.IsEnabled = false;
          myCloseButton.IsEnabled = false;
          myProgressText.Text = "Writing configuration...";
          myBusyIndicator.IsBusy = true;
          Common.DoEvents();

          // Remove nodes from view at once
          ServerNode[] aServerNodeArray = mySelectedNodes.ToArray();
          // The snapshot is taken before the removal below, so the selected nodes also receive the
          // new config. For example, with four nodes and one selected, config is sent to all four
          // powered-on nodes, while CreateClusterConfig is called only after the one node has left
          // ServerNodeList.
          ServerNode[] aAllServerNodeArray = myClusterNode.ServerNodeList.Values.ToArray();
          foreach( ServerNode aServerNode in aServerNodeArray )
          {
            // ServerNodeList is keyed by IPAddress.
            myClusterNode.ServerNodeList.Remove( aServerNode.IPAddress );
          }

          // Write new config to all nodes
          if( myClusterNode.License.ContainsStorage == true )
          {
            ObjectStoreClusterConfig aClusterConfig = aObjectStoreClusterNode.CreateClusterConfig();
            foreach( ServerNode aServerNode in aAllServerNodeArray )
            {
              // Powered-off nodes are skipped, but DoEvents still runs for each node.
              if( aServerNode.IsPowerOff == false )
              {
                Trace.WriteLine( "Writing config to storage node: " + aServerNode.Name + " NumServers=" + aClusterConfig.PrimaryServerNames.Length );
                ManagementErrorCode aError = aObjectStoreClusterNode.Cluster.SetClusterConfig( aServerNode.ServerName, aClusterConfig );
                if( aError != ManagementErrorCode.None )
                {
                  // The first failure aborts the whole removal. Nodes later in the array get no
                  // config, and no node is unconfigured.
                  throw new Exception( "Error setting storage cluster config: " + aServerNode.Name + " error: " + aError );
                }
              }
              Common.DoEvents();
            }
          }

          if( myClusterNode.License.ContainsGateway == true )
          {
            GatewayClusterConfig aClusterConfig = aGatewayClusterNode.CreateClusterConfig();
            foreach( ServerNode aServerNode in aAllServerNodeArray )
            {
              if( aServerNode.IsPowerOff == false )
              {
              Trace.WriteLine( "Writing config to gateway node: " +aServerNode.Name + " NumServers=" + aClusterConfig.PrimaryGatewayNames.Length );
              ManagementErrorCode aError = aGatewayClusterNode.Cluster.SetClusterConfig( aServerNode.ServerName, aClusterConfig );
              if( aError != ManagementErrorCode.None )
              {
                throw new Exception( "Error setting gateway cluster config: " + aServerNode.Name + "error: " + aError );
              }
            }
              Common.DoEvents();
            }
          }

          // Unconfigured nodes are tracked by management address, the key of StatusMonitor's
          // list, for the wait loop. Failures are tracked separately and are only reported, not
          // retried.
          List<long> aUnconfiguredGlobalServerNodeNameList = new List<long>();
          List<ServerNode> aFailedServerNodeNameList = new List<ServerNode>();
          foreach( ServerNode aServerNode in aServerNodeArray )
          {
            if( aServerNode.IsPowerOff == false )
            {
            myProgressText.Text = "Removing " + aServerNode.NodeName;
            Common.DoEvents();

            // Errors are collected instead of thrown, so one failing node does not stop the others
            // from being unconfigured.
            ManagementError mrszError = StatusMonitor.BootstrapManagement.UnconfigureNode( aServerNode.ServerName );
            if( mrszError.Code != ManagementErrorCode.None )
            {
              aFailedServerNodeNameList.Add( aServerNode );
              Trace.WriteLine( "Error removing node: " + aServerNode.Name + " error: " + mrszError.Message );
            }
            else
            {
              // Only nodes that unconfigured successfully have their config cleared and their
              // address added to the wait list.
              aServerNode.ClearConfig();
              aUnconfiguredGlobalServerNodeNameList.Add( aServerNode.IPAddress );
              Trace.WriteLine( "Removed node: " + aServerNode.Name + " OK" );
            }
          }
          }

          // Wait untill all servers has left the cluster
          bool aDone = false;
          // The loop ends when no unconfigured server is found by StatusMonitor, or when the wait
          // time limit is reached, polling every 50 ms. With an empty list it still runs once.
          Stopwatch aWaitStopwatch = Stopwatch.StartNew();
          // Each pass scans the list, sleeps 50 ms, and then checks the 60000 ms limit. A node
          // still present after about a minute ends the wait.
          while( aDone == false )
          {
            aDone = true;
            foreach( long aIPAddress in aUnconfiguredGlobalServerNodeNameList )
            {
              if( StatusMonitor.FindGlobalServerNode( aIPAddress ) != null )
              {
                aDone = false;
                break;
              }
            }
            Common.Sleep( 50 );
            if( ( aDone == false ) && ( aWaitStopwatch.ElapsedMilliseconds > 60000 ) )
            {
              Trace.WriteLine( "Timed out waiting for removed nodes to leave the cluster" );
              // A timeout is only traced. The rest of the method continues as if all nodes had
              // left.
              break;
            }
          }
          myProgressText.Text = "Removing...";

          // Remove from _myServerList
          foreach( ServerNode aServerNode in aServerNodeArray )
          {
            // The selected nodes were already removed earlier, so this pass only affects entries
            // re-added under the same address since then. Failed nodes are left as they are.
            if( aFailedServerNodeNameList.Contains( aServerNode ) == false )
            {
              myClusterNode.ServerNodeList.Remove( aServerNode.IPAddress );
            }
          }

          // Exactly one outcome applies: some nodes failed (a warning lists them), the cluster is
          // now empty (log out and reset), or nodes remain (trace only).
          if( aFailedServerNodeNameList.Count > 0 )
          {
            string s = "There was an error removing node(s):\n";
            foreach( ServerNode aServerNode in aFailedServerNodeNameList )
            {
              s += aServerNode.Name + "\n";
            }
            WarningWindow aWarningWindow = new WarningWindow( "Remove Nodes", "Error removing node(s)", s );
            aWarningWindow.Owner = Application.Current.MainWindow;
            aWarningWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aWarningWindow.ShowDialog();
          }
          else if( myClusterNode.ServerNodeList.Count == 0 )
          {
            // Waits 10 seconds before checking whether nodes reappeared. Reappearing nodes are
            // only traced and do not stop the logout.
            Common.Sleep( 10000 );
            // Check if nodes came back
            if( myClusterNode.ServerNodeList.Count > 0 )
            {
              Trace.WriteLine( "### " + myClusterNode.ServerNodeList.Count + " nodes came back after being removed" );
            }

            // A ConfigVersion of -1 is written to the published config of each cluster node that
            // exists.
            myClusterNode.IsLoggedIn = false;
            if( aGatewayClusterNode != null )
            {
              aGatewayClusterNode.ObjectStoreClusterNodeList.Clear();
              aGatewayClusterNode.PublishedConfig.ConfigVersion = -1;
            }
            if( aObjectStoreClusterNode != null )
            {
              aObjectStoreClusterNode.PublishedConfig.ConfigVersion = -1;
            }
          }
          else
          {
            Trace.WriteLine( "### " + myClusterNode.ServerNodeList.Count + " nodes left in the cluster" );
          }
          myBusyIndicator.IsBusy = false;
          myProgressText.Text = "Done";
        }
      }
      catch( Exception e )
      {
        myProgressText.Text = e.Message;
        Trace.WriteLine( "[ConfirmRemoveNodeWindow::OnRemove] " + e );
      }
      finally
      {
        // Runs on success and on failure, so the user can always close the dialog.
        myCloseButton.IsEnabled = true;
        myBusyIndicator.IsBusy = false;
      }
    }

    private void OnClose( object theSender, RoutedEventArgs theArgs )
    {
      this.Close();
    }

    /// <summary>
    /// The handler can run before the named elements are assigned, hence the null check.
    /// </summary>
    private void OnConfirmSelectionChanged( object theSender, SelectionChangedEventArgs theE )
    {
      if( ( myRemoveButton == null ) || ( myYesConfirm == null ) )
      {
        return;
      }
      // The remove button is enabled only while the yes item is the selected one.
      myRemoveButton.IsEnabled = myYesConfirm.IsSelected;
    }
  }
}
