/*
 * Backs one row of a network-to-interface mapping for a server node, choosing which entry of the
 * gateway's interface list (Config.Interfaces) carries a given cluster network. The constructor
 * looks up the interface already assigned to the network, then SetFields fills AvailableInterfaces
 * with selectable entries and preselects that interface. Selecting an entry through Interface
 * copies its VLAN, MTU and link state into display properties and raises change notifications.
 * Every interface reference is a position in Config.Interfaces, so the view model and the shared
 * config must stay in step.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.ComponentModel;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using Calbezo.Tools.BraroTix.Classes;
using System.Media;

namespace Calbezo.Tools.BraroTix.UserControls
{
    internal class InterfaceMappingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared gateway configuration; ConfiguredInterfaceIndex and each InterfaceModel.Index are
        /// positions in its Interfaces list.
        /// </summary>
        internal GatewayNetworkConfig Config;
        internal ServerNode Server;
        /// <summary>
        /// Set to false on construction; nothing in this class changes it afterwards.
        /// </summary>
        internal bool Patched;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal int NetworkId
        {
            get;
            private set;
        }

        /// <summary>
        /// Position in Config.Interfaces of the interface already assigned to NetworkId, or -1 when
        /// none was found.
        /// </summary>
        internal int ConfiguredInterfaceIndex;
        public GatewayNetworkInfo ConfiguredInterface
        {
            get
            {
                // A value of -1, or an index beyond the current list, yields null rather than
                // throwing.
                if (ConfiguredInterfaceIndex >= 0 && ConfiguredInterfaceIndex < Config.Interfaces.Count)
                {
                    return Config.Interfaces[ConfiguredInterfaceIndex];
                }

                return null;
            }
        }

        public string NodeName
        {
            get
            {
                return Server.NodeName;
            }
        }

        public GatewayClusterNetworkType Type
        {
            get;
            set;
        }

        public IPAddress InitialIpAddress
        {
            get;
            set;
        }

        public IPAddress InitialNetmask
        {
            get;
            set;
        }

        public IPAddress IpAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Computed from Type, so the setter has nothing to store; only Management networks get a
        /// read-only address.
        /// </summary>
        public bool IsReadOnlyIpAddress
        {
            get
            {
                return this.Type == GatewayClusterNetworkType.Management;
            }
            
            private set
            {
            }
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
                // Blank text clears the address; any other text goes to IPAddress.Parse, which
                // throws FormatException on text it cannot read.
                if (String.IsNullOrWhiteSpace(value))
                {
                    this.IpAddress = null;
                    return;
                }
                this.IpAddress = IPAddress.Parse(value);
                NotifyPropertyChanged("IpAddressText");
            }
        }

        public ObservableCollection<InterfaceModel> AvailableInterfaces
        {
            get;
            private set;
        }

        private InterfaceModel myInterface;
        public InterfaceModel Interface
        {
            get
            {
                return this.myInterface;
            }
            set
            {
                this.myInterface = value;

                // The "None" entry (Index -1) and any index outside the list land in the else
                // branch, which blanks the detail fields.
                if (this.myInterface.Index >= 0 && this.myInterface.Index < this.Config.Interfaces.Count)
                {
                    GatewayNetworkInfo iface = this.Config.Interfaces[this.myInterface.Index];
                    // A negative VlanId means untagged, so a VlanId of 10 shows "10" and -1 shows
                    // "Untagged".
                    if (iface.VlanId > -1)
                    {
                        this.VLAN = iface.VlanId.ToString();
                    }
                    else
                    {
                        this.VLAN = "Untagged";
                    }
                    this.MTU = iface.MTU.ToString();

                    // The link is shown as up only when neither the link nor the carrier is
                    // reported down.
                    if (!iface.IsLinkDown && !iface.IsCarrierDown)
                    {
                        this.SetLinkStatus(false);
                    }
                    else
                    {
                        this.SetLinkStatus(true);
                    }
                }
                else
                {
                    this.IpAddress = null;
                    this.VLAN = "";
                    this.MTU = "";
                    this.SetLinkStatus(true);
                    NotifyPropertyChanged("IpAddressText");
                }
                // Raised in both branches so bindings refresh whichever way the fields were
                // filled.
                NotifyPropertyChanged("VLAN");
                NotifyPropertyChanged("MTU");
                NotifyPropertyChanged("LinkStatusUri");
            }
        }

        public String VLAN
        {
            get;
            private set;
        }

        public String MTU
        {
            get;
            private set;
        }

        public Uri LinkStatusUri
        {
            get;
            private set;
        }

        /// <summary>
        /// Only swaps the image URI and raises no notification itself; callers such as the
        /// Interface setter announce LinkStatusUri.
        /// </summary>
        public void SetLinkStatus(bool theLinkDown)
        {
            if (theLinkDown)
            {
                LinkStatusUri = Resources.GetImageUri("CheckBoxOff.png");
            }
            else
            {
                LinkStatusUri = Resources.GetImageUri(Common.CheckBoxOnImageName);
            }
        }

        /// <summary>
        /// Uses the same bounds check as ConfiguredInterface, but follows the entry currently
        /// picked rather than the one configured.
        /// </summary>
        public GatewayNetworkInfo SelectedInterface
        {
            get 
            {
                if (this.myInterface.Index >= 0 && this.myInterface.Index < this.Config.Interfaces.Count)
                {
                    return this.Config.Interfaces[this.myInterface.Index];
                }
                return null;
            }
        }

        internal InterfaceMappingViewModel(ServerNode theServerNode, GatewayNetworkConfig theConfig, GatewayClusterNetworkType theType, int theSelectedNetworkId)
        {
            this.Server = theServerNode;
            this.Config = theConfig;
            this.Type = theType;
            this.AvailableInterfaces = new ObservableCollection<InterfaceModel>();
            this.Patched = false;

            this.NetworkId = theSelectedNetworkId;
            this.ConfiguredInterfaceIndex = -1;
            // An id of -1 skips the search; otherwise the first network with a matching id
            // supplies the interface index.
            if (theSelectedNetworkId != -1)
            {
                foreach (GatewayNetwork theNetwork in theConfig.Networks)
                {
                    if (theNetwork.NetworkId == theSelectedNetworkId)
                    {
                        this.ConfiguredInterfaceIndex = theNetwork.InterfaceIndex;
                        break;
                    }
                }
            }

            // Runs last because SetFields reads Config, Type, ConfiguredInterfaceIndex and
            // AvailableInterfaces, all assigned above.
            this.SetFields();
        }

        /// <summary>
        /// Rebuilds AvailableInterfaces from Config.Interfaces and preselects the configured
        /// interface; can be called again to refresh the list.
        /// </summary>
        public void SetFields()
        {
            int counter = 0;

            // Resets the backing field directly, bypassing the Interface setter, so no
            // notifications fire here.
            this.myInterface.Index = -1;
            this.myInterface.Description = "";
            this.AvailableInterfaces.Clear();

            // Only networks other than Management and Private may be left unmapped, so only they
            // get a "None" entry with Index -1.
            if (this.Type != GatewayClusterNetworkType.Management && this.Type != GatewayClusterNetworkType.Private)
            {
                myInterface.Description = "None";
                this.AvailableInterfaces.Add(new InterfaceModel(myInterface.Description, myInterface.Index));
            }

            GatewayNetworkInfo selectedInterface = this.ConfiguredInterface;
            int selectedInterfaceParentIndex = -1;
            // When the configured interface is a VLAN, its parent's index is kept so the parent
            // can be hidden from the list.
            if (selectedInterface != null && selectedInterface.VlanId > -1)
            {
                selectedInterfaceParentIndex = selectedInterface.ParentIndex;
            }

            foreach (GatewayNetworkInfo theInterface in this.Config.Interfaces)
            {
                // Because && binds tighter than ||, an entry is skipped if it is loopback, is the
                // configured VLAN's parent, or is a VLAN other than the configured one; counter
                // still advances so it keeps matching the list position.
                if ((theInterface.Flags & GatewayNetworkInterfaceFlags.Loopback) == GatewayNetworkInterfaceFlags.Loopback || counter == selectedInterfaceParentIndex || (theInterface.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) == TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN && this.ConfiguredInterfaceIndex != counter)
                {
                    counter++;
                    continue;
                }

                String theFlags = ClusterNetworkConfig.GetInterfaceFlagsDescription(theInterface);
                String theDescription = theFlags + " " + theInterface.Name;

                // A VLAN with a known parent is labelled with the parent's name, dropping the flag
                // text; for example, VLAN entry 3 with ParentIndex 1 shows interface 1's name plus
                // its own MAC.
                if (theInterface.VlanId > -1 && theInterface.ParentIndex > -1)
                {
                    theDescription = this.Config.Interfaces[theInterface.ParentIndex].Name;
                }
                theDescription = theDescription + " (" + ClusterNetworkConfig.MacAddressToString(theInterface.MacAddress) + ")";

                if (theInterface.IsLinkDown)
                {
                    theDescription += " no link";
                }

                InterfaceModel theNewInterface = new InterfaceModel(theDescription, counter);
                // Assigning through the Interface setter fills VLAN, MTU and link state for the
                // preselected entry.
                if (this.ConfiguredInterfaceIndex != -1 && this.ConfiguredInterfaceIndex == counter)
                {
                    this.Interface = theNewInterface;
                }

                counter++;

                this.AvailableInterfaces.Add(theNewInterface);
            }

            // No configured interface was matched, so the detail fields are blanked without
            // raising notifications.
            if (this.myInterface.Index == -1)
            {
                this.VLAN = "";
                this.MTU = "";
                this.SetLinkStatus(true);
            }
        }
    }
}
