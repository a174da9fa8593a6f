/*
 * Lists the alert kinds as enum members. Each member carries a Description attribute whose text is
 * the readable label for that alert. Numbering follows declaration order from None = 0.
 */
using Telerik.Windows.Data;

using Calbezo.Tools.BraroTix.Classes;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// A member without an explicit value takes the previous value plus one, so inserting or
    /// reordering a member shifts the number of every member after it.
    /// </summary>
    public enum AlertType
    {
        [Description( "No alerts" )]
        None = 0,
        /// <summary>
        /// DiskState_Offline and DiskSlotState_Offline share the text "Disk offline", so the
        /// description alone cannot tell which member it came from.
        /// </summary>
        [Description( "Disk offline" )]
        DiskState_Offline,
        [Description( "Missing disk" )]
        DiskState_Missing,
        [Description( "Disk is retired" )]
        DiskState_Retired,

        /// <summary>
        /// The explicit 4 equals what implicit numbering would give here, since DiskState_Retired
        /// is 3, so the sequence stays unbroken: DiskSlotState_Offline is 5 and
        /// DiskSlotState_LongResponse is 10.
        /// </summary>
        [Description( "Disk error" )]
        DiskSlotState_Error = 4,
        [Description( "Disk offline" )]
        DiskSlotState_Offline,
        [Description( "Disk initializing" )]
        DiskSlotState_Initializing,
        [Description( "Disk checking" )]
        DiskSlotState_Checking,
        [Description( "Disk empty" )]
        DiskSlotState_Empty,
        [Description( "Disk new" )]
        DiskSlotState_New,

        [Description( "Disk long response times" )]
        DiskSlotState_LongResponse,

        [Description( "Too few nodes online" )]
        TooFewNodesOnline,

        [Description( "License is expired" )]
        LicenseExpired,
        [Description( "Exceeded number of nodes" )]
        LicenseExceedNodes,
        [Description( "Exceeded total capacity" )]
        LicenseExceedCapacity,

        [Description( "Missing Prefix" )]
        MissingPrefix,

        [Description( "No cache disk" )]
        NoGatewayCacheDisk,

        [Description( "Log disk is full" )]
        LogDiskFull,
        [Description( "System disk is full" )]
        SysDiskFull,

        [Description( "Node clock is not in sync with other nodes" )]
        ClockSkew,
        [Description( "Node is not synchronized with a NTP server" )]
        NtpNotSync,
        [Description( "IGMP querier not found" )]
        IgmpQuerier,
        [Description( "SSH access to server is enabled" )]
        SSHEnable,

        [Description( "Communication error (ST2ST)" )]
        StorageMcastCommunication,
        [Description( "Communication error (GW2GW)" )]
        GatewayMcastGwCommunication,
        [Description( "Communication error (GW2ST)" )]
        GatewayMcastStCommunication,

        [Description( "One or more nodes are not available" )]
        ClusterNodeNotAvailable,
        [Description( "One or more nodes are not responding" )]
        ClusterNodeNotResponding
    }
}
