// Stand-in for the native management client library (see README): its error codes and the native
// objects behind ManagementAPI's classes. Not part of the product.
using System;
using System.Runtime.InteropServices;

namespace TALDERIX.TALDERIXApp.ManagementAPI
{
  /// <summary>
  /// The native namespace TALDERIXApp_ManagementAPI (a class for the same reason as
  /// TALDERIXApp_Common).
  /// </summary>
  internal abstract class TALDERIXApp_ManagementAPI
  {
    public enum TALDERIXAppManagementErrorCode
    {
      None = 0,
      BCCS_None = None,
      NetworkFailed,
      OperationFailed,
      TransportError,
      InvalidDiskState,
      InvalidArgument,
      InvalidNodeState,
      InvalidVersion1,
      InvalidVersion2,
      InvalidCredentials,
      AlreadyExists,
      NotFound,
      StorageIsOffline,
      Timeout,
      AlreadyJoined,
      NotJoined,
      ServerIssue,
      NotEmpty,
      TimeSkew,
      ReadOnly,
      JoinDnsEntryMissing,
      InvalidHostname,
      InsufficientPrivileges,
      JoinQuotaExceeded,
      Rebooting,
      InvalidLocalAddress,
      InitializationFailed,
      AddressNotAssigned,
      /// <summary>
      /// The request was accepted and still runs.
      /// </summary>
      Pending,
    }

    /// <summary>
    /// An error: the code is its first int.
    /// </summary>
    public struct TALDERIXAppManagementError
    {
      public int myCode;
    }

    public struct ManagementInternal
    {
      public nint myTarget;
    }

    /// <summary>
    /// 184 bytes; the first slot holds the GCHandle of the simulated bootstrap service.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 184)]
    public struct BootstrapManagementInternal
    {
      public nint myTarget;
    }

    /// <summary>
    /// A cluster is a worker first, so it can be handled as a BackgroundWorker.
    /// </summary>
    public struct StorageClusterInternal
    {
      public TALDERIXApp_Common.BackgroundWorker myWorker;
      public uint myClusterAddress;
    }

    public struct GatewayClusterInternal
    {
      public TALDERIXApp_Common.BackgroundWorker myWorker;
      public uint myClusterAddress;
    }

    /// <summary>
    /// The first slot holds the connection to the cluster (a GCHandle).
    /// </summary>
    public struct DebugManagementInternal
    {
      public nint myTarget;
    }

    public struct PolicyManagementInternal
    {
      public nint myTarget;
    }

    public struct DomainManagementInternal
    {
      public nint myTarget;
    }
  }
}
