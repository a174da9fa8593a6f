/*
 * A dialog for choosing which domain members belong to a file share. It keeps two observable
 * collections, bound to the two list boxes, and moves members between them: toward the share, a
 * GatewayDomainMember is wrapped in a new FileShareUserPermissionsViewModel, and back out, its
 * DomainMember is unwrapped. GetResult hands back the share collection as it stands. Cancel only
 * sets DialogResult to false, so any moves made before cancelling are still in it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Telerik.Windows.Controls;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class AssignFileShareUsersControl : RadWindow
    {
        private ObservableCollection<FileShareUserPermissionsViewModel> myShareUsers;
        private ObservableCollection<GatewayDomainMember> myAllUsers;

        public AssignFileShareUsersControl( IEnumerable<GatewayDomainMember> theAllDomainUsers
                                          , IEnumerable<FileShareUserPermissionsViewModel> theFileShareUsers)
        {
            // Both inputs are copied into new collections, so moves here don't alter the caller's
            // sequences. The items themselves are shared.
            myShareUsers = new ObservableCollection<FileShareUserPermissionsViewModel>(theFileShareUsers);
            myAllUsers = new ObservableCollection<GatewayDomainMember>(theAllDomainUsers);

            InitializeComponent();

            myAllUsersListBox.ItemsSource  = myAllUsers;
            myShareUsersListBox.ItemsSource = myShareUsers;
        }

        /// <summary>
        /// Returns the live collection, not a copy, so it reflects the final state once the dialog
        /// closes.
        /// </summary>
        public IEnumerable<FileShareUserPermissionsViewModel> GetResult()
        {
            return myShareUsers;
        }


        /// <summary>
        /// Moves only the single selected item. A double-click with nothing selected does nothing.
        /// </summary>
        private void OnDomainUserMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var member = myAllUsersListBox.SelectedItem as GatewayDomainMember;
            if (member == null)
            {
                return;
            }
            var shareUser = new FileShareUserPermissionsViewModel(member);

            myShareUsers.Add(shareUser);
            myAllUsers.Remove(member);
        }

        private void OnMoveToFileShare(object theSender, RoutedEventArgs theE)
        {
            // Selections are gathered first and the collections are changed afterwards. Removing
            // an item from a bound collection also changes SelectedItems, which the loop is still
            // enumerating.
            var members = new List<GatewayDomainMember>();
            var shareUsers = new List<FileShareUserPermissionsViewModel>();
            foreach (var selectedItem in myAllUsersListBox.SelectedItems)
            {
                var member = selectedItem as GatewayDomainMember;
                var shareUser = new FileShareUserPermissionsViewModel(member);

                shareUsers.Add(shareUser);
                members.Add(member);
            }

            shareUsers.ForEach(u => myShareUsers.Add(u));
            members.ForEach(m => myAllUsers.Remove(m));
        }

        private void OnRemoveFromfileShare(object theSender, RoutedEventArgs theE)
        {
            var members = new List<GatewayDomainMember>();
            var shareUsers = new List<FileShareUserPermissionsViewModel>();
            foreach (var selectedItem in myShareUsersListBox.SelectedItems)
            {
                var shareUser = selectedItem as FileShareUserPermissionsViewModel;
                if (shareUser != null)
                {
                    var member = shareUser.DomainMember;

                    shareUsers.Add(shareUser);
                    members.Add(member);
                }
            }

            // Only the member goes back to the all-users list and the wrapper is dropped. Moving
            // the member in again creates a fresh wrapper.
            members.ForEach(m => myAllUsers.Add(m));
            shareUsers.ForEach(u=>myShareUsers.Remove(u));
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            DialogResult = false;
            Close();
        }

        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            DialogResult = true;
            Close();
        }
    }
}
