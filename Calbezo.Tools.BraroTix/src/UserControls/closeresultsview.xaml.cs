/*
 * Holds small data holders and dialog windows for a results view. TopologyItem pairs two integers,
 * and TopologySummary pairs a dictionary with a group count. FailedLogItem turns one validation
 * result into properties for display: a severity derived from the status, and a " | "-joined
 * string of server IP addresses. WarningWindow and InfoWindow each show a title, header and detail
 * text and close on OK, Escape or Return. InputWindow edits one string and leaves the outcome in
 * IsCanceled and Value, which callers read after it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using System.Net;
using System.IO.Compression;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using System.ComponentModel;
using System.Net.Sockets;


namespace Calbezo.Tools.BraroTix.UserControls
{
    internal class TopologyItem
    {
        internal int myServerName;
        internal int myGroupIndex;


        internal TopologyItem(int theServerName, int theGroupIndex)
        {
            myServerName = theServerName;
            myGroupIndex = theGroupIndex;
        }
    }
    
    internal class TopologySummary
    {
        internal Dictionary<int, int> myTopologyItems;
        internal int myNumGroupIndex;

        internal TopologySummary(Dictionary<int, int> theTopologyItemList, int theNumGroupIndex)
        {
            myTopologyItems = theTopologyItemList;
            myNumGroupIndex = theNumGroupIndex;
        }

    }

    /// <summary>
    /// Path is the only property with a setter; every other property is fixed by the constructor.
    /// </summary>
    public class FailedLogItem
    {
        private FailedLogType myType;
        private Guid myFileId;
        private Guid myParentId;
        private bool myParentExists;
        private FileCoding myFileCoding;
        private ValidateStatus myValidateStatus;
        /// <summary>
        /// The int array is kept only for GetMentionedServerNames, while the display string in the
        /// next field is built from the IP addresses passed in, not from these values.
        /// </summary>
        private int[] myMentionedServerNames;
        private string myMentionedServerNamesStr;
        /// <summary>
        /// Size and modified date are set only by the nine-argument constructor; the seven-argument
        /// one leaves them at 0 and default(DateTime).
        /// </summary>
        private UInt64 mySize;
        private DateTime myModifiedDate;
        private string myPath;

        public String Type
        {
            get
            {
                return myType.ToString();
            }
        }

        public Guid FileID
        {
            get
            {
                return myFileId;
            }
        }

        public Guid ParentID
        {
            get
            {
                return myParentId;
            }
        }

        /// <summary>
        /// The attribute gives this property the display name PID wherever DisplayName metadata is
        /// read.
        /// </summary>
        [DisplayName("PID")]
        public bool ParentExists
        {
            get
            {
                return myParentExists;
            }
        }

        public UInt64 Size
        {
            get
            {
                return mySize;
            }
        }

        public String Coding
        {
            get
            {
                return myFileCoding.ToString();
            }
        }

        public String Error
        {
            get
            {
                return myValidateStatus.ToString();
            }
        }

        public String MentionedServerNames
        {
            get
            {
                return myMentionedServerNamesStr;
            }
        }

        public String Path
        {
            get
            {
                return myPath;
            }
            set
            {
                myPath = value;
            }
        }

        public FailedLogItem(Guid theFileId, Guid theParentId, bool theParentExists, FileCoding theFileCoding, int[] theMentionedServerNames, IPAddress[] theMentionedServerIP, ValidateStatus theValidateStatus)
        {
            // NotDispersed, UnknownCoding and TooManyCopies become Warning; every other status, OK
            // included, becomes Error in this constructor.
            myType = (theValidateStatus == ValidateStatus.NotDispersed
                || theValidateStatus == ValidateStatus.UnknownCoding
                || theValidateStatus == ValidateStatus.TooManyCopies)
                ? FailedLogType.Warning
                : FailedLogType.Error;
            myFileId = theFileId;
            myParentId = theParentId;
            myParentExists = theParentExists;
            myFileCoding = theFileCoding;
            myValidateStatus = theValidateStatus;
            myMentionedServerNames = theMentionedServerNames;
            myMentionedServerNamesStr = String.Empty;
            for (int i = 0; i < theMentionedServerIP.Length; i++)
            {
                myMentionedServerNamesStr += myMentionedServerNamesStr.Length > 0
                    ? (" | " + theMentionedServerIP[i])
                    : theMentionedServerIP[i].ToString();
            }
        }

        public FailedLogItem(Guid theFileId, Guid theParentId, bool theParentExists, FileCoding theFileCoding, ulong theSize, DateTime theModifiedDate, int[] theMentionedServerNames, IPAddress[] theMentionedServerIP, ValidateStatus theValidateStatus)
        {
            // Error is the default, then Warning statuses override it, then OK overrides it with
            // Ok; the three-way result matches the other constructor except for OK.
            myType = FailedLogType.Error;
            if (theValidateStatus == ValidateStatus.NotDispersed
                || theValidateStatus == ValidateStatus.UnknownCoding
                || theValidateStatus == ValidateStatus.TooManyCopies)
            {
                myType = FailedLogType.Warning;
            }
            if (theValidateStatus == ValidateStatus.OK)
            {
                myType = FailedLogType.Ok;
            }
            myFileId = theFileId;
            myParentId = theParentId;
            myParentExists = theParentExists;
            myFileCoding = theFileCoding;
            myValidateStatus = theValidateStatus;
            myMentionedServerNames = theMentionedServerNames;
            myMentionedServerNamesStr = String.Empty;
            mySize = theSize;
            myModifiedDate = theModifiedDate;
            // Builds the same " | "-joined address string as the other constructor.
            for (int i = 0; i < theMentionedServerIP.Length; i++)
            {
                myMentionedServerNamesStr += myMentionedServerNamesStr.Length > 0
                    ? (" | " + theMentionedServerIP[i])
                    : theMentionedServerIP[i].ToString();
            }
        }


        /// <summary>
        /// Returns the array reference held by the item, so changes made by the caller show through
        /// here.
        /// </summary>
        public int[] GetMentionedServerNames()
        {
            return myMentionedServerNames;
        }

    }
    /// <summary>
    /// Interaction logic for WarningWindow.xaml
    /// </summary>
    public partial class WarningWindow : RadWindow
    {

        public WarningWindow(string theTitle, string theHeader, string theDetail)
        {
            InitializeComponent();
            // The window's Header gets the title, while the header argument goes into the body
            // label.
            Header = theTitle;
            myHeaderLabel.Text = theHeader; 
            myInfoLabel.Text = theDetail;
        }


        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            Close();
        }

        private void OnKeyDown(object theSender, KeyEventArgs theE)
        {
            // Marking the key as handled stops it from being processed further before the window
            // closes.
            if (theE.Key == Key.Escape || theE.Key == Key.Return)
            {
                theE.Handled = true;
                Close();
            }
        }
    }



    /// <summary>
    /// Interaction logic for InfoWindow.xaml
    /// </summary>
    public partial class InfoWindow : RadWindow
    {

        public InfoWindow(string theTitle, string theHeader, string theDetail)
        {
            InitializeComponent();
            Header = theTitle;
            myHeaderLabel.Text = theHeader;
            myInfoLabel.Text = theDetail;
        }


        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            Close();
        }

        private void OnKeyDown(object theSender, KeyEventArgs theE)
        {
            if (theE.Key == Key.Escape || theE.Key == Key.Return)
            {
                theE.Handled = true;
                Close();
            }
        }
    }


    /// <summary>
    /// Interaction logic for InputWindow.xaml
    /// </summary>
    public partial class InputWindow : RadWindow
    {
        /// <summary>
        /// Starts true, so a window closed any way other than OnOk reports a cancel and leaves
        /// Value null.
        /// </summary>
        public bool IsCanceled = true;
        public String Value;

        public InputWindow(string theHeader, string theDetail, string theOldValue)
        {
            InitializeComponent();
            Header = theHeader;
            // The same header string fills both the window's Header and the body label; this
            // dialog has no separate title argument.
            myHeaderLabel.Text = theHeader;
            myInputLabel.Text = theDetail;
            myInputText.Text = theOldValue;
            // Focus plus SelectAll puts the cursor in the box with the old value selected, so
            // typing replaces it at once.
            myInputText.Focus();
            Keyboard.Focus(myInputText);
            myInputText.SelectAll();
        }


        private void OnOk(object theSender, RoutedEventArgs theE)
        {
            IsCanceled = false;
            // Value is captured before Close so it is available to the caller once the window has
            // closed.
            Value = myInputText.Text;
            Close();
        }

        private void OnCancel(object theSender, RoutedEventArgs theE)
        {
            IsCanceled = true;
            Close();
        }

        private void OnInputTextKeyDown(object theSender, KeyEventArgs theE)
        {
            if (theE.Key == Key.Return)
            {
                // OnOk ignores its arguments, so passing nulls is enough; the Return key event
                // itself is not marked handled.
                OnOk(null, null);
            }
        }

    }
}
