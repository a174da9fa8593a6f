/*
 * Tracks unmanaged memory created for native calls and runs native module teardown when the
 * AppDomain unloads or the process exits. A marshal_context holds a list of objects and, on an
 * explicit Dispose, disposes each entry that implements IDisposable, in list order.
 * NativeBufferHandle and UnicodeStringMarshaler each own one unmanaged block and free it in
 * Dispose. UnicodeStringMarshaler first copies a string into unmanaged UTF-16 memory and writes
 * the block's address through a pointer the caller supplies. exception_ptr passes copy and destroy
 * straight to Module1, and ModuleUninitializer is a singleton, built by its static constructor,
 * that collects EventHandler callbacks under a static lock and invokes them from the current
 * domain's DomainUnload and ProcessExit events. The remaining structs are opaque value types whose
 * byte size is set by StructLayout Size and whose private fields no member reads.
 */
namespace msclr.interop {
    using System.Collections.Generic;
    using System;
    using System.Security;
    using System.Threading;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// Base for the marshaling nodes below. It has no instance state, so deriving from it adds
    /// nothing to an object's fields.
    /// </summary>
    internal class context_node_base {
        
        public context_node_base() {
        }
        
        /// <summary>
        /// A static field exists once for the declaring type, so every subclass sees the same
        /// value. It starts at true, and a write made through any derived type changes it for all
        /// of them.
        /// </summary>
        public static System.Boolean _Needs_Context = true;
    }
    
    /// <summary>
    /// Owns the objects whose lifetime should end together, typically nodes that hold unmanaged
    /// memory. Anything added to _clean_up_list is released only when Dispose is called on the
    /// context.
    /// </summary>
    internal class marshal_context : System.IDisposable {
        
        /// <summary>
        /// The reference is readonly, but the list's contents are not, and internal code in the
        /// assembly may add entries. Entries keep their insertion order, and CleanUp walks from the
        /// head, so the object added first is disposed first. For example, adding A, B and C
        /// disposes them as A, B, C.
        /// </summary>
        internal readonly System.Collections.Generic.LinkedList<object> _clean_up_list = new System.Collections.Generic.LinkedList<object>();
        
        public marshal_context() {
        }
        
        /// <summary>
        /// Disposes every tracked object that implements IDisposable and skips the rest. The list
        /// is not cleared, so a second Dispose runs every cleanup again.
        /// </summary>
        private void CleanUp() {
            System.IDisposable disposable;
            // The LinkedList enumerator is a struct and checks the list's version on each
            // MoveNext. If a Dispose call adds or removes an entry during the walk, the next
            // MoveNext throws InvalidOperationException and the later entries are not disposed.
            System.Collections.Generic.LinkedList<object>.Enumerator enumerator = this._clean_up_list.GetEnumerator();
            // Checking MoveNext before the do-while makes an empty list do nothing at all. For a
            // non-empty list it behaves like a plain while loop.
            if (enumerator.MoveNext()) {
                do {
                    // The as-cast yields null both for entries that do not implement IDisposable
                    // and for null entries, so both are skipped without an exception.
                    disposable = (enumerator.Current as System.IDisposable);
                    if (disposable != null) {
                        // An exception thrown here leaves the loop, so the entries after the
                        // failing one are not disposed.
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
        }
        
        /// <summary>
        /// Only the disposing path touches the list. With disposing false nothing runs, so tracked
        /// managed objects are not reached from a non-explicit path.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.CleanUp();
            }
        }
        
        /// <summary>
        /// Cleanup runs only on the explicit Dispose path. There is no finalizer, so an undisposed
        /// context leaves its buffers to the nodes' own handling.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            // No finalizer is declared on this class, so the call only matters for a derived type
            // that adds one.
            GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// Holds one native buffer pointer and releases it through Module1.FreeNativeBuffer. Both
    /// Dispose branches reach that same call: the disposing branch calls it directly, and the other
    /// branch goes through ReleaseBuffer.
    /// </summary>
    internal class NativeBufferHandle : context_node_base, System.IDisposable {
        
        /// <summary>
        /// A raw native address. It is not tracked by the GC, so its memory is returned only by the
        /// FreeNativeBuffer call in Dispose.
        /// </summary>
        private unsafe sbyte* _ptr;
        
        private unsafe void ReleaseBuffer() {
            Module1.FreeNativeBuffer(this._ptr);
        }
        
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual unsafe void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                Module1.FreeNativeBuffer(this._ptr);
            }
            else {
                this.ReleaseBuffer();
            }
        }
        
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// Gives native code a zero-terminated UTF-16 copy of a managed string. The copy is written
    /// into memory from the HGlobal allocator and lives exactly as long as this object.
    /// </summary>
    internal class UnicodeStringMarshaler : context_node_base, System.IDisposable {
        
