using System;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// The terms of one cluster licence as SystemNode.ParseLicense reads them from the signed
    /// licence text. The Is properties test single Features bits; ContainsStorage and
    /// ContainsGateway follow ClusterType. IsValid is kept by StatusMonitor from the capacity and
    /// expiry checks.
    /// </summary>
    internal class License
    {
        internal string Name;
        /// <summary>
        /// Length of the term from the install date; 0 when ExpireDate holds the end instead.
        /// </summary>
        internal int Days;
        /// <summary>
        /// MaxValue means no expiry; MinValue means the term is given by Days.
        /// </summary>
        internal DateTime ExpireDate;
        internal DateTime InstallDate = DateTime.MinValue;
        internal int GatewayLimit;
        internal int StorageLimit;
        internal long ClusterIP;
        internal Features Features;
        internal ClusterType ClusterType;
        internal bool IsValid = true;     // Default license is valid, as in StatusMonitor

        /// <summary>
        /// ExpireDate, or for a term in days, the install date plus Days. Before the cluster has
        /// published an install date the term counts from now, as CreateClusterConfig does.
        /// </summary>
        internal DateTime ExpiresOn
        {
            get
            {
                if (Days == 0)
                    return ExpireDate;
                return (InstallDate.Equals(DateTime.MinValue) ? DateTime.Now : InstallDate).AddDays(Days);
            }
        }

        internal bool ContainsStorage
        {
            get { return ClusterType == ClusterType.Storage || ClusterType == ClusterType.Converged; }
        }

        internal bool ContainsGateway
        {
            get { return ClusterType == ClusterType.Gateway || ClusterType == ClusterType.Converged || ClusterType == ClusterType.COS; }
        }

        internal bool IsStorage { get { return ClusterType == ClusterType.Storage; } }
        internal bool IsGateway { get { return ClusterType == ClusterType.Gateway; } }
        internal bool IsCOS { get { return ClusterType == ClusterType.COS; } }

        internal bool IsHyperConverged { get { return HasFeature(Features.HyperConverged); } }
        internal bool IsDebug { get { return HasFeature(Features.Debug); } }
        internal bool IsMetro { get { return HasFeature(Features.Metro); } }
        internal bool IsAllFlash { get { return HasFeature(Features.AllFlash); } }
        internal bool IsSingleNode { get { return HasFeature(Features.SingleNode); } }
        internal bool IsNonProduction { get { return HasFeature(Features.NonProduction); } }
        internal bool IsNFS { get { return HasFeature(Features.NFS); } }
        internal bool IsSMB { get { return HasFeature(Features.SMB); } }
        internal bool IsOpenStack { get { return HasFeature(Features.OpenStack); } }
        internal bool IsAmazonS3 { get { return HasFeature(Features.AmazonS3); } }
        internal bool IsISCSI { get { return HasFeature(Features.iSCSI); } }
        internal bool IsNNTP { get { return HasFeature(Features.NNTP); } }
        internal bool IsAsyncRepl { get { return HasFeature(Features.AsyncRepl); } }
        internal bool IsQuota { get { return HasFeature(Features.Quota); } }
        internal bool IsSnapshot { get { return HasFeature(Features.Snapshot); } }
        internal bool IsMultitenant { get { return HasFeature(Features.Multitenant); } }
        internal bool IsActiveDirectory { get { return HasFeature(Features.ActiveDirectory); } }
        internal bool IsAntiVirus { get { return HasFeature(Features.AntiVirus); } }
        /// <summary>
        /// NDMP is the backup protocol, so it goes with the Backup bit.
        /// </summary>
        internal bool IsNDMP { get { return HasFeature(Features.Backup); } }

        private bool HasFeature(Features theFeature)
        {
            return (Features & theFeature) == theFeature;
        }
    }
}
