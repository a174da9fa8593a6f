/*
 * Holds the network configuration of every server in a cluster, each server node paired with its
 * gateway network config, and derives cluster-wide settings from that list. PatchClusterNetworks
 * reconciles the cluster's own network list with the network ids the servers use. PatchPublicIPs
 * pads each server's public-IP slot arrays to MaxPublicIPs non-null items, and the index and
 * lookup methods then read those slots per domain. GetFsClusterConfig builds one per-domain
 * public-IP record by taking, slot by slot, the value most servers agree on. The static helpers
 * convert between netmasks, prefixes and addresses, look up networks and netmasks, and format
 * interface details as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Diagnostics;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;

namespace Calbezo.Tools.BraroTix.Classes {
    internal class ClusterNetworkConfig
    {

        /// <summary>
        /// Number of public-IP slots in every array built here and the upper bound of each slot
        /// scan; the index lookups also return it to mean that no slot was found.
        /// </summary>
        internal const int MaxPublicIPs = 8;
        /// <summary>
        /// Sentinel returned by FindClusterNetwork when nothing matches: NetworkId -1, VlanId -1,
        /// empty name, type None.
        /// </summary>
        private static readonly GatewayClusterNetwork myNoClusterNetwork;

        /// <summary>
        /// The caller's list reference is kept as given, so PatchPublicIPs changes the
        /// GatewayNetworkConfig objects the caller holds.
        /// </summary>
        private List<Tuple<ServerNode, GatewayNetworkConfig>> myServerNetworkConfigs;
        internal List<Tuple<ServerNode, GatewayNetworkConfig>> ServerNetworkConfigs
        {
            get
            {
                return myServerNetworkConfigs;
            }
        }

        /// <summary>
        /// Runs before the class is first used, so FindClusterNetwork can always return the
        /// sentinel.
        /// </summary>
        static ClusterNetworkConfig()
        {
            myNoClusterNetwork.NetworkId = -1;
            myNoClusterNetwork.VlanId = -1;
            myNoClusterNetwork.Name = "";
            myNoClusterNetwork.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.None;
        }

        internal ClusterNetworkConfig(List<Tuple<ServerNode, GatewayNetworkConfig>> theServerNetworkConfigs)
        {
            myServerNetworkConfigs = theServerNetworkConfigs;
        }

        /// <summary>
        /// Repairs the cluster's network list in place and returns true if anything was retyped,
        /// removed or added. None-typed networks get a type from their id: 0 becomes
        /// private, 1 to 64 becomes public, and anything else is removed. Only the first private
        /// and the first management network are kept. Missing private (id 0) and
        /// management (id 200) networks are added. Ids that servers use but the cluster lacks are
        /// added as public networks when they fall in 1 to 64.
        /// </summary>
        internal bool PatchClusterNetworks(GatewayClusterNode theGatewayCluster)
        {
            Dictionary<int, Dictionary<Int16, int>> candidates = new Dictionary<int, Dictionary<Int16, int>>();
            HashSet<int> existing = new HashSet<int>();
            bool changed = false;
            bool existsPrivateNetwork = false;
            bool existsMgmtNetwork = false;
            // Index-based loop because entries are removed and written back in place while walking
            // the list.
            for (int i = 0; i < theGatewayCluster.Networks.Count; ++i)
            {
                GatewayClusterNetwork network = theGatewayCluster.Networks[i];
                if (theGatewayCluster.Networks[i].Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.None)
                {
                    // Any None-typed entry counts as a change, whether it is retyped or removed.
                    changed = true;
                    if (network.NetworkId == 0)
                    {
                        network.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Private;
                    }
                    else if (network.NetworkId >= 1 && network.NetworkId <= 64)
                    {
                        network.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Public;
                    }
                    else
                    {
                        // Decrementing i makes the next pass visit the element that shifted into
                        // slot i. A removed entry's id is not recorded in existing.
                        theGatewayCluster.Networks.RemoveAt(i--);
                        Trace.WriteLine("[ClusterNetworkConfig::PatchClusterNetworks] remove network '" + network.Name + "' with id " + network.NetworkId + " because of invalid type");
                        continue;
                    }
                    // Stores the retyped entry back at index i, so the list holds the new type.
                    theGatewayCluster.Networks[i] = network;
                }

                // A duplicate private or management entry is removed and its id is left out of
                // existing, so servers that still use that id turn it into a candidate below.
                if (network.Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Private)
                {
                    if (existsPrivateNetwork)
                    {
                        theGatewayCluster.Networks.RemoveAt(i--);
                        changed = true;
                        Trace.WriteLine("[ClusterNetworkConfig::PatchClusterNetworks] remove duplicate private network '" + network.Name + "' with id " + network.NetworkId);
                        continue;
                    }
                    else
                    {
                        existsPrivateNetwork = true;
                    }
                }

                else if (network.Type == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Management)
                {
                    if (existsMgmtNetwork)
                    {
                        theGatewayCluster.Networks.RemoveAt(i--);
                        changed = true;
                        Trace.WriteLine("[ClusterNetworkConfig::PatchClusterNetworks] remove duplicate management network '" + network.Name + "' with id " + network.NetworkId);
                        continue;
                    }
                    else
                    {
                        existsMgmtNetwork = true;
                    }

                }

                // Ids of every kept network. The candidate pass below skips these ids.
                existing.Add(network.NetworkId);
            }

            // Tallies, for each network id that servers use but the cluster lacks, how many server
            // networks sit on each VLAN id. For example, three servers on id 5 with VLANs 10, 10
            // and -1 give candidates[5] = {10:2, -1:1}.
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfig in myServerNetworkConfigs)
            {
                GatewayNetworkConfig ipNetworkConfig = serverNetworkConfig.Item2;
                foreach (GatewayNetwork network in ipNetworkConfig.Networks)
                {
                    if (!existing.Contains(network.NetworkId))
                    {
                        Dictionary<Int16, int> vlanCandidates = null;
                        candidates.TryGetValue(network.NetworkId, out vlanCandidates);
                        if (vlanCandidates == null)
                        {
                            vlanCandidates = new Dictionary<Int16, int>();
                        }
                        Int16 vlanId = -1;
                        // An interface index outside the server's interface list counts as VLAN -1
                        // (no VLAN).
                        if (network.InterfaceIndex >= 0 && network.InterfaceIndex < ipNetworkConfig.Interfaces.Count)
                        {
                            vlanId = ipNetworkConfig.Interfaces[network.InterfaceIndex].VlanId;
                        }
                        int count = 0;
                        vlanCandidates.TryGetValue(vlanId, out count);
                        vlanCandidates[vlanId] = count + 1;
                        // Needed for the first sighting of an id, when vlanCandidates is a new
                        // dictionary that is not yet in candidates.
                        candidates[network.NetworkId] = vlanCandidates;
                    }
                }
            }

            // Returns the VLAN id with the highest count, or -1 for an empty tally. Because the
            // comparison is strict, a tie keeps the entry seen first in dictionary enumeration
            // order. For example, {10:2, -1:1} gives 10.
            Func<Dictionary<Int16, int>, Int16> bestVlanId = delegate (Dictionary<Int16, int> vlanCandidates)
            {
                KeyValuePair<Int16, int> best = new KeyValuePair<Int16, int>(-1, 0);
                foreach (KeyValuePair<Int16, int> vlanCandidate in vlanCandidates)
                {
                    if (best.Value < vlanCandidate.Value)
                    {
                        best = vlanCandidate;
                    }
                }
                return best.Key;
            };


            // The missing private network gets id 0 and the VLAN most servers use for id 0, or -1
            // if no server uses id 0.
            if (!existsPrivateNetwork)
            {
                var privateNetwork = new GatewayClusterNetwork();
                privateNetwork.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Private;
                privateNetwork.Name = "Private";
                privateNetwork.NetworkId = 0;
                privateNetwork.VlanId = -1;
                Dictionary<Int16, int> vlanIds = null;
                if (candidates.TryGetValue(privateNetwork.NetworkId, out vlanIds))
                {
                    privateNetwork.VlanId = bestVlanId(vlanIds);
                }
                theGatewayCluster.Networks.Add(privateNetwork);
                // Drops id 0 from candidates so the public-network loop below does not see it.
                candidates.Remove(privateNetwork.NetworkId);
                changed = true;
                Trace.WriteLine("[ClusterNetworkConfig::PatchClusterNetworks] add new private network with id " + privateNetwork.NetworkId);
            }

            // The missing management network is built the same way as the private one, with id
            // 200.
            if (!existsMgmtNetwork)
            {
                var mgmtNetwork = new GatewayClusterNetwork();
                mgmtNetwork.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Management;
                mgmtNetwork.Name = "Management";
                mgmtNetwork.NetworkId = 200;
                mgmtNetwork.VlanId = -1;

                Dictionary<Int16, int> vlanIds = null;
                if (candidates.TryGetValue(mgmtNetwork.NetworkId, out vlanIds))
                {
                    mgmtNetwork.VlanId = bestVlanId(vlanIds);
                }
                theGatewayCluster.Networks.Add(mgmtNetwork);
                candidates.Remove(mgmtNetwork.NetworkId);
                changed = true;
                Trace.WriteLine("[ClusterNetworkConfig::PatchClusterNetworks] add new management network with id " + mgmtNetwork.NetworkId);
            }

            // Each added public network is named NET_ plus this number. The number is incremented
            // per network, so names added in one call differ.
            int randomNumber = (new Random()).Next(Int32.MaxValue);
            foreach (KeyValuePair<int, Dictionary<Int16, int>> candidate in candidates)
            {
                // Candidate ids outside 1 to 64 are never added.
                if (candidate.Key >= 1 && candidate.Key <= 64)
                {
                    var newInterface = new GatewayClusterNetwork();
                    newInterface.Name = "NET_" + randomNumber;
                    newInterface.NetworkId = candidate.Key;
                    newInterface.VlanId = bestVlanId(candidate.Value);
                    newInterface.Type = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Public;
                    theGatewayCluster.Networks.Add(newInterface);
                    ++randomNumber;
                    changed = true;
                }
            }
            return changed;
        }

        internal void PatchPublicIPs()
        {
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNetworkConfig in myServerNetworkConfigs)
            {
                foreach (GatewayPublicIP publicIPs in serverNetworkConfig.Item2.PublicIPs)
                {
                    // A missing or short array is replaced by one of MaxPublicIPs slots. The
                    // existing items keep their indices. For example, 3 items become 8 slots, with
                    // the first 3 copied. Arrays already at or above MaxPublicIPs keep their
                    // length.
                    if (publicIPs.IPs == null || publicIPs.IPs.Length < MaxPublicIPs)
                    {
                        GatewayPublicIPItem[] ips = new GatewayPublicIPItem[MaxPublicIPs];
                        if (publicIPs.IPs != null)
                        {
                            for (int i = 0; i < publicIPs.IPs.Length; ++i)
                            {
                                ips[i] = publicIPs.IPs[i];
                            }
                        }
                        publicIPs.IPs = ips;
                    }
                    // Fills every empty slot with a blank item. The lookup methods below read
                    // IPs[i].PublicIP without null checks.
                    for (int i = 0; i < publicIPs.IPs.Length; ++i)
                    {
                        if (publicIPs.IPs[i] == null)
                        {
                            publicIPs.IPs[i] = new GatewayPublicIPItem();
                        }
                    }
                }
            }
        }

		internal int GetNextPrimaryPublicIPIndex(System.Guid theDomainId)
		{
			foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNode in myServerNetworkConfigs)
			{
				foreach (GatewayPublicIP publicIp in serverNode.Item2.PublicIPs)
				{
					// Object.Equals compares the boxed Guid values, so it matches on the domain
					// id's value.
					if (Object.Equals(publicIp.DomainId, theDomainId))
					{
						// The scan starts at slot 1, so slot 0 is never returned. The first server
						// entry for the domain that has an occupied slot from 1 on decides the
						// result.
						for (int i = 1; i < publicIp.IPs.Length; ++i)
						{
							if (publicIp.IPs[i].PublicIP != 0) return i;
						}
					}
				}
			}
			// MaxPublicIPs means no matching entry had an occupied slot beyond 0.
			return MaxPublicIPs;
		}

		internal int GetNextPublicIPIndex(System.Guid theDomainId)
        {
            // counters[i] is the number of server entries for the domain whose slot i holds a
            // nonzero PublicIP.
            int[] counters = new int[MaxPublicIPs];
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNode in myServerNetworkConfigs)
            {
                foreach (GatewayPublicIP publicIp in serverNode.Item2.PublicIPs)
                {
                    if (Object.Equals(publicIp.DomainId, theDomainId))
                    {
                        for (int i = 0; i < publicIp.IPs.Length && i < MaxPublicIPs; ++i)
                        {
                            if (publicIp.IPs[i].PublicIP != 0) ++counters[i];
                        }
                    }
                }
            }

            // Returns the lowest slot that no server uses. For example, server A uses slots 0 and
            // 1 and server B uses slot 0, so counters begin 2,1,0 and the result is 2. If all
            // slots are in use, the result is MaxPublicIPs.
            for (int i = 0; i < counters.Length; ++i)
            {
                if (counters[i] == 0) return i;
            }
            return MaxPublicIPs;
        }

        internal GatewayPublicIP GetFsClusterConfig(System.Guid theDomainId)
        {
            // Per-slot vote tallies: value to number of servers reporting it.
            Dictionary<int, int>[] networkIds = new Dictionary<int, int>[MaxPublicIPs];
            Dictionary<long, int>[] publicNetmasks = new Dictionary<long, int>[MaxPublicIPs];
            Dictionary<long, int>[] filesystemNetmasks = new Dictionary<long, int>[MaxPublicIPs];
            Dictionary<long, int>[] gateways = new Dictionary<long, int>[MaxPublicIPs];

            // One DNS tally for the whole domain, not per slot.
            Dictionary<long, int> dnss = new Dictionary<long, int>();
            for (int i = 0; i < MaxPublicIPs; ++i)
            {
                networkIds[i] = new Dictionary<int, int>();
                publicNetmasks[i] = new Dictionary<long, int>();
                filesystemNetmasks[i] = new Dictionary<long, int>();
                gateways[i] = new Dictionary<long, int>();
            }
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNode in myServerNetworkConfigs)
            {
                foreach (GatewayPublicIP publicIp in serverNode.Item2.PublicIPs)
                {
                    if (Object.Equals(publicIp.DomainId, theDomainId))
                    {
                        int count = 0;
                        for (int i = 0; i < publicIp.IPs.Length && i < MaxPublicIPs; ++i)
                        {
                            GatewayPublicIPItem publicIItem = publicIp.IPs[i];
                            // Only occupied slots vote, so empty slots do not pull settings toward
                            // zero.
                            if (publicIItem.PublicIP != 0)
                            {
                                networkIds[i].TryGetValue(publicIItem.NetworkId, out count);
                                networkIds[i][publicIItem.NetworkId] = count + 1;
                                count = 0;

                                publicNetmasks[i].TryGetValue(publicIItem.PublicNetmask, out count);
                                publicNetmasks[i][publicIItem.PublicNetmask] = count + 1;
                                count = 0;

                                filesystemNetmasks[i].TryGetValue(publicIItem.FilesystemNetmask, out count);
                                filesystemNetmasks[i][publicIItem.FilesystemNetmask] = count + 1;
                                count = 0;

                                gateways[i].TryGetValue(publicIItem.Gateway, out count);
                                gateways[i][publicIItem.Gateway] = count + 1;
                            }
                        }

                        // A zero DNS value casts no vote.
                        if (publicIp.Dns != 0)
                        {
                            count = 0;
                            dnss.TryGetValue(publicIp.Dns, out count);
                            dnss[publicIp.Dns] = count + 1;
                        }
                        // Only the first entry for the domain on each server is counted. Further
                        // entries with the same domain id are ignored.
                        break;
                    }
                }
            }

            GatewayPublicIP fsClusterConfig = NewGatewayPublicIP(theDomainId);
            // With no DNS votes, the default pair keeps key 0, so Dns becomes 0.
            KeyValuePair<long, int> bestDns = new KeyValuePair<long, int>();
            foreach (KeyValuePair<long, int> dns in dnss)
            {
                if (bestDns.Value < dns.Value) bestDns = dns;
            }
            fsClusterConfig.Dns = bestDns.Key;

            for (int i = 0; i < MaxPublicIPs; ++i)
            {
                var bestPublicIp = new GatewayPublicIPItem();

                // Starts at key -1 so that a slot no server uses gets NetworkId -1. The netmask
                // and gateway tallies below default to 0 instead. Ties keep the value enumerated
                // first.
                KeyValuePair<int, int> bestNetworkId = new KeyValuePair<int, int>(-1, 0);
                foreach (KeyValuePair<int, int> networkId in networkIds[i])
                {
                    if (bestNetworkId.Value < networkId.Value)
                    {
                        bestNetworkId = networkId;
                    }
                }
                bestPublicIp.NetworkId = bestNetworkId.Key;

                KeyValuePair<long, int> bestPublicNetmask = new KeyValuePair<long, int>();
                foreach (KeyValuePair<long, int> publicNetmask in publicNetmasks[i])
                {
                    if (bestPublicNetmask.Value < publicNetmask.Value)
                    {
                        bestPublicNetmask = publicNetmask;
                    }
                }
                bestPublicIp.PublicNetmask = bestPublicNetmask.Key;

                KeyValuePair<long, int> bestFilesystemNetmask = new KeyValuePair<long, int>();
                foreach (KeyValuePair<long, int> filesystemNetmask in filesystemNetmasks[i])
                {
                    if (bestFilesystemNetmask.Value < filesystemNetmask.Value)
                    {
                        bestFilesystemNetmask = filesystemNetmask;
                    }
                }
                bestPublicIp.FilesystemNetmask = bestFilesystemNetmask.Key;

                KeyValuePair<long, int> bestGateway = new KeyValuePair<long, int>();
                foreach (KeyValuePair<long, int> gateway in gateways[i])
                {
                    if (bestGateway.Value < gateway.Value)
                    {
                        bestGateway = gateway;
                    }
                }
                bestPublicIp.Gateway = bestGateway.Key;

                fsClusterConfig.IPs[i] = bestPublicIp;
            }

            // fsClusterConfig.IPs has MaxPublicIPs slots because NewGatewayPublicIP creates it
            // that way.
            for (int i = 0; i < fsClusterConfig.IPs.Length; ++i)
            {
                long firstPublicIP = FindFirstPublicIP(theDomainId, i);
                if (firstPublicIP != 0)
                {
                    IPAddress publicIp = Common.GetIPAddressFromServerName((UInt32)firstPublicIP);
                    IPAddress publicNetmask = Common.GetIPAddressFromServerName((UInt32)fsClusterConfig.IPs[i].FilesystemNetmask);
                    IPAddress publicNetworkAddress = GetNetworkAddress(publicIp, publicNetmask);
                    fsClusterConfig.IPs[i].PublicIP = Common.GetServerNameFromIPAddress(publicNetworkAddress);
                }
            }

            return fsClusterConfig;
        }

        internal long FindFirstPublicIP(Guid theDomainId, int theIndex)
        {
            foreach (Tuple<ServerNode, GatewayNetworkConfig> serverNode in myServerNetworkConfigs)
            {
                foreach (GatewayPublicIP publicIp in serverNode.Item2.PublicIPs)
                {
                    if (publicIp.DomainId == theDomainId)
                    {
                        // The break leaves only this server's entry loop. A server whose slot is
                        // absent or empty is skipped, and the search goes on with the next server
                        // in list order.
                        if (theIndex >= publicIp.IPs.Length || publicIp.IPs[theIndex].PublicIP == 0)
                        {
                            break;
                        }
                        return publicIp.IPs[theIndex].PublicIP;
                    }
                }
            }
            // 0 means no server has an address in that slot for the domain.
            return 0;
        }

        internal static int GetPublicIPCount(GatewayPublicIP thePublicIP)
        {
            var count = 0;
            // Counts occupied slots, the ones with a nonzero PublicIP.
            foreach (GatewayPublicIPItem ip in thePublicIP.IPs)
            {
                if (ip.PublicIP != 0) ++count;
            }
            return count;
        }




        internal static GatewayClusterNetwork FindClusterNetwork(GatewayClusterNode theGatewayClusterNode, int theNetworkId, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType theType)
        {
            // A negative id returns the sentinel without searching the list.
            if (theNetworkId > -1)
            {
                // Locks the list object itself, the same object GetFreeNetworkId locks, so these
                // scans do not run together with other code that locks it.
                lock (theGatewayClusterNode.Networks)
                {
                    foreach (GatewayClusterNetwork network in theGatewayClusterNode.Networks)
                    {
                        // Both the id and the type must match. An entry with the right id but
                        // another type gives the sentinel.
                        if (network.NetworkId == theNetworkId && network.Type == theType)
                        {
                            return network;
                        }
                    }
                }
            }
            return myNoClusterNetwork;
        }

        internal static GatewayPublicIP NewGatewayPublicIP(System.Guid theDomainId)
        {
            GatewayPublicIP publicIp = new GatewayPublicIP();

            // Every slot gets a blank item, so callers can read any slot up to MaxPublicIPs
            // without null checks.
            publicIp.IPs = new GatewayPublicIPItem[ClusterNetworkConfig.MaxPublicIPs];
            for (int i = 0; i < publicIp.IPs.Length; ++i)
            {
                publicIp.IPs[i] = new GatewayPublicIPItem();
            }

            publicIp.DomainId = theDomainId;
            publicIp.HostName = "";
            return publicIp;
        }

		internal static GatewayDomainGatewayMetadata NewGatewayDomainGatewayMetadata()
		{
			GatewayDomainGatewayMetadata metadata = new GatewayDomainGatewayMetadata();
			metadata.ComputerName = "";
			// Same slot layout as NewGatewayPublicIP: MaxPublicIPs slots, each holding a blank
			// item.
			metadata.IPs = new GatewayDomainGatewayPublicIPItem[ClusterNetworkConfig.MaxPublicIPs];
			for (int i = 0; i < metadata.IPs.Length; ++i)
			{
				metadata.IPs[i] = new GatewayDomainGatewayPublicIPItem();
			}
			return metadata;
		}

        internal static GatewayDomainGatewayMetadata GatewayPublicIPToMetadata(GatewayPublicIP thePublicIP)
        {
            GatewayDomainGatewayMetadata metadata = ClusterNetworkConfig.NewGatewayDomainGatewayMetadata();
            metadata.ComputerName = thePublicIP.HostName;
            // Addresses are converted with Common.GetLongIPAddressFromServerName, both here and
            // for each slot below.
            metadata.Dns = Common.GetLongIPAddressFromServerName((UInt32)thePublicIP.Dns);

			// Copies at most MaxPublicIPs slots. If the source array is shorter, the remaining
			// slots keep the blank items from NewGatewayDomainGatewayMetadata.
			for (int i = 0; i < thePublicIP.IPs.Length && i < MaxPublicIPs; ++i)
			{
				GatewayPublicIPItem ip = thePublicIP.IPs[i];
				GatewayDomainGatewayPublicIPItem domainIp = new GatewayDomainGatewayPublicIPItem();
				domainIp.NetworkId = ip.NetworkId;
				domainIp.PublicIP = Common.GetLongIPAddressFromServerName((UInt32)ip.PublicIP);
				domainIp.PublicNetmask = Common.GetLongIPAddressFromServerName((UInt32)ip.PublicNetmask);
				domainIp.FilesystemNetmask = Common.GetLongIPAddressFromServerName((UInt32)ip.FilesystemNetmask);
				domainIp.Gateway = Common.GetLongIPAddressFromServerName((UInt32)ip.Gateway);
				metadata.IPs[i] = domainIp;
			}
            return metadata;
        }

        internal static GatewayPublicIP GetGatewayPublicIP(Guid theDomainId, GatewayNetworkConfig theNetworkConfig)
        {
            GatewayPublicIP gatewayPublicIP = null;
            foreach (GatewayPublicIP publicIp in theNetworkConfig.PublicIPs)
            {
                // The first entry with the domain id wins. Later duplicates are ignored.
                if (Object.Equals(theDomainId, publicIp.DomainId))
                {
                    gatewayPublicIP = publicIp;
                    break;
                }
            }
            // When the domain is not found, a new blank record is returned. It is not added to
            // theNetworkConfig.PublicIPs.
            if (gatewayPublicIP == null)
            {
                gatewayPublicIP = NewGatewayPublicIP(theDomainId);
            }
            return gatewayPublicIP;
        }

        internal static bool GetFreeNetworkId(GatewayClusterNode theGatewayClusterNode, int theFirstValidNetworkId, int theLastValidNetworkId, out int theNetworkId)
        {
            theNetworkId = -1;

            lock (theGatewayClusterNode.Networks)
            {
                // Returns the lowest id in the inclusive range that no cluster network uses. For
                // example, with range 1 to 64 and ids 1, 2 and 4 taken, the result is 3. The
                // result is false, with theNetworkId -1, when every id is taken or the first bound
                // is greater than the last.
                for (int candidate = theFirstValidNetworkId; candidate <= theLastValidNetworkId; ++candidate)
                {
                    bool found = false;
                    for (int i = 0; i < theGatewayClusterNode.Networks.Count; ++i)
                    {
                        if (candidate == theGatewayClusterNode.Networks[i].NetworkId)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        theNetworkId = candidate;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Private uses the private address. Management prefers the gateway's management
        /// address and falls back to the server address. Antivirus gives null unless the gateway
        /// has an address for it, and any other type gives null.
        /// </summary>
        internal static IPAddress GetNetworkIP(ServerNode theServerNode, TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType theType)
        {
            IPAddress ipAddress = null;
            GatewayNode gatewayNode = theServerNode.GatewayNode;

            if (theType == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Private)
            {
                ipAddress = new IPAddress(theServerNode.PrivateIPAddress);
            }
            else if (theType == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Management)
            {
                if (gatewayNode != null && gatewayNode.ManagementIP != 0)
                {
                    ipAddress = new IPAddress(gatewayNode.ManagementIP);
                }
                else
                {
                    ipAddress = new IPAddress(theServerNode.IPAddress);
                }
            }
            else if (theType == TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterNetworkType.Antivirus)
            {
                if (gatewayNode != null && gatewayNode.AntivirusIP != 0)
                {
                    ipAddress = new IPAddress(gatewayNode.AntivirusIP);
                }
            }
            return ipAddress;
        }

        internal static String GetIpRangeBoundaries(IPAddress theIp, int theMaskBits)
        {
            // Builds the network mask from the prefix length. For /24, UInt32.MaxValue >> 24 is
            // 0xFF, and inverting it gives 0xFFFFFF00. Expects an IPv4 address.
            int subIp = ~(int)(UInt32.MaxValue >> (theMaskBits));
            byte[] subIpArray = theIp.GetAddressBytes();
            // On a little-endian machine, GetBytes yields the least significant byte first.
            // Reversing puts the mask in the same order as GetAddressBytes, most significant byte
            // first.
            byte[] binarySubIpArray = BitConverter.GetBytes((UInt32)subIp).Reverse().ToArray();
            byte[] lowestIp = new byte[subIpArray.Length];
            byte[] highestIp = new byte[subIpArray.Length];

            for (int i = 0; i < subIpArray.Length; ++i)
            {
                lowestIp[i] = (byte)(subIpArray[i] & binarySubIpArray[i]);
                highestIp[i] = (byte)(subIpArray[i] | ~binarySubIpArray[i]);
            }

            IPAddress lowestIpAddress = new IPAddress(lowestIp);
            IPAddress highestIpAddress = new IPAddress(highestIp);
            return lowestIpAddress.ToString() + " - " + highestIpAddress.ToString();
        }

        internal static String GetVlanInterfaceName(String theInterfaceName, Int16 theVlanId)
        {
            // For example, "eth0" with VLAN 5 gives "eth0.5".
            return theInterfaceName + "." + theVlanId;
        }

        internal static String GetInterfaceFlagsDescription(GatewayNetworkInfo theInterface)
        {
            String rc = "";

            List<string> list = new List<string>();
            // The private and management flags are tested separately, so an interface with both
            // yields two entries.
            if ((theInterface.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Private) == TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Private)
            {
                list.Add("priv");
            }
            if ((theInterface.Flags & TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Management) == TALDERIX.TALDERIXApp.ManagementAPI.NetworkInfoFlag.Management)
            {
                list.Add("mgmt");
            }

            // Joins the entries as "[priv|mgmt]", or "[priv]" for one entry. With no flags the
            // result stays empty.
            for (int i = 0; i < list.Count; ++i)
            {
                if (i == 0)
                {
                    rc += "[";
                }
                rc += list[i];
                if (i + 1 < list.Count)
                {
                    rc += "|";
                }
                else
                {
                    rc += "]";
                }
            }

            return rc;
        }

        internal static String GetInterfaceDescription(GatewayNetworkConfig theConfig, GatewayNetworkInfo theInterface, Int16 theVlanId)
        {
            String description = GetInterfaceFlagsDescription(theInterface);

            // The separating space is added only when a flags prefix exists.
            if (description.Length > 0)
            {
                description += " ";
            }

            // A VLAN id above -1 marks a VLAN interface. Its name and MAC address are taken from
            // the parent interface when ParentIndex is within the interface list. Otherwise the
            // interface's own name and MAC are used.
            if (theVlanId > -1)
            {
                if (theInterface.ParentIndex >= 0 && theInterface.ParentIndex < theConfig.Interfaces.Count)
                {
                    theInterface = theConfig.Interfaces[theInterface.ParentIndex];
                }

                description += "[VLAN " + theVlanId + "] ";
            }
            description += theInterface.Name;
            description += " (" + MacAddressToString(theInterface.MacAddress) + ")";
            return description;
        }

        internal static String GetInterfaceName(GatewayNetworkConfig theConfig, GatewayNetworkInfo theInterface)
        {
            String name = "";

            // The VLAN text and the name come from the parent interface when ParentIndex is within
            // the interface list.
            if (theInterface.VlanId > -1)
            {
                if (theInterface.ParentIndex >= 0 && theInterface.ParentIndex < theConfig.Interfaces.Count)
                {
                    theInterface = theConfig.Interfaces[theInterface.ParentIndex];
                }
                name = "[VLAN " + theInterface.VlanId + "] ";
            }
            name += theInterface.Name;
            return name;
        }

        internal static String LinkSpeedToString(UInt64 theLinkSpeed)
        {
            // Uses integer division, so values are truncated. For example, 100000000 gives "100
            // Mbit", and 2500000000 is 2500 Mbit, which is at least 1000, so it gives "2 Gbit".
            if ((theLinkSpeed / 1000000) < 1000)
            {
                return "" + (theLinkSpeed / 1000000) + " Mbit";
            }
            return "" + (theLinkSpeed / 1000000000) + " Gbit";
        }

        internal static String MacAddressToString(UInt64 theMacAddress)
        {
            // On a little-endian machine, GetBytes gives the least significant byte first.
            // Resizing to 6 keeps the low 48 bits, and reversing puts the most significant byte
            // first. For example, 0x001122334455 gives "00:11:22:33:44:55".
            byte[] bytes = BitConverter.GetBytes(theMacAddress);
            Array.Resize<byte>(ref bytes, 6);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return BitConverter.ToString(bytes).Replace('-', ':');
        }

        internal static IPAddress GetMaskIPFromPrefix(int theNetworkPrefix)
        {
            int prefixLength = theNetworkPrefix;

            byte[] tmpMask = new byte[4];

            // Each octet is full (255), empty (0) or partial. For example, prefix 20 gives octets
            // 255, 255, 240 (the bits "11110000") and 0, which is 255.255.240.0.
            for (int i = 0; i < 4; i++)
            {
                if (i * 8 + 8 <= prefixLength)
                    tmpMask[i] = (byte)255;
                else if (i * 8 > prefixLength)
                    tmpMask[i] = (byte)0;
                else
                {
                    int oneLength = prefixLength - i * 8;
                    string binaryOctet = string.Empty.PadLeft(oneLength, '1').PadRight(8, '0');
                    tmpMask[i] = Convert.ToByte(binaryOctet, 2);
                }
            }

            return new IPAddress(tmpMask);
        }

        internal static int GetPrefixFromMaskIP(IPAddress theMaskIp)
        {
            string[] tmpArray = theMaskIp.ToString().Split('.');

            int prefixLenth = 0;

            foreach (string oc in tmpArray)
            {
                byte octet = byte.Parse(oc);
                while (octet != 0)
                {
                    prefixLenth += octet & 1;
                    octet >>= 1;
                }
            }

            return prefixLenth;
        }

        internal static IPAddress GetNetworkAddress(IPAddress theAddress, IPAddress theNetmask)
        {
            byte[] ipAdressBytes = theAddress.GetAddressBytes();
            byte[] subnetMaskBytes = theNetmask.GetAddressBytes();

            // An IPv4 address paired with an IPv6 mask, or the reverse, throws an
            // ArgumentException instead of being masked.
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcastAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < broadcastAddress.Length; ++i)
            {
                broadcastAddress[i] = (byte)(ipAdressBytes[i] & subnetMaskBytes[i]);
            }

            return new IPAddress(broadcastAddress);
        }

        internal static bool IsSameSubnet(IPAddress theAddress1, IPAddress theAddress2, IPAddress theNetmask)
        {
            IPAddress network1 = GetNetworkAddress(theAddress1, theNetmask);
            IPAddress network2 = GetNetworkAddress(theAddress2, theNetmask);
            return network1.Equals(network2);
        }



        internal static bool IsValidNetmask(IPAddress theNetmask)
        {
            byte[] bytes = theNetmask.GetAddressBytes();
            bool found0 = false;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte value = bytes[i];
                for (int j = 7; j >= 0; --j)
                {
                    if ((value & (1 << j)) == 0)
                    {
                        found0 = true;
                    }
                    else if (found0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        internal static int GetNetmaskLength(IPAddress theNetmask)
        {
            byte[] bytes = theNetmask.GetAddressBytes();
            int length = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte value = bytes[i];
                for (int j = 7; j >= 0; --j)
                {
                    if ((value & (1 << j)) == 0)
                    {
                        // The break ends only the current byte's loop, so each byte adds its own
                        // leading ones. For a contiguous mask the result is the prefix length, for
                        // example 24 for 255.255.255.0.
                        break;
                    }
                    length += 1;
                }
            }
            return length;
        }

        internal static IPAddress FindNetmask(IPAddress theIP, GatewayNetworkConfig theConfig)
        {
            foreach (GatewayNetworkInfo networkInterface in theConfig.Interfaces)
            {
                IPAddress theNetmask = FindNetmask(theIP, networkInterface);
                if (!theNetmask.Equals(IPAddress.None))
                {
                    return theNetmask;
                }
            }
            return IPAddress.None;
        }

        internal static IPAddress FindNetmask(IPAddress theIP, GatewayNetworkInfo theInterface)
        {
            // Converts theIP through the Common helpers into the long form that the interface's
            // Address entries use for comparison.
            long ip = Common.GetLongIPAddressFromServerName(Common.GetServerNameFromIPAddress(theIP));
            for (int i = 0; i < theInterface.Address.Count; ++i)
            {
                if (theInterface.Address[i] == ip)
                {
                    // Address and Netmask are parallel lists, so the matching index selects the
                    // netmask.
                    return new IPAddress(theInterface.Netmask[i]);
                }
            }
            return IPAddress.None;
        }
    }
}