        /// <summary>
        /// Holds the HGlobal block from the constructor. It stays IntPtr.Zero when the source
        /// string was null.
        /// </summary>
        private System.IntPtr _ip;
        
        /// <summary>
        /// Copies the string into unmanaged UTF-16 memory and hands the caller a pointer to it. The
        /// pointer stays valid only until this object is disposed, so the caller must not keep it
        /// longer.
        /// </summary>
        public unsafe UnicodeStringMarshaler(char** _to_object, System.String _from_object) {
            // StringToHGlobalUni allocates (length + 1) * 2 bytes and adds the terminating zero
            // character. For "abc" that is 8 bytes. For a null string it returns IntPtr.Zero, so
            // the caller receives a null pointer. If the allocation fails, the exception is thrown
            // before _ip or *_to_object is written.
            System.IntPtr buffer = Marshal.StringToHGlobalUni(_from_object);
            // The handle must be stored before the pointer is handed out, because Dispose frees
            // the block only through _ip.
            this._ip = buffer;
            *_to_object = (char*)this._ip.ToPointer();
        }
        
        private void FreeBuffer() {
            // A zero handle means nothing was allocated, so freeing is skipped. The handle is not
            // reset after freeing, so a second Dispose frees it twice.
            if ((this._ip != System.IntPtr.Zero)) {
                // FreeHGlobal is the release that matches StringToHGlobalUni. Freeing this block
                // with another allocator's function would corrupt the heap.
                Marshal.FreeHGlobal(this._ip);
            }
        }
        
