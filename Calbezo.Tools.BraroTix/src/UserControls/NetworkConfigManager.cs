/*
 * Runs the network and file-system configuration steps for a gateway cluster as task functions
 * that share one signature: a cancellation token, earlier task results, the cluster node, the
 * server node and an untyped argument object. Each returns a NetworkTaskResult that is OK, SKIPPED
 * or ERROR, or null when the argument object has the wrong type. ConfigureClusterNetwork edits the
 * cluster's shared network list under a lock and sends the resulting cluster config to each
 * responding node. It restores the list when no node takes the config. ConfigureNodeNetwork then
 * applies the change on one server: VLAN creation, interface assignment, gateway and object store
 * server configs, MTU, and removal of an old VLAN no longer in use. Create and modify run there
 * only once the first earlier result is OK, and ConfigureFilesystem sends domain information to a
 * gateway; both node steps return SKIPPED rather than ERROR when a network change needs the node
 * Offline and it is not.
 */
using System;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Calbezo.Tools.BraroTix.Classes;
using static Calbezo.Tools.BraroTix.Classes.StatusMonitor;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using GatewayClusterConfig = TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig;

namespace Calbezo.Tools.BraroTix.UserControls
{
    /// <summary>
    /// Argument object for ConfigureFilesystem, passed through the untyped task argument and
    /// recovered there with an as cast. ChangeNetwork makes that task require the node to be
    /// Offline, and Gateway supplies the server name the domain information is sent to.
    /// </summary>
    class FilesystemConfigData
    {
        internal Guid DomainId { get; set; }
        internal Boolean ChangeNetwork { get; set; }
        internal GatewayNode Gateway { get; set; }
        internal GatewayDomainGatewayMetadata Metadata { get; set; }

        internal FilesystemConfigData(Guid theDomainId, Boolean theChangeNetwork, GatewayNode theGateway, GatewayDomainGatewayMetadata theMetadata)
        {
            this.DomainId = theDomainId;
            this.ChangeNetwork = theChangeNetwork;
            this.Gateway = theGateway;
            this.Metadata = theMetadata;
        }
    }

