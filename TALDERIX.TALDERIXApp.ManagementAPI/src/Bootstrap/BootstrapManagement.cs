/*
 * Wraps a native bootstrap-management object that Start allocates and constructs, and whose
 * pointer is kept in myInternal until Stop or Dispose releases it. Every node operation passes
 * that pointer to a Module1 or NativeMethods function and turns the native
 * TALDERIXAppManagementErrorCode or TALDERIXAppManagementError into its managed counterpart
 * through CLRHelper. Some operations come as Begin/End pairs: the Begin call returns a cookie, and
 * the matching End call takes that cookie with a wait limit in milliseconds. Discovery flows the
 * other way: the native object is given this instance in Start and reports nodes through
 * OnDiscovery, which converts the raw values and forwards them to the delegate stored by Start.
 */
using static TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap
{
    /// <summary>
    /// Owns exactly one native object at a time through myInternal; the constructor allocates
    /// nothing, so every operation other than Start, Stop and Dispose passes a null pointer to the
    /// native layer until Start has run.
    /// </summary>
    public class BootstrapManagement : IDisposable
    {
        /// <summary>
        /// Set by Start and read by OnDiscovery on each discovery report; when it is null, reports
        /// are dropped without any conversion work.
        /// </summary>
        private BootstrapDiscoveryDelegate myDiscoveryCallback;
        /// <summary>
        /// Recorded by Start; the same value is also handed to BootstrapManagementConstruct, which
        /// is where it takes effect.
        /// </summary>
        private int myDiscoveryInterval;
        private int myStatusInterval;
        /// <summary>
        /// Untyped pointer to the native BootstrapManagementInternal; each method casts it back
        /// before the call, and Stop resets it to null after freeing it.
        /// </summary>
        private unsafe void* myInternal;

        public BootstrapManagement()
        {
        }

        private void Destroy()
        {
            this.Stop();
        }

        /// <summary>
        /// Builds the native object in three steps: allocate, construct with this instance and the
        /// interval, then start it. Only the start step's error code reaches the caller, mapped to
        /// ManagementErrorCode.None on BCCS_None and through CLRHelper.ToError otherwise.
        /// </summary>
        public unsafe ManagementErrorCode Start(BootstrapDiscoveryDelegate theDiscoveryCallback, int theDiscoveryIntervallInMilliseconds)
        {
            BootstrapManagementInternal* num;
            this.myDiscoveryCallback = theDiscoveryCallback;
            this.myDiscoveryInterval = theDiscoveryIntervallInMilliseconds;
            // The 184-byte native block is constructed in place by BootstrapManagementConstruct,
            // which also receives this instance so that it can call back into OnDiscovery.
            BootstrapManagementInternal* num1 = (BootstrapManagementInternal*)Module1.@new(184ul);
            bool flag = false;
            try
            {
                // When the allocation yields null, construction is skipped and num stays null, so
                // null is what myInternal receives below.
                if (num1 == null)
                {
                    num = null;
                    flag = true;
                }
                else
                {
                    num = Module1.BootstrapManagementConstruct(num1, this, theDiscoveryIntervallInMilliseconds);
                    flag = true;
                }
            }
            finally
            {
                // The flag is set only after BootstrapManagementConstruct returns. If
                // BootstrapManagementConstruct throws, the raw block is freed here, so nothing
                // leaks before myInternal is assigned.
                if (!flag)
                {
                    Module1.delete((void*)num1);
                }
            }
            // The pointer is stored before BootstrapManagementStart runs. If
            // BootstrapManagementStart reports an error, the native object stays attached, and
            // Stop or Dispose must still be called to release it.
            this.myInternal = (void*)num;
            // Runs against the object that was just stored, so discovery callbacks into
            // OnDiscovery can begin once this returns successfully.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementStart(num);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Can be called any number of times: the pointer is cleared after the first release, so
        /// later calls, and Dispose after Stop, find null and do nothing.
        /// </summary>
        public unsafe void Stop()
        {
            void* myInternal = this.myInternal;
            if (myInternal != null)
            {
                // BootstrapManagementDestroy runs before delete so the native object is torn down
                // while its memory is still valid.
                Module1.BootstrapManagementDestroy((BootstrapManagementInternal*)myInternal);
                Module1.delete(this.myInternal);
                this.myInternal = null;
            }
        }

        /// <summary>
        /// Asks the native layer to update the firmware of one node, named by its numeric server
        /// name; a non-BCCS_None code is mapped through CLRHelper.ToError.
        /// </summary>
        public unsafe ManagementErrorCode UpdateFirmware(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementUpdateFirmware((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Same request and error mapping as UpdateFirmware, but routed through the native
        /// multicast variant.
        /// </summary>
        public unsafe ManagementErrorCode UpdateFirmwareMulticast(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementUpdateFirmwareMulticast((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Waits up to theTimeoutMilliseconds for the request identified by theCookie to finish;
        /// the cookie has to come from the matching earlier request.
        /// </summary>
        public unsafe ManagementErrorCode UpdateFirmwareEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementUpdateFirmwareEnd((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// The managed reset type is converted to the native BootstrapResetType before the call, so
        /// a value CLRHelper cannot map never reaches the node.
        /// </summary>
        public unsafe ManagementErrorCode ResetNode(uint theTargetServer, BootstrapResetType theResetType)
        {
            TALDERIXApp_BootstrapCommon.BootstrapResetType bootstrapResetType = CLRHelper.ToBootstrapResetType(theResetType);
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementResetNode((BootstrapManagementInternal*)this.myInternal, theTargetServer, bootstrapResetType);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Completes a reset started with ResetNodeBegin, waiting on its cookie for up to the given
        /// number of milliseconds.
        /// </summary>
        public unsafe ManagementErrorCode ResetNodeEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementResetNodeEnd((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// One-step shutdown of a node; ShutdownNodeBegin and ShutdownNodeEnd split the same action
        /// into request and wait.
        /// </summary>
        public unsafe ManagementErrorCode ShutdownNode(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementShutdownNode((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        public unsafe ManagementErrorCode ShutdownNodeEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementShutdownNodeEnd((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Sends a kill to the node; errors are mapped in the same way as the other
        /// ManagementErrorCode methods.
        /// </summary>
        public unsafe ManagementErrorCode KillNode(uint theTargetServer)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementKillNode((BootstrapManagementInternal*)this.myInternal, theTargetServer);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Waits on a cookie for a log deletion to complete, using the same cookie and timeout
        /// pattern as the other End methods.
        /// </summary>
        public unsafe ManagementErrorCode DeleteLogEnd(ulong theCookie, uint theTimeoutMilliseconds)
        {
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementDeleteLogEnd((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// theTargetProcess is converted to the native SoftwareComponent, which selects the process
        /// on the node whose thread dump is generated.
        /// </summary>
        public unsafe ManagementErrorCode GenerateThreadDump(uint theTargetServer, SoftwareComponent theTargetProcess)
        {
            TALDERIXApp_BootstrapCommon.SoftwareComponent softwareComponent = CLRHelper.ToSoftwareComponent(theTargetProcess);
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = Module1.BootstrapManagementGenerateThreadDump((BootstrapManagementInternal*)this.myInternal, theTargetServer, softwareComponent);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// The local address that Management.Start was given.
        /// </summary>
        public unsafe ManagementErrorCode GetLocalIPAddress(out IPAddress theLocalAddress)
        {
            // Cleared first so that on any error the caller gets null rather than a stale address.
            theLocalAddress = null;
            TALDERIXApp_Common.IPAddress address = new TALDERIXApp_Common.IPAddress();
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapGetLocalAddress((BootstrapManagementInternal*)this.myInternal, &address);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            // Conversion runs only after a BCCS_None result, so the native address struct is read
            // only when the native call reported success.
            CLRHelper.ToIPAddress(&address, ref theLocalAddress);
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Adds the interfaces, bonds and VLANs of the node at the address; an interface's index is
        /// its place in the node's list.
        /// </summary>
        public unsafe ManagementError GetNetworkInterfaces(IPAddress theTargetAddress, List<NetworkInfo> theNetworkInfos)
        {
            // Filled in by the native call through its address; whatever it holds is returned even
            // when the list below has received entries.
            TALDERIXAppManagementError error;
            List<Cluster.Simulation.SimulatedInterface> interfaces = new List<Cluster.Simulation.SimulatedInterface>();
            // The target address is reduced to its numeric server name through
            // CLRHelper.ToServerName, and the native side fills the SimulatedInterface list that
            // the loop then translates.
            NativeMethods.BootstrapGetNetworkInterfaces((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), interfaces);
            for (int index = 0; index < interfaces.Count; index++)
            {
                Cluster.Simulation.SimulatedInterface networkInterface = interfaces[index];
                NetworkInfo networkInfo = new NetworkInfo();
                networkInfo.Name = networkInterface.Name;
                // Index is the loop position, not a value from the node, so a ParentIndex from the
                // node refers to positions in this same order.
                networkInfo.Index = index;
                networkInfo.ParentIndex = networkInterface.ParentIndex;
                networkInfo.Flags = CLRHelper.ToNetworkInfoFlag(networkInterface.Flags);
                networkInfo.MacAddress = networkInterface.MacAddress;
                networkInfo.LinkSpeed = networkInterface.LinkSpeed;
                networkInfo.MTU = networkInterface.MTU;
                networkInfo.BondMode = networkInterface.BondMode;
                networkInfo.BondXmitHashPolicy = networkInterface.BondXmitHashPolicy;
                networkInfo.BondLacpRate = networkInterface.BondLacpRate;
                networkInfo.BondMiiMon = networkInterface.BondMiiMon;
                networkInfo.VlanId = networkInterface.VlanId;
                networkInfo.Gateway = networkInterface.Gateway;
                networkInfo.DnsServer = networkInterface.DnsServer;
                // An interface with several addresses is reported with its first.
                networkInfo.Address = (networkInterface.Address.Count > 0) ? networkInterface.Address[0] : 0;
                networkInfo.Netmask = (networkInterface.Netmask.Count > 0) ? networkInterface.Netmask[0] : 0;
                // Entries are appended and the caller's list is never cleared, so calling twice
                // with one list leaves both results in it.
                theNetworkInfos.Add(networkInfo);
            }
            // The error struct is converted last, so the caller sees the native outcome even
            // though the interfaces were already added.
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Bonds the interfaces of the given MACs; the first one's address moves to the bond.
        /// </summary>
        public unsafe ManagementError CreateBondInterface(IPAddress theTargetAddress, BondConfiguration theConfiguration, List<ulong> theMacAddresses)
        {
            TALDERIXAppManagementError error;
            // ToArray passes a snapshot of the MAC list; the four BondConfiguration fields go
            // across as separate arguments.
            NativeMethods.BootstrapCreateBondInterface((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theConfiguration.Mode, theConfiguration.XmitHashPolicy, theConfiguration.LacpRate, theConfiguration.MiiMon, theMacAddresses.ToArray());
            return CLRHelper.ToError(&error);
        }

        public unsafe ManagementError ModifyBondInterface(IPAddress theTargetAddress, string theName, BondConfiguration theConfiguration)
        {
            TALDERIXAppManagementError error;
            // The bond is chosen by its interface name here, unlike DeleteBondInterface, which
            // identifies it by MAC address.
            NativeMethods.BootstrapModifyBondInterface((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theName, theConfiguration.Mode, theConfiguration.XmitHashPolicy, theConfiguration.LacpRate, theConfiguration.MiiMon);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// The bond is named by its MAC address.
        /// </summary>
        public unsafe ManagementError DeleteBondInterface(IPAddress theTargetAddress, ulong theMacAddress)
        {
            TALDERIXAppManagementError error;
            NativeMethods.BootstrapDeleteBondInterface((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theMacAddress);
            return CLRHelper.ToError(&error);
        }

        public unsafe ManagementError CreateVLANInterface(IPAddress theTargetAddress, string theParentName, short theVlanId)
        {
            TALDERIXAppManagementError error;
            // theVlanId is a short, and it is created on the interface named by theParentName.
            NativeMethods.BootstrapCreateVLANInterface((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theParentName, theVlanId);
            return CLRHelper.ToError(&error);
        }

        public unsafe ManagementError DeleteVLANInterface(IPAddress theTargetAddress, string theName)
        {
            TALDERIXAppManagementError error;
            // Removes an interface by name on the node resolved from theTargetAddress; the result
            // is the converted native error struct.
            NativeMethods.BootstrapDeleteVLANInterface((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theName);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Only the settings the flags name are changed on the interface that TargetName names.
        /// </summary>
        public unsafe ManagementError ModifyNetworkInterface(uint theTargetServer, NetworkInterfaceIPFlags theFlags, NetworkConfiguration theConfiguration)
        {
            TALDERIXAppManagementError error;
            TALDERIXApp_BootstrapCommon.NetworkInterfaceIPFlags flags;
            // The managed flags are converted into a native flags value through its address before
            // the call, and that value decides which configuration fields are applied.
            CLRHelper.ToNetworkInterfaceIPFlags(theFlags, &flags);
            NativeMethods.BootstrapModifyNetworkInterface((BootstrapManagementInternal*)this.myInternal, &error, theTargetServer, flags, theConfiguration.TargetName, theConfiguration.MacAddress, theConfiguration.IpAddress, theConfiguration.SubnetMask, theConfiguration.Gateway, theConfiguration.DnsServer, theConfiguration.MTU);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// The node answers at the new address once its bootstrap service has restarted.
        /// </summary>
        public unsafe ManagementError SetManagementIP(IPAddress theTargetAddress, NetworkConfiguration theConfiguration, string theNtpServer)
        {
            TALDERIXAppManagementError error;
            // Sends every NetworkConfiguration field plus theNtpServer; the node is addressed by
            // its current IP, which the change may replace.
            NativeMethods.BootstrapSetManagementIP((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theConfiguration.TargetName, theConfiguration.MacAddress, theConfiguration.IpAddress, theConfiguration.SubnetMask, theConfiguration.Gateway, theConfiguration.DnsServer, theConfiguration.MTU, theNtpServer);
            return CLRHelper.ToError(&error);
        }

        public unsafe ManagementError SetHostname(IPAddress theTargetAddress, string theHostName)
        {
            TALDERIXAppManagementError error;
            // Sets the node's host name; the outcome comes only from the native error struct.
            NativeMethods.BootstrapSetHostname((BootstrapManagementInternal*)this.myInternal, &error, (uint)CLRHelper.ToServerName(theTargetAddress), theHostName);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Opens or closes the node's SSH console.
        /// </summary>
        public unsafe ManagementError SetConsoleStatus(uint theTargetServer, bool theEnabled)
        {
            TALDERIXAppManagementError error;
            // The bool is sent as a byte, 1 for true and 0 for false, as the native function takes
            // it.
            NativeMethods.BootstrapSetConsoleStatus((BootstrapManagementInternal*)this.myInternal, &error, theTargetServer, (theEnabled == true) ? (byte)1 : (byte)0);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Puts the node into the cluster of the multicast server name with the given services; the
        /// private networks are not used when the management network is.
        /// </summary>
        public unsafe ManagementError ConfigureNode(uint theTargetServer, SoftwareComponent theComponents, bool theUseManagementNetwork, NetworkConfiguration thePrivateConfiguration, NetworkConfiguration theGatewayPrivateConfiguration, uint theClusterMulticastName, int theManagementNetworkId, int thePrivateNetworkId)
        {
            TALDERIXAppManagementError error;
            // From each private configuration, only TargetName, MacAddress, IpAddress, SubnetMask
            // and MTU are passed; Gateway and DnsServer are not. The management-network choice
            // goes across as a byte: 1 or 0.
            NativeMethods.BootstrapConfigureNode((BootstrapManagementInternal*)this.myInternal, &error, theTargetServer, CLRHelper.ToSoftwareComponent(theComponents), (theUseManagementNetwork == true) ? (byte)1 : (byte)0,
                thePrivateConfiguration.TargetName, thePrivateConfiguration.MacAddress, thePrivateConfiguration.IpAddress, thePrivateConfiguration.SubnetMask, thePrivateConfiguration.MTU,
                theGatewayPrivateConfiguration.TargetName, theGatewayPrivateConfiguration.MacAddress, theGatewayPrivateConfiguration.IpAddress, theGatewayPrivateConfiguration.SubnetMask, theGatewayPrivateConfiguration.MTU,
                theClusterMulticastName, theManagementNetworkId, thePrivateNetworkId);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Takes the node out of its cluster.
        /// </summary>
        public unsafe ManagementError UnconfigureNode(uint theTargetServer)
        {
            TALDERIXAppManagementError error;
            // Sends only the server name; any cluster settings held by the node are left for the
            // native side to remove.
            NativeMethods.BootstrapUnconfigureNode((BootstrapManagementInternal*)this.myInternal, &error, theTargetServer);
            return CLRHelper.ToError(&error);
        }

        /// <summary>
        /// Pending means the node accepted the reset; ResetNodeEnd waits for it.
        /// </summary>
        public unsafe ManagementErrorCode ResetNodeBegin(uint theTargetServer, BootstrapResetType theResetType, out ulong theCookie)
        {
            ulong cookie;
            TALDERIXApp_BootstrapCommon.BootstrapResetType bootstrapResetType = CLRHelper.ToBootstrapResetType(theResetType);
            // The cookie is written by the native call into a local variable and copied to the out
            // parameter whatever the result, so it is meaningful only when the returned code says
            // the request was accepted.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapResetNodeBegin((BootstrapManagementInternal*)this.myInternal, theTargetServer, bootstrapResetType, &cookie);
            theCookie = cookie;
            // Unlike the one-step methods, the raw code always goes through CLRHelper.ToError, so
            // a non-error status such as Pending reaches the caller as CLRHelper maps it.
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        public unsafe ManagementErrorCode ShutdownNodeBegin(uint theTargetServer, out ulong theCookie)
        {
            ulong cookie;
            // Same cookie handling as ResetNodeBegin; pass the cookie to ShutdownNodeEnd to wait
            // for the shutdown.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapShutdownNodeBegin((BootstrapManagementInternal*)this.myInternal, theTargetServer, &cookie);
            theCookie = cookie;
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        /// <summary>
        /// Sends the firmware file at the local path to the node.
        /// </summary>
        public unsafe ManagementErrorCode UploadFirmwareFile(uint theTargetServer, string theFileName)
        {
            // The path string is handed to the native layer unchanged; the file is read locally
            // and sent to the node.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapUploadFirmwareFile((BootstrapManagementInternal*)this.myInternal, theTargetServer, theFileName);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Replaces the list with the node's log files of the target and type, oldest first.
        /// </summary>
        public unsafe ManagementErrorCode GetLogInfo(uint theTargetServer, LogTarget theLogTarget, LogType theLogType, List<LogFile> theLogFiles)
        {
            TALDERIXApp_BootstrapCommon.LogTarget logTarget;
            TALDERIXApp_BootstrapCommon.LogType logType;
            CLRHelper.ToLogTarget(theLogTarget, &logTarget);
            CLRHelper.ToLogType(theLogType, &logType);
            // Keyed by date, so the native results come out in ascending date order and at most
            // one length is kept per date.
            SortedDictionary<DateTime, long> files = new SortedDictionary<DateTime, long>();
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapGetLogInfo((BootstrapManagementInternal*)this.myInternal, theTargetServer, logTarget, logType, files);
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            // The caller's list is cleared only after a successful native call, so on error it
            // keeps its previous contents.
            theLogFiles.Clear();
            foreach (KeyValuePair<DateTime, long> file in files)
            {
                LogFile logFile = new LogFile();
                logFile.Date = file.Key;
                // Length is the value the native call stored against that date.
                logFile.Length = file.Value;
                theLogFiles.Add(logFile);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Reads up to theBytesToRead bytes of the day's log from the position, only the rows that
        /// hold theFilter where it is not empty; no bytes are read at the end.
        /// </summary>
        public unsafe ManagementErrorCode ReadLog(uint theTargetServer, LogTarget theLogTarget, LogType theLogType, DateTime theLogDate, ulong thePosition, string theFilter, byte[] theBuffer, uint theBytesToRead, out uint theBytesWritten, out ulong theNextPosition)
        {
            TALDERIXApp_BootstrapCommon.LogTarget logTarget;
            TALDERIXApp_BootstrapCommon.LogType logType;
            uint bytesWritten;
            ulong nextPosition;
            CLRHelper.ToLogTarget(theLogTarget, &logTarget);
            CLRHelper.ToLogType(theLogType, &logType);
            // theBuffer is filled by the native call; bytesWritten tells how much of it is valid,
            // and nextPosition is where the following read should start.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapReadLog((BootstrapManagementInternal*)this.myInternal, theTargetServer, logTarget, logType, theLogDate, thePosition, theFilter, theBuffer, theBytesToRead, &bytesWritten, &nextPosition);
            // Both out values are copied even when the call fails, so callers should check the
            // returned code before using them.
            theBytesWritten = bytesWritten;
            theNextPosition = nextPosition;
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        /// <summary>
        /// The read of ReadLog as a request: Pending and a cookie for ReadLogEnd.
        /// </summary>
        public unsafe ManagementErrorCode ReadLogBegin(uint theTargetServer, LogTarget theLogTarget, LogType theLogType, DateTime theLogDate, ulong thePosition, string theFilter, uint theBytesToRead, out ulong theCookie)
        {
            TALDERIXApp_BootstrapCommon.LogTarget logTarget;
            TALDERIXApp_BootstrapCommon.LogType logType;
            ulong cookie;
            CLRHelper.ToLogTarget(theLogTarget, &logTarget);
            CLRHelper.ToLogType(theLogType, &logType);
            // No buffer is passed at this stage; the data is collected later by ReadLogEnd with
            // the returned cookie.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapReadLogBegin((BootstrapManagementInternal*)this.myInternal, theTargetServer, logTarget, logType, theLogDate, thePosition, theFilter, theBytesToRead, &cookie);
            theCookie = cookie;
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        public unsafe ManagementErrorCode ReadLogEnd(ulong theCookie, uint theTimeoutMilliseconds, byte[] theBuffer, uint theBufferSize, out uint theBytesWritten, out ulong theNextPosition)
        {
            uint bytesWritten;
            ulong nextPosition;
            // theBufferSize limits how many bytes the native call may write into theBuffer, and
            // the out values are copied whatever the result.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapReadLogEnd((BootstrapManagementInternal*)this.myInternal, theCookie, theTimeoutMilliseconds, theBuffer, theBufferSize, &bytesWritten, &nextPosition);
            theBytesWritten = bytesWritten;
            theNextPosition = nextPosition;
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        /// <summary>
        /// Deletes the node's log files of the given days.
        /// </summary>
        public unsafe ManagementErrorCode DeleteLog(uint theTargetServer, LogTarget theLogTarget, LogType theLogType, List<DateTime> theLogDates)
        {
            TALDERIXApp_BootstrapCommon.LogTarget logTarget;
            TALDERIXApp_BootstrapCommon.LogType logType;
            CLRHelper.ToLogTarget(theLogTarget, &logTarget);
            CLRHelper.ToLogType(theLogType, &logType);
            // The dates are passed as an array snapshot; an empty list still makes the native
            // call.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapDeleteLog((BootstrapManagementInternal*)this.myInternal, theTargetServer, logTarget, logType, theLogDates.ToArray());
            if (taldeRixAppManagementErrorCode != TALDERIXAppManagementErrorCode.BCCS_None)
            {
                return CLRHelper.ToError(taldeRixAppManagementErrorCode);
            }
            return ManagementErrorCode.None;
        }

        /// <summary>
        /// Reads up to theBytesToRead bytes of the node's configuration file from the position.
        /// </summary>
        public unsafe ManagementErrorCode ReadConfigFile(uint theTargetServer, ConfigFile theConfigFile, ulong thePosition, byte[] theBuffer, uint theBytesToRead, out uint theBytesWritten, out ulong theNextPosition)
        {
            uint bytesWritten;
            ulong nextPosition;
            // The config file selector is converted through CLRHelper.ToConfigFile, and reading
            // works like ReadLog: position in, bytes written and next position out.
            TALDERIXAppManagementErrorCode taldeRixAppManagementErrorCode = NativeMethods.BootstrapReadConfigFile((BootstrapManagementInternal*)this.myInternal, theTargetServer, CLRHelper.ToConfigFile(theConfigFile), thePosition, theBuffer, theBytesToRead, &bytesWritten, &nextPosition);
            theBytesWritten = bytesWritten;
            theNextPosition = nextPosition;
            return CLRHelper.ToError(taldeRixAppManagementErrorCode);
        }

        internal unsafe void OnDiscovery(int theServerName, int thePrivateServerName, sbyte* theHostName, ulong theBootstrapFirmwareVersion, uint theConfiguredMulticastName, TALDERIXApp_BootstrapCommon.SoftwareComponent theInstalledComponents, ulong theISOVersion, ulong theObjectStoreVersion, ulong theGatewayVersion, ulong theKernelVersion, uint theServiceStatus, byte theUpdateStatus, ulong theNodeTime, ulong theStartTime, TALDERIXApp_BootstrapCommon.OsType theOsType)
        {
            // Called from native code for each discovered node; without a registered delegate, the
            // raw values are ignored.
            if (this.myDiscoveryCallback != null)
            {
                // Bit 7 of theUpdateStatus becomes a flag and bits 0–3 become a small number; bits
                // 4–6 are dropped. For example, 0x85 (133) gives 1 here, so the flag is true, and
                // 133 & 15 = 5.
                byte num = (byte)((uint)theUpdateStatus >> 7);
                // Both raw node timestamps go through CLRHelper.ToDateTime; theHostName is read
                // from the native pointer up to its terminating zero byte when the string is
                // built.
                DateTime dateTime = CLRHelper.ToDateTime(theStartTime);
                DateTime dateTime1 = CLRHelper.ToDateTime(theNodeTime);
                // The server name is passed twice, once as the raw number and once converted to an
                // IP address. The callback gets the node time before the start time, which is the
                // reverse of this method's parameter order, and the kernel version right after the
                // ISO version, as the delegate declares them.
                this.myDiscoveryCallback((uint)theServerName, CLRHelper.ToIPAddress((uint)theServerName), CLRHelper.ToIPAddress((uint)thePrivateServerName), new string(theHostName), theBootstrapFirmwareVersion, CLRHelper.ToIPAddress(theConfiguredMulticastName), CLRHelper.ToSoftwareComponent(theInstalledComponents), theISOVersion, theKernelVersion, theObjectStoreVersion, theGatewayVersion, CLRHelper.ToServiceIssues(theServiceStatus), num != 0, (byte)(theUpdateStatus & 15), dateTime1, dateTime, CLRHelper.ToOsType(theOsType));
            }
        }

        /// <summary>
        /// Only the disposing path frees the native object, through Stop; the class declares no
        /// finalizer, so the native memory is released only by Stop or Dispose.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Stop();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already released the native object by this point, so finalization
            // is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