        /// <summary>
        /// Both branches call FreeBuffer, so the unmanaged block is released whichever way
        /// Dispose(bool) is reached.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            if (disposing) {
                this.FreeBuffer();
            }
            else {
                this.FreeBuffer();
            }
        }
        
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace std {
    
    /// <summary>
    /// Reserves 16 bytes for a native exception holder. Its content is handled only by the two
    /// Module1 calls, never by managed code.
    /// </summary>
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    internal struct exception_ptr {
        
        /// <summary>
        /// The 8-byte field fills the first half of the 16 bytes declared by Size and sets an
        /// 8-byte alignment.
        /// </summary>
        private System.Int64 _value;
        
        [System.Runtime.CompilerServices.SpecialName()]
        public static unsafe void CopyExceptionPtr(exception_ptr* A_0, exception_ptr* A_1) {
            Module1.__ExceptionPtrCopy(A_0, A_1);
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public static unsafe void DestroyExceptionPtr(exception_ptr* A_0) {
            // Passes the address straight to Module1.__ExceptionPtrDestroy. Using the struct after
            // this call is outside what this code supports.
            Module1.__ExceptionPtrDestroy(A_0);
        }
    }
}

namespace NativeLanguage {
    using System;
    using System.Threading;
    
    
    /// <summary>
    /// Keeps a stack of handlers that run when the domain unloads or the process exits, to tear
    /// down native module state. Stack order means the handlers added last run first.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack {
        
        /// <summary>
        /// The monitor that AddHandler and SingletonDomainUnload share, so pushing a handler and
        /// walking the stack never overlap across threads.
        /// </summary>
        private static Object @lock;
        
        /// <summary>
        /// Set once by the static constructor. Because the constructor is private, this is the only
        /// instance, and so the only one subscribed to the unload events.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;
        
        [System.Security.SecuritySafeCriticalAttribute()]
        internal void AddHandler(System.EventHandler handler) {
            // Passing lockTaken by ref to Monitor.Enter tells the finally block whether the lock
            // was really acquired, even when an exception interrupts Enter.
            Boolean lockTaken = false;
            // The handler is prepared ahead of time so that calling it during unload cannot fail
            // for lack of JIT or memory.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // The lock guards the stack against a handler being added while unload is walking
                // it.
                Monitor.Enter(@lock, ref lockTaken);
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                // Stack allows duplicates, so adding the same delegate twice makes it run twice on
                // unload.
                this.Push(handler);
            }
            finally {
                // Exit runs only when Enter succeeded. Calling Exit on a monitor this thread does
                // not hold would throw SynchronizationLockException.
                if (lockTaken) {
                    Monitor.Exit(@lock);
                }
            }
        }
        
        [System.Security.SecurityCritical()]
        static ModuleUninitializer() {
            // The lock must exist before the instance is created. Once the constructor has
            // subscribed to the events, an unload could call SingletonDomainUnload, which locks on
            // it.
            @lock = new Object();
            _ModuleUninitializer = new ModuleUninitializer();
        }
        
        [System.Security.SecuritySafeCriticalAttribute()]
        private ModuleUninitializer() {
            // One handler covers both events, so when a domain unload is followed by process exit,
            // the registered handlers can run twice.
            System.EventHandler handler = new System.EventHandler(this.SingletonDomainUnload);
            // Subscribing in the constructor ties the handlers' lifetime to the singleton. The
            // static event holds a reference to it, so it is never collected before unload.
            System.AppDomain.CurrentDomain.DomainUnload += handler;
            System.AppDomain.CurrentDomain.ProcessExit += handler;
        }
        
        [System.Security.SecurityCriticalAttribute()]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod()]
        private void SingletonDomainUnload(object source, System.EventArgs arguments) {
            // Same lockTaken pattern as AddHandler, so the lock is released only if it was
            // acquired.
            Boolean lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                // Monitor is reentrant. A handler that calls AddHandler on this thread therefore
                // gets in and pushes onto the stack, and the next MoveNext then throws
                // InvalidOperationException because the stack changed during the walk. A call from
                // another thread waits until the walk ends.
                Monitor.Enter(@lock, ref lockTaken);
                System.Collections.IEnumerator enumerator = this.GetEnumerator();
                try {
                    // The Stack enumerator starts at the top. If a handler throws, the loop stops,
                    // the handlers below it do not run, and both finally blocks still release the
                    // enumerator and the lock.
                    while (enumerator.MoveNext()) {
                        ((System.EventHandler)(enumerator.Current))(source, arguments);
                    }
                }
                finally {
                    // The as-cast lets the finally block dispose the enumerator only when it
                    // implements IDisposable, and skip it otherwise.
                    System.IDisposable disposable = (enumerator as System.IDisposable);
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                }
            }
            finally {
                if (lockTaken) {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
    
    /// <summary>
    /// Carries no data of its own. Everything it holds lives in the System.Exception base.
    /// </summary>
    [System.Serializable()]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception {
        
        /// <summary>
        /// A [Serializable] exception needs this constructor so that deserialization can rebuild
        /// it. It hands the stored state to the base class.
        /// </summary>
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
        }
        
        public OpenMPWithMultipleAppdomainsException() {
        }
    }
}

/// <summary>
/// These structs are opaque blocks for native types. Only Size matters, and it must match the
/// native size exactly; the single field only gives the struct its alignment.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=35)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock35 {
    
    /// <summary>
    /// The Int64 field covers bytes 0 to 7 of the 35 declared, and the other 27 are held only by
    /// Size. UnsafeValueType marks the type as holding a buffer that can overrun, so the JIT places
    /// stack protection around locals of this type.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock36 {
    
