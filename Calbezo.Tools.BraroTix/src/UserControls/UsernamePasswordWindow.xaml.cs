/*
 * Collects a username and password in a modal window. Each change copies the value into the public
 * Username or Password field, and the OK button is enabled only while both are non-blank. IsOk is
 * true only when OK closed the window.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class UsernamePasswordWindow : RadWindow
    {
        public string Username;

        public string Password;

        public bool IsOk;


        public UsernamePasswordWindow(string theWindowTitle, string theHeader)
        {
            InitializeComponent();
            Header = theWindowTitle;
            myHeader.Text = theHeader;
        }


        /// <summary>
        /// Unlike the other constructor, this one leaves the window Header unset.
        /// </summary>
        public UsernamePasswordWindow(string theHeader)
        {
            InitializeComponent();
            myHeader.Text = theHeader;
        }


        private void OnUsernameChanged(object theSender, TextChangedEventArgs theE)
        {
            Username = myUsernameTextBox.Text;
            // For example, a username of only spaces keeps OK disabled with any password, though
            // Username still receives the spaces.
            myOkButton.IsEnabled = !string.IsNullOrWhiteSpace(myUsernameTextBox.Text) && !string.IsNullOrWhiteSpace(myPasswordTextBox.Password);
        }


        private void OnPasswordChanged(object theSender, RoutedEventArgs theE)
        {
            Password = myPasswordTextBox.Password;
            myOkButton.IsEnabled = !string.IsNullOrWhiteSpace(myUsernameTextBox.Text) && !string.IsNullOrWhiteSpace(myPasswordTextBox.Password);
        }


        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            IsOk = true;
            Close();
        }


        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            IsOk = false;
            Close();
        }
    }
}
