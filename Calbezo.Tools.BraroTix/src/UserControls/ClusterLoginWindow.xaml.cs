/*
 * A modal password dialog with two modes: entering an existing cluster password, or setting a new
 * one with a confirmation box and strength rules. The caller shows it, then reads IsCanceled, and
 * on success Value (ASCII bytes) and Password.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Runtime.InteropServices;

using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ClusterLoginWindow : RadWindow
    {
        /// <summary>
        /// When true, OK stays disabled until every strength rule holds and the confirmation
        /// matches.
        /// </summary>
        private bool mySetNewPassword;

        /// <summary>
        /// The header text depends on the mode, and the call chains to the three-argument
        /// constructor.
        /// </summary>
        public ClusterLoginWindow(string theTitle, bool theSetNewPassword)
            : this(theTitle, theSetNewPassword ? "Set cluster password" : "Enter your cluster password", theSetNewPassword)
        {
        }

        /// <summary>
        /// Encoding.ASCII turns any non-ASCII character into '?', so Value can differ from the
        /// typed text.
        /// </summary>
        public byte[] Value;
        public string Password;

        public ClusterLoginWindow(string theTitle, string theHeader, bool theSetNewPassword)
        {
            InitializeComponent();

            Header = theTitle;
            mySetNewPassword = theSetNewPassword;
            myPassword.Focus();
            // OK starts disabled and is only re-evaluated in OnPasswordChanged.
            myOkButton.IsEnabled = false;
            CheckCapsLockStatus();
            if (theSetNewPassword)
            {
                myHeaderLabel.Text = theHeader;
                myPasswordConfirmLabel.Visibility = myPasswordConfirm.Visibility = Visibility.Visible;
            }
            else
            {
                myHeaderLabel.Text = theHeader;
                myPasswordConfirmLabel.Visibility = myPasswordConfirm.Visibility = 
                    myPasswordValidateStackPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Starts true, so closing the window any other way than OK reads as a cancel.
        /// </summary>
        public bool IsCanceled = true;

        private void CheckCapsLockStatus()
        {
            myCapsLockWarning.Visibility = Keyboard.IsKeyToggled(Key.CapsLock) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            IsCanceled = false;
            // Value is assigned before the match check, so after a mismatch it holds the typed
            // bytes while IsCanceled is back to true.
            Value = System.Text.Encoding.ASCII.GetBytes(myPassword.Password);
            if (myPasswordConfirm.Visibility == Visibility.Visible &&
                myPasswordConfirm.Password != myPassword.Password)
            {
                new WarningWindow(Header.ToString(), 
                    myHeaderLabel.Text,
                    "The two passwords do not match.") { 
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Owner = this }.ShowDialog();
                IsCanceled = true;
                return;
            }
            Password = myPassword.Password;

            Close();
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            IsCanceled = true;
            Close();
        }

        private void OnPasswordKeyDown(object theSender, KeyEventArgs theE)
        {
            // Enter acts as OK only when the button is enabled, which keeps the strength gate.
            if (theE.Key == Key.Return && myOkButton.IsEnabled)
            {
                OnOk(theSender, theE);
            }
            CheckCapsLockStatus();
        }

        private void OnPasswordChanged(object theSender, RoutedEventArgs theE)
        {
            string password = myPassword.Password;
            bool isValidLength = password.Length >= 8;
            // Both lookaheads must match somewhere in the text. "Abcdef1!" has eight characters,
            // lower and upper case, a digit and '!', so every rule turns green.
            bool isValidUpperLower = Regex.IsMatch(password, @"(?=.*?[a-z])(?=.*?[A-Z])");
            bool isValidNumber = Regex.IsMatch(password, @"(?=.*?[0-9])");
            bool isValidSpecial = Regex.IsMatch(password, @"(?=.*?[!@#$%^&*()_+\-=\[\]{};':""\\|,.<>\/?])");
            bool isValidConfirm = myPasswordConfirm.Password == password;

            myLengthChar.Foreground = isValidLength ? Common.CalbezoGreen : Common.White;
            myUpperLowerChar.Foreground = isValidUpperLower ? Common.CalbezoGreen : Common.White;
            myNumberChar.Foreground = isValidNumber ? Common.CalbezoGreen : Common.White;
            mySpecialChar.Foreground = isValidSpecial ? Common.CalbezoGreen : Common.White;

            // In entry mode OK is enabled after any change, even one that empties the box.
            myOkButton.IsEnabled = !mySetNewPassword || (
                isValidLength && isValidUpperLower && isValidNumber && isValidSpecial && isValidConfirm);
        }
    }
}