    /// <summary>
    /// Same pattern with 36 bytes: 8 in the field and 28 reserved.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=37)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock37 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=39)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock39 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock40 {
    
    /// <summary>
    /// 40 bytes is five times the 8-byte alignment, so this block needs no padding at the end.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=42)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock42 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=43)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock43 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=44)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock44 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=47)]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct NativeBlock47 {
    
    private System.Int64 _value;
}

/// <summary>
/// The order of the attributes has no effect on layout. Size 53 with an 8-byte field leaves 45
/// reserved bytes.
/// </summary>
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=53)]
internal struct NativeBlock53 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=54)]
internal struct NativeBlock54 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
internal struct NativeBlock20 {
    
    /// <summary>
    /// An Int32 field gives 4-byte alignment, not 8. Here 20 bytes are the field's 4 plus 16
    /// reserved.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=28)]
internal struct NativeBlock28 {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12)]
internal struct NativeBlock12 {
    
    /// <summary>
    /// 12 bytes: the 4-byte field plus 8 reserved, aligned to 4.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
internal struct EHExceptionRecord {
    
    /// <summary>
    /// The field fills 8 of the 64 declared bytes. The nested EHParameters is a separate type, not
    /// a field, so it adds nothing to this struct's size.
    /// </summary>
    private System.Int64 _value;
    
    /// <summary>
    /// The nested type is public inside an internal struct, and CLSCompliant(false) exempts it from
    /// CLS checks.
    /// </summary>
    [System.CLSCompliant(false)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
    public struct EHParameters {
        
        private System.Int64 _value;
    }
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
internal struct HDC__ {
    
    /// <summary>
    /// Size 4 equals the Int32 field, so this struct has no reserved bytes. HINSTANCE__ and HWND__
    /// below use the same shape.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
internal struct HINSTANCE__ {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
internal struct HWND__ {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct ICLRRuntimeHost {
    
    /// <summary>
    /// 8 bytes, fully covered by the Int64 field. ICorRuntimeHost and IUnknown below match it.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct ICorRuntimeHost {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct IUnknown {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _EVENT_DATA_DESCRIPTOR {
    
    /// <summary>
    /// 16 bytes with an 8-byte field. The four nested union types are separate declarations and add
    /// nothing to the outer size.
    /// </summary>
    private System.Int64 _value;
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=4)]
    internal struct EventDataUnionA {
        
        /// <summary>
        /// Explicit layout requires an offset on each field. Offset 0 places the Int32 over all 4
        /// bytes of the union.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int32 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
        internal struct EventDataUnionAExtra {
            
            /// <summary>
            /// The Int16 field takes 2 of the 4 declared bytes, and the other 2 are held only by
            /// Size.
            /// </summary>
            private System.Int16 _value;
        }
    }
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=4)]
    internal struct EventDataUnionB {
        
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int32 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
        internal struct EventDataUnionBExtra {
            
            private System.Int16 _value;
        }
    }
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=4)]
    internal struct EventDataUnionC {
        
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int32 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
        internal struct EventDataUnionCExtra {
            
