/*
 * Wraps one cluster's figures as read-only properties for a data grid, whose column headers come
 * from the DisplayName attributes and whose text is formatted on each read. The constructor only
 * stores the raw values; the getters turn the address into dotted text, the storage into a
 * capacity string and the resilience into a signed count. The two images are held as controls, and
 * only their Source is shown, read at the time the property is read.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// One row of the cluster list. The cluster address is the only key CompareIP and Equals use.
    /// </summary>
    internal class ClusterItem : IEquatable<ClusterItem>
    {
        private long myClusterIP;
        private Int64 myServerName;
        private string myName;
        private int myNumServers;
        private long myStorage;
        private int myResilience;
        private Image myNtpImage;
        private Image myIgmpImage;

        [DisplayName("Cluster Name")]
        public string Name
        {
            get { return myName; }
        }

        [DisplayName("Cluster ID")]
        public string ClusterIP
        {
            // IPAddress(long) accepts only values from 0 to 0xFFFFFFFF, so myClusterIP has to hold
            // a 32-bit address.
            get { return new System.Net.IPAddress(myClusterIP).ToString(); }
        }

        public int Servers
        {
            get { return myNumServers; }
        }

        public string Storage
        {
            get { return Common.GetCapacityString(myStorage, Common.CapacityUnit.Byte); }
        }

        public string Resilience
        {
            // A resilience of 2 shows as "+2", and zero shows as "+0".
            get { return "+" + myResilience; }
        }

        [DisplayName("NTP")]
        public ImageSource NtpAlive
        {
            get { return myNtpImage.Source; }
        }

        [DisplayName("IGMP")]
        public ImageSource IgmpAlive
        {
            get { return myIgmpImage.Source; }
        }

        internal ClusterItem(long theClusterIP, string theName, int theNumServers, long theStorage, int theResilience, Image theNtpImage, Image theIgmpImage)
        {
            myClusterIP = theClusterIP;
            // Byte-swapped so that CompareIP orders clusters by address, as TimeItem does.
            myServerName = System.Net.IPAddress.HostToNetworkOrder(theClusterIP);
            myName = theName;
            myNumServers = theNumServers;
            myStorage = theStorage;
            myResilience = theResilience;
            myNtpImage = theNtpImage;
            myIgmpImage = theIgmpImage;
        }

        internal static int CompareIP(ClusterItem theClusterItem1, ClusterItem theClusterItem2)
        {
            return theClusterItem1.myServerName.CompareTo(theClusterItem2.myServerName);
        }

        /// <summary>
        /// Matches on the address alone, so List&lt;ClusterItem&gt;.Contains or IndexOf treat two
        /// rows with the same cluster address as the same row, even when their names or counts
        /// differ.
        /// </summary>
        public bool Equals(ClusterItem theClusterItem)
        {
            return myClusterIP.Equals(theClusterItem.myClusterIP);
        }
    }
}
