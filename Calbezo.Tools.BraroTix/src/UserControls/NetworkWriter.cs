/*
 * Renders network configuration gathered from server nodes as plain-text reports: an error
 * summary, one public-IP table set per file system, one interface table per cluster network, and
 * an indented per-node listing of interfaces. The constructor stores a list of (node, config)
 * pairs, where a config may be null, along with the domain list. Each Get...Text method fills a
 * fresh AsciiWriter and returns its text, so the calls share no output and can come in any order.
 * Each table is built in two passes over the same rows: the first widens each column to fit its
 * longest value, and the second writes the header and the rows with those widths.
 */
using Calbezo.Tools.BraroTix.Classes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System;
using System.Collections.Generic;
using System.Net;

namespace Calbezo.Tools.BraroTix.UserControls
{
    class NetworkWriter
    {
        #region Private properties

        /// <summary>
        /// Each entry pairs a node with its collected config, which may be null. List order sets
        /// the row order in every table and listing.
        /// </summary>
        List<Tuple<ServerNode, GatewayNetworkConfig>> myServerNetworkConfigs;
        /// <summary>
        /// Domains, each rendered as its own file-system section.
        /// </summary>
        List<GatewayDomain> myDomains;

        readonly string myFsColumnHeaderNode = "Node";
        readonly string myFsColumnHeaderHostname = "Hostname";
        readonly string myFsColumnHeaderPublicIP = "Public IP";
        readonly string myFsColumnHeaderNetwork = "NetworkID";
        readonly string myFsColumnHeaderNetmask = "Netmask";
        readonly string myFsColumnHeaderFsMask = "File system mask";
        readonly string myFsColumnHeaderGateway = "Gateway";
        readonly string myFsColumnHeaderDns = "DNS";
        readonly string myFsColumnHeaderVipTransferAll = "Vip transfer all";
        readonly string myFsColumnHeaderIPCount = "IP count";

        readonly string myNetworkColumnHeaderNode = "Node";
        readonly string myNetworkColumnHeaderInterface = "Interface";
        readonly string myNetworkColumnHeaderVlan = "VLAN";
        readonly string myNetworkColumnHeaderParent = "ParentInterfaceID";
        /// <summary>
        /// Must match the four columns written for each network table, because WriteTableTitle uses
        /// it to size the title bar.
        /// </summary>
        readonly int myNetworkColumnCount = 4;

        #endregion

        internal NetworkWriter(List<Tuple<ServerNode, GatewayNetworkConfig>> theServerNetworkConfigs,
                                List<GatewayDomain> theDomains)
        {
            myServerNetworkConfigs = theServerNetworkConfigs;
            myDomains = theDomains;
        }

        internal String GetErrorsText(String theCommonErrors, String theGetAllDomainsErrors, String theNodeErrors)
        {
            AsciiWriter aWriter = new AsciiWriter();
            // Used for both the title bars and the closing star lines, so each section is framed
            // at the same width.
            int aLineLength = 80;

            aWriter.Buffer.Append("Errors that occurred while attempting to collect network config");
            aWriter.NewLine(1);

            // Each section is written only when its text is neither null nor empty. The intro line
            // is always written, even when all three are empty.
            if (!String.IsNullOrEmpty(theCommonErrors))
            {
                aWriter.NewLine(1);
                aWriter.WriteTitle("Failed preconditions", aLineLength);
                aWriter.NewLine(1);
                aWriter.Buffer.Append(theCommonErrors);
                aWriter.NewLine(1);
                aWriter.WriteHorizontalLine(aLineLength);
                aWriter.NewLine(1);
            }

            if (!String.IsNullOrEmpty(theGetAllDomainsErrors))
            {
                aWriter.NewLine(1);
                aWriter.WriteTitle("Request: GetAllDomains", aLineLength);
                aWriter.NewLine(1);
                aWriter.Buffer.Append(theGetAllDomainsErrors);
                aWriter.NewLine(1);
                aWriter.WriteHorizontalLine(aLineLength);
                aWriter.NewLine(1);
            }

            if (!String.IsNullOrEmpty(theNodeErrors))
            {
                aWriter.NewLine(1);
                aWriter.WriteTitle("Request: GetServerNetworkConfig / GetOsInformation", aLineLength);
                aWriter.NewLine(1);
                aWriter.Buffer.Append(theNodeErrors);
                aWriter.NewLine(1);
                aWriter.WriteHorizontalLine(aLineLength);
                aWriter.NewLine(1);
            }
          
            return aWriter.Buffer.ToString();
        }

