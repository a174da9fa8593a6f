// The native functions and runtime data that Module1 and BootstrapManagement call. In the C++/CLI
// original they are the native part of this module; here each hands on to the native-layer stand-in
// (stubs/Cluster, NativeMethods) or does the C runtime's plain work.
global using static TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI;
global using Common = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common;
global using GatewayCommon = TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon;

using System.Runtime.InteropServices;
using TALDERIX.TALDERIXApp.ManagementAPI;

/// <summary>
/// The native namespaces as Module1 spells them (global::TALDERIXApp_Common ...): the same types,
/// reached through the stand-in's declarations.
/// </summary>
internal abstract class TALDERIXApp_Common : TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_Common
{
}

internal abstract class TALDERIXApp_GatewayCommon : TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_GatewayCommon
{
}

internal abstract class TALDERIXApp_BootstrapCommon : TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_BootstrapCommon
{
}

internal abstract class TALDERIXApp_ManagementAPI : TALDERIX.TALDERIXApp.ManagementAPI.TALDERIXApp_ManagementAPI
{
}

internal unsafe partial class Module1
{
	internal static bool bol;
	internal static bool myNativeInitialized;
	internal static bool myNativeStartedHere;
	internal static bool boj;
	internal static int myDomainInitialized;
	internal static int myDomainUnloaded;
	internal static int myInitializedDomainCount;
	internal static long myLockHandle;
	internal static int myLockReferenceCount;
	internal static delegate*<void>* __onexitbegin_m;
	internal static delegate*<void>* __onexitend_m;
	internal static ulong __exit_list_size_m;
	internal static delegate*<void>* __onexitbegin_app_domain;
	internal static delegate*<void>* __onexitend_app_domain;
	internal static ulong __exit_list_size_app_domain;
	internal static uint __scrt_native_dllmain_reason;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	static object myLockObject;

	internal static void* @new(ulong theSize)
	{
		return NativeMemory.AllocZeroed((nuint)theSize);
	}

	internal static void delete(void* theObject)
	{
		NativeMemory.Free(theObject);
	}