    class NetworkConfigManager
    {
        /// <summary>
        /// Cluster-wide step that changes the shared network list and sends the resulting cluster
        /// config to each server node. After the delete check, it reports ERROR only when every
        /// node failed, so a partial success stays OK. The server node argument is not read. With
        /// zero server nodes the failure count 0 equals the node count 0, which is also reported as
        /// ERROR and rolls the list back.
        /// </summary>
        internal static NetworkTaskResult ConfigureClusterNetwork(CancellationToken theToken, List<NetworkTaskResult> thePreviousResults, ClusterNode theClusterNode, ServerNode theServerNode, Object theArgs)
        {
            // Any argument that is not a NetworkConfigData, including null, gives a null result
            // rather than a status.
            NetworkConfigData data = theArgs as NetworkConfigData;
            if (data == null)
            {
                return null;
            }

            NetworkTaskResult result = new NetworkTaskResult();
            result.Status = NetworkTaskStatus.OK;


            // A delete of any network type other than None goes ahead only if every earlier
            // task result is OK. An empty result list passes this check.
            if (data.DeleteNetwork && data.Network.Type != GatewayClusterNetworkType.None)
            {
                foreach (NetworkTaskResult previousResult in thePreviousResults)
                {
                    if (previousResult.Status != NetworkTaskStatus.OK)
                    {
                        result.Status = NetworkTaskStatus.ERROR;
                        result.ErrorMsg = "Failed to delete network: all nodes must succeed before the network can be deleted";
                        return result;
                    }
                }
            }

            GatewayClusterNode gatewayClusterNode = theClusterNode.GatewayClusterNode;

            /* Save network for possible restore */
            GatewayClusterNetwork backupNetwork = new GatewayClusterNetwork();
            // Placeholder values for when no entry matches; backupIndex then stays -1, which the
            // rollback below treats as nothing to restore.
            Int32 backupIndex = -1;
            backupNetwork.NetworkId = -1;
            backupNetwork.VlanId = -1;
            backupNetwork.Name = "";
            backupNetwork.Type = GatewayClusterNetworkType.None;

            // The list is locked only while it is changed here and during the rollback. Creation
            // appends data.Network and records its position so a rollback can remove it again.
            lock (gatewayClusterNode.Networks)
            {
                if (data.CreateNetwork)
                {
                    gatewayClusterNode.Networks.Add(data.Network);
                    backupIndex = gatewayClusterNode.Networks.Count - 1;
                }
                else
                {
                    // For modify or delete, a matching NetworkId has its position and old value
                    // kept as the backup, then the entry is removed for a delete or replaced by
                    // data.Network otherwise. If no entry matches, the list is left unchanged.
                    for (int i = 0; i < gatewayClusterNode.Networks.Count; i++)
                    {
                        if (gatewayClusterNode.Networks[i].NetworkId == data.Network.NetworkId)
                        {
                            backupIndex = i;
                            backupNetwork = gatewayClusterNode.Networks[i];
                            if (data.DeleteNetwork)
                            {
                                gatewayClusterNode.Networks.RemoveAt(i);
                            }
                            else
                            {
                                gatewayClusterNode.Networks[i] = data.Network;
                            }
                        }
                    }
                }
            }

            // The config is built from the list after the change, so the nodes receive the new
            // network set.
            GatewayClusterConfig clusterConfig = gatewayClusterNode.CreateClusterConfig();

            Int32 configurationFailures = 0;
            foreach (ServerNode serverNode in gatewayClusterNode.ServerNodeList.Values)
            {
                // Cancellation is checked before each node and throws instead of returning a
                // result.
                theToken.ThrowIfCancellationRequested();

                // A node whose management link is not responding counts as a failure without any
                // call. A failed call is traced and followed by a one-second pause before the next
                // node.
                if (serverNode.GatewayNode.Management.IsResponding)
                {
                    ManagementErrorCode setClusterConfig = gatewayClusterNode.Cluster.SetClusterConfig(serverNode.ServerName, clusterConfig);
                    if (setClusterConfig != ManagementErrorCode.None)
                    {
                        Trace.WriteLine("ConfigureClusterNetwork: SetClusterConfig on node " + serverNode.Name + " failed with error " + setClusterConfig.ToString());
                        configurationFailures++;
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    configurationFailures++;
                }
            }

            // ERROR is chosen only when failures equal the node count: 3 nodes with 2 failures
            // stays OK, while 3 failures gives the message for the requested action, checked in
            // the order create, delete, then rename.
            if (configurationFailures == gatewayClusterNode.ServerNodeList.Values.Count)
            {
                result.Status = NetworkTaskStatus.ERROR;

                if (data.CreateNetwork)
                {
                    result.ErrorMsg = "Failed to create network";
                }
                else if (data.DeleteNetwork)
                {
                    result.ErrorMsg = "Failed to delete network";
                }
                else
                {
                    result.ErrorMsg = "Failed to rename network";
                }

                lock (gatewayClusterNode.Networks)
                {
                    // The bounds check keeps the restore inside the list's current size. For a
                    // delete the index may equal the count: deleting the last of 3 entries at
                    // index 2 leaves 2, and Insert at 2 appends it back in place. Create removes
                    // the added entry, delete reinserts the saved one, and modify puts the saved
                    // entry back at its index.
                    if (backupIndex >= 0 && (backupIndex < gatewayClusterNode.Networks.Count ||
                        (data.DeleteNetwork && backupIndex == gatewayClusterNode.Networks.Count)))
                    {
                        if (data.CreateNetwork)
                        {
                            gatewayClusterNode.Networks.RemoveAt(backupIndex);
                        }
                        else if (data.DeleteNetwork)
                        {
                            gatewayClusterNode.Networks.Insert(backupIndex, backupNetwork);
                        }
                        else
                        {
                            gatewayClusterNode.Networks[backupIndex] = backupNetwork;
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Per-server step that applies a network change on theServerNode. It can return early with
        /// null, SKIPPED or ERROR at several checks. Otherwise it goes through VLAN creation,
        /// interface assignment, server config updates, MTU and old-VLAN cleanup; failures there
        /// return ERROR, except MTU and VLAN deletion, which let the method continue.
        /// </summary>
        internal static NetworkTaskResult ConfigureNodeNetwork(CancellationToken theToken, List<NetworkTaskResult> thePreviousResults, ClusterNode theClusterNode, ServerNode theServerNode, Object theArgs)
        {
            NetworkConfigData data = theArgs as NetworkConfigData;
            if (theServerNode == null || data == null)
            {
                return null;
            }

            NetworkTaskResult result = new NetworkTaskResult();
            result.Status = NetworkTaskStatus.OK;

            // Skip this task if the previous task has not finished, or if the previous task does not succeed
            if (data.CreateNetwork || data.ModifyNetwork)
            {
                // Only the first earlier result is checked, and an empty list counts as not
                // finished; deletes skip this check entirely.
                if (thePreviousResults.Count == 0 || thePreviousResults[0].Status != NetworkTaskStatus.OK)
                {
                    result.Status = NetworkTaskStatus.SKIPPED;
                    return result;
                }
            }

            // Snapshot of the node's interfaces and networks, used to resolve the old and new
            // interface indices and, at the end, to decide whether the old VLAN is still in use.
            GatewayNetworkConfig networkConfig = data.Config;

            // Names here hold the physical interface: a VLAN interface is resolved to its parent
            // name plus a VLAN id, with -1 meaning no VLAN.
            String currentInterfaceName = "";
            Int16 currentVlanId = -1;
            Boolean isCurrentAutomatic = false;
            String newInterfaceName = "";
            Int16 newVlanId = -1;
            UInt16 currentMtu = 0;

            // A valid old index marks the network as currently bound, and isCurrentAutomatic is
            // true exactly in that case. For example, an old index pointing at a VLAN 10 interface
            // whose parent is eth0 gives currentInterfaceName eth0 and currentVlanId 10.
            if (data.OldInterfaceIndex >= 0 && data.OldInterfaceIndex < networkConfig.Interfaces.Count)
            {
                GatewayNetworkInfo networkInfo = networkConfig.Interfaces[data.OldInterfaceIndex];
                currentInterfaceName = networkInfo.Name;
                isCurrentAutomatic = true;

                // This interface is a vlan interface
                if (networkInfo.VlanId > -1 && networkInfo.ParentIndex >= 0 && networkInfo.ParentIndex < networkConfig.Interfaces.Count)
                {
                    currentVlanId = networkInfo.VlanId;
                    currentInterfaceName = networkConfig.Interfaces[networkInfo.ParentIndex].Name;
                }
            }

            // currentMtu is read from the new interface, so the MTU step below compares the
            // requested MTU against that interface.
            if (data.NewInterfaceIndex >= 0 && data.NewInterfaceIndex < networkConfig.Interfaces.Count)
            {
                GatewayNetworkInfo networkInfo = networkConfig.Interfaces[data.NewInterfaceIndex];
                newInterfaceName = networkInfo.Name;
                currentMtu = networkInfo.MTU;

                // This interface is a vlan interface
                if (networkInfo.VlanId > -1 && networkInfo.ParentIndex > -1)
                {
                    newVlanId = networkInfo.VlanId;
                    newInterfaceName = networkConfig.Interfaces[networkInfo.ParentIndex].Name;
                }
            }

            // An unreachable node fails at once, with a prefix naming create, delete or, for any
            // other case, configure.
            if (!theServerNode.GatewayNode.Management.IsResponding)
            {
                result.Status = NetworkTaskStatus.ERROR;
                if (data.CreateNetwork)
                {
                    result.ErrorMsg = "Failed to create network: ";
                }
                else if (data.DeleteNetwork)
                {
                    result.ErrorMsg = "Failed to delete network: ";
                }
                else
                {
                    result.ErrorMsg = "Failed to configure network: ";
                }
                result.ErrorMsg += "node is not responding";
                return result;
            }

            Boolean networkVlanChanged = false;

            // Change is judged on parent name and VLAN id against the requested data.VlanId. A
            // move from eth0 VLAN 10 to eth0 VLAN 20, or to eth1 with no VLAN, sets the flag; the
            // same pair leaves it false.
            if (!newInterfaceName.Equals(currentInterfaceName) ||
                currentVlanId != data.VlanId)
            {
                networkVlanChanged = true;
            }

            /* This node must be completely up if a cluster network is affected */
            if (data.Network.Type == GatewayClusterNetworkType.Private)
            {
                // Only a Private network that is currently bound and is being moved or deleted
                // needs the node Offline; in any other node state it returns SKIPPED before
                // anything is changed.
                if (isCurrentAutomatic &&
                   (networkVlanChanged || data.DeleteNetwork))
                {
                    // The node is not completely idle, so we need to skip this node and try again when is idle
                    if (theServerNode.GatewayNode.Management.NodeState != NodeState.Offline)
                    {
                        result.Status = NetworkTaskStatus.SKIPPED;
                        return result;
                    }
                }
            }

            Boolean vlanCreated = false;

            GatewayClusterNode gatewayClusterNode = theClusterNode.GatewayClusterNode;
            ObjectStoreClusterNode objectStoreClusterNode = theClusterNode.ObjectStoreClusterNode;

            // A VLAN is created on the new parent interface when a VLAN is requested and the new
            // interface is not already that VLAN. With new interface eth1 VLAN 10, a data.VlanId
            // of 10 creates nothing, while 20 creates VLAN 20 on eth1. vlanCreated then forces the
            // MTU step.
            if (data.VlanId > -1 && data.VlanId != newVlanId)
            {
                // Create the new vlan
                vlanCreated = true;
                ManagementError createVlanResult = gatewayClusterNode.Cluster.CreateVlan(theServerNode.ServerName, newInterfaceName, data.VlanId);
                if (createVlanResult.Code != ManagementErrorCode.None)
                {
                    Trace.WriteLine(String.Format("Failed to create vlan {0}@{1} on node: {2}: {3} ", newInterfaceName, data.VlanId, theServerNode.Name, createVlanResult.Code, createVlanResult.Message));
                    result.ErrorMsg = "Failed to create VLAN: " + createVlanResult.Message.ToString();
                    result.Status = NetworkTaskStatus.ERROR;
                    return result;
                }
            }

            /* Assign interface to network */
            if (networkVlanChanged || data.IP != null || data.DeleteNetwork)
            {
                // IPAddress.Any means no server config change. Only Management and Antivirus
                // networks replace it, with None for a delete or data.IP when given. For other
                // network types, or with no IP and no delete, the server config steps are skipped.
                IPAddress ip = IPAddress.Any;

                GatewayNode gatewayNode = theServerNode.GatewayNode;
                ObjectStoreNode objectStoreNode = theServerNode.ObjectStoreNode;

                GatewayServerConfig gatewayServerConfig = null;
                ObjectStoreServerConfig objectStoreServerConfig = null;

                if (data.Network.Type == GatewayClusterNetworkType.Management ||
                    data.Network.Type == GatewayClusterNetworkType.Antivirus)
                {
                    if (data.DeleteNetwork)
                    {
                        ip = IPAddress.None;
                    }
                    else if (data.IP != null)
                    {
                        ip = data.IP;
                    }

                    if (!IPAddress.Any.Equals(ip))
                    {
                        if (gatewayNode == null)
                        {
                            result.ErrorMsg = "Failed to set interface: missing gateway";
                            result.Status = NetworkTaskStatus.ERROR;
                            return result;
                        }

                        // The published config is copied to the current one before a server config
                        // is built from it, and the built config's version is raised by one.
                        gatewayNode.CurrentConfig = gatewayNode.PublishedConfig;
                        gatewayServerConfig = gatewayNode.CreateServerConfig();
                        gatewayServerConfig.ConfigVersion++;

                        // Management puts the new address into both the gateway and the object
                        // store configs, and needs both nodes present; Antivirus changes only the
                        // gateway config.
                        if (data.Network.Type == GatewayClusterNetworkType.Management)
                        {
                            if (objectStoreNode == null || objectStoreClusterNode == null)
                            {
                                result.ErrorMsg = "Failed to set interface: missing objectstore";
                                result.Status = NetworkTaskStatus.ERROR;
                                return result;
                            }

                            objectStoreNode.CurrentConfig = objectStoreNode.PublishedConfig;
                            objectStoreServerConfig = objectStoreNode.CreateServerConfig();

                            objectStoreServerConfig.ManagementIp = ip;
                            gatewayServerConfig.ManagementIp = ip;
                        }
                        else
                        {
                            gatewayServerConfig.AntivirusIp = ip;
                        }
                    }
                }

                String sendInterfaceName = newInterfaceName;
                Int16 sendVlanId = data.VlanId;

                // A delete sends an empty interface name and VLAN -1, so the network is assigned
                // no interface.
                if (data.DeleteNetwork)
                {
                    sendInterfaceName = "";
                    sendVlanId = -1;
                }

                // Address and netmask go out as UInt32 values produced by
                // Common.GetServerNameFromIPAddress; a missing one is sent as 0.
                UInt32 ipAddress = 0;
                if (data.IP != null)
                {
                    ipAddress = Common.GetServerNameFromIPAddress(data.IP);
                }
                UInt32 netmask = 0;
                if (data.Netmask != null)
                {
                    netmask = Common.GetServerNameFromIPAddress(data.Netmask);
                }

                ManagementError assignNetworkResult = gatewayClusterNode.Cluster.AssignNetworkInterfaceToNetwork(
                    theServerNode.ServerName,
                    data.Network.NetworkId,
                    sendInterfaceName,
                    sendVlanId,
                    ipAddress,
                    netmask);
                // The management message is lowercased after a prefix that says clear for a delete
                // and set otherwise. The server configs prepared above are not sent in this case.
                if (assignNetworkResult.Code != ManagementErrorCode.None)
                {
                    Trace.WriteLine(String.Format("Failed to assign interface {0} on node {1} with network id {2}: {3}: {4}",
                            sendInterfaceName, theServerNode.Name, data.Network.NetworkId, assignNetworkResult.Code, assignNetworkResult.Message));

                    if (data.DeleteNetwork)
                    {
                        result.ErrorMsg = "Failed to clear interface: " + assignNetworkResult.Message.ToString().ToLower();
                    }
                    else
                    {
                        result.ErrorMsg = "Failed to set interface: " + assignNetworkResult.Message.ToString().ToLower();
                    }
                    result.Status = NetworkTaskStatus.ERROR;
                    return result;
                }

                /* Updat the server configuration on gateway and objectstore */
                if (!IPAddress.Any.Equals(ip))
                {
                    // For Management the gateway config is sent before the object store config, so
                    // a failure in the second step returns after the first was already applied. On
                    // success the node's cached address fields are swapped atomically; a delete
                    // stores the address of IPAddress.Any rather than None.
                    ManagementErrorCode serverConfigResult = ManagementErrorCode.None;

                    if (data.Network.Type == GatewayClusterNetworkType.Management)
                    {
                        serverConfigResult = gatewayClusterNode.Cluster.SetServerConfig(theServerNode.ServerName, gatewayServerConfig);
                        if (serverConfigResult != ManagementErrorCode.None)
                        {
                            result.ErrorMsg = "Failed to update gateway server config: " + serverConfigResult;
                            result.Status = NetworkTaskStatus.ERROR;
                            return result;
                        }

                        serverConfigResult = objectStoreClusterNode.Cluster.SetServerConfig(theServerNode.ServerName, objectStoreServerConfig);
                        if (serverConfigResult != ManagementErrorCode.None)
                        {
                             result.ErrorMsg = "Failed to update objectstore server config: " + serverConfigResult;
                            result.Status = NetworkTaskStatus.ERROR;
                            return result;
                        }

                        if (IPAddress.None.Equals(ip))
                        {
                            Interlocked.Exchange(ref gatewayNode.ManagementIP, IPAddress.Any.Address);
                            Interlocked.Exchange(ref objectStoreNode.ManagementIP, IPAddress.Any.Address);
                        }
                        else
                        {
                            Interlocked.Exchange(ref gatewayNode.ManagementIP, ip.Address);
                            Interlocked.Exchange(ref objectStoreNode.ManagementIP, ip.Address);
                        }
                    }
                    else if (data.Network.Type == GatewayClusterNetworkType.Antivirus)
                    {
                        // Antivirus follows the same pattern with only the gateway config and the
                        // AntivirusIP field.
                        serverConfigResult = gatewayClusterNode.Cluster.SetServerConfig(theServerNode.ServerName, gatewayServerConfig);
                        if (serverConfigResult != ManagementErrorCode.None)
                        {
                            result.ErrorMsg = "Failed to update gateway server config: " + serverConfigResult;
                            result.Status = NetworkTaskStatus.ERROR;
                            return result;
                        }

                        if (IPAddress.None.Equals(ip))
                        {
                            Interlocked.Exchange(ref gatewayNode.AntivirusIP, IPAddress.Any.Address);
                        }
                        else
                        {
                            Interlocked.Exchange(ref gatewayNode.AntivirusIP, ip.Address);
                        }
                    }
                }
            }

            // The MTU is only sent when not deleting and a positive MTU is given. With a VLAN the
            // target name is the parent and VLAN joined by a dot, for example eth0 and 10 give
            // "eth0.10"; without a VLAN it is the interface name alone.
            if (!data.DeleteNetwork && data.Mtu > 0)
            {
                // The MTU is sent after a new VLAN is made, or when the requested value differs
                // from the new interface's MTU, e.g. 9000 against 1500. A failure sets ERROR but
                // does not return, so the old-VLAN cleanup below still runs.
                if (vlanCreated || data.Mtu != currentMtu)
                {
                    NetworkConfiguration config = new NetworkConfiguration();
                    config.TargetName = data.VlanId > -1 ? newInterfaceName + "." + data.VlanId.ToString() : newInterfaceName;
                    config.MTU = data.Mtu;

                    ManagementError modifyInterfaceResult = BootstrapManagement.ModifyNetworkInterface(
                        theServerNode.ServerName,
                        NetworkInterfaceIPFlags.MTU,
                        config);
                    if (modifyInterfaceResult.Code != ManagementErrorCode.None)
                    {
                        Trace.WriteLine(String.Format("Failed to modify MTU on interface {0} node {1}. Old MTU {2}; New MTU {3}",
                                config.TargetName, theServerNode.Name, currentMtu, config.MTU));
                        result.Status = NetworkTaskStatus.ERROR;
                        result.ErrorMsg = "Failed to set MTU: " + modifyInterfaceResult.Message.ToString();
                    }
                }
            }

            // Same test as networkVlanChanged, evaluated again on the values read at the start.
            if (!newInterfaceName.Equals(currentInterfaceName) ||
                currentVlanId != data.VlanId)
            {
                /* Delete the previous vlan if it was automatic and not used anymore */
                if (currentVlanId > -1)
                {
                    String oldVlanName = ClusterNetworkConfig.GetVlanInterfaceName(currentInterfaceName, currentVlanId);
                    Boolean delete = true;
                    // The old VLAN is kept if any other network in the snapshot is bound to an
                    // interface with that VLAN name. Networks with an out-of-range interface index
                    // are ignored.
                    foreach (GatewayNetwork networkIt in networkConfig.Networks)
                    {
                        if (networkIt.NetworkId != data.Network.NetworkId)
                        {
                            if (networkIt.InterfaceIndex >= 0 && networkIt.InterfaceIndex < networkConfig.Interfaces.Count)
                            {
                                GatewayNetworkInfo networkInfo = networkConfig.Interfaces[networkIt.InterfaceIndex];
                                if (Object.Equals(oldVlanName, networkInfo.Name))
                                {
                                    delete = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (delete)
                    {
                        // A failed deletion is only traced and leaves the result unchanged.
                        ManagementError createVlanResult = gatewayClusterNode.Cluster.DeleteVlan(theServerNode.ServerName, currentInterfaceName, currentVlanId);
                        if (createVlanResult.Code != ManagementErrorCode.None)
                        {
                            Trace.WriteLine(String.Format("Failed to delete vlan(2) {0}@{1} on node {2}: {3}: {4}",
                                currentInterfaceName, currentVlanId, theServerNode.Name, createVlanResult.Code, createVlanResult.Message));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends domain information for data.DomainId to the gateway named by data.Gateway, not to
        /// theServerNode, which is used only for the responsiveness and state checks. When
        /// ChangeNetwork is set and the node is not Offline, it returns SKIPPED without a call.
        /// </summary>
        internal static NetworkTaskResult ConfigureFilesystem(CancellationToken theToken, List<NetworkTaskResult> thePreviousResults, ClusterNode theClusterNode, ServerNode theServerNode, Object theArgs)
        {
            FilesystemConfigData data = theArgs as FilesystemConfigData;
            if (theServerNode == null || data == null)
            {
                return null;
            }

            NetworkTaskResult result = new NetworkTaskResult();
            result.Status = NetworkTaskStatus.OK;

            if (!theServerNode.GatewayNode.Management.IsResponding)
            {
                result.Status = NetworkTaskStatus.ERROR;
                result.ErrorMsg = "Failed to configure file system: node is not responding";
                return result;
            }

            if (data.ChangeNetwork)
            {
                if (theServerNode.GatewayNode.Management.NodeState != NodeState.Offline)
                {
                    result.Status = NetworkTaskStatus.SKIPPED;
                    return result;
                }
            }

            ManagementErrorCode setDomainInformation = theClusterNode.GatewayClusterNode.Cluster.GetDomainManagement().SetDomainInformation(data.Gateway.ServerName, data.DomainId, data.Metadata);
            if (setDomainInformation != ManagementErrorCode.None)
            {
                Trace.WriteLine(String.Format("Failed to set domain information on gateway {0}", data.Gateway.Name));
                result.Status = NetworkTaskStatus.ERROR;
                result.ErrorMsg = "Failed to configure file system";
            }

            return result;
        }
    }

    /// <summary>
    /// Pairs display text with an interface index. ToString returns only Description, so anything
    /// that formats the value through ToString shows that text.
    /// </summary>
    struct InterfaceModel
    {
        internal InterfaceModel(String theDescription, Int32 theIndex)
        {
            this.Description = theDescription;
            this.Index = theIndex;
        }

        internal String Description;
        internal Int32 Index;
        public override String ToString()
        {
            return Description;
        }
    }
}
