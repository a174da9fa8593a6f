/*
 * Holds one public IP entry of a gateway node for editing: a host name, an IP address and a status
 * image. One constructor starts an empty entry, taking the server node's name as host when
 * theIsFirstDomain is set. The other loads an existing GatewayPublicIP and shows the address
 * stored at FsIPIndex in its IPs array. IpAddressText and Host are the editable, bound fields, and
 * SetStatus updates the status image.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Net;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
    internal class PublicIpViewModel : INotifyPropertyChanged
    {
        internal GatewayNode GatewayNode;

        /// <summary>
        /// Returns an empty string when there is no gateway node or its parent is not a ServerNode.
        /// </summary>
        public String NodeName
        {
            get
            {
                ServerNode theServerNode = null;
                if (this.GatewayNode != null)
                {
                    theServerNode = this.GatewayNode.ParentNode as ServerNode;
                }
                if (theServerNode == null)
                {
                    return "";
                }
                else
                {
                    return theServerNode.NodeName;
                }
            }
        }
        internal GatewayNetworkConfig Config
        {
            get;
            private set;
        }

        private GatewayPublicIP myGatewayPublicIP;
        internal GatewayPublicIP PublicIP
        {
            get
            {
                return this.myGatewayPublicIP;
            }
            private set
            {
                this.myGatewayPublicIP = value;
            }
        }

        /// <summary>
        /// Position in PublicIP.IPs of the address this entry shows; 0 for entries created without
        /// a GatewayPublicIP.
        /// </summary>
        internal int FsIPIndex
        {
            get;
            private set;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public String Host
        {
            get
            {
                return this.myHostName;
            }
            set
            {
                // A value containing a dot is not stored, so "node1" is accepted while
                // "node1.local" leaves the previous host; the notification is raised either way.
                if (!value.Contains("."))
                {
                    this.myHostName = value;
                }
                NotifyPropertyChanged("Host");
            }
        }

        private String myHostName;
        public Uri StatusUri
        {
            get;
            private set;
        }

        public Byte[] StatusImageBytes
        { 
            get;
            private set; 
        }

        /// <summary>
        /// theError true selects the off image, false the on image; the URI and the raw bytes are
        /// set together so both describe the same state.
        /// </summary>
        public void SetStatus(bool theError)
        {
            if (theError)
            {
                StatusUri = Resources.GetImageUri("CheckBoxOff.png");
                StatusImageBytes = Resources.GetImageBytes("CheckBoxOff.png");
            }
            else
            {
                StatusUri = Resources.GetImageUri(Common.CheckBoxOnImageName);
                StatusImageBytes = Resources.GetImageBytes(Common.CheckBoxOnImageName);
            }

            // Only StatusUri is announced; StatusImageBytes changes without a notification.
            NotifyPropertyChanged("StatusUri");
        }

        public IPAddress IpAddress
        {
            get;
            set;
        }

        public String IpAddressText
        {
            get
            {
                if (this.IpAddress == null)
                {
                    return null;
                }
                return this.IpAddress.ToString();
            }
            set
            {
                // Blank text clears the address without a notification; other text goes to
                // IPAddress.Parse, which throws FormatException on text it cannot read.
                if (String.IsNullOrWhiteSpace(value))
                {
                    this.IpAddress = null;
                    return;
                }
                this.IpAddress = IPAddress.Parse(value);
                NotifyPropertyChanged("IpAddressText");
            }
        }

        /// <summary>
        /// Creates a new entry that has no stored public IP yet.
        /// </summary>
        internal PublicIpViewModel(GatewayNode theGatewayNode, GatewayNetworkConfig theConfig, bool theIsFirstDomain)
        {
            this.GatewayNode = theGatewayNode;
            this.Config = theConfig;
            
            // The cast uses "as", so this line reads NodeName from a ServerNode parent only when
            // theIsFirstDomain is set.
            if (theIsFirstDomain)
            {
                this.Host = (theGatewayNode.ParentNode as ServerNode).NodeName;
            }

            this.IpAddress = null;
            this.PublicIP = null;
            this.FsIPIndex = 0;
        }

        /// <summary>
        /// Creates an entry from an existing public IP record, showing the address at theFsIPIndex.
        /// </summary>
        internal PublicIpViewModel(GatewayNode theGatewayNode, GatewayNetworkConfig theConfig, GatewayPublicIP thePublicIP, int theFsIPIndex)
        {
            this.GatewayNode = theGatewayNode;
            this.Config = theConfig;
            this.IpAddress = null;
            this.Host = thePublicIP.HostName;

            // An index outside IPs, or a stored value of 0 meaning no address, leaves IpAddress
            // null.
            if (theFsIPIndex >= 0 && theFsIPIndex < thePublicIP.IPs.Length && thePublicIP.IPs[theFsIPIndex].PublicIP != 0L)
            {
                // The stored long value is cast to uint before it is turned into an IPAddress.
                this.IpAddress = Common.GetIPAddressFromServerName((uint)thePublicIP.IPs[theFsIPIndex].PublicIP);
            }

            this.PublicIP = thePublicIP;
            this.FsIPIndex = theFsIPIndex;
        }
    }
}
