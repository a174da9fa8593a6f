/*
 * Declares the operation kinds, task status values and delegate signature used for network
 * configuration tasks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Xml.Serialization;

using Calbezo.Tools.BraroTix.Classes;

namespace Calbezo.Tools.BraroTix.UserControls
{
    enum NetworkConfigOperationType
    {
        None,
        Load,
        Apply
    }

    /// <summary>
    /// Each task gets a cancellation token, the results of tasks already run, the target cluster
    /// and server node, and an untyped argument.
    /// </summary>
    delegate NetworkTaskResult NetworkTaskDelegate(CancellationToken theToken, List<NetworkTaskResult> thePreviousResults, ClusterNode theClusterNode, ServerNode theServerNode, object theArgs);

    enum NetworkTaskStatus
    {
        None,
        OK,
        ERROR,
        SKIPPED,
    }
}
