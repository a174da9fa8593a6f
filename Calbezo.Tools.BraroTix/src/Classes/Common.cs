/*
 * Static helpers shared by the UI. They format byte counts, time spans and link speeds; show modal
 * alert, login, support-level and set-password dialogs; read '|'-separated data from enum
 * Description attributes; convert between uint server names and IP addresses by reversing byte
 * order; unpack packed version numbers; edit direct child elements of XML nodes; and pump the WPF
 * dispatcher during a wait. Every dialog is modal and owned by Application.Current.MainWindow, so
 * callers must be on the UI thread with a main window open. Sleep and DoEvents share the static
 * myPrevTicks, which throttles how often the dispatcher is pumped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Telerik.Windows.Controls;
using Calbezo.Tools.BraroTix.UserControls;

namespace Calbezo.Tools.BraroTix.Classes
{
    public static class Common
    {
        /// <summary>
        /// The capacity formatters step through the names from Enum.GetNames, which come back in
        /// value order. Members must therefore stay in ascending size, each one unit above the one
        /// before. Reordering or inserting a member changes every formatted result.
        /// </summary>
        public enum CapacityUnit
        {
            Byte,
            KB,
            MB,
            GB,
            TB,
            PB
        }

        /// <summary>
        /// PromptSupportDialog returns None on cancel or on an unmatched password, and otherwise
        /// returns the level whose password matched.
        /// </summary>
        public enum SupportLevel
        {
            None,
            SupportLevel1,
            SupportLevel2,
            SupportLevel3
        }
        
        public enum SnapshotRevertContext
        {
            SnapshotRevert,
            AsyncReplLeaveExport
        }

        /// <summary>
        /// HH gives 24-hour hours, so afternoon times print as 13 to 23 with no AM/PM marker.
        /// </summary>
        public static readonly string ISO_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
        public static readonly string NOT_AVAILABLE = "N/A";
        public static readonly string UNCONFIGURED = "Unconfigured";
        public static object InstantiateMe;
        public static Dictionary<string, Dictionary<string, string>> EulaTextDictionary = new Dictionary<string, Dictionary<string, string>>();

        internal static int GraphIntervalSec = 10;
        
        /// <summary>
        /// These brushes are single shared instances, so changing a property on one, such as Color,
        /// changes it everywhere it is used.
        /// </summary>
        public static Brush CalbezoGreen = new SolidColorBrush(GreenPalette.Palette.MouseOverColor);
        public static Brush Black = new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
        public static Brush White = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        public static Brush Transparent = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        public static SolidColorBrush LightGrayBrush = new SolidColorBrush(Color.FromArgb(255, 191, 194, 195));
        public static SolidColorBrush VeryLightGrayBrush = new SolidColorBrush(Color.FromArgb(255, 243, 245, 246));

        public static string CheckBoxOnImageName;
        public static string LedOnImageName;
        public static string LogoName;
        public static string LogoSmallName;

        public static string LogoPath;
        public static string LogoSmallPath;
        public static string IconPath;
        public static string SupportClusterPath;
        public static string BackgroundPath;
        public static string EulaPath;

        /// <summary>
        /// These are compared with Equals in PromptSupportDialog, level 3 first. A null field never
        /// matches a non-null typed password.
        /// </summary>
        public static string Level1Password;
        public static string Level2Password;
        public static string Level3Password;
        public static string SupportFilePassword;

        public static string ProgressBar000;
        public static string ProgressBar010;
        public static string ProgressBar020;
        public static string ProgressBar030;
        public static string ProgressBar040;
        public static string ProgressBar050;
        public static string ProgressBar060;
        public static string ProgressBar070;
        public static string ProgressBar080;
        public static string ProgressBar090;
        public static string ProgressBar100;
        public static string ProductName;
        public static string IqnIscsiTargetName;

        public static string ConfigPath;

        /// <summary>
        /// Scales by 1000 per unit and keeps one decimal in invariant culture. For example,
        /// 1,500,000 with Byte becomes 1500 (KB), then 1.5 (MB), giving "1.5 MB". The test is
        /// strictly greater than 1000, so exactly 1000 Byte stays "1000 Byte".
        /// </summary>
        public static string GetCapacityString(this long theValue, CapacityUnit theSourceUnit)
        {
            string[] myCapacityUnits = Enum.GetNames(typeof(CapacityUnit));
            double aDoubleValue = Convert.ToDouble(theValue);

            // The loop only locates the index of the source unit; once found, the inner loop
            // advances that same index.
            for (int aIndex = 0; aIndex < myCapacityUnits.Length; aIndex++) // for each capacity unit
            {
                if (myCapacityUnits[aIndex] == theSourceUnit.ToString())
                {
                    while (aDoubleValue > 1000)
                    {
                        // PB has no larger unit, so a value still above 1000 is printed in PB
                        // unscaled, for example "2500 PB".
                        if (aIndex == myCapacityUnits.Length - 1)
                        {
                            return aDoubleValue.ToString("0.#", CultureInfo.InvariantCulture) + " " + myCapacityUnits[aIndex];
                        }

                        aDoubleValue = aDoubleValue / 1000;
                        aIndex ++;
                    }

                    return aDoubleValue.ToString("0.#", CultureInfo.InvariantCulture) + " " + myCapacityUnits[aIndex];
                }
            }

            // Reached only when theSourceUnit matches no member name, such as an integer cast to
            // the enum; the number is then printed unscaled.
            return aDoubleValue.ToString("0.#", CultureInfo.InvariantCulture) + " " + theSourceUnit;
        }

        /// <summary>
        /// Same walk as GetCapacityString but divides by 1024 and keeps up to two decimals. For
        /// example, 1536 Byte becomes 1.5 KB, and 1,572,864 becomes 1536, then 1.5 MB. Exactly 1024
        /// stays "1024 Byte".
        /// </summary>
        public static string GetCapacityStringOS(this long theValue, CapacityUnit theSourceUnit)
        {
            string[] myCapacityUnits = Enum.GetNames(typeof(CapacityUnit));
            double aDoubleValue = Convert.ToDouble(theValue);

            for (int aIndex = 0; aIndex < myCapacityUnits.Length; aIndex++) // for each capacity unit
            {
                if (myCapacityUnits[aIndex] == theSourceUnit.ToString())
                {
                    while (aDoubleValue > 1024)
                    {
                        if (aIndex == myCapacityUnits.Length - 1)
                        {
                            return aDoubleValue.ToString("0.##", CultureInfo.InvariantCulture) + " " + myCapacityUnits[aIndex];
                        }

                        aDoubleValue = aDoubleValue/1024;
                        aIndex ++;
                    }

                    return aDoubleValue.ToString("0.##", CultureInfo.InvariantCulture) + " " + myCapacityUnits[aIndex];
                }
            }

            return aDoubleValue.ToString("0.##", CultureInfo.InvariantCulture) + " " + theSourceUnit;
        }

        /// <summary>
        /// Zero and negative values both print as "0 Byte" with no parenthesised raw count.
        /// </summary>
        public static string GetCapacityFromPropertyBytes(this long theValue)
        {
            if (theValue <= 0)
            {
                return GetCapacityStringOS(0, CapacityUnit.Byte);
            }

            // For example, 1536 gives "1.5 KB (1,536)". The grouping separator in the parentheses
            // comes from the current culture, unlike the invariant-culture scaled part.
            return GetCapacityStringOS(theValue, CapacityUnit.Byte) + " (" + string.Format("{0:#,###,###.##}", theValue) + ")";
        }

        /// <summary>
        /// Days appear only when nonzero. For example, 1 day 2 h 3 min 4 s gives "1.02:03:04", and
        /// 2 h 3 min 4 s gives "2:03:04".
        /// </summary>
        public static string GetTimeSpanString(TimeSpan theTimeSPan)
        {
            if(theTimeSPan.Days > 0)
                return theTimeSPan.ToString(@"d\.hh\:mm\:ss");
            else
                return theTimeSPan.ToString(@"h\:mm\:ss");
        } 


        /// <summary>
        /// The inner exception's message is shown when present, otherwise the literal "Exception";
        /// the outer message is passed as the third argument.
        /// </summary>
        internal static void Alert(Exception theException)
        {
            string aInnerExceptionMessage = (theException.InnerException != null) ? theException.InnerException.Message : "Exception";
		
            WarningWindow aDlg = new WarningWindow("Alert", aInnerExceptionMessage, theException.Message);
            aDlg.Owner = Application.Current.MainWindow;
            aDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aDlg.ShowDialog();
        }

        /// <summary>
        /// The error code is displayed by its enum member name via ToString.
        /// </summary>
        internal static void Alert(string theCaption, TALDERIX.TALDERIXApp.ManagementAPI.ManagementErrorCode theError)
        {
            WarningWindow aDlg = new WarningWindow("Alert", theCaption, theError.ToString());
            aDlg.Owner = Application.Current.MainWindow;
            aDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aDlg.ShowDialog();
        }
        
        /// <summary>
        /// Returns true only after DoLogin succeeds and false once the user cancels. Each wrong
        /// password shows a warning and re-prompts by calling itself, so the dialog repeats until
        /// success or cancel.
        /// </summary>
        internal static bool PromptClusterLoginDialog(ClusterNode theClusterNode)
        {
            ClusterLoginWindow aPromptDlg = new ClusterLoginWindow("Login to " + theClusterNode.Name, false);
            aPromptDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aPromptDlg.Owner = Application.Current.MainWindow;
            aPromptDlg.ShowDialog();

            if (!aPromptDlg.IsCanceled)
            {
                // The dialog's Value is handed to the node; the node performs the actual password
                // check.
                bool aIsLoginSuccessful = theClusterNode.DoLogin(aPromptDlg.Value);

                if (!aIsLoginSuccessful)
                {
                    var aWarningDlg = new WarningWindow("Login to " + theClusterNode.Name, "Cluster login", "Wrong password.");
                    aWarningDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    aWarningDlg.Owner = Application.Current.MainWindow;
                    aWarningDlg.ShowDialog();

                    return PromptClusterLoginDialog(theClusterNode);
                }

                return aIsLoginSuccessful;
            }

            return false;
        }

        /// <summary>
        /// Reads the dialog's Password, not its Value, and only compares it locally against the
        /// three static passwords. A cancel returns None silently, while a wrong password shows a
        /// warning first.
        /// </summary>
        internal static SupportLevel PromptSupportDialog(ClusterNode theClusterNode)
        {
            ClusterLoginWindow aPromptDlg = new ClusterLoginWindow("Support mode", false);
            aPromptDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aPromptDlg.Owner = Application.Current.MainWindow;
            aPromptDlg.ShowDialog();

            if (!aPromptDlg.IsCanceled)
            {
                // Checked from level 3 down, so if two levels share a password the higher level
                // wins.
                if (aPromptDlg.Password.Equals(Level3Password))
                    return SupportLevel.SupportLevel3;
                if (aPromptDlg.Password.Equals(Level2Password))
                    return SupportLevel.SupportLevel2;
                if (aPromptDlg.Password.Equals(Level1Password))
                    return SupportLevel.SupportLevel1;

                var aWarningDlg = new WarningWindow("Support mode", "Login failed", "Wrong password.");
                aWarningDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                aWarningDlg.Owner = Application.Current.MainWindow;
                aWarningDlg.ShowDialog();
            }

            return SupportLevel.None;
        }

        /// <summary>
        /// The second constructor argument is true here, unlike the login prompts. Any exception
        /// from UpdateClusterPassword counts as failure, so the user always gets either the success
        /// or the failure dialog and the method returns false instead of throwing.
        /// </summary>
        internal static bool PromptClusterSetNewPasswordDialog(ClusterNode theClusterNode)
        {
            ClusterLoginWindow aPromptDlg = new ClusterLoginWindow("Set password for " + theClusterNode.Name, true);
            aPromptDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aPromptDlg.Owner = Application.Current.MainWindow;
            aPromptDlg.ShowDialog();

            if (!aPromptDlg.IsCanceled)
            {
                bool aIsSetSuccessful = false;
                
                try
                {
                    aIsSetSuccessful = theClusterNode.UpdateClusterPassword(aPromptDlg.Value);
                }
                catch (Exception)
                {
                    aIsSetSuccessful = false;
                }

                if (aIsSetSuccessful)
                {
                    var aInformationDlg = new InfoWindow(theClusterNode.Name, "Set cluster password",
                                                         "The password was set successfully.");
                    aInformationDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    aInformationDlg.Owner = Application.Current.MainWindow;
                    aInformationDlg.ShowDialog();
                }
                else
                {
                    var aWarningDlg = new WarningWindow(theClusterNode.Name, "Set cluster password",
                                                        "Failed to set the new password.");
                    aWarningDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    aWarningDlg.Owner = Application.Current.MainWindow;
                    aWarningDlg.ShowDialog();
                }

                return aIsSetSuccessful;
            }

            return false;
        }

        /// <summary>
        /// Output is parallel to Enum.GetNames, in underlying value order, so index i of this array
        /// matches index i of GetEnumValues for the same type.
        /// </summary>
        internal static string[] GetEnumDescriptions(Type theType)
        {
            string[] myNames = Enum.GetNames(theType);
            string[] myDescriptions = new string[myNames.Length];

            for (int aIndex = 0; aIndex < myNames.Length; ++aIndex)
            {
                myDescriptions[aIndex] = GetDescriptionFromEnumName(theType, myNames[aIndex]);
            }

            return myDescriptions;
        }

        /// <summary>
        /// Only the text before the first '|' is shown. For example, "Tier 1|5|10" gives "Tier 1".
        /// A member without a Description falls back to its own name.
        /// </summary>
        internal static string GetDescriptionFromEnumName(Type theType, string theName)
        {
            DescriptionAttribute descriptionAttribute = theType.GetField(theName)
                                     .GetCustomAttributes(typeof(DescriptionAttribute), false)
                                     .SingleOrDefault() as DescriptionAttribute;

            if (descriptionAttribute == null)
            {
                return theName;
            }

            // A description without '|' is returned whole, since Split then yields one element.
            return descriptionAttribute.Description.Split('|')[0];
        }

        /// <summary>
        /// theIndex is zero-based over the segments after the display text. With "Tier 1|5|10",
        /// index 0 gives "5", index 1 gives "10", and index 2 gives "0" because Length 3 &lt;= 3.
        /// No attribute also yields "0".
        /// </summary>
        internal static string GetValueFromEnumName(Type theType, string theName, int theIndex)
        {
            DescriptionAttribute descriptionAttribute = theType.GetField(theName)
                                     .GetCustomAttributes(typeof(DescriptionAttribute), false)
                                     .SingleOrDefault() as DescriptionAttribute;

            if (descriptionAttribute == null)
            {
                return "0";
            }

            var aStrings = descriptionAttribute.Description.Split('|');

            return aStrings.Length <= (theIndex + 1) ? "0" : aStrings[theIndex + 1];
        }

        /// <summary>
        /// Matches by prefix, so the caller's text can be just the display part of a "text|values"
        /// description. No match returns default(T), the member with value 0. More than one match
        /// makes SingleOrDefault throw InvalidOperationException; for example, "Tier" would match
        /// both "Tier 1|..." and "Tier 2|...".
        /// </summary>
        internal static T GetEnumValueFromDescription<T>(string theDescription)
        {
            var type = typeof(T);
            // Only enum types have the constant fields read below.
            if (!type.IsEnum) throw new ArgumentException();

            var pair = (from f in type.GetFields()
                        from a in f.GetCustomAttributes(typeof(DescriptionAttribute), false)
                        select new {Field = f, Att = a}).SingleOrDefault(a => ((DescriptionAttribute) a.Att).Description.StartsWith(theDescription));

            // GetRawConstantValue returns the field's boxed underlying value, which is unboxed to
            // T.
            return pair != null ? (T)pair.Field.GetRawConstantValue() : default(T);
        }

        /// <summary>
        /// A missing segment comes back as "0", and any text that fails int.TryParse also becomes
        /// 0, so the result never throws on bad data.
        /// </summary>
        internal static int[] GetEnumValues(Type theType, int theIndex)
        {
            string[] myNames = Enum.GetNames(theType);
            int[] myValues = new int[myNames.Length];

            for (int aIndex = 0; aIndex < myNames.Length; ++aIndex)
            {
                if (!int.TryParse(GetValueFromEnumName(theType, myNames[aIndex], theIndex), out myValues[aIndex]))
                {
                    myValues[aIndex] = 0;
                }
            }

            return myValues;
        }

        /// <summary>
        /// Reverses the four bytes. For example, 0x0A000001 becomes 0x0100000A. IPAddress(long)
        /// takes the first octet from the lowest byte, so that value reads as 10.0.0.1.
        /// </summary>
        internal static long GetLongIPAddressFromServerName(uint theServerName)
        {
            long myLong = theServerName;

            // byte swap the ip address which is in network order
            myLong = ((myLong & 0xFF) << 24) | ((myLong & 0xFF00) << 8) | ((myLong & 0xFF0000) >> 8) | ((myLong & 0xFF000000) >> 24);

            return myLong;
        }

        /// <summary>
        /// Same swap as GetLongIPAddressFromServerName, wrapped in an IPAddress; 0x0A000001 yields
        /// 10.0.0.1.
        /// </summary>
        internal static IPAddress GetIPAddressFromServerName(uint theServerName)
        {
            long myLong = theServerName;

            // byte swap the ip address which is in network order
            myLong = ((myLong & 0xFF) << 24) | ((myLong & 0xFF00) << 8) | ((myLong & 0xFF0000) >> 8) | ((myLong & 0xFF000000) >> 24);

            return new IPAddress(myLong);
        }

        internal static uint GetServerNameFromIPAddress(IPAddress theIPAddress)
        {
            uint myServerName = BitConverter.ToUInt32(theIPAddress.GetAddressBytes(), 0);

            // byte swap it so it is in network order
            myServerName = ((myServerName & 0xFF) << 24) | ((myServerName & 0xFF00) << 8) | ((myServerName & 0xFF0000) >> 8) | ((myServerName & 0xFF000000) >> 24);

            return myServerName;
        }

        /// <summary>
        /// Inverse of GetLongIPAddressFromServerName. The masks keep only the low 32 bits of
        /// theIPAddress, so higher bits are dropped before the cast.
        /// </summary>
        internal static uint GetServerName(long theIPAddress)
        {
            return (uint)(
                ((theIPAddress & 0xFF) << 24) |
                ((theIPAddress & 0xFF00) << 8) |
                ((theIPAddress & 0xFF0000) >> 8) |
                ((theIPAddress & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Unpacks a 64-bit value into a six-part Version, with bit 31 choosing the layout. Any
        /// exception, for example from the Version constructor, yields an all-zero version instead
        /// of propagating.
        /// </summary>
        internal static Version GetVersionFromLong(ulong theVersion)
        {
            try
            {
                // Bit 31 clear: major is bits 56-63, minor 48-55, revision 32-47 and build the low
                // 32 bits. Because bit 31 is clear, build always fits a non-negative int. For
                // example, 0x0102000300000005 gives 1, 2, 0, 0, 3, 5.
                if (((theVersion >> 31) & 1) != 1)
                {
                    int aMajor = (int)(theVersion >> 56) & (0xFF);
                    int aMinor = (int)(theVersion >> 48) & (0xFF);
                    int aRevision = (int)(theVersion >> 32) & (0xFFFF);
                    int aBuild = (int)(theVersion & 0xFFFFFFFF);

                    return new Version(aMajor, aMinor, 0, 0, aRevision, aBuild);
                }

                // Bit 31 set: four 8-bit fields from bit 32 up, then a 9-bit revision at bits
                // 17-25 and a 17-bit build at bits 0-16.
                int aMajor2 = (int)(theVersion >> 56) & (0xFF);
                int aMinor2 = (int)(theVersion >> 48) & (0xFF);
                int aMicro = (int)(theVersion >> 40) & (0xFF);
                int aNano = (int)(theVersion >> 32) & (0xFF);
                int aRevision2 = (int)(theVersion >> 17) & (0x1FF);
                int aBuild2 = (int)(theVersion) & (0x1FFFF);
                return new Version(aMajor2, aMinor2, aMicro, aNano, aRevision2, aBuild2);
            }
            catch(Exception)
            {
                return new Version(0, 0, 0, 0, 0, 0);
            }
        }

        internal static string LinkSpeedToString(ulong theLinkSpeed)
        {
            // Integer division truncates. For example, 100,000,000 gives "100 Mbit",
            // 10,000,000,000 gives "10 Gbit", and 2,500,000,000 gives "2 Gbit".
            return theLinkSpeed / 1000000 < 1000 ? (theLinkSpeed / 1000000) + " Mbit" : (theLinkSpeed / 1000000000) + " Gbit";
        }

        /// <summary>
        /// The "./" prefix limits the search to direct children. Returns null when absent, which
        /// callers can tell apart from an empty string.
        /// </summary>
        public static string GetElementValue(string theTagName, XmlNode theNode)
        {
            var aNdServerNameXml = theNode.SelectSingleNode("./" + theTagName);
            if (aNdServerNameXml != null)
                return aNdServerNameXml.InnerText;
            return null;
        }

        /// <summary>
        /// The tag name is used directly as an XPath expression, and the first match or null is
        /// returned.
        /// </summary>
        public static XmlNode GetElementXml(string theTagName, XmlNode theNode)
        {
            var aNode = theNode.SelectSingleNode(theTagName);
            return aNode;
        }

        /// <summary>
        /// Updates the first matching node's text; otherwise appends a new element with that name
        /// as the last child. The new element is created from theNode's OwnerDocument so it belongs
        /// to the same document.
        /// </summary>
        public static void SetElementValue(string theTagName, string theValue, XmlNode theNode)
        {
            var aNdServerNameXml = theNode.SelectSingleNode(theTagName);
            if (aNdServerNameXml != null)
            {
                aNdServerNameXml.InnerText = theValue;
            }
            else
            {
                var aElement = theNode.OwnerDocument.CreateElement(theTagName);
                aElement.InnerText = theValue;
                theNode.AppendChild(aElement);
            }
        }

        /// <summary>
        /// Does nothing when no node matches, and removes only the first match.
        /// </summary>
        public static void DeleteElement(string theTagName, XmlNode theNode)
        {
            var aNdServerNameXml = theNode.SelectSingleNode(theTagName);
            if (aNdServerNameXml != null)
                theNode.RemoveChild(aNdServerNameXml);
        }

        /// <summary>
        /// Waits without a way to cancel, still pumping the dispatcher.
        /// </summary>
        public static void Sleep(int theMilliseconds)
        {
            bool aCancel = false;
            Sleep(theMilliseconds, ref aCancel);
        }

        /// <summary>
        /// Waits in slices of at most 10 ms and calls DoEvents after each one, so the UI stays
        /// responsive. Zero or negative times skip the loop entirely. theCancel is re-read each
        /// slice, so a caller can pass a field that code run during DoEvents sets to end the wait
        /// early.
        /// </summary>
        public static void Sleep(int theMilliseconds, ref bool theCancel)
        {
            DateTime aDoneTime = DateTime.Now.AddMilliseconds(theMilliseconds);
            while (aDoneTime > DateTime.Now && !theCancel)
            {
                System.Threading.Thread.Sleep(theMilliseconds < 10 ? theMilliseconds : 10);
                DoEvents();
            }
        }

        /// <summary>
        /// Ticks of the last dispatcher pump, shared by every DoEvents call, so throttling also
        /// applies across separate Sleep calls.
        /// </summary>
        private static long myPrevTicks = 0; 

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents()
        {
            DoEvents(10);
        }

        /// <summary>
        /// At 10 frames per second the interval is 10,000,000 / 10 = 1,000,000 ticks, or 100 ms,
        /// and calls within 100 ms of the last pump return at once. Zero or negative disables
        /// throttling. During Sleep the thread wakes every 10 ms, but the dispatcher runs at most
        /// every 100 ms.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents(int theFramesPerSecond)
        {
            if (theFramesPerSecond > 0)
            {
                if (DateTime.Now.Ticks < myPrevTicks + (10000000 / theFramesPerSecond))
                {
                    return;
                }
            }

            myPrevTicks = DateTime.Now.Ticks;
            
            // A nested frame is pushed and ExitFrame is queued at Background priority. Input and
            // rendering, which have higher priority, therefore run first; then ExitFrame ends the
            // frame and PushFrame returns.
            DispatcherFrame aDispatcher = new DispatcherFrame();

            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), aDispatcher);
            Dispatcher.PushFrame(aDispatcher);
        }

        /// <summary>
        /// Returns null only because DispatcherOperationCallback requires an object result.
        /// </summary>
        public static object ExitFrame(object theFrame)
        {
            ((DispatcherFrame)theFrame).Continue = false;

            return null;
        }
    }
}