        internal String GetFilesystemsText()
        {
            AsciiWriter aWriter = new AsciiWriter();
            WriteFilesystemsText(aWriter);

            return aWriter.Buffer.ToString();
        }

        internal String GetNetworksText(GatewayClusterNode theGatewayClusterNode)
        {
            AsciiWriter aWriter = new AsciiWriter();
            WriteNetworksText(theGatewayClusterNode, aWriter);

            return aWriter.Buffer.ToString();
        }

        internal String GetNodesText()
        {
            AsciiWriter aWriter = new AsciiWriter();
            WriteNodesText(aWriter);

            return aWriter.Buffer.ToString();
        }

        void WriteFilesystemsText(AsciiWriter theWriter)
        {
            // The count in the heading is the number of domains, and one section follows for each.
            theWriter.Buffer.Append($"File systems ({myDomains.Count})");
            theWriter.NewLine(1);

            // Each file system (table)
            for(int i = 0; i < myDomains.Count; i++)
            {
                GatewayDomain aDomain = myDomains[i];
                // Holds one entry per server, in server order, with a null IP entry where the
                // server has nothing for this domain. Every table below therefore has one row per
                // node.
                List<Tuple<ServerNode, GatewayPublicIP>> aPublicIPs = GetPublicIPs(aDomain.DomainId);

                // File system columns.
                int fsNodeLength = myFsColumnHeaderNode.Length + 1;
                int fsHostnameLength = myFsColumnHeaderHostname.Length + 1;
                // 16 fits a dotted IPv4 address of up to 15 characters plus a space. This column
                // is not measured, so longer fallback text widens its row.
                int fsPublicIPLength = 16;
                int fsDnsLength = myFsColumnHeaderDns.Length + 1;
                int fsVipTransferAllLength = myFsColumnHeaderVipTransferAll.Length + 1;
                int fsIPCountLength = myFsColumnHeaderIPCount.Length + 1;

                int nwIntegerLength = 22;
                int nwNetworkIdColumnLength = myFsColumnHeaderNetwork.Length + 1;
                
                // Determine the proper padding for each column.
                foreach(var aPublicIP in aPublicIPs)
                {
                    ServerNode aNode = aPublicIP.Item1;
                    GatewayPublicIP aIP = aPublicIP.Item2;

                    // Node name.
                    String aNodeStr = GetNodeString(aNode);
                    if (aNodeStr.Length >= fsNodeLength)
                    {
                        fsNodeLength = aNodeStr.Length + 1;
                    }

                    // A node with no public IP for this domain adds only its name to the width
                    // pass.
                    if(aIP != null)
                    {
                        // Hostname.
                        if(aIP.HostName.Length >= fsHostnameLength)
                        {
                            fsHostnameLength = aIP.HostName.Length + 1;
                        }
                        
                        // DNS.
                        String aFsDnsStr = GetFsIPString(aIP.Dns);
                        if(aFsDnsStr.Length >= fsDnsLength)
                        {
                            fsDnsLength = aFsDnsStr.Length + 1;
                        }
                    }
                }
                
                // Widths for the five-column file-system table.
                int[] aFsColumnWidths = new int[]
                {
                    fsNodeLength, fsHostnameLength, fsDnsLength,
                    fsVipTransferAllLength, fsIPCountLength
                };
                
                // Widths for the six-column IP[j] tables. The node column is shared so both tables
                // line up on the left.
                int[] aPublicIPColumnWidths = new int[]
                {
                    fsNodeLength, fsPublicIPLength, nwNetworkIdColumnLength,
                    nwIntegerLength, nwIntegerLength, fsPublicIPLength
                };

                // The title is sized from the six IP-table columns, not the five file-system
                // columns, so its bar matches the width of the IP tables below it.
                int aTotalColumnWidth = (fsNodeLength + fsPublicIPLength +
                                    nwIntegerLength + nwIntegerLength +
                                    nwNetworkIdColumnLength + fsPublicIPLength);

                // New table.
                theWriter.NewLine(1);
                theWriter.WriteTableTitle($"{aDomain.Name}, FSID <{aDomain.DomainId}>", aPublicIPColumnWidths.Length, aTotalColumnWidth);
                // WriteTitle does not end the line, so two newlines end the title line and leave
                // one blank line before the table.
                theWriter.NewLine(2);

                // File system columns header.
                theWriter.WriteHorizontalTableLine(aFsColumnWidths);

                theWriter.WriteTableColumn(myFsColumnHeaderNode, fsNodeLength);
                theWriter.WriteTableColumn(myFsColumnHeaderHostname, fsHostnameLength);
                theWriter.WriteTableColumn(myFsColumnHeaderDns, fsDnsLength);
                theWriter.WriteTableColumn(myFsColumnHeaderVipTransferAll, fsVipTransferAllLength);
                theWriter.WriteTableColumn(myFsColumnHeaderIPCount, fsIPCountLength, true);
                
                theWriter.WriteHorizontalTableLine(aFsColumnWidths);

                // File system column values.
                foreach(var aPublicIP in aPublicIPs)
                {
                    ServerNode aNodeRef = aPublicIP.Item1;
                    GatewayPublicIP aPublicIPRef = aPublicIP.Item2;

                    theWriter.WriteTableColumn(GetNodeString(aNodeRef), fsNodeLength);

                    // A node without an entry for this domain still gets a complete row of "N/A"
                    // cells, with the last one closing the row.
                    if (aPublicIPRef != null)
                    {
                        theWriter.WriteTableColumn(aPublicIPRef.HostName, fsHostnameLength);
                        theWriter.WriteTableColumn(GetFsIPString(aPublicIPRef.Dns), fsDnsLength);
                        theWriter.WriteTableColumn(aPublicIPRef.VipTransferAll.ToString(), fsVipTransferAllLength);
                        theWriter.WriteTableColumn(ClusterNetworkConfig.GetPublicIPCount(aPublicIPRef).ToString(), fsIPCountLength, true);
                    }
                    else
                    {
                        theWriter.WriteTableColumn("N/A", fsHostnameLength);
                        theWriter.WriteTableColumn("N/A", fsDnsLength);
                        theWriter.WriteTableColumn("N/A", fsVipTransferAllLength);
                        theWriter.WriteTableColumn("N/A", fsIPCountLength, true);
                    }
                }

                theWriter.WriteHorizontalTableLine(aFsColumnWidths);
                
                // Write public IP table per item count.
                for (int j = 0; j < 8; j++)
                {
                    List<Tuple<ServerNode, GatewayPublicIPItem>> aPublicIPItemList = new List<Tuple<ServerNode, GatewayPublicIPItem>>();
                    int aUnknownIPs = 0;

                    // Collect IPs per node, null if unknown
                    foreach(var aPublicIPTuple in aPublicIPs)
                    {
                        GatewayPublicIP aPublicIP = aPublicIPTuple.Item2;
                        GatewayPublicIPItem aPublicIPItem = null;

                        if(aPublicIP != null &&
                            j < aPublicIP.IPs.Length &&
                            aPublicIP.IPs[j].PublicIP != 0)
                        {
                            aPublicIPItem = aPublicIP.IPs[j];
                        }
                        else
                        {
                            aUnknownIPs++;
                        }

                        // Every node is added, with null for an unknown slot, so each IP[j] table
                        // lists the same nodes in the same order as the file-system table.
                        aPublicIPItemList.Add(new Tuple<ServerNode, GatewayPublicIPItem>(aPublicIPTuple.Item1, aPublicIPItem));
                    }

                    // No public IP table to print.
                    if (aUnknownIPs == aPublicIPs.Count)
                    {
                        continue;
                    }
                    
                    String aIPTableTitle = $"IP[{j}]";

                    theWriter.NewLine(1);
                    theWriter.Buffer.Append(aIPTableTitle);
                    theWriter.NewLine(1);

                    // Header row and borders use the six IP-table widths. The order of these cells
                    // must match the value cells below.
                    theWriter.WriteHorizontalTableLine(aPublicIPColumnWidths);

                    theWriter.WriteTableColumn(myFsColumnHeaderNode, fsNodeLength);
                    theWriter.WriteTableColumn(myFsColumnHeaderPublicIP, fsPublicIPLength);
                    theWriter.WriteTableColumn(myFsColumnHeaderNetwork, nwNetworkIdColumnLength);
                    theWriter.WriteTableColumn(myFsColumnHeaderNetmask, nwIntegerLength);
                    theWriter.WriteTableColumn(myFsColumnHeaderFsMask, nwIntegerLength);
                    theWriter.WriteTableColumn(myFsColumnHeaderGateway, fsPublicIPLength, true);

                    theWriter.WriteHorizontalTableLine(aPublicIPColumnWidths);

                    foreach (var aPublicIPItemTuple in aPublicIPItemList)
                    {
                        ServerNode aNode = aPublicIPItemTuple.Item1;
                        GatewayPublicIPItem aPublicIPItem = aPublicIPItemTuple.Item2;
                                               
                        theWriter.WriteTableColumn(GetNodeString(aNode), fsNodeLength);

                        // A node whose slot j is unknown keeps its row, filled with "N/A".
                        if (aPublicIPItem != null)
                        {
                            theWriter.WriteTableColumn(GetFsIPString(aPublicIPItem.PublicIP), fsPublicIPLength);
                            theWriter.WriteTableColumn(aPublicIPItem.NetworkId.ToString(), nwNetworkIdColumnLength);
                            theWriter.WriteTableColumn(GetFsMaskString(aPublicIPItem.PublicNetmask), nwIntegerLength);
                            theWriter.WriteTableColumn(GetFsMaskString(aPublicIPItem.FilesystemNetmask), nwIntegerLength);
                            theWriter.WriteTableColumn(GetFsIPString(aPublicIPItem.Gateway), fsPublicIPLength, true);
                        }
                        else
                        {
                            theWriter.WriteTableColumn("N/A", fsPublicIPLength);
                            theWriter.WriteTableColumn("N/A", nwNetworkIdColumnLength);
                            theWriter.WriteTableColumn("N/A", nwIntegerLength);
                            theWriter.WriteTableColumn("N/A", nwIntegerLength);
                            theWriter.WriteTableColumn("N/A", fsPublicIPLength, true);
                        }
                    }

                    theWriter.WriteHorizontalTableLine(aPublicIPColumnWidths);
                }
            }
        }
        
