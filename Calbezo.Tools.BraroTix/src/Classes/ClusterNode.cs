/*
 * Gathers everything known about one cluster: its license, an object-store part and a gateway part
 * (either may be null), and its server nodes kept in a sorted dictionary keyed by a long address.
 * Most properties fold state from these into one value: flags are OR-ed across the two parts, and
 * per-server checks return false on an empty server list. The administrator password is kept as 16
 * bytes: 8 random salt bytes followed by 8 bytes of PBKDF2 output at 10000 iterations.
 * UpdateClusterPassword writes that value and DoLogin recomputes and compares it, and both set
 * IsLoggedIn. Password changes push a newly built cluster config to the servers, collect an error
 * line for each failure, and throw one combined exception after the loop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO.Pipes;
using TALDERIX.TALDERIXApp.ManagementAPI;
using TALDERIX.TALDERIXApp.ManagementAPI.Gateway;
using System.Security.Cryptography;
using System.Net;
using System.Text;
using System.Linq;
using Calbezo.Tools.BraroTix;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// Aggregate properties iterate ServerNodeList without a null check, so they rely on the
    /// constructor having created it.
    /// </summary>
    internal class ClusterNode : BaseNode, IComparable
    {
        // Fields
        internal string LicenseStr;
        /// <summary>
        /// Name, ClusterIP, IsNonProduction and the password methods read License without a null
        /// check, so it must be set before any of them is used.
        /// </summary>
        internal License License;
        internal ObjectStoreClusterNode ObjectStoreClusterNode;
        internal GatewayClusterNode GatewayClusterNode;
        /// <summary>
        /// Keyed by each server's address as a long; FindServerNode uses this key, and because the
        /// dictionary is sorted, Values come back in ascending key order.
        /// </summary>
        internal SortedDictionary<long, ServerNode> ServerNodeList;
        internal long MainWindowGatewayClusterChecksum;
        internal long MainWindowObjectStoreClusterChecksum;
        /// <summary>
        /// The three support levels are independent flags; IsAnySupportEnable is true if any one of
        /// them is set.
        /// </summary>
        internal bool IsLevel1SupportModeEnable;
        internal bool IsLevel2SupportModeEnable;
        internal bool IsLevel3SupportModeEnable;
        /// <summary>
        /// Set true by a successful UpdateClusterPassword or DoLogin, and set false when a DoLogin
        /// comparison fails.
        /// </summary>
        public bool IsLoggedIn;
        internal bool ForceShowLog;
        
        // Public
        [DisplayName("Cluster Name")]
        public string Name
        {
            get
            {
                // The object-store part wins when present, even if its name is empty, in which
                // case the license name is used; the gateway part is consulted only when there is
                // no object-store part, and "Cluster" is returned when neither exists.
                if (ObjectStoreClusterNode != null)
                {
                    if (!string.IsNullOrEmpty(ObjectStoreClusterNode.CurrentConfig.Name))
                    {
                        return ObjectStoreClusterNode.CurrentConfig.Name;
                    }
                    else
                    {
                        return License.Name;
                    }
                }
                else if (GatewayClusterNode != null)
                {
                    if (!string.IsNullOrEmpty(GatewayClusterNode.CurrentConfig.Name))
                    {
                        return GatewayClusterNode.CurrentConfig.Name;
                    }
                    else
                    {
                        return License.Name;
                    }
                }
                return "Cluster";
            }
        }

        [DisplayName("Cluster ID")]
        public string ClusterIP
        {
            get
            {
                // The IPAddress(long) constructor reads the value with the first octet in the
                // lowest byte, so 0x0100A8C0 is shown as 192.168.0.1.
                return new System.Net.IPAddress(License.ClusterIP).ToString();
            }
        }

        public string Resilience
        {
            get
            {
                // A level of 2 gives "+2"; with no object-store part the level is 0 and the text
                // is "+0".
                return "+" + EffectiveResilienceLevel;
            }
        }

        internal int EffectiveResilienceLevel
        {
            get
            {
                if (ObjectStoreClusterNode == null) return 0;
                return ObjectStoreClusterNode.EffectiveResilienceLevel;
            }
        }

        internal long RebuildChecksum
        {
            get
            {
                // Gives 0 unless both parts exist; otherwise it is the sum of the two parts'
                // checksums.
                if (ObjectStoreClusterNode == null || GatewayClusterNode == null) return 0;
                return ObjectStoreClusterNode.RebuildChecksum + GatewayClusterNode.RebuildChecksum;
            }
        }

        internal bool HasAlert
        {
            get
            {
                // Starts from the node's own alert state from the base class, then ORs in each
                // part that exists.
                bool hasAlert = base.HasAlert;
                if (ObjectStoreClusterNode != null)
                    hasAlert |= ObjectStoreClusterNode.HasAlert;
                if (GatewayClusterNode != null)
                    hasAlert |= GatewayClusterNode.HasAlert;

                return hasAlert;
            }
        }

        internal long TotalStorage
        {
            get
            {
                long capacity = 0;
                // Sums every server's TotalStorage; an empty list gives 0.
                foreach (ServerNode serverNode in ServerNodeList.Values)
                {
                    capacity += serverNode.TotalStorage;
                }
                return capacity;
            }
        }

        internal int NumFileSystem
        {
            get
            {
                // Returns the count from the first server, in key order, whose gateway reports a
                // positive value; counts of 65535 (UInt16.MaxValue) or more become -1, and 0 means
                // no gateway reported any.
                foreach (ServerNode serverNode in ServerNodeList.Values)
                {
                    if (serverNode.GatewayNode != null &&
                        serverNode.GatewayNode.Management.NumFileSystems > 0)
                    {
                        if (serverNode.GatewayNode.Management.NumFileSystems < UInt16.MaxValue)
                        {
                            return serverNode.GatewayNode.Management.NumFileSystems;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
                return 0;
            }
        }

        internal long AlertChecksum
        {
            get
            {
                // Adds the hash code of every alert reason on the cluster, on each server, and on
                // each server's object-store and gateway nodes; addition ignores order, so the
                // same reasons listed in a different order give the same sum.
                long alertChecksum = 0;
                // Search for warnings and errors in cluster and node statistics.
                if (AlertReasons.Count > 0)
                {
                    foreach (AlertReason alertReason in AlertReasons)
                    {
                        alertChecksum += alertReason.GetHashCode();
                    }
                }
                foreach (ServerNode serverNode in ServerNodeList.Values)
                {
                    if (serverNode.AlertReasons.Count > 0)
                    {
                        foreach (AlertReason alertReason in serverNode.AlertReasons)
                        {
                            alertChecksum += alertReason.GetHashCode();
                        }
                    }
                    if (serverNode.ObjectStoreNode != null &&
                        serverNode.ObjectStoreNode.AlertReasons.Count > 0)
                    {
                        foreach (AlertReason alertReason in serverNode.ObjectStoreNode.AlertReasons)
                        {
                            alertChecksum += alertReason.GetHashCode();
                        }
                    }
                    if (serverNode.GatewayNode != null &&
                        serverNode.GatewayNode.AlertReasons.Count > 0)
                    {
                        foreach (AlertReason alertReason in serverNode.GatewayNode.AlertReasons)
                        {
                            alertChecksum += alertReason.GetHashCode();
                        }
                    }
                }
                return alertChecksum;
            }
        }

        internal bool IsFilterIgmpAlert
        {
            get
            {
                bool isFilterIgmpAlert = false;
                // True if either part's published config asks for IGMP alerts to be filtered; a
                // missing part adds nothing.
                if (ObjectStoreClusterNode != null) isFilterIgmpAlert |= ObjectStoreClusterNode.PublishedConfig.FilterIgmpAlerts;
                if (GatewayClusterNode != null) isFilterIgmpAlert |= GatewayClusterNode.PublishedConfig.FilterIgmpAlerts;
                return isFilterIgmpAlert;
            }
        }

        internal bool IsFilterSshAlert
        {
            get
            {
                bool isFilterSshAlert = false;
                // Same OR over both parts as the IGMP filter, for SSH alerts.
                if (ObjectStoreClusterNode != null) isFilterSshAlert |= ObjectStoreClusterNode.PublishedConfig.FilterSshAlerts;
                if (GatewayClusterNode != null) isFilterSshAlert |= GatewayClusterNode.PublishedConfig.FilterSshAlerts;
                return isFilterSshAlert;
            }
        }

        internal bool IsSingleNode
        {
            get
            {
                bool isSingleNode = false;
                // Either part marking itself single-node is enough to make this true.
                if (ObjectStoreClusterNode != null) isSingleNode |= ObjectStoreClusterNode.PublishedConfig.IsSingleNode;
                if (GatewayClusterNode != null) isSingleNode |= GatewayClusterNode.PublishedConfig.IsSingleNode;
                return isSingleNode;
            }
        }

        internal bool IsMetro
        {
            get
            {
                // Only the object-store part can make a cluster metro; without it the result is
                // false.
                return ObjectStoreClusterNode != null && ObjectStoreClusterNode.PublishedConfig.IsMetro;
            }
        }

        internal bool IsNtpAlive
        {
            get
            {
                // Needs at least one server, and every server must report NTP alive; one failing
                // server makes it false.
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    if (!serverNode.IsNtpAlive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsIgmpAlive
        {
            get
            {
                // Same rule as IsNtpAlive, applied to each server's IGMP state.
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    if (!serverNode.IsIgmpAlive)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsAnySupportEnable
        {
            get
            {
                return IsLevel1SupportModeEnable || IsLevel2SupportModeEnable || IsLevel3SupportModeEnable;
            }
        }

        internal bool IsAnySshEnable
        {
            get
            {
                // True as soon as one server has SSH enabled; false for an empty list.
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    if (serverNode.IsSshEnable)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool IsAllSshSupported
        {
            get
            {
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    // Powered-off servers are skipped, so a cluster in which only the powered-off
                    // servers lack SSH support still passes; SetRootPassword relies on this check.
                    if (!serverNode.IsPowerOff && !serverNode.IsSshSupported)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsAnySshSupported
        {
            get
            {
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    // True if at least one server supports SSH, whether it is powered on or off.
                    if (serverNode.IsSshSupported)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool IsRootPasswordSet
        {
            get
            {
                if (ObjectStoreClusterNode != null)
                {
                    // The published console password counts as unset when its first element is the
                    // NUL character; the object-store part decides when present, and the gateway
                    // part only when there is none.
                    if (ObjectStoreClusterNode.PublishedConfig.ConsolePassword[0] == '\0')
                    {
                        return false;
                    }
                    return true;
                }
                else if (this.GatewayClusterNode != null)
                {
                    if (GatewayClusterNode.PublishedConfig.ConsolePassword[0] == '\0')
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        internal bool IsCosConfigSet
        {
            get
            {
                if (this.GatewayClusterNode != null)
                {
                    // All five COS settings must be filled in, meaning non-empty host, bucket and
                    // keys and a positive port; without a gateway part the result is false.
                    if (GatewayClusterNode.PublishedConfig.CosHostName.Length > 0 &&
                        GatewayClusterNode.PublishedConfig.CosPort > 0 &&
                        GatewayClusterNode.PublishedConfig.CosBucketName.Length > 0 &&
                        GatewayClusterNode.PublishedConfig.CosAccessKey.Length > 0 &&
                        GatewayClusterNode.PublishedConfig.CosSecretKey.Length > 0)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }

        internal bool IsAllNodesPowerOn
        {
            get
            {
                if (this.ServerNodeList.Count == 0)
                {
                    return false;
                }
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    // A single powered-off server makes this false, and an empty list is also
                    // false.
                    if (serverNode.IsPowerOff)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal bool IsNonProduction
        {
            get
            {
                return License.IsNonProduction;
            }
        }

        // Constructors
        internal ClusterNode()
        {
            this.ServerNodeList = new SortedDictionary<long, ServerNode>();
        }
        internal ServerNode FindServerNode(long theIPAddress)
        {
            ServerNode serverNode = null;
            // TryGetValue leaves serverNode null when the key is absent, so a missing address
            // yields null.
            this.ServerNodeList.TryGetValue(theIPAddress, out serverNode);
            return serverNode;
        }

        internal ServerNode GetFirstServerNode()
        {
            // Returns the server with the lowest key, because the dictionary is sorted, or null
            // when the list is empty.
            foreach (ServerNode serverNode in this.ServerNodeList.Values)
            {
                return serverNode;
            }
            return null;
        }

        internal ServerNode FindPrivateServerNode(long thePrivateIPAddress)
        {
            // Matches PrivateIPAddress with a linear scan under a lock on the dictionary, since
            // the dictionary key is a different address.
            lock (this.ServerNodeList)
            {
                foreach (ServerNode serverNode in ServerNodeList.Values)
                {
                    if (serverNode.PrivateIPAddress == thePrivateIPAddress)
                    {
                        return serverNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches NodeName case-sensitively with Equals and skips servers with no name; any
        /// exception is traced and reported as not found.
        /// </summary>
        internal ServerNode FindComputerName(string theComputerName)
        {
            try
            {
                lock (ServerNodeList)
                {
                    if (ServerNodeList.Count > 0)
                    {
                        foreach (ServerNode serverNode in ServerNodeList.Values)
                        {
                            if (serverNode.NodeName != null)
                            {
                                if (serverNode.NodeName.Equals(theComputerName))
                                {
                                    return serverNode;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[ClusterNode::FindComputerName] " + exception);
            }
            return null;
        }

        internal bool IsAdministratorPasswordSet()
        {
            // True if either part holds a non-empty administrator password.
            return ObjectStoreHasAdministratorPassword() || GatewayHasAdministratorPassword();
        }

        bool GatewayHasAdministratorPassword()
        {
            // The && order means GatewayClusterNode is read only when the license includes a
            // gateway.
            return (License.ContainsGateway && GatewayClusterNode.IsConfigSet && !IsByteArrayEmpty(GatewayClusterNode.PublishedConfig.AdministratorPassword));
        }

        bool ObjectStoreHasAdministratorPassword()
        {
            return (License.ContainsStorage && ObjectStoreClusterNode.IsConfigSet && !IsByteArrayEmpty(ObjectStoreClusterNode.PublishedConfig.AdministratorPassword));
        }

        bool IsByteArrayEmpty(byte[] theArray)
        {
            // Null, zero-length and all-zero arrays all count as empty, so new byte[16] is empty.
            return (theArray == null) ? true : theArray.Length == 0 || theArray.All(b => b == 0);
        }

        internal bool UpdateClusterPassword(byte[] thePassword)
        {
            // An empty password is rejected before anything changes, and IsLoggedIn is left as it
            // was.
            if (IsByteArrayEmpty(thePassword))
                return false;

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                // Generate a random salt
                byte[] salt = new byte[8];
                // A new salt on every change means the same password produces a different stored
                // value each time.
                rng.GetBytes(salt);
                // Password derived bytes from random salt and provided clear text password
                Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(thePassword, salt, 10000);
                // Only 8 bytes of PBKDF2 output are kept; bytes 0–7 of the stored value hold the
                // salt and bytes 8–15 the hash, the layout DoLogin splits apart.
                byte[] hash = derivedBytes.GetBytes(8);
                byte[] administratorPassword = new byte[16];
                Array.Copy(salt, 0, administratorPassword, 0, 8);
                Array.Copy(hash, 0, administratorPassword, 8, 8);

                TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig objectStoreConfig = null;
                if (License.ContainsStorage)
                {
                    // The value goes into CurrentConfig before CreateClusterConfig, so the config
                    // built next carries the new password.
                    ObjectStoreClusterNode.CurrentConfig.AdministratorPassword = administratorPassword;
                    objectStoreConfig = ObjectStoreClusterNode.CreateClusterConfig();
                }
                TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig gatewayConfig = null;
                if  (License.ContainsGateway)
                {
                    GatewayClusterNode.CurrentConfig.AdministratorPassword = administratorPassword;
                    gatewayConfig = GatewayClusterNode.CreateClusterConfig();
                }

                List<string> exceptions = new List<string>();
                ManagementErrorCode managementErrorCode;
                // Every server in the list is sent the config, whether or not it is responding; a
                // failure is logged and recorded, and the loop moves on to the next server.
                foreach (ServerNode serverNode in this.ServerNodeList.Values)
                {
                    if (License.ContainsStorage)
                    {
                        managementErrorCode = ObjectStoreClusterNode.Cluster.SetClusterConfig(serverNode.ServerName, objectStoreConfig);
                        if (managementErrorCode != ManagementErrorCode.None)
                        {
                            Trace.WriteLine("Error setting objectstore cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                            exceptions.Add("Error setting objectstore cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                        }
                    }
                    if (License.ContainsGateway)
                    {
                        managementErrorCode = GatewayClusterNode.Cluster.SetClusterConfig(serverNode.ServerName, gatewayConfig);
                        if (managementErrorCode != ManagementErrorCode.None)
                        {
                            Trace.WriteLine("Error setting gateway cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                            exceptions.Add("Error setting gateway cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                        }
                    }
                    Common.DoEvents();
                }
                // All failure lines are joined with newlines into one exception; because it is
                // thrown here, IsLoggedIn is not set when any server failed.
                if(exceptions.Count > 0)
                {
                    string exceptionString = String.Empty;
                    foreach(string s in exceptions)
                    {
                        exceptionString = exceptionString + s + "\n";
                    }
                    throw new Exception(exceptionString);
                }
            }
            IsLoggedIn = true;
            return true;
        }

        public bool DoLogin(byte[] theEnteredPassword)
        {
            // Returns false for an empty entry, or when neither part has an administrator
            // password, without changing IsLoggedIn.
            if (IsByteArrayEmpty(theEnteredPassword) || !IsAdministratorPasswordSet())
                return false;

            byte[] administratorPassword = new byte[16];
            // When both parts hold a password, the object-store value is the one checked.
            if (ObjectStoreHasAdministratorPassword())
            {
                administratorPassword = this.ObjectStoreClusterNode.PublishedConfig.AdministratorPassword;
            }
            else if(GatewayHasAdministratorPassword())
            {
                administratorPassword = this.GatewayClusterNode.PublishedConfig.AdministratorPassword;
            }
            else
            {
                throw new Exception("Administrator password has not been set.");
            }
            byte[] salt = new byte[8];
            // The first 8 stored bytes are the salt written by UpdateClusterPassword.
            Array.Copy(administratorPassword, 0, salt, 0, 8);

            // The iteration count and output length must match UpdateClusterPassword, or a correct
            // password will not reproduce the stored hash.
            Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(theEnteredPassword, salt, 10000);
            byte[] hash = derivedBytes.GetBytes(8);

            // Compares the recomputed hash with stored bytes 8–15; the first differing byte logs
            // the user out and returns false.
            for (int i = 0; i < 8; i++)
            {
                if (administratorPassword[i + 8] != hash[i])
                {
                    IsLoggedIn = false;
                    return false;
                }
            }
            IsLoggedIn = true;
            return true;
        }

        internal bool SetRootPassword(string thePassword)
        {
            // Null, empty and whitespace-only passwords are rejected before any server is
            // contacted.
            if (string.IsNullOrWhiteSpace(thePassword))
                return false;

            // Every powered-on server must support SSH, otherwise nothing is sent.
            if(!IsAllSshSupported)
                return false;

            // Builds a SHA-512 crypt string with a new salt and sends it as ASCII bytes; unlike
            // the administrator password, it is placed only in the config built here and not in
            // CurrentConfig.
            string sha = SSHCrypt.CreateSha512(thePassword, SSHCrypt.GetSalt());
            TALDERIX.TALDERIXApp.ManagementAPI.ObjectStoreClusterConfig objectStoreConfig = null;
            TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayClusterConfig gatewayConfig = null;
            if (License.ContainsStorage)
            {
                objectStoreConfig = ObjectStoreClusterNode.CreateClusterConfig();
                objectStoreConfig.ConsolePassword = Encoding.ASCII.GetBytes(sha);
            }
            if (License.ContainsGateway)
            {
                gatewayConfig = GatewayClusterNode.CreateClusterConfig();
                gatewayConfig.ConsolePassword = Encoding.ASCII.GetBytes(sha);
            }
            List<string> exceptions = new List<string>();
            ManagementErrorCode managementErrorCode;
            foreach (ServerNode serverNode in this.ServerNodeList.Values)
            {
                // Servers that are not responding are skipped, and skipping them does not count as
                // an error.
                if(serverNode.IsResponding)
                {
                    if(License.ContainsStorage)
                    {
                        managementErrorCode = ObjectStoreClusterNode.Cluster.SetClusterConfig(serverNode.ServerName, objectStoreConfig);
                        if(managementErrorCode != ManagementErrorCode.None)
                        {
                            exceptions.Add("Error setting objectstore cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                        }
                    }
                    if(License.ContainsGateway)
                    {
                        managementErrorCode = GatewayClusterNode.Cluster.SetClusterConfig(serverNode.ServerName, gatewayConfig);
                        if (managementErrorCode != ManagementErrorCode.None)
                        {
                            exceptions.Add("Error setting gateway cluster config: " + serverNode.Name + ". Error: " + managementErrorCode);
                        }
                    }
                }
                Common.DoEvents();
            }
            // Errors are combined and thrown the same way as in UpdateClusterPassword, after every
            // responding server has been tried.
            if (exceptions.Count > 0)
            {
                string exceptionString = String.Empty;
                foreach (string s in exceptions)
                {
                    exceptionString = exceptionString + s + "\n";
                }
                throw new Exception(exceptionString);
            }
            return true;
        }

        internal bool SupportsFeature(ServerNode.FirmwareFeatures theFeature)
        {
            foreach (ServerNode serverNode in ServerNodeList.Values)
            {
                // Only a responding server that lacks the feature gives false, so non-responding
                // servers never block it and an empty list gives true.
                if (!serverNode.SupportsFeature(theFeature) && serverNode.IsResponding)
                {
                    return false;
                }
            }
            return true;
        }

        public override int CompareTo(Object theObject)
        {
            ClusterNode fileSystemNode = theObject as ClusterNode;
            if (fileSystemNode != null)
                return this.Name.CompareTo(fileSystemNode.Name);
            else
                return -1;
        }
    }
}
