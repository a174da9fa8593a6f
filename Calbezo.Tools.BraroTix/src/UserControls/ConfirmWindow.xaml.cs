/*
 * Shows a modal yes/no confirmation with a caller line and a message, and records which button
 * closed it in IsConfirm and IsCancel. The first and third constructors preselect myNoConfirm, and
 * ConfirmSelectionChanged enables the confirm button only while myYesConfirm is selected. The
 * second constructor hides that combo box, sets custom button texts and enables the confirm button
 * directly. The third also shows a check box, whose state the caller reads through
 * CheckBoxIsChecked after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;


namespace Calbezo.Tools.BraroTix.UserControls
{
    public partial class ConfirmWindow : RadWindow
    {
        /// <summary>
        /// Only OnConfirm sets this to true. It stays false if the window is closed any other way,
        /// so a false value does not mean the cancel button was pressed.
        /// </summary>
        public bool IsConfirm;

        /// <summary>
        /// Only OnCancel sets this to true. Like IsConfirm, it stays false when the window is
        /// closed without either button.
        /// </summary>
        public bool IsCancel;

        internal bool IsYes
        {
            get
            {
                return IsConfirm;
            }
        }


        internal bool IsNo
        {
            get
            {
                return IsCancel;
            }
        }


        internal bool CheckBoxIsChecked
        {
            get
            {
                return myCheckBox.IsChecked.Value;
            }
        }


        public ConfirmWindow(string theHeader, string theCaller, string theMessage)
        {
            InitializeComponent();
            Header = theHeader;
            myCaller.Text = theCaller;
            myConfirmText.Text = theMessage;
            myCheckBox.Content = "";
            myCheckBox.Visibility = Visibility.Hidden;

            myNoConfirm.IsSelected = true;
        }


        public ConfirmWindow(string theHeader, string theCaller, string theMessage, string theYesText, string theNoText)
        {
            InitializeComponent();
            Header = theHeader;
            myCaller.Text = theCaller;
            myConfirmText.Text = theMessage;
            myConfirmComboBox.Visibility = Visibility.Hidden;
            myConfirmButton.Content = theYesText;
            myCancelButton.Content = theNoText;
            myCheckBox.Content = "";
            myCheckBox.Visibility = Visibility.Hidden;
            myConfirmButton.IsEnabled = true;
        }


        public ConfirmWindow(string theHeader, string theCaller, string theMessage, string theCheckBoxMessage, bool theCheckBoxIsChecked, bool theCheckBoxIsEnabled)
        {
            InitializeComponent();
            Header = theHeader;
            myCaller.Text = theCaller;
            myConfirmText.Text = theMessage;
            myCheckBox.Content = theCheckBoxMessage;
            myCheckBox.Visibility = Visibility.Visible;
            myCheckBox.IsChecked = theCheckBoxIsChecked;
            myCheckBox.IsEnabled = theCheckBoxIsEnabled;

            myNoConfirm.IsSelected = true;
        }


        private void OnConfirm(object theSender, RoutedEventArgs theE)
        {
            IsConfirm = true;
            IsCancel = false;
            Close();
        }


        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            IsConfirm = false;
            IsCancel = true;
            Close();
        }


        /// <summary>
        /// The null checks cover the handler running while these fields are still unassigned. Any
        /// selection other than myYesConfirm, including myNoConfirm, disables the confirm button.
        /// </summary>
        private void ConfirmSelectionChanged(object theSender, SelectionChangedEventArgs theE)
        {
            if (myYesConfirm != null && myYesConfirm.IsSelected)
            {
                myConfirmButton.IsEnabled = true;
                return;
            }

            if (myConfirmButton != null)
            {
                myConfirmButton.IsEnabled = false;
            }
        }
    }
}