        /// <summary>
        /// Passes the value, cast to 32 bits, to Common.GetIPAddressFromServerName. If that call
        /// throws, the raw decimal number is shown instead.
        /// </summary>
        String GetFsIPString(Int64 theIP)
        {
            String aStr;
            try
            {
                aStr = Common.GetIPAddressFromServerName((UInt32)theIP).ToString();
            }
            catch
            {
                aStr = theIP.ToString();
            }
            return aStr;
        }

        /// <summary>
        /// Works like GetFsIPString but appends the value from
        /// ClusterNetworkConfig.GetNetmaskLength, giving "{mask} (/{length})". An exception from
        /// either call falls back to the raw number.
        /// </summary>
        String GetFsMaskString(Int64 theMask)
        {
            String aStr;
            try
            {
                var aMask = Common.GetIPAddressFromServerName((UInt32)theMask);
                Int32 aMaskLength = ClusterNetworkConfig.GetNetmaskLength(aMask);

                aStr = $"{aMask.ToString()} (/{aMaskLength})";
            }
            catch
            {
                aStr = theMask.ToString();
            }
            return aStr;
        }

        /// <summary>
        /// Returns one pair per server in myServerNetworkConfigs order. Each pair holds the first
        /// non-null public IP whose DomainId matches, or null when the config is null or nothing
        /// matches. Later matches for the same domain are ignored.
        /// </summary>
        List<Tuple<ServerNode, GatewayPublicIP>> GetPublicIPs (Guid theDomainId)
        {
            List<Tuple<ServerNode, GatewayPublicIP>> aPublicIPs = new List<Tuple<ServerNode, GatewayPublicIP>>();
            
            foreach (var aTuple in myServerNetworkConfigs)
            {
                ServerNode aNode = aTuple.Item1;
                GatewayPublicIP aPublicIP = null;

                if (aTuple.Item2 != null)
                {
                    foreach (var aItem in aTuple.Item2.PublicIPs)
                    {
                        if (aItem != null &&
                            aItem.DomainId == theDomainId)
                        {
                            aPublicIP = aItem;
                            break;
                        }
                    }
                }

                aPublicIPs.Add(new Tuple<ServerNode, GatewayPublicIP>(aNode, aPublicIP));
            }
            
            return aPublicIPs;
        }

