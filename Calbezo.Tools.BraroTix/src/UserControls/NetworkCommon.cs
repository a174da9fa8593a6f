/*
 * Validates proposed cluster network addresses against each node's existing ones before they are
 * applied. NetworkValidator turns every proposed address into a NetworkIP (NewIP). It gathers the
 * node's current private, management, antivirus and public file-system addresses as OldIPs, with
 * interface names and VLANs resolved from the node's GatewayNetworkConfig. ValidateNetworkIP then
 * runs exact-address, file-system-range and subnet-overlap checks and stops at the first failure
 * with a user-facing message. theConfirm marks overlaps on different interfaces that the caller
 * may let the user accept. NetworkGatewayDNSConfig separately checks that a network's gateway and
 * DNS fit its subnet, and NetworkConfigData carries per-node settings.
 */
namespace Calbezo.Tools.BraroTix.UserControls
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Collections.Generic;
    using System.Windows;

    using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

    using Calbezo.Tools.BraroTix.Classes;

    // Helper class to keep track of a network's gateway, DNS and interface.
    internal class NetworkGatewayDNSConfig
    {
        public GatewayNetworkInfo Interface
        {
            get;
            set;
        }

        public IPAddress NetworkAddress
        {
            get;
            set;
        }

        public IPAddress Netmask
        {
            get;
            set;
        }

        public IPAddress Gateway
        {
            get;
            set;
        }

        public IPAddress DNS
        {
            get;
            set;
        }

        public bool IsInvalid
        {
            get;
            set;
        }

        /// <summary>
        /// theInterface must not be null, because its Gateway and DnsServer values are read here to
        /// build the Gateway and DNS addresses.
        /// </summary>
        public NetworkGatewayDNSConfig(GatewayNetworkInfo theInterface, IPAddress theNetworkAddress, IPAddress theNetmask)
        {
            Interface = theInterface;
            NetworkAddress = theNetworkAddress;
            Netmask = theNetmask;
            Gateway = new IPAddress(theInterface.Gateway);
            DNS = new IPAddress(theInterface.DnsServer);
            IsInvalid = false;
        }

        /// <summary>
        /// Joins the result of ClusterNetworkConfig.GetNetworkAddress for NetworkAddress and
        /// Netmask with the prefix from GetPrefixFromMaskIP, separated by '/'.
        /// </summary>
        public string GetSubnet()
        {
            return ClusterNetworkConfig.GetNetworkAddress(NetworkAddress, Netmask).ToString() + "/" + ClusterNetworkConfig.GetPrefixFromMaskIP(Netmask);
        }

        public bool IsValidGateway()
        {
            if (Object.Equals(Gateway, IPAddress.Any) || Object.Equals(Gateway, IPAddress.None))
            {
                return false;
            }
            return ClusterNetworkConfig.IsSameSubnet(Gateway, NetworkAddress, Netmask);
        }

        /// <summary>
        /// Once a valid gateway exists, any DNS address that is set is accepted whatever its
        /// subnet. Only without a valid gateway must DNS lie in the interface's own subnet.
        /// </summary>
        public bool IsValidDNS()
        {
            if (Object.Equals(DNS, IPAddress.Any) || Object.Equals(DNS, IPAddress.None))
            {
                return false;
            }
            if (IsValidGateway())
            {
                return true;
            }
            return ClusterNetworkConfig.IsSameSubnet(DNS, NetworkAddress, Netmask);
        }
    }

    internal static class NetworkValidator
    {
        // Helper class to record information about a network interface.
        internal struct NetworkIP
        {
            public GatewayClusterNetworkType Type;

            public string NodeName;

            /// <summary>
            /// For a VLAN interface SetInterfaceInfo stores the parent interface's name here. Two
            /// VLANs on one port therefore match by name and differ only by VlanId, where -1 means
            /// unknown. This must never be null, because CheckNetworkNetmaskConflict calls Equals
            /// on it.
            /// </summary>
            public string InterfaceName;
            public Int16 VlanId;

            public IPAddress IpAddress;
            /// <summary>
            /// IPAddress.Any here means the address was not found on any interface, and
            /// CheckNetworkNetmaskConflict then skips the pair.
            /// </summary>
            public IPAddress Netmask;

            /// <summary>
            /// Range mask of a public file-system IP, used only by CheckNetworkIPRangeConflict.
            /// Static private, management and antivirus entries set it to IPAddress.None.
            /// </summary>
            public IPAddress FilesystemNetmask;
        }

        // Helper struct to bundle a NetworkIP together with a list of comparison NetworkIPs.
        internal struct NetworkServerIPConfig
        {
            /// <summary>
            /// NewIP is the proposed address, and OldIPs are that node's existing addresses without
            /// the one being replaced. A NewIP whose IpAddress is null is not checked itself, but
            /// its OldIPs are still compared against other configs' NewIPs.
            /// </summary>
            public NetworkIP NewIP;
            public List<NetworkIP> OldIPs;
        }

        // Get the name, vlanId and netmask for an interface.
        internal static bool SetInterfaceInfo(GatewayNetworkConfig theConfig, GatewayNetworkInfo theInterface, ref NetworkIP theNetworkIP)
        {
            // Returns false and leaves the struct untouched for a null interface, so callers set
            // InterfaceName to "" and VlanId to -1 beforehand. The callers here ignore the result.
            if (theInterface == null)
            {
                return false;
            }

            theNetworkIP.VlanId = theInterface.VlanId;
            theNetworkIP.InterfaceName = theInterface.Name;
            // If the VLAN's ParentIndex is out of range, the VLAN interface keeps its own name.
            if ((theInterface.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN) == TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.VLAN)
            {
                if (theInterface.ParentIndex >= 0 && theInterface.ParentIndex < theConfig.Interfaces.Count)
                {
                    theNetworkIP.InterfaceName = theConfig.Interfaces[theInterface.ParentIndex].Name;
                }
            }

            // Resets both fields so a nameless interface compares as "" with VLAN -1.
            if (theNetworkIP.InterfaceName == null)
            {
                theNetworkIP.InterfaceName = "";
                theNetworkIP.VlanId = -1;
                return false;
            }
            return true;
        }

        // Check if there's an IP conflict when comparing a new IP setting, to a comparison IP.
        internal static bool CheckNetworkIPConflict(NetworkIP theNewIP, List<NetworkIP> theOldIPs, out string theErrorMsg)
        {
            // Stops at the first existing address equal to the new one. Public entries are named
            // as a file system, and others by their network type's description. The new IpAddress
            // must not be null.
            theErrorMsg = "";

            foreach (var vOldIP in theOldIPs)
            {
                if (theNewIP.IpAddress.Equals(vOldIP.IpAddress))
                {
                    if (vOldIP.Type == GatewayClusterNetworkType.Public)
                    {
                        theErrorMsg = "IP " + vOldIP.IpAddress.ToString() + " is already used by a file system.";
                    }
                    else
                    {
                        theErrorMsg = "IP " + vOldIP.IpAddress.ToString() + " is already used by the " + Common.GetDescriptionFromEnumName(typeof(GatewayClusterNetworkType), vOldIP.Type.ToString()) + " network.";
                    }
                    return false;
                }
            }
            return true;
        }

        // Check if there's an IP range conflict when comparing a new IP setting, to a comparison IP.
        internal static bool CheckNetworkIPRangeConflict(NetworkIP theNewIP, List<NetworkIP> theOldIPs, out string theErrorMsg)
        {
            theErrorMsg = "";
            // The new entry's range mask length is computed once and reused for every old entry in
            // the loop.
            int vNewNetmaskLength = ClusterNetworkConfig.GetNetmaskLength(theNewIP.FilesystemNetmask);

            foreach (var vOldIP in theOldIPs)
            {
                bool vConflictFound = false;
                int vOldNetmaskLength = ClusterNetworkConfig.GetNetmaskLength(vOldIP.FilesystemNetmask);

                // Ignore checks for networks that don't even come close to a file system ip range.
                if (theNewIP.Type == GatewayClusterNetworkType.Public || vOldIP.Type == GatewayClusterNetworkType.Public)
                {
                    // Uses the old mask when its length is smaller, otherwise the new one, ties
                    // included, so both addresses are judged under one shared mask. For a public
                    // new IP against a static old IP carrying IPAddress.None, the comparison is
                    // made with whichever mask GetNetmaskLength ranks shorter.
                    if (vOldNetmaskLength < vNewNetmaskLength)
                    {
                        if (ClusterNetworkConfig.IsSameSubnet(theNewIP.IpAddress, vOldIP.IpAddress, vOldIP.FilesystemNetmask))
                        {
                            vConflictFound = true;
                        }
                    }
                    else if (ClusterNetworkConfig.IsSameSubnet(theNewIP.IpAddress, vOldIP.IpAddress, theNewIP.FilesystemNetmask))
                    {
                        vConflictFound = true;
                    }
                }

                // The first sentence names the old side: a public range shows its boundaries from
                // its address and mask length, and a static network is named by its IP and type.
                // The second sentence tells the user which mask to change, according to the new
                // side's type.
                if (vConflictFound)
                {
                    if (vOldIP.Type == GatewayClusterNetworkType.Public)
                    {
                        string vRangeBoundaries = ClusterNetworkConfig.GetIpRangeBoundaries(vOldIP.IpAddress, vOldNetmaskLength);
                        theErrorMsg = "IP range " + vRangeBoundaries + " is already used by a file system.";
                    }
                    else
                    {
                        theErrorMsg = "IP " + vOldIP.IpAddress.ToString() + " is used by the " + Common.GetDescriptionFromEnumName(typeof(GatewayClusterNetworkType), vOldIP.Type.ToString()) + " network and cannot be included in the IP range.";
                    }

                    if (theNewIP.Type == GatewayClusterNetworkType.Public)
                    {
                        theErrorMsg += " You need to use a different file system mask and/or IP range.";
                    }
                    else
                    {
                        theErrorMsg += " You need to use a different netmask and/or IP range.";
                    }
                    return false;
                }
            }
            return true;
        }

        // Check if there's a netmask or subnet conflict when comparing a new IP setting, to a comparison IP.
        internal static bool CheckNetworkNetmaskConflict(NetworkIP theNewIP, List<NetworkIP> theOldIPs, out string theErrorMsg, out bool theConfirm)
        {
            // Pairs of two public IPs are skipped, and so are pairs where either netmask is
            // IPAddress.Any because the address was not found on an interface. The remaining pairs
            // are compared under the mask with the smaller length, as in the range check.
            theErrorMsg = "";
            theConfirm = false;
            int vNewNetmaskLength = ClusterNetworkConfig.GetNetmaskLength(theNewIP.Netmask);

            foreach (var vOldIP in theOldIPs)
            {
                if (theNewIP.Type == GatewayClusterNetworkType.Public && vOldIP.Type == GatewayClusterNetworkType.Public)
                {
                    continue;
                }

                if (theNewIP.Netmask.Equals(IPAddress.Any) || vOldIP.Netmask.Equals(IPAddress.Any))
                {
                    continue;
                }

                bool vConflictFound = false;
                int vOldNetmaskLength = ClusterNetworkConfig.GetNetmaskLength(vOldIP.Netmask);

                if (vOldNetmaskLength < vNewNetmaskLength)
                {
                    if (ClusterNetworkConfig.IsSameSubnet(theNewIP.IpAddress, vOldIP.IpAddress, vOldIP.Netmask))
                    {
                        vConflictFound = true;
                    }
                }
                else if (ClusterNetworkConfig.IsSameSubnet(theNewIP.IpAddress, vOldIP.IpAddress, theNewIP.Netmask))
                {
                    vConflictFound = true;
                }

                if (vConflictFound)
                {
                    // Each side is shown as network/length using its own netmask. In the message a
                    // public old entry is called "file system" rather than its type description.
                    string vNetwork = ClusterNetworkConfig.GetNetworkAddress(theNewIP.IpAddress, theNewIP.Netmask).ToString() + "/" + vNewNetmaskLength;
                    string vNetworkConflict = ClusterNetworkConfig.GetNetworkAddress(vOldIP.IpAddress, vOldIP.Netmask).ToString() + "/" + vOldNetmaskLength;
                    string vConflictName = Common.GetDescriptionFromEnumName(typeof(GatewayClusterNetworkType), vOldIP.Type.ToString());
                    if (vOldIP.Type == GatewayClusterNetworkType.Public)
                    {
                        vConflictName = "file system";
                    }
                    // An overlap between two non-public networks is a hard failure. Where a public
                    // IP is involved, an overlap fails only when the interface name or VLAN
                    // differs, and then theConfirm is set. An overlap on the same interface and
                    // VLAN passes, and the loop continues.
                    if (theNewIP.Type != GatewayClusterNetworkType.Public && vOldIP.Type != GatewayClusterNetworkType.Public)
                    {
                        theErrorMsg = "Subnet " + vNetwork + " overlaps with " + vConflictName + " subnet " + vNetworkConflict + ".";
                        return false;
                    }
                    else if (!theNewIP.InterfaceName.Equals(vOldIP.InterfaceName) || theNewIP.VlanId != vOldIP.VlanId)
                    {
                        theErrorMsg = "Node " + theNewIP.NodeName + ": Subnet " + vNetwork + " overlaps with " + vConflictName + " subnet " + vNetworkConflict + " and are on different interfaces.";
                        theConfirm = true;
                        return false;
                    }
                }
            }
            return true;
        }

        // Validate the network IPs of all servers and nodes.
        internal static bool ValidateNetworkIP(List<NetworkServerIPConfig> theIPConfigs, out string theErrorMsg, out bool theConfirm)
        {
            // theErrorMsg and theConfirm are overwritten by every check call, so after a true
            // result they hold the last check's empty values. With an empty list they keep "" and
            // false.
            theErrorMsg = "";
            theConfirm = false;

            // First pass: each new IP is checked against the OldIPs of every config, so addresses
            // on other nodes count as well. All address checks for a new IP run before its range
            // checks.
            foreach (var vIPConfig in theIPConfigs)
            {
                if (vIPConfig.NewIP.IpAddress == null)
                {
                    continue;
                }
                foreach (var vConfig in theIPConfigs)
                {
                    if (!CheckNetworkIPConflict(vIPConfig.NewIP, vConfig.OldIPs, out theErrorMsg))
                    {
                        return false;
                    }
                }
                foreach (var vConfig in theIPConfigs)
                {
                    if (!CheckNetworkIPRangeConflict(vIPConfig.NewIP, vConfig.OldIPs, out theErrorMsg))
                    {
                        return false;
                    }
                }
            }

            // Second pass, reached only when no address or range conflict exists anywhere. Subnet
            // overlap is checked only against the new IP's own OldIPs, so theConfirm can be true
            // only when all hard checks passed.
            foreach (var vIPConfig in theIPConfigs)
            {
                if (vIPConfig.NewIP.IpAddress == null)
                {
                    continue;
                }
                if (!CheckNetworkNetmaskConflict(vIPConfig.NewIP, vIPConfig.OldIPs, out theErrorMsg, out theConfirm))
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Appends the node's current private (storage), management and antivirus addresses to
        /// theIPs. The type named by theNetworkToConfigure is left out, and a shared address is
        /// listed at most once. theNewIPAddress is used only to detect such sharing. A null node or
        /// gateway node adds nothing.
        /// </summary>
        private static void GetStaticNetworkIPs(GatewayClusterNetworkType theNetworkToConfigure, IPAddress theNewIPAddress, string theNodeName, ServerNode theServerNode, GatewayNetworkConfig theNetworkConfig, List<NetworkIP> theIPs)
        {
            // Address and Netmask are parallel lists, so the mask at the matching index belongs to
            // the address. If no interface holds the address, the result is (null, IPAddress.Any).
            // SetInterfaceInfo then leaves "" and -1, and the netmask check skips the entry.
            var vGetInterface = new Func<IPAddress, GatewayNetworkConfig, Tuple<GatewayNetworkInfo, IPAddress>>((ip, conf) =>
                {
                    foreach (var vInterface in conf.Interfaces)
                    {
                        for (int i = 0; i < vInterface.Address.Count; i++)
                        {
                            if (new IPAddress(vInterface.Address[i]).Equals(ip))
                            {
                                return new Tuple<GatewayNetworkInfo,IPAddress>(vInterface, new IPAddress(vInterface.Netmask[i]));
                            }
                        }
                    }
                    return new Tuple<GatewayNetworkInfo, IPAddress>(null, IPAddress.Any);
                });

            if (theServerNode == null)
            {
                return;
            }
            var vGatewayNode = theServerNode.GatewayNode;
            if (vGatewayNode == null)
            {
                return;
            }

            IPAddress vManagement = null;
            // A ManagementIP of 0 means none is set, and the server node's own IPAddress stands in
            // as the management address.
            if (vGatewayNode.ManagementIP != 0)
            {
                vManagement = new IPAddress(vGatewayNode.ManagementIP);
            }
            else
            {
                vManagement = new IPAddress(theServerNode.IPAddress);
            }
            IPAddress vStorage = new IPAddress(theServerNode.PrivateIPAddress);
            // By default vEqual says management and storage share one address. When configuring
            // Private or Management it instead says whether the new address equals the other one
            // of the pair. For example, configuring Management with the current storage address
            // leaves storage out, so reusing that address raises no conflict.
            bool vEqual = Object.Equals(vManagement, vStorage);
            if (theNetworkToConfigure == GatewayClusterNetworkType.Private)
            {
                vEqual = Object.Equals(theNewIPAddress, vManagement);
            }
            else if (theNetworkToConfigure == GatewayClusterNetworkType.Management)
            {
                vEqual = Object.Equals(theNewIPAddress, vStorage);
            }

            #pragma warning disable 219
            Tuple<GatewayNetworkInfo, IPAddress> vInterfaceMask = null;
            #pragma warning restore 219
            NetworkIP vStorageNetworkIP = new NetworkIP();
            // Storage is listed unless it is the network being configured or vEqual holds. For
            // Antivirus or None, an address shared with management is then listed only once, as
            // management.
            if (theNetworkToConfigure != GatewayClusterNetworkType.Private && !vEqual)
            {
                vStorageNetworkIP.Type = GatewayClusterNetworkType.Private;
                vStorageNetworkIP.NodeName = theNodeName;
                vStorageNetworkIP.InterfaceName = "";
                vStorageNetworkIP.VlanId = -1;
                vStorageNetworkIP.FilesystemNetmask = IPAddress.None;
                vStorageNetworkIP.IpAddress = vStorage;
                vInterfaceMask = vGetInterface(vStorageNetworkIP.IpAddress, theNetworkConfig);
                vStorageNetworkIP.Netmask = vInterfaceMask.Item2;
                SetInterfaceInfo(theNetworkConfig, vInterfaceMask.Item1, ref vStorageNetworkIP);
                theIPs.Add(vStorageNetworkIP);
            }

            NetworkIP vManagementNetworkIP = new NetworkIP();
            if (theNetworkToConfigure != GatewayClusterNetworkType.Management)
            {
                // When configuring Private with the management address, vEqual is true and
                // management is omitted as well. The new private IP may then share it.
                if (!vEqual || theNetworkToConfigure != GatewayClusterNetworkType.Private)
                {
                    vManagementNetworkIP.Type = GatewayClusterNetworkType.Management;
                    vManagementNetworkIP.NodeName = theNodeName;
                    vManagementNetworkIP.InterfaceName = "";
                    vManagementNetworkIP.VlanId = -1;
                    vManagementNetworkIP.FilesystemNetmask = IPAddress.None;
                    vManagementNetworkIP.IpAddress = vManagement;
                    vInterfaceMask = vGetInterface(vManagementNetworkIP.IpAddress, theNetworkConfig);
                    vManagementNetworkIP.Netmask = vInterfaceMask.Item2;
                    SetInterfaceInfo(theNetworkConfig, vInterfaceMask.Item1, ref vManagementNetworkIP);
                    theIPs.Add(vManagementNetworkIP);
                }
            }

            NetworkIP vAntiVirusNetworkIP = new NetworkIP();
            if (theNetworkToConfigure != GatewayClusterNetworkType.Antivirus)
            {
                // An AntivirusIP of 0 means no antivirus address. A set one is listed with no
                // shared-address exception.
                if (vGatewayNode.AntivirusIP != 0)
                {
                    vAntiVirusNetworkIP.Type = GatewayClusterNetworkType.Antivirus;
                    vAntiVirusNetworkIP.NodeName = theNodeName;
                    vAntiVirusNetworkIP.InterfaceName = "";
                    vAntiVirusNetworkIP.VlanId = -1;
                    vAntiVirusNetworkIP.FilesystemNetmask = IPAddress.None;
                    vAntiVirusNetworkIP.IpAddress = new IPAddress(vGatewayNode.AntivirusIP);
                    vInterfaceMask = vGetInterface(vAntiVirusNetworkIP.IpAddress, theNetworkConfig);
                    vAntiVirusNetworkIP.Netmask = vInterfaceMask.Item2;
                    SetInterfaceInfo(theNetworkConfig, vInterfaceMask.Item1, ref vAntiVirusNetworkIP);
                    theIPs.Add(vAntiVirusNetworkIP);
                }
            }
        }

        /// <summary>
        /// Lists every non-zero public file-system IP of the config as a Public entry. The one at
        /// index theExcludeFsIPIndex of domain theExcludeDomainId, the entry being edited, is
        /// skipped. Because i starts at 0, passing -1 excludes nothing.
        /// </summary>
        private static void GetPublicNetworkIPs(Guid theExcludeDomainId, int theExcludeFsIPIndex, string theNodeName, GatewayNetworkConfig theNetworkConfig, List<NetworkIP> theIPs)
        {
            foreach (var vPublicIP in theNetworkConfig.PublicIPs)
            {
                for (int i = 0; i < vPublicIP.IPs.Length; i++)
                {
                    if (vPublicIP.DomainId.Equals(theExcludeDomainId) && i == theExcludeFsIPIndex)
                    {
                        continue;
                    }
                    GatewayPublicIPItem vPublicIPItem = vPublicIP.IPs[i];
                    if (vPublicIPItem.PublicIP == 0)
                    {
                        continue;
                    }
                    NetworkIP vNetworkIP = new NetworkIP();
                    vNetworkIP.Type = GatewayClusterNetworkType.Public;
                    vNetworkIP.NodeName = theNodeName;
                    vNetworkIP.InterfaceName = "";
                    vNetworkIP.VlanId = -1;
                    vNetworkIP.IpAddress = Common.GetIPAddressFromServerName((uint)vPublicIPItem.PublicIP);
                    vNetworkIP.Netmask = Common.GetIPAddressFromServerName((uint)vPublicIPItem.PublicNetmask);
                    vNetworkIP.FilesystemNetmask = Common.GetIPAddressFromServerName((uint)vPublicIPItem.FilesystemNetmask);
                    // The interface comes from the first network whose NetworkId matches. An
                    // out-of-range InterfaceIndex or no match leaves InterfaceName "" and VlanId
                    // -1.
                    foreach (var vNetwork in theNetworkConfig.Networks)
                    {
                        if (vPublicIPItem.NetworkId == vNetwork.NetworkId)
                        {
                            int vInterfaceIndex = vNetwork.InterfaceIndex;
                            if (vInterfaceIndex < 0 || vInterfaceIndex >= theNetworkConfig.Interfaces.Count)
                            {
                                break;
                            }
                            SetInterfaceInfo(theNetworkConfig, theNetworkConfig.Interfaces[vInterfaceIndex], ref vNetworkIP);
                            break;
                        }
                    }
                    theIPs.Add(vNetworkIP);
                }
            }
        }

        // Validate every managed and antivirus network IP that cannot have the same subnet.
        internal static bool ValidateStaticIP(GatewayClusterNetworkType theType, List<InterfaceMappingViewModel> theStaticIPs, IPAddress theStaticNetmask, Int16 theVlanId, out string theErrorMsg, out bool theConfirm)
        {
            // vIPConfig is a struct declared once and reused, and Add stores a copy. OldIPs gets a
            // fresh list on every pass, so stored configs never share a list.
            theErrorMsg = "";
            theConfirm = false;
            List<NetworkServerIPConfig> vIPConfigs = new List<NetworkServerIPConfig>();
            NetworkServerIPConfig vIPConfig = new NetworkServerIPConfig();
            foreach (InterfaceMappingViewModel vStaticIP in theStaticIPs)
            {
                // Entries whose server has no gateway node are left out of validation entirely.
                if (vStaticIP.Server.GatewayNode == null)
                {
                    continue;
                }
                // A slot that had an IP may not be emptied, while a slot that never had one may
                // stay empty. It is still added with a null address, so its node's OldIPs take
                // part in the checks.
                if (vStaticIP.IpAddress == null && vStaticIP.InitialIpAddress != null)
                {
                    theErrorMsg = "IP cannot be cleared.";
                    return false;
                }
                if (vStaticIP.IpAddress != null)
                {
                    if (vStaticIP.SelectedInterface == null)
                    {
                        theErrorMsg = "You cannot set an IP without an interface.";
                        return false;
                    }
                    // Each set IP is compared with every other set IP in both directions: none may
                    // repeat, and all must share one subnet under theStaticNetmask.
                    foreach (var vOtherIP in theStaticIPs)
                    {
                        if (Object.ReferenceEquals(vStaticIP, vOtherIP))
                        {
                            continue;
                        }
                        if (vOtherIP.IpAddress == null)
                        {
                            continue;
                        }
                        if (vStaticIP.IpAddress.Equals(vOtherIP.IpAddress))
                        {
                            theErrorMsg = "IP " + vStaticIP.IpAddress.ToString() + " is used more than once.";
                            return false;
                        }
                        if (!ClusterNetworkConfig.IsSameSubnet(vStaticIP.IpAddress, vOtherIP.IpAddress, theStaticNetmask))
                        {
                            theErrorMsg = "All IPs must be within the same range. You need to use a different netmask and/or IP range.";
                            return false;
                        }
                    }
                }

                vIPConfig.NewIP.Type = theType;
                vIPConfig.NewIP.NodeName = vStaticIP.Server.NodeName;
                vIPConfig.NewIP.InterfaceName = "";
                vIPConfig.NewIP.VlanId = -1;
                vIPConfig.NewIP.IpAddress = vStaticIP.IpAddress;
                vIPConfig.NewIP.Netmask = theStaticNetmask;
                vIPConfig.NewIP.FilesystemNetmask = IPAddress.None;
                SetInterfaceInfo(vStaticIP.Config, vStaticIP.SelectedInterface, ref vIPConfig.NewIP);
                // The VLAN always comes from the form value, replacing whatever SetInterfaceInfo
                // read from the chosen interface. The interface name, which is the parent's for a
                // VLAN interface, is kept.
                vIPConfig.NewIP.VlanId = theVlanId;
                vIPConfig.OldIPs = new List<NetworkIP>();
                // Passing theType and the new address leaves out the network being configured and
                // applies the shared-address exception. All public IPs are included, since
                // Guid.Empty with -1 excludes none.
                GetStaticNetworkIPs(theType, vIPConfig.NewIP.IpAddress, vIPConfig.NewIP.NodeName, vStaticIP.Server, vStaticIP.Config, vIPConfig.OldIPs);
                GetPublicNetworkIPs(Guid.Empty, -1, vIPConfig.NewIP.NodeName, vStaticIP.Config, vIPConfig.OldIPs);
                vIPConfigs.Add(vIPConfig);
            }

            return ValidateNetworkIP(vIPConfigs, out theErrorMsg, out theConfirm);
        }

        // Validate the public IP fields of the array, pairwise for empty fields and duplicate entries.
        internal static bool ValidatePublicIPFields(List<PublicIpViewModel> thePublicIPs, bool theCheckHostname, bool theCheckIP, IPAddress theFilesystemNetmask, out string theErrorMsg)
        {
            // Checks only the form contents, not existing node addresses. Rows missing either an
            // IP or a hostname are never used as the other side of a pair, so partly filled rows
            // are not compared.
            theErrorMsg = "";

            foreach (PublicIpViewModel vMainIP in thePublicIPs)
            {
                if (theCheckIP && vMainIP.IpAddress == null)
                {
                    theErrorMsg = "IP address cannot be empty.";
                    return false;
                }
                if (theCheckHostname && String.IsNullOrEmpty(vMainIP.Host))
                {
                    theErrorMsg = "Hostname cannot be empty.";
                    return false;
                }
                foreach (PublicIpViewModel vIP in thePublicIPs)
                {
                    if (Object.ReferenceEquals(vMainIP, vIP))
                    {
                        continue;
                    }
                    if (vIP.IpAddress == null || String.IsNullOrEmpty(vIP.Host))
                    {
                        continue;
                    }

                    // The theCheckIP and theCheckHostname guards above ensure vMainIP.IpAddress
                    // and vMainIP.Host are set before Equals is called on them. Every pair must
                    // share a subnet under theFilesystemNetmask.
                    if (theCheckIP && vIP.IpAddress != null)
                    {
                        if (vMainIP.IpAddress.Equals(vIP.IpAddress))
                        {
                            theErrorMsg = "IP " + vMainIP.IpAddress.ToString() + " is used more than once.";
                            return false;
                        }

                        if (!ClusterNetworkConfig.IsSameSubnet(vMainIP.IpAddress, vIP.IpAddress, theFilesystemNetmask))
                        {
                            theErrorMsg = "All IPs must be within the same range. You need to use a different file system mask and/or IP range.";
                            return false;
                        }
                    }

                    if (theCheckHostname && !String.IsNullOrEmpty(vIP.Host) && vMainIP.Host.Equals(vIP.Host))
                    {
                        theErrorMsg = "Hostname " + vMainIP.Host + " is used more than once.";
                        return false;
                    }
                }
            }
            return true;
        }

        // Validate the public IPs of the array for configuration conflicts.
        internal static bool ValidatePublicIP(Guid theDomainId, List<PublicIpViewModel> thePublicIPs, IPAddress thePublicNetmask, IPAddress theFilesystemNetmask, IPAddress theGatewayIP, int theNetworkId, out bool theConfirm, out string theErrorMsg)
        {
            // theConfirm comes before theErrorMsg in this signature, unlike ValidateStaticIP.
            // Entries without a gateway node or an IP are skipped, and so are all the later checks
            // for them.
            theErrorMsg = "";
            theConfirm = false;
            List<NetworkServerIPConfig> vIPConfigs = new List<NetworkServerIPConfig>();
            NetworkServerIPConfig vIPConfig = new NetworkServerIPConfig();
            foreach (PublicIpViewModel vPublicIP in thePublicIPs)
            {
                if (vPublicIP.GatewayNode == null)
                {
                    continue;
                }
                if (vPublicIP.IpAddress == null)
                {
                    continue;
                }

                vIPConfig.NewIP.Type = GatewayClusterNetworkType.Public;
                vIPConfig.NewIP.NodeName = "";
                // NodeName stays "" when the gateway node's parent is not a ServerNode.
                // GetStaticNetworkIPs then receives null and adds no static addresses.
                var vServerNode = vPublicIP.GatewayNode.ParentNode as ServerNode;
                if (vServerNode != null)
                {
                    vIPConfig.NewIP.NodeName = vServerNode.NodeName;
                }
                vIPConfig.NewIP.InterfaceName = "";
                vIPConfig.NewIP.VlanId = -1;
                vIPConfig.NewIP.IpAddress = vPublicIP.IpAddress;
                // The new entry carries both masks. The public netmask feeds the subnet-overlap
                // check, and the file-system mask feeds the range check.
                vIPConfig.NewIP.Netmask = thePublicNetmask;
                vIPConfig.NewIP.FilesystemNetmask = theFilesystemNetmask;
                foreach (var vNetwork in vPublicIP.Config.Networks)
                {
                    if (theNetworkId == vNetwork.NetworkId)
                    {
                        int vInterfaceIndex = vNetwork.InterfaceIndex;
                        if (vInterfaceIndex < 0 || vInterfaceIndex >= vPublicIP.Config.Interfaces.Count)
                        {
                            break;
                        }
                        SetInterfaceInfo(vPublicIP.Config, vPublicIP.Config.Interfaces[vInterfaceIndex], ref vIPConfig.NewIP);
                        break;
                    }
                }
                vIPConfig.OldIPs = new List<NetworkIP>();
                var vNode = vPublicIP.GatewayNode.ParentNode as ServerNode;
                // GatewayClusterNetworkType.None with a null address lists all of the node's
                // static addresses. GetPublicNetworkIPs leaves out only this entry's own slot,
                // identified by theDomainId and FsIPIndex.
                GetStaticNetworkIPs(GatewayClusterNetworkType.None, null, vIPConfig.NewIP.NodeName, vNode, vPublicIP.Config, vIPConfig.OldIPs);
                GetPublicNetworkIPs(theDomainId, vPublicIP.FsIPIndex, vIPConfig.NewIP.NodeName, vPublicIP.Config, vIPConfig.OldIPs);
                vIPConfigs.Add(vIPConfig);
            }

            if (theGatewayIP != null && !theGatewayIP.Equals(IPAddress.Any))
            {
                foreach (PublicIpViewModel vOtherPublicIP in thePublicIPs)
                {
                    if (vOtherPublicIP.IpAddress == null)
                    {
                        continue;
                    }
                    if (!ClusterNetworkConfig.IsSameSubnet(vOtherPublicIP.IpAddress, theGatewayIP, thePublicNetmask))
                    {
                        theErrorMsg = "Gateway is not in the same subnet as IP " + vOtherPublicIP.IpAddress.ToString() + ".";
                        return false;
                    }
                }
            }

            return ValidateNetworkIP(vIPConfigs, out theErrorMsg, out theConfirm);
        }
    }

    // Helper class to keep track of data for nodes when validating and synchronizing network configurations.
    internal class NetworkConfigData
    {
        internal GatewayNetworkConfig Config
        {
            get;
            set;
        }
        internal int OldInterfaceIndex
        {
            get;
            set;
        }
        internal int NewInterfaceIndex
        {
            get;
            set;
        }
        internal Int16 VlanId
        {
            get;
            set;
        }
        internal UInt16 Mtu
        {
            get;
            set;
        }
        internal GatewayClusterNetwork Network
        {
            get;
            set;
        }
        internal IPAddress IP
        {
            get;
            set;
        }
        internal IPAddress Netmask
        {
            get;
            set;
        }
        internal bool CreateNetwork
        {
            get;
            set;
        }
        internal bool ModifyNetwork
        {
            get;
            set;
        }
        internal bool DeleteNetwork
        {
            get;
            set;
        }
        /// <summary>
        /// IP and Netmask are not assigned here and stay null until set separately.
        /// </summary>
        internal NetworkConfigData(GatewayNetworkConfig theConfig, int theOldInterfaceIndex, int theNewInterfaceIndex, UInt16 theMtu, Int16 theVlanId, GatewayClusterNetwork theNetwork, bool theCreateNetwork, bool theModifyNetwork, bool theDeleteNetwork)
        {
            this.Config = theConfig;
            this.OldInterfaceIndex = theOldInterfaceIndex;
            this.NewInterfaceIndex = theNewInterfaceIndex;
            this.VlanId = theVlanId;
            this.Mtu = theMtu;
            this.Network = theNetwork;
            this.CreateNetwork = theCreateNetwork;
            this.ModifyNetwork = theModifyNetwork;
            this.DeleteNetwork = theDeleteNetwork;
        }
    }

}
