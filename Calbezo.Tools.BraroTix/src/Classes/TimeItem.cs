/*
 * One row of a per-server time comparison, holding the address as text, the clock skew in seconds,
 * an absolute offset string, a local time and an NTP status image. Items are ordered and tested
 * for equality by a byte-swapped copy of the address, not by its text.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Calbezo.Tools.BraroTix.Classes
{
    internal class TimeItem : IEquatable<TimeItem>
    {
        private string myIpAddressStr;
        private Int64 myServerName;
        private TimeSpan myTimeSpan;
        private DateTime myDateTime;
        private Image myNtpImage;

        public string IPAddress
        {
            get { return myIpAddressStr; }
        }

        public double Skew
        {
            get { return myTimeSpan.TotalSeconds; }
        }

        public string Offset
        {
            // Drops the sign and rounds to one decimal, so a skew of -2.34 seconds shows as "2.3";
            // Skew keeps the sign.
            get { return Math.Abs(myTimeSpan.TotalSeconds).ToString("F1"); }
        }

        public string Time
        {
            get { return myDateTime.ToLocalTime().ToString(); }
        }

        public ImageSource NtpAlive
        {
            get { return myNtpImage.Source;  }
        }

        internal TimeItem(Int64 theIpAddress, TimeSpan theTimeSpan, DateTime theDateTime, Image theNtpImage)

        {
            myIpAddressStr = new System.Net.IPAddress(theIpAddress).ToString();
            // On a little-endian host the swap moves the first octet to the high end, so numeric
            // comparison in CompareIP follows the address's octet order.
            myServerName = System.Net.IPAddress.HostToNetworkOrder(theIpAddress);
            myTimeSpan = theTimeSpan;
            myDateTime = theDateTime;
            myNtpImage = theNtpImage;
        }

        internal static int CompareIP(TimeItem theTimeItem1, TimeItem theTimeItem2)
        {
            return theTimeItem1.myServerName.CompareTo(theTimeItem2.myServerName);
        }

        public bool Equals(TimeItem theTimeItem)
        {
            return myServerName.Equals(theTimeItem.myServerName);
        }
    }
}