        void WriteNetworksText(GatewayClusterNode theGatewayClusterNode, AsciiWriter theWriter)
        {
            HashSet<Int32> aHandledIDs = new HashSet<Int32>();

            // The lock on the Networks collection is held for the whole enumeration and all
            // rendering, so other code that locks the same collection waits until this text is
            // complete.
            lock (theGatewayClusterNode.Networks)
            {
                theWriter.Buffer.Append($"Networks ({theGatewayClusterNode.Networks.Count})");
                theWriter.NewLine(1);

                foreach (var aNetwork in theGatewayClusterNode.Networks)
                {
                    // For each network config on all servers, we want to know the network info corresponding to this network ID.
                    List<Tuple<ServerNode, GatewayNetworkConfig, GatewayNetwork>> aServerNetworks = GetServerNetworks(aNetwork.NetworkId);
                    aHandledIDs.Add(aNetwork.NetworkId);

                    // Find max column length.
                    int aNodeLength = myNetworkColumnHeaderNode.Length + 1;
                    int aInterfaceLength = myNetworkColumnHeaderInterface.Length + 1;
                    int aVlanLength = myNetworkColumnHeaderVlan.Length + 1;
                    int aParentLength = myNetworkColumnHeaderParent.Length + 1;

                    foreach (var aServerNetworkTriple in aServerNetworks)
                    {
                        ServerNode aNode = aServerNetworkTriple.Item1;
                        GatewayNetworkConfig aNetworkConfig = aServerNetworkTriple.Item2;
                        GatewayNetwork aNetwork2 = aServerNetworkTriple.Item3;

                        String aTempNode = GetNodeString(aNode);
                        if (aTempNode.Length >= aNodeLength)
                        {
                            aNodeLength = aTempNode.Length + 1;
                        }

                        // A node that lacks this network only affects the node column. The other
                        // three columns keep their header-based widths for that row.
                        if (aNetwork2 != null)
                        {
                            // Interface, VLAN and parent text come from the node's own interface
                            // list at the network's InterfaceIndex, not from the cluster-level
                            // network. The same helpers are called again in the write pass so the
                            // measured text matches the written text.
                            String aTempInterface = GetInterfaceString(aNetworkConfig, aNetwork2.InterfaceIndex);
                            if (aTempInterface.Length >= aInterfaceLength)
                            {
                                aInterfaceLength = aTempInterface.Length + 1;
                            }

                            String aTempVlan = GetVlanString(aNetworkConfig, aNetwork2.InterfaceIndex);
                            if (aTempVlan.Length >= aVlanLength)
                            {
                                aVlanLength = aTempVlan.Length + 1;
                            }

                            String aTempParent = GetParentIdString(aNetworkConfig, aNetwork2.InterfaceIndex);
                            if (aTempParent.Length >= aParentLength)
                            {
                                aParentLength = aTempParent.Length + 1;
                            }
                        }
                    }

                    // Determine column width.
                    int aTotalColumnWidth = 
                        aNodeLength +
                        aInterfaceLength +
                        aVlanLength +
                        aParentLength;

                    // Table
                    int[] aColumnWidths = new int[]
                    {
                        aNodeLength,
                        aInterfaceLength,
                        aVlanLength,
                        aParentLength,
                    };

                    String aVlanString = aNetwork.VlanId.ToString();
                    // Only -1 on the cluster network is shown as "Untagged". Any other value,
                    // including another negative number, is printed as a number.
                    if (aNetwork.VlanId == -1)
                    {
                        aVlanString = "Untagged";
                    }

                    theWriter.NewLine(1);
                    // The title names the network, its ID and its VLAN.
                    theWriter.WriteTableTitle($"{aNetwork.Name}, NetworkID <{aNetwork.NetworkId}>, VLAN <{aVlanString}>", myNetworkColumnCount, aTotalColumnWidth);
                    theWriter.NewLine(2);

                    theWriter.WriteHorizontalTableLine(aColumnWidths);
                    theWriter.WriteTableColumn(myNetworkColumnHeaderNode, aNodeLength);
                    theWriter.WriteTableColumn(myNetworkColumnHeaderInterface, aInterfaceLength);
                    theWriter.WriteTableColumn(myNetworkColumnHeaderVlan, aVlanLength);
                    theWriter.WriteTableColumn(myNetworkColumnHeaderParent, aParentLength, true);
                    theWriter.WriteHorizontalTableLine(aColumnWidths);

                    foreach (var aServerNetworkTriple in aServerNetworks)
                    {
                        ServerNode aNode = aServerNetworkTriple.Item1;
                        GatewayNetworkConfig aNetworkConfig = aServerNetworkTriple.Item2;
                        GatewayNetwork aNetwork2 = aServerNetworkTriple.Item3;

                        theWriter.WriteTableColumn(GetNodeString(aNode), aNodeLength);

                        // A node without this network gets "N/A" in the last three cells.
                        if (aNetwork2 != null)
                        {
                            theWriter.WriteTableColumn(GetInterfaceString(aNetworkConfig, aNetwork2.InterfaceIndex), aInterfaceLength);
                            theWriter.WriteTableColumn(GetVlanString(aNetworkConfig, aNetwork2.InterfaceIndex), aVlanLength);
                            theWriter.WriteTableColumn(GetParentIdString(aNetworkConfig, aNetwork2.InterfaceIndex), aParentLength, true);
                        }
                        else
                        {
                            theWriter.WriteTableColumn("N/A", aInterfaceLength);
                            theWriter.WriteTableColumn("N/A", aVlanLength);
                            theWriter.WriteTableColumn("N/A", aParentLength, true);
                        }
                    }

                    theWriter.WriteHorizontalTableLine(aColumnWidths);
                }
            }
        }

