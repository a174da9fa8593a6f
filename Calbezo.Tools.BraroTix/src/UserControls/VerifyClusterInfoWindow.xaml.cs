/*
 * Shows what each online object store server reports about one file id, and lets the user ask
 * those servers to synchronize it. Refresh runs once from the constructor and again on each
 * refresh click. It gathers the addresses of responding, Online object store nodes, calls
 * GetFileInfo on the debug manager, turns each result into a FileInformation row and rebinds the
 * grid. OnSynchronize builds the same public address list and passes it to Synchronize for the
 * same file id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TALDERIX.TALDERIXApp.ManagementAPI;
using static TALDERIX.TALDERIXApp.ManagementAPI.Management;
using TALDERIX.TALDERIXApp.ManagementAPI.Debug;
using Calbezo.Tools.BraroTix.Classes;
using Calbezo.Tools.BraroTix.Properties;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Interaction logic for VerifyClusterInfoWindow.xaml
    /// </summary>
    public partial class VerifyClusterInfoWindow : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// The cluster, debug manager and file id are fixed by the constructor and reused by every
        /// refresh and synchronize.
        /// </summary>
        ClusterNode myClusterNode;
        DebugManagement myDebugManager;
        Guid myFileId;
        /// <summary>
        /// A single list instance is cleared and refilled on each successful refresh and stays
        /// bound to the grid.
        /// </summary>
        List<FileInformation> myFileInfoList;

        internal VerifyClusterInfoWindow(ClusterNode theClusterNode, DebugManagement theDebugManager, Guid theFileId)
        {
            myClusterNode = theClusterNode;
            myDebugManager = theDebugManager;
            myFileId = theFileId;
            myFileInfoList = new List<FileInformation>();

            InitializeComponent();

            myHeader.Text = theFileId.ToString();

            // The grid is filled as soon as the window is built, before the user clicks anything.
            Refresh(theFileId);
        }

        void OnRefresh(object theSender, RoutedEventArgs theE)
        {
            Refresh(myFileId);
        }

        /// <summary>
        /// Queries only servers whose object store is responding and Online. The public and
        /// private address lists are filled together, so the same index refers to the same server.
        /// </summary>
        void Refresh(Guid theFileId)
        {
            // Public and private address lists are built side by side, one entry of each per
            // qualifying server.
            List<Int32> lIpList = new List<Int32>();
            List<Int32> lPrivateIpList = new List<Int32>();

            foreach (ServerNode lServerNode in myClusterNode.ServerNodeList.Values)
            {
                // Every server in the cluster is expected to have an ObjectStoreNode, since it is
                // dereferenced here without a null check.
                if (lServerNode.ObjectStoreNode.Management.IsResponding &&
                    lServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online)
                {
                    lIpList.Add((Int32)lServerNode.ServerName);
                    lPrivateIpList.Add((Int32)lServerNode.PrivateServerName);
                }
            }

            // Filled by GetFileInfo with one entry per key.
            Dictionary<Int32, TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> lFileInfoList = new Dictionary<int, TALDERIX.TALDERIXApp.ManagementAPI.FileInfo>();

            if (myDebugManager.GetFileInfo(theFileId, lIpList, lPrivateIpList, lFileInfoList, true) == ManagementErrorCode.None)
            {
                // The list is cleared only when GetFileInfo returns None. On any other result the
                // grid keeps the rows from the previous refresh.
                myFileInfoList.Clear();

                foreach (KeyValuePair<Int32, TALDERIX.TALDERIXApp.ManagementAPI.FileInfo> kvp in lFileInfoList)
                {
                    FileInformation lNewFileInfo = new FileInformation(
                        theFileId,
                        kvp.Value.ServerIP, 
                        kvp.Value.Size,
                        kvp.Value.Coding,
                        kvp.Value.CreateDate,
                        kvp.Value.ModifyDate,
                        kvp.Value.Attributes,
                        kvp.Value.State,
                        kvp.Value.MaxCopies,
                        0,
                        kvp.Value.VersionNumber,
                        kvp.Value.ServerNames);

                        myFileInfoList.Add(lNewFileInfo);
                }

                myGridView.ItemsSource = myFileInfoList;
                // Rebind is needed because ItemsSource is set to the same list instance whose
                // contents just changed.
                myGridView.Rebind();
            }
        }

        /// <summary>
        /// Uses the same server filter as Refresh, but passes only the public addresses.
        /// </summary>
        void OnSynchronize(object theSender, RoutedEventArgs theE)
        {
            List<Int32> lIpList = new List<Int32>();

            foreach (ServerNode lServerNode in myClusterNode.ServerNodeList.Values)
            {
                if (lServerNode.ObjectStoreNode.Management.IsResponding &&
                    lServerNode.ObjectStoreNode.Management.NodeState == NodeState.Online)
                {
                    lIpList.Add((Int32)lServerNode.ServerName);
                }
            }

            myDebugManager.Synchronize(myFileId, lIpList);
        }

        private void OnWindowClosed(object theSender, Telerik.Windows.Controls.WindowPreviewClosedEventArgs theE)
        {
        }
    }
}
