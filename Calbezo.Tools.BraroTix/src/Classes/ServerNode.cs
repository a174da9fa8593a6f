/*
 * Models one server as a bootstrap-level record plus optional storage and gateway role nodes. The
 * record holds the management and private addresses, computer name, component versions, clocks,
 * service-issue flags and update progress. The full constructor and Update fill it and stamp
 * LastBootstrapUpdateTime. The short constructor leaves that stamp at DateTime.MinValue, which
 * IsPowerOff reports. Most display properties merge the two roles and fall back to N/A text when a
 * role is missing or not responding; several also consult the parent ClusterNode's license and
 * support mode. SupportsFeature gates behaviour on minimum firmware versions, and
 * UploadFirmwareFile pushes firmware through the shared bootstrap management with retries.
 */
using TALDERIX.TALDERIXApp.ManagementAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace Calbezo.Tools.BraroTix.Classes
{
    class ServerNode : BaseNode, IComparable<ServerNode>
    {
        #region - Enums -

        /// <summary>
        /// Features whose availability SupportsFeature decides by comparing this server's
        /// bootstrap, storage and gateway versions with a fixed minimum per feature.
        /// </summary>
        public enum FirmwareFeatures
        {
            AdministratorPassword,
            UpdateFromOld13Version,
            UpdateFromOld15Version,
            UploadFirmwareViaAvahi,
            ManagementNetwork,
            AdvancedManagementNetwork,
            IGMP,
            SetSshPassword
        }

        #endregion

        /// <summary>
        /// Role nodes for this server; either may be null when the role is absent, and ClearConfig
        /// sets both to null, so every reader below checks them first.
        /// </summary>
        internal GatewayNode GatewayNode;
        internal ObjectStoreNode ObjectStoreNode;

        /// <summary>
        /// Addresses are stored in the form the System.Net.IPAddress(long) constructor expects; a
        /// private address of 0 means none is known.
        /// </summary>
        private long myIPAddress;
        private long myPrivateIPAddress;

        /// <summary>
        /// Zero means the server has not joined a cluster; Cluster then shows the unconfigured
        /// text.
        /// </summary>
        private long myClusterAddress;

        private string myComputerName;

        /// <summary>
        /// Versions are packed into ulongs and unpacked on demand by Common.GetVersionFromLong.
        /// </summary>
        private ulong myStorageVersion;
        private ulong myGatewayVersion;
        private ulong myBootstrapVersion;
        private ulong myIsoVersion;
        private ulong myKernelVersion;

        private DateTime myLocalClock;
        private DateTime myBootstrapStartDate;

        private TALDERIX.TALDERIXApp.ManagementAPI.OsType myOsType;
        /// <summary>
        /// Volatile so a read on another thread sees the latest value written by Update. The flag
        /// bits are read by IsNtpAlive, IsIgmpAlive and IsSshEnable.
        /// </summary>
        private volatile ServiceIssues myServiceIssues;

        private SoftwareComponent myInstalledComponents;

        /// <summary>
        /// Update progress is kept as a byte and exposed as an int by UpdateProgress.
        /// </summary>
        private bool myUpdateinProgress = false;
        private byte myUpdateProgress = 0;

        private volatile bool myIsPinned = false;

        /// <summary>
        /// Left at DateTime.MinValue by the short constructor and set to DateTime.Now whenever
        /// bootstrap data is applied, so IsPowerOff can tell a placeholder from a reporting server.
        /// </summary>
        internal DateTime LastBootstrapUpdateTime;

        internal long IPAddress
        {
            get { return myIPAddress; }
        }
      
        internal uint ServerName
        {
            get
            {
                return (uint)System.Net.IPAddress.NetworkToHostOrder((int)myIPAddress);
            }
        }

        internal long PrivateIPAddress
        {
            get { return myPrivateIPAddress; }
        }

        /// <summary>
        /// Same conversion as ServerName, applied to the private address; yields 0 when no private
        /// address is known.
        /// </summary>
        internal uint PrivateServerName
        {
            get
            {
                return (uint)System.Net.IPAddress.NetworkToHostOrder((int)myPrivateIPAddress);
            }
        }

        [DisplayName("Mgmt IP")]
        public string Address
        {
            get
            {
                return new IPAddress(myIPAddress).ToString();
            }
        }

        [DisplayName("Private IP")]
        public string PrivateAddress
        {
            get
            {
                if (myPrivateIPAddress != 0)
                    return new IPAddress(myPrivateIPAddress).ToString();

                return "N/A";
            }
        }

        /// <summary>
        /// ORs the base node's alert with the alerts of whichever role nodes exist; with no roles
        /// it is just the base value.
        /// </summary>
        internal bool HasAlert
        {
            get
            {
                bool hasAlert = base.HasAlert;

                if (ObjectStoreNode != null)
                    hasAlert |= ObjectStoreNode.HasAlert;

                if (GatewayNode != null)
                    hasAlert |= GatewayNode.HasAlert;

                return hasAlert;
            }
        }


        [DisplayName("Node name")]
        public string NodeName
        {
            get
            {
                // Precedence is storage role label, then gateway role label, then the computer
                // name. An empty or null label is skipped, and a null computer name becomes an
                // empty string.
                string serverName = myComputerName ?? string.Empty;
                if (ObjectStoreNode != null && !string.IsNullOrEmpty(ObjectStoreNode.PublishedConfig.ServerLabel))
                {
                    serverName = ObjectStoreNode.PublishedConfig.ServerLabel;
                }
                else if (GatewayNode != null && !string.IsNullOrEmpty(GatewayNode.PublishedConfig.ServerLabel))
                {
                    serverName = GatewayNode.PublishedConfig.ServerLabel;
                }

                return serverName;
            }
        }

        internal string ComputerName // There's some type of external need for the real computername
        {
            get
            {
                return myComputerName ?? "";
            }
        }

        public string Tier
        {
            get
            {
                // The tier enum value's name is passed to GetDescriptionFromEnumName, which maps
                // it to the display text for that ObjectTier member.
                if (ObjectStoreNode == null)
                    return Common.NOT_AVAILABLE;
                else
                    return Common.GetDescriptionFromEnumName(typeof(ObjectTier), ObjectStoreNode.PublishedConfig.Tier.ToString());
            }
        }

        public string Metro
        {
            get
            {
                // Derived from IsPrimary, so a server with no roles at all reports Primary.
                return IsPrimary ? "Primary" : "Secondary";
            }
        }

        [DisplayName("Gateway ver")]
        public string GatewayVersionString
        {
            get
            {
                // When the parent cluster has Level 1 support mode on, the full version string is
                // shown; otherwise, or when there is no parent cluster, the short form is used.
                ClusterNode clusterNode = ParentNode as ClusterNode;
                if (clusterNode != null)
                {
                    if (clusterNode.IsLevel1SupportModeEnable)
                        return Common.GetVersionFromLong(myGatewayVersion).ToString();
                    else
                        return Common.GetVersionFromLong(myGatewayVersion).ToShortString();
                }
                else
                {
                    return Common.GetVersionFromLong(myGatewayVersion).ToShortString();
                }
            }
        }

        internal Version GatewayVersion
        {
            get
            {
                return Common.GetVersionFromLong(myGatewayVersion);
            }
        }

        [DisplayName("Storage ver")]
        public string StorageVersionString
        {
            get
            {
                ClusterNode clusterNode = ParentNode as ClusterNode;
                if (clusterNode != null)
                {
                    // A cluster whose license lacks storage hides the storage version entirely,
                    // before the support-mode choice is made.
                    if (!clusterNode.License.ContainsStorage)
                        return Common.NOT_AVAILABLE;

                    if (clusterNode.IsLevel1SupportModeEnable)
                        return Common.GetVersionFromLong(myStorageVersion).ToString();
                    else
                        return Common.GetVersionFromLong(myStorageVersion).ToShortString();
                }
                else
                {
                    return Common.GetVersionFromLong(myStorageVersion).ToShortString();
                }
            }
        }

        internal Version StorageVersion
        {
            get
            {
                return Common.GetVersionFromLong(myStorageVersion);
            }
        }

        [DisplayName("Bootstrap ver")]
        public string BootstrapVersionString
        {
            get
            {
                // Same display rule as the gateway version: full string under Level 1 support
                // mode, short string otherwise.
                ClusterNode clusterNode = ParentNode as ClusterNode;
                if (clusterNode != null)
                {
                    if (clusterNode.IsLevel1SupportModeEnable)
                        return Common.GetVersionFromLong(myBootstrapVersion).ToString();
                    else
                        return Common.GetVersionFromLong(myBootstrapVersion).ToShortString();
                }
                else
                {
                    return Common.GetVersionFromLong(myBootstrapVersion).ToShortString();
                }
            }
        }
        internal Version BootstrapVersion
        {
            get
            {
                return Common.GetVersionFromLong(myBootstrapVersion);
            }
        }

        [DisplayName("Kernel ver")]
        public string KernelVersionString
        {
            get
            {
                // Kernel and ISO versions always use the very short format, regardless of support
                // mode or license.
                return Common.GetVersionFromLong(myKernelVersion).ToVeryShortString();
            }
        }

        [DisplayName("ISO ver")]
        public string IsoVersionString
        {
            get
            {
                return Common.GetVersionFromLong(myIsoVersion).ToVeryShortString();
            }
        }

        internal TALDERIX.TALDERIXApp.ManagementAPI.OsType OsType
        {
            get { return myOsType; }
        }

        [DisplayName("Gateway")]
        public string GatewayState
        {
            get
            {
                // The state text is shown only while the role answers management requests; a stale
                // state from a silent role is reported as N/A.
                if (GatewayNode != null && GatewayNode.Management.IsResponding)
                    return GatewayNode.Management.NodeState.ToString();

                return Common.NOT_AVAILABLE;
            }
        }

        [DisplayName("Storage")]
        public string StorageState
        {
            get
            {
                if (ObjectStoreNode != null && ObjectStoreNode.Management.IsResponding)
                    return ObjectStoreNode.Management.NodeState.ToString();

                return Common.NOT_AVAILABLE;
            }
        }

        public string Cluster
        {
            get
            {
                // A zero cluster address maps to the unconfigured text before any address
                // conversion.
                if (myClusterAddress == 0)
                    return Common.UNCONFIGURED;

                return new System.Net.IPAddress(myClusterAddress).ToString();
            }
        }

        internal long ClusterAddress
        {
            get
            {
                return myClusterAddress;
            }
        }

        internal bool IsResponding // Returns true. If any of the nodes (OS/GW) send a response, it will return true
        {
            get
            {
                bool result = false;
                if (ObjectStoreNode != null && ObjectStoreNode.Management.IsResponding)
                    result = true;

                if (GatewayNode != null && GatewayNode.Management.IsResponding)
                    result = true;

                return result;
            }
        }

        internal bool IsPowerOff
        {
            get
            {
                // True only while no bootstrap data has been applied, because both bootstrap paths
                // overwrite the MinValue default with DateTime.Now.
                return LastBootstrapUpdateTime.Equals(DateTime.MinValue);
            }
        }

        internal bool IsOnline
        {
            get
            {
                // True if either role is Online. IsOffline uses the same rule, so one role online
                // and the other offline makes both true.
                bool result = false;
                if (ObjectStoreNode != null && ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online)
                    result = true;

                if (GatewayNode != null && GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Online)
                    result = true;

                return result;
            }
        }

        /// <summary>
        /// Same either-role rule as IsOnline, testing for Offline.
        /// </summary>
        internal bool IsOffline
        {
            get
            {
                bool result = false;
                if (ObjectStoreNode != null && ObjectStoreNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                    result = true;

                if (GatewayNode != null && GatewayNode.Management.NodeState == TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline)
                    result = true;

                return result;
            }
        }

        internal bool IsPrimary
        {
            get
            {
                // The storage role decides when present. Otherwise the gateway role decides, and
                // with no roles the server counts as primary.
                if (ObjectStoreNode != null)
                    return ObjectStoreNode.IsPrimary;

                return GatewayNode == null || GatewayNode.IsPrimary;
            }
        }

        internal bool IsDiskInitializing
        {
            get
            {
                // Each list is locked on the list object itself while it is enumerated, so writers
                // that lock the same list cannot change it mid-loop. Returns true on the first
                // disk or cache slot found initializing.
                if (ObjectStoreNode != null)
                {
                    lock (ObjectStoreNode.DiskNodeList)
                    {
                        foreach (DiskNode diskNode in ObjectStoreNode.DiskNodeList)
                        {
                            if (diskNode.SlotState == DiskSlotState.Initializing)
                            {
                                return true;
                            }
                        }
                    }
                }

                if (GatewayNode != null)
                {
                    lock (GatewayNode.CacheNodeList)
                    {
                        foreach (DiskNode diskNode in GatewayNode.CacheNodeList)
                        {
                            if (diskNode.SlotState == DiskSlotState.Initializing)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }
        
        internal bool IsNtpAlive
        {
            get
            {
                // A set NTP bit in the service-issue flags marks NTP as failing, so the property
                // is true only while that bit is clear.
                return (myServiceIssues & ServiceIssues.NTP) != ServiceIssues.NTP;
            }
        }

        internal bool IsIgmpSupported
        {
            get
            {
                // Requires the IGMP firmware minimum and a bootstrap start more than ten minutes
                // before the local clock now. A server booted five minutes ago reports false even
                // on supported firmware.
                return SupportsFeature(FirmwareFeatures.IGMP)
                    ? BootstrapStartDate < DateTime.Now.AddMinutes(-10) : false;
            }
        }

        internal bool IsIgmpAlive
        {
            get
            {
                // A set QuerierMaster bit marks a problem, so IGMP counts as alive only while that
                // bit is clear.
                return (myServiceIssues & ServiceIssues.QuerierMaster) != ServiceIssues.QuerierMaster;
            }
        }

        internal bool IsSshSupported
        {
            get
            {
                return SupportsFeature(FirmwareFeatures.SetSshPassword);
            }
        }

        internal bool IsSshEnable
        {
            get
            {
                // Unlike the NTP and QuerierMaster bits, a set Ssh bit means SSH is enabled.
                return (myServiceIssues & ServiceIssues.Ssh) == ServiceIssues.Ssh;
            }
        }

        internal bool IsKernel4
        {
            get
            {
                return Common.GetVersionFromLong(myKernelVersion).Major == 4;
            }
        }

        internal bool IsPinned
        {
            get { return myIsPinned; }
            set { myIsPinned = value; }
        }

        internal bool HasAvahiIp
        {
            get
            {
                return Address.StartsWith("169.254.");
            }
        }

        internal NodeState NodeState
        {
            get
            {
                // With both licensed roles, returns whichever role state has the lower enum value.
                // With one licensed role, returns that role's state. These branches dereference
                // the role nodes, so they must be set whenever the license includes the role.
                ClusterNode clusterNode = ParentNode as ClusterNode;
                if (clusterNode != null)
                {
                    if (clusterNode.License.ContainsStorage && clusterNode.License.ContainsGateway)
                    {
                        return (ObjectStoreNode.Management.NodeState > GatewayNode.Management.NodeState) ? GatewayNode.Management.NodeState : ObjectStoreNode.Management.NodeState;
                    }
                    else if (clusterNode.License.ContainsStorage)
                    {
                        return ObjectStoreNode.Management.NodeState;
                    }
                    else if (clusterNode.License.ContainsGateway)
                    {
                        return GatewayNode.Management.NodeState;
                    }
                }
                else
                {
                    // Without a parent cluster, the storage state wins, then the gateway state.
                    // When a parent cluster's license covers neither role, or there are no roles,
                    // the state falls back to Offline.
                    if (ObjectStoreNode != null)
                        return ObjectStoreNode.Management.NodeState;

                    if (GatewayNode != null)
                        return GatewayNode.Management.NodeState;
                }

                return TALDERIX.TALDERIXApp.ManagementAPI.NodeState.Offline;
            }
        }

        public string UpTime
        {
            get
            {
                if (UpTimeTimeSpan == TimeSpan.MaxValue)
                    return Common.NOT_AVAILABLE;

                // Formats days, hours and minutes with a trailing "m". For example, one day, two
                // hours and five minutes becomes "1.02:05m".
                return UpTimeTimeSpan.ToString("d\\.hh\\:mm") + "m";
            }
        }

        internal TimeSpan UpTimeTimeSpan
        {
            get
            {
                // A role that is missing or not responding contributes zero ticks, which the
                // comparisons below treat as "no value".
                TimeSpan objectStoreNodeUpTime = new TimeSpan();
                TimeSpan gatewayNodeUpTime = new TimeSpan();

                if (ObjectStoreNode != null && ObjectStoreNode.Management.IsResponding)
                    objectStoreNodeUpTime = ObjectStoreNode.Status.UpTime;

                if (GatewayNode != null && GatewayNode.Management.IsResponding)
                    gatewayNodeUpTime = GatewayNode.Status.UpTime;

                // Picks the smaller non-zero uptime. With storage at 5h and gateway at 3h, the
                // first test fails and the second returns 3h. With storage at 5h and gateway at 0,
                // the first returns 5h. MaxValue means neither role reported, and UpTime shows N/A
                // for it.
                if (objectStoreNodeUpTime <= gatewayNodeUpTime || gatewayNodeUpTime.Ticks == 0)
                    if (objectStoreNodeUpTime.Ticks != 0)
                        return objectStoreNodeUpTime;
                if (gatewayNodeUpTime <= objectStoreNodeUpTime || objectStoreNodeUpTime.Ticks == 0)
                    if (gatewayNodeUpTime.Ticks != 0)
                        return gatewayNodeUpTime;

                return TimeSpan.MaxValue;
            }
        }

        internal DateTime BootstrapStartDate
        {
            get { return myBootstrapStartDate; }
        }

        internal DateTime LocalClock
        {
            get { return myLocalClock; }
        }

        internal int UpdateProgress
        {
            get { return myUpdateProgress; }
        }

        internal bool UpdateInProgress
        {
            get { return myUpdateinProgress; }
        }

        internal long TotalStorage
        {
            get
            {
                // Storage capacity comes only from the storage role; a server without it reports
                // 0.
                if (ObjectStoreNode == null)
                    return 0;
                return ObjectStoreNode.Status.DiskTotal;
            }
        }
        
        // GUI Variables
        internal int GuiTempValue { get; set; }
        /// <summary>
        /// These lists are created empty with the node; GetEnclosureInfo searches EnclosureInfos.
        /// </summary>
        internal List<NetworkInfo> NetworkInfos = new List<NetworkInfo>();
        internal List<EnclosureInfo> EnclosureInfos = new List<EnclosureInfo>();

        // This means the node exist but is isn't updated with real values
        internal ServerNode(long theIPAddress, long thePrivateIPAddress)
        {
            // Name is set to the dotted management address. The computer name, versions and
            // service flags keep their defaults, and LastBootstrapUpdateTime stays MinValue, so
            // IsPowerOff is true.
            myIPAddress = theIPAddress;
            Name = new IPAddress(theIPAddress).ToString();

            myPrivateIPAddress = thePrivateIPAddress;
        }
        // This means the node is updated with real values
        internal ServerNode(long theIPAddress, long thePrivateIPAddress, string theComputerName, ulong theStorageVersion, ulong theGatewayVersion, ulong theBootstrapVersion, ulong theIsoVersion, ulong theKernelVersion, long theClusterAddress, DateTime theLocalClock, DateTime theBootstrapStartDate, TALDERIX.TALDERIXApp.ManagementAPI.OsType theOsType, ServiceIssues theServiceIssues, SoftwareComponent theInstalledComponents, bool theUpdateinProgress, byte theUpdateProgress)
        {
            myIPAddress = theIPAddress;
            Name = new IPAddress(theIPAddress).ToString();
            myPrivateIPAddress = thePrivateIPAddress;

            myComputerName = theComputerName;

            myStorageVersion = theStorageVersion;
            myGatewayVersion = theGatewayVersion;
            myBootstrapVersion = theBootstrapVersion;
            myIsoVersion = theIsoVersion;
            myKernelVersion = theKernelVersion;

            myClusterAddress = theClusterAddress;

            myLocalClock = theLocalClock;
            myBootstrapStartDate = theBootstrapStartDate;
            myOsType = theOsType;
            myServiceIssues = theServiceIssues;

            myInstalledComponents = theInstalledComponents;

            myUpdateinProgress = theUpdateinProgress;
            myUpdateProgress = theUpdateProgress;

            // Stamping the time here marks the server as reporting, so IsPowerOff is false from
            // construction.
            LastBootstrapUpdateTime = DateTime.Now;
        }

        /// <summary>
        /// Applies a fresh bootstrap report to an existing node. It does not take the management
        /// address, which only UpdateManagementIP changes.
        /// </summary>
        internal void Update(long thePrivateIPAddress, string theComputerName, ulong theStorageVersion, ulong theGatewayVersion, ulong theBootstrapVersion, ulong theIsoVersion, ulong theKernelVersion, long theClusterAddress, DateTime theLocalClock, DateTime theBootstrapStartDate, TALDERIX.TALDERIXApp.ManagementAPI.OsType theOsType, ServiceIssues theServiceIssues, SoftwareComponent theInstalledComponents, bool theUpdateinProgress, byte theUpdateProgress)
        {
            myPrivateIPAddress = thePrivateIPAddress;
            myComputerName = theComputerName;

            myStorageVersion = theStorageVersion;
            myGatewayVersion = theGatewayVersion;
            myBootstrapVersion = theBootstrapVersion;
            myIsoVersion = theIsoVersion;
            myKernelVersion = theKernelVersion;

            myClusterAddress = theClusterAddress;

            myLocalClock = theLocalClock;
            myBootstrapStartDate = theBootstrapStartDate;
            myOsType = theOsType;
            myServiceIssues = theServiceIssues;

            myInstalledComponents = theInstalledComponents;

            myUpdateinProgress = theUpdateinProgress;
            myUpdateProgress = theUpdateProgress;

            // Refreshing the stamp on every report keeps IsPowerOff false once any report has
            // arrived.
            LastBootstrapUpdateTime = DateTime.Now;
        }


        /// <summary>
        /// Name is kept in step with the address. Any list already sorted by CompareTo is not
        /// reordered by this call, although the sort key has changed.
        /// </summary>
        internal void UpdateManagementIP(long theIPAddress)
        {
            myIPAddress = theIPAddress;
            Name = new IPAddress(theIPAddress).ToString();
        }

        internal void ClearConfig()
        {
            ObjectStoreNode = null;
            GatewayNode = null;
        }


        /// <summary>
        /// Linear search for the first enclosure entry whose host, bus, target and lun all match;
        /// returns null when none does, including when the list is empty.
        /// </summary>
        internal EnclosureInfo GetEnclosureInfo(byte theHost, byte theBus, byte theTarget, byte theLun)
        {
            foreach (EnclosureInfo enclosureInfo in EnclosureInfos)
            {
                if (enclosureInfo.Host == theHost &&
                    enclosureInfo.Bus == theBus &&
                    enclosureInfo.Target == theTarget &&
                    enclosureInfo.Lun == theLun)
                {
                    return enclosureInfo;
                }
            }
            return null;
        }
        /// <summary>
        /// Same four-part match over the storage role's total disk list. The loop dereferences
        /// ObjectStoreNode, so callers must only use this when the storage role is present.
        /// </summary>
        internal DiskNode GetDiskNode(byte theHost, byte theBus, byte theTarget, byte theLun)
        {
            foreach (DiskNode diskNode in ObjectStoreNode.TotalDiskNodeList)
            {
                if (diskNode.Host == theHost &&
                    diskNode.Bus == theBus &&
                    diskNode.Target == theTarget &&
                    diskNode.Lun == theLun)
                {
                    return diskNode;
                }
            }
            return null;
        }


        public override int CompareTo(object theObject)
        {
            ServerNode serverNode = theObject as ServerNode;

            return myIPAddress.CompareTo(serverNode.myIPAddress);
        }

        public int CompareTo(ServerNode theServerNode)
        {
            return myIPAddress.CompareTo(theServerNode.myIPAddress);
        }

        internal ManagementErrorCode UploadFirmwareFile(string theFirmwareUpdatePath)
        {
            // Bootstrap
            ManagementErrorCode result = ManagementErrorCode.None;
            // Makes up to five attempts and returns on the first success. After a failure it logs
            // the error, pumps pending UI events and pauses 50 ms. If all five fail, the last
            // error code is returned.
            for (int i = 0; i < 5; i++)
            {
                // The host-order ServerName identifies the target server to the shared bootstrap
                // management.
                result = StatusMonitor.BootstrapManagement.UploadFirmwareFile(ServerName, theFirmwareUpdatePath);
                if (result == ManagementErrorCode.None)
                {
                    return result;
                }
                else
                {
                    Trace.WriteLine("[UploadFirmwareFile] - Failed: " + result + " (retry)");

                    Common.DoEvents();
                    Thread.Sleep(50);
                }
            }

            return result;
        }

        internal bool SupportsFeature(FirmwareFeatures feature)
        {
            // Each branch builds its own minimum and requires every listed version to be at or
            // above it. A feature with no branch, or a version below the minimum, falls through to
            // false.
            if (feature == FirmwareFeatures.AdministratorPassword)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                if (StorageVersion.CompareTo(minimumFirmware) >= 0 && GatewayVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.UpdateFromOld13Version)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                if (StorageVersion.CompareTo(minimumFirmware) >= 0 && GatewayVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.UpdateFromOld15Version)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                if (StorageVersion.CompareTo(minimumFirmware) >= 0 && GatewayVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.UploadFirmwareViaAvahi)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                if (BootstrapVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.ManagementNetwork)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                // The management network needs bootstrap, storage and gateway all at the minimum;
                // one lagging component disables it.
                if (BootstrapVersion.CompareTo(minimumFirmware) >= 0 && StorageVersion.CompareTo(minimumFirmware) >= 0 && GatewayVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.AdvancedManagementNetwork)
            {
                Version minimumFirmware = new Version(1, 0, 0, 0, 0, 0);
                if (BootstrapVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.IGMP)
            {
                // IGMP and SSH password support need a higher bootstrap minimum than the other
                // features, and only the bootstrap version is checked for them.
                Version minimumFirmware = new Version(1, 7, 0, 0, 326, 0);
                if (BootstrapVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }
            else if (feature == FirmwareFeatures.SetSshPassword)
            {
                Version minimumFirmware = new Version(1, 7, 0, 0, 333, 0);
                if (BootstrapVersion.CompareTo(minimumFirmware) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