        /// <summary>
        /// Works like GetPublicIPs: one triple per server in order, holding the first non-null
        /// network with a matching NetworkId, or null. The config is kept in each triple because
        /// the interface helpers need it to resolve InterfaceIndex.
        /// </summary>
        List<Tuple<ServerNode, GatewayNetworkConfig, GatewayNetwork>> GetServerNetworks(Int32 theNetworkId)
        {
            List<Tuple<ServerNode, GatewayNetworkConfig, GatewayNetwork>> aServerNetworks = new List<Tuple<ServerNode, GatewayNetworkConfig, GatewayNetwork>>();

            // For each network config on all servers, get the corresponding network.
            foreach (var aTuple in myServerNetworkConfigs)
            {
                ServerNode aServerNode = aTuple.Item1;
                GatewayNetworkConfig aNetworkConfig = aTuple.Item2;

                GatewayNetwork aNetwork = null;

                if (aNetworkConfig != null)
                {
                    foreach (var aItem in aNetworkConfig.Networks)
                    {
                        if (aItem != null &&
                            aItem.NetworkId == theNetworkId)
                        {
                            aNetwork = aItem;
                            break;
                        }
                    }
                }

                aServerNetworks.Add(new Tuple<ServerNode, GatewayNetworkConfig, GatewayNetwork>(aServerNode, aNetworkConfig, aNetwork));
            }

            return aServerNetworks;
        }