            private System.Int16 _value;
        }
    }
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=4)]
    internal struct EventDataUnionD {
        
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int32 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=4)]
        internal struct EventDataUnionDExtra {
            
            private System.Int16 _value;
        }
    }
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _EVENT_DESCRIPTOR {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _EXCEPTION_POINTERS {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _GUID {
    
    /// <summary>
    /// A 4-byte field in 16 bytes sets 4-byte alignment and leaves 12 reserved bytes. __s_GUID
    /// below has the same shape.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct _Mbstatet {
    
    /// <summary>
    /// 8 bytes with an Int32 field: 4 in the field, 4 reserved, aligned to 4. _ldiv_t uses the same
    /// shape.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal struct _SECURITY_ATTRIBUTES {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
internal struct _TP_CALLBACK_ENVIRON_V1 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=72)]
internal struct _TP_CALLBACK_ENVIRON_V3 {
    
    /// <summary>
    /// 72 bytes, 8 more than _TP_CALLBACK_ENVIRON_V1. Each block is sized independently by its own
    /// Size attribute.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct __crt_locale_data_public {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct __crt_locale_pointers {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct __s_GUID {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct __std_exception_data {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct __std_type_info_data {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct _iobuf {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct _ldiv_t {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _lldiv_t {
    
    /// <summary>
    /// 16 bytes with an 8-byte field, so this block is aligned to 8, unlike the 4-aligned _ldiv_t.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
internal struct _s__RTTIBaseClassDescriptor2 {
    
    /// <summary>
    /// 36 is a multiple of the 4-byte alignment, so this block needs no padding at the end.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
internal struct _s__RTTIClassHierarchyDescriptor {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
internal struct _s__RTTICompleteObjectLocator2 {
    
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
internal struct _stat64i32 {
    
    /// <summary>
    /// 48 bytes aligned to 8. stat below declares the same size and alignment, yet the two remain
    /// distinct types that cannot be assigned to each other.
    /// </summary>
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct _timespec64 {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal struct NativeHandle {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
internal struct stat {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
internal struct tagMSG {
    
    private System.Int64 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal struct tagPROPVARIANT {
    
    /// <summary>
    /// 24 bytes with an 8-byte field. The three nested unions are separate declarations, so they do
    /// not add to the outer size.
    /// </summary>
    private System.Int64 _value;
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.CompilerServices.UnsafeValueType()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
    internal struct VariantUnionA {
        
        /// <summary>
        /// Offset 0 under Explicit layout places the Int64 at the start of the 24-byte union, and
        /// the remaining 16 bytes are reserved by Size.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int64 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
        internal struct VariantUnionAData {
            
            private System.Int64 _value;
            
            [System.Runtime.CompilerServices.NativeCppClass()]
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
            internal struct VariantUnionAInner {
                
                /// <summary>
                /// The 16-byte inner union is a separate type, so the 24-byte data struct around it
                /// does not grow because it is nested.
                /// </summary>
                [System.Runtime.InteropServices.FieldOffset(0)]
                private System.Int64 _value;
            }
        }
    }
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.CompilerServices.UnsafeValueType()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
    internal struct VariantUnionB {
        
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int64 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
        internal struct VariantUnionBData {
            
            private System.Int64 _value;
            
            [System.Runtime.CompilerServices.NativeCppClass()]
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
            internal struct VariantUnionBInner {
                
                [System.Runtime.InteropServices.FieldOffset(0)]
                private System.Int64 _value;
            }
        }
    }
    
    [System.Runtime.CompilerServices.NativeCppClass()]
    [System.Runtime.CompilerServices.UnsafeValueType()]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
    internal struct VariantUnionC {
        
        [System.Runtime.InteropServices.FieldOffset(0)]
        private System.Int64 _value;
        
        [System.Runtime.CompilerServices.NativeCppClass()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
        internal struct VariantUnionCData {
            
            private System.Int64 _value;
            
            [System.Runtime.CompilerServices.NativeCppClass()]
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
            internal struct VariantUnionCInner {
                
                [System.Runtime.InteropServices.FieldOffset(0)]
                private System.Int64 _value;
            }
        }
    }
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal struct tagRECT {
    
    /// <summary>
    /// 16 bytes with an Int32 field: aligned to 4, with 12 bytes reserved.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=56)]
internal struct tagTEXTMETRICA {
    
    /// <summary>
    /// 56 bytes aligned to 4. The block's content is opaque to managed code here.
    /// </summary>
    private System.Int32 _value;
}

[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=60)]
internal struct tagTEXTMETRICW {
    
    /// <summary>
    /// 60 bytes, 4 more than tagTEXTMETRICA. The field only sets 4-byte alignment, and the layout
    /// is defined entirely by Size.
    /// </summary>
    private System.Int32 _value;
}
