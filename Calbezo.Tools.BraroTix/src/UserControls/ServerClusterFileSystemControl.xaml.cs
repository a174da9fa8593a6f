/*
 * Shows a licensed cluster's gateway file systems as a tree: one root item per domain that has a
 * root entry, with the folders under an item listed from the gateway the first time the item is
 * selected. InvokeUpdate sets myClusterNode, which GetDomains, ListFolders and OnEnvelope all
 * read, so it has to run before them. The selection sets myCurrentFileSystemItem, which enables
 * the envelope button. OnEnvelope then reads that folder's properties through the cluster's first
 * server. Each tree item carries its FileSystemNode as both Header and Tag.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Calbezo.Tools.BraroTix.Classes;
    using TALDERIX.TALDERIXApp.ManagementAPI;
    using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Interaction logic for ServerClusterFileSystemControl.xaml
    /// </summary>
    public partial class ServerClusterFileSystemControl : UserControl
    {
        #region Constructor and public methods

        public ServerClusterFileSystemControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passed to InvokeUpdate and called instead of building the tree when the cluster has no
        /// file system and the tab is visible.
        /// </summary>
        internal delegate void ActivateFsWizard();

        /// <summary>
        /// Set by ServerClusterControl when the number of file systems changes; the next update
        /// then rebuilds the tree.
        /// </summary>
        internal bool ForceRedraw
        {
            // Stays set until InvokeUpdate rebuilds the tree, including across updates that return
            // early to start the wizard.
            set { this.myForceRedraw = value; }
        }

        /// <summary>
        /// With no file system and the tab on screen the wizard is started. Otherwise the tree is
        /// rebuilt only for a new cluster or a forced redraw, so the selection survives the timer's
        /// updates. A failure is only traced.
        /// </summary>
        internal void InvokeUpdate(ClusterNode theClusterNode, ActivateFsWizard theActivateFsWizardDelegate, bool theForceRedraw)
        {
            try
            {
                this.myFileSystemHeader.Text = theClusterNode.Name;
                // Only while the tab is on screen, so a forced redraw behind another tab does not
                // switch to the wizard.
                if (theClusterNode.NumFileSystem == 0 && this.IsVisible)
                {
                    theActivateFsWizardDelegate();
                    return;
                }
                // Either flag forces a rebuild; the same cluster with both flags false returns
                // here and keeps the tree and its selection.
                if (theClusterNode == this.myClusterNode && !theForceRedraw && !this.myForceRedraw)
                {
                    return;
                }
                // Set before GetDomains and ListFolders, which reach the cluster's domain
                // management through this field.
                this.myClusterNode = theClusterNode;
                this.myForceRedraw = false;

                // The old items, their selected node and their policies are dropped together, so
                // the envelope button stays off until a new item is selected.
                this.myFileSystemTreeView.Items.Clear();
                this.myCurrentFileSystemItem = null;
                this.myEnvelopeButton.IsEnabled = false;
                this.myPolicies.Clear();

                List<GatewayDomain> theDomains = this.GetDomains();
                foreach (GatewayDomain theDomain in theDomains)
                {
                    // Guid.Empty with a count of 1 asks for the domain's root entry only;
                    // ListFolders makes a single call for a root, and a domain with no root entry
                    // is skipped.
                    List<GatewayFilesystemNode> theRootList = this.ListFolders(theDomain.DomainId, Guid.Empty, 1);
                    if (theRootList.Count == 0)
                    {
                        continue;
                    }

                    FileSystemRoot theRoot = new FileSystemRoot();
                    theRoot.StorageCluster = theDomain.StorageCluster;
                    theRoot.DomainID = theDomain.DomainId;
                    // The root entry's Id becomes the root node's ID, which the selection handler
                    // passes as the parent when it lists that node's folders.
                    theRoot.RootID = theRootList[0].Id;
                    theRoot.Enable = true;
                    theRoot.DomainFlags = theDomain.Flags;
                    this.myFileSystemTreeView.Items.Add(this.CreateItem(new FileSystemNode(theDomain.Name, FileSystemNodeType.Root, null, theRoot.RootID, theRoot), theRootList[0]));
                }
            }
            catch (Exception theException)
            {
                Trace.WriteLine("[ServerClusterFileSystemControl::InvokeUpdate] " + theException);
            }
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Rebuilt with the tree: cleared in InvokeUpdate and filled by CreateItem for each node
        /// with a policy, including folders added on selection.
        /// </summary>
        internal List<Policy> myPolicies = new List<Policy>();

        /// <summary>
        /// Node of the selected tree item, or null; it enables the envelope button and names the
        /// folder that OnEnvelope reads.
        /// </summary>
        internal FileSystemNode myCurrentFileSystemItem = null;

        #endregion

        #region Private members

        private ClusterNode myClusterNode;

        private bool myForceRedraw;

        #endregion

        #region Private methods

        /// <summary>
        /// Asks again with the count the gateway reports until every domain fits.
        /// </summary>
        private List<GatewayDomain> GetDomains()
        {
            DomainManagement theDomainManagement = this.myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
            List<GatewayDomain> theDomains = new List<GatewayDomain>();
            UInt32 theMaxCount = 0;
            UInt32 theCount = 1;
            ManagementErrorCode theError;
            // The first call asks for one domain and gets back the total count, so 3 domains lead
            // to a second call with a maximum of 3, which fits and ends the loop. The list is
            // cleared before each call so that a repeated call does not add to the first one.
            do
            {
                theMaxCount = theCount;
                theDomains.Clear();
                theError = theDomainManagement.GetDomains(theMaxCount, theDomains, out theCount);
            } while ((theError == ManagementErrorCode.None) && (theCount > theMaxCount));

            // On failure the error is only traced, and the list is returned as the last call left
            // it, so the caller builds fewer or no root items.
            if (theError != ManagementErrorCode.None)
            {
                Trace.WriteLine("[ServerClusterFileSystemControl::GetDomains] " + theError);
            }
            return theDomains;
        }

        /// <summary>
        /// Lists the entries under theParentId; Guid.Empty gives the file system's root.
        /// </summary>
        private List<GatewayFilesystemNode> ListFolders(Guid theDomainId, Guid theParentId, UInt32 theMaxCount)
        {
            DomainManagement theDomainManagement = this.myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement();
            List<GatewayFilesystemNode> theList = new List<GatewayFilesystemNode>();
            UInt32 theCount = theMaxCount;
            ManagementErrorCode theError;
            // For a folder, asking for 64 of 100 entries returns a count of 100 and leads to a
            // second call with 100; a root query is never repeated.
            do
            {
                theMaxCount = theCount;
                theList.Clear();
                theError = theDomainManagement.ListDomainFilesystem(theDomainId, theParentId, theMaxCount, theList, out theCount);
            } while ((theError == ManagementErrorCode.None) && (theCount > theMaxCount) && (theParentId != Guid.Empty));

            if (theError != ManagementErrorCode.None)
            {
                Trace.WriteLine("[ServerClusterFileSystemControl::ListFolders] " + theError);
            }
            return theList;
        }

        /// <summary>
        /// A node that carries a policy also gets its Policy, which joins myPolicies.
        /// </summary>
        private RadTreeViewItem CreateItem(FileSystemNode theNode, GatewayFilesystemNode theGatewayNode)
        {
            // Copies the gateway's export and policy flags to the node; HasExport is kept as
            // HasFileShare.
            theNode.HasFileShare = theGatewayNode.HasExport;
            theNode.HasPolicy = theGatewayNode.HasPolicy;
            if (theNode.HasPolicy)
            {
                theNode.Policy = new Policy(theNode.FileSystemRoot.DomainID, theNode);
                this.myPolicies.Add(theNode.Policy);
            }
            return new RadTreeViewItem() { Header = theNode, Tag = theNode };
        }

        /// <summary>
        /// The folders under the selected item are listed the first time it is selected.
        /// </summary>
        private void OnFileSystemTreeViewSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            try
            {
                RadTreeViewItem theItem = this.myFileSystemTreeView.SelectedItem as RadTreeViewItem;
                this.myCurrentFileSystemItem = (theItem == null) ? null : theItem.Tag as FileSystemNode;
                this.myEnvelopeButton.IsEnabled = this.myCurrentFileSystemItem != null;
                // An item that already has children was listed before. An item whose listing found
                // no directory stays empty and is listed again the next time it is selected.
                if (this.myCurrentFileSystemItem == null || theItem.Items.Count > 0)
                {
                    return;
                }

                foreach (GatewayFilesystemNode theFolder in this.ListFolders(this.myCurrentFileSystemItem.FileSystemRoot.DomainID, this.myCurrentFileSystemItem.ID, 64))
                {
                    // Only directories become child items; other entry types are left out of the
                    // tree.
                    if (theFolder.Type == GatewayFilesystemNodeType.Directory)
                    {
                        theItem.Items.Add(this.CreateItem(new FileSystemNode(theFolder.Name, FileSystemNodeType.Directory, this.myCurrentFileSystemItem, theFolder.Id, this.myCurrentFileSystemItem.FileSystemRoot), theFolder));
                    }
                }
                theItem.IsExpanded = true;
            }
            catch (Exception theException)
            {
                Trace.WriteLine("[ServerClusterFileSystemControl::OnFileSystemTreeViewSelectionChanged] " + theException);
            }
        }

        /// <summary>
        /// Opens the envelope of the selected folder, read through the first server of the cluster.
        /// </summary>
        private void OnEnvelope(object theSender, RoutedEventArgs theE)
        {
            try
            {
                if (this.myCurrentFileSystemItem == null)
                {
                    return;
                }

                // Stays 0 when the cluster has no server, and the request is then made with 0.
                UInt32 thePrivateServerName = 0;
                // Locked like the other readers of ServerNodeList, since the main window's update
                // thread uses the same list.
                lock (this.myClusterNode.ServerNodeList)
                {
                    if (this.myClusterNode.ServerNodeList.Count > 0)
                        thePrivateServerName = this.myClusterNode.ServerNodeList.First().Value.PrivateServerName;
                }

                GatewayFilesystemNodeDetailed theDetailed;
                ManagementErrorCode theError = this.myClusterNode.GatewayClusterNode.Cluster.GetDomainManagement().GetFileProperties(this.myCurrentFileSystemItem.ID, thePrivateServerName, out theDetailed);
                // A failure is shown in a warning window under the cluster's name, and the
                // envelope is not opened.
                if (theError != ManagementErrorCode.None)
                {
                    new WarningWindow(this.myClusterNode.Name, "Envelope", theError.ToString()) { Owner = Application.Current.MainWindow }.ShowDialog();
                    return;
                }

                new EnvelopeWindow(this.myClusterNode, theDetailed) { Owner = Application.Current.MainWindow }.ShowDialog();
            }
            catch (Exception theException)
            {
                Trace.WriteLine("[ServerClusterFileSystemControl::OnEnvelope] " + theException);
            }
        }

        #endregion
    }
}