        /// <summary>
        /// The index is used only when the config is non-null and 0 &lt;= index &lt;
        /// Interfaces.Count. Otherwise only "ID &lt;index&gt;" is returned, so the row still shows
        /// which index the network referred to.
        /// </summary>
        String GetInterfaceString(GatewayNetworkConfig theNetworkConfig, Int32 theInterfaceIndex)
        {
            if (theNetworkConfig != null &&
                theInterfaceIndex > -1 &&
                theInterfaceIndex < theNetworkConfig.Interfaces.Count)
            {
                GatewayNetworkInfo aInfo = theNetworkConfig.Interfaces[theInterfaceIndex];
                return $"{aInfo.Name} ({ClusterNetworkConfig.MacAddressToString(aInfo.MacAddress)}), ID <{theInterfaceIndex}>";
            }

            return $"ID <{theInterfaceIndex}>";
        }

        /// <summary>
        /// Any negative VlanId on the interface reads "Untagged". "N/A" means the config is null or
        /// the index is out of range.
        /// </summary>
        String GetVlanString(GatewayNetworkConfig theNetworkConfig, Int32 theInterfaceIndex)
        {
            if(theNetworkConfig != null &&
                theInterfaceIndex > -1 &&
                theInterfaceIndex < theNetworkConfig.Interfaces.Count)
            {
                Int32 aVlan = theNetworkConfig.Interfaces[theInterfaceIndex].VlanId;
                if(aVlan > -1)
                {
                    return aVlan.ToString();
                }
                else
                {
                    return "Untagged";
                }
            }

            return "N/A";
        }