	/// <summary>
	/// Constructs the bootstrap service client in place; discovery reports go to
	/// theManagement.OnDiscovery.
	/// </summary>
	internal static BootstrapManagementInternal* BootstrapManagementConstruct(BootstrapManagementInternal* self, TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement theManagement, int theDiscoveryInterval)
	{
		return NativeMethods.BootstrapCreate(self, theManagement.OnDiscovery, theDiscoveryInterval);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementStart(BootstrapManagementInternal* self)
	{
		return NativeMethods.BootstrapStart(self);
	}

	internal static void BootstrapManagementDestroy(BootstrapManagementInternal* self)
	{
		NativeMethods.BootstrapStop(self);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementUpdateFirmware(BootstrapManagementInternal* self, uint theTargetServer)
	{
		return NativeMethods.BootstrapUpdateFirmware(self, theTargetServer);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementUpdateFirmwareMulticast(BootstrapManagementInternal* self, uint theTargetServer)
	{
		return NativeMethods.BootstrapUpdateFirmwareMulticast(self, theTargetServer);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementUpdateFirmwareEnd(BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds)
	{
		return NativeMethods.BootstrapEndRequest(self, theCookie, theTimeoutMilliseconds);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementResetNode(BootstrapManagementInternal* self, uint theTargetServer, global::TALDERIXApp_BootstrapCommon.BootstrapResetType theResetType)
	{
		return NativeMethods.BootstrapResetNode(self, theTargetServer, theResetType);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementResetNodeEnd(BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds)
	{
		return NativeMethods.BootstrapEndRequest(self, theCookie, theTimeoutMilliseconds);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementShutdownNode(BootstrapManagementInternal* self, uint theTargetServer)
	{
		return NativeMethods.BootstrapShutdownNode(self, theTargetServer);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementShutdownNodeEnd(BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds)
	{
		return NativeMethods.BootstrapEndRequest(self, theCookie, theTimeoutMilliseconds);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementKillNode(BootstrapManagementInternal* self, uint theTargetServer)
	{
		return NativeMethods.BootstrapKillNode(self, theTargetServer);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementDeleteLogEnd(BootstrapManagementInternal* self, ulong theCookie, uint theTimeoutMilliseconds)
	{
		return NativeMethods.BootstrapEndRequest(self, theCookie, theTimeoutMilliseconds);
	}

	internal static TALDERIXAppManagementErrorCode BootstrapManagementGenerateThreadDump(BootstrapManagementInternal* self, uint theTargetServer, global::TALDERIXApp_BootstrapCommon.SoftwareComponent theComponent)
	{
		return NativeMethods.BootstrapGenerateThreadDump(self, theTargetServer, theComponent);
	}

	/// <summary>
	/// The local address checks: an address of this machine.
	/// </summary>
	internal static bool IsLocalAddress(global::TALDERIXApp_Common.IPAddress* theAddress)
	{
		return NativeMethods.IsLocalAddress(theAddress->myAddress);
	}

	/// <summary>
	/// Management.Start's check; the address it accepts is the local address from then on.
	/// </summary>
	internal static bool ManagementStart(global::TALDERIXApp_BootstrapCommon.IPAddress* theAddress)
	{
		return NativeMethods.ManagementStart(theAddress->myAddress);
	}

	internal static bool IsInterfaceAddress(global::TALDERIXApp_BootstrapCommon.IPAddress* theAddress)
	{
		return NativeMethods.IsLocalAddress(theAddress->myAddress);
	}

	/// <summary>
	/// No interface list is kept natively (Management.GetNetworkInterfaces reads this machine's
	/// interfaces), so the list is left empty.
	/// </summary>
	internal static bool GetNetworkInterfaces(global::TALDERIXApp_BootstrapCommon.NetworkInterfaceList* theInterfaces, bool theRefresh)
	{
		*theInterfaces = default;
		return true;
	}

	internal static void BackgroundWorkerDestroy(global::TALDERIXApp_Common.BackgroundWorker* theWorker)
	{
		NativeMethods.BackgroundWorkerStop(theWorker);
		NativeMethods.Delete(theWorker);
	}

	internal static void BackgroundWorkerStop(global::TALDERIXApp_Common.BackgroundWorker* theWorker)
	{
		NativeMethods.BackgroundWorkerStop(theWorker);
	}

	/// <summary>
	/// The status read of a gateway node: its NTP server, in theInfo the node whose interfaces
	/// and networks the caller reads, and in thePublicIPs its public addresses of each domain;
	/// NotFound for a server name that no node has.
	/// </summary>
	internal static void GatewayClusterGetNetworkConfig(GatewayClusterInternal* self, TALDERIXAppManagementError* theError, uint theServerName, sbyte* theNtpServer, uint theNtpServerCapacity, global::TALDERIXApp_Common.GatewayNodeInfo* theInfo, global::TALDERIXApp_Common.GatewayNodeNetworks* theNetworks, global::TALDERIXApp_Common.GatewayNodePublicIPs* thePublicIPs)
	{
		NativeMethods.GatewayClusterGetNetworkConfig(self, theError, theServerName, theNtpServer, theNtpServerCapacity, theInfo, thePublicIPs);
	}

	internal static void bwm(GatewayClusterInternal* self, TALDERIXAppManagementError* theError, uint theServerName, sbyte* theNtpServer, uint theNtpServerCapacity, global::TALDERIXApp_Common.GatewayNodeInfo* theInfo, global::TALDERIXApp_Common.GatewayNodeNetworks* theNetworks, global::TALDERIXApp_Common.GatewayNodePublicIPs* thePublicIPs)
	{
		GatewayClusterGetNetworkConfig(self, theError, theServerName, theNtpServer, theNtpServerCapacity, theInfo, theNetworks, thePublicIPs);
	}

	internal static void GuidInit(global::TALDERIXApp_Common.Guid* theGuid)
	{
		*theGuid = default;
	}

	internal static void FreeMemory(void* theBlock)
	{
		NativeMemory.Free(theBlock);
	}

	internal static void* AllocateMemory(ulong theSize)
	{
		return NativeMemory.Alloc((nuint)theSize);
	}

	/// <summary>
	/// The debug client needs no start-up of its own.
	/// </summary>
	internal static bool InitializeDebugClient()
	{
		return true;
	}

	internal static long ConnectCluster(global::TALDERIXApp_Common.IPAddress* theClusterAddress)
	{
		return NativeMethods.ConnectCluster(theClusterAddress->myAddress);
	}

	/// <summary>
	/// Groups the servers by their geolocation.
	/// </summary>
	internal static void GroupServers(global::TALDERIXApp_Common.ServerGeoLocation* theServerGeoLocation, uint theNumberOfGroups, global::TALDERIXApp_Common.ClusterConfigFlags theFlags, global::TALDERIXApp_Common.CommonBlob8T* theGroups)
	{
		NativeMethods.GroupServers(theServerGeoLocation, theNumberOfGroups, theFlags, theGroups);
	}

	/// <summary>
	/// A debug request is carried out when it is made, so sending it again does nothing.
	/// </summary>
	internal static void SendRequest(long theConnection, global::TALDERIXApp_Common.RequestData* theRequestData)
	{
	}

	internal static void __ExceptionPtrCopy(global::std.exception_ptr* theDestination, global::std.exception_ptr* theSource)
	{
		*theDestination = *theSource;
	}

	internal static void __ExceptionPtrDestroy(global::std.exception_ptr* self)
	{
		*self = default;
	}

	/// <summary>
	/// The module is managed only: no native start-up mode is ever reported.
	/// </summary>
	internal static bool cnx()
	{
		return false;
	}

	internal static bool HasNativeStartup()
	{
		return false;
	}

	internal static void InitializeDefaultDomain()
	{
	}

	internal static void LanguageSupportInitializeStages(global::NativeLanguage.LanguageSupport* self)
	{
	}

	internal static void col()
	{
		myLockObject = null;
	}

	internal static void StoreLockObject(object theValue)
	{
		myLockObject = theValue;
	}

	internal static object GetLockObject()
	{
		return myLockObject;
	}

	internal static void DestroyLockObject()
	{
		myLockObject = null;
	}

	internal static void* EncodePointer(void* thePointer)
	{
		return thePointer;
	}

	/// <summary>
	/// Runs the exit callbacks from begin to end, the last registered first.
	/// </summary>
	static void RunExitList(delegate*<void>* theBegin, delegate*<void>* theEnd)
	{
		if (theBegin == null)
			return;
		for (delegate*<void>* entry = theEnd; entry > theBegin; )
		{
			entry--;
			if (*entry != null)
				(*entry)();
		}
	}

	internal static void _exit_callback()
	{
		RunExitList(__onexitbegin_m, __onexitend_m);
	}

	internal static void _app_exit_callback()
	{
		RunExitList(__onexitbegin_app_domain, __onexitend_app_domain);
	}

	internal static void _cexit()
	{
		_exit_callback();
	}

	internal static void __ehvec_dtor(void* ptr, ulong size, ulong count, delegate*<void*, void> destructor)
	{
		for (ulong index = count; index > 0; index--)
			destructor((byte*)ptr + (index - 1) * size);
	}

	internal static void __ehvec_ctor(void* ptr, ulong size, ulong count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
	{
		for (ulong index = 0; index < count; index++)
			constructor((byte*)ptr + index * size);
	}

	internal static void __ehvec_copy_ctor(void* dst, void* src, ulong size, ulong count, delegate*<void*, void*, void> constructor, delegate*<void*, void> destructor)
	{
		for (ulong index = 0; index < count; index++)
			constructor((byte*)dst + index * size, (byte*)src + index * size);
	}
}

internal enum __scrt_native_startup_state
{
	not_initialized,
	initializing,
	initialized
}

/// <summary>
/// gcroot handles: the first slot holds a GCHandle.
/// </summary>
internal struct BlockHandle { internal nint myHandle; }
internal struct ProcessHandle { internal nint myHandle; }
internal struct FileHandle { internal nint myHandle; }
internal struct ThreadHandle { internal nint myHandle; }
internal struct MutexHandle { internal nint myHandle; }
internal struct StreamHandle { internal nint myHandle; }
internal struct PipeHandle { internal nint myHandle; }

namespace NativeLanguage
{
	/// <summary>
	/// The C++/CLI runtime's module support: the load message handle.
	/// </summary>
	internal struct LanguageSupport
	{
		internal nint myMessage;
	}

	internal class ModuleLoadException : System.Exception
	{
		internal ModuleLoadException(string theMessage) : base(theMessage)
		{
		}

		internal ModuleLoadException(string theMessage, System.Exception theInnerException) : base(theMessage, theInnerException)
		{
		}
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal System.Exception NestedException;

		internal ModuleLoadExceptionHandlerException(string theMessage, System.Exception theInnerException, System.Exception theNestedException) : base(theMessage, theInnerException)
		{
			NestedException = theNestedException;
		}
	}

	internal class ThisModule
	{
	}
}

namespace std
{
	internal struct _Container_base12
	{
		internal nint myProxy;
	}

	internal struct _Iterator_base12
	{
		internal nint myProxy;
	}
}

namespace msclr.interop.details
{
	internal struct ManagedBufferHandle
	{
		internal nint myBuffer;
	}
}
