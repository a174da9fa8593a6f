internal partial class Module1
{
	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode BootstrapCheckLocalAddress(global::TALDERIXApp_ManagementAPI.BootstrapManagementInternal* self, global::TALDERIXApp_Common.IPAddress* theLocalIP)
	{
		// The local address is accepted only when IsLocalAddress reports it usable; otherwise the
		// caller gets InvalidLocalAddress rather than a generic failure.
		if (IsLocalAddress(theLocalIP))
		{
			return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
		}
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InvalidLocalAddress;
	}

	/// <summary>
	/// Reads the pointer-sized value at self as a GCHandle and returns its target cast to
	/// BootstrapManagement. The slot must hold a handle from BootstrapHandleAlloc; right after
	/// Alloc, before any Assign, the result is null.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement BootstrapHandleTarget(global::BlockHandle* self)
	{
		return (global::TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Target;
	}

	/// <summary>
	/// Does the same lookup as BootstrapHandleTarget and returns the same object; neither changes
	/// the slot.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement BootstrapHandleValue(global::BlockHandle* self)
	{
		return (global::TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Target;
	}

	/// <summary>
	/// Reuses the handle already in the slot instead of allocating one. gCHandle is a struct copy,
	/// but setting Target updates the shared handle-table entry, so later reads through self return
	/// value.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::BlockHandle* BootstrapHandleAssign(global::BlockHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Bootstrap.BootstrapManagement value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	/// <summary>
	/// Frees the handle, then writes zero over the slot. After that, Target, Assign or a second
	/// Free on the slot throw, because GCHandle.FromIntPtr rejects zero, until BootstrapHandleAlloc
	/// fills the slot again.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void BootstrapHandleFree(global::BlockHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and stores its IntPtr in the slot; this must
	/// come before Assign, Target or Free. On a slot that still holds a live handle, the old value
	/// is overwritten without being freed.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::BlockHandle* BootstrapHandleAlloc(global::BlockHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	/// <summary>
	/// Maps the boolean from ManagementStart onto codes: true gives None, false gives
	/// InitializationFailed rather than an address-specific code such as InvalidLocalAddress.
	/// </summary>
	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode ManagementCheckAddress(global::TALDERIXApp_ManagementAPI.ManagementInternal* self, global::TALDERIXApp_BootstrapCommon.IPAddress* theAddress)
	{
		if (ManagementStart(theAddress))
		{
			return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
		}
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InitializationFailed;
	}

	internal unsafe static void ManagementInternalDestroy(global::TALDERIXApp_ManagementAPI.ManagementInternal* self)
	{
	}

	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode LoadInterfaces(global::TALDERIXApp_BootstrapCommon.NetworkInterfaceList* theInterfaces)
	{
		// The result of GetNetworkInterfaces is ignored and None is always returned, whatever the
		// interfaces hold.
		GetNetworkInterfaces(theInterfaces, false);
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
	}

	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode CheckInterfaceAddress(global::TALDERIXApp_BootstrapCommon.IPAddress* theAddress)
	{
		// AddressNotAssigned is returned when IsInterfaceAddress rejects the address, which callers
		// can use to tell it apart from other failures.
		if (!IsInterfaceAddress(theAddress))
		{
			return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.AddressNotAssigned;
		}
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
	}

	/// <summary>
	/// Reinterprets self as a BackgroundWorker pointer, so GatewayClusterInternal has to begin with
	/// that worker's layout; teardown is left to BackgroundWorkerDestroy.
	/// </summary>
	internal unsafe static void GatewayClusterDestroy(global::TALDERIXApp_ManagementAPI.GatewayClusterInternal* self)
	{
		BackgroundWorkerDestroy((global::TALDERIXApp_Common.BackgroundWorker*)self);
	}

	internal unsafe static void GatewayClusterStop(global::TALDERIXApp_ManagementAPI.GatewayClusterInternal* self)
	{
		BackgroundWorkerStop((global::TALDERIXApp_Common.BackgroundWorker*)self);
	}

	/// <summary>
	/// GatewayClusterGetNetworkConfig fills theError and the output records first. theNtpServer and
	/// theNtpServerCapacity go together to both calls, so the capacity must describe the buffer
	/// actually supplied.
	/// </summary>
	internal unsafe static void GatewayClusterGetStatus(global::TALDERIXApp_ManagementAPI.GatewayClusterInternal* self, global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementError* theError, uint theServerName, sbyte* theNtpServer, uint theNtpServerCapacity, global::TALDERIXApp_Common.GatewayNodeInfo* theInfo, global::TALDERIXApp_Common.GatewayNodeNetworks* theNetworks, global::TALDERIXApp_Common.GatewayNodePublicIPs* thePublicIPs)
	{
		GatewayClusterGetNetworkConfig(self, theError, theServerName, theNtpServer, theNtpServerCapacity, theInfo, theNetworks, thePublicIPs);
		// The error record is read as an int at its start. Only the value 15 leads to the call to
		// bwm, which gets the same buffers and error record; any other value returns with the
		// first call's results.
		if (*(int*)theError == 15)
		{
			bwm(self, theError, theServerName, theNtpServer, theNtpServerCapacity, theInfo, theNetworks, thePublicIPs);
		}
	}

	/// <summary>
	/// Same GCHandle lookup as BootstrapHandleTarget, but over a ProcessHandle slot, with the
	/// target cast to GatewayCluster.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayCluster GatewayHandleTarget(global::ProcessHandle* self)
	{
		return (global::TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayCluster)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Target;
	}

	/// <summary>
	/// Sets the target of the handle already in the slot. GatewayHandleAlloc must have filled the
	/// slot first, or FromIntPtr sees zero and throws.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::ProcessHandle* GatewayHandleAssign(global::ProcessHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Gateway.GatewayCluster value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	/// <summary>
	/// Freeing the handle drops the GatewayCluster reference it held. Zeroing the slot makes a
	/// repeated Free throw rather than free the same handle twice.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void GatewayHandleFree(global::ProcessHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::ProcessHandle* GatewayHandleAlloc(global::ProcessHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	internal unsafe static void DomainManagementInternalDestroy(global::TALDERIXApp_ManagementAPI.DomainManagementInternal* self)
	{
	}

	internal unsafe static global::TALDERIXApp_GatewayCommon.GatewayFilesystemNode* GatewayFilesystemNodeInit(global::TALDERIXApp_GatewayCommon.GatewayFilesystemNode* self)
	{
		// The node starts with a Guid, which GuidInit initializes in place.
		GuidInit((global::TALDERIXApp_Common.Guid*)self);
		return self;
	}

	/// <summary>
	/// DomainManagement objects live in a FileHandle slot, with the same Alloc, Assign, Free order
	/// as the bootstrap and gateway slots.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::FileHandle* DomainHandleAssign(global::FileHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Gateway.DomainManagement value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void DomainHandleFree(global::FileHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::FileHandle* DomainHandleAlloc(global::FileHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	/// <summary>
	/// Like GatewayFilesystemNodeInit, passes self to GuidInit as a Guid pointer, so a FileExtent
	/// has to start with a Guid.
	/// </summary>
	internal unsafe static global::TALDERIXApp_GatewayCommon.FileExtent* FileExtentInit(global::TALDERIXApp_GatewayCommon.FileExtent* self)
	{
		GuidInit((global::TALDERIXApp_Common.Guid*)self);
		return self;
	}

	internal unsafe static void PolicyManagementInternalDestroy(global::TALDERIXApp_ManagementAPI.PolicyManagementInternal* self)
	{
	}

	/// <summary>
	/// Sets a PolicyManagement object as the target of the handle in a ThreadHandle slot;
	/// PolicyHandleAlloc must run first.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::ThreadHandle* PolicyHandleAssign(global::ThreadHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Gateway.PolicyManagement value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void PolicyHandleFree(global::ThreadHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::ThreadHandle* PolicyHandleAlloc(global::ThreadHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	internal unsafe static void ExceptionPtrDestroy(global::std.exception_ptr* self)
	{
		__ExceptionPtrDestroy(self);
	}

	/// <summary>
	/// Copies the exception pointer in _Rhs into self through __ExceptionPtrCopy and returns self,
	/// as an assignment does. ExceptionPtrDestroy releases it later.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static global::std.exception_ptr* ExceptionPtrAssign(global::std.exception_ptr* self, global::std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy(self, _Rhs);
		return self;
	}

	/// <summary>
	/// other is not read: the new container's first 8 bytes are set to zero, so a copy starts with
	/// its own empty first field instead of sharing other's.
	/// </summary>
	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static global::std._Container_base12* ContainerBaseInit(global::std._Container_base12* self, global::std._Container_base12* other)
	{
		*(long*)self = 0L;
		return self;
	}

	/// <summary>
	/// Copies the parent's first 8 bytes into the iterator's first 8 bytes. With a null parent
	/// nothing is written, so the iterator keeps its earlier value instead of being cleared.
	/// </summary>
	internal unsafe static void IteratorAdopt(global::std._Iterator_base12* self, global::std._Container_base12* _Parent)
	{
		if (_Parent != null)
		{
			*(long*)self = *(long*)_Parent;
		}
	}

	/// <summary>
	/// Moves ownership out: the pointer is returned and the slot zeroed. A later BufferGet then
	/// returns null, and BufferFree passes null to FreeMemory instead of the caller's buffer.
	/// </summary>
	internal unsafe static sbyte* BufferRelease(global::msclr.interop.details.ManagedBufferHandle* self)
	{
		long num = *(long*)self;
		*(long*)self = 0L;
		return (sbyte*)num;
	}

	/// <summary>
	/// Reads the stored pointer without changing the slot, so the handle still owns the buffer.
	/// </summary>
	internal unsafe static sbyte* BufferGet(global::msclr.interop.details.ManagedBufferHandle* self)
	{
		return *(sbyte**)self;
	}

	/// <summary>
	/// Frees the stored pointer but leaves its value in the slot. After this call the handle must
	/// not be read or freed again until BufferAllocate stores a new pointer.
	/// </summary>
	internal unsafe static void BufferFree(global::msclr.interop.details.ManagedBufferHandle* self)
	{
		FreeMemory(*(void**)self);
	}

	/// <summary>
	/// Stores AllocateMemory(_size) in the slot without looking at what it held. Each allocation
	/// needs one matching BufferFree, or a BufferRelease that hands it to the caller.
	/// </summary>
	internal unsafe static global::msclr.interop.details.ManagedBufferHandle* BufferAllocate(global::msclr.interop.details.ManagedBufferHandle* self, ulong _size)
	{
		*(void**)self = AllocateMemory(_size);
		return self;
	}

	/// <summary>
	/// Same pattern as GatewayClusterDestroy: self is reinterpreted as a BackgroundWorker, so
	/// StorageClusterInternal has to begin with that layout.
	/// </summary>
	internal unsafe static void StorageClusterDestroy(global::TALDERIXApp_ManagementAPI.StorageClusterInternal* self)
	{
		BackgroundWorkerDestroy((global::TALDERIXApp_Common.BackgroundWorker*)self);
	}

	internal unsafe static void StorageClusterStop(global::TALDERIXApp_ManagementAPI.StorageClusterInternal* self)
	{
		BackgroundWorkerStop((global::TALDERIXApp_Common.BackgroundWorker*)self);
	}

	/// <summary>
	/// Returns the StorageCluster held by the handle in the MutexHandle slot; this is null until
	/// StorageHandleAssign runs on an allocated slot.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::TALDERIX.TALDERIXApp.ManagementAPI.Storage.StorageCluster StorageHandleTarget(global::MutexHandle* self)
	{
		return (global::TALDERIX.TALDERIXApp.ManagementAPI.Storage.StorageCluster)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Target;
	}

	/// <summary>
	/// Replaces the target of the existing handle and relies on StorageHandleAlloc having filled
	/// the slot.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::MutexHandle* StorageHandleAssign(global::MutexHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Storage.StorageCluster value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot. The Alloc helpers overwrite that zero, so the slot can
	/// be allocated again afterwards.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void StorageHandleFree(global::MutexHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::MutexHandle* StorageHandleAlloc(global::MutexHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode DebugManagementInitialize(global::TALDERIXApp_ManagementAPI.DebugManagementInternal* self, global::TALDERIXApp_Common.IPAddress* theClusterAddress)
	{
		// Fails before touching the slot when InitializeDebugClient reports false; on success the
		// slot holds the value ConnectCluster returns for the cluster address.
		if (!InitializeDebugClient())
		{
			return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.InitializationFailed;
		}
		*(long*)self = ConnectCluster(theClusterAddress);
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
	}

	internal unsafe static void DebugManagementInternalDestroy(global::TALDERIXApp_ManagementAPI.DebugManagementInternal* self)
	{
	}

	internal unsafe static global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode DebugManagementConfigure(global::TALDERIXApp_ManagementAPI.DebugManagementInternal* self, global::TALDERIXApp_Common.ServerGeoLocation* theServerGeoLocation, int theNumberOfGroups, global::TALDERIXApp_Common.ClusterConfigFlags theFlags, global::TALDERIXApp_Common.CommonBlob14936A* theGroups)
	{
		// The group count is cast to uint, so a negative count turns into a very large one; the
		// result of GroupServers is not checked.
		GroupServers(theServerGeoLocation, (uint)theNumberOfGroups, theFlags, (global::TALDERIXApp_Common.CommonBlob8T*)theGroups);
		return global::TALDERIXApp_ManagementAPI.TALDERIXAppManagementErrorCode.None;
	}

	/// <summary>
	/// The first 8 bytes of self hold what DebugManagementInitialize stored from ConnectCluster, so
	/// Initialize has to succeed before requests are sent. A null request is dropped, and the
	/// caller gets no error.
	/// </summary>
	internal unsafe static void DebugManagementSendRequest(global::TALDERIXApp_ManagementAPI.DebugManagementInternal* self, void* theRequestData)
	{
		if (theRequestData != null)
		{
			SendRequest(*(long*)self, (global::TALDERIXApp_Common.RequestData*)theRequestData);
		}
	}

	/// <summary>
	/// Sets a DebugManagement object as the target of the handle in a StreamHandle slot, which
	/// DebugHandleAlloc must have filled.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static global::StreamHandle* DebugHandleAssign(global::StreamHandle* self, global::TALDERIX.TALDERIXApp.ManagementAPI.Debug.DebugManagement value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	/// <summary>
	/// Frees the DebugManagement handle and zeroes the slot; a second call throws because the slot
	/// then holds zero.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void DebugHandleFree(global::StreamHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::StreamHandle* DebugHandleAlloc(global::StreamHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	internal unsafe static global::TALDERIXApp_Common.ServerGeoLocation* GeoLocationCopy(global::TALDERIXApp_Common.ServerGeoLocation* self, global::TALDERIXApp_Common.ServerGeoLocation* other)
	{
		return self;
	}

	/// <summary>
	/// Always throws. The new exception carries both the failure that stopped the load and the one
	/// raised while cleaning up after it, so neither is lost.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(global::System.Exception innerException, global::System.Exception nestedException)
	{
		throw new global::NativeLanguage.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new global::NativeLanguage.ModuleLoadException(errorMessage);
	}

	/// <summary>
	/// Always throws. innerException keeps the underlying failure behind the message, which
	/// LanguageSupportInitialize reads from the message handle.
	/// </summary>
	internal static void ThrowModuleLoadException(string errorMessage, global::System.Exception innerException)
	{
		throw new global::NativeLanguage.ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to the module uninitializer's handlers; LanguageSupportInitializeUninitializer
	/// registers DomainUnload through it.
	/// </summary>
	internal static void RegisterModuleUninitializer(global::System.EventHandler handler)
	{
		global::NativeLanguage.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// True only when __scrt_native_dllmain_reason is greater than 1, so the values 0 and 1 both
	/// give false.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		return __scrt_native_dllmain_reason > 1u;
	}

	[global::System.Security.SecuritySafeCritical]
	internal unsafe static int DefaultDomainCallback(void* cookie)
	{
		global::System.GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[global::System.Security.SecuritySafeCritical]
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		// Native init is needed when either startup mode is reported by cnx or HasNativeStartup and
		// its matching flag is still unset, the second case also requiring the startup state to be
		// not_initialized.
		return cnx() && !bol || HasNativeStartup() && !myNativeInitialized && __scrt_current_native_startup_state == global::__scrt_native_startup_state.not_initialized;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool GetInitializedFlag()
	{
		return boj;
	}

	[global::System.Security.SecuritySafeCritical]
	internal unsafe static void LanguageSupportInitializeDefaultDomain(global::NativeLanguage.LanguageSupport* self)
	{
		// The message is stored first so that, if InitializeDefaultDomain throws, the load error
		// names this stage.
		MessageHandleAssign((global::PipeHandle*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomain();
	}

	/// <summary>
	/// Stores the stage message before registering. A reader of the message handle after a failure
	/// here, such as LanguageSupportInitialize's catch, then gets this text instead of the generic
	/// one.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static void LanguageSupportInitializeUninitializer(global::NativeLanguage.LanguageSupport* self)
	{
		MessageHandleAssign((global::PipeHandle*)self, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(DomainUnload);
	}

	/// <summary>
	/// DomainUnload and LanguageSupportCleanup call this after decrementing the domain count and
	/// before acting on whether that count reached zero.
	/// </summary>
	[global::System.Security.SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[global::System.Security.SecurityCritical]
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		// Runs the exit callbacks before clearing state; native teardown through _cexit only
		// happens if myNativeStartedHere says it was started here, and then the state returns to
		// not_initialized so a later load can start again.
		_exit_callback();
		// Clearing bol lets the first clause of NeedsNativeInitialization, cnx() && !bol, hold
		// again after this unload.
		bol = false;
		if (myNativeStartedHere)
		{
			_cexit();
			__scrt_current_native_startup_state = global::__scrt_native_startup_state.not_initialized;
			myNativeStartedHere = false;
		}
		// Cleared whether or not native startup happened here, so the second clause of
		// NeedsNativeInitialization can hold again once the state is not_initialized.
		myNativeInitialized = false;
		return 0;
	}

	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[global::System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[global::System.Security.SecurityCritical]
	internal static void DomainUnload(object sender, global::System.EventArgs e)
	{
		// myDomainInitialized must be set, and the exchange on myDomainUnloaded makes the body run
		// at most once even if unload is raised more than once.
		if (myDomainInitialized != 0 && global::System.Threading.Interlocked.Exchange(ref myDomainUnloaded, 1) == 0)
		{
			// The decrement's result is captured first, so col() runs only for the domain that
			// takes the count to zero. With two domains, the first unload goes from 2 to 1 and
			// skips col(); the second goes from 1 to 0 and calls it.
			bool flag = global::System.Threading.Interlocked.Decrement(ref myInitializedDomainCount) == 0;
			RunAppExitCallback();
			if (flag)
			{
				col();
			}
		}
	}

	/// <summary>
	/// Undoes the domain count increment after a failed load, running the exit callback and col()
	/// on the same last-domain rule as DomainUnload. An exception from that work is rethrown with
	/// innerException, the original load failure, attached.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[global::System.Security.SecurityCritical]
	internal unsafe static void LanguageSupportCleanup(global::NativeLanguage.LanguageSupport* self, global::System.Exception innerException)
	{
		try
		{
			bool flag = global::System.Threading.Interlocked.Decrement(ref myInitializedDomainCount) == 0;
			RunAppExitCallback();
			if (flag)
			{
				col();
			}
		}
		catch (global::System.Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
	}

	/// <summary>
	/// Allocates the message handle that LanguageSupportInitialize and the stage methods write
	/// into. It has to run before them, because MessageHandleAssign reads the slot.
	/// </summary>
	[global::System.Security.SecurityCritical]
	internal unsafe static global::NativeLanguage.LanguageSupport* LanguageSupportConstruct(global::NativeLanguage.LanguageSupport* self)
	{
		MessageHandleAlloc((global::PipeHandle*)self);
		return self;
	}

	[global::System.Security.SecurityCritical]
	internal unsafe static void LanguageSupportDestroy(global::NativeLanguage.LanguageSupport* self)
	{
		MessageHandleFree((global::PipeHandle*)self);
	}

	/// <summary>
	/// Runs the load stages inside a try and turns any exception into a ModuleLoadException. Its
	/// message is whichever one the message handle holds when the failure happens.
	/// </summary>
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static void LanguageSupportInitialize(global::NativeLanguage.LanguageSupport* self)
	{
		// flag records whether the domain count was incremented, so the catch undoes the increment
		// only when it really happened.
		bool flag = false;
		global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			MessageHandleAssign((global::PipeHandle*)self, "The C++ module failed to load.\n");
			global::System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment and the flag update sit in the finally of an empty try inside a
				// constrained region, where a thread abort does not interrupt them, so the count
				// and flag change together.
				global::System.Threading.Interlocked.Increment(ref myInitializedDomainCount);
				flag = true;
			}
			LanguageSupportInitializeStages(self);
		}
		catch (global::System.Exception val)
		{
			// If cleanup itself throws, LanguageSupportCleanup raises the nested exception and the
			// ModuleLoadException below is not reached.
			if (flag)
			{
				LanguageSupportCleanup(self, val);
			}
			// Otherwise the failure is rethrown with the message the handle holds at that moment.
			// For example, this is the default-appdomain text when that stage set its message and
			// then failed.
			ThrowModuleLoadException(MessageHandleTarget((global::PipeHandle*)self), val);
		}
	}

	/// <summary>
	/// Returns the stored message, or null if the handle was allocated but never assigned.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static string MessageHandleTarget(global::PipeHandle* self)
	{
		return (string)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Target;
	}

	/// <summary>
	/// Stores value as the target of the existing handle; LanguageSupportConstruct has to have
	/// allocated it first.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static global::PipeHandle* MessageHandleAssign(global::PipeHandle* self, string value)
	{
		global::System.Runtime.InteropServices.GCHandle gCHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self);
		gCHandle.Target = value;
		return self;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void MessageHandleFree(global::PipeHandle* self)
	{
		global::System.Runtime.InteropServices.GCHandle.FromIntPtr(*(nint*)self).Free();
		*(long*)self = 0L;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecuritySafeCritical]
	internal unsafe static global::PipeHandle* MessageHandleAlloc(global::PipeHandle* self)
	{
		*(nint*)self = global::System.Runtime.InteropServices.GCHandle.ToIntPtr(global::System.Runtime.InteropServices.GCHandle.Alloc(null));
		return self;
	}

	/// <summary>
	/// Widens count to ulong and forwards all other arguments unchanged to the ulong overload.
	/// __ehvec_copy_ctor and __ehvec_ctor below follow the same pattern.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	internal unsafe static void __ehvec_copy_ctor(void* dst, void* src, ulong size, int count, delegate*<void*, void*, void> constructor, delegate*<void*, void> destructor)
	{
		__ehvec_copy_ctor(dst, src, size, (ulong)count, constructor, destructor);
	}

	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	internal unsafe static void __ehvec_ctor(void* ptr, ulong size, int count, delegate*<void*, void> constructor, delegate*<void*, void> destructor)
	{
		__ehvec_ctor(ptr, size, (ulong)count, constructor, destructor);
	}

	/// <summary>
	/// Returns null when myLockHandle is zero. Otherwise it rebuilds a GCHandle from the stored
	/// value and returns it boxed, which lets the ValueType return type carry both cases.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static global::System.ValueType GetLockHandle()
	{
		if (myLockHandle != 0L)
		{
			return global::System.Runtime.InteropServices.GCHandle.FromIntPtr(new global::System.IntPtr(myLockHandle));
		}
		return null;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// The old value is cleared before StoreLockObject stores the new object.
		myLockHandle = 0L;
		StoreLockObject(value);
	}

	/// <summary>
	/// The lock counts as created whenever GetLockObject returns a non-null object.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	/// <summary>
	/// The first reference creates the lock object and resets the count to 0 before the increment.
	/// So the first call leaves the count at 1, and three calls in a row leave it at 3.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal static void AddLockReference()
	{
		if (!IsLockCreated())
		{
			SetLockObject(new object());
			myLockReferenceCount = 0;
		}
		myLockReferenceCount = myLockReferenceCount + 1;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		// The lock is torn down by DestroyLockObject only when the count reaches exactly zero; a
		// release without a matching add takes it below zero and never tears down.
		myLockReferenceCount = myLockReferenceCount - 1;
		if (myLockReferenceCount == 0)
		{
			DestroyLockObject();
		}
	}

	/// <summary>
	/// Enters the monitor of the current lock object. With no lock created, GetLockObject returns
	/// null and Monitor.Enter throws ArgumentNullException.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal static void EnterLock()
	{
		global::System.Threading.Monitor.Enter(GetLockObject());
	}

	/// <summary>
	/// Monitor.Exit throws SynchronizationLockException if the calling thread does not hold this
	/// monitor.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal static void ExitLock()
	{
		global::System.Threading.Monitor.Exit(GetLockObject());
	}

	/// <summary>
	/// Enters only when the lock exists and returns whether it entered, so callers can skip the
	/// matching exit on false.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (IsLockCreated())
		{
			EnterLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Checks that the lock exists, not that this thread holds it. Calling it without a prior
	/// successful TryEnterLock on the same thread makes Monitor.Exit throw.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (IsLockCreated())
		{
			ExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, which creates the lock on the first call, and then reports whether the
	/// lock exists. The reference stays held until a matching ReleaseLock.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool AcquireLock()
	{
		AddLockReference();
		return IsLockCreated();
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		ReleaseLockReference();
	}

	/// <summary>
	/// Sets up an empty exit list: 256 bytes of unmanaged memory, begin and end at the same start,
	/// and room for 32 entries. In a 64-bit process those are 8-byte function pointers, and 32 × 8
	/// = 256. Returns 1 on success and 0 when AcquireLock reports no lock.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (AcquireLock() == flag)
		{
			global::System.IntPtr intPtr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			// The start is stored as encoded by EncodePointer, and end copies that encoded value,
			// so both have to be decoded before use.
			__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Sets up the per-domain exit list the same way as _initatexit_m, with 256 bytes and 32
	/// entries. Unlike _initatexit_m, it returns 1 even when AcquireLock reports no lock and
	/// nothing was allocated.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (AcquireLock() == flag)
		{
			global::System.IntPtr intPtr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// Uses the module that contains the ThisModule type; ResolveFunctionPointer resolves method
	/// tokens against this handle.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static global::System.ModuleHandle GetThisModuleHandle()
	{
		return typeof(NativeLanguage.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer's numeric value as a method metadata token, narrows it to int and
	/// resolves it within this module. It then returns the method's native entry point from
	/// GetFunctionPointer.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	[global::System.Security.SecurityCritical]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer()
			.ToPointer();
	}
}