        /// <summary>
        /// A negative ParentIndex reads "None". "N/A" covers a null config or an out-of-range
        /// index, the same check as the other two helpers.
        /// </summary>
        String GetParentIdString(GatewayNetworkConfig theNetworkConfig, Int32 theInterfaceIndex)
        {
            if (theNetworkConfig != null &&
                theInterfaceIndex > -1 &&
                theInterfaceIndex < theNetworkConfig.Interfaces.Count)
            {
                Int32 aParentId = theNetworkConfig.Interfaces[theInterfaceIndex].ParentIndex;
                if (aParentId > -1)
                {
                    return aParentId.ToString();
                }
                else
                {
                    return "None";
                }
            }

            return "N/A";
        }

        void WriteNodesText(AsciiWriter theWriter)
        {
            // The count covers every server entry, including those whose config is null.
            theWriter.Buffer.Append($"Nodes ({myServerNetworkConfigs.Count})");
            theWriter.NewLine(1);

            int aLineLength = 80;

            foreach (var aServerNetworkConfig in myServerNetworkConfigs)
            {
                ServerNode aNode = aServerNetworkConfig.Item1;
                GatewayNetworkConfig aNetworkConfig = aServerNetworkConfig.Item2;

                theWriter.NewLine(1);
                theWriter.WriteTitle(GetNodeString(aNode), aLineLength);
                theWriter.NewLine(1);

                int aIndentOuter = 0;

                // A node whose config is null gets one "Null config" item and none of the other
                // entries.
                if (aNetworkConfig == null)
                {
                    theWriter.WriteListItem(aIndentOuter, "Null config");
                    continue;
                }

                theWriter.WriteListItemWithKey(aIndentOuter, "NTP", aNetworkConfig.NtpServer);

                theWriter.WriteListItem(aIndentOuter, $"Interfaces ({aNetworkConfig.Interfaces.Count})");
                // The indent goes up before each nested block and back down after it, so every
                // interface starts at level 1 with its details at level 2. An unmatched change
                // would shift every later interface.
                aIndentOuter++;

                foreach (var aInfo in aNetworkConfig.Interfaces)
                {
                    theWriter.WriteListItem(aIndentOuter, $"{aInfo.Name} ({ClusterNetworkConfig.MacAddressToString(aInfo.MacAddress)})");
                    aIndentOuter++;
                    theWriter.WriteListItemWithKey(aIndentOuter, "InterfaceID", aInfo.Index.ToString());

                    if (aInfo.ParentIndex > -1)
                    {
                        theWriter.WriteListItemWithKey(aIndentOuter, "ParentInterfaceID", aInfo.ParentIndex.ToString());
                    }

                    // The Flags heading appears only when some bit is set. Each of the seven
                    // tested flags that is set gets its own line, and bits outside those seven are
                    // not listed.
                    if (aInfo.Flags != NetworkInfoFlag.None)
                    {
                        theWriter.WriteListItem(aIndentOuter, "Flags");
                        aIndentOuter++;

                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.Primary);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.Slave);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.Master);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.Iscsi);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.IPDeleted);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.IPOpen);
                        WriteInfoFlag(theWriter, aIndentOuter, aInfo.Flags, NetworkInfoFlag.S3Ssl);

                        aIndentOuter--;
                    }

                    if (aInfo.VlanId > -1)
                    {
                        theWriter.WriteListItemWithKey(aIndentOuter, "VLAN", aInfo.VlanId.ToString());
                    }

                    // Interfaces with the Master flag also get a Bond block with its four
                    // settings, indented one level deeper.
                    if ((aInfo.Flags & NetworkInfoFlag.Master) == NetworkInfoFlag.Master)
                    {
                        theWriter.WriteListItem(aIndentOuter, "Bond");
                        aIndentOuter++;

                        theWriter.WriteListItemWithKey(aIndentOuter, "Mode", aInfo.BondMode.ToString());
                        theWriter.WriteListItemWithKey(aIndentOuter, "MiiMon", aInfo.BondMiiMon.ToString());
                        theWriter.WriteListItemWithKey(aIndentOuter, "LacpRate", aInfo.BondLacpRate.ToString());
                        theWriter.WriteListItemWithKey(aIndentOuter, "XmitHashPolicy", aInfo.BondXmitHashPolicy.ToString());

                        aIndentOuter--;
                    }

                    theWriter.WriteListItemWithKey(aIndentOuter, "Gateway", GetInterfaceIPString(aInfo.Gateway));
                    theWriter.WriteListItemWithKey(aIndentOuter, "DNS", GetInterfaceIPString(aInfo.DnsServer));

                    // Written even when the count is 0, so every interface shows how many
                    // addresses it has.
                    theWriter.WriteListItem(aIndentOuter, $"IPs ({aInfo.Address.Count})");

                    if (aInfo.Address.Count > 0)
                    {
                        aIndentOuter++;

                        // Address and Netmask are read at the same index, so Netmask must have at
                        // least as many entries as Address. Both are read before the helper's try
                        // block is entered.
                        for (int aIp = 0; aIp < aInfo.Address.Count; aIp++)
                        {
                            theWriter.WriteListItem(aIndentOuter, GetInterfaceIPWithMaskString(aInfo.Address[aIp], aInfo.Netmask[aIp]));
                        }

                        aIndentOuter--;
                    }

                    // Carrier and link are shown as "up" by negating the stored down flags.
                    theWriter.WriteListItemWithKey(aIndentOuter, "IsCarrierUp", (!aInfo.IsCarrierDown).ToString());
                    theWriter.WriteListItemWithKey(aIndentOuter, "IsLinkUp", (!aInfo.IsLinkDown).ToString());
                    
                    theWriter.WriteListItemWithKey(aIndentOuter, "MTU", aInfo.MTU.ToString());
                    theWriter.WriteListItemWithKey(aIndentOuter, "LinkSpeed", ClusterNetworkConfig.LinkSpeedToString(aInfo.LinkSpeed));

                    if (!String.IsNullOrWhiteSpace(aInfo.Vendor))
                    {
                        theWriter.WriteListItemWithKey(aIndentOuter, "Vendor", aInfo.Vendor);
                    }

                    if (!String.IsNullOrWhiteSpace(aInfo.Device))
                    {
                        theWriter.WriteListItemWithKey(aIndentOuter, "Device", aInfo.Device);
                    }

                    aIndentOuter--;
                }

                // With no interfaces, the node's block ends at "Interfaces (0)", and one extra
                // blank line is added.
                if(aNetworkConfig.Interfaces.Count == 0)
                {
                    theWriter.NewLine(1);
                }
            }
        }

        /// <summary>
        /// IPAddress(Int64) throws for values below 0 or above 0xFFFFFFFF. In that case, or if
        /// GetNetmaskLength throws, both numbers are shown in decimal as "ip + mask".
        /// </summary>
        String GetInterfaceIPWithMaskString(Int64 theIP, Int64 theMask)
        {
            String aStr;
            try
            {
                IPAddress aIP = new IPAddress(theIP);
                IPAddress aMask = new IPAddress(theMask);
                aStr = $"{aIP}/{ClusterNetworkConfig.GetNetmaskLength(aMask)}";
            }
            catch
            {
                aStr = theIP.ToString() + " + " + theMask.ToString();
            }
            return aStr;
        }

        /// <summary>
        /// Uses the same IPAddress(Int64) conversion, and shows the raw decimal value if it throws.
        /// </summary>
        String GetInterfaceIPString(Int64 theIP)
        {
            String aStr;
            try
            {
                aStr = new IPAddress(theIP).ToString();
            }
            catch
            {
                aStr = theIP.ToString();
            }
            return aStr;
        }

        /// <summary>
        /// theFlag must be a non-zero bit: with None (0) the test would always
        /// pass.
        /// </summary>
        private void WriteInfoFlag(AsciiWriter theWriter, int theIndent, NetworkInfoFlag theFlags, NetworkInfoFlag theFlag)
        {
            if ((theFlags & theFlag) == theFlag)
            {
                theWriter.WriteListItem(theIndent, theFlag.ToString());
            }
        }

        /// <summary>
        /// Gives "NodeName (Name)". It is used for both width measurement and row labels, so both
        /// passes see the same text.
        /// </summary>
        string GetNodeString(ServerNode theServerNode)
        {
            return $"{theServerNode.NodeName} ({theServerNode.Name})";
        }
    }
}
